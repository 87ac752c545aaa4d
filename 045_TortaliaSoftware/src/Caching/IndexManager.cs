using System;
using System.Collections.Generic;
using System.Linq;
using TortaliaSoftware.NinjaDatabasePro;

namespace Caching
{
    /// <summary>
    /// Performs all index related functions
    /// </summary>
    internal sealed class IndexManager
    {
        /// <summary>
        /// This static field is shared by all instances.
        /// </summary>
        internal static byte[] ScratchBytes;

        private BaseStorageLogic.IndexStorageLogic _provider;

        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="t"></param>
        public IndexManager(NinjaDbPro t)
        {
            // Each manager starts with an empty cache. Tables are loaded lazily by
            // GetIndexOrCreateNew.
            _provider = new BaseStorageLogic.IndexStorageLogic
                            {
                                Indexes = new List<TableIndex>(),
                                DatabaseReference = t
                            };
        }

        /// <summary>
        /// Clear all lazy loaded values
        /// </summary>
        public void ClearLazyValues()
        {
            // This only walks tables already cached in memory; index tables that were never loaded
            // are not touched.
            foreach (TableIndex ti in _provider.Indexes)
            {
                foreach (IIndex idx in ti.Indexes)
                {
                    idx.ClearLazyLoadedValues();
                }
            }
        }

        /// <summary>
        /// Clear lazy loaded values for an index
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="indexName"></param>
        public void ClearIndexLazyValues<T>(string indexName) where T : class, new()
        {
            IIndex index = GetIndex<T>(indexName);
            index.ClearLazyLoadedValues();
        }

        /// <summary>
        /// Delete all indexes of a class
        /// </summary>
        /// <param name="classType"></param>
        public void DeleteTableIndexes(Type classType)
        {
            int classTypeHash = _provider.DatabaseReference.GetTableId(classType);
            _provider.DatabaseReference.Delete<TableIndex>(classTypeHash);

            // The stored table indexes were deleted directly, so the whole in-memory cache is
            // dropped to stop stale TableIndex objects from being returned or saved again.
            ResetIndexCache();
        }

        /// <summary>
        /// Get all primary keys of an index in descending order.  Eg. GetPrimaryKeysDescending("Custom_Name")
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="indexName"></param>
        /// <returns></returns>
        public List<Int64> GetPrimaryKeysDescending<T>(string indexName) where T : class, new()
        {
            IIndex index = GetIndex<T>(indexName);

            return index.GetAllPrimaryKeysDescending();
        }

        /// <summary>
        /// Get an index by name
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="indexName"></param>
        /// <returns></returns>
        private IIndex GetIndex<T>(string indexName) where T : class, new()
        {
            var classType = typeof(T);
            // The message is built before the lookup, so it is created even when the index is
            // found.
            string err = String.Format("Unable to find index named '{1}' for type '{0}'", classType.Name, indexName);

            // Looking up an index can create and cache an empty TableIndex for a type that has
            // none; the lookup then fails with the not-found error.
            int classTypeHash = _provider.DatabaseReference.GetTableId(classType);
            var tableIndex = GetIndexOrCreateNew(classTypeHash);

            // Index names are matched exactly. A name that is not found throws below instead of
            // returning null.
            var foundIndex = tableIndex.Indexes.FirstOrDefault(index => index.IndexName == indexName);

            if (foundIndex == null)
            {
                throw new NinjaDbProException(err);
            }

            return foundIndex;
        }

        /// <summary>
        /// Loads all primary keys for an index
        /// </summary>
        /// <param name="indexName"></param>
        /// <returns></returns>
        public List<Int64> GetPrimaryKeys<T>(string indexName) where T : class, new()
        {
            IIndex index = GetIndex<T>(indexName);
            return index.GetAllPrimaryKeys();
        }

        /// <summary>
        /// Gets all index records for a single column index
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TKeyType">Type of the index</typeparam>
        /// <param name="indexName"></param>
        /// <returns></returns>
        public List<SingleIndexRecord<T, TKeyType>> QuerySingleIndex<T, TKeyType>(string indexName) where T : class, new()
        {
            IIndex index = GetIndex<T>(indexName);
            // If the index exists but is composite, or was created with a different TKeyType, the
            // cast gives null and the method throws instead of returning an empty list.
            var singleIdx = index as SingleIndex<T, TKeyType>;

            if (singleIdx == null)
            {
                throw new NinjaDbProException("Expected Single Index with index name: " + indexName);
            }

            return singleIdx.Query();
        }

