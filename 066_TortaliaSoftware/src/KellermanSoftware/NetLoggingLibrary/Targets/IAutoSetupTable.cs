namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// Implements methods for creating tables
    /// </summary>
    public interface IAutoSetupTable
    {
        /// <summary>
        /// Automatically attempts to create the table if it doesn't exist
        /// </summary>
        bool AutoCreateTable { get; set; }

        /// <summary>
        /// Does the table already exist
        /// </summary>
        /// <param name="tableName">The table name</param>
        /// <returns></returns>
        bool TableExists(string tableName);

        /// <summary>
        /// Automatically create a table in the current database context
        /// </summary>
        /// <param name="tableName">The name of the table to create</param>
        void CreateTable(string tableName);
    }
}
