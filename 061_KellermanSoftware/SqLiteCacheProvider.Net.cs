/*
 * Builds and runs the SQLite statements that store, list, refresh and sync cache entries, with
 * every value passed as a parameter. Entries are saved as one UTF-8 blob of the packed header and
 * the serialized object, beside the columns listed in the class summary. Loading unpacks the
 * header and then applies those columns. Only dirty entries are rewritten. The sync row, keyed by
 * the cache table name, holds the server date that IsCacheChangedBySql compares with
 * OtherServerDate.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    ///     The SQL statements of the SQLite provider for its given tables (values as parameters).
    ///     A cache row is keyed by CacheKey; the cache values with a column are written to it
    ///     (CacheType, ExpirationType, TimeOut, Interval) and the rest (guid, assembly, class,
    ///     dates, dependencies, sizes) travel in the header of CacheValue. The sync row of the
    ///     cache has its table name as Synctype and the change date as UpdatedDate.
    /// </summary>
    public partial class SqLiteCacheProvider
    {
        protected override long SaveCacheObjectBySql<T>(string cacheGuid, CacheInfo info, T cacheObject)
        {
            string serialized = SerializeToString(cacheObject);
            // The stored size is the serialized string length plus GetSize; for example, 120 plus
            // 40 gives 160, which is also what the save returns.
            info.BytesUsed = serialized.Length + info.GetSize();

            string p = ParameterPrefix;
            var parms = new Dictionary<string, object>();
            parms.Add(p + "CacheKey", info.CacheKey);
            parms.Add(p + "CacheValue", Encoding.UTF8.GetBytes(PackCacheObject(info, serialized)));
            // A null ObjectType is written as an empty string; on load, an empty value leaves
            // whatever the header set.
            parms.Add(p + "CacheType", info.ObjectType ?? string.Empty);
            // A missing expiration type is written as 0, and LoadListBySql casts that 0 straight
            // back to an ExpirationType.
            parms.Add(p + "ExpirationType", info.Expiration.HasValue ? (int)info.Expiration.Value : 0);
            // TimeOut holds ExpirationDate and Interval holds ExpirationMinutes.
            parms.Add(p + "TimeOut", Util.CDbNull(info.ExpirationDate));
            parms.Add(p + "Interval", Util.CDbNull(info.ExpirationMinutes));

            // INSERT OR REPLACE drops any row with the same unique key before inserting, so one
            // statement covers both a new key and an existing one.
            string sql = "INSERT OR REPLACE INTO " + CacheTableName + " (CacheKey, CacheValue, CacheType, ExpirationType, TimeOut, Interval) VALUES (" +
                p + "CacheKey, " + p + "CacheValue, " + p + "CacheType, " + p + "ExpirationType, " + p + "TimeOut, " + p + "Interval)";
            ExecuteNonQuery(sql, parms);
            return info.BytesUsed;
        }

        protected override T LoadCacheObjectBySql<T>(string cacheGuid)
        {
            return LoadCacheObjectByKey<T>(cacheGuid, "CacheValue");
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
                if (!item.Value.IsDirty)
                    continue;

                // The last use and the use count live in the header, so the stored object is
                // rewritten with them.
                string serialized = LoadSerializedByKey(item.Value.CacheKey, "CacheValue");

                // A row that no longer exists reads as null; it is skipped but still marked clean
                // below.
                if (serialized != null)
                {
                    var parms = new Dictionary<string, object>();
                    parms.Add(p + "CacheValue", Encoding.UTF8.GetBytes(PackCacheObject(item.Value, serialized)));
                    parms.Add(p + "CacheKey", item.Value.CacheKey);
                    ExecuteNonQuery("UPDATE " + CacheTableName + " SET CacheValue = " + p + "CacheValue WHERE CacheKey = " + p + "CacheKey", parms);
                }

                item.Value.IsDirty = false;
            }
        }

        protected override Dictionary<string, CacheInfo> LoadListBySql()
        {
            var list = new Dictionary<string, CacheInfo>();
            // Pending work is committed before the read so it is included.
            PerformCommitTransaction();
            var records = GetRecords("SELECT CacheKey, CacheValue, CacheType, ExpirationType, TimeOut, Interval FROM " + CacheTableName);

            foreach (var row in records)
            {
                var info = new CacheInfo();
                // Header first, then the columns, so column values override the header for the
                // fields both carry.
                UnpackCacheObject(StoredText(row["CacheValue"]), info);
                info.CacheKey = Util.CString(row["CacheKey"]);
                if (Util.CString(row["CacheType"]).Length > 0)
                    info.ObjectType = Util.CString(row["CacheType"]);
                info.Expiration = (ExpirationType)Util.CInt(row["ExpirationType"]);
                info.ExpirationDate = row["TimeOut"] == DBNull.Value ? (DateTime?)null : Util.CDate(row["TimeOut"]);
                info.ExpirationMinutes = row["Interval"] == DBNull.Value ? (int?)null : Util.CInt(row["Interval"]);
                info.IsDirty = false;
                // Two rows with the same CacheKey would make Dictionary.Add throw.
                list.Add(info.CacheKey, info);
            }

            return list;
        }

        protected override void UpdateSyncBySql()
        {
            string p = ParameterPrefix;
            var parms = new Dictionary<string, object>();
            parms.Add(p + "Synctype", CacheTableName);
            parms.Add(p + "UpdatedDate", GetDatabaseServerDate());
            // Replaces the row keyed by Synctype, so each cache table keeps a single sync date.
            ExecuteNonQuery("INSERT OR REPLACE INTO " + SyncTableName + " (Synctype, UpdatedDate) VALUES (" + p + "Synctype, " + p + "UpdatedDate)", parms);
        }

        protected override bool IsCacheChangedBySql()
        {
            var parms = new Dictionary<string, object>();
            parms.Add(ParameterPrefix + "Synctype", CacheTableName);
            var d = Util.CDate(ExecuteScalar("SELECT UpdatedDate FROM " + SyncTableName + " WHERE Synctype = " + ParameterPrefix + "Synctype", parms));
            // True only when the stored date is strictly later than OtherServerDate.
            return d > OtherServerDate;
        }
    }
}
