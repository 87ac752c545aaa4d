using System;
using System.Collections.Generic;
using KellermanSoftware.Serialization;
using System.Linq;
using KellermanSoftware.Caching.CacheProviders;
using KellermanSoftware.NinjaDatabasePro;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Contains metadata about a cache item
    /// </summary>
    public class CacheInfo
    {
        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public CacheInfo()
        {
            // The record holds most of the persisted fields; the create date, class name and byte
            // count live in fields on this object instead.
            _record = new CacheInfoListRecord();
            // Both dates are read from separate DateTime.Now calls, so they can differ by a few
            // ticks.
            _createDate = DateTime.Now;
            _record.LastUsed = DateTime.Now;
            // Each new instance gets its own id, so two infos built for the same key are told
            // apart by CacheGuid.
            _record.CacheGuid = Guid.NewGuid().ToString();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Flag to let the cache provider know this item is stale and should be deleted
        /// </summary>
        internal bool MarkedForDeletion
        {
            get { return _record.MarkedForDeletion; }
            set { _record.MarkedForDeletion = value; }
        }

        /// <summary>
        /// This is set by every property setter whose value actually changes, and is never cleared
        /// here; resetting it is left to whoever persists the record.
        /// </summary>
        private bool _isDirty;
        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        private DateTime _createDate = new DateTime();
        /// <summary>
        /// The original created date
        /// </summary>
        public DateTime CreateDate
        {
            get { return _createDate; }
            set 
            {
                // Assigning an equal value leaves IsDirty untouched, so repeated writes of the
                // same data do not trigger a save.
                if (_createDate != value)
                {
                    IsDirty = true;
                    _createDate = value;
                }
            }
        }

        /// <summary>
        /// Type of object cached
        /// </summary>
        public string ObjectType
        {
            get { return _record.ObjectType; }
            set
            {
                if (_record.ObjectType != value)
                {
                    IsDirty = true;
                    _record.ObjectType = value;
                }
            }
        }

        private string _className;
        /// <summary>
        /// The class name of the object
        /// </summary>
        public string ClassName
        {
            get { return _className; }
            set
            {
                if (_className != value)
                {
                    IsDirty = true;
                    _className = value;
                }
            }
        }

        /// <summary>
        /// List of dependencies
        /// </summary>
        public List<string> Dependencies
        {
            get { return _record.Dependencies; }
            set
            {
                // This compares list references, not contents, so changing items inside the
                // existing list does not set IsDirty.
                if (_record.Dependencies != value)
                {
                    IsDirty = true;
                    _record.Dependencies = value;
                }
            }
        }

        /// <summary>
        /// Returns a unique guid for the cached object
        /// </summary>
        public string CacheGuid
        {
            get { return _record.CacheGuid; }
            set
            {
                if (_record.CacheGuid != value)
                {
                    IsDirty = true;
                    _record.CacheGuid = value;
                }
            }
        }

        private long _bytesUsed;
        /// <summary>
        /// Indicates how many bytes this item consumes
        /// </summary>
        public long BytesUsed
        {
            get
            {
                return _bytesUsed;
            }
            set
            {
                if (_bytesUsed != value)
                {
                    IsDirty = true;
                    _bytesUsed = value;
                }
            }
        }

        /// <summary>
        /// Number of minutes until expire
        /// </summary>
        public int? ExpirationMinutes
        {
            get { return _record.ExpirationMinutes; }
            set
            {
                if (_record.ExpirationMinutes != value)
                {
                    IsDirty = true;
                    _record.ExpirationMinutes = value;
                }
            }
        }

        /// <summary>
        /// Cache key for this item
        /// </summary>
        public string CacheKey
        {
            get { return _record.CacheKey; }
            set
            {
                if (_record.CacheKey != value)
                {
                    IsDirty = true;
                    _record.CacheKey = value;
                }
            }
        }

        /// <summary>
        /// Absolute or sliding
        /// </summary>
        public ExpirationType? Expiration
        {
            get { return _record.Expiration; }
            set
            {
                if (_record.Expiration != value)
                {
                    IsDirty = true;
                    _record.Expiration = value;
                }
            }
        }

        /// <summary>
        /// Date item should expire (nullable if sliding expirations)
        /// </summary>
        public DateTime? ExpirationDate
        {
            get { return _record.ExpirationDate; }
            set
            {
                if (_record.ExpirationDate != value)
                {
                    IsDirty = true;
                    _record.ExpirationDate = value;
                }
            }
        }

        /// <summary>
        /// Last used date
        /// </summary>
        public DateTime LastUsed
        {
            get { return _record.LastUsed; }
            set
            {
                if (_record.LastUsed != value)
                {
                    IsDirty = true;
                    _record.LastUsed = value;
                }
            }
        }

        /// <summary>
        /// How many times requested
        /// </summary>
        public long TimesUsed
        {
            get { return _record.TimesUsed; }
            set
            {
                if (_record.TimesUsed != value)
                {
                    IsDirty = true;
                    _record.TimesUsed = value;
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// True if the object needs to be deleted from the cache provider
        /// </summary>
        /// <returns></returns>
        public bool IsExpired(Dictionary<string, Version> assemblyVersionList)
        {
            // Either rule alone is enough to expire the item; the version list argument takes no
            // part in the decision.
            if (AbsoluteExpiration() || SlidingExpiration())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True if item is expired based on absolute date
        /// </summary>
        /// <returns></returns>
        private bool AbsoluteExpiration()
        {
            // The expiry instant counts as expired, so a date equal to now already returns true.
            // This check ignores the Expiration type, so any stored date applies even to sliding
            // items.
            if (ExpirationDate.HasValue && ExpirationDate.Value <= DateTime.Now) return true;

            return false;
        }

        /// <summary>
        /// True if item is expired based on sliding window
        /// </summary>
        /// <returns></returns>
        private bool SlidingExpiration()
        {
            // Sliding expiry needs both the sliding type and a minute count; without minutes the
            // item never slides out.
            if (Expiration == ExpirationType.Sliding && ExpirationMinutes.HasValue)
            {
                // For example, last used at 10:00 with 30 minutes expires at 10:30 or later. Local
                // time is used throughout, so LastUsed must also be local time.
                if (LastUsed.AddMinutes(ExpirationMinutes.Value) <= DateTime.Now) return true;
            }

            return false;
        }

        /// <summary>
        /// Method to clone a cache info object
        /// </summary>
        /// <returns></returns>
        public CacheInfo Clone()
        {
            // The copy receives a new guid from the constructor, which the CacheGuid assignment
            // then overwrites. The Dependencies list is shared by reference with the source, and
            // MarkedForDeletion is not copied.
            return new CacheInfo()
            {
                BytesUsed = this.BytesUsed,
                CacheGuid = this.CacheGuid,
                CacheKey = this.CacheKey,
                ClassName = this.ClassName,
                CreateDate = this.CreateDate,
                Dependencies = this.Dependencies,
                Expiration = this.Expiration,
                ExpirationDate = this.ExpirationDate,
                ExpirationMinutes = this.ExpirationMinutes,
                LastUsed = this.LastUsed,
                ObjectType = this.ObjectType,
                TimesUsed = this.TimesUsed,

            } as CacheInfo;
        }
        
        /// <summary>
        /// Returns the size of the CacheInfo object in bytes
        /// </summary>
        /// <returns></returns>
        public long GetSize()
        {
            // This is an estimate: fixed-width fields are counted at their raw size and strings
            // through MemoryCache.GetBytesUsed, with no object overhead. CreateDate and
            // MarkedForDeletion are not counted.
            long totalBytes = 0;

            //long: Bytes used
            totalBytes += 8;

            //string: Cache guid
            totalBytes += MemoryCache.GetBytesUsed(CacheGuid ?? string.Empty);

            //int?: Expiration minutes
            totalBytes += 4;
            
            //string: Cache key
            totalBytes += MemoryCache.GetBytesUsed(CacheKey ?? string.Empty);

            //string: Class name
            totalBytes += MemoryCache.GetBytesUsed(ClassName ?? string.Empty);
            
            //List<string>: Dependences
            if (Dependencies != null)
            {
                // Null strings count as empty strings; an empty or null list adds nothing. With no
                // list and all strings empty, the total is 8+4+4+8+8+8 = 40 plus whatever
                // GetBytesUsed reports for each empty string.
                totalBytes = Dependencies.Aggregate(totalBytes, 
                    (current, item) => current + MemoryCache.GetBytesUsed(item ?? string.Empty));
            }

            //ExpirationType?
            totalBytes += 4;

            //DateTime?: Expiration date
            totalBytes += 8;

            //DateTime: Last used date
            totalBytes += 8;

            //string: Object type
            totalBytes += MemoryCache.GetBytesUsed(ObjectType ?? string.Empty);

            //long: Times used
            totalBytes += 8;

            return totalBytes;
        }

        private CacheInfoListRecord _record;

        #endregion
	}
}
