/*
 * Holds a long Id and a map from string keys to long values.
 */
using System.Collections.Generic;

namespace KellermanSoftware.Caching.CacheProviders
{
    public class CacheMapping
    {
        public long Id { get; set; }
        public Dictionary<string, long> Map;
        
        public CacheMapping()
        {
            // Map starts empty rather than null.
            Map = new Dictionary<string,long>();
        }
    }
}
