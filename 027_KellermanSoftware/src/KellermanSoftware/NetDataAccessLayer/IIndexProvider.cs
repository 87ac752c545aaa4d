using System;
using System.Collections.Generic;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Code for handling indexes
    /// </summary>    
    public interface IIndexProvider
    {
        /// <summary>
        /// Returns a list of indexes for the given table
        /// </summary>
        /// <param name="tableName">The table</param>
        /// <returns>A list of indexes</returns>
        List<Index> GetIndexesForTable(string tableName);

        /// <summary>
        /// Checks to see if the index already exists
        /// </summary>
        /// <param name="tableName">Name of the database table</param>
        /// <param name="indexName">Name of the index</param>
        /// <returns></returns>
        bool IndexExists(string tableName, string indexName);

        /// <summary>
        /// Returns the SQL to create an index on a table
        /// </summary>
        /// <param name="tableName">Name of the database table</param>
        /// <param name="index">Index definition including columns</param>
        /// <returns></returns>
        string GetCreateIndexSql(string tableName, Index index);
    }
}
