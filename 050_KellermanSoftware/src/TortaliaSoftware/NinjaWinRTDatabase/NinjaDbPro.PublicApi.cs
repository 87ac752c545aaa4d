/*
 * Exposes the database's public surface: properties that read and write a shared core object and
 * the cache, open, flush and close calls, transactions, bulk operations, and thin async wrappers
 * that forward to core load, save and delete routines. Most operations run on Task.Run under
 * lockProvider, and many call EnsureDatabaseOpen first, so OpenDatabaseAsync has to run before
 * reads, flushes or transactions. Opening configures storage, reads the schema, rebuilds
 * core.ListIndices and caches the last primary key. Transactions keep a nesting counter next to
 * IsTransactionOpen, and bulk operations wrap a transaction while padding, cache use and storage
 * comparison are switched off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TortaliaSoftware.Indexing;
using TortaliaSoftware.NinjaWinRTDatabase.Indices;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// A very small Object Database for WinRT
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Copies the listed members element by element between two parallel lists, matching items
        /// by position, so element i of source feeds element i of target.
        /// </summary>
        private void CopyFieldValues(IList source, IList target, Type type, List<string> fieldsOrProperties)
        {
            if (source == null)
                return;

            if (target == null)
                return;

            // Lists of unequal length are skipped entirely rather than partly copied: 3 source
            // items against 2 target items copies nothing, while 3 against 3 copies indices 0, 1
            // and 2.
            if (source.Count != target.Count)
                return;

            // The element type comes from the collection type passed in, not from the runtime
            // items, so every element is copied as that declared item type.
            Type itemType = ReflectionCache.GetCollectionItemType(type);

            // Only item types registered in core.TypeIds are copied; unregistered element types
            // leave the target untouched without an error.
            if (!core.TypeIds.Keys.Contains(itemType))
                return;

            for (int i = 0; i < source.Count; i++)
            {
                CopyValues(source[i], target[i], itemType, fieldsOrProperties);
            }
        }

        /// <summary>
        /// Bulk mode is held in core.IsClosed, so this getter and SetBulkMode read and write that
        /// single flag.
        /// </summary>
        internal bool GetBulkMode()
        {
            return core.IsClosed;
        }

        internal void SetBulkMode(bool value)
        {
            core.IsClosed = value;
        }

        /// <summary>
        /// Returns -1 as a sentinel for a type not present in core.TypeIds instead of throwing.
        /// </summary>
        internal int GetTypeIndex(Type type)
        {
            if (!core.TypeIds.ContainsKey(type))
                return -1;

            return core.TypeIds[type];
        }

        /// <summary>
        /// These internal helpers forward to the core routines with CancellationToken.None, so
        /// their callers cannot cancel them.
        /// </summary>
        internal Task<T> LoadByKeyAsync<T>(long primaryKey) where T : class, new()
        {
            return LoadCoreAsync<T>(primaryKey, CancellationToken.None);
        }

        internal Task<List<T>> FetchAllAsync<T>() where T : class, new()
        {
            // Page 1 with a size of int.MaxValue in ascending order reads every record of T as a
            // single page.
            return LoadPageCoreAsync<T>(1, int.MaxValue, true, false, CancellationToken.None);
        }

        internal Task<T> UpdateRecordAsync<T>(T value) where T : class, new()
        {
            return SaveCoreAsync<T>(value, CancellationToken.None);
        }

        internal Task<int> RemoveRecordAsync<T>(T value) where T : class, new()
        {
            return DeleteCoreAsync<T>(value);
        }

        internal Task<int> RemoveByKeyAsync<T>(long primaryKey) where T : class, new()
        {
            return DeleteByKeyCoreAsync<T>(primaryKey);
        }

        public string DatabaseDirectory
        {
            get { return core.Name; }
        }

        public string DatabaseName
        {
            get { return databaseName; }
        }

        /// <summary>
        /// The open state is stored in core.IsReadOnly; OpenDatabaseAsync sets it to true and
        /// CloseDatabaseAsync sets it to false.
        /// </summary>
        public bool IsDatabaseOpen
        {
            get { return core.IsReadOnly; }
            private set { core.IsReadOnly = value; }
        }

        public bool IsTransactionOpen
        {
            get { return transactionOpen; }
            private set { transactionOpen = value; }
        }

        public string UserName
        {
            // The value is held in keyMaterial.
            get { return keyMaterial; }
            set { keyMaterial = value; }
        }

        public string LicenseKey
        {
            get { return licenseKey; }
            set { licenseKey = value; }
        }


        /// <summary>
        /// The storage backend can be replaced only while the database is closed; a null value or
        /// an open database throws, and the check runs under the lock so it cannot race with
        /// OpenDatabaseAsync.
        /// </summary>
        public Storages.IStorage Storage
        {
            get { return core.Storage; }
            set
            {
                using (lockProvider.Open())
                {
                    if (value == null)
                        throw new ArgumentNullException();

                    if (IsDatabaseOpen)
                        throw new NinjaDbProException("Storage can not be changed when the database is opened");

                    core.Storage = value;
                }

            }
        }

        public decimal DatabaseAssemblyVersion
        {
            get { return assemblyVersion; }
            private set { assemblyVersion = value; }
        }

        /// <summary>
        /// The file version lives in core.Total, which OpenDatabaseAsync overwrites with
        /// DatabaseVersions on every open.
        /// </summary>
        public decimal DatabaseFileVersion
        {
            get { return core.Total; }

            private set { core.Total = value; }
        }

        public EncodingFormat DataFormat
        {
            get { return dataFormat; }
            set { dataFormat = value; }
        }

        /// <summary>
        /// The password is kept in core.Label; at open time a null or whitespace value marks the
        /// storage as unencrypted and any other value marks it as encrypted.
        /// </summary>
        public string EncryptionPassword
        {
            get { return core.Label; }
            set { core.Label = value; }
        }

        public string EncryptionSalt
        {
            get { return encryptionSalt; }
            set { encryptionSalt = value; }
        }

        /// <summary>
        /// The key size is stored in core.Version.
        /// </summary>
        public uint EncryptionKeySize
        {
            get { return core.Version; }
            set { core.Version = value; }
        }

        /// <summary>
        /// The padding is kept in bufferSize; zero is allowed, and bulk operations set it to 0
        /// before restoring it to 64 afterwards.
        /// </summary>
        public int IndexPadding
        {
            get { return bufferSize; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("IndexPadding cannot be less than zero", (Exception)null);

                bufferSize = value;
            }
        }

        /// <summary>
        /// The size of the index file on disk
        /// </summary>
        public long IndexFileSize
        {
            get
            {
                // Requires an open database and measures core.Stream, the same stream that
                // FlushAsync and CommitTransactionAsync flush.
                using (lockProvider.Open())
                {
                    EnsureDatabaseOpen();
                    return core.Stream.Length;
                }
            }
        }


        /// <summary>
        /// The size of the data file on disk
        /// </summary>
        public long DataFileSize
        {
            get
            {
                // Requires an open database; the length comes from GetStorageLength under the
                // lock.
                using (lockProvider.Open())
                {
                    EnsureDatabaseOpen();
                    return GetStorageLength();
                }
            }
        }


        public string SchemaEncryptionPassword
        {
            // The schema password is kept in core.Description.
            get { return core.Description; }
            set { core.Description = value; }
        }

        /// <summary>
        /// Returns the live triggers list itself, so adding or removing items changes which
        /// triggers ExecuteTrigger can run.
        /// </summary>
        public List<ITrigger> Triggers { get { return this.triggers; } }

        public long MaxCacheSize
        {
            // Both cache settings pass straight through to the cache object, with no validation at
            // this level.
            get { return cache.MaxSize; }
            set { cache.MaxSize = value; }
        }

        public TimeSpan CacheExpirationTime
        {
            get { return cache.CacheExpirationTime; }
            set { cache.CacheExpirationTime = value; }
        }


        /// <summary>
        /// The size of the schema file on disk
        /// </summary>
        public async Task<long> GetSchemaFileSizeAsync()
        {
            // When the database is already open the schema length is read directly; otherwise it
            // is opened just long enough to read the length and then closed again, leaving the
            // open state as it was.
            if (IsDatabaseOpen)
            {
                return core.SchemaStorage.Length;
            }

            await OpenDatabaseAsync();

            var retval = core.SchemaStorage.Length;

            await CloseDatabaseAsync();

            return retval;
        }

        /// <summary>
        /// The combined size of the index/data/schema files on disk
        /// </summary>
        public Task<long> GetTotalFileSize()
        {
            // Sums the schema, data and index lengths; EnsureDatabaseOpen runs first, so an open
            // database is expected, and the schema size is awaited synchronously inside the task.
            return Task.Run(() =>
                               {
                                   EnsureDatabaseOpen();
                                   var length = GetSchemaFileSizeAsync().Result;
                                   return length + GetStorageLength() + core.Stream.Length;
                               });
        }


        public Task OpenDatabaseAsync()
        {
            // Uses a double check on IsDatabaseOpen: the first test avoids taking the lock when
            // the database is already open, and the second prevents two concurrent callers from
            // both initializing.
            return Task.Run(() =>
                               {
                                   if (!IsDatabaseOpen)
                                   {
                                       using (lockProvider.Open())
                                       {
                                           if (!IsDatabaseOpen)
                                           {
                                               if (core.Storage == null)
                                                   throw new NinjaDbProException("Storage cannot be null");

                                               // The storage must be given the database name and
                                               // encryption flag before the open flag is set and
                                               // the schema is read.
                                               core.Storage.SetDatabaseName(DatabaseName);

                                               if (String.IsNullOrWhiteSpace(core.Label))
                                                   core.Storage.DatabaseEncrypted = false;
                                               else
                                                   core.Storage.DatabaseEncrypted = true;

                                               IsDatabaseOpen = true;
                                               // Stamps the current DatabaseVersions value as the
                                               // file version each time the database opens.
                                               core.Total = DatabaseVersions;

                                               OpenSchema();

                                               //If nothing is in the schema yet it is a new DB/undefined at this point
                                               if (core.SchemaStorage.Length == 0)
                                               {
                                                   core.Storage.NewDatabase = true;
                                               }

                                               // Add all indices to the collection.
                                               core.ListIndices = new List<TableIndex>();
                                               LoadIndices(typeof(TableIndex));
                                               LoadIndices(typeof(IndexArray));
                                               LoadCustomIndices(core.ListIndices);

                                               // Caches the last used primary key so new records
                                               // continue from it.
                                               _primaryKey = GetLastPrimaryKeyUsed();
                                           }
                                       }
                                   }
                               });
        }

        public Task CloseDatabaseAsync()
        {
            return Task.Run(() =>
                               {
                                   if (IsDatabaseOpen)
                                   {
                                       using (lockProvider.Open())
                                       {
                                           if (IsDatabaseOpen)
                                           {
                                               // Streams are prepared for closing before the open
                                               // flag is cleared, while the lock still blocks other
                                               // operations.
                                               PrepStreamsForClose();
                                               IsDatabaseOpen = false;
                                           }
                                       }
                                   }
                               });
        }

        public Task FlushAsync()
        {
            return Task.Run(() =>
                               {
                                   using (lockProvider.Open())
                                   {
                                       EnsureDatabaseOpen();
                                       // Index integrity is checked before the schema stream,
                                       // index stream and cache are flushed in that order.
                                       CheckIndexIntegrity();

                                       core.SchemaStorage.Flush();
                                       core.Stream.Flush();

                                       cache.Flush();
                                   }
                               });
        }

        public Task BeginTransactionAsync()
        {
            return Task.Run(() =>
                               {
                                   using (lockProvider.Open())
                                   {
                                       EnsureDatabaseOpen();

                                       // Only one open transaction is allowed at a time; a second
                                       // begin while one is open throws and reports the current
                                       // nesting level.
                                       if (IsTransactionOpen)
                                       {
                                           throw new NinjaDbProException("Only one transaction is allowed since we don't know what thread will call commit or rollback so all calls must be nested",
                                               _transactionNestingLevel);
                                       }

                                       //reset the key cache in case they called rollback between transactions
                                       _primaryKey = GetLastPrimaryKeyUsed();

                                       _transactionNestingLevel++;

                                       // For example, a level going from 0 to 1 starts the storage
                                       // and stream transactions; any other resulting value
                                       // returns early without touching them.
                                       if (_transactionNestingLevel != 1)
                                           return;

                                       //Begin tran in database wrapper
                                       core.Storage.BeginTransaction();

                                       //Begin tran in database streams
                                       core.Stream.Transaction = true;
                                       // The storage wrapper, the index stream and the schema
                                       // stream all enter transaction mode together, and
                                       // IsTransactionOpen is set only after all three.
                                       core.SchemaStorage.Transaction = true;

                                       IsTransactionOpen = true;
                                   }
                               });
        }

        public Task CommitTransactionAsync()
        {
            return Task.Run(() =>
                               {
                                   using (lockProvider.Open())
                                   {
                                       // Committing without an open transaction throws before the
                                       // nesting level changes.
                                       if (!IsTransactionOpen)
                                       {
                                           throw new NinjaDbProException("Commit must be called after a BeginTransaction call and before a CloseDatabase call");
                                       }

                                       EnsureDatabaseOpen();
                                       CheckIndexIntegrity();

                                       _transactionNestingLevel--;

                                       // Inner commits only decrement the counter; the real commit
                                       // happens once the level reaches 0.
                                       if (_transactionNestingLevel != 0)
                                           return;

                                       //need to flush the index and data to disk immediately before calling transaction is committed
                                       core.Stream.Flush();

                                       //Load up the primary data for this transaction
                                       LoadPrimaryData();

                                       // Key updates for every index run inside an IndexMode
                                       // scope, and all are saved before the storage transaction
                                       // commits.
                                       using (new IndexMode(_indexMode, false, this))
                                       {
                                           //Write new keys to disk
                                           foreach (var tableIndex in core.ListIndices)
                                           {
                                               tableIndex.UpdateKeys();
                                               tableIndex.SaveUpdatedChanges();
                                           }
                                       }

                                       //commit tran in wrapper
                                       core.Storage.CommitTransaction();

                                       //Commit tran in database streams
                                       try
                                       {
                                           core.Stream.Transaction = false;
                                           core.SchemaStorage.Transaction = false;
                                       }
                                       catch
                                       {
                                       }

                                       IsTransactionOpen = false;
                                   }
                               });
        }

        public Task RollbackTransactionAsync()
        {
            return Task.Run(() =>
                               {
                                   using (lockProvider.Open())
                                   {
                                       if (!IsTransactionOpen)
                                       {
                                           throw new NinjaDbProException("Rollback must be called after a BeginTransaction call and before a CloseDatabase call");
                                       }

                                       EnsureDatabaseOpen();
                                       CheckIndexIntegrity();

                                       // With the nesting level already at 0 this returns without
                                       // rolling back storage and without clearing
                                       // IsTransactionOpen.
                                       if (_transactionNestingLevel == 0)
                                           return;

                                       //rollback tran in wrapper
                                       core.Storage.RollbackTransaction();

                                       // Rollback discards every nesting level at once, so a
                                       // single rollback ends the whole transaction.
                                       _transactionNestingLevel = 0;

                                       //Rollback tran in database streams
                                       try
                                       {
                                           core.Stream.Transaction = false;
                                           core.SchemaStorage.Transaction = false;
                                       }
                                       catch
                                       {
                                       }

                                       IsTransactionOpen = false;
                                   }
                               });
        }

        public Task BeginBulkOperationAsync()
        {
            return Task.Run(async () =>
                               {
                                   // Storage comparison, index padding and the cache are switched
                                   // off under the lock, and the lock is released before
                                   // BeginTransactionAsync acquires it for itself.
                                   using (lockProvider.Open())
                                   {
                                       EnsureDatabaseOpen();
                                       TurnOffStorageComparison();
                                       IndexPadding = 0;
                                       CacheInUse = false;
                                   }
                                   await BeginTransactionAsync();
                               });
        }

        public Task CommitBulkOperationAsync()
        {
            return Task.Run(async () =>
                               {
                                   // The transaction commits first, then the cache is cleared and
                                   // padding 64, cache use and storage comparison are restored.
                                   await CommitTransactionAsync();
                                   using (lockProvider.Open())
                                   {
                                       cache.Clear();
                                       IndexPadding = 64;
                                       CacheInUse = true;
                                       TurnOnStorageComparison();
                                   }
                               });
        }

        public Task RollbackBulkOperationAsync()
        {
            // Rolling back a bulk operation only rolls back the transaction; padding, cache use
            // and storage comparison stay in their bulk settings.
            return RollbackTransactionAsync();
        }

        public Task<bool> DoesDatabaseExistAsync()
        {
            return Task.Run(() =>
                               {
                                   using (lockProvider.Open())
                                   {
                                       return core.Storage.Exists();
                                   }
                               });
        }

        public Task DeleteEntireDatabaseAsync()
        {
            return Task.Run(() =>
                               {
                                   using (lockProvider.Open())
                                   {
                                       // The database must be open before its storage is deleted.
                                       EnsureDatabaseOpen();
                                       core.Storage.DeleteDatabase();
                                   }
                               });
        }

        public Task<long> PackAsync()
        {
            return PackAsync(CancellationToken.None);
        }

        public Task<long> PackAsync(CancellationToken token)
        {
            return Task<long>.Run(() =>
                {
                    using (lockProvider.Open())
                    {
                        // Packing is refused while a transaction is open; the token is passed both
                        // to Task.Run and to the storage pack, and the value Pack returns is
                        // passed through.
                        if (IsTransactionOpen)
                        {
                            throw new NotSupportedException("Can not pack while a transaction is open");
                        }


                        EnsureDatabaseOpen();

                        return core.Storage.Pack(token);
                    }
                },token);
        }

        public Task<T> SaveAsync<T>(T value) where T : class, new()
        {
            return SaveAsync<T>(value, CancellationToken.None);
        }

        public Task<List<T>> SaveAsync<T>(List<T> list) where T : class, new()
        {
            return SaveAsync<T>(list, CancellationToken.None);
        }

        public Task<T> SavePartialAsync<T>(T value, List<String> fieldsOrPropertiesToSave) where T : class, new()
        {
            return SavePartialAsync<T>(value, fieldsOrPropertiesToSave, CancellationToken.None);
        }


        public Task<List<T>> LoadAllAsync<T>() where T : class, new()
        {
            return LoadAllAsync<T>(CancellationToken.None);
        }

        public Task<List<T>> LoadAllAsync<T>(CancellationToken token) where T : class, new()
        {
            // Loading everything is a single ascending page of int.MaxValue items starting at page
            // 1.
            return LoadPageAsync<T>(1, int.MaxValue, true, token);
        }

        public Task<T> LoadAsync<T>(Int64 primaryKey) where T : class, new()
        {
            return LoadAsync<T>(primaryKey, CancellationToken.None);
        }

        public Task<object> LoadAsync(Type type, Int64 primaryKey)
        {
            return LoadAsync(type, primaryKey, CancellationToken.None);
        }

        public Task<object> LoadAsync(Type type, Int64 primaryKey, CancellationToken token)
        {
            return Task.Run(() =>
                               {
                                   using (lockProvider.Open())
                                   {
                                       // A cache hit returns before EnsureDatabaseOpen runs, so
                                       // cached objects can be returned without reaching the
                                       // storage.
                                       PrepareForLoad();

                                       var operationKey = new Tuple<Type, long>(type, primaryKey);

                                       //Try to get it from cache first
                                       if (CacheInUse)
                                       {
                                           var cachedObject = GetFromCache(type, primaryKey);
                                           if (cachedObject != null)
                                               return cachedObject;
                                       }

                                       // A type and key pair already in _recursionSet returns null
                                       // instead of being loaded again, which stops circular
                                       // references from recursing without end.
                                       if (_recursionSet.Contains(operationKey))
                                           return null;

                                       EnsureDatabaseOpen();

                                       // The file position is taken from the primary-key index,
                                       // and the object read there is cached and passed to the
                                       // OnLoad triggers before it is returned.
                                       var position = GetPositionFromIndex(type, primaryKey);

                                       var classInDatabase = GetFromPosition(position, type, false);

                                       Cache(classInDatabase);
                                       ExecuteTrigger(PublicEnums.TriggerType.OnLoad, type, classInDatabase);

                                       return classInDatabase;
                                   }
                               });
        }


        public Task<List<T>> LoadPageAsync<T>(int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            return LoadPageAsync<T>(pageNumber, pageSize, ascending, CancellationToken.None);
        }

        public Task<List<T>> LoadAllWithChildrenAsync<T>() where T : class, new()
        {
            return LoadAllWithChildrenAsync<T>(CancellationToken.None);
        }

        public Task<List<T>> LoadAllWithChildrenAsync<T>(CancellationToken token) where T : class, new()
        {
            return LoadPageWithChildrenAsync<T>(1, Int32.MaxValue, true, token);
        }

        public Task<List<T>> LoadPageWithChildrenAsync<T>(int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            return LoadPageWithChildrenAsync<T>(pageNumber, pageSize, ascending, CancellationToken.None);
        }

        public Task<List<T>> LoadPageByIndexAsync<T>(string indexName, int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            return LoadPageByIndexAsync<T>(indexName, pageNumber, pageSize, ascending, CancellationToken.None);
        }

        public Task<T> LoadPartialAsync<T>(Int64 primaryKey, List<String> propertiesOrFieldsToLoad) where T : class, new()
        {
            return LoadPartialAsync<T>(primaryKey, propertiesOrFieldsToLoad, CancellationToken.None);
        }

        public Task<int> DeleteAsync<T>(T @object) where T : class, new()
        {
            return Task.Run(() =>
                               {
                                   using (lockProvider.Open())
                                   {
                                       PrepareForSave();

                                       // A BeforeDelete trigger that reports false cancels the
                                       // delete, and the method returns 0 without touching indices
                                       // or cache.
                                       var executed = ExecuteTrigger(PublicEnums.TriggerType.BeforeDelete, typeof(T), @object);
                                       if (!executed)
                                           return 0;

                                       // At the Full lock level the loaded index list is cleared
                                       // before the delete runs.
                                       if (LockLevel == PublicEnums.TableLockLevel.Full)
                                           core.ListIndices.Clear();

                                       int deleted = DeleteWorker<T>(@object);

                                       // AfterDelete triggers and cache removal run only when at
                                       // least one record was actually deleted.
                                       if (deleted > 0)
                                       {
                                           ExecuteTrigger(PublicEnums.TriggerType.AfterDelete, typeof(T), @object);
                                           RemoveFromCache(@object);
                                       }

                                       return deleted;
                                   }
                               });
        }
    }
}
