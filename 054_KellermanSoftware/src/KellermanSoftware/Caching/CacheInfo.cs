using System;
using System.Collections.Generic;
using System.Linq;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Holds information about a cached item.  Does not hold the underlying cached object just the information/metadata
    /// about an cached item.  Allows other objects to remove the cache entry when the underlying object changes.  Also
    /// supports expiration.
    /// </summary>
    public class CacheInfo
    {
        #region Member Variables

        /// <summary>
        /// Whether or not there have been changes to this object
        /// </summary>
        private bool _isDirty;

        /// <summary>
        /// The time of which this item was added to cache
        /// </summary>
        private DateTime _createDate;

        /// <summary>
        /// Identifies this object uniquely in the cache.  This usually consists of the type followed by the id.
        /// For example dtABCDCustomer where the object type is ABCDCustomers (a collection) and the id is d,
        /// which means the object is a collection ordered by name ascending
        /// </summary>
        private string _cacheKey;

        /// <summary>
        /// The type of the cached object
        /// </summary>
        private string _objectType;

        /// <summary>
        /// The name of the CLR object that this cache represents
        /// </summary>
        private string _className;

        /// <summary>
        /// Absolute or sliding expiration
        /// </summary>
        private ExpirationType? _expiration;

        /// <summary>
        /// The expiration date of the cached item.  If null then the item will not expire.
        /// </summary>
        private DateTime? _expirationDate;

        /// <summary>
        /// The time since the cached item was last accessed
        /// </summary>
        private DateTime _lastUsed;

        /// <summary>
        /// How many times a cached item was found in cache
        /// </summary>
        private long _timesUsed;

        /// <summary>
        /// How many minutes since this item was last recently used
        /// </summary>
        private int? _expirationMinutes;

        /// <summary>
        /// How many bytes the cached item uses.  This allows the cache the remove objects if it gets too
        /// large as well as meter the bytes used which account it.
        /// </summary>
        private long _bytesUsed;

        /// <summary>
        /// The cache unique identifier.  This allows many applications to share cache.  Each application will
        /// only view objects in the cache that match its guid.
        /// </summary>
        private string _cacheGuid;

        /// <summary>
        /// A list of files (unc or url) that are dependent on this object.  For instance to support flushing the cache
        /// when the file changes on the file system.  Web applications may want to cache a user control but flush that control
        /// when the underlying ASCX changes.
        /// </summary>
        private List<string> _dependencies;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for the cache info object
        /// </summary>
        public CacheInfo()
        {
            // All times use local DateTime.Now, matching the expiry checks. CreateDate and
            // LastUsed come from two separate reads of the clock and may differ by a tick.
            _createDate = DateTime.Now;
            _lastUsed = DateTime.Now;
            // Each new instance gets its own guid until one is assigned, so items only match a
            // shared guid once CacheGuid is set on them.
            _cacheGuid = Guid.NewGuid().ToString();
        }

        #endregion

        #region Properties

        #region Internal Properties

        /// <summary>
        /// Marked for deletion is an internal flag used by the cache to know when an object is being deleted on another thread.
        /// This prevents the possibility of an thread trying to update the LastUsed/TimesUsed counters on an item that is
        /// being deleted.
        /// </summary>
        internal bool MarkedForDeletion { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// Whether or not there have been changes to this object
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        /// <summary>
        /// The time of which this item was added to cache
        /// </summary>
        public DateTime CreateDate
        {
            get { return _createDate; }
            set
            {
                // Like every setter below, this marks the object dirty only on a real change.
                // Assigning the same value leaves IsDirty as it was, and nothing in this class
                // ever sets it back to false.
                if (_createDate != value)
                {
                    IsDirty = true;
                    _createDate = value;
                }
            }
        }

        /// <summary>
        /// Identifies this object uniquely in the cache.  This usually consists of the type followed by the id.
        /// For example dtABCDCustomer where the object type is ABCDCustomers (a collection) and the id is d,
        /// which means the object is a collection ordered by name ascending
        /// </summary>
        public string ObjectType
        {
            get { return _objectType; }
            set
            {
                if (_objectType != value)
                {
                    IsDirty = true;
                    _objectType = value;
                }
            }
        }

        /// <summary>
        /// The name of the CLR object that this cache represents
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
        /// Identifies this object uniquely in the cache.  This usually consists of the type followed by the id.
        /// For example dtABCDCustomer where the object type is ABCDCustomers (a collection) and the id is d,
        /// which means the object is a collection ordered by name ascending
        /// </summary>
        public string CacheKey
        {
            get { return _cacheKey; }
            set
            {
                if (_cacheKey != value)
                {
                    IsDirty = true;
                    _cacheKey = value;
                }
            }
        }

        /// <summary>
        /// Absolute expiration specifies that the cached item expires at a specific time
        /// Sliding expiration specifies that the cached times expires x minutes since it was last used
        /// </summary>
        public ExpirationType? Expiration
        {
            get { return _expiration; }
            set
            {
                // Nullable comparison, so changing from null to a value, or from a value to null,
                // also counts as a change.
                if (_expiration != value)
                {
                    IsDirty = true;
                    _expiration = value;
                }
            }
        }

        /// <summary>
        /// The date and time at which the cached item expires.  If null then the item will not expire.
        /// </summary>
        public DateTime? ExpirationDate
        {
            get { return _expirationDate; }
            set
            {
                if (_expirationDate != value)
                {
                    IsDirty = true;
                    _expirationDate = value;
                }
            }
        }

        /// <summary>
        /// The time since the cached item was last accessed (e.g. the last time TryGet was called
        /// which found the item successfully)
        /// </summary>
        public DateTime LastUsed
        {
            get { return _lastUsed; }
            set
            {
                if (_lastUsed != value)
                {
                    IsDirty = true;
                    _lastUsed = value;
                }
            }
        }

        /// <summary>
        /// How many times a cached item was found in cache (e.g. the number of times TryGet was
        /// called which found the item successfully)
        /// </summary>
        public long TimesUsed
        {
            get { return _timesUsed; }
            set
            {
                // TimesUsed is a long and is only changed through this setter, so counting is up
                // to the caller. Two threads updating it at the same time can lose a count.
                if (_timesUsed != value)
                {
                    IsDirty = true;
                    _timesUsed = value;
                }
            }
        }

        /// <summary>
        /// How many minutes since this item was last recently used
        /// </summary>
        public int? ExpirationMinutes
        {
            get { return _expirationMinutes; }
            set
            {
                if (_expirationMinutes != value)
                {
                    IsDirty = true;
                    _expirationMinutes = value;
                }
            }
        }

        /// <summary>
        /// How many bytes the cached item uses.  This allows the cache the remove objects if it gets too
        /// large as well as meter the bytes used which account it.
        /// </summary>
        public long BytesUsed
        {
            get { return _bytesUsed; }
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
        /// The cache unique identifier.  This allows many applications to share cache.  Each application will
        /// only view objects in the cache that match its guid.
        /// </summary>
        public string CacheGuid
        {
            get { return _cacheGuid; }
            set
            {
                if (_cacheGuid != value)
                {
                    IsDirty = true;
                    _cacheGuid = value;
                }
            }
        }

        /// <summary>
        /// A list of files (unc or url) that are dependent on this object.  For instance to support flushing the cache
        /// when the file changes on the file system.  Web applications may want to cache a user control but flush that control
        /// when the underlying ASCX changes.
        /// </summary>
        public List<string> Dependencies
        {
            get { return _dependencies; }
            set
            {
                // This compares list references only. Changing the contents of the current list
                // does not mark the object dirty.
                if (_dependencies != value)
                {
                    IsDirty = true;
                    _dependencies = value;
                }
            }
        }

        #endregion

        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Determines if the cached item is expired
        /// </summary>
        /// <param name="assemblyVersionList">A list of assemblies and versions to allow cache to expire if one of the assemblies changes version</param>
        /// <returns></returns>
        public bool IsExpired(Dictionary<string, Version> assemblyVersionList)
        {
            // Either rule alone is enough, so an item with both an ExpirationDate and sliding
            // settings expires at whichever comes first. The absolute check is cheaper, so it runs
            // first.
            if (AbsoluteExpiration())
                return true;

            if (SlidingExpiration())
                return true;

            return false;
        }

        /// <summary>
        /// Setup a shallow copy of this object
        /// </summary>
        /// <returns></returns>
        public CacheInfo Clone()
        {
            // The constructor has already set a new CacheGuid and the current time, and each
            // setter below marks the copy dirty when the value differs, so a clone normally starts
            // with IsDirty true. IsDirty and MarkedForDeletion are not copied.
            object clone = new CacheInfo();

            ((CacheInfo)clone).BytesUsed = BytesUsed;
            ((CacheInfo)clone).CacheGuid = CacheGuid;
            ((CacheInfo)clone).CacheKey = CacheKey;
            ((CacheInfo)clone).ClassName = ClassName;
            ((CacheInfo)clone).CreateDate = CreateDate;
            ((CacheInfo)clone).Dependencies = Dependencies;
            ((CacheInfo)clone).Expiration = Expiration;
            ((CacheInfo)clone).ExpirationDate = ExpirationDate;
            ((CacheInfo)clone).ExpirationMinutes = ExpirationMinutes;
            ((CacheInfo)clone).LastUsed = LastUsed;
            ((CacheInfo)clone).ObjectType = ObjectType;
            ((CacheInfo)clone).TimesUsed = TimesUsed;

            return (CacheInfo)clone;
        }

        /// <summary>
        /// Returns an estimated size for memory cache.  See this class size in memory as a benchmark.
        /// </summary>
        /// <returns></returns>
        public long GetSize()
        {
            //http://msdn.microsoft.com/en-us/library/x5x13z6h.aspx

            long size = 0L;
            // This is an estimate built from fixed field sizes plus string character counts, not a
            // measured size. For example, a 2-character key, null class and type names, no
            // dependencies and a 36-character guid give 8 + 2 + 4 + 4 + 8 + 8 + 8 + 36 = 78.
            size += 8; //reference in memory cache object

            // Length counts characters, not bytes, and null strings add nothing.
            size += CacheKey != null ? CacheKey.Length : 0;
            size += ClassName != null ? ClassName.Length : 0;
            size += ObjectType != null ? ObjectType.Length : 0;

            size += 4; //CreateDate
            size += 4; //LastUsed
            size += 8; //ExpirationDate
            size += 8; //TimesUsed
            size += 8; //BytesUsed

            // A guid from the constructor is always 36 characters in the default format, unless
            // CacheGuid has been replaced.
            size += CacheGuid != null ? CacheGuid.Length : 0;
            // Null entries add nothing. Dependencies are counted by characters, the same as the
            // other strings.
            size = Dependencies != null ? Dependencies.Aggregate(size, (current, item) => current + (item != null ? item.Length : 0)) : size;

            return size;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Determines whether or not an item is expired based on its original expiration date
        /// </summary>
        /// <returns></returns>
        private bool AbsoluteExpiration()
        {
            // A null ExpirationDate never expires here, whatever Expiration says. The date being
            // exactly now already counts as expired.
            return (ExpirationDate != null && ExpirationDate <= DateTime.Now);
        }

        /// <summary>
        /// Determines if an item is expired based on its last used date and expiration minutes.
        /// Allows the application to refresh the cache if an item is not used.
        /// </summary>
        /// <returns></returns>
        private bool SlidingExpiration()
        {
            // Sliding expiry needs both Expiration set to Sliding and ExpirationMinutes set,
            // otherwise it never fires. For example, LastUsed 10:00 with 20 minutes counts as
            // expired from 10:20 on, 10:20 included. Zero minutes expires as soon as it is
            // checked, and a negative value makes it already expired.
            return Expiration == ExpirationType.Sliding && ExpirationMinutes != null
                   && LastUsed.AddMinutes((int)ExpirationMinutes) <= DateTime.Now;
        }
        #endregion

        #endregion
    }


}
