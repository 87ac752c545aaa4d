using System;
using System.Collections.Generic;
using CP = TortaliaSoftware.Caching.CacheProviders;

namespace TortaliaSoftware.Caching
{
    /// <summary>
    /// Object disk cache. Supports dependency, expirations, scavenging, asychronous logging, serialization and security.
    /// </summary>
    public static class SmartCache
    {
        #region Member Variables

        private static CP.MemoryCache _cache;
        private static bool usePool = true;
        private static string _userName = string.Empty;
        private static string _licenseKey = string.Empty;

        #endregion

        #region Properties

        ///<summary>
        ///Underlying cached object
        ///</summary>
        public static CP.MemoryCache Cache
        {
            // Created lazily with whatever UserName and LicenseKey hold at first access. Later
            // changes to UserName alone do not rebuild this instance.
            get { return _cache ?? (_cache = new CP.MemoryCache(UserName, LicenseKey)); }
        }

        ///<summary>
        ///User name the object is isolated to.
        ///</summary>
        public static string UserName
        {
            // Only read by the cache when it is built or when Storage is assigned, so set it
            // before the first use of Cache.
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// License key used for validation. Provide to activate licensed functionality.
        /// </summary>
        public static string LicenseKey
        {
            get { return _licenseKey; }
            // Assigning the key replaces any existing cache instance when both values are
            // non-empty. Settings made through the old instance are not carried over.
            set { _licenseKey = value;

                // Both values must be non-empty. Otherwise the current instance, or the lazy one
                // built on next access, stays in use.
                if (!string.IsNullOrEmpty(_userName) && !string.IsNullOrEmpty(_licenseKey))
                {
                    // Builds a fresh instance instead of updating the old one, so Compress,
                    // Encrypt, limits and Storage must be set again after this.
                    _cache = new CacheProviders.MemoryCache(UserName, LicenseKey);
                }                
            }
        }

        /// <summary>
        /// Available on all providers
        /// Indicates if the cache compresses saved objects.
        /// </summary>
        public static bool Compress
        {
            // Reading this property creates the cache if none exists yet.
            get { return Cache.Compress; }
            set { Cache.Compress = value; }
        }

        /// <summary>
        /// Available on all providers
        /// Indicates if the cache encrypts saved objects.
        /// </summary>
        public static bool Encrypt
        {
            get { return Cache.Encrypt; }
            set { Cache.Encrypt = value; }
        }

        /// <summary>
        /// Available on all providers
        /// Encryption key used to encrypt objects
        /// </summary>
        public static string EncryptionKey
        {
            // Passed straight through. No check that Encrypt is also on or that the key is
            // non-empty.
            get { return Cache.EncryptionKey; }
            set { Cache.EncryptionKey = value; }
        }
        
        ///<summary>
        ///Number of objects in cache.
        ///</summary>
        public static long CacheCount
        {
            get { return Cache.CacheCount; }
        }

        ///<summary>
        ///Size of cache in bytes.
        ///</summary>
        public static long CacheSize
        {
            get { return Cache.CacheSize; }
        }

        ///<summary>
        ///Priority used to determine what object to scavenge first.
        ///</summary>
        public static ScavengingType ScavengingPriority
        {
            get { return Cache.ScavengingPriority; }
            set { Cache.ScavengingPriority = value; }
        }

        ///<summary>
        ///Maximum objects to cache. Use scavenging to remove extra objects.
        ///</summary>
        ///<remarks>Upperbound is 65535 maximum objects in file system</remarks>
        public static int MaxCacheItems
        {
            // Stored as given. The only bound is the one the remarks describe, which is not
            // enforced here.
            get { return Cache.MaxCacheItems; }
            set { Cache.MaxCacheItems = value; }
        }

        ///<summary>
        ///Maximum megabytes of storage used by the cache. Use scavenging to remove extra objects.
        ///</summary>
        ///<remarks>Upperbound is Int32.MaxValue * 1024 * 1024 megabytes</remarks>
        public static int MaxMegabytes
        {
            // Whole megabytes. CacheSize reports bytes, so compare against MaxMegabytes * 1024 *
            // 1024, for example 5 MB is 5242880 bytes.
            get { return Cache.MaxMegabytes; }
            set { Cache.MaxMegabytes = value; }
        }

        ///<summary>
        ///The default expiration type used when saving objects to the cache.
        ///</summary>
        public static ExpirationType DefaultExpirationType
        {
            get { return Cache.DefaultExpirationType; }
            set { Cache.DefaultExpirationType = value; }
        }

        ///<summary>
        ///The default expiration minutes used when saving objects to the cache.
        ///</summary>
        public static int DefaultExpirationMinutes
        {
            // Used by every Save overload that takes no minutes argument, read at the moment of
            // each call.
            get { return Cache.DefaultExpirationMinutes; }
            set { Cache.DefaultExpirationMinutes = value; }
        }

        ///<summary>
        ///Milliseconds to wait between scavenge cycles.
        ///</summary>
        public static int ScavengingIntervalMilliseconds
        {
            get { return Cache.ScavengingIntervalMilliseconds; }
            set { Cache.ScavengingIntervalMilliseconds = value; }
        }

        /// <summary>
        /// Underlying storage object
        /// </summary>
        public static StorageProvider Storage
        {
            get { return Cache.Storage; }
            set
            {
                // A null provider is passed through unchanged. The credential copy only applies to
                // a non-null one.
                if (value != null)
                {
                    // Credentials are copied only when this class has a user and the provider has
                    // none, so a provider's own user is never overwritten. LicenseKey goes along
                    // with UserName even if it is empty.
                    if (!string.IsNullOrEmpty(UserName) && string.IsNullOrEmpty(value.UserName))
                    {
                        value.UserName = UserName;
                        value.LicenseKey = LicenseKey;
                    }
                }
                // Assigned after the credentials are filled in so the cache receives a provider
                // that is already set up.
                Cache.Storage = value;
            }
        }

        #endregion

        #region Public Methods

        ///<summary>
        ///Must be called whenever a provider is created or storage added
        ///</summary>
        /// <example>
        /// <![CDATA[
        /// using System;
        /// using System.Runtime.CompilerServices;
        /// using TortaliaSoftware.CompareNetObjects;
        /// using TortaliaSoftware.Caching;
        /// 
        /// namespace TortaliaSoftware.ConsoleTestSmartCache
        /// {
        ///    public class Sample
        ///     {
        ///         [MethodImpl(MethodImplOptions.NoInlining)]
        ///         public static void Test()
        ///         {
        ///             //Always add custom classes like this
        ///             SmartCache.Storage.AddClass(typeof(NetObjectList));
        ///             SmartCache.Storage.AddClass(typeof(Sample));            
        ///         }
        ///     }
        /// }
        /// 
        /// ]]>
        /// </example>
        public static void Setup()
        {
            // Call again after changing Storage or adding classes, as the summary requires.
            Cache.Setup();
        }

        /// <summary>
        /// Deletes an object from the cache.
        /// </summary>
        /// <param name="cacheKey">Key used to identity object in the cache.</param>
        public static void Delete(string cacheKey)
        {
            Cache.Delete(cacheKey);
        }

        /// <summary>
        /// Returns an object in the cache.
        /// </summary>
        /// <param name="cacheKey">Key used to identity object in the cache.</param>
        /// <returns>Cached item or default value if object not found</returns>
        public static T Load<T>(string cacheKey) where T : class, new()
        {
            return Cache.Load<T>(cacheKey);
        }

        ///<summary>
        ///Saves an object to the cache.
        ///</summary>
        ///<param name="cacheKey">Key used to identity object in the cache.</param>
        ///<param name="value">Object to be stored in the cache.</param>
        ///<param name="expirationDate">Absolute date to expire.</param>
        public static void Save<T>(string cacheKey, T value, DateTime expirationDate) where T : class, new()
        {
            // Absolute expiry. The default minutes are passed but the expiry type is Absolute. An
            // empty dependency list is used, never null.
            Cache.Save<T>(cacheKey, value, ExpirationType.Absolute, expirationDate, Cache.DefaultExpirationMinutes, new List<string>());
        }

        ///<summary>
        ///Saves an object to the cache.
        ///</summary>
        ///<param name="cacheKey">Key used to identity object in the cache.</param>
        ///<param name="value">Object to be stored in the cache.</param>
        ///<param name="expirationDate">Absolute date to expire.</param>
        ///<param name="dependencies">List of dependencies. Cache object will expire if any dependency is validated.</param>
        ///<remarks>Dependency cannot be equal to a cacheKey. To clear all cached items with a specific dependency, the dependency must respect the('/')</remarks>
        ///<example>
        /// //Valid
        ///Save("CacheKey", myData, [0, 100, 200], new List&lt;string&gt;(new string[] { "CacheKey/SecurityNumber", "CacheKey/" }));
        /// //Valid
        /// Save("CacheKey", myData, [0, 100, 200], new List&lt;string&gt;(new string[] { "CacheKey/", "OtherStuff" }));
        /// //Invalid 
        /// Save("CacheKey", myData, [0, 100, 200], new List&lt;string&gt;(new string[] { "CacheKey", "OtherStuff" }));
        /// //Never object 
        /// Save("CacheKey", myData, 0, new List&lt;string&gt;(new string[] { "CacheKey", "OtherStuff" }));
        ///</example>
        public static void Save<T>(string cacheKey, T value, DateTime expirationDate, List<string> dependencies) where T : class, new()
        {
            Cache.Save<T>(cacheKey, value, ExpirationType.Absolute, expirationDate, Cache.DefaultExpirationMinutes, dependencies);
        }

        ///<summary>
        ///Saves an object to the cache.
        ///</summary>
        ///<param name="cacheKey">Key used to identity object in the cache</param>
        ///<param name="value">Object to be stored in the cache</param>
        ///<param name="expirationDate">Hard expiration date. Object is expired after expirationDate even if accessed within expirationMinutes. Use Int32.MaxValue for no expiration.</param>
        ///<param name="expirationMinutes">Slides the expiration date by minutes each time the object is accessed. Use 0 for no expiration.</param>
        ///<example>Save("MyKey", MyObject, DateTime.MaxValue, 45); Object Expires in 45 minutes if not accessed</example>
        public static void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes) where T : class, new()
        {
            // Sliding expiry bounded by expirationDate, with no dependencies.
            Cache.Save<T>(cacheKey, value, ExpirationType.Sliding, expirationDate, expirationMinutes, new List<string>());
        }

