using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using KellermanSoftware.Licensing;
using KellermanSoftware.NinjaDatabasePro;
using KellermanSoftware.Serialization;

// ReSharper disable once CheckNamespace
namespace KellermanSoftware.Caching
{
    public abstract partial class StorageProvider : IDisposable, IStorageProvider
    {
        public string UserName;
        public string LicenseKey;
        public abstract void Setup();

        #region Public
        
        protected StorageProvider()
            : this(string.Empty, string.Empty)
        {

        }

        protected StorageProvider(string userName, string licenseKey)
        {
            UserName = string.Empty;
            LicenseKey = string.Empty;
            UserName = userName;
            LicenseKey = licenseKey;
            // The custom serializer is enabled by default for every provider.
            UseCustomSerializer = true;
            // This pattern splits an assembly-qualified type name into name, version, culture and
            // public key token.
            _assemblyRegex = new Regex(@"((.*),\sVersion=(.*?),\sCulture=(.*?),\sPublicKeyToken=(.*?))$");
        }

        #region Implementation of ICacheProvider

        /// <summary>
        /// Thread safe way to access information about items in the cache. Use this
        /// property instead of using the private variable which may not be synchronized.
        /// </summary>
        protected internal Dictionary<string, CacheInfo> CacheInfoList
        {
            get
            {
                // Only the reference is read under the lock. Callers that enumerate or modify the
                // dictionary must lock _locker themselves.
                lock (_locker) return _cacheInfoList; 
            }
            set { lock (_locker) _cacheInfoList = value; }
        }

        /// <summary>
        /// Is there a secondary data store. Can be set by the Storage property
        /// </summary>
        protected bool IsSecondaryStorageAttached
        {
            get
            {
                return Storage != null;
            }
        }

        /// <summary>
        /// Indicates whether the custom serializer is used to serialize the value
        /// </summary>
        public bool UseCustomSerializer { get; set; }

        /// <summary>
        /// You can store a second provider of the same type as a composite. This allows
        /// for interesting scenarios like caching into RAM, and only serializing to disk.
        /// This can used for synchronization or load balancing.
        /// </summary>
        public StorageProvider Storage
        {
            get
            {
                lock (_locker) return _secondaryStorage;
            }
            set
            {
                lock (_locker)
                {
                    if (value != null)
                    {
                        // A secondary storage without its own user name inherits this provider's
                        // license credentials, but only when this provider has a license key.
                        if (string.IsNullOrEmpty(value.UserName) && !string.IsNullOrEmpty(LicenseKey))
                        {
                            value.UserName = UserName;
                            value.LicenseKey = LicenseKey;
                        }
                    }

                    // The secondary does not inherit settings already made here. Only property
                    // changes made after it is attached are forwarded.
                    _secondaryStorage = value as StorageProvider;
                }
            }
        }

        /// <summary>
        /// Return a count of the total number of items in the cache
        /// </summary>
        public long CacheCount
        {
            get
            {
                // The count may trigger a reload from storage if the list is stale. It counts
                // entries that have expired but have not yet been scavenged.
                PerformLoadList();
                return CacheInfoList.Count;
            }
        }

        /// <summary>
        /// Returns the total size of the cache
        /// </summary>
        public long CacheSize
        {
            get { lock (_locker) return _totalBytes; }
            private set { lock (_locker) _totalBytes = value; }
        }

        /// <summary>
        /// The scavenging priority
        /// </summary>
        public ScavengingType ScavengingPriority
        {
            get { lock (_locker) return _scavengingPriority; }
            set
            {
                lock (_locker)
                {
                    _scavengingPriority = value;
                    // Each setter forwards the new value to the secondary storage so both tiers
                    // keep the same policy. A chain of secondaries is updated recursively.
                    if (IsSecondaryStorageAttached) Storage.ScavengingPriority = value;
                }
            }
        }

        /// <summary>
        /// The maximum number of cache items. This is only a suggestion. If cache items are recently used before they expire,
        /// the number that you are using may actually be higher than the setting.
        /// </summary>
        public int MaxCacheItems
        {
            get { lock (_locker) return _maxCacheItems; }
            set { lock (_locker) _maxCacheItems = value; }
        }

        /// <summary>
        /// The maximum allowed size of the cache in megabytes. This is only a suggestion. If cache items are recently used before they expire,
        /// the size of your cache may actually be higher than the setting.
        /// </summary>
        public int MaxMegabytes
        {
            get { lock (_locker) return _maxMegabytes; }
            set { lock (_locker) _maxMegabytes = value; }
        }

        /// <summary>
        /// The default expiration type for all cached items
        /// </summary>
        public ExpirationType DefaultExpirationType
        {
            get { lock (_locker) return _defaultExpirationType; }
            set
            {
                lock (_locker)
                {
                    _defaultExpirationType = value;
                    if (IsSecondaryStorageAttached) Storage.DefaultExpirationType = value;
                }
            }
        }

        /// <summary>
        /// The default number of minutes before items are scavenged from the cache if the system
        /// needs more room or they have been expired for a number of minutes
        ///</summary>
        public int DefaultExpirationMinutes
        {
            get { lock (_locker) return _defaultExpirationMinutes; }

            set
            {
                lock (_locker)
                {
                    _defaultExpirationMinutes = value;
                    if (IsSecondaryStorageAttached) Storage.DefaultExpirationMinutes = value;
                }
            }
        }

