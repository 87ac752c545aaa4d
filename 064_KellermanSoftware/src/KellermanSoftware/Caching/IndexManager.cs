using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Maintains the secondary indices of the stored types
    /// </summary>
    internal sealed partial class IndexManager
    {
        //Among other things, this is the index table
        private BaseStorage.TableIndexContext storage;

        /// <summary>
        /// Default constructor 
        /// </summary>
        /// <param name="database"></param>
        public IndexManager(NinjaDbPro database)
        {
            this.storage = new BaseStorage.TableIndexContext();
            storage.Indices = new List<TableIndex>();

            // The database is passed through object and cast back with as; the result is null only
            // when database is null.
            object workAround = database;

            storage.Database = workAround as NinjaDbPro;
        }

        /// <summary>
        /// Find an index of a table by its name
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="indexName"></param>
        /// <returns></returns>
        public async Task<IIndex> FindIndex(int tableId, string indexName)
        {
            TableIndex myIndex = await LookupTableIndexAsync(tableId).ConfigureAwait(false);

            var allIndices = from item in myIndex.Indices
                             where item.IndexName == indexName
                             select item;

            // Returns null when no index on the table has that name, unlike GetIndexByNameAsync,
            // which throws.
            return allIndices.FirstOrDefault();
        }

        /// <summary>
        /// Get the names of all indices of a table
        /// </summary>
        /// <param name="tableId"></param>
        /// <returns></returns>
        public async Task<IEnumerable<string>> GetIndexNames(int tableId)
        {
            var myIndex = await LookupTableIndexAsync(tableId).ConfigureAwait(false);

            // A table with no stored index yields an empty sequence rather than an error.
            return from item in myIndex.Indices
                   select item.IndexName;
        }

        /// <summary>
        /// Get all of the PKs from an index
        /// </summary>
        /// <param name="indexName"></param>
        /// <returns></returns>
        public async Task<List<long>> GetPrimaryKeys<T>(string indexName) where T : class, new()
        {
            var index = await this.GetIndexByNameAsync<T>(indexName).ConfigureAwait(false);

            return index.GetAllPrimaryKeys();
        }

        /// <summary>
        /// Get all of the PKs from an index in descending order
        /// </summary>
        /// <param name="indexName"></param>
        /// <returns></returns>
        public async Task<List<long>> GetPrimaryKeysDescending<T>(string indexName) where T : class, new()
        {
            //Go find the index documents
            var record = await this.GetIndexByNameAsync<T>(indexName).ConfigureAwait(false);

            return record.GetAllPrimaryKeysDescending();
        }

        /// <summary>
        /// Create a Ninja Index for a single property
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="indexName"></param>
        /// <param name="propertyName"></param>
        /// <param name="indexStyle"></param>
        /// <returns></returns>
        public Task CreateSingleIndex<T, TV>(string indexName, string propertyName, IndexStyle indexStyle)
            where T : class, new()
        {
            SingleIndex<T, TV> myIndex = new SingleIndex<T, TV>();
            myIndex.IndexName = indexName;
            myIndex.PropertyName = propertyName;
            myIndex.Style = indexStyle;

            return this.AddSingleIndex<T, TV>(myIndex);
        }

        /// <summary>
        /// Add a single property index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Task AddSingleIndex<T, TV>(BaseSingleIndex<T, TV> index) where T : class, new()
        {
            return this.AddIndexAsync<T>(index);
        }

        /// <summary>
        /// Create a Ninja Index for multiple properties (composite index)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="indexName"></param>
        /// <param name="indexProperties"></param>
        /// <param name="indexStyle"></param>
        /// <returns></returns>
        public Task CreateCompositeIndex<T>(string indexName, List<string> indexProperties, IndexStyle indexStyle)
            where T : class, new()
        {
            CompositeIndex<T> myIndex = new CompositeIndex<T>();
            myIndex.IndexName = indexName;
            myIndex.Properties = indexProperties;
            myIndex.Style = indexStyle;

            return AddCompositeIndex<T>(myIndex);
        }

        /// <summary>
        /// Add a composite index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Task AddCompositeIndex<T>(BaseCompositeIndex<T> index) where T : class, new()
        {
            return this.AddIndexAsync<T>(index);
        }

        /// <summary>
        /// Clear the lazy loaded values of an index
        /// </summary>
        /// <param name="indexName"></param>
        /// <returns></returns>
        public async Task ClearIndexLazyValues<T>(string indexName) where T : class, new()
        {
            var index = await GetIndexByNameAsync<T>(indexName).ConfigureAwait(false);
            index.ClearLazyLoadedValues();
        }

        /// <summary>
        /// Drop all indices of a type
        /// </summary>
        /// <returns></returns>
        public async Task DropTableIndexes(Type type)
        {
            int tableId = storage.Database.GetTypeIndex(type);
            await storage.Database.DeleteByPrimaryKeyAsync<TableIndex>(tableId).ConfigureAwait(false);
            // Only this table's entry leaves the cache, so the deleted table index is not served
            // from memory later and unsaved changes of other tables are kept.
            storage.Indices.RemoveAll(x => x.Id == tableId);
        }

        /// <summary>
        /// Repopulate an index from all stored objects of the type
        /// </summary>
        /// <param name="indexName"></param>
        /// <returns></returns>
        public async Task RebuildIndex<T>(string indexName) where T : class, new()
        {
            var index = await GetIndexByNameAsync<T>(indexName).ConfigureAwait(false);
            Type type = typeof(T);
            int tableId = storage.Database.GetTypeIndex(type);
            TableIndex myIndex = await LookupTableIndexAsync(tableId).ConfigureAwait(false);
            PropertyInfo keyProperty = MetadataCache.GetPrimaryKeyProperty(type);
            List<T> records = await storage.Database.LoadAllListAsync<T>().ConfigureAwait(false);

            // The index is emptied before the stored records are replayed, so primary keys from
            // deleted records do not remain.
            index.Clear();

            ISingleIndex singleIndex = index as ISingleIndex;
            ICompositeIndex compositeIndex = index as ICompositeIndex;

            foreach (T record in records)
            {
                // The primary key property value is converted to long; the conversion throws if
                // the value cannot be converted.
                long primaryKey = Convert.ToInt64(keyProperty.GetValue(record, null));

                if (singleIndex != null)
                {
                    Insert(singleIndex, type, record, primaryKey);
                }
                else if (compositeIndex != null)
                {
                    Insert(compositeIndex, type, record, primaryKey);
                }
            }

            // The table is marked dirty so that SaveIfDirty will write the rebuilt index.
            myIndex.IsDirty = true;
            await SaveIfDirty(tableId).ConfigureAwait(false);
        }

        /// <summary>
        /// Delete an existing Ninja Index
        /// </summary>
        /// <param name="type"></param>
        /// <param name="indexName"></param>
        /// <returns></returns>
        public async Task DropIndex(Type type, string indexName)
        {
            int tableId = storage.Database.GetTypeIndex(type);
            var myIndex = await LookupTableIndexAsync(tableId).ConfigureAwait(false);
            // Dropping a name that does not exist does nothing and does not throw.
            var record = myIndex.Indices.FirstOrDefault(x => x.IndexName == indexName);

            if (record == null)
            {
                return;
            }

            //Remove the index from the list
            myIndex.Indices.Remove(record);
            // Clearing the flag before the save means the stored copy is written as not dirty; the
            // record is rewritten or deleted right below either way.
            myIndex.IsDirty = false; //Force the next statement to write to storage

            // When the last index is dropped, the whole table index record is deleted so an empty
            // table index is not kept in storage.
            if (myIndex.Indices.Any())
            {
                await storage.Database.SaveRecordAsync<TableIndex>(myIndex).ConfigureAwait(false);
            }
            else
            {
                await storage.Database.DeleteRecordAsync<TableIndex>(myIndex).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Query all records of a single index
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="indexName"></param>
        /// <returns></returns>
        public async Task<List<SingleIndexRecord<T, TV>>> QuerySingleIndex<T, TV>(string indexName)
            where T : class, new()
        {
            //Get the index
            var query = await GetIndexByNameAsync<T>(indexName).ConfigureAwait(false);
            // The cast fails when the named index is a composite index or has a different value
            // type TV, and that case is reported as an exception.
            var index = query as BaseSingleIndex<T, TV>;

            if (index == null)
            {
                var message = string.Format("Index {0} could not be created", indexName);

                throw new NinjaDbProException(message);
            }

            return index.Query();
        }

        /// <summary>
        /// Query all records of a composite index
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public async Task<List<CompositeIndexRecord<T>>> QueryCompositeIndex<T>(string indexName)
            where T : class, new()
        {
            //Get the index
            var query = await GetIndexByNameAsync<T>(indexName).ConfigureAwait(false);
            // The cast fails when the named index is not a composite index over T.
            var index = query as BaseCompositeIndex<T>;

            if (index == null)
            {
                var message = string.Format("Index could not be created", new object[0]);

                throw new NinjaDbProException(message);
            }

            return index.Query();
        }

        /// <summary>
        /// Query the records of a single index that match a key
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="indexName"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public async Task<List<SingleIndexRecord<T, TV>>> QuerySingleIndexExactMatch<T, TV>(string indexName, TV key)
            where T : class, new()
        {
            //Get the index
            var query = await GetIndexByNameAsync<T>(indexName).ConfigureAwait(false);
            var index = query as BaseSingleIndex<T, TV>;

            if (index == null)
            {
                var message = string.Format("Index {0} could not be created", indexName);

                throw new NinjaDbProException(message);
            }

            return index.GetIndexRecordExactMatch(key);
        }

        /// <summary>
        /// Query the records of a composite index that match the keys
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="indexName"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public async Task<List<CompositeIndexRecord<T>>> QueryCompositeIndexExactMatch<T>(string indexName, List<object> keys)
            where T : class, new()
        {
            //Get the index
            var query = await GetIndexByNameAsync<T>(indexName).ConfigureAwait(false);
            var index = query as BaseCompositeIndex<T>;

            if (index == null)
            {
                var message = string.Format("Index {0} could not be created", indexName);

                throw new NinjaDbProException(message);
            }

            return index.GetIndexRecordExactMatch(keys);
        }

        /// <summary>
        /// Insert the item into ALL indexes for the type
        /// </summary>
        /// <param name="type"></param>
        /// <param name="item"></param>
        /// <param name="primaryKey"></param>
        /// <returns></returns>
        public async Task InsertIndexRecords(Type type, object item, long primaryKey)
        {
            int tableId = storage.Database.GetTypeIndex(type);
            TableIndex myIndex = await LookupTableIndexAsync(tableId).ConfigureAwait(false);

            //Go through each index for the type
            foreach (var index in myIndex.Indices)
            {
                ISingleIndex singleIndex = index as ISingleIndex;

                //Get all indices that match the type, start with index by property
                if (singleIndex != null)
                {
                    Insert(singleIndex, type, item, primaryKey);
                    continue;
                }

                //Check composite
                ICompositeIndex compositeIndex = index as ICompositeIndex;

                if (compositeIndex != null)
                {
                    Insert(compositeIndex, type, item, primaryKey);
                    continue;
                }
            }
        }

        /// <summary>
        /// Update ALL indexes for the type
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="type"></param>
        /// <param name="item"></param>
        /// <param name="primaryKey"></param>
        /// <returns></returns>
        public async Task UpdateIndexRecords(int tableId, Type type, object item, long primaryKey)
        {
            TableIndex myIndex = await LookupTableIndexAsync(tableId).ConfigureAwait(false);

            //Go through each index for the type
            foreach (var index in myIndex.Indices)
            {
                ISingleIndex singleIndex = index as ISingleIndex;

                //Get all indices that match the type, start with index by property
                if (singleIndex != null)
                {
                    Update(singleIndex, type, item, primaryKey);
                    continue;
                }

                //Check composite
                ICompositeIndex compositeIndex = index as ICompositeIndex;

                if (compositeIndex != null)
                {
                    Update(compositeIndex, type, item, primaryKey);
                    continue;
                }
            }
        }

        /// <summary>
        /// Delete the key from ALL indexes of the table
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="primaryKey"></param>
        /// <returns></returns>
        public async Task DeleteIndexRecords(int tableId, long primaryKey)
        {
            var myIndex = await LookupTableIndexAsync(tableId).ConfigureAwait(false);

            foreach (var item in myIndex.Indices)
            {
                // Delete is called on every index of the table, whatever its kind.
                item.Delete(primaryKey);
            }
        }

        /// <summary>
        /// Save the table index if it is dirty
        /// </summary>
        /// <returns></returns>
        public async Task SaveIfDirty(int tableId)
        {
            TableIndex index = await LookupTableIndexAsync(tableId).ConfigureAwait(false);

            if (index.IsDirty)
            {
                // The flag is reset before the save so the written copy is stored as clean; if the
                // save throws, the cached table index stays marked clean with unsaved changes.
                index.IsDirty = false;  //Force the next statement to write
                await storage.Database.SaveRecordAsync<TableIndex>(index).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Save all dirty table indexes
        /// </summary>
        /// <returns></returns>
        public async Task SaveAllDirtyTables()
        {
            // The cached list is copied first so the loop walks a snapshot while each record is
            // saved.
            foreach (var item in storage.Indices.ToList())
            {
                if (item.IsDirty)
                {
                    // The flag is reset before writing, the same way SaveIfDirty does it.
                    item.IsDirty = false;
                    await storage.Database.SaveRecordAsync<TableIndex>(item).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Free all resources
        /// </summary>
        public void ClearTableCache()
        {
            // Dropping the cache makes the next lookup reload from storage, and any unsaved dirty
            // changes in the cached entries are lost.
            storage.Indices.Clear();
        }

        /// <summary>
        /// Add an index to the table of its type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="index"></param>
        /// <returns></returns>
        private async Task AddIndexAsync<T>(IIndex index)
            where T : class, new()
        {
            Type type = typeof(T);
            int tableId = storage.Database.GetTypeIndex(type);
            TableIndex myIndex = await LookupTableIndexAsync(tableId).ConfigureAwait(false);

            // The name is checked after the table index has already been loaded and cached, and
            // before any duplicate check.
            if (string.IsNullOrEmpty(index.IndexName)) throw new NinjaDbProException("IndexName");

            // Index names must be unique within a table; a name matches only with the same case.
            if (myIndex.Indices.Any(x => x.IndexName == index.IndexName))
            {
                var message = string.Format("Index {0} already exists for type {1}", index.IndexName, type.Name);

                throw new NinjaDbProException(message);
            }

            string[] propertyNames;

            if (index is ISingleIndex)
            {
                propertyNames = new string[] { ((ISingleIndex)index).PropertyName };
            }
            else if (index is ICompositeIndex)
            {
                propertyNames = ((ICompositeIndex)index).Properties.ToArray();
            }
            else
            {
                // An index that is neither single nor composite is silently not added.
                return;
            }

            //Ensure the indexed properties exist
            ValidateProperties(index, type, propertyNames);

            // ClassName holds the short type name without its namespace.
            index.ClassName = type.Name;
            index.DatabaseReference = storage.Database;

            //Create the index, but don't populate it, yet
            myIndex.Indices.Add(index);
            // The flag is cleared before the save so the record is persisted as not dirty; the new
            // index is stored empty and is filled only by RebuildIndex or later inserts.
            myIndex.IsDirty = false; //Force the next statement to write to storage
            // The database is marked as modified only around the save of a table's first index,
            // then reset once that save returns.
            bool isOnlyIndex = myIndex.Indices.Count() == 1;

            if (isOnlyIndex)
            {
                storage.Database.SetIsModified(true);
            }

            await storage.Database.SaveRecordAsync<TableIndex>(myIndex).ConfigureAwait(false);

            if (isOnlyIndex) storage.Database.SetIsModified(false);
        }

        /// <summary>
        /// Find table index, loading it from storage when it is not cached
        /// </summary>
        /// <param name="tableId"></param>
        /// <returns></returns>
        private async Task<TableIndex> LookupTableIndexAsync(int tableId)
        {
            // The cached table index is the single in-memory instance for a table; every change by
            // insert, update or delete goes to this object and reaches storage only through
            // SaveIfDirty or SaveAllDirtyTables.
            TableIndex index = storage.Indices.FirstOrDefault(x => x.Id == tableId);

            if (index != null)
            {
                return index;
            }

            index = await storage.Database.LoadRecordAsync<TableIndex>(tableId).ConfigureAwait(false);

            // A table with no stored index record gets an empty one with the table id; it is
            // cached but not saved until an index is added.
            if (index == null)
            {
                index = new TableIndex();
                index.Id = tableId;
            }

            //TableIndex doesn't store the database reference
            foreach (var dbIndex in index.Indices)
            {
                dbIndex.DatabaseReference = storage.Database;
            }

            // The entry is added only after the load completes, so two lookups running at once for
            // an uncached table can each add their own copy.
            storage.Indices.Add(index);
            return index;
        }

        /// <summary>
        /// Ensure every indexed property exists for the type
        /// </summary>
        /// <param name="index"></param>
        /// <param name="type"></param>
        /// <param name="propertyNames"></param>
        private void ValidateProperties(IIndex index, Type type, params string[] propertyNames)
        {
            foreach (string propertyName in propertyNames)
            {
                // A null or empty property name is rejected; for composite indexes, every entry in
                // Properties is checked.
                if (string.IsNullOrEmpty(propertyName))
                {
                    var message = string.Format("Property name was not supplied for type {0} for index {1}",
                        type.Name, index.IndexName);

                    throw new NinjaDbProException(message);
                }

                var propertyInfo = MetadataCache.GetPropertyByName(type, propertyName);

                if (propertyInfo == null)
                {
                    var msg = string.Format("Property {0} does not exist for type {1} for index {2}",
                        propertyName, type.Name, index.IndexName);

                    throw new NinjaDbProException(msg);
                }
            }
        }

        /// <summary>
        /// Get an index of the type by name
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="indexName"></param>
        /// <returns></returns>
        internal async Task<IIndex> GetIndexByNameAsync<T>(string indexName) where T : class, new()
        {
            Type type = typeof(T);
            int tableId = storage.Database.GetTypeIndex(type);
            TableIndex myIndex = await LookupTableIndexAsync(tableId).ConfigureAwait(false);
            IIndex record = myIndex.Indices.FirstOrDefault(x => x.IndexName == indexName);

            if (record == null)
            {
                // The format arguments are reversed, so {1} is the index name and {0} is the type
                // name.
                string msg = string.Format("Index name {1} does not exist for type {0}", type.Name, indexName);
                throw new NinjaDbProException(msg);
            }

            return record;
        }

        /// <summary>
        /// Inserts the property value for the item
        /// </summary>
        /// <param name="index"></param>
        /// <param name="type"></param>
        /// <param name="item"></param>
        /// <param name="primaryKey"></param>
        private static void Insert(ISingleIndex index, Type type, object item, long primaryKey)
        {
            //Get value for the property name
            var value = MetadataCache.GetPropertyValue(type, item, index.PropertyName);
            index.Insert(primaryKey, value);
        }

        /// <summary>
        /// Updates the property value for the item
        /// </summary>
        /// <param name="index"></param>
        /// <param name="type"></param>
        /// <param name="item"></param>
        /// <param name="primaryKey"></param>
        private static void Update(ISingleIndex index, Type type, object item, long primaryKey)
        {
            //Get value for the property name
            var value = MetadataCache.GetPropertyValue(type, item, index.PropertyName);
            index.Update(primaryKey, value);
        }

        /// <summary>
        /// Inserts the property values for the item
        /// </summary>
        /// <param name="index"></param>
        /// <param name="type"></param>
        /// <param name="item"></param>
        /// <param name="primaryKey"></param>
        private static void Insert(ICompositeIndex index, Type type, object item, long primaryKey)
        {
            var values = ExtractCompositeKey(index, type, item);
            index.Insert(primaryKey, values);
        }

        /// <summary>
        /// Updates the property values for the item
        /// </summary>
        /// <param name="index"></param>
        /// <param name="type"></param>
        /// <param name="item"></param>
        /// <param name="primaryKey"></param>
        private static void Update(ICompositeIndex index, Type type, object item, long primaryKey)
        {
            var values = ExtractCompositeKey(index, type, item);
            index.Update(primaryKey, values);
        }

        /// <summary>
        /// Find all index values for an item
        /// </summary>
        /// <param name="index"></param>
        /// <param name="type"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static List<object> ExtractCompositeKey(ICompositeIndex index, Type type, object item)
        {
            // Values follow the order of index.Properties, so for Properties ["A","B"] the key is
            // [value of A, value of B].
            var results = from propertyName in index.Properties
                          select FindValueForProperty(type, item, propertyName);

            return results.ToList();
        }

        /// <summary>
        /// Find the value for a particular property name
        /// </summary>
        /// <param name="type"></param>
        /// <param name="item"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private static object FindValueForProperty(Type type, object item, string propertyName)
        {
            PropertyInfo property = MetadataCache.GetPropertyByName(type, propertyName);

            // A property that no longer exists adds null to the key instead of throwing.
            if (property == null) return null;

            return property.GetValue(item, null);
        }
    }
}
