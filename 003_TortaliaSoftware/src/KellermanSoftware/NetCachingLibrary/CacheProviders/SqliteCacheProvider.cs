using KellermanSoftware.NetCachingLibrary.DatabaseProviders;

namespace KellermanSoftware.NetCachingLibrary.CacheProviders
{
    /// <summary>
    /// Caches data in a SQLite database
    /// </summary>
    public class SqliteCacheProvider : BaseDatabaseCacheProvider
    {
        /// <summary>
        /// Returns the database provider
        /// </summary>
        protected override BaseDatabaseProvider DatabaseProvider => _databaseProvider;
        private SqliteDatabaseProvider _databaseProvider;

        /// <summary>
        /// The database creation SQL
        /// </summary>
        protected override string TableCreationSql
        {
            get
            {
                // Schema for the SmartCache table. Sliding expiry is stored in seconds, and
                // absolute expiry is nullable for items without one.
                return "CREATE TABLE SmartCache (\r\n" +
                        "\tId long NOT NULL PRIMARY KEY, \r\n" +
                        "\tCacheKey text NOT NULL, \r\n" +
                        "\tCacheRegion nvarchar(254) NOT NULL, \r\n" +
                        "\tCacheValue varbinary NOT NULL, \r\n" +
                        "\tLastAccess datetime NOT NULL, \r\n" +
                        "    CreateDate datetime NOT NULL,\r\n" +
                        "\tSlidingExpirationTimeInSeconds long, \r\n" +
                        "\tAbsoluteExpirationTime datetime\r\n)";
            }
        }

        /// <summary>
        /// Create an instance of the SQLite cache provider
        /// </summary>
        /// <param name="connectionString">SQLite connection string</param>
        public SqliteCacheProvider(string connectionString) : base(connectionString)
        {
            _databaseProvider = new SqliteDatabaseProvider();
            _databaseProvider.ConnectionString = connectionString;
        }

        /// <summary>
        /// Calls VACUUM to remove all spare space
        /// </summary>
        protected override void PackIfPossible()
        {
            // VACUUM rewrites the whole database file to reclaim space, which can be slow on a
            // large cache.
            DatabaseProvider.ExecuteNonQuery("VACUUM");
        }

        /// <summary>
        /// Create a SQLite database if needed
        /// </summary>
        protected override void CreateDatabaseIfNeeded()
        {
            string path = _databaseProvider.GetDatabasePathFromConnectionString();

            // The file is created only when missing. An existing file is used as it is.
            if (!_databaseProvider.DatabaseExists(path))
            {
                _databaseProvider.CreateDatabase(path);
            }
        }

        /// <summary>
        /// Returns the name of this cache provider
        /// </summary>
        public override string Name => "SqliteCacheProvider";
    }
}
