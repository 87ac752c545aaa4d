using System;
using System.Collections.Generic;
using System.Runtime.Caching;
using TortaliaSoftware.Serialization;

namespace KellermanSoftware.NetCachingLibrary.CacheProviders
{
    /// <summary>
    /// Abstract cache provider
    /// </summary>
    public abstract class BaseCacheProvider: IDisposable
    {
        /// <summary>
        /// The region used when none is given
        /// </summary>
        public const string DefaultRegion = "Default";

        /// <summary>
        /// The region used when none is given
        /// </summary>
        public const string DEFAULT_REGION = DefaultRegion;

        #region Constructors

        /// <summary>
        /// Base constructor
        /// </summary>
        protected BaseCacheProvider()
        {
            // Serialize and Deserialize pass this key to the encryption step whenever IsEncrypted
            // is true, so it must stay the same for as long as encrypted rows are kept.
            EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
        }

        #endregion

        #region Public Instance Methods

        /// <summary>
        /// Clears all of the cache
        /// </summary>
        public abstract void ClearAll();
        
        /// <summary>
        /// Clear an entire cache region
        /// </summary>
        /// <param name="region">The region to clear</param>
        public abstract void ClearRegion(String region);
        
        /// <summary>
        /// Get an object from the cache
        /// </summary>
        /// <typeparam name="T">The type of the object, this can be omitted as the compiler will infer the type</typeparam>
        /// <param name="key">The cache key</param>
        /// <param name="regionName">The cache region</param>
        /// <returns>The object stored in the cache, or null if not found</returns>
        public abstract T Get<T>(String key, String regionName = "Default");

        /// <summary>
        /// Sets an object into the cache
        /// </summary>
        /// <typeparam name="T">The type of the object, this can be omitted as the compiler will infer the type</typeparam>
        /// <param name="item">The cache item</param>
        /// <param name="policy">The cache policy</param>
        public abstract void Set<T>(CacheItem item, CacheItemPolicy policy);
        
        /// <summary>
        /// Removes an object from the cache
        /// </summary>
        /// <typeparam name="T">The type of the object, this can be omitted as the compiler will infer the type</typeparam>
        /// <param name="key">The cache key</param>
        /// <param name="regionName">The cache region</param>
        /// <returns>The object that was removed from the cache. If there is no matching key the return value is null</returns>
        public abstract T Remove<T>(String key, String regionName = "Default");

        /// <summary>
        /// Removes an object from the cache using the underlying Remove methods. Meant for internal use (SmartCache) and not for direct calls.
        /// The difference between this method and the public Remove method is that this internal Remove method does not perform a Get
        /// before calling the underlying remove method.
        /// </summary>
        /// <param name="key">The cache key</param>
        /// <param name="regionName">The cache region</param>
        protected internal abstract void RemoveInternal(String key, String regionName = "Default");

        /// <summary>
        /// Creates a cache entry change monitor
        /// </summary>
        /// <param name="keys">The cache keys</param>
        /// <param name="regionName">The cache region</param>
        /// <returns>A CacheEntryChangeMonitor</returns>
        public abstract CacheEntryChangeMonitor CreateCacheEntryChangeMonitor(IEnumerable<String> keys,
            string regionName = "Default");
        
        /// <summary>
        /// Checks the cache for an item
        /// </summary>
        /// <param name="key">The cache key</param>
        /// <param name="regionName">The cache region</param>
        /// <returns>True if the item exists in the cache and is valid.</returns>
        public abstract bool Contains(String key, String regionName = "Default");
        
        /// <summary>
        /// Returns the number of items in the cache
        /// </summary>
        /// <param name="regionName">The cache region</param>
        /// <returns>The number of items in the cache</returns>
        public abstract long GetCount(String regionName = "Default");
        
        /// <summary>
        /// Gets the total number of items in the cache
        /// </summary>
        /// <returns>The total number of items in the cache</returns>
        public abstract long GetTotalCount();

        /// <summary>
        /// Return an enumerable list of keys for the cache item
        /// </summary>
        /// <param name="regionName">The cache region</param>
        /// <returns>An enumerable list of keys for that cache item</returns>
        public abstract IEnumerable<String> GetKeys(String regionName = "Default");
        
        /// <summary>
        /// Gets an enumerable list of all the regions in the cache
        /// </summary>
        /// <returns>An enumerable list of all the regions in the cache</returns>
        public abstract IEnumerable<String> GetRegions();

        /// <summary>
        /// Disposes the cache provider
        /// </summary>
        public abstract void Dispose();

