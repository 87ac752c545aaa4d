namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Support for paging
    /// </summary>
    public interface IPagingProvider
    {
        /// <summary>
        /// Returns the SQL for paging
        /// </summary>        
        string GetPagingSql(PagingParameters pagingParameters);
    }
}
