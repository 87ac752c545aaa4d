using System;
using System.Collections.Generic;

namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    ///     The members of 032's DatabaseCacheProvider that its own methods and providers call and
    ///     no part holds in this shape: the transaction flag, the column names, the save, delete
    ///     and sync statements (values as parameters) and the SQL Server table type name.
    /// </summary>
    public abstract partial class DatabaseCacheProvider
    {
        /// <summary>
        ///     True while a transaction is open
        /// </summary>
        private bool _inTransaction;

        /// <summary>
        ///     The key column of the cache table
        /// </summary>
        protected const string CACHE_GUID = "CacheGuid";

        /// <summary>
        ///     The key column of the sync table
        /// </summary>
        protected const string SYNC_ID = "SyncGuid";

        /// <summary>
        ///     The date column of the sync table
        /// </summary>
        protected const string SYNC_DATE = "ChangeDate";

        private string _cacheTableListTypeName = "CacheTableList";

        /// <summary>
        /// The name of the table type the SQL Server SaveList sproc takes (if using stored procedures)
        /// </summary>
        public string CacheTableListTypeName
        {
            get { return _cacheTableListTypeName; }
            set { _cacheTableListTypeName = value; }
        }

        /// <summary>
        ///     The parameters of a cache object row, named after its columns
        /// </summary>
        private Dictionary<string, object> GetCacheObjectParameters(CacheInfo info, string cacheObject)
        {
            var parms = new Dictionary<string, object>();
            parms.Add(ParameterPrefix + "CacheGuid", info.CacheGuid);
            parms.Add(ParameterPrefix + "CacheKey", info.CacheKey);
            parms.Add(ParameterPrefix + "CacheObject", cacheObject);
            parms.Add(ParameterPrefix + "AssemblyName", Util.CDbNull(info.AssemblyName));
            parms.Add(ParameterPrefix + "AssemblyVersion", info.AssemblyVersion == null ? (object)DBNull.Value : info.AssemblyVersion.ToString());
            parms.Add(ParameterPrefix + "BytesUsed", info.BytesUsed);
            parms.Add(ParameterPrefix + "ClassName", Util.CDbNull(info.ClassName));
            parms.Add(ParameterPrefix + "CreateDate", info.CreateDate);
            parms.Add(ParameterPrefix + "Dependencies", Util.ListToPipeString(info.Dependencies ?? new List<string>()));
            parms.Add(ParameterPrefix + "Expiration", info.Expiration.ToString());
            parms.Add(ParameterPrefix + "ExpirationDate", Util.CDbNull(info.ExpirationDate));
            parms.Add(ParameterPrefix + "ExpirationMinutes", Util.CDbNull(info.ExpirationMinutes));
            parms.Add(ParameterPrefix + "LastUsed", info.LastUsed);
            parms.Add(ParameterPrefix + "ObjectType", Util.CDbNull(info.ObjectType));
            parms.Add(ParameterPrefix + "TimesUsed", info.TimesUsed);
            return parms;
        }

        /// <summary>
        ///     Save a cached object by SQL. Returns the size of the serialized object.
        /// </summary>
        protected virtual long SaveCacheObjectBySql<T>(string cacheGuid, CacheInfo info, T cacheObject) where T : class, new()
        {
            lock (_syncRoot)
            {
                string serialized = SerializeToString(cacheObject);
                // The size is the serialized length plus the metadata size, stored with the row.
                info.BytesUsed = serialized.Length + info.GetSize();

                DeleteCacheObjectBySql(cacheGuid);

                string sql = "INSERT INTO " + CacheTableName + " (CacheGuid, CacheKey, CacheObject, AssemblyName, AssemblyVersion, BytesUsed, ClassName, CreateDate, Dependencies, Expiration, ExpirationDate, ExpirationMinutes, LastUsed, ObjectType, TimesUsed) VALUES (" +
                    ParameterPrefix + "CacheGuid, " + ParameterPrefix + "CacheKey, " + ParameterPrefix + "CacheObject, " + ParameterPrefix + "AssemblyName, " +
                    ParameterPrefix + "AssemblyVersion, " + ParameterPrefix + "BytesUsed, " + ParameterPrefix + "ClassName, " + ParameterPrefix + "CreateDate, " +
                    ParameterPrefix + "Dependencies, " + ParameterPrefix + "Expiration, " + ParameterPrefix + "ExpirationDate, " + ParameterPrefix + "ExpirationMinutes, " +
                    ParameterPrefix + "LastUsed, " + ParameterPrefix + "ObjectType, " + ParameterPrefix + "TimesUsed)";

                ExecuteNonQuery(sql, GetCacheObjectParameters(info, serialized));
                return info.BytesUsed;
            }
        }

        /// <summary>
        ///     Save a cached object by stored procedure. Returns the size of the serialized object.
        /// </summary>
        protected virtual long SaveCacheObjectBySproc<T>(string cacheGuid, CacheInfo info, T cacheObject) where T : class, new()
        {
            lock (_syncRoot)
            {
                string serialized = SerializeToString(cacheObject);
                info.BytesUsed = serialized.Length + info.GetSize();
                ExecuteNonQuerySproc(SprocNameSaveCacheObject, GetCacheObjectParameters(info, serialized));
                return info.BytesUsed;
            }
        }

        /// <summary>
        ///     Delete a cached object by SQL
        /// </summary>
        protected virtual void DeleteCacheObjectBySql(string cacheGuid)
        {
            lock (_syncRoot)
            {
                string sql = "DELETE FROM " + CacheTableName + " WHERE CacheGuid = " + ParameterPrefix + "CacheGuid";
                var parms = new Dictionary<string, object>();
                parms.Add(ParameterPrefix + "CacheGuid", cacheGuid);
                ExecuteNonQuery(sql, parms);
            }
        }

        /// <summary>
        ///     Record the change date of the cache in the sync table by SQL
        /// </summary>
        protected virtual void UpdateSyncBySql()
        {
            lock (_syncRoot)
            {
                var parms = new Dictionary<string, object>();
                parms.Add(ParameterPrefix + "ChangeDate", GetDatabaseServerDate());
                string sql = "UPDATE " + SyncTableName + " SET ChangeDate = " + ParameterPrefix + "ChangeDate";

                if (ExecuteNonQuery(sql, parms) > 0)
                    return;

                parms.Add(ParameterPrefix + "SyncGuid", Guid.NewGuid().ToString());
                sql = "INSERT INTO " + SyncTableName + " (SyncGuid, ChangeDate) VALUES (" + ParameterPrefix + "SyncGuid, " + ParameterPrefix + "ChangeDate)";
                ExecuteNonQuery(sql, parms);
            }
        }
    }
}
