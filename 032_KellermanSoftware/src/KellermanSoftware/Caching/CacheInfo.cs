/*
 * Holds the bookkeeping for one cached entry: its key, type and assembly identity, timestamps,
 * usage counters, expiration settings and dependency list. Every public setter except IsDirty
 * compares the old and new value and raises IsDirty only on a real change, so the flag records
 * unsaved edits until a caller clears it. IsExpired runs three checks in turn (absolute date,
 * sliding window from LastUsed, assembly version against a caller-supplied map) and stops at the
 * first that reports expiry. Clone copies the public data through the setters, and GetSize adds up
 * an estimated byte footprint from fixed amounts plus the sizes of the string members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.Caching.CacheProviders;
using KellermanSoftware.Licensing;

namespace KellermanSoftware.Caching
{
    /// <summary>
    ///     Holds information about the cache object
    /// </summary>
    [Serializable]
    public class CacheInfo
    {
        /// <summary>
        /// Not set by any setter here, not copied by Clone and not part of IsDirty tracking.
        /// </summary>
        internal bool MarkedForDeletion { get; set; }

        private bool _isDirty;
        private string _cacheKey;
        private string _className;
        private string _objectType;
        /// <summary>
        /// Both timestamps start at construction time, read from the same clock that the expiration
        /// checks compare against.
        /// </summary>
        private DateTime _createDate = SilverlightLicensing.DateTimeNow;
        private ExpirationType? _expiration;
        private int? _expirationMinutes;
        private DateTime? _expirationDate;
        private long _timesUsed;
        private long _bytesUsed;
        private DateTime _lastUsed = SilverlightLicensing.DateTimeNow;
        private string _cacheGuid;
        /// <summary>
        /// Starts out null until assigned; GetSize guards against that.
        /// </summary>
        private List<string> _dependencies;
        private string _assemblyName;
        private Version _assemblyVersion;

        /// <summary>
        ///     Constructor of object
        /// </summary>
        public CacheInfo()
        {
            // Each new instance gets a fresh GUID string; Clone then overwrites it with the
            // source's value, so a clone keeps the original's identity.
            _cacheGuid = Guid.NewGuid().ToString();
        }

        /// <summary>
        ///     True if the information has changed
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            // The only setter that assigns without comparing, so assigning false here is the way
            // to clear the flag; every other setter only ever sets it to true.
            set { _isDirty = value; }
        }

        /// <summary>
        ///     The time the object was created in cache
        /// </summary>
        public DateTime CreateDate
        {
            get { return _createDate; }
            set
            {
                if (_createDate != value)
                {
                    _createDate = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        ///     The object type property name or [Entire Object]
        /// </summary>
        public string ObjectType
        {
            get { return _objectType; }
            set
            {
                if (_objectType != value)
                {
                    _objectType = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        ///     The class name of the object
        /// </summary>
        public string ClassName
        {
            get { return _className; }
            set
            {
                if (_className != value)
                {
                    _className = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        ///     Format is collectionKey.ClassName.property
        /// </summary>
        public List<string> Dependencies
        {
            get { return _dependencies; }
            set
            {
                // Compared by reference: adding to or removing from the current list in place
                // leaves IsDirty false, and only assigning a different list instance counts as a
                // change.
                if (_dependencies != value)
                {
                    _dependencies = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        ///     Guid for each object
        /// </summary>
        public string CacheGuid
        {
            get { return _cacheGuid; }
            set
            {
                if (_cacheGuid != value)
                {
                    _cacheGuid = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        ///     Bytes used by the cached object
        /// </summary>
        public long BytesUsed
        {
            get { return _bytesUsed; }
            set
            {
                if (_bytesUsed != value)
                {
                    _bytesUsed = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        ///     Only needed for sliding expiration
        /// </summary>
        public int? ExpirationMinutes
        {
            get { return _expirationMinutes; }
            set
            {
                // Lifted nullable comparison, so null to null is no change, while null to 20 or 20
                // to null marks the object dirty.
                if (_expirationMinutes != value)
                {
                    IsDirty = true;
                    _expirationMinutes = value;
                }
            }
        }

        /// <summary>
        ///     Cache Key is the cache dictionary key
        /// </summary>
        public string CacheKey
        {
            get { return _cacheKey; }
            set
            {
                if (_cacheKey != value)
                {
                    _cacheKey = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        ///     The assembly that contains the cached object
        /// </summary>
        public string AssemblyName
        {
            get { return _assemblyName; }
            set
            {
                if (_assemblyName != value)
                {
                    _assemblyName = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        ///     The assembly version that contains the cached object
        /// </summary>
        public Version AssemblyVersion
        {
            get { return _assemblyVersion; }
            set
            {
                // Version overloads != to compare components, so assigning an equal but separate
                // Version instance does not mark the object dirty.
                if (_assemblyVersion != value)
                {
                    _assemblyVersion = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        ///     The type of expiration for the cached object
        /// </summary>
        public ExpirationType? Expiration
        {
            get { return _expiration; }
            set
            {
                if (_expiration != value)
                {
                    IsDirty = true;
                    _expiration = value;
                }
            }
        }

        /// <summary>
        ///     Only needed for absolute expiration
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
        ///     The last time this object was accessed
        /// </summary>
        public DateTime LastUsed
        {
            get { return _lastUsed; }
            set
            {
                if (_lastUsed != value)
                {
                    _lastUsed = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        ///     The total number of times this object was accessed
        /// </summary>
        public long TimesUsed
        {
            get { return _timesUsed; }
            set
            {
                if (_timesUsed != value)
                {
                    _timesUsed = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        ///     Determines if the cache item is expired
        /// </summary>
        /// <param name="assemblyVersionList">A List of AssemblyVersions for CacheProviders that use the ExpirationType.AssemblyVersion</param>
        /// <returns>True if the item is expired</returns>
        public bool IsExpired(Dictionary<string, Version> assemblyVersionList)
        {
            // The checks short-circuit in this order; AssemblyVersionExpiration, and its
            // dictionary lookup, runs only when neither time-based check has fired.
            if (AbsoluteExpiration()) return true;
            if (SlidingExpiration()) return true;
            return AssemblyVersionExpiration(assemblyVersionList);
        }

        private bool AbsoluteExpiration()
        {
            DateTime? date = ExpirationDate;

            // With no date there is no absolute expiry; this check ignores Expiration, so a set
            // date applies whatever the expiration type.
            if (!date.HasValue) return false;

            // The boundary counts as expired: a date equal to the current time returns true.
            return date.Value <= SilverlightLicensing.DateTimeNow;
        }

        private bool SlidingExpiration()
        {
            DateTime lastUsed;

            // Sliding expiry needs both Expiration set to Sliding and a minutes value; missing
            // either means this check never reports expiry.
            if (Expiration != ExpirationType.Sliding) return false;

            int? minutes = ExpirationMinutes;

            if (!minutes.HasValue) return false;

            lastUsed = LastUsed;

            // Example: LastUsed 10:00 with 20 minutes gives 10:20, so the entry is expired from
            // 10:20 on; updating LastUsed on each access pushes that point forward.
            return lastUsed.AddMinutes(ExpirationMinutes.Value) <= SilverlightLicensing.DateTimeNow;
        }

        private bool AssemblyVersionExpiration(Dictionary<string, Version> assemblyVersionList)
        {
            // The map is only consulted for this expiration type, so a null map is harmless for
            // the others.
            if (Expiration != ExpirationType.AssemblyVersion) return false;

            // Dictionary lookups reject a null key with ArgumentNullException, so AssemblyName
            // must be set whenever Expiration is AssemblyVersion; an assembly absent from the map
            // is treated as not expired.
            if (assemblyVersionList.ContainsKey(AssemblyName))
            {
                return assemblyVersionList[AssemblyName] != AssemblyVersion;
            }

            return false;
        }

        /// <summary>
        ///     Clone a CacheInfo object
        /// </summary>
        public CacheInfo Clone()
        {
            // Assigning through the setters marks the clone dirty whenever a copied value differs
            // from its fresh defaults, such as the new GUID. The Dependencies list is shared by
            // reference, so later edits to it affect both objects. IsDirty and MarkedForDeletion
            // are not copied.
            var newInfo = new CacheInfo
            {
                AssemblyName = AssemblyName,
                AssemblyVersion = AssemblyVersion,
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

            return newInfo;
        }

        /// <summary>
        ///     Calculate the size of a CacheInfo object
        /// </summary>
        public long GetSize()
        {
            long size = 0;

            // Members that are not strings add fixed amounts whatever their values, so only the
            // string members make the total vary.
            size += 8;
            // Null strings are sized as empty strings, so a missing key or name still adds the
            // size of an empty string rather than failing.
            size += (CacheKey ?? string.Empty).GetStringSize();
            size += (ClassName ?? string.Empty).GetStringSize();
            size += (ObjectType ?? string.Empty).GetStringSize();
            size += 4;
            size += 4;
            size += 8;
            size += 8;
            size += 8;
            size += 8;
            size += (CacheGuid ?? string.Empty).GetStringSize();
            size += (AssemblyName ?? string.Empty).GetStringSize();

            // A null version adds nothing; otherwise its string form is sized like the other
            // strings.
            size += AssemblyVersion == null ? 0 : (AssemblyVersion.ToString() ?? string.Empty).GetStringSize();

            if (Dependencies != null)
            {
                // Aggregate starts from the running total and adds each entry's string size; null
                // entries are sized as empty strings.
                size = Dependencies.Aggregate(size, (current, item) => current + (item ?? string.Empty).GetStringSize());
            }

            return size;
        }
    }
}
