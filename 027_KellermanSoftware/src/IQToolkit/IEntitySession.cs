using System;
using System.Linq;
using System.Linq.Expressions;

namespace IQToolkit
{
    /// <summary>
    /// Governs tracked sets of entity instances with optimistic concurrency
    /// </summary>
    public interface IEntitySession
    {
        /// <summary>
        /// The entity provider this session is associated with.
        /// </summary>
        IEntityProvider Provider { get; }

        /// <summary>
        /// Get the view of the entities in the database as an IQueryable object.
        /// </summary>
        /// <typeparam name="T">The element type for the query</typeparam>
        /// <param name="tableId">The table id</param>
        /// <returns></returns>
        ISessionTable<T> GetTable<T>(string tableId);

        /// <summary>
        /// Get the view of the entities in the database as an IQueryable object.
        /// </summary>
        /// <param name="elementType">The element type for the query</param>
        /// <param name="tableId">The table id</param>
        /// <returns></returns>
        ISessionTable GetTable(Type elementType, string tableId);

        /// <summary>
        /// Submits changes made to the objects in the table to the database, 
        /// and updates the objects to reflect changes made in the database.
        /// </summary>
        void SubmitChanges();
    }
}
