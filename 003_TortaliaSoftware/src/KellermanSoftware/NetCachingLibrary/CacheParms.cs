/*
 * Bundles a CacheInfo with an arbitrary object value in one mutable internal holder.
 */
namespace KellermanSoftware.NetCachingLibrary
{
    using System.Runtime.CompilerServices;

    internal sealed class CacheParms
    {
        public CacheParms()
        {
        }

        public CacheInfo Info;

        public object ObjectValue;
    }
}
