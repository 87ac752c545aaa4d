/*
 * Pairs a numeric id with a string-keyed dictionary of CacheInfo entries, and has no behavior of
 * its own.
 */
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using TortaliaSoftware.Serialization;

namespace TortaliaSoftware.Caching.CacheProviders
{
    public class CacheInfoListRecord
    {
        long _Id;

        public long Id
        {
            get { return this._Id; }
            set { this._Id = value; }
        }


        /// <summary>
        /// Nothing here initializes this field, so on a new instance it is null until a caller
        /// assigns it.
        /// </summary>
        public Dictionary<string, CacheInfo> CacheList;
    }
}
