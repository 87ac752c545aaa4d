#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using App.Indexing;

#endregion

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    ///   Thread-safe database manager
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        ///   Saves an object and its related objects to the database
        /// </summary>
        /// <param name="item"> The object to save. </param>
        /// <returns> The saved object. </returns>
        private T SaveWithRelations<T>(T item) where T : class, new()
        {
            ValidateDatabase();

            Type type = typeof (T);

            bool skipRecord = ShouldSkipRecord(item);

            if (skipRecord)
            {
                AddToIndex(type, item);
            }

            TableDefinition root = new TableDefinition();
            root.SetValue(item);
            root.SetEntityType(type);
            root.SetIsRoot(true);

            Queue<TableDefinition> items = new Queue<TableDefinition>();
            List<TableDefinition> finishedItems = new List<TableDefinition>();
            items.Enqueue(root);
            bool firstRun = true;
            bool createdTransaction = false;

            try
            {
                List<FileHeader> futures = new List<FileHeader>();

                while (items.Count > 0)
                {
                    TableDefinition node = items.Dequeue();

                    foreach (KeyValuePair<FieldInfo, Relationship> kv in GetForeignKeyFields(node.GetEntityType()))
                    {
                        // Related objects reached through fields are queued breadth-first. An
                        // object already in finishedItems is matched by reference and is not
                        // queued again, which keeps a cycle in the graph from looping forever.
                        object value = kv.Key.GetValue(node.GetValue());

                        //a property may have not been added to the queue yet because of a child relationship
                        if (finishedItems.Count(n => n.GetValue() == value) <= 0)
                        {
                            EnqueueRelated(items, value, kv.Key.FieldType, kv.Value, node.GetEntityType(), node.GetValue());
                        }
                    }

                    foreach (KeyValuePair<PropertyInfo, Relationship> kv in GetForeignKeyProperties(node.GetEntityType()))
                    {
                        object value = kv.Key.GetValue(node.GetValue(), null);

                        // A Parent relationship that is null fails the save. A property whose type
                        // has the same name as the owning entity is exempt, so a self-referencing
                        // type may leave its parent empty.
                        if (kv.Value == Relationship.Parent && value == null && node.GetEntityType().Name != kv.Key.PropertyType.Name)
                        {
                            string error = string.Format(Constraint.DefaultValueAttribute.ResolveString(1181089023, null, 1), kv.Key.Name, node.GetEntityType().Name);
                            throw new NinjaDbProException(error);
                        }

                        //a property may have not been added to the queue yet because of a child relationship
                        if (finishedItems.Count(n => n.GetValue() == value) <= 0)
                        {
                            EnqueueRelated(items, value, kv.Key.PropertyType, kv.Value, node.GetEntityType(), node.GetValue());
                        }
                    }

                    // Each node is tested on its own, so a related object is treated by its own
                    // flag and key, not the root's.
                    skipRecord = ShouldSkipRecord(node.GetValue());

                    if (skipRecord)
                    {
                        AddToIndex(node.GetEntityType(), node.GetValue());
                    }

                    // A transaction is opened at most once, at the first skipped node, and only when
                    // none is open yet and related nodes remain queued. A single-node save never
                    // creates one.
                    if (firstRun)
                    {
                        if (skipRecord)
                        {
                            if (!IsTransactionOpen && items.Count > 0)
                            {
                                BeginTransaction();
                                createdTransaction = true;
                            }
                            firstRun = false;
                        }
                    }

                    // The node is saved before its links are resolved, so its primary key is known
                    // when the link headers below are built.
                    SaveEntity(node);

                    Relationship? link = node.Link();

                    if (link.HasValue)
                    {
                        // Links are made only to the already finished node whose value is this
                        // node's parent value. That is why parents and children are dequeued
                        // before the nodes that point back to them.
                        IEnumerable<TableDefinition> toProcess = finishedItems.Where(n => n.GetValue() == node.GetParentValue());

                        foreach (TableDefinition processNode in toProcess)
                        {
                            // For a Parent link the current node is the table side; for a Child
                            // link it is the parent side. The other role goes to the finished
                            // node.
                            TableDefinition table = link.Value == Relationship.Parent ? node : processNode;
                            TableDefinition parent = link.Value == Relationship.Child ? node : processNode;

                            int tableId = tableIds[table.GetEntityType()];
                            int parentTableId = tableIds[parent.GetEntityType()];

                            if (!processNode.IsLoaded())
                            {
                                if (link.Value == Relationship.Parent && !context.segments.Any(h => h.TableId() == tableId && h.Length() == parent.GetPrimaryKey()))
                                {
                                    TrackUnlinkedRecord(tableId, parentTableId, parent.GetPrimaryKey());
                                }

                                if (link.Value == Relationship.Child && !context.segments.Any(h => h.TableId() == tableId && h.Offset() == table.GetPrimaryKey()))
                                {
                                    SetChild(tableId, parentTableId, table.GetPrimaryKey());
                                }
                            }

                            // Parent page index writes are deferred to the futures list and
                            // flushed only after the whole graph is saved. An exception anywhere
                            // before that leaves none of them written.
                            if (!IndexContainsOneChild(tableId, parentTableId, table.GetPrimaryKey(), parent.GetPrimaryKey()))
                            {
                                futures.Add(new FileHeader(tableId, parentTableId, table.GetPrimaryKey(), parent.GetPrimaryKey(), table.Position(), parent.Position()));
                            }

                            // Records the child table under its parent table id, keeping each
                            // parent id only once. Only a brand-new entry sets hasPendingChanges;
                            // adding an id to an existing list does not.
                            if (childTables.ContainsKey(tableId))
                            {
                                List<int> children = childTables[tableId];

                                if (!children.Contains(parentTableId))
                                {
                                    children.Add(parentTableId);
                                }
                            }
                            else
                            {
                                childTables.Add(tableId, new List<int> { parentTableId });
                                hasPendingChanges = true;
                            }
                        }
                    }
                    // Added after linking, so a node never matches itself as its own parent in the
                    // lookup above.
                    finishedItems.Add(node);
                }

                foreach (FileHeader constraint in futures)
                {
                    WriteParentPageIndex(storageStream, constraint.TableId(), constraint.RowCount(), constraint.Offset(), constraint.Length(), constraint.Capacity(), constraint.Checkpoint());
                }
            }
            catch (Exception)
            {
                if (IsTransactionOpen && createdTransaction)
                {
                    RollbackTransaction();
                }

                throw;
            }

            // Commits only when this call opened the transaction. An outer transaction stays open.
            if (IsTransactionOpen && createdTransaction)
            {
                CommitTransaction();
            }

            return (T)root.GetValue();
        }

        #region Public Methods

        /// <summary>
        ///   Inserts or updates a row
        /// </summary>
        /// <param name="value"> </param>
        /// <returns> The saved object </returns>
        public T Save<T>(T value) where T : class, new()
        {
            lock (syncLock)
            {
                // The lock makes the graph save and the commit one step against other threads.
                T returnvalue = SaveWithRelations(value);
                CommitIfNeeded();
                return returnvalue;
            }
        }

        /// <summary>
        ///   Saves only the fields or propertiess in the list of strings
        /// </summary>
        /// <typeparam name="T"> </typeparam>
        /// <param name="value"> </param>
        /// <param name="fieldsOrPropertiesToSave"> </param>
        /// <returns> </returns>
        public T SavePartial<T>(T value, List<string> fieldsOrPropertiesToSave) where T : class, new()
        {
            Type type = typeof (T);

            PropertyInfo primaryKeyProp = GetPrimaryKeyProperty(type);

            // The key value is converted to a long, so any integral key type is accepted.
            long primaryKeyValue = Convert.ToInt64(primaryKeyProp.GetValue(value, null));

            T fullRecord;

            //We need to load the full record otherwise we will get relational issues and primary key issues since we are saving to the same page
            if (primaryKeyValue == 0)
            {
                fullRecord = (T)Activator.CreateInstance(type);
            }
            else
            {
                // Load returns null for an unknown key, and that null is passed straight on to
                // SetFieldsOrProperties.
                fullRecord = Load<T>(primaryKeyValue);
            }

            SetFieldsOrProperties(value, fullRecord, type, fieldsOrPropertiesToSave);
            T result = Save(fullRecord);
            // Copies the key back so that, after an insert, the caller's partial object carries
            // the generated id.
            primaryKeyProp.SetValue(value, primaryKeyProp.GetValue(result, null), null);
            return result;
        }

        /// <summary>
        ///   Saves a list of values with one commit.
        /// </summary>
        /// <param name="list"> </param>
        public List<T> Save<T>(List<T> list) where T : class, new()
        {
            lock (syncLock)
            {
                Type type = typeof (T);
                PropertyInfo primaryField = GetPrimaryKeyProperty(type);
                PropertyInfo flagProperty = GetFlagProperty(type);

                List<int> removals = new List<int>();
                bool autoTransaction = false;

                // The whole list commits together only when no outer transaction exists. Otherwise
                // the items join the caller's transaction.
                if (!IsTransactionOpen)
                {
                    BeginTransaction();
                    autoTransaction = true;
                }

                try
                {
                    for (int x = 0; x < list.Count; x++)
                    {
                        // When the type has a flag property and that flag is true, the row is
                        // deleted instead of saved and taken out of the returned list.
                        if (flagProperty != null && ((bool)flagProperty.GetValue(list[x], null)))
                        {
                            long primaryKeyValue = Convert.ToInt64(primaryField.GetValue(list[x], null));
                            DeleteById(type, primaryKeyValue);
                            removals.Add(x);
                        }
                        else
                        {
                            SaveWithRelations(list[x]);
                        }
                    }

                    // Removes the deleted rows back to front so that earlier removals don't shift
                    // the indices still waiting. For example, with removals {1,3}, index 3 goes
                    // first and then index 1.
                    for (int x = removals.Count - 1; x >= 0; x--)
                    {
                        list.RemoveAt(removals[x]);
                    }

                    CommitIfNeeded();
                }
                catch (Exception)
                {
                    if (IsTransactionOpen && autoTransaction)
                    {
                        RollbackTransaction();
                    }
                    throw;
                }
                finally
                {
                    // Runs whether the save succeeds or fails, so no pending insert carries over
                    // into the next call.
                    pendingInserts.Clear();
                }

                if (IsTransactionOpen && autoTransaction)
                {
                    CommitTransaction();
                }

                return list;
            }
        }

        /// <summary>
        ///   Deletes a row by its primary key.
        /// </summary>
        /// <param name="row"> </param>
        /// <returns> Number of records affected. </returns>
        public int Delete<T>(T row) where T : class, new()
        {
            lock (syncLock)
            {
                Type type = typeof (T);

                // Called for its side effect, which fills keyProperties for the type. When the
                // type still has no entry, 0 is returned.
                GetPrimaryKeyProperty(type);

                if (keyProperties.ContainsKey(type))
                {
                    return Delete<T>(Convert.ToInt64(keyProperties[type].GetValue(row, null)));
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        ///   Deletes the records with the given primary keys.
        /// </summary>
        /// <param name="primaryKeys"> </param>
        /// <returns> Number of records affected. </returns>
        public int Delete<T>(long[] primaryKeys) where T : class, new()
        {
            lock (syncLock)
            {
                ValidateDatabase();
                // context.position is reset here and afterward reports how many records were
                // affected, so it has to start at zero.
                context.position = 0;
                Type type = typeof (T);

                foreach (long value in primaryKeys)
                {
                    DeleteById(type, value);
                }
                CommitIfNeeded();
                pendingInserts.Clear();
                return context.position;
            }
        }


        public int Delete<T>(long primaryKey) where T : class, new()
        {
            lock (syncLock)
            {
                context.position = 0;
                Type type = typeof (T);

                DeleteById(type, primaryKey);

                CommitIfNeeded();
                pendingInserts.Clear();
                return context.position;
            }
        }

        /// <summary>
        /// Removes the stored record first, then its index entry. The index entry is removed only
        /// when the type has a table id, so a type that was never saved touches storage alone.
        /// </summary>
        private void DeleteById(Type type, long primaryKey)
        {
            storage.Delete(GetStorageKey(type, primaryKey));
            ValidateDatabase();
            if (tableIds.ContainsKey(type))
            {
                RemoveFromIndex(tableIds[type], primaryKey);
            }
        }

        /// <summary>
        ///   Number of rows in a given table
        /// </summary>
        /// <returns> </returns>
        public int RowCount<T>() where T : class, new()
        {
            lock (syncLock)
            {
                ValidateDatabase();
                int result = 0;
                Type type = typeof (T);
                if (tableIds.ContainsKey(type))
                {
                    result = WriteOneColumnTable(tableIds[type]);
                }
                return result;
            }
        }

        /// <summary>
        ///   Truncates a table
        /// </summary>
        public int Truncate<T>() where T : class, new()
        {
            lock (syncLock)
            {
                ValidateDatabase();
                context.position = 0;
                Type type = typeof (T);
                if (tableIds.ContainsKey(type))
                {
                    int pageType = tableIds[type];
                    // The truncated table comes first, followed by every descendant table. Each
                    // one loses its childTables entry and its type registration.
                    context.positions.Add(pageType);

                    //Recursively find all child records for this item and add them to the list
                    List<int> childPageValues = GetDescendantTables(pageType);
                    context.positions.AddRange(childPageValues);

                    List<Type> typesThatWereDeleted = new List<Type>();

                    foreach (int value in context.positions)
                    {
                        if (childTables.ContainsKey(value))
                        {
                            childTables.Remove(value);
                        }

                        foreach (KeyValuePair<Type, int> kv in tableIds)
                        {
                            if (kv.Value == value)
                            {
                                typesThatWereDeleted.Add(kv.Key);
                                // Only the first type mapped to a table id is recorded.
                                break;
                            }
                        }
                    }

                    foreach (Type deletedType in typesThatWereDeleted)
                    {
                        indexManager.DeleteTable(deletedType);
                        tableIds.Remove(deletedType);
                        context.typeIds.Remove(deletedType);
                    }

                    // Persists the removed table metadata before the scratch position list is
                    // cleared for the next call.
                    WriteDatabaseFile(false);
                    context.positions.Clear();
                }

                return context.position;
            }
        }

        /// <summary>
        ///   Loads a class from the database
        /// </summary>
        /// <param name="primaryKey"> A long representing the unique ID generated when saving </param>
        /// <returns> A new class with values from the db. Null if the primary key isn't found in the index. </returns>
        public T Load<T>(long primaryKey) where T : class, new()
        {
            lock (syncLock)
            {
                ValidateDatabase();

                Type type = typeof (T);

                if (tableIds.ContainsKey(type))
                {
                    int recordType = tableIds[type];

                    // A key that isn't in the index, or a type that was never saved, returns null
                    // instead of throwing.
                    IStorageReader index = GetIndexReader(storageStream);
                    long? pointerToKeyValue = index.Find(recordType, primaryKey);

                    if (pointerToKeyValue != null)
                    {
                        T loadedResult = (T)LoadRecursiveInternal(pointerToKeyValue.Value, type, primaryKey);
                        // Load also gathers related objects. LoadPage doesn't, so paged rows come
                        // back without them.
                        CollectRelatedObjects(loadedResult, type, primaryKey);
                        return loadedResult;
                    }
                }

                return null;
            }
        }

        /// <summary>
        ///   Loads a class from the database and copies only the listed properties or fields into a new instance
        /// </summary>
        /// <returns> A new class with the listed values from the db. </returns>
        public T LoadPartial<T>(long primaryKey, List<string> propertiesOrFieldsToLoad) where T : class, new()
        {
            T fullRecord = Load<T>(primaryKey);
            // Any member not named in the list keeps the default value it has in a new T.
            T result = new T();
            SetFieldsOrProperties(fullRecord, result, typeof (T), propertiesOrFieldsToLoad);
            return result;
        }

        /// <summary>
        ///   Loads a class from the database. If the key doesn't exist then null is returned
        /// </summary>
        /// <param name="primaryKey"> A long representing the unique ID generated when saving </param>
        /// <returns> A new class with values from the db or null if the value isn't found. </returns>
        public object Load(Type type, long primaryKey)
        {
            lock (syncLock)
            {
                ValidateDatabase();

                if (tableIds.ContainsKey(type))
                {
                    int recordType = tableIds[type];

                    IStorageReader index = GetIndexReader(storageStream);
                    long? pointerToKeyValue = index.Find(recordType, primaryKey);

                    if (pointerToKeyValue != null)
                    {
                        object loadedResult = LoadRecursiveInternal(pointerToKeyValue.Value, type, primaryKey);
                        CollectRelatedObjects(loadedResult, type, primaryKey);
                        return loadedResult;
                    }
                }

                return null;
            }
        }

        /// <summary>
        ///   Loads all the root records for a given type
        /// </summary>
        /// <returns> Empty list if not found </returns>
        public List<T> LoadAll<T>() where T : class, new()
        {
            return LoadPage<T>(1, int.MaxValue, true);
        }

        /// <summary>
        ///   Gets a "page" of records. Calculates skip count like .NET (pageNumber-1)*pageSize.
        /// </summary>
        /// <param name="pageNumber"> The page to return, starting at 1 </param>
        /// <param name="pageSize"> The expected number of records to be returned </param>
        /// <param name="ascending"> False to return the records in descending key order </param>
        /// <returns> Empty list if not found </returns>
        public List<T> LoadPage<T>(int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            // Paging is validated before the lock is taken, so bad arguments fail without waiting
            // on other threads.
            ValidatePaging(pageNumber, pageSize);

            lock (syncLock)
            {
                ValidateDatabase();

                List<T> result = new List<T>();

                Type type = typeof (T);

                if (tableIds.ContainsKey(type))
                {
                    IStorageReader index = GetIndexReader(storageStream);
                    IEnumerable<EntryInfo> query = index.GetAllRows(tableIds[type]);

                    // Rows keep their index order when ascending. Descending sorts by offset,
                    // which the records use as their primary key.
                    if (!ascending)
                    {
                        query = query.OrderByDescending(row => row.GetOffset());
                    }

                    // The skip count is (pageNumber-1)*pageSize. For example, page 3 with size 20
                    // skips 40 rows and takes the next 20. LoadAll passes page 1, so the
                    // multiplication by int.MaxValue gives zero.
                    query = query.Skip((pageNumber - 1) * pageSize)
                                 .Take(pageSize);

                    foreach (EntryInfo row in query)
                    {
                        T loadedResult = (T)LoadRecursiveInternal(row.GetLength(), type, row.GetOffset());

                        // Rows that fail to load as null are dropped, so a page can come back
                        // shorter than pageSize.
                        if (loadedResult != null)
                        {
                            result.Add(loadedResult);
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        ///   Gets all root records and all child records.
        ///   Warning - this could be slow and use a lot of memory depending on the table size. Call RowCount first
        /// </summary>
        /// <returns> Empty list if not found </returns>
        public List<T> LoadAllWithChildren<T>() where T : class, new()
        {
            return LoadPageWithChildren<T>(1, int.MaxValue, true);
        }

        #endregion
    }
}
