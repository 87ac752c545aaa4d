/*
 * Holds a cached value of type T together with its CacheInfo metadata.
 */
using KellermanSoftware.Caching.CacheProviders;

namespace KellermanSoftware.Caching
{
    internal sealed class CacheParms<T>
    {
        /// <summary>
        /// Key, expiration and usage data that decides when ObjectValue expires.
        /// </summary>
        public CacheInfo Info;
        public T ObjectValue;
    }
}
