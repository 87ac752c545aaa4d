using System;
using System.Collections.Generic;
using System.Linq;
using TortaliaSoftware.Caching.CacheProviders;

namespace TortaliaSoftware.Caching
{
    ///<summary>
    /// Provides statistics about cache usage
    ///</summary>
    public class CacheInfo
    {
        private string _objectType;
        private ExpirationType? _expiration;
        private DateTime _lastUsed;
        private long _bytesUsed;
        private string _cacheGuid;
        private DateTime _createDate;
        private string _className;
        private List<string> _dependencies;
        private int? _expirationMinutes;
        private string _cacheKey;
        private DateTime? _expirationDate;
        private long _timesUsed;

        ///<summary>
        /// Constructor
        ///</summary>
        public CacheInfo()
        {
            // CreateDate and LastUsed both start at the same UTC time, so a new sliding entry's
            // window starts at construction.
            _createDate = DateTime.UtcNow;
            _lastUsed = DateTime.UtcNow;
            _cacheGuid = Guid.NewGuid().ToString();
        }

        internal bool MarkedForDeletion { get; set; }
        
        /// <summary>
        /// Flags this Cach to be written to disk (IsolatedStorage only)
        /// </summary>
        public bool IsDirty { get; set; }

        /// <summary>
        /// The date the item was added to the cache
        /// </summary>
        public DateTime CreateDate
        {
            get { return _createDate; }
            // Each setter flags the entry dirty only when the value actually changes. Assigning
            // the same value leaves IsDirty untouched. Nothing in this class resets IsDirty to
            // false.
            set { if (_createDate != value) IsDirty = true; _createDate = value; }
        }

        /// <summary>
        /// The .NET type contained within the cache
        /// </summary>
        public string ObjectType
        {
            get { return _objectType; }
            set { if (_objectType != value) IsDirty = true; _objectType = value; }
        }

        /// <summary>
        /// The class that was cached
        /// </summary>
        public string ClassName
        {
            get { return _className; }
            set { if (_className != value) IsDirty = true; _className = value; }
        }

        /// <summary>
        /// List of dependency file paths
        /// </summary>
        public List<string> Dependencies
        {
            get { return _dependencies; }
            // This compares list references, not contents. Adding or removing paths in the
            // existing list does not mark the entry dirty.
            set { if (_dependencies != value) IsDirty = true; _dependencies = value; }
        }

        /// <summary>
        /// Used for NinjaDB database provider. This indicates which Cache file the object is located within so it 
        /// can be deleted easily
        /// </summary>
        public string CacheGuid
        {
           get { return _cacheGuid; }
           set { if (_cacheGuid != value) IsDirty = true; _cacheGuid = value; }
         }

        /// <summary>
        /// The number of bytes used by this cache object. Used for NinjaDbPro provider only
        /// </summary>
        public long BytesUsed
        {
            get { return _bytesUsed; }
            set { if (_bytesUsed != value) IsDirty = true; _bytesUsed = value; }
        }

        /// <summary>
        /// The number of minutes the item has
        /// </summary>
        public int? ExpirationMinutes
        {
            get { return _expirationMinutes; }
            set { if (_expirationMinutes != value) IsDirty = true; _expirationMinutes = value; }
        }

        /// <summary>
        /// The cache key that was generated
        /// </summary>
        public string CacheKey
        {
            get { return _cacheKey; }
            set { if (_cacheKey != value) IsDirty = true; _cacheKey = value; }
        }

        /// <summary>
        /// Absolute or Sliding expiration
        /// </summary>
        public ExpirationType? Expiration
        {
            get { return _expiration; }
            set { if (_expiration != value) IsDirty = true; _expiration = value; }
        }

        /// <summary>
        /// If specified this will cause the cache item to expire at a given time
        /// </summary>
        public DateTime? ExpirationDate
        {
            get { return _expirationDate; }
            set { if (_expirationDate != value) IsDirty = true; _expirationDate = value; }
        }

