namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Hook provider for adding behaviors when reading, writing, or deleting records
    /// </summary>
    public interface IRecordHook
    {
        /// <summary>
        /// Called after reading a row, before inserting, before updating, and after deletion
        /// </summary>
        /// <param name="table"></param>
        /// <param name="objectValue"></param>
        void ProcessRecordHook(Table table, object objectValue);
    }
}
