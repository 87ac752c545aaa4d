/*
 * Stores cache entries as files in the application's per-user isolated storage, with one file per
 * cache guid plus a single serialized list of CacheInfo records. Setup creates the directory that
 * every other path is built under. LoadList and SaveList read and write the info list, while
 * SaveCacheObject, LoadCacheObject and DeleteCacheObject handle the per-guid object files.
 * CustomScavenging compares the directory listing with the in-memory info list and deletes
 * orphaned object files. The list, setup and scavenging steps share one lock, and all file access
 * goes through one isolated storage handle.
 */
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.IO;

namespace TortaliaSoftware.Caching.CacheProviders
{
    public class IsolatedStorageProvider : StorageProvider
    {
        /// <summary>
        /// Chains to the two-argument constructor with empty credentials, so the same default
        /// limits apply.
        /// </summary>
        public IsolatedStorageProvider()
            : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// The single user- and application-scoped store handle used by every file and directory
        /// call below.
        /// </summary>
        private IsolatedStorageFile _file = IsolatedStorageFile.GetUserStoreForApplication();
        /// <summary>
        /// Holds both the object files and the info list, so changing it after Setup points later
        /// calls at a directory Setup did not create.
        /// </summary>
        public string CachePath = "isoCache";
        public string CacheInfoListName = "isoList";
        /// <summary>
        /// Keeps Setup, LoadList, SaveList and CustomScavenging from running at the same time as
        /// each other.
        /// </summary>
        private readonly object _locker = new object();
        /// <summary>
        /// Serialized length of the first CacheInfo passed to SaveCacheObject, measured once and
        /// reused for every later size calculation.
        /// </summary>
        private long? _cacheInfoLength;

        public IsolatedStorageProvider(string userName, string licenseKey) : base(userName, licenseKey)
        {
            MaxCacheItems = 10000;
            MaxMegabytes = 100;
        }

        public override void Setup()
        {
            lock (_locker)
            {
                if (!DirectoryExists(CachePath))
                {
                    // Object and list files are written under CachePath, so the directory must
                    // exist before any save.
                    CreateDirectory(CachePath);
                }

            }
        }

        protected override void Cleanup()
        {
            // Not applicable
        }

        protected override bool CustomScavenging()
        {
            lock (_locker)
            {
                //Track if we scavenge
                bool removed = false;

                //We are only removed files no directories
                Dictionary<string, string> cacheGuidCheck = new Dictionary<string, string>();

                // Several keys can share one guid, and only guid membership matters here, so only
                // the first key seen for each guid is kept.
                foreach (KeyValuePair<string, CacheInfo> kvp in CacheInfoList)
                {
                    //Keep only 1 CacheInfo per cache guid
                    if (cacheGuidCheck.ContainsKey(kvp.Value.CacheGuid))
                        continue;

                    cacheGuidCheck.Add(kvp.Value.CacheGuid, kvp.Value.CacheKey);
                }

                // Returns bare file names rather than paths, which is why the directory prefix is
                // added again before deleting.
                string[] fileNames = _file.GetFileNames(CachePath + "/*");

                foreach (string file in fileNames)
                {
                    //Skip the cache info list itself
                    if (file == CacheInfoListName)
                    {
                        // The info list lives in the same directory and is not named after a guid,
                        // so without this skip it would be deleted as an orphan.
                        continue;
                    }

                    //Not in our cache info list so delete it
                    if (!cacheGuidCheck.ContainsKey(Path.GetFileNameWithoutExtension(file)))
                    {
                        // A file whose name without extension is not a listed guid, such as one
                        // left from a removed entry, is deleted, and the pass then returns true.
                        removed = true;
                        DeleteFile(CachePath + "/" + file);
                    }
                }

                return removed;
            }

        }

        protected override bool IsCacheChanged()
        {
            return false;
        }

