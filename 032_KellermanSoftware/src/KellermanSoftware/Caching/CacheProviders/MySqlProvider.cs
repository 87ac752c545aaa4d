/*
 * Implements the database primitives of the cache provider for MySQL. It keeps one connection and
 * an optional transaction in fields, and every command helper builds a MySqlCommand that joins
 * that transaction whenever one is active. OpenConnection must run before any execute or
 * transaction method, because they use _conn directly. Reader results become lists of dictionaries
 * keyed by column name. The remaining methods check whether tables and procedures exist, read the
 * server's UTC time, and create the cache and sync tables plus the stored procedures that save,
 * load, delete and list entries and detect changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;

namespace KellermanSoftware.Caching.CacheProviders
{
    public partial class MySqlProvider : DatabaseCacheProvider
    {
        /// <summary>
        /// Created on the first OpenConnection call from ConnectionString and then reused.
        /// CloseConnection closes it but keeps the object, so a later OpenConnection reopens the
        /// same instance.
        /// </summary>
        private MySqlConnection _conn;
        /// <summary>
        /// Non-null only between BeginTransaction and CommitTransaction or RollbackTransaction.
        /// While it is set, every command built in this class is created with it.
        /// </summary>
        private MySqlTransaction _tran;

        /// <summary>
        /// Returns an empty prefix when UseStoredProcedures is true and the base class prefix
        /// otherwise. The procedures created below declare bare parameter names such as Key1.
        /// </summary>
        protected override string ParameterPrefix
        {
            get
            {
                return (UseStoredProcedures ? "" : base.ParameterPrefix);
            }
        }

        /// <summary>
        /// Runs SQL without parameters on the open connection and returns the row count the driver
        /// reports.
        /// </summary>
        protected override int ExecuteNonQuery(string sql)
        {
            MySqlCommand cmd;

            if (_tran != null)
                cmd = new MySqlCommand(sql, _conn, _tran);
            else
                cmd = new MySqlCommand(sql, _conn);

            return cmd.ExecuteNonQuery();
        }

        protected override int ExecuteNonQuery(string sql, Dictionary<string, object> parms)
        {
            MySqlCommand cmd;
            if (_tran != null)
                cmd = new MySqlCommand(sql, _conn, _tran);
            else
                cmd = new MySqlCommand(sql, _conn);

            foreach (KeyValuePair<string, object> parm in parms)
            {
                cmd.Parameters.Add(new MySqlParameter(parm.Key, parm.Value));
            }

            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the first column of the first row. That is null when no row comes back and
        /// DBNull.Value when the column is SQL NULL.
        /// </summary>
        protected override object ExecuteScalar(string sql)
        {
            MySqlCommand cmd;

            if (_tran != null)
                cmd = new MySqlCommand(sql, _conn, _tran);
            else
                cmd = new MySqlCommand(sql, _conn);

            return cmd.ExecuteScalar();
        }

        protected override object ExecuteScalar(string sql, Dictionary<string, object> parms)
        {
            MySqlCommand cmd;

            if (_tran != null)
                cmd = new MySqlCommand(sql, _conn, _tran);
            else
                cmd = new MySqlCommand(sql, _conn);

            foreach (KeyValuePair<string, object> parm in parms)
            {
                cmd.Parameters.Add(new MySqlParameter(parm.Key, parm.Value));
            }

            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// Same as ExecuteScalar, but the text is run as a procedure name rather than as SQL.
        /// </summary>
        protected override object ExecuteScalarSproc(string storedProcedure)
        {
            MySqlCommand cmd;

            if (_tran != null)
                cmd = new MySqlCommand(storedProcedure, _conn, _tran);
            else
                cmd = new MySqlCommand(storedProcedure, _conn);

            // Without StoredProcedure the driver would treat the bare procedure name as an SQL
            // statement.
            cmd.CommandType = CommandType.StoredProcedure;
            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// Parameters are added by dictionary key, so keys must match the procedure's declared
        /// names, such as Key1.
        /// </summary>
        protected override object ExecuteScalarSproc(string storedProcedure, Dictionary<string, object> parms)
        {
            MySqlCommand cmd;

            if (_tran != null)
                cmd = new MySqlCommand(storedProcedure, _conn, _tran);
            else
                cmd = new MySqlCommand(storedProcedure, _conn);

            cmd.CommandType = CommandType.StoredProcedure;

            foreach (KeyValuePair<string, object> parm in parms)
            {
                cmd.Parameters.Add(new MySqlParameter(parm.Key, parm.Value));
            }

            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// Runs a stored procedure with the given parameters and returns the driver's affected-row
        /// count.
        /// </summary>
        protected override int ExecuteNonQuerySproc(string storedProcedure, Dictionary<string, object> parms)
        {
            MySqlCommand cmd;

            if (_tran != null)
                cmd = new MySqlCommand(storedProcedure, _conn, _tran);
            else
                cmd = new MySqlCommand(storedProcedure, _conn);

            cmd.CommandType = CommandType.StoredProcedure;

            foreach (KeyValuePair<string, object> parm in parms)
            {
                cmd.Parameters.Add(new MySqlParameter(parm.Key, parm.Value));
            }

            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs a stored procedure without parameters and returns the driver's affected-row count.
        /// </summary>
        protected override int ExecuteNonQuerySproc(string storedProcedure)
        {
            MySqlCommand cmd;

            if (_tran != null)
                cmd = new MySqlCommand(storedProcedure, _conn, _tran);
            else
                cmd = new MySqlCommand(storedProcedure, _conn);


            cmd.CommandType = CommandType.StoredProcedure;
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Reads every result row into a new dictionary of column name to value. No rows gives an
        /// empty list, not null. Two columns with the same name in one result would make
        /// Dictionary.Add throw.
        /// </summary>
        protected override List<Dictionary<string, object>> GetRecords(string sql)
        {
            MySqlCommand cmd;
            if (_tran != null)
                cmd = new MySqlCommand(sql, _conn, this._tran);
            else
                cmd = new MySqlCommand(sql, _conn);

            Dictionary<string, object> resultsRecord = null;
            List<Dictionary<string, object>> resultsList = new List<Dictionary<string, object>>();

            // Disposing the reader releases the connection so the next command on _conn can run.
            using (MySqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // A fresh dictionary per row keeps each list entry independent of the rows
                    // read after it.
                    resultsRecord = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // NULL columns arrive as DBNull.Value, not as C# null.
                        resultsRecord.Add(reader.GetName(i), reader.GetValue(i));
                    }

                    resultsList.Add(resultsRecord);
                }
            }

            return resultsList;
        }

        /// <summary>
        /// Same row-to-dictionary mapping as GetRecords(string), after binding each dictionary
        /// entry as a named parameter.
        /// </summary>
        protected override List<Dictionary<string, object>> GetRecords(string sql, Dictionary<string, object> parms)
        {
            MySqlCommand cmd;
            
            if (_tran != null)
                cmd = new MySqlCommand(sql, _conn, this._tran);
            else
                cmd = new MySqlCommand(sql, _conn);

            foreach (KeyValuePair<string, object> parm in parms)
            {
                cmd.Parameters.Add(new MySqlParameter(parm.Key, parm.Value));
            }

            Dictionary<string, object> resultsRecord = null;
            List<Dictionary<string, object>> resultsList = new List<Dictionary<string, object>>();

            using (MySqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    resultsRecord = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        resultsRecord.Add(reader.GetName(i), reader.GetValue(i));
                    }

                    resultsList.Add(resultsRecord);
                }
            }

            return resultsList;
        }

        /// <summary>
        /// Same row-to-dictionary mapping as GetRecords, with the text run as a stored procedure
        /// name.
        /// </summary>
        protected override List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure)
        {
            MySqlCommand cmd;

            if (_tran != null)
                cmd = new MySqlCommand(storedProcedure, _conn, this._tran);
            else
                cmd = new MySqlCommand(storedProcedure, _conn);


            cmd.CommandType = CommandType.StoredProcedure;

            Dictionary<string, object> resultsRecord = null;
            List<Dictionary<string, object>> resultsList = new List<Dictionary<string, object>>();

            using (MySqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    resultsRecord = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        resultsRecord.Add(reader.GetName(i), reader.GetValue(i));
                    }

                    resultsList.Add(resultsRecord);
                }
            }

            return resultsList;
        }

        /// <summary>
        /// Binds the parameters, runs the named procedure and maps each returned row to a
        /// column-name dictionary.
        /// </summary>
        protected override List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure, Dictionary<string, object> parms)
        {
            MySqlCommand cmd;

            if (_tran != null)
                cmd = new MySqlCommand(storedProcedure, _conn, this._tran);
            else
                cmd = new MySqlCommand(storedProcedure, _conn);


            cmd.CommandType = CommandType.StoredProcedure;

            foreach (KeyValuePair<string, object> parm in parms)
            {
                cmd.Parameters.Add(new MySqlParameter(parm.Key, parm.Value));
            }

            Dictionary<string, object> resultsRecord = null;
            List<Dictionary<string, object>> resultsList = new List<Dictionary<string, object>>();

            using (MySqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    resultsRecord = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        resultsRecord.Add(reader.GetName(i), reader.GetValue(i));
                    }

                    resultsList.Add(resultsRecord);
                }
            }

            return resultsList;
        }

        /// <summary>
        /// Does nothing when no transaction is active. Clearing _tran makes later commands run
        /// outside any transaction.
        /// </summary>
        protected override void RollbackTransaction()
        {
            if (_tran != null)
            {
                _tran.Rollback();
                _tran = null;
            }
        }

        /// <summary>
        /// A second call while a transaction is active does nothing, so nested begins share one
        /// transaction, and one commit or rollback ends it for all of them.
        /// </summary>
        protected override void BeginTransaction()
        {
            if (_tran == null)
                _tran = _conn.BeginTransaction();
        }

        /// <summary>
        /// _tran is reset even when it was already null, so the provider always leaves this method
        /// with no active transaction.
        /// </summary>
        protected override void CommitTransaction()
        {
            if (_tran != null)
                _tran.Commit();
            _tran = null;
        }

        /// <summary>
        /// Closes the connection only when it is open and keeps the object for reuse. Any active
        /// _tran is not cleared here.
        /// </summary>
        protected override void CloseConnection()
        {
            if (_conn != null)
            {
                if (_conn.State == ConnectionState.Open)
                    _conn.Close();
            }
        }

        /// <summary>
        /// The first call creates and opens the connection. Later calls reopen only from the Closed
        /// state; a connection that is already open is left as it is.
        /// </summary>
        protected override void OpenConnection()
        {
            if (_conn == null)
            {
                _conn = new MySqlConnection(ConnectionString);
                _conn.Open();
            }
            else if (_conn.State == ConnectionState.Closed)
            {
                _conn.Open();
            }
        }

        /// <summary>
        /// Searches information_schema for the table in the current database. No matching row makes
        /// ExecuteScalar return null, which gives false; DBNull also counts as false.
        /// </summary>
        protected override bool TableExists(string tableName)
        {
            var parms = new Dictionary<string, object>();
            parms.Add("@tableName", tableName);
            var result = ExecuteScalar("SELECT table_name FROM information_schema.tables WHERE table_schema = DATABASE() AND table_name = @tableName", parms);
            if (result == null)
                return false;
            return result != DBNull.Value;
        }

        /// <summary>
        /// Matches by name only, with no database filter, so a procedure of that name in any schema
        /// listed in mysql.proc counts as existing.
        /// </summary>
        protected override bool StoredProcedureExists(string storedProcedureName)
        {
            var parms = new Dictionary<string, object>();
            parms.Add("@name", storedProcedureName);
            var result = ExecuteScalar("SELECT db FROM mysql.proc WHERE name = @name", parms);
            if (result == null)
                return false;
            return result != DBNull.Value;
        }

        /// <summary>
        /// Uses MySQL
        /// </summary>
        protected override DateTime GetDatabaseServerDate()
        {
            // UTC_TIMESTAMP is the server clock in UTC, so the result is independent of the
            // client's time zone.
            const string getdate = "SELECT UTC_TIMESTAMP";
            return Util.CDate(ExecuteScalar(getdate));
        }

        protected override void CreateCacheTable()
        {
            // IF NOT EXISTS makes repeated calls harmless. CacheKey is the primary key that the
            // save procedures' ON DUPLICATE KEY UPDATE relies on. DateLastAccessed is refreshed by
            // the server whenever a row changes, and IsCacheChanged compares its maximum against
            // the sync date.
            string createTablesSql = "" +
"CREATE TABLE IF NOT EXISTS " + CacheTableName + " (" +
" CacheKey varchar (255), " +
" CacheObject MEDIUMBLOB, " +
" UseSlidingExpiration TINYINT, " +
" DateAdded TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP, " +
" DateLastAccessed TIMESTAMP NOT NULL ON UPDATE CURRENT_TIMESTAMP, " +
" ExpirationInMinutes INT, " +
" ItemType int, " +
" ExpirationDate DATETIME, " +
" ExpirationType int, " +
" CacheDependency TEXT, " +
" Version BIGINT NOT NULL DEFAULT 0, " +
" PRIMARY KEY (CacheKey)" +
") ENGINE=InnoDB DEFAULT CHARSET=utf8;" ;

            ExecuteNonQuery(createTablesSql);
        }

        protected override void CreateSyncTable()
        {
            // One row per FolderPath. SyncWithServerDate holds the UTC time of the last sync that
            // UpdateSync recorded.
            string createTablesSql = "" +
"CREATE TABLE IF NOT EXISTS " + SyncTableName + " (" +
" FolderPath varchar (255), " +
" WatcherType TINYTEXT, " +
" FilterName varchar (255), " +
" SyncWithServerDate DATETIME, " +
" PRIMARY KEY (FolderPath)" +
") ENGINE=InnoDB DEFAULT CHARSET=utf8;" ;

            ExecuteNonQuery(createTablesSql);
        }

        protected override void CreateSaveCacheObjectSproc()
        {
            // Upsert keyed on CacheKey: a new key inserts a row, an existing key updates it.
            // DateAdded is not listed, so it takes its default on insert and stays unchanged on
            // update.
            var sql = "CREATE PROCEDURE " + SprocNameSaveCacheObject + "(Key1 varchar(255), Object1 MEDIUMBLOB, UseSlidingExpiration1 TINYINT, ExpirationInMinutes1 INT, ItemType1 INT, ExpirationDate1 DATETIME, ExpirationType1 INT, CacheDependency1 TEXT, Version1 BIGINT) BEGIN " +
                @"INSERT " + CacheTableName + @"(CacheKey, CacheObject, UseSlidingExpiration, ExpirationInMinutes, ItemType, ExpirationDate, ExpirationType, CacheDependency, Version) VALUES (Key1, Object1, UseSlidingExpiration1, ExpirationInMinutes1, ItemType1, ExpirationDate1, ExpirationType1, CacheDependency1, Version1) ON DUPLICATE KEY UPDATE CacheObject = Object1, UseSlidingExpiration = UseSlidingExpiration1, ExpirationInMinutes = ExpirationInMinutes1, ItemType = ItemType1, ExpirationDate = ExpirationDate1, ExpirationType = ExpirationType1, CacheDependency= CacheDependency1, Version = Version1; END;";

            ExecuteNonQuery(sql);
        }

        protected override void CreateLoadCacheObjectSproc()
        {
            // Returns the single row for Key1, or an empty result when the key is absent.
            string sql = "CREATE PROCEDURE " + SprocNameLoadCacheObject + "(Key1 varchar(255)) BEGIN " +
                @"SELECT CacheKey, CacheObject, UseSlidingExpiration, ExpirationInMinutes, ItemType, ExpirationDate, ExpirationType, CacheDependency, Version FROM " +
                CacheTableName + " WHERE CacheKey = Key1; END;";

            ExecuteNonQuery(sql);
        }

        protected override void CreateDeleteCacheObjectSproc()
        {
            // Removes the row for Key1; an absent key deletes nothing.
            string sql = "CREATE PROCEDURE " + SprocNameDeleteCacheObject + "(Key1 varchar(255)) BEGIN " +
                @"DELETE FROM " +
                CacheTableName + " WHERE CacheKey = Key1; END;";

            ExecuteNonQuery(sql);
        }

        protected override void CreateSaveListSproc()
        {
            // Like the save procedure, but the caller supplies DateAdded on insert. The update
            // branch leaves DateAdded alone, so an existing row keeps its original value.
            var sql = "CREATE PROCEDURE " + SprocNameSaveList + "(Key1 varchar(255), Object1 MEDIUMBLOB, UseSlidingExpiration1 TINYINT, DateAdded1 DATETIME, ExpirationInMinutes1 INT, ItemType1 INT, ExpirationDate1 DATETIME, ExpirationType1 INT, CacheDependency1 TEXT, Version1 BIGINT) BEGIN " +
                @"INSERT " +
                CacheTableName + @"(CacheKey, CacheObject, UseSlidingExpiration, DateAdded, ExpirationInMinutes, ItemType, ExpirationDate, ExpirationType, CacheDependency, Version) VALUES (Key1, Object1, UseSlidingExpiration1, DateAdded1, ExpirationInMinutes1, ItemType1, ExpirationDate1, ExpirationType1, CacheDependency1, Version1) ON DUPLICATE KEY UPDATE CacheObject = Object1, UseSlidingExpiration = UseSlidingExpiration1, ExpirationInMinutes = ExpirationInMinutes1, ItemType = ItemType1, ExpirationDate = ExpirationDate1, ExpirationType = ExpirationType1, CacheDependency = CacheDependency1, Version = Version1; END;";
            ExecuteNonQuery(sql);
        }

        protected override void CreateLoadListSproc()
        {
            // Returns every row in the cache table with no expiration filter; any expiry checks
            // happen on the rows after they are read.
            string sql = "CREATE PROCEDURE " + SprocNameLoadList + "() BEGIN " +
                @"SELECT CacheKey, CacheObject, UseSlidingExpiration, DateAdded, ExpirationInMinutes, ItemType, ExpirationDate, ExpirationType, CacheDependency, Version FROM " +
                CacheTableName + "; END;";

            ExecuteNonQuery(sql);
        }

        protected override void CreateIsCacheChangedSproc()
        {
            // Unlike the other creators, this one drops any existing procedure first. It returns 0
            // when the sync row for ScriptName1 is at least as new as the latest DateLastAccessed,
            // and 1 otherwise. For example, a sync at 10:05 with the last change at 10:03 gives 0,
            // and a change at 10:07 gives 1. A missing sync row is coalesced to 1. An empty cache
            // makes MAX NULL, so the comparison falls to the ELSE branch and also gives 1.
            var sql =

"DROP PROCEDURE IF EXISTS " + SprocNameIsCacheChanged + @";
CREATE PROCEDURE " + SprocNameIsCacheChanged +
"  ( " +
@" ScriptName1 varbinary(255))
" +
"BEGIN " +
"   DECLARE result BIT; " +

@"SELECT COALESCE((SELECT CASE WHEN SyncWithServerDate >= (SELECT MAX(" + CacheTableName + @".DateLastAccessed) FROM " +
CacheTableName + @") THEN 0 ELSE 1 END AS Result FROM " + SyncTableName + " WHERE FolderPath =  ScriptName1 LIMIT 1), 1) INTO result;" +
"SELECT result;" +
"END;";

            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Creates the sproc that records the change date of the cache in the sync table
        /// </summary>
        protected override void CreateUpdateSyncSproc()
        {
            // Deletes every sync row and then inserts one, so the table holds only the latest
            // marker. The isChanged argument is stored as FolderPath with the current UTC time,
            // which IsCacheChanged later reads.
            string sql = "CREATE PROCEDURE " + SprocNameUpdateSync + "(isChanged varchar(36)) BEGIN " +
                "DELETE FROM " + SyncTableName + "; " +
                "INSERT INTO " + SyncTableName + " (FolderPath, SyncWithServerDate) VALUES (isChanged, UTC_TIMESTAMP()); END;";
            ExecuteNonQuery(sql);
        }
    }
}
