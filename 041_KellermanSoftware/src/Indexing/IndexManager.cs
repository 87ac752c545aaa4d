using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using KellermanSoftware.NinjaDatabasePro;
using KellermanSoftware.NinjaDatabasePro.Constraint;

namespace Indexing
{
    /// <summary>
    /// Stores and creates indexes
    /// </summary>
    internal sealed partial class IndexManager
    {
        private List<TableIndex> _tableIndex;

        private NinjaDbPro _dal;

        public IndexManager(NinjaDbPro dal)
        {
            _dal = dal;
            _tableIndex = new List<TableIndex>();
        }

        /// <summary>
        /// Covers only table indexes currently in the cache. Table indexes not yet loaded are left
        /// untouched.
        /// </summary>
        public void ClearAllLazyValues()
        {
            foreach (TableIndex t in _tableIndex)
            {
                foreach (IIndex index in t.Indexes)
                {
                    index.ClearLazyLoadedValues();
                }
            }
        }

        /// <summary>
        /// Specify an index to clear the lazy loaded values (used for better performance)
        /// Note that clearing lazy loaded values is an advanced operation
        /// </summary>
        /// <typeparam name="T">The class type</typeparam>
        /// <param name="indexName">Name of the index</param>
        public void ClearIndexLazyValues<T>(string indexName) where T : class, new()
        {
            var index = GetIndex<T>(indexName);
            index.ClearLazyLoadedValues();
        }

        public void DeleteTableIndexes(Type objectType)
        {
            int typeIndex = _dal.GetTableId(objectType);

            // Pending changes of cached table indexes are written before the cache is dropped.
            SaveDirtyTables();

            // The TableIndex record shares its id with the table id, so deleting by the table id
            // removes every index of that table in one step.
            _dal.Delete<TableIndex>(typeIndex);

            // The whole cache is dropped, not just this table, so every other table index is
            // reloaded from storage on its next use.
            ClearTableCache();
        }

        /// <summary>
        /// Query a single index and get a list of unique primary keys
        /// </summary>
        /// <typeparam name="T">The class type</typeparam>
        /// <param name="indexName">Name of the index</param>
        /// <returns>List of unique primary keys</returns>
        public List<long> GetPrimaryKeysDescending<T>(string indexName) where T : class, new()
        {
            var index = GetIndex<T>(indexName);

            return index.GetAllPrimaryKeysDescending();
        }

        /// <summary>
        /// Looks up the index by exact, case-sensitive name within the table for T. Throws when no
        /// index has that name, so callers never receive null.
        /// </summary>
        private IIndex GetIndex<T>(string indexName) where T : class, new()
        {
            string errorMessage = string.Format(NinjaDbProException.DecodeMessage(820316159, 'Â', 1, 15L), typeof(T).Name,
                indexName);

            int typeIndex = _dal.GetTableId(typeof(T));

            var tableIndex = GetTableIndex(typeIndex);

            var index = tableIndex.Indexes.FirstOrDefault(x => x.IndexName == indexName);

            if (index == null)
            {
                throw new NinjaDbProException(errorMessage);
            }

            return index;
        }

        /// <summary>
        /// Query a single index and get a unique and sorted list of primary keys
        /// </summary>
        /// <typeparam name="T">The class type</typeparam>
        /// <param name="indexName">Name of the index</param>
        /// <returns>List of unique and sorted by index primary keys</returns>
        public List<long> GetPrimaryKeys<T>(string indexName) where T : class, new()
        {
            var index = GetIndex<T>(indexName);
            return index.GetAllPrimaryKeys();
        }

        /// <summary>
        /// Used for range queries on a single index (no wildcards supported)
        /// </summary>
        /// <typeparam name="T">Class type for the query</typeparam>
        /// <typeparam name="TO">Datatype on which to index</typeparam>
        /// <param name="indexName">Index name</param>
        /// <returns>List of object including the key and value</returns>
        public List<SingleIndexRecord<T, TO>> QuerySingleIndex<T, TO>(string indexName) where T : class, new()
        {
            var index = GetIndex<T>(indexName);
            // The cast needs the exact T and TO the index was created with. Asking with a
            // different TO for the same index name throws below.
            var singleIndex = index as BaseSingleIndex<T, TO>;
            if (!(singleIndex is BaseSingleIndex<T, TO>))
            {
                throw new NinjaDbProException(DecodeString(null, 6L, 1332918060, 0) + indexName +
                    NinjaDbProException.DecodeMessage(820316051, '\u0002', 2, 2L));
            }

            return singleIndex.Query();
        }

