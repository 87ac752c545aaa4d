namespace TortaliaSoftware.Caching
{
    /// <summary>
    /// Order in which objects are scavenged
    /// </summary>
    public enum ScavengingType
    {
        /// <summary>
        /// Explicit values. Do not renumber if settings are persisted.
        /// </summary>
        LeastFrequentlyUsed = 0,
        Oldest = 1,
        LeastRecentlyUsed = 2,
        LargestSizeInBytes = 3,
        SmallestSizeInBytes = 4,
    }
}
