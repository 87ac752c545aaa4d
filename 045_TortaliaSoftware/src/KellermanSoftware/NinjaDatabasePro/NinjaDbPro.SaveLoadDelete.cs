using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Caching;

namespace KellermanSoftware.NinjaDatabasePro
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Save
        /// <summary>
        /// Saves the root object and every related object it reaches, breadth first, using a queue.
        /// Each record is saved only after its own foreign key members have been queued, so the
        /// graph is written level by level.
        /// </summary>
        private T SaveObjectGraph<T>(T t) where T : class, new()
        {
            //Make sure were init'ed
            EnsureOpen();
            var typeOfT = typeof(T);

            bool keyUnassigned = IsKeyUnassigned(t);
            if (keyUnassigned)
            {
                ValidateValue(typeOfT, t);
            }

            var masterRecord = new CharKeys();
            masterRecord.SetRecordObject(t);
            masterRecord.SetRecordType(typeOfT);
            masterRecord.SetIsRoot(true);

            // Records waiting to be saved. Processed records are matched by reference, so an
            // object that is reached twice, or through a cycle, is queued only once after it has
            // been saved.
            Queue<CharKeys> queue = new Queue<CharKeys>();
            List<CharKeys> processed = new List<CharKeys>();
            queue.Enqueue(masterRecord);
            bool firstPass = true;
            bool transactionInternallyCreated = false;

            try
            {
                List<ListElement> pairsToForceAdd = new List<ListElement>();

                while (queue.Count > 0)
                {
                    var current = queue.Dequeue();
                    foreach (var field in GetForeignKeyFields(current.RecordType()))
                    {
                        var childRecord = field.Key.GetValue(current.RecordObject());

                        //if the child is also in our direct tree then skip it to avoid circular reference
                        if (processed.Count(p => ReferenceEquals(p.RecordObject(), childRecord)) <= 0)
                        {
                            EnqueueChildren(queue, childRecord, field.Key.FieldType, field.Value, current.RecordType(), current.RecordObject());
                        }
                    }

                    foreach (var property in GetForeignKeys(current.RecordType()))
                    {
                        var childRecord = property.Key.GetValue(current.RecordObject(), null);

                        // A member marked as a parent must be set. The one exception is when the
                        // member's type name equals the owning type's name, so a self-referencing
                        // type may leave its parent null.
                        if (property.Value == Relationship.Parent &&
                            childRecord == null &&
                            current.RecordType().Name != property.Key.PropertyType.Name)
                        {
                            var msg = string.Format(FileDatabase.DecodeString('¢', 1473339743, 0, 'Î'),
                                                    property.Key.Name,
                                                    current.RecordType().Name);
                            throw new NinjaDbProException(msg);
                        }

                        if (processed.Count(p => ReferenceEquals(p.RecordObject(), childRecord)) <= 0)
                        {
                            EnqueueChildren(queue, childRecord, property.Key.PropertyType, property.Value, current.RecordType(), current.RecordObject());
                        }
                    }

                    // Each record is checked on its own, so a related record is validated by its own
                    // flag and key, not the root's.
                    keyUnassigned = IsKeyUnassigned(current.RecordObject());
                    if (keyUnassigned)
                    {
                        ValidateValue(current.RecordType(), current.RecordObject());
                    }

                    //Begin transaction only as necessary -- check for first pass is for perf reasons
                    if (firstPass && keyUnassigned)
                    {
                        if (this.IsTransactionOpen == false && queue.Count > 0)
                        {
                            BeginTransaction();
                            // Marks the transaction as ours. Only a transaction started here is
                            // committed or rolled back below; a caller's open transaction is left
                            // alone.
                            transactionInternallyCreated = true;
                        }
                        firstPass = false;
                    }

                    SaveRow(current);

                    var relat = current.GetRelationship();
                    if (relat.HasValue)
                    {
                        // Links the current record with every already processed record whose
                        // relationship is Child. Parent and child roles are swapped depending on
                        // the current record's relationship.
                        foreach (var relatedRecord in processed.Where(p => p.GetRelationship() == Relationship.Child))
                        {
                            var parentRecord = relat.Value == Relationship.Parent ? current : relatedRecord;
                            var childRecord = relat.Value == Relationship.Child ? current : relatedRecord;
                            var parentTable = tableIds[parentRecord.RecordType()];
                            var childTable = tableIds[childRecord.RecordType()];

                            if (relatedRecord.IsCurrent() == false)
                            {
                                // The pendingEntries checks stop the same parent-table,
                                // child-table and key triple from being added twice in one save.
                                if (relat.Value == Relationship.Parent)
                                {
                                    if (!pendingEntries.Any(p =>
                                                             p.ParentTableNumber() == parentTable &&
                                                             p.ChildTableNumber() == childTable &&
                                                             p.ChildPrimaryKey() == childRecord.RecordPosition()))
                                    {
                                        AddUniqueRecords(parentTable, childTable, childRecord.RecordPosition());
                                    }
                                }

                                if (relat.Value == Relationship.Child)
                                {
                                    if (!pendingEntries.Any(p =>
                                                             p.ParentTableNumber() == parentTable &&
                                                             p.ChildTableNumber() == childTable &&
                                                             p.ParentPrimaryKey() == parentRecord.RecordPosition()))
                                    {
                                        AddIndexRecords(parentTable, childTable, parentRecord.RecordPosition());
                                    }
                                }
                            }

                            // When the existing link cannot be removed, the pair is kept and
                            // appended after the loop. By then every record in the graph has its
                            // final position and checksum.
                            if (
                                !TryRemoveRecord(parentTable,
                                                 childTable,
                                                 parentRecord.RecordPosition(),
                                                 childRecord.RecordPosition()))
                            {
                                pairsToForceAdd.Add(new ListElement(parentTable,
                                                                    childTable,
                                                                    parentRecord.RecordPosition(),
                                                                    childRecord.RecordPosition(),
                                                                    parentRecord.Checksum(),
                                                                    childRecord.Checksum()));
                            }
                            // Records that parentTable links to childTable. A parent table seen
                            // for the first time sets hasNewTables, so the schema change can be
                            // written. A child table is added to an existing list only once.
                            if (schema.PageLinks.ContainsKey(parentTable))
                            {
                                var list = schema.PageLinks[parentTable];
                                if (!list.Contains(childTable))
                                {
                                    list.Add(childTable);
                                }
                            }
                            else
                            {
                                schema.PageLinks.Add(parentTable, new List<int>() { childTable });
                                hasNewTables = true;
                            }
                        }
                    }

                    processed.Add(current);
                }

                //Now update the extra row changes
                foreach (var p in pairsToForceAdd)
                {
                    AppendRecordWithKey(storageStream,
                                        p.ParentTableNumber(),
                                        p.ChildTableNumber(),
                                        p.ParentPrimaryKey(),
                                        p.ChildPrimaryKey(),
                                        p.ParentChecksum(),
                                        p.ChildChecksum());
                }

            }
            catch (Exception)
            {
                // Rolls back only a transaction started in this call, then rethrows with the
                // original stack.
                if (IsTransactionOpen && transactionInternallyCreated ) RollbackTransaction();
                throw;
            }
            
            if (IsTransactionOpen && transactionInternallyCreated) CommitTransaction();

            // Returns the same root instance that was passed in, now saved, rather than a copy.
            return (T)masterRecord.RecordObject();
        }

        /// <summary>
        /// Save an object to the database (if the primary key doesn't exist it will be created, if it does exist it will update the object)
        /// </summary>
        /// <typeparam name="T">Type of the object being saved</typeparam>
        /// <param name="value">The object to save or update</param>
        /// <returns>An updated object with the primary key set</returns>
        public T Save<T>(T value)
            where T : class, new()
        {
            // The graph save and the commit happen under one lock, so no other call can run
            // between them.
            lock (syncRoot)
            {
                var result = SaveObjectGraph(value);
                CommitChanges();
                return result;
            }
        }

        /// <summary>
        ///  ***EXPERIMENTAL***
        /// 
        /// This function will save only part of the object.  Only the fields or properties passed will be saved.  
        /// This is useful if you want to update only part of the object or a field that is too large, like a byte array.
        /// 
        /// If the object doesn't yet exist a default object with all default values will be saved.
        /// </summary>
        /// <typeparam name="T">An object that is to be saved</typeparam>
        /// <param name="value">The object with the partial data to save</param>
        /// <param name="fieldsOrPropertiesToSave">List of fields or properties to save</param>
        /// <returns>The record</returns>
        public T SavePartial<T>(T value, List<string> fieldsOrPropertiesToSave)
            where T : class, new()
        {
            // The primary key is read as a PropertyInfo and converted to long. A key that is a
            // field makes these casts throw.
            IReflect t = typeof(T);

            MemberInfo primaryKeyOfInput = GetPrimaryKey(t as Type);
            long primaryKeyValue = Convert.ToInt64(((PropertyInfo)primaryKeyOfInput).GetValue(value, null));
            T tempObject;

            // A key of zero means the record is new, so the unspecified members start from a fresh
            // default instance instead of the stored record.
            if (primaryKeyValue == 0)
            {
                tempObject = (T)Activator.CreateInstance(t as Type);
            }
            else
            {
                tempObject = Load<T>(primaryKeyValue);
            }

            // Copies only the named members from value onto tempObject. Every other member keeps
            // its stored or default value.
            ApplyIncludePaths(value, tempObject, t as Type, fieldsOrPropertiesToSave);

            var result = Save(tempObject);
            ((PropertyInfo)primaryKeyOfInput).SetValue(value, ((PropertyInfo)primaryKeyOfInput).GetValue(result, null), null);
            return result;
        }

        /// <summary>
        /// Save a list to the database (if the primary key doesn't exist it will be created, if it does exist it will update the object)
        /// </summary>
        /// <typeparam name="T">Type of the object being saved</typeparam>
        /// <param name="list">The list of objects to save or update</param>
        /// <returns>An updated List of objects with the primary keys set</returns>
        public List<T> Save<T>(List<T> list)
            where T : class, new()
        {
            lock (syncRoot)
            {

                var t = typeof(T);
                var primaryKey = GetPrimaryKey(t);
                // When the type has no deleted-flag property, the check below is always false and
                // every item is saved.
                var internalPrimaryKey = GetDeletedFlagProperty(t);

                var positionsToRemove = new List<int>();
                bool ctb = false;

                // One transaction covers the whole list when the caller has not opened one, so a
                // failure on any item rolls back all items.
                if (IsTransactionOpen == false)
                {
                    BeginTransaction();
                    ctb = true;
                }

                try
                {
                    //Save each item to the database
                    for (int i = 0; i < list.Count; i++)
                    {
                        //Determine if the item is flagged as deleted
                        if (internalPrimaryKey is PropertyInfo && (bool)((PropertyInfo)internalPrimaryKey).GetValue(list[i], null))
                        {
                            //This item has to be deleted
                            var primaryKeyValue = Convert.ToInt64(((PropertyInfo)primaryKey).GetValue(list[i], null));
                            // Flagged items are deleted by key and never saved. Their indexes are
                            // remembered so they can be dropped from the list afterwards.
                            DeleteRow(t, primaryKeyValue);
                            positionsToRemove.Add(i);
                        }
                        else
                        {
                            // Each item is saved through the graph routine. The transaction is
                            // already open, so that routine does not open its own.
                            SaveObjectGraph(list[i]);
                        }
                    }

                    //Remove deleted items from the list
                    for (int i = positionsToRemove.Count - 1; i >= 0; i--)
                    {
                        list.RemoveAt(positionsToRemove[i]);
                    }

                    CommitChanges();
                }
                catch (Exception)
                {
                    if (IsTransactionOpen && ctb) RollbackTransaction();
                    throw;
                }
                finally
                {
                    // Runs on success and on failure, so cached page offsets never outlive this
                    // call.
                    schema.PageOffsets.Clear();
                }

                // Commits only when this call opened the transaction. A caller's transaction stays
                // open for the caller to finish.
                if (IsTransactionOpen && ctb) CommitTransaction();
                return list;
            }
        }

        #endregion

        #region Delete

        private void DeleteRow(Type t, long x)
        {
            // Drops the cached entry for this key before anything else, even when the type has no
            // table.
            schema.Header.Remove(BuildCacheKey(t, x));

            EnsureOpen();
            // An unknown type has no table, so nothing is tracked and the delete silently affects
            // no rows.
            if (!tableIds.ContainsKey(t))
                return;

            int tableNumber = tableIds[t];
            // The row's space is marked as unused rather than erased in place.
            TrackUnusedSpace(tableNumber, x);
        }

        /// <summary>
        /// This function will delete a database record by its primary key
        /// </summary>
        /// <typeparam name="T">Type of object to delete</typeparam>
        /// <param name="row">Object that has been populated with its primary key</param>
        /// <returns>Count of the rows deleted</returns>
        public int Delete<T>(T row) where T : class, new()
        {
            lock (syncRoot)
            {
                var typeOfT = typeof(T);

                //Get the field that has our primary key
                GetPrimaryKey(typeOfT);
                if (!keyPropertyCache.ContainsKey(typeOfT))
                {
                    // A type with no cached key property cannot be deleted by object, so zero rows
                    // are reported.
                    return 0;
                }
                
                // The key value is converted to long, so any numeric key type can be passed on to
                // the key-based delete.
                return Delete<T>(Convert.ToInt64(keyPropertyCache[typeOfT].GetValue(row, null)));

            }
        }

        /// <summary>
        /// This function works just like the delete by primary key function, but it allows you to pass an array of primary keys to delete in bulk
        /// </summary>
        /// <typeparam name="T">Type of object to delete</typeparam>
        /// <param name="primaryKeys">Array of primary keys</param>
        /// <returns>Count of rows deleted</returns>
        public int Delete<T>(long[] primaryKeys) where T : class, new()
        {
            lock (syncRoot)
            {
                //Make sure we're setup correctly
                EnsureOpen();

                //Start from a zero count
                schema.RecordCount = 0;

                var typeOfT = typeof (T);
                // Keys that do not exist, or a type with no table, add nothing to the count. An
                // empty array deletes nothing and returns zero.
                foreach (long x in primaryKeys)
                {
                    DeleteRow(typeOfT, x);
                }

                CommitChanges();

                // Page offsets are cleared after the commit, because deleted rows make the cached
                // offsets stale.
                schema.PageOffsets.Clear();

                return schema.RecordCount;
            }
        }
        
        /// <summary>
        /// This function will delete the row having a certain primary key
        /// </summary>
        /// <typeparam name="T">Type of object to delete</typeparam>
        /// <param name="primaryKey">Primary key of the row to delete</param>
        /// <returns>Count of rows deleted</returns>
        public int Delete<T>(long primaryKey) where T : class, new()
        {
            lock (syncRoot)
            {
                //Start from a zero count
                schema.RecordCount = 0;

                IReflect t = typeof(T);
                        
                //Delete the row
                DeleteRow(t as Type, primaryKey);

                CommitChanges();

                schema.PageOffsets.Clear();

                return schema.RecordCount;
            }
        }

        #endregion

        #region Table Methods

        /// <summary>
        /// This function datermines how many rows are in the database
        /// </summary>
        /// <typeparam name="T">Type of object to find row count</typeparam>
        /// <returns>Count of rows</returns>
        public int RowCount<T>()
            where T : class, new()
        {
            lock (syncRoot)
            {
                EnsureOpen();
                var result = 0;
                var typeOfT = typeof(T);
                // A type that was never saved has no table, so its count is zero.
                if (tableIds.ContainsKey(typeOfT))
                {
                    var tableNumber = tableIds[typeOfT];
                    // Convert.ToInt32 throws OverflowException when the count does not fit in an
                    // int.
                    result = Convert.ToInt32(CountRecords(tableNumber));
                }
                return result;
            }
        }

        /// <summary>
        /// Clears all data for a file and removes the table  -- WARNING! -- THIS WILL DELETE YOUR DATA.  
        /// YOU CANNOT UNDO THIS OPERATION
        /// </summary>
        /// <typeparam name="T">Type of object to delete</typeparam>
        /// <returns>Count of rows deleted</returns>
        public int Truncate<T>()
            where T : class, new()
        {
            lock (syncRoot)
            {
                EnsureOpen();

                //Clear our class variables
                schema.RecordCount = 0;

                var typeOfT = typeof (T);
                if (tableIds.ContainsKey(typeOfT))
                {
                    //Find the table number
                    var tableNumber = tableIds[typeOfT];

                    //Mark everything for deletion -- start at the table number for type T
                    schema.FreePages.Add(tableNumber);

                    //Find all related tables as well
                    var childTables = GetDescendantIds(tableNumber);
                    schema.FreePages.AddRange(childTables);

                    //Collection to store the keys and values we are going to remove after 
                    //we're done evauluating
                    var keysToRemove = new List<Type>();

                    //Actually remove the positions
                    foreach (var tableToRemove in schema.FreePages)
                    {
                        if (schema.PageLinks.ContainsKey(tableToRemove))
                        {
                            schema.PageLinks.Remove(tableToRemove);
                        }

                        //Remove the lookup of integer -> Type
                        foreach (var pair in tableIds)
                        {
                            if (pair.Value == tableToRemove)
                            {
                                keysToRemove.Add(pair.Key);
                                // Only the first type mapped to this table number is taken.
                                break;
                            }
                        }
                    }

                    foreach (var keyToRemove in keysToRemove)
                    {
                        // Indexes are dropped before the type mapping is removed, since they are
                        // looked up by type.
                        changeLog.DeleteTableIndexes(keyToRemove);
                        tableIds.Remove(keyToRemove);
                        schema.SizeByType.Remove(keyToRemove);
                    }

                    //Write the database without the removed tables
                    WriteDatabase(false);

                    schema.FreePages.Clear();
                }

                return schema.RecordCount;
            }
        }

        #endregion

        #region Load
        /// <summary>
        /// This function loads an element from a database by its primary key 
        /// </summary>
        /// <typeparam name="T">Type of object to load</typeparam>
        /// <param name="primaryKey">Primary key</param>
        /// <returns>Returns the object or null if it could not be located</returns>
        public T Load<T>(long primaryKey)
            where T : class, new()
        {
            lock (syncRoot)
            {
                EnsureOpen();
                var typeOfT = typeof(T);
                if (!tableIds.ContainsKey(typeOfT))
                {
                    // Both an unknown type and a missing key give null.
                    return default(T);
                }

                var tableNumber = tableIds[typeOfT];
                var rowCache = LoadTable(storageStream);
                var rowNumber = rowCache.GetLinkValue(tableNumber, primaryKey);
                if (rowNumber != null)
                {
                    var result = (T)LoadRecord(rowNumber.Value, typeOfT, primaryKey);
                    // After the record is loaded, the cascade is run on it with its type and key.
                    CascadeSave(result, typeOfT as Type, primaryKey);
                    return result;
                }

                var result2 = default(T);

                return result2;
            }
        }

        /// <summary>
        /// **Experimental**
        /// This function works just like partial saving but is used to load the minimum amount of data 
        /// into an object when the entire object is too large.  Only the fields or properties passed will be loaded
        /// 
        /// This is useful if you want to only load part of the object or a field that is too large, like a byte array.
        /// </summary>
        /// <typeparam name="T">The object to load</typeparam>
        /// <param name="primaryKey">Primary key</param>
        /// <param name="propertiesOrFieldsToLoad">List of fields or properties to load into the object</param>
        /// <returns>The newly loaded object</returns>
        public T LoadPartial<T>(long primaryKey, List<string> propertiesOrFieldsToLoad)
            where T : class, new()
        {
            // Loads the full record, then copies only the named members onto a new instance. Every
            // other member keeps its default.
            var t = Load<T>(primaryKey);

            var result = new T();

            ApplyIncludePaths(t, result, typeof (T), propertiesOrFieldsToLoad);
            return result;
        }

        /// <summary>
        ///  This function will load an object given its type and its primary key
        /// </summary>
        /// <param name="type">Type of object to load</param>
        /// <param name="primaryKey">Primary key</param>
        /// <returns>Loaded object as untyped object</returns>
        public Object Load(Type type, long primaryKey)
        {
            lock (syncRoot)
            {
                EnsureOpen();
                if (!tableIds.ContainsKey(type))
                {
                    return null;
                }

                var tableNumber = tableIds[type];
                var rowCache = LoadTable(storageStream);
                var rowNumber = rowCache.GetLinkValue(tableNumber, primaryKey);
                if (rowNumber != null)
                {
                    var result = LoadRecord(rowNumber.Value, type, primaryKey);
                    CascadeSave(result, type, primaryKey);
                    return result;
                }

                return null;
            }
        }

        /// <summary>
        /// Loads all objects from the database for the top level object T
        /// </summary>
        /// <typeparam name="T">Type of object being loaded</typeparam>
        /// <returns>List of all objects</returns>
        public List<T> LoadAll<T>()
            where T : class ,new()
        {
            // Page 1 with int.MaxValue as the page size skips nothing, so every row is returned
            // without overflowing the skip calculation.
            return LoadPage<T>(1, int.MaxValue, true);
        }

        /// <summary>
        /// Loads a page of objects from the database for the top level object T
        /// </summary>
        /// <typeparam name="T">Type of object to load</typeparam>
        /// <param name="pageNumber">Page number starting from 1, not zero</param>
        /// <param name="pageSize">Number of elements to load each page</param>
        /// <param name="ascending">True for ascending or false for descending.  Ascending would load page 1 first, 2nd, 3rd and so on
        ///  descending would load the last page first</param>
        /// <returns>List of objects that are being loaded </returns>
        public List<T> LoadPage<T>(int pageNumber, int pageSize, bool ascending) where T : class ,new()
        {
            //What if they pass an invalid page number or page size?
            ValidatePageArguments(pageNumber, pageSize);

            lock (syncRoot)
            {
                EnsureOpen();

                var result = new List<T>();
                var typeOfT = typeof(T);
                if (tableIds.ContainsKey(typeOfT))
                {
                    var rowCache = LoadTable(storageStream);
                    var tableNumber = tableIds[typeOfT];
                    IEnumerable<ExpiringEntry> pairs = rowCache.GetRecords(tableNumber);

                    if (ascending == false)
                    {
                        // Descending order sorts by record id. Ascending keeps the order in which
                        // the table returns its records.
                        pairs = pairs.OrderByDescending(p => GetRecordIdOf<T>(p));
                    }

                    // Skips whole pages before taking one. For page 3 of size 20, 40 records are
                    // skipped and at most 20 are taken.
                    pairs = pairs.Skip((pageNumber - 1) * pageSize)
                        .Take(pageSize);

                    foreach (var pair in pairs)
                    {
                        var record = (T)LoadRecord(pair.End(), typeOfT, pair.Start());
                        // Records that load as null are left out, so a page can hold fewer items
                        // than pageSize.
                        if (record != null)
                        {
                            result.Add(record);
                        }
                    }
                }

                return result;
            }
        }
        
        /// <summary>
        /// Loads all objects from the database for the top level object T.  All child objects ARE loaded
        /// </summary>
        /// <typeparam name="T">Type of object being loaded</typeparam>
        /// <returns>List of all objects</returns>
        public List<T> LoadAllWithChildren<T>()
             where T : class, new()
        {
            // Uses the same whole-table paging as LoadAll, but through the loader that also brings
            // in child objects.
            return LoadPageWithChildren<T>(1, int.MaxValue, true);
        }



        #endregion
    }
}
