/*
 * Caches lists of database tables per connection, both in a dictionary and as .bin files in one
 * folder. The full path built by BuildCacheFileName is the key for both stores. SaveCache fills
 * both; LoadCache checks memory, then disk, and remembers what it read. ExpireCache, ClearCache
 * and Reset prune files with growing reach.
 */
using System;
using System.IO;
using System.Collections.Generic;

using TortaliaSoftware.NetDataAccessLayer;
using TortaliaSoftware.Common;



namespace TortaliaSoftware.NetCodeGenerator.Logic
{
	public class SchemaCacheLogic
	{
		/// <summary>
		/// This holds the same list references that were passed to SaveCache, so later changes to
		/// those lists show up in LoadCache results.
		/// </summary>
		Dictionary<string, List<Table>> _memoryCache = new Dictionary<string, List<Table>>();
		private readonly string _directory;

		public SchemaCacheLogic() : this(Util.GetAppDataDirectory())
		{
		}

		/// <summary>
		/// Keeps the cache files in the given folder (the Database Searcher, 037, uses its own).
		/// </summary>
		public SchemaCacheLogic(string directory)
		{
			_directory = directory;
		}

		public void SaveCache(string connectionName, BaseDatabaseProvider provider, List<Table> tables)
		{
			var fileName = BuildCacheFileName(connectionName, provider);

			//Save the memory version as well
			_memoryCache[fileName] = tables;
			ObjectUtil.SerializeToFile(tables, fileName);
		}

		private string BuildCacheFileName(string connectionName, BaseDatabaseProvider provider)
		{
			if (string.IsNullOrEmpty(connectionName))
			{
				connectionName = "Unknown";
			}

			var server = provider.GetServerNameFromConnectionString() ?? string.Empty;
			var database = provider.GetDatabaseNameFromConnectionString() ?? string.Empty;

			connectionName = FileUtil.FilterFileName(connectionName);
			server = FileUtil.FilterFileName(server);
			database = FileUtil.FilterFileName(database);

			string fileName;

			// Each part is filtered for file-name use before joining. With connection 'Prod',
			// server 'sql01' and database 'Sales', the name is 'Prod.sql01.Sales.bin'. Without a
			// server it is 'Prod.Sales.bin', and an empty connection name becomes 'Unknown'.
			if (string.IsNullOrEmpty(server) && string.IsNullOrEmpty(database))
			{
				fileName = connectionName + ".bin";
			}
			else if (string.IsNullOrEmpty(server))
			{
				fileName = connectionName + "." + database + ".bin";
			}
			else
			{
				fileName = connectionName + "." + server + "." + database + ".bin";
			}



			return Path.Combine(_directory, fileName);



		}

		public List<Table> LoadCache(string connectionName, BaseDatabaseProvider provider)
		{
			string fileName = BuildCacheFileName(connectionName, provider);

			//Have we already loaded this connection's schema into memory?
			if (_memoryCache.ContainsKey(fileName))
			{
				return _memoryCache[fileName];
			}

			if (!File.Exists(fileName))
			{
				return null;
			}

			try
			{
				var tables = ObjectUtil.DeserializeFromFile<List<Table>>(fileName);
				_memoryCache.Add(fileName, tables);
				return tables;
			}
			catch (Exception)
			{
				// An unreadable file counts as a cache miss, and nothing is stored in memory for
				// it.
				return null;
			}
		}

		public void ExpireCache()
		{

			// This is midnight seven days back. Run on day 10, it deletes files last written on
			// day 3 or earlier, while entries already in memory stay.
			DateTime expireDate = DateTime.Now.Date.AddDays(-7);


			var dir = Directory.GetFiles(_directory, "*.bin");
			foreach (var fileStr in dir)
			{
				var date = File.GetLastWriteTime(fileStr);

				if (date.Date <= expireDate)
				{
					File.Delete(fileStr);
				}
			}
		}

		public void ClearCache()
		{
			_memoryCache = new Dictionary<string, List<Table>>();

			var dir = Directory.GetFiles(_directory, "*.bin");
			foreach (var file in dir)
			{
				File.Delete(file);
			}

		}

		public void Reset()
		{
			_memoryCache = new Dictionary<string, List<Table>>();

			// Unlike ClearCache, this deletes every file in the folder, not only .bin files.
			var dir = Directory.GetFiles(_directory);
			foreach (var file in dir)
			{
				File.Delete(file);
			}

		}


	}
}
