// Members of NinjaDbPro that the files call and that neither 064 nor 050 holds, written from their callers
// over the data file, the index file and the helpers that are written (one data file with free-span lists).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using TortaliaSoftware.NinjaWinRTDatabase.Licensing;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro
    {
        private bool isLicensed;

        /// <summary>
        /// Validate the license once (050's CheckLicenseAsync, called on open: UserName and LicenseKey are "passed in on
        /// open database"; its FileOperations.UpdateCacheAsync/CachedText are the plain LicenseManager's members)
        /// </summary>
        private async Task CheckLicenseAsync()
        {
            if (isLicensed)
                return;

            bool isValid = await LicenseManager.CheckLicenseAsync(Field.DecodeString(null, 5, 111254999), ExpiringCache.ReadTableString(7, null, 100415883, null), 1, UserName, LicenseKey).ConfigureAwait(false);

            if (!isValid)
                throw new NinjaDbProException(LicenseManager.AdditionalInfo, new object[0]);

            isLicensed = true;
        }

        /// <summary>Reports a failure the caller goes on to handle.</summary>
        private void AddToError(string message, Exception exception, string databaseName)
        {
            Debug.WriteLine(string.Format(message, exception.Message) + " (" + databaseName + ")");
        }

        /// <summary>Re-reads the header of the open database from the index file.</summary>
        private async Task OpenAsync()
        {
            databaseHeader = null;
            await LoadDatabaseAsync().ConfigureAwait(false);
        }

        /// <summary>Reads the record headers and relation records that follow the header of the index file.</summary>
        private async Task<CacheStore> WriteStreamAsync(IStorageStream stream)
        {
            RecordLoader loader = new RecordLoader();
            loader.Record = new CacheStore();
            loader.Database = this;

            stream.Seek(ComputeFileLength());
            await StreamHelpers.ReadConditionalAsync(stream, loader.ReadAllAsync, async s =>
            {
                int keyId = await StreamHelpers.ReadInt32Async(s).ConfigureAwait(false);
                int rank = await StreamHelpers.ReadInt32Async(s).ConfigureAwait(false);
                long keyValue = await StreamHelpers.ReadInt64Async(s).ConfigureAwait(false);
                long offset = await StreamHelpers.ReadInt64Async(s).ConfigureAwait(false);
                long position = s.Position;
                long keyLimit = await StreamHelpers.ReadInt64Async(s).ConfigureAwait(false);
                long revision = await StreamHelpers.ReadInt64Async(s).ConfigureAwait(false);
                loader.Record.UpsertItem(new RecordKey(keyId, rank, keyValue, offset, keyLimit, revision), position);
                return true;
            }).ConfigureAwait(false);

            return loader.Record;
        }

        /// <summary>True when the relation of the two records is stored already.</summary>
        private async Task<bool> TryUpdateAsync(int parentTable, int childTable, long parentKey, long childKey)
        {
            CacheStore store = await LoadDatabaseAsync().ConfigureAwait(false);
            return store.GetItems().Any(t => t.GetOwner().GetKeyId() == parentTable && t.GetOwner().GetRank() == childTable
                && t.GetOwner().GetKeyValue() == parentKey && t.GetOwner().GetOffset() == childKey);
        }

        /// <summary>An object read before, from the page cache (LogEntry), or null.</summary>
        private async Task<object> LoadObjectAsync(Type type, long key)
        {
            byte[] data = databaseContext.Schema.GetPageData(BuildKeyText(type, key));
            if (data == null)
                return null;
            return await serializer.DeserializeAsync(data, type).ConfigureAwait(false);
        }

        /// <summary>Loads the records a loaded object refers to through its foreign keys.</summary>
        private async Task WriteRecordAsync(object item, Type type, long key, CancellationToken token)
        {
            if (item == null)
                return;

            var root = new PropertyMapping { Value = item, DataType = type, Expiry = key };
            var loaded = new List<PropertyMapping> { root };
            var queue = new Queue<PropertyMapping>();
            AddFieldRelations(queue, root, loaded);
            AddPropertyRelations(queue, root, loaded);

            while (queue.Count > 0)
            {
                PropertyMapping next = queue.Dequeue();
                // A mapping without a value is a relation still to load; the children of a loaded
                // list come with their values and only need their own relations.
                if (next.Value == null)
                {
                    if (!await BuildObjectFromQueue(queue, next, 0, token).ConfigureAwait(false))
                        continue;

                    if (next.Field != null)
                        next.Field.SetValue(next.DefaultValue, next.Value);
                    else if (next.Property != null)
                        next.Property.SetValue(next.DefaultValue, next.Value, null);
                }

                loaded.Add(next);
                AddFieldRelations(queue, next, loaded);
                AddPropertyRelations(queue, next, loaded);
            }
        }

        /// <summary>A page of the records of T in key order (or in the order of the keys given).</summary>
        private async Task<List<T>> QueryAsync<T>(int pageNumber, int pageSize, bool ascending, bool withChildren,
            CancellationToken token, List<long> keys = null) where T : class, new()
        {
            EnsureDatabaseOpen();
            var result = new List<T>();
            int tableId;
            if (!databaseContext.ColumnOffsets.TryGetValue(typeof(T), out tableId))
                return result;

            CacheStore store = await LoadDatabaseAsync().ConfigureAwait(false);
            IEnumerable<long> ordered = keys ?? store.GetKeys(tableId).OrderBy(k => k).ToList();
            if (!ascending)
                ordered = ordered.Reverse();

            foreach (long key in ordered.Skip((int)Math.Min(int.MaxValue, (pageNumber - 1L) * pageSize)).Take(pageSize))
            {
                token.ThrowIfCancellationRequested();
                object item;
                if (withChildren)
                {
                    item = await ReadValueAsync(typeof(T), key, token).ConfigureAwait(false);
                }
                else
                {
                    long? position = store.FindValue(tableId, key);
                    item = position.HasValue ? await ReadObjectAsync(position.Value, typeof(T), key, token).ConfigureAwait(false) : null;
                }

                if (item != null)
                    result.Add((T)item);
            }

            return result;
        }

        private List<T> Internal_LoadPageAync<T>(int pageNumber, int pageSize, bool ascending, bool withChildren, bool useCache, List<long> keys)
            where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                return QueryAsync<T>(pageNumber, pageSize, ascending, withChildren, CancellationToken.None, keys).GetAwaiter().GetResult();
            }
        }

        /// <summary>Loads one record by primary key; LoadAsync(Type, long) finds it by this name.</summary>
        private T LoadInternal<T>(long primaryKey, bool withChildren) where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                if (withChildren)
                    return LoadRecordAsync<T>(primaryKey, CancellationToken.None).GetAwaiter().GetResult();
                return QueryAsync<T>(1, 1, true, false, CancellationToken.None, new List<long> { primaryKey }).GetAwaiter().GetResult().FirstOrDefault();
            }
        }

        private async Task<T> Internal_SaveAsync<T>(T value) where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                return await SaveObjectAsync(value, CancellationToken.None).ConfigureAwait(false);
            }
        }

        private async Task<List<T>> Internal_SaveAsync<T>(List<T> list) where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();
                return await InsertManyAsync(list, CancellationToken.None).ConfigureAwait(false);
            }
        }

        private async Task<int> CountRowsAsync<T>() where T : class, new()
        {
            return (await QueryAsync<T>(1, int.MaxValue, true, false, CancellationToken.None).ConfigureAwait(false)).Count;
        }

        private List<long> GetIndexValues<T>(string indexName) where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();
                return databaseContext.Mapper.GetPrimaryKeys<T>(indexName).GetAwaiter().GetResult();
            }
        }

        private long GetNextPrimaryKeyValue<T>() where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();
                return GetRecordCountAsync(typeof(T)).GetAwaiter().GetResult();
            }
        }

        private static long GetPrimaryKeyValueFromEntireObject<T>(T value) where T : class, new()
        {
            return Convert.ToInt64(MetadataCache.GetPrimaryKeyProperty(typeof(T)).GetValue(value, null));
        }
    }
}
