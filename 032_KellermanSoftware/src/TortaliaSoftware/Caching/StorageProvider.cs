#region Using Directives

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using TortaliaSoftware.Serialization;
using System.Security.Cryptography;
using System.Data.SQLite;
using System.Reflection;
using TortaliaSoftware.NinjaDatabasePro;
using MySql.Data.MySqlClient;
using System.Security;

#endregion

namespace TortaliaSoftware.Caching
{
    /// <summary>
    /// Cache expiration types
    /// </summary>
    public enum ExpirationType
    {
        /// <summary>
        /// Cache an item for an absolute amount of time
        /// </summary>
        Absolute,
        /// <summary>
        /// Useful for highly requested items, resets expiration date
        /// every time the item is retrieved from cache
        /// </summary>
        Sliding,
        /// <summary>
        /// Useful for web servers that contain multiple versions.  Ties
        /// the cached item to the assembly version.  If the assembly version
        /// changes, the item is not retrieved from cache
        /// </summary>
        AssemblyVersion,
        /// <summary>
        /// Never expire this item
        /// </summary>
        Never
    }

    /// <summary>
    /// The scavenging type to use when removing items from cache
    /// </summary>
    public enum ScavengingType
    {
        /// <summary>
        /// The least frequently used items will be removed first
        /// </summary>
        LeastFrequentlyUsed,
        /// <summary>
        /// The oldest items will be removed first
        /// </summary>
        Oldest,
        /// <summary>
        /// The least recently used items will be removed first
        /// </summary>
        LeastRecentlyUsed,
        /// <summary>
        /// The largest items will be removed first
        /// </summary>
        LargestSizeInBytes,
        /// <summary>
        /// The smallest items will be removed first
        /// </summary>
        SmallestSizeInBytes
    }

    /// <summary>
    /// Cache persistance provider
    /// </summary>
    public interface IStorageProvider
    {
        /// <summary>
        /// Create the databases, table and index
        /// </summary>
        void Setup();

        /// <summary>
        /// Specify if the cache items should be stored in memory or on disk
        /// </summary>
        StorageProvider Storage { get; set; }

        /// <summary>
        /// Using a custom serializer that implements ISerializer?
        /// </summary>
        bool UseCustomSerializer { get; set; }

        /// <summary>
        /// The number of items currently in the cache
        /// </summary>
        long CacheCount { get; }

        /// <summary>
        /// The current size of the cache in bytes.  Useful for knowing when you should clear the cache
        /// </summary>
        long CacheSize { get; }

        /// <summary>
        /// All cache implementations should be scavenged.  This sets the priority logic
        /// </summary>
        ScavengingType ScavengingPriority { get; set; }

        /// <summary>
        /// The maximum number of items to cache
        /// </summary>
        int MaxCacheItems { get; set; }

        /// <summary>
        /// The max amount of megabytes the cache should consume.  If an item is cached that exceeds
        /// this amount, it will not be cached
        /// </summary>
        int MaxMegabytes { get; set; }

        /// <summary>
        /// The default expiration type
        /// </summary>
        ExpirationType DefaultExpirationType { get; set; }

        /// <summary>
        /// The default optional expiration minutes
        /// </summary>
        int DefaultExpirationMinutes { get; set; }

        /// <summary>
        /// The scavenging interval in milliseconds
        /// </summary>
        int ScavengingIntervalMilliseconds { get; set; }

        /// <summary>
        /// Use compression when saving
        /// </summary>
        bool Compress { get; set; }

        /// <summary>
        /// Encrypt the cache or not.
        /// </summary>
        bool Encrypt { get; set; }

        /// <summary>
        /// The password to use when encrypting the cache
        /// </summary>
        string EncryptionKey { get; set; }

        /// <summary>
        /// Save the object with a specified cache key and the default expiration type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        void Save<T>(string cacheKey, T value) where T : class, new();

        /// <summary>
        /// Save the object with a specified cache key and the specified cache dependencies
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="dependencies"></param>
        void Save<T>(string cacheKey, T value, List<string> dependencies) where T : class, new();

