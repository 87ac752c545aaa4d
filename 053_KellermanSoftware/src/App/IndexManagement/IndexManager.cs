/*
 * Keeps an in-memory cache of each table's index collection, a TableIndex keyed by the database's
 * table id, and routes index creation, removal, querying, rebuilding and per-record upkeep through
 * it. Most methods first turn a type into a table id with Database.GetTableId and then call
 * GetTableIndex, which returns the cached TableIndex or loads one from the database (or makes an
 * empty one) before caching it. InsertRecord, UpdateRecordInIndexes and DeleteRecordFromIndexes
 * change indexes in memory and do not save or mark tables dirty themselves. Saving happens through
 * SaveIfDirty, SaveDirtyTables, or the direct saves in the add and remove methods. Single and
 * composite indexes are told apart by interface casts, and their values are read from objects by
 * property name through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using KellermanSoftware.NinjaDatabasePro;

namespace App.IndexManagement
{
    /// <summary>
    /// A class to track all the indexes
    /// </summary>
    internal sealed class IndexManager
    {
        internal static char[] Delimiters;

        /// <summary>
        /// Holds both the cached list and the database reference; the two private properties read
        /// and write through it, so replacing the list in ResetTables replaces it inside the state.
        /// </summary>
        private IndexContext.State _state;

        #region Constructor

        //We need a database to work with
        public IndexManager(NinjaDbPro db)
        {
            // The state must exist first, because the TableIndexes and Database setters below both
            // write into it.
            _state = new IndexContext.State();

            //Start with no indexes in memory
            TableIndexes = new List<TableIndex>();
            Database = db;
        }
        #endregion

        #region Properties

        /// <summary>
        /// One entry per table id, added by GetTableIndex on first access; lookups scan the list
        /// linearly by Id.
        /// </summary>
        private List<TableIndex> TableIndexes
        {
            get { return _state.Indexes; }
            set { _state.Indexes = value; }
        }

        private NinjaDbPro Database
        {
            get { return _state.Database; }
            set { _state.Database = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clears out all lazy loaded properties for each index
        /// </summary>
        public void ClearAllLazyValues()
        {
            // Only tables already in the cache are visited; a table whose indexes were never
            // loaded is not touched.
            foreach (TableIndex tableIndex in TableIndexes)
            {
                foreach (IIndex index in tableIndex.Indexes)
                {
                    index.ClearLazyLoadedValues();
                }
            }
        }

        /// <summary>
        /// Clears the lazy loaded values for a specific index
        /// </summary>
        public void ClearTypeLazyValues<T>(string indexName) where T : class, new()
        {
            // GetIndexByName throws when the name is missing, so index is never null here.
            var index = GetIndexByName<T>(indexName);
            index.ClearLazyLoadedValues();
        }

        /// <summary>
        /// Delete all the indexes for a type
        /// </summary>
        public void DeleteTypeIndexes(Type type)
        {
            // The stored TableIndex uses the table id as its key, the same id GetTableIndex loads
            // it by.
            int id = Database.GetTableId(type);
            Database.Delete<TableIndex>(id);
            // The whole cache is dropped, not just this table, so every table reloads from the
            // database on next access; any dirty table not saved beforehand is dropped with it.
            ResetTables();
        }

        /// <summary>
        /// Returns all object ids sorted by the index descending
        /// </summary>
        public List<long> GetPrimaryKeysDescending<T>(string indexName) where T : class, new()
        {
            var index = GetIndexByName<T>(indexName);
            return index.GetAllPrimaryKeysDescending();
         }

        /// <summary>
        /// Resolves the type to its table id, loads or reuses that table's index set and matches
        /// the name exactly (case-sensitive), throwing rather than returning null when nothing
        /// matches.
        /// </summary>
        private IIndex GetIndexByName<T>(string indexName) where T : class, new()
        {
            Type type = typeof(T);
            string errMsg = String.Format("NinjaDatabase failed to find the index of {0} on {1}", type.Name, indexName);

            int id = Database.GetTableId(type);
            TableIndex tableIndex = GetTableIndex(id);
            var index = tableIndex.Indexes.FirstOrDefault(p => p.IndexName == indexName);

            if (index == null)
            {
                throw new NinjaDbProException(errMsg);
            }

            return index;
        }

        /// <summary>
        /// Returns all object ids sorted by the index
        /// </summary>
        public List<long> GetPrimaryKeys<T>(string indexName) where T : class, new()
        {
            var index = GetIndexByName<T>(indexName);
            return index.GetAllPrimaryKeys();
        }

        /// <summary>
        /// List all of the values for a given single index
        /// </summary>
        public List<SingleIndexRecord<T, TIndex>> QuerySingleIndex<T, TIndex>(string indexName) where T : class, new()
        {
            var index = GetIndexByName<T>(indexName);
            var singleIndex = index as BaseSingleIndex<T, TIndex>;

            // The cast yields null unless the index is a BaseSingleIndex with exactly these type
            // arguments; for example, an index built with TIndex int and queried with TIndex long
            // fails here, because generic class casts need identical type arguments.
            if (!(singleIndex is BaseSingleIndex<T, TIndex>))
            {
                throw new NinjaDbProException("NinjaDatabase Failed to find a single index named " + indexName + " for type " + typeof(BaseSingleIndex<,>).FullName);
            }

            return singleIndex.Query();
        }

        /// <summary>
        /// List all of the values of a composite index
        /// </summary>
        public List<CompositeIndexRecord<T>> QueryCompositeIndex<T>(string indexName) where T : class, new()
        {
            var index = GetIndexByName<T>(indexName);
            var compositeIndex = index as BaseCompositeIndex<T>;

            // As with single indexes, the cast only succeeds for an index whose T matches exactly.
            if (!(compositeIndex is BaseCompositeIndex<T>))
            {
                throw new NinjaDbProException("NinjaDatabase Failed to find a composite index named " + indexName + " for type " + typeof(BaseCompositeIndex<T>));
            }


            return compositeIndex.Query();
        }

        /// <summary>
        /// Use the index to query for all occurances of data
        /// </summary>
        public List<SingleIndexRecord<T, TIndex>> GetSingleIndexExactMatch<T, TIndex>(string indexName, TIndex indexValue) where T : class, new()
        {
            var index = GetIndexByName<T>(indexName);
            var singleIndex = index as BaseSingleIndex<T, TIndex>;

            if (!(singleIndex is BaseSingleIndex<T, TIndex>))
            {
                throw new NinjaDbProException("NinjaDatabase Failed to find a single index named " + indexName + " for type " + typeof(BaseSingleIndex<,>).FullName);
            }

            // Returns a list because several objects can share one indexed value.
            return singleIndex.GetIndexRecordExactMatch(indexValue);
        }


        /// <summary>
        /// Use the index to query for all occurances of data
        /// </summary>
        public List<CompositeIndexRecord<T>> GetCompositeIndexExactMatch<T>(string indexName, List<object> indexValues) where T : class, new()
        {
            var index = GetIndexByName<T>(indexName);
            var compositeIndex = index as BaseCompositeIndex<T>;

            if (!(compositeIndex is BaseCompositeIndex<T>))
            {
                throw new NinjaDbProException("NinjaDatabase Failed to find a composite index named " + indexName + " for type " + typeof(BaseCompositeIndex<T>));
            }

            // Stored composite keys are built by BuildCompositeKey in the order of the index's
            // Properties list.
            return compositeIndex.GetIndexRecordExactMatch(indexValues);
        }

        /// <summary>
        /// Delete a single named index
        /// </summary>
        public void RemoveIndex(Type type, string indexName)
        {
            int id = Database.GetTableId(type);
            TableIndex tableIndex = GetTableIndex(id);
            // Unlike GetIndexByName, a missing name is not an error here; the method then does
            // nothing.
            var currentIndex = tableIndex.Indexes.FirstOrDefault(p => p.IndexName == indexName);

            if (currentIndex != null)
            {
                tableIndex.Indexes.Remove(currentIndex);
                // The flag is cleared because the table is saved or deleted right below, so a
                // later SaveIfDirty will not save it a second time.
                tableIndex.IsDirty = false;

                // When the last index is removed, the stored TableIndex is deleted instead of
                // saving an empty one; the object stays in the cache with an empty list.
                if (tableIndex.Indexes.Count == 0)
                {
                    Database.Delete<TableIndex>(tableIndex);
                }
                else
                {
                    Database.Save<TableIndex>(tableIndex);
                }
            }
        }

        /// <summary>
        /// Deletes this index and rebuilds it from the table of data
        /// </summary>
        public void RebuildIndex<T>(string indexName) where T : class, new()
        {
            // Fetched first so that an unknown name throws before any loading or clearing takes
            // place.
            var index = GetIndexByName<T>(indexName);

            Type type = typeof(T);
            int id = Database.GetTableId(type);
            TableIndex tableIndex = GetTableIndex(id);
            
            // The key is read by reflection and converted to long, so an int key of 42 becomes
            // 42L.
            PropertyInfo primaryKeyInfo = NinjaDbPro.GetPrimaryKeyProperty(type);

            var objects = Database.LoadAll<T>() as List<T>;

            // Emptying the index before reinserting means entries for deleted or changed objects
            // do not survive the rebuild.
            index.Clear();

            // At most one path is taken per object; an index implementing neither interface stays
            // cleared and empty.
            ISingleIndex singleIndex = index as ISingleIndex;
            ICompositeIndex compositeIndex = index as ICompositeIndex;

            foreach (T obj in objects)
            {
                long id2 = Convert.ToInt64(primaryKeyInfo.GetValue(obj, null));

                if (singleIndex != null)
                {
                    InsertIntoSingleIndex(singleIndex, type, obj, id2);
                }
                else if (compositeIndex is ICompositeIndex)
                {
                    InsertIntoCompositeIndex(compositeIndex, type, obj, id2);
                }
            }

            // Forced dirty so that SaveIfDirty writes the rebuilt content.
            tableIndex.IsDirty = true;
            SaveIfDirty(id);

        }

        /// <summary>
        /// Delete all the indexes and rebuild them all from the table of data
        /// </summary>
        public void RebuildTypeIndexes<T>() where T : class, new()
        {
            Type type = typeof(T);
            int id = Database.GetTableId(type);
            TableIndex tableIndex = GetTableIndex(id);

            PropertyInfo primaryKeyInfo = NinjaDbPro.GetPrimaryKeyProperty(type);

            object objects = Database.LoadAll<T>();

            //Clean out anything we already have
            foreach (IIndex index in tableIndex.Indexes)
            {
                // Every index is emptied before any insert, so each object ends up in each index
                // once.
                index.Clear();
            }

            // One pass over the objects, with each object inserted into every index of the table.
            foreach (T obj in (List<T>) objects)
            {
                long id2 = Convert.ToInt64(primaryKeyInfo.GetValue(obj, null));

                foreach (IIndex index in tableIndex.Indexes)
                {
                    ISingleIndex singleIndex = index as ISingleIndex;
                    ICompositeIndex compositeIndex = index as ICompositeIndex;
                    // The single check comes first, so an index implementing both interfaces is
                    // treated as a single index.
                    if (singleIndex is ISingleIndex)
                    {
                        InsertIntoSingleIndex(singleIndex, type, obj, id2);
                    }
                    else if (compositeIndex is ICompositeIndex)
                    {
                        InsertIntoCompositeIndex(compositeIndex, type, obj, id2);
                    }
                }

            }

            // Forced dirty so that SaveIfDirty always saves the rebuilt set.
            tableIndex.IsDirty = true;
            SaveIfDirty(id);
        }

        /// <summary>
        /// Create an index using a custom IIndex type
        /// </summary>
        public void AddSingleIndex<TType, TData>(BaseSingleIndex<TType, TData> indexToCreate) where TType : class, new()
        {
            Type type = typeof(TType);
            int id = Database.GetTableId(type);
            // Loaded before validation so that the duplicate check also sees indexes already
            // stored in the database.
            TableIndex tableIndex = GetTableIndex(id);

            if (String.IsNullOrEmpty(indexToCreate.IndexName))
            {
                throw new NinjaDbProException("Unable to create index because IndexName is empty");
            }

            // Index names must be unique within a table; the comparison is exact and
            // case-sensitive.
            if (tableIndex.Indexes.Any(p => p.IndexName == indexToCreate.IndexName))
            {
                throw new NinjaDbProException("Unable to create index because " + indexToCreate.IndexName + " already exists for type " + type.Name);
            }

            // The single property goes through the same validation path as a composite index's
            // list.
            ValidateIndexProperties(indexToCreate, type, new string[] { indexToCreate.PropertyName });
            indexToCreate.ClassName = type.Name;
            // Needed because every index in a loaded TableIndex is given this reference, and a new
            // one must match.
            indexToCreate.DatabaseReference = Database;

            tableIndex.Indexes.Add(indexToCreate);
            // Cleared because the table is saved directly below.
            tableIndex.IsDirty = false;

            // Only for a table's first index is the save wrapped with auto-commit switched on;
            // afterwards auto-commit is set off regardless of its earlier setting, while later
            // additions save without changing it.
            if (tableIndex.Indexes.Count == 1)
            {
                Database.SetAutoCommit(true);
                Database.Save<TableIndex>(tableIndex);
                Database.SetAutoCommit(false);
            }
            else
            {
                Database.Save<TableIndex>(tableIndex);
            }
        }

        /// <summary>
        /// Create a single index for this type 
        /// </summary>
        public void CreateSingleIndex<T, TData>(string indexName, string propertyName, IndexStyle style) where T : class, new()
        {
            // Nothing on this path inserts existing rows into the new index; RebuildIndex does
            // that.
            var test = new SingleIndex<T, TData>();
            test.IndexName = indexName;
            test.PropertyName = propertyName;
            test.Style = style;

            AddSingleIndex(test);
        }

        /// <summary>
        /// Create an index using a custom IIndex type
        /// </summary>
        public void AddCompositeIndex<TType>(BaseCompositeIndex<TType> indexToCreate) where TType : class, new()
        {
            Type type = typeof(TType);
            int id = Database.GetTableId(type);
            TableIndex tableIndex = GetTableIndex(id);

            if (String.IsNullOrEmpty(indexToCreate.IndexName))
            {
                throw new NinjaDbProException("Unable to create index because IndexName is empty");
            }

            if (tableIndex.Indexes.Any(p => p.IndexName == indexToCreate.IndexName))
            {
                throw new NinjaDbProException("Unable to create index because " + indexToCreate.IndexName + " already exists for type " + type.Name);
            }

            ValidateIndexProperties(indexToCreate, type, indexToCreate.Properties);
            indexToCreate.ClassName = type.Name;
            indexToCreate.DatabaseReference = Database;

            tableIndex.Indexes.Add(indexToCreate);
            tableIndex.IsDirty = false;

            if (tableIndex.Indexes.Count == 1)
            {
                Database.SetAutoCommit(true);
                Database.Save<TableIndex>(tableIndex);
                Database.SetAutoCommit(false);
            }
            else
            {
                Database.Save<TableIndex>(tableIndex);
            }
        }


        /// <summary>
        /// Create a composite index for this type 
        /// </summary>
        public void CreateCompositeIndex<T>(string indexName, List<string> properties, IndexStyle style) where T : class, new()
        {
            var test = new CompositeIndex<T>();
            test.IndexName = indexName;
            // The caller's list is assigned as is, and its order sets the order of values in every
            // composite key.
            test.Properties = properties;
            test.Style = style;

            AddCompositeIndex(test);
        }

        /// <summary>
        /// Throws on the first bad name; an empty property list passes without error.
        /// </summary>
        private void ValidateIndexProperties(IIndex index, Type type, IEnumerable<string> strings)
        {
            foreach (string property in strings)
            {
                // A null or empty name gets its own message, since no property can carry it.
                if (string.IsNullOrEmpty(property))
                {
                    string errMsg = String.Format("NinjaDatabase failed to find a property named empty on type {0} for index {1}. Make sure the property name is the same as on the object.", type.Name, index.IndexName);
                    throw new NinjaDbProException(errMsg);
                }

                // Looks in the database's cached property list by exact name; null means no such
                // property.
                var info = GetPropertyInfo(type, property);
                if (info == null)
                {
                    string errMsg = String.Format("NinjaDatabase failed to find a property named {0} on type {1} for index {2}. Make sure the property name is the same as on the object.", property, type.Name, index.IndexName);
                    throw new NinjaDbProException(errMsg);
                }
            }
        }

        /// <summary>
        /// Returns a single index for a type by name. Reads all indexes of the type into memory.
        /// </summary>
        public IIndex FindIndexByName(int id, string indexName)
        {
            // Returns null when the name is missing, unlike GetIndexByName, and takes a table id
            // rather than a type.
            var tableIndex = GetTableIndex(id);
            return tableIndex.Indexes.FirstOrDefault(p => p.IndexName == indexName);
        }

        /// <summary>
        /// Return a list of all indexes for a type
        /// </summary>
        public List<string> GetIndexNames(int id)
        {
            var tableIndex = GetTableIndex(id);
            var indexes = tableIndex.Indexes;
            // Names come back in stored order; a table without indexes gives an empty list,
            // because GetTableIndex supplies an empty TableIndex.
            return indexes.Select(p => p.IndexName).ToList();
        }

        /// <summary>
        /// Returns the indexes of a table, loading them from the database when not yet in memory.
        /// </summary>
        private TableIndex GetTableIndex(int id)
        {
            //See if its alerady in our index list
            TableIndex match = TableIndexes.FirstOrDefault(p => p.Id == id);
            if (match is TableIndex)
            {
                return match;
            }

            //See if its in the database
            var foundIndex = Database.Load<TableIndex>(id);
            // With no stored row, a new empty TableIndex with this id is created; it is cached but
            // not saved until something saves it.
            if (!(foundIndex is TableIndex))
            {
                foundIndex = new TableIndex();
                foundIndex.Id = id;
            }

            //Setup the database reference
            foreach (IIndex index in foundIndex.Indexes)
            {
                // Every index, loaded or new, is pointed at the current database before anyone
                // uses it.
                index.DatabaseReference = Database;
            }

            // Cached so later calls reuse the same object and changes build up in memory until
            // saved.
            TableIndexes.Add(foundIndex);
            return foundIndex;
        }

        /// <summary>
        /// Remove references to the index for an object id (for example deleted from database)
        /// </summary>
        public void DeleteRecordFromIndexes(int id2, long objectId)
        {
            // id2 is the table id and objectId is the primary key; the table's live list is walked
            // and nothing is saved here.
            TableIndex tableIndex = GetTableIndex(id2);
            var originalIndexCopies = tableIndex.Indexes;

            //Remove the index from each index
            foreach (IIndex index in originalIndexCopies)
            {
                index.Delete(objectId);
            }
        }

        /// <summary>
        /// Loads the table if needed; a clean table is left untouched.
        /// </summary>
        public void SaveIfDirty(int id)
        {
            TableIndex tableIndex = GetTableIndex(id);

            if (tableIndex.IsDirty)
            {
                // The flag is cleared before Save, so the save does not see the table as still
                // dirty.
                tableIndex.IsDirty = false;

                //Save the index
                Database.Save<TableIndex>(tableIndex);
            }
        }

        /// <summary>
        /// Returns null when the type has no property of that name.
        /// </summary>
        private PropertyInfo GetPropertyInfo(Type type, string propName)
        {
            var properties = NinjaDbPro.GetCachedProperties(type);

            //Find the property?
            return properties.FirstOrDefault(p => p.Name == propName);
        }

        private object GetValue(Type type, object obj, string propName)
        {
            var info = GetPropertyInfo(type, propName);
            // Assumes the name exists, as ValidateIndexProperties checked when the index was
            // added.
            return info.GetValue(obj, null);
        }

        /// <summary>
        /// Add a newly saved object to every index of its type
        /// </summary>
        public void InsertRecord(Type type, object obj, long id)
        {
            // Resolves the table id from the type, whereas UpdateRecordInIndexes and
            // DeleteRecordFromIndexes are given the id directly.
            int tableId = Database.GetTableId(type);
            TableIndex tableIndex = GetTableIndex(tableId);

            foreach (IIndex index in tableIndex.Indexes)
            {
                var singleIndex = index as ISingleIndex;
                if (singleIndex != null)
                {
                    InsertIntoSingleIndex(singleIndex, type, obj, id);
                }
                else
                {
                    var compositeIndex = index as ICompositeIndex;
                    if (compositeIndex != null)
                    {
                        InsertIntoCompositeIndex(compositeIndex, type, obj, id);
                    }
                }
            }
        }

        private void InsertIntoSingleIndex(ISingleIndex singleIndex, Type type, object obj, long id)
        {
            // The property value is passed as object; a null value is passed on as null.
            object tempValue = GetValue(type, obj, singleIndex.PropertyName);
            singleIndex.Insert(id, tempValue);
        }

        private void InsertIntoCompositeIndex(ICompositeIndex compositeIndex, Type type, object obj, long id)
        {
            var values = BuildCompositeKey(compositeIndex, type, obj);
            compositeIndex.Insert(id, values);
        }

        /// <summary>
        /// Update indexes after a Save
        /// </summary>
        public void UpdateRecordInIndexes(int id, Type type, object obj, long id2)
        {
            // id is the table id and id2 the object's primary key; each index gets the object's
            // current value, and how the old entry is replaced is up to the index's own Update.
            TableIndex tableIndex = GetTableIndex(id);
            var originalIndexCopies = tableIndex.Indexes;

            foreach (var index2 in originalIndexCopies)
            {
                var singleIndex = index2 as ISingleIndex;
                if (singleIndex is ISingleIndex)
                {
                    Update(singleIndex, type, obj, id2);
                }
                else
                {
                    ICompositeIndex compositeIndex = index2 as ICompositeIndex;
                    if (compositeIndex is ICompositeIndex)
                    {
                        UpdateComposite(compositeIndex,  type, obj, id2);
                    }
                }
            }
        }

        private void Update(ISingleIndex index, Type type, object obj, long id)
        {
            //Get the value at the chosen index
            object tempValue = GetValue(type, obj, index.PropertyName);
            index.Update(id, tempValue);
        }

        private void UpdateComposite(ICompositeIndex index, Type type, object obj, long id)
        {
            //Get the value at the chosen index
            var values = BuildCompositeKey(index, type, obj);
            index.Update(id, values);
        }

        /// <summary>
        /// Returns a list of the obj values that match the index properties
        /// </summary>
        public List<object> BuildCompositeKey(ICompositeIndex index, Type type, object obj)
        {
            // Values come in Properties order; for Properties ["LastName", "FirstName"] and a
            // person object the result is [its LastName, its FirstName].
            return index.Properties.Select(propName => GetValue(type, obj, propName)).ToList();
        }

        /// <summary>
        /// Save all the indexes that are dirty
        /// </summary>
        public void SaveDirtyTables()
        {
            //We might be iterating with foreach, so this is needed
            var localList = TableIndexes.ToList();

            // Each dirty table is saved once, with its flag cleared before the save.
            foreach (TableIndex tableIndex in localList)
            {
                if (tableIndex.IsDirty)
                {
                    tableIndex.IsDirty = false;

                    //Save the index                
                    Database.Save<TableIndex>(tableIndex);
                }
            }
        }

        /// <summary>
        /// Call when a database is closed
        /// </summary>
        public void ResetTables()
        {
            // Only the list inside the state is replaced; TableIndex objects held elsewhere still
            // exist, but GetTableIndex will load fresh copies instead of finding them.
            this.TableIndexes = new List<TableIndex>();
        }


        #endregion
    }
}
