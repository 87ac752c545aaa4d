/*
 * Builds and runs the MySQL statements that store, list, refresh and sync cache entries, with
 * every value passed as a parameter. A save serializes the object and packs it with its CacheInfo
 * header into one UTF-8 blob. The columns listed in the class summary are written beside that
 * blob. A load unpacks the header first and then takes the column values. SaveListBySql rewrites
 * only dirty entries. UpdateSyncBySql stamps the sync row with the database server date, and
 * IsCacheChangedBySql compares that stamp with OtherServerDate to tell whether the cache changed.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    ///     The SQL statements of the MySQL provider for its given tables (values as parameters).
    ///     A cache row is keyed by CacheKey; the cache values with a column are written to it
    ///     (DateAdded, DateLastAccessed, ExpirationInMinutes, ExpirationDate, ExpirationType,
    ///     UseSlidingExpiration, CacheDependency) and the rest (guid, assembly, class, type, sizes)
    ///     travel in the header of CacheObject. The sync row of the cache has its table name as
    ///     FolderPath and the change date as SyncWithServerDate.
    /// </summary>
    public partial class MySqlProvider
    {
        /// <summary>
        /// Builds the parameter set for a full row insert; stored is the already packed header plus
        /// object text, and it is written as UTF-8 bytes.
        /// </summary>
        private Dictionary<string, object> GetRowParameters(CacheInfo info, string stored)
        {
            var parms = new Dictionary<string, object>();
            parms.Add(ParameterPrefix + "CacheKey", info.CacheKey);
            parms.Add(ParameterPrefix + "CacheObject", Encoding.UTF8.GetBytes(stored));
            // A null Expiration gives 0 here as well, so only Sliding yields 1.
            parms.Add(ParameterPrefix + "UseSlidingExpiration", info.Expiration == ExpirationType.Sliding ? 1 : 0);
            parms.Add(ParameterPrefix + "DateAdded", info.CreateDate);
            parms.Add(ParameterPrefix + "DateLastAccessed", info.LastUsed);
            parms.Add(ParameterPrefix + "ExpirationInMinutes", Util.CDbNull(info.ExpirationMinutes));
            parms.Add(ParameterPrefix + "ExpirationDate", Util.CDbNull(info.ExpirationDate));
            // A missing expiration type is written as DBNull rather than a number, and
            // LoadListBySql maps DBNull back to null.
            parms.Add(ParameterPrefix + "ExpirationType", info.Expiration.HasValue ? (object)(int)info.Expiration.Value : DBNull.Value);
            // Null dependencies are stored as the pipe string of an empty list, so the column
            // always gets a value.
            parms.Add(ParameterPrefix + "CacheDependency", Util.ListToPipeString(info.Dependencies ?? new List<string>()));
            return parms;
        }

        protected override long SaveCacheObjectBySql<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            string serialized = SerializeToString(cacheObject);
            // Size is the length of the serialized string plus the header size reported by
            // GetSize; for example, 200 characters plus 50 gives 250, which is also the return
            // value.
            info.BytesUsed = serialized.Length + info.GetSize();

            string p = ParameterPrefix;
            // Delete then insert keeps at most one row per CacheKey, and a save of an existing key
            // replaces it whole.
            string sql = "DELETE FROM " + CacheTableName + " WHERE CacheKey = " + p + "CacheKey";
            var keyParms = new Dictionary<string, object>();
            keyParms.Add(p + "CacheKey", info.CacheKey);
            ExecuteNonQuery(sql, keyParms);

            sql = "INSERT INTO " + CacheTableName + " (CacheKey, CacheObject, UseSlidingExpiration, DateAdded, DateLastAccessed, ExpirationInMinutes, ExpirationDate, ExpirationType, CacheDependency) VALUES (" +
                p + "CacheKey, " + p + "CacheObject, " + p + "UseSlidingExpiration, " + p + "DateAdded, " + p + "DateLastAccessed, " +
                p + "ExpirationInMinutes, " + p + "ExpirationDate, " + p + "ExpirationType, " + p + "CacheDependency)";
            ExecuteNonQuery(sql, GetRowParameters(info, PackCacheObject(info, serialized)));
            return info.BytesUsed;
        }

        protected override T LoadCacheObjectBySql<T>(string cacheGuid)
        {
            return LoadCacheObjectByKey<T>(cacheGuid, "CacheObject");
        }

        protected override void DeleteCacheObjectBySql(string cacheGuid)
        {
            DeleteCacheObjectByKey(cacheGuid);
        }

        protected override void SaveListBySql(Dictionary<string, CacheInfo> cacheInfoList)
        {
            string p = ParameterPrefix;
            foreach (var item in cacheInfoList)
            {
                // Clean entries cost no database round trip.
                if (!item.Value.IsDirty)
                    continue;

                // The use count lives in the header, so the stored object is rewritten with it.
                string serialized = LoadSerializedByKey(item.Value.CacheKey, "CacheObject");

                // A key whose row is gone reads back as null; nothing is written for it, yet it is
                // still marked clean below.
                if (serialized != null)
                {
                    var parms = new Dictionary<string, object>();
                    parms.Add(p + "DateLastAccessed", item.Value.LastUsed);
                    parms.Add(p + "CacheObject", Encoding.UTF8.GetBytes(PackCacheObject(item.Value, serialized)));
                    parms.Add(p + "CacheKey", item.Value.CacheKey);
                    ExecuteNonQuery("UPDATE " + CacheTableName + " SET DateLastAccessed = " + p + "DateLastAccessed, CacheObject = " + p + "CacheObject WHERE CacheKey = " + p + "CacheKey", parms);
                }

                item.Value.IsDirty = false;
            }
        }

        protected override Dictionary<string, CacheInfo> LoadListBySql()
        {
            var list = new Dictionary<string, CacheInfo>();
            // Pending work is committed first, so the read below sees it.
            PerformCommitTransaction();
            var records = GetRecords("SELECT CacheKey, CacheObject, DateAdded, DateLastAccessed, ExpirationInMinutes, ExpirationDate, ExpirationType, CacheDependency FROM " + CacheTableName);

            foreach (var row in records)
            {
                var info = new CacheInfo();
                // The header is unpacked before the columns are read, so for the fields both hold,
                // the column values set afterwards win.
                UnpackCacheObject(StoredText(row["CacheObject"]), info);
                info.CacheKey = Util.CString(row["CacheKey"]);
                info.CreateDate = Util.CDate(row["DateAdded"]);
                info.LastUsed = Util.CDate(row["DateLastAccessed"]);
                info.ExpirationMinutes = row["ExpirationInMinutes"] == DBNull.Value ? (int?)null : Util.CInt(row["ExpirationInMinutes"]);
                info.ExpirationDate = row["ExpirationDate"] == DBNull.Value ? (DateTime?)null : Util.CDate(row["ExpirationDate"]);
                info.Expiration = row["ExpirationType"] == DBNull.Value ? (ExpirationType?)null : (ExpirationType)Util.CInt(row["ExpirationType"]);
                info.Dependencies = Util.PipeStringToList(row["CacheDependency"]);
                // Freshly loaded entries match the database, so they start clean.
                info.IsDirty = false;
                // Dictionary.Add throws ArgumentException if two rows share a CacheKey.
                list.Add(info.CacheKey, info);
            }

            return list;
        }

        protected override void UpdateSyncBySql()
        {
            string p = ParameterPrefix;
            var parms = new Dictionary<string, object>();
            parms.Add(p + "FolderPath", CacheTableName);
            parms.Add(p + "SyncWithServerDate", GetDatabaseServerDate());
            // The upsert needs FolderPath to be a unique or primary key: a second call for the
            // same table updates only the date.
            ExecuteNonQuery("INSERT INTO " + SyncTableName + " (FolderPath, SyncWithServerDate) VALUES (" + p + "FolderPath, " + p + "SyncWithServerDate) ON DUPLICATE KEY UPDATE SyncWithServerDate = " + p + "SyncWithServerDate", parms);
        }

        protected override bool IsCacheChangedBySql()
        {
            var parms = new Dictionary<string, object>();
            parms.Add(ParameterPrefix + "FolderPath", CacheTableName);
            var d = Util.CDate(ExecuteScalar("SELECT SyncWithServerDate FROM " + SyncTableName + " WHERE FolderPath = " + ParameterPrefix + "FolderPath", parms));
            // Only a stamp strictly later than OtherServerDate counts as a change; an equal date
            // reports no change.
            return d > OtherServerDate;
        }
    }
}
