namespace KellermanSoftware.NetCachingLibrary
{
    using System;
    using System.Collections.Generic;
	using System.Data.SQLite;

    /// <summary>
    /// This is the SQLite Implementation of Caching Library. This provider will store serialized .NET Objects in a SQLite Cache Database.
    /// The tables will be automatically created for you.
    /// Call Save or Load on this object for loading the entire collection.
    /// After calling Save, you can call Load to fill the object with a previously saved set of objects.
    /// </summary>
    public class SqLiteCacheProvider : DatabaseCacheProvider
    {
        #region Variables
        /// <summary>
        /// The _conn
        /// </summary>
        private SQLiteConnection _conn;

        /// <summary>
        /// The _tran
        /// </summary>
        private SQLiteTransaction _tran;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SqLiteCacheProvider" /> class.
        /// </summary>
        public SqLiteCacheProvider()
            : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqLiteCacheProvider"/> class.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="licenseKey">The license key.</param>
        public SqLiteCacheProvider(string userName, string licenseKey)
            : base(userName, licenseKey)
        {
            // The same defaults as the Oracle provider apply: asynchronous save and delete, 10,000
            // items and 100 megabytes.
            IsAsyncSaveAndDelete = true;
            MaxCacheItems = 10 * 1000;
            MaxMegabytes = 100;
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the name of the thread.
        /// </summary>
        /// <value>The name of the thread.</value>
        public override string ThreadName
        {
            // Each provider has its own thread name, so the provider can be identified from the
            // thread.
            get { return "ZZZ_CACHING_THREAD_SQLITE"; }
        }

        /// <summary>
        /// SPROCS are not supported in the SQLite provider at this time
        /// </summary>
        public override bool UseStoredProcedures
        {
            get
            {
                return base.UseStoredProcedures;
            }

            set
            {
                if (value == true)
                {
                    // Unlike the other stored-procedure members, this throws a plain Exception
                    // rather than NotImplementedException. Callers that catch
                    // NotImplementedException will not catch it.
                    throw new Exception("Stored procs are not implemented in the SQLite cache provider");
                }
                base.UseStoredProcedures = value;
            }
        }

        /// <summary>
        /// Gets the parameter prefix. Either @ or :
        /// </summary>
        /// <value>The parameter prefix.</value>
        protected override string ParameterPrefix
        {
            // SQLite accepts "@" placeholders, and the parameter keys keep the prefix, for example
            // "@tableName".
            get { return "@"; }
        }

        /// <summary>
        /// Tableses the exists.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>True if the table exists</returns>
        protected override bool TableExists(string tableName)
        {
            object count;

            // The type and name are compared case-sensitively as written. Table names are not
            // upper-cased here, unlike in the Oracle provider.
            var sql = "SELECT COUNT(*) FROM SQLITE_MASTER WHERE TYPE='table' AND NAME=@tableName";
            var parms = new Dictionary<string, object> { { "@tableName", tableName } };
            count = ExecuteScalar(sql, parms);

            if (count != null)
            {
                // A null or DBNull result counts as not existing. The count is converted because
                // SQLite returns a 64-bit integer.
                return (count != DBNull.Value && Convert.ToInt64(count) > 0);
            }

            return false;
        }

        /// <summary>
        /// Gets the SQL server date
        /// </summary>
        /// <returns>Date time</returns>
        protected override DateTime GetDatabaseServerDate()
        {
            // CURRENT_TIMESTAMP in SQLite is UTC text in the form "YYYY-MM-DD HH:MM:SS". CDate
            // parses it, so the value carries no local offset.
            var sql = "SELECT CURRENT_TIMESTAMP";
            return CDate(ExecuteScalar(sql));
        }

        /// <summary>
        /// Sprocs the exists.
        /// </summary>
        /// <param name="storedProcedureName">Name of the stored procedure.</param>
        /// <returns>The SPROC</returns>
        protected override bool StoredProcedureExists(string storedProcedureName)
        {
            throw new NotImplementedException("Stored procs are not implemented in the SQLite cache provider");
        }

        #endregion


        #region Methods


        /// <summary>
        /// Executes/runs a SQL query that returns a single value. Not necessarily for SELECT queries only
        /// </summary>
        /// <param name="sql">The sql.</param>
        protected override object ExecuteScalar(string sql)
        {
            SQLiteCommand action;

            // Once BeginTransaction has run, every command must join _tran. SQLite rejects a
            // command on a connection with an open transaction unless the command is given that
            // transaction.
            if (_tran != null)
            {
                action = new SQLiteCommand(sql, _conn, _tran);
            }
            else
            {
                action = new SQLiteCommand(sql, _conn);
            }

            return action.ExecuteScalar();
        }

        /// <summary>
        /// Executes/runs a SQL query that returns a single value. Not necessarily for SELECT queries only
        /// </summary>
        /// <param name="sql">The sql.</param>
        /// <param name="parms">The parms.</param>
        protected override object ExecuteScalar(string sql, Dictionary<string, object> parms)
        {
            SQLiteCommand action;

            if (_tran != null)
            {
                action = new SQLiteCommand(sql, _conn, _tran);
            }
            else
            {
                action = new SQLiteCommand(sql, _conn);
            }

            foreach (var item in parms)
            {
                // Keys are passed as given, "@" included, and the SQL is not upper-cased in this
                // provider.
                action.Parameters.Add(new SQLiteParameter(item.Key, item.Value));
            }

            return action.ExecuteScalar();
        }

        /// <summary>
        /// Gets the records by sproc.
        /// </summary>
        /// <param name="storedProcedure">The SP.</param>
        protected override List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure)
        {
            throw new NotImplementedException("Stored procs are not implemented in the SQLite cache provider");
        }

