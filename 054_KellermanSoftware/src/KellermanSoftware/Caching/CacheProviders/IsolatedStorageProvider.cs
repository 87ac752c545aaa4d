using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using KellermanSoftware.Licensing;
using KellermanSoftware.Serialization;
namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    /// Caches to the Isolated Storage
    /// </summary>
    public class IsolatedStorageProvider : StorageProvider
    {
        #region Constructors


        /// <summary>
        /// Constructor
        /// </summary>
        public IsolatedStorageProvider()
            : this(string.Empty, string.Empty)
        { }

        /// <summary>
        /// See the base class for setting the username and license key
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="licenseKey"></param>
        public IsolatedStorageProvider(string userName, string licenseKey)
            : base(userName, licenseKey)
        {
            _isolatedStorageFile = IsolatedStorageFile.GetUserStoreForAssembly();
            CachePath = "IsolatedStorageProvider";
            CacheInfoListName = "CacheInfo.dat";
            _lockObject = new object();
            // The defaults are 10,000 items and 100 megabytes. The store is opened once per
            // provider and reused for every operation.
            MaxCacheItems = 10 * 1000;
            MaxMegabytes = 100;
        }
        #endregion
        #region Members
        /// <summary>
        /// Cache bytes required to save the cache info object.  Set once and assumed to be constant
        /// </summary>
        private long? _cachInfoBytes = null;
        /// <summary>
        /// Directory on disk we are writing to
        /// </summary>
        public string CachePath;
        /// <summary>
        /// File name to save the cache info
        /// </summary>
        public string CacheInfoListName;
        /// <summary>
        /// Isolated storage store of the application
        /// </summary>
        private IsolatedStorageFile _isolatedStorageFile;
        /// <summary>
        /// Object used to synchronize access to the storage
        /// </summary>
        private object _lockObject;
        #endregion

        #region Public Methods
        /// <summary>
        /// Executed during cache startup
        /// </summary>
        /// <remarks>Only 1 thread will execute this at a time</remarks>
        /// <exception cref="IsolatedStorageException"/>
        public override void Setup()
        {
            lock (_lockObject)
            {
                // This creates the cache directory on startup so that later file writes under
                // CachePath have a parent directory.
                if (!DirectoryExists(CachePath))
                {
                    CreateDirectory(CachePath);
                }
            }

        }

        /// <summary>
        /// Executed during cache shutdown
        /// </summary>
        /// <remarks>Only 1 thread will execute this at a time</remarks>
        protected override void Cleanup()
        {
            //Nothing to cleanup
        }

        /// <summary>
        /// Custom scavenging outside the 25% limits.  This method is only called once per object change. 
        /// </summary>
        /// <returns>Returns true if scavenging occurred</returns>
        /// <remarks>Only 1 thread will execute this at a time</remarks>
        protected override bool CustomScavenging()
        {
            bool deletedCacheFiles = false;
            lock (_lockObject)
            {

                // This dictionary is used as a set of the guids still referenced by the index. A
                // guid shared by several entries is added only once, keeping its first key.
                var customScavenging = new Dictionary<string, string>();
                foreach (KeyValuePair<string, CacheInfo> pair in CacheInfoList)
                {
                    if (!customScavenging.ContainsKey(pair.Value.CacheGuid))
                        customScavenging.Add(pair.Value.CacheGuid, pair.Value.CacheKey);
                }

                // Only .dat files directly in the cache directory are candidates for deletion.
                string[] filePaths = _isolatedStorageFile.GetFileNames(CachePath + "/*.dat");
                foreach (string fileName in filePaths)
                {
                    // The store returns bare names; the path joins them to the cache directory.
                    string file = Path.Combine(CachePath, fileName);

                    // The index file also ends in .dat, so it is skipped here to avoid deleting
                    // it.
                    if (file == CacheInfoListPath)
                        continue;

                    // A file is kept when its name, with ".dat" removed, equals a guid in the
                    // index. Every other .dat file is deleted.
                    if (customScavenging.ContainsKey(Path.GetFileNameWithoutExtension(fileName)))
                        continue;

                    // This becomes true as soon as any file is deleted, even if later deletions
                    // throw.
                    deletedCacheFiles = true;
                    DeleteFile(file);
                }


                return deletedCacheFiles;
            }
        }

        /// <summary>
        /// Indicates if the cache info list has been updated by another thread
        /// </summary>
        /// <returns></returns>
        protected override bool IsCacheChanged()
        {
            // This always reports unchanged, so a reload is never requested for changes made
            // elsewhere.
            return false;
        }

        /// <summary>
        /// Loads the cache info from disk
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<string, CacheInfo> LoadList()
        {
            Dictionary<string, CacheInfo> list;
            lock (_lockObject)
            {
                list = new Dictionary<string, CacheInfo>();
                // With no index file yet, as on first run or after clearing storage, the cache
                // starts empty.
                if (!FileExists(CacheInfoListPath))
                    return list;

                list = Deserialize<Dictionary<string, CacheInfo>>(ReadAllBytes(CacheInfoListPath));
                // A null or non-dictionary deserialization result yields an empty list instead of
                // null.
                if (list is Dictionary<string, CacheInfo>)
                {
                    return list;
                }
                else
                {
                    return new Dictionary<string, CacheInfo>();
                }
            }


        }

        /// <summary>
        /// Saves the cache info to disk
        /// </summary>
        /// <param name="cacheInfoList"></param>
        protected override void SaveList(Dictionary<string, CacheInfo> cacheInfoList)
        {
            lock (_lockObject)
            {
                WriteAllBytes(CacheInfoListPath, Serialize(cacheInfoList));
            }
        }

        /// <summary>
        /// Save an object to the disk
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheGuid"></param>
        /// <param name="info"></param>
        /// <param name="cacheObject"></param>
        /// <returns></returns>
        protected override long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            // Each object lives in its own file named by its cache guid plus ".dat" inside
            // CachePath. LoadCacheObject, DeleteCacheObject and scavenging all rely on this same
            // naming.
            string path = Path.Combine(CachePath, cacheGuid + ".dat");
            byte[] bytes = Serialize(cacheObject);
            WriteAllBytes(path, bytes);

            if (!_cachInfoBytes.HasValue)
            {
                // The serialized size of the first CacheInfo is measured once and reused for every
                // later item. For example, a 1000 byte object with a 200 byte info gives BytesUsed
                // 1200.
                _cachInfoBytes = Serialize(info).Length;
            }

            // BytesUsed counts the object's file plus one index entry, so size limits include the
            // index overhead.
            info.BytesUsed = bytes.Length + _cachInfoBytes.Value;

            return info.BytesUsed;
        }

        /// <summary>
        /// Load an object from disk
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheGuid"></param>
        /// <returns></returns>
        protected override T LoadCacheObject<T>(string cacheGuid)
        {
            string path = Path.Combine(CachePath, cacheGuid + ".dat");

            // A missing file returns default(T), which is null for reference types, rather than
            // throwing.
            if (FileExists(path))
            {
                return Deserialize<T>(ReadAllBytes(path));
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Delete an object from disk
        /// </summary>
        /// <param name="cacheGuid"></param>
        protected override void DeleteCacheObject(string cacheGuid)
        {
            string path = Path.Combine(CachePath, cacheGuid + ".dat");

            // Deleting an object whose file is already gone is a no-op.
            if (FileExists(path))
            {
                DeleteFile(path);
            }

        }
        #endregion
        #region Private Methods
        private void WriteAllBytes(string path, byte[] bytes)
        {
            // FileMode.Create truncates an existing file, so a shorter new payload leaves no old
            // trailing bytes. FileShare.None blocks other access while writing.
            using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, _isolatedStorageFile))
            {

                stream.Write(bytes, 0, bytes.Length);
            }

        }

        private byte[] ReadAllBytes(string path)
        {

            int bytesRead;
            using (MemoryStream memory = new MemoryStream())
            {
                // The file is read in 32 KB chunks until Read returns 0, so files of any length
                // are copied whole.
                byte[] buffer = new byte[32768];

                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, _isolatedStorageFile))
                {
                    while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        memory.Write(buffer, 0, bytesRead);
                    }
                }


                memory.Seek(0, SeekOrigin.Begin);
                byte[] returnBytes = memory.ToArray();
                return returnBytes;
            }

        }

        string CacheInfoListPath
        {
            get
            {
                return Path.Combine(CachePath, CacheInfoListName);
            }
        }

        /// <summary>
        /// Determines if a directory exists
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        bool DirectoryExists(string path)
        {
            return _isolatedStorageFile.DirectoryExists(path);
        }


        /// <summary>
        /// Creates a directory
        /// </summary>
        /// <param name="path"></param>
        void CreateDirectory(string path)
        {
            _isolatedStorageFile.CreateDirectory(path);
        }

        /// <summary>
        /// Deletes a file
        /// </summary>
        /// <param name="file"></param>
        void DeleteFile(string file)
        {
            _isolatedStorageFile.DeleteFile(file);
        }


        /// <summary>
        /// Determines if a file exists
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        bool FileExists(string path)
        {
            return _isolatedStorageFile.FileExists(path);
        }
        #endregion

    }
}