        /// <summary>
        /// Used for range queries on a single index (no wildcards supported)
        /// </summary>
        /// <typeparam name="T">Class type for the query</typeparam>
        /// <param name="indexName">Index name</param>
        /// <returns>List of object including the key and values</returns>
        public List<CompositeIndexRecord<T>> QueryCompositeIndex<T>(string indexName) where T : class, new()
        {
            var index = GetIndex<T>(indexName);
            var compositeIndex = index as BaseCompositeIndex<T>;

            if (!(compositeIndex is BaseCompositeIndex<T>))
            {
                throw new NinjaDbProException(DecodeString(indexName, 15L, 1332918056, 4) + indexName +
                    DecodeString(null, 11L, 1332917968, 5));
            }

            return compositeIndex.Query();
        }

        /// <summary>
        /// Used for range queries on a single index (no wildcards supported)
        /// </summary>
        /// <typeparam name="T">Class type for the query</typeparam>
        /// <typeparam name="TO">Datatype on which to index</typeparam>
        /// <param name="indexName">Index name</param>
        /// <param name="value">Actual value to look for</param>
        /// <returns>List of object including the key and value</returns>
        public List<SingleIndexRecord<T, TO>> FindSingleIndexRecords<T, TO>(string indexName, TO value)
            where T : class, new()
        {
            var index = GetIndex<T>(indexName);
            var singleIndex = index as BaseSingleIndex<T, TO>;

            if (!(singleIndex is BaseSingleIndex<T, TO>))
            {
                throw new NinjaDbProException(DecodeString(indexName, 1L, 1332918052, 8) + indexName +
                    IgnoreColumnAttribute.DecodeString(0, 1236365294, 'G'));
            }

            return singleIndex.GetIndexRecordExactMatch(value);
        }

        /// <summary>
        /// Used for range queries on a single index (no wildcards supported)
        /// </summary>
        /// <typeparam name="T">Class type for the query</typeparam>
        /// <param name="indexName">Index name</param>
        /// <param name="values">Values must specify all the properties in the same order</param>
        /// <returns>List of object including the key and values</returns>
        public List<CompositeIndexRecord<T>> FindCompositeIndexRecords<T>(string indexName, List<object> values)
            where T : class, new()
        {
            var index = GetIndex<T>(indexName);
            // Composite lookups need the values in the same order as the index properties.
            var compositeIndex = index as BaseCompositeIndex<T>;

            if (compositeIndex == null)
            {
                throw new NinjaDbProException(DecodeString(null, 7L, 1332918058, 6) + indexName +
                    SchemaClass.DecodeString(7, 24, 1759142915));
            }


            return compositeIndex.GetIndexRecordExactMatch(values);
        }

        /// <summary>
        /// Drop an index by index name
        /// </summary>
        /// <param name="objectType">Type of class for the index</param>
        /// <param name="indexName">Name of the index</param>
        public void DeleteIndex(Type objectType, string indexName)
        {
            int typeIndex = _dal.GetTableId(objectType);

            var tableIndex = GetTableIndex(typeIndex);

            var index = tableIndex.Indexes.FirstOrDefault(x => x.IndexName == indexName);

            if (index != null)
            {
                tableIndex.Indexes.Remove(index);
                // IsDirty is reset because the save or delete just below writes this table index
                // at once. Leaving it set would make SaveDirtyTables write it again.
                tableIndex.IsDirty = false;

                // When the last index is removed, the whole table index record is deleted instead
                // of saving an empty list. The cached entry in _tableIndex stays in memory with no
                // indexes.
                if (tableIndex.Indexes.Count == 0)
                {
                    _dal.Delete(tableIndex);
                }
                else
                {
                    _dal.Save(tableIndex);
                }
            }
        }