        /// <summary>
        /// Gets the records by sproc.
        /// </summary>
        /// <param name="storedProcedure">The SP.</param>
        /// <param name="parms">The parms.</param>
        protected override List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure, Dictionary<string, object> parms)
        {
            throw new NotImplementedException("Stored procs are not implemented in the SQLite cache provider");
        }


        /// <summary>
        /// Executes/runs a SQL query. Not necessarily for SELECT queries only
        /// </summary>
        /// <param name="sql">The sql.</param>
        protected override int ExecuteNonQuery(string sql)
        {
            SQLiteCommand action;

            if (_tran != null)
            {
                action = new SQLiteCommand(sql, _conn, _tran);
            }
            else
            {
                action = new SQLiteCommand(sql, _conn);
            }

            return action.ExecuteNonQuery();
        }

        /// <summary>
        /// Executes/runs a SQL query. Not necessarily for SELECT queries only
        /// </summary>
        /// <param name="sql">The sql.</param>
        /// <param name="parms">The parms.</param>
        protected override int ExecuteNonQuery(string sql, Dictionary<string, object> parms)
        {
            SQLiteCommand action;

            // This follows the same transaction rule as ExecuteScalar: the command joins _tran
            // whenever it is set.
            if (_tran != null)
            {
                action = new SQLiteCommand(sql, _conn, _tran);
            }
            else
            {
                action = new SQLiteCommand(sql, _conn);
            }


            foreach (var item in parms)
            {
                action.Parameters.Add(new SQLiteParameter(item.Key, item.Value));
            }

            return action.ExecuteNonQuery();
        }

        /// <summary>
        /// Executes a non-query sproc.
        /// </summary>
        /// <param name="storedProcedure">The SP.</param>
        protected override int ExecuteNonQuerySproc(string storedProcedure)
        {
            throw new NotImplementedException("Stored procs are not implemented in the SQLite cache provider");
        }

        /// <summary>
        /// Executes the non query sproc.
        /// </summary>
        /// <param name="storedProcedure">The SP.</param>
        /// <param name="parms">The parms.</param>
        protected override int ExecuteNonQuerySproc(string storedProcedure, Dictionary<string, object> parms)
        {
            throw new NotImplementedException("Stored procs are not implemented in the SQLite cache provider");
        }

