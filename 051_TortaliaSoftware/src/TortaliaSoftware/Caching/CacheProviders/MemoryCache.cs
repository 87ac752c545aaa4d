using System.Collections.Generic;

using TortaliaSoftware.Caching.Base;

namespace TortaliaSoftware.Caching.CacheProviders
{
    /// <summary>
    /// Cache that stores objects in memory only
    /// </summary>
    public class MemoryCache : StorageProvider
    { 
        /// <summary>
        /// Cached objects stored in memory
        /// </summary>
        private Dictionary<string, object> CacheObjects = new Dictionary<string, object>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public MemoryCache()
            : this(string.Empty, string.Empty)
        {
        }


        /// <summary>
        /// Constructor that takes in user credentials
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="licenseKey"></param>
        public MemoryCache(string userName, string licenseKey)
            : base(userName, licenseKey)
        {
            // Limits are set after the base constructor runs, so they replace any values it
            // assigned.
            MaxCacheItems = 1000;
            MaxMegabytes = 4;
        }

        /// <summary>
        /// Performs the custom scavenging.  Called at the end of the base Scavenge method
        /// </summary>
        protected override bool CustomScavenging()
        {
            // Returning false signals that no extra scavenging was done here beyond the base
            // limits.
            return false;
        }

        /// <summary>
        /// Sets up the underlying storage
        /// </summary>
        public override void Setup()
        {
            // Storage may be null for a memory-only cache, in which case setup does nothing.
            if (Storage != null)
                Storage.Setup();
        }

        /// <summary>
        /// NOOP
        /// </summary>
        protected override void Cleanup()
        {

        }


        /// <summary>
        /// Was Load() called, but Save() was not.  All in memory
        /// </summary>
        /// <returns></returns>
        protected override bool IsCacheChanged()
        {
            // Nothing is ever loaded from outside memory, so there is never an unsaved change to
            // report.
            return false;
        }

        /// <summary>
        /// Does not load anything, uses the in memory list
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<string, CacheInfo> LoadList()
        {
            // Returns the base class's in-memory list itself, so nothing is read from storage and
            // changes to it are already live.
            return CacheInfoList;
        }

        /// <summary>
        /// Saving not possible.  List is in memory
        /// </summary>
        /// <param name="cacheInfoList"></param>
        protected override void SaveList(Dictionary<string, CacheInfo> cacheInfoList)
        {

        }

        /// <summary>
        /// Deletes a cached object
        /// </summary>
        /// <param name="cacheGuid"></param>
        protected override void DeleteCacheObject(string cacheGuid)
        {
            if (CacheObjects.ContainsKey(cacheGuid))
                CacheObjects.Remove(cacheGuid);
        }

        /// <summary>
        /// Inserts or updates an object in the cache
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheGuid"></param>
        /// <param name="info"></param>
        /// <param name="cacheObject"></param>
        /// <returns></returns>
        protected override long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            // Overwrites an existing entry rather than calling Add, which would throw on a
            // duplicate key.
            if (CacheObjects.ContainsKey(cacheGuid))
                CacheObjects[cacheGuid] = cacheObject;
            else
                CacheObjects.Add(cacheGuid, cacheObject);

            // The returned size is the serialized object's length plus the info record's own size,
            // so size limits count metadata too; the object is still stored as a live reference,
            // not as the serialized bytes.
            return Serialize(cacheObject).Length + info.GetSize();
        }

        /// <summary>
        /// Gets a cache object from memory
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheGuid"></param>
        /// <returns></returns>
        protected override T LoadCacheObject<T>(string cacheGuid)
        {            
            // A missing key yields default(T), null for reference types, instead of throwing.
            if (CacheObjects.ContainsKey(cacheGuid))
                return (T)CacheObjects[cacheGuid];
            else
                return default(T);
        }
    }
}
