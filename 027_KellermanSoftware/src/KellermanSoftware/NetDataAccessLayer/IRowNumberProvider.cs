namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Support for databases that support Row Number Clauses (Used for SQL Server 2000)        
    /// </summary>
    internal interface IRowNumberProvider
    {
        /// <summary>
        /// Returns the SQL for the Row Number clause
        /// </summary>
        /// <param name="maxRecords">The database limit</param>
        /// <returns></returns>
        string GetRowNumberClause(long maxRecords);
    }
}
