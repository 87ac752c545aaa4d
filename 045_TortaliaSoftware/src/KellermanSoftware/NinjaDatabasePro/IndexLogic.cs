/*
 * Keeps a per-table cache of TableIndex objects and routes every index operation through it:
 * adding and removing named single or composite indexes, querying them, rebuilding them from all
 * stored rows, and feeding each object's property values into the indexes when it is inserted,
 * updated or deleted. LoadOrCreateTableIndex is the only way into the cache: it checks the list,
 * then loads the record keyed by table id, else makes an empty TableIndex. Property values are
 * read by reflection, by exact property name, and passed as one value to ISingleIndex or as an
 * ordered list to ICompositeIndex. Adding or removing an index saves at once. The insert, update
 * and delete paths only change the indexes in memory. Writing them out goes through
 * SaveTableIndexIfDirty or SaveAllDirtyIndexes, and only for TableIndex objects whose IsDirty flag
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace KellermanSoftware.NinjaDatabasePro
{
    internal class IndexLogic
    {
        /// <summary>
        /// Equals 1024 * 1024 * 10 = 10,485,760.
        /// </summary>
        private const long MAX_INDEX_MEGABYTES = 1024 * 1024 * 10;

        #region Private Fields

        NinjaDbPro _ninjaDbPro;
        /// <summary>
        /// Cached TableIndex objects, at most one per table id, added lazily by
        /// LoadOrCreateTableIndex; ClearIndexCache replaces the list rather than clearing it.
        /// </summary>
        List<TableIndex> _tableIndexes = new List<TableIndex>();

        #endregion Private Fields

        #region Public Constructors

        public IndexLogic(NinjaDbPro ninjaDbPro)
        {
            _ninjaDbPro = ninjaDbPro;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Touches only TableIndex objects already in the cache; tables never looked up since the
        /// last ClearIndexCache are skipped.
        /// </summary>
        public void ClearLazyLoadedValues()
        {
            foreach (TableIndex ti in _tableIndexes)
            {
                foreach (IIndex i in ti.Indexes)
                {
                    i.ClearLazyLoadedValues();
                }
            }
        }

        public void ClearLazyLoadedValues<T>(string indexName) where T : class, new()
        {
            IIndex index = GetIndex<T>(indexName);
            index.ClearLazyLoadedValues();
        }

        /// <summary>
        /// Deletes the stored TableIndex record keyed by the table id. It then drops the whole
        /// cache, so the next lookup reloads from the database or starts an empty TableIndex
        /// instead of reusing the stale in-memory one.
        /// </summary>
        public void RemoveTypeFromIndexes(Type type)
        {
            int tableId = _ninjaDbPro.GetTableId(type);
            _ninjaDbPro.Delete<TableIndex>(tableId);
            ClearIndexCache();
        }

        public List<long> GetKeysSortedByIndexDescending<T>(string indexName) where T : class, new()
        {
            IIndex index = GetIndex<T>(indexName);

            return index.GetAllPrimaryKeysDescending();
        }

        /// <summary>
        /// The name match is an exact, case-sensitive string comparison. A missing index throws
        /// NinjaDbProException here; the non-generic GetIndex overload returns null instead.
        /// </summary>
        private IIndex GetIndex<T>(string indexName) where T : class, new()
        {
            Type type = typeof(T);
            string message = string.Format("Index does not exist {0}.{1}", type.Name, indexName);
            int tableId = _ninjaDbPro.GetTableId(type);
            TableIndex ti = LoadOrCreateTableIndex(tableId);
          
            IIndex index = ti.Indexes.FirstOrDefault(o => o.IndexName == indexName);

            if (index == null)
            {
                throw new NinjaDbProException(message);
            }

            return index;
        }

        public List<long> GetKeysSortedByIndex<T>(string indexName) where T : class, new()
        {
            IIndex index = GetIndex<T>(indexName);

            return index.GetAllPrimaryKeys();
        }




        /// <summary>
        /// The cast also fails when TIndex differs from the index's own value type. For example, an
        /// index created as SingleIndex&lt;T, int&gt; but queried with TIndex long throws even
        /// though the name exists.
        /// </summary>
        public List<SingleIndexRecord<T, TIndex>> CreateIndexQuery<T, TIndex>(string indexName) where T : class, new()
        {
            IIndex index = GetIndex<T>(indexName);

            SingleIndex<T, TIndex> sqlIndex = index as SingleIndex<T, TIndex>;

            if (sqlIndex == null)
            {
                throw new NinjaDbProException("Index " + indexName + " is not of type SingleIndex. Use CreatCompositeIndexQuery for querying CompositeIndexes values.");
            }

            return sqlIndex.Query();
        }

        /// <summary>
        /// Throws when the named index exists but is a single index.
        /// </summary>
        public List<CompositeIndexRecord<T>> CreateCompositeIndexQuery<T>(string indexName) where T : class, new()
        {
            IIndex index = GetIndex<T>(indexName);

            CompositeIndex<T> fi = index as CompositeIndex<T>;

            if (fi == null)
            {
                throw new NinjaDbProException("Index " + indexName + " is not of type compositeIndex. Use CreatIndexQuery for querying single values.");
            }

            return fi.Query();
        }

        /// <summary>
        /// Returns only records whose indexed value exactly equals valueToFind; the same type rule
        /// for TIndex applies as in CreateIndexQuery.
        /// </summary>
        public List<SingleIndexRecord<T, TIndex>> CreateMatchingIndexQuery<T, TIndex>(string indexName, TIndex valueToFind) where T : class, new()
        {
            IIndex index = GetIndex<T>(indexName);

            SingleIndex<T, TIndex> sqlIndex = index as SingleIndex<T, TIndex>;

            if (sqlIndex == null)
            {
                throw new NinjaDbProException("Index " + indexName + " is not of type SingleIndex. Use CreateMatchingCompositeIndexQuery for querying CompositeIndexes values.");
            }

            return sqlIndex.GetIndexRecordExactMatch(valueToFind);
        }

        public List<CompositeIndexRecord<T>> CreateMatchingCompositeIndexQuery<T>(string indexName, List<object> valuesToFind) where T : class, new()
        {
            IIndex index = GetIndex<T>(indexName);

            CompositeIndex<T> fi = index as CompositeIndex<T>;

            if (fi == null)
            {
                throw new NinjaDbProException("Index " + indexName + " is not of type compositeIndex. Use CreateMatchingIndexQuery for querying single values.");
            }

            return fi.GetIndexRecordExactMatch(valuesToFind);
        }

        /// <summary>
        /// An unknown name is silently ignored. IsDirty is cleared because the change is persisted
        /// right here. Removing the last index deletes the stored record rather than saving an
        /// empty list, while the now-empty TableIndex stays in the cache.
        /// </summary>
        public void RemoveIndex(Type type, string indexName)
        {
            int tableId = _ninjaDbPro.GetTableId(type);

            TableIndex ti = LoadOrCreateTableIndex(tableId);

            IIndex index = ti.Indexes.FirstOrDefault(o => o.IndexName == indexName);

            if (index != null)
            {
                ti.Indexes.Remove(index);
                ti.IsDirty = false;
              

                if (ti.Indexes.Count == 0)
                {
                    _ninjaDbPro.Delete<TableIndex>(ti);
                }
                else
                {
                    _ninjaDbPro.Save<TableIndex>(ti);
                }
            }
        }

        /// <summary>
        /// Rebuilds the specified index
        /// </summary>
        /// <param name="indexName">Name of the index</param>
        public void ReIndex<T>(string indexName) where T : class, new()
        {
            // Looking up the index first makes a missing name throw before any rows are loaded.
            IIndex index = GetIndex<T>(indexName);
            Type type = typeof(T);
            int tableId = _ninjaDbPro.GetTableId(type);
            TableIndex tableIndex = LoadOrCreateTableIndex(tableId);
            PropertyInfo primaryKeyProperty = NinjaDbPro.GetPrimaryKeyProperty(type);
            // Every stored row of T is loaded into memory for the rebuild.
            List<T> items = _ninjaDbPro.LoadAll<T>();
            // Clearing before reinserting drops entries for deleted rows or outdated values.
            index.Clear();

            ISingleIndex singleIndex = index as ISingleIndex;
            ICompositeIndex compositeIndex = index as ICompositeIndex;

            foreach (T item in items)
            {
                // The key goes through Convert.ToInt64, so a key property that is not convertible
                // to long throws here.
                long primaryKeyValue = Convert.ToInt64(primaryKeyProperty.GetValue(item, null));

                if (singleIndex != null)
                {
                    InsertIntoSingleIndex(singleIndex, type, item, primaryKeyValue);
                }
                else if (compositeIndex != null)
                {
                    InsertIntoMultiIndex(compositeIndex, type, item, primaryKeyValue);
                }
            }

            // Forcing the flag guarantees that SaveTableIndexIfDirty writes the rebuilt index.
            tableIndex.IsDirty = true;
            SaveTableIndexIfDirty(tableId);
        }

        /// <summary>
        /// Rebuilds every index of T in one pass, so each row is read once for all indexes. With no
        /// indexes, it still loads all rows and saves the TableIndex.
        /// </summary>
        public void ReIndexAll<T>() where T : class, new()
        {
            Type type = typeof(T);
            int tableId = _ninjaDbPro.GetTableId(type);
            TableIndex tableIndex = LoadOrCreateTableIndex(tableId);
            PropertyInfo primaryKeyProperty = NinjaDbPro.GetPrimaryKeyProperty(type);
            List<T> items = _ninjaDbPro.LoadAll<T>();

            // All indexes are emptied first, so the insert loop below starts from a clean state.
            foreach (IIndex index in tableIndex.Indexes)
            {
                index.Clear();
            }

            foreach (T item in items)
            {
                long primaryKeyValue = Convert.ToInt64(primaryKeyProperty.GetValue(item, null));

                foreach (IIndex index in tableIndex.Indexes)
                {
                    ISingleIndex singleIndex = index as ISingleIndex;
                    ICompositeIndex compositeIndex = index as ICompositeIndex;

                    // An index that implements neither ISingleIndex nor ICompositeIndex is left
                    // empty after the clear.
                    if (singleIndex != null)
                    {
                        InsertIntoSingleIndex(singleIndex, type, item, primaryKeyValue);
                    }
                    else if (compositeIndex != null)
                    {
                        InsertIntoMultiIndex(compositeIndex, type, item, primaryKeyValue);
                    }

                }

            }

            tableIndex.IsDirty = true;
            SaveTableIndexIfDirty(tableId);
        }

        /// <summary>
        /// LoadOrCreateTableIndex runs before validation, so the TableIndex is cached even when a
        /// check below throws. Checks run in this order: blank name, duplicate name, then the
        /// property. The new index is not filled from existing rows; ReIndex&lt;T&gt; does that.
        /// </summary>
        public void AddSingleIndex<T, TIndex>(SingleIndex<T, TIndex> singleIndex) where T : class, new()
        {

            Type type = typeof(T);
            int tableId = _ninjaDbPro.GetTableId(type);
            TableIndex ti = LoadOrCreateTableIndex(tableId);

            if (string.IsNullOrEmpty(singleIndex.IndexName))
            {
                throw new NinjaDbProException("Index Name Blank");
            }

            if (ti.Indexes.Any(o => o.IndexName == singleIndex.IndexName))
            {
                throw new NinjaDbProException(string.Format("Index {0} already exists for {1}", singleIndex.IndexName, type.Name));
            }

            VerifyAllPropertiesExist(singleIndex, type, new List<string>() { singleIndex.PropertyName });

            // ClassName takes the short type name, not the namespace-qualified one.
            singleIndex.ClassName = type.Name;
            singleIndex.DatabaseReference = _ninjaDbPro;
            ti.Indexes.Add(singleIndex);
            ti.IsDirty = false;
          
            // A count of 1 means the list was empty before. An empty list is never stored, because
            // RemoveIndex deletes the record when it empties. So ForceInsert is switched on for
            // just this Save and back off afterwards.
            if (ti.Indexes.Count == 1)
            {
                _ninjaDbPro.ForceInsert = true;
                _ninjaDbPro.Save<TableIndex>(ti);
                _ninjaDbPro.ForceInsert = false;
            }
            else
            {
                _ninjaDbPro.Save<TableIndex>(ti);
            }
        }

        public void AddSingleIndex<T, TIndex>(string indexName, string propertyName, IndexStyle indexStyle) where T : class, new()
        {

            SingleIndex<T, TIndex> singleIndex = new SingleIndex<T, TIndex>();
            singleIndex.IndexName = indexName;
            singleIndex.PropertyName = propertyName;
            singleIndex.Style = indexStyle;

            AddSingleIndex<T, TIndex>(singleIndex);
        }

        /// <summary>
        /// Mirrors AddSingleIndex, except that every name in Properties is checked.
        /// </summary>
        public void AddCompositeIndex<T>(CompositeIndex<T> compositeIndex) where T : class, new()
        {

            Type type = typeof(T);
            int tableId = _ninjaDbPro.GetTableId(type);
            TableIndex ti = LoadOrCreateTableIndex(tableId);

            if (string.IsNullOrEmpty(compositeIndex.IndexName))
            {
                throw new NinjaDbProException("Index Name Blank");
            }

            if (ti.Indexes.Any(o => o.IndexName == compositeIndex.IndexName))
            {
                throw new NinjaDbProException(string.Format("Index {0} already exists for {1}", compositeIndex.IndexName, type.Name));
            }

            VerifyAllPropertiesExist(compositeIndex, type, compositeIndex.Properties);
            
            compositeIndex.ClassName = type.Name;
            compositeIndex.DatabaseReference = _ninjaDbPro;
            ti.Indexes.Add(compositeIndex);
            ti.IsDirty = false;
         

            if (ti.Indexes.Count == 1)
            {
                _ninjaDbPro.ForceInsert = true;
                _ninjaDbPro.Save<TableIndex>(ti);
                _ninjaDbPro.ForceInsert = false;
            }
            else
            {
                _ninjaDbPro.Save<TableIndex>(ti);
            }
        }

        public void AddCompositeIndex<T>(string indexName, List<string> properties, IndexStyle indexStyle) where T : class, new()
        {

            CompositeIndex<T> compositeIndex = new CompositeIndex<T>();
            compositeIndex.IndexName = indexName;
            compositeIndex.Properties = properties;
            compositeIndex.Style = indexStyle;

            AddCompositeIndex<T>(compositeIndex);
        }

        /// <summary>
        /// Throws on the first blank or unknown name. Only properties returned by
        /// NinjaDbPro.GetTypeProperties count as existing.
        /// </summary>
        private void VerifyAllPropertiesExist(IIndex index, Type type, IEnumerable<string> properties)
        {

            foreach (string property in properties)
            {
                if (string.IsNullOrEmpty(property))
                {
                    throw new NinjaDbProException(string.Format("Blank Index Property for class type of {0} for index {1}", type.Name, index.IndexName));
                }

                PropertyInfo pi = GetPropertyInfoByName(type, property);

                if (pi == null)
                {
                    throw new NinjaDbProException(string.Format("Property {0} does not exist for class type of {1} for index {2}", property, type.Name, index.IndexName));
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown name, and caches the table's TableIndex as a side effect.
        /// </summary>
        public IIndex GetIndex(int tableId, string indexName)
        {
            TableIndex ti = LoadOrCreateTableIndex(tableId);

            return ti.Indexes.FirstOrDefault(o => o.IndexName == indexName);
        }

        /// <summary>
        /// Returns an empty list for a table with no indexes.
        /// </summary>
        public List<string> GetIndexesForType(int tableId)
        {
            TableIndex ti = LoadOrCreateTableIndex(tableId);

            return ti.Indexes.Select(o => o.IndexName).ToList();
        }

        /// <summary>
        /// Two sources in order: the cache by Id, then the database by table id. When neither has
        /// one, a new TableIndex is created and cached but not saved.
        /// </summary>
        private TableIndex LoadOrCreateTableIndex(int tableId)
        {
            TableIndex ti = _tableIndexes.FirstOrDefault(o => o.Id == tableId);

            if (ti != null)
            {
                return ti;
            }

            ti = _ninjaDbPro.Load<TableIndex>(tableId);

            if (ti == null)
            {
                ti = new TableIndex();
                ti.Id = tableId;
            }

            // Only freshly loaded or created TableIndex objects reach this point; cached hits
            // returned above keep whatever reference they already had.
            foreach (IIndex index in ti.Indexes)
            {
                index.DatabaseReference = _ninjaDbPro;
            }

            _tableIndexes.Add(ti);

            return ti;
        }

        /// <summary>
        /// Calls Delete with the key on each index of the table; nothing is saved here.
        /// </summary>
        public void RemoveObjectFromIndexes(int tableId, long primaryKey)
        {
            TableIndex ti = LoadOrCreateTableIndex(tableId);

            foreach (IIndex index in ti.Indexes)
            {
                index.Delete(primaryKey);
            }
        }

        /// <summary>
        /// The flag is cleared before Save, so a TableIndex that is already clean is not written
        /// again.
        /// </summary>
        public void SaveTableIndexIfDirty(int tableId)
        {
            TableIndex ti = LoadOrCreateTableIndex(tableId);
          

            if (ti.IsDirty)
            {
                ti.IsDirty = false;
                _ninjaDbPro.Save<TableIndex>(ti);
            }
        }

        private PropertyInfo GetPropertyInfoByName(Type type, string propertyName)
        {
            IEnumerable<PropertyInfo> pis = NinjaDbPro.GetTypeProperties(type);
            return pis.FirstOrDefault(o => o.Name == propertyName);
        }

        /// <summary>
        /// The property is not checked for null here; its existence is checked when the index is
        /// added.
        /// </summary>
        private object GetPropertyValue(Type type, object value, string propertyName)
        {
            PropertyInfo pi = GetPropertyInfoByName(type, propertyName);
            return pi.GetValue(value, null);
        }


        /// <summary>
        /// The table id is derived from the type here, whereas UpdateObjectToIndexes takes it as a
        /// parameter. The single-index check comes first for each index.
        /// </summary>
        public void InsertObjectToIndexes(Type type, object objectValue, long primaryKey)
        {
            int tableId = _ninjaDbPro.GetTableId(type);
            TableIndex ti = LoadOrCreateTableIndex(tableId);

            foreach (IIndex index in ti.Indexes)
            {
                ISingleIndex singleIndex = index as ISingleIndex;
    
                if (singleIndex != null)
                {
                    InsertIntoSingleIndex(singleIndex, type, objectValue, primaryKey);
                }
                else
                {
                    ICompositeIndex compositeIndex = index as ICompositeIndex;

                    if (compositeIndex != null)
                    {
                        InsertIntoMultiIndex(compositeIndex, type, objectValue, primaryKey);
                    }
                }
            }
        }

        private void InsertIntoSingleIndex(ISingleIndex singleIndex, Type type, object objectValue, long primaryKey)
        {
            object value = GetPropertyValue(type, objectValue, singleIndex.PropertyName);
            singleIndex.Insert(primaryKey, value);
        }

        private void InsertIntoMultiIndex(ICompositeIndex compositeIndex, Type type, object objectValue, long primaryKey)
        {

            List<object> values = GetMultiIndexValues(compositeIndex, type, objectValue);
            compositeIndex.Insert(primaryKey, values);
        }


        /// <summary>
        /// Same dispatch as InsertObjectToIndexes, but each index gets Update for an existing key
        /// instead of Insert.
        /// </summary>
        public void UpdateObjectToIndexes(int tableId, Type type, object objectValue, long primaryKey)
                {
           
                    TableIndex ti = LoadOrCreateTableIndex(tableId);

                    foreach (IIndex index in ti.Indexes)
                    {
                        ISingleIndex singleIndex = index as ISingleIndex;
            
                        if (singleIndex != null)
                        {
                            UpdateSingleIndex(singleIndex, type, objectValue, primaryKey);
                        }
                        else
                        {
                            ICompositeIndex multiIndex = index as ICompositeIndex;

                            if (multiIndex != null)
                            {
                                UpdateMultiIndex(multiIndex, type, objectValue, primaryKey);
                            }
                        }

                    }
                }

        private void UpdateSingleIndex(ISingleIndex singleIndex, Type type, object objectValue, long primaryKey)
        {
            object value = GetPropertyValue(type, objectValue, singleIndex.PropertyName);
            singleIndex.Update(primaryKey, value);
        }

        private void UpdateMultiIndex(ICompositeIndex compositeIndex, Type type, object objectValue, long primaryKey)
        {
            List<object> values = GetMultiIndexValues(compositeIndex, type, objectValue);
            compositeIndex.Update(primaryKey, values);
        }

        /// <summary>
        /// Values follow the order of Properties. For example, Properties ["LastName", "FirstName"]
        /// yields [LastName value, FirstName value].
        /// </summary>
        public List<object> GetMultiIndexValues(ICompositeIndex compositeIndex, Type type, object objectValue)
                {

                    return compositeIndex.Properties.Select(property => GetPropertyValue(type, objectValue, property)).ToList();
                }

        /// <summary>
        /// If the table indexes are dirty then they are saved
        /// </summary>
        public void SaveAllDirtyIndexes()
        {
            // The loop iterates a ToList snapshot, so any change to _tableIndexes during a Save
            // does not invalidate the enumeration.
            foreach (TableIndex ti in _tableIndexes.ToList())
            {
                if (ti.IsDirty)
                {
                    ti.IsDirty = false;
                    _ninjaDbPro.Save<TableIndex>(ti);
                }
            }
        }

        public void ClearIndexCache()
        {
            // Dropped TableIndex objects lose any unsaved dirty changes unless SaveAllDirtyIndexes
            // ran first.
            _tableIndexes = new List<TableIndex>();
        }

        #endregion Public Methods
    }
}
