using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.IO;
using TortaliaSoftware.Serialization;
using System.Runtime.CompilerServices;

namespace TortaliaSoftware.Caching.CacheProviders
{
    ///<summary>
    /// A caching provider implemented with Isolated Storage.  This is the easiest provider to implement and use.  
    /// </summary>
    public class IsolatedStorageProvider : StorageProvider
    {
        #region Fields
        /// <summary>
        /// The path where cache files are saved for this cache run
        /// </summary>
        public string CachePath;

        /// <summary>
        /// The cache info list file name that contains all items to expiration and dependency info for each cache item
        /// </summary>
        public string CacheInfoListName;

        /// <summary>
        /// Lock object guarding access to the store
        /// </summary>
        private readonly object _syncRoot;
        #endregion

        #region Ctor
        /// <summary>
        /// Ctor for the isolated storage cache provider
        /// </summary>
        public IsolatedStorageProvider()
            : this(string.Empty, string.Empty)
		{
            
		}

        /// <summary>
        /// Ctor which accepts a database username and license key, which are optional for the evaluation
        /// </summary>
        /// <param name="userName">A database username from your purchase</param>
        /// <param name="licenseKey">A database license key from your purchase</param>
        public IsolatedStorageProvider(string userName, string licenseKey)
            : base(userName, licenseKey)
        {
            _store = IsolatedStorageFile.GetUserStoreForApplication();
            CachePath = Util.GetCachePath(null);
            CacheInfoListName = Util.GetCacheInfoListName(null);
            _syncRoot = new object();
            // These are the default caps on item count and total size, here 10,000 items and 100
            // MB.
            MaxCacheItems = 10000;
            MaxMegabytes = 100;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Setup code for the cache
        /// </summary>
        public override void Setup()
        {
            lock (_syncRoot)
            {
                // Creating the directory only when it is missing keeps repeated Setup calls
                // harmless.
                if (!DirectoryExists(CachePath))
                {
                    CreateDirectory(CachePath);
                }
            }
        }

        /// <summary>
        /// Cleanup code for the cache
        /// </summary>
        protected override void Cleanup()
        {

        }

        /// <summary>
        /// Perform custom code to cleanup the cache
        /// </summary>
        /// <returns>True if the base CacheCleanup code should run</returns>
        protected override bool CustomScavenging()
        {
            // Stays false when every file on disk is either the index or an item the index still
            // refers to.
            bool delete = false;

            lock (_syncRoot)
            {
                //First, remove all the esoteric files that may exist
                //These files should be deleted, but sometimes aren't
                var cacheKeys = new Dictionary<string, string>();

                foreach (var item in CacheInfoList)
                {
                    // Two index entries may share a guid, and Add would throw on a repeated key,
                    // so only the first is kept.
                    if (cacheKeys.ContainsKey(item.Value.CacheGuid) == false)
                        cacheKeys.Add(item.Value.CacheGuid, item.Value.CacheKey);
                }
                
                // Every file in the cache directory is checked against the guids gathered above,
                // so any file whose name without extension is not a known guid is treated as a
                // leftover.
                var objs = _store.GetFileNames(Path.Combine(CachePath, "*"));


                for (int i = 0; i < objs.Length; i++)
                {
                    string file = objs[i] as string;

                    // The index file sits in the same directory as the item files, so it is
                    // skipped here; otherwise its name would not match any item guid and it would
                    // be deleted along with the leftovers.
                    if (file.ToLower() != CacheInfoListName.ToLower())
                    {
                        if (cacheKeys.ContainsKey(Path.GetFileNameWithoutExtension(file)) == false)
                        {
                            // Reported as true only when at least one leftover file was removed,
                            // which signals that the base cleanup should run.
                            delete = true;
                            // GetFileNames returns bare names, so the cache directory is joined
                            // back on to delete by the full path.
                            DeleteFile(Path.Combine(CachePath, file));
                        }
                    }

                }
            }

            return delete;
        }

        /// <summary>
        /// Tell if the cache has changed
        /// </summary>
        /// <returns>False all the time</returns>
        protected override bool IsCacheChanged()
        {
            //Not needed in this provider
            return false;
        }

        /// <summary>
        /// Load the cache info list into the cache
        /// </summary>
        /// <returns>A dictionary representing that info list</returns>
        protected override Dictionary<string, CacheInfo> LoadList()
        {
            Dictionary<string, CacheInfo> list;

            lock (_syncRoot)
            {
                if (FileExists(CacheInfoListPath))
                {
                    // An index that deserializes to null is replaced with an empty list, so
                    // callers never get null back.
                    list = Deserialize<Dictionary<string, CacheInfo>>(ReadAllBytes(CacheInfoListPath)) as Dictionary<string, CacheInfo>;

                    if (list == null)
                        list = new Dictionary<string, CacheInfo>();
                }
                else
                {
                    // When there is no index file, as on a first run, the cache starts out empty.
                    list = new Dictionary<string, CacheInfo>();
                }
                

                return list;
            }
        }

        /// <summary>
        /// Save the cache info list
        /// </summary>
        /// <param name="cacheInfoList">A dictionary of cache infos</param>
        protected override void SaveList(Dictionary<string, CacheInfo> cacheInfoList)
        {
            lock (_syncRoot)
            {
                WriteAllBytes(CacheInfoListPath, Serialize(cacheInfoList));              
            }
        }

        /// <summary>
        /// Save a share item to the cache
        /// </summary>
        /// <typeparam name="T">Type to save</typeparam>
        /// <param name="cacheGuid">Unique key to save with</param>
        /// <param name="info">Cache info to save</param>
        /// <param name="cacheObject">Object instance to save</param>
        /// <returns>The number of additional bytes used for caching this object</returns>
        protected override long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            string cacheFile = Path.Combine(CachePath, cacheGuid) + Util.GetCacheExtension();
            var objects = Serialize(cacheObject);
            WriteAllBytes(cacheFile, objects);

            //Cache the length of the cache info object
            if (_cachInfoBytes == null)
                _cachInfoBytes = (long)Serialize(info).Length;

            // An item's cost is its own file plus one index entry; for example, a 2,000 byte
            // object with a 150 byte info counts as 2,150 bytes.
            info.BytesUsed = objects.Length + _cachInfoBytes.Value;

            return info.BytesUsed;
        }

