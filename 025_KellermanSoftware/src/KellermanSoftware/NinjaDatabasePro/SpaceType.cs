namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Stored as a byte and used as the first lookup key in UnusedSpacesManager, so the same offset
    /// can be free under different types.
    /// </summary>
    internal enum SpaceType : byte
    {
        /// <summary>
        /// Space that can be used immediately
        /// </summary>
        Normal,

        /// <summary>
        /// This space will only be usable after a commit
        /// </summary>
        FreeOnCommit,

        /// <summary>
        /// This space will only be usable after a rollback
        /// </summary>
        FreeOnRollback,

        /// <summary>
        /// This space is used for index padding
        /// </summary>
        IndexPadding
    }
}