        ///<summary>
        ///Saves an object to the cache.
        ///</summary>
        ///<param name="cacheKey">Key used to identity object in the cache</param>
        ///<param name="value">Object to be stored in the cache</param>
        ///<param name="expirationDate">Hard expiration date. Object is expired after expirationDate even if accessed within expirationMinutes. Use Int32.MaxValue for no expiration.</param>
        ///<param name="expirationMinutes">Slides the expiration date by minutes each time the object is accessed. Use 0 for no expiration.</param>
        ///<param name="dependencies">List of dependencies. Cache object will expire if any dependency is validated.</param>
        ///<example>Save("MyKey", MyObject, DateTime.MaxValue, 45); Object Expires in 45 minutes if not accessed</example>
        ///<remarks>Dependency cannot be equal to a cacheKey. To clear all cached items with a specific dependency, the dependency must respect the('/').</remarks>
        public static void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes, List<string> dependencies) where T : class, new()
        {
            Cache.Save<T>(cacheKey, value, ExpirationType.Sliding, expirationDate, expirationMinutes, dependencies);
        }

        /// <summary>
        /// Saves an object to the cache but never expires
        /// </summary>
        /// <param name="cacheKey">Key used to identity object in the cache</param>
        /// <param name="value">Object to save</param>
        /// <param name="minutes">Never expires.</param>
        ///<example>Save("MyKey", MyObject, 0); Object Never Expires</example>
        public static void Save<T>(string cacheKey, T value, int minutes) where T : class, new()
        {
            // Hard limit is DateTime.MaxValue, so only the sliding minutes can expire the item.
            // The param text calls it never-expiring, which the example ties to 0 minutes.
            Cache.Save<T>(cacheKey, value, ExpirationType.Sliding, DateTime.MaxValue, minutes, new List<string>());
        }

