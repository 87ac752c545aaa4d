/*
 * Pairs a long Id with a table of CacheInfo entries keyed by string.
 */
using System.Collections.Generic;

namespace KellermanSoftware.Caching.CacheProviders
{
    public class CacheInfoListRecord
    {
        public Dictionary<string,CacheInfo> CacheList;
        private long id;

        public long Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Leaves CacheList null, so callers must assign it before use.
        /// </summary>
        public CacheInfoListRecord()
        {

        }
    }
}