        /// <summary>
        /// Save the object with a specified cache key and the specified expiration type 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        void Save<T>(string cacheKey, T value, ExpirationType expiration) where T : class, new();

        /// <summary>
        /// Save the object with a specified cache key and the specified expiration type and dependencies 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        void Save<T>(string cacheKey, T value, ExpirationType expiration, List<string> dependencies) where T : class, new();

        /// <summary>
        /// Save the object with a specified cache key, the specified number of minutes for expiration, and the specified dependencies
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="minutes">The number of minutes to expire the item</param>
        void Save<T>(string cacheKey, T value, int minutes, List<string> dependencies) where T : class, new();
        
        /// <summary>
        /// Save the object with a specified cache key and an expiration date
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        void Save<T>(string cacheKey, T value, DateTime expirationDate) where T : class, new();

        /// <summary>
        /// Save the object with a specified cache key, the specified expirationDate, and the specified dependencies
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="expirationDate">The date to expire the item</param>
        void Save<T>(string cacheKey, T value, DateTime expirationDate, List<string> dependencies) where T : class, new();

        /// <summary>
        /// Save the object with a specified cache key, the specified expirationDate, and the specified expiration minutes
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="expirationDate">The date to expire the item</param>
        void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes) where T : class, new();

        /// <summary>
        /// Save the object with a specified cache key, the specified expirationDate, the specified expiration minutes, and the specified dependencies
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="expirationDate">The date to expire the item</param>
        void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes, List<string> dependencies) where T : class, new();

        /// <summary>
        /// Save with a specified cache key and number of minutes
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="minutes"></param>
        void Save<T>(string cacheKey, T value, int minutes) where T : class, new();

        /// <summary>
        /// Scavenge the cache based on the scavenging settings
        /// </summary>
        void Scavenge();

        /// <summary>
        /// Delete the item with the specified cache key
        /// </summary>
        /// <param name="cacheKey"></param>
        void Delete(string cacheKey);

        /// <summary>
        /// Load the item with the specified cache key
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <returns></returns>
        T Load<T>(string cacheKey) where T : class, new();

        /// <summary>
        /// Get a cache key for specified objects.  Used to quickly build cache keys
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        string GetCacheKey(params object[] list);

        /// <summary>
        /// Clears the cache
        /// </summary>
        void ClearAll();

        /// <summary>
        /// Clear all items by object type, ex QUERY, SP, WEBSERVICE
        /// </summary>
        /// <param name="objectType"></param>
        void ClearByObjectType(string objectType);

        /// <summary>
        /// Clear all items by the class name
        /// </summary>
        /// <param name="className"></param>
        void ClearByClass(string className);

        /// <summary>
        /// Clear all items by dependency
        /// </summary>
        /// <param name="dependency"></param>
        void ClearByDependency(string dependency);

        /// <summary>
        /// Deserializes an object from a byte array
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="bytes"></param>
        /// <returns></returns>
        T Deserialize<T>(Byte[] bytes) where T : class, new();

        /// <summary>
        /// Serializes an object to a string
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        string SerializeToString<T>(T obj) where T : class, new();

        /// <summary>
        /// Deserialize a string to an object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        T DeserializeFromString<T>(string value) where T : class, new();

        /// <summary>
        /// Serialize an object into a byte array
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        byte[] Serialize<T>(T obj) where T : class, new();

        /// <summary>
        /// Save an item to cache using all the options available
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey">The cache key for this item</param>
        /// <param name="value">The object to be cached</param>
        /// <param name="expiration">The type of expiration</param>
        /// <param name="expirationDate">The expiration date</param>
        /// <param name="expirationMinutes">The numbers of minutes until the expiration date</param>
        /// <param name="dependencies">Any optional dependencies</param>
        void Save<T>(string cacheKey, T value, ExpirationType expiration, DateTime expirationDate, int expirationMinutes, List<string> dependencies) where T : class, new();

        /// <summary>
        /// Dispose any objects
        /// </summary>
        void Dispose();
    }
}
