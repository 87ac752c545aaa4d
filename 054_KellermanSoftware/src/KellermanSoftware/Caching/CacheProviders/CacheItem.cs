/*
 * Bundles a byte array payload with a string key and long Id.
 */
namespace KellermanSoftware.Caching.CacheProviders
{
    public class CacheItem
    {
        public string CacheGuid;
        public byte[] Data;
        public long Id { get; set; }

        public CacheItem()
        {

        }
    }
}
