using System;
using System.Collections.Generic;
using System.Linq;

namespace KellermanSoftware.NinjaWinRTDatabase.Cache
{
    /// <summary>
    /// A very simple cache for the file access
    /// </summary>
    internal sealed class SimpleCache
    {
        private Dictionary<string, SimpleCacheItem> _cache = new Dictionary<string, SimpleCacheItem>();
        private long _cacheSize;
        private DateTime _lastCacheExpirationTime = DateTime.MinValue;

        /// <summary>
        /// Constructor
        /// </summary>
        public SimpleCache()
        {
            Initialize();
        }

        private void Initialize()
        {
            InitializeMaxCacheSize();
            InitializeCacheExpiration();
        }

        /// <summary>
        /// Gets or sets the maximum cache size in bytes.  When exceeded, the cache is cleared.
        /// </summary>
        public long MaxCacheSize
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the cache expiration time.  If the cache isn't checked before this time has
        /// elapsed all data will be removed from cache.
        /// </summary>
        public TimeSpan CacheExpirationTime
        {
            get; set;
        }
        
        private void InitializeCacheExpiration()
        {
            // Twenty minutes.
            CacheExpirationTime = new TimeSpan(0, 20, 0);

        }

        private void InitializeMaxCacheSize()
        {
            // 1024 * 5000 = 5,120,000 bytes, about 4.9 MB.
            MaxCacheSize = 1024 * 5000;
        }

        /// <summary>
        /// Clears all values from the cache
        /// </summary>
        public void ClearCache()
        {
            _cache = new Dictionary<string, SimpleCacheItem>();
            _cacheSize = 0;
        }

        /// <summary>
        /// Saves a simple cache item to the cache with the specified key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="item"></param>
        public void Save(string key, SimpleCacheItem item)
        {
            // A maximum of zero or less turns caching off, but the full check below still runs.
            if (MaxCacheSize > 0)
            {
                if (_cache.ContainsKey(key))
                {
                    // Take off the old item's size before replacing it so the running total still
                    // equals the sum of the stored sizes.
                    _cacheSize -= _cache[key].Size;
                    _cache[key] = item;
                }
                else
                {
                    _cache.Add(key, item);
                }

                _cacheSize += item.Size;
            }

            // There is no eviction of single items; going over the limit empties the whole cache,
            // including the item just saved.
            ExpireWhenCacheFull();
        }

        /// <summary>
        /// Removes an item from the cache
        /// </summary>
        /// <param name="key"></param>
        public void Remove(string key)
        {
            if (_cache.ContainsKey(key))
            {
                _cacheSize -= _cache[key].Size;
                _cache.Remove(key);
            }
        }

        /// <summary>
        /// Loads data from the cache
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public byte[] Load(string key)
        {
            // Expiry only runs when something is loaded, so an idle cache keeps its data until the
            // next load.
            ExpireByCacheExpirationTime();

            if (!_cache.ContainsKey(key))
            {
                return null;
            }

            var item = _cache[key];
            // Refreshing the use time keeps an item alive through the next time-based expiry.
            item.LastUsed = DateTime.Now;
            return _cache[key].Bytes;
        }

        private void ExpireWhenCacheFull()
        {
            if (_cacheSize <= MaxCacheSize)
            {
                return;
            }

            // Clears everything rather than the oldest items, so one large save can drop the whole
            // cache.
            ClearCache();
        }

        private void ExpireByCacheExpirationTime()
        {
            //Don't expire if the cache size is 0
            if (_cacheSize == 0)
            {
                return;
            }

            var current = DateTime.Now;

            //if greater than expiration time or never checked
            var span = current - _lastCacheExpirationTime;
            // The first load after construction always scans, because the last check starts at
            // DateTime.MinValue.
            if (span.TotalMinutes > CacheExpirationTime.TotalMinutes)
            {
                // Cutoff time: with a 20 minute expiry, items last used at or before now minus 20
                // minutes are removed.
                current = current.AddMinutes(-CacheExpirationTime.TotalMinutes);

                // ToList takes a copy so entries can be removed while looping.
                foreach (var item in _cache.ToList())
                {
                    if (item.Value.LastUsed <= current)
                    {
                        _cacheSize -= item.Value.Size;
                        _cache.Remove(item.Key);
                    }
                }

                _lastCacheExpirationTime = DateTime.Now;
            }
        }
    }
}