        protected override Dictionary<string, CacheInfo> LoadList()
        {
            lock (_locker)
            {

                // On a first run there is no list file, so an empty list is returned instead of an
                // error.
                if (!FileExists(FullCacheInfoListName))
                {
                    return new Dictionary<string, CacheInfo>();
                }

                Dictionary<string, CacheInfo> cacheInfoList = Deserialize<Dictionary<string, CacheInfo>>(LoadFile(FullCacheInfoListName));

                // A null result from deserialization is also replaced, so callers always receive a
                // dictionary.
                if (cacheInfoList == null)
                {
                    cacheInfoList = new Dictionary<string, CacheInfo>();
                }

                return cacheInfoList;
            }
        }

        protected override void SaveList(Dictionary<string, CacheInfo> cacheInfoList)
        {
            lock (_locker)
            {
                SaveFile(FullCacheInfoListName, Serialize(cacheInfoList));
            }
        }

        protected override long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            // Each object gets its own file inside CachePath, named as the guid plus the record
            // extension.
            string fullFile = CachePath + "/" + cacheGuid + CacheInfoRecord.Extension;
            //Serialize the contents
            byte[] data = Serialize(cacheObject);

            //Save the contents
            SaveFile(fullFile, data);

            // Later items reuse the first measured size instead of serializing their own info.
            if (_cacheInfoLength == null)
            {
                //Calculate the length of the cache info bytes
                _cacheInfoLength = Serialize(info).Length;
            }

            //Update the total bytes used in the cache info object
            info.BytesUsed = data.Length + _cacheInfoLength.Value;

            // For example, 500 bytes of object data plus a 120-byte first info give BytesUsed of
            // 620.
            return info.BytesUsed;
        }

        private void SaveFile(string fullFilePath, byte[] data)
        {
            // FileMode.Create truncates an existing file, so saving a guid or the list again
            // replaces the old contents.
            using (IsolatedStorageFileStream dataFile = new IsolatedStorageFileStream(fullFilePath, FileMode.Create, FileAccess.Write, FileShare.None, _file))
            {
                dataFile.Write(data, 0, data.Length);
            }
        }

        private byte[] LoadFile(string fullFilePath)
        {
            MemoryStream memoryStream = new MemoryStream();
            byte[] files = new byte[32 * 1024]; //32kb buffers works generally

            using (IsolatedStorageFileStream dataFile = new IsolatedStorageFileStream(fullFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, _file))
            {
                int length;
                // Reads in 32 KB chunks until Read returns 0, appending only the bytes actually
                // read from each chunk.
                while ((length = dataFile.Read(files, 0, files.Length)) > 0)
                {
                    memoryStream.Write(files, 0, length);
                }
            }

            memoryStream.Seek(0, SeekOrigin.Begin);
            return memoryStream.ToArray();
        }

        protected override T LoadCacheObject<T>(string cacheGuid)
        {
            string fullFilePath = CachePath + "/" + cacheGuid + CacheInfoRecord.Extension;

            // A missing file, for example one removed by scavenging, yields the type's default
            // value instead of an exception.
            if (!FileExists(fullFilePath))
            {
                return default(T);
            }

            //Return the deserialized object
            return Deserialize<T>(LoadFile(fullFilePath));
        }

        protected override void DeleteCacheObject(string cacheGuid)
        {
            string fullFile = CachePath + "/" + cacheGuid + CacheInfoRecord.Extension;

            //Be sure the file exists
            if (FileExists(fullFile))
            {
                DeleteFile(fullFile);
            }
        }

        private string FullCacheInfoListName
        {
            get
            {
                // The list file sits directly beside the object files, which is why scavenging
                // skips it by name.
                return CachePath + "/" + CacheInfoListName;
            }
        }

        private bool DirectoryExists(string directory)
        {
            return _file.DirectoryExists(directory);
        }

        private void CreateDirectory(string directory)
        {
            _file.CreateDirectory(directory);
        }

        private void DeleteFile(string file)
        {
            _file.DeleteFile(file);
        }

        private bool FileExists(string file)
        {
            return _file.FileExists(file);
        }
    }

}
