/*
 * Holds a cached value of type T together with its CacheInfo.
 */
namespace CacheHelpers
{
internal sealed class CacheEntry<T>
{
public KellermanSoftware.Caching.CacheInfo Info;
public T Value;
}
}
