using System.Linq;

namespace IQToolkit
{
    /// <summary>
    /// Represents the view of an underlying table of entities in a database, 
    /// and determines what to do during submit on inserted, modified, or deleted entities.
    /// </summary>
    public interface ISessionTable : IQueryable
    {
        IEntitySession Session { get; }
        IEntityTable ProviderTable { get; }
        object GetById(object id);
        /// <summary>
        /// The action is recorded per instance; IEntitySession.SubmitChanges submits the changes.
        /// </summary>
        void SetSubmitAction(object instance, SubmitAction action);
        SubmitAction GetSubmitAction(object instance);
    }

    /// <summary>
    /// A queryable collection of entities.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface ISessionTable<T> : IQueryable<T>, ISessionTable
    {
        /// <summary>
        /// Returns the underlying root table of persistent objects.
        /// </summary>
        new IEntityTable<T> ProviderTable { get; }

        /// <summary>
        /// Hides the inherited GetById that returns object.
        /// </summary>
        new T GetById(object id);
        void SetSubmitAction(T instance, SubmitAction action);
        SubmitAction GetSubmitAction(T instance);
    }
}