        /// <summary>
        /// Executes/runs a SPROC that returns a single value. Not necessarily for SELECT queries only
        /// </summary>
        /// <param name="storedProcedure">The SP.</param>
        protected override object ExecuteScalarSproc(string storedProcedure)
        {
            throw new NotImplementedException("Stored procs are not implemented in the SQLite cache provider");
        }

        /// <summary>
        /// Executes/runs a SPROC that returns a single value. Not necessarily for SELECT queries only
        /// </summary>
        /// <param name="storedProcedure">The SP.</param>
        /// <param name="parms">The parms.</param>
        protected override object ExecuteScalarSproc(string storedProcedure, Dictionary<string, object> parms)
        {
            throw new NotImplementedException("Stored procs are not implemented in the SQLite cache provider");
        }

        /// <summary>
        /// Begins the transaction
        /// </summary>
        protected override void BeginTransaction()
        {
            lock (_conn)
            {
                // The null check makes repeated calls reuse a single open transaction rather than
                // nest them. The lock on _conn keeps two threads from both seeing null.
                if (_tran == null)
                {
                    _tran = _conn.BeginTransaction();
                }
            }
        }

        /// <summary>
        /// Create the database table for storing cache information
        /// </summary>
        protected override void CreateCacheTable()
        {
            var sql = Resources.SQLITE_CREATE_TABLE_CACHE;
            sql = sql.Replace("{$table.cache}", CacheTableName);
            // The table is created before its index, because the index script refers to the table
            // and would fail first.
            ExecuteNonQuery(sql);

            // The index script uses the same {$table.cache} placeholder, so it must be filled with
            // the same table name.
            sql = Resources.SQLITE_CREATE_INDEX_CACHE.Replace("{$table.cache}", CacheTableName);
            ExecuteNonQuery(sql);

        }

        /// <summary>
        /// The next 5 methods are the sprocs which need to be created when using sprocs.
        /// They are not used for inline SQL.
        /// </summary>
        protected override void CreateSaveCacheObjectSproc()
        {
            throw new NotImplementedException("Stored procs are not implemented in the SQLite cache provider");
        }

        /// <summary>
        /// Creates the load cache object sproc.
        /// </summary>
        protected override void CreateLoadCacheObjectSproc()
        {
            throw new NotImplementedException("Stored procs are not implemented in the SQLite cache provider");
        }

        /// <summary>
        /// Creates the delete cache object sproc.
        /// </summary>
        protected override void CreateDeleteCacheObjectSproc()
        {
            throw new NotImplementedException("Stored procs are not implemented in the SQLite cache provider");
        }

        /// <summary>
        /// Creates the save list sproc.
        /// </summary>
        protected override void CreateSaveListSproc()
        {
            throw new NotImplementedException("Stored procs are not implemented in the SQLite cache provider");
        }

        /// <summary>
        /// Creates the load list sproc.
        /// </summary>
        protected override void CreateLoadListSproc()
        {
            throw new NotImplementedException("Stored procs are not implemented in the SQLite cache provider");
        }

        /// <summary>
        /// Create the database table for storing synch information
        /// </summary>
        protected override void CreateSyncTable()
        {
            var sql = Resources.SQLITE_CREATE_TABLE_SYNC;
            sql = sql.Replace("{$table.sync}", SyncTableName);
            // The sync table is created before its index, because the index depends on it.
            ExecuteNonQuery(sql);

            sql = Resources.SQLITE_CREATE_INDEX_SYNC.Replace("{$table.sync}", SyncTableName);
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Creates the is cache changed SPROC.
        /// </summary>
        protected override void CreateIsCacheChangedSproc()
        {
            throw new NotImplementedException("Stored procs are not implemented in the SQLite cache provider");
        }

        /// <summary>
        /// Creates the update sync sproc.
        /// </summary>
        protected override void CreateUpdateSyncSproc()
        {
            throw new NotImplementedException("Stored procs are not implemented in the SQLite cache provider");
        }

        #endregion

    }
}
