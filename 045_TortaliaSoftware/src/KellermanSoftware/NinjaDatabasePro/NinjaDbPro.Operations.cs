using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Caching;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Embedded C# database engine capable of saving, querying, indexing, and performing full-text searches.
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Roll back a transaction that has uncommitted changes
        /// </summary>
        public void RollbackTransaction()
        {
            lock (syncRoot)
            {
                EnsureOpen();

                if (!IsTransactionOpen)
                    throw new NinjaDbProException(Language.TransactionClosed);

                changeLog.ResetIndexCache();
                schema.Header.ClearCache();

                // The journal file at the index path holds the pre-transaction copy of the schema
                // file, so recreating the schema file and copying the journal in restores the
                // state before the transaction began.
                storageStream.Seek(0, SeekOrigin.Begin);
                // The flag is cleared before the stream is swapped so that anything called below
                // sees no open transaction, even if the copy fails part way.
                IsTransactionOpen = false;
                storageStream.Close();
                // FileMode.Create truncates the schema file to zero bytes; the journal copy below
                // must then succeed completely or the schema file is left partial.
                storageStream = schema.Storage.StreamFactory(GetSchemaFilePath(), FileMode.Create, FileAccess.ReadWrite); //wipe out everything

                //copy the backup file back into the file
                using (var ts = schema.Storage.StreamFactory(GetIndexFilePath(), FileMode.Open, FileAccess.Read) as IStorageStream)
                {

                    // The journal is opened read only and disposed before the delete below,
                    // because the file cannot be deleted while this handle still holds it open.
                    schema.Storage.CopyStream(ts, storageStream);

                }
                //delete the original backup file
                schema.Storage.DeleteFile(GetIndexFilePath());

                //set the status flag
                schema.SegmentIndex = DatabaseStatus.Open;
                // The status is written as Open on the restored file so a later open does not see
                // InTransaction again and roll back a second time.
                WriteStatus(storageStream, schema.SegmentIndex);

                // Free spaces are captured before the reopen, which resets in-memory state; they
                // are merged back in after the reopen.
                List<StorageEntry> freeSpaces = GetFreeSpaces() as List<StorageEntry>;

                //reset local variables
                schema.Index = null;
                // Cached value offsets describe the discarded transaction's layout and must not
                // survive into the reopened database.
                schema.ValueOffsets.Clear();

                //save the files to disk
                storageStream.Close();
                // Both files are closed and IsDatabaseOpen is cleared because OpenDatabase throws
                // if the database is already open.
                schema.DataStream.Close();
                IsDatabaseOpen = false;

                //opens the database with the correct files
                // Need this flag so when open calls us recursively we don't
                // get in an infinite loop
                schema.IsEncrypted = true;
                // IsEncrypted is used here as a reentrancy marker: while it is true, OpenDatabase
                // skips the dirty-file truncation branch, so the reopen after a rollback does not
                // run crash recovery.
                OpenDatabase();
                schema.IsEncrypted = false;

                // With no captured free spaces there is nothing to merge, and the database is not
                // rewritten.
                if (freeSpaces.Count > 0)
                {
                    foreach (StorageEntry entry in freeSpaces)
                    {
                        MergeFreeSpace(entry);
                    }

                    // Written once after all merges instead of once per entry.
                    WriteDatabase(false);
                }

            } //lock

        }

        /// <summary>
        /// Open the database. A valid license is required before calling. OpenDatabase needs to be called before performing any other operation.
        /// If there is a transaction journal file open then it will rollback the pending transaction.
        /// </summary>
        /// <exception cref="NinjaDbProException">Thrown when there are issues opening the database</exception>
        /// <exception cref="IOException">Thrown when there are major IO issues</exception>
        public void OpenDatabase()
        {
            // Set only when both files are empty, which suppresses dirty-file recovery and the
            // version upgrade for a file that was just created.
            bool isNewDatabase = false;

            lock (syncRoot)
            {
                //check to make sure not already disposed
                if (isClosed == true)
                    throw new ObjectDisposedException(Language.DatabaseDisposed);

                //verify correct license
                ValidateLicense();

                //Make sure it is not already open
                if (IsDatabaseOpen == true)
                    throw new NinjaDbProException(Language.DatabaseAlreadyOpen);

                //clear all lookups
                tableIds.Clear();
                // Lookups from any earlier open are cleared so state from a previous file is not
                // reused after a reopen, such as the one done by RollbackTransaction.
                schema.SizeByType.Clear();
                recordOffsets.Clear();
                bulkBuffer.Clear();
                schema.Index = null;

                //create the data directory if not exists
                if (!Storage.DirectoryExists(DatabaseDirectory))
                {
                    // Creating the directory first lets OpenOrCreate below succeed on a first run.
                    Storage.CreateDirectory(DatabaseDirectory);
                }

                //open the data and schema files
                schema.DataStream = Storage.StreamFactory(GetDataFilePath(), FileMode.OpenOrCreate, FileAccess.ReadWrite);
                // OpenOrCreate means a missing file is created empty, which the length check below
                // treats as a new database.
                storageStream = Storage.StreamFactory(GetSchemaFilePath(), FileMode.OpenOrCreate, FileAccess.ReadWrite);

                //if the files are 0, set some defaults
                if (schema.DataStream.Length == 0 && storageStream.Length == 0)
                {
                    // A new database only when both files are empty; if just one is empty, the
                    // else branch tries to read metadata from both.
                    isNewDatabase = true;

                    //store the new version to the files
                    DatabaseFileVersion = DatabaseAssemblyVersion;
                    // The version decimal is written first in both files, and UpgradeFileVersion
                    // later reads it back.
                    WriteDecimal(schema.DataStream, DatabaseFileVersion);
                    WriteDecimal(storageStream, DatabaseFileVersion);

                    //write initial status value
                    WriteStatus(storageStream, schema.SegmentIndex);

                    // The mode is marked Dirty while the database is open; only CloseDatabase sets
                    // it to Clean. If Dirty is found on a later open, the last session did not
                    // close properly.
                    schema.BlockIndex = BlockTable.Dirty;
                    WriteMode(storageStream, schema.BlockIndex);

                    // Write order fixes the on-disk layout: version, status, mode, type map,
                    // index, free spaces. The read branch follows the same order.
                    WriteTypeMap(storageStream);
                    WriteIndex(storageStream);
                    WriteFreeSpaces(storageStream);

                }
                else
                {
                    //read the metadatas from the file
                    schema.SegmentIndex = ReadStatus();
                    // The reads run in the same order as the writes in the new-file branch, and
                    // each read continues from where the previous one stopped.
                    schema.BlockIndex = ReadMode();
                    ReadTypeMap();
                    ReadIndex();

                    // Free spaces are not read while a transaction is pending, because
                    // RollbackTransaction restores the schema file and reopens, reading them from
                    // the restored file.
                    if (schema.SegmentIndex != DatabaseStatus.InTransaction)
                    {
                        ReadFreeSpaces();

                    }

                }

                //database files are now open
                IsDatabaseOpen = true;
                // The index cache is reset only once the files are marked open.
                changeLog.ResetIndexCache();



                // Closed means the last session shut down properly, so only the status is updated.
                if (schema.SegmentIndex == DatabaseStatus.Closed)
                {
                    schema.SegmentIndex = DatabaseStatus.Open;
                    WriteStatus(storageStream, schema.SegmentIndex);
                }
                //if the correct flag was never written, need to rollback database to a previously known state
                else if (schema.SegmentIndex == DatabaseStatus.InTransaction)
                {
                    //Rollback the database transaction
                    IsTransactionOpen = true;
                    // IsTransactionOpen is set first because RollbackTransaction throws when no
                    // transaction is open. The rollback reopens the database recursively.
                    RollbackTransaction();

                }
                else if (!isNewDatabase && !schema.IsEncrypted && schema.BlockIndex == BlockTable.Dirty)
                {
                    //the application was not closed properly
                    TruncateInvalidRecords();
                    // Truncation leaves buffered bulk writes invalid, so they are dropped before
                    // the full rewrite.
                    bulkBuffer.Clear();
                    // This is the crash recovery path for a Dirty mode without a pending
                    // transaction; the flag passed is true here, unlike the other WriteDatabase
                    // calls.
                    WriteDatabase(true);

                }

                //now in valid state where we can begin writing to database
                schema.BlockIndex = BlockTable.Dirty;
                // Dirty is written on every open so a crash before CloseDatabase is detected on
                // the next open.
                WriteMode(storageStream, schema.BlockIndex);

                if (!isNewDatabase)
                {
                    // A new database already holds the current version, so only existing files are
                    // checked for an upgrade.
                    UpgradeFileVersion(DatabaseAssemblyVersion);

                }//have database


            }//lock
        }

        /// <summary>
        /// Reads the version decimal from each file, rebuilds TableIndex data for files older than
        /// 2.21, and stamps the current version into any file that differs.
        /// </summary>
        private void UpgradeFileVersion(decimal databaseAssemblyVersion)
        {
            // The read continues from the current stream positions, so this depends on where the
            // stream positions are left by the preceding reads and writes.
            decimal actualDatabaseAssembly = ReadDecimal(schema.DataStream);
            decimal actualValueAssembly = ReadDecimal(storageStream);

            // Files written before version 2.21 have their TableIndex records truncated.
            if (actualDatabaseAssembly < 2.21M)
            {
                Truncate<TableIndex>();

            }

            //always upgrade to latest version
            if (actualDatabaseAssembly != databaseAssemblyVersion)
                WriteDecimal(schema.DataStream, DatabaseAssemblyVersion);

            // Each file is checked on its own, so one file is rewritten even when the other
            // already matches.
            if (actualValueAssembly != databaseAssemblyVersion)
                WriteDecimal(storageStream, DatabaseAssemblyVersion);

            // After this call, DatabaseFileVersion always equals the assembly version.
            DatabaseFileVersion = databaseAssemblyVersion;
        }

        /// <summary>
        /// Close the database. All changes that were not written to the database during Save are written to the database when this is called.
        /// Will rollback a transaction if one was started.
        /// </summary>
        /// <exception cref="NinjaDbProException">Thrown when there are issues closing the database</exception>
        public void CloseDatabase()
        {
            // A pending transaction is rolled back before the status is set to Closed, so
            // uncommitted changes are never persisted on close.
            lock (syncRoot)
            {
                //check state
                if (IsDatabaseOpen == false)
                    throw new NinjaDbProException(Language.DatabaseClosed);

                //if there is another open transaction, rollback the changes
                if (IsTransactionOpen == true)
                    RollbackTransaction();

                //set the status values
                schema.SegmentIndex = DatabaseStatus.Closed;
                // Clean plus Closed tells the next OpenDatabase that no recovery is needed.
                schema.BlockIndex = BlockTable.Clean;
                // The status is written before the storage is closed, because WriteDatabase needs
                // the open streams.
                WriteDatabase(false);

                //close all files
                CloseStorage();
                // In-memory state is cleared after the files are closed so a later OpenDatabase
                // starts from a clean state.
                schema.Index = null;
                schema.Header.ClearCache();
                changeLog.ResetIndexCache();
                IsDatabaseOpen = false;
            }
        }

        /// <summary>
        /// Creates a new ObjectQuery that is used to retrieve objects from the database.
        /// ObjectQuery is "lazy" meaning it has very fast and configurable paging/caching built in.
        /// </summary>
        /// <typeparam name="T">Object type saved to the database</typeparam>
        /// <returns>New ObjectQuery</returns>
        public ObjectQuery<T> CreateObjectQuery<T>() where T : class, new()
        {
            // A type never registered has no table id, so an empty query is returned instead of
            // throwing.
            lock (syncRoot)
            {
                EnsureOpen();

                Type typeToFind = typeof(T);
                if (!tableIds.ContainsKey(typeToFind))
                    return new ObjectQuery<T>(new List<long>(), this);

                int tableId = tableIds[typeToFind];
                // The relation table is read from storage on every call, so the keys reflect the
                // current file.
                RelationIndex relations = LoadTable(storageStream) as RelationIndex;
                return new ObjectQuery<T>(relations.GetLinkedKeys(tableId), this);
            }
        }

        /// <summary>
        /// Create an index query to return values by index position.
        /// </summary>
        /// <typeparam name="T">Object type used in the index</typeparam>
        /// <typeparam name="TIndex">Value type of the index. For MatchCase.Insensitive indexes use string</typeparam>
        /// <param name="indexName">Name of the index</param>
        /// <returns>List of matching index records</returns>
        /// <exception cref="NinjaDbProException">Thrown when there are issues creating the query</exception>
        public List<SingleIndexRecord<T, TIndex>> CreateIndexQuery<T, TIndex>(string indexName) where T : class, new()
        {
            lock (syncRoot)
            {
                EnsureOpen();
                // Each query clears cached lazy values for the index first, so results load from
                // current data and not from stale objects.
                changeLog.ClearIndexLazyValues<T>(indexName);

                return changeLog.QuerySingleIndex<T, TIndex>(indexName);
            }
        }

        /// <summary>
        /// Create a composite index query to return values by index position.
        /// </summary>
        /// <typeparam name="T">Object type used in the index</typeparam>
        /// <param name="indexName">Name of the composite index</param>
        /// <returns>List of matching composite index records</returns>
        /// <exception cref="NinjaDbProException">Thrown when there are issues creating the query</exception>
        public List<CompositeIndexRecord<T>> CreateCompositeIndexQuery<T>(string indexName) where T : class, new()
        {
            lock (syncRoot)
            {
                EnsureOpen();
                changeLog.ClearIndexLazyValues<T>(indexName);

                return changeLog.QueryCompositeIndex<T>(indexName);
            }
        }

        /// <summary>
        /// Create an index query to return records with the matching indexValue. Multiple objects can share the same index value (not unique).
        /// </summary>
        /// <typeparam name="T">Object type used in the index</typeparam>
        /// <typeparam name="TIndex">Value type of the index. For MatchCase.Insensitive indexes use string</typeparam>
        /// <param name="indexName">Name of the index to look up</param>
        /// <param name="valueToFind">Index value to lookup. This should be a literal or a preinitialized object. For MatchCase.Insensitive indexes use string</param>
        /// <returns>List of matching index records</returns>
        /// <exception cref="NinjaDbProException">Thrown when there are issues creating the query</exception>
        public List<SingleIndexRecord<T, TIndex>> CreateIndexQuery<T, TIndex>(string indexName, TIndex valueToFind) where T : class, new()
        {
            lock (syncRoot)
            {
                EnsureOpen();
                changeLog.ClearIndexLazyValues<T>(indexName);

                return changeLog.FindSingleIndexRecords<T, TIndex>(indexName, valueToFind);
            }
        }

        /// <summary>
        /// Create a composite index query to return records with the matching values.
        /// </summary>
        /// <typeparam name="T">Object type used in the index</typeparam>
        /// <param name="indexName">Name of the composite index to look up</param>
        /// <param name="valuesToFind">Values to lookup, one for each property of the composite index</param>
        /// <returns>List of matching composite index records</returns>
        /// <exception cref="NinjaDbProException">Thrown when there are issues creating the query</exception>
        public List<CompositeIndexRecord<T>> CreateCompositeIndexQuery<T>(string indexName, List<object> valuesToFind) where T : class, new()
        {
            lock (syncRoot)
            {
                EnsureOpen();
                changeLog.ClearIndexLazyValues<T>(indexName);

                return changeLog.FindCompositeIndexRecords<T>(indexName, valuesToFind);
            }
        }

        /// <summary>
        /// Clears lazy loaded values. Useful when you want to force loading of objects from the database
        /// instead of the in memory cache
        /// </summary>
        public void ClearLazyLoadedValues()
        {
            // Not locked, unlike the other public methods here; it calls the change log directly.
            changeLog.ClearLazyValues();

        }
        /// <summary>
        /// Return all objects by index
        /// </summary>
        /// <typeparam name="T">Type of the object</typeparam>
        /// <param name="indexName">Name of the index</param>
        /// <param name="ascending">True for ascending, false for descending</param>
        /// <returns>List of objects of type T sorted by the requested index</returns>
        public List<T> LoadAllByIndex<T>(string indexName, bool ascending) where T : class, new()
        {
            // A page size of int.MaxValue on page 1 returns every key through the normal paging
            // path.
            return LoadPageByIndex<T>(indexName, 1, int.MaxValue, ascending);
        }

        /// <summary>
        /// Return page of objects by index
        /// </summary>
        /// <typeparam name="T">Type of the object</typeparam>
        /// <param name="indexName">Name of the index</param>
        /// <param name="pageNumber">1 indexed page number to load</param>
        /// <param name="pageSize">Number of records in a page</param>
        /// <param name="ascending">True for ascending, false for descending</param>
        /// <returns>List of objects of type T sorted by the requested index</returns>
        public List<T> LoadPageByIndex<T>(string indexName, int pageNumber, int pageSize, bool ascending) where T : class, new()
        {

            // Arguments are validated before the lock is taken and before the database is checked
            // as open.
            ValidatePageArguments(pageNumber, pageSize);

            lock (syncRoot)
            {
                EnsureOpen();

                //Create a query that contains the pages requested
                IEnumerable<long> ids;
                if (ascending)
                    ids = changeLog.GetPrimaryKeys<T>(indexName);
                else
                    ids = changeLog.GetPrimaryKeysDescending<T>(indexName);

                // Pages are 1-based: page 3 with size 20 skips 40 keys and takes keys 41 to 60.
                // Only the selected ids are loaded below.
                ids = ids.Skip((pageNumber - 1) * pageSize).Take(pageSize);

                //create list with objects from database
                List<T> list = ids.Select(new Func<long, T>(Load<T>)).ToList();

                return list;
            }
        }

        /// <summary>
        /// Create a list of indexes that match a search term using the special Regex syntax. Must be a regex that has a capture group. See http://msdn.microsoft.com/en-us/library/az24scfc.aspx for more information.
        /// </summary>
        /// <typeparam name="T">Object type used in the index</typeparam>
        /// <param name="indexName">Name of the index</param>
        /// <param name="searchRegex">Regular expression with a capture group where MatchCase is ignored when used with Regex.IgnoreCase flag</param>
        /// <returns>List of matching index records</returns>
        /// <exception cref="NinjaDbProException">Thrown when there are issues creating the query</exception>
        public List<SingleIndexRecord<T, string>> SearchByRegex<T>(string indexName, Regex searchRegex) where T : class, new()
        {
            lock (syncRoot)
            {
                // GetIndex checks the name, open state and type registration; an index of another
                // kind casts to null and is reported as not full-text.
                FullTextIndex<T> index = GetIndex<T>(indexName) as FullTextIndex<T>;

                if (index == null)
                    throw new NinjaDbProException(Language.IndexNotFt + indexName);

                // The index is looked up before lazy values are cleared, so a bad name throws
                // without changing the cache.
                changeLog.ClearIndexLazyValues<T>(indexName);
                return index.SearchByRegex(searchRegex);
            }
        }

        /// <summary>
        /// Create a list of indexes that contain the phrase.
        /// </summary>
        /// <typeparam name="T">Object type used in the index</typeparam>
        /// <param name="indexName">Name of the index</param>
        /// <param name="phrase">Phrase to search for amongst full text words</param>
        /// <param name="ignoreCase">Ignore object full text values. False = case sensitive</param>
        /// <returns>List of matching index records</returns>
        /// <exception cref="NinjaDbProException">Thrown when there are issues creating the query</exception>
        public List<SingleIndexRecord<T, string>> SearchPhrase<T>(string indexName, string phrase, bool ignoreCase) where T : class, new()
        {
            lock (syncRoot)
            {
                FullTextIndex<T> index = GetIndex<T>(indexName) as FullTextIndex<T>;

                if (index == null)
                    throw new NinjaDbProException(Language.IndexNotFt + indexName);

                changeLog.ClearIndexLazyValues<T>(indexName);
                return index.SearchPhrase(phrase, ignoreCase);
            }
        }

        /// <summary>
        /// Create a list of indexes that match the search terms. A record will be returned if it contains ALL of the keywords.
        /// </summary>
        /// <typeparam name="T">Object type used in the index</typeparam>
        /// <param name="indexName">Name of the index</param>
        /// <param name="keywords">Comma seperated keywords to search for</param>
        /// <param name="ignoreCase">Ignore case or use a case sensitive match</param>
        /// <returns>List of matching index records</returns>
        /// <exception cref="NinjaDbProException">Thrown when there are issues creating the query</exception>
        public List<SingleIndexRecord<T, string>> SearchAllKeywords<T>(string indexName, string keywords, bool ignoreCase) where T : class, new()
        {
            lock (syncRoot)
            {
                FullTextIndex<T> index = GetIndex<T>(indexName) as FullTextIndex<T>;

                if (index == null)
                    throw new NinjaDbProException(Language.IndexNotFt + indexName);

                changeLog.ClearIndexLazyValues<T>(indexName);
                return index.SearchAllKeywords(keywords, ignoreCase);
            }
        }

        /// <summary>
        /// Create a list of indexes that match any of the search terms. A record will be returned if it contains ANY of the keywords.
        /// </summary>
        /// <typeparam name="T">Object type used in the index</typeparam>
        /// <param name="indexName">Name of the index</param>
        /// <param name="keywords">Comma seperated keywords to search for</param>
        /// <param name="ignoreCase">Ignore case or use a case sensitive match</param>
        /// <returns>List of matching index records</returns>
        /// <exception cref="NinjaDbProException">Thrown when there are issues creating the query</exception>
        public List<SingleIndexRecord<T, string>> SearchAnyKeywords<T>(string indexName, string keywords, bool ignoreCase) where T : class, new()
        {
            lock (syncRoot)
            {
                FullTextIndex<T> index = GetIndex<T>(indexName) as FullTextIndex<T>;

                if (index == null)
                    throw new NinjaDbProException(Language.IndexNotFt + indexName);

                changeLog.ClearIndexLazyValues<T>(indexName);
                return index.SearchAnyKeywords(keywords, ignoreCase);
            }
        }

        /// <summary>
        /// Pack the database. Rewrite all records in an optimized form, defragment, reclaim space.
        /// Returns the number of bytes that were reclaimed
        /// </summary>
        /// <exception cref="NinjaDbProException">Thrown when there are issues packing the database</exception>
        public long Pack()
        {
            lock (syncRoot)
            {
                EnsureOpen();

                // Packing rewrites the files, so it is refused while a transaction journal may
                // still need the old layout.
                if (IsTransactionOpen)
                    throw new NinjaDbProException(Language.PackNoTransactions);

                return CompactFile();
            }
        }

        /// <summary>
        /// Get an index.
        /// </summary>
        /// <typeparam name="T">Object type used in the index</typeparam>
        /// <param name="indexName">Name of the index</param>
        /// <returns>Index that can be cast to generic AbstractSingleIndex</returns>
        /// <exception cref="ArgumentNullException">Thrown when index value is null</exception>
        public IIndex GetIndex<T>(string indexName) where T : class, new()
        {
            lock (syncRoot)
            {


                // An empty name is rejected as well as null, both with ArgumentNullException.
                if (string.IsNullOrEmpty(indexName))
                    throw new ArgumentNullException(Language.IndexName);

                EnsureOpen();

                Type type = typeof(T);
                EnsureTypeRegistered(type);


                int t = GetTableId(type);
                // Returns null when no index by that name exists for the type, not an exception.
                object index = changeLog.FindIndexByName(t, indexName);

                return index as IIndex;
            }
        }

        /// <summary>
        /// Adds a full text index and creates it.
        /// IMPORTANT NOTE: Even if a property is decorated with an IndexableAttribute or an attribute that inherits from it,
        /// you must add the index to the database manually by using this method or AddCompositeIndex
        /// </summary>
        /// <typeparam name="T">Object type to create the index with</typeparam>
        /// <param name="indexName">Name of the index that will be created</param>
        /// <param name="propertyName">Name of the property from the object that will be used in the index</param>
        public void AddFullTextIndex<T>(string indexName, string propertyName) where T : class, new()
        {
            FullTextIndex<T> index = new FullTextIndex<T>();
            index.IndexName = indexName;
            index.PropertyName = propertyName;
            // Full-text indexes are always non-unique, since many records can share a word.
            index.Style = IndexStyle.NonUnique;
            // AddIndex does the locking, the transaction check and the rollback on a failed
            // rebuild.
            AddIndex<T, string>(index);
        }

        /// <summary>
        /// Add an index to the type T that will be maintained and can be searched.
        /// </summary>
        /// <typeparam name="T">Object type to create the index for</typeparam>
        /// <typeparam name="TIndex">Object type of the index. For a case insensitive string index use string type.</typeparam>
        /// <param name="singleIndex">The index to maintain.</param>
        /// <exception cref="NinjaDbProException">Thrown when there are issues rebuilding the index</exception>
        public void AddIndex<T, TIndex>(SingleIndex<T, TIndex> singleIndex) where T : class, new()
        {
            lock (syncRoot)
            {

                EnsureOpen();

                // Index changes are refused during a transaction, because a rollback restores only
                // the files and would not undo the index definition.
                if (IsTransactionOpen)
                    throw new NinjaDbProException(Language.IndexesNoTransactions);

                Type type = typeof(T);
                EnsureTypeRegistered(type);

                changeLog.AddSingleIndex<T, TIndex>(singleIndex);

                try
                {
                    // Building over existing records can fail, for example on duplicate values in
                    // a unique index; the definition is then removed so no half-built index
                    // remains.
                    changeLog.RebuildIndex<T>(singleIndex.IndexName);
                }
                catch (Exception)
                {
                    //Backout the index!
                    changeLog.RemoveIndex(type, singleIndex.IndexName);
                    // A bare throw rethrows the original exception with its stack trace.
                    throw;
                }


            }
        }

        /// <summary>
        /// Remove the index from the database
        /// </summary>
        /// <typeparam name="T">Type the index was created with</typeparam>
        /// <param name="indexName">Name of the index to remove</param>
        public void RemoveIndex<T>(string indexName)
        {
            lock (syncRoot)
            {

                EnsureOpen();

                // The index name is appended to the message to identify which removal failed.
                if (IsTransactionOpen)
                    throw new NinjaDbProException(Language.IndexNoRemoveTransaction + indexName);

                Type type = typeof(T);
                EnsureTypeRegistered(type);

                changeLog.RemoveIndex(type, indexName);

            }
        }

        /// <summary>
        /// Add a composite index to the type T that will be maintained and can be searched.
        /// </summary>
        /// <typeparam name="T">Object type to create the index with</typeparam>
        /// <param name="compositeIndex">The index to maintain.</param>
        /// <exception cref="NinjaDbProException">Thrown when there are issues building the index</exception>
        public void AddCompositeIndex<T>(CompositeIndex<T> compositeIndex) where T : class, new()
        {
            lock (syncRoot)
            {

                EnsureOpen();

                if (IsTransactionOpen)
                    throw new NinjaDbProException(Language.IndexesNoTransactions);

                Type type = typeof(T);

                EnsureTypeRegistered(type);

                changeLog.AddCompositeIndex<T>(compositeIndex);

                try
                {
                    changeLog.RebuildIndex<T>(compositeIndex.IndexName);
                }
                catch (Exception)
                {
                    //Backout the index!
                    changeLog.RemoveIndex(type, compositeIndex.IndexName);

                    throw;
                }




            }
        }

        /// <summary>
        /// Add an index that will be maintained and can be searched.
        /// </summary>
        /// <typeparam name="T">Object type to create the index with</typeparam>
        /// <typeparam name="TIndex">Index type of this index. If the index is case insensitive use a string type.</typeparam>
        /// <param name="indexName">Name of the index to create</param>
        /// <param name="propertyName">Name of the property to create the index with.</param>
        /// <param name="indexStyle">Unique or NonUnique index.</param>
        /// <exception cref="NinjaDbProException">Thrown when there are issues building the index</exception>
        public void AddIndex<T, TIndex>(string indexName, string propertyName, IndexStyle indexStyle) where T : class, new()
        {
            lock (syncRoot)
            {

                // The inner lock is on the same object; Monitor is reentrant, so this nesting does
                // not deadlock.
                lock (syncRoot)
                {

                    EnsureOpen();

                    if (IsTransactionOpen)
                        throw new NinjaDbProException(Language.IndexesNoTransactions);

                    Type type = typeof(T);

                    EnsureTypeRegistered(type);

                    changeLog.CreateSingleIndex<T, TIndex>(indexName, propertyName, indexStyle);

                    try
                    {
                        changeLog.RebuildIndex<T>(indexName);
                    }
                    catch (Exception)
                    {
                        //Backout the index!
                        changeLog.RemoveIndex(type, indexName);

                        throw;
                    }


                }
            }
        }

        /// <summary>
        /// Creates a new composite index using the specified object properties
        /// </summary>
        /// <typeparam name="T">Type to build the index on</typeparam>
        /// <param name="indexName">Name of the index to create</param>
        /// <param name="properties">Object properties that will be used to create this index</param>
        /// <param name="indexStyle">Index uniqueness</param>
        /// <exception cref="NinjaDbProException">Thrown when there are issues building the index</exception>
        public void AddCompositeIndex<T>(string indexName, List<string> properties, IndexStyle indexStyle) where T : class, new()
        {
            lock (syncRoot)
            {

                EnsureOpen();

                if (IsTransactionOpen)
                    throw new NinjaDbProException(Language.IndexesNoTransactions);

                Type type = typeof(T);

                EnsureTypeRegistered(type);

                changeLog.CreateCompositeIndex<T>(indexName, properties, indexStyle);

                try
                {
                    changeLog.RebuildIndex<T>(indexName);
                }
                catch (Exception)
                {
                    //Backout the index!
                    changeLog.RemoveIndex(type, indexName);

                    throw;
                }
            }
        }

        /// <summary>
        /// Rebuilds all indexes of the object type T
        /// </summary>
        /// <typeparam name="T">Object type of the records to reindex</typeparam>
        /// <exception cref="NinjaDbProException">Thrown when there are issues building the index</exception>
        public void ReIndex<T>() where T : class, new()
        {
            lock (syncRoot)
            {

                EnsureOpen();

                if (IsTransactionOpen)
                    throw new NinjaDbProException(Language.IndexesNoTransactions);

                changeLog.RebuildAllIndexes<T>();

            }
        }

        /// <summary>
        /// Delete all records from the database
        /// </summary>
        public void DeleteEntireDatabase()
        {
            lock (syncRoot)
            {

                // The files can only be deleted while they are closed; an open database would
                // still hold their streams.
                if (IsDatabaseOpen == true)
                    throw new NinjaDbProException(Language.CannotDeleteDatabaseOpen);

                if (Storage.DirectoryExists(DatabaseDirectory))
                {
                    // Each file is checked before deleting, so a partly missing set of files is
                    // handled. The directory itself is left in place.
                    if (Storage.FileExists(GetDataFilePath()))
                        Storage.DeleteFile(GetDataFilePath());

                    if (Storage.FileExists(GetSchemaFilePath()))
                        Storage.DeleteFile(GetSchemaFilePath());

                    if (Storage.FileExists(schema.ColumnMap.GetFilePath()))
                        Storage.DeleteFile(schema.ColumnMap.GetFilePath());

                    schema.Index = null;
                }


            }
        }

        /// <summary>
        /// Checks if the object is flagged or has no key assigned
        /// </summary>
        /// <param name="toCheck"></param>
        /// <returns></returns>
        private bool IsKeyUnassigned(object toCheck)
        {
            Type t = toCheck.GetType();

            PropertyInfo pi = GetActiveFlagProperty(t);

            // A type with no active-flag property is always treated as unassigned, as is an object
            // whose flag is true; the key is checked only when the flag is false.
            if (pi == null || (bool)pi.GetValue(toCheck, null) == true)
                return true;

            MemberInfo mi = GetPrimaryKey(t);
            // The primary key is cast to PropertyInfo, so it must be a property and not a field;
            // any numeric key converts to long, and 0 means unassigned.
            long id = Convert.ToInt64(((PropertyInfo)mi).GetValue(toCheck, null));

            return id == 0;

        }


    }
}
