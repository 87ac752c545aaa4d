/*
 * Implements the base database cache provider's data-access hooks for SQL Server. It uses one
 * SqlConnection created on demand and an optional SqlTransaction, both held in fields. Every
 * execute and query method builds a SqlCommand on that connection and enlists it in the current
 * transaction if one is open. Each dictionary entry becomes a SqlParameter, and the command runs
 * as a stored procedure or as plain text. OpenConnection must run before any command, because
 * commands use the connection field as is. The Create methods issue DDL for the cache and sync
 * tables and their procedures, and the OBJECT_ID checks tell whether those objects already exist.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;

namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    /// Supplies the SQL Server dialect for the base provider: the "@" parameter prefix, command and
    /// transaction handling, and the scripts that build the cache schema.
    /// </summary>
    public class SqlServerCacheProvider : DatabaseCacheProvider
    {
        /// <summary>
        /// Passes empty strings for both the user name and the license key to the main constructor.
        /// </summary>
        public SqlServerCacheProvider() : this(string.Empty, string.Empty)
        {
        }

        public SqlServerCacheProvider(string userName, string licenseKey) : base(userName, licenseKey)
        {
            // These run after the base constructor, so they replace whatever limits it set: 10,000
            // items and 100 megabytes.
            MaxCacheItems = 10000;
            MaxMegabytes = 100;
        }

        /// <summary>
        /// Created once by OpenConnection and then reused. CloseConnection closes it but keeps the
        /// object, so the next OpenConnection reopens the same instance.
        /// </summary>
        private SqlConnection _conn = null;
        /// <summary>
        /// Non-null only between BeginTransaction and CommitTransaction or RollbackTransaction.
        /// While it is set, every command built here is enlisted in it, which SqlClient requires
        /// for commands on a connection with a pending local transaction.
        /// </summary>
        private SqlTransaction _tran = null;

        protected override string ParameterPrefix
        {
            // SQL Server names parameters with a leading @, as in the @ObjectName parameter used
            // by TableExists.
            get { return "@"; }
        }

        /// <summary>
        /// Executes a stored procedure 
        /// </summary>
        protected override int ExecuteNonQuerySproc(string storedProcedure)
        {
            DbCommand comm = null;

            // Every command method repeats this choice so that work done inside BeginTransaction
            // and CommitTransaction all runs in the one transaction.
            if (_tran != null)
            {
                comm = new SqlCommand(storedProcedure, _conn, _tran);
            }
            else
            {
                comm = new SqlCommand(storedProcedure, _conn);
            }

            (comm as SqlCommand).CommandType = CommandType.StoredProcedure;

            // Returns the row count SQL Server reports for the procedure. ADO.NET reports -1 when
            // no statement reports affected rows, for example under SET NOCOUNT ON.
            var retval = (comm as SqlCommand).ExecuteNonQuery();
            return retval;
        }

        /// <summary>
        /// Executes as stored procedure
        /// </summary>
        protected override int ExecuteNonQuerySproc(string storedProcedure, Dictionary<string, object> parms)
        {
            DbCommand comm = null;

            if (_tran != null)
            {
                comm = new SqlCommand(storedProcedure, _conn, _tran);
            }
            else
            {
                comm = new SqlCommand(storedProcedure, _conn);
            }

            (comm as SqlCommand).CommandType = CommandType.StoredProcedure;

            // Keys are used as is, so they must already carry the @ prefix. SqlParameter infers
            // the SQL type from each value. A null dictionary throws here, so pass an empty one
            // when there are no parameters.
            foreach (var pair in parms)
            {
                (comm as SqlCommand).Parameters.Add(new SqlParameter(pair.Key, pair.Value));
            }

            return comm.ExecuteNonQuery();
        }

        /// <summary>
        /// Executes as stored procedure with single value returned
        /// </summary>
        protected override object ExecuteScalarSproc(string storedProcedure)
        {
            DbCommand comm = null;

            if (_tran != null)
            {
                comm = new SqlCommand(storedProcedure, _conn, _tran);
            }
            else
            {
                comm = new SqlCommand(storedProcedure, _conn);
            }

            (comm as SqlCommand).CommandType = CommandType.StoredProcedure;

            // ExecuteScalar yields the first column of the first row. It returns null when there
            // are no rows and DBNull.Value when that cell is SQL NULL.
            return comm.ExecuteScalar();
        }

        /// <summary>
        /// Executes a stored procedure with a single value returned
        /// </summary>
        protected override object ExecuteScalarSproc(string storedProcedure, Dictionary<string, object> parms)
        {
            DbCommand comm = null;

            if (_tran != null)
            {
                comm = new SqlCommand(storedProcedure, _conn, _tran);
            }
            else
            {
                comm = new SqlCommand(storedProcedure, _conn);
            }

            (comm as SqlCommand).CommandType = CommandType.StoredProcedure;

            foreach (var pair in parms)
            {
                (comm as SqlCommand).Parameters.Add(new SqlParameter(pair.Key, pair.Value));
            }

            var retval = comm.ExecuteScalar();
            return retval;
        }

        /// <summary>
        /// Executes a SQL statement
        /// </summary>
        protected override object ExecuteScalar(string sql)
        {
            // No CommandType is set, so the command keeps the default Text and runs the SQL
            // statement directly.
            DbCommand comm = null;
            if (_tran != null)
            {
                comm = new SqlCommand(sql, _conn, _tran);
            }
            else
            {
                comm = new SqlCommand(sql, _conn);
            }

            return comm.ExecuteScalar();
        }

	
        /// <summary>
        /// Executes a SQL statement with a single value returned
        /// </summary>
        protected override object ExecuteScalar(string sql, Dictionary<string, object> parms)
        {
            DbCommand comm = null;
            if (_tran != null)
            {
                comm = new SqlCommand(sql, _conn, _tran);
            }
            else
            {
                comm = new SqlCommand(sql, _conn);
            }

            // Keys must match the parameter names in the SQL text, including the @. For example,
            // TableExists passes "@ObjectName" for its query "SELECT Object_id(@ObjectName)".
            foreach (var pair in parms)
            {
                (comm as SqlCommand).Parameters.Add(new SqlParameter(pair.Key, pair.Value));
            }

            return comm.ExecuteScalar();
        }

        /// <summary>
        /// Gets records from a stored procedure
        /// </summary>
        protected override List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure)
        {
            var retval = new List<Dictionary<string, object>>();

            DbCommand comm = null;

            if (_tran != null)
            {
                comm = new SqlCommand(storedProcedure, _conn, _tran);
            }
            else
            {
                comm = new SqlCommand(storedProcedure, _conn);
            }

            (comm as SqlCommand).CommandType = CommandType.StoredProcedure;
            // The reader is opened before the try, so if ExecuteReader throws there is nothing to
            // dispose.
            var rdr = (comm as SqlCommand).ExecuteReader();

            try
            {
                while ((rdr as SqlDataReader).Read())
                {
                    var drow = new Dictionary<string, object>();
                    // Copies every column of the current row, indexes 0 through FieldCount - 1.
                    for (var i = 0; i <= rdr.FieldCount - 1; i++)
                    {
                        // Rows are keyed by column name, so when two result columns share a name,
                        // the later column's value overwrites the earlier one. SQL NULL is stored
                        // as DBNull.Value, not null.
                        drow[rdr.GetName(i)] = rdr[i];
                    }
                    retval.Add(drow);
                }
            }
            finally
            {
                if (rdr != null)
                {
                    // The reader must be closed before the same connection can run another
                    // command, so it is disposed even when reading throws.
                    rdr.Dispose();
                }
            }

            // Returns one dictionary per row in server order, or an empty list when the procedure
            // returns no rows.
            return retval;
        }

        /// <summary>
        /// Gets records from a stored procedure
        /// </summary>
        protected override List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure, Dictionary<string, object> parms)
        {
            var retval = new List<Dictionary<string, object>>();

            DbCommand comm = null;

            if (_tran != null)
            {
                comm = new SqlCommand(storedProcedure, _conn, _tran);
            }
            else
            {
                comm = new SqlCommand(storedProcedure, _conn);
            }

            (comm as SqlCommand).CommandType = CommandType.StoredProcedure;

            // Parameters are added before ExecuteReader, and all of them are sent with the call.
            foreach (var pair in parms)
            {
                (comm as SqlCommand).Parameters.Add(new SqlParameter(pair.Key, pair.Value));
            }

            // Only the first result set is read, and any further result sets the procedure returns
            // are skipped.
            var rdr = (comm as SqlCommand).ExecuteReader();

            try
            {
                while ((rdr as SqlDataReader).Read())
                {
                    var drow = new Dictionary<string, object>();
                    for (var i = 0; i <= rdr.FieldCount - 1; i++)
                    {
                        drow[rdr.GetName(i)] = rdr[i];
                    }
                    retval.Add(drow);
                }
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Dispose();
                }
            }

            return retval;
        }

        /// <summary>
        /// Gets records using a parameterized SQL statement
        /// </summary>
        protected override List<Dictionary<string, object>> GetRecords(string sql, Dictionary<string, object> parms)
        {
            var retval = new List<Dictionary<string, object>>();

            DbCommand comm = null;

            if (_tran != null)
            {
                comm = new SqlCommand(sql, _conn, _tran);
            }
            else
            {
                comm = new SqlCommand(sql, _conn);
            }


            // This is the same parameter binding as ExecuteScalar, but here the command is read as
            // a row set rather than as a single value.
            foreach (var pair in parms)
            {
                (comm as SqlCommand).Parameters.Add(new SqlParameter(pair.Key, pair.Value));
            }

            var rdr = (comm as SqlCommand).ExecuteReader();

            try
            {
                while ((rdr as SqlDataReader).Read())
                {
                    var drow = new Dictionary<string, object>();
                    for (var i = 0; i <= rdr.FieldCount - 1; i++)
                    {
                        drow[rdr.GetName(i)] = rdr[i];
                    }
                    retval.Add(drow);
                }
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Dispose();
                }
            }

            return retval;
        }


        /// <summary>
        /// Gets records using a SQL statement
        /// </summary>
        protected override List<Dictionary<string, object>> GetRecords(string sql)
        {
            var retval = new List<Dictionary<string, object>>();

            DbCommand comm = null;

            if (_tran != null)
            {
                comm = new SqlCommand(sql, _conn, _tran);
            }
            else
            {
                comm = new SqlCommand(sql, _conn);
            }

            // The statement runs as plain text with no parameters, so any values in it must
            // already be part of the SQL string.
            var rdr = (comm as SqlCommand).ExecuteReader();

            try
            {
                while ((rdr as SqlDataReader).Read())
                {
                    var drow = new Dictionary<string, object>();
                    for (var i = 0; i <= rdr.FieldCount - 1; i++)
                    {
                        drow[rdr.GetName(i)] = rdr[i];
                    }
                    retval.Add(drow);
                }
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Dispose();
                }
            }

            return retval;
        }

        /// <summary>
        /// Executes a SQL statement
        /// </summary>
        protected override int ExecuteNonQuery(string sql)
        {
            DbCommand comm = null;

            if (_tran != null)
            {
                comm = new SqlCommand(sql, _conn, _tran);
            }
            else
            {
                comm = new SqlCommand(sql, _conn);
            }

            // Returns the affected-row count. DDL such as the CREATE statements below typically
            // reports -1.
            return comm.ExecuteNonQuery();
        }

        /// <summary>
        /// Executes a SQL statment
        /// </summary>
        protected override int ExecuteNonQuery(string sql, Dictionary<string, object> parms)
        {
            DbCommand comm = null;

            if (_tran != null)
            {
                comm = new SqlCommand(sql, _conn, _tran);
            }
            else
            {
                comm = new SqlCommand(sql, _conn);
            }

            // Binds values for ExecuteNonQuery in the same way the other command methods do.
            foreach (var pair in parms)
            {
                (comm as SqlCommand).Parameters.Add(new SqlParameter(pair.Key, pair.Value));
            }

            return comm.ExecuteNonQuery();
        }

        /// <summary>
        /// Begins a command transaction
        /// </summary>
        protected override void BeginTransaction()
        {
            // A nested call reuses the open transaction rather than starting another. Depth is not
            // counted, so the first Commit or Rollback ends the whole transaction.
            if (_tran == null)
            {
                // Needs the connection open first, so OpenConnection must come before this call.
                _tran = _conn.BeginTransaction();
            }
        }

        /// <summary>
        /// Commit a command transaction
        /// </summary>
        protected override void CommitTransaction()
        {
            if (_tran != null)
            {
                _tran.Commit();
            }
            // The field is cleared either way, so a later BeginTransaction starts fresh, and
            // calling this with no open transaction does nothing.
            _tran = null;
        }

        /// <summary>
        /// Rollback a command transaction
        /// </summary>
        protected override void RollbackTransaction()
        {
            if (_tran != null)
            {
                _tran.Rollback();
            }
            // Clears the field just as CommitTransaction does, so the commands that follow run
            // outside any transaction.
            _tran = null;
        }

        /// <summary>
        /// Close an open database connection
        /// </summary>
        protected override void CloseConnection()
        {
            if (_conn != null)
            {
                // Closes only an open connection and leaves the object in place for OpenConnection
                // to reopen.
                if (_conn.State == ConnectionState.Open)
                {
                    _conn.Close();
                }
            }
        }

        /// <summary>
        /// Open a new connection to the database
        /// </summary>
        protected override void OpenConnection()
        {
            // The connection string is read only once, when the connection is first created, so
            // later changes to ConnectionString don't affect an existing connection.
            if (_conn == null)
            {
                _conn = new SqlConnection(this.ConnectionString);
            }
            // Opens only from the Closed state, so repeated calls on an open connection change
            // nothing.
            if (_conn.State == ConnectionState.Closed)
            {
                _conn.Open();
            }
        }

        /// <summary>
        /// True if the cache table exists
        /// </summary>
        protected override bool TableExists(string tableName)
        {
            var sql = "SELECT Object_id(@ObjectName)";
            var parms = new Dictionary<string, object>();
            // Wraps the name in brackets and doubles any "]" so OBJECT_ID parses it as one quoted
            // identifier. For example, Cache]X becomes [Cache]]X]. A null name becomes [].
            parms["@ObjectName"] = "[" + (tableName ?? string.Empty).Replace("]", "]]") + "]";
            var ret = this.ExecuteScalar(sql, parms);
            // OBJECT_ID returns SQL NULL for an unknown name, which arrives as DBNull.Value. A
            // null result, meaning no row at all, also counts as not found.
            if (ret != null)
            {
                // DBNull.Value is a singleton, so this reference comparison is enough to detect a
                // NULL result.
                return (ret != DBNull.Value);
            }
            return false;
        }

        /// <summary>
        /// True if the stored procedure exists
        /// </summary>
        protected override bool StoredProcedureExists(string storedProcedureName)
        {
            var sql = "select Object_id(@ObjectName)";
            var parms = new Dictionary<string, object>();
            // OBJECT_ID is called without a type argument, so it matches any schema object with
            // this name, not only procedures.
            parms["@ObjectName"] = "[" + (storedProcedureName ?? string.Empty).Replace("]", "]]") + "]";
            var ret = this.ExecuteScalar(sql, parms);
            if (ret != null)
            {
                return (ret != DBNull.Value);
            }
            return false;
        }

        /// <summary>
        /// Gets the current date from the database server
        /// </summary>
        protected override DateTime GetDatabaseServerDate()
        {
            var sql = "SELECT GetDate()";
            // Uses the database server's clock rather than the local one, converted through
            // Util.CDate.
            return Util.CDate(this.ExecuteScalar(sql));
        }


        /// <summary>
        /// Creates the CacheInfo table
        /// </summary>
        protected override void CreateCacheTable()
        {
            string sql = null;

            // Id is the uniqueidentifier primary key, and Value holds the payload as image. The
            // column list here matches the columns the save-list MERGE writes. The table name is
            // bracketed but its characters are not escaped.
            sql = "CREATE TABLE [" + this.CacheTableName + "] (" + " [Id] [uniqueidentifier] NOT NULL," + " [Value] [image] NULL, " + " [Filename] [nvarchar](500) COLLATE SQL_Latin1_General_CP1_CI_AS NULL," + " [ISFile] [bit] NULL, " + " [ExpirationDate] [datetime] NULL, " + " [LastUpdated] [datetime] NULL, " + " [Tag] [nvarchar](250) COLLATE SQL_Latin1_General_CP1_CI_AS NULL, " + " [FullTypeName] [nvarchar](1000) COLLATE SQL_Latin1_General_CP1_CI_AS NULL, " + " [AccessCount] [int], " + " PRIMARY KEY ([Id])" + " )";

            this.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Creates a sproc to get the cached item
        /// </summary>
        protected override void CreateLoadCacheObjectSproc()
        {
            string sql = null;
            // Returns every cache row plus a tag_order column. That column is @MinTag where Tag
            // equals @SearchTag and @MaxId where it differs. A row with a NULL Tag matches neither
            // WHEN, so its tag_order is NULL.
            sql = "CREATE Procedure [" + this.SprocNameLoadCacheObject + "] ( " + "@SearchTag nvarchar(250),@CurrentDate datetime, @MinTag int,@MaxId int" + ")as SELECT     Top 100 Percent [" + this.CacheTableName + "].*, " + "tag_order = CASE " + "WHEN tag = @SearchTag then @MinTag " + "WHEN tag <> @SearchTag THEN @MaxId " + "END FROM         [" + this.CacheTableName + "]";
            
            this.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Creates a sproc to save a cached item
        /// </summary>
        protected override void CreateSaveCacheObjectSproc()
        {
            string sql = null;

            // The parameters are the ones the base provider passes, named after the columns.
            sql = "CREATE Procedure [" + this.SprocNameSaveCacheObject + "] ( " + "@CacheGuid nvarchar(36), @CacheKey nvarchar(450), @CacheObject nvarchar(max), @AssemblyName nvarchar(450), " + "@AssemblyVersion nvarchar(50), @BytesUsed bigint, @ClassName nvarchar(450), @CreateDate datetime, @Dependencies nvarchar(max), " + "@Expiration nvarchar(50), @ExpirationDate datetime, @ExpirationMinutes int, @LastUsed datetime, @ObjectType nvarchar(450), @TimesUsed bigint" + ") as " + "DELETE FROM [" + this.CacheTableName + "] WHERE CacheGuid = @CacheGuid; " + "INSERT INTO [" + this.CacheTableName + "] (CacheGuid, CacheKey, CacheObject, AssemblyName, AssemblyVersion, BytesUsed, ClassName, CreateDate, Dependencies, Expiration, ExpirationDate, ExpirationMinutes, LastUsed, ObjectType, TimesUsed) " + "VALUES (@CacheGuid, @CacheKey, @CacheObject, @AssemblyName, @AssemblyVersion, @BytesUsed, @ClassName, @CreateDate, @Dependencies, @Expiration, @ExpirationDate, @ExpirationMinutes, @LastUsed, @ObjectType, @TimesUsed)";

            this.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Creates a sproc to delete a cached item
        /// </summary>
        protected override void CreateDeleteCacheObjectSproc()
        {
            string sql = null;

            // Removes the row whose CacheGuid equals the parameter, and no row is affected when
            // none matches.
            sql = "CREATE Procedure [" + this.SprocNameDeleteCacheObject + "] ( " + "@CacheGuid nvarchar(36)" + ") as " + "DELETE FROM [" + this.CacheTableName + "] WHERE CacheGuid = @CacheGuid";

            this.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Creates a sproc to load the cache information list
        /// </summary>
        protected override void CreateLoadListSproc()
        {
            string sql = null;

            // Selects the descriptive columns of each entry and leaves out the CacheObject
            // payload, so loading the list doesn't pull the cached data.
            sql = "CREATE Procedure [" + this.SprocNameLoadList + "] as " + "SELECT AssemblyName, AssemblyVersion, BytesUsed, CacheGuid, CacheKey, ClassName, CreateDate, Dependencies, Expiration, ExpirationDate, ExpirationMinutes, LastUsed, ObjectType, TimesUsed FROM [" + this.CacheTableName + "]";

            this.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Creates the sproc to update the cache
        /// </summary>
        protected override void CreateSaveListSproc()
        {
            string sql = null;

            // Upserts by Id from a table-valued parameter of the user-defined table type
            // CacheTableListTypeName. That type must exist before this CREATE runs, and READONLY
            // is required for table-valued parameters. Matched rows have every non-key column
            // overwritten, unmatched rows are inserted, and table rows missing from @PutList are
            // left alone. The trailing semicolon is required to end the MERGE.
            sql = "CREATE Procedure [" + this.SprocNameSaveList + "] " + "@PutList as [" + this.CacheTableListTypeName + "] READONLY " + "as merge into [" + this.CacheTableName + "] AS T " + "using @PutList as S on (S.[Id] = T.[Id]) " + "when matched then UPDATE SET " +
                  "T.Value = S.Value, " +
                  "T.[Filename] = S.[Filename], " +
                  "T.IsFile = S.IsFile, " +
                  "T.ExpirationDate = S.ExpirationDate, " +
                  "T.LastUpdated = S.LastUpdated, " +
                  "T.Tag = S.Tag, " +
                  "T.FullTypeName = S.FullTypeName, " +
                  "T.AccessCount = S.AccessCount " +
                   "When Not MATCHED then insert " +
                  "(Id,Value,[Filename],IsFile,ExpirationDate,LastUpdated,Tag,FullTypeName,AccessCount) " +
                   "values (S.Id,S.Value,S.Filename,S.IsFile,S.ExpirationDate,s.LastUpdated,s.Tag,s.FullTypeName,s.AccessCount);";
        
            this.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Creates the syncronization table
        /// </summary>
        protected override void CreateSyncTable()
        {
            string sql = null;

            // ID is an IDENTITY that starts at 1 and steps by 1. Each row records when the cache
            // was changed and by which uniqueidentifier.
            sql = "CREATE TABLE [" + this.SyncTableName + "] (" + " [ID] [int] IDENTITY (1, 1) NOT NULL ," + " [UpdateDate] [datetime] NULL, " + " [UpdateBy] [uniqueidentifier] NULL ) ON [PRIMARY];";
            
            this.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Creates a sproc that checks if the cache has changed
        /// </summary>
        protected override void CreateIsCacheChangedSproc()
        {
            string sql = null;

            // Returns CNT, the number of sync rows updated at or after @PutDate by an id other
            // than @ID. For example, with @PutDate at 10:00 and one row from another id at 10:05,
            // CNT is 1; if that row carries @ID, CNT is 0. Rows with a NULL UpdateBy never count.
            // NOLOCK lets this read go ahead without waiting on the exclusive lock the update-sync
            // procedure takes.
            sql = "CREATE PROCEDURE [" + this.SprocNameIsCacheChanged + "] ( " + "@PutDate datetime,@ID uniqueidentifier " + ") AS " + "select CNT = (SELECT Count(*) FROM [" + this.SyncTableName + "]  WITH (NOLOCK) WHERE UpdateDate >= @PutDate and UpdateBY <> @ID )";
        
            this.ExecuteNonQuery(sql);
        }
    	
        /// <summary>
        /// Creates the sproc to update an entry in the sync table
        /// </summary>
        protected override void CreateUpdateSyncSproc()
        {
            string sql = null;

            // This replaces every sync row with one row holding the server's date and the id the
            // base provider passes as @isChanged. TABLOCKX holds an exclusive lock on the whole
            // table while the delete runs.
            sql = "CREATE Procedure [" + this.SprocNameUpdateSync + "] ( @isChanged uniqueidentifier ) AS " + "delete FROM [" + this.SyncTableName + "]  WITH (TABLOCKX); " + "insert into [" + this.SyncTableName + "] (UpdateDate, UpdateBy) values (GetDate(), @isChanged)";
        
            this.ExecuteNonQuery(sql);
        }
    }
}
