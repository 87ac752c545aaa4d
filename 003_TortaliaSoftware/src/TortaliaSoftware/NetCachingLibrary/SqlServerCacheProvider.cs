/*
 * Runs the cache provider's database work against SQL Server through one lazily created
 * SqlConnection and an optional SqlTransaction, both held in fields. Every query and
 * stored-procedure helper builds a fresh SqlCommand on that connection and enlists it in the open
 * transaction when there is one. It copies the dictionary entries in as parameters and returns an
 * affected-row count, a scalar, or rows as column-name dictionaries. Schema methods fill name
 * placeholders in SQL templates and run them through the same helpers. OpenConnection must run
 * before any command or transaction call, because the connection field stays null until then and
 * is also the lock object.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

#endregion

namespace TortaliaSoftware.NetCachingLibrary
{
    public class SqlServerCacheProvider : DatabaseCacheProvider
    {
        #region Variables

        /// <summary>
        /// Created on the first OpenConnection call and then reused across close and reopen. It
        /// also serves as the lock for transaction changes and for opening or closing, so those
        /// calls need it to be non-null.
        /// </summary>
        private SqlConnection _conn;
        /// <summary>
        /// Non-null only between BeginTransaction and CommitTransaction or RollbackTransaction.
        /// While it is set, every helper passes it to its command so the statement joins that
        /// transaction.
        /// </summary>
        private SqlTransaction _tran;

        #endregion

        #region Constructor

        /// <summary>
        /// Chains to the main constructor with an empty user name and license key.
        /// </summary>
        public SqlServerCacheProvider() : this(string.Empty, string.Empty)
        {
        }

        public SqlServerCacheProvider(string userName, string licenseKey) : base(userName, licenseKey)
        {
            // Defaults set here: asynchronous save and delete on, at most 10000 items and 100
            // megabytes.
            IsAsyncSaveAndDelete = true;
            MaxCacheItems = 10000;
            MaxMegabytes = 100;
        }

        #endregion

        #region Methods

        public override string ThreadName
        {
            get { return "SQL Cache"; }
        }

        protected override string ParameterPrefix
        {
            get { return "@"; }
        }

        /// <summary>
        /// Both overloads return the count ExecuteNonQuery reports; a procedure that sets NOCOUNT
        /// ON yields -1 rather than a row count.
        /// </summary>
        protected override int ExecuteNonQuerySproc(string storedProcedure)
        {
            SqlCommand cmd = _tran != null
                                 ? new SqlCommand(storedProcedure, _conn, _tran)
                                 : new SqlCommand(storedProcedure, _conn);

            cmd.CommandType = CommandType.StoredProcedure;
            return cmd.ExecuteNonQuery();
        }

        protected override int ExecuteNonQuerySproc(string storedProcedure, Dictionary<string, object> parms)
        {
            SqlCommand cmd = _tran != null
                                 ? new SqlCommand(storedProcedure, _conn, _tran)
                                 : new SqlCommand(storedProcedure, _conn);

            cmd.CommandType = CommandType.StoredProcedure;

            foreach (KeyValuePair<string, object> item in parms)
            {
                // SqlParameter infers the SQL type from the value's runtime type; an entry whose
                // value is DBNull.Value is sent as SQL NULL.
                cmd.Parameters.Add(new SqlParameter(item.Key, item.Value));
            }

            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// ExecuteScalar yields the first column of the first row, null when no row comes back, and
        /// DBNull.Value when that cell is NULL.
        /// </summary>
        protected override object ExecuteScalarSproc(string storedProcedure)
        {
            SqlCommand cmd = _tran != null
                                 ? new SqlCommand(storedProcedure, _conn, _tran)
                                 : new SqlCommand(storedProcedure, _conn);

            cmd.CommandType = CommandType.StoredProcedure;
            return cmd.ExecuteScalar();
        }

        protected override object ExecuteScalarSproc(string storedProcedure, Dictionary<string, object> parms)
        {
            SqlCommand cmd = _tran != null
                                 ? new SqlCommand(storedProcedure, _conn, _tran)
                                 : new SqlCommand(storedProcedure, _conn);

            cmd.CommandType = CommandType.StoredProcedure;
            foreach (KeyValuePair<string, object> item in parms)
            {
                cmd.Parameters.Add(new SqlParameter(item.Key, item.Value));
            }

            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// Runs ad hoc text as CommandType.Text, the SqlCommand default, unlike the Sproc variants
        /// that set StoredProcedure.
        /// </summary>
        protected override object ExecuteScalar(string sql)
        {
            SqlCommand cmd = _tran != null
                                 ? new SqlCommand(sql, _conn, _tran)
                                 : new SqlCommand(sql, _conn);

            return cmd.ExecuteScalar();
        }

        protected override object ExecuteScalar(string sql, Dictionary<string, object> parms)
        {
            SqlCommand cmd = _tran != null
                                 ? new SqlCommand(sql, _conn, _tran)
                                 : new SqlCommand(sql, _conn);

            foreach (KeyValuePair<string, object> item in parms)
            {
                cmd.Parameters.Add(new SqlParameter(item.Key, item.Value));
            }

            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// Reads only the first result set into a list of rows, and an empty result gives an empty
        /// list. Each row adds columns by name with Dictionary.Add, so a result with two columns of
        /// the same name throws ArgumentException. The reader is disposed before returning, which
        /// frees the connection for the next command.
        /// </summary>
        protected override List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure)
        {
            List<Dictionary<string, object>> results = new List<Dictionary<string, object>>();

            SqlCommand cmd = _tran != null
                                 ? new SqlCommand(storedProcedure, _conn, _tran)
                                 : new SqlCommand(storedProcedure, _conn);

            cmd.CommandType = CommandType.StoredProcedure;

            using (var reader = cmd.ExecuteReader())
            {
                while (reader != null && reader.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row.Add(reader.GetName(i), reader[i]);
                    }

                    results.Add(row);
                }
            }

            return results;
        }

        protected override List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure, Dictionary<string, object> parms)
        {
            List<Dictionary<string, object>> results = new List<Dictionary<string, object>>();

            SqlCommand cmd = _tran != null
                                 ? new SqlCommand(storedProcedure, _conn, _tran)
                                 : new SqlCommand(storedProcedure, _conn);

            cmd.CommandType = CommandType.StoredProcedure;

            foreach (KeyValuePair<string, object> item in parms)
            {
                cmd.Parameters.Add(new SqlParameter(item.Key, item.Value));
            }

            using (var reader = cmd.ExecuteReader())
            {
                while (reader != null && reader.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row.Add(reader.GetName(i), reader[i]);
                    }

                    results.Add(row);
                }
            }

            return results;
        }

        /// <summary>
        /// Same row shape and duplicate-column rule as GetRecordsBySproc, here for text commands
        /// with parameters.
        /// </summary>
        protected override List<Dictionary<string, object>> GetRecords(string sql, Dictionary<string, object> parms)
        {
            List<Dictionary<string, object>> results = new List<Dictionary<string, object>>();

            SqlCommand cmd = _tran != null
                                 ? new SqlCommand(sql, _conn, _tran)
                                 : new SqlCommand(sql, _conn);

            foreach (KeyValuePair<string, object> item in parms)
            {
                cmd.Parameters.Add(new SqlParameter(item.Key, item.Value));
            }

            using (var reader = cmd.ExecuteReader())
            {
                while (reader != null && reader.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row.Add(reader.GetName(i), reader[i]);
                    }

                    results.Add(row);
                }
            }

            return results;
        }

        protected override List<Dictionary<string, object>> GetRecords(string sql)
        {
            List<Dictionary<string, object>> results = new List<Dictionary<string, object>>();

            SqlCommand cmd = _tran != null
                                 ? new SqlCommand(sql, _conn, _tran)
                                 : new SqlCommand(sql, _conn);

            using (var reader = cmd.ExecuteReader())
            {
                while (reader != null && reader.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row.Add(reader.GetName(i), reader[i]);
                    }

                    results.Add(row);
                }
            }

            return results;
        }

        protected override int ExecuteNonQuery(string sql)
        {
            SqlCommand cmd = _tran != null
                                 ? new SqlCommand(sql, _conn, _tran)
                                 : new SqlCommand(sql, _conn);

            return cmd.ExecuteNonQuery();
        }

        protected override int ExecuteNonQuery(string sql, Dictionary<string, object> parms)
        {
            SqlCommand cmd = _tran != null
                                 ? new SqlCommand(sql, _conn, _tran)
                                 : new SqlCommand(sql, _conn);

            foreach (KeyValuePair<string, object> item in parms)
            {
                cmd.Parameters.Add(new SqlParameter(item.Key, item.Value));
            }

            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Only starts a transaction when none is active, so a second call before commit reuses the
        /// first, and one commit or rollback then ends both. Locking on the connection throws if
        /// OpenConnection has not yet run.
        /// </summary>
        protected override void BeginTransaction()
        {
            lock (_conn)
            {
                if (_tran == null)
                {
                    _tran = _conn.BeginTransaction();
                }
            }
        }

        /// <summary>
        /// Clears the field after committing so later commands run outside any transaction; with no
        /// active transaction it does nothing.
        /// </summary>
        protected override void CommitTransaction()
        {
            lock (_conn)
            {
                if (_tran != null)
                {
                    _tran.Commit();
                    _tran = null;
                }
            }
        }

        /// <summary>
        /// Undoes every statement run since BeginTransaction and clears the field; it does nothing
        /// when no transaction is active.
        /// </summary>
        protected override void RollbackTransaction()
        {
            lock (_conn)
            {
                if (_tran != null)
                {
                    _tran.Rollback();
                    _tran = null;
                }
            }
        }

        /// <summary>
        /// Checks for null before locking because lock on a null reference throws. Only an Open
        /// connection is closed, and the object is kept so OpenConnection can reopen it.
        /// </summary>
        protected override void CloseConnection()
        {
            if (_conn != null)
            {
                lock (_conn)
                {
                    if (_conn.State == ConnectionState.Open)
                    {
                        _conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// ConnectionString is read only when the connection is first created, so changing it later
        /// does not affect this instance's existing connection.
        /// </summary>
        protected override void OpenConnection()
        {
            if (_conn == null)
            {
                _conn = new SqlConnection(ConnectionString);

                lock (_conn)
                {
                    _conn.Open();
                }
            }
            else
            {
                lock (_conn)
                {
                    // Reopens only from Closed; a connection in Broken or any other state is left
                    // as it is.
                    if (_conn.State == ConnectionState.Closed)
                    {
                        _conn.Open();
                    }
                }
            }
        }

        protected override bool TableExists(string tableName)
        {
           
            object result = null;

            // OBJECT_ID with type U returns the id of a user table or NULL, which arrives here as
            // DBNull.Value. For example, an existing table gives its integer id and true. A
            // missing name, or a null name sent as an empty string, gives false.
            const string sql = "SELECT OBJECT_ID(@ObjectName, 'U')";
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@ObjectName", tableName ?? string.Empty);
            result = ExecuteScalar(sql, parms);

            return result != null ? result != DBNull.Value : false;
        }
        

        protected override bool StoredProcedureExists(string storedProcedureName)
        {
            object result = null;

            // Same check as TableExists, but with type P, which matches stored procedures.
            const string sql = "SELECT OBJECT_ID(@ObjectName, 'P')";
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@ObjectName", storedProcedureName ?? string.Empty);
            result = ExecuteScalar(sql, parms);

            return result != null ? result != DBNull.Value : false;
        }

        protected override DateTime GetDatabaseServerDate()
        {
            // Reads the clock of the database server instead of the local machine, then converts
            // the result with CDate.
            const string Sql = "SELECT CURRENT_TIMESTAMP";


            return CDate(ExecuteScalar(Sql));
        }

        protected override void CreateCacheTable()
        {
            // The template names the table through %CacheTableName%, and String.Replace swaps
            // every occurrence. Names go in as text because SQL Server does not accept parameters
            // for object names in DDL.
            string sql = SqlResources.CreateCacheTable;

            sql = sql.Replace("%CacheTableName%", CacheTableName);

            // Runs through ExecuteNonQuery, so it joins the current transaction when one is open.
            ExecuteNonQuery(sql);
        }

        protected override void CreateSaveCacheObjectSproc()
        {
            string sql = SqlResources.CreateSaveCacheObjectSproc;

            // Each procedure template carries two placeholders, its own procedure name and the
            // table it works on, and both are replaced before execution.
            sql = sql.Replace("%SprocNameSaveCacheObject%", SprocNameSaveCacheObject);
            sql = sql.Replace("%CacheTableName%", CacheTableName);

            ExecuteNonQuery(sql);
        }

        protected override void CreateLoadCacheObjectSproc()
        {
            string sql = SqlResources.CreateLoadCacheObjectSproc;

            sql = sql.Replace("%SprocNameLoadCacheObject%", SprocNameLoadCacheObject);
            sql = sql.Replace("%CacheTableName%", CacheTableName);

            ExecuteNonQuery(sql);
        }

        protected override void CreateDeleteCacheObjectSproc()
        {
            string sql = SqlResources.CreateDeleteCacheObjectSproc;

            sql = sql.Replace("%SprocNameDeleteCacheObject%", SprocNameDeleteCacheObject);
            sql = sql.Replace("%CacheTableName%", CacheTableName);

            ExecuteNonQuery(sql);
        }

        protected override void CreateSaveListSproc()
        {
            string sql = SqlResources.CreateSaveListSproc;

            // The list procedure template is filled the same way as the single-object ones.
            sql = sql.Replace("%SprocNameSaveList%", SprocNameSaveList);
            sql = sql.Replace("%CacheTableName%", CacheTableName);

            ExecuteNonQuery(sql);
        }

        protected override void CreateLoadListSproc()
        {
            string sql = SqlResources.CreateLoadListSproc;

            sql = sql.Replace("%SprocNameLoadList%", SprocNameLoadList);
            sql = sql.Replace("%CacheTableName%", CacheTableName);

            ExecuteNonQuery(sql);
        }

        protected override void CreateSyncTable()
        {
            // The sync table has its own name, separate from the cache table, supplied through
            // %SyncTableName%.
            string sql = SqlResources.CreateSyncTable;

            sql = sql.Replace("%SyncTableName%", SyncTableName);

            ExecuteNonQuery(sql);
        }

        protected override void CreateIsCacheChangedSproc()
        {
            // This procedure and the update procedure below work on the sync table rather than the
            // cache table.
            string sql = SqlResources.CreateIsCacheChangedSproc;

            sql = sql.Replace("%SprocNameIsCacheChanged%", SprocNameIsCacheChanged);
            sql = sql.Replace("%SyncTableName%", SyncTableName);


            ExecuteNonQuery(sql);
        }

        protected override void CreateUpdateSyncSproc()
        {
            string sql = SqlResources.CreateUpdateSyncSproc;

            sql = sql.Replace("%SprocNameUpdateSync%", SprocNameUpdateSync);
            sql = sql.Replace("%SyncTableName%", SyncTableName);

            ExecuteNonQuery(sql);
        }

        #endregion
    }
}
