using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using Caching;
using KellermanSoftware.WindowsPhoneSerialization;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// A Sql instance is a database. It includes the methods to save, load and delete from the database.
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Saves a single object of generic type T.  
        /// </summary>
        /// <param name="value">The value to Insert or Update into the database.</param>
        /// <returns>If value is new returns a copy of the saved value has been cloned and the new primary key is set.  For updates returns value.</returns>
        public T Save<T>(T value) where T : class, new()
        {
            // All public calls lock the same syncRoot, so a save cannot interleave with a load or
            // delete on another thread.
            lock (syncRoot)
            {
                T returnValue = SaveObjectGraph(value);
                // Writes reach storage only after the whole object graph is saved, so the file is
                // flushed once per call.
                FlushOrRewrite();
                return returnValue;
            }
        }

        /// <summary>
        /// Save parts of an object into an existing row.  All other database values are unchanged.  Useful for concurrent areas of the application.
        /// </summary>
        /// <param name="value">The value that holds the fields or properties to save.</param>
        /// <param name="fieldsOrPropertiesToSave">The names of the fields or properties to save.</param>
        /// <returns>The saved value.</returns>
        public T SavePartial<T>(T value, List<string> fieldsOrPropertiesToSave) where T : class, new()
        {
            IReflect type = typeof(T);
            MemberInfo primaryKey = GetPrimaryKey(type as Type);
            // The key is converted to long, so T's primary key may be any integral property
            // whose value fits in a long.
            long primaryKeyValue = Convert.ToInt64(((PropertyInfo)primaryKey).GetValue(value, null));

            // Zero marks a new object that gets a fresh instance; any other key loads the stored
            // row, so members not named in the list keep their stored values.
            T saveValue;

            //Create a copy of the requested value
            if (primaryKeyValue == 0)
            {
                //This object is new, create it for the first time
                saveValue = (T)Activator.CreateInstance(type as Type);
            }
            else
            {
                //This is not a new object, load what is already in the db first
                saveValue = this.Load<T>(primaryKeyValue);
            }

            //Assign the property values from our value into the copy
            CopyMembers(value, saveValue, type as Type, fieldsOrPropertiesToSave);

            //Save the object to the db
            T returnValue = Save<T>(saveValue);

            //Copy the key from the value to return into the value the user sent us (so they can insert again safe from data corruption)
            ((PropertyInfo)primaryKey).SetValue(value, ((PropertyInfo)primaryKey).GetValue(returnValue, null), null);

            // The caller's object also receives the key, so a second SavePartial on the same
            // object updates that row instead of inserting another.
            return returnValue;
        }

        /// <summary>
        /// Saves a list of objects of type T along with any child objects. Rows whose flag property is set are deleted and removed from the list.
        /// </summary>
        /// <param name="list">The list of objects to save.</param>
        /// <returns>The list that was passed in.</returns>
        public List<T> Save<T>(List<T> list) where T : class, new()
        {
            lock (syncRoot)
            {
                var t = typeof(T);
                MemberInfo primaryKey = GetPrimaryKey(t);
                MemberInfo prop = GetActiveFlagProperty(t as Type);
                List<int> existingIndexes = new List<int>();
                bool openedTransaction = false;

                // A caller's open transaction is joined rather than nested; openedTransaction
                // records whether this call owns the commit or rollback.
                if (!IsTransactionOpen)
                {
                    BeginTransaction();
                    openedTransaction = true;
                }

                try
                {

                    for (int x = 0; x < list.Count; x++)
                    {
                        // When T has no flag property, every item is saved and nothing is removed
                        // from the list.
                        if (prop is PropertyInfo)
                        {
                            // A set flag means delete by key instead of save. The key read on the
                            // next line is converted to long, so a flagged item whose key was
                            // never assigned is deleted by key zero.
                            if ((bool)(prop as PropertyInfo).GetValue(list[x], null))
                            {
                                var id = Convert.ToInt64(((PropertyInfo)primaryKey).GetValue(list[x], null));
                                DeleteByKey(t as Type, id);
                                existingIndexes.Add(x);
                            }
                            else
                            {
                                this.SaveObjectGraph(list[x]);
                            }
                        }
                        else
                            this.SaveObjectGraph(list[x]);
                    }

                    // Indexes were recorded in ascending order, so removing from the end keeps the
                    // earlier recorded positions valid. Flagged rows at positions 1 and 3 of a
                    // five-item list are removed as 3 then 1, leaving three items.
                    for (int x = existingIndexes.Count - 1; x >= 0; x--)
                    {
                        list.RemoveAt(existingIndexes[x]);
                    }

                    FlushOrRewrite();
                }
                catch (Exception)
                {
                    // Only a transaction this call began is rolled back; a transaction opened by
                    // the caller is left for the caller to end.
                    if (IsTransactionOpen && openedTransaction)
                    {
                        RollbackTransaction();
                    }
                    throw;
                }
                finally
                {
                    // Runs on success and on failure alike, so the deletes queued by DeleteByKey
                    // during this call never carry over into the next save or delete.
                    pendingDeletes.Clear();
                }

                // Reached only when no exception escaped, so a transaction this call opened is
                // committed after the flush.
                if (IsTransactionOpen && openedTransaction)
                {
                    CommitTransaction();
                }

                return list;
            }
        }


        /// <summary>
        /// Delete a record by value. The object must have a primary key. Primary key must equal the value in the database.
        /// </summary>
        /// <returns>The number of rows deleted.  Does not cascaded delete.</returns>
        public int Delete<T>(T row) where T : class, new()
        {
            lock (syncRoot)
            {
                MemberInfo t = typeof(T);

                MemberInfo primaryKey = GetPrimaryKey(t as Type);

                // A type whose key accessor was never cached returns zero without deleting
                // anything.
                if (primaryKeyCache.ContainsKey(t as Type) == false)
                {
                    return 0;
                }

                return Delete<T>(Convert.ToInt64(primaryKeyCache[t as Type].GetValue(row, null)));
            }
        }

        /// <summary>
        /// Delete a list of records. If Rows Affected is zero no rows found or they were parent items. Deletes child rows in a list.
        /// </summary>
        /// <typeparam name="T">The type of object to delete.</typeparam>
        /// <param name="primaryKeys">The primary key of the database row.</param>
        /// <returns>Returns the number of rows deleted.  If RowsAffected is zero no rows were deleted (no primary key exists or a list row was the parent).</returns>
        public int Delete<T>(long[] primaryKeys) where T : class, new()
        {
            lock (syncRoot)
            {
                EnsureOpen();
                // The count is reset first, so the result covers only the keys deleted in this
                // call.
                session.RowsAffected = 0;
                var t = typeof(T);

                foreach (long x in primaryKeys)
                {
                    DeleteByKey(t, x);
                }

                FlushOrRewrite();
                // Deletes queued during this call are cleared after the flush so they are not
                // carried into later calls.
                pendingDeletes.Clear();

                return session.RowsAffected;
            }
        }

        /// <summary>
        /// Delete a record by primary key. If RowsAffected is zero no row exists or it was a parent. Automatically tracks and deletes child tables.
        /// </summary>
        /// <typeparam name="T">The type of object to delete.</typeparam>
        /// <param name="primaryKey">The primary key of the database row.</param>
        /// <returns>Returns the number of rows deleted.  If RowsAffected is zero no rows were deleted (no primary key exists or a parent row).</returns>
        public int Delete<T>(long primaryKey) where T : class, new()
        {
            lock (syncRoot)
            {
                // Unlike the array overload, this does not call EnsureOpen here; DeleteByKey calls
                // it before removing the row.
                session.RowsAffected = 0;
                var t = typeof(T);

                DeleteByKey(t, primaryKey);
                FlushOrRewrite();
                pendingDeletes.Clear();

                return session.RowsAffected;
            }
        }

        /// <summary>
        /// Returns the number of rows in the database for this type.
        /// </summary>
        /// <typeparam name="T">The type of object to use for row count.</typeparam>
        public int RowCount<T>() where T : class, new()
        {
            lock (syncRoot)
            {
                EnsureOpen();
                int count = 0;
                IReflect type = typeof(T);

                // A type never saved has no table, so the count is zero instead of an error.
                if (tableIds.ContainsKey(type as Type))
                {
                    count = CountRows(tableIds[type as Type]);
                }

                return count;
            }
        }

        /// <summary>
        /// Deletes everything in the table.  Rows affected contains the number of rows deleted.
        /// </summary>
        public int Truncate<T>() where T : class, new()
        {
            lock (syncRoot)
            {
                EnsureOpen();
                session.RowsAffected = 0;
                IReflect type = typeof(T);

                if (tableIds.ContainsKey(type as Type))
                {
                    int indexToRemove = tableIds[type as Type];
                    // The type's own table index goes in with its descendant tables, so one
                    // truncate removes the whole linked tree.
                    deletedRowIds.Add(indexToRemove);

                    var affectedIndexes = GetDescendantTables(indexToRemove);
                    deletedRowIds.AddRange(affectedIndexes);

                    //Build a list of types we have to remove in the dictionaries
                    var typeToRemove = new List<Type>();

                    //Remove any related indexes from the dictionaries
                    foreach (int x in deletedRowIds)
                    {
                        // Every table in deletedRowIds loses its relations and its type mapping,
                        // so later saves of those types start from new table and key state.
                        if (session.TableRelations.ContainsKey(x))
                            session.TableRelations.Remove(x);

                        foreach (var kvp in tableIds)
                        {
                            if (kvp.Value == x)
                            {
                                typeToRemove.Add(kvp.Key);
                                // Each table index maps to at most one type here, so the search
                                // stops at the first match.
                                break;
                            }
                        }
                    }

                    //Remove the type from the dictionaries
                    foreach (MemberInfo x in typeToRemove)
                    {
                        indexStore.RemoveTableIndex(x as Type);
                        tableIds.Remove(x as Type);
                        lastIds.Remove(x as Type);
                    }

                    // The file is rewritten without the removed tables, and deletedRowIds is then
                    // cleared so the next call starts empty.
                    RewriteDataFile(false);

                    deletedRowIds.Clear();
                }

                return session.RowsAffected;
            }
        }

        /// <summary>
        /// Load an object from the database using the primary key for the row.  
        /// </summary>
        /// <typeparam name="T">The type of object to load.</typeparam>
        /// <param name="primaryKey">The unique id.</param>
        /// <returns>Returns an object of type T with the requested primary key.</returns>
        public T Load<T>(long primaryKey) where T : class, new()
        {
            lock (syncRoot)
            {
                EnsureOpen();
                MemberInfo t = typeof(T);
                // A type never saved returns null, and so does a missing key, since default(T) is
                // null for a class.
                if (tableIds.ContainsKey(t as Type))
                {
                    var tableIndex = tableIds[t as Type];

                    var table = ReadTables(storageStream);

                    var dataIndex = (table as ValueCache).GetValue(tableIndex, primaryKey);

                    if (dataIndex != null)
                    {
                        // Child objects are filled in only after the row itself is read, using the
                        // same primary key.
                        T row = (T)ReadRow((long)dataIndex, t as Type, primaryKey);
                        LoadRelatedObjects(row, t as Type, primaryKey);
                        return row;
                    }
                    else
                    {
                        //row not found
                        return default(T);
                    }
                }
                else
                {
                    // An unknown type gives null, so callers cannot tell an unknown type from a
                    // missing row.
                    return null;
                }
            }
        }

        /// <summary>
        /// Load an object (and its child objects) from the database using only a subset of its fields or properties
        /// </summary>
        /// <param name="primaryKey">The unique id.</param>
        /// <param name="propertiesOrFieldsToLoad">The names of the fields or properties to load.</param>
        /// <returns>A new object holding only the requested fields or properties.</returns>
        public T LoadPartial<T>(long primaryKey, List<string> propertiesOrFieldsToLoad) where T : class, new()
        {
            //Load the existing value from the database
            T saveValue = this.Load<T>(primaryKey);

            //Create a new value
            T returnValue = new T();

            //Assign the part of the object we want into the new value
            CopyMembers(saveValue, returnValue, typeof(T), propertiesOrFieldsToLoad);

            return returnValue;
        }

        /// <summary>
        /// Load a type from the database using a primary key 
        /// </summary>
        /// <param name="type">The type of object to load.</param>
        /// <param name="primaryKey">The unique id.</param>
        /// <returns>Returns an object of the requested type with the requested primary key.</returns>
        public object Load(Type type, long primaryKey)
        {
            lock (syncRoot)
            {
                EnsureOpen();

                if (tableIds.ContainsKey(type))
                {
                    var tableIndex = tableIds[type];

                    var table = ReadTables(storageStream);

                    var dataIndex = (table as ValueCache).GetValue(tableIndex, primaryKey);

                    if (dataIndex != null)
                    {
                        object row = ReadRow((long)dataIndex, type, primaryKey);
                        LoadRelatedObjects(row, type, primaryKey);
                        return row;
                    }
                    else
                    {
                        //row not found
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }

        }

        /// <summary>
        /// Load all records of the type specified with no child objects. Returns an empty list if no data stored.
        /// </summary>
        /// <typeparam name="T">The type of object.</typeparam>
        public List<T> LoadAll<T>() where T : class, new()
        {
            // Page 1 with a size of Int32.MaxValue means one page holding every row; the skip is
            // (1 - 1) * MaxValue = 0, so the product cannot overflow.
            return LoadPage<T>(1, Int32.MaxValue, true);
        }

        /// <summary>
        /// Grab a page of records from the database
        /// </summary>
        /// <typeparam name="T">The type of object to load.</typeparam>
        /// <param name="pageNumber">Then number of the page to grab, ranges from 1 - infinity</param>
        /// <param name="pageSize">The size of each page, ranges from 1 - infinity</param>
        /// <param name="ascending">True to sort the results in ascending order based on primary key.  False for descending</param>
        /// <returns>A list from the table where the list contains the appropriate page</returns>
        public List<T> LoadPage<T>(int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            //Parameter validation
            ValidatePaging(pageNumber, pageSize);

            lock (syncRoot)
            {
                EnsureOpen();
                List<T> rows = new List<T>();

                IReflect t = typeof(T);
                if (tableIds.ContainsKey(t as Type))
                {
                    var table = ReadTables(storageStream);

                    List<RowRecord> dataIndexes = (table as ValueCache).GetRows(tableIds[t as Type]);

                    if (ascending == false)
                    {
                        // Only descending order sorts here; ascending keeps the order GetRows
                        // returns. Rows are read with the sort value as the data position and
                        // Total as the key.
                        dataIndexes = dataIndexes.OrderByDescending(x => x.Timestamp()).ToList();
                    }

                    // Pages are 1-based: page 3 with size 10 skips 20 rows and takes up to 10. A
                    // large page number times page size can overflow int.
                    dataIndexes = dataIndexes.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();

                    foreach (var dataRow in dataIndexes)
                    {
                        T row = (T)ReadRow(dataRow.Timestamp(), t as Type, dataRow.Total());
                        // Rows that read back as null are dropped, so a page can hold fewer items
                        // than pageSize.
                        if (row != null)
                            rows.Add(row);
                    }
                }

                return rows;
            }
        }

        /// <summary>
        /// Loads all records of the type specified along with their child objects.
        /// </summary>
        /// <typeparam name="T">The type of object.</typeparam>
        public List<T> LoadAllWithChildren<T>() where T : class, new()
        {
            // Same as LoadAll, with every row on a single page, but child objects are loaded as
            // well.
            return LoadPageWithChildren<T>(1, Int32.MaxValue, true);
        }

        /// <summary>
        /// Grab a page of records from the database along with child records.
        /// </summary>
        /// <typeparam name="T">The type of object to load.</typeparam>
        /// <param name="pageNumber">Then number of the page to grab, ranges from 1 - infinity</param>
        /// <param name="pageSize">The size of each page, ranges from 1 - infinity</param>
        /// <param name="ascending">True to sort the results in ascending order based on primary key.  False for descending</param>
        /// <returns>A list from the table where the list contains the appropriate page, all child items will be loaded</returns>
        public List<T> LoadPageWithChildren<T>(int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            //Parameter validation
            ValidatePaging(pageNumber, pageSize);

            lock (syncRoot)
            {
                EnsureOpen();
                List<T> rows = new List<T>();

                IReflect t = typeof(T);
                if (tableIds.ContainsKey(t as Type))
                {
                    var table = ReadTables(storageStream);

                    List<RowRecord> dataIndexes = (table as ValueCache).GetRows(tableIds[t as Type]);

                    if (ascending == false)
                    {
                        dataIndexes = dataIndexes.OrderByDescending(x => x.Timestamp()).ToList();
                    }

                    dataIndexes = dataIndexes.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();

                    foreach (var dataRow in dataIndexes)
                    {
                        T row = (T)ReadRow(dataRow.Timestamp(), t as Type, dataRow.Total());

                        // Related objects are loaded before the null check, so a null row reaches
                        // LoadRelatedObjects too.
                        LoadRelatedObjects(row, t as Type, dataRow.Total());
                        if (row != null)
                            rows.Add(row);
                    }
                }

                return rows;
            }
        }


        #endregion

        #region Private Methods

        private void DeleteByKey(Type type, long primaryKey)
        {
            // The delete is logged before EnsureOpen and before the table check, so a delete for a
            // type with no table is still recorded.
            session.DeleteLog.Record(CreateDeleteEntry(type, primaryKey));
            EnsureOpen();

            if (tableIds.ContainsKey(type))
            {
                // Only the type's own table is touched here; rows in child tables are handled
                // through the delete log and the flush that follows.
                RemoveRow(tableIds[type], primaryKey);
            }
        }

        /// <summary>
        /// Both values must be 1 or more. This check runs before the lock is taken, so bad input
        /// throws without waiting on other callers.
        /// </summary>
        private void ValidatePaging(int pageNumber, int pageSize)
        {
            if (pageNumber <= 0)
            {
                throw new ArgumentOutOfRangeException(IsolatedStorageDatabase.DecodeString('\u0096', 0, 1848716772, null), IgnoreColumnAttribute.DecodeTypeName(typeof(CompactTargetContext), 722059295, 6));
            }

            if (pageSize <= 0)
            {
                throw new ArgumentOutOfRangeException(IsolatedStorageDatabase.DecodeString('F', 5, 1848716796, null), IgnoreColumnAttribute.DecodeTypeName(typeof(ObjectQuery<>), 722059314, 0));
            }
        }

        #endregion
    }
}