        /// <summary>
        /// Clears and then rebuilds the specified index
        /// </summary>
        /// <typeparam name="T">The class type</typeparam>
        /// <param name="indexName">Name of the index</param>
        public void RebuildIndex<T>(string indexName) where T : class, new()
        {
            var index = GetIndex<T>(indexName);
            Type objectType = typeof(T);
            int typeIndex = _dal.GetTableId(objectType);

            var info = NinjaDbPro.GetPrimaryKeyProperty(objectType);
            var entities = _dal.LoadAll<T>();

            // The index is cleared only after all records are loaded, so a failing load leaves the
            // old entries in place.
            index.Clear();

            ISingleIndex singleIndex = index as ISingleIndex;
            ICompositeIndex compositeIndex = index as ICompositeIndex;

            foreach (T entity in entities)
            {
                // The primary key is read by reflection and widened to long. A key value that does
                // not fit in Int64, or a null key, makes Convert.ToInt64 throw partway through the
                // rebuild.
                long key = Convert.ToInt64(info.GetValue(entity, null));

                // An index that is neither single nor composite stays empty after the clear.
                if (singleIndex is ISingleIndex)
                {
                    Insert(singleIndex, objectType, entity, key);
                }
                else if (compositeIndex is ICompositeIndex)
                {
                    Insert(compositeIndex, objectType, entity, key);
                }
            }

            //Mark the index to be saved
            GetTableIndex(typeIndex).IsDirty = true;

            //Save
            SaveIfDirty(typeIndex);
        }

        /// <summary>
        /// Rebuild the indexes for a given objectType
        /// This could be slow with a lot of records
        /// Usually only if you work with external tools
        /// </summary>
        /// <typeparam name="T">The class type</typeparam>
        public void RebuildAllIndexes<T>() where T : class, new()
        {
            Type objectType = typeof(T);
            int typeIndex = _dal.GetTableId(objectType);
            var tableIndex = GetTableIndex(typeIndex);
            var info = NinjaDbPro.GetPrimaryKeyProperty(objectType);
            var entities = _dal.LoadAll<T>();

            //Delete all the indexes
            foreach (IIndex index in tableIndex.Indexes)
            {
                index.Clear();
            }

            //Rebuild all the indexes
            foreach (T entity in entities)
            {
                long key = Convert.ToInt64(info.GetValue(entity, null));

                foreach (IIndex iIndex in tableIndex.Indexes)
                {
                    ISingleIndex singleIndex = iIndex as ISingleIndex;
                    ICompositeIndex compositeIndex = iIndex as ICompositeIndex;

                    if (singleIndex is ISingleIndex)
                    {
                        Insert(singleIndex, objectType, entity, key);
                    }
                    else if (compositeIndex is ICompositeIndex)
                    {
                        Insert(compositeIndex, objectType, entity, key);
                    }
                }
            }

            //Mark the index to be saved
            tableIndex.IsDirty = true;

            //Save
            SaveIfDirty(typeIndex);
        }

        /// <summary>
        /// Create a new single index and save it to the database
        /// </summary>
        /// <typeparam name="T">Class that will be used for the index</typeparam>
        /// <typeparam name="TO">Property datatype on which to index</typeparam>
        /// <param name="singleIndex">All index properties</param>
        public void AddSingleIndex<T, TO>(BaseSingleIndex<T, TO> singleIndex) where T : class, new()
        {
            int typeIndex = _dal.GetTableId(typeof(T));

            // Validation runs before the index is added to the cached table index. A rejected
            // index therefore never appears in the cache or in storage.
            if (string.IsNullOrEmpty(singleIndex.IndexName))
            {
                throw new NinjaDbProException(MaxLengthAttribute.DecodeString(null, 4, 2043792059));
            }

            // Index names must be unique within one table, compared case-sensitively. The same
            // name may still be used on another table.
            if (GetTableIndex(typeIndex).Indexes.Any(x => x.IndexName == singleIndex.IndexName))
            {
                throw new NinjaDbProException(string.Format(MaxLengthAttribute.DecodeString(null, 1, 2043792043),
                    singleIndex.IndexName, typeof(T).Name));
            }

            // Only checks that the property exists on T. It does not check that its type matches
            // TO.
            ValidateIndexProperties(singleIndex, typeof(T), new[] { singleIndex.PropertyName });

            // ClassName holds the short type name, without namespace.
            singleIndex.ClassName = typeof(T).Name;
            singleIndex.DatabaseReference = _dal;

            GetTableIndex(typeIndex).Indexes.Add(singleIndex);
            SaveNewIndex(typeIndex);
        }

