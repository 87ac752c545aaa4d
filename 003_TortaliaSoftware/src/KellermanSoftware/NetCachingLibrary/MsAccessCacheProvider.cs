/*
 * Backs the database cache with a Microsoft Access database through OleDb, using one shared
 * connection and at most one open transaction, both held in fields. Every command helper attaches
 * the current transaction when one exists, so statements run between BeginTransaction and
 * CommitTransaction or RollbackTransaction join it. OpenConnection must run before any command,
 * schema check or transaction call, because they all use _conn, and locking on a null _conn
 * throws. Every stored-procedure member throws NotImplementedException and UseStoredProcedures
 * cannot be set to true, so the base class has to take its SQL paths. Those paths build statements
 * by replacing brace tokens in the base class's SQL templates.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Threading;

namespace KellermanSoftware.NetCachingLibrary
{
    /// <summary>
    /// Microsoft Access Cache Provider
    ///  Performs saving and loading using an Access MDB file or a connection string to a remote server
    /// </summary>
    public class MsAccessCacheProvider : DatabaseCacheProvider
    {
        #region Variables

        /// <summary>
        /// Created once by OpenConnection and reused afterwards. It is also the lock object for
        /// opening, closing and transaction changes.
        /// </summary>
        private OleDbConnection _conn;
        /// <summary>
        /// Null when no transaction is open. BeginTransaction sets it, and commit or rollback
        /// clears it.
        /// </summary>
        private OleDbTransaction _tran;

        #endregion Variables

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public MsAccessCacheProvider()
            : this(String.Empty, String.Empty) { }


        /// <summary>
        /// Constructor
        /// </summary>
        public MsAccessCacheProvider(String userName, String licenseKey)
            : base(userName, licenseKey)
        {
            // Provider defaults: asynchronous save and delete, at most 10000 items and 100
            // megabytes.
            IsAsyncSaveAndDelete = true;
            MaxCacheItems = 10000;
            MaxMegabytes = 100;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Thread Name
        /// </summary>
        public override String ThreadName
        {
            get { return "Access Cache Clean Up"; }
        }

        /// <summary>
        /// Parameter Prefix
        /// </summary>
        protected override String ParameterPrefix
        {
            // The base class puts this prefix before parameter names. OleDb itself binds
            // parameters by position, not by name.
            get { return "@"; }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Not implemented
        /// </summary>
        protected override List<Dictionary<String, Object>> GetRecordsBySproc(String storedProcedure)
        {
            // Every stored-procedure member in this class throws this same exception, since Access
            // has no stored procedures here.
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        protected override List<Dictionary<String, Object>> GetRecordsBySproc(String storedProcedure, Dictionary<String, Object> parms)
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }


        /// <summary>
        /// Get records from sql
        /// </summary>
        protected override List<Dictionary<String, Object>> GetRecords(String sql)
        {
            List<Dictionary<String, Object>> records = new List<Dictionary<String, Object>>();

            OleDbCommand cmd;

            // Commands must carry the open transaction. ADO.NET refuses to execute a command
            // without one on a connection that has a pending local transaction.
            if (_tran != null)
                cmd = new OleDbCommand(sql, _conn, _tran);
            else
                cmd = new OleDbCommand(sql, _conn);

            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                Dictionary<String, Object> record;

                while (reader.Read())
                {
                    // Each row becomes a dictionary of column name to value, with database nulls
                    // arriving as DBNull.Value. Two columns with the same name would make Add
                    // throw.
                    record = new Dictionary<String, Object>();

                    for (Int32 index = 0; index < reader.FieldCount; index++)
                    {
                        record.Add(reader.GetName(index), reader[index]);
                    }

                    records.Add(record);
                }
            }

            return records;
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        protected override Int32 ExecuteNonQuerySproc(String storedProcedure)
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        protected override Int32 ExecuteNonQuerySproc(String storedProcedure, Dictionary<String, Object> parms)
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        protected override Object ExecuteScalarSproc(String sql)
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        protected override Object ExecuteScalarSproc(String sql, Dictionary<String, Object> parms)
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        /// <summary>
        /// Perform an execute scaler
        /// </summary>
        protected override Object ExecuteScalar(String sql, Dictionary<String, Object> parms)
        {
            OleDbCommand cmd;

            if (_tran != null)
                cmd = new OleDbCommand(sql, _conn, _tran);
            else
                cmd = new OleDbCommand(sql, _conn);

            // Parameters are added in the enumeration order of parms. Because OleDb binds by
            // position, that order must match the placeholders in sql.
            foreach (KeyValuePair<String, Object> item in parms)
            {
                cmd.Parameters.Add(new OleDbParameter(item.Key, item.Value));
            }

            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// Perform an execute scalar
        /// </summary>
        protected override Object ExecuteScalar(String sql)
        {
            OleDbCommand cmd;

            if (_tran != null)
                cmd = new OleDbCommand(sql, _conn, _tran);
            else
                cmd = new OleDbCommand(sql, _conn);

            // Returns the first column of the first row, or null when the query returns no rows.
            return cmd.ExecuteScalar();

        }

        /// <summary>
        /// Perform an execute non query
        /// </summary>
        protected override Int32 ExecuteNonQuery(String sql)
        {
            OleDbCommand cmd;

            if (_tran != null)
                cmd = new OleDbCommand(sql, _conn, _tran);
            else
                cmd = new OleDbCommand(sql, _conn);

            // Returns the number of rows affected.
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Perform an execute non query
        /// </summary>
        protected override Int32 ExecuteNonQuery(String sql, Dictionary<String, Object> parms)
        {
            OleDbCommand cmd;

            if (_tran != null)
                cmd = new OleDbCommand(sql, _conn, _tran);
            else
                cmd = new OleDbCommand(sql, _conn);

            foreach (KeyValuePair<String, Object> item in parms)
            {
                cmd.Parameters.Add(new OleDbParameter(item.Key, item.Value));
            }

            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Begin transaction
        /// </summary>
        protected override void BeginTransaction()
        {
            lock (_conn)
            {
                // A call while a transaction is already open reuses it, so nested begins do not
                // start a second one.
                if (_tran == null)
                    _tran = _conn.BeginTransaction();
            }
        }

        /// <summary>
        /// Commit transaction
        /// </summary>
        protected override void CommitTransaction()
        {
            lock (_conn)
            {
                if (_tran != null)
                {
                    _tran.Commit();
                    // Cleared so later commands run outside any transaction and the next
                    // BeginTransaction starts a fresh one.
                    _tran = null;
                }
            }

        }

        /// <summary>
        /// Rollback transaction
        /// </summary>
        protected override void RollbackTransaction()
        {
            lock (_conn)
            {
                if (_tran != null)
                {
                    // Cleared after the rollback as well, so a failed batch leaves no stale
                    // transaction for the next command.
                    _tran.Rollback();
                    _tran = null;
                }
            }
        }

        /// <summary>
        /// Use stored procedures.  Cannot be used with Access provider
        /// </summary>
        public override Boolean UseStoredProcedures
        {
            get
            {
                return base.UseStoredProcedures;
            }
            set
            {
                // Only false is accepted. True throws, so the base class never switches to the
                // stored-procedure members that throw.
                if (value == true)
                    throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");

                base.UseStoredProcedures = value;
            }
        }

        /// <summary>
        /// Close connection
        /// </summary>
        protected override void CloseConnection()
        {
            // Can be called before OpenConnection has ever run, and only closes a connection that
            // is open.
            if (_conn != null)
            {
                lock (_conn)
                {
                    if (_conn.State == System.Data.ConnectionState.Open)
                        _conn.Close();
                }
            }
        }

        /// <summary>
        /// Open connection
        /// </summary>
        protected override void OpenConnection()
        {
            if (_conn == null)
            {
                // ConnectionString from the base class is read only here, when the connection is
                // first created.
                _conn = new OleDbConnection(ConnectionString);

                lock (_conn)
                {
                    _conn.Open();
                }
            }
            else
            {
                lock (_conn)
                {
                    // Only a Closed connection is reopened. A connection already open is left as
                    // it is.
                    if (_conn.State == System.Data.ConnectionState.Closed)
                        _conn.Open();
                }
            }
        }

        /// <summary>
        /// Check if table exists
        /// </summary>
        protected override Boolean TableExists(String tableName)
        {
            // OleDb table restrictions are catalog, schema, table name and table type. Only the
            // name is filtered, and the nulls match anything.
            String[] restrictions = new String[4] { null, null, tableName, null };

            // Needs an open connection, since it queries the schema through _conn.
            var dataTable = _conn.GetSchema("Tables", restrictions);
            return dataTable.Rows.Count > 0;
        }

        /// <summary>
        /// Not applicable to Access
        /// </summary>
        protected override Boolean StoredProcedureExists(String storedProcedureName)
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        /// <summary>
        /// Get database server date
        /// </summary>
        protected override DateTime GetDatabaseServerDate()
        {
            var sql = "SELECT Now()";
            // Now() is evaluated by the Access engine, and the base CDate converts the scalar
            // result to a DateTime.
            return CDate(ExecuteScalar(sql));
        }

        /// <summary>
        /// Save list by SQL
        /// </summary>
        protected override void SaveListBySql(Dictionary<String, CacheInfo> cacheInfoList)
        {
            var sql = SqlSaveList;
            // Square brackets quote the table name for Access, so a name with spaces or a reserved
            // word still parses.
            sql = sql.Replace("{cachetablename}", string.Format("[{0}]", CacheTableName));

            foreach (var item in cacheInfoList)
            {
                var info = item.Value;
                // Only changed entries are written, each with its own statement.
                if (!info.IsDirty)
                    continue;

                // Each entry starts from a fresh copy of the template, so the tokens filled for
                // one entry do not carry into the next.
                var sqlByItem = sql;
                sqlByItem = sqlByItem.Replace("{LastUsed}", info.LastUsed.ToString());
                sqlByItem = sqlByItem.Replace("{TimesUsed}", info.TimesUsed.ToString());
                sqlByItem = sqlByItem.Replace("{CacheGuid}", EscapeLiteral(info.CacheGuid));

                ExecuteNonQuery(sqlByItem);

                // Cleared only after the statement succeeds. If ExecuteNonQuery throws, this entry
                // and the ones after it stay dirty for the next save.
                item.Value.IsDirty = false;
            }
        }

        /// <summary>
        /// Create cache table
        /// </summary>
        protected override void CreateCacheTable()
        {
            var sql = SqlCreateCacheTable;
            sql = sql.Replace("{cachetablename}", CacheTableName);
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Create sync table
        /// </summary>
        protected override void CreateSyncTable()
        {
            var sql = SqlCreateSyncTable;
            sql = sql.Replace("{synctablename}", SyncTableName);
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Not applicable to Access
        /// </summary>
        protected override void CreateSaveCacheObjectSproc()
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        /// <summary>
        /// Not applicable to Access
        /// </summary>
        protected override void CreateLoadCacheObjectSproc()
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        /// <summary>
        /// Not applicable to Access
        /// </summary>
        protected override void CreateDeleteCacheObjectSproc()
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        /// <summary>
        /// Not applicable to Access
        /// </summary>
        protected override void CreateSaveListSproc()
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        /// <summary>
        /// Not applicable to Access
        /// </summary>
        protected override void CreateLoadListSproc()
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        /// <summary>
        /// Not applicable to Access
        /// </summary>
        protected override void CreateIsCacheChangedSproc()
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        /// <summary>
        /// Not applicable to Access
        /// </summary>
        protected override void CreateUpdateSyncSproc()
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        /// <summary>
        /// Not applicable to Access
        /// </summary>
        protected override Int64 SaveCacheObjectBySproc<T>(String cacheGuid, CacheInfo info, T cacheObject)
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        /// <summary>
        /// Save cache by object with some modifications for Access
        /// </summary>
        protected override Int64 SaveCacheObjectBySql<T>(String cacheGuid, CacheInfo info, T cacheObject)
        {
            var sql = SqlSaveCacheObject;
            sql = sql.Replace("{cachetablename}", CacheTableName);
            sql = sql.Replace("{CacheGuid}", EscapeLiteral(info.CacheGuid));
            sql = sql.Replace("{CacheKey}", EscapeLiteral(info.CacheKey));
            sql = sql.Replace("{ClassName}", EscapeLiteral(CString(info.ClassName)));
            sql = sql.Replace("{AssemblyName}", EscapeLiteral(CString(info.AssemblyName)));

            // Calling ToString on a null version would throw, so a missing version is written as
            // an empty string.
            if (info.AssemblyVersion == null)
            {
                sql = sql.Replace("{AssemblyVersion}", String.Empty);
            }
            else
            {
                sql = sql.Replace("{AssemblyVersion}", EscapeLiteral(info.AssemblyVersion.ToString()));
            }

            sql = sql.Replace("{ObjectType}", EscapeLiteral(CString(info.ObjectType)));
            String serializedObject = Serialize(cacheObject);
            // For example, a 2000-character serialized object plus an info size of 150 gives
            // BytesUsed 2150. It is set before the {BytesUsed} token below is filled.
            info.BytesUsed = serializedObject.Length + info.GetSize();
            sql = sql.Replace("{SerializedObject}", EscapeLiteral(serializedObject));
            sql = sql.Replace("{Expiration}", info.Expiration.ToString());
            // These .Value reads throw InvalidOperationException on a missing value, so
            // ExpirationMinutes, ExpirationDate, CreateDate, LastUsed and TimesUsed must all be
            // set before saving.
            sql = sql.Replace("{ExpirationMinutes}", info.ExpirationMinutes.Value.ToString());
            sql = sql.Replace("{ExpirationDate}", info.ExpirationDate.Value.ToString());
            sql = sql.Replace("{CreateDate}", info.CreateDate.Value.ToString());
            sql = sql.Replace("{LastUsed}", info.LastUsed.Value.ToString());
            sql = sql.Replace("{TimesUsed}", info.TimesUsed.Value.ToString());
            sql = sql.Replace("{BytesUsed}", info.BytesUsed.Value.ToString());
            // Dependencies are stored as the single pipe-joined string that ListToPipeString
            // produces.
            sql = sql.Replace("{Dependencies}", EscapeLiteral(ListToPipeString(info.Dependencies)));
            ExecuteNonQuery(sql);

            return info.BytesUsed.Value;
        }

        /// <summary>
        /// Double single quotes so the value stays inside its string literal
        /// </summary>
        private static String EscapeLiteral(String value)
        {
            // For example, O'Brien becomes O''Brien, which Access reads back as O'Brien inside a
            // quoted literal. Null becomes an empty string.
            return value == null ? String.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// Not applicable to Access
        /// </summary>
        protected override T LoadCacheObjectBySproc<T>(String cacheGuid)
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        /// <summary>
        /// Not applicable to Access
        /// </summary>
        protected override void DeleteCacheObjectBySproc(String cacheGuid)
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        /// <summary>
        /// Not applicable to Access
        /// </summary>
        protected override void SaveListBySproc(Dictionary<String, CacheInfo> cacheInfoList)
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        /// <summary>
        /// Not applicable to Access
        /// </summary>
        protected override Dictionary<String, CacheInfo> LoadListBySproc()
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        /// <summary>
        /// Not applicable to Access
        /// </summary>
        protected override Boolean IsCacheChangedBySproc()
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        /// <summary>
        /// Not applicable to Access
        /// </summary>
        protected override void UpdateSyncBySproc()
        {
            throw new NotImplementedException("Stored procedures are not allowed for Access DB provider");
        }

        #endregion
    }
}
