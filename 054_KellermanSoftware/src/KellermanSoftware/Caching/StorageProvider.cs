using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace KellermanSoftware.Caching
{
    public partial class StorageProvider : IDisposable, IStorageProvider
    {
        /// <summary>
        /// If true the storage still has to be set up
        /// </summary>
        bool _setupNeeded;

        /// <summary>
        /// The default expriation type
        /// </summary>
        ExpirationType _defaultExpirationType;

        /// <summary>
        /// The default expiration minutes
        /// </summary>
        int _defaultExpirationMinutes;

        /// <summary>
        /// The scavaging interval milliseconds
        /// </summary>
        int _scavengingIntervalMilliseconds;

        /// <summary>
        /// The encryption key
        /// </summary>
        string _encryptionKey;

        /// <summary>
        /// The total bytes
        /// </summary>
        long _totalBytes;

        /// <summary>
        /// Represents the last time the Load was updated
        /// </summary>
        DateTime _lastLoad;

        /// <summary>
        /// Since some sub classes call synchronous functions, they might need to avoid calling themselves twice.
        /// </summary>
        internal int StackLevel;

        /// <summary>
        /// Sets up the storage type
        /// </summary>
        public abstract void Setup();

        /// <summary>
        /// Cleans up the storage type
        /// </summary>
        protected abstract void Cleanup();

        /// <summary>
        /// Scavenging specific to the storage type
        /// </summary>
        /// <returns>True if items were modified</returns>
        protected abstract bool CustomScavenging();

        /// <summary>
        /// True if the stored cache was changed since the last load
        /// </summary>
        /// <returns></returns>
        protected abstract bool IsCacheChanged();

        /// <summary>
        /// Loads the cache info list from the storage
        /// </summary>
        /// <returns></returns>
        protected abstract Dictionary<string, CacheInfo> LoadList();

        /// <summary>
        /// Saves the cache info list to the storage
        /// </summary>
        /// <param name="cacheInfoList"></param>
        protected abstract void SaveList(Dictionary<string, CacheInfo> cacheInfoList);

        /// <summary>
        /// Saves an object to the storage and returns the number of bytes used
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheGuid"></param>
        /// <param name="info"></param>
        /// <param name="cacheObject"></param>
        /// <returns></returns>
        protected abstract long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject) where T : class, new();

        /// <summary>
        /// Loads an object from the storage
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheGuid"></param>
        /// <returns></returns>
        protected abstract T LoadCacheObject<T>(string cacheGuid) where T : class, new();

        /// <summary>
        /// Deletes an object from the storage
        /// </summary>
        /// <param name="cacheGuid"></param>
        protected abstract void DeleteCacheObject(string cacheGuid);

        /// <summary>
        /// Standard constructor sets default settings
        /// </summary>
        protected StorageProvider()
            : this(string.Empty, string.Empty)
        {
            
        }

        /// <summary>
        /// Cache all data in this Dictionary so the Load function is not hit
        /// </summary>
        protected internal Dictionary<string, CacheInfo> CacheInfoList
        {
            // Reads and writes of the reference take the lock. Callers still have to hold
            // _lockObject while they enumerate or change the dictionary itself.
            get
            {
                lock (_lockObject)
                {
                    return _cacheInfoList;
                }
            }
            
            set
            {
                lock (_lockObject)
                {
                    _cacheInfoList = value;
                }
            }
        }

        /// <summary>
        /// True if a secondary storage is attached
        /// </summary>
        protected bool IsSecondaryStorageAttached
        {
            get
            {
                return Storage != null;
            }
        }

        /// <summary>
        /// If true we have already been dispased
        /// </summary>
        bool _disposing;

        /// <summary>
        /// The serializer to use when compressing and encrypting objects
        /// </summary>
        readonly Serialization.Serializer _customSerializer;

        /// <summary>
        /// The encryptor to use when compressing and encrypting objects
        /// </summary>
        readonly Serialization.Encryption _encryptor;

        /// <summary>
        /// The user name from the license file
        /// </summary>
        public string UserName;

        /// <summary>
        /// The license key for this user
        /// </summary>
        public string LicenseKey;

        /// <summary>
        /// Determines if we should use a custom serializer
        /// </summary>
        public bool UseCustomSerializer { get; set; }

        /// <summary>
        /// Integrates additional functionality like IsolatedStorage, Amazon S3, FTP, etc
        /// </summary>
        public StorageProvider Storage
        {
            get
            {
                lock (_lockObject)
                {
                    return _cacheProvider as StorageProvider;
                }
            }

            set
            {
                lock (_lockObject)
                {
                    // The secondary takes over this provider's UserName and LicenseKey when it has
                    // no UserName of its own, or when this provider has a license key.
                    if (value != null && (string.IsNullOrEmpty(value.UserName) || !string.IsNullOrEmpty(this.LicenseKey)))
                    {
                        value.UserName = this.UserName;
                        value.LicenseKey = this.LicenseKey;
                    }

                    _cacheProvider = value;
                }
            }
        }

        /// <summary>
        /// The number of objects in the cache
        /// </summary>
        public long CacheCount
        {
            get
            {
                // The list is refreshed first, so the count reflects what is in storage and not
                // only this instance's last snapshot.
                PerformLoadList();
                return CacheInfoList.Count;
            }
        }

        /// <summary>
        /// The size of all objects combined in the cache in bytes
        /// </summary>
        public long CacheSize
        {
            get
            {
                lock (_lockObject)
                {
                    return _totalBytes;
                }
            }

            private set
            {
                lock (_lockObject)
                {
                    _totalBytes = value;
                }
            }
        }

        /// <summary>
        /// The priority of what to scavange.  Least recently used (LRU) starts removing items that 
        /// have not been accessed recently.  Soonest expiring (SE) starts removing items that have an 
        /// expiration date that is soon.
        /// </summary>
        public ScavengingType ScavengingPriority
        {
            get
            {
                lock (_lockObject)
                {
                    return _scavengingPriority;
                }
            }

            set
            {
                lock (_lockObject)
                {
                    _scavengingPriority = value;
                    // Each setting is passed on to the secondary storage, so both storages
                    // scavenge, expire, compress and encrypt the same way.
                    if (IsSecondaryStorageAttached)
                        Storage.ScavengingPriority = value;
                }
            }
        }

        /// <summary>
        /// The maximum number of inmemory items before they are removed during a scavaging
        /// </summary>
        public int MaxCacheItems
        {
            get
            {
                lock (_lockObject)
                {
                    return _maxCacheItems;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _maxCacheItems = value;
                }
            }
        }


        /// <summary>
        /// Maximum memory in megabytes to purge during a scavaging
        /// </summary>
        public int MaxMegabytes
        {
            get
            {
                lock (_lockObject)
                {
                    return _maxMegabytes;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _maxMegabytes = value;
                }
            }
        }

        /// <summary>
        /// The default expiration type to use if not specified when saving an object
        /// </summary>
        public ExpirationType DefaultExpirationType
        {
            get
            {
                lock (_lockObject)
                {
                    return _defaultExpirationType;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _defaultExpirationType = value;
                    if (IsSecondaryStorageAttached)
                        Storage.DefaultExpirationType = value;
                }
            }
        }

        /// <summary>
        /// The default expiration minutes to use if not specified when saving an object
        /// </summary>
        public int DefaultExpirationMinutes
        {
            get
            {
                lock (_lockObject)
                {
                    return _defaultExpirationMinutes;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _defaultExpirationMinutes = value;
                    if (IsSecondaryStorageAttached)
                        Storage.DefaultExpirationMinutes = value;
                }
            }
        }

        /// <summary>
        /// The interval in milliseconds between full cache scavanges
        /// </summary>
        public int ScavengingIntervalMilliseconds
        {
            get
            {
                lock (_lockObject)
                {
                    return _scavengingIntervalMilliseconds;
                }
            }
            set
            {
                // 1 second = 1000
                // 1 minute = 60 x 1000 = 60000
                // 1 hour = 60 x 60 x 1000 = 3600000

                lock (_lockObject)
                {
                    _scavengingIntervalMilliseconds = value;
                    if (IsSecondaryStorageAttached)
                        Storage.ScavengingIntervalMilliseconds = value;
                }
            }
        }

        /// <summary>
        /// If true input data is compressed
        /// </summary>
        public bool Compress
        {
            get
            {
                lock (_lockObject)
                {
                    return _compress;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _compress = value;
                    if (IsSecondaryStorageAttached)
                        Storage.Compress = value;
                }
            }
        }

        /// <summary>
        /// If true input data is encrypted
        /// </summary>
        public bool Encrypt
        {
            get
            {
                lock (_lockObject)
                {
                    return _encrypt;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _encrypt = value;
                    // Compress, Encrypt and EncryptionKey have to match the settings that were in
                    // effect when an object was written, or Deserialize cannot read it back.
                    if (IsSecondaryStorageAttached)
                        Storage.Encrypt = value;
                }
            }
        }

        /// <summary>
        /// The encryption key
        /// </summary>
        public string EncryptionKey
        {
            get
            {
                lock (_lockObject)
                {
                    return _encryptionKey;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _encryptionKey = value;
                    if (IsSecondaryStorageAttached)
                        Storage.EncryptionKey = value;
                }
            }
        }

        /// <summary>
        /// Saves an object to the cache with a sliding expiration with no dependencies
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        public void Save<T>(string cacheKey, T value) where T : class, new()
        {
            // DateTime.MaxValue is passed where no absolute date was given.
            Save(cacheKey, value, DefaultExpirationType, DateTime.MaxValue, DefaultExpirationMinutes, new List<string>());
        }

        /// <summary>
        /// Saves an object to the cache with a sliding expiration with dependencies
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="dependencies"></param>
        public void Save<T>(string cacheKey, T value, List<string> dependencies) where T : class, new()
        {
            Save(cacheKey, value, DefaultExpirationType, DateTime.MaxValue, DefaultExpirationMinutes, dependencies);
        }

        /// <summary>
        /// Saves an object to the cache with custom expiration with no dependencies
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="expiration"></param>
        public void Save<T>(string cacheKey, T value, ExpirationType expiration) where T : class, new()
        {
            Save(cacheKey, value, expiration, DateTime.MaxValue, DefaultExpirationMinutes, new List<string>());
        }

        /// <summary>
        /// Saves an object to the cache with custom expiration with dependencies
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="expiration"></param>
        /// <param name="dependencies"></param>
        public void Save<T>(string cacheKey, T value, ExpirationType expiration, List<string> dependencies) where T : class, new()
        {
            Save(cacheKey, value, expiration, DateTime.MaxValue, DefaultExpirationMinutes, dependencies);
        }

        /// <summary>
        /// Saves an object to the cache with custom expiration date with no dependencies
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="minutes"></param>
        /// <param name="dependencies"></param>
        public void Save<T>(string cacheKey, T value, int minutes, List<string> dependencies) where T : class, new()
        {
            // Passing minutes always forces a sliding expiration, whatever DefaultExpirationType
            // is.
            Save(cacheKey, value, ExpirationType.Sliding, DateTime.MaxValue, minutes, dependencies);
        }

        /// <summary>
        /// Saves an object to the cache with absolute expiration date with no dependencies
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="expirationDate"></param>
        public void Save<T>(string cacheKey, T value, DateTime expirationDate) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Absolute, expirationDate, DefaultExpirationMinutes, new List<string>());
        }

        /// <summary>
        /// Saves an object to the cache with absolute expiration date with dependencies
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="expirationDate"></param>
        /// <param name="dependencies"></param>
        public void Save<T>(string cacheKey, T value, DateTime expirationDate, List<string> dependencies) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Absolute, expirationDate, DefaultExpirationMinutes, dependencies);
        }

        /// <summary>
        /// Saves an object to the cache with absolute expiration date and a fall back sliding expiration with no dependencies
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="expirationDate"></param>
        /// <param name="expirationMinutes"></param>
        public void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes) where T : class, new()
        {
            // An absolute date combined with minutes is stored as Sliding, with both the date and
            // the minutes recorded.
            Save(cacheKey, value, ExpirationType.Sliding, expirationDate, expirationMinutes, new List<string>());
        }


        /// <summary>
        /// Saves an object to the cache with absolute expiration date and a fall back sliding expiration with dependencies
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="expirationDate"></param>
        /// <param name="expirationMinutes"></param>
        /// <param name="dependencies"></param>
        public void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes, List<string> dependencies) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Sliding, expirationDate, expirationMinutes, dependencies);
        }

        /// <summary>
        /// Saves a value with a sliding timeout.  Overrides the default cache timeout with a user defined amount
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="minutes"></param>
        public void Save<T>(string cacheKey, T value, int minutes) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Sliding, DateTime.MaxValue, minutes, new List<string>());
        }

        /// <summary>
        /// Removes expired items and items over the limits
        /// </summary>
        public void Scavenge()
        {
            List<CacheInfo> cacheList;
            bool modified;
            
            // Setup if necessary
            PerformSetup();

            // Make a sorted list for expirations
            cacheList = CacheInfoDictionaryToList();
            // Sorting happens once, before any deletion. Expired entries are removed first, so the
            // limit pass only counts and trims entries that are still valid.
            cacheList.Sort(new CacheSort(_scavengingPriority));

            // Expired items first, then items over the limit of items or bytes
            modified = NormalExpiration(cacheList);
            // |= is used so that the limit pass still runs after the expiry pass has already
            // reported a change.
            modified |= DeleteItemsWhileOverTheLimit(cacheList);

            // Scavenging specific to the storage type
            modified |= CustomScavenging();

            // Only save if items were modified
            if (modified)
                // Force a save here during a scavenge
                PerformSaveList(true);

        }

        /// <summary>
        /// Delete the string id from cache
        /// </summary>
        /// <param name="cacheKey"></param>
        public void Delete(string cacheKey)
        {
            // Setup if necessary
            PerformSetup();

            // Lock here since concurrent scavenging can happen
            lock (_lockObject)
            {
                // We will call the subclass Delete functions in case they want to do anything else
                PerformDelete(cacheKey);
            }

            if (IsSecondaryStorageAttached)
                Storage.Delete(cacheKey);
        }

        /// <summary>
        /// Loads an object from the cache.  If the object is not found or expired you will 
        /// receive null.  Make sure you test for null!
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <returns></returns>
        public T Load<T>(string cacheKey) where T : class, new()
        {
            CacheInfo info, secondaryInfo;
            T result = default(T);

            // Check the license once
            if (_checkedLicense == false)
            {
                CheckLicense();
                _checkedLicense = true;
            }

            // Setup if necessary
            PerformSetup();

            // Load the data.  Put here since it gets updated when loaded
            PerformLoadList();

            // A scavenge can run before the lookup, so an item that expired or was trimmed for
            // size is already gone when GetCacheInfo runs.
            SynchronousScavenge();
                       
            info = GetCacheInfo(cacheKey);

            if (info != null)
            {
                // ValidateLoad throws when the stored metadata is missing a required field, for
                // example BytesUsed of zero or a null CacheGuid. An incomplete entry therefore
                // fails loudly instead of returning a wrong object.
                ValidateLoad(info);

                // An expired item is treated as not found
                if (info.IsExpired(DateTime.Now))
                {
                    info = null;
                }
            }

            // The secondary is consulted even when the primary entry exists, so a clearly newer
            // backup can replace it.
            secondaryInfo = LoadSecondaryInfo(cacheKey);

            // The secondary copy wins when there is no usable primary entry, or when its
            // CreateDate is more than 2 minutes newer. For example, a primary created at 10:00 and
            // a secondary created at 10:03 differ by 3 minutes, which is more than 2, so the
            // secondary is loaded.
            if (ShouldLoadFromSecondaryStorage(info, secondaryInfo))
            {
                return this.LoadFromSecondaryStorage<T>(cacheKey, secondaryInfo);
            }

            if (info != null)
            {
                result = this.PerformLoad<T>(info);
                // Statistics are updated only when an object was actually loaded. A failed load
                // has already removed the key in PerformLoad.
                if (result != null && result.Equals(default(T)) == false)
                {
                    UpdateStatistics(info);
                }
            }

            return result;

        }
        

        /// <summary>
        /// If we have an older copy in backup load that
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="secondaryInfo"></param>
        /// <returns></returns>
        private T LoadFromSecondaryStorage<T>(string cacheKey, CacheInfo secondaryInfo) where T : class,new()
        {
            // The secondary Load runs its own license check, setup, scavenge and statistics
            // update.
            T result = Storage.Load<T>(cacheKey);
            if (result != null && result.Equals(default(T)) == false)
            {
                lock (_lockObject)
                {

                    // The object is written back into the primary storage under a clone of the
                    // secondary metadata, so the two storages never share one CacheInfo instance.
                    // The primary also takes over the secondary CreateDate, so the 2 minute
                    // comparison does not keep choosing the secondary.
                    CacheParms<T> s = new CacheParms<T>
                    {
                        Info = secondaryInfo.Clone(),
                        ObjectValue = result
                    };

                    // PerformSave first deletes any older primary copy of the key, then stores
                    // this one.
                    this.PerformSave<T>(s);
                }
            }

            return result;
        }

        /// <summary>
        /// If we need to we will load from backup storage
        /// </summary>
        /// <param name="primaryInfo"></param>
        /// <param name="secondaryInfo"></param>
        /// <returns></returns>
        private bool ShouldLoadFromSecondaryStorage(CacheInfo primaryInfo, CacheInfo secondaryInfo)
        {
            // If there is no backup then there is obviously no data there
            if (secondaryInfo == null)
                return false;

            // If there is a backup and no primary then load the primary
            if (primaryInfo == null)
                return true;

            // If there is a secondary file that is more than 2 min more recent then load that data
            return (secondaryInfo.CreateDate.Subtract(primaryInfo.CreateDate).TotalMinutes > 2);
        }

        /// <summary>
        /// Tries to load cache info from the secondary storage
        /// </summary>
        /// <param name="cacheKey"></param>
        /// <returns></returns>
        private CacheInfo LoadSecondaryInfo(string cacheKey)
        {
            CacheInfo result;

            if (IsSecondaryStorageAttached == false)
                return null;

            result = Storage.GetCacheInfo(cacheKey);

            // Only an existing, unexpired secondary entry is returned; every other case returns
            // null, and then the primary entry is used.
            if (result == null)
                return null;

            if (result.IsExpired(DateTime.Now))
                return null;

            return result;
        }


        /// <summary>
        /// Delete all objects from the cache
        /// </summary>
        public virtual void ClearAll()
        {
            List<CacheInfo> info;
            int i;

            // Setup if necessary
            PerformSetup();

            // The secondary is cleared in full first. The per-key deletes below then also reach
            // the secondary, but find nothing left to remove there.
            if (IsSecondaryStorageAttached)
                Storage.ClearAll();

            info = CacheInfoDictionaryToList();
            // The loops work on a snapshot copy, so a Delete that removes a key from the
            // dictionary cannot break the iteration.
            for (i = info.Count - 1; i >= 0; i--)
            {
                Delete(info[i].CacheKey);
            }

            // Clear the in memory cache
            NewList();

            // Save the empty list
            PerformSaveList(true);

        }

        /// <summary>
        /// Deletes all objects from the cache of a certain type
        /// </summary>
        /// <param name="objectType"></param>
        public virtual void ClearByObjectType(string objectType)
        {
            CacheInfo info;
            List<CacheInfo> list;
            int i;

            // Setup if necessary
            PerformSetup();

            list = CacheInfoDictionaryToList();
            for (i = list.Count - 1; i >= 0; i--)
            {
                info = list[i];
                if (info.ObjectType == objectType)
                {
                    Delete(info.CacheKey);
                }
            }
        }

        /// <summary>
        /// Deletes all objects from the cache based on a wildcard pattern (*, ?)
        /// </summary>
        /// <param name="wildcardPattern"></param>
        public virtual void ClearByWildCard(string wildcardPattern)
        {
            ClearByRegex(WildcardToRegex(wildcardPattern));
        }

        /// <summary>
        /// Deletes all objects from the cache based on a regular expression
        /// </summary>
        /// <param name="regularExpression"></param>
        public virtual void ClearByRegex(Regex regularExpression)
        {
            CacheInfo info;
            List<CacheInfo> list;
            int i;

            // Setup if necessary
            PerformSetup();

            list = CacheInfoDictionaryToList();

            for (i = list.Count - 1; i >= 0; i--)
            {
                info = list[i];

                // The match is tested against the cache key only.
                if (regularExpression.IsMatch(info.CacheKey))
                {
                    Delete(info.CacheKey);
                }
            }
        }
        
        /// <summary>
        /// Deletes all objects from the cache based on a class name
        /// </summary>
        /// <param name="className"></param>
        public virtual void ClearByClass(string className)
        {
            CacheInfo info;
            int i;

            // Setup if necessary
            PerformSetup();

            List<CacheInfo> CacheInfoToList = CacheInfoDictionaryToList();

            for (i = CacheInfoToList.Count - 1; i >= 0; i--)
            {
                info = CacheInfoToList[i];

                if (info.ClassName == className)
                {
                    Delete(info.CacheKey);
                }
            }
        }

        
        /// <summary>
        /// Deletes all objects from the cache based on a dependency
        /// </summary>
        /// <param name="dependency"></param>
        public virtual void ClearByDependency(string dependency)
        {
            CacheInfo info;
            int i;

            // Setup if necessary
            PerformSetup();

            var list = CacheInfoDictionaryToList();

            // No snapshot works since deleting will remove items from the list while in my foreach loop
            for (i = list.Count - 1; i >= 0; i--)
            {
                info = list[i];

                // If the dependency matches then delete the object
                if (info.Dependencies.Contains(dependency))
                {
                    Delete(info.CacheKey);
                }

            }
        }
        
        /// <summary>
        /// Deserializes the string in a  to an object
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public T Deserialize<T>(byte[] bytes) where T : class, new()
        {
            T result;

            try
            {
                // Decryption runs before decompression, the reverse of Serialize, which compresses
                // first and then encrypts.
                if (_compress)
                {
                    if (_encrypt)
                    {
                        result = this.BaseDeserializer<T>(_compression.DecompressBytes(_encryptor.DecryptBytes(bytes, _encryptionKey)));
                    }
                    else
                    {
                        result = this.BaseDeserializer<T>(_compression.DecompressBytes(bytes));
                    }
                }
                else
                {
                    if (_encrypt)
                    {
                        result = this.BaseDeserializer<T>(_encryptor.DecryptBytes(bytes, _encryptionKey));
                    }
                    else
                    {
                        result = this.BaseDeserializer<T>(bytes);
                    }
                }

            }
            catch (Exception)
            {
                // Any failure while decrypting, decompressing or deserializing is returned as null
                // instead of being thrown.
                result = default(T);
            }

            return result;
        }

        /// <summary>
        /// Deserializer that can be easily called from a subclass
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private T BaseDeserializer<T>(byte[] bytes) where T : class, new()
        {
            return _customSerializer.Deserialize<T>(bytes);
        }

        /// <summary>
        /// Serializes an object to a string
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string SerializeToString<T>(T obj) where T : class, new()
        {
            // The bytes are Base64 encoded, so the result can be stored wherever only text is
            // allowed. The string is about 4/3 the size of the bytes.
            return Convert.ToBase64String(this.Serialize<T>(obj));
        }

        /// <summary>
        /// Deserialize an object from a string
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public T DeserializeFromString<T>(string value) where T : class, new()
        {
            return this.Deserialize<T>(Convert.FromBase64String(value));
        }

        /// <summary>
        /// Serializes an object to a byte array
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public byte[] Serialize<T>(T obj) where T : class, new()
        {
            if (_compress)
            {
                if (_encrypt)
                {
                    // Compression happens before encryption, because encrypted output no longer
                    // contains the patterns that compression relies on.
                    return _encryptor.EncryptBytes(_compression.CompressBytes(this.BaseSerialization<T>(obj)), _encryptionKey);
                }
                else
                {
                    return _compression.CompressBytes(this.BaseSerialization<T>(obj));
                }
            }
            else
            {
                if (_encrypt)
                {
                    return _encryptor.EncryptBytes(this.BaseSerialization<T>(obj), _encryptionKey);
                }
                else
                {
                    return this.BaseSerialization<T>(obj);
                }
            }
        }

        /// <summary>
        /// Base Serializer function so we can call the serializer from a subclass
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        private byte[] BaseSerialization<T>(T obj) where T : class, new()
        {
            return _customSerializer.Serialize<T>(obj);
        }



        /// <summary>
        /// Returns the cache info object from the info list, or null if not available
        /// </summary>
        /// <param name="cacheKey"></param>
        /// <returns></returns>
        protected CacheInfo GetCacheInfo(string cacheKey)
        {
            lock (_lockObject)
            {
                // A missing key returns null rather than throwing.
                if (CacheInfoList.ContainsKey(cacheKey))
                {
                    return CacheInfoList[cacheKey];
                }
            }

            return null;

        }


        /// <summary>
        /// Sets the cache info list to a new list
        /// </summary>
        protected void NewList()
        {
            lock (_lockObject)
            {
                CacheInfoList = new Dictionary<string, CacheInfo>();
                // Clearing the dictionary also resets the byte total, so the two always stay
                // consistent.
                CacheSize = 0;
            }
        }

        /// <summary>
        /// Adds an object to the list in  memory
        /// </summary>
        /// <param name="info"></param>
        protected void AddToList(CacheInfo info)
        {
            lock (_lockObject)
            {
                // An existing key is overwritten, so a key is never stored twice.
                if (CacheInfoList.ContainsKey(info.CacheKey))
                {
                    CacheInfoList[info.CacheKey] = info;
                }
                else
                {
                    CacheInfoList.Add(info.CacheKey, info);
                }

            }
        }

        /// <summary>
        /// Removes an object from the list in memory
        /// </summary>
        /// <param name="cacheKey"></param>
        protected void RemoveFromList(string cacheKey)
        {
            lock (_lockObject)
            {
                if (CacheInfoList.ContainsKey(cacheKey))
                {
                    CacheInfoList.Remove(cacheKey);
                }
            }
        }

        /// <summary>
        /// Updates the times used and the last time the object was used.
        /// </summary>
        /// <param name="info"></param>
        protected void UpdateStatistics(CacheInfo info)
        {
            // The secondary may not hold the key, so null is accepted here and simply ignored.
            if (info == null) return;

            info.LastUsed = DateTime.Now;
            info.TimesUsed += 1;

            // Statistics are written in the non-forced mode, so frequent reads do not turn every
            // Load into a disk write.
            PerformSaveList(false);

            if (IsSecondaryStorageAttached)
                Storage.UpdateStatistics(Storage.GetCacheInfo(info.CacheKey));
        }




        /// <summary>
        /// Saves an item to disk
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="value"></param>
        /// <param name="expiration"></param>
        /// <param name="expirationDate"></param>
        /// <param name="expirationMinutes"></param>
        /// <param name="dependencies"></param>
        public void Save<T>(string cacheKey, T value, ExpirationType expiration, DateTime expirationDate, int expirationMinutes, List<string> dependencies) where T : class, new()
        {
            CacheInfo info;
            CacheParms<T> s;

            // Check the license once
            if (_checkedLicense == false)
            {
                CheckLicense();
                _checkedLicense = true;
            }

            // Setup if necessary
            PerformSetup();

            // If value is null or defulat value remove it
            if (value == null || value.Equals(default(T)))
            {
                Delete(cacheKey);
                return;
            }

            // A scavenge runs before the new item is added, so it cannot remove the item being
            // saved because of the limits.
            SynchronousScavenge();

            // Create the initial cache info
            info = new CacheInfo();
            info.CacheKey = cacheKey;
            info.Expiration = expiration;
            info.ExpirationDate = expirationDate;
            info.ExpirationMinutes = expirationMinutes;
            // A null dependency list is replaced by an empty one, so ClearByDependency can call
            // Contains without a null check.
            info.Dependencies = dependencies ?? new List<string>();
            // The assembly qualified name is stored here. ClearByObjectType compares this text
            // exactly, so callers have to pass the same form.
            info.ObjectType = typeof(T).AssemblyQualifiedName;
            
            // Generate the save parameters
            s = new CacheParms<T>
            {
                Info = info,
                ObjectValue = value
            };

            // Save to disk
            lock (_lockObject)
            {
                // The save runs under the lock, because scavenging and deletes can change the list
                // at the same time.
                this.PerformSave<T>(s);
            }

            // Save to backup if attached
            if (IsSecondaryStorageAttached)
                Storage.Save<T>(cacheKey, value, expiration, expirationDate, expirationMinutes, dependencies);
        }

        /// <summary>
        /// Validates the license
        /// </summary>
        private void CheckLicense()
        {
            KellermanSoftware.Licensing.SilverlightLicensing licensing;

            // No check is needed before this date
            if (DateTime.Now < _skipLicenseCheckUntil)
            {
                // Before the skip date, the license check is marked as passed without contacting
                // the licensing component.
                _checkedLicense = true;
                return;
            }

            // Check once per session
            if (_checkedLicense)
                return;

            licensing = new KellermanSoftware.Licensing.SilverlightLicensing();

            if (licensing.CheckLicense(
                CacheInfo.Ⴀ(typeof(KellermanSoftware.Caching.CacheProviders.MemoryCache), 551943488, 8),
                CacheInfo.Ⴀ(typeof(System.Runtime.CompilerServices.SuppressIldasmAttribute), 551943517, 5),
                UserName, LicenseKey))
            {
                _checkedLicense = true;
            }
            else
            {
                // A failed check throws, so the Load or Save that triggered it does not complete.
                throw new Exception(licensing.AdditionalInfo);
            }

        }

        /// <summary>
        /// Does validation on a data load to prevent errors in the future
        /// </summary>
        /// <param name="info"></param>
        private void ValidateLoad(CacheInfo info)
        {
            if (info == null)
                return;

            if (info.BytesUsed == 0)
                throw new Exception(string.Format(CacheInfo.Ⴀ(typeof(KellermanSoftware.Caching.CacheProviders.IsolatedStorageProvider), 551943531, 4), 
                    CacheInfo.Ⴀ(typeof(KellermanSoftware.Licensing.SilverlightLicensing), 551943311, 0), 
                    GetType().Name));

            if (info.CacheGuid == null)
                throw new Exception(string.Format(CacheInfo.Ⴀ(typeof(KellermanSoftware.Caching.CacheProviders.IsolatedStorageProvider), 551943385, 2), 
                    CacheInfo.Ⴀ(typeof(CacheParms<>), 551943311, 0), 
                    GetType().Name));

            if (info.CacheKey == null)
                throw new Exception(string.Format(CacheInfo.Ⴀ(typeof(StorageProvider), 551943419, 5), 
                    CacheInfo.Ⴀ(typeof(KellermanSoftware.Licensing.SilverlightLicensing), 551943311, 0), 
                    GetType().Name));

            if (info.CreateDate == DateTime.MinValue)
                throw new Exception(string.Format(CacheInfo.Ⴀ(typeof(StorageProvider), 551944029, 8), 
                    CacheInfo.Ⴀ(typeof(KellermanSoftware.Licensing.SilverlightLicensing), 551943308, 3), 
                    GetType().Name));

            if (info.LastUsed == DateTime.MinValue)
                throw new Exception(string.Format(CacheInfo.Ⴀ(typeof(KellermanSoftware.Caching.CacheProviders.IsolatedStorageProvider), 551943830, 0), 
                    CacheInfo.Ⴀ(typeof(KellermanSoftware.Caching.CacheProviders.IsolatedStorageProvider), 551943310, 1), 
                    GetType().Name));

            if (!info.Expiration.HasValue)
                throw new Exception(string.Format(CacheInfo.Ⴀ(typeof(KellermanSoftware.Caching.CacheProviders.CacheMapping), 551943882, 6), 
                    CacheInfo.Ⴀ(typeof(ScavengingType), 551943309, 2), 
                    GetType().Name));

            if (!info.ExpirationDate.HasValue)
                throw new Exception(string.Format(CacheInfo.Ⴀ(typeof(System.Runtime.CompilerServices.SuppressIldasmAttribute), 551943911, 2), 
                    CacheInfo.Ⴀ(typeof(KellermanSoftware.Caching.CacheProviders.IsolatedStorageProvider), 551943308, 3), 
                    GetType().Name));

            if (!info.ExpirationMinutes.HasValue)
                throw new Exception(string.Format(CacheInfo.Ⴀ(typeof(KellermanSoftware.Caching.CacheProviders.IsolatedStorageProvider), 551943704, 5), 
                    CacheInfo.Ⴀ(typeof(StorageProvider), 551943308, 3), 
                    GetType().Name));

            if (info.ObjectType == null)
                throw new Exception(string.Format(CacheInfo.Ⴀ(typeof(KellermanSoftware.Caching.CacheProviders.NinjaDbProCacheProvider), 551943754, 2), 
                    CacheInfo.Ⴀ(typeof(KellermanSoftware.Caching.CacheProviders.CacheInfoListRecord), 551943311, 0), 
                    GetType().Name));
        }

        /// <summary>
        /// Does required checking and loading
        /// </summary>
        protected void PerformSetup()
        {
            if (_setupNeeded == false)
                return;

            // The flag is cleared before the cascade and before Setup, so any call that comes back
            // into PerformSetup during setup returns at once.
            _setupNeeded = false;

            // Cascade
            if (IsSecondaryStorageAttached)
                Storage.PerformSetup();

            // Setup the storage type
            Setup();

            // Load the list in memory
            PerformLoadList();
        }

        /// <summary>
        /// Perform the delete operation
        /// </summary>
        /// <param name="cacheKey"></param>
        private void PerformDelete(string cacheKey)
        {
            CacheInfo info;

            // Get the info from memory
            info = GetCacheInfo(cacheKey);

            // If nothing do nothing
            if (info == null)
                return;

            // Delete the stored object
            DeleteCacheObject(info.CacheGuid);

            // Remove from memory
            RemoveFromList(info.CacheKey);

            // Update the number of bytes
            SubtractFromTotalBytes(info.BytesUsed);

            // Save the metadata
            PerformSaveList(false);
        }

        /// <summary>
        /// Loads the list from disk if necesary
        /// </summary>
        private void PerformLoadList()
        {
            Dictionary<string, CacheInfo> result;

            // Load from secondary if available
            if (IsSecondaryStorageAttached)
            {
                // The secondary storage refreshes its own list first, whether or not this provider
                // reloads below.
                Storage.PerformLoadList();
            }

            // PerformLoadList is called too often; after the first load only reload 
            // when more than 2 seconds have passed and the cache has changed
            if (_lastLoad != DateTime.MinValue 
                && (_lastLoad.AddSeconds(2) >= DateTime.Now || IsCacheChanged() == false))
            {
                return;
            }

            // The time is stamped before LoadList runs, so calls that arrive during a slow load
            // are throttled as well.
            _lastLoad = DateTime.Now;

            lock (_lockObject)
            {
                result = LoadList();
            }

            // The whole dictionary is replaced rather than merged, so CacheSize has to be rebuilt
            // from the new entries.
            CacheInfoList = result;
            CalculateTheSize();
        }

        /// <summary>
        /// Recalcuates the size of the entire cache
        /// </summary>
        private void CalculateTheSize()
        {
            lock (_lockObject)
            {
                // The total is rebuilt from scratch instead of being adjusted, because LoadList
                // has replaced the whole dictionary.
                CacheSize = 0;

                foreach (KeyValuePair<string, CacheInfo> info in CacheInfoList)
                {
                    AddToTotalBytes(info.Value.BytesUsed);
                }
            }
        }

        private void PerformCleanup()
        {
            // Cleanup the assigned storage type
            Cleanup();
        }

        /// <summary>
        /// Add to the total number of bytes
        /// </summary>
        /// <param name="bytes"></param>
        private void AddToTotalBytes(long bytes)
        {
            // These methods do not take the lock themselves. CalculateTheSize and the Delete and
            // Save paths call them while holding _lockObject.
            _totalBytes += bytes;
        }

        /// <summary>
        /// Subtract from the total number of bytes
        /// </summary>
        /// <param name="bytes"></param>
        private void SubtractFromTotalBytes(long bytes)
        {
            _totalBytes -= bytes;
        }
        
        /// <summary>
        /// Load the object from disk
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="info"></param>
        /// <returns></returns>
        private T PerformLoad<T>(CacheInfo info) where T : class,new()
        {
            T result;
           
            // Load the object from disk
            lock (_lockObject)
            {
                result = this.LoadCacheObject<T>(info.CacheGuid);
            }

            // Something was wrong with the file or conversion
            if (result == null || result.Equals(default(T)))
            {
                RemoveFromList(info.CacheKey);
            }

            return result;
        }

        /// <summary>
        /// Do the save
        /// </summary>
        /// <param name="cacheParms"></param>
        private void PerformSave<T>(CacheParms<T> cacheParms) where T:class,new()
        {
            // The list is refreshed before the old copy is looked up. Otherwise a stale list could
            // miss an existing entry, and its bytes would be counted twice.
            PerformLoadList();

            // Remove any previous copy
            PerformDelete(cacheParms.Info.CacheKey);

            // The storage reports how many bytes it wrote. That number feeds CacheSize and is the
            // value that the MaxMegabytes check compares.
            cacheParms.Info.BytesUsed = this.SaveCacheObject<T>(cacheParms.Info.CacheGuid, cacheParms.Info, cacheParms.ObjectValue);

            // Add to the list and to the total size
            AddToList(cacheParms.Info);
            AddToTotalBytes(cacheParms.Info.BytesUsed);

            // Save the metadata
            PerformSaveList(false);

        }

        /// <summary>
        /// Save the cache info to disk
        /// </summary>
        private void PerformSaveList(bool force)
        {
            // A non-forced save is skipped when the last save was less than 5 seconds ago. The
            // very first non-forced save still writes, because it only stamps the time and then
            // falls through. Saves at 0s, 3s and 6s write at 0s and 6s only.
            if (force == false)
            {
                // Don't write too often since each write is a disk IO.  Save only every 5 seconds.
                // If the app catastrophically closes then data is lost.

                if (_lastSave == DateTime.MinValue)
                {
                    _lastSave = DateTime.Now;
                }
                else if (DateTime.Now.Subtract(_lastSave).TotalSeconds < 5)
                {
                    return;
                }
            }

            // Forced saves also reset the timer, so a forced save is followed by at least 5
            // seconds without a non-forced write.
            _lastSave = DateTime.Now;

            // Lock again so we serialize the tables before calling save--the list can't change
            lock (_lockObject)
            {
                // The list is passed while the lock is held, so no other thread can add or remove
                // entries while the storage writes it.
                SaveList(CacheInfoList);
            }
        }

        /// <summary>
        /// Any items that are expired normally take priority over the LRU or SE scavaging
        /// </summary>
        /// <param name="cacheList"></param>
        /// <returns></returns>
        private bool NormalExpiration(IList<CacheInfo> cacheList)
        {
            CacheInfo info;
            bool modified = false;
            int i;

            // The loop runs backwards because entries are removed from the list inside it.
            for (i = cacheList.Count - 1; i >= 0; i--)
            {
                info = cacheList[i];
                // An entry removed here is also removed from the working list, so
                // DeleteItemsWhileOverTheLimit does not count it again.
                if (info.IsExpired(DateTime.Now))
                {
                    Delete(info.CacheKey);
                    cacheList.Remove(info);
                    modified = true;
                }
            }

            return modified;
        }


        /// <summary>
        ///Loop as many times as necessary 
        ///or until we are below the set number of items and bytes in cache
        /// </summary>
        /// <param name="cacheList"></param>
        /// <returns></returns>
        private bool DeleteItemsWhileOverTheLimit(IList<CacheInfo> cacheList)
        {
            CacheInfo info;
            bool modified = false;
            int i;

            for (i = cacheList.Count - 1; i >= 0; i--)
            {
                info = cacheList[i];
                // The list is sorted by the scavenging priority, and entries are removed from its
                // end until both limits are met. With MaxCacheItems 100 and 103 entries, the last
                // 3 in sort order are deleted, provided the size is already within MaxMegabytes.
                // Because CacheSize shrinks with every Delete, the megabyte test is checked again
                // on each pass.
                if (cacheList.Count <= MaxCacheItems && Util.ConvertBytesToMegabytes(CacheSize) <= MaxMegabytes)
                    break;

                // Each Delete also removes the key from the secondary storage.
                Delete(info.CacheKey);
                // The entry is removed from the working list so that the count compared on the
                // next pass reflects the deletion.
                cacheList.Remove(info);
                modified = true;

            }

            return modified;
        }

        /// <summary>
        /// Scavenges when no scavenge has run yet or the scavenging interval has passed
        /// </summary>
        private void SynchronousScavenge()
        {
            // A scavenge runs on the first call, and after that only once more than the scavenging
            // interval has passed since the last one. With an interval of 60000, a Load 30 seconds
            // after the last scavenge does not scavenge, while one 61 seconds after it does. The
            // timestamp is set before Scavenge runs, so a Delete made during the scavenge cannot
            // start another one.
            if (_lastScavenge == DateTime.MinValue 
                || DateTime.Now.Subtract(_lastScavenge).TotalMilliseconds > _scavengingIntervalMilliseconds)
            {
                _lastScavenge = DateTime.Now;
                Scavenge();
            }
        }

        /// <summary>
        /// Gets all the values from the CacheInfoList dictionary into a list
        /// </summary>
        /// <returns></returns>
        private List<CacheInfo> CacheInfoDictionaryToList()
        {
            lock (_lockObject)
            {
                return CacheInfoList.Keys.Select(key => CacheInfoList[key]).ToList();
            }
        }

        /// <summary>
        /// Returns a regular expression based on a wildcard search string
        /// </summary>
        /// <param name="wildcard"></param>
        /// <returns></returns>
        private Regex WildcardToRegex(string wildcard)
        {
            int i = 0;
            StringBuilder b;
            char c;

            b = new StringBuilder(wildcard.Length + 8);
            b.Append(CacheInfo.Ⴀ(typeof(StorageProvider), 551943787, 7));
            
            while (i < wildcard.Length)
            {
                c = wildcard[i];

                switch (c)
                {
                    case '*':
                        b.Append(CacheInfo.Ⴀ(typeof(StorageProvider), 551943782, 6));
                        break;
                    case '?':
                        b.Append(CacheInfo.Ⴀ(typeof(System.Runtime.CompilerServices.SuppressIldasmAttribute), 551943789, 8));
                        break;
                    // A backslash makes the next character literal, so "\*" matches a real
                    // asterisk. A backslash at the very end has nothing to escape and is dropped.
                    case '\\':
                        // The next character is taken literally
                        if (i < wildcard.Length - 1)
                        {
                            i += 1;
                            b.Append(Regex.Escape(wildcard[i].ToString()));
                        }
                        break;
                    default:
                        // Every other character is escaped, so characters such as "." or "+" in a
                        // key pattern match only themselves.
                        b.Append(Regex.Escape(c.ToString()));
                        break;
                }

                i += 1;
            }

            b.Append(CacheInfo.Ⴀ(typeof(StorageProvider), 551943801, 0));
            // Matching ignores case, so "User*" also clears keys that start with "user".
            return new Regex(b.ToString(), RegexOptions.IgnoreCase);
        }

        #region IDisposable Members

        /// <summary>
        /// Performs object cleanup
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Performs object cleanup
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // A second Dispose call does nothing, so the list is not saved twice and cleanup does
            // not run twice.
            if (_disposing)
                return;

            _disposing = true;

            if (disposing)
                GC.SuppressFinalize(this);

            // The list is saved before Cleanup, while the storage is still usable. This writes any
            // changes held back by the 5 second save window.
            PerformSaveList(true);

            // Cleanup the assigned storage type
            PerformCleanup();

            // Cascade
            if (IsSecondaryStorageAttached)
                Storage.Dispose();

        }

        #endregion
    }
}