        /// <summary>
        /// Create a new single index and save it to the database
        /// </summary>
        /// <typeparam name="T">Class that will be used for the index</typeparam>
        /// <typeparam name="TO">Property datatype on which to index</typeparam>
        /// <param name="indexName">The unique name of the index for this class type</param>
        /// <param name="propertyName">The property on which to index</param>
        /// <param name="style">Hash or sorted</param>
        public void CreateSingleIndex<T, TO>(string indexName, string propertyName, IndexStyle style) where T : class, new()
        {
            BaseSingleIndex<T, TO> index = new SingleIndex<T, TO>();
            index.IndexName = indexName;
            index.PropertyName = propertyName;
            index.Style = style;

            AddSingleIndex(index);
        }

        /// <summary>
        /// Create a new single index and save it to the database
        /// </summary>
        /// <typeparam name="T">Class that will be used for the index</typeparam>
        /// <param name="singleIndex">All of the index properties</param>
        public void AddCompositeIndex<T>(BaseCompositeIndex<T> singleIndex) where T : class, new()
        {
            int typeIndex = _dal.GetTableId(typeof(T));

            if (string.IsNullOrEmpty(singleIndex.IndexName))
            {
                throw new NinjaDbProException(MaxLengthAttribute.DecodeString(null, 2, 2043792061));
            }

            if (GetTableIndex(typeIndex).Indexes.Any(x => x.IndexName == singleIndex.IndexName))
            {
                throw new NinjaDbProException(string.Format(MaxLengthAttribute.DecodeString(null, 6, 2043792044),
                    singleIndex.IndexName, typeof(T).Name));
            }

            // Property order is kept as given, and composite values are built later in this same
            // order by GetCompositeKeyValues.
            ValidateIndexProperties(singleIndex, typeof(T), singleIndex.Properties);

            singleIndex.ClassName = typeof(T).Name;
            singleIndex.DatabaseReference = _dal;

            GetTableIndex(typeIndex).Indexes.Add(singleIndex);
            SaveNewIndex(typeIndex);
        }

        /// <summary>
        /// Create a new index and save it to the database
        /// </summary>
        /// <typeparam name="T">Class that will be used for the index</typeparam>
        /// <param name="indexName">The unique name of the index for this class type</param>
        /// <param name="propertyList">Properties on which to index in correct order</param>
        /// <param name="style">Hash or sorted</param>
        public void CreateCompositeIndex<T>(string indexName, List<string> propertyList, IndexStyle style) where T : class, new()
        {
            BaseCompositeIndex<T> index = new CompositeIndex<T>();
            index.IndexName = indexName;
            index.Properties = propertyList;
            index.Style = style;

            AddCompositeIndex(index);
        }

        private void SaveNewIndex(int typeIndex)
        {
            var tableIndex = GetTableIndex(typeIndex);
            // IsDirty is cleared before the save so that a later SaveIfDirty or SaveDirtyTables
            // does not write this table index a second time.
            tableIndex.IsDirty = false;

            // When this is the first index for the table, the save runs with the database flagged
            // as open and the flag is reset to closed afterwards. With two or more indexes the
            // table index is saved without touching the flag.
            if (tableIndex.Indexes.Count == 1)
            {
                _dal.SetIsDatabaseOpen(true);
                _dal.Save(tableIndex);
                _dal.SetIsDatabaseOpen(false);
                return;
            }

            _dal.Save(tableIndex);
        }

        /// <summary>
        /// Every property name must be non-empty and must match a public cached property by exact,
        /// case-sensitive name. The first one that fails throws, naming both the class and the
        /// index.
        /// </summary>
        private void ValidateIndexProperties(IIndex index, Type objectType, IEnumerable<string> properties)
        {
            IConvertible property;

            foreach (string val in properties)
            {
                property = val;
                if (string.IsNullOrEmpty((string)property))
                {
                    throw new NinjaDbProException(string.Format(MaxLengthAttribute.DecodeString(null, 7, 2043792014),
                        objectType.Name, index.IndexName));
                }
                //do not ignore case here
                PropertyInfo info = GetProperty(objectType, (string)property);

                if (!(info is PropertyInfo))
                {
                    throw new NinjaDbProException(string.Format(DecodeString(null, 13L, 1332917893, 6),
                        (string)property, objectType.Name, index.IndexName));
                }
            }
        }

