using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TortaliaSoftware.NinjaDatabasePro;
using TortaliaSoftware.Serialization;

namespace TortaliaSoftware.Caching
{
    /// <summary>
    /// Base class for all caching providers.
    /// </summary>
    public abstract partial class StorageProvider : IDisposable, IStorageProvider
    {
        #region Class Properties

        internal int StackLevel = 1;

        #endregion
        #region Variables

        /// <summary>
        /// Use this class to encrypt your data
        /// </summary>
        private readonly Encryption _encryptor = new Encryption();

        /// <summary>
        /// Use this class to compress your data
        /// </summary>
        private readonly Compression _compressor = new Compression();

        private readonly Dictionary<string, Version> _assemblyVersionList = new Dictionary<string, Version>();
        private DateTime _lastScavenge = DateTime.MinValue; //Last time the Scavenge method was called.
        private bool _setupNeeded = true; //A simple boolean to determine if we need to setup
        private StorageProvider _storage; //A secondary storage you want to set
        private int _maxMegabytes = 8; //Maximum size in megabytes to allow
        private int _defaultExpirationMinutes = 20; // How long to let an item in the cache before marked for deletion
        private int _scavengingIntervalMilliseconds = 60000; // How long between scavenges

        /// <summary>
        /// Our serializer to serialize data.
        /// </summary>
        private readonly Serializer _serializer = new Serializer();

        private readonly object _lockObject = new object();
        private Dictionary<string, CacheInfo> _cacheInfoList;
        private Dictionary<MethodBase, CacheInfo> _methodCacheInfoList;
        private ScavengingType _scavengingPriority;
        private int _maxCacheItems;
        private ExpirationType _defaultExpirationType;
        private string _encryptionKey;
        private long _cacheSize;
        private bool _compress;
        private bool _encrypt;
        private bool _licenseChecked;
        private DateTime _lastLoadCheck; //Last time we checked if the list has been changed
        private DateTime _referenceDate;
        private readonly Regex _wildcardRegex;

        public string UserName;
        public string LicenseKey;

        internal IsolatedStorageFile _store;
        internal NinjaDbPro _db;
        internal string _storeFileName;
        internal string _databaseFileName;

        #endregion

        #region Abstract methods

        /// <summary>
        /// All inherited classes must Setup their lists of stored items.
        /// </summary>
        public abstract void Setup();

        /// <summary>
        /// Used to set the ending state of the item list.
        /// </summary>
        protected abstract void Cleanup();

        /// <summary>
        /// Perform a custom type of Scavenging.
        /// </summary>
        /// <returns>True if items were deleted</returns>
        protected abstract bool CustomScavenging();

        /// <summary>
        /// Check to see if the list has changed externally to us
        /// </summary>
        /// <returns>True if the list has been changed</returns>
        protected abstract bool IsCacheChanged();

        /// <summary>
        /// Load our list of stored items.
        /// </summary>
        protected abstract Dictionary<string, CacheInfo> LoadList();

        /// <summary>
        /// Save our list of stored items.
        /// </summary>
        /// <param name="cacheInfoList">List of stored items</param>
        protected abstract void SaveList(Dictionary<string, CacheInfo> cacheInfoList);

        /// <summary>
        /// Save an item in the cache.
        /// </summary>
        /// <typeparam name="T">Type of the object to cache.</typeparam>
        /// <param name="cacheGuid">Unique identifier for the object.</param>
        /// <param name="info">Information about the object.</param>
        /// <param name="cacheObject">Object you want to cache.</param>
        /// <returns>Size of the cached object.</returns>
        protected abstract long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject) where T : class, new();

        /// <summary>
        /// Load an item in the cache.
        /// </summary>
        /// <typeparam name="T">Type of the object to load</typeparam>
        /// <param name="cacheGuid">Unique identifier for the object.</param>
        /// <returns>Object you loaded.</returns>
        protected abstract T LoadCacheObject<T>(string cacheGuid) where T : class, new();

        /// <summary>
        /// Delete an object in the cache.
        /// </summary>
        /// <param name="cacheGuid">Unique identifier for the object.</param>
        protected abstract void DeleteCacheObject(string cacheGuid);

        #endregion

        #region Constructor

        /// <summary>
        /// Our constructor.
        /// </summary>
        protected StorageProvider() : this(string.Empty, string.Empty) { }

        /// <summary>
        /// Our constructor.
        /// </summary>
        protected StorageProvider(string userName, string licenseKey)
        {
            // This runs before the fields for the secondary store are set, so the property setters
            // below do not copy anything to a secondary store.
            CacheInfoList = new Dictionary<string, CacheInfo>();
            _methodCacheInfoList = new Dictionary<MethodBase, CacheInfo>();
            _assemblyVersionList = new Dictionary<string, Version>();
            ScavengingPriority = ScavengingType.LeastRecentlyUsed;
            MaxCacheItems = 1000;
            MaxMegabytes = 8;
            DefaultExpirationType = ExpirationType.Sliding;
            DefaultExpirationMinutes = 20;
            ScavengingIntervalMilliseconds = 60000; // 1 minute
            EncryptionKey = string.Empty;
            _lastSave = DateTime.MinValue;
            _lastLoadCheck = DateTime.MinValue;
            _lastScavenge = DateTime.MinValue;
            StackLevel = 1;
            _serializer = new Serializer();
            _encryptor = new Encryption();
            _compressor = new Compression();
            // This fixed date is held in a field; none of the methods in this file read it.
            _referenceDate = new DateTime(1968, 8, 31);

            UserName = string.Empty;
            LicenseKey = string.Empty;
            UserName = userName;
            LicenseKey = licenseKey;

            UseCustomSerializer = true;

            // The pattern matches a literal dot. ClearByWildCard builds its own regex instead of
            // using this one.
            _wildcardRegex = new Regex(@"\.");
        }
        #endregion