        ///<summary>
        ///Saves an object to the cache.
        ///</summary>
        ///<param name="cacheKey">Key used to identity object in the cache.</param>
        ///<param name="value">Object to be stored in the cache.</param>
        ///<param name="minutes">Slides the expiration date by minutes each time the object is accessed. Use 0 for no expiration.</param>
        ///<param name="dependencies">List of dependencies. Cache object will expire if any dependency is validated.</param>
        ///<remarks>Dependency cannot be equal to a cacheKey. To clear all cached items with a specific dependency, the dependency must respect the('/')</remarks>
        ///<example>
        /// //Valid
        ///Save("CacheKey", myData, [0, 100, 200], new List&lt;string&gt;(new string[] { "CacheKey/SecurityNumber", "CacheKey/" }));
        /// //Valid
        /// Save("CacheKey", myData, [0, 100, 200], new List&lt;string&gt;(new string[] { "CacheKey/", "OtherStuff" }));
        /// //Invalid 
        /// Save("CacheKey", myData, [0, 100, 200], new List&lt;string&gt;(new string[] { "CacheKey", "OtherStuff" }));
        /// //Never object 
        /// Save("CacheKey", myData, 0, new List&lt;string&gt;(new string[] { "CacheKey", "OtherStuff" }));
        ///</example>
        public static void Save<T>(string cacheKey, T value, int minutes, List<string> dependencies) where T : class, new()
        {
            Cache.Save<T>(cacheKey, value, ExpirationType.Sliding, DateTime.MaxValue, minutes, dependencies);
        }