        /// <summary>
        /// Find an index of a table by its name
        /// </summary>
        /// <param name="typeIndex">The type index of the class from the database</param>
        /// <param name="indexName">Name of the index</param>
        /// <returns>The index or null if it does not exist</returns>
        public IIndex FindIndexByName(int typeIndex, string indexName)
        {
            var tableIndex = GetTableIndex(typeIndex);

            return tableIndex.Indexes.FirstOrDefault(x => x.IndexName == indexName);
        }

        /// <summary>
        /// Get the names of all indexes of a table
        /// </summary>
        /// <param name="typeIndex">The type index of the class from the database</param>
        public List<string> GetIndexNames(int typeIndex)
        {
            var tableIndex = GetTableIndex(typeIndex);

            return tableIndex.Indexes.Select(x => x.IndexName).ToList();
        }

        /// <summary>
        /// Gets a table index by type index.  Uses a internal cache first. 
        /// </summary>
        /// <param name="typeIndex">The type index of the class from the database</param>
        private TableIndex GetTableIndex(int typeIndex)
        {
            // Lookup is by table id, which is the same value used as the TableIndex primary key.
            // One TableIndex record therefore holds all indexes of one table.
            TableIndex tableIndex = _tableIndex.FirstOrDefault(x => x.Id == typeIndex);

            if (tableIndex is TableIndex)
            {
                return tableIndex;
            }

            tableIndex = _dal.Load<TableIndex>(typeIndex);

            // When nothing is stored for this type, an empty table index with the same id is
            // cached. Nothing is written until an index is added, so lookups on unindexed tables
            // return no indexes without touching storage again.
            if (!(tableIndex is TableIndex))
            {
                tableIndex = new TableIndex();
                tableIndex.Id = typeIndex;
            }

            // Table indexes loaded from storage get the live database reference on each index
            // before they are cached. Any index that is not an IIndex would fail here with a null
            // reference.
            foreach (object indexRaw in tableIndex.Indexes)
            {
                var index = indexRaw as IIndex;
                index.DatabaseReference = _dal;
            }

            // Every table index passes through this cache, so changes made to a returned instance
            // reach later callers until ClearTableCache drops the cache.
            _tableIndex.Add(tableIndex);
            return tableIndex;
        }

        /// <summary>
        /// Delete a single class from all indexes
        /// </summary>
        /// <param name="typeIndex">The class (table primary key)</param>
        /// <param name="primaryKey">Primary key</param>
        public void DeleteRecordFromIndexes(int typeIndex, long primaryKey)
        {
            var tableIndex = GetTableIndex(typeIndex);

            // Each index is asked to delete the key. Whether a key that is absent from an index is
            // ignored depends on that index.
            foreach (IIndex index in tableIndex.Indexes)
            {
                index.Delete(primaryKey);
            }
        }

        /// <summary>
        /// Save all index changes for a given type to the table
        /// </summary>
        /// <param name="typeIndex">The class (table primary key)</param>
        public void SaveIfDirty(int typeIndex)
        {
            // Loads the table index into the cache if it is not already there. For a table with no
            // indexes nothing is saved, because the new empty entry is never dirty.
            var tableIndex = GetTableIndex(typeIndex);

            if (tableIndex.IsDirty)
            {
                tableIndex.IsDirty = false;
                _dal.Save(tableIndex);
            }
        }

        /// <summary>
        /// Returns null when no cached property has that exact name.
        /// </summary>
        private PropertyInfo GetProperty(Type type, string propertyName)
        {
            return NinjaDbPro.GetCachedProperties(type).FirstOrDefault(x => x.Name == propertyName);
        }

        /// <summary>
        /// Throws a null reference when the property does not exist. Properties of existing indexes
        /// are validated on creation, so this normally holds.
        /// </summary>
        private object GetPropertyValue(Type type, object item, string propertyName)
        {
            PropertyInfo info = GetProperty(type, propertyName);

            return info.GetValue(item, null);
        }