        /// <summary>
        /// Gets all index records for a composite index
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="indexName"></param>
        /// <returns></returns>
        public List<CompositeIndexRecord<T>> QueryCompositeIndex<T>(string indexName) where T : class, new()
        {
            IIndex index = GetIndex<T>(indexName);
            // The "as" cast gives null for a single index, and a null fails the "is" test, so a
            // wrong index kind throws here.
            var compositeIndex = index as CompositeIndex<T>;

            if (!(compositeIndex is CompositeIndex<T>))
            {
                throw new NinjaDbProException("Expected Composite Index with index name: " + indexName);
            }

            return compositeIndex.Query();
        }


        /// <summary>
        /// Get the index record for a single index key type (Exact match only).  Ignores settings like IgnoreCaseInQueries for strings
        /// </summary>
        /// <returns></returns>
        public List<SingleIndexRecord<T, TKeyType>> FindSingleIndexRecords<T, TKeyType>(string indexName, TKeyType indexKey) where T : class, new()
        {
            IIndex index = GetIndex<T>(indexName);
            var singleIdx = index as SingleIndex<T, TKeyType>;

            if (singleIdx == null)
            {
                throw new NinjaDbProException("Expected Single Index with index name: " + indexName);
            }

            return singleIdx.GetIndexRecordExactMatch(indexKey);
        }


        /// <summary>
        /// Get the index record for a composite key type (Exact match only).  Ignores settings like IgnoreCaseInQueries for strings
        /// </summary>
        /// <returns></returns>
        public List<CompositeIndexRecord<T>> FindCompositeIndexRecords<T>(string indexName, List<object> indexKeys) where T : class, new()
        {
            IIndex index = GetIndex<T>(indexName);
            // A single index with this name fails the cast and throws, so a composite query is
            // never run on a single index.
            var compositeIindex = (index as CompositeIndex<T>);

            if (!(compositeIindex is CompositeIndex<T>))
            {
                throw new NinjaDbProException("Expected Composite Index with index name: " + indexName);
            }

            // The keys must be given in the same order as the index Properties list, since
            // composite values are built in that order.
            return compositeIindex.GetIndexRecordExactMatch(indexKeys);
        }

        /// <summary>
        /// Delete an index by index Name and class
        /// </summary>
        /// <param name="classType"></param>
        /// <param name="indexName"></param>
        public void RemoveIndex(Type classType, string indexName)
        {
            int classTypeHash = _provider.DatabaseReference.GetTableId(classType);
            var tableIndex = GetIndexOrCreateNew(classTypeHash);

            IIndex existingIndex = tableIndex.Indexes.FirstOrDefault(index => index.IndexName == indexName);

            if (existingIndex != null)
            {
                tableIndex.Indexes.Remove(existingIndex);
                // The table is written straight away below, so it is marked clean first; the
                // stored copy then does not read as needing another save.
                tableIndex.IsDirty = false;

                // If the last index of a table is removed, its TableIndex record is deleted
                // instead of saving an empty one. The cached entry stays in memory with no
                // indexes.
                if (tableIndex.Indexes.Count == 0)
                {
                    _provider.DatabaseReference.Delete(tableIndex);
                }
                else
                {
                    _provider.DatabaseReference.Save(tableIndex);
                }
            }
        }

        /// <summary>
        /// Rebuild a single index
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="indexName"></param>
        public void RebuildIndex<T>(string indexName) where T : class, new()
        {
            IIndex index = GetIndex<T>(indexName);
            var type = typeof(T);
            int classTypeHash = _provider.DatabaseReference.GetTableId(type);
            var tableIndex = GetIndexOrCreateNew(classTypeHash);
            var system_PrimaryKeyPropertyInfo = NinjaDbPro.GetPrimaryKey(type);

            var allObjects = _provider.DatabaseReference.LoadAll<T>();

            //Clear the existing values
            index.Clear();

            var isSingle = index as ISingleIndex;
            var isComposite = index as ICompositeIndex;

            foreach (var obj in allObjects)
            {
                //Grab the primary key value
                long primaryKey = Convert.ToInt64(system_PrimaryKeyPropertyInfo.GetValue(obj, null));

                //Is it a single index
                if (isSingle is ISingleIndex)
                {
                    AddSingleIndexEntry(isSingle, type, obj, primaryKey);
                }
                else if (isComposite != null)
                {
                    AddCompositeIndexEntry(isComposite, type, obj, primaryKey);
                }
            }

            //Now that we applied the index changes, mark the index as dirty
            tableIndex.IsDirty = true;

            SaveIfDirty(classTypeHash);
        }

