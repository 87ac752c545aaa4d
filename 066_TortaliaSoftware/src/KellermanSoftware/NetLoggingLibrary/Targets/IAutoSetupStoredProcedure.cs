namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// Implements methods for creating stored procedures
    /// </summary>
    public interface IAutoSetupStoredProcedure
    {
        /// <summary>
        /// Automatically attempts to create the stored procedure if it doesn't exist
        /// </summary>
        bool AutoCreateStoredProcedure { get; set; }

        /// <summary>
        /// Stored procedure name to use
        /// </summary>
        string StoredProcedureName { get; set; }

        /// <summary>
        /// Does the stored procedure already exist
        /// </summary>
        /// <param name="storedProcedureName">The stored procedure name</param>
        /// <returns></returns>
        bool StoredProcedureExists(string storedProcedureName);

        /// <summary>
        /// Automatically create a stored procedure in the current database context
        /// </summary>
        /// <param name="storedProcedureName">The name of the stored procedure to create</param>
        /// <param name="tableName">The database table the stored procedure should insert log messages into</param>
        void CreateStoredProcedure(string storedProcedureName, string tableName);
    }
}
