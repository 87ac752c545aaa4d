using System;
using System.Collections.Generic;
using KellermanSoftware.Caching.CacheProviders;




namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Provides a singleton wrapper around the MemoryCache for common scenarios
    /// </summary>
    public static class SmartCache
    {
        /// <summary>
        /// Created lazily by Cache and replaced whenever LicenseKey is set while both credentials
        /// are non-empty. Settings applied through this class to an earlier instance do not carry
        /// over to the replacement.
        /// </summary>
        private static MemoryCache _memoryCache;
        /// <summary>
        /// Provides access to the singleton stroage provider
        /// </summary>
        public static MemoryCache Cache
        {
            get
            {
                // Builds the instance on first use with whatever UserName and LicenseKey hold at
                // that moment. Changing UserName afterwards does not reach this instance; only the
                // LicenseKey setter rebuilds it.
                return _memoryCache ?? (_memoryCache = new MemoryCache(UserName, LicenseKey));
            }
            
        }

        private static bool _initNeeded = true;

        private static string _userName = string.Empty;
        /// <summary>
        /// User name for licensing the storage provider
        /// </summary>
        public static string UserName
        {
            get
            {
                return _userName;
            }

            set
            {
                // Setting UserName alone never rebuilds the cache. Set UserName before LicenseKey
                // so the rebuild in LicenseKey's setter sees both values.
                _userName = value;
            }
        }

        private static string _licenseKey = string.Empty;
        /// <summary>
        /// License key for licensing storage provider
        /// </summary>
        public static string LicenseKey
        {
            get
            {
                return _licenseKey;
            }

            set
            {
                _licenseKey = value;
                // If either value is null or empty, the current instance is kept unchanged.
                // Setting LicenseKey before UserName therefore leaves the cache unlicensed until
                // LicenseKey is set again.
                if (!string.IsNullOrEmpty(_userName) && !string.IsNullOrEmpty(_licenseKey))
                {
                    // The new instance discards the previous one. Compress, Encrypt,
                    // EncryptionKey, the limits and Storage must be set after the credentials, or
                    // they apply to the dropped instance.
                    _memoryCache = new MemoryCache(UserName, LicenseKey);
                }
            }
        }


        /// <summary>
        /// Controls if the cache supports compression (defaults to false, add the Ninja DLL to enable)
        /// </summary>
        public static bool Compress
        {
            // Every property here forwards to Cache, so even reading one creates the instance with
            // the current credentials.
            get { return Cache.Compress; }
            set { Cache.Compress = value; }
        }

        /// <summary>
        /// Controls if the cache supports encryption (defaults to false, add the Ninja DLL to enable)
        /// </summary>
        public static bool Encrypt
        {
            get { return Cache.Encrypt; }
            set { Cache.Encrypt = value; }
        }

        /// <summary>
        /// Key if using encryption (PCL does not support DES encryption, set manually if this DLL is the PCL and uses encryption)
        /// </summary>
        public static string EncryptionKey
        {
            get { return Cache.EncryptionKey; }
            set { Cache.EncryptionKey = value; }
        }
        
        /// <summary>
        /// Current number of cache items
        /// </summary>
        public static long CacheCount
        {
            get
            {
                return Cache.CacheCount;
            }
        }

        /// <summary>
        /// Size of the cache in bytes (assumes all keys are the same size (length) and all objects are the same size - 
        /// calls GetObjectSize once and multiplies by cache count)
        /// </summary>
        public static long CacheSize
        {
            get
            {
                // Whatever the instance reports, this figure is in bytes. MaxMegabytes is in
                // megabytes, so compare them only through Util.ConvertBytesToMegabytes.
                return Cache.CacheSize;
            }
        }

        /// <summary>
        /// How should we clean the cache
        /// </summary>
        public static ScavengingType ScavengingPriority
        {
            get
            {
                return Cache.ScavengingPriority;
            }
            set
            {
                Cache.ScavengingPriority = value;
            }
        }

        /// <summary>
        /// What is the maximum number of items we can cache before scavenging (removing
        /// least used items in the cache)
        /// </summary>
        public static int MaxCacheItems
        {
            get
            {
                return Cache.MaxCacheItems;
            }
            set
            {
                Cache.MaxCacheItems = value;
            }
        }

        /// <summary>
        /// What is the maximum size in megabytes we can cache before scavenging (removes
        /// least used items in the cache)
        /// </summary>
        public static int MaxMegabytes
        {
            get
            {
                return Cache.MaxMegabytes;
            }
            set
            {
                Cache.MaxMegabytes = value;
            }
        }

        /// <summary>
        /// How do we expire cache objects by default
        /// </summary>
        public static ExpirationType DefaultExpirationType
        {
            get
            {
                return Cache.DefaultExpirationType;
            }
            set
            {
                Cache.DefaultExpirationType = value;
            }
        }

        /// <summary>
        /// What is the default number of minutes before an object expires
        /// </summary>
        public static int DefaultExpirationMinutes
        {
            get
            {
                return Cache.DefaultExpirationMinutes;
            }
            set
            {
                Cache.DefaultExpirationMinutes = value;
            }
        }

        /// <summary>
        /// How often in seconds should be pursge the cache (default is every 15 minutes)
        /// </summary>
        public static int ScavengingIntervalMilliseconds
        {
            get
            {
                return Cache.ScavengingIntervalMilliseconds;
            }
            set
            {
                // The value is in milliseconds, as the name says; 15 minutes is 900000.
                Cache.ScavengingIntervalMilliseconds = value;
            }
        }

        /// <summary>
        /// Provide a custom storage mechanism if desired (isolated store is the default).  Note
        /// you may need to copy the UserName and LicenseKey to the storage on your own
        /// </summary>
        public static StorageProvider Storage
        {
            get
            {
                return Cache.Storage;
            }
            set
            {
                // Credentials are copied only when the provider has no user name of its own and
                // this wrapper has one. A provider with its own UserName keeps both its own
                // values. A null value skips the copy and is assigned as is.
                if (value != null 
                    && string.IsNullOrEmpty(value.UserName) 
                    && !string.IsNullOrEmpty(UserName))
                {
                    value.UserName = UserName;
                    value.LicenseKey = LicenseKey;
                }
                Cache.Storage = value;
            }
        }

        /// <summary>
        /// Initialized the Log file (if it exists) and makes sure the cache folder exists
        /// </summary>
        public static void Setup()
        {
            Cache.Setup();
        }

        /// <summary>
        /// Delete this key from the cache
        /// </summary>
        /// <param name="cacheKey">key to delete (case insensitive)</param>
        public static void Delete(string cacheKey)
        {
            Cache.Delete(cacheKey);
        }


        /// <summary>
        /// Get an object from the cache
        /// </summary>
        /// <param name="cacheKey">cache key (case insensitive)</param>
        /// <returns>The object in the cache, null if not found</returns>
        public static T Load<T>(string cacheKey) where T : class, new()
        {
            return Cache.Load<T>(cacheKey);
        }

        /// <summary>
        /// Save an item to the cache
        /// </summary>
        /// <typeparam name="T">Type of class</typeparam>
        /// <param name="cacheKey">cache key (case insensitive)</param>
        /// <param name="value">the object to cache</param>
        /// <param name="expirationDate">When does the cache item expire</param>
        public static void Save<T>(string cacheKey, T value, DateTime expirationDate) where T : class, new()
        {
             // Absolute overloads also pass DefaultExpirationMinutes, read at call time, alongside
             // the date.
             Cache.Save<T>(cacheKey, 
                value, 
                ExpirationType.Absolute, 
                expirationDate, 
                Cache.DefaultExpirationMinutes, 
                new List<string>());
        }

        /// <summary>
        /// Save an item to the cache
        /// </summary>
        /// <typeparam name="T">Type of class</typeparam>
        /// <param name="cacheKey">cache key (case insensitive)</param>
        /// <param name="value">the object to cache</param>
        /// <param name="expirationDate">When does the cache item expire</param>
        /// <param name="dependencies">Additional dependencies used to clear multiple objects from the cache with the ClearByDependency method</param>
        public static void Save<T>(string cacheKey, 
            T value, 
            DateTime expirationDate, 
            List<string> dependencies) where T : class, new()
        {
            Cache.Save<T>(cacheKey, 
                value, 
                ExpirationType.Absolute, 
                expirationDate, 
                Cache.DefaultExpirationMinutes, 
                dependencies);
        }

        /// <summary>
        /// Save an item to the cache
        /// </summary>
        /// <typeparam name="T">Type of class</typeparam>
        /// <param name="cacheKey">cache key (case insensitive)</param>
        /// <param name="value">the object to cache</param>
        /// <param name="expirationDate">When does the cache item expire</param>
        /// <param name="expirationMinutes">What is the default number of minutes the cache expires</param>
        public static void Save<T>(string cacheKey, 
            T value, 
            DateTime expirationDate, 
            int expirationMinutes) where T : class, new()
        {
            // Overloads that take both a date and minutes select Sliding, not Absolute, even
            // though they carry a date.
            Cache.Save<T>(cacheKey, 
                value, 
                ExpirationType.Sliding, 
                expirationDate, 
                expirationMinutes, 
                new List<string>());
        }

        /// <summary>
        /// Save an item to the cache
        /// </summary>
        /// <typeparam name="T">Type of class</typeparam>
        /// <param name="cacheKey">cache key (case insensitive)</param>
        /// <param name="value">the object to cache</param>
        /// <param name="expirationDate">When does the cache item expire</param>
        /// <param name="expirationMinutes">What is the default number of minutes the cache expires</param>
        /// <param name="dependencies">Additional dependencies used to clear multiple objects from the cache with the ClearByDependency method</param>
        public static void Save<T>(string cacheKey, 
            T value, 
            DateTime expirationDate, 
            int expirationMinutes, 
            List<string> dependencies) where T : class, new()
        {
            Cache.Save<T>(cacheKey, 
                value, 
                ExpirationType.Sliding, 
                expirationDate, 
                expirationMinutes, 
                dependencies);
        }

        /// <summary>
        /// Save an item to the cache
        /// </summary>
        /// <typeparam name="T">Type of class</typeparam>
        /// <param name="cacheKey">cache key (case insensitive)</param>
        /// <param name="value">the object to cache</param>
        /// <param name="minutes">The minutes before cache expiration</param>
        public static void Save<T>(string cacheKey, T value, int minutes) where T : class, new()
        {
            // Minutes-only overloads pass DateTime.MaxValue as the date and use Sliding.
            Cache.Save<T>(cacheKey,
                value, 
                ExpirationType.Sliding,
                DateTime.MaxValue,
                minutes,
                new List<string>());
        }

        /// <summary>
        /// Save an item to the cache
        /// </summary>
        /// <typeparam name="T">Type of class</typeparam>
        /// <param name="cacheKey">cache key (case insensitive)</param>
        /// <param name="value">the object to cache</param>
        /// <param name="minutes">The minutes before cache expiration</param>
        /// <param name="dependencies">Additional dependencies used to clear multiple objects from the cache with the ClearByDependency method</param>
        public static void Save<T>(string cacheKey,
            T value,
            int minutes,
            List<string> dependencies) where T : class, new()
        {
            // The dependency list is passed through as given, so a null list reaches Cache.Save
            // unchanged.
            Cache.Save<T>(cacheKey, 
                value, 
                ExpirationType.Sliding,
                DateTime.MaxValue, 
                minutes, 
                dependencies);
        }


        /// <summary>
        /// Save an item to the cache
        /// </summary>
        /// <typeparam name="T">Type of class</typeparam>
        /// <param name="cacheKey">cache key (case insensitive)</param>
        /// <param name="value">the object to cache</param>
        /// <param name="expiration">Type of expiration</param>
        public static void Save<T>(string cacheKey,
            T value, 
            ExpirationType expiration) where T : class, new()
        {

                // The caller's expiration type is combined with DateTime.MaxValue and the default
                // minutes. For Absolute, that means no caller-supplied date.
                Cache.Save<T>(cacheKey, 
                    value, 
                    expiration, 
                    DateTime.MaxValue,
                    Cache.DefaultExpirationMinutes,
                    new List<string>());
        }

        /// <summary>
        /// Save an item to the cache
        /// </summary>
        /// <typeparam name="T">Type of class</typeparam>
        /// <param name="cacheKey">cache key (case insensitive)</param>
        /// <param name="value">the object to cache</param>
        /// <param name="expiration">Type of expiration</param>
        /// <param name="dependencies">Additional dependencies used to clear multiple objects from the cache with the ClearByDependency method</param>
        public static void Save<T>(string cacheKey, 
            T value, 
            ExpirationType expiration, 
            List<string> dependencies) where T : class, new()
        {

                Cache.Save<T>(cacheKey, 
                    value, 
                    expiration, 
                    DateTime.MaxValue, 
                    Cache.DefaultExpirationMinutes, 
                    dependencies);
        }

        /// <summary>
        /// Save an item to the cache using the default expiration settings
        /// </summary>
        /// <typeparam name="T">Type of class</typeparam>
        /// <param name="cacheKey">cache key (case insensitive)</param>
        /// <param name="value">the object to cache</param>
        public static void Save<T>(string cacheKey, T value) where T : class, new()
        {

                // DefaultExpirationType and DefaultExpirationMinutes are read on each call, so
                // changing them affects later saves only.
                Cache.Save<T>(cacheKey, 
                    value, 
                    Cache.DefaultExpirationType,
                    DateTime.MaxValue, 
                    Cache.DefaultExpirationMinutes, 
                    new List<string>());
        }


        /// <summary>
        /// Save an item to the cache using the default expiration settings
        /// </summary>
        /// <typeparam name="T">Type of class</typeparam>
        /// <param name="cacheKey">cache key (case insensitive)</param>
        /// <param name="value">the object to cache</param>
        /// <param name="dependencies">Additional dependencies used to clear multiple objects from the cache with the ClearByDependency method</param>
        public static void Save<T>(string cacheKey, 
            T value, 
            List<string> dependencies) where T : class, new()
        {
                // Overloads without dependencies pass a fresh empty list instead of null; this one
                // forwards the caller's list unchanged.
                Cache.Save<T>(cacheKey, 
                    value, 
                    Cache.DefaultExpirationType,
                    DateTime.MaxValue, 
                    Cache.DefaultExpirationMinutes, 
                    dependencies);
        }
        /// <summary>
        /// Clears the entire cache
        /// </summary>
        public static void ClearAll()
        {
            Cache.ClearAll();
        }

        /// <summary>
        /// Clears all cache items by object type
        /// </summary>
        /// <param name="objectType">This is the fullname of the type example "System.String"</param>
        public static void ClearByObjectType(string objectType)
        {
            Cache.ClearByObjectType(objectType);
        }

        /// <summary>
        /// Clears all cache items by class and assembly
        /// </summary>
        /// <param name="className">This is the full name of the class, example "System.DateTime"</param>
        public static void ClearByClass(string className)
        {
            Cache.ClearByClass(className);
        }

        /// <summary>
        /// Saved items are put into buckets, you can clear the buckets by telling this cache what to clear
        /// </summary>
        /// <param name="dependency">The name of the dependency to clear from the cache (case insensitive)</param>
        public static void ClearByDependency(string dependency)
        {
            Cache.ClearByDependency(dependency);
        }

        /// <summary>
        /// Drops the least used cache items as specified by the parameters
        /// </summary>
        public static void Scavenge()
        {
            Cache.Scavenge();
        }

    }
}
