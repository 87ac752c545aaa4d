using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;
using System.Timers;

namespace KellermanSoftware.NetCachingLibrary.CacheProviders
{
    /// <summary>
    /// Caches any object to a folder on the disk
    /// </summary>
    public class FileCacheProvider : BaseCacheProvider, IAsyncProvider, IScavenge
    {
        /// <summary>
        /// Guards the one-time setup in Initialize; it is read and written only under _locker.
        /// </summary>
        private bool _isInitialized;
        private const string VALUE_PREFIX = "Value";
        private const string CACHE_INFO_PREFIX = "CacheInfo";
        private System.Timers.Timer _scavengingTimer;
        /// <summary>
        /// Running byte total of the cache folder. It is set by CalculateCacheSize and then
        /// adjusted on each save and delete, so it can drift from the disk until the next
        /// recalculation.
        /// </summary>
        private long _cacheSize;
        private int _maxMegabytes;
        private long _maxCacheItems;
        /// <summary>
        /// The queue that runs saves and deletes one at a time when IsAsyncSetAndRemove is set.
        /// Every disk-touching method pauses it around its own work.
        /// </summary>
        private AsyncProcessor _processor;


        public override DefaultCacheCapabilities DefaultCacheCapabilities => DefaultCacheCapabilities.AbsoluteExpirations | DefaultCacheCapabilities.SlidingExpirations | DefaultCacheCapabilities.CacheRegions;

        public override sealed string Name => "FileCacheProvider";

        private readonly object _locker = new object();

        /// <summary>
        /// If you don't need to know if an async method actually completed successfully you 
        /// could use asynchronous save/delete to make your cache super fast. This means
        /// your Cache.Delete and Cache.Add methods will return immediately
        /// but the file operations will be queued and happen one at a time in another thread.
        /// </summary>
        public bool IsAsyncSetAndRemove { get; set; }

        /// <summary>
        /// How many milliseconds (must be greater than zero) do we wait before cleaning up/scavenging the cache
        /// </summary>
        public int ScavengingIntervalMilliseconds { get; set; }
 
        /// <summary>
        /// The directory for the cached files
        /// </summary>
        public string CacheDirectory { get; private set; }

        /// <summary>
        /// True if an async operation or a scavenge is in process
        /// </summary>
        public bool IsBusy { get; set; }

        /// <summary>
        /// Creates the instance of the FileCacheProvider
        /// </summary>
        /// <param name="cacheDirectory">The cache directory</param>
        public FileCacheProvider(string cacheDirectory)
        {
            // An empty path would make every Path.Combine below resolve against the working
            // directory, so it is rejected as well as null.
            if (string.IsNullOrEmpty(cacheDirectory))
                throw new ArgumentNullException(nameof(cacheDirectory));

            CacheDirectory = cacheDirectory;
            MaxMegabytes = 50;
            MaxCacheItems = int.MaxValue;
            IsAsyncSetAndRemove = false;
            DefaultExpirationInMinutes = 1440;
            ScavengingIntervalMilliseconds = 60 * 1000;
            // The processor gets this provider, so the constructor must run fully before any
            // queued item is handled.
            _processor = new AsyncProcessor(this);
            ThreadName = Name + "AsyncProcessor";
            ScavengingTypeOption = ScavengingType.Oldest;
        }

        /// <summary>
        /// Gets the number of cached items in this region
        /// </summary>
        /// <param name="regionName">The region name to use</param>
        /// <returns>The count of items in the cache in this region</returns>
        public override long GetCount(string regionName = DEFAULT_REGION)
        {
            Initialize();

            try
            {
                PauseProcess();
                var directory = GetRegionDirectory(regionName);
                // Only value files are counted, because each item is stored as a CacheInfo file
                // plus a Value file. Expired items that have not been scavenged yet are still
                // counted.
                var list = Directory.GetFiles(directory,$"{VALUE_PREFIX}*.bin");
                return list.Length;
            }
            finally
            {
                ResumeProcess();
            }
        }

        /// <summary>
        /// Returns the total number of cached items
        /// </summary>
        /// <returns>Total count of all cached items</returns>
        public override long GetTotalCount()
        {
            Initialize();

            try
            {
                PauseProcess();
                var list = Directory.GetFiles(CacheDirectory, $"{VALUE_PREFIX}*.bin",SearchOption.AllDirectories);
                return list.Length;
            }
            finally
            {
                ResumeProcess();
            }
        }

