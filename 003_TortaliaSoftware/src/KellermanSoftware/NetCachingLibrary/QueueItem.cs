/*
 * Carries one pending cache operation: Action picks save or delete, CacheKey and Region locate the
 * entry, and only saves use Value and Policy.
 */
using System;
using System.Runtime.Caching;

namespace KellermanSoftware.NetCachingLibrary
{
    /// <summary>
    /// Represents an item in the async queue (save or delete)
    /// </summary>
    internal class QueueItem
    {
        public ActionType Action { get; set; }
        public string CacheKey { get; set; }
        public string Region { get; set; }
        public object Value { get; set; }
        public CacheItemPolicy Policy { get; set; }
    }
}
