using System.Collections.Generic;

namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    /// Cache stored in memory
    /// </summary>
    public class MemoryCache : StorageProvider
    {
        /// <summary>
        /// Holds the live objects by cache guid, so nothing survives the process and no
        /// deserialization happens on load.
        /// </summary>
        private readonly Dictionary<string, object> _cache = new Dictionary<string, object>();

        /// <summary>
        /// Loads the cache with blank user/password.
        ///     Not suitable for commercial components
        /// </summary>
        public MemoryCache()
            : this("", "")
        {
        }

        /// <summary>
        /// Loads the cache with a username and license key
        /// </summary>
        /// <param name="userName">Username that was used to obtain license key</param>
        /// <param name="licenseKey">License key obtained from component vendor</param>
        public MemoryCache(string userName, string licenseKey)
            : base(userName, licenseKey)
        {
            // Limits checked by the base provider: at most 1000 entries and 4 MB of reported size.
            MaxCacheItems = 1000;
            MaxMegabytes = 4;
        }

        /// <summary>
        /// No custom scavenging is needed for the memory cache
        /// </summary>
        /// <returns>Returns false</returns>
        protected override bool CustomScavenging()
        {
            // No expiration required
            return false;
        }

        /// <summary>
        /// Called before the database is used
        /// </summary>
        public override void Setup()
        {
            //Don't create if it wasn't created
            if (Storage != null)
                Storage.Setup();
        }

        /// <summary>
        /// Nothing to do
        /// </summary>
        protected override void Cleanup()
        {
        }

        protected override bool IsCacheChanged()
        {
            // The list lives only in memory, so it never changes behind this instance's back.
            return false;
        }

        protected override Dictionary<string, CacheInfo> LoadList()
        {
            // Returns the base list itself, not a copy.
            return CacheInfoList;
        }

        protected override void SaveList(Dictionary<string, CacheInfo> cacheInfoList)
        {

        }

        protected override void DeleteCacheObject(string cacheGuid)
        {
            if (_cache.ContainsKey(cacheGuid))
                _cache.Remove(cacheGuid);
        }

        protected override long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            // Overwrites an existing guid instead of calling Add, which would throw on a duplicate
            // key.
            if (_cache.ContainsKey(cacheGuid))
                _cache[cacheGuid] = cacheObject;
            else
                _cache.Add(cacheGuid, cacheObject);

            // The returned size is the serialized length plus the info's own size, even though the
            // object itself is kept unserialized; a 300-byte object with 50 bytes of info reports
            // 350.
            return Serialize(cacheObject).Length + info.GetSize();
        }

        protected override T LoadCacheObject<T>(string cacheGuid)
        {
            // A missing guid yields default(T), null for reference types, rather than throwing.
            if (!_cache.ContainsKey(cacheGuid))
                return default(T);

            // The cast throws if the stored object is not a T.
            return (T) _cache[cacheGuid];
        }
    }
}
