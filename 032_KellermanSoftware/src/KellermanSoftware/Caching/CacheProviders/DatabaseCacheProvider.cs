/*
 * Stores cached objects and their metadata in a database table, with a second table that records
 * when the cache last changed so other processes can detect updates. Concrete subclasses do the
 * database work: queries, stored procedure calls, transactions and schema creation. For each call,
 * this class picks the SQL-text path or the stored procedure path according to
 * UseStoredProcedures. Single-object saves and deletes share one open transaction that is
 * committed in batches. Loads, ClearAll, Cleanup and scavenging first commit whatever is pending,
 * and SaveList commits its own work at the end. Each overridden member locks one shared object,
 * and LoadList records the database server's time so IsCacheChanged can later compare the stored
 * change date against it.
 */
using System;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Data.SqlClient;
using KellermanSoftware.Licensing;
using System.Security.Principal;
using System.Timers;
using MySql.Data.MySqlClient;

namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    /// Abstract storage provider for saving data to a database
    /// </summary>
    public abstract partial class DatabaseCacheProvider : StorageProvider
    {
        #region "Member Variables"

        private string _connectionString;
        /// <summary>
        /// Table names are concatenated straight into SQL text rather than passed as parameters, so
        /// they must be valid identifiers for the target database.
        /// </summary>
        private string _cacheTableName;
        private string _syncTableName;
        /// <summary>
        /// These stored procedure names are used only when UseStoredProcedures is true. Setup
        /// creates any of them that StoredProcedureExists does not report.
        /// </summary>
        private string _sprocNameSaveCacheObject;
        private string _sprocNameLoadCacheObject;
        private string _sprocNameDeleteCacheObject;
        private string _sprocNameSaveList;
        private string _sprocNameLoadList;
        private string _sprocNameUpdateSync;
        private string _sprocNameIsCacheChanged;

        internal OleDbConnection _conn;
        internal OleDbTransaction _tran;

        //This stores the other server's date time
        private DateTime _otherServerDate;

        //Number of items written since the last commit
        private int _transactionCount;

        //Serializes access to the database
        private object _syncRoot;

        #endregion

        #region "Abstract Methods"

        protected virtual string ParameterPrefix { get { return "@"; } }

        /// <summary>
        /// Runs SQL text without a result set; ClearAll and SaveListBySql use it.
        /// </summary>
        protected abstract int ExecuteNonQuery(string sql);

        protected abstract int ExecuteNonQuery(string sql, Dictionary<string, object> parms);

        /// <summary>
        /// Returns the first column of the first row. The load methods treat a null or DBNull.Value
        /// result as "no entry", so implementations should return one of those when nothing
        /// matches.
        /// </summary>
        protected abstract object ExecuteScalar(string sql);

        protected abstract object ExecuteScalar(string sql, Dictionary<string, object> parms);

        /// <summary>
        /// Used by LoadCacheObjectBySproc and IsCacheChangedBySproc, whose results go through
        /// ToString or Util.CDate.
        /// </summary>
        protected abstract object ExecuteScalarSproc(string storedProcedure);

        protected abstract object ExecuteScalarSproc(string storedProcedure, Dictionary<string, object> parms);

        protected abstract int ExecuteNonQuerySproc(string storedProcedure, Dictionary<string, object> parms);

        protected abstract int ExecuteNonQuerySproc(string storedProcedure);

        /// <summary>
        /// Each row is a column-name-to-value dictionary. LoadListBySql reads it through
        /// GetInsensitive, so the key casing may differ from the column names in the query.
        /// </summary>
        protected abstract List<Dictionary<string, object>> GetRecords(string sql);

        protected abstract List<Dictionary<string, object>> GetRecords(string sql, Dictionary<string, object> parms);

        /// <summary>
        /// LoadListBySproc indexes these rows with exact column names, so the keys must match them
        /// exactly.
        /// </summary>
        protected abstract List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure);

        protected abstract List<Dictionary<string, object>> GetRecordsBySproc(string storedProcedure, Dictionary<string, object> parms);

        protected abstract void RollbackTransaction();

        /// <summary>
        /// In the shown code, BeginTransaction and CommitTransaction are reached only through
        /// PerformBeginTransaction and PerformCommitTransaction, which keep the in-transaction flag
        /// in step.
        /// </summary>
        protected abstract void BeginTransaction();

        protected abstract void CommitTransaction();

        protected abstract void CloseConnection();

        protected abstract void OpenConnection();

        /// <summary>
        /// Setup uses TableExists and StoredProcedureExists to create only what is missing.
        /// </summary>
        protected abstract bool TableExists(string tableName);

        protected abstract bool StoredProcedureExists(string storedProcedureName);

        /// <summary>
        /// LoadList stores the result as the baseline that later change dates are compared against.
        /// </summary>
        protected abstract DateTime GetDatabaseServerDate();

        /// <summary>
        /// The Create methods are called only from Setup, each one only when its table or procedure
        /// is not found.
        /// </summary>
        protected abstract void CreateCacheTable();

        protected abstract void CreateSyncTable();

        protected abstract void CreateSaveCacheObjectSproc();

        protected abstract void CreateLoadCacheObjectSproc();

        protected abstract void CreateDeleteCacheObjectSproc();

        protected abstract void CreateSaveListSproc();

        protected abstract void CreateLoadListSproc();

        protected abstract void CreateIsCacheChangedSproc();

        protected abstract void CreateUpdateSyncSproc();

        #endregion

        #region "Constructor"

        /// <summary>
        /// Constructor
        /// </summary>
        protected DatabaseCacheProvider() : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        protected DatabaseCacheProvider(string userName, string licenseKey) : base(userName, licenseKey)
        {
            // Setup reads the table and procedure names when it runs, so any renaming must happen
            // before Setup is called.
            _connectionString = "";
            _cacheTableName = "CacheTable";
            _syncTableName = "SyncTable";
            _sprocNameSaveCacheObject = "SaveCacheObject";
            _sprocNameLoadCacheObject = "LoadCacheObject";
            _sprocNameDeleteCacheObject = "DeleteCacheObject";
            _sprocNameSaveList = "SaveList";
            _sprocNameLoadList = "LoadList";
            _sprocNameUpdateSync = "UpdateSync";
            _sprocNameIsCacheChanged = "IsCacheChanged";
            // MinValue as the starting baseline means any real change date counts as newer until
            // LoadList has run once.
            _otherServerDate = DateTime.MinValue;
            // One lock object guards every database call. C# locks are reentrant on the same
            // thread, so helpers that lock again while an override holds the lock do not deadlock.
            _syncRoot = new object();
        }

        #endregion

        #region "Properities"

        /// <summary>
        /// LoadList sets this baseline. IsCacheChangedBySql and IsCacheChangedBySproc report a
        /// change only for dates strictly after it.
        /// </summary>
        protected DateTime OtherServerDate
        {
            get { return _otherServerDate; }
            set { _otherServerDate = value; }
        }

        /// <summary>
        /// Defaults to false, so the SQL-text path is used until a caller or subclass turns this
        /// on.
        /// </summary>
        public virtual bool UseStoredProcedures { get; set; }

        /// <summary>
        /// The connection string to use for the database
        /// </summary>
        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        /// <summary>
        /// The name of the database table that stores the cache (if not using stored procedures)
        /// </summary>
        public string CacheTableName
        {
            get { return _cacheTableName; }
            set { _cacheTableName = value; }
        }

        /// <summary>
        /// The name of the database table that stores synchronization info (if not using stored procedures)
        /// </summary>
        public string SyncTableName
        {
            get { return _syncTableName; }
            set { _syncTableName = value; }
        }

        /// <summary>
        /// The name of the Update Sync sproc (if using stored procedures)
        /// </summary>
        public string SprocNameUpdateSync
        {
            get { return _sprocNameUpdateSync; }
            set { _sprocNameUpdateSync = value; }
        }

        /// <summary>
        /// The name of the LoadList sproc (if using stored procedures)
        /// </summary>
        public string SprocNameLoadList
        {
            get { return _sprocNameLoadList; }
            set { _sprocNameLoadList = value; }
        }

        /// <summary>
        /// The name of the IsCacheChanged sproc (if using stored procedures)
        /// </summary>
        public string SprocNameIsCacheChanged
        {
            get { return _sprocNameIsCacheChanged; }
            set { _sprocNameIsCacheChanged = value; }
        }

        /// <summary>
        /// The name of the SaveCacheObject sproc (if using stored procedures)
        /// </summary>
        public string SprocNameSaveCacheObject
        {
            get { return _sprocNameSaveCacheObject; }
            set { _sprocNameSaveCacheObject = value; }
        }

        /// <summary>
        /// The name of the LoadCacheObject sproc (if using stored procedures)
        /// </summary>
        public string SprocNameLoadCacheObject
        {
            get { return _sprocNameLoadCacheObject; }
            set { _sprocNameLoadCacheObject = value; }
        }

        /// <summary>
        /// The name of the DeleteCacheObject sproc (if using stored procedures)
        /// </summary>
        public string SprocNameDeleteCacheObject
        {
            get { return _sprocNameDeleteCacheObject; }
            set { _sprocNameDeleteCacheObject = value; }
        }

        /// <summary>
        /// The name of the SaveList sproc (if using stored procedures)
        /// </summary>
        public string SprocNameSaveList
        {
            get { return _sprocNameSaveList; }
            set { _sprocNameSaveList = value; }
        }

        #endregion

        #region "Public Methods"

        /// <summary>
        /// Empties any attached secondary storage and then the cache table under the lock, then
        /// calls NewList.
        /// </summary>
        public override void ClearAll()
        {
            lock (_syncRoot)
            {
                PerformSetup();

                if (IsSecondaryStorageAttached)
                {
                    Storage.ClearAll();
                }

                string sql = "DELETE FROM " + CacheTableName;

                OpenConnection();
                // Pending batched writes are committed before the DELETE, so the delete runs
                // outside the open transaction.
                PerformCommitTransaction();
                ExecuteNonQuery(sql);
                CloseConnection();
                NewList();
            }
        }

        #endregion

        #region "Protected Helper Methods"

        /// <summary>
        /// Gets an insensitive key
        /// </summary>
        /// <param name="dictionary"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private object GetInsensitive(Dictionary<string, object> dictionary, string key)
        {
            // The lookup tries the exact key, then the all-lowercase key, then scans every key
            // with a lowercase comparison. For example, "AssemblyName" finds a row keyed
            // "ASSEMBLYNAME" only in the scan.
            if (dictionary.ContainsKey(key))
            {
                return dictionary[key];
            }
            else if (dictionary.ContainsKey(key.ToLower()))
            {
                return dictionary[key.ToLower()];
            }

            foreach (var itemKey in dictionary.Keys)
            {
                if (itemKey.ToString().ToLower() == key.ToLower())
                {
                    return dictionary[itemKey];
                }
            }

            // Reached only when no key matches in any casing, so the indexer throws
            // KeyNotFoundException.
            return dictionary[key];
        }

        /// <summary>
        /// Runs the update-sync procedure with a freshly generated Guid as the isChanged parameter.
        /// It writes no transaction itself; its callers have already begun one.
        /// </summary>
        protected virtual void UpdateSyncBySproc()
        {
            lock (_syncRoot)
            {
                var parms = new Dictionary<string, object>();
                parms.Add(ParameterPrefix + "isChanged", Guid.NewGuid());
                ExecuteNonQuerySproc(SprocNameUpdateSync, parms);
            }
        }

        protected virtual bool IsCacheChangedBySproc()
        {
            lock (_syncRoot)
            {
                var parms = new Dictionary<string, object>();
                parms.Add(ParameterPrefix + "isChanged", Guid.NewGuid());
                // The procedure's scalar result is read as a date and compared with the baseline
                // from the last LoadList.
                var d = Util.CDate(ExecuteScalarSproc(SprocNameIsCacheChanged, parms));
                return (d > OtherServerDate);
            }
        }

        protected virtual T LoadCacheObjectBySql<T>(string cacheGuid) where T : class, new()
        {
            lock (_syncRoot)
            {
                // CacheGuid is passed as a parameter, not concatenated, so only the table name is
                // inserted into the text.
                string sql = "SELECT CacheObject FROM " + CacheTableName + " WHERE CacheGuid = " + ParameterPrefix + "CacheGuid";
                PerformCommitTransaction();

                var parms = new Dictionary<string, object>();
                parms.Add(ParameterPrefix + "CacheGuid", cacheGuid);
                // ExecuteScalar result is passed to DeserializeFromString as text; a null or
                // DBNull.Value result is treated as a missing row.
                var obj = ExecuteScalar(sql, parms);

                if (obj == null || obj == DBNull.Value)
                    return null;

                //Deserialize string
                return DeserializeFromString<T>(obj.ToString());
            }
        }

        /// <summary>
        /// Writes back only the usage counters (LastUsed and TimesUsed) for entries flagged dirty,
        /// matching rows by CacheGuid. The dictionary keys themselves are not used.
        /// </summary>
        protected virtual void SaveListBySql(Dictionary<string, CacheInfo> cacheInfoList)
        {
            lock (_syncRoot)
            {
                string sql = "UPDATE " + CacheTableName + " SET LastUsed = " + ParameterPrefix + "LastUsed, TimesUsed = " + ParameterPrefix + "TimesUsed WHERE CacheGuid = " + ParameterPrefix + "CacheGuid";

                foreach (var item in cacheInfoList)
                {
                    if (item.Value.IsDirty)
                    {
                        var parms = new Dictionary<string, object>();
                        parms.Add(ParameterPrefix + "LastUsed", item.Value.LastUsed);
                        parms.Add(ParameterPrefix + "TimesUsed", item.Value.TimesUsed);
                        parms.Add(ParameterPrefix + "CacheGuid", item.Value.CacheGuid);
                        ExecuteNonQuery(sql, parms);
                        // The flag is cleared right after each row's update. If a later update
                        // throws, the rows already written stay clean and the rest stay dirty,
                        // ready for the next SaveList.
                        item.Value.IsDirty = false;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole metadata list from the cache table, one CacheInfo per row. It does
        /// not read the stored object column.
        /// </summary>
        protected virtual Dictionary<string, CacheInfo> LoadListBySql()
        {
            lock (_syncRoot)
            {
                Dictionary<string, CacheInfo> list = new Dictionary<string, CacheInfo>();
                string sql = "SELECT AssemblyName, AssemblyVersion, BytesUsed, CacheGuid, CacheKey, ClassName, CreateDate, Dependencies, Expiration, ExpirationDate, ExpirationMinutes, LastUsed, ObjectType, TimesUsed FROM " + CacheTableName;

                // Commits pending batched writes before reading, so the list is read outside the
                // open transaction.
                PerformCommitTransaction();
                var records = GetRecords(sql);
                foreach (var row in records)
                {
                    CacheInfo info = new CacheInfo();
                    info.AssemblyName = Util.CString(GetInsensitive(row, "AssemblyName"));
                    if (GetInsensitive(row, "AssemblyVersion") != DBNull.Value)
                        info.AssemblyVersion = new Version(GetInsensitive(row, "AssemblyVersion").ToString());

                    info.BytesUsed = Util.CLng(GetInsensitive(row, "BytesUsed"));
                    info.CacheGuid = Util.CString(GetInsensitive(row, "CacheGuid"));
                    info.CacheKey = Util.CString(GetInsensitive(row, "CacheKey"));
                    info.ClassName = Util.CString(GetInsensitive(row, "ClassName"));
                    info.CreateDate = Util.CDate(GetInsensitive(row, "CreateDate"));
                    info.Dependencies = Util.PipeStringToList(GetInsensitive(row, "Dependencies"));
                    // The name is parsed case-insensitively, so "absolute" and "Absolute" give the
                    // same value. An empty or unknown name throws.
                    info.Expiration = (ExpirationType)Enum.Parse(typeof(ExpirationType), Util.CString(GetInsensitive(row, "Expiration")), true);
                    info.ExpirationDate = Util.CDate(GetInsensitive(row, "ExpirationDate"));
                    info.ExpirationMinutes = Util.CInt(GetInsensitive(row, "ExpirationMinutes"));
                    info.LastUsed = Util.CDate(GetInsensitive(row, "LastUsed"));
                    info.ObjectType = Util.CString(GetInsensitive(row, "ObjectType"));
                    info.TimesUsed = Util.CLng(GetInsensitive(row, "TimesUsed"));
                    info.IsDirty = false;

                    // The list is keyed by CacheKey, so two rows with the same key make Add throw
                    // ArgumentException.
                    list.Add(info.CacheKey, info);
                }

                return list;
            }
        }

        /// <summary>
        /// Reads the sync table's ChangeDate and reports a change when that date is later than the
        /// baseline stored by LoadList.
        /// </summary>
        protected virtual bool IsCacheChangedBySql()
        {
            lock (_syncRoot)
            {
                string sql = "SELECT ChangeDate FROM " + SyncTableName + " WHERE SyncGuid = " + ParameterPrefix + "isChanged";
                var parms = new Dictionary<string, object>();
                // The sync row is keyed by the cache table's name, as UpdateSyncBySql writes it.
                parms.Add(ParameterPrefix + "isChanged", CacheTableName);
                var obj = ExecuteScalar(sql, parms);
                var returnValue = Util.CDate(obj);

                // The comparison is strictly greater. With a baseline of 10:00:00, a ChangeDate of
                // 10:00:05 returns true, but a ChangeDate of exactly 10:00:00 returns false.
                return (returnValue > OtherServerDate);
            }
        }

        /// <summary>
        /// Does not commit. It runs inside the transaction that DeleteCacheObject opened and is
        /// flushed by the batch commit.
        /// </summary>
        protected virtual void DeleteCacheObjectBySproc(string cacheGuid)
        {
            lock (_syncRoot)
            {
                var parms = new Dictionary<string, object>();
                parms.Add(ParameterPrefix + "CacheGuid", cacheGuid);

                ExecuteNonQuerySproc(SprocNameDeleteCacheObject, parms);
            }
        }

        protected virtual T LoadCacheObjectBySproc<T>(string cacheGuid) where T : class, new()
        {
            lock (_syncRoot)
            {
                // Commits buffered writes first, as the SQL path does, before calling the load
                // procedure.
                PerformCommitTransaction();

                var parms = new Dictionary<string, object>();
                parms.Add(ParameterPrefix + "CacheGuid", cacheGuid);

                var sqlResult = ExecuteScalarSproc(SprocNameLoadCacheObject, parms);

                if (sqlResult == null || sqlResult == DBNull.Value)
                    return null;

                return DeserializeFromString<T>(sqlResult.ToString());
            }
        }

        /// <summary>
        /// Same dirty-only, per-row update as SaveListBySql, but each row goes through the SaveList
        /// stored procedure with the same three parameters.
        /// </summary>
        protected virtual void SaveListBySproc(Dictionary<string, CacheInfo> cacheInfoList)
        {
            lock (_syncRoot)
            {
                foreach (var cacheInfo in cacheInfoList)
                {
                    if (cacheInfo.Value.IsDirty)
                    {
                        var parms = new Dictionary<string, object>();
                        parms.Add(ParameterPrefix + "LastUsed", cacheInfo.Value.LastUsed);
                        parms.Add(ParameterPrefix + "TimesUsed", cacheInfo.Value.TimesUsed);
                        parms.Add(ParameterPrefix + "CacheGuid", cacheInfo.Value.CacheGuid);
                        ExecuteNonQuerySproc(SprocNameSaveList, parms);
                        cacheInfo.Value.IsDirty = false;
                    }
                }
            }
        }

        /// <summary>
        /// Same mapping as LoadListBySql, except the columns are read with the plain indexer.
        /// </summary>
        protected virtual Dictionary<string, CacheInfo> LoadListBySproc()
        {
            lock (_syncRoot)
            {
                Dictionary<string, CacheInfo> list = new Dictionary<string, CacheInfo>();

                PerformCommitTransaction();
                var records = GetRecordsBySproc(SprocNameLoadList);

                foreach (var row in records)
                {
                    var info = new CacheInfo();
                    // Direct indexing means a missing or differently cased column name throws
                    // KeyNotFoundException, unlike the GetInsensitive lookups on the SQL path.
                    info.AssemblyName = Util.CString(row["AssemblyName"]);

                    if (row["AssemblyVersion"] != DBNull.Value)
                        info.AssemblyVersion = new Version(row["AssemblyVersion"].ToString());

                    info.BytesUsed = Util.CLng(row["BytesUsed"]);
                    info.CacheGuid = Util.CString(row["CacheGuid"]);
                    info.CacheKey = Util.CString(row["CacheKey"]);
                    info.ClassName = Util.CString(row["ClassName"]);
                    info.CreateDate = Util.CDate(row["CreateDate"]);
                    info.Dependencies = Util.PipeStringToList(row["Dependencies"]);
                    info.Expiration = (ExpirationType)Enum.Parse(typeof(ExpirationType), Util.CString(row["Expiration"]), true);
                    info.ExpirationDate = Util.CDate(row["ExpirationDate"]);
                    info.ExpirationMinutes = Util.CInt(row["ExpirationMinutes"]);
                    info.LastUsed = Util.CDate(row["LastUsed"]);
                    info.ObjectType = Util.CString(row["ObjectType"]);
                    info.TimesUsed = Util.CLng(row["TimesUsed"]);
                    info.IsDirty = false;

                    // A duplicate CacheKey from the procedure throws here, as it does on the SQL
                    // path.
                    list.Add(info.CacheKey, info);
                }

                return list;
            }
        }

        /// <summary>
        /// Opens a database transaction only when none is marked open, so repeated saves and
        /// deletes join one transaction until a commit clears the flag.
        /// </summary>
        private void PerformBeginTransaction()
        {
            if (_inTransaction == false)
            {
                _inTransaction = true;
                BeginTransaction();
            } 
        }

        /// <summary>
        /// Commits after every 101 writes: the counter goes 0 through 100, and the call that finds
        /// 100 commits and resets it to 0. The in-transaction flag is cleared as well.
        /// </summary>
        private void CommitEveryMaxTransactionItems()
        {
            if (_transactionCount >= 100)
            {
                PerformCommitTransaction();
            }
            else
            {
                _transactionCount++;
            }
        }

        /// <summary>
        /// It takes no lock itself. Every caller in the shown code already holds _syncRoot.
        /// </summary>
        protected void PerformCommitTransaction()
        {
            if (_inTransaction)
            {
                // The flag and counter are reset before CommitTransaction runs. Once this returns,
                // the next PerformBeginTransaction starts a new transaction and the batch count
                // restarts from zero.
                _inTransaction = false;
                _transactionCount = 0;
                CommitTransaction();
            }
        }

        #endregion

        #region "Overridden Methods"

        /// <summary>
        /// Saves the dirty usage counters, then marks the cache as changed in the same transaction,
        /// commits it and closes the connection.
        /// </summary>
        protected override void SaveList(Dictionary<string, CacheInfo> cacheInfoList)
        {
            lock (_syncRoot)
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

                // UpdateSync runs before the commit, so the counter updates and the sync marker
                // are committed together.
                UpdateSync();
                PerformCommitTransaction();
                CloseConnection();
            }
        }


        /// <summary>
        /// Opens the connection and loads every entry's metadata through the path
        /// UseStoredProcedures selects.
        /// </summary>
        protected override Dictionary<string, CacheInfo> LoadList()
        {
            lock (_syncRoot)
            {
                OpenConnection();

                Dictionary<string, CacheInfo> list;
                if (UseStoredProcedures)
                {
                    list = LoadListBySproc();
                }
                else
                {
                    list = LoadListBySql();
                }

                // The server time is taken after the rows are read. Only changes stamped later
                // than this moment will make IsCacheChanged return true.
                OtherServerDate = GetDatabaseServerDate();
                return list;
            }
        }

        /// <summary>
        /// Returns whether the stored change date is newer than the baseline from the last
        /// LoadList. The result is read under the lock and returned after the lock is released.
        /// </summary>
        protected override bool IsCacheChanged()
        {
            bool returnValue;
            lock (_syncRoot)
            {
                OpenConnection();

                if (UseStoredProcedures)
                {
                    returnValue = IsCacheChangedBySproc();
                }
                else
                {
                    returnValue = IsCacheChangedBySql();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Writes one object inside the shared transaction and marks the cache as changed. It
        /// commits only when the batch counter reaches its limit, so up to 100 writes may stay
        /// uncommitted until another call commits them.
        /// </summary>
        protected override long SaveCacheObject<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            long returnValue;

            lock (_syncRoot)
            {
                OpenConnection();

                PerformBeginTransaction();

                if (UseStoredProcedures)
                {
                    returnValue = SaveCacheObjectBySproc<T>(cacheGuid, info, cacheObject);
                }
                else
                {
                    returnValue = SaveCacheObjectBySql<T>(cacheGuid, info, cacheObject);
                }

                UpdateSync();
                // Each save or delete counts once toward the batch. The 101st call since the last
                // commit triggers it.
                CommitEveryMaxTransactionItems();
            }

            return returnValue;
        }


        /// <summary>
        /// Both load paths commit pending writes before reading. A missing row gives null, which
        /// the class constraint on the load helpers allows.
        /// </summary>
        protected override T LoadCacheObject<T>(string cacheGuid)
        {
            T returnValue;

            lock (_syncRoot)
            {
                OpenConnection();
                if (UseStoredProcedures)
                {
                    returnValue = LoadCacheObjectBySproc<T>(cacheGuid);
                }
                else
                {
                    returnValue = LoadCacheObjectBySql<T>(cacheGuid);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Deletes one entry in the shared transaction and stamps the sync marker, with the same
        /// batched commit as SaveCacheObject.
        /// </summary>
        protected override void DeleteCacheObject(string cacheGuid)
        {
            lock (_syncRoot)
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

                UpdateSync();
                CommitEveryMaxTransactionItems();
            }
        }


        /// <summary>
        /// Stamps the sync marker through the path UseStoredProcedures selects. It is called from
        /// SaveList, SaveCacheObject and DeleteCacheObject while they already hold the lock and an
        /// open transaction.
        /// </summary>
        private void UpdateSync()
        {
            lock (_syncRoot)
            {
                OpenConnection();
                if (UseStoredProcedures)
                {
                    UpdateSyncBySproc();
                }
                else
                {
                    UpdateSyncBySql();
                }
            }
        }

        #endregion

        #region "Overridden Optional Methods"

        /// <summary>
        /// Creates the cache and sync tables when TableExists does not find them, then the
        /// procedures when UseStoredProcedures is on. Objects that already exist are left
        /// untouched, so running Setup again changes nothing.
        /// </summary>
        public override void Setup()
        {
            lock (_syncRoot)
            {
                OpenConnection();

                if (!TableExists(CacheTableName))
                {
                    CreateCacheTable();
                }

                if (!TableExists(SyncTableName))
                {
                    CreateSyncTable();
                }

                //If we are using stored procedures
                if (UseStoredProcedures)
                {
                    // Procedures are checked only when UseStoredProcedures is true at Setup time.
                    // Turning it on later requires running Setup again so that any missing
                    // procedures are created.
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


                CloseConnection();
            }
        }

        /// <summary>
        /// Flushes any batch still open from SaveCacheObject or DeleteCacheObject before closing
        /// the connection, so those writes are committed.
        /// </summary>
        protected override void Cleanup()
        {
            lock (_syncRoot)
            {
                PerformCommitTransaction();
                CloseConnection();
            }
        }

        /// <summary>
        /// Uses the scavenging hook only to commit the pending batch and close the connection.
        /// Returning false reports that no custom scavenging was done.
        /// </summary>
        protected override bool CustomScavenging()
        {
            lock (_syncRoot)
            {
                PerformCommitTransaction();
                CloseConnection();

                //Not using custom scavenging
                return false;
            }
        }
        #endregion
    }

}
