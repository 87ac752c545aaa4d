/*
 * Provides the shared engine for cache providers. Subclasses persist serialized objects and an
 * index of CacheInfo entries, while this class keeps that index in memory, queues saves and
 * deletes for a background worker thread, and forwards saves, loads and settings to an optional
 * second-tier provider. Save builds a CacheInfo and either queues it or writes it at once. Load
 * checks the pending queue first, then this tier's index, then the second tier, and copies a newer
 * second-tier item back here. Three ReaderWriterLocks guard the queue together with provider
 * calls, the byte total and timestamps, and the index dictionary. Public entry points run
 * PerformSetup on first use, and Dispose raises a cancel flag that stops the worker and
 * short-circuits pending operations.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Timers;
using System.Text.RegularExpressions;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using KellermanSoftware.EncryptionLibrary;
using KellermanSoftware.Licensing;
using KellermanSoftware.Common;
using ThreadState = System.Threading.ThreadState;

namespace KellermanSoftware.NetCachingLibrary
{
    /// <summary>
    /// Abstract storage provider used by all memory and database providers
    /// </summary>
    public abstract partial class StorageProvider : IDisposable
    {
        #region Fields

        /// <summary>
        /// _licenseChecked is set on the first Load or Save so that CheckLicense is not repeated on
        /// later calls.
        /// </summary>
        private bool _publicRequest, _licenseChecked;

        /// <summary>
        /// _cacheThread runs DumpEntries. _parentThread is the thread that started it, and the
        /// worker loop ends once that thread stops.
        /// </summary>
        private Thread _cacheThread, _parentThread;

        /// <summary>
        /// Created and started in the constructor, so scavenging ticks begin as soon as the
        /// provider exists, before Setup has run.
        /// </summary>
        private readonly System.Timers.Timer _scavengingTimer;

        /// <summary>
        /// Pending Save, SaveList and Delete work in arrival order. The worker always takes index
        /// 0. Any read or write must hold _processLocker.
        /// </summary>
        private List<QueueItem> _cacheQueue = new List<QueueItem>();

        /// <summary>
        /// In-memory index of stored items keyed by cache key. PerformLoadList replaces the whole
        /// dictionary, so code must not keep an old reference across a reload.
        /// </summary>
        private Dictionary<string, CacheInfo> _cacheInfoList = new Dictionary<string, CacheInfo>();

        /// <summary>
        /// Highest assembly version seen per assembly name in Save. ItemExpired uses it to expire
        /// AssemblyVersion items whose recorded version is lower.
        /// </summary>
        private readonly Dictionary<string, Version> _assemblyVersionList = new Dictionary<string, Version>();

        private Regex _cacheKeyRegex = new Regex("^ASSEMBLY=(?<AssemblyName>[^,]*),\\s+(?<Version>\\d+(\\.\\d+){1,3}),\\s+CLASS=(?<Class>[^,]*),", RegexOptions.Compiled);

        private bool _disposed = false;

        /// <summary>
        /// Serializes queue access with every call into the subclass storage methods (LoadList,
        /// SaveList, LoadCacheObject, IsCacheChanged, PerformSave).
        /// </summary>
        private readonly ReaderWriterLock _processLocker = new ReaderWriterLock();

        /// <summary>
        /// Guards _totalBytes, _lastSave and _lastLoad, so updates to the counters do not contend
        /// with the list or queue locks.
        /// </summary>
        private readonly ReaderWriterLock _varLocker = new ReaderWriterLock();

        /// <summary>
        /// Guards reads and replacement of _cacheInfoList.
        /// </summary>
        private readonly ReaderWriterLock _listLocker = new ReaderWriterLock();

        /// <summary>
        /// Set only by Dispose. After that, IsThreadStopped reports true and the Perform* methods
        /// return immediately.
        /// </summary>
        private bool _cancel = false;

        /// <summary>
        /// Optional second-tier provider. It receives the same saves, setting changes, setup,
        /// load-list and dispose calls as this one.
        /// </summary>
        private StorageProvider _storage;

        /// <summary>
        /// Created lazily by InitializeEncryption from the key that is current at that moment.
        /// </summary>
        private Encryption _encryption;

        private Compression _compression;

        /// <summary>
        /// Running sum of BytesUsed over the index. It is rebuilt by PerformLoadList and adjusted
        /// by PerformSave and PerformDelete.
        /// </summary>
        private long _totalBytes = 0;

        /// <summary>
        /// Cleared by PerformSetup. Every public entry point checks it first, so Setup runs on
        /// first use and not in the constructor.
        /// </summary>
        private bool _setupNeeded = true;

        private ScavengingType _scavengingPriority = ScavengingType.LeastRecentlyUsed;

        /// <summary>
        /// Item-count ceiling used by LimitsExceededExpiration. It is not forwarded to Storage.
        /// </summary>
        private int _maxCacheItems = 1000;

        /// <summary>
        /// Size ceiling in megabytes, compared against CacheSize after
        /// Common.ConvertBytesToMegabytes.
        /// </summary>
        private int _maxMegabytes = 8;

        private ExpirationType _defaultExpirationType = ExpirationType.Sliding;

        private int _defaultExpirationMinutes = 20;

        private DateTime _lastSave = DateTime.MinValue, _lastLoad = DateTime.MinValue;

        /// <summary>
        /// Copied into the timer interval in the constructor and again whenever the property is
        /// set.
        /// </summary>
        private int _scavengingIntervalMilliseconds = 60000;

        /// <summary>
        /// When true, Save and UpdateStatistics queue their work for the background thread. When
        /// false, they run the work on the caller's thread.
        /// </summary>
        private bool _isAsyncSaveAndDelete = true;

        private bool _encrypt = false;

        /// <summary>
        /// Passed to the Encryption object when it is first created.
        /// </summary>
        private string _encryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

        private bool _scavengingActive = false;

        /// <summary>
        /// Stack frame index used by GetCacheKey to find its caller. Frame 0 is GetCacheKey itself,
        /// so 1 is the method that called it.
        /// </summary>
        private int _stackLevel = 1;

        /// <summary>
        /// Holds the last exception caught by the background worker, where no caller exists to
        /// receive it.
        /// </summary>
        private Exception _lastException;

        /// <summary>
        /// Controls whether public methods rethrow after logging. Setting it also pushes the value
        /// into Storage.
        /// </summary>
        private bool _throwExceptions = true;

        private string _userName = string.Empty;

        private string _licenseKey = string.Empty;
        
        #endregion

        #region Methods

        /// <summary>
        /// Called once from PerformSetup, after the second tier has been set up and before the
        /// first index load.
        /// </summary>
        public abstract void Setup();

        /// <summary>
        /// Called from Dispose after the cancel flag is raised.
        /// </summary>
        protected abstract void Cleanup();

        protected abstract void CustomScavenging();

        /// <summary>
        /// Called under the _processLocker writer lock, at most once every two seconds, to decide
        /// whether PerformLoadList must reload the index.
        /// </summary>
        protected abstract bool IsCacheChanged();

        /// <summary>
        /// Called under the _processLocker writer lock. The returned dictionary becomes the live
        /// index and the source of the recomputed CacheSize.
        /// </summary>
        protected abstract Dictionary<string, CacheInfo> LoadList();

        /// <summary>
        /// Receives the live index dictionary itself while _processLocker is held for writing.
        /// </summary>
        protected abstract void SaveList(Dictionary<string, CacheInfo> cacheInfoList);

        /// <summary>
        /// Must return the number of bytes stored. That number becomes BytesUsed and is added to
        /// CacheSize.
        /// </summary>
        protected abstract long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject) where T : class;

        /// <summary>
        /// Returning null makes PerformLoad drop the key from the index.
        /// </summary>
        protected abstract T LoadCacheObject<T>(string cacheGuid) where T : class;

        protected abstract void DeleteCacheObject(string cacheGuid);

        #endregion

        #region Properties

        /// <summary>
        /// Name given to the background worker thread.
        /// </summary>
        public abstract string ThreadName { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Chains to the two-argument constructor with empty credentials. They can be supplied
        /// later through UserName and LicenseKey.
        /// </summary>
        protected StorageProvider() : this(string.Empty, string.Empty)
        {
        }

        protected StorageProvider(string userName, string licenseKey)
        {
            _userName = userName;
            _licenseKey = licenseKey;

            // Elapsed runs ScavengeTimerTick on a thread-pool thread every interval, independent
            // of the caller's thread.
            _scavengingTimer = new System.Timers.Timer();
            _scavengingTimer.Elapsed += ScavengeTimerTick;
            _scavengingTimer.Interval = _scavengingIntervalMilliseconds;
            _scavengingTimer.Start();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a LicensingLibrary for a URL that includes the executing assembly's major
        /// version. It throws with the library's AdditionalInfo text when the check fails and
        /// returns true otherwise.
        /// </summary>
        private bool CheckLicense(string userName, string licenseKey)
        {
            int majorVersion = Assembly.GetExecutingAssembly().GetName().Version.Major;
            string ver = majorVersion.ToString();
            string url = @"http://www.vendor.example/p-75-net-data-cache.aspx#p" + ver;
            LicensingLibrary l = new LicensingLibrary(url, "www.vendor.example", "LICENSE_PASSWORD_PLACEHOLDER", userName, licenseKey);  
            bool result = l.CheckLicense();
            if (!result)
            {
                throw new Exception(l.AdditionalInfo);
            }
            return true;
        }

        /// <summary>
        /// Timer callback that hands each tick to Scavenge.
        /// </summary>
        private void ScavengeTimerTick(object source, ElapsedEventArgs e)
        {
            Scavenge();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Read-only for callers. The worker records exceptions here because they cannot be thrown
        /// to anyone.
        /// </summary>
        public Exception LastAsyncException
        {
            get { return _lastException; }
            internal set { _lastException = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
            }
        }

        public string LicenseKey
        {
            get { return _licenseKey; }
            set
            {
                _licenseKey = value;
            }
        }

        /// <summary>
        /// Setting this propagates down the whole tier chain, because each Storage setter repeats
        /// the forwarding.
        /// </summary>
        public bool ThrowExceptions
        {
            get { return _throwExceptions; }
            set
            {
                _throwExceptions = value;
                if (Storage != null) Storage.ThrowExceptions = value;
            }
        }
        #endregion

        #region Logging
        /// <summary>
        /// Sends log output to the given file. If configuring it throws, file logging is switched
        /// back off and false is returned.
        /// </summary>
        public bool EnableLogging(string filePath)
        {            
            try
            {
                Logger.FilePath = filePath;
                Logger.LogFile = true;
                Logger.Log("Logging enabled " + DateTime.Now);
                return true;
            }
            catch (Exception)
            {
                Logger.LogFile = false;
                return false;
            }
        }

        /// <summary>
        /// Same pattern as the file overload, for console output.
        /// </summary>
        public bool EnableLogging()
        {            
            try
            {
                Logger.LogConsole = true;
                Logger.Log("Logging enabled " + DateTime.Now);
                return true;
            }
            catch (Exception)
            {
                Logger.LogConsole = false;
                return false;
            }
        }

        /// <summary>
        /// The caller's stream becomes the log target and writing restarts at offset 0.
        /// </summary>
        public bool EnableLogging(ref MemoryStream memStream)
        {
            try
            {
                Logger.LogMemory = true;
                Logger.MemStream = memStream;
                Logger.LogMemoryOffset = 0;
                Logger.Log("Logging enabled " + DateTime.Now);
                return true;
            }
            catch (Exception)
            {
                Logger.LogMemory = false;
                return false;
            }
        }

        /// <summary>
        /// Switches off all four sinks, including custom logging that has no enable method here.
        /// </summary>
        public bool DisableLogging()
        {
            Logger.LogFile = false;
            Logger.LogMemory = false;
            Logger.LogConsole = false;
            Logger.LogCustom = false;
            return true;
        }

        /// <summary>
        /// File.Delete does not throw when the file is absent, so false means a real failure such
        /// as a bad path or denied access.
        /// </summary>
        public bool ClearLog(string filePath)
        {
            try
            {
                File.Delete(filePath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces the caller's stream through the ref parameter with a new empty one and points
        /// the Logger at it. The old stream is left to the caller.
        /// </summary>
        public bool ClearLog(ref MemoryStream memStream)
        {
            try
            {
                memStream = new MemoryStream();
                Logger.MemStream = memStream;
                Logger.LogMemoryOffset = 0;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Busy means the worker thread is alive and either has queued items or is scavenging. A
        /// busy second tier also makes this provider busy.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                bool busy = IsThreadStopped(_cacheThread) ? false : (QueuedItems > 0 ? true : ScavengingActive);
                if (Storage != null) busy |= Storage.IsBusy;
                return busy;
            }
        }

        /// <summary>
        /// Write-only hook that lets other code in the assembly change which stack frame
        /// GetCacheKey and FillAssemblyNameAndVersion inspect.
        /// </summary>
        internal int StackLevel
        {
            set { _stackLevel = value; }
        }

        /// <summary>
        /// Time of the last index write. PerformSaveList uses it to throttle writes.
        /// </summary>
        private DateTime LastSave
        {
            get
            {
                CustomReaderLock l = new CustomReaderLock(_varLocker);
                using (l)
                {
                    return _lastSave;
                }
            }
            set
            {
                CustomWriterLock l = new CustomWriterLock(_varLocker);
                using (l)
                {
                    _lastSave = value;
                }
            }
        }

        /// <summary>
        /// Time of the last index read. PerformLoadList uses it for its two-second recheck window.
        /// </summary>
        private DateTime LastLoad
        {
            get
            {
                CustomReaderLock l = new CustomReaderLock(_varLocker);
                using (l)
                {
                    return _lastLoad;
                }
            }
            set
            {
                CustomWriterLock l = new CustomWriterLock(_varLocker);
                using (l)
                {
                    _lastLoad = value;
                }
            }
        }

        /// <summary>
        /// The lock covers only reading or replacing the field. Callers that enumerate the returned
        /// dictionary do so outside _listLocker.
        /// </summary>
        protected internal Dictionary<string, CacheInfo> CacheInfoList
        {
            get
            {
                //Lock access to this list
                CustomReaderLock l = new CustomReaderLock(_listLocker);
                using (l)
                {
                    return _cacheInfoList;
                }
            }
            set
            {
                //Lock access to this list
                CustomWriterLock l = new CustomWriterLock(_listLocker);
                using (l)
                {
                    _cacheInfoList = value;
                }
            }
        }

        /// <summary>
        /// Returns the entry for the key, or null when it is absent. The while loop with break runs
        /// at most once and acts as an if.
        /// </summary>
        protected CacheInfo GetCacheInfo(string cacheKey)
        {
            CacheInfo info = null;
            CustomReaderLock l = new CustomReaderLock(_listLocker);
            using (l)
            {
                while (_cacheInfoList.ContainsKey(cacheKey))
                {
                    info = _cacheInfoList[cacheKey];
                    break;
                }

                return info;
            }
        }

        /// <summary>
        /// Empties the queue, the index and the byte total without calling DeleteCacheObject, so
        /// stored objects stay in the provider's storage.
        /// </summary>
        protected void NewListAndQueue()
        {
            try
            {
                PublicRequest = true;

                //Lock access to the queue
                CustomWriterLock l = new CustomWriterLock(_processLocker);
                using (l)
                {
                    _cacheQueue = new List<QueueItem>();
                }

                //Lock access to this list
                CustomWriterLock l2 = new CustomWriterLock(_listLocker);
                using (l2)
                {
                    _cacheInfoList = new Dictionary<string, CacheInfo>();
                }

                // Must follow the list reset so the byte total matches the now empty index.
                CacheSize = 0;
            }
            finally
            {
                PublicRequest = false;
            }
        }

        /// <summary>
        /// Removes the index entry only. The stored object and CacheSize are untouched, so callers
        /// such as PerformDelete adjust those themselves.
        /// </summary>
        protected void RemoveFromList(string cacheKey)
        {
            //Lock access to this list
            CustomWriterLock l = new CustomWriterLock(_listLocker);
            using (l)
            {
                while (_cacheInfoList.ContainsKey(cacheKey))
                {
                    _cacheInfoList.Remove(cacheKey);
                    break;
                }
            }
        }
        #endregion

        #region Public Options

        /// <summary>
        ///     Second tier storage provider that items are also saved to and loaded from
        /// </summary>
        public StorageProvider Storage
        {
            get
            {
                return _storage;
            }
            // Credentials are copied to the new tier only when it has no user name and this tier
            // has one. ThrowExceptions is always pushed down. Other options are forwarded only
            // when set after Storage is assigned.
            set
            {
                //Force settings to be in synch with outer storage provider
                //The settings will be overriden if the user explicitly sets them after
                //This is just a convenience for them
                if (value != null && string.IsNullOrEmpty(value.UserName) && !string.IsNullOrEmpty(UserName))
                {
                    value.UserName = UserName;
                    value.LicenseKey = LicenseKey;
                }

                _storage = value;

                if (_storage != null) _storage.ThrowExceptions = ThrowExceptions;
            }
        }

        /// <summary>
        ///     Current size of the cache in bytes
        /// </summary>
        public long CacheSize
        {
            // Locked read of _totalBytes, the sum of BytesUsed over indexed items.
            get
            {
                CustomReaderLock l = new CustomReaderLock(_varLocker);
                using (l)
                {
                    return _totalBytes;
                }
            }
            // Private so that only list reloads and resets overwrite the total. Incremental
            // changes go through AddToTotalBytes and SubtractFromTotalBytes.
            private set
            {
                CustomWriterLock l = new CustomWriterLock(_varLocker);
                using (l)
                {
                    _totalBytes = value;
                }
            }
        }

        /// <summary>
        ///     Priority for removing cache items
        /// </summary>
        public ScavengingType ScavengingPriority
        {
            get
            {
                return _scavengingPriority;
            }
            set
            {
                _scavengingPriority = value;
                // Forwarded so both tiers scavenge by the same rule.
                if (Storage != null) Storage.ScavengingPriority = value;
            }
        }

        /// <summary>
        ///     Maximum items in the cache before the oldest one is removed
        ///     Depending on the scavenging priority
        /// </summary>
        public int MaxCacheItems
        {
            // Read by LimitsExceededExpiration. Unlike most options, it stays local to this tier.
            get
            {
                return _maxCacheItems;
            }
            set
            {
                _maxCacheItems = value;
            }
        }

        /// <summary>
        ///     Maximum size of the cache before the oldest item is removed
        /// </summary>
        public int MaxMegabytes
        {
            get
            {
                return _maxMegabytes;
            }
            set
            {
                _maxMegabytes = value;
            }
        }

        /// <summary>
        ///     Default expiration type for items
        ///     For values like sliding, absolute, or datetime
        /// </summary>
        public ExpirationType DefaultExpirationType
        {
            get
            {
                return _defaultExpirationType;
            }
            set
            {
                _defaultExpirationType = value;
                if (Storage != null) Storage.DefaultExpirationType = value;
            }
        }

        /// <summary>
        ///     Default expiration minutes for a cache item
        ///     If the expiration type is sliding or absolute
        /// </summary>
        public int DefaultExpirationMinutes
        {
            get
            {
                return _defaultExpirationMinutes;
            }
            set
            {
                _defaultExpirationMinutes = value;
                if (Storage != null) Storage.DefaultExpirationMinutes = value;
            }
        }

        /// <summary>
        ///     Milliseconds between scavenging sweeps
        /// </summary>
        public int ScavengingIntervalMilliseconds
        {
            get
            {
                return _scavengingIntervalMilliseconds;
            }
            set
            {
                _scavengingIntervalMilliseconds = value;
                // Takes effect on the running timer right away. The System.Timers.Timer setter
                // resets its countdown.
                _scavengingTimer.Interval = value;
                if (Storage != null) Storage.ScavengingIntervalMilliseconds = value;
            }
        }

        /// <summary>
        ///     Allow a background thread to write cache items and delete cache items
        /// </summary>
        public bool IsAsyncSaveAndDelete
        {
            get
            {
                return _isAsyncSaveAndDelete;
            }
            set
            {
                _isAsyncSaveAndDelete = value;
            }
        }

        /// <summary>
        ///     Encrypt the cached objects
        /// </summary>
        public bool Encrypt
        {
            get
            {
                return _encrypt;
            }
            // Changing this after items are stored means Deserialize follows a different path for
            // those strings. Encrypted strings read with encryption off return null.
            set
            {
                _encrypt = value;
                if (Storage != null) Storage.Encrypt = value;
            }
        }

        /// <summary>
        ///     Key used to encrypt the cached objects
        /// </summary>
        public string EncryptionKey
        {
            get
            {
                return _encryptionKey;
            }
            // Once _encryption exists, a new key here is not passed to it, because
            // InitializeEncryption builds the object only once.
            set
            {
                _encryptionKey = value;
                if (Storage != null) Storage.EncryptionKey = value;
            }
        }
        #endregion

        /// <summary>
        ///     Load an item from the cache using the unique cache key
        /// </summary>
        /// <param name="cacheKey">Unique cache key (usually generated from 'GetCacheKey')</param>
        /// <returns>Item out of the cache, or null</returns>
        public T Load<T>(string cacheKey) where T : class
        {
            // Holds the second-tier CreateDate minus this tier's CreateDate. It stays zero unless
            // both tiers have a live entry.
            TimeSpan ts = new TimeSpan();
            CacheInfo info = null, localInfo = null;

            T returnValue = default(T);
            try
            {
                // The license check runs on the first Load or Save of each instance.
                if (!_licenseChecked)
                {
                    _licenseChecked = true;
                    CheckLicense(UserName, LicenseKey);
                }


                if (_setupNeeded) PerformSetup();

                PublicRequest = true;

                //The item may still be waiting in the queue to be saved
                object cp = GetItemToBeSavedInQueue(cacheKey);
                // A pending Save in the queue wins over storage, because the stored copy may be
                // older. The value is returned uncast-checked, so a different T throws
                // InvalidCastException, which the catch below handles.
                if (cp != null)
                {
                    CacheParms parms = (CacheParms)cp;
                    returnValue = (T)parms.ObjectValue;
                    return returnValue;
                }

                // Refreshes the index from storage if it changed, so entries written by other
                // instances are seen.
                PerformLoadList();

                info = GetCacheInfo(cacheKey);

                // Throws when a required field of the entry is null or BytesUsed is zero, before
                // any object is loaded.
                ValidateLoad(info);

                //Ignore items that are marked for deletion or expired
                if (info != null && (info.MarkedForDeletion || ItemExpired(info)))
                {
                    info = null;
                }

                //Look to the second tier
                if (_storage != null)
                {
                    // The second tier is consulted only for its index entry here. The object
                    // itself is loaded further down if that tier wins.
                    localInfo = _storage.GetCacheInfo(cacheKey);

                    if (localInfo != null && (localInfo.MarkedForDeletion || ItemExpired(localInfo)))
                    {
                        localInfo = null;
                    }

                    if (info != null && localInfo != null)
                    {
                        // Example: this tier created at 10:00:00 and the second tier at 10:00:03
                        // gives ts of 3 seconds, so the second tier's copy is used.
                        ts = localInfo.CreateDate.Value - info.CreateDate.Value;
                    }
                }

                //Use the second tier if the item is missing here
                //or the second tier item is more than two seconds newer
                if (_storage != null && localInfo != null && (info == null || ts.TotalSeconds > 2))
                {
                    // The second tier is chosen when this tier lacks a live entry or its copy is
                    // more than two seconds older.
                    returnValue = _storage.Load<T>(cacheKey);

                    if (returnValue != null)
                    {
                        // ItemExpired has already rejected entries whose ExpirationDate is past,
                        // so this Save passes the date check. Save also forwards to the second
                        // tier, which rewrites the item there.
                        Save<T>(cacheKey, returnValue, localInfo.Expiration.Value, localInfo.ExpirationDate.Value, localInfo.ExpirationMinutes.Value, localInfo.Dependencies);
                    }
                }
                else if (info != null)
                {
                    // Only items served from this tier update statistics here. Second-tier hits
                    // are counted by the nested Load.
                    returnValue = PerformLoad<T>(info);

                    if (returnValue != null)
                    {
                        UpdateStatistics(info);
                    }
                }
            }
            catch (Exception e)
            {
                // With ThrowExceptions off, errors are only logged and the method returns null
                // (default of T).
                Logger.Log(e.ToString());

                if (ThrowExceptions)
                {
                    throw;
                }
            }
            finally
            {
                // Cleared in every path so the background worker stops yielding to this request.
                PublicRequest = false;
            }
            return returnValue;
        }

        /// <summary>
        ///     Generate a unique cache key for the given parameters
        /// </summary>
        /// <param name="list">Array of objects used to set the cache parameters</param>
        /// <returns>Unique cache key</returns>
        public string GetCacheKey(params object[] list)
        {
            // Appends the call's argument values after the parameter names. For (5, 7) this gives
            // "5 AND 7".
            string returnValue = GetParameterList(list);
            string cacheKey = string.Empty;

            //Examine the calling code and create a cache key based on the code and the paramaters sent in
            StackTrace t = new StackTrace(true);
            // Frame _stackLevel is the method that called GetCacheKey, so the key describes the
            // caller and not this class.
            StackFrame f = t.GetFrame(_stackLevel);

            MethodBase m = t.GetFrame(_stackLevel).GetMethod();

            StringBuilder sbParameters = new StringBuilder(256);


            // Parameter names are joined with " AND ". For Foo(int id, string name) this gives "id
            // AND name".
            ParameterInfo[] pList = m.GetParameters();

            //Build list of function parms
            for (int x = 0; x < pList.Length; x++)
            {
                sbParameters.Append(pList[x].Name);
                if (x < pList.Length - 1) sbParameters.Append(" AND ");
            }
          
            // A method with no reflected type (for example dynamic methods) gets a short key
            // without ASSEMBLY and CLASS, which _cacheKeyRegex then does not match.
            if (m.ReflectedType == null)
            {
                cacheKey = String.Format("METHOD={0},PARAMETERS=[{1}],{2}",
                    new object[] {m.Name, sbParameters, returnValue});
            }
            else
            {
                cacheKey = String.Format("ASSEMBLY={0}, {1}, CLASS={2}, METHOD={3}, PARAMETERS=[{4}],{5}",
                m.ReflectedType.Assembly.GetName().Name,
                m.ReflectedType.Assembly.GetName().Version,
                m.ReflectedType.Name,
                m.Name,
                sbParameters, returnValue);
            }

            return cacheKey;
        }

        #region Clears

        /// <summary>
        ///     Automatically invoked by other functions or to override cache expiration
        ///     Calling this method will clear the in memory and secondary cache storage
        /// </summary>
        protected virtual void PerformClearAll()
        {
            // Drops pending queue work without running it. ClearAll calls this while holding the
            // _processLocker writer lock.
            _cacheQueue = new List<QueueItem>();

            // Snapshot of entries taken under the reader lock, so Delete can change the dictionary
            // while this loop runs.
            List<CacheInfo> l = new List<CacheInfo>();

            //Lock access to this list
            CustomReaderLock l2 = new CustomReaderLock(_listLocker);

            using (l2)
            {
                foreach (string cacheKey in _cacheInfoList.Keys)
                {
                    CacheInfo info = _cacheInfoList[cacheKey];
                    l.Add(info);
                }
            }

            //Loop through every item and delete it
            //This way the database processing is not overridden
            for (int x = l.Count - 1; x >= 0; x--)
            {
                // Each key goes through Delete so every removal follows the same path as a single
                // delete.
                Delete(l[x].CacheKey);
            }
        }

        /// <summary>
        ///     Clear any thing stored in this cache manager
        /// </summary>
        public void ClearAll()
        {
            // Setup runs before the try, so a setup failure is not caught by the ThrowExceptions
            // handling below.
            if (_setupNeeded) PerformSetup();

            try
            {
                // The second tier is cleared before this one.
                PublicRequest = true;

                //Second tier first
                if (Storage != null)
                    Storage.ClearAll();


                //Lock access to the queue
                CustomWriterLock l = new CustomWriterLock(_processLocker);
                using (l)
                {
                    PerformClearAll();
                }



            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
                if (ThrowExceptions) throw;
            }
            finally
            {
                PublicRequest = false;
            }
        }

        public virtual void ClearByObjectType(string objectType)
        {
            // Marking the request public lets the background worker yield while the snapshot and
            // queue edits happen.
            try
            {
                PublicRequest = true;

                if (_setupNeeded) PerformSetup();

                //Get a list of items that match the object type
                List<CacheInfo> cacheInfoList = new List<CacheInfo>();


                //Lock access to this list
                CustomReaderLock l = new CustomReaderLock(_listLocker);

                using (l)
                {
                    foreach (string cacheKey in _cacheInfoList.Keys)
                    {
                        CacheInfo info = _cacheInfoList[cacheKey];
                        cacheInfoList.Add(info);
                    }
                }

                //Loop through every item backwards because we can't iterate and delete
                for (int x = cacheInfoList.Count - 1; x >= 0; x--)
                {
                    // ObjectType holds typeof(T).Name from Save. For example, a List<string> is
                    // stored as "List`1", so matching is by short generic name with arity.
                    CacheInfo info = cacheInfoList[x];

                    //This item matches
                    if (info.ObjectType == objectType)
                    {

                        //Lock access to the queue
                        CustomWriterLock l2 = new CustomWriterLock(_processLocker);
                        using (l2)
                        {
                            //Loop through the queued items and remove any that we are going to delete
                            for (int y = _cacheQueue.Count - 1; y >= 0; y--)
                            {
                                // Queued work for the key is dropped first so a pending Save
                                // cannot write the item back after Delete. Unlike ClearAll, this
                                // method does not call into Storage.
                                if (_cacheQueue[y].CacheKey == info.CacheKey)
                                {
                                    _cacheQueue.RemoveAt(y);
                                }
                            }
                        }

                        Delete(info.CacheKey);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
                if (ThrowExceptions) throw;
            }
            finally
            {
                PublicRequest = false;
            }
        }

        /// <summary>
        ///     Clear any objects based on classname
        /// </summary>
        /// <param name="className">Class name of objects to clear</param>
        public virtual void ClearByClass(string className)
        {
            // Same sequence as ClearByObjectType, except that it matches on ClassName.
            try
            {
                PublicRequest = true;

                if (_setupNeeded) PerformSetup();

                //Get a list of items that match the class name
                List<CacheInfo> cacheInfoList = new List<CacheInfo>();

                //Lock access to this list
                CustomReaderLock l = new CustomReaderLock(_listLocker);

                using (l)
                {
                    foreach (string cacheKey in _cacheInfoList.Keys)
                    {
                        CacheInfo info = _cacheInfoList[cacheKey];
                        cacheInfoList.Add(info);
                    }
                }

                //Loop through every item backwards because we can't iterate and delete
                for (int x = cacheInfoList.Count - 1; x >= 0; x--)
                {
                    // ClassName comes from FillAssemblyNameAndVersion: either the CLASS part of
                    // the key or the reflected type of the method that called Save.
                    CacheInfo info = cacheInfoList[x];

                    //This item matches
                    if (info.ClassName == className)
                    {
                        //Lock access to the queue
                        CustomWriterLock l2 = new CustomWriterLock(_processLocker);
                        using (l2)
                        {
                            //Loop through the queued items and remove any that we are going to delete
                            for (int y = _cacheQueue.Count - 1; y >= 0; y--)
                            {
                                if (_cacheQueue[y].CacheKey == info.CacheKey)
                                {
                                    _cacheQueue.RemoveAt(y);
                                }
                            }
                        }

                        Delete(info.CacheKey);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
                if (ThrowExceptions) throw;
            }
            finally
            {
                PublicRequest = false;
            }
        }

        /// <summary>
        ///     Clear any objects that match a wild card pattern
        ///     Use * and ? as per file wildcard characters
        /// </summary>
        /// <param name="wildcardPattern">File wildcard pattern to match</param>
        public virtual void ClearByWildCard(string wildcardPattern)
        {
            // Example: "Cust*?.x" becomes ^Cust.*\w?\.x$ with IgnoreCase, and the whole cache key
            // must match it.
            Regex r = WildcardToRegex(wildcardPattern);
            ClearByRegex(r);
        }

        /// <summary>
        ///     Clear any objects that match a regular expression
        ///     Supports all .NET regular expression objects
        /// </summary>
        /// <param name="regularExpression">Regular expression to match</param>
        public virtual void ClearByRegex(Regex regularExpression)
        {
            // Same snapshot, queue purge and Delete sequence as the other Clear methods, driven by
            // a caller-supplied Regex.
            try
            {
                PublicRequest = true;

                if (_setupNeeded) PerformSetup();

                //Get a list of items from in memory that match the wild card pattern
                List<CacheInfo> cacheInfoList = new List<CacheInfo>();

                //Lock access to this list
                CustomReaderLock l = new CustomReaderLock(_listLocker);

                using (l)
                {
                    foreach (string cacheKey in _cacheInfoList.Keys)
                    {
                        CacheInfo info = _cacheInfoList[cacheKey];
                        cacheInfoList.Add(info);
                    }
                }

                //Loop through every item backwards because we can't iterate and delete
                for (int x = cacheInfoList.Count - 1; x >= 0; x--)
                {
                    CacheInfo info = cacheInfoList[x];

                    #region Regular Expression Match

                    // IsMatch searches anywhere in the key unless the pattern is anchored.
                    // WildcardToRegex anchors its patterns.
                    if (regularExpression.IsMatch(info.CacheKey))
                    {
                        //Lock access to the queue
                        CustomWriterLock l2 = new CustomWriterLock(_processLocker);
                        using (l2)
                        {
                            //Loop through the queued items and remove any that we are going to delete
                            for (int y = _cacheQueue.Count - 1; y >= 0; y--)
                            {
                                if (_cacheQueue[y].CacheKey == info.CacheKey)
                                {
                                    _cacheQueue.RemoveAt(y);
                                }
                            }
                        }

                        Delete(info.CacheKey);
                    }
                    #endregion
                }

            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
                if (ThrowExceptions) throw;
            }
            finally
            {
                PublicRequest = false;
            }
        }
        
        /// <summary>
        ///     Clear any objects that contain the specified cache dependency
        /// </summary>
        /// <param name="dependency">Dependency to clear</param>
        public virtual void ClearByDependency(string dependency)
        {
            // Removes every item whose dependency list contains this exact string.
            try
            {
                PublicRequest = true;

                if (_setupNeeded) PerformSetup();

                //Get a list of items that match the dependency
                List<CacheInfo> cacheInfoList = new List<CacheInfo>();

                //Lock access to this list
                CustomReaderLock l = new CustomReaderLock(_listLocker);

                using (l)
                {
                    foreach (string cacheKey in _cacheInfoList.Keys)
                    {
                        CacheInfo info = _cacheInfoList[cacheKey];
                        cacheInfoList.Add(info);
                    }
                }

                //Loop through every item backwards because we can't iterate and delete
                for (int x = cacheInfoList.Count - 1; x >= 0; x--)
                {
                    // List<string>.Contains uses ordinal, case-sensitive equality, so "Orders"
                    // does not clear items tagged "orders".
                    CacheInfo info = cacheInfoList[x];

                    //This item matches
                    if (info.Dependencies.Contains(dependency))
                    {

                        //Lock access to the queue
                        CustomWriterLock l2 = new CustomWriterLock(_processLocker);
                        using (l2)
                        {
                            //Loop through the queued items and remove any that we are going to delete
                            for (int y = _cacheQueue.Count - 1; y >= 0; y--)
                            {
                                if (_cacheQueue[y].CacheKey == info.CacheKey)
                                {
                                    _cacheQueue.RemoveAt(y);
                                }
                            }
                        }

                        Delete(info.CacheKey);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
                if (ThrowExceptions) throw;
            }
            finally
            {
                PublicRequest = false;
            }
        }

        #endregion

        #region Serialization/Deserialization

        /// <summary>
        ///     Deserialize a string created by Serialize back into an object
        ///     Supports optional encryption and compression
        /// </summary>
        /// <typeparam name="T">Serializable type</typeparam>
        /// <param name="objectString">Serialized string</param>
        /// <returns>Instance of the type, or null</returns>
        public T Deserialize<T>(string objectString) where T : class
        {
            // Both streams are closed in finally whichever branch returns.
            MemoryStream memStreamDecrypted = null;
            MemoryStream memStreamDecompressed = null;
            
            // Runs even when Encrypt is off, because IsStringEncrypted is needed to detect
            // encrypted input.
            InitializeEncryption();            
          
            try
            {
                //Object is encrypted but encryption is not turned on
                if (!Encrypt && _encryption.IsStringEncrypted(objectString))
                    return null;

                // Reused as the input buffer for both the decrypted bytes and the Base64-decoded
                // bytes.
                memStreamDecrypted = new MemoryStream();

                //Object is encrypted
                if (Encrypt)
                {
                    //Decrypt the object
                    byte[] bytes = _encryption.DecryptStringToBytes(objectString);
                    // The encrypted format is never compressed, so decrypted bytes go straight to
                    // the BinaryFormatter.
                    memStreamDecrypted.Write(bytes, 0, bytes.Length);
                    memStreamDecrypted.Seek(0, SeekOrigin.Begin);
                    
                    //Deserialize it
                    IFormatter f = new BinaryFormatter();
                    return (T)f.Deserialize(memStreamDecrypted);
                }

                InitializeCompression();

                // The unencrypted format is Base64 text over GZip-compressed BinaryFormatter
                // output, the reverse of Serialize.
                byte[] arr = System.Convert.FromBase64String(objectString);

                memStreamDecrypted.Write(arr, 0, arr.Length);
                memStreamDecrypted.Seek(0, SeekOrigin.Begin);
                memStreamDecompressed = _compression.GZipDecompressMemoryStream(memStreamDecrypted);
                IFormatter f2 = new BinaryFormatter();
                return (T)f2.Deserialize(memStreamDecompressed);
            }
            catch (Exception)
            {
                // Any failure (bad Base64, wrong key, corrupt GZip, type mismatch) yields null
                // instead of an exception.
                return null;
            }
            finally
            {
                if (memStreamDecrypted != null)
                    memStreamDecrypted.Close();

                if (memStreamDecompressed != null)
                    memStreamDecompressed.Close();
            }
        }

        /// <summary>
        ///     Serialize the object to a string for storage in a database
        ///     Supports optional encryption and compression
        /// </summary>
        /// <typeparam name="T">Serializable type</typeparam>
        /// <param name="obj">Intance of the type</param>
        /// <returns>Serialized string, suitable for database or text file storage</returns>
        public string Serialize<T>(T obj) where T : class
        {
            // A null input returns null without touching encryption or compression.
            string returnObject = null;
            MemoryStream memStreamSerialized = null, memStreamCompressed = null;

            if (obj == null)
                return returnObject;

            try
            {
                memStreamSerialized = new MemoryStream();

                //Look for encryption
                if (Encrypt)
                {
                    // The encryption path serializes and encrypts only. Compression is applied
                    // only when Encrypt is off.
                    InitializeEncryption();

                    IFormatter f = new BinaryFormatter();
                    f.Serialize(memStreamSerialized, obj);
                    memStreamSerialized.Seek(0, SeekOrigin.Begin);
                    // Rewinding does not affect ToArray, which always returns the whole buffer.
                    returnObject = _encryption.EncryptBytesToString(memStreamSerialized.ToArray());

                }
                //No encryption
                else
                {

                    InitializeCompression();

                    IFormatter f = new BinaryFormatter();
                    f.Serialize(memStreamSerialized, obj);
                    memStreamSerialized.Seek(0, SeekOrigin.Begin);
                    // Output is compressed bytes encoded as Base64, so the result can be stored as
                    // text.
                    memStreamCompressed = _compression.GZipCompressMemoryStream(memStreamSerialized);
                    returnObject = System.Convert.ToBase64String(memStreamCompressed.ToArray());

                }
            }
            finally
            {
                if (memStreamSerialized != null)
                    memStreamSerialized.Close();

                if (memStreamCompressed != null)
                    memStreamCompressed.Close();
            }

            // Exceptions are not caught here, unlike Deserialize, so serialization errors reach
            // the caller.
            return returnObject;
        }

        #endregion

        #region Cache Achieving

        /// <summary>
        ///     Remove all items waiting in the queue
        /// </summary>
        protected void ClearQueue()
        {
            // Discards all pending Save, SaveList and Delete work without performing it.
            try
            {
                PublicRequest = true;

                //Lock access to the queue
                CustomWriterLock l = new CustomWriterLock(_processLocker);
                using (l)
                {
                    _cacheQueue.Clear();
                }
            }
            finally
            {
                PublicRequest = false;
            }
        }

        /// <summary>
        ///     Record that an item was used and save the list
        /// </summary>
        /// <param name="info">Information about the cached item</param>
        protected void UpdateStatistics(CacheInfo info)
        {
            // Null is accepted, so the recursive call below works when the second tier lacks the
            // key.
            if (info == null)
            {
                return;
            }

            // Updating LastUsed restarts the window for Sliding expiration, because ItemExpired
            // measures from LastUsed.
            info.LastUsed = DateTime.Now;
            info.TimesUsed++;

            // The queued SaveList has no cache key, so GetItemToBeSavedInQueue never matches it.
            // This path does not start the worker thread.
            if (IsAsyncSaveAndDelete)
            {
                QueueItem item = new QueueItem();
                item.Action = ActionType.SaveList;
                AddItemToQueue(item);
            }
            else
            {
                // Synchronous path. PerformSaveList may still skip the write because of its
                // three-second throttle.
                PerformSaveList();
            }

            //Update the underlying storage
            if (_storage != null)
                _storage.UpdateStatistics(_storage.GetCacheInfo(info.CacheKey));
        }

        /// <summary>
        ///     Put an item into the cache using the unique cache key
        /// </summary>
        /// <param name="cacheKey">Unique cache key (usually generated from 'GetCacheKey')</param>
        /// <param name="value">Item to be cached, null removes the item from the cache</param>
        /// <param name="expiration">Type of expiration</param>
        /// <param name="expirationDate">Date the item expires</param>
        /// <param name="expirationMinutes">Minutes until a sliding item expires</param>
        /// <param name="dependencies">Dependencies used to clear the item</param>
        public void Save<T>(string cacheKey, T value, ExpirationType expiration, DateTime expirationDate, int expirationMinutes, List<string> dependencies) where T : class
        {
            
            // Order: license check, date check, setup, then queue or write locally, then forward
            // to the second tier.
            try
            {
                PublicRequest = true;

                if (!_licenseChecked)
                {
                    _licenseChecked = true;
                    CheckLicense(UserName, LicenseKey);
                }

                // Every type of expiration is checked against this date, so sliding items still
                // need an expirationDate in the future.
                if (expirationDate < DateTime.Now)
                {
                    throw new ArgumentOutOfRangeException("expirationDate", "Invalid date specified");
                }

                if (_setupNeeded) PerformSetup();

                //Nothing to store
                if (value == null)
                {
                    // Saving null is treated as a delete of the key.
                    Delete(cacheKey);
                    return;
                }

                // CacheInfo is built fresh, so a resave resets CreateDate, TimesUsed and LastUsed.
                CacheInfo info = new CacheInfo();
                info.CacheKey = cacheKey;
                info.Expiration = expiration;
                info.ExpirationDate = expirationDate;
                info.ExpirationMinutes = expirationMinutes;
                // The caller's list is copied, so later changes to it do not affect the stored
                // dependencies.
                info.Dependencies = new List<string>();

                if (dependencies != null)
                {
                    info.Dependencies.AddRange(dependencies);
                }


                info.ObjectType = typeof(T).Name;

                info.BytesUsed = 0;
                info.TimesUsed = 0;
                info.CreateDate = DateTime.Now;
                info.LastUsed = info.CreateDate;

                // Fills AssemblyName, AssemblyVersion and ClassName before the version table is
                // updated.
                FillAssemblyNameAndVersion(info);

                if (!string.IsNullOrEmpty(info.AssemblyName))
                {
                    if (_assemblyVersionList.ContainsKey(info.AssemblyName))
                    {
                        // Keeps only the highest version per assembly. Saving with App 1.3 after
                        // 1.2 makes ItemExpired treat App 1.2 AssemblyVersion items as expired.
                        if (_assemblyVersionList[info.AssemblyName] < info.AssemblyVersion)
                            _assemblyVersionList[info.AssemblyName] = info.AssemblyVersion;
                    }
                    else
                        _assemblyVersionList.Add(info.AssemblyName, info.AssemblyVersion);
                }

                CacheParms parms = new CacheParms();
                parms.Info = info;
                parms.ObjectValue = value;

                // Async: the item is queued, so Load can already find it through
                // GetItemToBeSavedInQueue before it reaches storage.
                if (_isAsyncSaveAndDelete)
                {
                    QueueItem item = new QueueItem();
                    item.CacheKey = cacheKey;
                    item.Action = ActionType.Save;
                    item.Parameters = parms;
                    AddItemToQueue(item);

                    // Restarts the worker if it was never started or has ended. The current thread
                    // becomes its parent.
                    StartProcessThread();

                }
                else
                {
                    // The synchronous save holds the same lock the worker takes per item, so the
                    // two never write at the same time.
                    CustomWriterLock l = new CustomWriterLock(_processLocker);
                    using (l)
                    {
                        PerformSave(parms);
                    }
                }

                //Save in the underlying storage
                if (_storage != null)
                    _storage.Save<T>(cacheKey, value, expiration, expirationDate, expirationMinutes, dependencies);
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
                if (ThrowExceptions) throw;
            }
            finally
            {
                PublicRequest = false;
            }
        }

        /// <summary>
        /// Scans newest to oldest and returns the CacheParms of the latest Save for the key, or
        /// null if a later Delete or no Save is queued.
        /// </summary>
        private object GetItemToBeSavedInQueue(string cacheKey)
        {
            //Lock access to the queue
            CustomReaderLock l = new CustomReaderLock(_processLocker);
            using (l)
            {
                //Loop through the queued items starting with the newest
                for (int y = _cacheQueue.Count - 1; y >= 0; y--)
                {
                    QueueItem item = _cacheQueue[y];

                    if (item.CacheKey != cacheKey)
                        continue;

                    // A newer Delete hides any older queued Save for the same key.
                    if (item.Action == ActionType.Delete)
                        return null;

                    if (item.Action == ActionType.Save)
                        return item.Parameters;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends at the tail. The worker consumes from index 0, so work runs in submission order.
        /// </summary>
        private void AddItemToQueue(QueueItem item)
        {
            //Lock access to the queue
            CustomWriterLock l = new CustomWriterLock(_processLocker);
            using (l)
            {
                _cacheQueue.Add(item);
            }
        }

        /// <summary>
        /// Background loop run on _cacheThread. It drains the queue one item per writer-lock hold
        /// and exits only when its parent thread stops or Dispose sets _cancel.
        /// </summary>
        private void DumpEntries()
        {
            // Start of the current five-second window during which public requests get priority.
            // It is reset before each item is processed.
            DateTime timeStart = DateTime.Now;

            while (true)
            {
                try
                {
                    // Ends the worker when the thread that started it has stopped, so it does not
                    // outlive that thread.
                    if (IsThreadStopped(_parentThread))
                    {
                        break;
                    }

                    //Give public requests priority for up to five seconds
                    if (PublicRequest && timeStart.AddSeconds(5) > DateTime.Now)
                    {
                        try
                        {
                            Thread.Sleep(0);
                        }
                        catch
                        {
                        }

                        // Sleep(0) yields the rest of the time slice. The loop keeps spinning
                        // until the request ends or five seconds pass since timeStart.
                        continue;
                    }

                    //Process the queue one item at a time
                    while (QueuedItems > 0)
                    {
                        // Checked before each item so cancellation and public requests interrupt a
                        // long queue between items.
                        if (IsThreadStopped(_parentThread))
                            break;

                        if (PublicRequest && timeStart.AddSeconds(5) > DateTime.Now)
                            break;

                        // Resetting here gives each later public request a fresh five-second
                        // priority window.
                        timeStart = DateTime.Now;

                        CustomWriterLock l = new CustomWriterLock(_processLocker);
                        using (l)
                        {
                            // The count is checked again under the lock, because another thread
                            // may have cleared the queue since QueuedItems was read.
                            if (_cacheQueue.Count == 0)
                                break;

                            // The item is removed only after its action, so a throw from the
                            // action leaves it at the head and it runs again on the next pass.
                            QueueItem item = _cacheQueue[0];

                            switch (item.Action)
                            {
                                case ActionType.Save:
                                    PerformSave((CacheParms)item.Parameters);
                                    break;

                                case ActionType.SaveList:
                                    PerformSaveList();
                                    break;

                                case ActionType.Delete:
                                    PerformDelete(item.Parameters.ToString());
                                    break;
                            }

                            // Removal happens inside the same lock as the action, so readers never
                            // see a half-processed head item.
                            _cacheQueue.RemoveAt(0);
                        }
                    }

                    //Lower CPU utilization
                    try
                    {
                        // Yields between passes. Sleep(0) does not block, so an empty queue keeps
                        // the loop polling.
                        Thread.Sleep(0);
                    }
                    catch
                    {
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and stored in LastAsyncException, and the loop continues.
                    Logger.Log(e.ToString());
                    _lastException = e;
                }
            }
        }

        /// <summary>
        /// Returns true when disposal is under way, the thread is null, or its state has any abort
        /// or stop flag.
        /// </summary>
        private bool IsThreadStopped(Thread myThread)
        {
            if (_cancel)
                return true;

            if (myThread == null) return true;

            // ThreadState is a flags value, so the mask catches combined states such as Background
            // with Stopped.
            if ((myThread.ThreadState & (ThreadState.Aborted | ThreadState.AbortRequested |
                ThreadState.Stopped | ThreadState.StopRequested)) != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts a new worker only when none exists or the old one is Stopped, Aborted or
        /// Suspended. These are exact comparisons on ThreadState.
        /// </summary>
        private void StartProcessThread()
        {
            //Process in the queue
            if (_cacheThread == null || _cacheThread.ThreadState == ThreadState.Stopped ||
                _cacheThread.ThreadState == ThreadState.Aborted || _cacheThread.ThreadState == ThreadState.Suspended)
            {
                // The saving thread becomes the parent. DumpEntries ends once that thread stops.
                _parentThread = Thread.CurrentThread;
                _cacheThread = new Thread(DumpEntries);
                _cacheThread.Name = ThreadName;
                // Below-normal priority keeps queued writes behind foreground work.
                _cacheThread.Priority = ThreadPriority.BelowNormal;
                _cacheThread.Start();
            }
        }

        private Regex WildcardToRegex(string wildcard)
        {
            // The capacity hint covers the anchors and some escape growth. StringBuilder grows if
            // more is needed.
            StringBuilder s = new StringBuilder(wildcard.Length + 8);
            s.Append("^");
            for (int x = 0; x < wildcard.Length; x++)
            {
                char ch = wildcard[x];

                switch (ch)
                {
                    case '*':
                        //Zero ore more characters
                        s.Append(".*");
                        break;

                    case '?':
                        //Zero or one characters
                        //\w Matches any word character including underscore.
                        s.Append("\\w?");
                        break;

                    // Backslash escapes the next wildcard character, so "\*" matches a literal
                    // asterisk. A trailing backslash adds nothing.
                    case '\\':
                        //Escape next character, a trailing backslash is ignored
                        if (x < wildcard.Length - 1)
                        {
                            s.Append(Regex.Escape(wildcard[++x].ToString()));
                        }
                        break;

                    default:
                        s.Append(Regex.Escape(wildcard[x].ToString()));
                        break;
                }
            }
            s.Append("$");
            // Matching ignores case, unlike the Clear methods that compare strings with ==.
            return new Regex(s.ToString(), RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Null means not found and passes. Otherwise every listed field must be non-null and
        /// BytesUsed non-zero, or an exception names this provider type.
        /// </summary>
        private void ValidateLoad(CacheInfo info)
        {
            string msg = Properties.Resources.NullValue;

            if (info == null)
            {
                return;
            }
            
            if (info.AssemblyName == null) throw new Exception(string.Format(Properties.Resources.ExceptionValidateLoad,msg,GetType().Name));
            if (info.BytesUsed == null) throw new Exception(string.Format(Properties.Resources.ExceptionValidateLoad, msg, GetType().Name));
            if (info.BytesUsed == 0) throw new Exception(string.Format(Properties.Resources.ExceptionValidateLoad, msg, GetType().Name));
            if (info.CacheGuid == null) throw new Exception(string.Format(Properties.Resources.ExceptionValidateLoad, msg, GetType().Name));
            if (info.CacheKey == null) throw new Exception(string.Format(Properties.Resources.ExceptionValidateLoad, msg, GetType().Name));
            if (info.ClassName == null) throw new Exception(string.Format(Properties.Resources.ExceptionValidateLoad, msg, GetType().Name));
            if (info.CreateDate == null) throw new Exception(string.Format(Properties.Resources.ExceptionValidateLoad, msg, GetType().Name));
            if (info.Expiration == null) throw new Exception(string.Format(Properties.Resources.ExceptionValidateLoad, msg, GetType().Name));
            if (info.ExpirationDate == null) throw new Exception(string.Format(Properties.Resources.ExceptionValidateLoad, msg, GetType().Name));
            if (info.ExpirationMinutes == null) throw new Exception(string.Format(Properties.Resources.ExceptionValidateLoad, msg, GetType().Name));
            if (info.LastUsed == null) throw new Exception(string.Format(Properties.Resources.ExceptionValidateLoad, msg, GetType().Name));
            if (info.ObjectType == null) throw new Exception(string.Format(Properties.Resources.ExceptionValidateLoad, msg, GetType().Name));
            if (info.TimesUsed == null) throw new Exception(string.Format(Properties.Resources.ExceptionValidateLoad, msg, GetType().Name));
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Runs on the first public call. The second tier is set up before this tier's Setup, then
        /// the index is loaded.
        /// </summary>
        private void PerformSetup()
        {
            try
            {
                // A disposed provider never runs Setup.
                if (_cancel) return;

                // Cleared before the steps run, so nested calls made during setup do not start
                // setup again.
                _setupNeeded = false;

                if (_storage != null) _storage.PerformSetup();

                Setup();

                PerformLoadList();
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
                if (ThrowExceptions) throw;
            }
        }

        /// <summary>
        /// Removes the stored object, the index entry and its bytes, then saves the index. Nothing
        /// happens when the key is not indexed.
        /// </summary>
        private void PerformDelete(string cacheKey)
        {
            CacheInfo info = null;

            try
            {
                if (_cancel) return;

                info = GetCacheInfo(cacheKey);

                //Not in the cache
                if (info == null)
                {
                    return;
                }
                else
                {
                    // The stored object goes first, then the index entry, so the index never
                    // points only at a removed key while the object remains unlisted.
                    DeleteCacheObject(info.CacheGuid);
                    RemoveFromList(info.CacheKey);
                    // Uses the entry's recorded BytesUsed so CacheSize stays the sum over indexed
                    // items.
                    SubtractFromTotalBytes(info.BytesUsed.Value);
                    PerformSaveList();
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
                if (ThrowExceptions)
                {
                    //Rethrow only when not running on the background thread
                    if (!IsAsyncSaveAndDelete)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the second tier's index first, then this tier's. The first call always loads,
        /// and later calls reload only when two seconds have passed and IsCacheChanged reports a
        /// change.
        /// </summary>
        private void PerformLoadList()
        {
            try
            {

                if (_cancel) return;

                if (_storage != null)
                {
                    _storage.PerformLoadList();
                }

                //Load the first time, after that check every two seconds if the cache changed
                if (LastLoad == DateTime.MinValue || (LastLoad.AddSeconds(2) < DateTime.Now && CheckCacheChanged()))
                {
                    // Stamped before loading, so a slow or failing load is not retried for another
                    // two seconds.
                    LastLoad = DateTime.Now;
                    Dictionary<string, CacheInfo> l2 = null;

                    //Lock access to the queue
                    CustomWriterLock l = new CustomWriterLock(_processLocker);
                    using (l)
                    {
                        // LoadList runs under the queue lock so it cannot interleave with a queued
                        // save or delete writing storage.
                        l2 = LoadList();
                    }
                    //Lock access to this list
                    CustomWriterLock l3 = new CustomWriterLock(_listLocker);
                    using (l3)
                    {
                        // The new dictionary replaces the old one whole. Entries not present in
                        // storage disappear from memory.
                        _cacheInfoList = l2;
                    }

                    //Lock access to this list
                    CustomReaderLock l4 = new CustomReaderLock(_listLocker);

                    using (l4)
                    {
                        // CacheSize is rebuilt from scratch. Example: entries of 100, 250 and 50
                        // bytes give 400.
                        CacheSize = 0;
                        foreach (KeyValuePair<string, CacheInfo> info in _cacheInfoList)
                        {
                            AddToTotalBytes(info.Value.BytesUsed.Value);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
                if (ThrowExceptions) throw;
            }
        }

        /// <summary>
        /// Wraps IsCacheChanged in the queue lock like every other storage call.
        /// </summary>
        private bool CheckCacheChanged()
        {
            bool result;

            using (CustomWriterLock l = new CustomWriterLock(_processLocker))
            {
                result = IsCacheChanged();
            }

            return result;
        }

        /// <summary>
        /// Single place through which Dispose calls the subclass Cleanup.
        /// </summary>
        private void PerformCleanup()
        {
            Cleanup();
        }

        /// <summary>
        /// Incremental update under _varLocker, used after a save and during index reloads.
        /// </summary>
        private void AddToTotalBytes(long bytes)
        {
            //Lock access to the variables
            CustomWriterLock l = new CustomWriterLock(_varLocker);
            using (l)
            {
                _totalBytes += bytes;
            }
        }

        /// <summary>
        /// Mirror of AddToTotalBytes, used when PerformDelete removes an entry.
        /// </summary>
        private void SubtractFromTotalBytes(long bytes)
        {
            //Lock access to the variables
            CustomWriterLock l = new CustomWriterLock(_varLocker);
            using (l)
            {
                _totalBytes -= bytes;
            }
        }

        /// <summary>
        /// Loads the stored object by CacheGuid. Returns null when disposed or when storage no
        /// longer has it.
        /// </summary>
        private T PerformLoad<T>(CacheInfo info) where T : class
        {

            if (_cancel) return null;

            //We are accessing an item out of the queue
            //we cannot support two threads getting the item at the same time
            T returnValue = null;
            CustomWriterLock l = new CustomWriterLock(_processLocker);
            using (l)
            {
                returnValue = LoadCacheObject<T>(info.CacheGuid);
            }

            //This item doesn't exist anymore
            //remove from the list and continue
            if (returnValue == null)
            {
                // A stale index entry is dropped so later Loads skip it. CacheSize is not adjusted
                // here.
                RemoveFromList(info.CacheKey);
            }

            return returnValue;
        }

        /// <summary>
        ///     Save the variable value using the information in cache parms
        ///     This is not the public save command it is just the background
        ///     worker thread
        /// </summary>
        /// <param name="cacheParms">Cache paramters</param>
        private void PerformSave(CacheParms cacheParms)
        {
            try
            {
                if (_cancel) return;

                // Reloads the index first so the delete below sees entries written by other
                // instances.
                PerformLoadList();

                // Removes any previous copy of the key so its bytes are not counted twice.
                PerformDelete(cacheParms.Info.CacheKey);

                // The provider's returned byte count becomes BytesUsed and feeds CacheSize and
                // scavenging limits.
                cacheParms.Info.BytesUsed = SaveCacheObject(cacheParms.Info.CacheGuid, cacheParms.Info, cacheParms.ObjectValue);

                // Index insertion happens after the object is stored, so a failed store leaves no
                // entry pointing at missing data.
                AddToList(cacheParms.Info);

                AddToTotalBytes(cacheParms.Info.BytesUsed.Value);

                // May be skipped by the three-second throttle while more items are queued. The
                // last queued item always writes the index.
                PerformSaveList();
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
                if (ThrowExceptions)
                {
                    //Rethrow only when not running on the background thread
                    if (!IsAsyncSaveAndDelete)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the index when at most one item is queued, on the first save, or when three
        /// seconds have passed. During a burst of 50 queued saves this means at most one write
        /// every three seconds until the last item.
        /// </summary>
        private void PerformSaveList()
        {
            if (_cancel) return;

            //While more items are queued only save the list every three seconds
            if (QueuedItems <= 1 || LastSave == DateTime.MinValue || LastSave.AddSeconds(3) < DateTime.Now)
            {
                // Stamped before writing, so concurrent callers in the same window skip their
                // write.
                LastSave = DateTime.Now;

                //Lock access to the queue
                CustomWriterLock l = new CustomWriterLock(_processLocker);
                using (l)
                {
                    // CacheInfoList returns the live dictionary, so the provider serializes the
                    // current index while holding the queue lock.
                    SaveList(CacheInfoList);
                }
            }
        }

        /// <summary>
        /// Fills assembly name, version and class. A key built by GetCacheKey is parsed directly.
        /// Any other key falls back to inspecting the stack.
        /// </summary>
        private void FillAssemblyNameAndVersion(CacheInfo info)
        {
            Match m = _cacheKeyRegex.Match(info.CacheKey);

            if (m.Success)
            {
                info.AssemblyName = m.Groups["AssemblyName"].Value;
                // The Version constructor accepts the two to four parts the regex allows.
                info.AssemblyVersion = new Version(m.Groups["Version"].Value);
                info.ClassName = m.Groups["Class"].Value;
                return;
            }

            //Examine the calling code
            StackTrace t = new StackTrace(true);
            StackFrame f = t.GetFrame(_stackLevel);

            // With the default level of 1, frame 2 is reached: frame 0 is this method and frame 1
            // is Save, so frame 2 is Save's caller.
            MethodBase m2 = t.GetFrame(_stackLevel + 1).GetMethod();

            // No reflected type leaves the name and class empty and the version null. Save then
            // skips the version table because the name is empty.
            if (m2.ReflectedType == null)
            {
                info.AssemblyName = string.Empty;
                info.AssemblyVersion = null;
                info.ClassName = string.Empty;
                return;
            }

            info.AssemblyName = m2.ReflectedType.Assembly.GetName().Name;
            info.AssemblyVersion = m2.ReflectedType.Assembly.GetName().Version;
            info.ClassName = m2.ReflectedType.Name;
        }

        /// <summary>
        /// Joins argument values with " AND ", using NULL and DBNULL markers and NONSTRING when
        /// ToString throws, then passes the result through Common.TakeOffEnd with that separator.
        /// </summary>
        private string GetParameterList(params object[] list)
        {
            StringBuilder s = new StringBuilder(256);

            //Optionally add the current parameter list
            foreach (object o in list)
            {
                // The NULL and DBNULL markers are appended without the " AND " separator. (1,
                // null, 2) therefore builds "1 AND NULL2 AND " before TakeOffEnd.
                if (o == null)
                {
                    s.Append("NULL");
                }
                else if (o == DBNull.Value)
                {
                    s.Append("DBNULL");
                }
                else
                {
                    try
                    {
                        s.Append(o.ToString());
                    }
                    catch
                    {
                        // A throwing ToString still contributes a fixed marker, so the key can be
                        // built for any argument.
                        s.Append("NONSTRING");

                    }

                    s.Append(" AND ");
                }

            }

            return Common.TakeOffEnd(s.ToString(), " AND ");
        }

        /// <summary>
        /// Returns true when the entry is null, its ExpirationDate has passed, a Sliding window has
        /// elapsed since LastUsed, or a newer version of its assembly has been saved.
        /// </summary>
        private bool ItemExpired(CacheInfo info)
        {
            if (info == null)
            {
                return true;
            }

            DateTime ts;

            // Every expiration type honours ExpirationDate. A null date compares as false and does
            // not expire the item.
            if (info.ExpirationDate <= DateTime.Now)
            {
                return true;
            }

            if (info.Expiration == ExpirationType.Sliding)
            {
                // Example: LastUsed 10:00 with 20 minutes expires at 10:20 or later. Each
                // UpdateStatistics call moves LastUsed forward.
                ts = info.LastUsed.Value;
                if (ts.AddMinutes(info.ExpirationMinutes.Value) <= DateTime.Now)
                {
                    return true;
                }
            }
            else if (info.Expiration == ExpirationType.AssemblyVersion)
            {
                // Assemblies never seen by Save in this instance are not in the table, so their
                // items do not expire by version.
                if (_assemblyVersionList.ContainsKey(info.AssemblyName))
                {
                    if (_assemblyVersionList[info.AssemblyName] > info.AssemblyVersion)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes every expired entry in the given list and removes it from that list, walking
        /// backwards so removal does not shift unvisited indexes.
        /// </summary>
        private void NormalExpiration(List<CacheInfo> cacheList)
        {
            for (int x = cacheList.Count - 1; x >= 0; x--)
            {
                CacheInfo info = cacheList[x];

                if (ItemExpired(info))
                {
                    Delete(info.CacheKey);
                    cacheList.Remove(info);
                }
            }
        }

        /// <summary>
        /// Deletes entries from the end of the given list until both limits hold, so the caller's
        /// ordering decides which items go first.
        /// </summary>
        private void LimitsExceededExpiration(List<CacheInfo> cacheList)
        {
            // Marks scavenging as active so IsBusy reports true while entries are being removed.
            ScavengingActive = true;
            for (int x = cacheList.Count - 1; x >= 0; x--)
            {
                CacheInfo info = cacheList[x];

                // Example: 1005 entries with MaxCacheItems 1000 and size within limit removes the
                // last five. The megabyte check rereads CacheSize on every pass.
                if (cacheList.Count <= _maxCacheItems && Common.ConvertBytesToMegabytes(CacheSize) <= _maxMegabytes)
                {
                    break;
                }

                Delete(info.CacheKey);
                cacheList.Remove(info);
            }

            // Not reset if Delete throws, since no finally surrounds the loop.
            ScavengingActive = false;
        }

        /// <summary>
        /// Builds the Encryption object once from the current key and reuses it for the life of the
        /// provider.
        /// </summary>
        private void InitializeEncryption()
        {
            if (_encryption == null) _encryption = new Encryption(_encryptionKey);
        }

        /// <summary>
        /// Lazy single instance shared by Serialize and Deserialize.
        /// </summary>
        private void InitializeCompression()
        {
            if (_compression == null)
                _compression = new Compression();
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Convert a List of strings to pipe delimited string
        ///     ie. 1|2|3|4
        /// </summary>
        /// <param name="list">List of strings</param>
        /// <returns>Pipe string list (1|2|3|4)</returns>
        protected string ListToPipeString(List<string> list)
        {
            // Joins with "|" and no trailing separator. ["a","b","c"] gives "a|b|c", and an empty
            // list gives "".
            StringBuilder sb = new StringBuilder(list.Count * 10);

            for (int i = 0; i < list.Count; i++)
            {
                sb.Append(list[i]);
                if (i < list.Count - 1)
                    sb.Append("|");
            }

            if (sb.Length == 0)
                return string.Empty;
            else
                return sb.ToString();
        }

        /// <summary>
        ///     Convert a pipe string list (1|2|3|4) to a List of strings
        ///     objects
        /// </summary>
        /// <param name="value">Pipe string list</param>
        /// <returns>List of strings</returns>
        protected internal List<string> PipeStringToList(object value)
        {
            // Null, DBNull and empty input all give an empty list, never null.
            List<string> returnValue = new List<string>();

            if (value == null) return returnValue;
            if (value == DBNull.Value) return returnValue;
            if (value.ToString().Length == 0) return returnValue;

            // Empty segments are dropped, so "a||b|" gives ["a","b"]. Values that contain "|" do
            // not round-trip through ListToPipeString.
            string[] list = value.ToString().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            returnValue.AddRange(list);

            return returnValue;
        }

        /// <summary>
        ///     If the passed in value is null return DBNull.value
        /// </summary>
        /// <param name="value">Object to check</param>
        /// <returns>DBNull.Value or object</returns>
        protected internal object CDbNull(object value)
        {
            // Maps null to DBNull.Value for database parameters. Every other value passes through
            // unchanged.
            if ((value == null))
                return DBNull.Value;
            else
                return value;
        }

        /// <summary>
        ///     Convert an object (strings and numbers supported) into a .NET type
        /// </summary>
        /// <param name="value">object holding any type of data, string or date</param>
        /// <returns>a strong .NET DateTime</returns>
        /// <remarks>If the passed in doesn't pass, or a NULL is passed in, DateTime.MinValue is returned</remarks>
        protected internal DateTime CDate(object value)
        {

            // Null or DBNull gives DateTime.MinValue.
            if (value == null || value == DBNull.Value)
            {
                return DateTime.MinValue;
            }
            else
            {
                // Other values go straight to Convert.ToDateTime. Strings are parsed with the
                // current culture.
                return Convert.ToDateTime(value);
            }
        }

        /// <summary>
        ///     Convert an object (strings and numbers supported) into a .NET type
        /// </summary>
        /// <param name="value">object holding any type of data, string or date</param>
        /// <returns>a strong .NET string</returns>
        /// <remarks>If the passed in doesn't pass, or a NULL is passed in, "" is returned</remarks>
        protected internal string CString(object value)
        {
            // Null or DBNull gives an empty string. Anything else gives its ToString().
            if (value == null || value == DBNull.Value)
            {
                return string.Empty;
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        ///     Convert an object (strings and numbers supported) into a .NET type
        /// </summary>
        /// <param name="value">object holding any type of data, string or number</param>
        /// <returns>a strong .NET int</returns>
        /// <remarks>If the passed in doesn't pass, or a NULL is passed in, 0 is returned</remarks>
        protected internal int CInt(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                //Do not return Int32.MinValue this will cause overflow exceptions when values are subtracted
                return 0;
            }
            else
            {
                // Convert.ToInt32 rounds fractional values to the nearest even integer, so 2.5
                // gives 2 and 3.5 gives 4.
                return Convert.ToInt32(value);
            }
        }

        /// <summary>
        ///     Convert an object (strings and numbers supported) into a .NET type
        /// </summary>
        /// <param name="value">object holding any type of data, string or number</param>
        /// <returns>a strong .NET long</returns>
        /// <remarks>If the passed in doesn't pass, or a NULL is passed in, 0 is returned</remarks>
        protected internal long CLng(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                //Do not return Int32.MinValue this will cause overflow exceptions when values are subtracted
                return 0;
            }
            else
            {
                // Convert.ToInt64 uses the same round-half-to-even rule as CInt.
                return Convert.ToInt64(value);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Public entry point that runs the full disposal path.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Guarded by _disposed, so a second call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _disposed = true;
            // Raising _cancel stops DumpEntries through IsThreadStopped and makes every Perform*
            // method return at once.
            _cancel = true;

            // Cleanup runs after cancellation, so queued work does not run alongside the subclass
            // teardown.
            PerformCleanup();

            // Disposes the second tier as well, so the whole tier chain shuts down from the outer
            // provider.
            if (_storage != null)
                _storage.Dispose();

            // Only the Dispose() path passes true here.
            if (disposing)
            {
                //Tell the CLR the finalizer does not have to be called now
                System.GC.SuppressFinalize(this);
            }

        }
        #endregion
    }
}
