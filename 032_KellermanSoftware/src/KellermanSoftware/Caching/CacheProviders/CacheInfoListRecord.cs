using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Security;

namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    /// Used by the IsolatedStorageCacheProvider
    /// </summary>
    public class CacheInfoListRecord
    {
        /// <summary>
        /// List of keys and info
        /// </summary>
        public Dictionary<string, CacheInfo> CacheList;
        /// <summary>
        /// Id to the record we are storing/retreiving
        /// </summary>
        public long Id { get; set; }
    }
}
