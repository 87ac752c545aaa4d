using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using Oracle.DataAccess.Client;
using Oracle.DataAccess.Types;
namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    /// It handles the mapping of our keys to the index which is in the Id field
    /// </summary>
    public class CacheMapping
    {
        /// <summary>
        /// Collection of key, id pairs. The key is the customer key and the id is the id of the
        /// record int he database where the serialized bits are stored
        /// </summary>
        public Dictionary<string, long> Map;

        /// <summary>
        /// Index to the object in this Map
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public CacheMapping()
        {
            // Starts empty so callers can add key-to-id pairs right away. The default string
            // comparer is ordinal and case-sensitive, and adding a key that is already present
            // throws.
            Map = new Dictionary<string, long>();
        }
    }
}
