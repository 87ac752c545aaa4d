using System.Collections.Generic;
using TortaliaSoftware.Serialization;

namespace TortaliaSoftware.Caching.CacheProviders
{
    /// <summary>
    /// Maintains a persisted mapping of keys to numeric values
    /// </summary>
    public class CacheMapping
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public CacheMapping()
        {
        }

        /// <summary>
        /// ID is required for serialization
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Maintains a mapping between namespace, class, method and call signature for caching
        /// </summary>
        public Dictionary<string, long> Map = new Dictionary<string, long>();
    }
}
