using KellermanSoftware.Caching.CacheProviders;

namespace KellermanSoftware.Caching
{
    /// <summary>
    ///     Holds the CacheInfo and the object being saved.
    /// </summary>
    internal sealed class CacheParms<T>
    {
        /// <summary>
        /// Pairs the bookkeeping with the value so both can be passed together.
        /// </summary>
        public CacheInfo Info;
        public T ObjectValue;
    }
}
