/*
 * Stores cache data in a SQLite database by supplying the SQLite-specific connection, transaction,
 * query and table-creation steps that the DatabaseCacheProvider base class overrides call for. One
 * connection and at most one transaction are kept in private properties. Every execute and query
 * method builds a command on that shared connection and enlists it in the open transaction if
 * there is one, so OpenConnection must run before any of them. BeginTransaction starts the
 * transaction, and CommitTransaction or RollbackTransaction ends it and clears it. Every
 * stored-procedure member throws, and the UseStoredProcedures setter rejects true, so only the
 * plain SQL members do real work.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace KellermanSoftware.Caching.CacheProviders
{
    public partial class SqLiteCacheProvider : DatabaseCacheProvider
    {
        /// <summary>
        /// Passes empty user name and license key to the main constructor, so the default size
        /// limits set there apply here too.
        /// </summary>
        public SqLiteCacheProvider()
            : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Shared by every command method. It is created on the first OpenConnection call and then
        /// reused, including after CloseConnection.
        /// </summary>
        private SQLiteConnection SqliteConnection { get; set; }

        /// <summary>
        /// Null means commands run outside a transaction. BeginTransaction sets it, and
        /// CommitTransaction or RollbackTransaction sets it back to null.
        /// </summary>
        private SQLiteTransaction SqliteTransaction { get; set; }

        #region Constructor

        /// <summary>
        /// The limits are set after the base constructor runs: 10000 items and 100 megabytes. A
        /// caller can change them after construction.
        /// </summary>
        public SqLiteCacheProvider(string userName, string licenseKey)
            : base(userName, licenseKey)
        {
            // Defaults
            MaxCacheItems = 10000;
            MaxMegabytes = 100;
        }

        #endregion
        #region Overrides

        /// <summary>
        /// Not applicable to this data provider
        /// </summary>
        public override bool UseStoredProcedures
        {
            get
            {
                return base.UseStoredProcedures;
            }
            // Only false can be stored through this setter. True throws before the base value
            // changes.
            set
            {
                if (value)
                    throw new Exception("Stored procedures not supported in SQLite");

                base.UseStoredProcedures = false;
            }
        }

        /// <summary>
        /// The parameter prefix in SQLite is @
        /// </summary>
        protected override string ParameterPrefix
        {
            // Matches the parameter names used in the SQL here, such as "@TableName" in
            // TableExists.
            get
            {
                // SQLite uses the @ sign for prefix
                return "@";
            }
        }

        /// <summary>
        /// Close the database connection in SQLite
        /// </summary>
        protected override void CloseConnection()
        {
            // Closes only an open connection, so calling this before any open, or twice, does
            // nothing. The object is kept so OpenConnection can reopen it.
            if (SqliteConnection != null && SqliteConnection.State == ConnectionState.Open)
                SqliteConnection.Close();
        }

        /// <summary>
        /// Open SQLite connection
        /// </summary>
        protected override void OpenConnection()
        {
            // The connection string is read only when the object is first created. A later change
            // to ConnectionString has no effect on the reused connection.
            if (SqliteConnection == null)
                SqliteConnection = new SQLiteConnection(ConnectionString);

            // Opens only from the Closed state, so repeated calls on an open connection do
            // nothing.
            if (SqliteConnection.State == ConnectionState.Closed)
                SqliteConnection.Open();
        }

        /// <summary>
        /// Determine if a table exists in SQLite
        /// </summary>
        protected override bool TableExists(string tableName)
        {
            // Counts sqlite_master rows of type table with the given name, passed as a parameter.
            // An existing table gives 1 and returns true; a missing one gives 0 and returns false.
            string sql = "Select COUNT(*) from SQLITE_MASTER where TYPE = 'table' and NAME = @TableName";
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@TableName", tableName);
            object result = ExecuteScalar(sql, parms);

            // A null or DBNull scalar is treated as the table not existing.
            if (result == null || result == DBNull.Value)
                return false;

            int r;
            return !int.TryParse(result.ToString(), out r) || r > 0;
        }
        
        /// <summary>
        /// Get the local system date
        /// </summary>
        protected override DateTime GetDatabaseServerDate()
        {
            // In SQLite, CURRENT_TIMESTAMP is the current UTC time as text, which Util.CDate turns
            // into a DateTime.
            const string sql = "SELECT CURRENT_TIMESTAMP";

            return Util.CDate(ExecuteScalar(sql));
        }

        /// <summary>
        /// Throws, like every other stored-procedure member of this class.
        /// </summary>
        protected override bool StoredProcedureExists(string storedProcedureName)
        {
            throw new NotImplementedException("SQLite has no stored procedures");
        }

        /// <summary>
        /// Execute a scalar
        /// </summary>
        protected override object ExecuteScalar(string sql)
        {
            // Here and in the other command methods, the command joins the open transaction if
            // there is one. With no transaction, each statement is committed on its own.
            SQLiteCommand e;

            if (SqliteTransaction == null)
                e = new SQLiteCommand(sql, SqliteConnection);
            else
                e = new SQLiteCommand(sql, SqliteConnection, SqliteTransaction);

            return e.ExecuteScalar();
        }

        /// <summary>
        /// Execute a scalar with parms
        /// </summary>
        protected override object ExecuteScalar(string sql, Dictionary<string, object> parms)
        {
            SQLiteCommand e;

            if (SqliteTransaction == null)
                e = new SQLiteCommand(sql, SqliteConnection);
            else
                e = new SQLiteCommand(sql, SqliteConnection, SqliteTransaction);

            // Each key is used as a parameter name and must match the SQL, prefix included. A null
            // dictionary makes the foreach throw.
            foreach (KeyValuePair<string, object> kvp in parms)
                e.Parameters.Add(new SQLiteParameter(kvp.Key, kvp.Value));

            // Returns the first column of the first row, or null when the query yields no rows.
            return e.ExecuteScalar();
        }

        /// <summary>
        /// Execute a stored procedure with no parameters
        /// </summary>
        protected override object ExecuteScalarSproc(string storedProcedure)
        {
            throw new NotImplementedException("Stored procedures not applicable to SQLite");
        }

        protected override object ExecuteScalarSproc(string storedProcedure, Dictionary<string, object> parms)
        {
            throw new NotImplementedException("Stored procedures not applicable to SQLite");
        }

        protected override int ExecuteNonQuerySproc(string storedProcedure)
        {
            throw new NotImplementedException("Stored procedures not applicable to SQLite");
        }

        protected override int ExecuteNonQuerySproc(string storedProcedure, Dictionary<string, object> parms)
        {
            throw new NotImplementedException("Stored procedures not applicable to SQLite");
        }

        /// <summary>
        /// Get records by stored procedure
        /// </summary>
        protected override List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure)
        {
            throw new NotImplementedException("Stored procedures not applicable to SQLite");
        }

        /// <summary>
        /// Get records to stored procedure with parms
        /// </summary>
        protected override List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure, Dictionary<string, object> parms)
        {
            throw new NotImplementedException("Stored procedures not applicable to SQLite");
        }

        /// <summary>
        /// Execute a SQL statement with parms
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parms"></param>
        /// <returns>The records returned</returns>
        protected override List<Dictionary<string, object>> GetRecords(string sql, Dictionary<string, object> parms)
        {
            // Each row becomes a dictionary from column name to value, and the rows keep the
            // reader's order.
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            
            SQLiteCommand e;

            if (SqliteTransaction == null)
                e = new SQLiteCommand(sql, SqliteConnection);
            else
                e = new SQLiteCommand(sql, SqliteConnection, SqliteTransaction);

            foreach (KeyValuePair<string, object> kvp in parms)
                e.Parameters.Add(new SQLiteParameter(kvp.Key, kvp.Value));

            // The reader is disposed when the block ends. The values are already copied into
            // dictionaries by then, so the returned list stays usable.
            using (SQLiteDataReader reader = e.ExecuteReader())
            {

                while (reader.Read())
                {
                    Dictionary<string, object> record = new Dictionary<string, object>();

                    for (int n = 0; n < reader.FieldCount; n++)
                    {
                        // Adding a second column with the same name throws. For example, a query
                        // returning two columns both named CacheKey fails on the second one.
                        record.Add(reader.GetName(n), reader[n]);
                    }

                    list.Add(record);
                }

            }

            // No matching rows gives an empty list, not null.
            return list;
        }

        /// <summary>
        /// Execute a SQL statement
        /// </summary>
        protected override List<Dictionary<string, object>> GetRecords(string sql)
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();

            SQLiteCommand e;

            if (SqliteTransaction == null)
                e = new SQLiteCommand(sql, SqliteConnection);
            else
                e = new SQLiteCommand(sql, SqliteConnection, SqliteTransaction);

            // Same reading loop as the parameterized overload, minus the parameters.
            using (SQLiteDataReader reader = e.ExecuteReader())
            {
                
                while (reader.Read())
                {
                    Dictionary<string, object> record = new Dictionary<string, object>();

                    for (int n = 0; n < reader.FieldCount; n++)
                    {
                        record.Add(reader.GetName(n), reader[n]);
                    }

                    list.Add(record);
                }

            }

            return list;
        }

        /// <summary>
        /// Execute a SQL statement that does not return results
        /// </summary>
        /// <param name="sql"></param>
        /// <returns>The number of records affected if known</returns>
        protected override int ExecuteNonQuery(string sql)
        {
            SQLiteCommand e;

            if (SqliteTransaction == null)
                e = new SQLiteCommand(sql, SqliteConnection);
            else
                e = new SQLiteCommand(sql, SqliteConnection, SqliteTransaction);

            // Returns the number of rows changed by the statement.
            return e.ExecuteNonQuery();
        }

        /// <summary>
        /// Execute a SQL statement that does not return results with parameters
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parms"></param>
        /// <returns>The number of records affected if known</returns>
        protected override int ExecuteNonQuery(string sql, Dictionary<string, object> parms)
        {
            SQLiteCommand e;

            if (SqliteTransaction == null)
                e = new SQLiteCommand(sql, SqliteConnection);
            else
                e = new SQLiteCommand(sql, SqliteConnection, SqliteTransaction);

            // Same parameter rules as in the parameterized ExecuteScalar: names need the prefix,
            // and a null dictionary throws.
            foreach (KeyValuePair<string, object> kvp in parms)
                e.Parameters.Add(new SQLiteParameter(kvp.Key, kvp.Value));

            return e.ExecuteNonQuery();
        }
        /// <summary>
        /// Starts a transaction only when none is open. A second call joins the existing one, so
        /// the first commit or rollback ends the work of both callers. The connection must already
        /// be open.
        /// </summary>
        protected override void BeginTransaction()
        {
            if (SqliteTransaction == null)
                SqliteTransaction = SqliteConnection.BeginTransaction() as SQLiteTransaction;
        }

        /// <summary>
        /// Commits, then clears the field so the next BeginTransaction starts fresh. Does nothing
        /// when no transaction is open.
        /// </summary>
        protected override void CommitTransaction()
        {
            if (SqliteTransaction != null)
            {
                SqliteTransaction.Commit();
                SqliteTransaction = null;
            }
        }

        /// <summary>
        /// Rolls back, then clears the field. Does nothing when no transaction is open.
        /// </summary>
        protected override void RollbackTransaction()
        {
            if (SqliteTransaction != null)
            {
                SqliteTransaction.Rollback();
                SqliteTransaction = null;
            }
        }

        protected override void CreateCacheTable()
        {
            // CacheTableName is joined straight into the DDL, so it must be a valid SQLite
            // identifier. CacheKey is the primary key, so each key appears only once.
            string sql = "create table " + CacheTableName + @" 
(
   CacheKey           nvarchar(450)                  not null primary key,
   CacheValue         blob,
   CacheType          nvarchar(255)                  not null,
   ExpirationType     int                  		 not null,
   TimeOut            datetime             		 null,
   Method             nvarchar(1000)       		 null,
   ChecksumKey        nvarchar(450)        		 null,
   Interval           numeric(6,2)         		 null,
   MaxCacheSize       int                  		 null,
   MaxItemsInCache    int                  		 null, 
   FileName           nvarchar(200)        		 null, 
   FilePath           nvarchar(400)  				 null
);";

            // Runs within the current transaction if one is open.
            ExecuteNonQuery(sql);

            // Index names are built from the table name. A table named Cache gets the index
            // Cache_TimeOut, on the TimeOut column.
            sql = "create index " + CacheTableName + "_TimeOut ON " + CacheTableName + "(TimeOut);";
    
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// SQLite has no stored procedures, so this and the other Create...Sproc members throw.
        /// </summary>
        protected override void CreateSaveCacheObjectSproc()
        {
            throw new NotImplementedException("Stored procedures not applicable to SQLite");
        }

        protected override void CreateLoadCacheObjectSproc()
        {
            throw new NotImplementedException("Stored procedures not applicable to SQLite");
        }

        protected override void CreateDeleteCacheObjectSproc()
        {
            throw new NotImplementedException("Stored procedures not applicable to SQLite");
        }

        protected override void CreateSaveListSproc()
        {
            throw new NotImplementedException("Stored procedures not applicable to SQLite");
        }

        /// <summary>
        /// Create the sync table
        /// </summary>
        protected override void CreateSyncTable()
        {
            // Use collate nocase here so it is not case sensitive
            string sql = "create table " + SyncTableName + @" 
(
   Synctype          nvarchar(255)  collate nocase       		not null primary key,
   UpdatedDate       datetime
);";
            // Synctype uses collate nocase, so "Orders" and "orders" count as the same primary
            // key, and inserting both fails.
            ExecuteNonQuery(sql); 

            // Indexes UpdatedDate, named after the sync table in the same way as the cache table's
            // TimeOut index.
            sql = "create index " + SyncTableName + "_UpdatedDate ON " + SyncTableName + "(UpdatedDate);";

            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Throws like the other stored-procedure creators.
        /// </summary>
        protected override void CreateIsCacheChangedSproc()
        {
            throw new NotImplementedException("Stored procedures not applicable to SQLite");
        }

        protected override void CreateLoadListSproc()
        {
            throw new NotImplementedException("Stored procedures not applicable to SQLite");
        }

        protected override void CreateUpdateSyncSproc()
        {
            throw new NotImplementedException("Stored procedures not applicable to SQLite");
        }

        #endregion
    }
}
