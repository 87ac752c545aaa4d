using System;
using System.Collections.Generic;
using TortaliaSoftware.NinjaDatabasePro;
using TortaliaSoftware.NinjaCaching.Caching.Properties;

namespace TortaliaSoftware.Caching.CacheProviders
{
    /// <summary>
    /// Uses Ninja Database Pro to store the cache object
    /// </summary>
    public class NinjaDbProCacheProvider : StorageProvider
    {
        /// <summary>
        /// Cleared once Setup has run, so the database, directory, name and storage location are
        /// fixed from then on; later changes to these properties are not applied.
        /// </summary>
        private bool _setupNeeded = true;
        /// <summary>
        /// When false, the next list save leaves the record id unset rather than targeting record
        /// one; it is false after a wipe or when no list record was found.
        /// </summary>
        private bool _recordChanged = true;
        private readonly object _padLock = new object();
        private NinjaDbPro _ninjaDbPro;
        private CacheMapping _cacheMapping;
        private IStorage _databaseStorageLocation;
        private string _databaseName;

        /// <summary>
        /// User name of the Ninja Database Pro license
        /// </summary>
        public string NinjaDbProUserName
        {
            get { return _ninjaDbPro.UserName; }
            set { _ninjaDbPro.UserName = value; }
        }

        /// <summary>
        /// License key of the Ninja Database Pro license
        /// </summary>
        public string NinjaDbProLicenseKey
        {
            get { return _ninjaDbPro.LicenseKey; }
            set { _ninjaDbPro.LicenseKey = value; }
        }

        /// <summary>
        /// Default is IsolatedStorageDatabase
        /// </summary>
        public IStorage DatabaseStorageLocation
        {
            get { return _databaseStorageLocation; }
            set
            {
                _databaseStorageLocation = value;
            }
        }

        /// <summary>
        /// Directory of the database
        /// </summary>
        public string DatabaseDirectory { get; set; }

        /// <summary>
        /// Database name
        /// </summary>
        public string DatabaseName
        {
            get
            {
                return _databaseName;
            }
            set
            {
                _databaseName = value;
            }
        }
        /// <summary>
        /// Configures the cache provider and is always called before using the cache provider.  It can also be called manually.
        /// </summary>
        public override void Setup()
        {
            lock (_padLock)
            {
                if (_setupNeeded)
                {
                    // Cleared before the work below, so Setup runs at most once even if a later
                    // step throws.
                    _setupNeeded = false;

                    if (string.IsNullOrEmpty(DatabaseDirectory))
                        DatabaseDirectory = Resources.NinjaPro_Directory;

                    if (string.IsNullOrEmpty(DatabaseName))
                        DatabaseName = Resources.NinjaPro_Name;
                    
                    if(DatabaseStorageLocation == null)
                        DatabaseStorageLocation = new IsolatedStorageDatabase();

                    // The database is built from the values resolved just above, so the properties
                    // must be set before first use of the provider.
                    _ninjaDbPro = new NinjaDbPro(DatabaseDirectory, DatabaseName);
                    _ninjaDbPro.Storage = DatabaseStorageLocation;
                }
            }
        }

        private void OpenConnection()
        {
            Setup();

            // Opens only when no transaction is active, so repeated calls under the lock do not
            // reopen the database.
            if (!_ninjaDbPro.DatabaseTransaction)
                _ninjaDbPro.OpenDatabase();
        }

        private void CloseConnection()
        {
            Setup();

            // Closes only when a transaction is active, so calling this twice is harmless.
            if (_ninjaDbPro.DatabaseTransaction)
                _ninjaDbPro.CloseDatabase();

        }

        /// <summary>
        /// Clears all items in the cache 
        /// </summary>
        public override void ClearAll()
        {
            lock (_padLock)
            {
                Setup();

                // The secondary storage is cleared first so it does not keep entries after the
                // local database is gone.
                if (IsSecondaryStorageAttached)
                    Storage.ClearAll();

                // The connection is closed before the database is deleted.
                CloseConnection();
                _ninjaDbPro.DeleteDatabase();
                // The in-memory list is reset and the map dropped so the next access reloads both
                // from the now empty database instead of reusing stale record ids.
                NewList();
                _cacheMapping = null;
                _recordChanged = false;
            }
        }

