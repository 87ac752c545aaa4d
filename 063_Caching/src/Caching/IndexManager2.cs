using System;
using System.Collections.Generic;
using KellermanSoftware.NinjaDatabasePro;
using KellermanSoftware.NinjaDatabasePro.Constraint;
using System.Reflection;
using System.Linq;
namespace Caching
{
    internal sealed class IndexManager2
    {
        private List<TableIndex> tableIndexes;
        private RowRecord.DatabaseHolder holder;
        /// <summary>
        /// Main storage class for indexes
        /// </summary>
        /// <param name="db">The NinjaDbPro instance that houses the IndexDb</param>
        public IndexManager2(NinjaDbPro db)
        {
            holder = new RowRecord.DatabaseHolder();
            this.tableIndexes = new List<TableIndex>();
            holder.Database = db;
        }
        /// <summary>
        /// Purges all the lazy loaded indexes in all tables
        /// </summary>
        public void ClearAllLazyValues()
        {
            // Only tables already in the cache are affected. Nothing is loaded from the database.
            foreach (var tableIndex in this.tableIndexes)
            {
                foreach (var index in (tableIndex as TableIndex).Indexes)
                {
                    ((IIndex)index).ClearLazyLoadedValues();
                }
            }
        }
        /// <summary>
        /// Purges all the lazy loaded values for the given index name
        /// </summary>
        /// <typeparam name="T">The class to clear the cache for</typeparam>
        /// <param name="indexName">The index name to clear</param>
        public void ClearLazyValues<T>(string indexName) where T : class, new()
        {
            // Throws if the type has no index with this name.
            var index = this.GetIndex<T>(indexName);
            ((IIndex)index).ClearLazyLoadedValues();
        }
        /// <summary>
        /// Deletes all indexes on a given type
        /// </summary>
        /// <param name="type">The type to delete all the indexes on</param>
        public void RemoveTableIndex(System.Type type)
        {
            var tableId = holder.Database.GetTableId(type);
            holder.Database.Delete<TableIndex>(tableId);
            // The cached TableIndex for this type would otherwise still list the deleted indexes.
            // Dropping only this type's cached entry makes the next lookup read the stored state.
            this.tableIndexes.RemoveAll(t => t.Id == tableId);
        }
        /// <summary>
        /// Returns every primary key in descending order
        /// </summary>
        public List<long> GetDescendingPrimaryKeys<T>(string indexName) where T : class, new()
        {
            var index = this.GetIndex<T>(indexName);
            return (index as IIndex).GetAllPrimaryKeysDescending();
        }
        /// <summary>
        /// All index lookups go through here. An unknown name throws NinjaDbProException, so
        /// callers never get null back.
        /// </summary>
        private IIndex GetIndex<T>(string indexName) where T : class, new()
        {
            var type = typeof(T);
            // The message is built before the lookup, so it is ready for the exception when no
            // index matches.
            var message = string.Format(IgnoreColumnAttribute.DecodeTypeName(typeof(ConstraintValidator), 722060147, 7), type.Name, indexName);
            var tableId = holder.Database.GetTableId(type);
            var tableIndex = GetTableIndex(tableId);
            var index = (tableIndex as TableIndex).Indexes.FirstOrDefault(i => i.IndexName == indexName);
            if (!(index is IIndex))
            {
                throw new NinjaDbProException(message);
            }
            return index as IIndex;
        }
        /// <summary>
        /// Returns every primary key. This is not guaranteed in any order.
        /// </summary>
        public List<long> GetPrimaryKeys<T>(string indexName) where T : class, new()
        {
            var index = this.GetIndex<T>(indexName);
            return (index as IIndex).GetAllPrimaryKeys();
        }
        /// <summary>
        /// Returns every value in a single index in the correct order
        /// </summary>
        /// <typeparam name="T">The type to query the single index for</typeparam>
        /// <typeparam name="TProperty">The type of the property to query</typeparam>
        public List<SingleIndexRecord<T, TProperty>> QuerySingleIndex<T, TProperty>(string indexName) where T : class, new()
        {
            var index = this.GetIndex<T>(indexName);
            // The index must be a single index with the same property type. For example, an index
            // on an int property asked for with TProperty string fails here and throws.
            var singleIndex = (index as IIndex) as BaseSingleIndex<T, TProperty>;
            if (singleIndex == null)
            {
                throw new NinjaDbProException(IgnoreColumnAttribute.DecodeName(1086178048, 7, typeof(RowRecord), 6) + indexName + CacheStore.ResolveString(13, 6, typeof(NinjaDbPro.CompactVisitorContext), 587874446));
            }
            return singleIndex.Query();
        }
        /// <summary>
        /// Every value in a composite index in the correct order
        /// </summary>
        /// <typeparam name="T">The type to query</typeparam>
        public List<CompositeIndexRecord<T>> QueryCompositeIndex<T>(string indexName) where T : class, new()
        {
            var index = this.GetIndex<T>(indexName);
            // A single index with this name also fails here and throws.
            var compositeIndex = (index as IIndex) as BaseCompositeIndex<T>;
            if (!(compositeIndex is BaseCompositeIndex<T>))
            {
                throw new NinjaDbProException(IgnoreColumnAttribute.DecodeName(1086178053, 2, typeof(NinjaDbPro.ႨႥ), 5) + indexName + IndexManager.DecodeString(1689368211, 1, null));
            }
            return (compositeIndex as BaseCompositeIndex<T>).Query();
        }
        /// <summary>
        /// Returns every value in the single index that exactly matches the given value
        /// </summary>
        /// <typeparam name="T">The type to query the single index for</typeparam>
        /// <typeparam name="TProperty">The type of the property to query</typeparam>
        public List<SingleIndexRecord<T, TProperty>> GetSingleIndexMatch<T, TProperty>(string indexName, TProperty value) where T : class, new()
        {
            var index = this.GetIndex<T>(indexName);
            // The value type must match the index's property type, or the call throws instead of
            // returning no matches.
            var singleIndex = (index as IIndex) as BaseSingleIndex<T, TProperty>;
            if (singleIndex == null)
            {
                throw new NinjaDbProException(IgnoreColumnAttribute.DecodeName(1086178049, 6, typeof(BaseStorageLogic), 13) + indexName + RequiredAttribute.UnscrambleText(0, 939262648, indexName));
            }
            return singleIndex.GetIndexRecordExactMatch(value);
        }
        /// <summary>
        /// Returns every value in the composite index that exactly matches the given values
        /// </summary>
        /// <typeparam name="T">The type to query the composite index for</typeparam>
        /// <param name="values">The set of values to match an index record on</param>
        public List<CompositeIndexRecord<T>> GetCompositeIndexMatch<T>(string indexName, List<object> values) where T : class, new()
        {
            var index = this.GetIndex<T>(indexName);
            // The values are matched against the index's properties in the order given in
            // Properties.
            var compositeIndex = (index as IIndex) as BaseCompositeIndex<T>;
            if (!(compositeIndex is BaseCompositeIndex<T>))
            {
                throw new NinjaDbProException(IgnoreColumnAttribute.DecodeName(1086178050, 5, typeof(CompositeIndexMatcher<>), 0) + indexName + IgnoreColumnAttribute.DecodeName(1086178202, 5, typeof(NinjaDbPro.PropertyLinkState), 11));
            }
            return (compositeIndex as BaseCompositeIndex<T>).GetIndexRecordExactMatch(values);
        }
        public void RemoveIndex(System.Type type, string indexName)
        {
            var tableId = holder.Database.GetTableId(type);
            var tableIndex = GetTableIndex(tableId);
            var index = (tableIndex as TableIndex).Indexes.FirstOrDefault(i => i.IndexName == indexName);
            // An unknown index name is ignored, and nothing is saved.
            if (index is IIndex)
            {
                (tableIndex as TableIndex).Indexes.Remove(index as IIndex);
                (tableIndex as TableIndex).IsDirty = false;
                // When the last index of a type is removed, its TableIndex is deleted instead of
                // saved, so no empty table record is stored.
                if ((tableIndex as TableIndex).Indexes.Count == 0)
                {
                    holder.Database.Delete(tableIndex as TableIndex);
                    return;
                }
                holder.Database.Save(tableIndex as TableIndex);
            }
        }
        /// <summary>
        /// Clears and recreates the named index for a type
        /// </summary>
        /// <typeparam name="T">Type to rebuild the index for</typeparam>
        public void RebuildIndex<T>(string indexName) where T : class, new()
        {
            var index = this.GetIndex<T>(indexName);
            var type = typeof(T);
            var tableId = holder.Database.GetTableId(type);
            var tableIndex = GetTableIndex(tableId);
            var primaryKey = NinjaDbPro.GetPrimaryKey(type);
            // All rows are loaded before the index is cleared, so the index is empty only during
            // the rebuild.
            var items = holder.Database.LoadAll<T>();
            (index as IIndex).Clear();
            var singleIndex = (index as IIndex) as ISingleIndex;
            var compositeIndex = (index as IIndex) as ICompositeIndex;
            // Each stored object is indexed under its primary key, converted to long. A key that
            // cannot be converted makes Convert.ToInt64 throw partway through.
            foreach (var item in items as List<T>)
            {
                var id = Convert.ToInt64((primaryKey as PropertyInfo).GetValue(item, null));
                // An index that is neither single nor composite is cleared but not refilled.
                if (singleIndex is ISingleIndex)
                {
                    InsertSingleIndex(singleIndex as ISingleIndex, type as System.Type, item, id);
                }
                else
                    if (compositeIndex is ICompositeIndex)
                    {
                        InsertCompositeIndex(compositeIndex as ICompositeIndex, type as System.Type, item, id);
                    }
            }
            (tableIndex as TableIndex).IsDirty = true;
            SaveIfDirty(tableId);
        }
        /// <summary>
        /// Clears and recreates all the indexes for a type
        /// </summary>
        /// <typeparam name="T">Type to rebuild indexes for</typeparam>
        public void RebuildAllIndexes<T>() where T : class, new()
        {
            var type = typeof(T);
            var tableId = holder.Database.GetTableId(type);
            var tableIndex = GetTableIndex(tableId);
            var primaryKey = NinjaDbPro.GetPrimaryKey(type as System.Type);
            var items = holder.Database.LoadAll<T>();
            // Every index is cleared first, so objects indexed before are not entered twice.
            foreach (var index in (tableIndex as TableIndex).Indexes)
            {
                (index as IIndex).Clear();
            }
            foreach (var item in items as List<T>)
            {
                var id = Convert.ToInt64((primaryKey as PropertyInfo).GetValue(item, null));
                // Each object is read once and entered into every index in one pass.
                foreach (var index in (tableIndex as TableIndex).Indexes)
                {
                    var singleIndex = (index as IIndex) as ISingleIndex;
                    var compositeIndex = (index as IIndex) as ICompositeIndex;
                    if (singleIndex is ISingleIndex)
                    {
                        InsertSingleIndex(singleIndex as ISingleIndex, type as System.Type, item, id);
                    }
                    else
                        if (compositeIndex is ICompositeIndex)
                        {
                            InsertCompositeIndex(compositeIndex as ICompositeIndex, type as System.Type, item, id);
                        }
                }
            }
            (tableIndex as TableIndex).IsDirty = true;
            SaveIfDirty(tableId);
        }
        /// <summary>
        /// Adds a single index to a table. This will rebuild the entire index.
        /// </summary>
        /// <typeparam name="T">The class to add the index to</typeparam>
        /// <param name="index">The single index </param>
        public void AddSingleIndex<T, TProperty>(BaseSingleIndex<T, TProperty> index) where T : class, new()
        {
            var type = typeof(T);
            var tableId = holder.Database.GetTableId(type as System.Type);
            var tableIndex = GetTableIndex(tableId);
            if (string.IsNullOrEmpty(index.IndexName))
            {
                throw new NinjaDbProException(IgnoreColumnAttribute.DecodeTypeName(typeof(SingleIndex<,>.IndexValueMatcher), 722060087, 5));
            }
            // Index names are unique within a type. A second index with the same name is rejected
            // before anything changes.
            if ((tableIndex as TableIndex).Indexes.Any(i => i.IndexName == index.IndexName))
            {
                throw new NinjaDbProException(string.Format(IsolatedStorageDatabase.Ⴗ('Ô', 0, 1848716531, null), index.IndexName, type.Name));
            }
            // Checks the property before the index is attached or saved, so a bad property name
            // leaves the table unchanged.
            ValidateIndexProperties(index, type as System.Type, new[] { index.PropertyName });
            index.ClassName = type.Name;
            index.DatabaseReference = holder.Database;
            (tableIndex as TableIndex).Indexes.Add(index);
            (tableIndex as TableIndex).IsDirty = false;
            // The save of a table's first index is wrapped in ႷႣ(true) and ႷႣ(false). Later
            // additions are saved without it.
            if ((tableIndex as TableIndex).Indexes.Count == 1)
            {
                holder.Database.ႷႣ(true);
                holder.Database.Save(tableIndex as TableIndex);
                holder.Database.ႷႣ(false);
                return;
            }
            holder.Database.Save(tableIndex as TableIndex);
        }
        /// <summary>
        /// Adds a new single index. This will rebuild the entire index.
        /// </summary>
        /// <typeparam name="T">The class the single index is on</typeparam>
        /// <param name="propertyName">The property the single index is on</param>
        /// <param name="style">The style of the single index</param>
        public void CreateSingleIndex<T, TProperty>(string indexName, string propertyName, IndexStyle style) where T : class, new()
        {
            // Builds the index and passes it to AddSingleIndex, which checks the name and property
            // and saves it.
            var index = new SingleIndex<T, TProperty>();
            (index as SingleIndex<T, TProperty>).IndexName = indexName;
            (index as SingleIndex<T, TProperty>).PropertyName = propertyName;
            (index as SingleIndex<T, TProperty>).Style = style;
            AddSingleIndex<T, TProperty>(index as SingleIndex<T, TProperty>);
        }
        /// <summary>
        /// Adds a composite index. This will rebuild the entire index.
        /// </summary>
        /// <typeparam name="T">The class the composite index is on</typeparam>
        public void AddCompositeIndex<T>(BaseCompositeIndex<T> index) where T : class, new()
        {
            var type = typeof(T);
            var tableId = holder.Database.GetTableId(type as System.Type);
            var tableIndex = GetTableIndex(tableId);
            if (string.IsNullOrEmpty(index.IndexName))
            {
                throw new NinjaDbProException(IgnoreColumnAttribute.DecodeTypeName(typeof(ValueCache.OwnerFilter), 722060080, 2));
            }
            if ((tableIndex as TableIndex).Indexes.Any(i => i.IndexName == index.IndexName))
            {
                throw new NinjaDbProException(string.Format(IsolatedStorageDatabase.Ⴗ('±', 4, 1848716535, null), index.IndexName, type.Name));
            }
            // Every listed property must be named and must exist on the type. One bad entry
            // rejects the whole index.
            ValidateIndexProperties(index, type as System.Type, index.Properties);
            index.ClassName = type.Name;
            index.DatabaseReference = holder.Database;
            (tableIndex as TableIndex).Indexes.Add(index);
            (tableIndex as TableIndex).IsDirty = false;
            // Same rule as AddSingleIndex: the save of the first index for a table is wrapped in
            // ႷႣ(true) and ႷႣ(false).
            if ((tableIndex as TableIndex).Indexes.Count == 1)
            {
                holder.Database.ႷႣ(true);
                holder.Database.Save(tableIndex as TableIndex);
                holder.Database.ႷႣ(false);
                return;
            }
            holder.Database.Save(tableIndex as TableIndex);
        }
        /// <summary>
        /// Adds a new composite index. This will rebuild the entire index.
        /// </summary>
        /// <typeparam name="T">The class the composite index is on</typeparam>
        /// <param name="properties">The properties comprising this composite index. All properties must be single value types.</param>
        /// <param name="style">The style of the composite index</param>
        public void CreateCompositeIndex<T>(string indexName, System.Collections.Generic.List<string> properties, IndexStyle style) where T : class, new()
        {
            // The order of the property names sets the order of values in each composite key.
            var index = new CompositeIndex<T>();
            (index as CompositeIndex<T>).IndexName = indexName;
            (index as CompositeIndex<T>).Properties = properties;
            (index as CompositeIndex<T>).Style = style;
            AddCompositeIndex<T>(index as CompositeIndex<T>);
        }
        /// <summary>
        /// Validates the fields in an index. Fields must be named and must exist on the table
        /// </summary>
        private void ValidateIndexProperties(IIndex index, System.Type type, System.Collections.Generic.IEnumerable<string> propertyNames)
        {
            // An empty list of properties passes without error.
            foreach (var propertyName in propertyNames)
            {
                // A null or empty property name is rejected before lookup and is reported with the
                // type and index names.
                if (string.IsNullOrEmpty(propertyName))
                {
                    throw new NinjaDbProException(string.Format(RequiredAttribute.UnscrambleText(6, 939262929, null), type.Name, index.IndexName));
                }
                var property = GetProperty(type, propertyName);
                if (!(property is PropertyInfo))
                {
                    throw new NinjaDbProException(string.Format(IgnoreColumnAttribute.DecodeTypeName(type, 722060066, 5), propertyName, type.Name, index.IndexName));
                }
            }
        }
        /// <summary>
        /// Unlike GetIndex, this returns null when no index has the name.
        /// </summary>
        public IIndex FindIndexByName(int tableId, string indexName)
        {
            var tableIndex = GetTableIndex(tableId);
            return (tableIndex as TableIndex).Indexes.FirstOrDefault(i => i.IndexName == indexName);
        }
        /// <summary>
        /// Names are listed in the order the indexes were added to the table.
        /// </summary>
        public List<string> GetIndexNames(int tableId)
        {
            var tableIndex = GetTableIndex(tableId);
            return (tableIndex as TableIndex).Indexes.Select(i => i.IndexName).ToList();
        }
        /// <summary>
        /// Cache first: a table's indexes are loaded from the database only on the first request,
        /// and that same TableIndex object is returned afterwards. All edits made through this
        /// manager change the cached object, so saves write what was changed in memory.
        /// </summary>
        private TableIndex GetTableIndex(int tableId)
        {
            var tableIndex = this.tableIndexes.FirstOrDefault(t => t.Id == tableId);
            if (tableIndex != null)
            {
                return tableIndex as TableIndex;
            }
            // A table with no stored indexes gets a new, empty TableIndex with the requested id.
            // It is cached but not saved, so looking up a table never creates a row in the
            // database.
            tableIndex = holder.Database.Load<TableIndex>(tableId);
            if (!(tableIndex is TableIndex))
            {
                tableIndex = new TableIndex();
                (tableIndex as TableIndex).Id = tableId;
            }
            // Each loaded index is given the current database instance so that it can reach its
            // data after being loaded.
            foreach (var index in (tableIndex as TableIndex).Indexes)
            {
                (index as IIndex).DatabaseReference = holder.Database;
            }
            // The entry is added only when it was not found in the cache, so each table id is
            // cached at most once.
            this.tableIndexes.Add(tableIndex as TableIndex);
            return tableIndex as TableIndex;
        }
        /// <summary>
        /// Deletes an index record with the given primary key
        /// </summary>
        /// <param name="tableId">The id of the class in the TypeDictionary</param>
        /// <param name="id">Primary key of the object to delete</param>
        public void DeleteFromIndexes(int tableId, long id)
        {
            var tableIndex = GetTableIndex(tableId);
            foreach (var index in (tableIndex as TableIndex).Indexes)
            {
                (index as IIndex).Delete(id);
            }
        }
        public void SaveIfDirty(int tableId)
        {
            var tableIndex = GetTableIndex(tableId);
            if ((tableIndex as TableIndex).IsDirty)
            {
                (tableIndex as TableIndex).IsDirty = false;
                holder.Database.Save(tableIndex as TableIndex);
            }
        }
        /// <summary>
        /// Matches on the exact, case-sensitive property name from the type's cached properties.
        /// Returns null when there is no match.
        /// </summary>
        private PropertyInfo GetProperty(System.Type type, string propertyName)
        {
            var properties = NinjaDbPro.GetCachedProperties(type);
            return (properties as System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo>).FirstOrDefault(p => (p as MemberInfo).Name == propertyName);
        }
        /// <summary>
        /// Returns the value of a property
        /// </summary>
        /// <param name="type">Type to interogate</param>
        /// <param name="instance">Instance</param>
        /// <param name="propertyName">Property name to retrieve</param>
        private object GetPropertyValue(System.Type type, object instance, string propertyName)
        {
            // GetProperty returns null for an unknown name. Index property names are checked when
            // the index is added.
            var propertyInfo = GetProperty(type, propertyName);
            return propertyInfo.GetValue(instance, null);
        }
        /// <summary>
        /// Adds the object to every index on its type. The table is not marked dirty or saved here.
        /// </summary>
        public void InsertIntoIndexes(System.Type type, object instance, long id)
        {
            var tableId = holder.Database.GetTableId(type);
            var tableIndex = GetTableIndex(tableId);
            foreach (var index in (tableIndex as TableIndex).Indexes)
            {
                // Single indexes are checked first, so an index that is both single and composite
                // is handled as single.
                var singleIndex = (index as IIndex) as ISingleIndex;
                if (singleIndex is ISingleIndex)
                {
                    InsertSingleIndex(singleIndex as ISingleIndex, type, instance, id);
                }
                else
                {
                    var compositeIndex = (index as IIndex) as ICompositeIndex;
                    if (compositeIndex is ICompositeIndex)
                    {
                        InsertCompositeIndex(compositeIndex as ICompositeIndex, type, instance, id);
                    }
                }
            }
        }
        private void InsertSingleIndex(ISingleIndex index, System.Type type, object instance, long id)
        {
            var value = GetPropertyValue(type, instance, index.PropertyName);
            index.Insert(id, value);
        }
        private void InsertCompositeIndex(ICompositeIndex index, System.Type type, object instance, long id)
        {
            var values = BuildCompositeKey(index, type, instance);
            index.Insert(id, values as List<object>);
        }
        /// <summary>
        /// Update the indexes for a given type by passing in the instance, the instance id and
        /// the table id. The table id can be obtained by calling Db.GetTableId(typeof(YourType))
        /// </summary>       
        /// <param name="tableId">Table Id to update in the index database</param>
        /// <param name="type">Type to retrieve properties from</param>
        /// <param name="instance">Instance holding the properties</param>
        /// <param name="id">The Id of the object being updated</param>
        public void UpdateIndexes(int tableId, System.Type type, object instance, long id)
        {
            var tableIndex = GetTableIndex(tableId);
            foreach (var index in (tableIndex as TableIndex).Indexes)
            {
                var singleIndex = (index as IIndex) as ISingleIndex;
                if (singleIndex is ISingleIndex)
                {
                    UpdateSingleIndex(singleIndex as ISingleIndex, type, instance, id);
                }
                else
                {
                    var compositeIndex = (index as IIndex) as ICompositeIndex;
                    if (compositeIndex is ICompositeIndex)
                    {
                        UpdateCompositeIndex(compositeIndex as ICompositeIndex, type, instance, id);
                    }
                }
            }
        }
        private void UpdateSingleIndex(ISingleIndex index, System.Type type, object instance, long id)
        {
            var value = GetPropertyValue(type, instance, index.PropertyName);
            index.Update(id, value);
        }
        private void UpdateCompositeIndex(ICompositeIndex index, System.Type type, object instance, long id)
        {
            var values = BuildCompositeKey(index, type, instance);
            index.Update(id, values as List<object>);
        }
        /// <summary>
        /// Returns all objects for a composite index on an instance
        /// </summary>
        /// <param name="index">The composite index</param>
        /// <param name="type">Type to investigate</param>
        /// <param name="instance">Instance to investigate</param>
        public List<object> BuildCompositeKey(ICompositeIndex index, System.Type type, object instance)
        {
            // Values are kept in the order of index.Properties. For Properties ["Last", "First"]
            // on a person Smith, John, the key is ["Smith", "John"].
            return index.Properties.Select(propertyName => GetPropertyValue(type, instance, propertyName)).ToList();
        }
        /// <summary>
        /// A way to propogate the index file if dirty
        /// </summary>
        public void SaveDirtyTables()
        {
            // Loops over a copy of the list, so changes to the cached list during a save cannot
            // break the loop.
            foreach (var tableIndex in this.tableIndexes.ToList())
            {
                if ((tableIndex as TableIndex).IsDirty)
                {
                    (tableIndex as TableIndex).IsDirty = false;
                    holder.Database.Save(tableIndex as TableIndex);
                }
            }
        }
        /// <summary>
        /// Replacing the list drops every cached TableIndex, including unsaved changes. The next
        /// lookup reloads from the database.
        /// </summary>
        public void ResetTableCache()
        {
            this.tableIndexes = new System.Collections.Generic.List<TableIndex>();
        }
        /// <summary>
        /// Holds a composite index so that its name can be compared with another index.
        /// </summary>
        private sealed class CompositeIndexMatcher<T> where T : class, new()
        {
            public BaseCompositeIndex<T> CompositeIndex;
            public bool MatchesCompositeIndexName(IIndex index)
            {
                return index.IndexName == this.CompositeIndex.IndexName;
            }
        }
        /// <summary>
        /// Pairs a long key with a ChildValue entry.
        /// </summary>
        internal sealed class KeyHolder
        {
            internal ChildValue Entry;
            internal long Key;
        }
    }
}
