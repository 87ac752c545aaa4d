using System;
using System.Collections.Generic;
using System.Linq;

namespace Indexing
{
    /// <summary>
    /// The object cache of the engine: the stored bytes of records read or written lately, by
    /// cache key. Entries unused for longer than the expiration time are dropped; when the bytes
    /// held pass the maximum size the whole cache is emptied; a maximum size of 0 caches nothing.
    /// </summary>
    internal sealed class FreeSpaceManager
    {
        private Dictionary<string, Entry> cache = new Dictionary<string, Entry>();
        private long cacheSize;
        private long maxCacheSize;
        private TimeSpan expirationTime;
        private DateTime lastExpiration = DateTime.MinValue;

        public FreeSpaceManager()
        {
            maxCacheSize = 1024 * 5000;
            expirationTime = new TimeSpan(0, 20, 0);
        }

        public long GetMaxCacheSize()
        {
            return maxCacheSize;
        }

        public void SetMaxCacheSize(long value)
        {
            maxCacheSize = value;
            ExpireWhenFull();
        }

        public TimeSpan GetExpirationTime()
        {
            return expirationTime;
        }

        public void SetExpirationTime(TimeSpan value)
        {
            expirationTime = value;
        }

        public void Clear()
        {
            cache = new Dictionary<string, Entry>();
            cacheSize = 0;
        }

        public void Set(string key, ColumnMetadata value)
        {
            if (maxCacheSize > 0)
            {
                Remove(key);
                var entry = new Entry { Bytes = value.GetBytes(), LastUsed = DateTime.Now };
                cache.Add(key, entry);
                cacheSize += entry.Bytes.Length;
            }

            ExpireWhenFull();
        }

        public void Remove(string key)
        {
            Entry entry;
            if (cache.TryGetValue(key, out entry))
            {
                cacheSize -= entry.Bytes.Length;
                cache.Remove(key);
            }
        }

        public byte[] Get(string key)
        {
            ExpireOldEntries();

            Entry entry;
            if (!cache.TryGetValue(key, out entry))
                return null;

            entry.LastUsed = DateTime.Now;
            return entry.Bytes;
        }

        private void ExpireWhenFull()
        {
            if (cacheSize > maxCacheSize)
                Clear();
        }

        private void ExpireOldEntries()
        {
            if (cacheSize == 0)
                return;

            DateTime now = DateTime.Now;

            // The scan runs at most once per expiration period.
            if (now - lastExpiration > expirationTime)
            {
                DateTime oldest = now - expirationTime;

                foreach (var item in cache.Where(c => c.Value.LastUsed <= oldest).ToList())
                    Remove(item.Key);

                lastExpiration = now;
            }
        }

        private sealed class Entry
        {
            public byte[] Bytes;
            public DateTime LastUsed;
        }

        /// <summary>
        /// Row count, offset, size and revision of a PageHeader.
        /// </summary>
        internal sealed class HeaderFields
        {
            internal int RowCount;
            internal long Offset;
            internal long Size;
            internal long Revision;
        }
    }
}
