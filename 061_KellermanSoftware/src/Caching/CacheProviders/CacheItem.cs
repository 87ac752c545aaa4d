using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using KellermanSoftware.Serialization;
using Compression = KellermanSoftware.Serialization.Compression;

namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    /// Used for isolated storage
    /// </summary>
    public class CacheItem
    {

        /// <summary>
        /// The Id of the cache
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }
        /// <summary>
        /// The guid of the cache
        /// </summary>
        public string CacheGuid;

        /// <summary>
        /// The binary data in this item
        /// </summary>
        public byte[] Data;
    }
} 