        /// <summary>
        /// Saves an object to the cache with default expiration minutes.
        /// </summary>
        /// <param name="cacheKey">Key used to identity object in the cache.</param>
        /// <param name="value">Object to be stored in the cache.</param>
        /// <param name="expiration">Type of expiration to use</param>
        public static void Save<T>(string cacheKey, T value, ExpirationType expiration) where T : class, new()
        {
            // DateTime.MaxValue as the hard date means only the chosen type and default minutes
            // decide expiry.
            Cache.Save<T>(cacheKey, value, expiration, DateTime.MaxValue, Cache.DefaultExpirationMinutes, new List<string>());
        }

        ///<summary>
        ///Saves an object to the cache with default expiration minutes.
        ///</summary>
        ///<param name="cacheKey">Key used to identity object in the cache.</param>
        ///<param name="value">Object to be stored in the cache.</param>
        ///<param name="expiration">Expiration type.</param>
        ///<param name="dependencies">List of dependencies. Cache object will expire if any dependency is validated.</param>
        ///<remarks>Dependency cannot be equal to a cacheKey. To clear all cached items with a specific dependency, the dependency must respect the('/')</remarks>
        ///<example>
        /// //Valid
        ///Save("CacheKey", myData, Absolute, new List&lt;string&gt;(new string[] { "CacheKey/SecurityNumber", "CacheKey/" }));
        /// //Valid
        /// Save("CacheKey", myData, Absolute, new List&lt;string&gt;(new string[] { "CacheKey/", "OtherStuff" }));
        /// //Invalid 
        /// Save("CacheKey", myData, Absolute, new List&lt;string&gt;(new string[] { "CacheKey", "OtherStuff" }));
        /// //Never object 
        /// Save("CacheKey", myData, 0, new List&lt;string&gt;(new string[] { "CacheKey", "OtherStuff" }));
        ///</example>
        public static void Save<T>(string cacheKey, T value, ExpirationType expiration, List<string> dependencies) where T : class, new()
        {
            Cache.Save<T>(cacheKey, value, expiration, DateTime.MaxValue, Cache.DefaultExpirationMinutes, dependencies);
        }

        /// <summary>
        /// Saves an object to the cache with default expiration minutes and expiration type.
        /// </summary>
        /// <param name="cacheKey">Key used to identity object in the cache.</param>
        /// <param name="value">Object to be stored in the cache.</param>
        public static void Save<T>(string cacheKey, T value) where T : class, new()
        {
            // Both expiry type and minutes come from the defaults current at call time, and there
            // is no hard date.
            Cache.Save<T>(cacheKey, value, Cache.DefaultExpirationType, DateTime.MaxValue, Cache.DefaultExpirationMinutes, new List<string>());
        }

        ///<summary>
        ///Saves an object to the cache with default expiration minutes and expiration type.
        ///</summary>
        ///<param name="cacheKey">Key used to identity object in the cache.</param>
        ///<param name="value">Object to be stored in the cache.</param>
        ///<param name="dependencies">List of dependencies. Cache object will expire if any dependency is validated.</param>
        ///<remarks>Dependency cannot be equal to a cacheKey. To clear all cached items with a specific dependency, the dependency must respect the('/')</remarks>
        ///<example>
        /// //Valid
        ///Save("CacheKey", myData, new List&lt;string&gt;(new string[] { "CacheKey/SecurityNumber", "CacheKey/" }));
        /// //Valid
        /// Save("CacheKey", myData, new List&lt;string&gt;(new string[] { "CacheKey/", "OtherStuff" }));
        /// //Invalid 
        /// Save("CacheKey", myData, new List&lt;string&gt;(new string[] { "CacheKey", "OtherStuff" }));
        /// //Never object 
        /// Save("CacheKey", myData, 0, new List&lt;string&gt;(new string[] { "CacheKey", "OtherStuff" }));
        ///</example>
        public static void Save<T>(string cacheKey, T value, List<string> dependencies) where T : class, new()
        {
            Cache.Save<T>(cacheKey, value, Cache.DefaultExpirationType, DateTime.MaxValue, Cache.DefaultExpirationMinutes, dependencies);
        }

