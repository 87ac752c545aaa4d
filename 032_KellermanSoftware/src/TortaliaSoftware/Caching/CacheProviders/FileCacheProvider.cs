using TortaliaSoftware.Serialization;

namespace TortaliaSoftware.Caching.CacheProviders
{
    public partial class FileCacheProvider : StorageProvider
    {

    }
}
