using System;

namespace KellermanSoftware.NinjaWinRTDatabase.Cache
{
    /// <summary>
    /// Represent an item in the cache file
    /// </summary>
    internal sealed class SimpleCacheItem
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bytes"></param>
        public SimpleCacheItem(byte[] bytes)
        {
            // A new item counts as just used, so it lasts a full expiry period.
            this.LastUsed = DateTime.Now;
            this.Bytes = bytes;
            // A null byte array counts as size zero so the cache total stays valid.
            this.Size = bytes == null ? 0 : bytes.Length;
        }

        /// <summary>
        /// Gets the bytes stored in cache
        /// </summary>
        public byte[] Bytes { get; private set; }

        /// <summary>
        /// Gets the total size of the bytes stored in cache
        /// </summary>
        public long Size { get; private set; }

        /// <summary>
        /// Gets or sets the last time the cache item was used
        /// </summary>
        public DateTime LastUsed { get; set; }
    }
}