        /// <summary>
        /// Rebuild all indexes of this type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public void RebuildAllIndexes<T>() where T : class, new()
        {
            var type = typeof(T);
            int classTypeHash = _provider.DatabaseReference.GetTableId(type);
            var tableIndex = GetIndexOrCreateNew(classTypeHash);
            var system_PrimaryKeyPropertyInfo = NinjaDbPro.GetPrimaryKey(type);
            var allObjects = _provider.DatabaseReference.LoadAll<T>();

            //Clear the existing values
            foreach (var index in tableIndex.Indexes)
            {
                index.Clear();
            }

            foreach (var obj in allObjects)
            {
                //Grab the primary key value
                long primaryKey = Convert.ToInt64(system_PrimaryKeyPropertyInfo.GetValue(obj, null));

                // Each object is read once and fed to every index on the table, instead of loading
                // all records again for each index.
                foreach (IIndex index in tableIndex.Indexes)
                {
                    var isSingle = index as ISingleIndex;
                    var isComposite = index as ICompositeIndex;

                    //Is it a single index
                    if (isSingle is ISingleIndex)
                    {
                        AddSingleIndexEntry(isSingle as ISingleIndex, type, obj, primaryKey);
                    }
                    else if (isComposite != null)
                    {
                        AddCompositeIndexEntry(isComposite, type, obj, primaryKey);
                    }
                }
            }

            //Now that we changed the index, mark the index as dirty
            tableIndex.IsDirty = true;

            SaveIfDirty(classTypeHash);
        }

        /// <summary>
        /// Creates a single index on a class using the name of the index and property name
        /// </summary>
        /// <typeparam name="T">The type of the class to index on</typeparam>
        /// <typeparam name="TKeyType">The index type</typeparam>
        /// <param name="indexName">Unique index name. This must not be null or empty</param>
        /// <param name="propertyName">The name of the property to use</param>
        /// <param name="style">How the index will behave</param>
        public void CreateSingleIndex<T, TKeyType>(string indexName, string propertyName, IndexStyle style) where T : class, new()
        {
            IIndex newIndex = new SingleIndex<T, TKeyType>
                                             {
                                                 IndexName = indexName,
                                                 PropertyName = propertyName,
                                                 Style = style
                                             };

            AddSingleIndex((SingleIndex<T, TKeyType>)newIndex);
        }

        /// <summary>
        /// Creates a composite index on a class using the name of the index and property names
        /// </summary>
        /// <typeparam name="T">The type of the class to index on</typeparam>
        /// <param name="indexName">Unique index name. This must not be null or empty</param>
        /// <param name="propertyNames">The name of all the properties</param>
        /// <param name="style">How the index will behave</param>
        public void CreateCompositeIndex<T>(string indexName, List<string> propertyNames, IndexStyle style) where T : class, new()
        {
            IIndex newIndex = new CompositeIndex<T>
                                             {
                                                 IndexName = indexName,
                                                 Properties = propertyNames,
                                                 Style = style
                                             };

            AddCompositeIndex((CompositeIndex<T>)newIndex);
        }


        /// <summary>
        /// Create a single index
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TKeyType"></typeparam>
        /// <param name="index"></param>
        public void AddSingleIndex<T, TKeyType>(SingleIndex<T, TKeyType> index) where T : class, new()
        {
            var type = typeof(T);
            int classTypeHash = _provider.DatabaseReference.GetTableId(type);
            var tableIndex = GetIndexOrCreateNew(classTypeHash);

            if (String.IsNullOrEmpty(index.IndexName))
            {
                throw new NinjaDbProException("Index name  must not be null or empty");
            }

            // See if it already exists
            if (tableIndex.Indexes.Any(existingIndex => existingIndex.IndexName == index.IndexName))
            {
                throw new NinjaDbProException(String.Format("Index with '{0}' already exists on class '{1}'", index.IndexName, type.Name));
            }

            // Checking the property before the index is added means a bad property name leaves the
            // table unchanged.
            EnsurePropertyNamesExist(index, type, new[] { index.PropertyName });
            index.ClassName = type.Name;
            index.DatabaseReference = _provider.DatabaseReference;

            tableIndex.Indexes.Add(index);

            var dbRef = _provider.DatabaseReference;
            // Like RemoveIndex, the table is saved right below, so it is marked clean before the
            // write.
            tableIndex.IsDirty = false;

            // A count of one means this is the first index on the table. Only then is the open
            // flag set around the save, and it is set back to its previous value afterwards.
            if (tableIndex.Indexes.Count == 1)
            {
                var wasOpen = dbRef.IsDatabaseOpen;
                dbRef.IsDatabaseOpen = true;
                dbRef.Save(tableIndex);
                dbRef.IsDatabaseOpen = wasOpen;
            }
            else
            {
                dbRef.Save(tableIndex);
            }
        }