        /// <summary>
        /// The last time the cached item was used
        /// </summary>
        public DateTime LastUsed
        {
            get { return _lastUsed; }
            set { if (_lastUsed != value) IsDirty = true; _lastUsed = value; }
        }

        /// <summary>
        /// The number of cache hits
        /// </summary>
        public long TimesUsed
        {
            get { return _timesUsed; }
            set { if (_timesUsed != value) IsDirty = true; _timesUsed = value; }
        }

        /// <summary>
        /// Returns true if any expiration conditions are met
        /// </summary>
        /// <returns></returns>
        public bool IsExpired(Dictionary<string, Version> assemblyVersionList)
        {
            // assemblyVersionList is not consulted. An entry expires when either check passes, so
            // an entry can have both an absolute date and a sliding window.
            return AbsoluteExpiration() || SlidingExpiration();
        }

        private bool AbsoluteExpiration() 
        {
            // Comparisons use UtcNow, so ExpirationDate must be stored in UTC. A local time would
            // shift the expiry by the UTC offset.
            return ExpirationDate.HasValue && ExpirationDate <= DateTime.UtcNow;
        }

        private bool SlidingExpiration()
        {
            // A sliding entry with no ExpirationMinutes never expires this way.
            if (Expiration == ExpirationType.Sliding)
            {
                if (ExpirationMinutes.HasValue)
                {
                    // Sliding expiry counts from LastUsed, so every setter call that moves
                    // LastUsed forward extends the entry's life. For example, with LastUsed at
                    // 10:00 and ExpirationMinutes of 20, the entry expires once UtcNow reaches
                    // 10:20.
                    return LastUsed.AddMinutes(ExpirationMinutes.Value) <= DateTime.UtcNow;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a shallow clone of CacheInfo
        /// </summary>
        /// <returns></returns>
        public CacheInfo Clone()
        {
            // The copy is built through the setters on a fresh instance, so it gets a new
            // CreateDate, LastUsed and CacheGuid first and then has them overwritten; it always
            // ends with IsDirty true, because those three fields already differ from the source.
            // MarkedForDeletion is not copied and starts false. The Dependencies list is shared,
            // not copied, so changing its contents through either instance affects both.
            CacheInfo ci = new CacheInfo
                               {
                                BytesUsed = BytesUsed,
                                CacheGuid = CacheGuid,
                                CacheKey = CacheKey,
                                ClassName = ClassName,
                                CreateDate = CreateDate,
                                Dependencies = Dependencies,
                                Expiration = Expiration,
                                ExpirationDate = ExpirationDate,
                                ExpirationMinutes = ExpirationMinutes,
                                LastUsed = LastUsed,
                                ObjectType = ObjectType,
                                TimesUsed = TimesUsed
                               };

            return ci;
        }

        /// <summary>
        /// Gets the estimated numer of bytes this cache object uses in memory. Used for IMediumTrustCache
        /// </summary>
        /// <returns></returns>
        public long GetSize()
        {
            long size = 0;

            // Fixed-size members are counted by their primitive size: DateTime values as a long
            // each, and the nullable int and enum fields as an int each. Nullable overhead and
            // object headers are ignored, so the result is an estimate.
            size += sizeof(long);

            // Null strings count as empty strings instead of throwing.
            size += MemoryCache.GetStringLength(CacheKey ?? string.Empty);
            size += MemoryCache.GetStringLength(ClassName ?? string.Empty);
            size += MemoryCache.GetStringLength(ObjectType ?? string.Empty);

            size += sizeof(int);
            size += sizeof(int);
            size += sizeof(long);

            size += sizeof(long);
            size += sizeof(long);

            size += MemoryCache.GetStringLength(CacheGuid ?? string.Empty);

            // Dependency paths add their string sizes. A null list adds nothing, and null items
            // count as empty strings.
            if (Dependencies != null)
                size = Dependencies.Aggregate<string, long>(size, (current, item) => current + MemoryCache.GetStringLength(item ?? string.Empty));

            return size;
        }

    }
}
