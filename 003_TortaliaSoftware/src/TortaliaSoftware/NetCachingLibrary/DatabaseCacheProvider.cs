using System;
using System.Collections.Generic;
using System.Data.Common;

namespace TortaliaSoftware.NetCachingLibrary
{
    /// <summary>
    /// A storage provider that uses a Database as the backing store.
    /// </summary>
    public abstract class DatabaseCacheProvider : StorageProvider
    {
        #region "Private"

        /// <summary>
        /// Counts operations since the last batch commit. It is reset by each batch commit and by
        /// PerformCommitTransaction.
        /// </summary>
        private int _transactionItems = 0;
        /// <summary>
        /// Tracks whether PerformBeginTransaction has opened a transaction, so begins and final
        /// commits are not repeated.
        /// </summary>
        private bool _inTransaction;

        #endregion

        #region "Constructors"

         /// <summary>
        /// Create an default instance of the DatabaseCacheProvider
        /// </summary>
        protected DatabaseCacheProvider() : this(string.Empty, string.Empty)
        { }

        #endregion

        #region "Public Variables"

        private string _connectionString = string.Empty;
        private string _cacheTableName = "CacheTable";
        private string _syncTableName = "SyncTable";

        private string _sprocNameSaveCacheObject = "StoredProc_SaveCacheObject";
        private string _sprocNameLoadCacheObject = "StoredProc_LoadCacheObject";
        private string _sprocNameDeleteCacheObject = "StoredProc_DeleteCacheObject";
        private string _sprocNameSaveList = "StoredProc_SaveCacheInfo";
        private string _sprocNameLoadList = "StoredProc_LoadCacheInfo";
        private string _sprocNameIsCacheChanged = "StoredProc_IsCacheChanged";
        private string _sprocNameUpdateSync = "StoredProc_UpdateSync";

        #endregion

        #region "Protected Variables"
        /// <summary>
        /// Database server time at the last list load. It starts at MinValue, so any stored sync
        /// date counts as newer until a list has been loaded.
        /// </summary>
        private DateTime _otherServerDate = DateTime.MinValue;
        #endregion

        #region "Protected Constructors"
        /// <summary>
        /// Create an instance of the DatabaseCacheProvider
        /// </summary>
        protected DatabaseCacheProvider(string userName, string licenseKey)
            : base(userName, licenseKey)
        { }
        #endregion

        #region "Protected Properties"
        /// <summary>
        /// The date of the database server when the list of cached objects was last loaded
        /// </summary>
        protected DateTime OtherServerDate
        {
            get
            {
                return _otherServerDate;
            }
            set
            {
                _otherServerDate = value;
            }
        }

        /// <summary>
        /// The prefix used for parameters in SQL statements and stored procedures
        /// </summary>
        protected abstract string ParameterPrefix
        {
            // Prepended to every parameter name and substituted for {0} in the SQL text.
            get;
        }

        #endregion

        #region "Public Properties"
        /// <summary>
        /// When true all database interaction is done by stored procedures. Set before calling Setup()
        /// </summary>
        public virtual bool UseStoredProcedures { get; set; } = false;

