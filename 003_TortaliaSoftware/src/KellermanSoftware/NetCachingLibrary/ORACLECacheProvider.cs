namespace KellermanSoftware.NetCachingLibrary
{
    using System;
    using System.Collections.Generic;
    using Oracle.DataAccess.Client;
    using OracleCommand = Oracle.DataAccess.Client.OracleCommand;
    using OracleConnection = Oracle.DataAccess.Client.OracleConnection;
    using OracleDataReader = Oracle.DataAccess.Client.OracleDataReader;
    using OracleParameter = Oracle.DataAccess.Client.OracleParameter;

    /// <summary>
    /// Provides an Oracle cache mechanism
    /// </summary>
    public class OracleCacheProvider : DatabaseCacheProvider
    {
        #region Variables

        /// <summary>
        /// The _conn
        /// </summary>
        private OracleConnection _conn;

        /// <summary>
        /// The _tran
        /// </summary>
        private OracleTransaction _tran;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OracleCacheProvider" /> class.
        /// </summary>
        public OracleCacheProvider()
            : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OracleCacheProvider" /> class.
        /// </summary>
        /// <param name="userName">
        /// Name of the user.
        /// </param>
        /// <param name="licenseKey">
        /// The license key.
        /// </param>
        public OracleCacheProvider(string userName, string licenseKey)
            : base(userName, licenseKey)
        {
            // Saves and deletes are handed to a background worker rather than run on the caller's
            // thread, so the worker is named by ThreadName below.
            IsAsyncSaveAndDelete = true;

            // The limits are 10,000 items and 100 megabytes. The base class enforces them; this
            // constructor only sets the starting values.
            MaxCacheItems = 10 * 1000;
            MaxMegabytes = 100;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the name of the thread.
        /// </summary>
        public override string ThreadName
        {
            // The name only labels the worker thread, which helps tell the providers apart in a
            // debugger or a thread dump.
            get { return "ZZZ_Caching_Thread_ORACLE"; }
        }

        /// <summary>
        /// Properties the prefixed with "@" will have that removed since Oracle parameters cannot have an "@" prefix.
        /// </summary>
        protected override string ParameterPrefix
        {
            // The prefix is empty because Oracle binds names such as :TABLENAME and rejects an "@"
            // on the parameter name.
            get { return string.Empty; }
        }

        /// <summary>
        /// SPROCS are not supported in the Oracle provider at this time
        /// </summary>
        public override bool UseStoredProcedures
        {
            get
            {
                return base.UseStoredProcedures;
            }

            set
            {
                // Only true is rejected, so setting false is always allowed and is passed through
                // to the base class.
                if (value == true)
                {
                    throw new NotImplementedException("Stored procs are not implemented in the Oracle cache provider");
                }
                base.UseStoredProcedures = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sprocs the exists.
        /// </summary>
        /// <param name="storedProcedureName">
        /// Name of the stored procedure.
        /// </param>
        /// <returns>
        /// The sproc exists
        /// </returns>
        protected override bool StoredProcedureExists(string storedProcedureName)
        {
            throw new NotImplementedException("Stored procs are not implemented in the Oracle cache provider");
        }

        /// <summary>
        /// Gets the records by sproc.
        /// </summary>
        /// <param name="storedProcedure">
        /// The sproc.
        /// </param>
        /// <returns>
        /// The records by sproc
        /// </returns>
        protected override List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure)
        {
            throw new NotImplementedException("Stored procs are not implemented in the Oracle cache provider");
        }

        /// <summary>
        /// Gets the records by sproc.
        /// </summary>
        /// <param name="storedProcedure">
        /// The sproc.
        /// </param>
        /// <param name="parms">
        /// The parms.
        /// </param>
        /// <returns>
        /// The records by sproc
        /// </returns>
        protected override List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure, Dictionary<string, object> parms)
        {
            throw new NotImplementedException("Stored procs are not implemented in the Oracle cache provider");
        }

        /// <summary>
        /// Executes a non-query sproc
        /// </summary>
        /// <param name="storedProcedure">The sql.</param>
        /// <returns>
        /// Int
        /// </returns>
        protected override int ExecuteNonQuerySproc(string storedProcedure)
        {
            throw new NotImplementedException("Stored procs are not implemented in the Oracle cache provider");
        }

        /// <summary>
        /// Executes/runs a stored procedure that returns a dataset. Not necessarily for SELECT queries only.
        /// </summary>
        /// <param name="storedProcedure">The sql.</param>
        /// <param name="parms">The parms.</param>
        /// <returns>
        /// Int
        /// </returns>
        protected override int ExecuteNonQuerySproc(string storedProcedure, Dictionary<string, object> parms)
        {
            throw new NotImplementedException("Stored procs are not implemented in the Oracle cache provider");
        }

        /// <summary>
        /// Executes/runs a SPROC that returns a single value. Not necessarily for SELECT queries only
        /// </summary>
        /// <param name="sql">
        /// The sql.
        /// </param>
        /// <returns>
        /// Object
        /// </returns>
        protected override object ExecuteScalarSproc(string sql)
        {
            throw new NotImplementedException("Stored procs are not implemented in the Oracle cache provider");
        }

        /// <summary>
        /// Executes/runs a SPROC that returns a single value. Not necessarily for SELECT queries only
        /// </summary>
        /// <param name="sql">
        /// The sql.
        /// </param>
        /// <param name="parms">
        /// The parms.
        /// </param>
        /// <returns>
        /// Object
        /// </returns>
        protected override object ExecuteScalarSproc(string sql, Dictionary<string, object> parms)
        {
            throw new NotImplementedException("Stored procs are not implemented in the Oracle cache provider");
        }

        /// <summary>
        /// Executes/runs a SQL query that returns a single value. Not necessarily for SELECT queries only
        /// </summary>
        /// <param name="sql">
        /// The sql.
        /// </param>
        /// <returns>
        /// Object
        /// </returns>
        protected override object ExecuteScalar(string sql)
        {
            // The whole statement is upper-cased, string literals included. Any text compared
            // inside quotes must therefore already be upper case, or it will no longer match
            // stored values.
            sql = sql.ToUpper();
            var action = new OracleCommand(sql, _conn);

            return action.ExecuteScalar();
        }

        /// <summary>
        /// Executes/runs a SQL query that returns a single value. Not necessarily for SELECT queries only
        /// </summary>
        /// <param name="sql">
        /// The sql.
        /// </param>
        /// <param name="parms">
        /// The parms.
        /// </param>
        /// <returns>
        /// Object
        /// </returns>
        protected override object ExecuteScalar(string sql, Dictionary<string, object> parms)
        {
            // The SQL text and the parameter keys are both upper-cased, so a key such as
            // "tableName" still matches the :TABLENAME placeholder.
            sql = sql.ToUpper();
            var action = new OracleCommand(sql, _conn);
            // Parameters are added in the order the dictionary enumerates them. Oracle's command
            // binds by position unless BindByName is set, so the placeholder order in the SQL must
            // match the key order.
            foreach (var item in parms)
            {
                // Each value is passed as given. Oracle rejects a null value for a parameter, so
                // callers need DBNull.Value to store a null.
                action.Parameters.Add(new OracleParameter(item.Key.ToUpper(), item.Value));
            }

            return action.ExecuteScalar();
        }

        /// <summary>
        /// Executes/runs a SQL query. Not necessarily for SELECT queries only
        /// </summary>
        /// <param name="sql">
        /// The sql.
        /// </param>
        /// <param name="parms">
        /// The parms.
        /// </param>
        /// <returns>
        /// List of Dictionary of String, Object
        /// </returns>
        protected override List<Dictionary<string, object>> GetRecords(string sql, Dictionary<string, object> parms)
        {
            var table = new List<Dictionary<string, object>>();

            // Upper-casing is applied before the command is built, so the column names the reader
            // returns come back in upper case as Oracle stores unquoted identifiers.
            sql = sql.ToUpper();

            var action = new OracleCommand(sql, _conn);
            foreach (var item in parms)
            {
                // The keys are upper-cased to match the upper-cased placeholders; two keys that
                // differ only in case end up as duplicate names.
                action.Parameters.Add(new OracleParameter(item.Key.ToUpper(), item.Value));
            }

            // The reader is disposed here, but the command is not. The connection stays open for
            // the next call.
            using (OracleDataReader reader = action.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new Dictionary<string, object>();

                    // Each row becomes a dictionary keyed by column name. Two result columns with
                    // the same name make Add throw, so selects must alias duplicate names.
                    for (var field = 0; field < reader.FieldCount; field++)
                    {
                        // A database null is stored as DBNull.Value, not as null, so callers must
                        // test for DBNull.
                        row.Add(reader.GetName(field), reader[field]);
                    }

                    table.Add(row);
                }
            }

            return table;
        }

        /// <summary>
        /// Gets the records.
        /// </summary>
        /// <param name="sql">
        /// The sql.
        /// </param>
        /// <returns>
        /// List of Dictionary of String, Object
        /// </returns>
        protected override List<Dictionary<string, object>> GetRecords(string sql)
        {
            var table = new List<Dictionary<string, object>>();

            // This overload works like the parameterised one, including upper-casing every literal
            // in the statement.
            sql = sql.ToUpper();

            var action = new OracleCommand(sql, _conn);
            using (OracleDataReader reader = action.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new Dictionary<string, object>();

                    for (var field = 0; field < reader.FieldCount; field++)
                    {
                        row.Add(reader.GetName(field), reader[field]);
                    }

                    table.Add(row);
                }
            }

            return table;
        }

        /// <summary>
        /// Executes/runs a SQL query. Not necessarily for SELECT queries only
        /// </summary>
        /// <param name="sql">The sql.</param>
        /// <returns>
        /// The non query
        /// </returns>
        protected override int ExecuteNonQuery(string sql)
        {
            // After upper-casing, quoted identifiers and literals in DDL or DML also change case.
            sql = sql.ToUpper();

            var action = new OracleCommand(sql, _conn);

            return action.ExecuteNonQuery();
        }

        /// <summary>
        /// Executes/runs a SQL query. Not necessarily for SELECT queries only
        /// </summary>
        /// <param name="sql">
        /// The sql.
        /// </param>
        /// <param name="parms">
        /// The parms.
        /// </param>
        /// <returns>
        /// The non query
        /// </returns>
        protected override int ExecuteNonQuery(string sql, Dictionary<string, object> parms)
        {
            sql = sql.ToUpper();

            var action = new OracleCommand(sql, _conn);
            foreach (var item in parms)
            {
                action.Parameters.Add(new OracleParameter(item.Key.ToUpper(), item.Value));
            }

            return action.ExecuteNonQuery();
        }

        /// <summary>
        /// Begins the transaction/
        /// </summary>
        protected override void BeginTransaction()
        {
            // The lock is taken and released without doing anything, so no transaction is started
            // here. Statements run outside any transaction, whatever the caller asked for.
            lock (_conn)
            {
            }
        }

        /// <summary>
        /// Gets the SQL server date
        /// </summary>
        /// <returns>
        /// Date time
        /// </returns>
        protected override DateTime GetDatabaseServerDate()
        {
            // DUAL is Oracle's one-row table. Selecting SYSDATE from it returns the server clock,
            // not the client's.
            var sql = "SELECT SYSDATE FROM DUAL";
            // CDate converts the returned scalar, and the query always yields exactly one row.
            return CDate(ExecuteScalar(sql));
        }

        /// <summary>
        /// Tableses the exists.
        /// </summary>
        /// <param name="tableName">
        /// Name of the table.
        /// </param>
        /// <returns>
        /// The tables exists
        /// </returns>
        protected override bool TableExists(string tableName)
        {
            object count;
            // USER_TABLES lists only tables owned by the connected schema. A table with the same
            // name in another schema returns a count of 0.
            var sql = "SELECT COUNT(*) FROM USER_TABLES WHERE TABLE_NAME=:TABLENAME";
            // The name is upper-cased because Oracle stores unquoted identifiers in upper case. A
            // table created with a quoted mixed-case name would not be found.
            var parms = new Dictionary<string, object> { { "TABLENAME", tableName.ToUpper() } };
            count = ExecuteScalar(sql, parms);

            // A null or DBNull result is treated as "does not exist" rather than throwing.
            if (count != null)
            {
                // COUNT(*) comes back as a provider numeric type, so Convert.ToInt64 is used
                // instead of a direct cast.
                return (count != DBNull.Value && Convert.ToInt64(count) > 0);
            }
            return false;
        }

        #region Create SQL

        /// <summary>
        /// Creates the cache table.
        /// </summary>
        protected override void CreateCacheTable()
        {
            // The resource script holds a {$table.cache} placeholder, which is replaced by plain
            // text substitution, so the table name is not escaped or quoted.
            var sql = Resources.ORACLE_CREATE_TABLE_CACHE;
            sql = sql.Replace("{$table.cache}", CacheTableName);
            // This script goes through ExecuteNonQuery, which upper-cases it first.
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Creates the sync table.
        /// </summary>
        protected override void CreateSyncTable()
        {
            var sql = Resources.ORACLE_CREATE_TABLE_SYNC;
            // The sync table name is substituted the same way as the cache table name, by plain
            // text replacement.
            sql = sql.Replace("{$table.sync}", SyncTableName);
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Creates the objects when using SPROCs
        /// </summary>
        protected override void CreateSaveCacheObjectSproc()
        {
            throw new NotImplementedException("Stored procs are not implemented in the Oracle cache provider");
        }

        /// <summary>
        /// Creates the objects when using SPROCs
        /// </summary>
        protected override void CreateLoadCacheObjectSproc()
        {
            throw new NotImplementedException("Stored procs are not implemented in the Oracle cache provider");
        }

        /// <summary>
        /// Creates the objects when using SPROCs
        /// </summary>
        protected override void CreateDeleteCacheObjectSproc()
        {
            throw new NotImplementedException("Stored procs are not implemented in the Oracle cache provider");
        }

        /// <summary>
        /// Creates the objects when using SPROCs
        /// </summary>
        protected override void CreateSaveListSproc()
        {
            throw new NotImplementedException("Stored procs are not implemented in the Oracle cache provider");
        }

        /// <summary>
        /// Creates the objects when using SPROCs
        /// </summary>
        protected override void CreateLoadListSproc()
        {
            throw new NotImplementedException("Stored procs are not implemented in the Oracle cache provider");
        }

        /// <summary>
        /// Creates the objects when using SPROCs
        /// </summary>
        protected override void CreateIsCacheChangedSproc()
        {
            throw new NotImplementedException("Stored procs are not implemented in the Oracle cache provider");
        }

        /// <summary>
        /// Saves the cache object by SPROC
        /// </summary>
        /// <param name="cacheGuid">The cache GUID.</param>
        /// <param name="info">The info.</param>
        /// <param name="cacheObject">The cache object.</param>
        /// <returns>
        /// Long
        /// </returns>
        protected override long SaveCacheObjectBySproc<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            throw new NotImplementedException("Stored procs are not implemented in the Oracle cache provider");
        }

        /// <summary>
        /// Creates the objects when using SPROCs
        /// </summary>
        protected override void CreateUpdateSyncSproc()
        {
            throw new NotImplementedException("Stored procs are not implemented in the Oracle cache provider");
        }

        #endregion

        #endregion
    }
}
