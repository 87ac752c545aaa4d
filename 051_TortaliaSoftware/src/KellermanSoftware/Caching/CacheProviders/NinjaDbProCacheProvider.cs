using System;
using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.NinjaDatabasePro;
using System.IO.IsolatedStorage;
using KellermanSoftware.Serialization;
using System.Security.Cryptography;
using KellermanSoftware.Licensing;

namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    /// Cache item storage object (should not be referenced directly)
    /// </summary>
    [NinjaAutoIncrement(PropertyName = "Id")]
    public class CacheItem
    {

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [NinjaPrimaryKey(AllowAutoIncrement = true)]
        public long Id { get; set; }

        /// <summary>
        /// The cache GUID which is globally unique
        /// </summary>
        public string CacheGuid;


        /// <summary>
        /// The data to cache
        /// </summary>
        public byte[] Data;

    }

    /// <summary>
    /// Uses Ninja Database Pro for high speed caching
    /// </summary>
    public class NinjaDbProCacheProvider : StorageProvider
    {
        /// <summary>
        /// The ninja DB pro user name
        /// </summary>
        public string NinjaDbProUserName
        {
            // Reads and writes go to _db, which is only assigned in Setup. These accessors
            // therefore need a _db to exist first.
            get { return _db.UserName; }
            set { _db.UserName = value; }
        }

        /// <summary>
        /// The ninja DB pro license key
        /// </summary>
        public string NinjaDbProLicenseKey
        {
            get { return _db.LicenseKey; }
            set { _db.LicenseKey = value; }
        }

        /// <summary>
        /// Overrides the default isolated storage
        /// </summary>
        /// <value>The database storage location.</value>
        public IStorage DatabaseStorageLocation { get; set; }

        /// <summary>
        /// The database directory
        /// </summary>
        /// <value>The database directory.</value>
        public string DatabaseDirectory { get; set; }

        /// <summary>
        /// Name of the database
        /// </summary>
        /// <value>The name of the database.</value>
        public string DatabaseName { get; set; }

        /// <summary>
        /// Indicates if the list exists
        /// </summary>
        private bool _listExists = true;

        /// <summary>
        /// Indicates if the settings still have to be initialized
        /// </summary>
        private bool _setupRequired = true;

        /// <summary>
        /// The master map of all GUIDs to their cache objects
        /// </summary>
        private CacheMapping _cacheMapping;

        /// <summary>
        /// The locker so multiple threads can access the database
        /// </summary>
        private readonly object _locker = new object();

        /// <summary>
        /// Initialize the settings
        /// </summary>
        public override void Setup()
        {
            //This locker protects the database from simultaneous access from
            //multiple threads

            lock (_locker)
            {
                // Setup runs only once per instance. Properties set after the first call, such as
                // DatabaseDirectory or DatabaseName, have no further effect because _db is already
                // built.
                if (!_setupRequired)
                    return;

                // Cleared before the defaults are applied. OpenConnection and CloseConnection call
                // Setup on every use and return here immediately after the first time.
                _setupRequired = false;

                //defaults
                if (string.IsNullOrEmpty(DatabaseDirectory)) DatabaseDirectory = Util.Directory_CACHEDIR;
                if (string.IsNullOrEmpty(DatabaseName)) DatabaseName = CacheEncryptionInfo.Name;
                if (DatabaseStorageLocation == null) DatabaseStorageLocation = new IsolatedStorageDatabase();

                //We will save the list in our NDatabase
                _db = new NinjaDbPro(DatabaseDirectory, DatabaseName) { Storage = DatabaseStorageLocation };
            }
        }

        /// <summary>
        /// Open the database if it is not open
        /// </summary>
        private void OpenConnection()
        {
            //If we are not connected then open it
            Setup();

            if (!_db.IsOpen)
                _db.OpenDatabase();
        }

        /// <summary>
        /// Close the database connection if it is open
        /// </summary>
        private void CloseConnection()
        {
            //If we are connected then close it
            Setup();

            if (_db.IsOpen)
                _db.CloseDatabase();
        }

        /// <summary>
        /// Clears only the items in the cache controlled by this provider
        /// </summary>
        public override void ClearAll()
        {

            //This locker protects the database from simultaneous access from
            //multiple threads
            lock (_locker)
            {
                Setup();

                // The secondary storage is cleared before the local database is erased.
                if (IsSecondaryStorageAttached)
                {
                    //Let the storage clear its data
                    Storage.ClearAll();
                }

                //Close the connection
                CloseConnection();

                //This will physically erase the database file from disk
                _db.EraseDatabase();


                //We need to start a new list because we destroyed the old one
                NewList();

                //Start a new cache map
                _cacheMapping = null;

                // After the erase there is no list record, so the next save must insert rather
                // than update Id 1.
                _listExists = false;
            }
        }

        /// <summary>
        /// Cleans up and finishes
        /// </summary>
        protected override void Cleanup()
        {
            //This locker protects the database from simultaneous access from
            //multiple threads
            lock (_locker)
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// This method is not used for this provider
        /// </summary>
        /// <returns></returns>
        protected override bool CustomScavenging()
        {
            // Returns false so that no provider-specific scavenging takes place.
            return false;
        }

        /// <summary>
        /// This method is not used for this provider
        /// </summary>
        /// <returns></returns>
        protected override bool IsCacheChanged()
        {
            // Returns false, which never reports an external change to the stored cache.
            return false;
        }

        /// <summary>
        /// Loads the list of objects in the cache
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<string, CacheInfo> LoadList()
        {
            object list;

            //This locker protects the database from simultaneous access from
            //multiple threads
            lock (_locker)
            {
                OpenConnection();
                LoadMap();
                // The entry list is stored as one record with Id 1. A null result means nothing
                // has been saved yet, for example on first use or after ClearAll.
                list = _db.Load<CacheInfoListRecord>(1);
            }

            if (list == null)
            {
                // Makes the next SaveCacheInfoList insert a new record instead of overwriting Id
                // 1.
                _listExists = false;

                //This should only happen the first time a Dictionary is persisted
                list = new Dictionary<string, CacheInfo>();
            }
            else
            {
                list = ((CacheInfoListRecord)list).CacheList;

            }

            return list as Dictionary<string, CacheInfo>;
        }

        /// <summary>
        /// Saves the cache list and the cache itself
        /// </summary>
        /// <param name="cacheInfoList"></param>
        protected override void SaveList(Dictionary<string, CacheInfo> cacheInfoList)
        {
            //This locker protects the database from simultaneous access from
            //multiple threads
            lock (_locker)
            {
                OpenConnection();
                SaveCacheInfoList(cacheInfoList);
                SaveMap();
            }
        }

        /// <summary>
        /// Saves the list of all cache info objects
        /// </summary>
        /// <param name="cacheInfoList"></param>
        private void SaveCacheInfoList(Dictionary<string, CacheInfo> cacheInfoList)
        {
            object record;

            //This locker protects the database from simultaneous access from
            //multiple threads
            lock (_locker)
            {
                record = new CacheInfoListRecord();

                // While the list record exists it is always record Id 1, so the save overwrites
                // it. For a new list the Id is left at 0 for the database to assign. LoadList only
                // ever reads Id 1, so this relies on the first record of this type getting Id 1,
                // which holds after EraseDatabase empties the store.
                if (_listExists)
                {
                    ((CacheInfoListRecord)record).Id = 1;
                    ((CacheInfoListRecord)record).CacheList = cacheInfoList;
                }
                else
                {
                    ((CacheInfoListRecord)record).CacheList = cacheInfoList;
                    _listExists = true;
                }

                _db.Save<CacheInfoListRecord>(record as CacheInfoListRecord);
            }
        }

        /// <summary>
        /// Save the map of all Guids to NinjaDB ids
        /// </summary>
        private void SaveMap()
        {
            //This locker protects the database from simultaneous access from
            //multiple threads
            lock (_locker)
            {
                // Ensures _cacheMapping is not null before saving. When no map was ever loaded, an
                // empty map is saved.
                LoadMap();
                _db.Save<CacheMapping>(_cacheMapping);
            }
        }

        /// <summary>
        /// Saves the cache object to persistence
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheGuid"></param>
        /// <param name="info"></param>
        /// <param name="cacheObject"></param>
        /// <returns></returns>
        protected override long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            object cacheItem;

            //This locker protects the database from simultaneous access from
            //multiple threads
            lock (_locker)
            {
                OpenConnection();
                LoadMap();

                cacheItem = new CacheItem();

                if (_cacheMapping.Map.ContainsKey(cacheGuid))
                {
                    (cacheItem as CacheItem).Id = _cacheMapping.Map[cacheGuid];
                }
                else
                {
                    // Placeholder entry with Id 0. It is replaced below once Save has assigned the
                    // real Id.
                    _cacheMapping.Map.Add(cacheGuid, 0);
                }

                (cacheItem as CacheItem).CacheGuid = cacheGuid;
                ((CacheItem)cacheItem).Data = this.Serialize(cacheObject);
                // Save fills in the auto-increment Id when the item is new (Id 0). It overwrites
                // the existing record when Id was taken from the map, so a repeated save of the
                // same GUID replaces its data instead of adding a row.
                _db.Save(((CacheItem)cacheItem));

                // Runs after Save so the map holds the Id the database assigned. The map itself is
                // persisted only by SaveMap, so an item saved here is not reachable through the
                // stored map until SaveList runs.
                _cacheMapping.Map[cacheGuid] = ((CacheItem)cacheItem).Id;
            }

            // The reported size is the serialized byte count plus the size of the entry info. For
            // example, 200 data bytes plus an info size of 50 gives 250.
            return ((CacheItem)cacheItem).Data.Length + info.GetSize();
        }

        /// <summary>
        /// Loads the mapping of GUIDs to NinjaDB ids
        /// </summary>
        private void LoadMap()
        {
            if (_cacheMapping == null)
                _cacheMapping = _db.Load<CacheMapping>(1) ?? new CacheMapping();
        }

        /// <summary>
        /// Gets the cache object from persistence
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheGuid"></param>
        /// <returns></returns>
        protected override T LoadCacheObject<T>(string cacheGuid)
        {
            object cacheItem;
            T retVal = default(T);

            //This locker protects the database from simultaneous access from
            //multiple threads
            lock (_locker)
            {
                OpenConnection();
                LoadMap();

                // An unknown GUID yields default(T), the same result as a missing record or
                // unreadable data.
                if (!_cacheMapping.Map.ContainsKey(cacheGuid))
                    return retVal;

                cacheItem = _db.Load<CacheItem>(_cacheMapping.Map[cacheGuid]);

                if (cacheItem == null)
                    return retVal;

                try
                {
                    retVal = this.Deserialize<T>(((CacheItem)cacheItem).Data);
                }
                catch (Exception)
                {
                    // Data that fails to deserialize is treated as a cache miss rather than an
                    // error. The stored record is left in place.
                    return retVal;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Deletes an item from the cache
        /// </summary>
        /// <param name="cacheGuid"></param>
        protected override void DeleteCacheObject(string cacheGuid)
        {
            //This locker protects the database from simultaneous access from
            //multiple threads
            lock (_locker)
            {
                OpenConnection();
                LoadMap();

                if (!_cacheMapping.Map.ContainsKey(cacheGuid))
                    return;

                _db.Delete<CacheItem>(_cacheMapping.Map[cacheGuid]);

                // The removal is in memory only until SaveMap runs as part of SaveList.
                _cacheMapping.Map.Remove(cacheGuid);
            }
        }
    }
}
