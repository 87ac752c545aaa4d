namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Controls how cache items are scavenged (removed) when the cache is cleaned
    /// </summary>
    public enum ScavengingType
    {
        /// <summary>
        /// Objects used the least get scavenged first (default)
        /// </summary>
        LeastFrequentlyUsed = 0,
        /// <summary>
        /// Oldest cached objects are scavenged first
        /// </summary>
        Oldest = 1,
        /// <summary>
        /// Least recently used objects are scavenged first
        /// </summary>
        LeastRecentlyUsed = 2,
        /// <summary>
        /// Objects with the largest size (in bytes) are scavenged first
        /// </summary>
        LargestSizeInBytes = 3,
        /// <summary>
        /// Objects with the smallest size (in bytes) are scavenged first
        /// </summary>
        SmallestSizeInBytes = 4
    }
}
