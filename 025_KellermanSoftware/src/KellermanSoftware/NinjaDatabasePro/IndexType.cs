namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Indicates the type of key. Primary keys must exist and be unique
    /// Foreign keys are not enforced, don't need to exist and and are not unique
    /// </summary>
    internal enum IndexType : byte
    {
        PrimaryKey,
        ForeignKey,
        DeletedPrimaryKey,
        DeletedForeignKey
    }
}
