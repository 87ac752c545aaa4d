namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Identies if a property is null or not
    /// </summary>
    internal enum NullLabel : byte
    {
        /// <summary>
        /// The byte values follow declaration order, with IsNull as 0 and IsNotNull as 1.
        /// </summary>
        IsNull,
        IsNotNull
    }
}