        ///<summary>
        ///Clears ALL the objects in the cache. Any objects with dependencies that were created previously will reflect the change in the dependency after ClearAll(). 
        ///</summary>
        public static void ClearAll()
        {
            // Dependency checks on existing items see the cleared state after this returns.
            Cache.ClearAll();
        }

        /// <summary>
        /// Clears all objects of a specific object type. Hash codes are used for object type.
        /// </summary>
        /// <param name="objectType">Object type to clear (e.g. typeof(MyClass).ToString())</param>
        public static void ClearByObjectType(string objectType)
        {
            // Matches the type string form, for example typeof(MyClass).ToString(), not a short
            // name.
            Cache.ClearByObjectType(objectType);
        }

        /// <summary>
        /// Clears all objects that contain a class definition. Objects are scanned with classes and regular expressions.
        /// Regular expressions may not catch all objects only those cached on this machine.
        /// </summary>
        /// <param name="className">Full class name to clear (e.g. MyClass)</param>
        public static void ClearByClass(string className)
        {
            Cache.ClearByClass(className);
        }

        ///<summary>
        ///Clears cache items containing dependencies starting with dependency.
        ///</summary>
        ///<param name="dependency">Dependency to clear. Dependency must add the('/') in the dependency cache key</param>
        ///<remarks>Dependency cannot be equal to a cacheKey. To clear all cached items with a specific dependency, the dependency must respect the('/')</remarks>
        ///<example>
        /// //Saves an object using the MyObject class name for cacheKey and MyObject/ for dependency. Fully Validated
        /// Save("MyObject", MyObject, new List&lt;string&gt;(new string[]{"MyObject/"})); 
        /// ClearByDependency("MyObject/"); //Clears all objects with MyObject/ dependencies
        /// //Saves an object using the MyObject class name for cacheKey and MyObject/ for dependency. Partially validated because of the number at end
        /// Save("MyObject", MyObject, new List&lt;string&gt;(new string[]{"MyObject/101"})); 
        /// ClearByDependency("MyObject/"); //Clears all objects with MyObject/ dependencies
        /// //Invalid because this clears itself. Dependency cannot be the same as cacheKey
        /// Save("MyObject", MyObject, new List&lt;string&gt;(new string[]{"MyObject"}));
        /// //Valid
        /// Save("CacheKey", myData, new List&lt;string&gt;(new string[] { "MyDependency/", "OtherStuff" }));
        ///</example>
        public static void ClearByDependency(string dependency)
        {
            // Prefix match. "MyObject/" also clears items saved with "MyObject/101". A dependency
            // equal to the item's own key clears that item itself.
            Cache.ClearByDependency(dependency);
        }

        ///<summary>
        ///Runs the scavenging thread to remove unused objects based on scavenging settings
        ///</summary>
        ///<example>
        ///	MaxCacheItems = 30;
        /// ScavengingType = Oldest;
        /// Save the cacheKey0;  Not expired. Oldest
        /// Save the cacheKey1;  Not expired.  
        /// Save the cacheKey2;  Not expired.  Most Recent
        /// Save the 31st object. Scavenging in background. Save returns.  Scavenging removes cacheKey0
        ///</example>
        ///<remarks>
        ///This executes automatically depending on the maximum cache items, maximum megabytes and milliseconds between intervals.
        ///<para>The scavenger uses the selected ScavengingOption to remove shared memory objects. Objects are removed by breaking ties.</para>
        ///</remarks>
        ///<seealso cref="ScavengingType"/>
        public static void Scavenge()
        {
            // Can be called directly. The cache also runs it by itself based on the limits and
            // interval.
            Cache.Scavenge();
        }

        #endregion

    }
}
