namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Support for sequences and triggers
    /// </summary>        
    internal interface ISequence
    {
        /// <summary>
        /// Get sequence for create
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        string GetCreateSequenceSql(string tableName);

        /// <summary>
        /// Get Create trigger
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        string GetCreateTriggerSql(string tableName);

        /// <summary>
        /// Get sequnce for drop
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        string GetDropSequenceSql(string tableName);

        /// <summary>
        /// Get Drop trigger
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        string GetDropTriggerSql(string tableName);
    }
}