        #endregion
        #region Protected Instance Methods

        /// <summary>
        /// Tells the cache provider to use the default region name
        /// </summary>
        /// <param name="regionName">The cache region</param>
        /// <returns>If the regionName is null then the default region name is returned, otherwise the regionName is returned</returns>
        protected string GetRegion(string regionName = "Default")
        {
            // Only a null region falls back to "Default". An empty string is kept as its own
            // separate region.
            return regionName ?? "Default";
        }
        
        /// <summary>
        /// Serialize an object using the Key Value Serializer
        /// </summary>
        /// <typeparam name="T">The type of the the object, this can be omitted as the compiler will infer the type</typeparam>
        /// <param name="value">The object to be serialized</param>
        /// <returns>A Byte collection of the serialized object</returns>
        protected byte[] Serialize<T>(T value)
        {
            byte[] item = _serializer.Serialize(value);

            // Compression runs before encryption, and Deserialize undoes the steps in the reverse
            // order. Any change to this order must be made in both methods, or rows already stored
            // can no longer be read.
            if (IsCompressed)
            {
                item = _compression.CompressBytes(CompressionType.Deflate, item);
            }

            if (IsEncrypted)
            {
                item = _encryption.EncryptBytes(item, EncryptionKey);
            }

            return item;
        }

        /// <summary>
        ///  Deserialize bytes back to an object
        /// </summary>
        /// <typeparam name="T">The type of the object this can be omitted as the compiler will infer the type</typeparam>
        /// <param name="bytes">The serialized bytes</param>
        /// <returns>An object of the generic type that was deserialized</returns>
        protected T Deserialize<T>(byte[] bytes)
        {
            // A null or empty byte array returns default(T) without touching the encryption,
            // compression or serializer steps, so callers see it the same way as a cache miss.
            if (bytes == null || bytes.Length == 0)
            {
                return default(T);
            }

            byte[] item = bytes;

            // Decryption comes first because encryption was the last step applied in Serialize.
            // IsEncrypted, IsCompressed and EncryptionKey must match the settings used when the
            // row was written; changing any of them makes existing rows unreadable.
            if (IsEncrypted)
            {
               item = _encryption.DecryptBytes(item, EncryptionKey);
            }
            
            if (IsCompressed)
            {
                item = _compression.DecompressBytes(CompressionType.Deflate, item);     
            }
            
            return _serializer.Deserialize<T>(item);
        }

        #endregion

        #region Public Instance Vars

        /// <summary>
        /// Gets the cache capabilities of this instance.
        /// </summary>
        /// <returns>A <see cref="T:System.Runtime.Caching.DefaultCacheCapabilities"></see> enumeration that indicates the capabilities of this <see cref="T:System.Runtime.Caching.ObjectCache"></see> instance.</returns>
        public abstract DefaultCacheCapabilities DefaultCacheCapabilities { get; }

        /// <summary>
        /// Name of the cache provider
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// The maximum cache size in megabytes
        /// </summary>
        public abstract int MaxMegabytes { get; set; }

        /// <summary>
        /// The maximum number of cache items allowed
        /// </summary>
        public abstract long MaxCacheItems { get; set; }

        /// <summary>
        /// The order in which items are scavenged when the cache exceeds its maximum size
        /// </summary>
        public ScavengingType ScavengingTypeOption { get; set; }

        /// <summary>
        /// Enable encryption of the data stored in cache
        /// </summary>
        public bool IsEncrypted { get; set; }

        /// <summary>
        /// Enable compression of the data stored in the cache
        /// </summary>
        public bool IsCompressed { get; set; }

        /// <summary>
        /// Indicates if the cache has been disposed
        /// </summary>
        public abstract bool IsDisposed { get; protected set; }

        /// <summary>
        /// Encryption key
        /// </summary>
        public String EncryptionKey { get; set; }

        /// <summary>
        /// An infinite expiration time. The value is DateTimeOffset.MaxValue.
        /// </summary>
        public static readonly DateTimeOffset InfiniteAbsoluteExpiration = DateTimeOffset.MaxValue;

        /// <summary>
        /// A value of 00:00:00 that indicates the <see cref="P:System.Runtime.Caching.CacheItemPolicy.SlidingExpiration"></see> property is not enabled.
        /// </summary>
        public static readonly TimeSpan NoSlidingExpiration = TimeSpan.Zero;

