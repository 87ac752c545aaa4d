using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IQToolkit
{
    /// <summary>
    /// A queryable collection of entities.
    /// </summary>
    public interface IEntityTable : IQueryable, IEnumerable, IUpdatable
    {
        IEntityProvider Provider { get; }
        string TableId { get; }
        /// <summary>
        /// The non-generic members take object; IEntityTable&lt;T&gt; re-declares them with T.
        /// </summary>
        object GetById(object id);
        int Insert(object instance);
        int Update(object instance);
        int Delete(object instance);
        int InsertOrUpdate(object instance);
    }

    /// <summary>
    /// A queryable collection of entities.
    /// </summary>
    /// <typeparam name="T">The element type of the entity</typeparam>
    public interface IEntityTable<T> : IQueryable<T>, IEntityTable, IUpdatable<T>
    {

        /// <summary>
        /// Get a entity using it's identity
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>

        new T GetById(object id);

        /// <summary>
        /// A T argument binds to these overloads and an object argument to the inherited ones.
        /// </summary>
        int Insert(T instance);
        int Update(T instance);
        int Delete(T instance);
        int InsertOrUpdate(T instance);
    }
}