        /// <summary>
        /// Every time an item is requested, the system checks to see if it is time to scavenge the cache.
        /// This value sets the number of milliseconds between each scavenge when an item is requested.
        /// </summary>
        public int ScavengingIntervalMilliseconds
        {
            get { lock (_locker) return _scavengingIntervalMilliseconds; }
            set
            {
                lock (_locker)
                {
                    _scavengingIntervalMilliseconds = value;
                    if (IsSecondaryStorageAttached) Storage.ScavengingIntervalMilliseconds = value;
                }
            }
        }

        /// <summary>
        /// Compress each cached item. Disable this setting if the time to compress/decompress becomes 
        /// a performance issue
        /// </summary>
        public bool Compress
        {
            get { lock (_locker) return _compress; }
            set
            {
                lock (_locker)
                {
                    _compress = value;
                    if (IsSecondaryStorageAttached) Storage.Compress = value;
                }
            }
        }

        /// <summary>
        /// Encrypt the serialized value in the cache
        /// </summary>
        public bool Encrypt
        {
            get { lock (_locker) return _encrypt; }
            set
            {
                lock (_locker)
                {
                    _encrypt = value;
                    if (IsSecondaryStorageAttached) Storage.Encrypt = value;
                }
            }
        }

        /// <summary>
        /// Encryption key for cached values. Must be 8 characters long
        /// </summary>
        public string EncryptionKey
        {
            get { lock (_locker) return _encryptionKey; }
            set
            {
                lock (_locker)
                {
                    _encryptionKey = value;
                    if (IsSecondaryStorageAttached) Storage.EncryptionKey = value;
                }
            }
        }

        /// <summary>
        /// Cache the objects with the default Expiration type, no matter
        /// which expiration is set on the object
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="cacheKey">Unique string key to cache the object with</param>
        /// <param name="value">Object to place in the cache</param>
        public void Save<T>(string cacheKey, T value) where T : class, new()
        {
            Save(cacheKey, value, DefaultExpirationType, DateTime.MaxValue, DefaultExpirationMinutes, new List<string>());
        }

        /// <summary>
        /// Cache the objects with a depdendency
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="cacheKey">Unique string key to cache the object with</param>
        /// <param name="value">Object to place in the cache</param>
        /// <param name="dependencies">List of cache keys that this object depends on</param>
        public void Save<T>(string cacheKey, T value, List<string> dependencies) where T : class, new()
        {
            Save(cacheKey, value, DefaultExpirationType, DateTime.MaxValue, DefaultExpirationMinutes, dependencies);
        }

        /// <summary>
        /// Cache the objects with the Expiration type selected
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="cacheKey">Unique string key to cache the object with</param>
        /// <param name="value">Object to place in the cache</param>
        /// <param name="expiration">Absolute or Sliding Expiration (Sliding is most often used)</param>
        public void Save<T>(string cacheKey, T value, ExpirationType expiration) where T : class, new()
        {
            Save(cacheKey, value, expiration, DateTime.MaxValue, DefaultExpirationMinutes, new List<string>());
        }

        /// <summary>
        /// Cache the objets with the Expiration type selected
        /// and a dependency list
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="cacheKey">Unique string key to cache the object with</param>
        /// <param name="value">Object to place in the cache</param>
        /// <param name="expiration">Absolute or Sliding Expiration (Sliding is most often used)</param>
        /// <param name="dependencies">List of cache keys that this object depends on</param>
        public void Save<T>(string cacheKey, T value, ExpirationType expiration, List<string> dependencies) where T : class, new()
        {
            Save(cacheKey, value, expiration, DateTime.MaxValue, DefaultExpirationMinutes, dependencies);
        }

