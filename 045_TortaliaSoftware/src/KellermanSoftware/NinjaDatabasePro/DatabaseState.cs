namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Marks if the database is closed, open, or in a transaction
    /// </summary>
    internal enum DatabaseState : byte
    {
        /// <summary>
        /// The values follow declaration order starting at zero. Reordering or inserting members
        /// changes the stored byte values.
        /// </summary>
        Open,
        Transaction,
        Closed
    }
}