        /// <summary>
        /// The expiration in minutes used when an item is set without an expiration
        /// </summary>
        public int DefaultExpirationInMinutes
        {
            get { return _defaultExpirationInMinutes; }
            set {
                // Zero and negative values are rejected because the parameterless Set adds this
                // many minutes to the current time. A value that is not positive would give an
                // expiry that is already in the past.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("DefaultExpirationInMinutes must be greater than zero");
                }

                _defaultExpirationInMinutes = value;
                
            }
        }

        #endregion

        #region Protected Instance Vars

        private int _defaultExpirationInMinutes = 1440;

        private Serializer _serializer = new Serializer();

        private Compression _compression = new Compression();

        private Encryption _encryption = new Encryption();

        /// <summary>
        /// Number of bytes in a megabyte
        /// </summary>
        public const int Megabyte = 1048576;

        #endregion

        #region Non Virtual Methods

        /// <summary>
        /// Adds a cache item.
        /// </summary>
        /// <param name="key">The cache entry's unique identifier</param>
        /// <param name="value">The object to be cached</param>
        /// <param name="absoluteExpiration">A <see cref="T:System.DateTimeOffset"></see> type that indicates the time-based expiration for the cache entry.</param>
        /// <param name="regionName">The required region name.</param>
        /// <returns>
        /// true if the insertion try succeeds, or false if there is an already an entry in the cache with the same key as key.
        /// </returns>
        public bool Add<T>(String key, T value, DateTimeOffset absoluteExpiration, String regionName = "Default")
        {
            // This returns true only when AddOrGetExisting found no existing value and so
            // performed the Set.
            if (typeof(T).IsValueType)
            {
                if (Contains(key, regionName))
                {
                    return false;
                }

                Set(key, value, absoluteExpiration, regionName);
                return true;
            }

            return AddOrGetExisting(key, value, absoluteExpiration, regionName) == null;
        }

        /// <summary>
        /// Inserts a cache entry into the cache by using a CacheItem instance.
        /// </summary>
        /// <typeparam name="T">The type of the the object, this can be omitted as the compiler will infer the type</typeparam>
        /// <param name="item">A CacheItem instance that represents the object to cache.</param>
        /// <param name="policy">A CacheItemPolicy instance that contains eviction details for the cache entry.</param>
        /// <returns>True if the insertion succeeds, or false if an entry with the same key already exists</returns>
        public bool Add<T>(CacheItem item, CacheItemPolicy policy)
        {
            return AddOrGetExisting<T>(item, policy) == null;
        }
      
        /// <summary>
        /// Adds a cache item to the specified cache, using a cache item policy.
        /// </summary>
        /// <param name="key">The cache entry's unique identifier</param>
        /// <param name="value">The object to be cached</param>
        /// <param name="policy">An object that contains eviction details for the cache entry</param>
        /// <param name="regionName">The required region name</param>
        /// <returns>True if the insertion try succeeds, or false if there is an already an entry in the cache with the same key as key</returns>
        public bool Add<T>(String key, T value, CacheItemPolicy policy, String regionName = "Default")
        {
            return Add<T>(new CacheItem(key, value, regionName), policy);
        }
        
        /// <summary>
        /// Inserts a cache entry into the cache if it does not already exist, and retrieves either the existing cache entry or the new
        /// cache entry from the values parameter.
        /// </summary>
        /// <typeparam name="T">The type of the the object, this can be omitted as the compiler will infer the type</typeparam>
        /// <param name="key">The cache entry's unique identifier</param>
        /// <param name="value">The object to be cached</param>
        /// <param name="absoluteExpiration">A <see cref="T:System.DateTimeOffset"></see> type that indicates the time-based expiration for the cache entry.</param>
        /// <param name="regionName">The required region name</param>
        /// <returns>
        /// The existing cache entry if one exists; otherwise the default value of the type.
        /// </returns>
        public T AddOrGetExisting<T>(string key, T value, DateTimeOffset absoluteExpiration, string regionName = "Default")
        {
            // Any existing value that is found is returned as it is, and no write happens. A value
            // is stored only when no entry is found.
            T existing =  Get<T>(key, regionName);
            if (typeof(T).IsValueType ? Contains(key, regionName) : existing != null)
            {
                return existing;
            }

            Set(key, value, absoluteExpiration, regionName);
            return default(T);     
        }

