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
        ///     Record the change date of the cache in the sync table by SQL, in the row keyed by the
        ///     cache table's name that IsCacheChangedBySql reads
        /// </summary>
        protected virtual void UpdateSyncBySql()
        {
            lock (_syncRoot)
            {
                var parms = new Dictionary<string, object>();
                parms.Add(ParameterPrefix + "ChangeDate", GetDatabaseServerDate());
                parms.Add(ParameterPrefix + "SyncGuid", CacheTableName);
                string sql = "UPDATE " + SyncTableName + " SET ChangeDate = " + ParameterPrefix + "ChangeDate WHERE SyncGuid = " + ParameterPrefix + "SyncGuid";

                if (ExecuteNonQuery(sql, parms) > 0)
                    return;

                sql = "INSERT INTO " + SyncTableName + " (ChangeDate, SyncGuid) VALUES (" + ParameterPrefix + "ChangeDate, " + ParameterPrefix + "SyncGuid)";
                ExecuteNonQuery(sql, parms);
            }
        }
        /// <summary>
        ///     The key of a cached object by its guid, from the cache list (the given MySQL and
        ///     SQLite tables key their rows by CacheKey and have no guid column)
        /// </summary>
        protected string KeyOfGuid(string cacheGuid)
        {
            foreach (var info in CacheInfoList.Values)
            {
                if (info.CacheGuid == cacheGuid)
                    return info.CacheKey;
            }

            return null;
        }

        /// <summary>
        ///     Load the object stored in objectColumn of the row keyed by CacheKey (given MySQL and SQLite tables)
        /// </summary>
        protected T LoadCacheObjectByKey<T>(string cacheGuid, string objectColumn) where T : class, new()
        {
            string key = KeyOfGuid(cacheGuid);
            if (key == null)
                return null;

            PerformCommitTransaction();
            string serialized = LoadSerializedByKey(key, objectColumn);
            return serialized == null ? null : DeserializeFromString<T>(serialized);
        }

        /// <summary>
        ///     The serialized object, without its header, stored in objectColumn of the row keyed by
        ///     CacheKey (given MySQL and SQLite tables); null when there is none
        /// </summary>
        protected string LoadSerializedByKey(string key, string objectColumn)
        {
            var parms = new Dictionary<string, object>();
            parms.Add(ParameterPrefix + "CacheKey", key);
            return UnpackCacheObject(StoredText(ExecuteScalar("SELECT " + objectColumn + " FROM " + CacheTableName + " WHERE CacheKey = " + ParameterPrefix + "CacheKey", parms)));
        }

        /// <summary>
        ///     Delete the row keyed by CacheKey (given MySQL and SQLite tables)
        /// </summary>
        protected void DeleteCacheObjectByKey(string cacheGuid)
        {
            string key = KeyOfGuid(cacheGuid);
            if (key == null)
                return;

            var parms = new Dictionary<string, object>();
            parms.Add(ParameterPrefix + "CacheKey", key);
            ExecuteNonQuery("DELETE FROM " + CacheTableName + " WHERE CacheKey = " + ParameterPrefix + "CacheKey", parms);
        }

        /// <summary>
        ///     The number of header lines PackCacheObject writes before the serialized object
        /// </summary>
        private const int HeaderLines = 14;

        private static string HeaderValue(object value)
        {
            return value == null ? "" : "=" + Uri.EscapeDataString(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }

        private static string HeaderString(string line)
        {
            return line.Length == 0 ? null : Uri.UnescapeDataString(line.Substring(1));
        }

        /// <summary>
        ///     The stored object of a table without a column for each cache value: the cache
        ///     information as escaped header lines, then the serialized object
        /// </summary>
        protected static string PackCacheObject(CacheInfo info, string serialized)
        {
            var sb = new System.Text.StringBuilder(serialized.Length + 512);
            sb.Append(HeaderValue(info.CacheGuid)).Append('\n');
            sb.Append(HeaderValue(info.CacheKey)).Append('\n');
            sb.Append(HeaderValue(info.AssemblyName)).Append('\n');
            sb.Append(HeaderValue(info.AssemblyVersion)).Append('\n');
            sb.Append(HeaderValue(info.ClassName)).Append('\n');
            sb.Append(HeaderValue(info.ObjectType)).Append('\n');
            sb.Append(HeaderValue(info.BytesUsed)).Append('\n');
            sb.Append(HeaderValue(info.TimesUsed)).Append('\n');
            sb.Append(HeaderValue(info.CreateDate.Ticks)).Append('\n');
            sb.Append(HeaderValue(info.LastUsed.Ticks)).Append('\n');
            sb.Append(HeaderValue(info.Expiration)).Append('\n');
            sb.Append(HeaderValue(info.ExpirationDate.HasValue ? (object)info.ExpirationDate.Value.Ticks : null)).Append('\n');
            sb.Append(HeaderValue(info.ExpirationMinutes)).Append('\n');
            sb.Append(HeaderValue(Util.ListToPipeString(info.Dependencies ?? new List<string>()))).Append('\n');
            sb.Append(serialized);
            return sb.ToString();
        }

        /// <summary>
        ///     The text of a stored object column (text or bytes), or null
        /// </summary>
        protected static string StoredText(object value)
        {
            if (value == null || value == DBNull.Value)
                return null;

            var bytes = value as byte[];
            return bytes != null ? System.Text.Encoding.UTF8.GetString(bytes) : value.ToString();
        }

        /// <summary>
        ///     Fill the cache information from the header of a stored object and return the
        ///     serialized object; null when the stored object is missing or has no header
        /// </summary>
        protected static string UnpackCacheObject(string stored, CacheInfo info)
        {
            if (stored == null)
                return null;

            string[] lines = stored.Split(new[] { '\n' }, HeaderLines + 1);
            if (lines.Length < HeaderLines + 1)
                return null;

            if (info != null)
            {
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                info.CacheGuid = HeaderString(lines[0]);
                info.CacheKey = HeaderString(lines[1]);
                info.AssemblyName = HeaderString(lines[2]);
                string version = HeaderString(lines[3]);
                info.AssemblyVersion = version == null ? null : new Version(version);
                info.ClassName = HeaderString(lines[4]);
                info.ObjectType = HeaderString(lines[5]);
                info.BytesUsed = Convert.ToInt64(HeaderString(lines[6]) ?? "0", inv);
                info.TimesUsed = Convert.ToInt64(HeaderString(lines[7]) ?? "0", inv);
                info.CreateDate = new DateTime(Convert.ToInt64(HeaderString(lines[8]) ?? "0", inv));
                info.LastUsed = new DateTime(Convert.ToInt64(HeaderString(lines[9]) ?? "0", inv));
                string expiration = HeaderString(lines[10]);
                if (expiration != null)
                    info.Expiration = (ExpirationType)Enum.Parse(typeof(ExpirationType), expiration, true);
                string expirationDate = HeaderString(lines[11]);
                info.ExpirationDate = expirationDate == null ? (DateTime?)null : new DateTime(Convert.ToInt64(expirationDate, inv));
                string minutes = HeaderString(lines[12]);
                info.ExpirationMinutes = minutes == null ? (int?)null : Convert.ToInt32(minutes, inv);
                info.Dependencies = Util.PipeStringToList(HeaderString(lines[13]));
            }

            return lines[HeaderLines];
        }

        /// <summary>
        ///     The serialized object of a stored object, without its header
        /// </summary>
        protected static string UnpackCacheObject(string stored)
        {
            return UnpackCacheObject(stored, null);
        }
    }
}