        #region Properties

        /// <summary>
        /// A list of stored items.
        /// </summary>
        protected internal Dictionary<string, CacheInfo> CacheInfoList
        {
            get
            {
                Dictionary<string, CacheInfo> returnValue;
                Monitor.Enter(_lockObject);

                try
                {
                    returnValue = _cacheInfoList;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }

                return returnValue;
            }
            set
            {
                Monitor.Enter(_lockObject);

                try
                {
                    _cacheInfoList = value;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
            }
        }

        internal long? _cachInfoBytes;

        /// <summary>
        /// True if a secondary storage has been attached.
        /// </summary>
        protected bool IsSecondaryStorageAttached
        {
            get { return Storage != null; }
        }

        private bool _useCustomSerializer;

        /// <summary>
        /// True to use our serializer and false to use the built in .Net Framework serializer
        /// </summary>
        public bool UseCustomSerializer
        {
            get { return _useCustomSerializer; }
            set { _useCustomSerializer = value; }
        }

        /// <summary>
        /// A secondary storage that you wish to set.
        /// </summary>
        public StorageProvider Storage
        {
            get
            {
                StorageProvider returnValue;

                Monitor.Enter(_lockObject);
                try
                {
                    returnValue = _storage;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }

                return returnValue;
            }
            set
            {                
                Monitor.Enter(_lockObject);
                try
                {
                    if (value != null)
                    {
                        // Credentials are copied to the attached store only when it has no user
                        // name and this provider has a license key.
                        if (string.IsNullOrEmpty(value.UserName) && !string.IsNullOrEmpty(LicenseKey))
                        {
                            value.UserName = UserName;
                            value.LicenseKey = LicenseKey;
                        }
                    }

                    _storage = value;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
            }
        }

        /// <summary>
        /// How many items are stored in this cache.
        /// </summary>
        public long CacheCount
        {
            get
            {
                PerformLoadList();
                return CacheInfoList.Count;
            }
        }

        /// <summary>
        /// How large is the cache in bytes.
        /// </summary>
        public long CacheSize
        {
            get
            {
                long returnValue;

                Monitor.Enter(_lockObject);
                try
                {
                    returnValue = _cacheSize;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
                return returnValue;
            }
            private set
            {
                Monitor.Enter(_lockObject);

                try
                {
                    _cacheSize = value;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
            }
        }

        /// <summary>
        /// Method to use to Scavenge (prioritize deletion of items)
        /// </summary>
        public ScavengingType ScavengingPriority
        {
            get
            {
                ScavengingType returnValue;
                Monitor.Enter(_lockObject);
                try
                {
                    returnValue = _scavengingPriority;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }

                return returnValue;
            }
            set
            {
                Monitor.Enter(_lockObject);

                try
                {
                    _scavengingPriority = value;

                    // Settings are passed to the secondary store while this lock is held, and the
                    // secondary then takes its own lock. A setting made before Storage is attached
                    // is not copied to it.
                    if (IsSecondaryStorageAttached)
                        Storage.ScavengingPriority = value;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
            }
        }

        /// <summary>
        /// The max size of the cache in # of items
        /// </summary>
        public int MaxCacheItems
        {
            get
            {
                int returnValue;

                Monitor.Enter(_lockObject);
                try
                {
                    returnValue = _maxCacheItems;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }

                return returnValue;
            }
            set
            {
                Monitor.Enter(_lockObject);

                try
                {
                    _maxCacheItems = value;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
            }
        }

        /// <summary>
        /// The max size of the cache in megabytes.
        /// </summary>
        public int MaxMegabytes
        {
            get
            {
                int returnValue;

                Monitor.Enter(_lockObject);
                try
                {
                    returnValue = _maxMegabytes;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }

                return returnValue;
            }
            set
            {
                Monitor.Enter(_lockObject);

                try
                {
                    _maxMegabytes = value;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
            }
        }

        /// <summary>
        /// The default expiration type to use if the user does not specify DateTime.MaxValue.
        /// </summary>
        public ExpirationType DefaultExpirationType
        {
            get
            {
                ExpirationType returnValue;
                Monitor.Enter(_lockObject);
                try
                {
                    returnValue = _defaultExpirationType;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
                return returnValue;
            }
            set
            {
                Monitor.Enter(_lockObject);

                try
                {
                    _defaultExpirationType = value;

                    if (IsSecondaryStorageAttached)
                        Storage.DefaultExpirationType = value;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
            }
        }

        /// <summary>
        /// How many minutes an item should be stored.
        /// Assume this will be a sliding expiration
        /// You can set the expiration using the Save method.
        /// </summary>
        public int DefaultExpirationMinutes
        {
            get
            {
                int returnValue;
                Monitor.Enter(_lockObject);
                try
                {
                    returnValue = _defaultExpirationMinutes;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
                return returnValue;
            }
            set
            {
                Monitor.Enter(_lockObject);

                try
                {
                    _defaultExpirationMinutes = value;
                    if (IsSecondaryStorageAttached)
                        Storage.DefaultExpirationMinutes = value;

                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
            }
        }

        /// <summary>
        /// The rate in milliseconds per Scavenge execution.
        /// </summary>
        public int ScavengingIntervalMilliseconds
        {
            get
            {
                int returnValue;
                Monitor.Enter(_lockObject);
                try
                {
                    returnValue = _scavengingIntervalMilliseconds;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
                return returnValue;
            }
            set
            {
                Monitor.Enter(_lockObject);

                try
                {
                    _scavengingIntervalMilliseconds = value;
                    if (IsSecondaryStorageAttached)
                        Storage.ScavengingIntervalMilliseconds = value;

                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
            }
        }

        /// <summary>
        /// True if items will be zipped to same space.
        /// Used primary with IsolatedStorageProvider.
        /// </summary>
        public bool Compress
        {
            get
            {
                bool returnValue;
                Monitor.Enter(_lockObject);
                try
                {
                    returnValue = _compress;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
                return returnValue;
            }
            set
            {
                Monitor.Enter(_lockObject);

                try
                {
                    _compress = value;
                    if (IsSecondaryStorageAttached)
                        Storage.Compress = value;

                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
            }
        }

        /// <summary>
        /// True to encrypt the items you cache.
        /// </summary>
        public bool Encrypt
        {
            get
            {
                bool returnValue;
                Monitor.Enter(_lockObject);
                try
                {
                    returnValue = _encrypt;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
                return returnValue;
            }
            set
            {
                Monitor.Enter(_lockObject);
                try
                {
                    _encrypt = value;
                    if (IsSecondaryStorageAttached)
                        Storage.Encrypt = value;

                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
            }
        }

        /// <summary>
        /// You can optionally provide a private key
        /// for encryption.  Otherwise all containing programs
        /// with this library will decrypt.
        /// This property must be 8 bytes that match
        /// on all systems that will be sharing the IsolatedStorage.
        /// </summary>
        public string EncryptionKey
        {
            get
            {
                string returnValue;
                Monitor.Enter(_lockObject);
                try
                {
                    returnValue = _encryptionKey;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
                return returnValue;
            }
            set
            {
                Monitor.Enter(_lockObject);
                try
                {
                    _encryptionKey = value;
                    if (IsSecondaryStorageAttached)
                        Storage.EncryptionKey = value;
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
            }
        }

        #endregion

        #region Cache Methods

        /// <summary>
        /// Add an item to be cached
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">A key to associate with the item.</param>
        /// <param name="value">The value of the item to cache</param>
        public void Save<T>(string cacheKey, T value) where T : class, new()
        {
            Save(cacheKey, value, DefaultExpirationType, DateTime.MaxValue, DefaultExpirationMinutes, new List<string>());
        }

        /// <summary>
        /// Add an item to be cached
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">A key to associate with the item.</param>
        /// <param name="value">The value of the item to cache</param>
        /// <param name="dependencies">The dependencies for the cached item</param>
        public void Save<T>(string cacheKey, T value, List<string> dependencies) where T : class, new()
        {
            Save(cacheKey, value, DefaultExpirationType, DateTime.MaxValue, DefaultExpirationMinutes, dependencies);
        }
        
        /// <summary>
        /// Add an item to be cached
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">A key to associate with the item.</param>
        /// <param name="value">The value of the item to cache</param>
        /// <param name="expiration">The expiration type to use</param>
        public void Save<T>(string cacheKey, T value, ExpirationType expiration) where T : class, new()
        {
            Save(cacheKey, value, expiration, DateTime.MaxValue, DefaultExpirationMinutes, new List<string>());
        }      

        /// <summary>
        /// Add an item to be cached
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">A key to associate with the item.</param>
        /// <param name="value">The value of the item to cache</param>
        /// <param name="expiration">The expiration type to use</param>
        /// <param name="dependencies">The dependencies for the cached item</param>
        public void Save<T>(string cacheKey, T value, ExpirationType expiration, List<string> dependencies) where T : class, new()
        {
            Save(cacheKey, value, expiration, DateTime.MaxValue, DefaultExpirationMinutes, dependencies);
        } 

        /// <summary>
        /// Add an item to be cached
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">A key to associate with the item.</param>
        /// <param name="value">The value of the item to cache</param>
        /// <param name="minutes">How many minutes (sliding) to cache the item</param>
        public void Save<T>(string cacheKey, T value, int minutes) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Sliding, DateTime.MaxValue, minutes, new List<string>());
        }  

        /// <summary>
        /// Add an item to be cached
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">A key to associate with the item.</param>
        /// <param name="value">The value of the item to cache</param>
        /// <param name="minutes">How many minutes (sliding) to cache the item</param>
        /// <param name="dependencies">The dependencies for the cached item</param>
        public void Save<T>(string cacheKey, T value, int minutes, List<string> dependencies) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Sliding, DateTime.MaxValue, minutes, dependencies);
        }   
   
        /// <summary>
        /// Add an item to be cached
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">A key to associate with the item.</param>
        /// <param name="value">The value of the item to cache</param>
        /// <param name="expirationDate">When the item should expire</param>
        public void Save<T>(string cacheKey, T value, DateTime expirationDate) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Absolute, expirationDate, DefaultExpirationMinutes, new List<string>());
        }    

        /// <summary>
        /// Add an item to be cached
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">A key to associate with the item.</param>
        /// <param name="value">The value of the item to cache</param>
        /// <param name="expirationDate">When the item should expire</param>
        /// <param name="dependencies">The dependencies for the cached item</param>
        public void Save<T>(string cacheKey, T value, DateTime expirationDate, List<string> dependencies) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Absolute, expirationDate, DefaultExpirationMinutes, dependencies);
        } 

        /// <summary>
        /// Add an item to be cached
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">A key to associate with the item.</param>
        /// <param name="value">The value of the item to cache</param>
        /// <param name="expirationDate">When to expire</param>
        /// <param name="expirationMinutes">How many minutes the item should be cached</param>
        public void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Sliding, expirationDate, expirationMinutes, new List<string>());
        }

        /// <summary>
        /// Add an item to be cached
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">A key to associate with the item.</param>
        /// <param name="value">The value of the item to cache</param>
        /// <param name="expirationDate">When to expire</param>
        /// <param name="expirationMinutes">How many minutes the item should be cached</param>
        /// <param name="dependencies">The dependencies for the cached item</param>
        public void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes, List<string> dependencies) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Sliding, expirationDate, expirationMinutes, dependencies);
        }

        /// <summary>
        /// Add an item to be cached
        /// </summary>
        /// <typeparam name="T">Type of object to cache</typeparam>
        /// <param name="cacheKey">A key to associate with the item.</param>
        /// <param name="value">The value of the item to cache</param>
        /// <param name="expiration">How to expire the object</param>
        /// <param name="expirationDate">When to expire</param>
        /// <param name="expirationMinutes">How many minutes the item should be cached</param>
        /// <param name="dependencies">List of keys this item depends on.  A delete on any
        /// dependency will force a removal of this item in the cache.</param>
        public void Save<T>(string cacheKey, T value, ExpirationType expiration, DateTime expirationDate, int expirationMinutes, List<string> dependencies) where T : class, new()
        {
            // The license is checked once per instance, on the first Save or Load.
            if (!_licenseChecked)
            {
                CheckLicense();
                _licenseChecked = true;
            }

            PerformSetup();

            // A null value deletes any existing entry for the key instead of storing anything. The
            // delete is also passed on to secondary storage.
            if (value == null || value.Equals(default(T)))
            {
                Delete(cacheKey);
                return;  //Cannot add a null to the cache
            }

            // Scavenging before the save frees room under the item and size limits ahead of the
            // new write.
            SynchronousScavenge();

            CacheInfo info = new CacheInfo
                                 {
                                     CacheKey = cacheKey,
                                     Expiration = expiration,
                                     ExpirationDate = expirationDate,
                                     ExpirationMinutes = expirationMinutes,
                                     Dependencies = dependencies ?? new List<string>(),
                                     ObjectType = typeof(T).Name
                                 };

            CacheParms<T> parms = new CacheParms<T>
            {
                Info = info,
                ObjectValue = value
            };

            // The save runs under the lock. The secondary save below runs outside it, against the
            // secondary's own lock.
            Monitor.Enter(_lockObject);
            try
            {
                PerformSave(parms);

            }
            finally
            {
                Monitor.Exit(_lockObject);
            }

            // The caller's original dependencies, which may be null, go to the secondary store.
            // The secondary builds its own default from them.
            if (IsSecondaryStorageAttached)
                Storage.Save(cacheKey, value, expiration, expirationDate, expirationMinutes, dependencies);
        }

        /// <summary>
        /// Perform a Scavenging to clean out expired and aged items in the cache.
        /// This method is also called internally by the Save method.
        /// </summary>
        public void Scavenge()
        {
            PerformSetup();

            //Get all the items in an array so we can sort
            var infoList = CacheInfoDictionaryToList();

            //Sort by our current sorting method
            infoList.Sort(new CacheSort(ScavengingPriority));

            //Perform normal expiration, and if we have anything to delete our list is forced to save
            bool deleted = NormalExpiration(infoList);

            //Delete items while the size is over limit, and if we have anything to delete our list is forced to save
            deleted |= DeleteItemsWhileOverTheLimit(infoList);

            //Perform any provider specific scavenging
            deleted |= CustomScavenging();

            //Save only if we deleted something
            if (deleted)
            {
                PerformSaveList(true);
            }
        }

        /// <summary>
        /// Delete an item from the cache
        /// </summary>
        /// <param name="cacheKey">The key of the cached item to delete</param>
        public void Delete(string cacheKey)
        {
            PerformSetup();

            Monitor.Enter(_lockObject);
            try
            {
                PerformDelete(cacheKey);
            }
            finally
            {
                Monitor.Exit(_lockObject);
            }

            if (IsSecondaryStorageAttached)
                Storage.Delete(cacheKey);
        }

        /// <summary>
        /// Load an item from the cache.
        /// If the dependencies or Date Changed and an
        /// item was returned then the method completes very quickly
        /// since it doesn't have to load the object from disk.
        /// </summary>
        /// <typeparam name="T">The type of the object to retrieve.</typeparam>
        /// <param name="cacheKey">The key in the cache for the item.</param>
        /// <returns>The object if found.  If not found null is returned.</returns>
        public T Load<T>(string cacheKey) where T : class, new()
        {
            if (!_licenseChecked)
            {
                CheckLicense();
                _licenseChecked = true;
            }

            T returnValue = null;

            PerformSetup();
            PerformLoadList();

            //Scavenge before looking up the item
            SynchronousScavenge();

            var cacheItemInfoEntry = GetCacheInfo(cacheKey);

            if (null != cacheItemInfoEntry)
            {
                ValidateLoad(cacheItemInfoEntry);

                //An expired item is treated as not found
                if (cacheItemInfoEntry.IsExpired(_assemblyVersionList))
                    cacheItemInfoEntry = null;
            }

            CacheInfo secondaryInfo = LoadSecondaryInfo(cacheKey);

            // This check runs after an expired primary entry has been set to null, so an expired
            // primary counts as absent and any live secondary entry is used.
            if (ShouldLoadFromSecondaryStorage(cacheItemInfoEntry, secondaryInfo))
            {
                // The secondary path returns straight away, so UpdateStatistics is not called on
                // the primary here; the copy saved into primary carries a clone of the secondary
                // info.
                returnValue = LoadFromSecondaryStorage<T>(cacheKey, secondaryInfo);
                return returnValue;
            }

            if (null == cacheItemInfoEntry)
                return returnValue;

            returnValue = PerformLoad<T>(cacheItemInfoEntry);

            // Statistics are updated only on a successful load, so failed loads do not change
            // LastUsed or TimesUsed.
            if (returnValue != null && !returnValue.Equals(default(T)))
            {
                UpdateStatistics(cacheItemInfoEntry);
            }
            return returnValue;
        }

        /// <summary>
        /// Load an item from secondary storage
        /// </summary>
        /// <typeparam name="T">Type of item to Load</typeparam>
        /// <param name="cacheKey">The cache key of the item to load</param>
        /// <param name="secondaryInfo">The info of the item to load</param>
        /// <seealso cref="Load{T}"/>
        /// <returns>The item or null</returns>
        private T LoadFromSecondaryStorage<T>(string cacheKey, CacheInfo secondaryInfo) where T : class, new()
        {
            var returnValue = Storage.Load<T>(cacheKey);

            if (returnValue != null && !returnValue.Equals(default(T)))
            {
                lock (_lockObject)
                {
                    CacheParms<T> parms = new CacheParms<T>
                    {
                        Info = secondaryInfo.Clone(),
                        ObjectValue = returnValue
                    };

                    //Save to primary and any other secondary.  This item will
                    //now have the first date from secondary.
                    PerformSave(parms);

                }
            }

            return returnValue;
        }

        /// <summary>
        /// Determines if we should load an object from secondary storage
        /// </summary>
        /// <param name="primaryInfo">Primary storage info</param>
        /// <param name="secondaryInfo">Secondary storage info</param>
        /// <returns>True if all the stars align and we want to load from secondary storage</returns>
        /// <seealso cref="Load{T}"/>
        private bool ShouldLoadFromSecondaryStorage(CacheInfo primaryInfo, CacheInfo secondaryInfo)
        {
            //If we don't have a secondary (unlikely) do not load
            if (secondaryInfo == null) return false;

            //If we don't have a primary (very likely) then load data from secondary
            if (primaryInfo == null) return true;

            // A secondary entry replaces a live primary one only when it was created more than two
            // minutes later. For example, a primary created at 10:00 and a secondary created at
            // 10:03 gives 3 minutes, so the secondary wins; at 10:02 the difference is exactly 2
            // and the primary is kept.
            var timePrimaryToSecondary = secondaryInfo.CreateDate.Subtract(primaryInfo.CreateDate);

            //Only load from secondary storage when its item was created
            //more than two minutes after the primary one
            var minutesDiff = timePrimaryToSecondary.TotalMinutes;

            return minutesDiff > 2;
        }

        /// <summary>
        /// Gets information about a secondary cached item only if 
        /// the item has not expired yet
        /// </summary>
        /// <param name="cacheKey">The key of the item to retrieve</param>
        /// <returns>The Info for the item if it exists and is not expired.  Otherwise null.</returns>
        private CacheInfo LoadSecondaryInfo(string cacheKey)
        {
            CacheInfo returnValue = null;

            if (IsSecondaryStorageAttached)
            {
                returnValue = Storage.GetCacheInfo(cacheKey);
                if (returnValue != null)
                {
                    if (returnValue.IsExpired(_assemblyVersionList))
                        return null;

                    //Do not update statistics because we aren't serializing
                    //the object, only loading the information we have about the object
                     return returnValue;
                }
            }

            return null;
        }

        /// <summary>
        /// Clear all items from the cache
        /// </summary>
        public virtual void ClearAll()
        {
            PerformSetup();

            // Secondary storage is cleared first. Each Delete below then finds nothing there for
            // the key.
            if (IsSecondaryStorageAttached) Storage.ClearAll();
        
            var list = CacheInfoDictionaryToList();
            // The keys are copied into a list beforehand because Delete changes the dictionary
            // while the loop runs.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                Delete(list[i].CacheKey);
            }

            // The list and size are reset after the deletes in case entries were left behind, and
            // the empty list is saved with a forced save.
            NewList();
            PerformSaveList(true);
        }

        /// <summary>
        /// Get rid of all items that match a certain classname.
        /// </summary>
        /// <param name="objectType">The type of the object to remove</param>
        public virtual void ClearByObjectType(string objectType)
        {
            PerformSetup();

            var infoList = CacheInfoDictionaryToList();
            for (int i = infoList.Count - 1; i >= 0; i--)
            {
                var info = infoList[i];
                if (info.ObjectType == objectType)
                {
                    Delete(info.CacheKey);
                }
            }
        }

        /// <summary>
        /// Clear by using a simple wildcard pattern.
        /// Examples are in the help file.
        /// </summary>
        /// <param name="wildcardPattern">The pattern that matches the keys to clear.</param>
        public virtual void ClearByWildCard(string wildcardPattern)
        {
            ClearByRegex(WildcardToRegex(wildcardPattern));
        }

        /// <summary>
        /// Clears all cached items where the key matches a regex.
        /// </summary>
        /// <param name="regularExpression">The expression to use to select items for removal from cache (by key).</param>
        public virtual void ClearByRegex(Regex regularExpression)
        {
            PerformSetup();

            var infoList = CacheInfoDictionaryToList();
            // This adds every entry a second time to a list that already holds them, so a matching
            // key can be passed to Delete twice. The second call finds no info and does nothing
            // locally.
            lock (_lockObject)
            {
                foreach (var key in CacheInfoList.Keys)
                {
                    CacheInfo info = CacheInfoList[key];
                    infoList.Add(info);
                }
            }

            for (int i = infoList.Count - 1; i >= 0; i--)
            {
                var info = infoList[i];
                // Matching is done against cache keys only, not against object types or
                // dependencies.
                if (regularExpression.IsMatch(info.CacheKey))
                {
                    Delete(info.CacheKey);
                }
            }
        }

        /// <summary>
        /// Clear by class including attributes of a given type.
        /// NOTE: Uses the assembly qualified short name which includes
        /// the full and short name of the class.
        /// </summary>
        /// <example>
        /// string assemblyQualifiedShortName = "namespace.item,assemblyName,version,publicKeyToken"
        /// </example>
        /// <param name="className"></param>
        public virtual void ClearByClass(string className)
        {
            PerformSetup();
            var infoList = CacheInfoDictionaryToList();
            for (int i = infoList.Count - 1; i >= 0; i--)
            {
                var info = infoList[i];
                if (info.ClassName == className)
                {
                    Delete(info.CacheKey);
                }
            }
        }

        /// <summary>
        /// Clear all items that have a dependency
        /// </summary>
        /// <param name="dependency"></param>
        public virtual void ClearByDependency(string dependency)
        {
            PerformSetup();
            var infoList = CacheInfoDictionaryToList();
            for (int i = infoList.Count - 1; i >= 0; i--)
            {
                var info = infoList[i];
                if (info.Dependencies.Contains(dependency))
                {
                    Delete(info.CacheKey);
                }
            }
        }

        /// <summary>
        /// Deserialize the bytes into an object of T.
        /// </summary>
        /// <typeparam name="T">Type of object to get</typeparam>
        /// <param name="bytes">Cached object</param>
        /// <returns>The cached object</returns>
        public T Deserialize<T>(byte[] bytes) where T : class, new()
        {
            var returnValue = default(T);

            try
            {

                // Reading reverses the write order: bytes are decrypted first and then
                // decompressed. Compress and Encrypt must have the same values as when the data
                // was written.
                if (Compress && Encrypt)
                {
                    returnValue = BaseDeserializer<T>(_compressor.DecompressBytes(_encryptor.Decrypt(bytes, EncryptionKey)));
                }
                else if (Encrypt)
                {
                    returnValue = BaseDeserializer<T>(_encryptor.Decrypt(bytes, EncryptionKey));
                }
                else if (Compress)
                {
                    returnValue = BaseDeserializer<T>(_compressor.DecompressBytes(bytes));
                }
                else
                {
                    returnValue = BaseDeserializer<T>(bytes);                 
                }
            }
            catch (Exception)
            {
                // Any failure while decrypting, decompressing or deserializing returns null, which
                // callers treat as "not cached".
                returnValue = null;
            }

            return returnValue;
        }

        /// <summary>
        /// Used internally
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private T BaseDeserializer<T>(byte[] bytes) where T : class, new()
        {
            return _serializer.Deserialize<T>(bytes);
        }

        /// <summary>
        /// Serialize an object to a Base64 string.
        /// </summary>
        /// <typeparam name="T">Type of object to serialize</typeparam>
        /// <param name="obj">The data to serialize</param>
        /// <returns>The serialized data in base 64</returns>
        public string SerializeToString<T>(T obj) where T : class, new()
        {
            // Base64 lets the bytes, which may be encrypted or compressed, travel as text.
            // DeserializeFromString reverses this step.
            return Convert.ToBase64String(Serialize(obj));
        }

        /// <summary>
        /// Deserialize a base 64 string to an object of T
        /// using the current serializer.
        /// </summary>
        /// <typeparam name="T">Type of object to deserialize</typeparam>
        /// <param name="value">String version of the object</param>
        /// <returns>The item that was deserialized</returns>
        public T DeserializeFromString<T>(string value) where T : class, new()
        {
            return Deserialize<T>(Convert.FromBase64String(value));
        }

        /// <summary>
        /// Serialize an object to an array of bytes based upon
        /// compression and/or encryption configuration.
        /// </summary>
        /// <typeparam name="T">Type of object to serialize</typeparam>
        /// <param name="obj">Object to serialize</param>
        /// <returns>The array of bytes</returns>
        public byte[] Serialize<T>(T obj) where T : class, new()
        {
            if (Compress && Encrypt)
            {
                // When both options are on, data is compressed first and then encrypted.
                // Deserialize undoes these steps in the opposite order.
                return _encryptor.Encrypt(_compressor.CompressBytes(BaseSerialization(obj)), EncryptionKey);
            }
            if (Encrypt)
            {
                return _encryptor.Encrypt(BaseSerialization(obj), EncryptionKey);
            }
            if (Compress)
            {
                return _compressor.CompressBytes(BaseSerialization(obj));
            }

            return BaseSerialization(obj);
        }

        private byte[] BaseSerialization<T>(T obj) where T : class, new()
        {
            return _serializer.Serialize(obj);
        }

        /// <summary>
        /// Gets the <see cref="CacheInfo"/> for a given cacheKey without trying to load it.
        /// Use this method to avoid the cost of loading just to find the state of an item.
        /// </summary>
        /// <param name="cacheKey">The key of the cache item to lookup.</param>
        /// <returns>The Descriptor or null.</returns>
        protected CacheInfo GetCacheInfo(string cacheKey)
        {
            Monitor.Enter(_lockObject);

            try
            {

                // The info object itself is returned, not a copy, so changes such as statistics
                // updates act on the stored entry.
                if (CacheInfoList.ContainsKey(cacheKey))
                    return CacheInfoList[cacheKey];
            }
            finally
            {
                Monitor.Exit(_lockObject);
            }

            return null;
        }

        /// <summary>
        /// Create a new list item
        /// </summary>
        protected void NewList()
        {
            Monitor.Enter(_lockObject);

            try
            {
                CacheInfoList = new Dictionary<string, CacheInfo>();
                // The byte total is reset together with the list so that the two stay in step.
                CacheSize = 0;
            }
            finally
            {
                Monitor.Exit(_lockObject);
            }
        }

        /// <summary>
        /// Add an item to our list.
        /// </summary>
        /// <param name="info"></param>
        protected void AddToList(CacheInfo info)
        {
            Monitor.Enter(_lockObject);

            try
            {
                // Saving with an existing key replaces its info in place, which keeps keys unique.
                if (CacheInfoList.ContainsKey(info.CacheKey))
                {
                    CacheInfoList[info.CacheKey] = info;
                    return;
                }

                CacheInfoList.Add(info.CacheKey, info);
            }
            finally
            {
                Monitor.Exit(_lockObject);
            }
        }

        /// <summary>
        /// Remove an item by key.
        /// </summary>
        /// <param name="cacheKey"></param>
        protected void RemoveFromList(string cacheKey)
        {
            Monitor.Enter(_lockObject);

            try
            {
                if (CacheInfoList.ContainsKey(cacheKey))
                {
                    CacheInfoList.Remove(cacheKey);
                }
            }
            finally
            {
                Monitor.Exit(_lockObject);
            }
        }

        /// <summary>
        /// Update the statistics (last saved, count, etc)
        /// </summary>
        /// <param name="info">The info to add to the stats</param>
        protected void UpdateStatistics(CacheInfo info)
        {
            if (null == info) return;

            // LastUsed and TimesUsed change in memory right away, but they reach storage only
            // through the rate-limited save.
            info.LastUsed = DateTime.Now;

            info.TimesUsed++;

            //Perform the save
            PerformSaveList(false);

            if (IsSecondaryStorageAttached)
                Storage.UpdateStatistics(Storage.GetCacheInfo(info.CacheKey));
        }

        #endregion

        #region Class Methods

        /// <summary>
        /// Perform one time setup that is needed
        /// to use the provider.
        /// </summary>
        protected void PerformSetup()
        {
            // The flag is cleared before Setup runs, so a Setup that throws is not retried. The
            // flag also keeps re-entrant calls from repeating setup.
            if (!_setupNeeded) return;

            _setupNeeded = false;

            // Secondary storage is set up first, so that when this provider loads its list the
            // secondary can already be queried.
            if (IsSecondaryStorageAttached)
                Storage.PerformSetup();

            Setup(); //Call the provider's specific method

            // Setup has to finish before the list can be loaded, since LoadList depends on the
            // provider's storage being ready.
            PerformLoadList();
        }

        /// <summary>
        /// Internal method to perform delete.
        /// Class setup should've been called first.
        /// </summary>
        /// <param name="cacheKey">The item to delete</param>
        private void PerformDelete(string cacheKey)
        {
            var info = GetCacheInfo(cacheKey);
            if (info is CacheInfo)
            {
                // The stored object is deleted by its CacheGuid, while the list entry is found by
                // its CacheKey.
                DeleteCacheObject(info.CacheGuid);

                RemoveFromList(info.CacheKey);

                // Subtracting BytesUsed keeps CacheSize equal to the sum over the entries in the
                // list.
                SubtractFromTotalBytes(info.BytesUsed);

                //Save our class info
                PerformSaveList(false);
            }
        }

        /// <summary>
        /// Perform load of our list of items.
        /// Checks date changed before loading.
        /// </summary>
        private void PerformLoadList()
        {
            Dictionary<string, CacheInfo> list;

            if (IsSecondaryStorageAttached)
                Storage.PerformLoadList();

            //Only check for external changes every 2 seconds
            if (_lastLoadCheck != DateTime.MinValue)
            {
                if (_lastLoadCheck.AddSeconds(2) >= DateTime.Now)
                    return;

                if (!IsCacheChanged())
                    return;
            }

            _lastLoadCheck = DateTime.Now;

            //Load the list
            lock (_lockObject)
            {
                list = LoadList();
            }

            // Replacing the whole dictionary drops any in-memory changes that the rate-limited
            // PerformSaveList had not yet written.
            CacheInfoList = list;

            //Set our size in bytes
            CalculateTheSize();
        }

        /// <summary>
        /// Calculate how big our list is
        /// </summary>
        private void CalculateTheSize()
        {
            Monitor.Enter(_lockObject);

            try
            {
                CacheSize = 0;
                foreach (var entry in CacheInfoList)
                {
                    AddToTotalBytes(entry.Value.BytesUsed);
                }
            }
            finally
            {
                Monitor.Exit(_lockObject);
            }
        }

        /// <summary>
        /// Called by implementing classes to do final cleanup.
        /// </summary>
        private void PerformCleanup()
        {
            Cleanup();
        }

        /// <summary>
        /// Add to the total bytes stored.
        /// </summary>
        /// <param name="bytes"></param>
        private void AddToTotalBytes(long bytes)
        {
            CacheSize += bytes;
        }

        /// <summary>
        /// Subtract from the total bytes stored.
        /// </summary>
        /// <param name="bytes"></param>
        private void SubtractFromTotalBytes(long bytes)
        {
            CacheSize -= bytes;
        }

        /// <summary>
        /// Performs a load of an item returning null if
        /// there is an issue.
        /// </summary>
        /// <typeparam name="T">Type of object to load.</typeparam>
        /// <param name="info">Info about the object to load.</param>
        /// <returns>The object if loaded or null.</returns>
        private T PerformLoad<T>(CacheInfo info) where T : class, new()
        {
            T returnValue;
            Monitor.Enter(_lockObject);
            try
            {
                returnValue = LoadCacheObject<T>(info.CacheGuid);
            }
            finally
            {
                Monitor.Exit(_lockObject);
            }

            // An object that cannot be loaded only has its list entry removed; CacheSize is not
            // reduced here.
            if (returnValue == null || returnValue.Equals(default(T)))
            {
                RemoveFromList(info.CacheKey);
            }
            return returnValue;
        }

        /// <summary>
        /// Performs a save
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheParms"></param>
        private void PerformSave<T>(CacheParms<T> cacheParms) where T : class,new()
        {
            //Refresh our list before changing it
            PerformLoadList();

            //Delete any object saved on disk that matches our CacheKey
            PerformDelete(cacheParms.Info.CacheKey);

            // The primary entry for this key has already been deleted, so the returned byte count
            // is added to the total exactly once and an overwrite does not count its old bytes
            // twice.
            cacheParms.Info.BytesUsed = SaveCacheObject(cacheParms.Info.CacheGuid, cacheParms.Info,
                cacheParms.ObjectValue);


            //Add to the list
            AddToList(cacheParms.Info);

            //Only update the save if we cached the data
            AddToTotalBytes(cacheParms.Info.BytesUsed);

            //Save our class info
            PerformSaveList(false);
        }

        //Last time we saved the list of cached items
        private DateTime _lastSave = DateTime.MinValue;

        /// <summary>
        /// Save the cached items statistics (size, last used and last saved)
        /// </summary>
        /// <param name="force">True to force the statistics to save</param>
        private void PerformSaveList(bool force)
        {
            if (!force)
            {
                //Only save every 5 seconds or you will get errors saying file locked.  We just don't care if it is out of date by 5 seconds
                if (_lastSave != DateTime.MinValue && _lastSave.AddSeconds(5) >= DateTime.Now)
                {
                    return;
                }
            }

            _lastSave = DateTime.Now;

            //Save the list
            lock (_lockObject)
            {
                SaveList(CacheInfoList);
            }
        }

        /// <summary>
        /// Perform normal expiration.
        /// </summary>
        /// <param name="cacheList">The list to use.</param>
        /// <returns>True if an item expired.</returns>
        private bool NormalExpiration(IList<CacheInfo> cacheList)
        {
            var info = default(CacheInfo);

            Boolean returnValue = false;

            // Walking backwards lets items be removed from the list without skipping the next
            // index.
            for (var i = cacheList.Count - 1; i >= 0; i--)
            {
                info = cacheList[i];
                if (info.IsExpired(_assemblyVersionList))
                {
                    // Delete also removes the item from any secondary storage and saves the list
                    // with rate limiting. The caller forces a final save when anything was
                    // deleted.
                    Delete(info.CacheKey);
                    cacheList.Remove(info);
                    returnValue = true;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Delete item from the cache while over the limit of bytes or number of items.
        /// </summary>
        /// <param name="cacheList">List to use</param>
        private bool DeleteItemsWhileOverTheLimit(IList<CacheInfo> cacheList)
        {
            var info = default(CacheInfo);
            var returnValue = false;
            for (int i = cacheList.Count - 1; i >= 0; i--)
            {
                info = cacheList[i];

                // The list is sorted by ScavengingPriority and walked from the end, so items at
                // the tail are deleted first. Each Delete lowers CacheSize, and the loop stops
                // once both the item count and the size in megabytes are within their limits.
                if (cacheList.Count <= MaxCacheItems && Util.ConvertBytesToMegabytes(CacheSize) <= _maxMegabytes) break;

                Delete(info.CacheKey);
                cacheList.Remove(info);
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// Force a scavenge which will delete items.
        /// Only perform this action every ScavengingIntervalMilliseconds.
        /// </summary>
        private void SynchronousScavenge()
        {
            if (_lastScavenge != DateTime.MinValue)
            {
                var diff = DateTime.Now.Subtract(_lastScavenge);
                // A scavenge runs only when more than ScavengingIntervalMilliseconds has passed
                // since the last one. With the default of 60000, calls within the same minute
                // return without scavenging.
                if (diff.TotalMilliseconds <= _scavengingIntervalMilliseconds)
                    return;
            }

            // The timestamp is set before Scavenge runs, so a scavenge that throws is not retried
            // until the interval passes again.
            _lastScavenge = DateTime.Now;

            Scavenge();
        }

        /// <summary>
        /// Convert our dictionary to a list
        /// </summary>
        /// <returns></returns>
        private List<CacheInfo> CacheInfoDictionaryToList()
        {
            Monitor.Enter(_lockObject);
            try
            {
                // A copy is returned, so callers can delete while iterating over it.
                return CacheInfoList.Keys.Select(key => CacheInfoList[key]).ToList();
            }
            finally
            {
                Monitor.Exit(_lockObject);
            }
        }

        /// <summary>
        /// Our method to allow wildcards.
        /// </summary>
        /// <param name="wildcard"></param>
        /// <returns></returns>
        private Regex WildcardToRegex(string wildcard)
        {
            // The pattern is anchored with \A and \z, so it must match the whole key. '*' matches
            // any run of characters other than '^', and '?' matches one such character. For
            // example, "user*" becomes \Auser[^\^]*\z and matches "user42" but not "xuser".
            var pattern = new StringBuilder(wildcard.Length + 8);
            pattern.Append(@"\A");
            var currentCharacter = default(char);
            for (int i = 0; i < wildcard.Length; i++)
            {
                currentCharacter = wildcard[i];  //Moved out of wildcard[i] because Silverlight 2 blew up
                if (currentCharacter == '*')
                {
                    pattern.Append(@"[^\^]*");
                    continue;
                }
                if (currentCharacter == '?')
                {
                    pattern.Append(@"[^\^]");
                    continue;
                }
                // A backslash makes the next character literal; a backslash at the very end is
                // dropped. For example, "a\*" matches only the key "a*".
                if (currentCharacter == '\\')
                {
                    if (i < wildcard.Length - 1)
                    {
                        i++;
                        pattern.Append(Regex.Escape(wildcard[i].ToString()));
                    }
                    continue;
                }
                pattern.Append(Regex.Escape(currentCharacter.ToString()));
            }

            pattern.Append(@"\z");

            // Matching ignores case, so "USER*" also clears "user1".
            return new Regex(pattern.ToString(), RegexOptions.IgnoreCase);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Our dispose routine used by our using (will call the
        /// Cleanup method)
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        bool disposed = false;
        /// <summary>
        /// Your own disposing method
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // Dispose runs only once. It does a forced save of the list before Cleanup, so changes
            // held back by the 5-second limit are written. After that it disposes the secondary
            // store.
            if (disposed) return;
            
            disposed = true;
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }

            PerformSaveList(true);
            PerformCleanup();
            if (IsSecondaryStorageAttached) Storage.Dispose();
        }
        #endregion
    }
}