        /// <summary>
        /// Create a composite index
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="index"></param>
        public void AddCompositeIndex<T>(CompositeIndex<T> index) where T : class, new()
        {
            var type = typeof(T);
            int classTypeHash = _provider.DatabaseReference.GetTableId(type);
            var tableIndex = GetIndexOrCreateNew(classTypeHash);

            if (String.IsNullOrEmpty(index.IndexName))
            {
                throw new NinjaDbProException("Index name  must not be null or empty");
            }

            // See if it already exists
            if (tableIndex.Indexes.Any(existingIndex => existingIndex.IndexName == index.IndexName))
            {
                throw new NinjaDbProException(string.Format("Index with '{0}' already exists on class '{1}'", index.IndexName, type.Name));
            }

            EnsurePropertyNamesExist(index, type, index.Properties);
            index.ClassName = type.Name;
            index.DatabaseReference = _provider.DatabaseReference;

            tableIndex.Indexes.Add(index);
            // The table is saved right below, so it is marked clean before the write.
            tableIndex.IsDirty = false;

            var dbRef = _provider.DatabaseReference;

            // A count of one means this is the first index on the table. Only then is the open
            // flag set around the save, and it is set back to its previous value afterwards.
            if (tableIndex.Indexes.Count == 1)
            {
                var wasOpen = dbRef.IsDatabaseOpen;
                dbRef.IsDatabaseOpen = true;
                dbRef.Save(tableIndex);
                dbRef.IsDatabaseOpen = wasOpen;
            }
            else
            {
                dbRef.Save(tableIndex);
            }
        }

        /// <summary>
        /// Throws on the first null or empty name, or on the first name with no matching property
        /// among the cached properties of the type. An empty list passes without error.
        /// </summary>
        private void EnsurePropertyNamesExist(IIndex index, Type type, IEnumerable<string> properties)
        {
            //Make sure the property name exists.  If not throw
            foreach (var field in properties)
            {
                if (String.IsNullOrEmpty(field))
                {
                    throw new NinjaDbProException(String.Format("Every property name must be specified for class '{0}' and index name '{1}'", type.Name, index.IndexName));
                }

                var prop = FindPropertyByName(type, field);

                if (!(prop is System.Reflection.PropertyInfo))
                {
                    throw new NinjaDbProException(String.Format("The property name '{0}' could not be found on class '{1}' and index name '{2}'", field, type.Name, index.IndexName));
                }
            }
        }

        /// <summary>
        /// Gets an index by name for this classnameHash
        /// </summary>
        /// <param name="classTypeHash"></param>
        /// <param name="indexName"></param>
        /// <returns></returns>
        public IIndex FindIndexByName(int classTypeHash, string indexName)
        {
            // Returns null when no index has this name. Note that this call can still create and
            // cache an empty TableIndex for an unknown table id.
            return (GetIndexOrCreateNew(classTypeHash)).Indexes.FirstOrDefault(idx => idx.IndexName == indexName);
        }

        /// <summary>
        /// Returns a list of all index names for a hash of a classname
        /// </summary>
        /// <param name="classNameHash"></param>
        /// <returns></returns>
        public List<string> GetIndexNames(int classNameHash)
        {
            // For a table with no indexes this returns an empty list, not null.
            TableIndex tableIndex = GetIndexOrCreateNew(classNameHash);

            return (from i in tableIndex.Indexes select i.IndexName).ToList();
        }

