namespace Indexing
{
    /// <summary>
    /// Kind of a space block in the data file; stored as one byte in the record list.
    /// </summary>
    internal enum BlockKind : byte
    {
        Empty,
        Free,
        Padding,
        Index,
        Data,
        Transaction,
        BadRecord
    }

    /// <summary>
    /// The state byte at offset 8 of the index file.
    /// </summary>
    internal enum BulkState : byte
    {
        None,
        Open,
        Active,
        InTransaction,
        Closed
    }

    /// <summary>
    /// The flags byte at offset 9 of the index file: Running while a session has the file open.
    /// </summary>
    internal enum ShutdownFlag : byte
    {
        Running,
        ShutDown
    }
}
