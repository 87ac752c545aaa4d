namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// The type of space described in the DynamicBuffer
    /// </summary>
    internal enum SpaceType : byte
    {

        /// <summary>
        /// Regular free space
        /// </summary>
        Normal,

        /// <summary>
        /// Only space free on commit but not free on rollback
        /// </summary>
        FreeOnCommit,

        /// <summary>
        /// Only space free on rollback but not free on commit
        /// </summary>
        FreeOnRollback,

        /// <summary>
        /// Padding between bytes because index values can never burst the buffer
        /// </summary>
        IndexPadding
    }
}
