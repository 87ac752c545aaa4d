using KellermanSoftware.NinjaWinRTDatabase;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Indices;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace KellermanSoftware.Indexing
{
    /// <summary>
    /// Manages the indexes for the database
    /// </summary>
    internal sealed partial class IndexManager
    {
        private readonly List<TableIndex> _tableIndexes;
        private readonly NinjaDbPro _database;

        public IndexManager(NinjaDbPro database)
        {
            _tableIndexes = new List<TableIndex>();
            _database = database;
        }

        /// <summary>
        /// Returns an Index
        /// </summary>
        /// <param name="tableId">Id of the table that owns the index</param>
        /// <param name="indexName">Name of the index</param>
        /// <returns>Index or null if no match found</returns>
        public async Task<IIndex?> GetIndexAsync(int tableId, string indexName)
        {
            TableIndex? table = await GetOrCreateTableAsync(tableId).ConfigureAwait(false);

            var matches = from index in table.Indices
                          where index.IndexName == indexName
                          select index;

            // Returns the first index with this exact, case-sensitive name, or null if none
            // matches.
            return matches.FirstOrDefault();
        }

        /// <summary>
        /// Returns all the index names
        /// </summary>
        public async Task<IEnumerable<string>> GetIndexNamesAsync(int tableId)
        {
            TableIndex table = await GetOrCreateTableAsync(tableId).ConfigureAwait(false);

            // Names are taken lazily from the cached index list, so enumerating after the list
            // changes reflects that change.
            return table.Indices.Select(GetIndexName);
        }

        /// <summary>
        /// Return an empty List if there are no values
        /// </summary>
        /// <param name="indexName">Index Name</param>
        public async Task<List<long>> GetPrimaryKeysAsync<T>(string indexName) where T : class, new()
        {
            // The result is cast with as, so a non-index value gives null before the key list is
            // read.
            IIndex? index = await ႰႥ<T>(indexName).ConfigureAwait(false) as IIndex;

            return index.GetAllPrimaryKeys();
        }

        /// <summary>
        /// Return an empty List if there are no values
        /// </summary>
        /// <param name="indexName">Index name</param>
        public async Task<List<long>> GetPrimaryKeysDescendingAsync<T>(string indexName) where T : class, new()
        {
            IIndex? index = await ႰႥ<T>(indexName).ConfigureAwait(false) as IIndex;

            return index.GetAllPrimaryKeysDescending();
        }

        /// <summary>
        /// Create a Single Key Index
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <typeparam name="TProperty">Property type</typeparam>
        /// <param name="indexName">Name of the index</param>
        /// <param name="propertyName">Name of the property to index</param>
        /// <param name="style">The style of index</param>
        public Task AddSingleIndexAsync<T, TProperty>(string indexName, string propertyName, IndexStyle style) where T : class, new()
        {
            var index = new SingleIndex<T, TProperty>()
            {
                IndexName = indexName,
                PropertyName = propertyName,
                Style = style
            };

            // Goes through the public registration method so created and supplied single indexes
            // are handled alike.
            return RegisterSingleIndexAsync<T, TProperty>(index as SingleIndex<T, TProperty>);
        }

        /// <summary>
        /// Create a single key index
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <typeparam name="TProperty">Property type</typeparam>
        /// <param name="index">The single key index to create</param>
        public Task RegisterSingleIndexAsync<T, TProperty>(BaseSingleIndex<T, TProperty> index) where T : class, new()
        {
            return ႰႣ<T>(index);
        }

        /// <summary>
        /// Create a composite key index
        /// </summary>
        /// <param name="indexName">Name of the index</param>
        /// <param name="properties">Strings representing the composite properties</param>
        /// <param name="style">The style of index</param>
        public Task AddCompositeIndexAsync<T>(string indexName, List<string> properties, IndexStyle style) where T : class, new()
        {
            var index = new CompositeIndex<T>()
            {
                IndexName = indexName,
                Properties = properties,
                Style = style
            };

            // Registration goes through the same path as a composite index supplied by the caller.
            Task task = RegisterCompositeIndexAsync<T>(index as BaseCompositeIndex<T>);

            return task;
        }

        /// <summary>
        /// Create a composite key index
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="index">The composite index to create</param>
        public Task RegisterCompositeIndexAsync<T>(BaseCompositeIndex<T> index) where T : class, new()
        {
            return ႰႣ<T>(index);
        }

        /// <summary>
        /// Remove the stored indexes of a type and clear the cached indexes
        /// </summary>
        /// <param name="type">Type that owns the indexes</param>
        public async Task CreateTableAsync(Type type)
        {
            int tableId = _database.GetTypeIndex(type);

            // Deletes the stored index table keyed by the type's table id; only this table is
            // then dropped from the cache, so the next lookup for it reloads it from the
            // database.
            await _database.RemoveByKeyAsync<TableIndex>((long)tableId).ConfigureAwait(false);

            _tableIndexes.RemoveAll(item => item.Id == tableId);
        }

        /// <summary>
        /// Delete this index
        /// </summary>
        /// <param name="type">Type that owns the index</param>
        /// <param name="indexName">Name of the index</param>
        public async Task RemoveIndexAsync(Type type, string indexName)
        {
            int tableId = _database.GetTypeIndex(type);

            TableIndex? table = await GetOrCreateTableAsync(tableId).ConfigureAwait(false);

            IIndex? index = (from item in table.Indices
                             where item.IndexName == indexName
                             select item).FirstOrDefault();

            if (index == null)
                return;

            table.Indices.Remove(index);

            // Clears the dirty flag before writing, because the change is written or deleted right
            // below; the table is stored again only if it keeps any indexes, otherwise its record
            // is removed.
            table.IsDirty = false;

            // A table left with no indexes is deleted rather than stored empty.
            if (table.Indices.Any())
            {
                await _database.UpdateRecordAsync<TableIndex>(table).ConfigureAwait(false);
            }
            else
            {
                await _database.RemoveRecordAsync<TableIndex>(table).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Add the index entries for a new record
        /// </summary>
        /// <param name="type">Type of the record</param>
        /// <param name="record">The record</param>
        /// <param name="primaryKey">Primary key of the record</param>
        public async Task InsertIndexEntriesAsync(Type type, object record, long primaryKey)
        {
            int tableId = _database.GetTypeIndex(type);
            TableIndex? table = await GetOrCreateTableAsync(tableId).ConfigureAwait(false);

            // Each index gets the record's value once; an index that is neither single nor
            // composite is skipped without an error.
            foreach (var index in table.Indices)
            {
                if (index is ISingleIndex singleIndex)
                {
                    IndexManager.InsertSingle(singleIndex, type, record, primaryKey);
                }
                else if (index is ICompositeIndex compositeIndex)
                {
                    IndexManager.InsertComposite(compositeIndex, type, record, primaryKey);
                }
            }
        }

        /// <summary>
        /// Update the index entries for a changed record
        /// </summary>
        /// <param name="tableId">Id of the table</param>
        /// <param name="type">Type of the record</param>
        /// <param name="record">The record</param>
        /// <param name="primaryKey">Primary key of the record</param>
        public async Task UpdateIndexEntriesAsync(int tableId, Type type, object record, long primaryKey)
        {
            // Uses the table id passed in rather than deriving it from the type, so the caller
            // must pass the id that matches the type.
            TableIndex? table = await GetOrCreateTableAsync(tableId).ConfigureAwait(false);

            foreach (var index in table.Indices)
            {
                if (index is ISingleIndex singleIndex)
                {
                    IndexManager.UpdateSingle(singleIndex, type, record, primaryKey);
                }
                else if (index is ICompositeIndex compositeIndex)
                {
                    IndexManager.UpdateComposite(compositeIndex, type, record, primaryKey);
                }
            }
        }

        /// <summary>
        /// Remove the index entries of a deleted record
        /// </summary>
        /// <param name="tableId">Id of the table</param>
        /// <param name="primaryKey">Primary key of the record</param>
        public async Task DeleteIndexEntriesAsync(int tableId, long primaryKey)
        {
            TableIndex? table = await GetOrCreateTableAsync(tableId).ConfigureAwait(false);

            // Removes the key from every index of the table, whatever its kind, without reading
            // the record.
            foreach (var index in table.Indices)
            {
                index.Delete(primaryKey);
            }
        }

        /// <summary>
        /// Save the indexes of a table if they have changed
        /// </summary>
        public async Task SaveIndexesAsync(int tableId)
        {
            TableIndex? table = await GetOrCreateTableAsync(tableId).ConfigureAwait(false);

            // A table that is not dirty is not written, which saves a database round trip when
            // nothing changed.
            if (table.IsDirty)
            {
                // The flag is cleared before the awaited write, so a change made while the write
                // is pending marks the table dirty again and is kept for the next save.
                table.IsDirty = false;

                await _database.UpdateRecordAsync<TableIndex>(table).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Save all changed indexes
        /// </summary>
        public async Task SaveAllIndexesAsync()
        {
            // Iterates over a snapshot, because a lookup started while a save is awaiting can add
            // a table to the cache and change the list during the loop.
            var tables = _tableIndexes.ToList();

            foreach (var table in tables)
            {
                if (table.IsDirty)
                {
                    table.IsDirty = false;

                    await _database.UpdateRecordAsync<TableIndex>(table).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Remove the cached indexes
        /// </summary>
        public void ClearIndexes()
        {
            _tableIndexes.Clear();
        }

        /// <summary>
        /// Get the indexes of a table from the cache or disk
        /// </summary>
        private async Task<TableIndex?> GetOrCreateTableAsync(int tableId)
        {
            // Tables are matched by id with a linear scan; the cache holds at most one entry per
            // id because only this method adds to it, after a miss.
            TableIndex? table = _tableIndexes.FirstOrDefault(item => item.Id == tableId);

            if (table != null)
                return table;

            // A table missing from the cache is loaded by its id; when nothing is stored, an empty
            // table with that id is created and cached, so callers always get a table, never null.
            table = await _database.LoadByKeyAsync<TableIndex>(tableId).ConfigureAwait(false);

            if (table == null)
            {
                table = new TableIndex();
                table.Id = tableId;
            }

            // Indexes loaded from storage get the database reference here, on the first load only;
            // tables served from the cache keep the reference they were given then.
            foreach (var index in table.Indices)
            {
                index.DatabaseReference = _database;
            }

            // The new or loaded table is cached even when it has no indexes, so later calls for
            // the same id skip the database read until the cache is cleared.
            _tableIndexes.Add(table);
            return table;
        }

        /// <summary>
        /// Every listed property name must be non-empty and must exist on the type; the first
        /// failure throws and the rest are not checked.
        /// </summary>
        private void ValidateIndexProperties(IIndex index, Type type, params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
            {
                if (CaptionAttribute.IsEmptyText(propertyName, 857, 811))
                    throw new NinjaDbProException(NodeEntry.FormatText(ExpiringCache.ReadInternedString(4, 6L, 1039201430, 'ö'), new object[] { MemberDescriptor.ReadName(type, 491, 397), index.IndexName }, 224, 188), new object[0]);

                PropertyInfo? property = ReflectionCache.FindPropertyByName(type, propertyName);

                if (property == null)
                    throw new NinjaDbProException($"No property {propertyName} on type {MemberDescriptor.ReadName(type, 290, 324)} for index {index.IndexName}", new object[0]);
            }
        }

        /// <summary>
        /// Add the entry of a record to a single key index
        /// </summary>
        private static void InsertSingle(ISingleIndex index, Type type, object record, long primaryKey)
        {
            // The property value can be null, and it is passed to the index unchanged.
            object? value = ReflectionCache.GetPropertyValueByName(type, record, index.PropertyName);
            index.Insert(primaryKey, value);
        }

        private static void UpdateSingle(ISingleIndex index, Type type, object record, long primaryKey)
        {
            object? value = ReflectionCache.GetPropertyValueByName(type, record, index.PropertyName);
            index.Update(primaryKey, value);
        }

        /// <summary>
        /// Add the entry of a record to a composite index
        /// </summary>
        private static void InsertComposite(ICompositeIndex index, Type type, object record, long primaryKey)
        {
            List<object> values = BuildCompositeKey(index, type, record);
            index.Insert(primaryKey, values);
        }

        private static void UpdateComposite(ICompositeIndex index, Type type, object record, long primaryKey)
        {
            List<object> values = BuildCompositeKey(index, type, record);
            index.Update(primaryKey, values);
        }

        /// <summary>
        /// Get properties for a composite index
        /// </summary>
        public static List<object> BuildCompositeKey(ICompositeIndex index, Type type, object record)
        {
            // Values follow the order of index.Properties, so two records give equal keys only
            // when every listed property matches position by position; a property the type lacks
            // gives null in its slot instead of throwing.
            return (from propertyName in index.Properties select IndexManager.GetPropertyValue(type, record, propertyName)).ToList();
        }

        private static object? GetPropertyValue(Type type, object record, string propertyName)
        {
            PropertyInfo? property = ReflectionCache.FindPropertyByName(type, propertyName);

            return property == null ? null : SchemaClass.GetPropertyValue(property, record, null, 135, '\u0093');
        }

        /// <summary>
        /// Index name for an Index
        /// </summary>
        private static string GetIndexName(IIndex index)
        {
            return index.IndexName;
        }
    }
}