        /// <summary>
        /// Closes the database connection
        /// </summary>
        protected override void Cleanup()
        {
            lock (_padLock)
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// No custom scavenging is performed
        /// </summary>
        /// <returns></returns>
        protected override bool CustomScavenging()
        {
            // Returning false leaves scavenging to the base class.
            return false;
        }

        /// <summary>
        /// Changes to the cache are not detected
        /// </summary>
        protected override bool IsCacheChanged()
        {
            return false;
        }

        /// <summary>
        /// Returns the dictionary of CacheInfo
        /// </summary>
        protected override Dictionary<string, CacheInfo> LoadList()
        {
            lock (_padLock)
            {
                Object cacheObject;

                OpenConnection(); //Open connection

                // The map is loaded together with the list so later object saves and loads can
                // resolve cache guids to record ids.
                LoadMap();

                //Load cache list and map
                cacheObject = _ninjaDbPro.Load<CacheInfoListRecord>(1L);

                // No list record exists yet, so the next save stores it without forcing id one.
                if (cacheObject == null)
                {
                    _recordChanged = false;
                    return new Dictionary<string, CacheInfo>(); //Create a new Cache List
                }

                return ((CacheInfoListRecord)cacheObject).CacheList;
            }
        }

        /// <summary>
        /// Saves the Dictionary of CacheInfo
        /// </summary>
        protected override void SaveList(Dictionary<string, CacheInfo> cacheInfoList)
        {
            lock (_padLock)
            {
                //Open connection
                OpenConnection();

                //Save cache info list
                SaveCacheInfoList(cacheInfoList);
                // The map is saved after every list save, so the guid-to-record ids persist with
                // the list.
                SaveMap();
            }
        }

        private void SaveCacheInfoList(Dictionary<string, CacheInfo> cacheInfoList)
        {
            // Monitor locks are reentrant, so taking the lock again inside SaveList does not
            // block.
            lock (_padLock)
            {
                CacheInfoListRecord data = new CacheInfoListRecord();

                if (_recordChanged)
                {
                    data.Id = 1L; //Cache info list record always has the id one
                }

                data.CacheList = cacheInfoList;
                _ninjaDbPro.Save(data);

                // After the first save the list record exists, so later saves reuse id one.
                _recordChanged = true;
            }
        }

        private void SaveMap()
        {
            lock (_padLock)
            {
                // Ensures the map is never null when saved, even if no object was saved before.
                LoadMap();

                _ninjaDbPro.Save(_cacheMapping);
            }
        }

        /// <summary>
        /// Saves a CacheObject
        /// </summary>
        protected override long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            long objectSize;

            lock (_padLock)
            {

                OpenConnection(); //Opens Connection

                LoadMap(); //Need to make sure this is fresh before saving

                CacheItem data = new CacheItem();

                // A known guid reuses its record id so the save replaces the existing item.
                if (_cacheMapping.Map.ContainsKey(cacheGuid))
                {
                    data.Id = _cacheMapping.Map[cacheGuid];
                }
                else
                {
                    // Placeholder entry; the real id is written after the save below.
                    _cacheMapping.Map.Add(cacheGuid, 0);
                }

                data.CacheGuid = cacheGuid;
                data.Data = base.Serialize(cacheObject);

                _ninjaDbPro.Save(data);

                // Reads the id back from the item after saving, so a new record's id is kept in
                // the map.
                _cacheMapping.Map[cacheGuid] = data.Id;
                // Size is the serialized payload plus the info's own size, e.g. 200 bytes of data
                // and 40 for the info give 240.
                objectSize = data.Data.Length + info.GetSize();
            }

            return objectSize;

        }

        /// <summary>
        /// Callers hold _padLock; the map is loaded only once and then kept in memory until
        /// ClearAll drops it.
        /// </summary>
        private void LoadMap()
        {
            //Do we need to load the map
            if (_cacheMapping == null)
                _cacheMapping = (_ninjaDbPro.Load<CacheMapping>(1L)) ?? new CacheMapping();
        }

        /// <summary>
        /// Loads the CacheObject
        /// </summary>
        protected override T LoadCacheObject<T>(string cacheGuid)
        {

            T result;

            lock (_padLock)
            {
                result = default(T);

                //Open Connection
                OpenConnection();

                LoadMap(); //Need to make sure this is fresh before loading

                if (_cacheMapping.Map.ContainsKey(cacheGuid))
                {

                    Object o = _ninjaDbPro.Load<CacheItem>(_cacheMapping.Map[cacheGuid]);

                    // A missing record or one of another type yields the default value.
                    if (o is CacheItem)
                    {
                        try
                        {
                            // If the stored bytes cannot be read as T, the default is returned and
                            // the entry is left for the caller to overwrite.
                            result = base.Deserialize<T>(((CacheItem)o).Data);
                        }
                        catch (Exception)
                        {
                            //Assume old data, just return the default, they will overwrite
                            return result;
                        }

                    }

                }


            }

            return result;
        }


        /// <summary>
        /// Deletes a CacheObject
        /// </summary>
        protected override void DeleteCacheObject(string cacheGuid)
        {
            lock (_padLock)
            {
                OpenConnection(); //Open connection

                LoadMap();

                // Unknown guids are ignored; the map change persists only on the next list save.
                if (_cacheMapping.Map.ContainsKey(cacheGuid))
                {
                    _ninjaDbPro.Delete<CacheItem>(_cacheMapping.Map[cacheGuid]);
                    _cacheMapping.Map.Remove(cacheGuid);
                }
            }
        }

       
    }
}
