using System;
using System.Collections.Generic;
using System.Windows;

namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    /// Stores cache objects on the running process
    /// </summary>
    public class MemoryCache : StorageProvider
    {
        #region Members
        /// <summary>
        /// Store cached objects
        /// </summary>
        private Dictionary<String, Object> _cache;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new instance
        /// </summary>
        public MemoryCache()
            : this(String.Empty, String.Empty)
        {
        }

        /// <summary>
        /// Constructs a new instance
        /// </summary>
        /// <param name="userName">Your email address</param>
        /// <param name="licenseKey">Your license key</param>
        public MemoryCache(string userName, string licenseKey)
            : base(userName, licenseKey)
        {
            // Objects are held by reference in this dictionary. They are lost when the process
            // ends, and a caller that changes an object after saving it also changes the cached
            // copy.
            _cache = new Dictionary<string, object>();
            MaxCacheItems = 1000;
            MaxMegabytes = 4;
        }
        #endregion

        #region Scavenger
        /// <summary>
        /// This storage mechanism does not need scavenging.
        /// </summary>
        protected override bool CustomScavenging()
        {
            return false;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs the setup of the storage, if there is one
        /// </summary>
        public override void Setup()
        {
            // Setup is passed on only when a Storage is set.
            if (this.Storage != null)
                this.Storage.Setup();
        }
        
        /// <summary>
        /// This provider has nothing to do on scavenger or explicit calls to cleanup
        /// </summary>
        protected override void Cleanup()
        {
        }

        /// <summary>
        /// The cache lives in this process only, so it is never changed from outside
        /// </summary>
        protected override bool IsCacheChanged()
        {
            return false;
        }
        #endregion

        #region CacheList Management

        /// <summary>
        /// Returns the cache info list stored in memory
        /// </summary>
        protected override Dictionary<string, CacheInfo> LoadList()
        {
            // The list is returned as the same instance the base class holds, because no separate
            // copy is kept.
            return CacheInfoList;
        }

        /// <summary>
        /// We do not have an external cache info list to serialize
        /// </summary>
        protected override void SaveList(Dictionary<string, CacheInfo> cacheInfoList)
        {
        }

        #endregion

        #region CacheObject Management
        /// <summary>
        /// Deletes a cache object if it exists
        /// </summary>
        protected override void DeleteCacheObject(string cacheGuid)
        {
            // Deleting an id that is not present does nothing.
            if (_cache.ContainsKey(cacheGuid))
                _cache.Remove(cacheGuid);
        }

        /// <summary>
        /// Stores a cache object and returns the size of serialization
        /// </summary>
        protected override Int64 SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            //Swap out the cache object for the new one
            if (_cache.ContainsKey(cacheGuid))
                _cache[cacheGuid] = cacheObject;
            else
                _cache.Add(cacheGuid, cacheObject);

            // The reported size is the serialized length of the object plus the size of its info
            // entry. The object itself is kept by reference, not in serialized form, so this
            // figure is a measure for the base class's limits rather than the memory actually
            // held.
            return Serialize(cacheObject).Length + info.GetSize();
        }

        /// <summary>
        /// Returns a cache object
        /// </summary>
        protected override T LoadCacheObject<T>(string cacheGuid)
        {
            // A missing id returns the default value of T, so for a reference type the caller
            // cannot tell a miss from a stored null. A stored object of a different type throws
            // InvalidCastException on the cast.
            if (_cache.ContainsKey(cacheGuid))
                return (T)_cache[cacheGuid];

            return default(T);
        }
        #endregion
    }
}
