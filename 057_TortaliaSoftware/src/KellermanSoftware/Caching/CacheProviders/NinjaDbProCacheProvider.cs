using System;
using System.Collections.Generic;
using KellermanSoftware.NinjaDatabasePro;


namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    /// A cache provider that stores items in a NinjaDbPro database
    /// </summary>
    public class NinjaDbProCacheProvider : StorageProvider
    {
        /// <summary>
        /// An instance of NinjaDbPro
        /// </summary>
        private NinjaDbPro dbPro;

        /// <summary>
        /// The metadata for cache objects
        /// </summary>
        private CacheMapping cacheMapping;

        /// <summary>
        /// State of the provider
        /// </summary>
        private ProviderSettings settings;

        /// <summary>
        /// NinjaDbPro username
        /// </summary>
        public string NinjaDbProUserName
        {
            get { return dbPro.UserName; }
            set { dbPro.UserName = value; }
        }

        /// <summary>
        /// NinjaDbPro license
        /// </summary>
        public string NinjaDbProLicenseKey
        {
            get { return dbPro.LicenseKey; }
            set { dbPro.LicenseKey = value; }
        }

        /// <summary>
        /// The storage location for the database
        /// </summary>
        public IStorage DatabaseStorageLocation { get; set; }

        /// <summary>
        /// The directory where the database lives
        /// </summary>
        public string DatabaseDirectory { get; set; }

        /// <summary>
        /// The name of the database
        /// </summary>
        public string DatabaseName
        {
            get { return settings.databaseName; }
            set { settings.databaseName = value; }
        }

        /// <summary>
        /// The current thread lock object
        /// </summary>
        private readonly object threadlock = new object();

        /// <summary>
        /// Create the provider
        /// </summary>
        public NinjaDbProCacheProvider()
        {
            settings = new ProviderSettings();
            // isDirty starts true, so a save made before any load overwrites list record 1.
            settings.isDirty = true;
            // isInitialized works inversely: true means Setup has not yet run and must still build
            // the database object.
            settings.isInitialized = true;
        }

        /// <summary>
        /// Create instance of NinjaDbPro
        /// </summary>
        public override void Setup()
        {
            lock (threadlock)
            {
                // Setup runs once per instance; Initialize, Close and ClearAll all call it, so
                // dbPro is never used before it exists.
                if (settings.isInitialized)
                {
                    // Cleared before the defaults are applied, so later calls to Setup under the
                    // lock never rebuild dbPro.
                    settings.isInitialized = false;

                    if (string.IsNullOrEmpty(DatabaseDirectory))
                    {
                        // Defaults the directory to the base provider's cache root when none was
                        // set.
                        DatabaseDirectory = CacheRoot;
                    }

                    if (string.IsNullOrEmpty(DatabaseName))
                    {
                        // Defaults the database name to the provider's namespace when none was
                        // set.
                        DatabaseName = Namespace;
                    }

                    if (DatabaseStorageLocation == null)
                    {
                        // Defaults to isolated storage when no storage location was supplied.
                        DatabaseStorageLocation = new IsolatedStorageDatabase(); 
                    }

                    // Directory, name and storage are read only here; changes made after Setup has
                    // run have no effect.
                    dbPro = new NinjaDbPro(DatabaseDirectory, DatabaseName);
                    dbPro.Storage = DatabaseStorageLocation;
                }
            }
        }

        /// <summary>
        /// Initialize DbPro for operations
        /// </summary>
        private void Initialize()
        {
            Setup();

            // Opening is skipped when already open, so every operation can call this safely.
            if (!dbPro.IsOpen)
            {
                dbPro.OpenDatabase();
            }
        }

        /// <summary>
        /// Close the db for operations
        /// </summary>
        private void Close()
        {
            Setup();

            // Closing only when open lets Cleanup and ClearAll call this repeatedly.
            if (dbPro.IsOpen)
            {
                dbPro.CloseDatabase();
            }
        }

        /// <summary>
        /// Remove all items from cache
        /// </summary>
        public override void ClearAll()
        {
            lock (threadlock)
            {
                Setup();

                if (IsSecondaryStorageAttached)
                {
                    Storage.ClearAll();
                }

                // The database is closed first so the delete below acts on a closed database.
                Close();
                dbPro.DeleteDatabase();
                // Resets the in-memory list kept by the base provider to match the now empty
                // store.
                NewList();

                // Dropping the cached mapping makes the next LoadMetadata read from, or recreate
                // in, the new database.
                cacheMapping = null;
                // After the wipe no list record exists, so the next list save must not force Id 1.
                settings.isDirty = false;
            }
        }

        /// <summary>
        /// Cleanup the db
        /// </summary>
        protected override void Cleanup()
        {
            lock (threadlock)
            {
                // Closing happens under the lock so it cannot interleave with a running save or
                // load.
                Close();
            }
        }

        /// <summary>
        /// Cleanup any data not removed
        /// </summary>
        protected override bool CustomScavenging()
        {
            var found = false;

            return found;
        }

        /// <summary>
        /// Return true if the cache has changed
        /// </summary>
        /// <returns></returns>
        protected override bool IsCacheChanged()
        {
            return false;
        }


        /// <summary>
        /// Load the cache list
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<string, CacheInfo> LoadList()
        {
            object info;
            Dictionary<string, CacheInfo> result;

            lock (threadlock)
            {
                Initialize();

                // The mapping is loaded along with the list so later item operations find their
                // record Ids.
                LoadMetadata();

                // The cache list is stored as a single record with Id 1.
                info = dbPro.Load<CacheInfoListRecord>(1);

                if (info is CacheInfoListRecord)
                {
                    result = ((CacheInfoListRecord)info).CacheList;
                }
                else
                {
                    // No stored list record was found, so the next SaveCacheInfo must not force Id
                    // 1 and lets the database create the record.
                    settings.isDirty = false;

                    result = new Dictionary<string, CacheInfo>();
                }
            }

            return result;
        }


        /// <summary>
        /// Save the cache list
        /// </summary>
        protected override void SaveList(Dictionary<string, CacheInfo> cacheInfoList)
        {
            lock (threadlock)
            {
                Initialize();

                this.SaveCacheInfo(cacheInfoList);

                // The mapping is saved after the list so the item Ids stored by SaveCacheObject
                // are persisted with it.
                SaveMetadata();
            }
        }

        /// <summary>
        /// Save cache info metadata
        /// </summary>
        private void SaveCacheInfo(Dictionary<string, CacheInfo> cacheInfoList)
        {
            object record;

            lock (threadlock)
            {
                record = new CacheInfoListRecord();

                // When isDirty is set, the list record is taken to sit at Id 1, so forcing Id 1
                // overwrites it in place; otherwise the database is left to assign the Id.
                if (settings.isDirty)
                {
                    ((CacheInfoListRecord)record).Id = 1;
                }

                (record as CacheInfoListRecord).CacheList = cacheInfoList;

                dbPro.Save<CacheInfoListRecord>(record as CacheInfoListRecord);
                // From here on the list record exists, so every later save overwrites it rather
                // than adding another record.
                settings.isDirty = true;
            }
        }

        /// <summary>
        /// Save cache mapping metadata object
        /// </summary>
        private void SaveMetadata()
        {
            lock (threadlock)
            {
                LoadMetadata();

                dbPro.Save<CacheMapping>(cacheMapping);
            }
        }

        /// <summary>
        /// Save a cache object to the database
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheGuid"></param>
        /// <param name="info"></param>
        /// <param name="cacheObject"></param>
        protected override long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            object record;
            long totalSize;

            lock (threadlock)
            {
                Initialize();

                LoadMetadata();

                record = new CacheItem();

                if (cacheMapping.Map.ContainsKey(cacheGuid))
                {
                    ((CacheItem)record).Id = cacheMapping.Map[cacheGuid];
                }
                else
                {
                    // Placeholder Id of 0 reserves the key; the real Id is only known after the
                    // save.
                    cacheMapping.Map.Add(cacheGuid, 0);
                }

                ((CacheItem)record).CacheGuid = cacheGuid;
                ((CacheItem)record).Data = Serialize<T>(cacheObject);

                dbPro.Save<CacheItem>(record as CacheItem);
                // Records the Id the save assigned, so a later save of the same key updates that
                // record instead of adding one.
                cacheMapping.Map[cacheGuid] = (record as CacheItem).Id;

                // Reported size is the serialized bytes plus the info overhead, e.g. 200 data
                // bytes and a GetSize of 40 give 240.
                totalSize = ((CacheItem)record).Data.Length + info.GetSize();

            }

            return totalSize;
        }

        /// <summary>
        /// Load cache mapping metadata object
        /// </summary>
        private void LoadMetadata()
        {
            if (cacheMapping == null)
            {
                // The mapping always lives at Id 1; an empty database yields a fresh, empty
                // mapping.
                cacheMapping = dbPro.Load<CacheMapping>(1) ?? new CacheMapping();
            }
        }

        /// <summary>
        /// Load a cache object from the database
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheGuid"></param>
        protected override T LoadCacheObject<T>(string cacheGuid)
        {
            object record;
            T result = default(T);

            lock (threadlock)
            {
                Initialize();
                LoadMetadata();

                // Keys absent from the mapping are misses without any database read.
                if (!cacheMapping.Map.ContainsKey(cacheGuid))
                {
                    result = default(T);
                }
                else
                {
                    record = dbPro.Load<CacheItem>(cacheMapping.Map[cacheGuid]);

                    if (record is CacheItem)
                    {
                        try
                        {
                            result = this.Deserialize<T>((record as CacheItem).Data);
                        }
                        catch (Exception)
                        {
                            // A record that cannot be deserialized into T is treated as a cache
                            // miss and yields default(T).
                            return result;
                        }
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Remove an item from the database
        /// </summary>
        /// <param name="cacheGuid"></param>
        protected override void DeleteCacheObject(string cacheGuid)
        {
            lock (threadlock)
            {
                Initialize();

                LoadMetadata();
                if (cacheMapping.Map.ContainsKey(cacheGuid))
                {
                    // The item record and its mapping entry are removed together; the mapping is
                    // only persisted by the next SaveList.
                    dbPro.Delete<CacheItem>(cacheMapping.Map[cacheGuid]);
                    cacheMapping.Map.Remove(cacheGuid);
                }
            }

        }

        /// <summary>
        /// State of the provider
        /// </summary>
        internal sealed class ProviderSettings
        {
            internal bool isDirty;
            internal bool isInitialized;
            internal string databaseName;
        }

    }
}
