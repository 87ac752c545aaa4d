using System.Collections.Generic;

namespace TortaliaSoftware.Caching.CacheProviders
{
    /// <summary>
    /// Provides an in memory cache store
    /// Not thread safe
    /// </summary>
    public class MemoryCache : StorageProvider
    {
        private readonly Dictionary<string, object> _cache = new Dictionary<string, object>();

        /// <summary>
        /// Constructor
        /// </summary>
        public MemoryCache() : this(string.Empty, string.Empty)
        {

        }

        /// <summary>
        /// Sets the default limits of 1000 items and 4 megabytes
        /// </summary>
        /// <param name="licenseKey"></param>
        /// <param name="userName"></param>
        public MemoryCache(string userName, string licenseKey) : base(userName, licenseKey)
        {         
            MaxCacheItems = 1000;
            MaxMegabytes = 4;
        }
        
        /// <summary>
        /// Return false. Controlled by there caches in memory size.
        /// </summary>
        protected override bool CustomScavenging()
        {
            // Size and count limits come only from MaxCacheItems and MaxMegabytes.
            return false;
        }

        /// <summary>
        /// Performs setup for the provider
        /// </summary>
        public override void Setup()
        {
            //Setup cache...let them pick
            if (Storage != null)
            {
                // Storage is optional, so setup only passes through when one is set.
                Storage.Setup();
            }
        }

        /// <summary>
        /// Does nothing
        /// </summary>
        protected override void Cleanup()
        {
            
        }

        /// <summary>
        /// Always returns false.  No dependencies.
        /// </summary>
        /// <returns></returns>
        protected override bool IsCacheChanged()
        {
            return false;
        }

        /// <summary>
        /// Loads the list of cache items
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<string, CacheInfo> LoadList()
        {
            // Returns the base class's own list, so SaveList has nothing to write back.
            return CacheInfoList;
        }

        /// <summary>
        ///  Does nothing.  Tbe object in memory is updated in the place.   
        /// </summary>
        /// <param name="cacheInfoList"></param>
        protected override void SaveList(Dictionary<string, CacheInfo> cacheInfoList)
        {
            
        }

        /// <summary>
        /// Delete a cache object from the in memory dictionary
        /// </summary>
        /// <param name="cacheGuid"></param>
        protected override void DeleteCacheObject(string cacheGuid)
        {
            // The key check means deleting an absent key is a no-op.
            if (_cache.ContainsKey(cacheGuid))
            {
                _cache.Remove(cacheGuid);
            }
        }

        /// <summary>
        /// Save a cache object in memory to the dictionary
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheGuid"></param>
        /// <param name="info"></param>
        /// <param name="cacheObject"></param>
        /// <returns></returns>
        protected override long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            if (_cache.ContainsKey(cacheGuid))
            {
                // An existing key is overwritten rather than passed to Add, which would throw on a
                // duplicate.
                _cache[cacheGuid] = cacheObject;
            }
            else
            {
                _cache.Add(cacheGuid, cacheObject);
            }

            // The reported size is the object's serialized length plus the CacheInfo size, so
            // serialization runs on every save even though the dictionary stores the live object,
            // not the bytes.
            return Serialize(cacheObject).Length + info.GetSize();
        }

        /// <summary>
        /// Load a cache object from the dictionary
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheGuid"></param>
        /// <returns></returns>
        protected override T LoadCacheObject<T>(string cacheGuid)
        {
            if (_cache.ContainsKey(cacheGuid))
            {
                // Holds a reference to the object as saved, so changes made by the caller after
                // saving show up here. A stored type that doesn't match T throws
                // InvalidCastException.
                return (T) _cache[cacheGuid];
            }

            // A missing key yields default(T), which is null for reference types and zero for
            // value types, so a miss can't be told apart from a stored default.
            return default(T);
        }
    }
}
