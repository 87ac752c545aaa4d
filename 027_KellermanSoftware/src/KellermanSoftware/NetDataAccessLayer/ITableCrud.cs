using System.Collections.Generic;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// CRUD methods for help with Table objects
    /// </summary>    
    public interface ITableCrud
    {
        #region database calls for the CRUD methods
        /// <summary>
        /// Delete a record from the given table
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        int Delete(string tableName, Dictionary<string, object> parameters);

        /// <summary>
        /// Delete a record from the given table
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="primaryKey"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        int Delete(string tableName, string primaryKey, object entity);

        /// <summary>
        /// Insert a new record in the given table
        /// For identity inserts pass the identity name using the format identity:Name, and the identity will be returned
        /// </summary>
        /// <returns>The # of rows affected, or the identity for identity inserts</returns>
        object Insert(string tableName, Dictionary<string, object> parameters);

        /// <summary>
        /// Insert a new record in the given table
        /// For identity inserts pass the identity name using the format identity:Name, and the identity will be returned
        /// </summary>
        /// <param name="table">The table object with field information</param>
        /// <param name="parameters">The values for the table</param>
        /// <returns>The # of rows affected, or the identity for identity inserts</returns>
        object Insert(Table table, Dictionary<string, object> parameters);

        /// <summary>
        /// Returns a collection of dictionary objects
        /// Each dictionary Key is the Field Name
        /// Each dictionary Value is the Field Value
        /// </summary>        
        List<Dictionary<string, object>> Load(string tableName, string columnName, object columnValue);

        /// <summary>
        /// Update a table
        /// </summary>        
        /// <returns>The number of rows affected</returns>
        int Update(string tableName, Dictionary<string, object> parameters, Dictionary<string, object> compositeKeys);

        /// <summary>
        /// Update a database table
        /// </summary>
        /// <returns>The number of rows affected</returns>
        int Update(string tableName, string primaryKey, object primaryKeyValue, Dictionary<string, object> parameters);

        #endregion
    }
}
