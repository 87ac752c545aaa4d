using System;
using System.Collections.Generic;
using KellermanSoftware.Serialization;
using KellermanSoftware.Caching.CacheProviders;
using CacheHelpers;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Base class for all storage providers. Subclasses need to implement
    /// the correct method for loading and saving data to their storage
    /// medium.
    /// </summary>
    public abstract class StorageProvider : IDisposable, IStorageProvider
    {
        #region Instance Variables

        private Dictionary<string, CacheInfo> m_dicCacheInfoList = new Dictionary<string, CacheInfo>();
        private readonly object m_cacheInfoLock = new object();
                
        private bool m_boolDisposed = false;        
        private ScavengingType m_scavengingType = ScavengingType.LeastRecentlyUsed;
        private int m_intScavengingIntervalMilliseconds = 60000;
        private int m_intMaxCacheItems = 1000;
        private int m_intMaxMegabytes = 8;
        private ExpirationType m_defaultExpirationType = ExpirationType.Sliding;
        private int m_defaultExpirationMinutes = 20;
        
        private string m_encryptionKey = CacheInfoListRecord.DecodeString(null, 469260669, 1);
        private bool m_encrypt = false;
        private bool m_compress = false;
        private long m_lngCacheSize = 0;
        private DateTime m_lastScavengingTime = DateTime.MinValue;
        private DateTime m_lastReloadCheck = DateTime.MinValue;
        private DateTime m_lastSaved = DateTime.MinValue;

        internal int formatVersion = 1;
        private bool m_boolSetupPending = true;
        private bool m_boolLicenseValidated = false;
        private readonly DateTime m_licenseBypassUntil = new DateTime(1968, 8, 31);
        private readonly Dictionary<string, Version> m_assemblyVersions = new Dictionary<string, Version>();
        private Regex m_regexEscape;
        
        private StorageProvider m_secondaryStorage = null;        

        /// <summary>
        /// Class that this library uses to serialize objects
        /// </summary>
        private readonly Serializer m_serializer = new Serializer();

        /// <summary>
        /// Class that this library uses to encrypt bytes
        /// </summary>
        private readonly Encryption m_encryption = new Encryption();

        /// <summary>
        /// Class this library uses to compress bytes
        /// </summary>
        private readonly Compression m_compression = new Compression();

        /// <summary>
        /// The user name used for licensing
        /// </summary>
        public string UserName = String.Empty;

        /// <summary>
        /// The license key used for licensing
        /// </summary>
        public string LicenseKey = String.Empty;

        #endregion

        #region Constructors

        /// <summary>
        /// Basic constructor
        /// </summary>
        protected StorageProvider() : this(String.Empty, String.Empty) { }

        /// <summary>
        /// Constructor for supplying the necessary licensing information
        /// </summary>
        /// <param name="userName">The registered user name</param>
        /// <param name="licenseKey">The license key</param>
        protected StorageProvider(String userName, String licenseKey)
        {
            UserName = userName;
            LicenseKey = licenseKey;

            UseCustomSerializer = true;

            m_regexEscape = new Regex(CacheInfoListRecord.DecodeString(null, 469260663, 2));
        }

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Subclasses need to implement this method to do any setup they need
        /// performed. Typically this includes making a storage folder that the
        /// provider will be saving the cached data in.
        /// </summary>        
        public abstract void Setup();

        /// <summary>
        /// Subclasses should implement this method to cleanup any allocated resources
        /// </summary>
        protected abstract void Cleanup();

        /// <summary>
        /// If you want to do additional scavenging override this method.
        /// </summary>
        protected abstract bool CustomScavenging();

        /// <summary>
        /// Subclasses need to implement this method to check if the cache is changed outside this instance
        /// </summary>
        /// <returns>True if the cache contents changed</returns>
        protected abstract bool IsCacheChanged();

        /// <summary>
        /// Subclasses need to implement this method to retrieve the 
        /// list of cached items stored by the provider
        /// </summary>        
        protected abstract Dictionary<string, CacheInfo> LoadList();

        /// <summary>
        /// Subclasses need to implement this method to save the 
        /// list of cached items to the provider's cache
        /// </summary>
        /// <param name="cacheInfoList">The list of CacheInfo objects</param>
        protected abstract void SaveList(Dictionary<string, CacheInfo> cacheInfoList);

        /// <summary>
        /// Subclasses need to implement this method to save a byte array
        /// representing the object being cached
        /// </summary>
        /// <param name="cacheGuid">The cache guid</param>        
        /// <param name="info">CacheInfo object for this cache key</param>
        /// <param name="cacheObject">The object</param>        
        protected abstract long SaveCacheObject<T>(String cacheGuid, CacheInfo info, T cacheObject) where T : class, new();

        /// <summary>
        /// Subclasses need to implement this method to retrieve a byte
        /// array representing a cached object from their storage medium
        /// </summary>
        /// <returns>CacheInfo object to retrieve the item</returns>
        protected abstract T LoadCacheObject<T>(string cacheGuid) where T : class, new();

        /// <summary>
        /// Subclasses need to implement this method to delete the
        /// physical file or record that is being cached
        /// </summary>
        /// <param name="cacheGuid">CacheInfo object for this cache key</param>
        protected abstract void DeleteCacheObject(string cacheGuid);

        #endregion

        #region Properties

        /// <summary>
        /// Returns a reference to the _cacheInfoList dictionary. Locks the variable so items cannot be deleted during a save or load
        /// </summary>
        protected internal Dictionary<string, CacheInfo> CacheInfoList
        {
            // The lock only guards swapping the reference. Callers that enumerate or change the
            // returned dictionary must hold m_cacheInfoLock themselves.
            get { lock (m_cacheInfoLock) { return m_dicCacheInfoList; } }
            set { lock (m_cacheInfoLock) { m_dicCacheInfoList = value; } }
        }

        /// <summary>
        /// True if we are using a secondary storage provider
        /// </summary>
        protected bool IsSecondaryStorageAttached
        {
            get
            {
                return (Storage != null);
            }
        }

        /// <summary>
        /// Gets or sets whether the custom serializer is used.
        /// </summary>
        public bool UseCustomSerializer { get; set; }

        /// <summary>
        /// The secondary storage provider
        /// </summary>
        public StorageProvider Storage
        {
            get { lock (m_cacheInfoLock) { return m_secondaryStorage; } }
            set
            {
                lock (m_cacheInfoLock)
                {
                    // Licensing details are copied to the secondary provider only under this
                    // condition; otherwise the provider keeps its own values.
                    if (value != null 
                        && !String.IsNullOrEmpty(value.UserName)
                        && !String.IsNullOrEmpty(LicenseKey))
                    {
                        value.UserName = UserName;
                        value.LicenseKey = LicenseKey;
                    }

                    m_secondaryStorage = value;
                }
            }
        }

        /// <summary>
        /// The number of cached items
        /// </summary>
        public long CacheCount
        {
            get
            {
                ReloadIfChanged();

                return CacheInfoList.Count;
            }
        }

        /// <summary>
        /// The total size in bytes of all cached items.
        /// </summary>
        public long CacheSize
        {
            get { lock (m_cacheInfoLock) { return m_lngCacheSize; } }
            private set { lock (m_cacheInfoLock) { m_lngCacheSize = value; } }
        }

        /// <summary>
        /// Determines whether the cache is removed by least
        /// frequently used, least recently used, or the item's priority. Default is least recently used
        /// </summary>
        public ScavengingType ScavengingPriority
        {
            get { lock (m_cacheInfoLock) { return m_scavengingType; } }
            set
            {
                lock (m_cacheInfoLock)
                {
                    m_scavengingType = value;

                    // Setting these properties forwards the value to the secondary tier so that
                    // both tiers use the same settings. Settings made before the tier is attached
                    // are not forwarded.
                    if (IsSecondaryStorageAttached)
                        Storage.ScavengingPriority = value;
                }
            }

        }

        /// <summary>
        /// The maximum number of items you can have in your cache
        /// </summary>
        public int MaxCacheItems
        {
            get { lock (m_cacheInfoLock) { return m_intMaxCacheItems; } }
            set { lock (m_cacheInfoLock) { m_intMaxCacheItems = value; } }
        }

        /// <summary>
        /// The maximum number of megabytes you can place in the cache.
        /// </summary>
        public int MaxMegabytes
        {
            get { lock (m_cacheInfoLock) { return m_intMaxMegabytes; } }
            set { lock (m_cacheInfoLock) { m_intMaxMegabytes = value; } }
        }

        /// <summary>
        /// The default expiration for newly cached items. Can be overridden on save but not retrieval. Default type is sliding.
        /// </summary>
        /// <remarks>
        /// Cached items can never be retrieved after expiring (even if they have not been scavenged yet)
        /// </remarks>
        public ExpirationType DefaultExpirationType
        {
            get { lock (m_cacheInfoLock) { return m_defaultExpirationType; } }
            set
            {
                lock (m_cacheInfoLock)
                {
                    m_defaultExpirationType = value;

                    if (IsSecondaryStorageAttached)
                        Storage.DefaultExpirationType = value;
                }
            }
        }

        /// <summary>
        /// The default expiration in minutes for newly cached items. Can be overridden on save but not retrieval. Default is 20.
        /// </summary>
        public int DefaultExpirationMinutes
        {
            get { lock (m_cacheInfoLock) { return m_defaultExpirationMinutes; } }
            set
            {
                lock (m_cacheInfoLock)
                {
                    m_defaultExpirationMinutes = value;

                    if (IsSecondaryStorageAttached)
                        Storage.DefaultExpirationMinutes = value;
                }
            }
        }

        /// <summary>
        /// How often the scavenger runs in milliseconds. Default is 60,000 (1 minute).
        /// </summary>
        public int ScavengingIntervalMilliseconds
        {
            get { lock (m_cacheInfoLock) { return m_intScavengingIntervalMilliseconds; } }
            set
            {
                lock (m_cacheInfoLock)
                {
                    m_intScavengingIntervalMilliseconds = value;

                    if (IsSecondaryStorageAttached)
                        Storage.ScavengingIntervalMilliseconds = value;
                }

            }
        }
        
        /// <summary>
        /// Determines if the cached item is compressed. Slower but consumes less space if compression is on. Default is off.
        /// </summary>
        public bool Compress
        {
            get { lock (m_cacheInfoLock) { return m_compress; } }
            set
            {
                lock (m_cacheInfoLock)
                {
                    m_compress = value;

                    if (IsSecondaryStorageAttached)
                        Storage.Compress = value;
                }
            }
        }

        /// <summary>
        /// Determines if the cached item is encrypted. Slower. Default is off.
        /// </summary>
        /// <remarks>
        /// Encryption is Compress then Encrypt and to decrypt Decrypt then Decompress.
        /// </remarks>
        public bool Encrypt
        {
            get { lock (m_cacheInfoLock) { return m_encrypt; } }
            set
            {
                lock (m_cacheInfoLock)
                {
                    m_encrypt = value;

                    if (IsSecondaryStorageAttached)
                        Storage.Encrypt = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the encryption key if Encryption is true.
        /// </summary>
        /// <remarks>
        /// Changing the key after the items are cached prevents calls to Load from decrypting items.
        /// </remarks>
        public string EncryptionKey
        {
            get { lock (m_cacheInfoLock) { return m_encryptionKey; } }
            set
            {
                lock (m_cacheInfoLock)
                {
                    m_encryptionKey = value;

                    if (IsSecondaryStorageAttached)
                        Storage.EncryptionKey = value;
                }

            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Saves an object to the cache
        /// </summary>
        /// <param name="cacheKey">The cache key to use</param>
        /// <param name="value">The object to save</param>
        public void Save<T>(string cacheKey, T value) where T : class, new()
        {
            // DateTime.MaxValue means there is no absolute expiry date; expiry then depends on the
            // expiration type and minutes.
            Save(cacheKey, value, DefaultExpirationType, DateTime.MaxValue, DefaultExpirationMinutes, new List<String>());
        }

        /// <summary>
        /// Saves an object to the cache
        /// </summary>
        /// <param name="cacheKey">The cache key to use</param>
        /// <param name="value">The object to save</param>
        /// <param name="dependencies">If any of the dependencies are invalidated, the item is removed from cache</param>
        public void Save<T>(string cacheKey, T value, List<string> dependencies) where T : class, new()
        {
            Save(cacheKey, value, DefaultExpirationType, DateTime.MaxValue, DefaultExpirationMinutes, dependencies);
        }

        /// <summary>
        /// Saves an object to the cache using the given expiration type
        /// </summary>
        /// <param name="cacheKey">The cache key to use</param>
        /// <param name="value">The object to save</param>
        /// <param name="expiration">The expiration type</param>
        public void Save<T>(string cacheKey, T value, ExpirationType expiration) where T : class, new()
        {
            Save(cacheKey, value, expiration, DateTime.MaxValue, DefaultExpirationMinutes, new List<String>());
        }

        /// <summary>
        /// Saves an object to the cache using the given expiration type
        /// </summary>
        /// <param name="cacheKey">The cache key to use</param>
        /// <param name="value">The object to save</param>
        /// <param name="expiration">The expiration type</param>
        /// <param name="dependencies">If any of the dependencies are invalidated, the item is removed from cache</param>
        public void Save<T>(string cacheKey, T value, ExpirationType expiration, List<string> dependencies) where T : class, new()
        {
            Save(cacheKey, value, expiration, DateTime.MaxValue, DefaultExpirationMinutes, dependencies);
        }

        /// <summary>
        /// Saves an object to the cache. This item expires after minutes have elapsed
        /// </summary>
        /// <param name="cacheKey">The cache key to use</param>
        /// <param name="value">The object to save</param>
        /// <param name="minutes">The expiration time in minutes</param>
        /// <param name="dependencies">If any of the dependencies are invalidated, the item is removed from cache</param>
        public void Save<T>(string cacheKey, T value, int minutes, List<string> dependencies) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Sliding, DateTime.MaxValue, minutes, dependencies);
        }

        /// <summary>
        /// Saves an object to the cache. This item expires after the expiration date is reached
        /// </summary>
        /// <param name="cacheKey">The cache key to use</param>
        /// <param name="value">The object to save</param>
        /// <param name="expirationDate">The absolute expiration date to use. This item will not be retrieved after the expiration date has passed.</param>
        public void Save<T>(string cacheKey, T value, DateTime expirationDate) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Absolute, expirationDate, DefaultExpirationMinutes, new List<String>());
        }

        /// <summary>
        /// Saves an object to the cache. This item expires after the expiration date is reached
        /// </summary>
        /// <param name="cacheKey">The cache key to use</param>
        /// <param name="value">The object to save</param>
        /// <param name="expirationDate">The absolute expiration date to use. This item will not be retrieved after the expiration date has passed.</param>
        /// <param name="dependencies">If any of the dependencies are invalidated, the item is removed from cache</param>
        public void Save<T>(string cacheKey, T value, DateTime expirationDate, List<string> dependencies) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Absolute, expirationDate, DefaultExpirationMinutes, dependencies);
        }

        /// <summary>
        /// Saves an object to the cache
        /// </summary>
        /// <param name="cacheKey">The cache key to use</param>
        /// <param name="value">The object to save</param>
        /// <param name="expirationDate">The absolute expiration date to use</param>
        /// <param name="expirationMinutes">The sliding expiration time in minutues. This item expires after this many minutes have elapsed since the last get.</param>
        public void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes) where T : class, new()
        {
            // Sliding expiry with an explicit date. The date is the base point described on the
            // full Save overload.
            Save(cacheKey, value, ExpirationType.Sliding, expirationDate, expirationMinutes, new List<String>());
        }

        /// <summary>
        /// Saves an object to the cache
        /// </summary>
        /// <param name="cacheKey">The cache key to use</param>
        /// <param name="value">The object to save</param>
        /// <param name="expirationDate">The absolute expiration date to use</param>
        /// <param name="expirationMinutes">The sliding expiration time in minutues. This item expires after this many minutes have elapsed since the last get.</param>
        /// <param name="dependencies">If any of the dependencies are invalidated, the item is removed from cache</param>
        public void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes, List<string> dependencies) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Sliding, expirationDate, expirationMinutes, dependencies);
        }

        /// <summary>
        /// Saves an object to the cache. This item expires after minutes have elapsed
        /// </summary>
        /// <param name="cacheKey">The cache key to use</param>
        /// <param name="value">The object to save</param>
        /// <param name="minutes">The expiration time in minutes</param>
        public void Save<T>(string cacheKey, T value, int minutes) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Sliding, DateTime.MaxValue, minutes, new List<String>());
        }

        /// <summary>
        /// Remove all expired items in cache matching the ScavengingPriority
        /// </summary>
        public void Scavenge()
        {
            PerformSetup();

            var expireList = GetCacheInfoList();

            // Sorting must happen before both removal passes, because RemoveExceededMemory relies
            // on the order to stop early.
            expireList.Sort(new ScavengingComparer(m_scavengingType));

            // Expired items are removed first, so they are not counted against the item and size
            // limits.
            var boolCacheChanged = RemoveExpired(expireList);
            boolCacheChanged |= RemoveExceededMemory(expireList);
            boolCacheChanged |= CustomScavenging();

            //Only save the cache if its changed, improves performance
            if (boolCacheChanged)
                SaveList(true);
        }

        /// <summary>
        /// Deletes a physical cache item and all information about it from the list.
        /// Performs special handling if there is a secondary storage provider attached.
        /// </summary>
        /// <param name="cacheKey">The name of the cached item</param>
        public void Delete(string cacheKey)
        {
            PerformSetup();

            lock (m_cacheInfoLock)
            {
                // The lock covers the lookup, the physical delete, the list removal and the size
                // update, so that they happen as one step.
                DeleteByCacheKey(cacheKey);
            }

            // The secondary tier is deleted outside the lock, so this tier's lock is not held
            // while the other provider runs.
            if (IsSecondaryStorageAttached)
                Storage.Delete(cacheKey);
        }

        /// <summary>
        /// Loads an object from cache.
        /// </summary>        
        public T Load<T>(string cacheKey) where T : class, new()
        {
            T cacheResult = default(T);

            // License validation happens on the first Load or Save only. A failed validation
            // throws and leaves the flag false, so the next call validates again.
            if (!m_boolLicenseValidated)
            {
                ValidateLicense();
                m_boolLicenseValidated = true;
            }

            PerformSetup();
            ReloadIfChanged();
            ScavengeIfNecessary();

            CacheInfo info = GetCacheInfo(cacheKey);

            if (info != null)
            {
                // A stored entry missing any required field throws instead of returning a value.
                ValidateCacheInfo(info);

                // An expired entry is treated as absent but is not deleted here; scavenging
                // removes it later.
                if (info.IsExpired(m_assemblyVersions))
                    info = null;
            }

            CacheInfo storageInfo = GetStorageCacheInfo(cacheKey);

            // A newer unexpired entry in the secondary tier wins over the local one, even when the
            // local entry is still valid. The value is then copied into this tier.
            if (IsStorageProviderVersionNewer(info, storageInfo))
                return LoadFromStorageProvider<T>(cacheKey, storageInfo);

            if (info == null)
                return cacheResult;

            cacheResult = LoadLocalCacheObject<T>(info);

            if (cacheResult == null)
                return cacheResult;

            // Values equal to default(T) are treated as a miss, so statistics are only updated on
            // real hits.
            if (cacheResult.Equals(default(T)))
                return cacheResult;

            UpdateStatistics(info);
                
            return cacheResult;
        }

        private T LoadFromStorageProvider<T>(string cacheKey, CacheInfo newInfo) where T : class, new()
        {
            T value = Storage.Load<T>(cacheKey);

            if (value == null) return value;

            if (value.Equals(default(T))) 
                return value;

            lock (m_cacheInfoLock)
            {
                CacheEntry<T> item = new CacheEntry<T>();

                //Make a copy so updates to the last access don't modify the local cache
                item.Info = newInfo.Clone();
                item.Value = value;

                AddCacheItem<T>(item);
            }

            return value;
        }

        /// <summary>
        /// Searches for newer storage provider info. Returns false if the storage provider has no info
        /// </summary>
        /// <param name="localInfo">CacheInfo from memory</param>
        /// <param name="storageInfo">CacheInfo from the storage provider</param>
        private bool IsStorageProviderVersionNewer(CacheInfo localInfo, CacheInfo storageInfo)
        {
            if (storageInfo == null) return false;

            if (localInfo == null) return true;

            //if storage provider is close enough the same version, we don't replace
            return (storageInfo.CreateDate - localInfo.CreateDate).TotalSeconds > 2;
        }

        /// <summary>
        /// Searches the secondary storage provider for cache information. Returns null if not found or expired.
        /// </summary>
        /// <param name="cacheKey">The cache key to search for</param>
        private CacheInfo GetStorageCacheInfo(string cacheKey)
        {
            if (IsSecondaryStorageAttached == false)
                return null;

            CacheInfo storageInfo = Storage.GetCacheInfo(cacheKey);

            if (storageInfo == null)
                return null;

            if (storageInfo.IsExpired(m_assemblyVersions))
                return null;

            return storageInfo;
        }
        
        /// <summary>
        /// Clears the entire cache and removes all items
        /// </summary>
        public virtual void ClearAll()
        {
            PerformSetup();

            // The secondary tier is cleared first; the Delete calls below then also reach it,
            // which finds nothing there and returns.
            if (IsSecondaryStorageAttached)
                Storage.ClearAll();

            var cacheList = GetCacheInfoList();
            
            //Array safe
            for (int i = cacheList.Count - 1; i >= 0; i--)
            {
                Delete(cacheList[i].CacheKey);
            }

            // The list and size are reset after the per-item deletes, in case entries were added
            // meanwhile, and the empty list is saved at once.
            NewList();

            SaveList(true);
        }

        /// <summary>
        /// Clears any items with the associated object type. Performs special handling if there is a secondary storage provider attached.
        /// </summary>
        /// <param name="objectType">The object type to clear. Wildcards not allowed.</param>
        /// <remarks>For wildcards use ClearByWildcard or ClearByRegex</remarks>
        public virtual void ClearByObjectType(string objectType)
        {
            PerformSetup();

            var cacheList = GetCacheInfoList();

            //Array safe
            for (int i = cacheList.Count - 1; i >= 0; i--)
            {
                CacheInfo info = cacheList[i];
                if (info.ObjectType == objectType)
                    Delete(info.CacheKey);
            }

        }

        /// <summary>
        /// Clears all items that match wildCardPattern.
        /// </summary>
        /// <remarks>
        /// * Wildcard means any number of occurrences of any characters including none. Must use double backslashes. 
        /// ? Wildcard means a single character</remarks>
        /// <example>
        /// Clear "The quick brown dog barked" with "The*"
        /// Clear "The quick brown dog barked" with "The?quick"
        /// Clear "candy.max.key" with "*max*"
        /// Clear "candy*key" with "candy\\*key"
        /// </example>
        public virtual void ClearByWildCard(string wildcardPattern)
        {
            ClearByRegex(RegexFromMask(wildcardPattern));
        }

        /// <summary>
        /// Clears all items that match regularExpression.
        /// </summary>
        public virtual void ClearByRegex(Regex regularExpression)
        {
            PerformSetup();

            var cacheList = GetCacheInfoList();

            lock (m_cacheInfoLock)
            {
                // Enumerating the dictionary directly requires m_cacheInfoLock to be held.
                foreach (string cacheKey in m_dicCacheInfoList.Keys)
                {
                    CacheInfo value = m_dicCacheInfoList[cacheKey];
                    cacheList.Add(value);
                }
            }

            //Array safe
            for (int i = cacheList.Count - 1; i >= 0; i--)
            {
                CacheInfo info = cacheList[i];
                // Keys are matched against the given pattern as is. Patterns built by
                // RegexFromMask are case-insensitive.
                if (regularExpression.IsMatch(info.CacheKey))
                    Delete(info.CacheKey);
            }
        }

        /// <summary>
        /// Clears any items by full class name (including namespace). This excludes any generic parameters
        /// </summary>
        /// <remarks>
        /// For example you can pass System.Collections.Generic.List as the full class name even though List is actually
        /// System.Collections.Generic.List&lt;string>
        /// </remarks>
        public virtual void ClearByClass(string className)
        {
            PerformSetup();
            var cacheList = GetCacheInfoList();

            //Array safe
            for (int i = cacheList.Count - 1; i >= 0; i--)
            {
                CacheInfo info = cacheList[i];
                if (info.ClassName == className)
                    Delete(info.CacheKey);
            }
        }

        /// <summary>
        /// Removes any items that are dependent upon the passed cacheKey
        /// </summary>
        /// <param name="dependency"></param>
        public virtual void ClearByDependency(string dependency)
        {
            PerformSetup();

            var cacheList = GetCacheInfoList();

            //Array safe
            for (int i = cacheList.Count - 1; i >= 0; i--)
            {
                CacheInfo info = cacheList[i];
                // This is an exact string match on the dependency keys stored with each item.
                if (info.Dependencies.Contains(dependency))
                    Delete(info.CacheKey);
            }
        }

        /// <summary>
        /// Deserializes a byte array to an object. The bytes are decrypted and decompressed as configured.
        /// </summary>
        public T Deserialize<T>(byte[] bytes) where T : class, new()
        {
            try
            {
                // Deserialize reverses Serialize: decrypt first, then decompress. Serialize
                // compresses before encrypting because encrypted bytes do not compress well.
                if (m_compress && m_encrypt)
                    return DeserializeBytes<T>(m_compression.DecompressBytes(m_encryption.DecryptBytes(bytes, m_encryptionKey)));

                if (m_compress)
                    return DeserializeBytes<T>(m_compression.DecompressBytes(bytes));

                if (m_encrypt)
                    return DeserializeBytes<T>(m_encryption.DecryptBytes(bytes, m_encryptionKey));

                return DeserializeBytes<T>(bytes);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        private T DeserializeBytes<T>(byte[] bytes) where T : class, new()
        {
            return m_serializer.Deserialize<T>(bytes);
        }

        /// <summary>
        /// Serializes an object to a base64 encoded string.
        /// </summary>
        public string SerializeToString<T>(T obj) where T : class, new()
        {
            return Convert.ToBase64String(Serialize(obj));
        }

        /// <summary>
        /// Deserializes an object from a base64 encoded string.
        /// </summary>
        public T DeserializeFromString<T>(string value) where T : class, new()
        {
            return Deserialize<T>(Convert.FromBase64String(value));
        }

        /// <summary>
        /// Serializes an object into a byte array. The bytes are compressed and encrypted as configured.
        /// </summary>
        public byte[] Serialize<T>(T obj) where T : class, new()
        {
            // The order here must stay the reverse of Deserialize. Changing Compress, Encrypt or
            // the key afterwards makes stored items unreadable, and they come back as default(T).
            if (m_compress && m_encrypt)
                return m_encryption.EncryptBytes(m_compression.CompressBytes(SerializeObject<T>(obj)), m_encryptionKey);

            if (m_encrypt)
                return m_encryption.EncryptBytes(SerializeObject<T>(obj), m_encryptionKey);

            if (m_compress)
                return m_compression.CompressBytes(SerializeObject<T>(obj));

            return SerializeObject<T>(obj);
        }

        private byte[] SerializeObject<T>(T obj) where T : class, new()
        {
            return m_serializer.Serialize<T>(obj);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Searches locally for cache information and returns it if found. Returns null if not found.
        /// </summary>
        /// <param name="cacheKey">The cache key to search for</param>
        protected CacheInfo GetCacheInfo(string cacheKey)
        {
            lock (m_cacheInfoLock)
            {
                if (CacheInfoList.ContainsKey(cacheKey))
                    return CacheInfoList[cacheKey];
            }

            return null;
        }

        /// <summary>
        /// Reinitializes all internal data structures used by the provider.
        /// </summary>
        protected void NewList()
        {
            lock (m_cacheInfoLock)
            {
                CacheInfoList = new Dictionary<string, CacheInfo>();

                CacheSize = 0;
            }
        }

        /// <summary>
        /// Adds a CacheInfo object to the cache list
        /// </summary>
        /// <param name="info">The CacheInfo to add</param>
        protected void AddToList(CacheInfo info)
        {
            lock(m_cacheInfoLock)
            {
                if (CacheInfoList.ContainsKey(info.CacheKey))
                    CacheInfoList[info.CacheKey] = info;
                else
                    CacheInfoList.Add(info.CacheKey, info);
            }
        }
        
        /// <summary>
        /// Removes CacheInfo associated with the given cachekey from the cache list
        /// </summary>
        /// <param name="cacheKey">The cache key</param>
        protected void RemoveFromList(string cacheKey)
        {
            lock (m_cacheInfoLock)
            {
                if (CacheInfoList.ContainsKey(cacheKey))
                    CacheInfoList.Remove(cacheKey);
            }

        }

        /// <summary>
        /// This method is called to update the last used date for a cached item. It
        /// will also update the TimesUsed property of the CacheInfo.
        /// </summary>
        /// <param name="info">CacheInfo object</param>
        protected void UpdateStatistics(CacheInfo info)
        {
            if (info == null) return;
            
            // LastUsed and TimesUsed feed the scavenging order and sliding expiry. The save is
            // throttled, so the counts can lag behind in storage.
            info.LastUsed = DateTime.Now;
            info.TimesUsed++;

            SaveList(false);

            if (IsSecondaryStorageAttached)
                Storage.UpdateStatistics(Storage.GetCacheInfo(info.CacheKey));
        }

        /// <summary>
        /// Saves the object using the serializer and compressor defined for this 
        /// storage provider. Internally calls SaveCacheObject
        /// </summary>
        /// <param name="cacheKey">The cache key name</param>
        /// <param name="value">The object to cache</param>
        /// <param name="expiration">Method of expiration to use</param>
        /// <param name="expirationDate">When absolute expiration will expire the item. Sliding expiration uses this as the base point</param>
        /// <param name="expirationMinutes">For sliding expiration this governs the number of minutes before the item expires. Sliding expiration also updates</param>
        /// <param name="dependencies">If any of the dependencies are invalidated, the item is removed from cache</param>
        public void Save<T>(string cacheKey, T value, ExpirationType expiration, DateTime expirationDate, int expirationMinutes, List<string> dependencies) where T : class, new()
        {
            if (!m_boolLicenseValidated)
            {
                ValidateLicense();
                m_boolLicenseValidated = true;
            }

            PerformSetup();

            // Saving null or a default value deletes the key instead of storing it, in both tiers.
            if (value == null)
            {
                Delete(cacheKey);
                return;
            }

            if (value.Equals(default(T)))
            {
                Delete(cacheKey);
                return;
            }

            // Scavenging runs before the new item is added, so the new item is never evicted in
            // the same call.
            ScavengeIfNecessary();

            CacheInfo item = new CacheInfo();

            item.CacheKey = cacheKey;
            item.Expiration = expiration;
            item.ExpirationDate = expirationDate;
            item.ExpirationMinutes = expirationMinutes;
            // A null dependency list is stored as empty so that ClearByDependency can call
            // Contains without a null check. The secondary tier still receives the original
            // argument.
            item.Dependencies = dependencies ?? new List<String>();
            item.ObjectType = typeof(T).Name;

            CacheEntry<T> cacheItem = new CacheEntry<T>();

            cacheItem.Info = item;
            cacheItem.Value = value;            

            lock (m_cacheInfoLock)
            {
                AddCacheItem(cacheItem);
            }

            //Also save to our internal storage provider
            if (IsSecondaryStorageAttached)
                Storage.Save<T>(cacheKey, value, expiration, expirationDate, expirationMinutes, dependencies);

        }       

        /// <summary>
        /// Validates the license once per provider
        /// </summary>
        private void ValidateLicense()
        {
            if (DateTime.Now < m_licenseBypassUntil)
            {
                m_boolLicenseValidated = true;
                return;
            }

            if (m_boolLicenseValidated)
                return;

            // A failed license load throws with the message reported by the license check.
            EncryptedCache license = new EncryptedCache();

            if (!license.TryLoadEntry(CacheInfoListRecord.DecodeString(null, 469260552, 0), CacheInfoListRecord.DecodeString(null, 469260796, 4), UserName, LicenseKey))
                throw new Exception(license.ResultMessage);

            m_boolLicenseValidated = true;
        }

        /// <summary>
        /// Throws an exception if required information of a cached item is missing
        /// </summary>
        /// <param name="info">The CacheInfo to check</param>
        private void ValidateCacheInfo(CacheInfo info)
        {
            if (info == null) return;

            // A stored item always has a positive byte count, so zero means the entry was never
            // completely written.
            if (info.BytesUsed == 0)
                throw CreateValidationException(CacheInfoListRecord.DecodeString(null, 469260745, 7), CacheInfoListRecord.DecodeString(null, 469260682, 2));

            if (info.CacheGuid == null)
                throw CreateValidationException(CacheInfoListRecord.DecodeString(null, 469260335, 2), CacheInfoListRecord.DecodeString(null, 469260681, 1));

            if (info.CacheKey == null)
                throw CreateValidationException(CacheInfoListRecord.DecodeString(null, 469260464, 3), CacheInfoListRecord.DecodeString(null, 469260687, 7));

            if (info.CreateDate == DateTime.MinValue)
                throw CreateValidationException(CacheInfoListRecord.DecodeString(null, 469260877, 0), CacheInfoListRecord.DecodeString(null, 469260672, 8));

            if (info.LastUsed == DateTime.MinValue)
                throw CreateValidationException(CacheInfoListRecord.DecodeString(null, 469260815, 8), CacheInfoListRecord.DecodeString(null, 469260682, 2));

            if (!info.Expiration.HasValue)
                throw CreateValidationException(CacheInfoListRecord.DecodeString(null, 469261010, 6), CacheInfoListRecord.DecodeString(null, 469260685, 5));

            if (!info.ExpirationDate.HasValue)
                throw CreateValidationException(CacheInfoListRecord.DecodeString(null, 469260973, 0), CacheInfoListRecord.DecodeString(null, 469260685, 5));

            if (!info.ExpirationMinutes.HasValue)
                throw CreateValidationException(CacheInfoListRecord.DecodeString(null, 469260941, 8), CacheInfoListRecord.DecodeString(null, 469260684, 4));

            if (info.ObjectType == null)
                throw CreateValidationException(CacheInfoListRecord.DecodeString(null, 469261658, 2), CacheInfoListRecord.DecodeString(null, 469260683, 3));
        }

        private Exception CreateValidationException(string format, string propertyName)
        {
            // The format string receives the property name as {0} and the provider type name as
            // {1}.
            return new Exception(String.Format(format, propertyName, GetType().Name));
        }

        /// <summary>
        /// Calls into the user's setup routines the first time it is called
        /// </summary>
        protected void PerformSetup()
        {
            if (m_boolSetupPending)
            {
                // The flag is cleared before Setup runs, so a call back into PerformSetup from
                // Setup or ReloadIfChanged does not repeat setup. It also means a failing Setup is
                // not retried.
                m_boolSetupPending = false;

                // The secondary tier is set up before this one, so the ReloadIfChanged call below
                // can reach an initialised secondary provider.
                if (IsSecondaryStorageAttached)
                    Storage.PerformSetup();

                Setup();
                ReloadIfChanged();
            }
                        
        }

        /// <summary>
        /// Deletes a physical cache item and all information about it from the list.
        /// </summary>
        /// <param name="cacheKey">The name of the cached item</param>
        private void DeleteByCacheKey(string cacheKey)
        {
            CacheInfo info = GetCacheInfo(cacheKey);

            if (info == null)
                return;

            DeleteCacheObject(info.CacheGuid);
            // The list entry is removed only after the stored object is deleted, so a failure in
            // DeleteCacheObject leaves the entry and its size in place.
            RemoveFromList(info.CacheKey);
            RemoveCacheSize(info.BytesUsed);

            //save change
            SaveList(false);
        }

        /// <summary>
        /// Checks to see if we need to reload CacheInfoList
        /// </summary>
        private void ReloadIfChanged()
        {
            if (IsSecondaryStorageAttached)
                Storage.ReloadIfChanged();

            if (m_lastReloadCheck != DateTime.MinValue)
            {
                // Reload at most once every two seconds, and only when the subclass reports an
                // outside change. The first call always loads because the timestamp is still
                // MinValue. Example: a check at 10:00:00 suppresses checks until after 10:00:02.
                if (!(m_lastReloadCheck.AddSeconds(2) < DateTime.Now))
                    return;

                if (!IsCacheChanged())
                    return;
            }

            m_lastReloadCheck = DateTime.Now;

            Dictionary<string, CacheInfo> loadedList;

            lock (m_cacheInfoLock)
            {
                // LoadList runs under the lock, so a concurrent SaveList cannot write while the
                // list is being read.
                loadedList = LoadList();
            }

            // The list is replaced as a whole rather than merged, so any in-memory entries that
            // were not saved are dropped. The size is then recomputed from the new list.
            CacheInfoList = loadedList;
            CalculateCacheSize();
        }

        /// <summary>
        /// Recalculates CacheSize from the cache list
        /// </summary>
        private void CalculateCacheSize()
        {
            lock (m_cacheInfoLock)
            {
                // The size is rebuilt from zero so that it matches exactly what is in the list
                // just loaded.
                CacheSize = 0;

                foreach (KeyValuePair<string, CacheInfo> pair in CacheInfoList)
                {
                    IncrementCacheSize(pair.Value.BytesUsed);
                }
            }
        }

        /// <summary>
        /// Saves the cache list. Unless forced, saves at most every five seconds.
        /// </summary>
        /// <param name="forceSave">True to save regardless of the last save time</param>
        private void SaveList(bool forceSave)
        {
            // Unforced saves are throttled to one every five seconds. Statistics updates and
            // deletes therefore may not reach the storage medium until a later save, a forced save
            // or Dispose.
            if (!forceSave 
                && m_lastSaved != DateTime.MinValue 
                && !(m_lastSaved.AddSeconds(5) < DateTime.Now))
                return;

            m_lastSaved = DateTime.Now;

            lock (m_cacheInfoLock)
            {
                SaveList(CacheInfoList);
            }
            
        }

        /// <summary>
        /// Deletes items that are expired
        /// </summary>
        /// <returns>True if the cache file was updated. False otherwise</returns>
        private bool RemoveExpired(IList<CacheInfo> removeList)
        {
            bool boolCacheChanged = false;

            //Array Safe
            for (int i = removeList.Count - 1; i >= 0; i--)
            {
                CacheInfo info = removeList[i];
                if (info.IsExpired(m_assemblyVersions))
                {
                    Delete(info.CacheKey);
                    // Items are removed from the shared list as well, so RemoveExceededMemory
                    // counts only the survivors.
                    removeList.Remove(info);
                    boolCacheChanged = true;
                }
            }

            return boolCacheChanged;

        }

        /// <summary>
        /// Deletes items if we have too many cached or the overall size is too big
        /// </summary>
        /// <returns>True if the cache list has changed</returns>
        private bool RemoveExceededMemory(IList<CacheInfo> removeList)
        {
            bool boolCacheChanged = false;

            //Array safe
            for (int i = removeList.Count - 1; i >= 0; i--)
            {
                CacheInfo info = removeList[i];
                // The list is sorted by the scavenging comparer and walked from the end, so items
                // at the end of the sort order are evicted first. Each delete lowers CacheSize,
                // and the loop stops at the first item once both the count and the megabyte limits
                // are met.
                if (removeList.Count > m_intMaxCacheItems ||
                    InteropHelpers.BytesToMegabytes(CacheSize) > m_intMaxMegabytes)
                {
                    Delete(info.CacheKey);
                    removeList.Remove(info);
                    boolCacheChanged = true;
                }
                else
                {
                    //list is sorted, so we are done
                    break;
                }
            }

            return boolCacheChanged;
        }

        /// <summary>
        /// Performs a scavenging operation if the scavenging interval has elapsed
        /// </summary>
        private void ScavengeIfNecessary()
        {
            // The first call always scavenges. After that, scavenging runs only once the interval
            // has fully elapsed. Example: with 60000 ms, a call 59 s after the last run does
            // nothing.
            if (m_lastScavengingTime == DateTime.MinValue
                || (DateTime.Now - m_lastScavengingTime).TotalMilliseconds > m_intScavengingIntervalMilliseconds)
            {
                // The timestamp is set before Scavenge, so the Delete and Save calls made during
                // scavenging cannot start it again.
                m_lastScavengingTime = DateTime.Now;
                Scavenge();
            }
        }

        /// <summary>
        /// Called when the provider is unloaded (via call to Dispose).
        /// </summary>
        private void CleanupProvider()
        {
            //Allow subclasses to cleanup resources
            Cleanup();
        }

        /// <summary>
        /// Increments CacheSize member
        /// </summary>
        /// <param name="size">Amount to increment</param>
        private void IncrementCacheSize(long size)
        {
            // The caller must hold m_cacheInfoLock; this method does not lock.
            m_lngCacheSize += size;
        }

        /// <summary>
        /// Decrements CacheSize member
        /// </summary>
        /// <param name="size">Amount to decrement</param>
        private void RemoveCacheSize(long size)
        {
            // The caller must hold m_cacheInfoLock.
            m_lngCacheSize -= size;
        }

        /// <summary>
        /// Saves an item to the cache
        /// </summary>
        /// <param name="item">The cache entry holding the info and the object</param>
        private void AddCacheItem<T>(CacheEntry<T> item) where T : class, new()
        {
            ReloadIfChanged();

            //Don't save twice
            DeleteByCacheKey(item.Info.CacheKey);

            // BytesUsed comes from the subclass, and CacheSize is incremented with this value.
            // ValidateCacheInfo later rejects an entry whose BytesUsed is 0.
            item.Info.BytesUsed = SaveCacheObject(item.Info.CacheGuid, item.Info, item.Value);

            AddToList(item.Info);
            // CacheSize is kept as the running sum of BytesUsed over the list. DeleteByCacheKey
            // subtracts the same amount, and CalculateCacheSize rebuilds it after a reload.
            IncrementCacheSize(item.Info.BytesUsed);

            SaveList(false);
        }

        /// <summary>
        /// Calls Load on the cache object serializer. Removes the item from the list if nothing was loaded.
        /// </summary>
        private T LoadLocalCacheObject<T>(CacheInfo info) where T : class, new()
        {
            T cachedObject;

            lock (m_cacheInfoLock)
            {
                // The subclass load runs under the list lock, so a concurrent save or delete
                // cannot remove the stored object part way through.
                cachedObject = LoadCacheObject<T>(info.CacheGuid);
            }

            // An object that cannot be loaded is dropped from the list only; CacheSize and the
            // stored file or record are left as they are.
            if (cachedObject == null || cachedObject.Equals(default(T)))
                RemoveFromList(info.CacheKey);

            return cachedObject;
        }

        /// <summary>
        /// Returns a copy of the cache list
        /// </summary>
        private List<CacheInfo> GetCacheInfoList()
        {
            lock (m_cacheInfoLock)
            {
                // The list is copied, so callers can delete while iterating without changing the
                // dictionary.
                return CacheInfoList.Keys.Select(key => CacheInfoList[key]).ToList();
            }
        }

        /// <summary>
        /// Regular expression built for wildcard matching
        /// </summary>
        /// <param name="pattern">Pattern</param>
        /// <returns>Regular expression</returns>
        private Regex RegexFromMask(string pattern)
        {
            // The extra 8 characters leave room for the prefix, the suffix and the per-character
            // expansions before the builder has to grow.
            StringBuilder sb = new StringBuilder(pattern.Length + 8);

            sb.Append(CacheInfoListRecord.DecodeString(null, 469261619, 7));

            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];

                switch (c)
                {
                    case '*':
                        sb.Append(CacheInfoListRecord.DecodeString(null, 469261620, 4));
                        break;

                    case '?':
                        sb.Append(CacheInfoListRecord.DecodeString(null, 469261610, 7));
                        break;

                    // A backslash makes the next character literal. A trailing backslash with
                    // nothing after it is dropped.
                    case '\\':
                        if (i < pattern.Length - 1)
                        {
                            c = pattern[++i];
                            sb.Append(Regex.Escape(c.ToString()));
                        }
                        break;

                    default:
                        sb.Append(Regex.Escape(c.ToString()));
                        break;
                }
            }

            sb.Append(CacheInfoListRecord.DecodeString(null, 469261615, 6));

            // Matching ignores case, so "the*" also clears "The quick".
            return new Regex(sb.ToString(), RegexOptions.IgnoreCase);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Closes the provider
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Closes the provider
        /// </summary>
        /// <param name="disposing">True to free managed resources</param>
        private void Dispose(bool disposing)
        {
            // A second Dispose does nothing, so the final save and the cleanup run at most once.
            if (m_boolDisposed) return;

            m_boolDisposed = true;

            if (disposing)
                GC.SuppressFinalize(this);

            //save the cache list on dispose
            SaveList(true);

            //Allow subclasses to cleanup resources
            CleanupProvider();

            //Dispose of inner providers
            if (IsSecondaryStorageAttached)
                Storage.Dispose();
        }

        #endregion
    }
}
