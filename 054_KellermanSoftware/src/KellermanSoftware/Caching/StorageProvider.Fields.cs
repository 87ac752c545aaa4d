using System;
using System.Collections.Generic;
using KellermanSoftware.Licensing;

#if SILVERLIGHT
using System.IO.IsolatedStorage;
using KellermanSoftware.Caching.CacheProviders;
#endif


namespace KellermanSoftware.Caching
{
    public abstract partial class  StorageProvider : IDisposable
    {
        /// <summary>
        /// Integrates additional functionality like IsolatedStorage, Amazon S3, FTP, etc
        /// </summary>
        private StorageProvider _cacheProvider;

        /// <summary>
        /// The cache info list in memory
        /// </summary>
        private Dictionary<string, CacheInfo> _cacheInfoList;

        /// <summary>
        /// The priority of what to scavange.  Least recently used (LRU) starts removing items that 
        /// have not been accessed recently.  Soonest expiring (SE) starts removing items that have an 
        /// expiration date that is soon.
        /// </summary>
        private ScavengingType _scavengingPriority;

        /// <summary>
        /// The maximum number of inmemory items before they are removed during a scavaging
        /// </summary>
        private int _maxCacheItems;

        /// <summary>
        /// Maximum memory in megabytes to purge during a scavaging
        /// </summary>
        private int _maxMegabytes;

        /// <summary>
        /// The time the last scavaging occured
        /// </summary>
        private DateTime _lastScavenge;

        /// <summary>
        /// The time of the last save
        /// </summary>
        private DateTime _lastSave = DateTime.MinValue;

        /// <summary>
        /// If true input data is compressed
        /// </summary>
        private bool _compress;

        /// <summary>
        /// If true input data is encrypted
        /// </summary>
        private bool _encrypt;

        /// <summary>
        /// If true a license has been checked
        /// </summary>
        private bool _checkedLicense;

        /// <summary>
        /// The license check is skipped while the current time is before this date
        /// </summary>
        private DateTime _skipLicenseCheckUntil;

        /// <summary>
        /// The compressor to use when compressing objects
        /// </summary>
        private readonly KellermanSoftware.Serialization.Compression _compression;

        /// <summary>
        /// The object used to synchronize access to the cache
        /// </summary>
        private readonly object _lockObject = new object();
    }
}
