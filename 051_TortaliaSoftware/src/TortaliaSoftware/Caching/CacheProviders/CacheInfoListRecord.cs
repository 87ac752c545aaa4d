using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using TortaliaSoftware.Serialization;

namespace TortaliaSoftware.Caching.CacheProviders
{
    /// <summary>
    /// A list of all the cached items to support high speed scavenging
    /// </summary>
    public class CacheInfoListRecord 
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public CacheInfoListRecord()
        {
        }


        #region Properties

        /// <summary>
        /// ID is required for serialization even though it is not used
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// List of cache info objects that determines which items get evicted.
        /// Ideally this is kept in memory for faster performance
        /// </summary>
        public Dictionary<string, CacheInfo> CacheList;

        #endregion
    }
}
