/*
 * Holds byte arrays under string keys and tracks their total size. Save adds or replaces an item.
 * Once the running total exceeds MaxCacheSize, it empties the whole cache instead of evicting
 * single items. Load first runs a time-based sweep, at most once per CacheExpirationTime, that
 * drops items not used within that span. It then returns the bytes and refreshes the item's
 * LastUsed. The defaults are 5,120,000 bytes and 20 minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.WindowsPhoneSerialization;

namespace KellermanSoftware.NinjaWinRTDatabase.Cache
{
    /// <summary>
    /// Stores outgoing serialization data
    /// </summary>
    internal sealed class SimpleCache
    {
        #region Public Properties

        /// <summary>
        /// The maximum size of the cache
        /// </summary>
        public long MaxCacheSize { get; set; }

        /// <summary>
        /// How long objects stay in the cache
        /// </summary>
        public TimeSpan CacheExpirationTime { get; set; }

        #endregion

	
        #region Private Fields

        /// <summary>
        /// Not readonly, because ClearCache swaps in a new dictionary.
        /// </summary>
        private Dictionary<string, SimpleCacheItem> _cache = new Dictionary<string, SimpleCacheItem>();
        private DateTime _lastCacheExpirationTime = DateTime.MinValue;
        /// <summary>
        /// Sum of Size over the stored items; Save, Remove and the expiry sweep each keep it in
        /// step.
        /// </summary>
        private long _cacheSize;

        #endregion

        #region Construction

        public SimpleCache()
        {
            Initialize();
        }

        #endregion

        #region Private Methods

        //Defaults
        private void Initialize()
        {
            InitializeMaxCacheSize();
            InitializeCacheExpiration();
        }

        private void InitializeCacheExpiration()
        {
            CacheExpirationTime = new TimeSpan(0, 20, 0);
        }

        private void InitializeMaxCacheSize()
        {
            MaxCacheSize = 5120000; //5MB
        }

        #endregion

        #region Public Methods
        
        public void ClearCache()
        {
            _cache = new Dictionary<string, SimpleCacheItem>();
            _cacheSize = 0;
        }

        public void Save(string key, SimpleCacheItem item)
        {
            // A MaxCacheSize of 0 or less stops anything from being stored, but
            // ExpireWhenCacheFull still runs.
            if (MaxCacheSize > 0)
            {
                if (_cache.ContainsKey(key))
                {
                    // Subtracts the replaced item's size first so only the new item is counted;
                    // for example, replacing 100 bytes with 40 changes the total by -60.
                    _cacheSize -= _cache[key].Size;
                    _cache[key] = item;
                }
                else
                {
                    _cache.Add(key, item);
                }
            
                _cacheSize += item.Size;
            }
         
            // Clears everything, including the item just saved, once the total passes the limit. A
            // single item larger than MaxCacheSize is therefore never kept.
            ExpireWhenCacheFull();
        }

        public void Remove(string key)
        {
            if (_cache.ContainsKey(key))
            {
                _cacheSize -= _cache[key].Size;
                _cache.Remove(key);
            }
        }

        public byte[] Load(string key)
        {
            // The sweep runs before the lookup, so an expired item comes back as a miss (null).
            ExpireByCacheExpirationTime();

            if (!_cache.ContainsKey(key)) 
                return null;

            var item = _cache[key];
            // Refreshing LastUsed keeps items that are read often out of the time-based sweep. An
            // item stored with null bytes also returns null here.
            item.LastUsed = DateTime.Now;
            return _cache[key].Bytes;
            
        }

        private void ExpireWhenCacheFull()
        {
            if (_cacheSize <= MaxCacheSize) 
                return;

            ClearCache();
        }

        private void ExpireByCacheExpirationTime()
        {
            // An empty cache skips the sweep and leaves the last-sweep time unchanged.
            if (_cacheSize == 0)
                return;

            var now = DateTime.Now;
            var checkTime = now - _lastCacheExpirationTime;

            // Sweeps only when more than CacheExpirationTime has passed since the previous sweep.
            // Because _lastCacheExpirationTime starts at DateTime.MinValue, the first Load on a
            // non-empty cache sweeps.
            if (checkTime.TotalMinutes > CacheExpirationTime.TotalMinutes)
            {
                // Now becomes the cutoff. With the 20-minute default, a Load at 10:30 drops items
                // last used at or before 10:10.
                now = now.AddMinutes(-CacheExpirationTime.TotalMinutes);

                // ToList takes a snapshot of the pairs so entries can be removed from the
                // dictionary during the loop.
                var expired = _cache.ToList();

                foreach (var keyPair in expired)
                {
                    if (keyPair.Value.LastUsed <= now)
                    {
                        _cacheSize -= keyPair.Value.Size;
                        _cache.Remove(keyPair.Key);
                    }
                }

                _lastCacheExpirationTime = DateTime.Now;
            }
        }
        #endregion
    }
}
