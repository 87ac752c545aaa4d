/*
 * Keeps cache objects in an in-process dictionary keyed by cache GUID and supplies the storage
 * hooks that StorageProvider overrides. The metadata is not kept separately. LoadList hands back
 * the base class's own CacheInfoList, SaveList does nothing, and IsCacheChanged is always false.
 * Saves and deletes are set to run synchronously. Save still serializes each object so that it can
 * report a size in bytes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace KellermanSoftware.NetCachingLibrary
{
    public class MemoryCache : StorageProvider
    {
        #region Constructors
        public MemoryCache() : this(String.Empty, String.Empty){}

        public MemoryCache(string userName, string licenseKey) : base(userName, licenseKey)
        {
            IsAsyncSaveAndDelete = false;
        }

        /// <summary>
        /// The dictionary to store the keys and values
        /// </summary>
        private Dictionary<string, object> _cache = new Dictionary<string, object>();
        #endregion

        #region Public methods and properties
        /// <summary>
        /// Name of our storage thread, if YOU use it
        /// </summary>
        public override string ThreadName => "MemoryCacheThread";

        #endregion

        #region Protected methods and properties

        protected override void PerformClearAll()
        {
            // A new dictionary replaces the old one instead of clearing it, and then the base's
            // NewListAndQueue is called.
            _cache = new Dictionary<string, object>();
            NewListAndQueue();
        }
        #endregion

        #region Abstract methods
        /// <summary>
        /// Custom scavenging, nothing to do for the memory cache
        /// </summary>
        protected override void CustomScavenging()
        {
            
        }

        /// <summary>
        /// Setup the memory cache
        /// </summary>
        public override void Setup()
        {
            // Nothing needs preparing for the dictionary itself. Setup only forwards to an
            // attached Storage, if there is one.
            if (this.Storage != null)
            {
                this.Storage.Setup();
            }
        }

        /// <summary>
        /// Cleanup the memory cache
        /// </summary>
        protected override void Cleanup()
        {
            
        }

        /// <summary>
        /// Load a specific cached object from our storage mechanism
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheGuid"></param>
        /// <returns></returns>
        protected override T LoadCacheObject<T>(string cacheGuid)
        {
            try
            {
                // Both a missing key and a stored object that cannot be cast to T return
                // default(T), so a miss looks the same as a stored null or zero.
                return (T)_cache[cacheGuid];
            }
            catch
            {
                return default(T);
            }
        }


        /// <summary>
        /// Checks if the cache has changed since we last saved it.
        /// If it has not changed, then we can try a smaller subset of
        /// SQL statements to save the cache objects and metadata
        /// </summary>
        /// <returns></returns>
        protected override bool IsCacheChanged()
        {
            return false;
        }

        /// <summary>
        /// Load the info list of all cache objects in the system
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<string, CacheInfo> LoadList()
        {
            // The base list itself is returned, not a copy, so the loaded list and the live list
            // are the same object.
            return CacheInfoList;
        }

        /// <summary>
        /// Save the entire cache info list
        /// </summary>
        /// <param name="cacheInfoList"></param>
        protected override void SaveList(Dictionary<string, CacheInfo> cacheInfoList)
        {
            
        }

        /// <summary>
        /// Delete the supplied cache object
        /// </summary>
        /// <param name="cacheGuid"></param>
        protected override void DeleteCacheObject(string cacheGuid)
        {
            // A GUID that is not present is ignored.
            if (_cache.ContainsKey(cacheGuid))
            {
                _cache.Remove(cacheGuid);
            }
        }

        /// <summary>
        /// Save a specific cache object
        /// </summary>
        /// <param name="cacheGuid"></param>
        /// <param name="info"></param>
        /// <param name="cacheObject"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        protected override long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            // The dictionary holds the object's reference. For reference types, changes the caller
            // makes after saving are visible on the next load.
            if (_cache.ContainsKey(cacheGuid))
            {
                _cache[cacheGuid] = cacheObject;
            }
            else
            {
                _cache.Add(cacheGuid, cacheObject);
            }

            // The reported size is the serialized length plus info.GetSize(). For example, a
            // 200-byte serialized form with an info size of 50 returns 250.
            return Serialize(cacheObject).Length + info.GetSize();
        }
        #endregion
    }
}
