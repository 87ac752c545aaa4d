using System;
using System.Collections.Generic;


namespace KellermanSoftware.Caching
{
    /// <summary>
    /// This is an interface to assist in building a custom cached provider.  Let me know if you would
    /// like to share your code
    /// </summary>
    public interface IStorageProvider
    {
        /// <summary>
        /// Initialized the Log file (if it exists) and makes sure the cache folder exists
        /// </summary>
        void Setup();

        /// <summary>
        /// Provide a custom storage mechanism if desired (isolated store is the default).  Note
        /// you may need to copy the UserName and LicenseKey to the storage on your own
        /// </summary>
        StorageProvider Storage
        {
            // SmartCache.Storage copies UserName and LicenseKey into the assigned provider only
            // when it has no user name. Other implementers receive the provider as is.
            get;
            set;
        }

        /// <summary>
        /// This member has no counterpart in SmartCache, so it can only be set through an
        /// IStorageProvider reference.
        /// </summary>
        bool UseCustomSerializer
        {
            get;
            set;
        }

        /// <summary>
        /// Current cache count
        /// </summary>
        long CacheCount { get; }

        /// <summary>
        /// Size of the cache in bytes (assumes all keys are the same size (length) and all objects are the same size - 
        /// calls GetObjectSize once and multiplies by cache count)
        /// </summary>
        long CacheSize { get; }

        /// <summary>
        /// How should we clean the cache
        /// </summary>
        ScavengingType ScavengingPriority
        {
            // This value selects one ScavengingType order, such as LeastFrequentlyUsed (0) or
            // LargestSizeInBytes (3), for dropping entries.
            get;
            set;
        }

        /// <summary>
        /// What is the maximum number of items we can cache before scavenging (removing
        /// least used items in the cache)
        /// </summary>
        int MaxCacheItems
        {
            // This is a count of entries, compared against CacheCount.
            get;
            set;
        }

        /// <summary>
        /// What is the maximum size in megabytes we can cache before scavenging (removes
        /// least used items in the cache)
        /// </summary>
        int MaxMegabytes
        {
            // The limit is in megabytes while CacheSize is in bytes. For example, 2 here
            // corresponds to a CacheSize of 2097152.
            get;
            set;
        }

        /// <summary>
        /// How do we expire cache objects by default
        /// </summary>
        ExpirationType DefaultExpirationType
        {
            // SmartCache's two-argument and dependency-only Save overloads use this type.
            get;
            set;
        }

        /// <summary>
        /// What is the default number of minutes before an object expires
        /// </summary>
        int DefaultExpirationMinutes
        {
            // Absolute and ExpirationType-only overloads in SmartCache pass this alongside their
            // date, so it is read on every such save.
            get;
            set;
        }

        /// <summary>
        /// How often in seconds should be pursge the cache (default is every 15 minutes)
        /// </summary>
        int ScavengingIntervalMilliseconds
        {
            // The value is in milliseconds despite the summary's wording; the stated 15-minute
            // default is 900000.
            get;
            set;
        }

        /// <summary>
        /// Controls if the cache supports compression (defaults to false)
        /// </summary>
        bool Compress { get; set; }

        /// <summary>
        /// Controls if the cache supports encryption (defaults to false)
        /// </summary>
        bool Encrypt { get; set; }

        /// <summary>
        /// Key if using encryption
        /// </summary>
        string EncryptionKey { get; set; }

        /// <summary>
        /// Save an item to the cache using the default expiration settings
        /// </summary>
        void Save<T>(string cacheKey, T value) where T : class, new();

        /// <summary>
        /// Save an item to the cache using the default expiration settings
        /// </summary>
        void Save<T>(string cacheKey, T value, List<string> dependencies) where T : class, new();

        /// <summary>
        /// Save an item to the cache using sliding expiration and default minutes
        /// </summary>
        void Save<T>(string cacheKey, T value, ExpirationType expiration) where T : class, new();

        /// <summary>
        /// Save an item to the cache using sliding expiration and default minutes
        /// </summary>
        void Save<T>(string cacheKey, T value, ExpirationType expiration, List<string> dependencies) where T : class, new();

        /// <summary>
        /// Save an item to the cache using sliding expiration
        /// </summary>
        void Save<T>(string cacheKey, T value, int minutes, List<string> dependencies) where T : class, new();

        /// <summary>
        /// Save an item to the cache using absolute expiration
        /// </summary>
        void Save<T>(string cacheKey, T value, DateTime expirationDate) where T : class, new();

        /// <summary>
        /// Save an item to the cache using absolute expiration
        /// </summary>
        void Save<T>(string cacheKey, T value, DateTime expirationDate, List<string> dependencies) where T : class, new();

        /// <summary>
        /// Save an item to the cache using sliding expiration
        /// </summary>
        void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes) where T : class, new();

        /// <summary>
        /// Save an item to the cache using sliding expiration
        /// </summary>
        void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes, List<string> dependencies) where T : class, new();

        /// <summary>
        /// Save an item to the cache using sliding expiration
        /// </summary>
        void Save<T>(string cacheKey, T value, int minutes) where T : class, new();

        /// <summary>
        /// Drops the least used cache items as specified by the parameters
        /// </summary>
        void Scavenge();

        /// <summary>
        /// Delete this key from the cache
        /// </summary>
        void Delete(string cacheKey);

        /// <summary>
        /// Get an object from the cache
        /// </summary>
        T Load<T>(string cacheKey) where T : class, new();

        /// <summary>
        /// Clears the entire cache
        /// </summary>
        void ClearAll();

        /// <summary>
        /// Clears all cache items by object type
        /// </summary>
        void ClearByObjectType(string objectType);

        /// <summary>
        /// Clears all cache items by class and assembly
        /// </summary>
        void ClearByClass(string className);

        /// <summary>
        /// Saved items are put into buckets, you can clear the buckets by telling this cache what to clear
        /// </summary>
        void ClearByDependency(string dependency);

        /// <summary>
        /// Deserializes an object into the class you want
        /// </summary>
        /// <typeparam name="T">The class to deserialize into</typeparam>
        /// <param name="bytes">encrypted and compressed bytes</param>
        /// <returns>an instantiated object (no values set if errors occur)</returns>
        T Deserialize<T>(Byte[] bytes) where T : class, new();

        /// <summary>
        /// Serializes an object of the type given to a string
        /// </summary>
        /// <typeparam name="T">The type of object to serialize</typeparam>
        /// <param name="obj">The object to serialize</param>
        /// <returns>If there was an error then the string "Error" otherwise the string</returns>
        string SerializeToString<T>(T obj) where T : class, new();
 
        /// <summary>
        /// Deserialize an object into the type given
        /// </summary>
        /// <typeparam name="T">The type of object to deserialize</typeparam>
        /// <param name="value">The object (as a string) to deserialize from</param>
        /// <returns>an instantiated object (no values set if errors occur)</returns>
        T DeserializeFromString<T>(string value) where T : class, new();      
 
        /// <summary>
        /// Serializes an object of the type given to an array of bytes
        /// </summary>
        /// <typeparam name="T">The type of object to serialize</typeparam>
        /// <param name="obj">The object to serialize</param>
        /// <returns>The compressed and encrypted object</returns>
        byte[] Serialize<T>(T obj) where T : class, new();

        /// <summary>
        /// Save an item to the cache using sliding expiration
        /// </summary>
        void Save<T>(string cacheKey, T value, ExpirationType expiration, DateTime expirationDate, int expirationMinutes, List<string> dependencies) where T : class, new();

        /// <summary>
        /// Frees resources
        /// </summary>
        void Dispose();

    }
}
