using System;
using System.Collections.Generic;
using KellermanSoftware.Caching.CacheProviders;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Static front end over one shared MemoryCache. Every property and method forwards to Cache,
    /// so the first access of any member creates the cache with whatever UserName and LicenseKey
    /// hold at that moment.
    /// </summary>
    public static class SmartCache
    {
        private static MemoryCache _memoryCache;

        public static MemoryCache Cache
        {
            get
            {
                // Lazy creation with no lock, so two threads touching Cache for the first time can
                // each build a MemoryCache and one of them is dropped.
                if (_memoryCache == null)
                {
                    // Built with the current credentials, which are empty strings if neither
                    // setter has run yet.
                    _memoryCache = new MemoryCache(UserName, LicenseKey);
                }
                return _memoryCache;
            }
        }

        public static string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// Set UserName before LicenseKey. Only this setter rebuilds the cache, so setting UserName
        /// last leaves the old instance in use.
        /// </summary>
        public static string LicenseKey
        {
            get { return _licenseKey; }
            set
            {
                _licenseKey = value;

                // A new cache is built only when both values are non-empty. Clearing either one
                // keeps the existing instance and its credentials.
                if (!string.IsNullOrEmpty(_userName) && !string.IsNullOrEmpty(_licenseKey))
                {
                    // Replacing the instance drops every cached item and every setting made
                    // through this class before (Compress, Encrypt, limits, Storage). Set the
                    // credentials first and configure afterwards.
                    _memoryCache = new MemoryCache(UserName, LicenseKey);
                }
            }
        }

        /// <summary>
        /// Writes to any of these settings go to the current instance and are lost if LicenseKey is
        /// set again later.
        /// </summary>
        public static bool Compress
        {
            get
            {
                return Cache.Compress;
            }
            set { Cache.Compress = value; }
        }

        public static bool Encrypt
        {
            get
            {
                return Cache.Encrypt;
            }
            set { Cache.Encrypt = value; }
        }

        /// <summary>
        /// Encrypted items need this same key to be read back, so changing it makes items stored
        /// earlier unreadable.
        /// </summary>
        public static string EncryptionKey
        {
            get
            {
                return Cache.EncryptionKey;
            }
            set { Cache.EncryptionKey = value; }
        }

        public static long CacheCount
        {
            get
            {
                return Cache.CacheCount;
            }
        }

        public static long CacheSize
        {
            get
            {
                return Cache.CacheSize;
            }
        }

        public static ScavengingType ScavengingPriority
        {
            get
            {
                return Cache.ScavengingPriority;
            }
            set { Cache.ScavengingPriority = value; }
        }

        public static int MaxCacheItems
        {
            get
            {
                return Cache.MaxCacheItems;
            }
            set { Cache.MaxCacheItems = value; }
        }

        public static int MaxMegabytes
        {
            get
            {
                return Cache.MaxMegabytes;
            }
            set { Cache.MaxMegabytes = value; }
        }

        public static ExpirationType DefaultExpirationType
        {
            get
            {
                return Cache.DefaultExpirationType;
            }
            set { Cache.DefaultExpirationType = value; }
        }

        public static int DefaultExpirationMinutes
        {
            get
            {
                return Cache.DefaultExpirationMinutes;
            }
            set { Cache.DefaultExpirationMinutes = value; }
        }

        public static int ScavengingIntervalMilliseconds
        {
            get
            {
                return Cache.ScavengingIntervalMilliseconds;
            }
            set { Cache.ScavengingIntervalMilliseconds = value; }
        }

        /// <summary>
        /// A provider with no user name of its own takes this class's credentials. One that already
        /// has a user name keeps its own.
        /// </summary>
        public static StorageProvider Storage
        {
            get
            {
                return Cache.Storage;
            }
            set
            {
                // Null is passed straight through to the cache. The credentials are copied only
                // when this class has a non-empty UserName.
                if (value != null
                    && string.IsNullOrEmpty(value.UserName)
                    && !string.IsNullOrEmpty(UserName))
                {
                    value.UserName = UserName;
                    // LicenseKey is copied even when empty, as long as UserName is set.
                    value.LicenseKey = LicenseKey;
                }

                Cache.Storage = value;
            }
        }

        public static void Setup()
        {
            Cache.Setup();
        }

        /// <summary>
        /// Removes an item from the cache
        /// </summary>
        /// <param name="cacheKey">Item to be removed from cache</param>
        public static void Delete(string cacheKey)
        {
            Cache.Delete(cacheKey);
        }

        /// <summary>
        /// Return an object (e.g. Customer) from the cache
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="cacheKey">The cache key</param>
        public static T Load<T>(string cacheKey) where T : class, new()
        {
            return Cache.Load<T>(cacheKey);
        }

        /// <summary>
        /// Add an item to the cache using an absolute date
        /// </summary>
        /// <typeparam name="T">Object type to cache</typeparam>
        /// <param name="cacheKey">The cache key</param>
        /// <param name="value">Value to cache</param>
        /// <param name="expirationDate">The date/time this cached item expires (UTC)</param>
        public static void Save<T>(string cacheKey, T value, DateTime expirationDate) where T : class, new()
        {
            // An empty list rather than null is always passed when no dependencies are given.
            List<string> dependencies = new List<string>();
            // Absolute expiry still passes DefaultExpirationMinutes as the minutes argument, read
            // at the time of the call.
            Cache.Save(cacheKey, value, ExpirationType.Absolute, expirationDate, Cache.DefaultExpirationMinutes, dependencies);
        }

        /// <summary>
        /// Add an item to the cache using an absolute date
        /// </summary>
        /// <typeparam name="T">Object type to cache</typeparam>
        /// <param name="cacheKey">The cache key</param>
        /// <param name="value">Value to cache</param>
        /// <param name="expirationDate">The date/time this cached item expires (UTC)</param> 
        /// <param name="dependencies">Dependencies of the cached item (for use with .ClearByDependency)</param>
        public static void Save<T>(string cacheKey, T value, DateTime expirationDate, List<string> dependencies) where T : class, new()
        {            
            Cache.Save(cacheKey, value, ExpirationType.Absolute, expirationDate, Cache.DefaultExpirationMinutes, dependencies);
        }

        /// <summary>
        /// Add an item to the cache using a sliding date
        /// </summary>
        /// <typeparam name="T">Object type to cache</typeparam>
        /// <param name="cacheKey">The cache key</param>
        /// <param name="value">Value to cache</param>
        /// <param name="expirationDate">The date/time this cached item expires (UTC)</param>
        /// <param name="expirationMinutes">The number of minutes this item will stay in the cache after the last access</param>
        public static void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes) where T : class, new()
        {
            // Sliding expiry with both a date and a minute count, and no dependencies.
            Cache.Save(cacheKey, value, ExpirationType.Sliding, expirationDate, expirationMinutes, new List<string>());
        }

        /// <summary>
        /// Add an item to the cache using a sliding date
        /// </summary>
        /// <typeparam name="T">Object type to cache</typeparam>
        /// <param name="cacheKey">The cache key</param>
        /// <param name="value">Value to cache</param>
        /// <param name="expirationDate">The date/time this cached item expires (UTC)</param>
        /// <param name="expirationMinutes">The number of minutes this item will stay in the cache after the last access</param> 
        /// <param name="dependencies">Dependencies of the cached item (for use with .ClearByDependency)</param>
        public static void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes, List<string> dependencies) where T : class, new()
        {
            Cache.Save(cacheKey, value, ExpirationType.Sliding, expirationDate, expirationMinutes, dependencies);
        }

        /// <summary>
        /// Add an item to the cache using a sliding date
        /// </summary>
        /// <typeparam name="T">Object type to cache</typeparam>
        /// <param name="cacheKey">The cache key</param>
        /// <param name="value">Value to cache</param>
        /// <param name="minutes">The number of minutes this item will stay in the cache</param>
        public static void Save<T>(string cacheKey, T value, int minutes) where T : class, new()
        {
            // With sliding expiry and no date, DateTime.MaxValue is passed, so only the minute
            // count limits the item's life.
            Cache.Save(cacheKey, value, ExpirationType.Sliding, DateTime.MaxValue, minutes, new List<string>());
        }

        /// <summary>
        /// Add an item to the cache using a sliding date
        /// </summary>
        /// <typeparam name="T">Object type to cache</typeparam>
        /// <param name="cacheKey">The cache key</param>
        /// <param name="value">Value to cache</param>
        /// <param name="minutes">The number of minutes this item will stay in the cache</param> 
        /// <param name="dependencies">Dependencies of the cached item (for use with .ClearByDependency)</param>
        public static void Save<T>(string cacheKey, T value, int minutes, List<string> dependencies) where T : class, new()
        {
            Cache.Save(cacheKey, value, ExpirationType.Sliding, DateTime.MaxValue, minutes, dependencies);
        }

        /// <summary>
        /// Add an item to the cache
        /// </summary>
        /// <typeparam name="T">Object type to cache</typeparam>
        /// <param name="cacheKey">The cache key</param>
        /// <param name="value">Value to cache</param>
        /// <param name="expiration">ExpirationType</param>
        public static void Save<T>(string cacheKey, T value, ExpirationType expiration) where T : class, new()
        {
            // The caller picks the expiry type, while the date is MaxValue and the minutes are the
            // current default. For Absolute this gives an item with no effective end date.
            Cache.Save(cacheKey, value, expiration, DateTime.MaxValue, Cache.DefaultExpirationMinutes, new List<string>());
        }

        /// <summary>
        /// Add an item to the cache
        /// </summary>
        /// <typeparam name="T">Object type to cache</typeparam>
        /// <param name="cacheKey">The cache key</param>
        /// <param name="value">Value to cache</param>
        /// <param name="expiration">ExpirationType</param>
        /// <param name="dependencies">Dependencies of the cached item (for use with .ClearByDependency)</param>
        public static void Save<T>(string cacheKey, T value, ExpirationType expiration, List<string> dependencies) where T : class, new()
        {
            Cache.Save(cacheKey, value, expiration, DateTime.MaxValue, Cache.DefaultExpirationMinutes, dependencies);
        }

        /// <summary>
        /// Add an item to the cache
        /// </summary>
        /// <typeparam name="T">Object type to cache</typeparam>
        /// <param name="cacheKey">The cache key</param>
        /// <param name="value">Value to cache</param>
        public static void Save<T>(string cacheKey, T value) where T : class, new()
        {
            // Uses both defaults as they stand at the time of the call. Later changes to the
            // defaults do not affect items already saved.
            Cache.Save(cacheKey, value, Cache.DefaultExpirationType, DateTime.MaxValue, Cache.DefaultExpirationMinutes, new List<string>());
        }

        /// <summary>
        /// Add an item to the cache
        /// </summary>
        /// <typeparam name="T">Object type to cache</typeparam>
        /// <param name="cacheKey">The cache key</param>
        /// <param name="value">Value to cache</param>
        /// <param name="dependencies">Dependencies of the cached item (for use with .ClearByDependency)</param>
        public static void Save<T>(string cacheKey, T value, List<string> dependencies) where T : class, new()
        {
            Cache.Save(cacheKey, value, Cache.DefaultExpirationType, DateTime.MaxValue, Cache.DefaultExpirationMinutes, dependencies);
        }

        /// <summary>
        /// Clears all the items from the cache
        /// </summary>
        public static void ClearAll()
        {
            Cache.ClearAll();
        }

        /// <summary>
        /// Clears the cache based on an object type.  Example objectType:  Customer
        /// </summary>
        public static void ClearByObjectType(string objectType)
        {
            Cache.ClearByObjectType(objectType);
        }

        /// <summary>
        /// Clears the cache based on a class.  Example className:  Customer
        /// </summary>
        public static void ClearByClass(string className)
        {
            Cache.ClearByClass(className);
        }

        /// <summary>
        /// Clears the cache based on a dependency.  Example dependency:  OrderDetails
        /// </summary>
        public static void ClearByDependency(string dependency)
        {
            Cache.ClearByDependency(dependency);
        }
      

        /// <summary>
        /// Removes expired items from the cache
        /// </summary>
        public static void Scavenge()
        {
            Cache.Scavenge();
        }

        /// <summary>
        /// These start as empty strings, not null, so the non-empty checks above treat "never set"
        /// and "set to empty" alike.
        /// </summary>
        private static string _userName = string.Empty;
        private static string _licenseKey = string.Empty;
    }
}