        /// <summary>
        /// Cache the object with the Expiration minutes
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="cacheKey">Unique string key to cache the object with</param>
        /// <param name="value">Object to place in the cache</param>
        /// <param name="minutes">The number of minutes this object is considred to be active</param>
        public void Save<T>(string cacheKey, T value, int minutes) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Sliding, DateTime.MaxValue, minutes, new List<string>());
        }

        /// <summary>
        /// Cache the object with Expiration minutes and a dependency
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="cacheKey">Unique string key to cache the object with</param>
        /// <param name="value">Object to place in the cache</param>
        /// <param name="minutes">The number of minutes this object is considred to be active</param>
        /// <param name="dependencies">List of cache keys that this object depends on</param>
        public void Save<T>(string cacheKey, T value, int minutes, List<string> dependencies) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Sliding, DateTime.MaxValue, minutes, dependencies);
        }

        /// <summary>
        /// Cache the objects with a Absolute Expiration date
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="cacheKey">Unique string key to cache the object with</param>
        /// <param name="value">Object to place in the cache</param>
        /// <param name="expirationDate">The date and time to expire this item at</param>
        public void Save<T>(string cacheKey, T value, DateTime expirationDate) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Absolute, expirationDate, DefaultExpirationMinutes, new List<string>());
        }

        /// <summary>
        /// Cache the objects with a Absolute Expiration date and dependency list
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="cacheKey">Unique string key to cache the object with</param>
        /// <param name="value">Object to place in the cache</param>
        /// <param name="expirationDate">The date and time to expire this item at</param>
        /// <param name="dependencies">List of cache keys that this object depends on</param>
        public void Save<T>(string cacheKey, T value, DateTime expirationDate, List<string> dependencies) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Absolute, expirationDate, DefaultExpirationMinutes, dependencies);
        }

        /// <summary>
        /// Cache the objects with a Sliding Expiration date
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="cacheKey">Unique string key to cache the object with</param>
        /// <param name="value">Object to place in the cache</param>
        /// <param name="expirationDate">The timeframe when this object should stop being in the cache</param>
        /// <param name="expirationMinutes">If the object is not used in this many minutes, it is removed from the cache</param>
        public void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Sliding, expirationDate, expirationMinutes, new List<string>());
        }

        /// <summary>
        /// Cache the objects with a Sliding Expiration date and a dependency list
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="cacheKey">Unique string key to cache the object with</param>
        /// <param name="value">Object to place in the cache</param>
        /// <param name="expirationDate">The timeframe when this object should stop being in the cache</param>
        /// <param name="expirationMinutes">If the object is not used in this many minutes, it is removed from the cache</param>
        /// <param name="dependencies">List of cache keys that this object depends on</param>
        public void Save<T>(string cacheKey, T value, DateTime expirationDate, int expirationMinutes, List<string> dependencies) where T : class, new()
        {
            Save(cacheKey, value, ExpirationType.Sliding, expirationDate, expirationMinutes, dependencies);
        }


        /// <summary>
        /// Cache the objects
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="cacheKey">Unique string key to cache the object with</param>
        /// <param name="value">Object to place in the cache</param>
        /// <param name="expiration">Absolute or Sliding Expiration (Sliding is most often used)</param>
        /// <param name="expirationDate">The timeframe when this object should stop being in the cache</param>
        /// <param name="expirationMinutes">If the object is not used in this many minutes, it is removed from the cache</param>
        /// <param name = "dependencies" >List of cache keys that this object depends on</param >
        public void Save<T>(string cacheKey, T value, ExpirationType expiration, DateTime expirationDate,
            int expirationMinutes, List<string> dependencies) where T : class, new()
        {
            // The license is checked only on the first Save or Load of this instance.
            if (!_licenseChecked)
            {
                CheckLicense();
                _licenseChecked = true;
            }

            PerformSetup();

            // Saving null removes the key instead of storing an empty entry, in this tier and in
            // the secondary.
            if (value == null)
            {
                Delete(cacheKey);
                return;
            }

            // For a reference type, default(T) is null, so this comparison matches only when T's
            // Equals override treats the value as equal to null. When it does, the value is
            // treated like null and the key is removed.
            if (value.Equals(default(T)))
            {
                Delete(cacheKey);
                return;
            }

            // Expired and over-limit items may be removed before the new item is written, but only
            // when the scavenging interval has passed.
            SynchronousScavenge();

            CacheInfo info = new CacheInfo();
            info.CacheKey = cacheKey;
            info.Expiration = expiration;
            info.ExpirationDate = expirationDate;
            info.ExpirationMinutes = expirationMinutes;
            // A null dependency list is replaced with an empty one, so ClearByDependency can call
            // Contains without a null check.
            info.Dependencies = dependencies ?? new List<string>();
            info.ObjectType = typeof(T).FullName;
            FillAssemblyNameAndVersion(info, typeof(T));

            //Save to this primary storage
            CacheParms<T> cacheParms = new CacheParms<T> { Info = info, ObjectValue = value };

            // PerformSave takes the same lock again. Monitor locks are reentrant, so nesting on
            // the same thread does not deadlock.
            lock (_locker)
            {
                PerformSave(cacheParms);
            }

            //Save to the secondary storage
            if (IsSecondaryStorageAttached)
            {
                // The secondary receives the original arguments, including a dependencies value
                // that may be null. It applies its own empty-list substitution.
                Storage.Save(cacheKey, value, expiration, expirationDate, expirationMinutes, dependencies);
            }
        }

        /// <summary>
        /// Scan the cache and remove expired items. This method will be called
        /// automatically when you perform a save. It is recommended to call this
        /// method from backgroundworker or timer if cache is very large
        /// </summary>
        public void Scavenge()
        {
            PerformSetup();

            var temp = CacheInfoDictionaryToList();

            // Sorting puts the items most worth keeping at the front, which
            // DeleteItemsWhileOverTheLimit relies on when it trims from the end.
            temp.Sort(new CacheSort(ScavengingPriority));
            
            // Expired items are removed first. NormalExpiration also removes them from temp, so
            // the limit check counts only the survivors.
            bool changed = NormalExpiration(temp);

            changed |= DeleteItemsWhileOverTheLimit(temp);

            changed |= CustomScavenging();

            // Each Delete only writes the list when the 5-minute throttle allows, so a forced save
            // is made here once anything changed.
            if (changed)
            {
                PerformSaveList(true);
            }
        }


        /// <summary>
        /// Delete an item from the cache
        /// </summary>
        /// <param name="cacheKey">Unique string value for the item in cache</param>
        public void Delete(string cacheKey)
        {
            PerformSetup();

            lock (_locker)
            {
                PerformDelete(cacheKey);
            }

            if (IsSecondaryStorageAttached)
            {
                Storage.Delete(cacheKey);
            }
        }

        /// <summary>
        /// Get an item from the cache. If object does not exist in cache, null is returned.
        /// </summary>
        /// <typeparam name="T">Object type being returned</typeparam>
        /// <param name="cacheKey">Unique string key to get the object from</param>
        /// <returns>Returns a serialized object from the cache</returns>
        public T Load<T>(string cacheKey) where T : class, new()
        {
            if (!_licenseChecked)
            {
                CheckLicense();
                _licenseChecked = true;
            }

            T value = default(T);

            PerformSetup();
            PerformLoadList();

            SynchronousScavenge();

            object objCacheInfo = GetCacheInfo(cacheKey);

            if (objCacheInfo != null)
            {
                CacheInfo cacheInfo = (CacheInfo)objCacheInfo;
                ValidateLoad(cacheInfo);
                // An entry expired by the rules in CacheInfo is treated as absent, even though it
                // is still in the list until the next scavenge.
                if (cacheInfo.IsExpired(_assemblyVersions))
                {
                    objCacheInfo = null;
                }
            }

            CacheInfo secondaryInfo = LoadSecondaryInfo(cacheKey);
            // Secondary storage is read when the primary entry is missing or expired and the
            // secondary has a live entry, or when the secondary entry is more than two days newer.
            // In that case the value is copied back into this primary storage.
            if (ShouldLoadFromSecondaryStorage(objCacheInfo as CacheInfo, secondaryInfo))
            {
                value = LoadFromSecondaryStorage<T>(cacheKey, secondaryInfo);
            }
            else if (objCacheInfo != null)
            {
                // PerformLoad removes the key from the list when the loaded value compares equal
                // to default(T). Statistics are updated only for a usable value.
                value = PerformLoad<T>(objCacheInfo as CacheInfo);
                if (value != null)
                {
                    if (!value.Equals(default(T)))
                    {
                        UpdateStatistics(objCacheInfo as CacheInfo);
                    }
                }
            }

            return value;
        }

        private T LoadFromSecondaryStorage<T>(string cacheKey, CacheInfo secondaryInfo) where T : class, new()
        {
            CacheParms<T> cacheParms = null;
            T value = Storage.Load<T>(cacheKey);

            if (value != null)
            {
                if (!value.Equals(default(T)))
                {
                    lock (_locker)
                    {
                        cacheParms = new CacheParms<T>();
                        // The secondary's metadata is cloned rather than shared, so usage
                        // statistics updated on this tier do not change the secondary's own
                        // CacheInfo object.
                        cacheParms.Info = secondaryInfo.Clone();
                        cacheParms.ObjectValue = value;
                        PerformSave(cacheParms);
                    }
                }
            }

            return value;
        }

        private bool ShouldLoadFromSecondaryStorage(CacheInfo primaryInfo, CacheInfo secondaryInfo)
        {
            if (secondaryInfo == null)
            {
                return false;
            }
            if (primaryInfo == null)
            {
                return true;
            }

            // Secondary storage wins only when its entry was created more than two days after the
            // primary's. For example, a primary entry created on day 1 and a secondary one created
            // on day 4 give 3 days, so the secondary copy is used; a 1-day gap keeps the primary.
            TimeSpan ts = secondaryInfo.CreateDate - primaryInfo.CreateDate;
            return  ts.TotalDays > 2;
        }

        private CacheInfo LoadSecondaryInfo(string cacheKey)
        {
            if (!IsSecondaryStorageAttached)
            {
                return null;
            }

            var o = Storage.GetCacheInfo(cacheKey);
            if (!(o is CacheInfo))
            {
                return null;
            }
            else if (((CacheInfo) o).IsExpired(_assemblyVersions))
            {
                return null;
            }

            return (CacheInfo) o;
        }

        /// <summary>
        /// Clear all items from the cache
        /// </summary>
        public virtual void ClearAll()
        {
            PerformSetup();
            if (IsSecondaryStorageAttached)
            {
                // The secondary is cleared first. Each Delete below also forwards to the
                // secondary, where the keys are usually already gone.
                Storage.ClearAll();
            }

            // The key list is copied before deleting, because Delete changes the dictionary and it
            // must not be enumerated while that happens.
            var temp = CacheInfoDictionaryToList();
            var index = temp.Count - 1;

            while (index >= 0)
            {
                Delete(temp[index].CacheKey);
                index--;
            }

            lock (_locker)
            {
                // The list is reset even if some deletes failed to remove an entry, so CacheSize
                // restarts from zero.
                NewList();
            }

            PerformSaveList(true);
        }

        /// <summary>
        /// Clear items from the cache that match the object type
        /// </summary>
        /// <param name="objectType">The full name of the object type</param>
        public virtual void ClearByObjectType(string objectType)
        {
            PerformSetup();

            var temp = CacheInfoDictionaryToList();
            var index = temp.Count - 1;

            while (index >= 0)
            {
                var obj = temp[index];
                if (obj.ObjectType == objectType)
                {
                    Delete(obj.CacheKey);
                }

                index--;
            }
        }


        /// <summary>
        /// Clear items from the cache that match a wildcard pattern
        /// </summary>
        /// <param name="wildcardPattern">A wildcard such as (2008*)</param>
        public virtual void ClearByWildCard(string wildcardPattern)
        {
            // A pattern such as 2008* becomes \A2008.*\z, which matches the whole key without
            // regard to case.
            ClearByRegex(WildcardToRegex(wildcardPattern));
        }

        /// <summary>
        /// Clear items from the cache that match a regular expression pattern
        /// </summary>
        /// <param name="regularExpression">A regular expression</param>
        public virtual void ClearByRegex(Regex regularExpression)
        {
            PerformSetup();
            var temp = CacheInfoDictionaryToList();
            
            lock (_locker)
            {
                foreach (var key in _cacheInfoList.Keys)
                {
                    var info = _cacheInfoList[key];
                    temp.Add(info);
                }
            }

            var index = temp.Count - 1;

            while (index >= 0)
            {
                var item = temp[index];

                if (regularExpression.IsMatch(item.CacheKey))
                {
                    Delete(item.CacheKey);
                }

                index--;
            }
        }

        /// <summary>
        /// Clear items from the cache that match a specific class name
        /// </summary>
        /// <param name="className">The full class name to look for</param>
        public virtual void ClearByClass(string className)
        {
            PerformSetup();
            var temp = CacheInfoDictionaryToList();
            var index = temp.Count - 1;

            while (index >= 0)
            {
                var info = temp[index];
                
                if (info.ClassName == className)
                {
                    Delete(info.CacheKey);
                }

                index--;
            }
        }

        /// <summary>
        /// Clear items from the cache that match a specific dependency
        /// </summary>
        /// <param name="dependency">The dependency to look for</param>
        public virtual void ClearByDependency(string dependency)
        {
            PerformSetup();
            var temp = CacheInfoDictionaryToList();
            var index = temp.Count - 1;

            while (index >= 0)
            {
                var info = temp[index];
                // Only the direct dependents are removed. Items that depend on a removed item are
                // not cleared in turn.
                if (info.Dependencies.Contains(dependency))
                {
                    Delete(info.CacheKey);
                }

                index--;
            }
        }

        /// <summary>
        /// This method will turn raw serialized data into an object. It is up to you to make sure the data
        /// is the correct format
        /// </summary>
        /// <param name="bytes">The byte array that needs to be deserialized</param>
        /// <returns>The object or null if the bytes could not be deserialized. This does not raise an exception.</returns>
        public T Deserialize<T>(byte[] bytes) where T : class, new()
        {
            // Any failure while decrypting, decompressing or deserializing returns null instead of
            // throwing, so corrupt or mismatched bytes look like a missing value.
            try
            {
                // The steps run in the reverse order of Serialize: decrypt first, then decompress,
                // then deserialize. Changing the order on only one side makes stored data
                // unreadable.
                if (_compress && _encrypt)
                {
                    return BaseDeserializer<T>(_compression.DecompressBytes(_encryption.DecryptBytes(bytes, _encryptionKey)));
                }

                if (_compress)
                {
                    return BaseDeserializer<T>(_compression.DecompressBytes(bytes));
                }

                if (_encrypt)
                {
                    return BaseDeserializer<T>(_encryption.DecryptBytes(bytes, _encryptionKey));
                }

                return BaseDeserializer<T>(bytes);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        private T BaseDeserializer<T>(byte[] bytes) where T : class, new()
        {
            return _customSerializer.Deserialize<T>(bytes);
        }

        /// <summary>
        /// Serialize an object to a string
        /// </summary>
        /// <param name="obj">Object to serialize</param>
        /// <returns>Serialized data as string</returns>
        public string SerializeToString<T>(T obj) where T : class, new()
        {
            // Base64 lets the bytes, which may be compressed or encrypted, travel as text.
            return Convert.ToBase64String(Serialize(obj));
        }

        public T DeserializeFromString<T>(string value) where T:class, new()
        {
            return Deserialize<T>(Convert.FromBase64String(value));
        }


        /// <summary>
        /// Serialize the object to a byte array
        /// </summary>
        /// <typeparam name="T">Object type to serialize</typeparam>
        /// <param name="obj">Object to serialize</param>
        /// <returns>Serialized byte array</returns>
        public byte[] Serialize<T>(T obj) where T : class, new()
        {
            if (_compress && _encrypt)
            {
                // Data is compressed before it is encrypted. Once encrypted, the bytes cannot be
                // compressed, so this order is the one that saves space.
                return _encryption.EncryptBytes(_compression.CompressBytes(BaseSerialization(obj)), _encryptionKey);
            }
            
            if (_compress)
            {
                return _compression.CompressBytes(BaseSerialization(obj));
            }

            if (_encrypt)
            {
                return _encryption.EncryptBytes(BaseSerialization(obj), _encryptionKey);
            }
          
            return BaseSerialization(obj);
        }

        private byte[] BaseSerialization<T>(T obj) where T : class, new()
        {
            return _customSerializer.Serialize(obj);
        }

        /// <summary>
        /// Retrieves a cacheInfo object from the dictionary by key. If key does not exist, null is returned.
        /// </summary>
        /// <param name="cacheKey">Key given to the cached item</param>
        /// <returns>CacheInfo object</returns>
        protected CacheInfo GetCacheInfo(string cacheKey)
        {
            lock (_locker)
            {
                if (CacheInfoList.ContainsKey(cacheKey))
                {
                    // The entry returned is the shared instance, so changes to it, such as the
                    // usage statistics, change the list itself.
                    return CacheInfoList[cacheKey];
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a new cache information dictionary
        /// </summary>
        protected void NewList()
        {
            lock (_locker)
            {
                CacheInfoList = new Dictionary<string, CacheInfo>();
                CacheSize = 0;
            }
        }

        /// <summary>
        /// Add an object to the cache information dictionary if needed
        /// </summary>
        /// <param name="info">Object to add to dictionary</param>
        protected void AddToList(CacheInfo info)
        {
            lock (_locker)
            {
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
        /// Remove an object from the cache information dictionary if needed
        /// </summary>
        /// <param name="cacheKey">Unique string key</param>
        protected void RemoveFromList(string cacheKey)
        {
            lock (_locker)
            {
                if (CacheInfoList.ContainsKey(cacheKey))
                {
                    CacheInfoList.Remove(cacheKey);
                }
            }
        }

        /// <summary>
        /// Update the times an item has been used and when it was last used
        /// </summary>
        /// <param name="info">The CacheInfo item to use</param>
        protected void UpdateStatistics(CacheInfo info)
        {
            if (info == null) 
            {
                return;
            }
            
            // LastUsed and TimesUsed drive sliding expiration and the scavenging sort. The save is
            // throttled, so these counts may be lost if the process ends before Dispose.
            info.LastUsed = DateTime.Now;
            info.TimesUsed++;
            PerformSaveList(false);

            if (IsSecondaryStorageAttached)
            {
                // The secondary updates its own CacheInfo for the key. If it has no entry, the
                // null check at the top of the method ignores the call.
                Storage.UpdateStatistics(Storage.GetCacheInfo(info.CacheKey));
            }
        }

        private void CheckLicense()
        {
            // Before this date no license is checked, and the flag is set so later calls skip the
            // check.
            if (DateTime.Now < _licenseFreeUntil)
            {
                _licenseChecked = true;
                return;
            }

            if (_licenseChecked) return;

            var lic = new SilverlightLicensing();
            if (!lic.CheckLicense("KellermanSoftware.Windows-Phone-Caching", "KellermanSoftware~WC", UserName, LicenseKey))
            {
                // A failed license check throws from the first Save or Load. The flag stays false,
                // so the next call checks again.
                throw new Exception(lic.AdditionalInfo);
            }

            _licenseChecked = true;
        }

        /// <summary>
        /// Save the cache information and release the resources of this provider and its secondary storage
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Disposal happens once. A second call does nothing, including no second save or
            // cleanup of the secondary.
            if (_disposed) return;

            _disposed = true;

            if (disposing)
            {
                GC.SuppressFinalize(this);
            }

            // The list is force-saved before Cleanup, so any throttled changes are persisted while
            // storage is still open.
            PerformSaveList(true);
            PerformCleanup();

            if (IsSecondaryStorageAttached)
            {
                // This provider owns its secondary storage and disposes it too. The secondary must
                // not be shared with another provider that keeps using it.
                Storage.Dispose();
            }
        }
        #endregion


#endregion

        #region Protected
        
        protected abstract void Cleanup();

        protected void PerformSetup()
        {
            // Setup runs once per instance. The flag is cleared before Setup is called, so a
            // reentrant call from inside Setup or PerformLoadList returns immediately.
            if (!_needsSetup) { return; }

            _needsSetup = false;

            // The secondary is set up before this tier, so it is ready when PerformLoadList
            // reaches into it.
            if (IsSecondaryStorageAttached)
            {
                Storage.PerformSetup();
            }

            Setup();

            // The list is loaded right after Setup, so the first operation sees what is already in
            // storage.
            PerformLoadList();
        }

        private void PerformDelete(string cacheKey)
        {
            object cacheInfo = GetCacheInfo(cacheKey);
            
            if (cacheInfo != null)
            {
                // The stored object is removed by its GUID, while the list entry is removed by its
                // key. The bytes are subtracted so CacheSize stays consistent with the list.
                DeleteCacheObject((cacheInfo as CacheInfo).CacheGuid);
                RemoveFromList((cacheInfo as CacheInfo).CacheKey);

                SubtractFromTotalBytes(((CacheInfo)cacheInfo).BytesUsed);
                PerformSaveList(false);
            }
        }

        /// <summary>
        /// Load the cacheInfoList dictionary if it has changed
        /// </summary>
        private void PerformLoadList()
        {
            if (IsSecondaryStorageAttached)
            {
                Storage.PerformLoadList();
            }

            //Check to see if another instance of this class changed the cache
            bool changed = false;
            // The first call always loads. After that, storage is asked whether the list changed
            // only once the last load is more than 2 minutes old. A change made by another
            // instance within that window is not seen here.
            if (_lastLoad == DateTime.MinValue)
            {
                changed = true;
            }
            else if (_lastLoad.AddMinutes(2) < DateTime.Now)
            {
                if (IsCacheChanged())
                {
                    changed = true;
                }
            }

            //Only load if the class has changed
            if (!changed) return;

            _lastLoad = DateTime.Now;
            object temp;
            // LoadList is called under the lock, so a concrete provider does not read storage
            // while another thread is saving the list.
            lock (_locker) temp = LoadList();
            
            CacheInfoList = temp as Dictionary<string, CacheInfo>;
            
            // The size is always recomputed from the freshly loaded entries, never carried over
            // from the previous list.
            CalculateTheSize();
        }

        /// <summary>
        /// Total the bytes used by all items in the dictionary
        /// </summary>
        private void CalculateTheSize()
        {
            lock (_locker)
            {
                CacheSize = 0;
                foreach (KeyValuePair<string, CacheInfo> keyValuePair in CacheInfoList)
                {
                    AddToTotalBytes(keyValuePair.Value.BytesUsed);
                }
            }
        }

        /// <summary>
        /// Save the cacheInfoList dictionary
        /// </summary>
        private void PerformSaveList(bool force)
        {
            // Unforced saves are throttled to at most one every 5 minutes. For example, saves at
            // 10:00 and 10:03 write only once. Callers that must persist, such as Scavenge,
            // ClearAll and Dispose, pass true.
            if (!force && _lastSave != DateTime.MinValue)
            {
                // The comparison uses >=, so a save exactly 5 minutes after the last one is still
                // skipped.
                if (_lastSave.AddMinutes(5) >= DateTime.Now) return;
            }


            _lastSave = DateTime.Now;
            lock (_locker)
            {
                SaveList(CacheInfoList);
            }
        }

        private void PerformCleanup()
        {
            Cleanup();
        }


        private void AddToTotalBytes(long bytes)
        {
            // These helpers do no locking of their own. Callers in this file call them while
            // holding _locker.
            _totalBytes += bytes;
        }

        private void SubtractFromTotalBytes(long bytes)
        {
            _totalBytes -= bytes;
        }

        private T PerformLoad<T>(CacheInfo info) where T : class, new()
        {
            T value;
            lock (_locker)
            {
                value = LoadCacheObject<T>(info.CacheGuid);
            }

            // A value equal to default(T) means the stored object could not be used, so its
            // metadata entry is dropped. Note that the stored object and its bytes are not
            // released here.
            if (value != null)
            {
                if (value.Equals(default(T)))
                {
                    RemoveFromList(info.CacheKey);
                }
            }

            return value;
        }

        private void PerformSave<T>(CacheParms<T> cacheParms) where T : class, new()
        {
            lock (_locker)
            {
                PerformLoadList();
                // Any existing entry for the key is deleted first, so its bytes are subtracted
                // before the new size is added. This keeps CacheSize from counting a replaced
                // value twice.
                PerformDelete(cacheParms.Info.CacheKey);

                // The byte count reported by the concrete provider becomes the item's BytesUsed.
                // The same figure must be subtracted on delete for CacheSize to stay accurate.
                cacheParms.Info.BytesUsed = SaveCacheObject(cacheParms.Info.CacheGuid, cacheParms.Info, cacheParms.ObjectValue);
                AddToList(cacheParms.Info);

                AddToTotalBytes(cacheParms.Info.BytesUsed);
                PerformSaveList(false);
            }
        }

        /// <summary>
        /// Delete all files based on the normal expiration rules
        /// </summary>
        /// <returns>True if any items were deleted</returns>
        private bool NormalExpiration(IList<CacheInfo> cacheList)
        {
            bool deleted = false;
            var index = cacheList.Count - 1;

            while (index >= 0)
            {
                var item = cacheList[index];

                // Items are deleted from storage and also removed from the working list, so later
                // steps do not see them.
                if (item.IsExpired(_assemblyVersions))
                {
                    Delete(item.CacheKey);
                    cacheList.Remove(item);
                    deleted = true;
                }

                index--;
            }

            return deleted;
        }

        /// <summary>
        /// If the cache is over any set limit , delete items from the
        /// cache to trim it back to the correct level
        /// </summary>
        private bool DeleteItemsWhileOverTheLimit(IList<CacheInfo> cacheList)
        {
            bool deleted = false;

            int i = cacheList.Count - 1;
            while (i >= 0)
            {
                var item = cacheList[i];

                // The list is sorted by scavenging priority, so the lowest-priority items sit at
                // the end and are removed first. Removal stops as soon as both the item count and
                // the size in megabytes are within their limits.
                if (cacheList.Count <= _maxCacheItems && Util.ConvertBytesToMegabytes(CacheSize) <= _maxMegabytes)
                {
                    //We can exit, as the following items have an equal or higher priority, based on the sort method
                    break;
                }

                // Delete also subtracts the item's bytes from CacheSize, so the size check on the
                // next pass sees the reduced total. The loop walks backwards because each pass
                // removes the last element.
                Delete(item.CacheKey);
                cacheList.Remove(item);
                i--;
                deleted = true;
            }

            return deleted;
        }

        /// <summary>
        /// Perform a synchronous scavenge of the cache only if the defined time in milliseconds has occurred
        /// </summary>
        private void SynchronousScavenge()
        {
            // DateTime.MinValue marks "never scavenged", so the first Save or Load always
            // scavenges.
            bool firstScavenge = _lastSynchronousScavenge == DateTime.MinValue;

            TimeSpan ts = DateTime.Now - _lastSynchronousScavenge;

            // The interval must be strictly exceeded. With the default of 60000, a call 60 seconds
            // after the last scavenge does not scavenge again.
            if (firstScavenge || ts.TotalMilliseconds > ScavengingIntervalMilliseconds)
            {
                // The timestamp is set before Scavenge runs. If scavenging throws, the next
                // attempt still waits a full interval.
                _lastSynchronousScavenge = DateTime.Now;
                Scavenge();
            }
        }

        /// <summary>
        /// Convert the dictionary to a list
        /// </summary>
        private List<CacheInfo> CacheInfoDictionaryToList()
        {
            lock (_locker)
            {
                // A snapshot copy is taken so callers can delete while iterating without changing
                // the dictionary under enumeration.
                return CacheInfoList.Keys.Select(key => CacheInfoList[key]).ToList();
            }
        }

        /// <summary>
        /// Convert a wildcard pattern into a regular expression
        /// </summary>
        /// <param name="wildcard">Wildcard expression such as burger*</param>
        /// <returns>Regular expression such as burger.*</returns>
        private Regex WildcardToRegex(string wildcard)
        {
            StringBuilder sb = new StringBuilder(wildcard.Length + 8);
            // Anchoring at both ends makes the wildcard match the whole key. Without it, "burger"
            // would match any key that merely contains the word.
            sb.Append(@"\A"); // match from beginning


            for (int i = 0; i < wildcard.Length; i++)
            {
                char c = wildcard[i];
                switch (c)
                {
                    case '*':
                        sb.Append(@".*");  // * matches anything
                        break;
                    case '?':
                        sb.Append(@"."); // ? Matches one instance of anything
                        break;
                    case '\\':
                        // A trailing backslash with nothing after it is dropped.
                        if (i < wildcard.Length - 1)
                        {
                            sb.Append(Regex.Escape(wildcard[++i].ToString())); //Backslash escapes the next character
                        }
                        break;
                    default:
                        // Every other character is escaped, so regex metacharacters such as '.' or
                        // '+' in the wildcard match literally.
                        sb.Append(Regex.Escape(c.ToString()));
                        break;
                }
            }

            sb.Append(@"\z"); //Must match till the end of the string
            return new Regex(sb.ToString(), RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Perform custom scavenging of the cache
        /// </summary>
        /// <returns>True if the cache information list changed</returns>
        protected abstract bool CustomScavenging();

        protected abstract bool IsCacheChanged();

        /// <summary>
        /// Load the customized cacheInformation list
        /// </summary>
        /// <returns>A list of CacheInfo object</returns>
        protected abstract Dictionary<string, CacheInfo> LoadList();

        /// <summary>
        /// Save the customized cacheInformation list
        /// </summary>
        /// <param name="cacheInfoList">List of CacheInfo objects</param>
        protected abstract void SaveList(Dictionary<string, CacheInfo> cacheInfoList);

        /// <summary>
        /// Save the customized cache object
        /// </summary>
        /// <param name="cacheGuid">GUID that represents the cache object</param>
        /// <param name="info">Cache information to save</param>
        /// <param name="cacheObject">Cache value to save</param>
        /// <returns>Number of bytes used</returns>
        protected abstract long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject) where T : class, new();

        /// <summary>
        /// Load the customized cache object
        /// </summary>
        /// <typeparam name="T">The type to cache</typeparam>
        /// <param name="cacheGuid">GUID that represents the cache object</param>
        /// <returns>Object from the cache</returns>
        protected abstract T LoadCacheObject<T>(string cacheGuid) where T : class, new();

        /// <summary>
        /// Delete the customized cache object
        /// </summary>
        /// <param name="cacheGuid">GUID of the cache object</param>
        protected abstract void DeleteCacheObject(string cacheGuid);

        #endregion

        #region Private Fields

        private Dictionary<string, CacheInfo> _cacheInfoList = new Dictionary<string, CacheInfo>();
        private Dictionary<MethodBase, CacheInfo> _methodCacheInfo = new Dictionary<MethodBase, CacheInfo>();
        private bool _needsSetup = true;
        private ScavengingType _scavengingPriority = ScavengingType.LeastRecentlyUsed;
        private int _maxCacheItems = 1000;
        /// <summary>
        /// The default limits are 1000 items, 8 megabytes, 20-minute sliding expiry and a scavenge
        /// at most once a minute.
        /// </summary>
        private int _maxMegabytes = 8;
        private ExpirationType _defaultExpirationType = ExpirationType.Sliding;
        private Regex _assemblyRegex;
        private bool _disposed;
        private int _defaultExpirationMinutes = 20;
        private int _scavengingIntervalMilliseconds = 60000;
        private string _encryptionKey = "CHANGEME";
        private DateTime _lastSave = DateTime.MinValue;
        private DateTime _lastLoad = DateTime.MinValue;
        internal int StackLevel = 1;
        private bool _licenseChecked;
        private readonly Serializer _customSerializer = new Serializer();
        private readonly Encryption _encryption = new Encryption();
        private readonly Compression _compression = new Compression();
        private readonly Dictionary<string, Version> _assemblyVersions = new Dictionary<string, Version>();
        private readonly DateTime _licenseFreeUntil = new DateTime(1968, 8, 31);
        private DateTime _lastSynchronousScavenge = DateTime.MinValue;
        private readonly object _locker = new object();
        private StorageProvider _secondaryStorage;
        private long _totalBytes;
        private bool _compress;
        private bool _encrypt;
        #endregion

        #region Protected Fields
        internal bool _listExists;
        internal bool _setupNeeded;
        internal IStorage _connection;
        internal string _tableName;
        internal string _assemblyShortName;
        #endregion
    }
}
