using System;
using System.Collections.Generic;
using System.Linq;
using CacheHelpers;
using TortaliaSoftware.Caching.CacheProviders;

namespace TortaliaSoftware.Caching
{
    /// <summary>
    /// Information about a particular cache object
    /// </summary>
    public class CacheInfo
    {
        #region Members

        private string cacheKey;
        private string className;
        private string objectType;
        private int? expirationMinutes;
        private DateTime? expirationDate;
        private long timesUsed;
        private List<string> dependencies;
        private MonitorLocks.EntryMetadata metadata;

        #endregion

        #region Constructors

        /// <summary>
        /// Create a new cache item
        /// </summary>
        public CacheInfo()
        {
            // The metadata fields are set directly rather than through the properties, so a new
            // instance does not start out marked dirty.
            metadata = new MonitorLocks.EntryMetadata();
            metadata.Expiry = CacheMapping.DefaultDateTime;
            metadata.AbsoluteExpiry = CacheMapping.DefaultDateTime;
            metadata.Key = CacheInfoListRecord.BuildGuid('>', '\u007F').ToString();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// This flag is separate from IsDirty. Each has its own storage, and setting one leaves the
        /// other unchanged.
        /// </summary>
        internal bool ReadDirtyFlag()
        {
            return metadata.IsPersistent;
        }

        internal void WriteDirtyFlag(bool value)
        {
            metadata.IsPersistent = value;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Used to determine if this item is dirty and needs an update
        /// </summary>
        public bool IsDirty
        {
            get { return metadata.IsLocked; }
            set { metadata.IsLocked = value; }
        }

        /// <summary>
        /// The date this entity was created in local time
        /// </summary>
        public DateTime CreateDate
        {
            get { return metadata.Expiry; }
            set
            {
                // Assigning the current value again is a no-op and does not mark the item dirty;
                // the same rule holds for every setter below.
                if (metadata.Expiry != value)
                {
                    IsDirty = true;
                    metadata.Expiry = value;
                }
            }
        }

        /// <summary>
        /// The type of object only - no assembly
        /// </summary>
        public string ObjectType
        {
            get { return objectType; }
            set { if (objectType != value) { IsDirty = true; objectType = value; } }
        }

        /// <summary>
        /// The class name - usually the same as ObjectType.Name, but used for debugging
        /// </summary>
        public string ClassName
        {
            get { return className; }
            set { if (className != value) { IsDirty = true; className = value; } }
        }

        /// <summary>
        /// Assembly dependencies that need to be refreshed to trigger removing this item from cache.  This implemenation is a list of
        /// string assembly names in the form "TortaliaSoftware.Mydll.dll.
        /// </summary>
        public List<string> Dependencies
        {
            get { return dependencies; }
            // Lists are compared by reference here. Adding to or removing from the current list in
            // place never marks the item dirty; only assigning a different list does.
            set { if (dependencies != value) { IsDirty = true; dependencies = value; } }
        }

        /// <summary>
        /// The Unique GUID of the object in string form
        /// </summary>
        public string CacheGuid
        {
            get { return metadata.Key; }
            set
            {
                if (metadata.Key != value)
                {
                    IsDirty = true;
                    metadata.Key = value;
                }
            }
        }

        /// <summary>
        /// The size of the object in bytes
        /// </summary>
        public long BytesUsed
        {
            get { return metadata.Size; }
            set { if (metadata.Size != value) { IsDirty = true; metadata.Size = value; } }
        }

        /// <summary>
        /// The number of minutes before the item will become stale
        /// </summary>
        public int? ExpirationMinutes
        {
            get { return expirationMinutes; }
            set { if (expirationMinutes != value) { IsDirty = true; expirationMinutes = value; } }
        }

        /// <summary>
        /// The key say for the object
        /// </summary>
        public string CacheKey
        {
            get { return cacheKey; }
            set { if (cacheKey != value) { IsDirty = true; cacheKey = value; } }
        }

        /// <summary>
        /// How the cache item expires
        /// </summary>
        public ExpirationType? Expiration
        {
            get { return metadata.ExpirationOverride; }
            set
            {
                if (metadata.ExpirationOverride != value)
                {
                    IsDirty = true;
                    metadata.ExpirationOverride = value;
                }
            }
        }

        /// <summary>
        /// When the item will expire
        /// </summary>
        public DateTime? ExpirationDate
        {
            get { return expirationDate; }
            set
            {
                // This test also catches a change from a value to null. A null value compares
                // unequal to any DateTime, so clearing a set date marks the item dirty. Going from
                // null to null leaves the flag alone.
                if ((expirationDate == null && value != null) ||
                    (expirationDate != null && expirationDate.GetValueOrDefault() != value))
                {
                    IsDirty = true;
                    expirationDate = value;
                }
            }
        }

        /// <summary>
        /// The last time the object was accessed
        /// </summary>
        public DateTime LastUsed
        {
            get { return metadata.AbsoluteExpiry; }
            set
            {
                if (metadata.AbsoluteExpiry != value)
                {
                    IsDirty = true;
                    metadata.AbsoluteExpiry = value;
                }
            }
        }

        /// <summary>
        /// The number of times the object has been accessed
        /// </summary>
        public long TimesUsed
        {
            get { return timesUsed; }
            set { if (timesUsed != value) { IsDirty = true; timesUsed = value; } }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Determine if this item is expired
        /// </summary>
        /// <param name="assemblyVersionList">A list of versions find expired items</param>       
        public bool IsExpired(Dictionary<string, Version> assemblyVersionList)
        {
            // The fixed-date check runs first; the sliding check runs only when the fixed date has
            // not expired the item.
            if (CacheIsOver()) return true;
            if (TimeOrSlidingIsOver()) return true;

            return false;
        }

        private bool CacheIsOver()
        {
            DateTime? expireDate = ExpirationDate;
            DateTime defaultDate = CacheMapping.DefaultDateTime;

            //If check to see if exists because might have expiration type but no dates
            if (expireDate != null &&
                expireDate.GetValueOrDefault() <= defaultDate)
            {
                return true;
            }

            return false;
        }

        private bool TimeOrSlidingIsOver()
        {
            DateTime lastUsed = LastUsed;

            //Determine if sliding or cache is over
            if (Expiration == ExpirationType.Sliding &&
                ExpirationMinutes != null &&
                StorageProvider.AddTimeUnits(ref lastUsed, ExpirationMinutes.Value, 973, 985) <= CacheMapping.DefaultDateTime)
            {
                return true;
            }

            return false;
        }


        /// <summary>    
        /// Create a copy of this CacheInfo object
        /// </summary>
        /// <returns></returns>
        public CacheInfo Clone()
        {
            // Each value is copied through its setter, so every value that differs from the
            // constructor defaults marks the copy dirty. The copy takes this item's CacheGuid in
            // place of the fresh one the constructor built. The dirty flags themselves are not
            // copied, and Dependencies is the same list instance, not a new list.
            return (new CacheInfo()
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
                    TimesUsed = this.TimesUsed
                });
        }


        /// <summary>
        /// How many bytes does this definition take up (only an estimate)
        /// </summary>
        /// <returns></returns>
        public long GetSize()
        {
            // The fixed-width parts add 8 + 4 + 4 + 8 + 16 = 40 bytes. The string lengths are
            // added to that, so a 3-character key with no other strings and no dependencies gives
            // 43.
            long size = 0;
            size += sizeof(Int64);
            size += CacheKey.SafeLength();
            size += ClassName.SafeLength();
            size += ObjectType.SafeLength();
            size += sizeof(int);
            size += sizeof(int);
            size += sizeof(long);
            size += sizeof(Int64) + sizeof(Int64); //Create date, last use
            size += CacheGuid.SafeLength();
            if (Dependencies != null)
            {
                // The running total is the seed, so each dependency name's length is added on top
                // of what has been counted so far.
                size = Dependencies.Aggregate(size, (current, dependency) => current + dependency.SafeLength());
            }

            return size;
        }

        #endregion

        internal sealed class ScavengingState
        {
            internal ScavengingType Mode;
        }
    }
}
