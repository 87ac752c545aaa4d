/*
 * Defines the contract a cache provider meets: a Setup call, settings for storage, size limits,
 * expiration defaults, scavenging, compression and encryption, then saving, loading, deleting and
 * clearing keyed objects, plus byte and string serialization. Every generic member requires a
 * reference type with a public parameterless constructor.
 */
using System;
using System.Collections.Generic;

namespace TortaliaSoftware.Caching
{
    /// <summary>
    /// Contract implemented by all cache providers
    /// </summary>
    public interface IStorageProvider
    {
        void Setup();

        StorageProvider Storage { get; set; }

        bool UseCustomSerializer { get; set; }

        long CacheCount { get; }

        long CacheSize { get; }

        ScavengingType ScavengingPriority { get; set; }

        /// <summary>
        /// Caps the object count; CacheCount is the matching reading.
        /// </summary>
        int MaxCacheItems { get; set; }

        /// <summary>
        /// Caps storage in megabytes, while CacheSize reports bytes, so comparing them needs a
        /// conversion such as dividing bytes by 1024 twice.
        /// </summary>
        int MaxMegabytes { get; set; }

        ExpirationType DefaultExpirationType { get; set; }

        int DefaultExpirationMinutes { get; set; }

        int ScavengingIntervalMilliseconds { get; set; }

        bool Compress { get; set; }

        bool Encrypt { get; set; }

        string EncryptionKey { get; set; }

        /// <summary>
        /// The shorter Save overloads leave some expiration inputs unspecified; the six-argument
        /// form below takes all of them together.
        /// </summary>
        void Save<T>(string cacheKey, T value) where T : class, new();

        void Save<T>(string cacheKey, T value, List<string> dependencies) where T : class, new();

        void Save<T>(string cacheKey, T value, ExpirationType expiration) where T : class, new();

        void Save<T>(string cacheKey, T value, ExpirationType expiration, List<string> dependencies) where T : class, new();

        void Save<T>(string cacheKey, T value, int minutes, List<string> dependencies) where T : class, new();

        void Save<T>(string cacheKey, T value, DateTime expirationDate) where T : class, new();

        void Save<T>(string cacheKey, T value, DateTime expirationDate, List<string> dependencies) where T : class, new();

        void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes) where T : class, new();

        void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes, List<string> dependencies) where T : class, new();

        void Save<T>(string cacheKey, T value, int minutes) where T : class, new();

        void Scavenge();

        void Delete(string cacheKey);

        T Load<T>(string cacheKey) where T : class, new();

        void ClearAll();

        void ClearByObjectType(string objectType);

        void ClearByClass(string className);

        void ClearByDependency(string dependency);

        /// <summary>
        /// Serialize and Deserialize work on byte arrays; SerializeToString and
        /// DeserializeFromString are the string-based pair.
        /// </summary>
        T Deserialize<T>(byte[] bytes) where T : class, new();

        string SerializeToString<T>(T obj) where T : class, new();

        T DeserializeFromString<T>(string value) where T : class, new();

        byte[] Serialize<T>(T obj) where T : class, new();

        /// <summary>
        /// SmartCache builds every one of its Save calls in this shape, supplying the expiration
        /// type, the hard date, the minutes and the dependency list explicitly.
        /// </summary>
        void Save<T>(string cacheKey, T value, ExpirationType expiration, DateTime expirationDate, int expirationMinutes, List<string> dependencies) where T : class, new();

        void Dispose();
    }
}