        /// <summary>
        /// Called to load the cache object from the store
        /// </summary>
        /// <typeparam name="T">The type expected</typeparam>
        /// <param name="cacheGuid">The key for the object</param>
        /// <returns>The desrialized object</returns>
        protected override T LoadCacheObject<T>(string cacheGuid)
        {
            string cacheFile = Path.Combine(CachePath, cacheGuid) + Util.GetCacheExtension();

            // A missing item file yields default(T), which is null for reference types, instead of
            // an exception, so the caller has to treat that as a cache miss.
            if (FileExists(cacheFile) == false)
                return default(T);

            return Deserialize<T>(ReadAllBytes(cacheFile));
        }

        /// <summary>
        /// Remove an object from the store
        /// </summary>
        /// <param name="cacheGuid">The unique key to remove</param>
        protected override void DeleteCacheObject(string cacheGuid)
        {
            string cacheFile = Path.Combine(CachePath, cacheGuid) + Util.GetCacheExtension();

            if (FileExists(cacheFile))
                DeleteFile(cacheFile);
        }
        #endregion

        #region Private Methods

        private void WriteAllBytes(string path, byte[] bytes)
        {
            // FileMode.Create truncates an existing file, so a rewritten item or index never keeps
            // stale trailing bytes from a longer earlier version.
            using (var isf = new IsolatedStorageFileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, _store))
            {
                isf.Write(bytes, 0, bytes.Length);
            }
        }

        private byte[] ReadAllBytes(string path)
        {
            int bytesRead;
            Stream ms = new MemoryStream();
            byte[] buffer = new byte[32 * 1024];

            using (var isf = new IsolatedStorageFileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, _store))
            {

                // The file is copied in 32 KB pieces until Read returns zero, because one Read
                // call may return fewer bytes than the file holds.
                while ((bytesRead = isf.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, bytesRead);
                }
            }

            // ToArray copies the whole buffer no matter where the stream position is, so this seek
            // does not change the result.
            ms.Seek(0, SeekOrigin.Begin);
            return (ms as MemoryStream).ToArray();
        }

        private string CacheInfoListPath
        {

            get { return Path.Combine(CachePath, CacheInfoListName); }
        }
        
        private bool DirectoryExists(string path)
        {
            return (_store.DirectoryExists(path));
        }

        private void CreateDirectory(string path)
        {
            _store.CreateDirectory(path);
        }

        private void DeleteFile(string file)
        {
            _store.DeleteFile(file);
        }

        private bool FileExists(string path)
        {
            return _store.FileExists(path);
        }
        #endregion
    }
}
