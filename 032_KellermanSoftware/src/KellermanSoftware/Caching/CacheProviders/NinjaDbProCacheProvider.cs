using System;
using System.Collections.Generic;
using KellermanSoftware.Serialization;
using KellermanSoftware.NinjaDatabasePro;

namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    /// Storage for StorageProviders that are based on NinjaDbPro
    /// </summary>   
    public class NinjaDbProCacheProvider : StorageProvider
    {
        /// <summary>
        /// The user name of your NinjaDbPro license
        /// </summary>
        public string NinjaDbProUserName { get; set; }
        /// <summary>
        /// The license key of your NinjaDbPro license
        /// </summary>
        public string NinjaDbProLicenseKey { get; set; }
        /// <summary>
        /// For desktop projects change to a FileStoragePro instead of an IsolatedStorageDatabase
        /// </summary>
        public IStorage DatabaseStorageLocation { set; get; }

        /// <summary>
        /// The full path to the database
        /// </summary>
        public string DatabaseDirectory { get; set; }

        /// <summary>
        /// The exact database name, not including the extension
        /// </summary>
        public string DatabaseName { get; set; }

        private NinjaDbPro _ninjaDb;
        private readonly object _locker;

        /// <summary>
        /// Initializes a new instance of the <see cref="NinjaDbProCacheProvider"/> class.
        /// </summary>
        public NinjaDbProCacheProvider()
            : base()
        {
            // Starting with _listExists true makes the first list save write to record Id 1, the
            // same Id LoadList reads.
            _listExists = true;
            _setupNeeded = true;
            _locker = new object();
        }

        /// <summary>
        /// Setup the provider
        /// </summary>
        public override void Setup()
        {
            // Setup is also called from methods already holding _locker; C# lock is re-entrant on
            // the same thread, so this does not deadlock.
            lock (_locker)
            {
                if (_setupNeeded)
                {
                    // The flag is cleared first and never set again, even by ClearAll, so every
                    // later call reuses the same database object created below.
                    _setupNeeded = false;

                    // Empty or null directory and name fall back to the Util defaults, so a
                    // provider with no configuration still has a location.
                    if (string.IsNullOrEmpty(DatabaseDirectory))
                        DatabaseDirectory = Util.GetDefaultDirectory();

                    if (string.IsNullOrEmpty(DatabaseName))
                        DatabaseName = Util.GetDefaultFilename();

                    if (DatabaseStorageLocation == null)
                        DatabaseStorageLocation = new IsolatedStorageDatabase();

                    _ninjaDb = new NinjaDbPro(DatabaseDirectory, DatabaseName)
                    {
                        Storage = DatabaseStorageLocation,
                        UserName = NinjaDbProUserName,
                        LicenseKey = NinjaDbProLicenseKey
                    };
                }
            }
        }

        private void OpenConnection()
        {
            Setup();

            if (_ninjaDb == null || _ninjaDb.IsDatabaseOpen) return;
            _ninjaDb.OpenDatabase();
        }

        private void CloseConnection()
        {
            Setup();

            if (_ninjaDb == null || !_ninjaDb.IsDatabaseOpen) return;
            _ninjaDb.CloseDatabase();
        }

        /// <summary>
        ///  Clear all variables associated with the storage.
        /// </summary>
        public override void ClearAll()
        {
            lock (_locker)
            {
                Setup();

                if (IsSecondaryStorageAttached)
                {
                    Storage.ClearAll();
                }

                // The connection is closed before the database is deleted, then the in-memory list
                // is renewed and the map dropped so the next access reloads or rebuilds it.
                CloseConnection();
                Util.DeleteDatabase(_ninjaDb);
                NewList();
                _cacheMapping = null;
                // After a wipe, the next list save leaves the record Id at its default.
                _listExists = false;
            }
        }


        /// <summary>
        /// Close any connections
        /// </summary>
        protected override void Cleanup()
        {
            lock (_locker)
            {
                CloseConnection();
            }
        }


        /// <summary>
        /// Provider specific code that is called right before the the list is evicted
        /// </summary>
        /// <returns>True to stop eviction at this level</returns>
        protected override bool CustomScavenging()
        {
            // Returning false never stops eviction at this level.
            return false;
        }


        /// <summary>
        /// Determine if the cache has changed compared to the in-memory version, not needed for NinjaDbProvider
        /// </summary>
        /// <returns>True if changed</returns>
        protected override bool IsCacheChanged()
        {
            // The in-memory list is always treated as current, so it is never reloaded for
            // changes.
            return false;
        }



        /// <summary>
        /// Called to load the list
        /// </summary>
        /// <returns>Dictionary</returns>
        protected override Dictionary<string, CacheInfo> LoadList()
        {

            lock (_locker)
            {
                OpenConnection();
                LoadMap();
                // The metadata list is always stored as the CacheInfoListRecord with Id 1.
                var listRecord = _ninjaDb.Load<CacheInfoListRecord>(1);

                // A missing list record marks the list as absent so the next save leaves the Id at
                // its default instead of forcing 1.
                if (!(listRecord is CacheInfoListRecord))
                {
                    _listExists = false;
                    return new Dictionary<string, CacheInfo>();
                }

                return ((CacheInfoListRecord)listRecord).CacheList;
            }
        }

        /// <summary>
        /// Called to save the list
        /// </summary>
        /// <param name="cacheInfoList">Dictionary</param>
        /// <returns>void</returns>
        protected override void SaveList(Dictionary<string, CacheInfo> cacheInfoList)
        {
            lock (_locker)
            {
                OpenConnection();
                SaveCacheInfoList(cacheInfoList);
                SaveMap();
            }
        }

        private void SaveCacheInfoList(Dictionary<string, CacheInfo> cacheInfoList)
        {
            lock (_locker)
            {
                var record = new CacheInfoListRecord();
                // Id 1 is set only while the list is known to exist.
                if (_listExists) record.Id = 1;

                record.CacheList = cacheInfoList;
                _ninjaDb.Save(record);
                _listExists = true;
            }
        }

        private void SaveMap()
        {
            lock (_locker)
            {
                if (_cacheMapping == null) LoadMap();
                _ninjaDb.Save(_cacheMapping);
            }
        }

        /// <summary>
        /// Called to save the item into the cache
        /// </summary>
        /// <param name="cacheGuid">Guid</param>
        /// <param name="info">CacheInfo</param>
        /// <param name="cacheObject">Object</param>
        /// <returns>long</returns>
        protected override long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            lock (_locker)
            {
                OpenConnection();
                CacheItem item;
                if (_cacheMapping == null) LoadMap();

                item = new CacheItem();
                if (_cacheMapping != null && _cacheMapping.Map.ContainsKey(cacheGuid))
                {
                    item.Id = _cacheMapping.Map[cacheGuid];
                }
                else
                {
                    // A new key gets a placeholder of 0, replaced after the save by the record's
                    // Id.
                    if (_cacheMapping != null) _cacheMapping.Map.Add(cacheGuid, 0);
                }


                item.CacheGuid = cacheGuid;
                item.Data = Serialize(cacheObject);

                _ninjaDb.Save(item);

                // Storing the Id after the save lets the next save of the same key update that
                // record instead of adding another.
                if (_cacheMapping != null) _cacheMapping.Map[cacheGuid] = item.Id;

                // Size is the serialized bytes plus the metadata size, e.g. 100 data bytes and a
                // GetSize of 20 give 120.
                return item.Data.Length + info.GetSize();
            }
        }

        /// <summary>
        /// No lock is taken here; every caller already holds _locker.
        /// </summary>
        private void LoadMap()
        {
            // The map is read once from record Id 1 of CacheMapping, or started empty, and then
            // kept in memory until ClearAll drops it.
            if (_cacheMapping == null)
                _cacheMapping = _ninjaDb.Load<CacheMapping>(1) ?? new CacheMapping();
        }


        /// <summary>
        /// Called to load the item from the cache
        /// </summary>
        /// <param name="cacheGuid">Guid</param>
        /// <returns>T</returns>
        protected override T LoadCacheObject<T>(string cacheGuid)
        {
            lock (_locker)
            {
                // Initialize value to default for the type in case the lookup fails
                T itemToReturn = default(T);

                OpenConnection();
                LoadMap();

                if (_cacheMapping.Map.ContainsKey(cacheGuid))
                {
                    var dbValue = _ninjaDb.Load<CacheItem>(_cacheMapping.Map[cacheGuid]);
                    // A missing record, like an unknown key, yields default(T), so callers cannot
                    // tell a miss from a lost record.
                    if (!(dbValue is CacheItem)) return itemToReturn;

                    try
                    {
                        itemToReturn = this.Deserialize<T>(((CacheItem)dbValue).Data);

                    }
                    catch (Exception)
                    {
                        // A deserialization failure also returns default(T) rather than throwing.
                        return itemToReturn;
                    }
                }
                return itemToReturn;
            }
        }

        /// <summary>
        /// Called to delete the item from the cache
        /// </summary>
        /// <param name="cacheGuid">Guid</param>
        /// <returns>void</returns>
        protected override void DeleteCacheObject(string cacheGuid)
        {
            lock (_locker)
            {
                OpenConnection();
                LoadMap();

                // Deleting an unknown key does nothing.
                if (_cacheMapping.Map.ContainsKey(cacheGuid))
                {
                    // The record is deleted before its key is removed, because the key is the only
                    // way to find its Id.
                    _ninjaDb.Delete<CacheItem>(_cacheMapping.Map[cacheGuid]);
                    _cacheMapping.Map.Remove(cacheGuid);
                }
            }
        }
    }
}
