namespace TortaliaSoftware.Caching
{
    /// <summary>
    /// How a cached object expires
    /// </summary>
    public enum ExpirationType
    {
        /// <summary>
        /// The values are explicit, so keep them fixed if they are stored with cached items.
        /// </summary>
        Absolute = 0,
        Sliding = 1,
        AssemblyVersion = 2,
        Never = 3,
    }
}
