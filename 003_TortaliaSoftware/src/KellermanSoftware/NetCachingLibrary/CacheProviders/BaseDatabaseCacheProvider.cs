using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;
using System.Timers;
using KellermanSoftware.NetCachingLibrary.DatabaseProviders;

namespace KellermanSoftware.NetCachingLibrary.CacheProviders
{
    /// <summary>
    /// Abstract database cache provider
    /// </summary>
    public abstract class BaseDatabaseCacheProvider: BaseCacheProvider, IAsyncProvider, IScavenge
    {
        #region Constructors

        /// <summary>
        /// BaseDatabaseProvider constructor
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        protected BaseDatabaseCacheProvider(String connectionString)
        {
            ConnectionString = connectionString;

            MaxMegabytes = 50;
            MaxCacheItems = int.MaxValue;
            // 1440 minutes is one day. This assignment goes through the property setter, so it
            // also passes the check that the value is greater than zero.
            DefaultExpirationInMinutes = 1440;
            CacheTableName = "SmartCache";
            ScavengingIntervalMilliseconds = 60000;
            IsAsyncSetAndRemove = false;
            // The processor receives this instance and may call back into it. It is created before
            // ThreadName is set because ThreadName reads Name, which is abstract and comes from
            // the derived class.
            _processor = new AsyncProcessor(this);
            // Name is read here while the derived constructor has not run yet, so it must not
            // depend on fields of the derived class.
            ThreadName = Name + "AsyncProcessor";
            ScavengingTypeOption = ScavengingType.Oldest;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// This can be used after a set or remove to make sure all items are processed before the program
        /// exits
        /// </summary>
        /// <param name="seconds">The time in seconds to wait for the async queue to empty out</param>
        public void Flush(int seconds)
        {
            //Convert to ms
            var timeoutMs = seconds*1000;

            //All items flushed or timeout
            while (_processor.QueuedItems > 0 && timeoutMs > 0)
            {
                // The queue is checked every 10 ms. For example, Flush(5) checks at most about 500
                // times over 5000 ms. If the time runs out, it returns without reporting that
                // items are still queued; a value of zero or less returns immediately.
                Thread.Sleep(10);

                timeoutMs -= 10;
            }
        }

        /// <summary>
        /// Gets the cache capabilities of this instance.
        /// </summary>
        /// <returns>A <see cref="T:System.Runtime.Caching.DefaultCacheCapabilities"></see> enumeration that indicates the capabilities of this <see cref="T:System.Runtime.Caching.ObjectCache"></see> instance.</returns>
        public override DefaultCacheCapabilities DefaultCacheCapabilities
        {
            get { return DefaultCacheCapabilities.AbsoluteExpirations | DefaultCacheCapabilities.SlidingExpirations | DefaultCacheCapabilities.CacheRegions; }
        }

        /// <summary>
        /// Creates a change monitor that is assigned to the cache entries in the cache with a specified value for their key property.
        /// </summary>
        /// <param name="keys">The keys that corresponds to the cache entries you want to monitor. </param><param name="regionName">The region to monitor</param>
        /// <returns>
        /// Always null, change monitors are not supported.
        /// </returns>
        public override CacheEntryChangeMonitor CreateCacheEntryChangeMonitor(IEnumerable<string> keys, string regionName = "Default")
        {
            //No change monitors
            return null;
        }

        /// <summary>
        /// Sets an item into the cache
        /// </summary>
        /// <typeparam name="T">The type of the the object</typeparam>
        /// <param name="item">The cache item</param>
        /// <param name="policy">The cache policy</param>
        public override void Set<T>(CacheItem item, CacheItemPolicy policy)
        {
            // Initialize runs first so the table exists and the size total is loaded before either
            // the queued path or the direct path touches the cache.
            Initialize();

            if (IsAsyncSetAndRemove)
            {
                // The queued item holds the value before it is serialized. The write happens later
                // on the processor thread, so this method returns before the row exists.
                var queueItem = new QueueItem();
                queueItem.Action = ActionType.Save;
                queueItem.CacheKey = item.Key;
                queueItem.Region = item.RegionName;
                queueItem.Policy = policy;
                queueItem.Value = item.Value;
                _processor.AsyncProcessItem(queueItem);
                
            }
            else
            {
                try
                {
                    // The background processor is paused for the duration of the direct write. The
                    // finally block resumes it even when Save throws, so it is never left paused.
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
        /// Pauses the async thread while we work so we don't take the database locks
        /// </summary>
        protected void PauseProcess()
        {
            _processor.PauseAsyncProcessor = true;
        }

        /// <summary>
        /// Resumes the async thread to process cache
        /// </summary>
        protected void ResumeProcess()
        {
            _processor.PauseAsyncProcessor = false;
        }

        /// <summary>
        /// Internally sets either a new cache item or updates an existing cache item 
        /// </summary>
        /// <typeparam name="T">The type of the the object</typeparam>
        /// <param name="item">The cache item</param>
        /// <param name="policy">The cache policy</param>
        private void InternalSet<T>(CacheItem item, CacheItemPolicy policy)
        {
            // _locker serializes every statement this class sends through the shared
            // DatabaseProvider. The transaction is started inside the lock so that no other
            // statement can interleave with it.
            lock (_locker)
            {
                DatabaseProvider.BeginTransaction();

                try
                {
                    var regionName = GetRegion(item.RegionName);

                    var id = GetId(item.Key, regionName);

                    // A length greater than zero means the row already exists. The old size is
                    // subtracted before UpdateCacheItem adds the new size, so the running total
                    // counts the row only once.
                    var length = GetItemValueCacheSize(id);

                    if (length > 0)
                    {
                        _cacheSize -= length + BytesForCacheItemInfo;
                        UpdateCacheItem<T>(item, policy);
                    }
                    else
                    {
                        InsertCacheItem<T>(item, policy);
                    }

                    DatabaseProvider.CommitTransaction();
                }
                catch (Exception)
                {
                    // After the rollback the exception is rethrown. Changes to _cacheSize made
                    // before the failure are not undone here.
                    DatabaseProvider.RollbackTransaction();
                    throw;
                }
            }
        }

        private object _locker = new object();

        /// <summary>
        /// Clears all of the cache
        /// </summary>
        public override void ClearAll()
        {
            Initialize();

            try
            {
                PauseProcess();

                lock (_locker)
                {

                    // Truncating removes every row, so the running size is set straight to zero
                    // and no recount is needed.
                    DatabaseProvider.TruncateTable(CacheTableName);
                    _cacheSize = 0;
                    PackIfPossible();
                }
            }
            finally
            {
                ResumeProcess();
            }

        }

        /// <summary>
        /// Clear the cache in the specified region
        /// </summary>
        /// <param name="region">The region to clear</param>
        public override void ClearRegion(string region)
        {
            Initialize();

            try
            {
                PauseProcess();

                lock (_locker)
                {
                    region = GetRegion(region);
                    var sql = string.Format("DELETE FROM {0} WHERE CacheRegion = @Region", CacheTableName);

                    var parameters = new Dictionary<String, object>();
                    parameters.Add("Region", region);

                    // A region delete does not report the sizes of the rows it removed, so the
                    // total is recounted from the table afterwards.
                    DatabaseProvider.ExecuteNonQuery(sql, parameters);

                    PackIfPossible();

                    //Recalculate cache size
                    CalculateCacheSize();
                }
            }
            finally
            {
                ResumeProcess();
            }
            
        }

        /// <summary>
        /// Checks whether the cache contains an item with the specified key and region.
        /// </summary>
        /// <param name="key">The cache key</param>
        /// <param name="regionName">The region name</param>
        /// <returns>Whether the cache contains an item with the specified key and region</returns>
        public override bool Contains(string key, string regionName = "Default")
        {
            Initialize();

            try
            {
                PauseProcess();

                lock (_locker)
                {
                    regionName = GetRegion(regionName);
                    var id = GetId(key, regionName);

                    // A row is found by its hashed Id alone, not by its key text, so any key and
                    // region that produce the same Id count as present.
                    var sql = string.Format("SELECT Id FROM {0} WHERE Id = @Id", CacheTableName);

                    var parameters = new Dictionary<String, object>();
                    parameters.Add("Id", id);

                    return DatabaseProvider.RecordExists(sql, parameters);
                }
            }
            finally
            {
                ResumeProcess();
            }
            
        }

        /// <summary>
        /// Returns a distinct list of regions in the cache
        /// </summary>
        /// <returns>An enumerable list of regions in the cache</returns>
        public override IEnumerable<string> GetRegions()
        {
            Initialize();

            try
            {
                PauseProcess();

                lock (_locker)
                {
                    var sql = string.Format("SELECT DISTINCT CacheRegion FROM {0}", CacheTableName);
                    var regions = DatabaseProvider.Load(sql);

                    var listOfRegions = new List<string>();

                    foreach (var region in regions)
                    {
                        // The regions are copied into a list while the lock is held, so the caller
                        // never enumerates database rows after the lock has been released.
                        listOfRegions.Add(region["CacheRegion"].ToString());
                    }

                    return listOfRegions;
                }
            }
            finally
            {
                ResumeProcess();
            }
            
        }

        /// <summary>
        /// Returns the number of items in the cache
        /// </summary>
        /// <param name="regionName">The region name</param>
        /// <returns>The number of items in the region</returns>
        public override long GetCount(string regionName = "Default")
        {
            Initialize();

            try
            {
                PauseProcess();

                lock (_locker)
                {
                    regionName = GetRegion(regionName);
                    var sql = string.Format("SELECT count(Id) FROM {0} WHERE CacheRegion = @Region", CacheTableName);

                    var parameters = new Dictionary<String, object>();
                    parameters.Add("Region", regionName);

                    return ConvertUtil.cLong(DatabaseProvider.ExecuteScalar(sql, parameters));
                }
            }
            finally
            {
                ResumeProcess();
            }
            
        }

        /// <summary>
        /// Gets the total number of items in the cache
        /// </summary>
        /// <returns>The total number of items in the cache</returns>
        public override long GetTotalCount()
        {
            Initialize();

            try
            {
                PauseProcess();

                lock (_locker)
                {
                    var sql = string.Format("SELECT count(Id) FROM {0}", CacheTableName);

                    return ConvertUtil.cLong(DatabaseProvider.ExecuteScalar(sql));
                }
            }
            finally
            {
                ResumeProcess();
            }
            
        }

        /// <summary>
        /// Returns an enumerable list of keys for the cache item
        /// </summary>
        public override IEnumerable<string> GetKeys(string regionName = "Default")
        {
            Initialize();

            try
            {
                PauseProcess();

                lock (_locker)
                {
                    regionName = GetRegion(regionName);
                    var sql = string.Format("SELECT CacheKey FROM {0} WHERE CacheRegion = @Region", CacheTableName);

                    var parameters = new Dictionary<String, object>();
                    parameters.Add("Region", regionName);

                    var keys = DatabaseProvider.Load(sql, parameters);

                    var enumerableKeys = new List<String>();
                    foreach (var k in keys)
                    {
                        // The keys are materialized inside the lock for the same reason as in
                        // GetRegions.
                        enumerableKeys.Add(k["CacheKey"].ToString());
                    }

                    return enumerableKeys;
                }
            }
            finally
            {
                ResumeProcess();
            }
            
        }
        /// <summary>
        /// The thread name / purpose to provide high level debug information
        /// </summary>
        public String ThreadName { get; set; }

        /// <summary>
        /// <see cref="BaseCacheProvider.Get{T}"/>
        /// </summary>
        public override T Get<T>(String key, String regionName = "Default")
        {
            Initialize();

            try
            {
                PauseProcess();

                lock (_locker)
                {
                    regionName = GetRegion(regionName);
                    var id = GetId(key, regionName);

                    var sql = string.Format("SELECT SlidingExpirationTimeInSeconds, CacheValue FROM {0} WHERE Id = @Id",
                        CacheTableName);

                    var parameters = new Dictionary<String, object>();
                    parameters.Add("Id", id);

                    var items = DatabaseProvider.Load(sql, parameters);
                    var item = items.FirstOrDefault();

                    if (item == null)
                    {
                        return default(T);
                    }

                    // The value is deserialized before LastAccess is updated. If deserialization
                    // throws, the access time stays as it was.
                    var result = Deserialize<T>(ConvertUtil.cBytes(item["CacheValue"]));

                    // LastAccess is updated only when it will be read later: by
                    // least-recently-used trimming, or by a sliding expiry greater than zero.
                    // Other reads do not write to the table.
                    if (ScavengingTypeOption == ScavengingType.LeastRecentlyUsed || (item["SlidingExpirationTimeInSeconds"] != null 
                        && item["SlidingExpirationTimeInSeconds"] != DBNull.Value && Convert.ToInt64(item["SlidingExpirationTimeInSeconds"]) > 0))
                    {
                        //Must update the last hit
                        sql = string.Format("UPDATE {0} SET LastAccess = @LastAccess WHERE Id = @Id", CacheTableName);
                        // This reuses the parameter set that already holds Id for the UPDATE. The
                        // database server time is used so it matches the clock that the expiry
                        // queries compare against.
                        parameters.Add("LastAccess", DatabaseProvider.GetDatabaseServerDate());
                        DatabaseProvider.ExecuteNonQuery(sql, parameters);
                    }
              
                    return result;
                }
            }
            finally
            {
                ResumeProcess();
            }
            
        }

        /// <summary>
        /// Removes an item from the cache
        /// </summary>
        /// <param name="key">The cache key</param>
        /// <param name="regionName">The cache region</param>
        /// <returns>The removed object, or the default value if not found</returns>
        public override T Remove<T>(String key, String regionName = "Default")
        {
            Initialize();

            // Remove reads the value first so it can be returned. If nothing is found, nothing is
            // deleted or queued.
            var obj = Get<T>(key, regionName);

            if (obj == null)
            {
                return default(T);
            }

            // On the queued path the value is returned before the row has been deleted. Flush can
            // be used to wait until the delete is done.
            if (IsAsyncSetAndRemove)
            {
                var queueItem = new QueueItem();
                queueItem.Action = ActionType.Delete;
                queueItem.CacheKey = key;
                queueItem.Region = regionName;
                _processor.AsyncProcessItem(queueItem);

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
            return obj;
        }

        /// <summary>
        /// Internally deletes a key from the cache
        /// </summary>
        /// <param name="key">The cache key</param>
        /// <param name="regionName">The cache region</param>
        protected override internal void RemoveInternal(String key, String regionName = "Default")
        {
            lock (_locker)
            {
                var id = GetId(key, regionName);
                // The length must be read before the DELETE, because the row no longer exists
                // afterwards. For a missing row the length is zero, but the per-item overhead is
                // still subtracted.
                var length = GetItemValueCacheSize(id);

                var sql = string.Format("DELETE FROM {0} WHERE Id = @Id", CacheTableName);

                var parameters = new Dictionary<String, object>();
                parameters.Add("Id", id);

                DatabaseProvider.ExecuteNonQuery(sql, parameters);
                _cacheSize -= length + BytesForCacheItemInfo;
            }
        }
        
        /// <summary>
        /// Deletes an item from the cache
        /// </summary>
        /// <param name="key">The cache key</param>
        /// <param name="regionName">The cache region</param>
        public void Delete(String key, String regionName)
        {
            Initialize();

            RemoveInternal(key, regionName);
        }

        /// <summary>
        /// Inserts or updates an object into the cache
        /// </summary>
        /// <typeparam name="T">The type of the the object</typeparam>
        /// <param name="key">The cache key</param>
        /// <param name="value">The cache value</param>
        /// <param name="policy">The cache policy</param>
        /// <param name="regionName">The cache region</param>
        public void Save<T>(String key, T value, CacheItemPolicy policy, String regionName = "Default")
        {
            Initialize();

            var item = new CacheItem(key, value, regionName);
            InternalSet<T>(item, policy);
        }

        /// <summary>
        /// Tells the provider to pack the database tables, will dispose the table if possible for faster disk access
        /// </summary>
        protected abstract void PackIfPossible();

        /// <summary>
        /// Deletes expired items, trims the cache to its target size and packs the database
        /// </summary>
        public void Scavenge()
        {
            Initialize();

            try
            {
                // IsBusy stays true from here until the finally block runs, including while the
                // timer is stopped.
                IsBusy = true;
                PauseProcess();
                //Stop the timer, make sure the thread isn't busy, and remove items until they don't
                _scavengingTimer.Stop();

                // Expired rows are removed and the size is recounted first, so the trimming step
                // compares the limit against an accurate total.
                DeleteExpiredCacheItems();

                //Delete additional items if we are over size
                DeleteCacheItemsUntilTargetSizeReached();

                if (!IsDisposed)
                {
                    lock (_locker)
                    {
                        PackIfPossible();
                    }
                }
            }
            finally
            {
                // The timer restarts even when a pass throws, so a failed pass is retried.
                _scavengingTimer.Start();
                IsBusy = false;
                ResumeProcess();
            }
        }

        /// <summary>
        /// Disposes the cache provider
        /// </summary>
        public override void Dispose()
        {
            if (!IsDisposed)
            {
                // IsDisposed is set before anything else is released, so running scavenging loops
                // stop at their next check instead of using the disposed provider.
                IsDisposed = true;
                if (_scavengingTimer != null)
                {
                    _scavengingTimer.Stop();
                }
                DatabaseProvider.Dispose();
            }
        }

        #endregion
        #region Properties
        /// <summary>
        /// Gets the length of the value
        /// </summary>
        protected virtual long GetItemValueCacheSize(long id)
        {
            var sql = string.Format("SELECT LENGTH(CacheValue) FROM {0} WHERE Id = @Id", CacheTableName);

            var parameters = new Dictionary<String, object>();
            parameters.Add("Id", id);

            return ConvertUtil.cLong(DatabaseProvider.ExecuteScalar(sql, parameters));  
        }

        /// <summary>
        /// Number of bytes for the Id and CacheRegion columns
        /// </summary>
        protected int BytesForCacheItemInfo = 28; //String is best guess estimate
       
        /// <summary>
        /// If true cache changes are made asynchronously
        /// </summary>
        public bool IsAsyncSetAndRemove { get; set; }

        /// <summary>
        /// The name of the database cache table
        /// </summary>
        public String CacheTableName { get; set; }

        /// <summary>
        /// Creates the database
        /// </summary>
        protected virtual void CreateDatabaseIfNeeded()
        {
            
        }

        /// <summary>
        /// Initializes the cache
        /// </summary>
        protected virtual void Initialize()
        {
            // Once the provider is disposed, every public entry point that calls Initialize throws
            // ObjectDisposedException.
            if (IsDisposed)
            {
                throw new ObjectDisposedException(Name);
            }

            //Check for the SmartCache table
            lock (_locker)
            {
                if (!_isInitialized)
                {
                    CreateDatabaseIfNeeded();

                    // TableCreationSql is executed only when the table named by CacheTableName is
                    // missing.
                    if (!DatabaseProvider.TableExists(CacheTableName))
                    {
                        DatabaseProvider.ExecuteNonQuery(TableCreationSql);
                    }

                    CalculateCacheSize();

                    // The scavenging timer is created only here, during the first initialization.
                    // Dispose therefore checks it for null in case Initialize never ran.
                    _scavengingTimer = new System.Timers.Timer();
                    _scavengingTimer.Elapsed += ScavengeTimerTick;
                    _scavengingTimer.Interval = ScavengingIntervalMilliseconds;
                    _scavengingTimer.Start();

                    // The flag is set only after every step has run, so a setup that throws
                    // partway through runs again on the next call.
                    _isInitialized = true;
                }
            }
        }

        /// <summary>
        /// Calculates the size of the cache
        /// </summary>
        protected virtual void CalculateCacheSize()
        {
            // Each row counts its value, key and region lengths plus BytesForCacheItemInfo. For
            // example, a 1000-byte value with a 10-byte key and the region "Default" (7) counts as
            // 1000 + 10 + 7 + 28 = 1045 bytes.
            var sql = string.Format("SELECT SUM(LENGTH(CacheValue) + LENGTH(CacheKey) + LENGTH(CacheRegion) + {0}) FROM {1}",
                            BytesForCacheItemInfo, CacheTableName);

            // This replaces the running total entirely, so any drift in the incremental updates is
            // corrected each time it runs.
            _cacheSize = ConvertUtil.cLong(DatabaseProvider.ExecuteScalar(sql));
        }

        /// <summary>
        /// A generic database provider instance
        /// </summary>
        protected abstract BaseDatabaseProvider DatabaseProvider { get; }

        /// <summary>
        /// Whether the cache has been initialized (checked for the existance of the cache table)
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Indicates if the cache has been disposed
        /// </summary>
        public override bool IsDisposed { get; protected set; }

        /// <summary>
        /// The maximum number of megabytes that this cache should take
        /// </summary>
        public sealed override int MaxMegabytes { get; set; }  
        
        /// <summary>
        /// The maximum number of cache items that should be made
        /// </summary>
        public sealed override long MaxCacheItems { get; set; }  

        /// <summary>
        /// How often the scavenger should run
        /// </summary>
        public int ScavengingIntervalMilliseconds { get; set; }

        /// <summary>
        /// The current cache size in bytes
        /// </summary>
        private long _cacheSize;

        /// <summary>
        /// The create table sql statement
        /// </summary>
        protected abstract string TableCreationSql { get;}

        /// <summary>
        /// The connection string
        /// </summary>
        protected String ConnectionString { get; private set; }

        /// <summary>
        /// This object keeps track of the asynchronous ADO.NET method calls 
        /// </summary>
        private AsyncProcessor _processor;

        /// <summary>
        /// Timer to control scavenging
        /// </summary>
        private System.Timers.Timer _scavengingTimer;

        /// <summary>
        /// If the scavenger is busy we should not check for other procs to truncate the table. May be true even
        /// if the scavenging timer is stopped.
        /// </summary>
        public bool IsBusy { get; set; }

        #endregion

        #region Private Methods
        /// <summary>
        /// Deletes cache items until the cache size falls below the target size
        /// </summary>
        private void DeleteCacheItemsUntilTargetSizeReached()
        {
            // Trimming starts only above 100% of the limit, and then it removes rows down to 75%.
            // For example, with 50 MB it starts above 52,428,800 bytes and stops at or below
            // 39,321,600 bytes.
            if (IsDisposed)
            {
                return;
            }
            //Delete anything above 100% of the cache
            if (_cacheSize > MaxMegabytes * Megabyte)
            {
                //This is the cache size to trim to
                long targetCacheSize = (long)(MaxMegabytes * 1.048576e+6 * .75);

                // All candidate rows are loaded once, in scavenging order, before any delete is
                // issued.
                List<Dictionary<string, object>> orderOfScavenging;

                //Load the items in scavenging order
                lock (_locker)
                {
                    var orderByClause = GetScavengingOrderByClause();
                    var sql = string.Format("SELECT Id, CreateDate, LastAccess, Length(CacheValue) AS CacheValueLength FROM {0} {1}",
                        CacheTableName, orderByClause);

                    orderOfScavenging = DatabaseProvider.Load(sql);
                }

                foreach (var item in orderOfScavenging)
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    var sql = string.Format("DELETE FROM {0} WHERE Id = @Id", CacheTableName);

                    var parameters = new Dictionary<String, object>();
                    parameters.Add("Id", ConvertUtil.cLong(item["Id"]));
                    
                    // Each delete takes the lock on its own, so other callers can get through
                    // between deletes during a long trim.
                    lock (_locker)
                    {
                        DatabaseProvider.ExecuteNonQuery(sql, parameters);
                    }
                    //Subtract from the current cache size
                    _cacheSize -= ConvertUtil.cLong(item["CacheValueLength"]) + BytesForCacheItemInfo;

                    //Don't want to go below target cache size
                    if (_cacheSize <= targetCacheSize)
                    {
                        break;
                    }
                }

            }
        }

        /// <summary>
        /// Gets the order by clause to use for order of scavenging
        /// </summary>
        private string GetScavengingOrderByClause()
        {
            // Values that are not handled here, including Oldest, fall back to ordering by
            // CreateDate, which means oldest first.
            switch (ScavengingTypeOption)
            {
                case ScavengingType.LargestSizeInBytes:
                    return "Order by Length(CacheValue) DESC";

                case ScavengingType.SmallestSizeInBytes:
                    return "Order by Length(CacheValue)";

                case ScavengingType.LeastRecentlyUsed:
                    // LastAccess is refreshed on every read only while this option is selected, or
                    // for rows that have a sliding expiry.
                    return "Order by LastAccess";

                default:
                    return "Order by CreateDate";
            }
        }

        /// <summary>
        /// Deletes any items that are expired, either by absolute or sliding expiration, and calculates 
        /// the cache size in the process
        /// </summary>
        private void DeleteExpiredCacheItems()
        {
            // Absolute expiry runs first, so rows removed there are not loaded again in the
            // sliding pass.
            DeleteAbsoluteExpiredItems();
            DeleteSlidingExpiredItems();

            lock (_locker)
            {
                CalculateCacheSize();
            }
        }

        /// <summary>
        /// Deletes the sliding expired items
        /// </summary>
        private void DeleteSlidingExpiredItems()
        {
            if (IsDisposed)
            {
                return;
            }

            List<Dictionary<string, object>> items;

            //Delete Sliding Values
            lock (_locker)
            {
                // Only rows with a sliding expiry greater than zero are loaded. Zero or null means
                // the sliding expiry is turned off.
                var sql = string.Format("SELECT Id, LastAccess, SlidingExpirationTimeInSeconds FROM {0} WHERE SlidingExpirationTimeInSeconds > 0",
                        CacheTableName);

                items = DatabaseProvider.Load(sql);
            }

            //Only delete ones that are truly expired
            foreach (var item in items)
            {
                if (IsDisposed)
                {
                    return;
                }

                // A row expires once LastAccess plus its sliding seconds is in the past. For
                // example, a row with LastAccess 10:00 and 300 seconds can be removed after 10:05.
                if (ConvertUtil.cDate(item["LastAccess"]).AddSeconds(ConvertUtil.cLong(item["SlidingExpirationTimeInSeconds"])) < DateTime.Now)
                {
                    lock (_locker)
                    {
                        var sql = string.Format("DELETE FROM {0} WHERE Id = @Id", CacheTableName);

                        var parameters = new Dictionary<String, object>();
                        parameters.Add("Id", item["Id"]);

                        DatabaseProvider.ExecuteNonQuery(sql, parameters);
                    }
                }
            }
        }

        /// <summary>
        /// Delete absolute expired items
        /// </summary>
        private void DeleteAbsoluteExpiredItems()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (_locker)
            {
                // Rows without an absolute time are skipped. The comparison uses the database
                // server time, the same clock used when LastAccess is written.
                var sql = string.Format("DELETE FROM {0} WHERE AbsoluteExpirationTime IS NOT NULL AND AbsoluteExpirationTime <= @CurrentDateTime",
                    CacheTableName);

                var parameters = new Dictionary<String, object>();
                parameters.Add("CurrentDateTime", DatabaseProvider.GetDatabaseServerDate());

                DatabaseProvider.ExecuteNonQuery(sql, parameters);
            }
        }

        /// <summary>
        /// Inserts a new cache item without checking
        /// </summary>
        /// <typeparam name="T">The type of the the object</typeparam>
        /// <param name="item">The cache item</param>
        /// <param name="policy">The cache policy</param>
        private void InsertCacheItem<T>(CacheItem item, CacheItemPolicy policy)
        {
            var regionName = GetRegion(item.RegionName);
            var id = GetId(item.Key, regionName);

            var parameters = new Dictionary<String, object>();

            var bytes = Serialize((T)item.Value);

            parameters.Add("Id", id);
            parameters.Add("CacheKey", item.Key);
            parameters.Add("CacheRegion", regionName);
            parameters.Add("CacheValue", bytes);
            parameters.Add("LastAccess", DatabaseProvider.GetDatabaseServerDate());
            // LastAccess and CreateDate both start at the database server time, so a new row is
            // ordered as the newest by either column.
            parameters.Add("CreateDate", DatabaseProvider.GetDatabaseServerDate());
            // The sliding expiry is stored as whole seconds and truncated. For example, 90.7
            // seconds is stored as 90, and zero means no sliding expiry.
            parameters.Add("SlidingExpirationTimeInSeconds", (long)policy.SlidingExpiration.TotalSeconds);
            // Only the DateTime part of the offset value is stored, so the offset itself is not
            // saved.
            parameters.Add("AbsoluteExpirationTime", policy.AbsoluteExpiration.DateTime);

            DatabaseProvider.Insert(CacheTableName, parameters);
            // This adds the serialized length, which is after compression and encryption, plus the
            // fixed overhead. It matches what GetItemValueCacheSize later reads back.
            _cacheSize += bytes.Length + BytesForCacheItemInfo;
        }

        /// <summary>
        /// Updates an existing cache item without checking if it exists first
        /// </summary>
        /// <typeparam name="T">The type of the the object</typeparam>
        /// <param name="item">The cache item</param>
        /// <param name="policy">The cache policy</param>
        private void UpdateCacheItem<T>(CacheItem item, CacheItemPolicy policy)
        {
            var regionName = GetRegion(item.RegionName);
            var id = GetId(item.Key, regionName);

            var parameters = new Dictionary<String, object>();
            
            var bytes = Serialize((T)item.Value);

            // The Id column and CreateDate are left unchanged, so an updated row keeps its
            // original age for Oldest trimming.
            parameters.Add("CacheKey", item.Key);
            parameters.Add("CacheRegion", regionName);
            parameters.Add("CacheValue", bytes);
            parameters.Add("LastAccess", DatabaseProvider.GetDatabaseServerDate());
            parameters.Add("SlidingExpirationTimeInSeconds", (long)policy.SlidingExpiration.TotalSeconds);
            parameters.Add("AbsoluteExpirationTime", policy.AbsoluteExpiration.DateTime);
            
            DatabaseProvider.Update(CacheTableName, "Id", id, parameters);
            _cacheSize += bytes.Length + BytesForCacheItemInfo;
        }

        /// <summary>
        /// Gets an Int64 unique identifier
        /// </summary>
        private long GetId(string key, string regionName = "Default")
        {
            regionName = GetRegion(regionName);
            // The key and region are joined as "key-region" and hashed into the 64-bit Id used as
            // the primary key. For example, key "a" with a null region becomes "a-Default".
            return StringUtil.GetInt64HashCode(string.Format("{0}-{1}", key, regionName));
        }

        /// <summary>
        /// Cache cleanup to delete cache items
        /// </summary>
        private void ScavengeTimerTick(object source, ElapsedEventArgs e)
        {
            // This runs on a thread-pool thread from System.Timers, at the same time as callers.
            // It relies on the locks and on the pause flag inside Scavenge. The timer would drop
            // an exception, so it is logged as the async processor logs its own.
            try
            {
                Scavenge();
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
            }
        }

        #endregion
    }
}
