namespace KellermanSoftware.NetCachingLibrary
{
    /// <summary>
    /// Scavenging is used to remove items in the cache due to old age or size constraints of the cache
    /// </summary>
    public enum ScavengingType
    {
        /// <summary>
        /// Remove the oldest items first in the cache
        /// </summary>
        Oldest,

        /// <summary>
        /// Remove the least recently used cache items first
        /// </summary>
        LeastRecentlyUsed,

        /// <summary>
        /// Remove the largest items first
        /// </summary>
        LargestSizeInBytes,

        /// <summary>
        /// Remove the smallest items first
        /// </summary>
        SmallestSizeInBytes
    }
}
