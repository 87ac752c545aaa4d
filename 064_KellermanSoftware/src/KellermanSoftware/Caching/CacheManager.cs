/*
 * Keeps byte-array pages in memory under string keys and tracks the summed entry size in a shared
 * CacheInfo. StorePage and RemovePage keep that total in step with the entries. StorePage clears
 * the whole cache once the total passes the size limit. GetPageData first sweeps out entries
 * stamped on or before an age cutoff, then restamps and returns a hit, or returns null on a miss.
 * The limits default to 5,120,000 and twenty minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.Caching
{
    internal sealed class CacheManager
    {
        /// <summary>
        /// Compared against CacheInfo.Size; at zero or less, StorePage stores nothing.
        /// </summary>
        private long maxSize;
        private TimeSpan maxAge;
        private RecordKey.CacheInfo cacheInfo;

        [SpecialName]
        public long GetMaxSize()
        {
            return maxSize;
        }

        [SpecialName]
        public void SetMaxSize(long value)
        {
            maxSize = value;
        }

        [SpecialName]
        public TimeSpan GetMaxAge()
        {
            return maxAge;
        }

        [SpecialName]
        public void SetMaxAge(TimeSpan value)
        {
            maxAge = value;
        }

        public CacheManager()
        {
            cacheInfo = new RecordKey.CacheInfo();
            Dictionary<string, CacheEntry> entries = new Dictionary<string, CacheEntry>();
            cacheInfo.Entries = entries;
            DateTime lastUpdated = DateTime.MinValue;
            cacheInfo.LastUpdated = lastUpdated;
            this.Initialize();
        }

        private void Initialize()
        {
            this.ApplyDefaultMaxSize();
            this.ApplyDefaultMaxAge();
        }

        private void ApplyDefaultMaxAge()
        {
            this.SetMaxAge(new TimeSpan(0, 20, 0));
        }

        private void ApplyDefaultMaxSize()
        {
            this.SetMaxSize(5120000L);
        }

        /// <summary>
        /// Drops all entries and zeroes Size but leaves LastUpdated unchanged.
        /// </summary>
        public void Reset()
        {
            Dictionary<string, CacheEntry> entries = new Dictionary<string, CacheEntry>();
            cacheInfo.Entries = entries;
            cacheInfo.Size = 0L;
        }

        public void StorePage(string key, CacheEntry entry)
        {
            if (this.GetMaxSize() > 0L)
            {
                // A replaced entry's old size is subtracted first, so Size stays the sum of the
                // current entries: 1000 with an old 100 entry swapped for a 150 entry gives 1050.
                if (cacheInfo.Entries.ContainsKey(key))
                {
                    cacheInfo.Size = cacheInfo.Size - cacheInfo.Entries[key].GetSize();
                    cacheInfo.Entries[key] = entry;
                }
                else
                    cacheInfo.Entries.Add(key, entry);
                cacheInfo.Size = cacheInfo.Size + entry.GetSize();
            }
            // Runs even when nothing was stored, so lowering the max size below the current total
            // clears the cache on the next store.
            this.TrimIfOverLimit();
        }

        public void RemovePage(string key)
        {
            // Unknown keys are ignored, leaving Size untouched.
            if (cacheInfo.Entries.ContainsKey(key))
            {
                cacheInfo.Size = cacheInfo.Size - cacheInfo.Entries[key].GetSize();
                cacheInfo.Entries.Remove(key);
            }
        }

        public byte[] GetPageData(string key)
        {
            CacheEntry entry;
            // Sweeping before the lookup means an expired entry yields null rather than stale
            // data.
            this.RemoveExpiredEntries();
            if (cacheInfo.Entries.ContainsKey(key))
            {
                entry = cacheInfo.Entries[key];
                // Restamping on each hit keeps entries that are still being read from falling
                // behind the cutoff.
                entry.SetTimestamp(MemoryStorageStream.GetTimestamp('/', 20));
                return cacheInfo.Entries[key].GetData();
            }
            else
                return null;
        }

        /// <summary>
        /// Any total above the limit discards every entry, including the one just stored: 5,000,000
        /// plus a 200,000 entry gives 5,200,000, which exceeds 5,120,000 and empties the cache.
        /// </summary>
        private void TrimIfOverLimit()
        {
            if (cacheInfo.Size > this.GetMaxSize())
                this.Reset();
        }

        private void RemoveExpiredEntries()
        {
            if (cacheInfo.Size == 0L)
                return;
            DateTime cutoff = MemoryStorageStream.GetTimestamp('Ě', 289);
            TimeSpan sinceLastUpdate = RandomAccessStreamAdapter.SubtractTimes(cutoff, cacheInfo.LastUpdated, 'Ȉ', 'Ȗ');
            TimeSpan age = this.GetMaxAge();
            // The sweep runs only when the elapsed minutes exceed the max age in minutes.
            if (RecordKey.GetTotalMinutes(ref sinceLastUpdate, 652, 'ʐ') > RecordKey.GetTotalMinutes(ref age, 331, 'ŗ'))
            {
                TimeSpan ageForCutoff = this.GetMaxAge();
                cutoff = CacheStore.AddMinutesTo(ref cutoff, -MemoryStorage.GetDurationMilliseconds(ref ageForCutoff, 781, 'ͱ'), 139, 180);
                // Iterates over a list copy so removing from the dictionary inside the loop does
                // not break enumeration.
                foreach (KeyValuePair<string, CacheEntry> item in System.Linq.Enumerable.ToList<KeyValuePair<string, CacheEntry>>(cacheInfo.Entries))
                {
                    if (ColumnMapping.IsOnOrBefore(item.Value.GetTimestamp(), cutoff, 515, 546))
                    {
                        cacheInfo.Size = cacheInfo.Size - item.Value.GetSize();
                        cacheInfo.Entries.Remove(item.Key);
                    }
                }
                // Set only after a sweep, so later calls skip sweeping until the gate above passes
                // again.
                cacheInfo.LastUpdated = DateTime.Now;
            }
        }
    }
}
