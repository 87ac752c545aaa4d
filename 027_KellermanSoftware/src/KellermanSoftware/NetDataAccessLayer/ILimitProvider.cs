namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Support for a database that supports limit clauses
    /// </summary>    
    public interface ILimitProvider
    {
        /// <summary>
        /// Returns the SQL for the limit clause
        /// </summary>
        /// <param name="maxRecords">The database limit</param>
        /// <returns></returns>
        string GetLimitClause(long maxRecords);
    }
}
