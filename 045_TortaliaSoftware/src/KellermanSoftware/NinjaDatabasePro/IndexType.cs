namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// We store our index data in the database as a Dictionary<int, IndexData>.  The key value in the dictionary
    /// is a label to describe the type of data we are storing
    /// </summary>
    internal enum IndexType : byte
    {
        /// <summary>
        /// Members are numbered from zero in declaration order. These byte values act as dictionary
        /// labels, so existing members must keep their positions.
        /// </summary>
        PrimaryKey,
        ForeignKey,
        DeletedPrimaryKey,
        DeletedForeignKey,
    }
}
