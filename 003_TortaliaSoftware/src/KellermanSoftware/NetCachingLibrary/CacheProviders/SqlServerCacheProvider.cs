using KellermanSoftware.NetCachingLibrary.DatabaseProviders;

namespace KellermanSoftware.NetCachingLibrary.CacheProviders
{
    /// <summary>
    /// Used to cache data to a SQL Server database
    /// </summary>
    public class SqlServerCacheProvider: BaseDatabaseCacheProvider
    {
        /// <summary>
        /// SQl server cache provider constructor
        /// </summary>
        public SqlServerCacheProvider(string connectionString) :base(connectionString)
        {
            // The provider is created after the base constructor has finished, so the base
            // constructor must not read DatabaseProvider.
            _databaseProvider = new SqlServerDatabaseProvider();
            _databaseProvider.ConnectionString = connectionString;
        }

        /// <summary>
        /// Sql server database provider
        /// </summary>
        private SqlServerDatabaseProvider _databaseProvider;

        /// <summary>
        /// Gets the database provider
        /// </summary>
        protected override BaseDatabaseProvider DatabaseProvider
        {
            get { return _databaseProvider; }
        }

        /// <summary>
        /// SQL server specific cache table
        /// </summary>
        protected override string TableCreationSql
        {
            // The table name here is fixed as SmartCache, so it matches CacheTableName only while
            // that property keeps its default value. Id is the clustered primary key and holds the
            // hash from GetId.
            get { return "CREATE TABLE SmartCache (\r\n\tId BigInt NOT NULL, \r\n\tCacheKey Text NOT NULL, \r\n\tCacheRegion nvarchar(254) NOT NULL, \r\n\tCacheValue Image NOT NULL, \r\n\tLastAccess DateTime NOT NULL, \r\n\tCreateDate DateTime NOT NULL, \r\n\tSlidingExpirationTimeInSeconds BigInt, \r\n\tAbsoluteExpirationTime DateTime,\r\n    CONSTRAINT [PK_Id] PRIMARY KEY CLUSTERED([Id] ASC) WITH (PAD_INDEX  = OFF,\r\n    STATISTICS_NORECOMPUTE  = OFF,\r\n    IGNORE_DUP_KEY = OFF,\r\n    ALLOW_ROW_LOCKS = ON,\r\n    ALLOW_PAGE_LOCKS = ON)\r\n    ON [PRIMARY]) ON [PRIMARY];\r\n"; }
        }

        /// <summary>
        /// SQL server specific pack, not supported
        /// </summary>
        protected override void PackIfPossible()
        {
            //Can't pack SQL server databases so not available
        }

        /// <summary>
        /// Creating the database is not supported in SQL Server. 
        /// Let the DBA create the database.
        /// </summary>
        protected override void CreateDatabaseIfNeeded()
        {
            //Can't create databases so not available
        }
        
        /// <summary>
        /// The name of the cache provider
        /// </summary>
        public override string Name
        {
            // This name is read by the base constructor and in ObjectDisposedException, so it must
            // not depend on instance state.
            get { return "SqlServerCacheProvider"; }
        }
    }
}
