using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using System.IO;
using System.Security;

namespace TortaliaSoftware.Caching.CacheProviders
{
    public class IsolatedStorageProvider : StorageProvider
    {
        private long? _cachInfoBytes;

        /// <summary>
        /// Constructor
        /// </summary>
        public IsolatedStorageProvider()
            : this(String.Empty, String.Empty)
        {
        }

        /// <summary>
        /// Store to save
        /// </summary>
        private IsolatedStorageFile _store = IsolatedStorageFile.GetUserStoreForApplication();

        /// <summary>
        /// Path in store to cache files
        /// </summary>
        public string CachePath = @"CacheFiles/";

        /// <summary>
        /// Path in store to cache info(keys)
        /// </summary>
        public string CacheInfoListName = "CacheInfo.bin";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="userName">User name</param>
        /// <param name="licenseKey">License key</param>
        public IsolatedStorageProvider(String userName, String licenseKey)
            : base(userName, licenseKey)
        {
            //Set defaults
            MaxCacheItems = 10000;
            // Defaults are set after the base constructor runs, so they override whatever the base
            // class assigns.
            MaxMegabytes = 100;
        }

        private readonly object _locker = new object();

        /// <summary>
        /// Creates all directories in store and required files
        /// </summary>
        public override void Setup()
        {
            // Serializes directory creation with the other store operations that take this lock.
            lock (_locker)
            {
                if (!DirectoryExists(CachePath))
                {
                    CreateDirectory(CachePath);
                }
            }
        }

        /// <summary>
        /// Nothing to clean up for this provider
        /// </summary>
        protected override void Cleanup()
        {
        }

        /// <summary>
        /// See base class
        /// </summary>
        /// <returns></returns>
        protected override bool CustomScavenging()
        {
            bool itemsDeleted = false;

            // Holds the same lock as LoadList and SaveList, so the folder is not cleaned while the
            // index is being read or rewritten.
            lock (_locker)
            {
                //Cannot get lowest priority in a file based cached because we don't want
                //to cause an exception when the items in cache are 0
                Dictionary<string, string> listValidItems = new Dictionary<string, string>();

                //Get GUIDS of inmemory items so we don't remove those
                foreach (KeyValuePair<string, CacheInfo> keyPair in CacheInfoList)
                {
                    // Two keys may share a GUID; only the first key is recorded, which is enough
                    // because the lookup only needs the GUID.
                    if (!listValidItems.ContainsKey(keyPair.Value.CacheGuid))
                    {
                        listValidItems.Add(keyPair.Value.CacheGuid, keyPair.Value.CacheKey);
                    }
                }

                //No need to check if folder exists because we always call setup first
                String[] arrFiles = _store.GetFileNames(CachePath);
                arrFiles = arrFiles.Select(f => CachePath + f).ToArray();

                //Delete any object that doesn't not exist in our cache info list
                for (int i = 0; i < arrFiles.Length; i++)
                {
                    // The index file lives in the same folder as the cached objects, so any name
                    // matching its path is kept rather than treated as an orphan.
                    bool isValidCacheFile = arrFiles[i].Equals(CacheInfoListPath, StringComparison.OrdinalIgnoreCase);

                    if (!isValidCacheFile)
                    {
                        //Find object
                        if (!listValidItems.ContainsKey(StripGuid(arrFiles[i])))
                        {
                            // Set before the delete, so the method reports true whenever at least
                            // one orphan was found.
                            itemsDeleted = true;
                            DeleteFile(arrFiles[i]);
                        }
                    }
                }

            }

            return itemsDeleted;
        }

        /// <summary>
        /// This provider does not need these conversions because the date was already in raw format
        /// </summary>
        /// <returns></returns>
        protected override bool IsCacheChanged()
        {
            // Always false, so the base class never performs a conversion step for this provider.
            return false;
        }

