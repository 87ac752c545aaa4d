using System.Collections.Generic;

namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    /// Provides support for saving the cache information
    /// </summary>
    public class CacheInfoListRecord
    {
        /// <summary>
        /// Unique id for the database
        /// </summary>
        private long m_id;

        /// <summary>
        /// Unique id for the database
        /// </summary>
        [PrimaryKey]
        public long Id
        {
            // Only a stored value; nothing here assigns or checks uniqueness.
            get { return m_id; }
            set { m_id = value; }
        }

        /// <summary>
        /// The BusinessObject CacheList object as generic dictionary
        /// </summary>
        public Dictionary<string, CacheInfo> CacheList;
    }
}
