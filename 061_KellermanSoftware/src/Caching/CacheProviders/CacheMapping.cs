using System;
using System.Collections.Generic;

namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    /// Provides support for saving the cache mapping 
    /// </summary>
    public class CacheMapping
    {
        /// <summary>
        /// Unique id for the mapping
        /// </summary>
        private long m_id;

        /// <summary>
        /// Unique id for the mapping
        /// </summary>
        [PrimaryKey]
        public long Id
        {
            // Only a stored value; nothing here assigns or checks uniqueness.
            get { return m_id; }
            set { m_id = value; }
        }

        /// <summary>
        /// The cache mapping as generic dictionary
        /// </summary>
        public Dictionary<string, long> Map = new Dictionary<string, long>();

        /// <summary>
        /// Values describing a single cache entry
        /// </summary>
        internal sealed class EntryData
        {
            internal string Key;
            internal string Group;
            /// <summary>
            /// Null when the entry has no expiration of that kind.
            /// </summary>
            internal Nullable<ExpirationType> Expiration;
            internal Nullable<int> ExpirationMinutes;
            internal Nullable<DateTime> AbsoluteExpiration;
            internal DateTime Created;
            internal long Size;
            internal string CacheGuid;
            internal List<string> Tags;
            /// <summary>
            /// Starts false until something sets it.
            /// </summary>
            internal bool Persisted;

            internal EntryData()
            {
            }
        }
    }
}
