namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Support for getting the top N records in a query
    /// </summary>
    public interface ITopProvider
    {
        /// <summary>
        /// Returns the SQL for the Top clause
        /// </summary>
        /// <param name="maxRecords"></param>
        /// <returns></returns>
        string GetTopClause(long maxRecords);
    }
}
