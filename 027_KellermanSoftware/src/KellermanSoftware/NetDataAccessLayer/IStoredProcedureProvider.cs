using System;
using System.Collections.Generic;
using System.Data;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Stored procedure support
    /// </summary>
    public interface IStoredProcedureProvider
    {
        /// <summary>
        /// Returns a sproc SQL scalar such as COUNT(1)
        /// </summary>
        /// <param name="storedProcedure"></param>
        /// <returns></returns>
        object ExecuteScalarSproc(string storedProcedure, Dictionary<string, object> parameters);

        /// <summary>
        /// Execute a stored procedure. 
        /// </summary>
        int ExecuteNonQuerySproc(string storedProcedure, List<IDbDataParameter> parameters);

        /// <summary>
        /// Execute a stored procedure.
        /// </summary>
        int ExecuteNonQuerySproc(string storedProcedure, Dictionary<string, object> parameters);

        /// <summary>
        /// Returns true if the given stored procedure name exists in the database
        /// </summary>
        bool StoredProcedureExists(string storedProcedureName);

        /// <summary>
        /// Returns the result of a stored procedure as a list of Dictionary objects
        /// Dictionary Keys are fields in the table
        /// Dictionary Values are the actual values of the field
        /// </summary>
        /// <returns></returns>        
        List<Dictionary<string, object>> LoadFromSproc(string storedProcedure,  Dictionary<string, object> parameters);

        /// <summary>
        /// Execute a stored procedure. Calls ExecuteNonQuerySproc(String,Dictionary(Of String, Object))
        /// </summary>
        int ExecuteNonQuerySproc(string storedProcedure);

        /// <summary>
        /// Returns a SQL scalar such as COUNT(1)
        /// </summary>
        /// <param name="storedProcedure"></param>
        /// <returns></returns>
        object ExecuteScalarSproc(string storedProcedure);

        /// <summary>
        /// Returns the result of a stored procedure as a list of Dictionary objects
        /// Each Record is a dictionary with the key being the field name and the value being the field value
        /// </summary>
        /// <returns></returns>        
        List<Dictionary<string, object>> LoadFromSproc(string storedProcedure);
    }
}
