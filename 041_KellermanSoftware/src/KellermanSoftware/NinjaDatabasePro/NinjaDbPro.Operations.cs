using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.IO;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using Indexing;

namespace KellermanSoftware.NinjaDatabasePro
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Gets an index on a table
        /// </summary>
        /// <typeparam name="T">The model to get the index from</typeparam>
        /// <param name="indexName">Name of the index to find</param>
        public IIndex GetIndex<T>(string indexName) where T : class, new()
        {
            lock (syncLock)
            {
                if (string.IsNullOrEmpty(indexName))
                {
                    throw new ArgumentNullException(nameof(indexName));
                }

                EnsureDatabaseOpen();

                var table = typeof(T);
                RegisterTypeInSchema(table);
                var tableId = GetTableId(table);
                var index = indexManager.FindIndexByName(tableId, indexName);

                return index;
            }
        }

        /// <summary>
        /// Finds matching documents using a regular expression
        /// </summary>
        public List<SingleIndexRecord<T, string>> SearchByRegex<T>(string indexName, System.Text.RegularExpressions.Regex searchRegex) where T : class, new()
        {
            lock (syncLock)
            {
                // The "as" cast turns a missing index or one of the wrong type into null, and
                // either case ends up in the exception below.
                FullTextIndex<T> index = this.GetIndex<T>(indexName) as FullTextIndex<T>;
                if (!(index is FullTextIndex<T>))
                {
                    throw new NinjaDbProException("Index must be of type FullTextIndex<T>: " + indexName);
                }

                // Cached lazy values for this index are cleared before searching, so the results
                // do not carry values from earlier reads.
                indexManager.ClearIndexLazyValues<T>(indexName);
                return index.SearchByRegex(searchRegex);
            }
        }

        /// <summary>
        /// Finds an exact phrase in the db.  For example SearchPhrase("Shopping list")
        /// </summary>
        public List<SingleIndexRecord<T, string>> SearchPhrase<T>(string indexName, string phrase, bool ignoreCase) where T : class, new()
        {
            lock (syncLock)
            {
                FullTextIndex<T> index = this.GetIndex<T>(indexName) as FullTextIndex<T>;
                if (index == null)
                {
                    throw new NinjaDbProException("Index must be of type FullTextIndex<T>: " + indexName);
                }

                indexManager.ClearIndexLazyValues<T>(indexName);
                return index.SearchPhrase(phrase, ignoreCase);
            }
        }

        /// <summary>
        /// Finds the occurrence of all words.  Given keywords "light blue" will return items with "The LIGHT color is BLUE" but not "I live in blue town"
        /// </summary>
        public List<SingleIndexRecord<T, string>> SearchAllKeywords<T>(string indexName, string keywords, bool ignoreCase) where T : class, new()
        {
            lock (syncLock)
            {
                FullTextIndex<T> index = this.GetIndex<T>(indexName) as FullTextIndex<T>;
                if (index == null)
                {
                    throw new NinjaDbProException("Index must be of type FullTextIndex<T>: " + indexName);
                }

                indexManager.ClearIndexLazyValues<T>(indexName);
                return index.SearchAllKeywords(keywords, ignoreCase);
            }
        }

        /// <summary>
        /// Finds the occurrence of any word.  Given keywords "light blue" will return items with "I live in light beige towns"
        /// </summary>
        public List<SingleIndexRecord<T, string>> SearchAnyKeywords<T>(string indexName, string keywords, bool ignoreCase) where T : class, new()
        {
            lock (syncLock)
            {
                FullTextIndex<T> index = this.GetIndex<T>(indexName) as FullTextIndex<T>;
                if (index == null)
                {
                    throw new NinjaDbProException("Index must be of type FullTextIndex<T>: " + indexName);
                }

                indexManager.ClearIndexLazyValues<T>(indexName);
                return index.SearchAnyKeywords(keywords, ignoreCase);
            }
        }

        /// <summary>
        /// Adds a text index to the model's property that contains a long string or even a document 
        /// </summary>
        /// <typeparam name="T">Model to use</typeparam>
        /// <param name="indexName">Name of the index</param>
        /// <param name="propertyName">Name of the property to index</param>
        public void AddFullTextIndex<T>(string indexName, string propertyName) where T : class, new()
        {
            var index = new FullTextIndex<T>();
            index.IndexName = indexName;
            index.PropertyName = propertyName;
            index.Style = IndexStyle.NonUnique;
            // A full-text index is always non-unique and keyed by string. It goes through
            // AddIndex, so it is rebuilt right away.
            AddIndex<T, string>(index);
        }

        /// <summary>
        /// Adds an existing SingleIndex to the database
        /// </summary>
        /// <typeparam name="T">The Model to add the index to</typeparam>
        /// <typeparam name="TIndex">The type of object the index will allow such as int, string, etc</typeparam>
        public void AddIndex<T, TIndex>(BaseSingleIndex<T, TIndex> singleIndex) where T : class, new()
        {
            lock (syncLock)
            {
                EnsureDatabaseOpen();

                // Index changes are refused while a transaction is open, because the rebuild below
                // writes index data outside it.
                if (IsTransactionOpen)
                {
                    throw new NinjaDbProException("Cannot AddIndex for a connection with an open transaction");
                }

                System.Type tableType = typeof(T);
                RegisterTypeInSchema(tableType);

                // The index is registered first and then rebuilt from the existing rows. If the
                // rebuild fails, for example on a duplicate value in a unique index, the index is
                // deleted again and the error is rethrown. That way no half-built index is left
                // behind.
                indexManager.AddSingleIndex<T, TIndex>(singleIndex);

                try
                {
                    indexManager.RebuildIndex<T>(singleIndex.IndexName);
                }
                catch (Exception)
                {
                    indexManager.DeleteIndex(tableType, singleIndex.IndexName);
                    throw;
                }
            }
        }

        /// <summary>
        /// Adds an existing CompositeIndex to the database
        /// </summary>
        /// <typeparam name="T">The Model to add the index to</typeparam>
        public void AddCompositeIndex<T>(BaseCompositeIndex<T> compositeIndex) where T : class, new()
        {
            lock (syncLock)
            {
                EnsureDatabaseOpen();

                if (IsTransactionOpen)
                {
                    throw new NinjaDbProException("Cannot AddCompositeIndex for a connection with an open transaction");
                }

                System.Type tableType = typeof(T);
                RegisterTypeInSchema(tableType);

                indexManager.AddCompositeIndex<T>(compositeIndex);
                try
                {
                    indexManager.RebuildIndex<T>(compositeIndex.IndexName);
                }
                catch (Exception)
                {
                    indexManager.DeleteIndex(tableType, compositeIndex.IndexName);
                    throw;
                }
            }
        }

        /// <summary>
        /// Adds a new SingleIndex to the database
        /// </summary>
        /// <typeparam name="T">The Model to add the index to</typeparam>
        /// <typeparam name="TIndex">The type of object the index will allow such as int, string, etc</typeparam>
        /// <param name="indexName">Name of the index</param>
        /// <param name="propertyName">The property to index</param>
        /// <param name="indexStyle">Indexed values must be unique or not?</param>
        public void AddIndex<T, TIndex>(string indexName, string propertyName, IndexStyle indexStyle) where T : class, new()
        {
            lock (syncLock)
            {
                lock (syncLock)
                {
                    EnsureDatabaseOpen();

                    if (IsTransactionOpen)
                    {
                        throw new NinjaDbProException("Cannot AddIndex for a connection with an open transaction");
                    }

                    var tableType = typeof(T);
                    RegisterTypeInSchema(tableType);

                    indexManager.CreateSingleIndex<T, TIndex>(indexName, propertyName, indexStyle);

                    try
                    {
                        indexManager.RebuildIndex<T>(indexName);
                    }
                    catch (Exception)
                    {
                        indexManager.DeleteIndex(tableType, indexName);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a new CompositeIndex to the database
        /// </summary>
        /// <typeparam name="T">The Model to add the index to</typeparam>
        /// <param name="indexName">Name of the index</param>
        /// <param name="properties">The properties to index</param>
        /// <param name="indexStyle">Indexed values must be unique or not?</param>
        public void AddCompositeIndex<T>(string indexName, List<string> properties, IndexStyle indexStyle) where T : class, new()
        {
            lock (syncLock)
            {
                EnsureDatabaseOpen();

                if (IsTransactionOpen)
                {
                    throw new NinjaDbProException("Cannot AddCompositeIndex for a connection with an open transaction");
                }

                System.Type tableType = typeof(T);
                RegisterTypeInSchema(tableType);

                indexManager.CreateCompositeIndex<T>(indexName, properties, indexStyle);

                try
                {
                    indexManager.RebuildIndex<T>(indexName);
                }
                catch (Exception)
                {
                    indexManager.DeleteIndex(tableType, indexName);
                    throw;
                }
            }
        }


        /// <summary>
        /// Rebuilds all indexes for a particular table
        /// </summary>
        /// <typeparam name="T">The model to re-index</typeparam>
        public void ReIndex<T>() where T : class, new()
        {
            lock (syncLock)
            {
                EnsureDatabaseOpen();

                if (IsTransactionOpen)
                {
                    throw new NinjaDbProException("Cannot ReIndex for a connection with an open transaction");
                }

                indexManager.RebuildAllIndexes<T>();
            }
        }

        /// <summary>
        /// Removes a particular index from a table
        /// </summary>
        /// <typeparam name="T">The model to remove the index from</typeparam>
        /// <param name="indexName">The index name to remove</param>
        public void RemoveIndex<T>(string indexName)
        {
            lock (syncLock)
            {
                EnsureDatabaseOpen();

                if (IsTransactionOpen)
                {
                    throw new NinjaDbProException("Cannot RemoveIndex for a connection with an open transaction");
                }

                System.Type tableType = typeof(T);
                RegisterTypeInSchema(tableType);

                indexManager.DeleteIndex(tableType, indexName);
            }
        }

        /// <summary>
        /// Creates a new database if it does not exist and opens the existing database if it does
        /// Performance can be improved by only calling once when your application starts
        /// </summary>
        public void OpenDatabase()
        {
            lock (syncLock)
            {
                bool creatingNewDatabase = false;
                if (isDisposed)
                {
                    throw new ObjectDisposedException(nameof(NinjaDbPro));
                }

                ValidateLicense();

                if (IsDatabaseOpen)
                {
                    throw new NinjaDbProException("Database is already open");
                }

                // Cached table ids, identity counters, index lookups and the page index are
                // cleared, so nothing from a previous open carries over after a close and reopen
                // on the same instance.
                context.TableIds.Clear();
                identityCounters.Clear();
                indexLookups.Clear();
                context.RecordIndex.Reset();
                context.PageIndex = null;

                if (!Storage.DirectoryExists(DatabaseDirectory))
                {
                    Storage.CreateDirectory(DatabaseDirectory);
                }

                context.DataStream = Storage.StreamFactory(GetDataFilePath(), FileMode.OpenOrCreate, FileAccess.ReadWrite);
                storageStream = Storage.StreamFactory(GetIndexFilePath(), FileMode.OpenOrCreate, FileAccess.ReadWrite);

                // A new database is detected only when both files are empty. If only one file is
                // empty, the code takes the read path.
                if (context.DataStream.Length == 0 && storageStream.Length == 0)
                {
                    creatingNewDatabase = true;

                    DatabaseFileVersion = DatabaseAssemblyVersion;
                    WriteVersion(context.DataStream, DatabaseFileVersion);
                    WriteVersion(storageStream, DatabaseFileVersion);
                    WriteFileState(storageStream, bulkMode);
                    indexType = ShutdownFlag.Running;
                    WriteFileFlags(storageStream, indexType);
                    WriteTypeTable(storageStream);
                    WriteIndexTable(storageStream);
                    WriteRecordList(storageStream);
                }
                else
                {
                    //Read the states
                    bulkMode = ReadFileState();
                    indexType = ReadFileFlags();
                    ReadTypeTable();
                    ReadIndexTable();

                    // While a transaction was pending, the on-disk record list may hold
                    // uncommitted positions, so it is not read. The rollback further down restores
                    // the committed state.
                    if (bulkMode != BulkState.InTransaction)
                    {
                        ReadRecordList();
                    }
                }

                IsDatabaseOpen = true;

                indexManager.ClearTableCache();

                // A cleanly closed file is marked Open on disk right away. If the process dies
                // later, the next open sees Open or Running rather than Closed.
                if (bulkMode == BulkState.Closed)
                {
                    bulkMode = BulkState.Open;
                    WriteFileState(storageStream, bulkMode);
                }
                else if (bulkMode == BulkState.InTransaction)
                {
                    //If we crashed in the middle of a transaction we need to roll back
                    IsTransactionOpen = true;
                    // A BulkState of InTransaction at open means the last session stopped inside a
                    // transaction. IsTransactionOpen is forced to true first, so the rollback runs
                    // as if the transaction were still live.
                    RollbackTransaction();
                }
                else if (!creatingNewDatabase && !isLoaded && indexType == ShutdownFlag.Running)
                {
                    // Only reached when the file was not shut down cleanly (the flag still says
                    // Running) and no transaction was pending. Partial records left by the
                    // interruption are cut off before the data file is rewritten.
                    TruncateCorruptRecords();
                    // The record index is reset after truncation, so the rewrite rebuilds
                    // positions from the truncated file and not from stale offsets.
                    context.RecordIndex.Reset();
                    RewriteDatabaseFile(true);
                }

                // The Running flag is written on every open. A crash before CloseDatabase leaves
                // it set, and that triggers the truncate-and-rewrite path on the next open.
                indexType = ShutdownFlag.Running;
                WriteFileFlags(storageStream, indexType);

                // A new database already has the current version from the header writes above, so
                // only existing files need to be checked for an upgrade.
                if (!creatingNewDatabase)
                {
                    UpgradeFileVersions(DatabaseAssemblyVersion);
                }
            }
        }


        private void UpgradeFileVersions(decimal databaseAssemblyVersion)
        {
            decimal mainDbVersion = ReadVersion(context.DataStream);
            decimal cacheDbVersion = ReadVersion(storageStream);

            //If less than 2.21 gotta wipe the table because old file format
            if (mainDbVersion < 2.21m)
            {
                Truncate<TableIndex>();
            }

            if (mainDbVersion != databaseAssemblyVersion)
            {
                WriteVersion(context.DataStream, DatabaseAssemblyVersion);
            }

            if (cacheDbVersion != databaseAssemblyVersion)
            {
                WriteVersion(storageStream, DatabaseAssemblyVersion);
            }

            DatabaseFileVersion = databaseAssemblyVersion;
        }

        /// <summary>
        /// Closes the database
        /// </summary>
        public void CloseDatabase()
        {
            lock (syncLock)
            {
                if (!IsDatabaseOpen)
                {
                    throw new NinjaDbProException("Database is not open");
                }

                if (IsTransactionOpen)
                {
                    RollbackTransaction();
                }

                bulkMode = BulkState.Closed;
                indexType = ShutdownFlag.ShutDown;
                RewriteDatabaseFile(false);
                CloseStreams();

                context.PageIndex = null;

                freeSpace.Clear();

                indexManager.ClearTableCache();

                IsDatabaseOpen = false;
            }
        }

        /// <summary>
        /// Create a new ObjectQuery that can be lazy loaded
        /// </summary>
        public ObjectQuery<T> CreateObjectQuery<T>() where T : class, new()
        {
            lock (syncLock)
            {
                EnsureDatabaseOpen();

                var tableType = typeof(T);
                if (context.TableIds.ContainsKey(tableType))
                {
                    int key = context.TableIds[tableType];
                    IIndex2 pageIndex = GetOrLoadPageIndex(storageStream);
                    var query = pageIndex.GetPositions(key);

                    var returnValue = new ObjectQuery<T>(query, this);
                    return returnValue;
                }

                // An unregistered type gives an empty query instead of an exception.
                return new ObjectQuery<T>(new List<long>(), this);
            }
        }

        /// <summary>
        /// Create a query based on the index to use for reading the database
        /// These indexes are created with AddIndex method
        /// </summary>
        /// <typeparam name="T">The class of the index</typeparam>
        /// <typeparam name="TIndex">The type of property the index uses</typeparam>
        /// <param name="indexName">The name of the index</param>
        public List<SingleIndexRecord<T, TIndex>> CreateIndexQuery<T, TIndex>(string indexName) where T : class, new()
        {

            lock (syncLock)
            {
                EnsureDatabaseOpen();

                // Each index query clears the cached lazy values for that index first, so the
                // records returned load fresh data.
                indexManager.ClearIndexLazyValues<T>(indexName);

                return indexManager.QuerySingleIndex<T, TIndex>(indexName);
            }
        }

        /// <summary>
        /// Creates a query based on the CompositeIndex to use for reading the database.
        /// These indexes are created with AddCompositeIndex method
        /// </summary>
        /// <typeparam name="T">The class of the index</typeparam>
        /// <param name="indexName">The name of the index</param>
        public List<CompositeIndexRecord<T>> CreateCompositeIndexQuery<T>(string indexName) where T : class, new()
        {

            lock (syncLock)
            {
                EnsureDatabaseOpen();

                indexManager.ClearIndexLazyValues<T>(indexName);

                return indexManager.QueryCompositeIndex<T>(indexName);
            }
        }

        /// <summary>
        /// Creates a query based on the index entries you are looking for to use for reading the database
        /// These indexes are created with AddIndex method
        /// </summary>
        /// <typeparam name="T">The class of the index</typeparam>
        /// <typeparam name="TIndex">The type of property the index uses</typeparam>
        /// <param name="indexName">The name of the index</param>
        /// <param name="valueToFind">The values of the index to return in the query</param>
        public List<SingleIndexRecord<T, TIndex>> CreateIndexQuery<T, TIndex>(string indexName, TIndex valueToFind) where T : class, new()
        {

            lock (syncLock)
            {
                EnsureDatabaseOpen();

                indexManager.ClearIndexLazyValues<T>(indexName);

                return indexManager.FindSingleIndexRecords<T, TIndex>(indexName, valueToFind);
            }
        }

        /// <summary>
        /// Creates a query based on the CompositeIndex entries you are looking for to use for reading the database
        /// These indexes are created with AddCompositeIndex method
        /// </summary>
        /// <typeparam name="T">The class of the index</typeparam>
        /// <param name="indexName">The name of the index</param>
        /// <param name="valuesToFind">The values of the index to return in the query</param>
        public List<CompositeIndexRecord<T>> CreateCompositeIndexQuery<T>(string indexName, List<object> valuesToFind) where T : class, new()
        {
            lock (syncLock)
            {
                EnsureDatabaseOpen();

                indexManager.ClearIndexLazyValues<T>(indexName);

                return indexManager.FindCompositeIndexRecords<T>(indexName, valuesToFind);
            }
        }

        /// <summary>
        /// Clears all cached LazyLoaded values in all tables
        /// </summary>
        public void ClearLazyLoadedValues()
        {
            // This call does not take syncLock, unlike the other public members.
            indexManager.ClearAllLazyValues();
        }

        /// <summary>
        /// Load all records from the index, passing false will return the load in descending order
        /// </summary>
        /// <typeparam name="T">The model to load</typeparam>
        /// <param name="indexName">The index to use for loading</param>
        /// <param name="ascending">Order to return, true for smallest to largest, false for largest to smallest</param>
        public List<T> LoadAllByIndex<T>(string indexName, bool ascending) where T : class, new()
        {
            // Uses page 1 and a size of int.MaxValue, so the whole index is loaded in the
            // requested order.
            return LoadPageByIndex<T>(indexName, 1, int.MaxValue, ascending);
        }

        /// <summary>
        /// Load pages of records from the index, passing false will return the load in descending order
        /// </summary>
        /// <typeparam name="T">The model to load</typeparam>
        /// <param name="indexName">The index to use for loading</param>
        /// <param name="pageNumber">The page to read from the database</param>
        /// <param name="pageSize">The size of the returned list</param>
        /// <param name="ascending">Order to return, true for smallest to largest, false for largest to smallest</param>
        public List<T> LoadPageByIndex<T>(string indexName, int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            ValidatePagingArguments(pageNumber, pageSize);

            lock (syncLock)
            {
                EnsureDatabaseOpen();

                IEnumerable<long> positions;

                if (ascending)
                {
                    positions = indexManager.GetPrimaryKeys<T>(indexName);
                }
                else
                {
                    positions = indexManager.GetPrimaryKeysDescending<T>(indexName);
                }

                // This paging uses the same 1-based math as LoadPage, applied to the index order.
                // The arguments are checked before the lock is taken.
                positions = positions.Skip((pageNumber - 1) * pageSize).Take(pageSize);

                List<T> results = positions.Select(Load<T>).ToList();
                return results;
            }
        }

        /// <summary>
        /// Delete the entire database with its data and index files
        /// </summary>
        public void DeleteEntireDatabase()
        {
            lock (syncLock)
            {
                if (IsDatabaseOpen)
                {
                    throw new NinjaDbProException("Close the database before deleting it");
                }

                if (this.Storage.DirectoryExists(this.DatabaseDirectory))
                {
                    if (this.Storage.FileExists(GetDataFilePath()))
                    {
                        this.Storage.DeleteFile(GetDataFilePath());
                    }

                    if (this.Storage.FileExists(GetIndexFilePath()))
                    {
                        this.Storage.DeleteFile(GetIndexFilePath());
                    }

                    // The third file path is deleted as well, so no index file from an earlier
                    // database is picked up when a new one is created in the same directory.
                    if (this.Storage.FileExists(context.SchemaManager.GetFilePath()))
                    {
                        this.Storage.DeleteFile(context.SchemaManager.GetFilePath());
                    }

                    context.PageIndex = null;
                }
            }
        }

        /// <summary>
        /// Packs the database
        /// </summary>
        public long Pack()
        {
            lock (syncLock)
            {
                EnsureDatabaseOpen();

                if (IsTransactionOpen)
                {
                    throw new NinjaDbProException("End the transaction before packing the database");
                }

                // Returns the value from CompactDataFile. Packing is refused while a transaction
                // is open.
                long result = CompactDataFile();

                return result;
            }
        }

        private bool IsNewRecord(object row)
        {
            System.Type type = row.GetType();
            PropertyInfo insertFlag = GetInsertFlagProperty(type);
            // A record counts as new when the type has no insert-flag property or when that flag
            // is true. Only when the flag exists and is false does the primary key decide, where a
            // key of 0 means new.
            if (!(insertFlag is PropertyInfo) || (bool)insertFlag.GetValue(row, null))
            {
                return true;
            }
            PropertyInfo pkProperty = GetPrimaryKeyProperty(type);

            // Convert.ToInt64 lets a primary key of any integral type be compared against 0.
            long pkLong = Convert.ToInt64(pkProperty.GetValue(row, null));
            return (pkLong == 0);
        }

        /// <summary>
        /// Saves a row to the database.  There must be a public/private property with <![CDATA[PrimaryKeySignal]]> attribute.
        /// Use SavePartial to only save certain properties and fields of an object
        /// </summary>
        /// <typeparam name="T">The classes to save</typeparam>
        public T Save<T>(T value) where T : class, new()
        {
            lock (syncLock)
            {
                var returnValue = SaveObject<T>(value);
                SaveChanges();
                return returnValue;
            }
        }

        /// <summary>
        /// Saves only some properties and fields of an object.
        /// The stored version is loaded from disk, the listed properties and fields are copied onto it and it is saved.
        /// </summary>
        /// <typeparam name="T">The class to save partial information for</typeparam>
        /// <param name="value">The object to update some or all properties for</param>
        /// <param name="fieldsOrPropertiesToSave">List of properties and/or fields to save</param>
        /// <returns>An updated version of the object from disk, so any updated/new values are available</returns>
        public T SavePartial<T>(T value, List<string> fieldsOrPropertiesToSave) where T : class, new()
        {
            System.Type type = typeof(T);
            PropertyInfo pk = GetPrimaryKeyProperty(type);

            //Have to load any previous data and update only the properties/fields passed in
            long primaryKey = Convert.ToInt64(pk.GetValue(value, null));

            T loadedFromDisk;
            // A key of 0 marks an unsaved object, so the merge starts from a fresh default
            // instance instead of loading from disk.
            if (primaryKey == 0)
            {
                loadedFromDisk = (T)Activator.CreateInstance(type);
            }
            else
            {
                // If no stored row has this key, Load returns null and the merge below receives a
                // null target.
                loadedFromDisk = Load<T>(primaryKey);
            }

            //Merge the value into read from disk
            CopyMembers(value, loadedFromDisk, type, fieldsOrPropertiesToSave);

            //Save and return the actual object on disk
            T saveResult = Save<T>(loadedFromDisk);
            pk.SetValue(value, pk.GetValue(saveResult, null), null);
            return saveResult;
        }

        /// <summary>
        /// Saves a list of rows to the database.  There must be a public/private property with <![CDATA[PrimaryKeySignal]]> attribute.
        /// Rows marked as deleted are deleted and removed from the list
        /// </summary>
        /// <typeparam name="T">The list to save</typeparam>
        public List<T> Save<T>(List<T> list) where T : class, new()
        {
            lock (syncLock)
            {
                List<T> returnValue;

                System.Type type = typeof(T);
                PropertyInfo pkProperty = GetPrimaryKeyProperty(type);
                PropertyInfo deleteFlag = GetSoftDeleteProperty(type);

                System.Collections.Generic.List<int> indexesToDelete = new System.Collections.Generic.List<int>();

                // The list is saved atomically. A transaction is opened here only if the caller
                // has none open. If the caller already has one, it is neither committed nor rolled
                // back here.
                bool savingAtomicTransaction = false;
                if (!IsTransactionOpen)
                {
                    BeginTransaction();
                    savingAtomicTransaction = true;
                }

                try
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        // A row whose soft-delete property is true is deleted by its primary key
                        // instead of saved. Its position is remembered so it can be removed from
                        // the returned list.
                        if (deleteFlag is PropertyInfo && (bool)deleteFlag.GetValue(list[i], null))
                        {
                            long primaryKey = Convert.ToInt64(pkProperty.GetValue(list[i], null));
                            DeleteRecord(type, primaryKey);
                            indexesToDelete.Add(i);
                        }
                        else
                        {
                            SaveObject<T>(list[i]);
                        }
                    }

                    // Indexes are removed from highest to lowest, so earlier removals do not shift
                    // the positions still to be removed. For example, with deletes at 1 and 3,
                    // index 3 goes first, then 1.
                    for (int i = indexesToDelete.Count - 1; i >= 0; i--)
                    {
                        list.RemoveAt(indexesToDelete[i]);
                    }

                    SaveChanges();
                }
                catch (Exception)
                {
                    // Only a transaction started by this call is rolled back. The exception is
                    // rethrown either way.
                    if (IsTransactionOpen)
                    {
                        if (savingAtomicTransaction == true)
                        {
                            RollbackTransaction();
                        }
                    }

                    throw;
                }
                finally
                {
                    // The lazy value cache is cleared on both success and failure, so no cached
                    // values from a partly saved list survive.
                    lazyValueCache.Clear();
                }

                if (IsTransactionOpen)
                {
                    if (savingAtomicTransaction == true)
                    {
                        CommitTransaction();
                    }
                }

                returnValue = list;

                return returnValue;
            }
        }

        /// <summary>
        /// Deletes a row from the database, the row must have a public/private property with <![CDATA[PrimaryKeySignal]]> attribute
        /// </summary>
        /// <typeparam name="T">A list of classes to delete</typeparam>
        /// <param name="row">The model to delete</param>
        /// <returns>1 if row is deleted, otherwise 0</returns>
        public int Delete<T>(T row) where T : class, new()
        {
            lock (syncLock)
            {
                System.Type type = typeof(T);

                GetPrimaryKeyProperty(type);

                // Returns 0 when the type has no cached key property. Otherwise the row is deleted
                // through its key value.
                if (keyPropertyCache.ContainsKey(type))
                {
                    return Delete<T>(Convert.ToInt64(keyPropertyCache[type].GetValue(row, null)));
                }

                return 0;
            }
        }

        /// <summary>
        /// Deletes rows from the database, the row must have a public/private property with <![CDATA[PrimaryKeySignal]]> attribute
        /// </summary>
        /// <param name="primaryKeys">The primary keys of the rows to delete</param>
        /// <returns>Number of rows deleted</returns>
        public int Delete<T>(long[] primaryKeys) where T : class, new()
        {
            lock (syncLock)
            {
                EnsureDatabaseOpen();

                // RowsDeleted is reset before the loop, so the returned count covers only this
                // call.
                this.context.RowsDeleted = 0;

                System.Type type = typeof(T);
                foreach (long primaryKey in primaryKeys)
                {
                    DeleteRecord(type, primaryKey);
                }


                SaveChanges();
                lazyValueCache.Clear();

                return context.RowsDeleted;
            }
        }

        /// <summary>
        /// Deletes a row from the database, the row must have a public/private property with <![CDATA[PrimaryKeySignal]]> attribute
        /// </summary>
        /// <param name="primaryKey">The primary key of the row to delete</param>
        /// <returns>1 if row is deleted, otherwise 0</returns>
        public int Delete<T>(long primaryKey) where T : class, new()
        {
            lock (syncLock)
            {
                this.context.RowsDeleted = 0;

                System.Type type = typeof(T);
                DeleteRecord(type, primaryKey);

                SaveChanges();
                lazyValueCache.Clear();

                return context.RowsDeleted;
            }
        }

        private void DeleteRecord(System.Type type, long primaryKey)
        {
            var cacheKey = BuildCacheKey(type, primaryKey);

            // The cached free-space entry for this row is dropped before the table check. A type
            // with no table id is skipped without error.
            freeSpace.Remove(cacheKey);

            EnsureDatabaseOpen();

            if (context.TableIds.ContainsKey(type))
            {
                int keyTable = context.TableIds[type];
                AddUnusedSpace(keyTable, primaryKey);
            }
        }

        /// <summary>
        /// Counts the number of records for the passed in class
        /// </summary>
        /// <typeparam name="T">The object to count</typeparam> 
        public int RowCount<T>() where T : class, new()
        {
            lock (syncLock)
            {
                EnsureDatabaseOpen();
                int countRows = 0;

                System.Type type = typeof(T);

                if (context.TableIds.ContainsKey(type))
                {
                    int key = context.TableIds[type];
                    countRows = CountMatchingRecords(key);
                }

                return countRows;
            }
        }

        /// <summary>
        /// Truncates the table by removing any rows that were added
        /// </summary>
        /// <typeparam name="T">The object to truncate</typeparam>
        /// <returns>The number of rows truncated</returns>
        public int Truncate<T>() where T : class, new()
        {
            lock (syncLock)
            {
                EnsureDatabaseOpen();
                this.context.RowsDeleted = 0;

                System.Type type = typeof(T);

                if (context.TableIds.ContainsKey(type))
                {
                    int key = context.TableIds[type];
                    // The table's own id and all descendant ids are gathered. Each one's index
                    // entries and its type mapping are then removed, so related tables are
                    // truncated along with it.
                    freeSlots.Add(key);
                    var indexesToWipe = GetDescendantIds(key);
                    freeSlots.AddRange(indexesToWipe);

                    var tablesToRemoveFromDictionary = new List<System.Type>();
                    foreach (int indexId in freeSlots)
                    {
                        if (context.TableIndexes.ContainsKey(indexId))
                        {
                            context.TableIndexes.Remove(indexId);
                        }

                        //Also clear from the dictionary
                        foreach (var tableIdDictionary in context.TableIds)
                        {
                            if (tableIdDictionary.Value == indexId)
                            {
                                tablesToRemoveFromDictionary.Add(tableIdDictionary.Key);
                                // Only the first type mapped to an id is taken. Each id belongs to
                                // one type.
                                break;
                            }
                        }
                    }

                    // Removal happens after the enumeration, because context.TableIds cannot be
                    // changed while it is being iterated.
                    foreach (var tableToRemove in tablesToRemoveFromDictionary)
                    {
                        indexManager.DeleteTableIndexes(tableToRemove);
                        context.TableIds.Remove(tableToRemove);
                        identityCounters.Remove(tableToRemove);
                    }

                    RewriteDatabaseFile(false);

                    // freeSlots is cleared only after the rewrite. An exception during the rewrite
                    // leaves the ids in it.
                    freeSlots.Clear();
                }

                return context.RowsDeleted;
            }
        }
        #region Read Operations
        /// <summary>
        /// Loads a type of object by its primary key
        /// </summary>
        /// <typeparam name="T">The type of object to load</typeparam>
        /// <param name="primaryKey">The object's primary key</param>
        /// <returns>The object based on a serialized read from its byte position</returns>
        public T Load<T>(long primaryKey) where T : class, new()
        {
            lock (syncLock)
            {
                EnsureDatabaseOpen();

                var type = typeof(T);

                if (context.TableIds.ContainsKey(type))
                {
                    int tableId = context.TableIds[type];

                    IIndex2 pageIndex = GetOrLoadPageIndex(storageStream);
                    long? position = pageIndex.FindPosition(tableId, primaryKey);

                    // A null position means the key was not found, and the method returns null.
                    if (position != null && position.HasValue)
                    {
                        var returnValue = (T)ReadRecord((long)position, type, primaryKey);

                        // Related objects are loaded after the record itself is read.
                        TraverseRelations(returnValue, type, primaryKey);
                        return returnValue;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Loads some properties and fields of a type of object by its primary key
        /// </summary>
        /// <typeparam name="T">The type of object to load</typeparam>
        /// <param name="primaryKey">The object's primary key</param>
        /// <returns>The object based on a serialized read from its byte position</returns>
        public T LoadPartial<T>(long primaryKey, List<string> propertiesOrFieldsToLoad) where T : class, new()
        {
            T loadedFromDisk = Load<T>(primaryKey);

            T returnValue = new T();
            // Members not listed keep the defaults of a new T. If no row matches the key, the
            // loaded value is null.
            CopyMembers(loadedFromDisk, returnValue, typeof(T), propertiesOrFieldsToLoad);

            return returnValue;
        }

        /// <summary>
        /// Loads a row from the database.  This method uses the Type object instead of generics.
        /// </summary>
        /// <param name="type">The type of object to load.  This type must be in the database or the result will be null.</param>
        /// <param name="primaryKey">The object's primary key.</param>
        /// <returns>The object based on a serialized read from its byte position</returns>
        public object Load(System.Type type, long primaryKey)
        {
            lock (syncLock)
            {
                EnsureDatabaseOpen();

                if (context.TableIds.ContainsKey(type))
                {
                    int tableId = context.TableIds[type];

                    IIndex2 pageIndex = GetOrLoadPageIndex(storageStream);
                    long? position = pageIndex.FindPosition(tableId, primaryKey);

                    if (position != null && position.HasValue)
                    {
                        var returnValue = ReadRecord((long)position, type, primaryKey);
                        TraverseRelations(returnValue, type, primaryKey);
                        return returnValue;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Returns all matching instances in a table
        /// </summary>
        /// <typeparam name="T">The class to load</typeparam>
        /// <returns>A list of T</returns>
        public List<T> LoadAll<T>() where T : class, new()
        {
            // Page 1 with a size of int.MaxValue returns every row. For example,
            // Skip(0).Take(int.MaxValue).
            return LoadPage<T>(1, int.MaxValue, true);
        }

        /// <summary>
        /// Returns a page of matching instances in a table
        /// </summary>
        /// <typeparam name="T">The class to load</typeparam>
        /// <param name="pageNumber">The page to read, starting at 1</param>
        /// <param name="pageSize">Size of the pages read - I.e. 1000 would return a list of 1000 objects/rows</param>
        /// <param name="ascending">True if data is returned in the order stored, otherwise false to load from end of DB to front</param>
        public List<T> LoadPage<T>(int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            List<T> returnValues = null;

            ValidatePagingArguments(pageNumber, pageSize);

            lock (syncLock)
            {
                EnsureDatabaseOpen();
                returnValues = new List<T>();

                var type = typeof(T);

                if (context.TableIds.ContainsKey(type))
                {
                    IIndex2 pageIndex = GetOrLoadPageIndex(storageStream);

                    IEnumerable<BlockInfo> positions = pageIndex.GetBlocks(new int?(context.TableIds[type]));

                    if (!ascending)
                    {
                        // Without this reordering, rows come in the page index's block order.
                        // Descending sorts them by file offset, so the newest-written rows come
                        // first.
                        positions = positions.OrderByDescending(s => s.GetOffset());
                    }

                    // Page numbers start at 1. For example, page 3 with a size of 50 skips 100
                    // rows and takes 50.
                    positions = positions.Skip((pageNumber - 1) * pageSize).Take(pageSize);

                    foreach (var tuple in positions)
                    {
                        var row = ReadRecord(tuple.GetOffset(), type, tuple.GetPrimaryKey()) as T;

                        // A record that cannot be read as T is left out, so a page can come back
                        // shorter than pageSize.
                        if (row != null)
                        {
                            returnValues.Add(row);
                        }
                    }
                }
            }

            return returnValues as List<T>;
        }
        #endregion
    }
}
