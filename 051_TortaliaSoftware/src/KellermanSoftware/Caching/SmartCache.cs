using System;
using System.Collections.Generic;

using KellermanSoftware.Caching.CacheProviders;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Smart caching for efficient memory management
    /// </summary>
    public static class SmartCache
    {
        private static MemoryCache _memoryCache;
        private static bool _initNeeded = true;

        /// <summary>
        /// Cache used for storing and saving data. Set the required settings first before use
        /// </summary>
        public static MemoryCache Cache
        {
            get
            {
                if (_memoryCache == null)
                {
                    // Created lazily with whatever UserName and LicenseKey hold on first access.
                    // If any property or method below runs before they are set, the instance is
                    // built with the empty defaults.
                    _memoryCache = new MemoryCache(UserName, LicenseKey);
                }

                return _memoryCache;
            }
        }


        /// <summary>
        /// Read when the cache is first created and when LicenseKey recreates it. Changing it
        /// afterwards alone has no effect on an existing cache.
        /// </summary>
        private static string _userName = String.Empty;
        /// <summary>
        /// User name for Ninja Database Professional 4.7 to save and load information to/from cache.  This is only
        /// needed if using the advanced storage with Ninja Database Professional. By setting the user name you
        /// can isolate data from other users if there is only one database available
        /// </summary>
        public static string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
            }
        }

        private static string _licenseKey = String.Empty;
        /// <summary>
        /// License key for Ninja Database Professional 4.7 or better to save and load information to/from cache.  This is only
        /// needed if using the advanced storage with Ninja Database Professional. Setting both the user name and the
        /// license key recreates the cache with them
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

                // Recreates only when both values are set, so UserName must be assigned before
                // LicenseKey. Setting UserName alone never recreates the cache, and setting
                // LicenseKey while UserName is empty leaves the current instance in place.
                if (StorageProvider.IsSet(_userName) && StorageProvider.IsSet(_licenseKey))
                {
                    // Replaces the live instance with a new one built only from the user name and
                    // license key. Compress, Encrypt, limits, expiry defaults and Storage set
                    // through Cache before this point are not passed to the new instance, so set
                    // UserName, then LicenseKey, before any other setting.
                    _memoryCache = new MemoryCache(UserName, LicenseKey);
                }
            }
        }

        /// <summary>
        /// Cache object compression.  If application 
        /// memory is low then setting to true may reduce the memory used by 
        /// objects in the cache.  However, computation time may be increased
        /// since objects must be serialized and then compressed before being
        /// saved to the cache.  Greater compression increases load time from cache.
        /// </summary>
        public static bool Compress
        {
            get
            {
                // Every setting here forwards to Cache, so even reading it creates the cache if it
                // does not exist yet.
                return Cache.Compress; 
            }
            set
            {
                Cache.Compress = value;
            }
        }


        /// <summary>
        /// Cache object encryption.  This can be useful when 
        /// storing objects that contain things like passwords which you do not want 
        /// saved in memory as plain text.
        /// </summary>
        public static bool Encrypt
        {
            get
            {
                return Cache.Encrypt;
            }
            set
            {
                Cache.Encrypt = value;
            }
        }

        /// <summary>
        /// An optional encryption key can override the default encryption key if you have
        /// legacy data encrypted using the older methods.
        /// </summary>
        public static string EncryptionKey
        {
            get
            {
                return Cache.EncryptionKey; 
            }
            set
            {
                Cache.EncryptionKey = value;
            }
        }
        /// <summary>
        /// Number of items currently in memory
        /// </summary>
        public static long CacheCount
        {
            get
            {
                // Reading the count also forces creation of the cache with the current
                // credentials.
                return Cache.CacheCount; 
            }
        }

        /// <summary>
        /// Size in kilobytes of all items in the cache
        /// </summary>
        public static long CacheSize
        {
            get
            {
                return Cache.CacheSize;
            }
        }

        #region Get/Set Properties

        /// <summary>
        /// Priority in removal of objects from the cache due to limited memory or maximum counts being reached.   This is an important
        /// setting for balancing memory usage.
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
        /// Maximum number of objects that can be in the cache at one time.  This is disabled
        /// if set to zero.  Objects over the maximum may be prioritized for scavenging via ScavengingPriority.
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
        /// Maximum size of the cache in megabytes.  This is disabled if set to zero.  Objects may be
        /// prioritized for scavenging via ScavengingPriority.  If the cache is too large then objects
        /// will be scavenged until the cache size is within the maximum megabytes.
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
        /// The underlying expiration type used.  This can be overriden when an object is being added
        /// by useing the Save method that takes an explicit ExpirationType.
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
        /// The default expiration in minutes before objects that have not been accessed are removed
        /// from the cache.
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
        /// The time in milliseconds between scavenging operations.  Scavenging in the background
        /// removes old, expired objects based on the prioritization selected (See the ScavengingPriority property)
        /// </summary>
        public static int ScavengingIntervalMilliseconds
        {
            get
            {
                return Cache.ScavengingIntervalMilliseconds; 
            }
            set
            {
                Cache.ScavengingIntervalMilliseconds = value;
            }
        }

        /// <summary>
        /// If the developer wants to persist the cache you can do so by using one of the StorageProviders provided in the
        /// CacheProviders assembly.  Anyone can write a custom storage provider by deriving from the StorageProvider class.
        /// By default no storage is used and a memory cache is utilized.  If a cache provider exists but the data does not exist in memory
        /// the cache provider will be called to retrieve the data. If the provider has no user name set, the user name
        /// and license key of this class are passed to it.
        /// </summary>
        public static StorageProvider Storage
        {
            get
            {
                return Cache.Storage; 
            }
            set
            {
                // A null provider skips the credential copy and is still assigned below.
                if (value != null)
                {
                    // Credentials are copied only when the provider has no user name of its own
                    // and this class has one. A provider's own user name and license key are kept
                    // as given. The license key is copied with the user name even when it is still
                    // empty.
                    if (!StorageProvider.IsSet(value.UserName) && StorageProvider.IsSet(UserName))
                    {
                        value.UserName = UserName;
                        value.LicenseKey = LicenseKey;
                    }
                }

                // Goes to the current instance, so a later LicenseKey change that recreates the
                // cache leaves the new instance without this provider.
                Cache.Storage = value;
            }
        }

        #endregion

        /// <summary>
        /// Call before using cache to load from storage and start the asynchronouse scavenging timer.  User may need to call if the Save, Load first
        /// performs onlt one of these operations.
        /// </summary>
        public static void Setup()
        {
            // Works on whichever instance exists now, so call it after the credentials are final;
            // a later recreation yields an instance on which Setup has not been called here.
            Cache.Setup();            
        }

        /// <summary>
        /// Deleted an item from the cache, fires on removed event, and removed from persistent storage if setup.
        /// </summary>
        /// <param name="cacheKey">The key to remove</param>
        public static void Delete(string cacheKey)
        {
            // Forwards only the key; any removal from storage depends on the Storage set on the
            // current instance.
            Cache.Delete(cacheKey);
        }

        /// <summary>
        /// Loads an object from the cache and updates the last access date.
        /// </summary>
        /// <typeparam name="T">Type of object to load from the cache.  This method may throw a strongly typed exception so please wrap this method in a try catch block if
        /// unsure the cache item will exist.</typeparam>
        /// <param name="cacheKey">The key for the object</param>
        /// <returns>The object that was loaded from the cache.  Storage provided used to load the data if the data is not in memory.</returns>
        public static T Load<T>(string cacheKey) where T : class, new()
        {
           // The class and new() constraints match the Save overloads, so only reference types
           // with a parameterless constructor can be round-tripped.
           return Cache.Load<T>(cacheKey);
        }

        /// <summary>
        /// Adds an object to the cache and starts the timers
        /// </summary>
        /// <typeparam name="T">Type of object to add.</typeparam>
        /// <param name="cacheKey">The name of the item to save in the cache</param>
        /// <param name="value">The object being stored</param>
        /// <param name="expirationDate">The absolute expiration date to remove the item (Absolute ExpirationType is used)</param>
        public static void Save<T>(string cacheKey, T value, DateTime expirationDate) where T : class,new()
        {
            // Absolute expiry still passes the current default minutes, which is read at call
            // time; changing DefaultExpirationMinutes later does not alter items already saved.
            Cache.Save<T>(cacheKey, value, ExpirationType.Absolute, expirationDate, Cache.DefaultExpirationMinutes, new List<string>());
        }

        /// <summary>
        /// Adds an object to the cache and starts the timers
        /// </summary>
        /// <typeparam name="T">Type of object to add.</typeparam>
        /// <param name="cacheKey">The name of the item to save in the cache</param>
        /// <param name="value">The object being stored</param>
        /// <param name="expirationDate">The absolute expiration date to remove the item (Absolute ExpirationType is used)</param>
        /// <param name="dependencies">An array of cache key dependencies. If any of these removed from cache this item will be removed too.</param>
        public static void Save<T>(string cacheKey, T value, DateTime expirationDate, List<string> dependencies) where T : class, new()
        {
            // The dependency list is passed as given; the other overloads pass a fresh empty list,
            // so an item saved without dependencies never shares a list with another.
            Cache.Save<T>(cacheKey, value, ExpirationType.Absolute, expirationDate,Cache.DefaultExpirationMinutes, dependencies);
        }

        /// <summary>
        /// Adds an object to the cache and starts the timers
        /// </summary>
        /// <typeparam name="T">Type of object to add.</typeparam>
        /// <param name="cacheKey">The name of the item to save in the cache</param>
        /// <param name="value">The object being stored</param>
        /// <param name="expirationDate">The absolute expiration date to remove the item (Sliding ExpirationType is used)</param>
        /// <param name="expirationMinutes">The amount of time since the last cache load where the cache item will be removed</param>
        public static void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes) where T : class, new()
        {
            // Sliding expiry is used even though a date is supplied. Both the date and the minutes
            // are forwarded, for example a date at the end of the day with 20 minutes.
            Cache.Save<T>(cacheKey, value, ExpirationType.Sliding, expirationDate, expirationMinutes, new List<string>());
        }

        /// <summary>
        /// Adds an object to the cache and starts the timers
        /// </summary>
        /// <typeparam name="T">Type of object to add.</typeparam>
        /// <param name="cacheKey">The name of the item to save in the cache</param>
        /// <param name="value">The object being stored</param>
        /// <param name="expirationDate">The absolute expiration date to remove the item (Sliding ExpirationType is used)</param>
        /// <param name="expirationMinutes">The amount of time since the last cache load where the cache item will be removed</param>
        /// <param name="dependencies">An array of cache key dependencies. If any of these removed from cache this item will be removed too.</param>
        public static void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes, List<string> dependencies) where T : class, new()
        {
            Cache.Save<T>(cacheKey, value, ExpirationType.Sliding, expirationDate, expirationMinutes, dependencies);
        }

        /// <summary>
        /// Adds an object to the cache and starts the timers
        /// </summary>
        /// <typeparam name="T">Type of object to add.</typeparam>
        /// <param name="cacheKey">The name of the item to save in the cache</param>
        /// <param name="value">The object being stored</param>
        /// <param name="minutes">The amount of time since the last cache load where the cache item will be removed</param>
        public static void Save<T>(string cacheKey, T value, int minutes) where T : class, new() 
        {
            // DateTime.MaxValue stands in for "no absolute date", so only the minutes govern
            // removal. For example, 30 means the item goes 30 minutes after its last load.
            Cache.Save<T>(cacheKey, value, ExpirationType.Sliding, DateTime.MaxValue,minutes,new List<string>());
        }

        /// <summary>
        /// Adds an object to the cache and starts the timers
        /// </summary>
        /// <typeparam name="T">Type of object to add.</typeparam>
        /// <param name="cacheKey">The name of the item to save in the cache</param>
        /// <param name="value">The object being stored</param>
        /// <param name="minutes">The amount of time since the last cache load where the cache item will be removed</param>
        /// <param name="dependencies">An array of cache key dependencies. If any of these removed from cache this item will be removed too.</param>
        public static void Save<T>(string cacheKey, T value, int minutes, List<string> dependencies) where T : class,new() 
        {
            Cache.Save<T>(cacheKey, value, ExpirationType.Sliding, DateTime.MaxValue,minutes,dependencies);
        }

        /// <summary>
        /// Adds an object to the cache and starts the timers
        /// </summary>
        /// <typeparam name="T">Type of object to add.</typeparam>
        /// <param name="cacheKey">The name of the item to save in the cache</param>
        /// <param name="value">The object being stored</param>
        /// <param name="expiration">Sliding or Absolute Expiration. Sliding expiration can use minutes, Absolute can use absolute date</param>
        public static void Save<T>(string cacheKey, T value, ExpirationType expiration) where T : class,new()
        {
            // The date is always DateTime.MaxValue here, so choosing Absolute through this
            // overload gives no earlier absolute date; use the overloads that take a date for
            // that.
            Cache.Save<T>(cacheKey, value, expiration, DateTime.MaxValue,Cache.DefaultExpirationMinutes,new List<string>());
        }

        /// <summary>
        /// Adds an object to the cache and starts the timers
        /// </summary>
        /// <typeparam name="T">Type of object to add.</typeparam>
        /// <param name="cacheKey">The name of the item to save in the cache</param>
        /// <param name="value">The object being stored</param>
        /// <param name="expiration">Sliding or Absolute Expiration. Sliding expiration can use minutes, Absolute can use absolute date</param>
        /// <param name="dependencies">An array of cache key dependencies. If any of these removed from cache this item will be removed too.</param>
        public static void Save<T>(string cacheKey, T value, ExpirationType expiration, List<string> dependencies) where T : class,new()
        {
            // As above, Absolute gets DateTime.MaxValue and Sliding gets the default minutes read
            // at call time.
            Cache.Save<T>(cacheKey, value, expiration, DateTime.MaxValue,Cache.DefaultExpirationMinutes,dependencies);
        }

        /// <summary>
        /// Adds an object to the cache and starts the timers.  This is the most basic method that will use the default settings in the global cache.
        /// </summary>
        /// <typeparam name="T">Type of object to add.</typeparam>
        /// <param name="cacheKey">The name of the item to save in the cache</param>
        /// <param name="value">The object being stored</param>
        public static void Save<T>(string cacheKey, T value) where T : class,new()
        {
            // Both defaults are read at the moment of the call, so changing DefaultExpirationType
            // or DefaultExpirationMinutes affects only later saves.
            Cache.Save<T>(cacheKey, value, Cache.DefaultExpirationType, DateTime.MaxValue, Cache.DefaultExpirationMinutes, new List<string>());
        }

        /// <summary>
        /// Adds an object to the cache and starts the timers
        /// </summary>
        /// <typeparam name="T">Type of object to add.</typeparam>
        /// <param name="cacheKey">The name of the item to save in the cache</param>
        /// <param name="value">The object being stored</param>
        /// <param name="dependencies">An array of cache key dependencies. If any of these removed from cache this item will be removed too.</param>
        public static void Save<T>(string cacheKey, T value, List<string> dependencies) where T : class,new()
        {
            // Same defaults as the basic Save, plus the caller's dependency keys.
            Cache.Save<T>(cacheKey, value, Cache.DefaultExpirationType, DateTime.MaxValue,Cache.DefaultExpirationMinutes,dependencies);
        }

        /// <summary>
        /// Deletes all items from the cache and clears all dependencies
        /// </summary>
        public static void ClearAll()
        {
            Cache.ClearAll();           
        }

        /// <summary>
        /// Clears all objects in a cache that has a type equal to the passed objectType
        /// </summary>
        /// <param name="objectType">The object type to clear</param>
        public static void ClearByObjectType(string objectType)
        {
            // Matched on the type name given as a string, not a Type.
            Cache.ClearByObjectType(objectType);
        }

        /// <summary>
        /// Clears all objects based on the beginning of the key name
        /// </summary>
        /// <param name="className">First part of the class name</param>
        public static void ClearByClass(string className)
        {
            // Matches the start of the key, so a short prefix can clear keys belonging to several
            // classes.
            Cache.ClearByClass(className);
        }

        /// <summary>
        /// Removes all objects marked as dependent on the key
        /// </summary>
        /// <param name="dependency">Key of the dependent object</param>
        public static void ClearByDependency(string dependency)
        {
            // Removes items that list this key as a dependency.
            Cache.ClearByDependency(dependency);
        }

        /// <summary>
        /// Scavenges the cache and eliminates expired items
        /// </summary>
        public static void Scavenge()
        {
            // Runs a scavenging pass immediately, separate from the timed interval set by
            // ScavengingIntervalMilliseconds.
            Cache.Scavenge();
        }
    }
}