        /// <summary>
        /// The connection to use use in the database server
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return _connectionString;
            }
            set
            {
                _connectionString = value;
            }
        }

        /// <summary>
        /// The table name to store CacheInfo in. Will create if it doesn't exist
        /// </summary>
        public string CacheTableName
        {
            get
            {
                return _cacheTableName;
            }
            set
            {
                _cacheTableName = value;
            }
        }

        /// <summary>
        /// The table name in the database server used to store the last update time the list of cached objects was changed.
        /// </summary>
        public string SyncTableName
        {
            get
            {
                return _syncTableName;
            }
            set
            {
                _syncTableName = value;
            }
        }
        #endregion

        #region "Stored Procedure Used By Library"
        /// <summary>
        /// The name of the stored procedure we will create for updating the sync table.
        /// Override to use your own name.
        /// </summary>
        public string SprocNameUpdateSync
        {
            get
            {
                return _sprocNameUpdateSync;
            }
            set
            {
                _sprocNameUpdateSync = value;
            }
        }

        /// <summary>
        /// The name of the stored procedure we will create for loading the list of cached items.
        /// Override to use your own name.
        /// </summary>
        public string SprocNameLoadList
        {
            get
            {
                return _sprocNameLoadList;
            }
            set
            {
                _sprocNameLoadList = value;
            }
        }

        /// <summary>
        /// The name of the stored procedure we will create for checking if the cache is changed.
        /// Override to use your own name.
        /// </summary>
        public string SprocNameIsCacheChanged
        {
            get
            {
                return _sprocNameIsCacheChanged;
            }
            set
            {
                _sprocNameIsCacheChanged = value;
            }
        }

        /// <summary>
        /// The name of the stored procedure we will create for saving a cached item.
        /// Override to use your own name.
        /// </summary>
        public string SprocNameSaveCacheObject
        {
            get
            {
                return _sprocNameSaveCacheObject;
            }
            set
            {
                _sprocNameSaveCacheObject = value;
            }
        }

        /// <summary>
        /// The name of the stored procedure we will create for loading a cache object.
        /// Override to use your own name.
        /// </summary>
        public string SprocNameLoadCacheObject
        {
            get
            {
                return _sprocNameLoadCacheObject;
            }
            set
            {
                _sprocNameLoadCacheObject = value;
            }
        }

        /// <summary>
        /// The name of the stored procedure we will create for deleteing a cached item.
        /// Override to use your own name.
        /// </summary>
        public string SprocNameDeleteCacheObject
        {
            get
            {
                return _sprocNameDeleteCacheObject;
            }
            set
            {
                _sprocNameDeleteCacheObject = value;
            }
        }

        /// <summary>
        /// The name of the stored procedure we will create for saving the list of items.
        /// Override to use your own name.
        /// </summary>
        public string SprocNameSaveList
        {
            get
            {
                return _sprocNameSaveList;
            }
            set
            {
                _sprocNameSaveList = value;
            }
        }

        #endregion

        #region "Abstract Methods"

        /// <summary>
        /// Execute a SQL statement such as an UPDATE or INSERT
        /// </summary>
        protected abstract int ExecuteNonQuery(string sql);

        /// <summary>
        /// Execute a SQL statement such as an UPDATE or INSERT
        /// </summary>
        protected abstract int ExecuteNonQuery(string sql, Dictionary<string, object> parms);

        /// <summary>
        /// Execute a scalar and return one value as an object (i.e. an aggregate function)
        /// </summary>
        protected abstract object ExecuteScalar(string sql);

        /// <summary>
        /// Execute a scalar and return one value as an object (i.e. an aggregate function)
        /// </summary>
        protected abstract object ExecuteScalar(string sql, Dictionary<string, object> parms);

        /// <summary>
        /// Execute a SQL scalar and return one value as an object. Stored procedure is an aggregate function
        /// </summary>
        protected abstract object ExecuteScalarSproc(string storedProcedure);

        /// <summary>
        /// Execute a SQL scalar and return one value as an object. Stored procedure is an aggregate function
        /// </summary>
        protected abstract object ExecuteScalarSproc(string storedProcedure, Dictionary<string, object> parms);

        /// <summary>
        /// Execute a stored procedure statement such as an UPDATE or INSERT
        /// </summary>
        protected abstract int ExecuteNonQuerySproc(string storedProcedure, Dictionary<string, object> parms);

        /// <summary>
        /// Execute a stored procedure such as an UPDATE or INSERT
        /// </summary>
        protected abstract int ExecuteNonQuerySproc(string storedProcedure);

        /// <summary>
        /// Executes a SQL statement which returns records. The dictionary key is the column
        /// name, the value is the column's value
        /// </summary>
        protected abstract List<Dictionary<string, object>> GetRecords(string sql);

        /// <summary>
        /// Executes a SQL statement which returns records. The dictionary key is the column
        /// name, the value is the column's value
        /// </summary>
        protected abstract List<Dictionary<string, object>> GetRecords(string sql, Dictionary<string, object> parms);

        /// <summary>
        /// Executes a sproc which returns records. The dictionary key is the column
        /// name, the value is the column's value
        /// </summary>
        protected abstract List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure);

        /// <summary>
        /// Executes a sproc which returns records. The dictionary key is the column
        /// name, the value is the column's value
        /// </summary>
        protected abstract List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure, Dictionary<string, object> parms);

        /// <summary>
        /// Rollback the current transaction using the provider specific wrapper
        /// </summary>
        protected abstract void RollbackTransaction();

        /// <summary>
        /// Start a transaction using the provider specific wrapper
        /// </summary>
        protected abstract void BeginTransaction();

        /// <summary>
        /// Commit the current transaction using the provider specific wrapper
        /// </summary>
        protected abstract void CommitTransaction();

        /// <summary>
        /// Close the connection using the provider specific wrapper
        /// </summary>
        protected abstract void CloseConnection();

        /// <summary>
        /// Open the connection using the provider specific wrapper
        /// </summary>
        protected abstract void OpenConnection();

        /// <summary>
        /// Returns true if a table exists in the current database. Must be overwritten for each database provider
        /// </summary>
        protected abstract bool TableExists(string tableName);
        /// <summary>
        /// Returns true if a stored procedure exists in the current database
        /// </summary>
        protected abstract bool StoredProcedureExists(string storedProcedureName);

        /// <summary>
        /// Returns date according to database server. Must be overwritten for each database provider
        /// </summary>
        protected abstract DateTime GetDatabaseServerDate();

        /// <summary>
        /// Creates a CacheTable in the database. If table currently exists it's deleted
        /// </summary>
        protected abstract void CreateCacheTable();

        /// <summary>
        /// Creates a SyncTable in the database. If table currently exists it's deleted
        /// </summary>
        protected abstract void CreateSyncTable();
        #endregion

        #region "Stored Procedures To Create"
        /// <summary>
        /// Create the Save Cache Object sproc in the database specific provider.
        /// Called from Setup().
        /// </summary>
        protected abstract void CreateSaveCacheObjectSproc();

        /// <summary>
        /// Create the LoadCacheObject sproc in the database specific provider
        /// Called from Setup().
        /// </summary>
        protected abstract void CreateLoadCacheObjectSproc();

        /// <summary>
        /// Create the DeleteCacheObject sproc in the database specific provider
        /// Called from Setup().
        /// </summary>
        protected abstract void CreateDeleteCacheObjectSproc();

        /// <summary>
        /// Create the SaveListSproc sproc in the database specific provider
        /// Called from Setup().
        /// </summary>
        protected abstract void CreateSaveListSproc();

        /// <summary>
        /// Create the LoadList sproc in the database specific provider
        /// Called from Setup().
        /// </summary>
        protected abstract void CreateLoadListSproc();

        /// <summary>
        /// Create the IsCacheChanged sproc in the database specific provider
        /// Called from Setup().
        /// </summary>
        protected abstract void CreateIsCacheChangedSproc();

        /// <summary>
        /// Create the UpdateSync sproc in the database specific provider
        /// Called from Setup().
        /// </summary>
        protected abstract void CreateUpdateSyncSproc();
        #endregion

        #region "Protected Methods"

        /// <summary>
        /// Clears the cacheinfo table using delete sql
        /// </summary> 
        protected override void PerformClearAll()
        {
            // The literal table name is replaced with the configured CacheTableName before
            // running.
            string sql = "DELETE FROM CacheTable";
            sql = sql.Replace("CacheTable", CacheTableName);
            OpenConnection();
            // A commit is issued before the delete runs.
            PerformCommitTransaction();
            ExecuteNonQuery(sql);
            // The connection is closed here, unlike the load and save paths, which leave it open.
            CloseConnection();
            // After the table is emptied, the in-memory list and queue are replaced by
            // NewListAndQueue, so memory matches the empty table.
            NewListAndQueue();
        }

        /// <summary>
        /// Looks up a column value whatever the case of its name. It tries the exact key, then the
        /// upper-case form, then a linear scan comparing both sides upper-cased. If nothing
        /// matches, the final indexer throws KeyNotFoundException, so a missing column fails loudly
        /// rather than returning null.
        /// </summary>
        object GetInsensitive(Dictionary<string, object> dictionary, string key)
        {
            if (dictionary.ContainsKey(key))
            {
                return dictionary[key];
            }
            else if (dictionary.ContainsKey(key.ToUpper()))
            {
                return dictionary[key.ToUpper()];
            }

            //Keys are no good :(
            foreach (string theKey in dictionary.Keys)
            {
                if (theKey.ToUpper() == key.ToUpper())
                {
                    return dictionary[theKey];
                }
            }

            return dictionary[key]; //will crash
        }

        /// <summary>
        /// Update the Sync table using a stored procedure with a connection to the database
        /// </summary>
        protected virtual void UpdateSyncBySproc()
        {
            Dictionary<string, object> parms = new Dictionary<string, object>();
            // The sync row is keyed by this machine's name, so each server records only its own
            // last change.
            parms.Add(string.Format("{0}machineName", ParameterPrefix), Environment.MachineName);
            ExecuteNonQuerySproc(SprocNameUpdateSync, parms);
        }

        /// <summary>
        /// Update the Sync table using a SQL string with a connection to the database
        /// </summary>
        protected virtual void UpdateSyncBySql()
        {
            try
            {
                string sql;
                Dictionary<string, object> parms;

                PerformBeginTransaction();
                sql = "SELECT * FROM SyncTable where MachineName = {0}machineName FOR UPDATE";
                sql = sql.Replace("SyncTable", SyncTableName);
                sql = sql.Replace("{0}", ParameterPrefix);

                parms = new Dictionary<string, object>();
                parms.Add(string.Format("{0}machineName", ParameterPrefix), Environment.MachineName);

                List<Dictionary<string, object>> results = GetRecords(sql, parms);

                // The timestamp comes from the database server, so every machine writes times on
                // one shared clock.
                DateTime theDate = GetDatabaseServerDate();

                parms.Clear();
                // The parameters are rebuilt, so the update and insert both receive the machine
                // name and the server date.
                parms.Add(string.Format("{0}machineName", ParameterPrefix), Environment.MachineName);
                parms.Add(string.Format("{0}updated", ParameterPrefix), theDate);

                // There is one sync row per machine name. An existing row is updated; otherwise a
                // new row is inserted.
                if (results.Count > 0)
                {
                    sql = "UPDATE SyncTable SET  LastUpdated = {0}updated WHERE MachineName = {0}machineName";
                    sql = sql.Replace("SyncTable", SyncTableName);
                    sql = sql.Replace("{0}", ParameterPrefix);
                    ExecuteNonQuery(sql, parms);
                }
                else
                {
                    sql = "INSERT INTO SyncTable (MachineName, LastUpdated) VALUES({0}machineName, {0}updated)";
                    sql = sql.Replace("SyncTable", SyncTableName);
                    sql = sql.Replace("{0}", ParameterPrefix);

                    ExecuteNonQuery(sql, parms);
                }

                CommitEveryMaxTransactionItems();
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Execute the IsCacheChanged sproc to determine if cache is dirty
        /// </summary>
        protected virtual bool IsCacheChangedBySproc()
        {
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add(string.Format("{0}machineName", ParameterPrefix), Environment.MachineName);

            DateTime date = CDate(ExecuteScalarSproc(SprocNameIsCacheChanged, parms));

            // Reports a change only when the stored date is strictly later than the date recorded
            // at the last list load. An equal date counts as unchanged.
            return date > OtherServerDate;
        }

        /// <summary>
        /// Delete a cacheinfo from the list by SQL
        /// </summary>
        protected virtual void DeleteCacheObjectBySql(string cacheGuid)
        {
            string sql = "DELETE FROM CacheTable WHERE CacheGuid = {0}cache";
            sql = sql.Replace("CacheTable", CacheTableName);
            sql = sql.Replace("{0}", ParameterPrefix);

            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add(string.Format("{0}cache", ParameterPrefix), cacheGuid);

            ExecuteNonQuery(sql, parms);
        }

        /// <summary>
        /// Load a cached object by SQL
        /// </summary>
        protected virtual T LoadCacheObjectBySql<T>(string cacheGuid) where T : class
        {
            string sql = "SELECT CacheObject FROM CacheTable WHERE CacheGuid = {0}cache";
            sql = sql.Replace("CacheTable", CacheTableName);
            sql = sql.Replace("{0}", ParameterPrefix);

            // Commits any open transaction before the read, so the read does not hold that
            // transaction's locks.
            PerformCommitTransaction(); //we don't want to lock for a load cared in SQL Server
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add(string.Format("{0}cache", ParameterPrefix), cacheGuid);
            object theBinary = ExecuteScalar(sql, parms);

            // A missing row or a DBNull column returns default(T), which is null because T is a class.
            if (theBinary == null || theBinary == DBNull.Value)
            {
                return default(T);
            }

            return Deserialize<T>(theBinary.ToString());
        }

        /// <summary>
        /// Save a cached object by SQL. Returns the size of the serialized object.
        /// </summary>
        protected virtual long SaveCacheObjectBySql<T>(string cacheGuid, CacheInfo info, T cacheObject)
            where T : class
        {
            string sql;
            Dictionary<string, object> parms;
            string theBinary;

            sql = "SELECT * FROM CacheTable where CacheGuid = {0}cache FOR UPDATE";
            sql = sql.Replace("CacheTable", CacheTableName);
            sql = sql.Replace("{0}", ParameterPrefix);

            parms = new Dictionary<string, object>();
            parms.Add(string.Format("{0}cache", ParameterPrefix), info.CacheGuid);
            List<Dictionary<string, object>> existing = GetRecords(sql, parms);
            parms.Add(string.Format("{0}key", ParameterPrefix), info.CacheKey);
            // CDbNull is applied to the optional text columns, so absent values are written as
            // database nulls.
            parms.Add(string.Format("{0}assemblyName", ParameterPrefix), CDbNull(info.AssemblyName));

            // A null AssemblyVersion is written as DBNull. The load path maps DBNull back to a
            // null version, so both sides must keep this pairing.
            if (info.AssemblyVersion == null)
            {
                parms.Add(string.Format("{0}assemblyVersion", ParameterPrefix), DBNull.Value);
            }
            else
            {
                parms.Add(string.Format("{0}assemblyVersion", ParameterPrefix), info.AssemblyVersion.ToString());
            }
            parms.Add(string.Format("{0}className", ParameterPrefix), CDbNull(info.ClassName));
            parms.Add(string.Format("{0}ObjectType", ParameterPrefix), CDbNull(info.ObjectType));

            theBinary = Serialize(cacheObject);
            // The size is the serialized string length plus the metadata size from GetSize. For
            // example, a 1,200-character serialization with a GetSize of 80 gives 1,280. It is set
            // on info before being added as a parameter, so the stored value and the returned
            // value are the same.
            info.BytesUsed = theBinary.Length + info.GetSize();

            parms.Add(string.Format("{0}cacheObject", ParameterPrefix), theBinary);
            // Expiration is stored as the enum name. The load path parses it back
            // case-insensitively, so renaming enum members would break rows already stored.
            parms.Add(string.Format("{0}expiration", ParameterPrefix), info.Expiration.ToString());
            // ExpirationMinutes and ExpirationDate are both stored whatever the expiration type.
            // The load path reads both back.
            parms.Add(string.Format("{0}expirationMinutes", ParameterPrefix), info.ExpirationMinutes);
            parms.Add(string.Format("{0}expirationDate", ParameterPrefix), info.ExpirationDate);
            parms.Add(string.Format("{0}createDate", ParameterPrefix), info.CreateDate);
            parms.Add(string.Format("{0}lastUsed", ParameterPrefix), info.LastUsed);
            parms.Add(string.Format("{0}timesUsed", ParameterPrefix), info.TimesUsed);
            parms.Add(string.Format("{0}bytesUsed", ParameterPrefix), info.BytesUsed);
            // Dependencies are stored as one pipe-separated string and split again by
            // PipeStringToList on load.
            parms.Add(string.Format("{0}dependencies", ParameterPrefix), ListToPipeString(info.Dependencies));

            if (existing.Count > 0)
            {
                sql = "UPDATE CacheTable SET CacheKey = {0}key, AssemblyName = {0}assemblyName, AssemblyVersion = {0}assemblyVersion, ClassName = {0}className, ObjectType = {0}ObjectType, CacheObject = {0}cacheObject, Expiration = {0}expiration, ExpirationMinutes = {0}expirationMinutes, ExpirationDate = {0}expirationDate, CreateDate = {0}createDate, LastUsed = {0}lastUsed, TimesUsed = {0}timesUsed, BytesUsed = {0}bytesUsed, Dependencies = {0}dependencies WHERE CacheGuid = {0}cache";
            }
            else
            {
                sql = "INSERT INTO CacheTable (CacheGuid, CacheKey, AssemblyName, AssemblyVersion, ClassName, ObjectType, CacheObject, Expiration, ExpirationMinutes, ExpirationDate, CreateDate, LastUsed, TimesUsed, BytesUsed, Dependencies) VALUES({0}cache, {0}key, {0}assemblyName, {0}assemblyVersion, {0}className, {0}ObjectType, {0}cacheObject, {0}expiration, {0}expirationMinutes, {0}expirationDate, {0}createDate, {0}lastUsed, {0}timesUsed, {0}bytesUsed, {0}dependencies)";
            }
            sql = sql.Replace("CacheTable", CacheTableName);
            sql = sql.Replace("{0}", ParameterPrefix);

            ExecuteNonQuery(sql, parms);

            // BytesUsed was set a few lines above, so Value is always present here.
            return info.BytesUsed.Value;
        }

        /// <summary>
        /// Save the cached item list using SQL
        /// </summary>
        protected virtual void SaveListBySql(Dictionary<string, CacheInfo> cacheInfoList)
        {
            string sql = "UPDATE CacheTable SET LastUsed = {0}lastUsed, TimesUsed = {0}timesUsed WHERE CacheGuid = {0}cache";
            // The padding spaces after the table name do not change the statement.
            sql = sql.Replace("CacheTable", string.Format("{0}  ", CacheTableName));
            sql = sql.Replace("{0}", ParameterPrefix);

            foreach (KeyValuePair<string, CacheInfo> theCache in cacheInfoList)
            {
                // Only dirty entries are written. Each flag is cleared right after its own write
                // succeeds, so if a write throws, the entries not yet written stay dirty and will
                // be written next time.
                if (!theCache.Value.IsDirty) continue;

                Dictionary<string, object> parms = new Dictionary<string, object>();
                parms.Add(string.Format("{0}lastUsed", ParameterPrefix), theCache.Value.LastUsed);
                parms.Add(string.Format("{0}timesUsed", ParameterPrefix), theCache.Value.TimesUsed);
                parms.Add(string.Format("{0}cache", ParameterPrefix), theCache.Value.CacheGuid);

                ExecuteNonQuery(sql, parms);

                theCache.Value.IsDirty = false;
            }
        }

        /// <summary>
        /// Load the cached item list using SQL
        /// </summary>
        protected virtual Dictionary<string, CacheInfo> LoadListBySql()
        {
            Dictionary<string, CacheInfo> returnList = new Dictionary<string, CacheInfo>();

            string sql = "SELECT * FROM CacheTable";
            sql = sql.Replace("CacheTable", CacheTableName);

            // Commits any open transaction before reading the whole table, so the read does not
            // hold those locks.
            PerformCommitTransaction(); //we don't want to lock for a load list in SQL Server

            List<Dictionary<string, object>> results = GetRecords(sql);

            foreach (Dictionary<string, object> theRow in results)
            {
                CacheInfo theInfo = new CacheInfo();
                theInfo.AssemblyName = CString(GetInsensitive(theRow, "AssemblyName"));

                object version = GetInsensitive(theRow, "AssemblyVersion");

                // A DBNull version leaves AssemblyVersion null. Any other value must parse as a
                // Version, or the constructor throws.
                if (version != DBNull.Value)
                {
                    theInfo.AssemblyVersion = new Version(version.ToString());
                }

                // Numeric and date columns go through the C helpers instead of direct casts, so
                // differences between providers' column types are converted here.
                theInfo.BytesUsed = CLng(GetInsensitive(theRow, "BytesUsed"));
                theInfo.CacheGuid = CString(GetInsensitive(theRow, "CacheGuid"));
                theInfo.CacheKey = CString(GetInsensitive(theRow, "CacheKey"));
                theInfo.ClassName = CString(GetInsensitive(theRow, "ClassName"));
                theInfo.CreateDate = CDate(GetInsensitive(theRow, "CreateDate"));
                theInfo.Dependencies = PipeStringToList(GetInsensitive(theRow, "Dependencies"));
                // Parsing ignores case, but an empty or unknown name throws, which stops loading
                // the whole list.
                theInfo.Expiration = (ExpirationType)Enum.Parse(typeof(ExpirationType), CString(GetInsensitive(theRow, "Expiration")), true);
                theInfo.ExpirationDate = CDate(GetInsensitive(theRow, "ExpirationDate"));
                theInfo.ExpirationMinutes = CInt(GetInsensitive(theRow, "ExpirationMinutes"));
                theInfo.LastUsed = CDate(GetInsensitive(theRow, "LastUsed"));
                theInfo.ObjectType = CString(GetInsensitive(theRow, "ObjectType"));
                theInfo.TimesUsed = CLng(GetInsensitive(theRow, "TimesUsed"));
                theInfo.IsDirty = false;

                // Rows are keyed by CacheKey. Two rows with the same key make Add throw
                // ArgumentException, and no list is returned.
                returnList.Add(theInfo.CacheKey, theInfo);
            }

            return returnList;
        }

        /// <summary>
        /// Returns true if the SyncTable on the file server is dirty compared to the SyncTable on this server
        /// </summary>
        protected virtual bool IsCacheChangedBySql()
        {
            string sql = "SELECT MAX(LastUpdated) FROM SyncTable where MachineName <> {0}machineName";
            sql = sql.Replace("SyncTable", SyncTableName);
            sql = sql.Replace("{0}", ParameterPrefix);

            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add(string.Format("{0}machineName", ParameterPrefix), Environment.MachineName);

            DateTime date = CDate(ExecuteScalar(sql, parms));

            // Strictly later than the last load date means changed, the same rule as the stored
            // procedure path.
            return date > OtherServerDate;
        }


        #region Sprocs

        /// <summary>
        /// Delete a cacheinfo from the list by SQL
        /// </summary>
        protected virtual void DeleteCacheObjectBySproc(string cacheGuid)
        {
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add(string.Format("{0}cache", ParameterPrefix), cacheGuid);

            ExecuteNonQuerySproc(SprocNameDeleteCacheObject, parms);
        }

        /// <summary>
        /// Load a cached object by SQL
        /// </summary>
        protected virtual T LoadCacheObjectBySproc<T>(string cacheGuid) where T : class
        {
            object theBinary = null;

            // Commits any open transaction before the object is read.
            PerformCommitTransaction(); //we don't want to lock for a load cared in SQL Server

            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add(string.Format("{0}cache", ParameterPrefix), cacheGuid);
            theBinary = ExecuteScalarSproc(SprocNameLoadCacheObject, parms);

            // DBNull from the procedure returns null for the class type T.
            if (theBinary == DBNull.Value)
            {
                return default(T);
            }

            return Deserialize<T>(theBinary.ToString());
        }


        /// <summary>
        /// Save a cached object by SQL. Returns the size of the serialized object.
        /// </summary>
        protected virtual long SaveCacheObjectBySproc<T>(string cacheGuid, CacheInfo info, T cacheObject)
            where T : class 
        {
            Dictionary<string, object> parms = new Dictionary<string, object>();
            // Parameter names are built from ParameterPrefix, so a custom procedure must declare
            // matching names.
            parms.Add(string.Format("{0}cache", ParameterPrefix), info.CacheGuid);
            parms.Add(string.Format("{0}key", ParameterPrefix), info.CacheKey);
            parms.Add(string.Format("{0}className", ParameterPrefix), CDbNull(info.ClassName));
            parms.Add(string.Format("{0}assemblyName", ParameterPrefix), CDbNull(info.AssemblyName));

            if (info.AssemblyVersion == null)
            {
                parms.Add(string.Format("{0}assemblyVersion", ParameterPrefix), DBNull.Value);
            }
            else
            {
                parms.Add(string.Format("{0}assemblyVersion", ParameterPrefix), info.AssemblyVersion.ToString());
            }
            parms.Add(string.Format("{0}ObjectType", ParameterPrefix), CDbNull(info.ObjectType));

            string theBinary = Serialize(cacheObject);
            // Same sizing rule as the SQL path: serialized length plus GetSize, stored on info
            // before it becomes the bytesUsed parameter.
            info.BytesUsed = theBinary.Length + info.GetSize();

            parms.Add(string.Format("{0}cacheObject", ParameterPrefix), theBinary);
            parms.Add(string.Format("{0}expiration", ParameterPrefix), info.Expiration.ToString());
            parms.Add(string.Format("{0}expirationMinutes", ParameterPrefix), info.ExpirationMinutes);
            parms.Add(string.Format("{0}expirationDate", ParameterPrefix), info.ExpirationDate);
            parms.Add(string.Format("{0}createDate", ParameterPrefix), info.CreateDate);
            parms.Add(string.Format("{0}lastUsed", ParameterPrefix), info.LastUsed);
            parms.Add(string.Format("{0}timesUsed", ParameterPrefix), info.TimesUsed);
            parms.Add(string.Format("{0}bytesUsed", ParameterPrefix), info.BytesUsed);
            parms.Add(string.Format("{0}dependencies", ParameterPrefix), ListToPipeString(info.Dependencies));
            ExecuteNonQuerySproc(SprocNameSaveCacheObject, parms);

            // BytesUsed was assigned before the call, so Value is always present.
            return info.BytesUsed.Value;
        }

        /// <summary>
        /// Save the cached item list using SQL
        /// </summary>
        protected virtual void SaveListBySproc(Dictionary<string, CacheInfo> cacheInfoList)
        {
            foreach (KeyValuePair<string, CacheInfo> theCache in cacheInfoList)
            {
                // Same dirty-only rule as the SQL path. The flag is cleared per entry only after
                // its stored procedure call returns.
                if (!theCache.Value.IsDirty) continue;

                Dictionary<string, object> parms = new Dictionary<string, object>();
                parms.Add(string.Format("{0}lastUsed", ParameterPrefix), theCache.Value.LastUsed);
                parms.Add(string.Format("{0}timesUsed", ParameterPrefix), theCache.Value.TimesUsed);
                parms.Add(string.Format("{0}cache", ParameterPrefix), theCache.Value.CacheGuid);
                ExecuteNonQuerySproc(SprocNameSaveList, parms);

                theCache.Value.IsDirty = false;
            }
        }

        /// <summary>
        /// Load the cached item list using SQL
        /// </summary>
        protected virtual Dictionary<string, CacheInfo> LoadListBySproc()
        {
            Dictionary<string, CacheInfo> returnList = new Dictionary<string, CacheInfo>();

            // Commits any open transaction before the procedure reads the list.
            PerformCommitTransaction(); //we don't want to lock for a load cared in SQL Server

            List<Dictionary<string, object>> results = GetRecordsBySproc(SprocNameLoadList);

            foreach (Dictionary<string, object> theRow in results)
            {
                CacheInfo theInfo = new CacheInfo();
                // Unlike the SQL path, the stored procedure must return columns whose names match
                // these keys exactly, including case. Any mismatch throws KeyNotFoundException.
                theInfo.AssemblyName = CString(theRow["AssemblyName"]);

                if (theRow["AssemblyVersion"] != DBNull.Value)
                {
                    theInfo.AssemblyVersion = new Version(theRow["AssemblyVersion"].ToString());
                }

                theInfo.BytesUsed = CLng(theRow["BytesUsed"]);
                theInfo.CacheGuid = CString(theRow["CacheGuid"]);
                theInfo.CacheKey = CString(theRow["CacheKey"]);
                theInfo.ClassName = CString(theRow["ClassName"]);
                theInfo.CreateDate = CDate(theRow["CreateDate"]);
                theInfo.Dependencies = PipeStringToList(theRow["Dependencies"]);
                theInfo.Expiration = (ExpirationType)Enum.Parse(typeof(ExpirationType), CString(theRow["Expiration"]), true);
                theInfo.ExpirationDate = CDate(theRow["ExpirationDate"]);
                theInfo.ExpirationMinutes = CInt(theRow["ExpirationMinutes"]);
                theInfo.LastUsed = CDate(theRow["LastUsed"]);
                theInfo.ObjectType = CString(theRow["ObjectType"]);
                theInfo.TimesUsed = CLng(theRow["TimesUsed"]);
                theInfo.IsDirty = false;

                // Same key rule as the SQL path: a duplicate CacheKey throws and loading stops.
                returnList.Add(theInfo.CacheKey, theInfo);
            }

            return returnList;
        }

        #endregion



        #region "Transaction Helper Methods"

        /// <summary>
        /// The flag is set before BeginTransaction, so repeated calls while a transaction is open
        /// never begin a nested one.
        /// </summary>
        void PerformBeginTransaction()
        {
            if (!_inTransaction)
            {
                _inTransaction = true;
                BeginTransaction();
            }
        }

        /// <summary>
        /// Batches commits for the per-object save and delete paths. The counter starts at 0 and
        /// goes up by one per call without committing. The call that finds it at 100 commits and
        /// resets it. From a fresh counter, that makes the 101st call the committing one.
        /// </summary>
        void CommitEveryMaxTransactionItems()
        {
            if (_transactionItems >= 100)
            {
                PerformCommitTransaction();
            }
            else
            {
                _transactionItems++;
            }
        }

        /// <summary>
        /// Commits only when PerformBeginTransaction opened a transaction. It also resets the batch
        /// counter, so the next batch counts from zero.
        /// </summary>
        void PerformCommitTransaction()
        {
            if (_inTransaction)
            {
                _inTransaction = false;
                _transactionItems = 0;
                CommitTransaction();
            }
        }
        #endregion
        #endregion

        #region "Private Methods"
        /// <summary>
        /// Save the cacheInfo to the database
        /// </summary>
        protected override void SaveList(Dictionary<string, CacheInfo> cacheInfoList)
        {
            OpenConnection();
            PerformBeginTransaction();

            if (UseStoredProcedures)
            {
                SaveListBySproc(cacheInfoList);
            }
            else
            {
                SaveListBySql(cacheInfoList);
            }

            // The sync time is written inside the same transaction as the list updates, so other
            // servers see the change only when both commit together.
            UpdateSync(); //update all the other servers
            PerformCommitTransaction();
            CloseConnection();
        }


        /// <summary>
        /// Load the cacheInfo
        /// </summary>
        protected override Dictionary<string, CacheInfo> LoadList()
        {
            // OpenConnection is called, but the connection is not closed here. It stays open for
            // later operations.
            Dictionary<string, CacheInfo> returnList = new Dictionary<string, CacheInfo>();

            OpenConnection();

            if (UseStoredProcedures)
            {
                returnList = LoadListBySproc();
            }
            else
            {
                returnList = LoadListBySql();
            }

            // The server date is read from the database clock, not this machine's clock, so it
            // compares on the same clock as the LastUpdated values that servers write. It is taken
            // after the list is read. A sync written after that moment will then compare as newer.
            OtherServerDate = GetDatabaseServerDate();

            return returnList;
        }

        /// <summary>
        /// Returns true if the SyncTable on the file server is dirty compared to the SyncTable on this server
        /// </summary>
        protected override bool IsCacheChanged()
        {
            OpenConnection();

            if (UseStoredProcedures)
            {
                return IsCacheChangedBySproc();
            }
            else
            {
                return IsCacheChangedBySql();
            }
        }

        /// <summary>
        /// Save a cached object
        /// </summary>
        protected override long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            // The size comes from whichever save path runs. It is returned even though the commit
            // may be deferred to a later batch.
            long returnValue = 0;

            OpenConnection();
            PerformBeginTransaction();
            
            if (UseStoredProcedures)
            {
                returnValue = SaveCacheObjectBySproc(cacheGuid, info, cacheObject);
            }
            else
            {
                returnValue = SaveCacheObjectBySql(cacheGuid, info, cacheObject);
            }

            // Each object save marks the cache as changed for other servers. The commit is then
            // batched rather than done on every save.
            UpdateSync();
            CommitEveryMaxTransactionItems();

            return returnValue;
        }

        /// <summary>
        /// Load a cached object
        /// </summary>
        protected override T LoadCacheObject<T>(string cacheGuid)
        {
            // Like the load list path, this leaves the connection open for later saves.
            OpenConnection();

            if (UseStoredProcedures)
            {
                return LoadCacheObjectBySproc<T>(cacheGuid);
            }
            else
            {
                return LoadCacheObjectBySql<T>(cacheGuid);
            }

            //Do not close connection - it may be used for a future SaveList operation
        }

        /// <summary>
        /// Delete a cacheinfo from the list
        /// </summary>
        protected override void DeleteCacheObject(string cacheGuid)
        {
            OpenConnection();
            PerformBeginTransaction();
            
            if (UseStoredProcedures)
            {
                DeleteCacheObjectBySproc(cacheGuid);
            }
            else
            {
                DeleteCacheObjectBySql(cacheGuid);
            }

            // A delete also updates the sync row, so other servers reload a list without the
            // deleted entry.
            UpdateSync();
            CommitEveryMaxTransactionItems();
        }

        /// <summary>
        /// Updates the Sync Table in the Cache Server Database
        /// </summary>
        void UpdateSync()
        {
            // UpdateSync opens the connection itself, so it also works when a caller has not
            // opened one.
            OpenConnection();

            if (UseStoredProcedures)
            {
                UpdateSyncBySproc();
            }
            else
            {
                UpdateSyncBySql();
            }

            //Do not close connection - it may be used for a future SaveList operation
        }

        /// <summary>
        /// Setup the cache e.g. create the tables and stored procedures if they don't exist.
        /// </summary>
        public override void Setup()
        {
            OpenConnection();

            // Tables are created only when missing. Existing tables are left as they are.
            if (!TableExists(CacheTableName))
            {
                CreateCacheTable();
            }

            if (!TableExists(SyncTableName))
            {
                CreateSyncTable();
            }

            // Stored procedures are checked and created only when UseStoredProcedures is already
            // true. Turning the property on after Setup leaves the procedures uncreated. Each
            // procedure is created only if one by that name does not already exist.
            if (UseStoredProcedures)
            {
                if (!StoredProcedureExists(SprocNameDeleteCacheObject))
                {
                    CreateDeleteCacheObjectSproc();
                }

                if (!StoredProcedureExists(SprocNameIsCacheChanged))
                {
                    CreateIsCacheChangedSproc();
                }

                if (!StoredProcedureExists(SprocNameLoadCacheObject))
                {
                    CreateLoadCacheObjectSproc();
                }

                if (!StoredProcedureExists(SprocNameLoadList))
                {
                    CreateLoadListSproc();
                }

                if (!StoredProcedureExists(SprocNameSaveCacheObject))
                {
                    CreateSaveCacheObjectSproc();
                }

                if (!StoredProcedureExists(SprocNameSaveList))
                {
                    CreateSaveListSproc();
                }

                if (!StoredProcedureExists(SprocNameUpdateSync))
                {
                    CreateUpdateSyncSproc();
                }
            }

            // Setup closes its connection, so later operations open their own.
            CloseConnection();
        }

        /// <summary>
        /// Perform any cleanup specific to the storage provider
        /// </summary>
        protected override void Cleanup()
        {
            // Commits any work still pending in a partial batch before the connection closes.
            PerformCommitTransaction();
            CloseConnection();
        }

        /// <summary>
        /// Perform scavenging
        /// </summary>
        protected override void CustomScavenging()
        {
            // Same as Cleanup: commit the outstanding batch, then close.
            PerformCommitTransaction();
            CloseConnection();
        }

        #endregion


    }
}
