using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Security;
using System.Security.Cryptography;

namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    /// Class to manage MSAccess Cache provider details
    /// </summary>
    public class MsAccessCacheProvider : DatabaseCacheProvider
    {
        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public MsAccessCacheProvider()
            : this(String.Empty, String.Empty)
        {
        }

        /// <summary>
        /// Constructor for time based license keys and WCF
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="licenseKey"></param>
        public MsAccessCacheProvider(string userName, string licenseKey) :
            base(userName, licenseKey)
        {
            // These are the default limits for this provider: at most 10,000 items and 100 MB.
            MaxCacheItems = 10000;
            MaxMegabytes = 100;
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// What do you want to append before your stored procedures or SQL statements?
        /// </summary>
        protected override string ParameterPrefix
        {
            // Parameter names built by the base class get this prefix, for example "@CacheGuid".
            get { return "@"; }
        }

        #endregion

        /// <summary>
        /// Execute sql and return results as nested dictionaries
        /// </summary>
        /// <param name="storedProcedure"></param>
        /// <returns></returns>
        protected override List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure)
        {
            // This provider has no stored procedures. Every sproc path below throws, so callers
            // have to use the SQL variants.
            throw new NotImplementedException("This method is not supported for MS Access provider");
        }

        /// <summary>
        /// Execute stored procedure and return results as nested dictionaries
        /// </summary>
        /// <param name="storedProcedure"></param>
        /// <param name="parms">Key is parameter name, value is property value</param>
        /// <returns></returns>
        protected override List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure, Dictionary<string, object> parms)
        {
            throw new NotImplementedException("This method is not supported for MS Access provider");
        }

        /// <summary>
        /// Execute sql and return results as nested dictionaries
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parms">Key is parameter name, value is property value</param>
        /// <returns></returns>
        protected override List<Dictionary<string, object>> GetRecords(string sql, Dictionary<string, object> parms)
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();

            OleDbCommand cmd;

            // A command on a connection with an open transaction has to be enlisted in that
            // transaction, or OleDb refuses to execute it.
            if (_tran != null)
                cmd = new OleDbCommand(sql, _conn, _tran);
            else
                cmd = new OleDbCommand(sql, _conn);

            try
            {
                // A null parms throws here, inside the try, and so is reported as "RunSQL
                // Exception".
                using (Dictionary<string, object>.Enumerator enumerator = parms.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        KeyValuePair<string, object> parm = enumerator.Current;
                        // OleDb binds command parameters by their position in the Parameters
                        // collection, not by name. The order of the dictionary entries must
                        // therefore match the order of the markers in the SQL.
                        cmd.Parameters.Add(new OleDbParameter(parm.Key, parm.Value));
                    }
                }

                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Dictionary<string, object> record = new Dictionary<string, object>();

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // A result with two columns of the same name makes Add throw. That
                            // error then surfaces wrapped as "RunSQL Exception".
                            record.Add(reader.GetName(i), reader.GetValue(i));
                        }

                        list.Add(record);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a null parms, is rewrapped here, and the original error
                // stays in InnerException.
                throw new Exception("RunSQL Exception", ex);
            }


            return list;
        }

        /// <summary>
        /// Execute sql and return results as nested dictionaries
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        protected override List<Dictionary<string, object>> GetRecords(string sql)
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();

            OleDbCommand cmd;

            // The command is enlisted in the open transaction when there is one, for the same
            // reason as in the parameterised overload.
            if (_tran != null)
                cmd = new OleDbCommand(sql, _conn, _tran);
            else
                cmd = new OleDbCommand(sql, _conn);

            try
            {
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Dictionary<string, object> record = new Dictionary<string, object>();

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // A result with duplicate column names makes Add throw, and that error
                            // is rewrapped below.
                            record.Add(reader.GetName(i), reader.GetValue(i));
                        }

                        list.Add(record);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("RunSQL Exception", ex);
            }


            return list;
        }

        /// <summary>
        /// Run a non query stored procedure
        /// </summary>
        /// <param name="storedProcedure"></param>
        /// <returns></returns>
        protected override int ExecuteNonQuerySproc(string storedProcedure)
        {
            throw new NotImplementedException("This method is not supported for MS Access provider");
        }

        /// <summary>
        /// Run a non query stored procedure
        /// </summary>
        /// <param name="storedProcedure"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        protected override int ExecuteNonQuerySproc(string storedProcedure, Dictionary<string, object> parms)
        {
            throw new NotImplementedException("This method is not supported for MS Access provider");
        }

        /// <summary>
        /// Execute a stored procedure and returns a single result
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        protected override object ExecuteScalarSproc(string sql)
        {
            throw new NotImplementedException("This method is not supported for MS Access provider");
        }

        /// <summary>
        /// Execute a stored procedure and returns a single result
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        protected override object ExecuteScalarSproc(string sql, Dictionary<string, object> parms)
        {
            throw new NotImplementedException("This method is not supported for MS Access provider");
        }

        /// <summary>
        /// Execute a query and returns a single result
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        protected override object ExecuteScalar(string sql, Dictionary<string, object> parms)
        {
            OleDbCommand cmd;

            // The command is enlisted in the open transaction when there is one.
            if (_tran != null)
                cmd = new OleDbCommand(sql, _conn, _tran);
            else
                cmd = new OleDbCommand(sql, _conn);

            // A null parms throws at this point. There is no wrapping in this method, so the raw
            // error reaches the caller.
            using (Dictionary<string, object>.Enumerator enumerator = parms.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<string, object> parm = enumerator.Current;
                    // Parameters are bound by position, as in GetRecords, so the dictionary order
                    // must follow the marker order in the SQL.
                    cmd.Parameters.Add(new OleDbParameter(parm.Key, parm.Value));
                }
            }

            // ExecuteScalar returns the first column of the first row. It gives null when there
            // are no rows and DBNull when the value is null.
            return cmd.ExecuteScalar();
        }


        /// <summary>
        /// Execute a sql statment as a scalar query
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        protected override object ExecuteScalar(string sql)
        {
            OleDbCommand cmd;

            // The command is enlisted in the open transaction when there is one.
            if (_tran != null)
                cmd = new OleDbCommand(sql, _conn, _tran);
            else
                cmd = new OleDbCommand(sql, _conn);

            try
            {
                return cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                // The error is rethrown unchanged with its original stack trace, so ex itself is
                // never used.
                throw;
            }
        }

        /// <summary>
        /// Run a non query sql statement
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        protected override int ExecuteNonQuery(string sql)
        {
            OleDbCommand cmd;

            // The command is enlisted in the open transaction when there is one.
            if (_tran != null)
                cmd = new OleDbCommand(sql, _conn, _tran);
            else
                cmd = new OleDbCommand(sql, _conn);


            // The affected-row count is passed straight back to the caller.
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Run a non query sql statment with parameters
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parms">Key is parameter name, value is property value</param>
        /// <returns></returns>
        protected override int ExecuteNonQuery(string sql, Dictionary<string, object> parms)
        {
            OleDbCommand cmd;

            // The command is enlisted in the open transaction when there is one.
            if (_tran != null)
                cmd = new OleDbCommand(sql, _conn, _tran);
            else
                cmd = new OleDbCommand(sql, _conn);

            // A null parms throws here without being wrapped.
            using (Dictionary<string, object>.Enumerator enumerator = parms.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<string, object> parm = enumerator.Current;
                    // Parameters are bound by position, so the dictionary order must follow the
                    // marker order in the SQL.
                    cmd.Parameters.Add(new OleDbParameter(parm.Key, parm.Value));
                }
            }

            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Start a database transaction
        /// </summary>
        protected override void BeginTransaction()
        {
            // Only one transaction is held at a time. A second BeginTransaction call joins the one
            // already open instead of nesting.
            if (_tran == null)
                _tran = _conn.BeginTransaction();
        }

        /// <summary>
        /// Save a database transaction
        /// </summary>
        protected override void CommitTransaction()
        {
            if (_tran != null)
            {
                _tran.Commit();
            }

            // The field is cleared even when there was no transaction. If Commit throws, this line
            // is not reached and _tran still holds the failed transaction.
            _tran = null;
        }

        /// <summary>
        /// Rollback a database transaction
        /// </summary>
        protected override void RollbackTransaction()
        {
            if (_tran != null)
            {
                _tran.Rollback();
            }

            // If Rollback throws, this line is not reached and _tran keeps the old transaction.
            _tran = null;
        }

        /// <summary>
        /// Use stored procedures for everything other than creating tables?
        /// </summary>
        public override bool UseStoredProcedures
        {
            get { return base.UseStoredProcedures; }
            set
            {
                // Only false is accepted. Setting true throws, so the base class can never be
                // switched onto the stored-procedure paths below.
                if (value)
                    throw new NotImplementedException("Stored procedures are not supported for MS Access provider");
                else
                    base.UseStoredProcedures = false;

            }
        }

        /// <summary>
        /// Close the OleDb database connection
        /// </summary>
        protected override void CloseConnection()
        {
            // Closing is skipped when there is no connection yet or it is not open, so this can be
            // called more than once.
            if (_conn != null && _conn.State == ConnectionState.Open)
                _conn.Close();
        }

        /// <summary>
        /// Open the OleDb database connection and create it if necessary
        /// </summary>
        protected override void OpenConnection()
        {
            // The connection is created lazily on first use and then reused. A connection found in
            // any state other than Closed is left as it is.
            if (_conn == null)
            {
                _conn = new OleDbConnection(ConnectionString);
                _conn.Open();
            }
            else if (_conn.State == ConnectionState.Closed)
            {
                _conn.Open();
            }
        }

        /// <summary>
        /// Does the MsAccess Db table already exist?
        /// </summary>
        /// <returns></returns>
        protected override bool TableExists(string tableName)
        {
            // The restrictions for the "Tables" schema are catalog, schema, table name and table
            // type. Only the name is filtered here, so any table type with that name counts as
            // existing.
            string[] restrictions = { null, null, tableName, null };
            DataTable db = _conn.GetSchema("Tables", restrictions);
            return (db.Rows.Count > 0);
        }

        /// <summary>
        /// Does the MsAccess Db stored procedure already exist;
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <returns></returns>
        protected override bool StoredProcedureExists(string storedProcedureName)
        {
            // This always throws, so callers must not ask about stored procedures for this
            // provider.
            throw new NotImplementedException("Stored procedures are not supported for sqlite");
        }

        /// <summary>
        /// Get server date
        /// </summary>
        /// <returns></returns>
        protected override DateTime GetDatabaseServerDate()
        {
            // NOW() is evaluated by the database engine. For a local file this is the clock of the
            // machine that runs the provider.
            return Util.CDate(ExecuteScalar("SELECT NOW()"));
        }

        /// <summary>
        /// Save a list using SQL
        /// </summary>
        /// <param name="cacheInfoList"></param>
        protected override void SaveListBySql(Dictionary<string, CacheInfo> cacheInfoList)
        {
            // The LastUsed and TimesUsed values are written into the SQL text rather than bound,
            // so only the cache guid travels as a parameter. LastUsed is quoted as a date literal
            // in the year-first form, whatever the current culture.
            string sql = "UPDATE $$$ SET LastUsed = '{LastUsed}', TimesUsed = {TimesUsed} WHERE " + CACHE_GUID + " = @CacheGuid";

            // The table name is put into the text because identifiers cannot be passed as
            // parameters.
            sql = sql.Replace("$$$", CacheTableName);

            //Execute an UPDATE for each changed item
            foreach (KeyValuePair<string, CacheInfo> key in cacheInfoList)
            {
                //Only save info that has changed
                if (!key.Value.IsDirty)
                    continue;

                // Each item gets its own copy of the statement, because the {LastUsed} and
                // {TimesUsed} markers have to stay in the shared template for the next item.
                string itemSql = sql.Replace("{LastUsed}", key.Value.LastUsed.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                itemSql = itemSql.Replace("{TimesUsed}", key.Value.TimesUsed.ToString());

                Dictionary<string, object> parms = new Dictionary<string, object>();
                // The key keeps the prefix, as in "@CacheGuid", but OleDb still matches it by
                // position. This single parameter is the only marker left in the statement.
                parms.Add(ParameterPrefix + "CacheGuid", key.Value.CacheGuid);

                ExecuteNonQuery(itemSql, parms);
                // The dirty flag is cleared only after the UPDATE returns. If ExecuteNonQuery
                // throws, this item and all later ones stay dirty and are written again on the
                // next save.
                key.Value.IsDirty = false;
            }
        }

        /// <summary>
        /// Creates the cache table, with the columns the base provider reads and writes
        /// </summary>
        protected override void CreateCacheTable()
        {
            string sql = @"Create Table $$$ ([" + CACHE_GUID + @"] [Text](36) NOT NULL,
                                            [CacheKey] [Memo], [CacheObject] [Memo], [AssemblyName] [Text](255),
                                            [AssemblyVersion] [Text](50), [BytesUsed] [Double], [ClassName] [Text](255),
                                            [CreateDate] [datetime], [Dependencies] [Memo], [Expiration] [Text](50),
                                            [ExpirationDate] [datetime] NULL, [ExpirationMinutes] [Integer] NULL,
                                            [LastUsed] [datetime], [ObjectType] [Text](255), [TimesUsed] [Double])";

            sql = sql.Replace("$$$", CacheTableName);

            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Creates the sync table
        /// </summary>
        protected override void CreateSyncTable()
        {

            // Both the column names and the type names are wrapped in brackets. The $$$ marker is
            // replaced by the sync table name before the statement runs.
            string sql = @"Create Table $$$ ([" + SYNC_ID + @"] [Integer] NOT NULL,
                                            [" + SYNC_DATE + @"] [datetime] NULL)";

            sql = sql.Replace("$$$", SyncTableName);

            ExecuteNonQuery(sql);


        }

        /// <summary>
        /// Creates the stored procedure to save a cache object
        /// </summary>
        protected override void CreateSaveCacheObjectSproc()
        {
            throw new NotImplementedException("Sprocs are not supported for Access");
        }

        /// <summary>
        /// Creates the stored procedure to load the cache info list
        /// </summary>
        protected override void CreateLoadListSproc()
        {
            throw new NotImplementedException("Sprocs are not supported for Access");
        }

        /// <summary>
        /// Creates the stored procedure to load a cache object
        /// </summary>
        protected override void CreateLoadCacheObjectSproc()
        {
            throw new NotImplementedException("Sprocs are not supported for Access");
        }

        /// <summary>
        /// Creates the stored procedure to delete a cache oject
        /// </summary>
        protected override void CreateDeleteCacheObjectSproc()
        {
            throw new NotImplementedException("Sprocs are not supported for Access");
        }

        /// <summary>
        /// Create a tored procedure to save list
        /// </summary>
        protected override void CreateSaveListSproc()
        {
            throw new NotImplementedException("Sprocs are not supported for Access");
        }

        /// <summary>
        /// Create stored procedure to check for cache changes
        /// </summary>
        protected override void CreateIsCacheChangedSproc()
        {
            throw new NotImplementedException("Sprocs are not supported for Access");
        }

        /// <summary>
        /// Create stored procedure used to updated sync table
        /// </summary>
        protected override void CreateUpdateSyncSproc()
        {
            throw new NotImplementedException("Sprocs are not supported for Access");
        }

        /// <summary>
        /// Save cache object by stored procedure
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheGuid"></param>
        /// <param name="info"></param>
        /// <param name="cacheObject"></param>
        /// <returns></returns>
        protected override long SaveCacheObjectBySproc<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            throw new NotImplementedException("Sprocs are not supported for Access");
        }

        /// <summary>
        /// Load cache from a stored procedure
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheGuid"></param>
        /// <returns></returns>
        protected override T LoadCacheObjectBySproc<T>(string cacheGuid)
        {
            throw new NotImplementedException("Sprocs are not supported for Access");
        }

        /// <summary>
        /// Delete cache item using stored procedures
        /// </summary>
        /// <param name="cacheGuid"></param>
        protected override void DeleteCacheObjectBySproc(string cacheGuid)
        {
            throw new NotImplementedException("Sprocs are not supported for Access");
        }

        /// <summary>
        /// Save cache info list using a stored procedure
        /// </summary>
        /// <param name="cacheInfoList"></param>
        protected override void SaveListBySproc(Dictionary<string, CacheInfo> cacheInfoList)
        {
            throw new NotImplementedException("Sprocs are not supported for Access");
        }

        /// <summary>
        /// Load cache info list using a stored procedure
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<string, CacheInfo> LoadListBySproc()
        {
            throw new NotImplementedException("Sprocs are not supported for Access");
        }

        /// <summary>
        /// Is cache changed using stored procedure
        /// </summary>
        /// <returns></returns>
        protected override bool IsCacheChangedBySproc()
        {
            throw new NotImplementedException("Sprocs are not supported for Access");
        }

        /// <summary>
        /// Update sync using stored procedure
        /// </summary>
        protected override void UpdateSyncBySproc()
        {
            throw new NotImplementedException("Sprocs are not supported for Access");
        }

    }

}
