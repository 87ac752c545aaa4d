using System;
using System.Collections.Generic;
using System.Data;

namespace TortaliaSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Summary description for NullStoredProcedureProvider
    /// </summary>
    public class NullStoredProcedureProvider : IStoredProcedureProvider
    {
        #region IStoredProcedureProvider Interface Members

        /// <summary>
        /// One message for every member, so callers handling NotSupportedException get the same
        /// text from any stored procedure call on this backend.
        /// </summary>
        private const string NO_SPROCS = "This database does not support stored procedures";

        /// <summary>
        /// Execute a stored procedure that returns no results
        /// </summary>
        /// <param name="storedProcedure">The stored procedures name</param>
        public int ExecuteNonQuerySproc(string storedProcedure)
        {
            // Throws before the name is examined, so a null, empty or unknown procedure name gives
            // the same error rather than an argument exception.
            throw new NotSupportedException(NO_SPROCS);
        }

        /// <summary>
        /// Execute a stored procedure that returns a single value
        /// </summary>
        /// <param name="storedProcedure">The stored procedures name</param>
        /// <returns>The stored procedure result</returns>
        public object ExecuteScalarSproc(string storedProcedure)
        {
            throw new NotSupportedException(NO_SPROCS);
        }

        /// <summary>
        /// Return the results of a stored procedure
        /// </summary>
        /// <param name="storedProcedure">The stored procedures name</param>
        public List<Dictionary<string, object>> LoadFromSproc(string storedProcedure)
        {
            // No empty list is returned; a caller that loops over the result never reaches the
            // loop.
            throw new NotSupportedException(NO_SPROCS);
        }

        /// <summary>
        /// Execute a stored procedure that returns a single value
        /// </summary>
        /// <param name="storedProcedure">The stored procedures name</param>
        /// <param name="parameters">List of parameters with key being the parameter name and value the data</param>
        /// <returns>The stored procedure result</returns>
        public object ExecuteScalarSproc(string storedProcedure, Dictionary<string, object> parameters)
        {
            // The parameters dictionary is never read, so null or duplicate entries make no
            // difference to the outcome.
            throw new NotSupportedException(NO_SPROCS);
        }

        /// <summary>
        /// Execute a stored procedure that returns no results
        /// </summary>
        /// <param name="storedProcedure">The stored procedures name</param>
        /// <param name="parameters">The stored procedure parameters</param>
        public int ExecuteNonQuerySproc(string storedProcedure, List<IDbDataParameter> parameters)
        {
            // The parameter list is left untouched; nothing is added to or taken from it before
            // the throw.
            throw new NotSupportedException(NO_SPROCS);
        }

        /// <summary>
        /// Execute a stored procedure that returns no results
        /// </summary>
        /// <param name="storedProcedure">The stored procedures name</param>
        /// <param name="parameters">List of parameters with key being the parameter name and value the data</param>
        public int ExecuteNonQuerySproc(string storedProcedure, Dictionary<string, object> parameters)
        {
            throw new NotSupportedException(NO_SPROCS);
        }

        /// <summary>
        /// Returns true if a sproc exists in the database
        /// </summary>
        /// <param name="storedProcedureName">Name of sproc</param>
        /// <returns>True if exists</returns>
        public bool StoredProcedureExists(string storedProcedureName)
        {
            // Throws rather than returning false, so an existence check cannot be used to probe
            // support and then fall back quietly; callers must catch NotSupportedException.
            throw new NotSupportedException(NO_SPROCS);
        }

        /// <summary>
        /// Return the results of a stored procedure
        /// </summary>
        /// <param name="storedProcedure">The stored procedures name</param>
        /// <param name="parameters">List of parameters with key being the parameter name and value the data</param>
        public List<Dictionary<string, object>> LoadFromSproc(string storedProcedure,
            Dictionary<string, object> parameters)
        {
            throw new NotSupportedException(NO_SPROCS);
        }

        /// <summary>
        /// Returns a set of records based on a parameters dictionary for an sproc that returns multiple items. 
        /// </summary>
        public List<Dictionary<string, object>> GetRecordsFromSproc(string storedProcedureName,
            Dictionary<string, object> parameters)
        {
            // Like LoadFromSproc, this gives no rows at all, not an empty set.
            throw new NotSupportedException(NO_SPROCS);
        }

        #endregion
    }
}
