using System.Collections.Generic;

using System.Security.Cryptography;
using System.IO.IsolatedStorage;
using KellermanSoftware.Serialization;



namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    /// Keeps cached objects in a dictionary keyed by cache guid; nothing is written to disk, so
    /// contents are lost when the application ends.
    /// </summary>
    public class MemoryCache : StorageProvider
    {
        private Dictionary<string, object> cacheObjects;

        /// <summary>
        /// Default constructor
        /// </summary>
        public MemoryCache() : this(string.Empty,string.Empty)
        {

        }

        /// <summary>
        /// Create a memory cache provider 
        /// </summary>
        /// <param name="userName">Your licensing user name</param>
        /// <param name="licenseKey">Your license key</param>
        public MemoryCache(string userName, string licenseKey) : base(userName, licenseKey)
        {
            cacheObjects = new Dictionary<string, object>();

            // Limits of 1000 items and 4 megabytes apply unless a caller changes them after
            // construction.
            MaxCacheItems = 1000;
            MaxMegabytes = 4;
        }

        /// <summary>
        /// Clean out any expired items 
        /// </summary>
        /// <returns>True for success or false to have the item automatically removed</returns>
        protected override bool CustomScavenging()
        {
            // Returning false means no custom scavenging succeeds, so expired items are left to
            // automatic removal.
            return false;
        }

        /// <summary>
        /// Called to setup the cache provider.
        /// </summary>
        public override void Setup()
        {
            if (Storage != null) Storage.Setup();
        }

        protected override void Cleanup()
        {
            //Do nothing
        }

        /// <summary>
        /// Called by library to determine if the cache has changed before writing the cache out 
        /// to storage
        /// </summary>
        protected override bool IsCacheChanged()
        {
            // Always reports no change, since there is no storage to write the cache out to.
            return false;
        }


        /// <summary>
        /// Load the cache list from storage to memory 
        /// </summary>
        protected override Dictionary<string, CacheInfo> LoadList()
        {
            //The cache is kept in memory
            return CacheInfoList;
        }

        protected override void SaveList(Dictionary<string, CacheInfo> cacheInfoList)
        {
            //The cache is not saved to disk
        }

        /// <summary>
        /// Remove a cache 
        /// </summary>
        /// <param name="cacheGuid">The unique identifier for the cache item</param>
        protected override void DeleteCacheObject(string cacheGuid)
        {
            // Deleting an unknown guid is a no-op rather than an error.
            if (cacheObjects.ContainsKey(cacheGuid))
            {
                cacheObjects.Remove(cacheGuid);
            }
        }

        /// <summary>
        /// Save a cache 
        /// </summary>
        /// <typeparam name="T">The type of the cached object</typeparam>
        /// <param name="cacheGuid">The unique identifier for the cache item</param>
        /// <param name="info">The cache information</param>
        /// <param name="cacheObject">The object that needs cached</param>
        protected override long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            // Overwrites an existing entry so saving the same guid twice replaces rather than
            // throws.
            if (cacheObjects.ContainsKey(cacheGuid))
                cacheObjects[cacheGuid] = cacheObject;
            else
                cacheObjects.Add(cacheGuid, cacheObject);

            // The returned size counts the serialized form plus the cache info, though the object
            // itself is stored unserialized; the base class presumably compares this against
            // MaxMegabytes.
            return Serialize(cacheObject).Length + info.GetSize();
        }

        /// <summary>
        /// Load a cache 
        /// </summary>
        /// <typeparam name="T">The type of the cached object</typeparam>
        /// <param name="cacheGuid">The guid to load</param>
        protected override T LoadCacheObject<T>(string cacheGuid)
        {
            // A missing guid yields default(T), so callers cannot tell a miss from a stored null
            // or zero value.
            if (cacheObjects.ContainsKey(cacheGuid))
                return (T)cacheObjects[cacheGuid];
            else
                return default(T);
        }
    }
}
