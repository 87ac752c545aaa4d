using System.Data.SqlClient;
using System.IO.Compression;
using System.Security;

namespace KellermanSoftware.Caching.CacheProviders
{
	/// <summary>
	/// Cache provider that writes all data to the file system
	/// </summary>
	public partial class FileCacheProvider : StorageProvider
    {
       
    }
}