        /// <summary>
        /// Get or create the indexes for the ClassType
        /// </summary>
        /// <returns></returns>
        private TableIndex GetIndexOrCreateNew(int classNameHash)
        {
            //See if it is in memory
            var localTable = _provider.Indexes.FirstOrDefault(ti => ti.Id == classNameHash);

            // The cache is searched first, so every caller in one session shares the same
            // TableIndex instance, and changes made through one method are seen by the others
            // before anything is saved.
            if (localTable is TableIndex)
            {
                return localTable as TableIndex;
            }

            //Hasn't been used in this session.  Load the table --
            localTable = _provider.DatabaseReference.Load<TableIndex>(classNameHash);

            if (!(localTable is TableIndex))
            {
                localTable = new TableIndex { Id = classNameHash };
            }

            //Update the databaseReference for deserialized indexes
            foreach (IIndex idx in (localTable as TableIndex).Indexes)
            {
                idx.DatabaseReference = _provider.DatabaseReference;
            }

            // The new or loaded table is added to the cache, so the store is read at most once per
            // table id until ResetIndexCache drops the cache.
            _provider.Indexes.Add(localTable as TableIndex);

            return localTable as TableIndex;
        }

        /// <summary>
        /// Delete any index that has a primary key
        /// </summary>
        /// <param name="classTypeHash"></param>
        /// <param name="primaryKey"></param>
        public void DeleteFromIndexes(int classTypeHash, Int64 primaryKey)
        {
            // Every index on the table is asked to delete the key, whether or not it holds an
            // entry for it.
            var tableIndex = GetIndexOrCreateNew(classTypeHash);

            //Loop over all the indexes and delete the primary key
            foreach (IIndex index in tableIndex.Indexes)
            {
                index.Delete(primaryKey);
            }
        }

        /// <summary>
        /// Saves the TableIndex or class if dirty
        /// </summary>
        /// <param name="classTypeHash"></param>
        public void SaveIfDirty(int classTypeHash)
        {
            var tableIndex = GetIndexOrCreateNew(classTypeHash);

            if (tableIndex.IsDirty)
            {
                // The flag is cleared before the save for the same reason as in SaveDirtyIndexes:
                // the stored record must not come back marked dirty.
                tableIndex.IsDirty = false;
                _provider.DatabaseReference.Save(tableIndex);
            }
        }

        /// <summary>
        /// Gets a property info by name
        /// </summary>
        /// <param name="type"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        private System.Reflection.PropertyInfo FindPropertyByName(Type type, string fieldName)
        {
            var props = NinjaDbPro.GetCachedProperties(type);
            return props.FirstOrDefault(p => p.Name == fieldName);
        }

        /// <summary>
        /// Gets a value from a object field
        /// </summary>
        /// <param name="type"></param>
        /// <param name="obj"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        private object GetValue(Type type, object obj, string fieldName)
        {
            // The property name was checked when the index was created. If the class later loses
            // that property, FindPropertyByName returns null and this line throws.
            var prop = FindPropertyByName(type, fieldName);
            return prop.GetValue(obj, null);
        }