        /// <summary>
        /// Loads the list of objects from cache
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<String, CacheInfo> LoadList()
        {
            Object cacheInfoList = null;
            lock (_locker)
            {
                // With no index file, or with an index that deserializes to null, the caller
                // always gets an empty dictionary, never null.
                cacheInfoList = new Dictionary<String, CacheInfo>();

                if (FileExists(CacheInfoListPath))
                {
                    cacheInfoList = Deserialize<Dictionary<String, CacheInfo>>(ReadAllBytes(CacheInfoListPath));

                    if (cacheInfoList == null)
                    {
                        cacheInfoList = new Dictionary<String, CacheInfo>();
                    }
                }
            }

            // The local is typed as Object, so this cast restores the dictionary type; it holds
            // only dictionaries at this point.
            return (cacheInfoList as Dictionary<String, CacheInfo>);
        }

        /// <summary>
        /// Saves the list of objects in cache
        /// </summary>
        /// <param name="cacheInfoList"></param>
        protected override void SaveList(Dictionary<String, CacheInfo> cacheInfoList)
        {
            lock (_locker)
            {
                // The whole index is serialized and written in one call, replacing the previous
                // file.
                WriteAllBytes(CacheInfoListPath, Serialize(cacheInfoList));
            }
        }

        /// <summary>
        /// Loads an object from store
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheGuid"></param>
        /// <returns></returns>
        protected override T LoadCacheObject<T>(String cacheGuid)
        {
            // Object files are named by GUID plus the cached-file extension inside CachePath, the
            // same shape StripGuid reverses.
            String filePath = CachePath + cacheGuid + KConstants.CachedFileExtension;

            if (!FileExists(filePath))
            {
                // A missing object file yields default(T), which is null for reference types,
                // instead of throwing.
                return default(T);
            }

            return Deserialize<T>(ReadAllBytes(filePath));
        }

        /// <summary>
        /// Deletes a single object in cache
        /// </summary>
        /// <param name="cacheGuid"></param>
        protected override void DeleteCacheObject(String cacheGuid)
        {
            String filePath = CachePath + cacheGuid + KConstants.CachedFileExtension;

            if (FileExists(filePath))
            {
                DeleteFile(filePath);
            }
        }

        /// <summary>
        /// Removes the GUID from the file name
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private String StripGuid(String fileName)
        {
            // Removes the folder prefix and the cached-file extension, so "CacheFiles/abc" plus
            // the extension becomes "abc", matching the CacheGuid values in the index.
            return fileName.Replace(CachePath, String.Empty).Replace(KConstants.CachedFileExtension, String.Empty);
        }

        /// <summary>
        /// Writes a file
        /// </summary>
        /// <param name="path"></param>
        /// <param name="bytes"></param>
        private void WriteAllBytes(String path, Byte[] bytes)
        {
            // FileMode.Create truncates an existing file, so a shorter payload leaves no trailing
            // bytes from an older version.
            using (var fileStream = new IsolatedStorageFileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, _store))
            {
                fileStream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Reads all bytes from a file
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private Byte[] ReadAllBytes(String path)
        {
            var stream = new MemoryStream();

            //Process the file in chunks to not overwhelm the limitations of the store
            var buffer = new Byte[32 * 1024];

            using (var fileStream = new IsolatedStorageFileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, _store))
            {
                int count;

                // Read may return fewer bytes than requested, so only count bytes are copied on
                // each pass until it returns 0.
                while ((count = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    stream.Write(buffer, 0, count);
                }
            }

            stream.Seek(0, SeekOrigin.Begin);

            return stream.ToArray();
        }

        /// <summary>
        /// Full path to cache info on disk
        /// </summary>
        private String CacheInfoListPath
        {
            get
            {
                return CachePath + CacheInfoListName;
            }
        }

        /// <summary>
        /// Returns true if a directory exists
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool DirectoryExists(String path)
        {
            // Existence is judged by GetFileNames returning at least one match, so a folder with
            // no files reports false and Setup calls CreateDirectory again.
            return _store.GetFileNames(path).Length > 0;
        }

        /// <summary>
        /// Creates a directory
        /// </summary>
        /// <param name="path"></param>
        private void CreateDirectory(String path)
        {
            _store.CreateDirectory(path);
        }

        /// <summary>
        /// Deletes a file
        /// </summary>
        /// <param name="file"></param>
        private void DeleteFile(String file)
        {
            _store.DeleteFile(file);
        }


        /// <summary>
        /// Returns true if a file exists
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool FileExists(String path)
        {
            // A path counts as a file only when GetFileNames finds a match for it.
            return _store.GetFileNames(path).Length > 0;
        }
    }
}
