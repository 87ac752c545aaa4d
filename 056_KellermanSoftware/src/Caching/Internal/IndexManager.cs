/*
 * Keeps the secondary indexes of each table in step with its records and answers lookups against
 * them. All indexes of one table live in a single TableIndex, found by table id through
 * GetTableIndex. It serves that TableIndex from the in-memory tableIndexes cache, or else loads it
 * from, or creates it for, the NinjaDbPro held in owner.Ⴈ. Create and Add methods validate an
 * index, register it and save its TableIndex at once. InsertIntoIndexes, UpdateIndexes and
 * DeleteFromIndexes change index contents in memory and leave persisting to SaveIfDirty or
 * SaveDirtyIndexes. Query and lookup methods resolve an index by name for type T and cast it to
 * the single or composite shape the caller asks for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.NinjaDatabasePro;
using System.Reflection;
using System.ComponentModel;
namespace Caching.Internal
{
    internal sealed class IndexManager
    {
        internal static byte[] byteBuffer;
        /// <summary>
        /// Cache of per-table index sets, at most one entry per table id as long as entries are
        /// added only through GetTableIndex; filled lazily there and thrown away by
        /// ResetTableIndexes.
        /// </summary>
        List<TableIndex> tableIndexes = new List<TableIndex>();
        /// <summary>
        /// Every GetTableId, Load, LoadAll, Save and Delete call in this class goes through
        /// owner.Ⴈ, which the constructor sets to the NinjaDbPro passed in.
        /// </summary>
        ObjectArrayStringSerializer.Owner owner;
        public IndexManager(NinjaDbPro database)
        {
            owner.Ⴈ = database;
        }
        public void ClearAllLazyValues()
        {
            // Touches only the tables already in the cache; tables never looked up since the last
            // reset are not visited.
            foreach (TableIndex tableIndex in tableIndexes)
                foreach (IIndex index in tableIndex.Indexes)
                    index.ClearLazyLoadedValues();
        }
        public void ClearLazyValues<T>(string indexName) where T : class ,new()
        {
            IIndex index = GetIndex<T>(indexName);         
            index.ClearLazyLoadedValues();
        }
        public void DropTableIndex(System.Type type)
        {
            // Deletes the stored TableIndex for the table, then drops the whole cache, so the next
            // lookup for any table reloads from storage. Cached entries still marked dirty are
            // discarded without being saved.
            var tableId = owner.Ⴈ.GetTableId(type);
            owner.Ⴈ.Delete<TableIndex>(tableId);
            ResetTableIndexes();
        }
        public List<long> GetPrimaryKeysDescending<T>(string indexName) where T : class ,new()
        {
            IIndex index = GetIndex<T>(indexName);           
            return index.GetAllPrimaryKeysDescending();

        }
        /// <summary>
        /// Shared lookup for the public query methods. It resolves T to a table id, gets that
        /// table's TableIndex and picks the index whose IndexName matches exactly (case-sensitive).
        /// A missing name leaves found null, which fails the IIndex test and raises
        /// NinjaDbProException.
        /// </summary>
        private IIndex GetIndex<T>(string indexName) where T : class ,new()
        {
            System.Type type = typeof(T);
            string message = string.Format(ErrorMessages.Ⴀ(29, 28, 768444286, 4), type.Name, indexName);
            var tableId = owner.Ⴈ.GetTableId(type);
            var tableIndex = GetTableIndex(tableId);
            var found = tableIndex.Indexes.FirstOrDefault(index => index.IndexName == indexName);
            if (!(found is IIndex))
                throw new NinjaDbProException(message);
            return found as IIndex;
        }
        public List<long> GetPrimaryKeys<T>(string indexName) where T : class ,new()
        {
            IIndex index = GetIndex<T>(indexName);
            return index.GetAllPrimaryKeys();
        }
        public List<SingleIndexRecord<T, TValue>> QuerySingleIndex<T, TValue>(string indexName) where T : class ,new()
        {
            IIndex index = GetIndex<T>(indexName);
                         
            // The as-cast needs the exact generic arguments the index was created with. An index
            // built with TValue int and queried with TValue long yields null here, which leads to
            // the exception below.
            BaseSingleIndex<T, TValue> singleIndex = index as BaseSingleIndex<T, TValue>;
            if (singleIndex == null)
                throw new NinjaDbProException(RecordCache.DecodeString('«', 1, 1245009784) + indexName + KellermanSoftware.NinjaDatabasePro.Constraint.DefaultValueAttribute.DeriveKey(null, 1669729161, 0, 9));
            return singleIndex.Query();
        }
        public List<CompositeIndexRecord<T>> QueryCompositeIndex<T>(string indexName) where T : class ,new()
        {
            IIndex index = GetIndex<T>(indexName);

            BaseCompositeIndex<T> compositeIndex = index as BaseCompositeIndex<T>;
            if (compositeIndex == null)
                throw new NinjaDbProException(RecordCache.DecodeString('©', 6, 1245009791) + indexName + MemoryStorageStream.DecodeString(null, null, 3, 871896058));
            return compositeIndex.Query();
        }
        public List<SingleIndexRecord<T, TValue>> GetSingleIndexByValue<T, TValue>(string indexName, TValue value) where T : class ,new()
        {
            object index = GetIndex<T>(indexName);

            // As in QuerySingleIndex, a TValue that differs from the one the index was built with
            // makes singleIndex null, so the check below throws rather than searching.
            BaseSingleIndex<T, TValue> singleIndex = index as BaseSingleIndex<T, TValue>;
            if (!(singleIndex is BaseSingleIndex<T, TValue>))
                throw new NinjaDbProException(RecordCache.DecodeString('\u000E', 1, 1245009784) + indexName + Segment.DecodeString(1005590378, 8, 7));
            return singleIndex.GetIndexRecordExactMatch(value);
        }
        public List<CompositeIndexRecord<T>> GetCompositeIndexByValues<T>(string indexName, List<object> values) where T : class ,new()
        {
            object index = GetIndex<T>(indexName);

            BaseCompositeIndex<T> compositeIndex = index as BaseCompositeIndex<T>;
            if (compositeIndex == null)
                throw new NinjaDbProException(RecordCache.DecodeString('9', 0, 1245009785) + indexName + RecordCache.DecodeString('0', 2, 1245009740));
            // The values list is passed through unchanged; how its entries line up with the
            // index's Properties is left to GetIndexRecordExactMatch.
            return compositeIndex.GetIndexRecordExactMatch(values);
        }
        /// <summary>
        /// Does nothing when the table has no index with that name.
        /// </summary>
        public void RemoveIndex(System.Type type, string indexName)
        {
            var tableId = owner.Ⴈ.GetTableId(type);
            var tableIndex = GetTableIndex(tableId);

            var found = ((TableIndex)tableIndex).Indexes.FirstOrDefault(index => index.IndexName == indexName);
            // The change is persisted right away, so the dirty flag is cleared rather than set.
            // When the last index goes, the stored TableIndex record is deleted, but the now empty
            // TableIndex stays in the cache.
            if (found != null)
            {
                ((TableIndex)tableIndex).Indexes.Remove(found);
                ((TableIndex)tableIndex).IsDirty = false;
                //Delete entire table if no indexes
                if (((TableIndex)tableIndex).Indexes.Count == 0)
                    owner.Ⴈ.Delete<TableIndex>(((TableIndex)tableIndex));
                else
                    owner.Ⴈ.Save<TableIndex>(((TableIndex)tableIndex));
            }
        }
        public void RebuildIndex<T>(string indexName) where T : class, new()
        {
            // Throws through GetIndex before anything is cleared when the name is unknown, so a
            // bad name leaves the index as it was.
            var index = GetIndex<T>(indexName);
            System.Type type = typeof(T);
            var tableId = owner.Ⴈ.GetTableId(type);
            var tableIndex = GetTableIndex(tableId);
            var primaryKey = NinjaDbPro.GetPrimaryKeyProperty(type);
            // Every stored record of T is loaded and fed to the cleared index, so the rebuild
            // costs one full table load.
            var items = owner.Ⴈ.LoadAll<T>();
            index.Clear();
            var singleIndex = index as ISingleIndex;
            var compositeIndex = index as ICompositeIndex;
            foreach (T item in items)
            {
                // The primary key property is read by reflection and widened with Convert.ToInt64;
                // an int key of 42 becomes 42L.
                long id = Convert.ToInt64(((PropertyInfo)primaryKey).GetValue(item, null));
                if (singleIndex != null)
                    InsertSingle(singleIndex, type, item, id);
                else if (compositeIndex != null)
                    InsertComposite(compositeIndex as ICompositeIndex, type, item, id);
            }
            ((TableIndex)tableIndex).IsDirty = true;            
            // IsDirty is forced true just before, so this always saves the TableIndex and clears
            // the flag.
            SaveIfDirty(tableId);
        }
        /// <summary>
        /// Clears every index of the table first, then makes one pass over all records and inserts
        /// each record into every index. The records are loaded only once, however many indexes the
        /// table has.
        /// </summary>
        public void RebuildAllIndexes<T>() where T : class,new()
        {
            System.Type type = typeof(T);
            var tableId = owner.Ⴈ.GetTableId(type);
            var tableIndex = GetTableIndex(tableId);
            System.Reflection.MemberInfo primaryKey = NinjaDbPro.GetPrimaryKeyProperty(type);
            var items = owner.Ⴈ.LoadAll<T>();
            foreach (IIndex index in ((TableIndex)tableIndex).Indexes)
                index.Clear();

            foreach (T item in items)
            {
                long id = Convert.ToInt64(((PropertyInfo)primaryKey).GetValue(item, null));
                foreach (IIndex index in ((TableIndex)tableIndex).Indexes)
                {
                    var singleIndex = index as ISingleIndex;
                    var compositeIndex = index as ICompositeIndex;

                    // Indexes that are neither ISingleIndex nor ICompositeIndex are cleared above
                    // but receive no entries.
                    if (singleIndex != null)
                        InsertSingle(singleIndex, type, item, id);
                    else if (compositeIndex != null)
                        InsertComposite(compositeIndex, type, item, id);
                }
            }
            ((TableIndex)tableIndex).IsDirty = true;
            SaveIfDirty(tableId);
        }
        public void AddSingleIndex<T, TValue>(BaseSingleIndex<T, TValue> index) where T : class, new()
        {
            var type = typeof(T);
            var tableId = owner.Ⴈ.GetTableId(type as System.Type);
            var tableIndex = GetTableIndex(tableId);
            // Names must be non-empty and unique within the table. Uniqueness uses string ==, so
            // "Name" and "name" count as different indexes.
            if (string.IsNullOrEmpty(index.IndexName))
                throw new NinjaDbProException(ErrorMessages.Ⴀ(20, 1, 768444314, 1));

            if (((TableIndex)tableIndex).Indexes.Any(existing => existing.IndexName == index.IndexName))
                throw new NinjaDbProException(string.Format(MyDocumentsDatabase.Ⴗ(830378414, 7, '`'), index.IndexName, ((Type)type).Name));

            // Fails unless PropertyName is non-empty and matches, case-sensitively, one of the
            // type's cached properties.
            ValidateProperties(index, type as System.Type, new string[] { index.PropertyName });
            ((BaseSingleIndex<T, TValue>)index).ClassName = ((Type)type).Name;
            // The index keeps a reference to the database so later operations on it can reach
            // storage; GetTableIndex sets the same reference on indexes it loads.
            index.DatabaseReference = owner.Ⴈ;
            ((TableIndex)tableIndex).Indexes.Add(index);
            ((TableIndex)tableIndex).IsDirty = false;
            //If this is the first index, do a complete save to the database
            if (((TableIndex)tableIndex).Indexes.Count == 1)
            {
                // Only the save of a table's first index is wrapped in SetModified(true) and
                // SetModified(false); later additions save with a plain Save.
                owner.Ⴈ.SetModified(true);
                // The index is already in the cached list at this point, so if this Save throws,
                // memory still holds the new index while storage does not.
                owner.Ⴈ.Save<TableIndex>(((TableIndex)tableIndex));
                owner.Ⴈ.SetModified(false);
            }
            else
                owner.Ⴈ.Save<TableIndex>(tableIndex as TableIndex);
        }
        public void CreateSingleIndex<T, TValue>(string indexName, string propertyName, IndexStyle style) where T : class ,new()
        {
            // Builds a concrete SingleIndex from the arguments and hands it to AddSingleIndex,
            // which does all validation and saving.
            BaseSingleIndex<T, TValue> index = new SingleIndex<T, TValue>();
            ((SingleIndex<T, TValue>)index).IndexName = indexName;
            ((SingleIndex<T, TValue>)index).PropertyName = propertyName;
            ((BaseSingleIndex<T, TValue>)index).Style = style;
            AddSingleIndex((SingleIndex<T, TValue>)index);
        }

        public void AddCompositeIndex<T>(BaseCompositeIndex<T> index) where T : class ,new()
        {
            MemberInfo type = typeof(T);
            var tableId = owner.Ⴈ.GetTableId(type as System.Type);
            var tableIndex = GetTableIndex(tableId);
            // Same sequence as AddSingleIndex: name check, duplicate check within the table,
            // property validation, then registration and an immediate save.
            if (string.IsNullOrEmpty(index.IndexName))
                throw new NinjaDbProException(ErrorMessages.Ⴀ(8, 11, 768444319, 4));
            if (((TableIndex)tableIndex).Indexes.Any(existing => existing.IndexName == index.IndexName))
                throw new NinjaDbProException(string.Format(MyDocumentsDatabase.Ⴗ(830378412, 5, 'Ñ'), index.IndexName, ((Type)type).Name));

            // Each name in Properties is checked; an empty or null entry, or a name with no
            // matching property on T, throws.
            ValidateProperties(index, type as System.Type, index.Properties);
            ((BaseCompositeIndex<T>)index).ClassName = type.Name;
            index.DatabaseReference = owner.Ⴈ;
            ((TableIndex)tableIndex).Indexes.Add(index);
            ((TableIndex)tableIndex).IsDirty = false;
            //If this is the first index, do a complete save to the database
            if (((TableIndex)tableIndex).Indexes.Count == 1)
            {
                owner.Ⴈ.SetModified(true);
                owner.Ⴈ.Save<TableIndex>(((TableIndex)tableIndex));
                owner.Ⴈ.SetModified(false);
            }
            else
                owner.Ⴈ.Save<TableIndex>(tableIndex as TableIndex);
        }

        public void CreateCompositeIndex<T>(string indexName, List<string> propertyNames, IndexStyle style) where T : class ,new()
        {
            // A null propertyNames list is passed on as Properties; validation of it happens in
            // AddCompositeIndex.
            var index = new CompositeIndex<T>();
            ((CompositeIndex<T>)index).IndexName = indexName;
            ((CompositeIndex<T>)index).Properties = propertyNames;
            ((BaseCompositeIndex<T>)index).Style = style;
            AddCompositeIndex(index as CompositeIndex<T>);
        }
        /// <summary>
        /// Checks names in order and stops at the first bad one. An empty name and an unknown name
        /// raise different messages, and matching against the cached properties is exact and
        /// case-sensitive.
        /// </summary>
        private void ValidateProperties(IIndex index, System.Type type, IEnumerable<string> propertyNames)
        {
            foreach (string propertyName in propertyNames)
            {
                if (string.IsNullOrEmpty(propertyName))
                    throw new NinjaDbProException(string.Format(Segment.DecodeString(1005590297, 6, 12), ((Type)type).Name, index.IndexName));
                if (!(GetProperty(type, propertyName) is PropertyInfo))
                    throw new NinjaDbProException(string.Format(ErrorMessages.Ⴀ(24, 4, 768444322, 6), propertyName, ((Type)type).Name, index.IndexName));
            }
        }
        /// <summary>
        /// Returns null instead of throwing when the name is absent. Unlike GetIndex, it takes a
        /// table id rather than a type.
        /// </summary>
        public IIndex FindIndexByName(int tableId, string indexName)
        {
            var tableIndex = GetTableIndex(tableId);
            return ((TableIndex)tableIndex).Indexes.FirstOrDefault(index => index.IndexName == indexName);
        }
        /// <summary>
        /// Names come back in the order the indexes sit in the table's Indexes list; a table with
        /// no indexes gives an empty list.
        /// </summary>
        public List<string> GetIndexNames(int tableId)
        {
            var tableIndex = GetTableIndex(tableId);
            List<string> names = new List<string>();
            
            List<IIndex> indexes = ((TableIndex)tableIndex).Indexes;
            foreach (IIndex index in indexes)
                names.Add(index.IndexName);

            return names;
        }
        /// <summary>
        /// Single entry point to the cache. A table id not yet cached is loaded from storage, or a
        /// fresh TableIndex is created for it when storage has none. Either way the result is
        /// cached, so repeated calls return the same object.
        /// </summary>
        private TableIndex GetTableIndex(int tableId)
        {
            var tableIndex = tableIndexes.FirstOrDefault(table => table.Id == tableId);
            if (tableIndex != null)
                return tableIndex as TableIndex;
            else
            {
                //First time this index type has been used, check to see if there are index(es) for it in the db
                tableIndex = owner.Ⴈ.Load<TableIndex>(tableId);
                if (tableIndex == null)
                {
                    // A newly created TableIndex is only cached here, not saved; it reaches
                    // storage only when one of the save paths runs for it.
                    tableIndex = new TableIndex();
                    ((TableIndex)tableIndex).Id = tableId;
                }
                // Loaded indexes need their database reference restored before use, which is why
                // this runs on every cache miss.
                foreach (IIndex index in ((TableIndex)tableIndex).Indexes)
                    index.DatabaseReference = owner.Ⴈ;
                tableIndexes.Add(tableIndex as TableIndex);
                return tableIndex as TableIndex;
            }
        }
        /// <summary>
        /// Removes the key from every index of the table in memory and does not save; persisting is
        /// left to SaveIfDirty or SaveDirtyIndexes.
        /// </summary>
        public void DeleteFromIndexes(int tableId, long primaryKey)
        {
            var tableIndex = GetTableIndex(tableId);
            foreach (IIndex index in ((TableIndex)tableIndex).Indexes)
                index.Delete(primaryKey);
        }
        /// <summary>
        /// Loads or creates the TableIndex if it is not cached. The flag is cleared before Save, so
        /// if Save throws the table is no longer marked dirty.
        /// </summary>
        public void SaveIfDirty(int tableId)
        {
            var tableIndex = GetTableIndex(tableId);
            //Save index if it is dirty after processed
            if (((TableIndex)tableIndex).IsDirty)
            {
                ((TableIndex)tableIndex).IsDirty = false;
                owner.Ⴈ.Save<TableIndex>((tableIndex as TableIndex));
            }
        }
        /// <summary>
        /// Looks the name up among NinjaDbPro's cached properties for the type by exact name and
        /// returns null when nothing matches.
        /// </summary>
        private PropertyInfo GetProperty(System.Type type, string propertyName)
        {
            var properties = NinjaDbPro.GetCachedProperties(type);
            var property = properties.FirstOrDefault(candidate => ((MemberInfo)candidate).Name == propertyName);
            return property;
        }

        /// <summary>
        /// Reads the named property's value from entity by reflection; used by every single and
        /// composite insert and update.
        /// </summary>
        private object GetPropertyValue(System.Type type, object entity, string propertyName)
        {
            var property = GetProperty(type, propertyName);
            return property.GetValue(entity, null);
        }
        /// <summary>
        /// Derives the table id from the type, then adds the entity under primaryKey to each single
        /// and composite index of that table in memory. Indexes of any other kind are skipped.
        /// </summary>
        public void InsertIntoIndexes(System.Type type, object entity, long primaryKey)
        {
            var tableId = owner.Ⴈ.GetTableId(type);
            var tableIndex = GetTableIndex(tableId);
            foreach (IIndex index in (tableIndex as TableIndex).Indexes)
            {
                var singleIndex = index as ISingleIndex;
                if (singleIndex != null)
                    InsertSingle(singleIndex, type, entity, primaryKey);
                else
                {
                    var compositeIndex = index as ICompositeIndex;
                    if (compositeIndex is ICompositeIndex)
                        InsertComposite(compositeIndex as ICompositeIndex, type, entity, primaryKey);
                }
            }
        }
        private void InsertSingle(ISingleIndex index, System.Type type, object entity, long primaryKey)
        {
            // A single index stores the value of its one property, read from the entity, against
            // the primary key.
            object value = GetPropertyValue(type, entity, index.PropertyName);
            index.Insert(primaryKey, value);
        }
        private void InsertComposite(ICompositeIndex index, System.Type type, object entity, long primaryKey)
        {
            // The composite key is the list of property values in the order of index.Properties.
            object values = GetCompositeValues(index, type, entity);
            index.Insert(primaryKey, values as List<object>);
        }
        /// <summary>
        /// Mirrors InsertIntoIndexes but takes the table id from the caller and calls Update, so
        /// each index replaces the entry for primaryKey with the entity's current values.
        /// </summary>
        public void UpdateIndexes(int tableId, System.Type type, object entity, long primaryKey)
        {
            var tableIndex = GetTableIndex(tableId);
            foreach (IIndex index in ((TableIndex)tableIndex).Indexes)
            {
                var singleIndex = index as ISingleIndex;
                if (singleIndex != null)
                    UpdateSingle(singleIndex, type, entity, primaryKey);
                else
                {
                    var compositeIndex = index as ICompositeIndex;
                    if (compositeIndex is ICompositeIndex)
                        UpdateComposite(compositeIndex as ICompositeIndex, type, entity, primaryKey);
                }
            }
        }
        private void UpdateSingle(ISingleIndex index, System.Type type, object entity, long primaryKey)
        {
            object value = GetPropertyValue(type, entity, index.PropertyName);
            index.Update(primaryKey, value);
        }
        private void UpdateComposite(ICompositeIndex index, System.Type type, object entity, long primaryKey)
        {
            object values = GetCompositeValues(index, type, entity);
            index.Update(primaryKey, values as List<object>);
        }
        /// <summary>
        /// The values follow the order of index.Properties. Properties ["Last", "First"] give
        /// [entity.Last, entity.First]. ToList runs the lazy Select at once, so the values are read
        /// at call time.
        /// </summary>
        public List<object> GetCompositeValues(ICompositeIndex index, System.Type type, object entity)
        {
            var values = index.Properties.Select(propertyName => GetPropertyValue(type, entity, propertyName));
            return values.ToList<object>();
        }
        public void SaveDirtyIndexes()
        {
            // Iterates a copy of the cache so the enumeration does not depend on tableIndexes
            // staying unchanged while saves run. Each dirty entry has its flag cleared and is
            // saved; clean entries are left alone.
            foreach (TableIndex tableIndex in tableIndexes.ToList())
            {

                if (((TableIndex)tableIndex).IsDirty)
                {
                    ((TableIndex)tableIndex).IsDirty = false;
                    owner.Ⴈ.Save<TableIndex>(tableIndex);
                }

            }

        }
        public void ResetTableIndexes()
        {
            // Replaces the list rather than clearing it, so any later lookup reloads each table's
            // indexes from storage.
            tableIndexes = new List<TableIndex>();
        }

    }
}
