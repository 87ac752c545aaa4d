/*
 * Stores cache entries as files in one directory: each object is serialized to a file named after
 * its guid with a .data extension, and a separate serialized index maps keys to CacheInfo records.
 * The StorageProvider base works with it through LoadList and SaveList for the index, the object
 * methods for payloads, and IsCacheChanged to decide when the index must be reread. _lastSync
 * holds when this instance last read or wrote the index. Index and scavenging work holds _locker,
 * but the per-object methods take no lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using KellermanSoftware.Serialization;

namespace KellermanSoftware.Caching.CacheProviders
{
    public partial class FileCacheProvider : StorageProvider
    {

        public string CachePath;
        public string CacheInfoListName;
        private DateTime _lastSync;
        private readonly object _locker;
        private readonly string _defaultCachePath;

        public FileCacheProvider()
            : this(string.Empty, string.Empty)
        {

        }

        public FileCacheProvider(string userName, string licenseKey)
            : base(userName, licenseKey)
        {
            // Both paths end with a directory separator, and Setup compares them by plain string
            // equality.
            _defaultCachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "KellermanSoftware", "FilesCache") + Path.DirectorySeparatorChar.ToString();
            CachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "KellermanSoftware", "FilesCache") + Path.DirectorySeparatorChar.ToString();
            CacheInfoListName = "Cache List.txt";
            _lastSync = DateTime.MinValue;
            _locker = new object();

            MaxCacheItems = 10000;
            MaxMegabytes = 100;
        }

        /// <summary>
        /// With the default name the index does not end in .data, so the *.data searches below skip
        /// it.
        /// </summary>
        private string CacheInfoListPath { get { return Path.Combine(CachePath, CacheInfoListName); } }

        protected override bool CustomScavenging()
        {
            bool needsScavenging = false;
            
            lock (_locker)
            {
                // Collects every guid the index still references; when a guid repeats, the first
                // key is kept.
                Dictionary<string, string> cacheGuids;

                cacheGuids = new Dictionary<string, string>();

                foreach (var item in CacheInfoList)
                {
                    if (!cacheGuids.ContainsKey(item.Value.CacheGuid))
                        cacheGuids.Add(item.Value.CacheGuid, item.Value.CacheKey);
                }

                var files = Directory.GetFiles(CachePath, "*.data", System.IO.SearchOption.TopDirectoryOnly);
                foreach (var file in files)
                {
                    //Prevent cache info list from getting deleted
                    if (file == CacheInfoListPath)
                        continue;

                    // The file stem is matched against the guids, so "abc.data" is kept only while
                    // "abc" is in the index.
                    if (!cacheGuids.ContainsKey(Path.GetFileNameWithoutExtension(file)))
                    {
                        needsScavenging = true;
                        File.Delete(file);
                    }
                }
            }

            // True only if at least one orphaned file was deleted.
            return needsScavenging;
        }

        public override void Setup()
        {
            lock (_locker)
            {
                // Only the default directory is created; a custom CachePath must already exist.
                if (CachePath != _defaultCachePath)
                    return;

                if (Directory.Exists(CachePath))
                    return;

                Directory.CreateDirectory(CachePath);
            }
        }

        protected override void Cleanup()
        {
        }

        public override void ClearAll()
        {
            lock (_locker)
            {
                // The index is reset before the payload files are removed.
                NewList();
                var files = Directory.GetFiles(CachePath, "*.data", System.IO.SearchOption.TopDirectoryOnly);
                foreach (var file in files)
                {
                    File.Delete(file);
                }
            }
        }

        protected override bool IsCacheChanged()
        {
            bool changed;

            lock (_locker)
            {
                if (!File.Exists(CacheInfoListPath))
                {
                    changed = false;
                    return changed;
                }

                // Compares local times; with _lastSync still at MinValue, any existing index
                // counts as changed.
                if (_lastSync < File.GetLastWriteTime(CacheInfoListPath))
                {
                    changed = true;
                    return changed;
                }

                changed = false;
            }

            return changed;
        }

        protected override Dictionary<string, CacheInfo> LoadList()
        {
            Dictionary<string, CacheInfo> list;

            lock (_locker)
            {
                list = new Dictionary<string, CacheInfo>();

                // A missing index gives an empty list and leaves _lastSync unchanged.
                if (!File.Exists(CacheInfoListPath))
                {
                    list = new Dictionary<string, CacheInfo>();
                    return list;
                }

                list = Deserialize<Dictionary<string,CacheInfo>>(File.ReadAllBytes(CacheInfoListPath));

                // The is test is false for null, so a null result from Deserialize becomes an
                // empty list.
                if (!(list is Dictionary<string, CacheInfo>))
                {
                    list = new Dictionary<string, CacheInfo>();
                }

                _lastSync = DateTime.Now;
            }
            return list;
        }

        protected override void SaveList(Dictionary<string, CacheInfo> cacheInfoList)
        {
            lock (_locker)
            {
                File.WriteAllBytes(CacheInfoListPath, Serialize(cacheInfoList));
                _lastSync = DateTime.Now;
            }
        }

        protected override long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            string filePath = Path.Combine(CachePath, cacheGuid + ".data");
            byte[] objectBytes = Serialize(cacheObject);
            File.WriteAllBytes(filePath, objectBytes);

            // One serialized CacheInfo is measured once and reused for every entry, e.g. a 500
            // byte object with a 120 byte record reports 620.
            if (!_cachInfoBytes.HasValue)
            {
                byte[] infoBytes = Serialize(info);
                _cachInfoBytes = infoBytes.Length;
            }
            
            info.BytesUsed = objectBytes.Length + _cachInfoBytes.Value;
            
            return info.BytesUsed;
        }

        protected override T LoadCacheObject<T>(string cacheGuid)
        {
            string filePath = Path.Combine(CachePath, cacheGuid + ".data");

            // A missing file returns default(T), which is null for reference types.
            if (!File.Exists(filePath))
            {
                return default(T);
            }

            return Deserialize<T>(File.ReadAllBytes(filePath));
        }

        protected override void DeleteCacheObject(string cacheGuid)
        {
            string filePath = Path.Combine(CachePath, cacheGuid + ".data");

            // Deleting an absent file does nothing.
            if (!File.Exists(filePath))
            {
                return;
            }

            File.Delete(filePath);
        }
    }
}
