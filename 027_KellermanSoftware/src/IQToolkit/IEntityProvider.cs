using System;
using System.Linq;
using System.Linq.Expressions;

namespace IQToolkit
{
    /// <summary>
    /// Interface for providers based on table collections of entities with identity
    /// </summary>
    public interface IEntityProvider : IQueryProvider
    {
        /// <summary>
        /// Get a queryable collection of entities in the database
        /// </summary>
        /// <typeparam name="T">The entity type</typeparam>
        /// <param name="tableId">The table/collection id</param>
        IEntityTable<T> GetTable<T>(string tableId);

        /// <summary>
        /// Get a queryable collection of entities in the database
        /// </summary>
        /// <param name="type">The entity type</param>
        /// <param name="tableId">The table/collection id</param>
        IEntityTable GetTable(Type type, string tableId);

        /// <summary>
        /// Returns true if the query can be completely evaluated locally (non-query)
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        bool CanBeEvaluatedLocally(Expression expression);

        /// <summary>
        /// Returns true if the query or portion of the query should be treated as a constant value when building the query
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        bool CanBeParameter(Expression expression);
    }
}
