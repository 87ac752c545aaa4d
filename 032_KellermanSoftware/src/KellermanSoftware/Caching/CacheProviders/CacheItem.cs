using System;

namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    /// One persisted cache entry; the class sets no defaults, so CacheGuid and Data start null
    /// until a store fills them.
    /// </summary>
    public class CacheItem
    {
        /// <summary>
        /// Guid associated with each row
        /// </summary>
        public string CacheGuid;

        /// <summary>
        /// The data that was put into the cache
        /// </summary>
        public byte[] Data;

        /// <summary>
        /// Id of each row
        /// </summary>
        public long Id { get; set; }
    }
}