        /// <summary>
        /// Gets the cache keys in this region
        /// </summary>
        /// <param name="regionName">The region to use</param>
        /// <returns>List of cache keys in this region</returns>
        public override IEnumerable<string> GetKeys(string regionName = DEFAULT_REGION)
        {
            Initialize();
            var results = new List<string>();

            try
            {
                PauseProcess();

                var directory = GetRegionDirectory(regionName);

                // GetRegionDirectory has just created the folder, so this branch only matters if
                // the folder is removed between the two calls.
                if (!Directory.Exists(directory))
                {
                    return results;
                }

                var cacheInfoFiles = Directory.GetFiles(directory, $"{CACHE_INFO_PREFIX}*.bin");

                foreach (var file in cacheInfoFiles)
                {
                    var cacheInfo = SafeRead<CacheInfo>(file);
                    if (cacheInfo != null)
                    {
                        var valueFile = GetValueFileName(directory, cacheInfo.Key);

                        // Expired entries are removed as a side effect of listing. In async mode
                        // the delete is only queued, and the queue stays paused until the finally
                        // block runs.
                        if (IsExpired(cacheInfo.Policy, valueFile))
                        {
                            if (IsAsyncSetAndRemove)
                            {
                                var item = new QueueItem
                                {
                                    Action = ActionType.Delete,
                                    CacheKey = cacheInfo.Key,
                                    Region = regionName
                                };

                                _processor.AsyncProcessItem(item);
                            }
                            else
                            {
                                RemoveInternal(cacheInfo.Key, regionName);
                            }
                        }
                        else
                        {
                            results.Add(cacheInfo.Key);
                        }
                    }
                }
            }
            finally
            {
                ResumeProcess();
            }

            return results;
        }

        /// <summary>
        /// Gets all regions
        /// </summary>
        /// <returns>List of regions</returns>
        public override IEnumerable<string> GetRegions()
        {
            Initialize();

            var results = new List<string>();

            try
            {
                PauseProcess();
                var directories = Directory.GetDirectories(CacheDirectory, "*.*", SearchOption.TopDirectoryOnly);

                foreach (var directory in directories)
                {
                    // A folder name is filtered and may not match the region name, so the name is
                    // read from the first info file. A folder with no info files is not reported
                    // as a region.
                    var files = Directory.GetFiles(directory, $"{CACHE_INFO_PREFIX}*.bin");

                    if (files.Length > 0)
                    {
                        var cacheInfo = SafeRead<CacheInfo>(files[0]);
                        if (cacheInfo != null) results.Add(cacheInfo.Region);
                    }
                }
            }
            finally
            {
                ResumeProcess();
            }


            return results;
        }

        /// <summary>
        /// Dispose of the file cache provider
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            IsDisposed = true;

            // Only the timer is stopped. Files stay on disk, and later calls throw
            // ObjectDisposedException from Initialize.
            _scavengingTimer?.Stop();
        }

        /// <summary>
        /// Add a cache item
        /// </summary>
        /// <typeparam name="T">The type of item to cache</typeparam>
        /// <param name="item">The item to cache</param>
        /// <param name="policy">The cache policy</param>
        public override void Set<T>(CacheItem item, CacheItemPolicy policy)
        {
            Initialize();

            // In async mode this call returns before the files are written, so a Get made right
            // after it may not see the value yet.
            if (IsAsyncSetAndRemove)
            {
                var saveAction = new QueueItem
                {
                    Action = ActionType.Save,
                    CacheKey = item.Key,
                    Region = item.RegionName,
                    Policy = policy,
                    Value = item.Value
                };

                _processor.AsyncProcessItem(saveAction);
            }
            else
            {
                try
                {
                    PauseProcess();
                    Save(item.Key, item.Value, policy, item.RegionName);
                }
                finally
                {
                    ResumeProcess();
                }
            }
        }