        /// <summary>
        /// Inserts all indexes for a class after it was inserted
        /// </summary>
        /// <param name="type"></param>
        /// <param name="obj"></param>
        /// <param name="primaryKey"></param>
        public void InsertIntoIndexes(Type type, object obj, Int64 primaryKey)
        {
            int classTypeHash = _provider.DatabaseReference.GetTableId(type);
            var tableIndex = GetIndexOrCreateNew(classTypeHash);

            // An index that is neither single nor composite is skipped without error. Nothing is
            // saved here; callers use SaveIfDirty or SaveDirtyIndexes.
            foreach (IIndex idx in tableIndex.Indexes)
            {
                var single = idx as ISingleIndex;

                if (single != null)
                {
                    AddSingleIndexEntry(single, type, obj, primaryKey);
                }
                else
                {
                    var compositeIndex = idx as ICompositeIndex;
                    if (compositeIndex != null)
                    {
                        AddCompositeIndexEntry(compositeIndex, type, obj, primaryKey);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts an index entry for a single index
        /// </summary>
        /// <param name="idx"></param>
        /// <param name="type"></param>
        /// <param name="obj"></param>
        /// <param name="primaryKey"></param>
        private void AddSingleIndexEntry(ISingleIndex idx, Type type, object obj, Int64 primaryKey)
        {
            var indexKey = GetValue(type, obj, idx.PropertyName);
            idx.Insert(primaryKey, indexKey);
        }

        /// <summary>
        /// Inserts an index entry for a composite index
        /// </summary>
        /// <param name="idx"></param>
        /// <param name="type"></param>
        /// <param name="obj"></param>
        /// <param name="primaryKey"></param>
        private void AddCompositeIndexEntry(ICompositeIndex idx, Type type, object obj, Int64 primaryKey)
        {
            var indexKeys = GetCompositeValues(idx, type, obj);
            idx.Insert(primaryKey, indexKeys);
        }

        /// <summary>
        /// Updates all indexes
        /// </summary>
        /// <param name="classNameHash"></param>
        /// <param name="classType"></param>
        /// <param name="objectToSave"></param>
        /// <param name="primaryKey"></param>
        public void UpdateIndexes(int classNameHash, Type classType, object objectToSave, Int64 primaryKey)
        {
            // Each index recomputes its key from the current object state and replaces the entry
            // stored under this primary key.
            var tableIndex = GetIndexOrCreateNew(classNameHash);

            //Loop over all indexes and update the entry
            foreach (IIndex idx in tableIndex.Indexes)
            {
                ISingleIndex singleIndex = idx as ISingleIndex;

                if (singleIndex is ISingleIndex)
                {
                    UpdateSingleIndexEntries(singleIndex, classType, objectToSave, primaryKey);
                }
                else
                {
                    var compositeIndex = idx as ICompositeIndex;
                    if (compositeIndex != null)
                    {
                        UpdateCompositeIndexEntries(compositeIndex, classType, objectToSave, primaryKey);
                    }
                }
            }
        }

        /// <summary>
        /// Update an index
        /// </summary>
        /// <param name="singleIndex"></param>
        /// <param name="classType"></param>
        /// <param name="objectToSave"></param>
        /// <param name="primaryKey"></param>
        private void UpdateSingleIndexEntries(ISingleIndex singleIndex, Type classType, object objectToSave, Int64 primaryKey)
        {
            var indexKey = GetValue(classType, objectToSave, singleIndex.PropertyName);
            singleIndex.Update(primaryKey, indexKey);
        }

        /// <summary>
        /// Update an index
        /// </summary>
        /// <param name="compositeIndex"></param>
        /// <param name="classType"></param>
        /// <param name="objectToSave"></param>
        /// <param name="primaryKey"></param>
        private void UpdateCompositeIndexEntries(ICompositeIndex compositeIndex, Type classType, object objectToSave, Int64 primaryKey)
        {
            var indexKeys = GetCompositeValues(compositeIndex, classType, objectToSave);
            compositeIndex.Update(primaryKey, indexKeys as List<object>);
        }

        /// <summary>
        /// Get the object values for the index of values.  Eg Composite Multi Index or Multi column or Multi Value or Multi-Field
        /// </summary>
        /// <param name="compositeIndex"></param>
        /// <param name="type">The classType</param>
        /// <param name="obj">The object</param>
        /// <returns></returns>
        public List<object> GetCompositeValues(ICompositeIndex compositeIndex, Type type, object obj)
        {
            // Values are read in the order of the Properties list. For example, Properties
            // ["Last", "First"] on a record with Last "Lee" and First "Ann" gives ["Lee", "Ann"].
            // A null property value stays as a null element in the list.
            return compositeIndex.Properties.Select(prop => GetValue(type, obj, prop)).ToList();
        }

        /// <summary>
        /// Save the cached indexes which are dirty
        /// </summary>
        public void SaveDirtyIndexes()
        {
            // This loops over a copy of the cache list, so the loop is not affected if the cached
            // list is replaced or grows while a save runs.
            foreach (var localCachedTableIndex in _provider.Indexes.ToList())
            {
                if (localCachedTableIndex.IsDirty)
                {
                    // The flag is cleared before saving, so the stored copy is recorded as not
                    // dirty.
                    localCachedTableIndex.IsDirty = false;
                    _provider.DatabaseReference.Save(localCachedTableIndex);
                }
            }
        }

        /// <summary>
        /// Clear the local index cache
        /// </summary>
        public void ResetIndexCache()
        {
            // This replaces the list instead of clearing it. Unsaved dirty tables are lost, so
            // call SaveDirtyIndexes first if their changes must persist.
            _provider.Indexes = new List<TableIndex>();
        }
    }
}