        /// <summary>
        /// Adds or gets existing cache entries using a CacheItem instance.
        /// </summary>
        /// <typeparam name="T">The type of the the object, this can be omitted as the compiler will infer the type</typeparam>
        /// <param name="value">A CacheItem instance that represents the object to cache.</param>
        /// <param name="policy">A CacheItemPolicy instance that contains eviction details for the cache entry.</param>
        /// <returns>A CacheItem object for the cache entry if one exists; otherwise, null.</returns>
        public CacheItem AddOrGetExisting<T>(CacheItem value, CacheItemPolicy policy)
        {
            T existing = Get<T>(value.Key, value.RegionName);
            if (typeof(T).IsValueType ? Contains(value.Key, value.RegionName) : existing != null)
            {
                // The region is normalized so that the returned CacheItem reports "Default"
                // instead of null.
                string regionName = GetRegion(value.RegionName);
                return new CacheItem(value.Key, existing, regionName);
            }

            Set<T>(value, policy);
            return null;
        }

        /// <summary>
        /// Inserts a cache entry into the cache if it does not already exist, and retrieves either the existing cache entry or the new
        /// cache entry from the values parameter.
        /// </summary>
        /// <typeparam name="T">The type of the the object, this can be omitted as the compiler will infer the type</typeparam>
        /// <param name="key">The cache entry's unique identifier</param>
        /// <param name="value">The object to be cached</param>
        /// <param name="policy">An object that contains eviction details for the cache entry</param>
        /// <param name="regionName">The region to store the cache</param>
        /// <returns>The existing cache entry if one exists; otherwise the default value of the type.</returns>
        public T AddOrGetExisting<T>(string key, T value, CacheItemPolicy policy, string regionName = "Default")
        {
            var existing = Get<T>(key, regionName);
            if (typeof(T).IsValueType ? Contains(key, regionName) : existing != null)
            {
                return existing;
            }

            Set(key, value, policy, regionName);
            return default(T);
        }

        /// <summary>
        /// Gets an object from the cache
        /// </summary>
        /// <typeparam name="T">The type of the the object, this can be omitted as the compiler will infer the type</typeparam>
        /// <param name="key">The cache key</param>
        /// <param name="regionName">The cache region</param>
        /// <returns>A CacheItem for the cached object or null if the key is not found in the cache</returns>
        public CacheItem GetCacheItem<T>(string key, string regionName = "Default")
        {
            var value = Get<T>(key, regionName);

            if (typeof(T).IsValueType ? !Contains(key, regionName) : value == null)
            {
                return null;
            }

            // This maps a null region to "Default" for the returned item, so it matches the region
            // the value was read from.
            regionName = GetRegion(regionName);
            return new CacheItem(key, value, regionName);
        }

        /// <summary>
        /// Stores an object in the cache
        /// </summary>
        /// <typeparam name="T">The type of the the object, this can be omitted as the compiler will infer the type</typeparam>
        /// <param name="key">The cache key</param>
        /// <param name="value">The object being cached</param>
        /// <param name="absoluteExpiration">The time the cache should expire</param>
        /// <param name="regionName">The cache region</param>
        public void Set<T>(string key, T value, DateTimeOffset absoluteExpiration, string regionName = "Default")
        {
            // Setting the sliding expiration to TimeSpan.Zero turns it off, so only the absolute
            // time controls when this entry expires.
            var policy = new CacheItemPolicy
            {
                AbsoluteExpiration = absoluteExpiration,
                SlidingExpiration = NoSlidingExpiration
            };

            Set<T>(new CacheItem(key, value, regionName), policy);
        }

        /// <summary>
        /// Inserts a cache entry into the cache, specifying information about how the entry will be evicted.
        /// </summary>
        /// <typeparam name="T">The type of the the object, this can be omitted as the compiler will infer the type</typeparam>
        /// <param name="key">The cache entry's unique identifier</param>
        /// <param name="value">The object to be cached</param>
        /// <param name="policy">An object that contains eviction details for the cache entry</param>
        /// <param name="regionName">The required region name</param>
        public void Set<T>(string key, T value, CacheItemPolicy policy, string regionName = "Default")
        {
            Set<T>(new CacheItem(key, value, regionName), policy);
        }

        /// <summary>
        /// Stores an object into the cache using the default expiration in minutes
        /// </summary>
        /// <typeparam name="T">The type of the the object, this can be omitted as the compiler will infer the type</typeparam>
        /// <param name="key">The cache key</param>
        /// <param name="value">The cache value</param>
        /// <param name="regionName">The cache region</param>
        public void Set<T>(String key, T value, String regionName = "Default")
        {
            // The expiry is computed from the local clock at the moment of the call. For example,
            // with the default of 1440 minutes, an item set at 09:00 expires at 09:00 the next
            // day.
            Set(key, value, DateTimeOffset.Now.AddMinutes(DefaultExpirationInMinutes), regionName);
        }
        #endregion
    }
}