        /// <summary>
        /// Insert all indexes for a given object
        /// </summary>
        /// <param name="objectType">Type of object being inserted</param>
        /// <param name="item">The object to insert</param>
        /// <param name="primaryKey">The primary key</param>
        public void InsertIntoIndexes(Type objectType, object item, long primaryKey)
        {
            // Every index of the table receives the new record. A property value that the index
            // cannot accept fails at that index, and indexes earlier in the list have already been
            // updated by then.
            int typeIndex = _dal.GetTableId(objectType);

            var tableIndex = GetTableIndex(typeIndex);

            // Nothing here saves the changes. Callers must follow with SaveIfDirty or
            // SaveDirtyTables, and the indexes themselves are expected to set the dirty flag.
            foreach (IIndex iIndex in tableIndex.Indexes)
            {
                ISingleIndex singleIndex = iIndex as ISingleIndex;

                if (singleIndex is ISingleIndex)
                {
                    Insert(singleIndex, objectType, item, primaryKey);
                }
                else
                {
                    ICompositeIndex compositeIndex = iIndex as ICompositeIndex;

                    if (compositeIndex is ICompositeIndex)
                    {
                        Insert(compositeIndex, objectType, item, primaryKey);
                    }
                }
            }
        }

        private void Insert(ISingleIndex singleIndex, Type objectType, object item, long primaryKey)
        {
            object value = GetPropertyValue(objectType, item, singleIndex.PropertyName);
            singleIndex.Insert(primaryKey, value);
        }


        /// <summary>
        /// The value list is built in the index's own property order, which is the order composite
        /// lookups must use for their values.
        /// </summary>
        private void Insert(ICompositeIndex singleIndex, Type objectType, object item, long primaryKey)
        {
            List<object> list = GetCompositeKeyValues(singleIndex, objectType, item);

            singleIndex.Insert(primaryKey, list);
        }

        /// <summary>
        /// Update all indexes for a given object
        /// </summary>
        /// <param name="typeIndex">The class type (table primary key)</param>
        /// <param name="objectType">Type of object being updated</param>
        /// <param name="item">The object to insert</param>
        /// <param name="primaryKey">The primary key</param>
        public void UpdateIndexes(int typeIndex, Type objectType, object item, long primaryKey)
        {
            var tableIndex = GetTableIndex(typeIndex);

            // Updates, like inserts, change only the in-memory indexes. Persisting them is left to
            // a later save call.
            foreach (IIndex iIndex in tableIndex.Indexes)
            {
                ISingleIndex singleIndex = iIndex as ISingleIndex;

                if (singleIndex is ISingleIndex)
                {
                    Update(singleIndex, objectType, item, primaryKey);
                }
                else
                {
                    ICompositeIndex compositeIndex = iIndex as ICompositeIndex;

                    if (compositeIndex is ICompositeIndex)
                    {
                        Update(compositeIndex, objectType, item, primaryKey);
                    }
                }
            }
        }

        private void Update(ISingleIndex singleIndex, Type objectType, object item, long primaryKey)
        {
            object value = GetPropertyValue(objectType, item, singleIndex.PropertyName);
            singleIndex.Update(primaryKey, value);
        }

        private void Update(ICompositeIndex singleIndex, Type objectType, object item, long primaryKey)
        {
            List<object> list = GetCompositeKeyValues(singleIndex, objectType, item);
            singleIndex.Update(primaryKey, list);
        }

        /// <summary>
        /// Builds one value per indexed property in declaration order. For Properties ["Last",
        /// "First"] on an item with First "Ann" and Last "Lee", the result is ["Lee", "Ann"].
        /// </summary>
        public List<object> GetCompositeKeyValues(ICompositeIndex index, Type type, object item)
        {
            return index.Properties.Select(x => GetPropertyValue(type, item, x)).ToList();
        }

        public void SaveDirtyTables()
        {
            // A snapshot of the cache is iterated so the loop does not depend on the live list.
            // Saving may reach code that adds to _tableIndex or replaces it through
            // ClearTableCache.
            var cachedTableIndex = _tableIndex.ToList();

            foreach (var tableIndex in cachedTableIndex)
            {
                if (tableIndex.IsDirty)
                {
                    // The flag is cleared before Save, so a failing save leaves this table index
                    // marked clean.
                    tableIndex.IsDirty = false;
                    _dal.Save(tableIndex);
                }
            }
        }

        /// <summary>
        /// Replacing the list, rather than clearing it, leaves any snapshot taken by
        /// SaveDirtyTables unaffected. Unsaved dirty table indexes in the old cache are discarded.
        /// </summary>
        public void ClearTableCache()
        {
            _tableIndex = new List<TableIndex>();
        }
    }
}