        /// <summary>
        /// Removes a cache item
        /// </summary>
        /// <typeparam name="T">The type of item to remove</typeparam>
        /// <param name="key">The cache key</param>
        /// <param name="regionName">The cache region</param>
        /// <returns>The removed item or the default value if it was not cached</returns>
        public override T Remove<T>(string key, string regionName = DEFAULT_REGION)
        {
            Initialize();

            // The value is read first so it can be returned. A missing, expired or null value
            // returns default and nothing is deleted.
            var lastValue = Get<T>(key,regionName);

            if (lastValue == null)
                return default(T);

            if (IsAsyncSetAndRemove)
            {
                var deleteAction = new QueueItem
                {
                    Action = ActionType.Delete,
                    CacheKey = key,
                    Region = regionName
                };

                _processor.AsyncProcessItem(deleteAction);
            }
            else
            {
                try
                {
                    PauseProcess();
                    Delete(key, regionName);
                }
                finally
                {
                    ResumeProcess();
                }
            }

            return lastValue;
        }

        /// <summary>
        /// 1 - 2147483647 The maximum size of the cache directory in megabytes
        /// </summary>
        public override sealed int MaxMegabytes
        {
            get
            {
                return _maxMegabytes;
            }

            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException($"{nameof(MaxMegabytes)} must be greater than zero for the FileCacheProvider");

                _maxMegabytes = value;
            }
        }

        /// <summary>
        /// 1 - 2147483647 
        /// </summary>
        public override sealed long MaxCacheItems
        {
            get
            {
                return _maxCacheItems;
            }
            set
            {
                // The upper bound keeps the 75% item target in
                // DeleteCacheItemsUntilTargetSizeReached within int range.
                if (value <= 0 || value > int.MaxValue)
                    throw new ArgumentOutOfRangeException($"{nameof(MaxCacheItems)} must be greater than zero and less than 2,147,483,647 for the FileCacheProvider");

                _maxCacheItems = value;
            }
        }

        public string ThreadName { get; set; }

        /// <summary>
        /// Disposed status
        /// </summary>
        public override bool IsDisposed { get; protected set; }

        /// <summary>
        /// Delete item from cache.  Irreversible.
        /// </summary>
        /// <param name="key">The cache key</param>
        /// <param name="regionName">The cache region to use</param>
        public void Delete(string key, string regionName)
        {
            Initialize();
            RemoveInternal(key, regionName);
        }

        /// <summary>
        /// Add data to the cache with the given key
        /// </summary>
        /// <typeparam name="T">The type of item cached</typeparam>
        /// <param name="key">The cache key</param>
        /// <param name="value">The item to cache</param>
        /// <param name="policy">The policy to use</param>
        /// <param name="regionName">The cache region to use</param>
        public void Save<T>(string key, T value, CacheItemPolicy policy, string regionName = DEFAULT_REGION)
        {
            Initialize();

            var regionDirectory = GetRegionDirectory(regionName);
            var infoFile = GetCacheInfoFileName(regionDirectory, key);
            var cacheFile = GetValueFileName(regionDirectory, key);

            var cacheInfo = new CacheInfo()
            {
                Key = key,
                Policy = policy,
                Region = regionName
            };

            // The info file is written before the value. If the value write fails, Get finds no
            // value file and returns default.
            SafeSave(infoFile, cacheInfo);
            SafeSave(cacheFile, value);
        }

        /// <summary>
        /// Wait for asynchronous write operations to complete
        /// </summary>
        /// <param name="seconds">The number of seconds (1 - 2147483) to hold the calling thread until all async writes complete</param>
        public void Flush(int seconds)
        {
            // Polls every 10 ms. For example, 5 seconds gives 500 polls at most. Seconds above
            // 2147483 overflow the millisecond count, and 0 or less returns at once.
            var wait = seconds * 1000;

            while (_processor.QueuedItems > 0 && wait > 0)
            {
                Thread.Sleep(10);
                wait -= 10;
            }
        }

        /// <summary>
        /// Clears the entire cache
        /// </summary>
        public override void ClearAll()
        {
            Initialize();

            try
            {
                PauseProcess();

                if (Directory.Exists(CacheDirectory))
                {
                    // The whole tree is deleted and then recreated. An IOException, such as a
                    // locked file, leaves it partly cleared and is swallowed.
                    Directory.Delete(CacheDirectory, true);
                }

                if (!Directory.Exists(CacheDirectory))
                {
                    Directory.CreateDirectory(CacheDirectory);
                }

                // The size is recalculated from the disk because the deleted files were not
                // counted one by one.
                CalculateCacheSize();
            }
            catch (IOException)
            {
                //IGNORED
            }
            finally
            {
                ResumeProcess();
            }
        }

        /// <summary>
        /// Clears a region in the cache
        /// </summary>
        /// <param name="region">The region name</param>
        public override void ClearRegion(string region)
        {
            Initialize();
            string regionFolder = GetRegionDirectory(region);

            try
            {
                PauseProcess();

                if (Directory.Exists(regionFolder))
                {
                    Directory.Delete(regionFolder, true);
                }

                CalculateCacheSize();
            }
            catch (IOException)
            {
                //IGNORED
            }
            finally
            {
                ResumeProcess();
            }
        }

        /// <summary>
        /// Does not apply to the file cache provider
        /// </summary>
        /// <returns>Nothing</returns>
        public override CacheEntryChangeMonitor CreateCacheEntryChangeMonitor(IEnumerable<string> keys, string regionName = DEFAULT_REGION)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Checks if the key is in the cache
        /// </summary>
        /// <param name="key">The cache key</param>
        /// <param name="regionName">The cache region</param>
        /// <returns>True if contained in the cache otherwise false.</returns>
        public override bool Contains(string key, string regionName = DEFAULT_REGION)
        {
            Initialize();

            try
            {
                PauseProcess();
                var regionDirectory = GetRegionDirectory(regionName);
                var infoFile = GetCacheInfoFileName(regionDirectory, key);
                var valueFile = GetValueFileName(regionDirectory, key);

                if (!File.Exists(infoFile) || !File.Exists(valueFile))
                    return false;

                var info = SafeRead<CacheInfo>(infoFile);

                if (info == null)
                    return false;

                if (IsExpired(info.Policy, valueFile))
                {
                    RemoveInternal(info.Key, info.Region);
                    return false;
                }

                return true;
            }
            finally
            {
                ResumeProcess();
            }
        }

        /// <summary>
        /// Return an item from the cache
        /// </summary>
        /// <typeparam name="T">The type of item obtain</typeparam>
        /// <param name="key">The cache key</param>
        /// <param name="regionName">The region name</param>
        /// <returns>The item if found in the cache or null</returns>
        public override T Get<T>(string key, string regionName = DEFAULT_REGION)
        {
            Initialize();

            try
            {
                PauseProcess();
                var regionDirectory = GetRegionDirectory(regionName);
                var infoFile = GetCacheInfoFileName(regionDirectory, key);
                var valueFile = GetValueFileName(regionDirectory, key);

                if (!File.Exists(infoFile) || !File.Exists(valueFile))
                    return default(T);

                var info = SafeRead<CacheInfo>(infoFile);

                if (info == null)
                    return default(T);

                if (IsExpired(info.Policy, valueFile))
                {
                    RemoveInternal(key, regionName);
                    return default(T);
                }

                // Touching the files resets the access and write times. Sliding expiry reads
                // LastAccessTime, and LRU scavenging sorts by LastWriteTime.
                if(info.Policy.SlidingExpiration != NoSlidingExpiration || ScavengingTypeOption == ScavengingType.LeastRecentlyUsed)
                {
                    FileUtil.TouchFile(infoFile);
                    FileUtil.TouchFile(valueFile);
                }

                return SafeRead<T>(valueFile);
            }
            finally
            {
                ResumeProcess();
            }
        }

        /// <summary>
        /// Clears old or stale entries from the cache
        /// </summary>
        public void Scavenge()
        {
            try
            {
                IsBusy = true;

                Initialize();

                //Don't scavenge when other providers are running
                PauseProcess();

                //Prevent another scavenge
                lock (_locker)
                {
                    _scavengingTimer.Stop();
                }



                try
                {
                    // Expired items are removed first, so the size trim only evicts live items when
                    // it is still needed.
                    DeleteExpiredCacheItems();
                    DeleteCacheItemsUntilTargetSizeReached();
                }
                finally
                {
                    //Resume scavenge, also after a pass that throws
                    lock (_locker)
                    {
                        //Multiple scavenge could have fired
                        _scavengingTimer.Start();
                    }
                }
            }
            finally
            {
                // This runs even if scavenging throws.
                IsBusy = false;

                ResumeProcess();
            }
        }

        /// <summary>
        /// Pause async deletions and saves
        /// </summary>
        private void PauseProcess()
        {
            _processor.PauseAsyncProcessor = true;
        }

        /// <summary>
        /// Resume async deletions and saves
        /// </summary>
        private void ResumeProcess()
        {
            _processor.PauseAsyncProcessor = false;
        }

        /// <summary>
        /// Check if item is expired base on policy
        /// </summary>
        /// <param name="policy">The cache policy</param>
        /// <param name="valueFileName">The full file name and path to the value file</param>
        /// <returns>Is the item expired based on the cache policy</returns>
        private bool IsExpired(CacheItemPolicy policy, string valueFileName)
        {
            if (!File.Exists(valueFileName))
                return true;

            var fileInfo = new FileInfo(valueFileName);

            // Check if absolute time has expired
            if (policy.AbsoluteExpiration != InfiniteAbsoluteExpiration)
            {
                // MinValue is treated like infinite, so a policy with a default absolute
                // expiration never expires by time.
                if (policy.AbsoluteExpiration != DateTimeOffset.MinValue &&
                    policy.AbsoluteExpiration < DateTimeOffset.Now)
                {
                    return true;
                }
            }

            // Check if sliding time has expired
            if (policy.SlidingExpiration != NoSlidingExpiration &&
                policy.SlidingExpiration != TimeSpan.MinValue)
            {
                var now = DateTime.Now;
                var lastAccess = fileInfo.LastAccessTime;
                // The item is expired once now is past LastAccessTime plus the sliding span. For
                // example, last access 10:00 with a 20-minute span expires after 10:20.
                var diff = now.CompareTo(lastAccess.AddMinutes(policy.SlidingExpiration.TotalMinutes));

                if (diff > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only called the first time cache item saved and sets up Scavenging etc.
        /// </summary>
        private void Initialize()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(Name);

            lock (_locker)
            {
                if (_isInitialized) return;

                if (!Directory.Exists(CacheDirectory))
                {
                    Directory.CreateDirectory(CacheDirectory);
                }

                CalculateCacheSize();

                _scavengingTimer = new System.Timers.Timer();
                _scavengingTimer.Elapsed += ScavengeTimerTick;
                _scavengingTimer.Interval = ScavengingIntervalMilliseconds;
                _scavengingTimer.Start();

                // Set only after the directory and timer work, so a failure there is retried on
                // the next call.
                _isInitialized = true;
            }
        }

        /// <summary>
        /// Calculate the cache size
        /// </summary>
        private void CalculateCacheSize()
        {
            _cacheSize = FileUtil.GetSumOfFileSizeForPath(CacheDirectory);
        }

        private void ScavengeTimerTick(object source, ElapsedEventArgs e)
        {
            // The timer would drop an exception, so it is logged as the async processor logs its own.
            try
            {
                Scavenge();
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
            }
        }


        /// <summary>
        /// Removes cache files until the target size is reached
        /// </summary>
        private void DeleteCacheItemsUntilTargetSizeReached()
        {
            // Nothing happens until the limit is exceeded. For example, with 50 MB that is
            // 52428800 bytes, assuming Megabyte is 1048576.
            if (_cacheSize <= MaxMegabytes * Megabyte)
                return;

            //Set our target size to 75%
            var targetSize = (long)(MaxMegabytes * Megabyte * .75);

            //How many items can we delete?
            var targetItems = (long)(MaxCacheItems * .75);

            //Get the list of files we can delete and delete them until we reach the target
            var list = GetSortedFileInfo();

            // This counts both info and value files, so each item counts as two against the item
            // target.
            var count = list.Count;

            foreach (var file in list)
            {
                SafeDelete(file.FullName);
                count--;

                // Stops only when both the size target and the item target are met. Deleting one
                // file of a pair can leave an orphan that Get treats as missing.
                if (_cacheSize <= targetSize && count <= targetItems)
                    return;

                if (IsDisposed)
                    break;
            }
        }

        private List<FileInfo> GetSortedFileInfo()
        {
            var info = new DirectoryInfo(CacheDirectory);
            var files = info.GetFiles("*.*", SearchOption.AllDirectories);

            switch (ScavengingTypeOption)
            {
                case ScavengingType.SmallestSizeInBytes:
                    return files.OrderBy(o => o.Length).ToList();
                case ScavengingType.LargestSizeInBytes:
                    return files.OrderByDescending(o => o.Length).ToList();
                case ScavengingType.LeastRecentlyUsed:
                    // Uses LastWriteTime because Get touches files on read under LRU.
                    return files.OrderBy(o => o.LastWriteTime).ToList();
                default:
                    return files.OrderBy(o => o.CreationTime).ToList();
            }
        }

        /// <summary>
        /// Removes all expired cache items
        /// </summary>
        private void DeleteExpiredCacheItems()
        {

            var directoryList = Directory.GetDirectories(CacheDirectory, "*.*", SearchOption.TopDirectoryOnly);

            foreach (var directory in directoryList)
            {
                if (IsDisposed)
                    break;

                var cacheInfoFiles = (Directory.GetFiles(directory, $"{CACHE_INFO_PREFIX}*.bin"));

                foreach (var file in cacheInfoFiles)
                {
                    if (IsDisposed)
                        break;

                    var cacheInfo = SafeRead<CacheInfo>(file);

                    if (cacheInfo != null)
                    {
                        // Derives the value file path by string replace. This assumes the prefix
                        // text does not also appear in the directory path.
                        var valueFile = file.Replace(CACHE_INFO_PREFIX, VALUE_PREFIX);

                        if (IsExpired(cacheInfo.Policy, valueFile))
                        {
                            RemoveInternal(cacheInfo.Key, cacheInfo.Region);
                        }
                    }
                }
            }
        }


        private string GetValueFileName(string regionDirectory, string key)
        {
            // Files are named by a 64-bit hash of the key, so two keys with the same hash share
            // one file pair.
            var fileName = $"{VALUE_PREFIX}{StringUtil.GetInt64HashCode(key)}.bin";
            return Path.Combine(regionDirectory, fileName);
        }

        private string GetCacheInfoFileName(string regionDirectory, string key)
        {
            var fileName = $"{CACHE_INFO_PREFIX}{StringUtil.GetInt64HashCode(key)}.bin";
            return Path.Combine(regionDirectory, fileName);
        }


        protected internal override void RemoveInternal(string key, string regionName = DEFAULT_REGION)
        {
            var regionDirectory = GetRegionDirectory(regionName);
            var infoFile = GetCacheInfoFileName(regionDirectory, key);
            var valueFile = GetValueFileName(regionDirectory, key);

            SafeDelete(infoFile);
            SafeDelete(valueFile);
        }

        /// <summary>
        /// Has the side effect of creating the region folder, so even reads and counts make empty
        /// folders.
        /// </summary>
        private string GetRegionDirectory(string region)
        {
            region = region ?? DEFAULT_REGION;

            var directory = Path.Combine(CacheDirectory, FileUtil.FilterFileName(region));

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return directory;
        }

        private T SafeRead<T>(string path)
        {
            if (!File.Exists(path))
                return default(T);

            try
            {
                var data = File.ReadAllBytes(path);
                // Only IOException is caught. A deserialize failure propagates to the caller.
                return Deserialize<T>(data);
            }
            catch (IOException)
            {
                return default(T);
            }
        }

        private void SafeDelete(string path)
        {
            lock (_locker)
            {
                if (!File.Exists(path))
                    return;

                try
                {
                    var size = FileUtil.GetFileSize(path);
                    File.Delete(path);
                    _cacheSize -= size;
                }
                catch (IOException)
                {
                    //DO NOTHING
                }
            }
        }

        private void SafeSave<T>(string path, T value)
        {
            // The old size is subtracted before writing. If the write then fails, the total is
            // lower than the disk until it is recalculated.
            if (File.Exists(path))
            {
                _cacheSize -= FileUtil.GetFileSize(path);
            }

            var data = Serialize(value);

            try
            {
                File.WriteAllBytes(path, data);
                _cacheSize += data.Length;
            }
            catch (IOException)
            {
                //DO NOTHING
            }
        }


    }
}
