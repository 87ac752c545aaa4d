/*
 * Keeps byte-array entries keyed by string in memory and tracks their summed Size against MaxSize.
 * Put adds or replaces an entry, then empties the whole store if the total exceeds MaxSize. Get
 * first drops entries idle longer than Expiry, at most once per Expiry window, then refreshes the
 * hit's access time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TortaliaSoftware.NinjaDatabasePro;

#pragma warning disable 1591

namespace Caching
{
    internal sealed class CacheStore
    {
        private Dictionary<string, CacheEntry> _cachedObjects;

        private DateTime _lastPurge;

        private long _totalCachedLength;

        public long MaxSize { get; set; }

        public TimeSpan Expiry { get; set; }

        public CacheStore()
        {
            _cachedObjects = new Dictionary<string, CacheEntry>();
            _lastPurge = DateTime.MinValue;
            SetDefaults();
        }

        private void SetDefaults()
        {
            SetDefaultCacheSize();
            SetDefaultPurgeTime();
        }

        private void SetDefaultPurgeTime()
        {
            Expiry = new TimeSpan(0, 20, 0);
        }

        private void SetDefaultCacheSize()
        {
            //1MB
            MaxSize = 1024000;
        }

        public void Clear()
        {
            _cachedObjects = new Dictionary<string, CacheEntry>();
            _totalCachedLength = 0;
        }

        /// <summary>
        /// Replacing a key subtracts the old entry's Size before adding the new one, so the total
        /// counts each key once; with MaxSize 0 or less nothing is stored.
        /// </summary>
        public void Put(string guid, CacheEntry data)
        {
            if (MaxSize > 0)
            {
                if (_cachedObjects.ContainsKey(guid))
                {
                    _totalCachedLength -= _cachedObjects[guid].Size;
                    _cachedObjects[guid] = data;
                }
                else
                {
                    _cachedObjects.Add(guid, data);
                }

                _totalCachedLength += data.Size;
            }

            Purge();
        }

        public void Remove(string guid)
        {
            if (_cachedObjects.ContainsKey(guid))
            {
                _totalCachedLength -= _cachedObjects[guid].Size;
                _cachedObjects.Remove(guid);
            }
        }

        public byte[] Get(string guid)
        {
            PurgeBytesOlderThan();

            if (!_cachedObjects.ContainsKey(guid))
                return null;

            //Update last access
            _cachedObjects[guid].LastAccessed = DateTime.Now;
            return _cachedObjects[guid].Data;
        }

        private void Purge()
        {
            if (_totalCachedLength <= MaxSize)
                return;

            // Overflow clears everything, including the entry just put: with MaxSize 1024000,
            // putting 600000 then 500000 bytes gives 1100000 and empties the store.
            Clear();
        }

        private void PurgeBytesOlderThan()
        {
            if (_totalCachedLength == 0)
                return;

            DateTime compare = DateTime.Now;

            // _lastPurge starts at MinValue, so the first Get with data sweeps; later sweeps wait
            // until more than Expiry has passed.
            TimeSpan span = compare - _lastPurge;
            if (span.TotalMinutes > Expiry.TotalMinutes)
            {
                compare = compare.AddMinutes(-Expiry.TotalMinutes);
                // ToList snapshots the pairs so removing from the dictionary inside the loop is
                // allowed; entries last touched at or before now minus Expiry are removed.
                foreach (var pair in _cachedObjects.ToList())
                {
                    if (pair.Value.LastAccessed <= compare)
                    {
                        _totalCachedLength -= pair.Value.Size;
                        _cachedObjects.Remove(pair.Key);
                    }
                }

                _lastPurge = DateTime.Now;
            }
        }

    }
}
