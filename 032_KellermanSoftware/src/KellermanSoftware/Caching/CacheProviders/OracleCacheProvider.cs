/*
 * Supplies the Oracle data access that DatabaseCacheProvider builds on. It keeps one
 * OracleConnection in the Database property, runs plain SQL text through it, and turns reader rows
 * into dictionaries keyed by column name. Every SQL string and every parameter name is upper-cased
 * before it runs. The connection must be opened with OpenConnection first, because the query
 * helpers use Database without checking it. Stored procedures are not supported: each sproc member
 * throws NotImplementedException, and UseStoredProcedures rejects true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;

namespace KellermanSoftware.Caching.CacheProviders
{	
    public class OracleCacheProvider: DatabaseCacheProvider
	{
        /// <summary>
        /// Passes two empty strings on, so the item and size limits below are set on this path too.
        /// </summary>
        public OracleCacheProvider() : this(string.Empty, string.Empty)
        {
	    }
	
	    public OracleCacheProvider(string userName, string licenseKey) : base(userName, licenseKey)
	    {
            // These defaults of 10000 items and 100 megabytes are set after the base constructor
            // runs, so they replace any values it assigned.
            this.MaxCacheItems = 10000;
            this.MaxMegabytes = 100;
	    }
	
		#region "Properties"

        /// <summary>
        /// OpenConnection creates this lazily. It stays assigned after CloseConnection, so later
        /// opens reopen the same object.
        /// </summary>
        private OracleConnection Database { get; set; }

        /// <summary>
        /// This is non-null only between BeginTransaction and a commit or rollback, and those
        /// methods test it as their flag.
        /// </summary>
        private OracleTransaction Transaction { get; set; }
	
		protected override string ParameterPrefix
		{
			get
			{			
				// Oracle marks bind variables with a colon, as in :KEY inside SQL text.
				return ":";
			}
        }
		
		public override bool UseStoredProcedures {
			get{return base.UseStoredProcedures;}			
			set
			{
				
				// Only false is ever stored. True throws at once, so the provider stays on the
				// plain SQL path.
				if (value == true) {
					throw new NotImplementedException("Stored procedures are not implemented for Oracle.");
				} else {
					base.UseStoredProcedures = false;
				}
				
			}
		}
	
		#endregion
	
		#region "Stored Procedures"
	
		/// <summary>
		/// Like every sproc member below, this throws at once. The UseStoredProcedures setter keeps
		/// the flag false to match.
		/// </summary>
		protected override bool StoredProcedureExists(string storedProcedureName)
		{
			throw new NotImplementedException("Stored procedures are not implemented for Oracle.");
		}	
	
		protected override List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure)
		{
			throw new NotImplementedException("Stored procedures are not implemented for Oracle.");
		}
	
		protected override List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure, Dictionary<string, object> parms)
		{
	        throw new NotImplementedException("Stored procedures are not implemented for Oracle.");
		}
	
		protected override int ExecuteNonQuerySproc(string storedProcedure)
		{
			throw new NotImplementedException("Stored procedures are not implemented for Oracle.");
		}
	
	
		protected override int ExecuteNonQuerySproc(string storedProcedure, Dictionary<string, object> parms)
		{
			throw new NotImplementedException("Stored procedures are not implemented for Oracle.");
		}
	
		protected override object ExecuteScalarSproc(string sql)
		{
			throw new NotImplementedException("Stored procedures are not implemented for Oracle.");
		}
	
		protected override object ExecuteScalarSproc(string sql, Dictionary<string, object> parms)
		{
			throw new NotImplementedException("Stored procedures are not implemented for Oracle.");
		}
	
		#endregion
	
	
		#region "Individual Sql"
	
		protected override Object ExecuteScalar(string sql)
		{
            // The whole statement is upper-cased before it is sent, so 'select x from t' becomes
            // 'SELECT X FROM T'.
            sql = sql.ToUpper();
	
			IDbCommand command = new OracleCommand(sql, this.Database);
	        // The result is the first column of the first row, or null when no row comes back.
	        return ((OracleCommand) command).ExecuteScalar();
	    }
	
		protected override Object ExecuteScalar(string sql, Dictionary<string, object> parms)
		{
            sql = sql.ToUpper();
	
			IDbCommand command = new OracleCommand(sql, this.Database);
			// Each dictionary key becomes an upper-cased parameter name, so key 'cacheKey' is
			// added as 'CACHEKEY' to match the upper-cased SQL text.
			foreach (var parm in parms)
                (command as OracleCommand).Parameters.Add(new OracleParameter(parm.Key.ToUpper(), parm.Value));

            return ((OracleCommand) command).ExecuteScalar();
	    }
	
		protected override List<Dictionary<string, object>> GetRecords(string sql, Dictionary<string, object> parms)
	    {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            sql = sql.ToUpper();
	
			IDbCommand command = new OracleCommand(sql, this.Database);
			foreach (var parm in parms)
                (command as OracleCommand).Parameters.Add(new OracleParameter(parm.Key.ToUpper(), parm.Value));

            // The using block disposes the reader even if reading a row throws. The connection
            // itself is left open for the caller to close.
            using (OracleDataReader reader = ((OracleCommand) command).ExecuteReader()) {
			    Dictionary<string, object> dbstuff;
                int i;

                while ((reader as OracleDataReader).Read()) {
					// Each row gets a fresh dictionary keyed by column name. Three rows of two
					// columns give three two-entry dictionaries, and no rows give an empty list.
					// Two columns with the same name make Add throw.
					dbstuff = new Dictionary<string, object>();
			
                    // i runs from 0 to FieldCount - 1 inclusive, so each column is read once.
                    for (i = 0; i <= (reader as OracleDataReader).FieldCount - 1; i++) {
                        dbstuff.Add(reader.GetName(i), reader.GetValue(i));
					}
					list.Add(dbstuff);
				}
			}
	
			return list;
	    }
	
		/// <summary>
		/// This works like the parameterised overload above, but binds no parameters.
		/// </summary>
		protected override List<Dictionary<string, object>> GetRecords(string sql)
	    {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            sql = sql.ToUpper();
			
			IDbCommand command = new OracleCommand(sql, this.Database);
            using (OracleDataReader reader = ((OracleCommand) command).ExecuteReader())
            {
			    Dictionary<string, object> dbstuff;
                int i;

                while (((OracleDataReader) reader).Read())
                {
					dbstuff = new Dictionary<string, object>();

                    for (i = 0; i <= ((OracleDataReader) reader).FieldCount - 1; i++)
                    {
                        dbstuff.Add(reader.GetName(i), reader.GetValue(i));
                    }
                    list.Add(dbstuff);
                }
            }

            return list;
	    }
	
	
		protected override int ExecuteNonQuery(string sql)
		{
            sql = sql.ToUpper();
	
			IDbCommand command = new OracleCommand(sql, this.Database);
	        // The count returned is the number of rows affected, as reported by the provider.
	        return ((OracleCommand) command).ExecuteNonQuery();
	    }
	
		protected override int ExecuteNonQuery(string sql, Dictionary<string, object> parms)
		{
            sql = sql.ToUpper();
	
			IDbCommand command = new OracleCommand(sql, this.Database);
			foreach (var parm in parms)
                (command as OracleCommand).Parameters.Add(new OracleParameter(parm.Key.ToUpper(), parm.Value));

            return ((OracleCommand) command).ExecuteNonQuery();
	    }
	
		#endregion
	
		#region "Transactions"
	
		protected  override void BeginTransaction()
		{
			// A transaction starts only when none is pending, so repeated calls share the first
			// one. Database must already be open.
			if (this.Transaction == null)
                this.Transaction = this.Database.BeginTransaction() as OracleTransaction;
		}
	
		protected  override void CommitTransaction()
		{
			if (this.Transaction != null) {
                this.Transaction.Commit();
                // Clearing the field lets the next BeginTransaction start a new transaction.
                this.Transaction = null;
			}
		}
	
		protected  override void RollbackTransaction()
		{
			if (this.Transaction != null) {
                this.Transaction.Rollback();
                // As with commit, clearing the field after rollback allows a new transaction to
                // begin.
                this.Transaction = null;
			}
		}
	
		#endregion
	
		#region "Server Info"
	
		protected override DateTime GetDatabaseServerDate()
		{
			string sql = "SYSDATE";
			// The text goes through ExecuteScalar like any other statement, and Util.CDate
			// converts whatever it returns to a DateTime.
			return Util.CDate(this.ExecuteScalar(sql));
        }
		#endregion
	
		#region "Connection Handling"
	
		/// <summary>
		/// This closes only an open connection, so calling it twice, or before any OpenConnection,
		/// does nothing.
		/// </summary>
		protected override void CloseConnection()
		{
			//Oracle will pool the connection so it is safe to close after each access
			if (this.Database != null && this.Database.State == ConnectionState.Open)
                this.Database.Close();
		}
	
		protected override void OpenConnection()
		{
			//See http://support.microsoft.com/?id=317604 as to why we are not using the Using statement
			//Connection will be pooled by ADO.NET so the next open/close will not pay to recreate a new connection
			if (this.Database == null)
            {
                this.Database = new OracleConnection(this.ConnectionString);
                this.Database.Open();
            }
            //Open will reuse pooled connection if one is available
            else if (this.Database.State == ConnectionState.Closed)
                this.Database.Open();
		}
	
		#endregion
	
		#region "Initialize Caching"
	
		protected override bool TableExists(string tableName)
		{
            object exists;

            // The upper-cased name fills placeholder {0}, and ExecuteScalar then upper-cases the
            // whole statement again.
            string sql = string.Format(OracleConstants.TableExistsSql, tableName.ToUpper());

			exists = this.ExecuteScalar(sql);

			// Any scalar that is neither null nor DBNull counts as the table existing, so a query
			// that finds no row reports it as absent.
			if (exists != null && exists != DBNull.Value) {
				return true;
			} else {
				return false;
			}
        }
	
		protected override void CreateCacheTable()
		{
			string sql = OracleConstants.CreateCacheTableSql;
            // The [[TABLENAME]] marker is swapped for CacheTableName before ExecuteNonQuery
            // upper-cases the statement.
            sql = sql.Replace("[[TABLENAME]]", this.CacheTableName);

            this.ExecuteNonQuery(sql);
		}
	
		protected override void CreateSyncTable()
		{
			string sql = OracleConstants.CreateSyncTableSql;
			// The [[SYNCTABLENAME]] marker is swapped for SyncTableName in the same way.
			sql = sql.Replace("[[SYNCTABLENAME]]", this.SyncTableName);

            this.ExecuteNonQuery(sql);
		}

		/// <summary>
		/// This sproc creation member and all those below it throw, in line with the setter
		/// refusing UseStoredProcedures = true.
		/// </summary>
		protected override void CreateSaveCacheObjectSproc()
		{
			throw new NotImplementedException("Stored procedures are not implemented for Oracle.");
		}

		protected override void CreateLoadCacheObjectSproc()
		{
			throw new NotImplementedException("Stored procedures are not implemented for Oracle.");
		}
	
		protected override void CreateDeleteCacheObjectSproc()
		{
			throw new NotImplementedException("Stored procedures are not implemented for Oracle.");
		}
	
		protected override void CreateSaveListSproc()
		{
			throw new NotImplementedException("Stored procedures are not implemented for Oracle.");
		}
	
		protected override void CreateLoadListSproc()
		{
			throw new NotImplementedException("Stored procedures are not implemented for Oracle.");
		}
	
		protected override void CreateIsCacheChangedSproc()
		{
			throw new NotImplementedException("Stored procedures are not implemented for Oracle.");
		}

		protected override long SaveCacheObjectBySproc<T>(string cacheGuid, CacheInfo info, T cacheObject)
		{
			throw new NotImplementedException("Stored procedures are not implemented for Oracle.");
		}

		protected override void CreateUpdateSyncSproc()
		{
			throw new NotImplementedException("Stored procedures are not implemented for Oracle.");
		}

	    #endregion
	  }
	}
