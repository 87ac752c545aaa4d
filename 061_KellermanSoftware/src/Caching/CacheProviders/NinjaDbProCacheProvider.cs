using System.Collections.Generic;
using KellermanSoftware.NinjaDatabasePro;

namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    ///  CacheProvider using the ninja database
    /// </summary>
    public class NinjaDbProCacheProvider : StorageProvider
    {
        /// <summary>
        /// lock for access to the database
        /// </summary>
        private readonly object _locker;

        /// <summary>
        /// database for the cache
        /// </summary>
        private NinjaDbPro _database;

        /// <summary>
        /// map of cache guids to database ids
        /// </summary>
        private CacheMapping _cacheMap;


        #region Public Properties

        /// <summary>
        /// User that logs into the  license service
        /// </summary>
        public string NinjaDbProUserName
        {
            // Reads and writes go straight to the database object, so they depend on it already
            // existing when the property is used.
            get { return _database.UserName; }
            set { _database.UserName = value; }
        }

        /// <summary>
        /// Ninja DB Pro  license key
        /// </summary>
        public string NinjaDbProLicenseKey
        {
            get { return _database.LicenseKey; }
            set { _database.LicenseKey = value; }
        }

        /// <summary>
        /// Where to storage the Ninja database
        /// </summary>
        public IStorage DatabaseStorageLocation { get; set; }

        /// <summary>
        /// Directory that the Ninja database resides
        /// </summary>
        public string DatabaseDirectory { get; set; }

        /// <summary>
        /// Location where Ninja database should reside
        /// </summary>
        public string DatabaseName { get; set; }

        #endregion

        /// <summary>
        ///  Create a CacheProvider using the database
        /// </summary>
        public NinjaDbProCacheProvider()
        {
            // Assume a stored list exists until a load finds none, so the first save reuses record
            // id 1.
            _listExists = true;

            // Defer database creation to the first Setup call.
            _setupNeeded = true;

            _locker = new object();
        }


        /// <summary>
        /// Opens the database connection
        /// </summary>
        private void OpenConnection()
        {
            // Setup runs first so that _database is available before its MemoryCache flag is read.
            Setup();

            // An in-memory database has nothing to open.
            if (_database.MemoryCache)
            {
                return;
            }

            _database.OpenDatabase();
        }

        /// <summary>
        /// Close the database connection
        /// </summary>
        private void CloseConnection()
        {
            Setup();

            if (_database.MemoryCache)
            {
                return;
            }

            _database.CloseDatabase();
        }


        /// <summary>
        /// Clears all cached objects
        /// </summary>
        public override void ClearAll()
        {
            lock (_locker)
            {
                // Setup runs before secondary storage and the database are touched, so clearing
                // works even before any other call.
                Setup();

                if (IsSecondaryStorageAttached)
                {
                    Storage.ClearAll();
                }

                // Close before deleting so the delete does not act on an open database.
                CloseConnection();

                _database.DeleteDatabase();

                // After the files are gone, the map is reset to null so the next LoadMap starts
                // fresh. _listExists is set to false so the next save lets the database assign a
                // new list id.
                NewList();

                _cacheMap = null;

                _listExists = false;
            }
        }

        /// <summary>
        /// Cleans up the resources
        /// </summary>
        protected override void Cleanup()
        {
            lock (_locker)
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Always initiated from the client
        /// </summary>
        /// <returns>false</returns>
        protected override bool CustomScavenging()
        {
            // Always initiated from the client
            return false;
        }
        /// <summary>
        /// Cache is never initiated this way
        /// </summary>
        /// <returns>false</returns>
        protected override bool IsCacheChanged()
        {
            // Cache is never initiated this way
            return false;
        }

        /// <summary>
        /// Load the cache info list from the DB
        /// </summary>
        /// <returns>
        /// the list of cache information objects
        /// </returns>
        protected override Dictionary<string, CacheInfo> LoadList()
        {
            CacheInfoListRecord cacheInfoList;

            lock (_locker)
            {
                // The map is loaded together with the list so that later object lookups can find
                // ids saved in earlier sessions.
                OpenConnection();

                LoadMap();

                // The cache info list is always stored as the single record with id 1.
                cacheInfoList = _database.Load<CacheInfoListRecord>(1);

                if (cacheInfoList == null)
                {
                    // With no stored list, the next save must insert a record rather than update
                    // id 1.
                    _listExists = false;
                    return new Dictionary<string, CacheInfo>();
                }
            }
            // This is returned outside the lock. The dictionary is the stored instance, not a copy
            // made here.
            return cacheInfoList.CacheList;
        }

        /// <summary>
        /// Save the cache info list to the DB
        /// </summary>
        /// <param name="cacheInfoList">cache information list</param>
        protected override void SaveList(Dictionary<string, CacheInfo> cacheInfoList)
        {
            lock (_locker)
            {
                OpenConnection();

                // The list is saved before the map, and both are written under the same lock.
                SaveCacheInfoList(cacheInfoList);
                SaveMap();
            }
        }

        /// <summary>
        /// Save the cache info list
        /// </summary>
        /// <param name="cacheInfoList"></param>
        private void SaveCacheInfoList(Dictionary<string, CacheInfo> cacheInfoList)
        {
            lock (_locker)
            {
                var data = new CacheInfoListRecord();

                // The id is left unset on the first save so the database inserts the record. Later
                // saves overwrite record 1.
                if (_listExists)
                {
                    data.Id = 1;
                }

                data.CacheList = cacheInfoList;

                _database.Save(data);

                _listExists = true;
            }
        }

        /// <summary>
        /// Save the database map
        /// </summary>
        private void SaveMap()
        {
            lock (_locker)
            {
                // LoadMap ensures there is a map to save, even if nothing has loaded one yet.
                LoadMap();

                _database.Save(_cacheMap);
            }
        }

        /// <summary>
        /// Save the cache object to the database
        /// </summary>
        /// <param name="cacheGuid">guid of object in cache</param>
        /// <param name="info">cache info</param>
        /// <param name="cacheObject">object to save</param>
        /// <returns>how much space is used by the cache object</returns>
        protected override long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            CacheItem item;

            lock (_locker)
            {
                OpenConnection();

                LoadMap();

                item = new CacheItem();

                // An existing guid reuses its record id, so the save overwrites that record
                // instead of adding a duplicate.
                if (_cacheMap.Map.ContainsKey(cacheGuid))
                {
                    item.Id = _cacheMap.Map[cacheGuid];
                }
                else
                {
                    //Ninja database will set the id
                    _cacheMap.Map.Add(cacheGuid, 0);
                }

                item.CacheGuid = cacheGuid;
                item.Data = Serialize(cacheObject);

                // For a new item, Save fills in item.Id, which is then copied into the map.
                _database.Save(item);

                //Store the new guid key if needed
                _cacheMap.Map[cacheGuid] = item.Id;
            }

            // The reported size is the serialized bytes plus the size of the entry's info. For
            // example, 500 data bytes plus 40 info bytes gives 540.
            return item.Data.Length + info.GetSize();
        }

        /// <summary>
        /// Load the map from the database
        /// </summary>
        private void LoadMap()
        {
            // The map is read from the database only once and then kept in memory until ClearAll.
            if (_cacheMap != null)
            {
                return;
            }

            // When no map record is stored yet, an empty map is used.
            _cacheMap = _database.Load<CacheMapping>(1) ?? new CacheMapping();
        }

        /// <summary>
        /// Load the cached object from the store
        /// </summary>
        /// <param name="cacheGuid">guid to load</param>
        ///  <returns>cached object</returns>
        protected override T LoadCacheObject<T>(string cacheGuid)
        {
            object untypedObject;
            T returnObject = default(T);

            lock (_locker)
            {
                OpenConnection();

                LoadMap();

                if (_cacheMap.Map.ContainsKey(cacheGuid))
                {
                    untypedObject = _database.Load<CacheItem>(_cacheMap.Map[cacheGuid]);
                }
                else
                {
                    // An unknown guid yields default(T), which is null for reference types.
                    return returnObject;
                }

                // A missing record or a record of another type leaves the result at default(T).
                if (untypedObject is CacheItem)
                {
                    try
                    {
                        returnObject = Deserialize<T>(((CacheItem)untypedObject).Data);
                    }
                    catch (System.Exception)
                    {
                        // Data that fails to deserialize as T is treated as a cache miss, not as
                        // an error.
                        return returnObject;
                    }
                }
            }
            return returnObject;
        }

        /// <summary>
        /// Delete the cached object from the data store
        /// </summary>
        /// <param name="cacheGuid">guid to remove</param>
        protected override void DeleteCacheObject(string cacheGuid)
        {
            lock (_locker)
            {
                OpenConnection();

                LoadMap();

                // Deleting a guid that is not in the map does nothing.
                if (_cacheMap.Map.ContainsKey(cacheGuid))
                {
                    _database.Delete<CacheItem>(_cacheMap.Map[cacheGuid]);

                    // The map entry is removed in memory only. It persists on the next SaveList.
                    _cacheMap.Map.Remove(cacheGuid);
                }
            }
        }

    }
}
