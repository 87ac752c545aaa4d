using System;
using System.Collections.Generic;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Contract for a cache engine. SmartCache forwards its members to the MemoryCache through this
    /// shape.
    /// </summary>
    public interface IStorageProvider
    {
        /// <summary>
        /// Inits the storage
        /// </summary>
        void Setup();

        /// <summary>
        /// An instance of a StorageProvider such as IsolatedStorage or String
        /// </summary>
        StorageProvider Storage { get; set; }

        /// <summary>
        /// Set to true to serialize the object using your code
        /// </summary>
        bool UseCustomSerializer { get; set; }

        /// <summary>
        /// Number of items in the cache
        /// </summary>
        long CacheCount { get; }

        /// <summary>
        /// Size of the cache in bytes
        /// </summary>
        long CacheSize { get; }
      
        /// <summary>
        /// The property that controls removal of objects from the cache due to
        /// memory constraints or access counts
        /// </summary>
        ScavengingType ScavengingPriority { get; set; }

        /// <summary>
        /// Limit the number of items in the cache
        /// </summary>
        int MaxCacheItems { get; set; }

        /// <summary>
        /// Limit the size of the cache in Megabytes
        /// </summary>
        int MaxMegabytes { get; set; }

        /// <summary>
        /// Absolute or Sliding
        /// </summary>
        ExpirationType DefaultExpirationType { get; set; }

        /// <summary>
        /// The minutes to cache an object if the cache Save method is not called with a duration
        /// </summary>
        int DefaultExpirationMinutes { get; set; }

        /// <summary>
        /// The interval between scavenging in milliseconds
        /// </summary>
        int ScavengingIntervalMilliseconds { get; set; }

        /// <summary>
        /// True to compress the serialized objects in the cache
        /// </summary>
        bool Compress { get; set; }

        /// <summary>
        /// True to encrypt the serialized objects in the cache
        /// </summary>
        bool Encrypt { get; set; }

        /// <summary>
        /// The encryption key is required to encrypt/decrypt the cached objects
        /// WARNING!  If you store encrypted cached objects on disk and lose this key they are unreadable
        /// </summary>
        string EncryptionKey { get; set; }

        /// <summary>
        /// Add a new item to the cache
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">The cache key, such as: Customer-Id-1</param>
        /// <param name="value">Value to cache</param>
        void Save<T>(string cacheKey, T value) where T : class,new();

        /// <summary>
        /// Add a new item to the cache
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">The cache key, such as: Customer-Id-1</param>
        /// <param name="value">Value to cache</param>
        /// <param name="dependencies">Dependencies that can be used with .ClearByDependency</param>
        void Save<T>(string cacheKey,T value, List<string> dependencies) where T : class, new();   

        /// <summary>
        /// Add a new item to the cache
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">The cache key, such as: Customer-Id-1</param>
        /// <param name="value">Value to cache</param>
        /// <param name="expiration">Absolute or Sliding</param>
        void Save<T>(string cacheKey, T value, ExpirationType expiration) where T : class, new();

        /// <summary>
        /// Add a new item to the cache
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">The cache key, such as: Customer-Id-1</param>
        /// <param name="value">Value to cache</param>
        /// <param name="expiration">Absolute or Sliding</param>
        /// <param name="dependencies">Dependencies that can be used with .ClearByDependency</param>
        void Save<T>(string cacheKey, T value, ExpirationType expiration, List<string> dependencies) where T : class, new();
 
        /// <summary>
        /// Add a new item to the cache
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">The cache key, such as: Customer-Id-1</param>
        /// <param name="value">Value to cache</param>
        /// <param name="minutes">The item will be cached by Sliding time for this many minutes</param>
        /// <param name="dependencies">Dependencies that can be used with .ClearByDependency</param>
        void Save<T>(string cacheKey, T value, int minutes, List<string> dependencies) where T : class, new();
      
        /// <summary>
        /// Add a new item to the cache using an absolute expiration date
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">The cache key, such as: Customer-Id-1</param>
        /// <param name="value">Value to cache</param>
        /// <param name="expirationDate">The date/time the cached item expires (UTC)</param>
        void Save<T>(string cacheKey, T value, DateTime expirationDate) where T : class, new();

        /// <summary>
        /// Add a new item to the cache
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">The cache key, such as: Customer-Id-1</param>
        /// <param name="value">Value to cache</param>
        /// <param name="expirationDate">The date/time the cached item expires (UTC)</param>
        /// <param name="dependencies">Dependencies that can be used with .ClearByDependency</param>
        void Save<T>(string cacheKey, T value, DateTime expirationDate, List<string> dependencies) where T : class, new();
   
        /// <summary>
        /// Add a new item to the cache
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">The cache key, such as: Customer-Id-1</param>
        /// <param name="value">Value to cache</param>
        /// <param name="expirationDate">The date/time the cached item expires (UTC)</param>        
        /// <param name="expirationMinutes">The item will be cached by Sliding time for this many minutes</param>
        void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes) where T : class, new();

        /// <summary>
        /// Add a new item to the cache
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">The cache key, such as: Customer-Id-1</param>
        /// <param name="value">Value to cache</param>
        /// <param name="expirationDate">The date/time the cached item expires (UTC)</param>        
        /// <param name="expirationMinutes">The item will be cached by Sliding time for this many minutes</param>   
        /// <param name="dependencies">Dependencies that can be used with .ClearByDependency</param>
        void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes, List<string> dependencies) where T : class, new();
        
        /// <summary>
        /// Add a new item to the cache
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">The cache key, such as: Customer-Id-1</param>
        /// <param name="value">Value to cache</param>
        /// <param name="minutes">The item will be cached by Sliding time for this many minutes</param>
        void Save<T>(string cacheKey, T value, int minutes) where T : class, new();   

        /// <summary>
        /// Removes expired items from the cache
        /// </summary>
        void Scavenge();

        /// <summary>
        /// Deletes an item from the cache and storage
        /// </summary>
        /// <param name="cacheKey">Item to delete from the cache</param>
        void Delete(string cacheKey);

        /// <summary>
        /// Retrieves an item from the cache
        /// </summary>
        /// <typeparam name="T">Item type to retrieve</typeparam>
        /// <param name="cacheKey">The key to retrieve such as: Customer-Id-1</param>
        /// <returns>An object or null</returns>
        T Load<T>(string cacheKey) where T : class, new();

        /// <summary>
        /// Clears all the items from the cache
        /// </summary>
        void ClearAll();

        /// <summary>
        /// Removes items with a certain type from the cache, such as Customer
        /// </summary>
        /// <param name="objectType">Type to retrieve, such as Customer</param>
        void ClearByObjectType(string objectType);

        /// <summary>
        /// Removes items with a certain class representation from the cache, such as Customer
        /// </summary>
        /// <param name="className">Class to remove, such as Customer</param>
        void ClearByClass(string className);

        /// <summary>
        /// Removes items based on dependencies from the cache
        /// </summary>
        /// <param name="dependency">ClearByDependency(Dependencies.Customer)</param>
        void ClearByDependency(string dependency);

        /// <summary>
        /// Creates an instance of a type from a byte array
        /// </summary>
        T Deserialize<T>(byte[] bytes) where T : class, new();

        /// <summary>
        /// Deserializes an XML string into an exact copy of a type (used with String storage providers)
        /// </summary>
        T DeserializeFromString<T>(string value) where T : class, new();

        /// <summary>
        /// Serializes a type to a byte array
        /// </summary>
        byte[] Serialize<T>(T obj) where T : class, new();

        /// <summary>
        /// Serializes a type to an XML string (used with String storage providers)
        /// </summary>
        string SerializeToString<T>(T obj) where T : class, new();

        /// <summary>
        /// Add a new item to the cache
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">The cache key, such as: Customer-Id-1</param>
        /// <param name="value">Value to cache</param>
        /// <param name="expiration">Absolute or Sliding</param>
        /// <param name="expirationDate">The date/time the cached item expires (UTC)</param>        
        /// <param name="expirationMinutes">The item will be cached by Sliding time for this many minutes</param>
        /// <param name="dependencies">Dependencies that can be used with .ClearByDependency</param>
        void Save<T>(string cacheKey, T value, ExpirationType expiration, DateTime expirationDate, int expirationMinutes, List<string> dependencies) where T : class, new(); 

        /// <summary>
        /// Releases the instance. It is not IDisposable, so a using block cannot call it.
        /// </summary>
        void Dispose();
    }
}
