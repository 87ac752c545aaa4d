/*
 * Stores each cached object as its own XML file in CachePath, named after its cache GUID, and
 * keeps the key-to-CacheInfo list in one more XML file in the same folder. LoadList and SaveList
 * read and write that list and stamp _lastSync. IsCacheChanged compares _lastSync with the list
 * file's write time to detect a change made by another writer. Object files are written, read and
 * deleted by GUID, and CustomScavenging deletes any XML file whose GUID no longer appears in the
 * list. Setup must run first when CachePath is left at its default, since it is what creates the
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace KellermanSoftware.NetCachingLibrary
{
    /// <summary>
    /// .NET File Cache Provider
    /// Performs saving and loading using xml files on disk
    /// </summary>
    public class FileCacheProvider : StorageProvider
    {
        #region Variables

        /// <summary>
        /// Kept separate from _cachePath so Setup can tell whether the path is still the default
        /// one.
        /// </summary>
        private string _defaultCachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NetCachingLibrary");
        private string _cachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NetCachingLibrary");

        private string _cacheInfoListName = "cacheList.xml";

        /// <summary>
        /// Time of this instance's last list load or save. It stays MinValue until then, so any
        /// existing list file counts as changed.
        /// </summary>
        private DateTime _lastSync = DateTime.MinValue;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public FileCacheProvider()
		    : this(String.Empty, String.Empty) { }

        /// <summary>
        /// Constructor
        /// </summary>
        public FileCacheProvider(String userName, String licenseKey)
            : base(userName, licenseKey)
        {
            // Provider defaults: asynchronous save and delete, at most 10000 items and 100
            // megabytes.
            IsAsyncSaveAndDelete = true;
            MaxCacheItems = 10000;
            MaxMegabytes = 100;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Thread Name
        /// </summary>
        public override String ThreadName
        {
            get { return "File-Based Cache Clean Up"; }
        }

        /// <summary>
        /// Location of all disk cache files
        /// </summary>
        public String CachePath
        {
            get { return _cachePath; }
            set { _cachePath = value; }
        }

        /// <summary>
        /// Name of the master list
        /// </summary>
        public String CacheInfoListName
        {
            get { return _cacheInfoListName; }
            set { _cacheInfoListName = value; }
        }

        /// <summary>
        /// Return the full filename and path to the cached list
        /// </summary>
        private String CacheInfoListPath
        {
            get { return Path.Combine(_cachePath, _cacheInfoListName); }
        }

        #endregion

        #region File Overrides

        /// <summary>
        /// Remove any files that do not have an entry in the cache list
        /// </summary>
        protected override void CustomScavenging()
        {
            // Holds the GUIDs the list still references. A GUID shared by several keys is added
            // once, because Add would throw on a duplicate.
            Dictionary<String, String> guids = new Dictionary<String, String>();

            foreach (var item in CacheInfoList)
            {
                if (!guids.ContainsKey(item.Value.CacheGuid))
                {
                    guids.Add(item.Value.CacheGuid, item.Value.CacheKey);
                }
            }

            String[] files = Directory.GetFiles(CachePath, "*.xml", SearchOption.TopDirectoryOnly);

            foreach (String filePath in files)
            {
                // The list file is itself an XML file in this folder but has no GUID entry, so it
                // must be skipped or it would be deleted. The match works because both paths are
                // built with Path.Combine on CachePath.
                if (filePath == CacheInfoListPath)
                {
                    continue;
                }

                if (!guids.ContainsKey(Path.GetFileNameWithoutExtension(filePath)))
                {
                    //Remove files if they are not in the cacheinfo list
                    File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// Setup the cache
        /// </summary>
        public override void Setup()
        {
            // Only the default folder is created here. A custom CachePath must already exist, or
            // the directory and file calls elsewhere will fail.
            if (_cachePath == _defaultCachePath && Directory.Exists(_cachePath) == false)
                Directory.CreateDirectory(_cachePath);
        }

        /// <summary>
        /// Cleanup 
        /// </summary>
        protected override void Cleanup()
        {
        }

        /// <summary>
        /// Empty the cache
        /// </summary>
        protected override void PerformClearAll()
        {
            try
            {
                // Removes every XML file in the folder, the list file included. Any error stops
                // the loop and is ignored.
                string[] files = Directory.GetFiles(_cachePath, "*.xml", SearchOption.TopDirectoryOnly);

                foreach (string item in files)
                {
                    File.Delete(item);
                }
            }
            catch
            {
            }
            finally
            {
                // Runs even when deletion fails, so the in-memory list and queue are reset either
                // way.
                NewListAndQueue();
            }
        }

        /// <summary>
        /// Is the cache changed
        /// </summary>
        protected override Boolean IsCacheChanged()
        {
            if (File.Exists(CacheInfoListPath) == false)
                return false;

            // For example, if this instance loads at 10:00 and another process writes the list at
            // 10:05, this returns true. This instance's own saves move _lastSync past their write
            // time, so they do not count.
            if (_lastSync < File.GetLastWriteTime(CacheInfoListPath))
                return true;

            return false;
        }

        /// <summary>
        /// Load your cache list
        /// </summary>
        protected override Dictionary<String, CacheInfo> LoadList()
        {
            Dictionary<String, CacheInfo> cacheInfoList = new Dictionary<String, CacheInfo>();

            if (File.Exists(CacheInfoListPath) == false)
                return cacheInfoList;

            try
            {
                String s = File.ReadAllText(CacheInfoListPath);
                // A missing, unreadable or invalid list yields an empty dictionary instead of an
                // exception.
                cacheInfoList = Deserialize<Dictionary<String, CacheInfo>>(s);

                if (cacheInfoList == null)
                    cacheInfoList = new Dictionary<String, CacheInfo>();
            }
            catch
            {
            }

            // Set even when the read failed, so the same file is not reported as changed again.
            _lastSync = DateTime.Now;
            return cacheInfoList;
        }

        /// <summary>
        /// Save your cache list
        /// </summary>
        protected override void SaveList(Dictionary<String, CacheInfo> cacheInfoList)
        {
            try
            {
                String s = Serialize(cacheInfoList);
                File.WriteAllText(CacheInfoListPath, s);
            }
            catch
            {
            }

            // Stamped after the write so this save is not later seen as an outside change.
            _lastSync = DateTime.Now;
        }

        /// <summary>
        /// Save your cached object
        /// </summary>
        protected override Int64 SaveCacheObject<T>(String cacheGuid, CacheInfo info, T cacheObject)
        {
            String filename = Path.Combine(CachePath, cacheGuid + ".xml");
            String serializedObject = Serialize(cacheObject);
            File.WriteAllText(filename, serializedObject);

            // Size is counted in characters of both serialized strings. For example, a
            // 1200-character object and a 300-character info give 1500.
            info.BytesUsed = serializedObject.Length + Serialize(info).Length;

            return info.BytesUsed.Value;
        }

        /// <summary>
        /// Load your cached object
        /// </summary>
        protected override T LoadCacheObject<T>(String cacheGuid)
        {
            String filename = Path.Combine(CachePath, cacheGuid + ".xml");

            if (File.Exists(filename) == false)
                return default(T);

            return Deserialize<T>(File.ReadAllText(filename));
        }

        /// <summary>
        /// Delete your cache
        /// </summary>
        protected override void DeleteCacheObject(String cacheGuid)
        {
            String filename = Path.Combine(CachePath, cacheGuid + ".xml");

            // Deleting a GUID that has no file does nothing.
            if (File.Exists(filename))
                File.Delete(filename);
        }

        #endregion

    }
}
