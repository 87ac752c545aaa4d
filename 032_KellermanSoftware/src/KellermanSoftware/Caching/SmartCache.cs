using System;
using System.Data.OleDb;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data.Common;
using KellermanSoftware.Caching.CacheProviders;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Convenence class to use a static instance of the MemoryProvider if needed
    /// </summary>
    public static class SmartCache
    {
        #region Private Variables

        /// <summary>
        /// Set to false by Init, so the stack level is assigned once, on the first GetCacheKey
        /// call.
        /// </summary>
        private static bool _initNeeded = true;

        private static string _userName = string.Empty;
        private static string _licenseKey = string.Empty;

        #endregion

        #region Properties

        /// <summary>
        /// Get the in memory cache
        /// </summary>
        public static MemoryCache Cache
        {
            get
            {
                // Created lazily with whatever credentials are set at first access; setting them
                // later replaces this instance through the LicenseKey setter.
                if (_memoryCache==null)
                {
                    _memoryCache = new MemoryCache(UserName, LicenseKey);
                }

                return _memoryCache;
            }
        }

        /// <summary>
        /// This field is also replaced from the LicenseKey setter, which discards any items and
        /// settings held by the previous instance.
        /// </summary>
        private static MemoryCache _memoryCache;

        /// <summary>
        /// Get or set the user name
        /// </summary>
        public static string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// Get or set the license key
        /// </summary>
        public static string LicenseKey
        {
            get { return _licenseKey; }
            set
            {
                _licenseKey = value;
                // Builds a fresh cache only when both values are present, so UserName must be
                // assigned before LicenseKey for the new credentials to take effect.
                if (!String.IsNullOrEmpty(_userName) && !String.IsNullOrEmpty(_licenseKey))
                {
                    // Settings such as Compress, MaxCacheItems or Storage applied before this
                    // point are lost, so set credentials first.
                    _memoryCache = new MemoryCache(UserName, LicenseKey);
                }
            }
        }

        /// <summary>
        /// Get or set the compress setting for all current and future cache entires
        /// </summary>
        public static bool Compress
        {
            get { return Cache.Compress; }
            set { Cache.Compress = value; }
        }

        /// <summary>
        /// Get or set the encrypt setting for all current and future cache entires
        /// </summary>
        public static bool Encrypt
        {
            get { return Cache.Encrypt; }
            set { Cache.Encrypt = value; }
        }

        /// <summary>
        /// Get or set the encryption key to use when encrypting current and future cache entires
        /// </summary>
        public static string EncryptionKey
        {
            get { return Cache.EncryptionKey; }
            set { Cache.EncryptionKey = value; }
        }

        /// <summary>
        /// Return the count of items in the cache
        /// Only counts items in memory.
        /// This could be different from the actual number of items in cache.
        /// </summary>
        public static long CacheCount
        {
            get { return Cache.CacheCount; }
        }

        /// <summary>
        /// Return the cache size in bytes
        /// Only counts items in memory.
        /// This could be different from the actual cache size.
        /// </summary>
        public static long CacheSize
        {
            get { return Cache.CacheSize; }
        }

        /// <summary>
        /// Get or set Scavenging Type
        /// </summary>
        public static ScavengingType ScavengingPriority
        {
            get { return Cache.ScavengingPriority; }
            set { Cache.ScavengingPriority = value; }
        }

        /// <summary>
        /// Get or set the maximum number of cache items
        /// </summary>
        public static int MaxCacheItems
        {
            get { return Cache.MaxCacheItems; }
            set { Cache.MaxCacheItems = value; }
        }

        /// <summary>
        /// Get or set the number of megabytes to have in the cache
        /// </summary>
        public static int MaxMegabytes
        {
            get { return Cache.MaxMegabytes; }
            set { Cache.MaxMegabytes = value; }
        }

        /// <summary>
        /// Get or set the default expiration type to use if none is specified when saving
        /// </summary>
        public static ExpirationType DefaultExpirationType
        {
            get { return Cache.DefaultExpirationType; }
            set { Cache.DefaultExpirationType = value; }
        }

        /// <summary>
        /// Get or set the default expiration time in minutes if none is specified when saving
        /// </summary>
        public static int DefaultExpirationMinutes
        {
            get { return Cache.DefaultExpirationMinutes; }
            set { Cache.DefaultExpirationMinutes = value; }
        }

        /// <summary>
        /// Get or set the scavenging interval in milliseconds
        /// </summary>
        public static int ScavengingIntervalMilliseconds
        {
            get { return Cache.ScavengingIntervalMilliseconds; }
            set { Cache.ScavengingIntervalMilliseconds = value; }
        }

        /// <summary>
        /// Get or set the storage provider
        /// </summary>
        public static StorageProvider Storage
        {
            get { return Cache.Storage; }
            set
            {
                // A provider without its own credentials inherits the cache's, but only when this
                // class has a user name; a provider that already has one keeps it.
                if (value != null && String.IsNullOrEmpty(value.UserName) &&
                    !String.IsNullOrEmpty(UserName))
                {
                    value.UserName = UserName;
                    value.LicenseKey = LicenseKey;
                }

                Cache.Storage = value;
            }

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Setup the cache
        /// </summary>
        public static void Setup()
        {
            Cache.Setup();
        }

        /// <summary>
        /// Delete an item from the cache
        /// </summary>
        /// <param name="cacheKey"></param>
        public static void Delete(string cacheKey)
        {
            Cache.Delete(cacheKey);
        }

        /// <summary>
        /// Load an item from the cache
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <returns></returns>
        public static T Load<T>(string cacheKey) where T : class, new()
        {
            return Cache.Load<T>(cacheKey);
        }

      
        #region Save

        /// <summary>
        /// Save an item to the cache
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="expirationDate">Date to expire if ExpirationType.Absolute is passed</param>
        public static void Save<T>(string cacheKey, T value, DateTime expirationDate) where T : class, new()
        {
            // An absolute date always means Absolute expiration; the default minutes are passed
            // but are described as applying only to Sliding.
            Cache.Save(cacheKey, value, ExpirationType.Absolute, expirationDate, Cache.DefaultExpirationMinutes, new List<string>());
        }

        /// <summary>
        /// Save an item to the cache
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="expirationDate">Date to expire if ExpirationType.Absolute is passed</param>
        /// <param name="dependencies">Dependency strings</param>
        public static void Save<T>(string cacheKey, T value, DateTime expirationDate, List<string > dependencies) where T : class, new()
        {
            Cache.Save(cacheKey, value, ExpirationType.Absolute, expirationDate, Cache.DefaultExpirationMinutes, dependencies);
        }

        /// <summary>
        /// Save an item to the cache
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="expirationDate">Date to expire if ExpirationType.Absolute is passed</param>
        /// <param name="expirationMinutes">Minutes to expire if ExpirationType.Sliding is passed</param>
        public static void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes) where T : class, new()
        {
            // Passing both a date and minutes selects Sliding, even though the date is described
            // as applying only to Absolute.
            Cache.Save(cacheKey, value, ExpirationType.Sliding, expirationDate, expirationMinutes, new List<string>());
        }

        /// <summary>
        /// Save an item to the cache
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="expirationDate">Date to expire if ExpirationType.Absolute is passed</param>
        /// <param name="expirationMinutes">Minutes to expire if ExpirationType.Sliding is passed</param>
        /// <param name="dependencies">Dependency strings</param>
        public static void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes, List<string > dependencies) where T : class, new()
        {
            Cache.Save(cacheKey, value, ExpirationType.Sliding, expirationDate, expirationMinutes, dependencies);
        }

        /// <summary>
        /// Save an item to the cache
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="minutes">Minutes to expire</param>
        public static void Save<T>(string cacheKey, T value, int minutes) where T : class, new()
        {
            // DateTime.MaxValue stands for no fixed end date, so only the sliding minutes matter.
            Cache.Save(cacheKey, value, ExpirationType.Sliding, DateTime.MaxValue, minutes, new List<string>());
        }

        /// <summary>
        /// Save an item to the cache
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="minutes">Minutes to expire</param>
        /// <param name="dependencies">Dependency strings</param>
        public static void Save<T>(string cacheKey, T value, int minutes, List<string > dependencies) where T : class, new()
        {
            Cache.Save(cacheKey, value, ExpirationType.Sliding, DateTime.MaxValue, minutes, dependencies);
        }

        /// <summary>
        /// Save an item to the cache
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="expiration">Type of expiration</param>
        public static void Save<T>(string cacheKey, T value, ExpirationType expiration) where T : class, new()
        {
            // With Absolute chosen here the date is DateTime.MaxValue, so the item has no fixed
            // end date.
            Cache.Save(cacheKey, value, expiration, DateTime.MaxValue, Cache.DefaultExpirationMinutes, new List<string>());
        }

        /// <summary>
        /// Save an item to the cache
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="expiration">Type of expiration</param>
        /// <param name="dependencies">Dependency strings</param>
        public static void Save<T>(string cacheKey, T value, ExpirationType expiration, List<string> dependencies) where T : class, new()
        {
            Cache.Save(cacheKey, value, expiration, DateTime.MaxValue, Cache.DefaultExpirationMinutes, dependencies);
        }


        /// <summary>
        /// Save an item to the cache
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        public static void Save<T>(string cacheKey, T value) where T : class, new()
        {
            // Uses the cache's default expiration type and minutes, with an empty dependency list
            // instead of null.
            Cache.Save(cacheKey, value, Cache.DefaultExpirationType, DateTime.MaxValue, Cache.DefaultExpirationMinutes, new List<string>());
        }

        /// <summary>
        /// Save an item to the cache
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="dependencies">Dependency strings</param>
        public static void Save<T>(string cacheKey, T value, List<string> dependencies) where T : class, new()
        {
            Cache.Save(cacheKey, value, Cache.DefaultExpirationType, DateTime.MaxValue, Cache.DefaultExpirationMinutes, dependencies);
        }
        
        #endregion

        /// <summary>
        /// Clear the cache
        /// </summary>
        public static void ClearAll()
        {
            Cache.ClearAll();
        }

        /// <summary>
        /// Clear the cache of a specific type
        /// </summary>
        /// <param name="objectType"></param>
       public static void ClearByObjectType(string objectType)
        {
            Cache.ClearByObjectType(objectType);
        }

       /// <summary>
       /// Clear a cache by it's full name (Namespace.Classname)
       /// </summary>
       /// <param name="className"></param>
       public static void ClearByClass(string className)
       {
           Cache.ClearByClass(className);
       }

        /// <summary>
        /// Clear a segment by it's dependency
        /// </summary>
        /// <param name="dependency"></param>
        public static void ClearByDependency(string dependency)
        {
            Cache.ClearByDependency(dependency);
        }

        /// <summary>
        /// Build a cache key return a string
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string GetCacheKey(params object[] list)
        {
            // Init runs only from here, so StackLevel stays at its earlier value until the first
            // key is built through this class.
            if (_initNeeded)
            {
                Init();
            }

            return Cache.GetCacheKey(list);
        }

        /// <summary>
        /// Scavenge (clean up) cache
        /// </summary>
        public static void Scavenge()
        {
            Cache.Scavenge();
        }

#endregion

        #region Private Methods

        /// <summary>
        /// Sets the stack level used when building cache keys
        /// </summary>
        private static void Init()
        {
            // Cleared before Cache is touched so that this setup runs once per process; it is not
            // guarded against concurrent first calls.
            _initNeeded = false;

            // Set to 2 because key building here goes through one extra call layer in this wrapper
            // before reaching the cache.
            Cache.StackLevel = 2;
        }

        #endregion
    }   
}
