using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Caching;

namespace KellermanSoftware.NetCachingLibrary.CacheProviders
{
    /// <summary>
    /// Provides access to the in memory object cache
    /// </summary>
    public class MemoryCacheProvider : BaseCacheProvider
    {
        private int _maxMegabytes;
        private long _maxCacheItems;

        /// <summary>
        /// 1 - 2147483647 The memory limit in megabytes used for each named cache region
        /// </summary>
        public override int MaxMegabytes
        {
            get
            {
                return _maxMegabytes;
            }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException($"{nameof(MaxMegabytes)} must be greater than zero for the MemoryCacheProvider");

                _maxMegabytes = value;
            }
        }

        /// <summary>
        /// The maximum number of cached items; must be greater than zero
        /// </summary>
        public override long MaxCacheItems
        {
            get
            {
                return _maxCacheItems;
            }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException($"{nameof(MaxCacheItems)} must be greater than zero for the MemoryCacheProvider");

                _maxCacheItems = value;
            }
        }

        /// <summary>
        /// Disposed status
        /// </summary>
        public override bool IsDisposed { get; protected set; }

        /// <summary>
        /// Returns the capabilities of this provider
        /// </summary>
        public override DefaultCacheCapabilities DefaultCacheCapabilities => MemoryCache.Default.DefaultCacheCapabilities;

        /// <summary>
        /// Returns the name of this provider
        /// </summary>
        public override string Name => "MemoryCacheProvider";


        private readonly object _locker = new object();

        /// <summary>
        /// Contains a list of regions and their respective memory caches
        /// </summary>
        private readonly Dictionary<string, MemoryCache> _regionCache = new Dictionary<string, MemoryCache>();

        /// <summary>
        /// Creates an instance of the MemoryCacheProvider
        /// </summary>
        public MemoryCacheProvider()
        {
            DefaultExpirationInMinutes = 20;
            MaxMegabytes = 10;
            MaxCacheItems = long.MaxValue;
        }

        /// <summary>
        /// Clears the entire in-memory cache.
        /// </summary>
        public override void ClearAll()
        {
            lock (_locker)
            {
                var regions = _regionCache.Keys.ToList();

                foreach (var region in regions)
                {
                    RemoveRegionCache(region);
                }
            }
        }

        /// <summary>
        /// Clears the cache region
        /// </summary>
        /// <param name="region">The region to clear</param>
        public override void ClearRegion(string region)
        {
            lock (_locker)
            {
                region = region ?? DEFAULT_REGION;

                if (_regionCache.ContainsKey(region))
                {
                    RemoveRegionCache(region);
                }
            }
        }

        /// <summary>
        /// Creates a cache monitor for the keys
        /// </summary>
        public override CacheEntryChangeMonitor CreateCacheEntryChangeMonitor(IEnumerable<string> keys, string regionName = DEFAULT_REGION)
        {
            return GetRegionCache(regionName).CreateCacheEntryChangeMonitor(keys);
        }

        /// <summary>
        /// Determines whether a cache key is in the memory cache.
        /// </summary>
        /// <param name="key">The cache key</param>
        /// <param name="regionName">The cache region name</param>
        /// <returns>True if contained in the cache otherwise false</returns>
        public override bool Contains(string key, string regionName = DEFAULT_REGION)
        {
            return GetRegionCache(regionName).Contains(key);
        }

        /// <summary>
        /// Return the requested type from the memory cache
        /// </summary>
        /// <typeparam name="T">The type to return from the cache</typeparam>
        /// <param name="key">The key of the cached item</param>
        /// <param name="regionName">The cache region</param>
        /// <returns>The object requested from the in memory cache or null.</returns>
        public override T Get<T>(string key, string regionName = DEFAULT_REGION)
        {
            var item = GetRegionCache(regionName).Get(key);

            if (item == null)
            {
                return default(T);
            }

            // A stored value of another type throws InvalidCastException rather than returning
            // default.
            return (T)item;
        }

        /// <summary>
        /// Sets an item in the in memory cache
        /// </summary>
        /// <typeparam name="T">The type to cache</typeparam>
        /// <param name="item">The item to cache</param>
        /// <param name="policy">The cache policy</param>
        public override void Set<T>(CacheItem item, CacheItemPolicy policy)
        {
            MemoryCache cache = GetRegionCache(item.RegionName);
            // The item is copied without its RegionName, because MemoryCache rejects regions. The
            // region here is chosen by which cache is used.
            var cacheItem = new CacheItem(item.Key, item.Value);
            cache.Set(cacheItem, policy);
        }

        /// <summary>
        /// Removes an item from cache
        /// </summary>
        /// <typeparam name="T">The type of item in the cache</typeparam>
        /// <param name="key">The cache key</param>
        /// <param name="regionName">The cache region name</param>
        public override T Remove<T>(string key, string regionName = DEFAULT_REGION)
        {
            var data = GetRegionCache(regionName).Remove(key);

            if (data == null)
            {
                return default(T);
            }

            return (T)data;
        }

        /// <summary>
        /// Removes an item from cache without a type parameter
        /// </summary>
        /// <param name="key">The cache key</param>
        /// <param name="regionName">The cache region name</param>
        protected internal override void RemoveInternal(string key, string regionName = DEFAULT_REGION)
        {
            GetRegionCache(regionName).Remove(key);
        }

        /// <summary>
        /// Returns the number of items in the memory cache
        /// </summary>
        /// <returns>The number of items in the cache</returns>
        public override long GetCount(string regionName = DEFAULT_REGION)
        {
            return GetRegionCache(regionName).GetCount();
        }

        /// <summary>
        /// Returns the total number of items in the memory cache
        /// </summary>
        /// <returns>The total number of items in the cache</returns>
        public override long GetTotalCount()
        {
            // Only regions that have been touched are counted, since regions are created lazily.
            return GetRegions().Sum(region => GetCount(region));
        }

        /// <summary>
        /// Gets all keys in this region
        /// </summary>
        /// <param name="regionName">The cache region</param>
        /// <returns>List of cache keys</returns>
        public override IEnumerable<string> GetKeys(string regionName = DEFAULT_REGION)
        {
            var results = GetRegionCache(regionName);
            var list = results.Select(o => o.Key).ToList();
            return list;
        }

        /// <summary>
        /// Returns a list of regions
        /// </summary>
        /// <returns>List of cache regions</returns>
        public override IEnumerable<string> GetRegions()
        {
            lock (_locker)
            {
                var list = _regionCache.Keys.ToList();
                return list;
            }
        }

        /// <summary>
        /// Clears the memory cache
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            IsDisposed = true;
            ClearAll();
        }

        private void RemoveRegionCache(string region)
        {
            var cache = _regionCache[region];

            // MemoryCache.Default is shared by the whole process and can't be made again once
            // disposed, so the default region is emptied instead.
            if (cache == MemoryCache.Default)
            {
                foreach (var key in cache.Select(o => o.Key).ToList())
                    cache.Remove(key);
            }
            else
            {
                cache.Dispose();
            }

            _regionCache.Remove(region);
        }

        /// <summary>
        /// Gets the cache for the region and creates the region if needed.
        /// </summary>
        /// <param name="region">The region (DEFAULT_REGION if null)</param>
        /// <returns>The memory cache for this region</returns>
        private MemoryCache GetRegionCache(string region)
        {
            lock (_locker)
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(Name);
                }

                region = region ?? DEFAULT_REGION;

                if (!_regionCache.ContainsKey(region))
                {
                    // The default region uses the shared MemoryCache.Default, so MaxMegabytes does
                    // not apply to it.
                    if (region == DEFAULT_REGION)
                    {
                        _regionCache.Add(region, MemoryCache.Default);
                    }
                    else
                    {
                        var collection = new NameValueCollection();
                        // The limit is read when the region is created. Changing MaxMegabytes
                        // later does not affect regions that already exist.
                        collection.Add("cacheMemoryLimitMegabytes", MaxMegabytes + "");
                        _regionCache.Add(region, new MemoryCache(region, collection));
                    }
                }

                return _regionCache[region];
            }
        }
    }
}
