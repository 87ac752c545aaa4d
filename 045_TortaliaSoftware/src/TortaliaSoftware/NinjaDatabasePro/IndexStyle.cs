namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Describes the type of index an index can be. Unique indexes must have a unique key and non unique can have duplicate keys.
    /// </summary>
    public enum IndexStyle
    {
        /// <summary>
        /// Indicates you cannot insert duplicate keys into the index
        /// </summary>
        Unique,

        /// <summary>
        /// Indicates you can insert duplicate keys into the index
        /// </summary>
        NonUnique,
    }
}
