using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Interfaces;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.SerializationWinRT;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    ///     Ninja WinRT Database enables you to store data in the Windows Phone 8 IsolatedStorage in a safe,
    ///     efficient, and highly performant manner. Ninja WinRT Database enables you to store any custom type
    ///     assuming the private and public members and properties implement the "new" attribute. The goal of Ninja WinRT Database is to
    ///     store any type with just one line of code, no database schema, no fuss.
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        internal int GetTypeIndex(Type t)
        {
            // Returns -1 for a type that has no column offset.
            if (!databaseContext.ColumnOffsets.ContainsKey(t))
                return -1;

            return databaseContext.ColumnOffsets[t];
        }

        internal Task<T> LoadRecordAsync<T>(long primaryKey) where T : class, new()
        {
            return LoadRecordAsync<T>(primaryKey, CancellationToken.None);
        }

        internal Task<List<T>> LoadAllListAsync<T>() where T : class, new()
        {
            // Loads every record: page 1, a page size of int.MaxValue, ascending.
            return QueryAsync<T>(1, int.MaxValue, true, false, CancellationToken.None);
        }

        internal Task<T> SaveRecordAsync<T>(T value) where T : class, new()
        {
            return SaveObjectAsync<T>(value, CancellationToken.None);
        }

        internal Task<int> DeleteRecordAsync<T>(T value) where T : class, new()
        {
            return DeleteItemAsync<T>(value);
        }

        internal Task<int> DeleteByPrimaryKeyAsync<T>(long primaryKey) where T : class, new()
        {
            return InsertByIdAsync<T>(primaryKey);
        }

        /// <summary>
        /// Gets the database/folder where this database is stored. This is the full folder path if you specified it, otherwise
        /// it is the relative path in IsolatedStorage
        /// </summary> 
        public string DatabaseDirectory
        {
            get { return databaseContext.FilePath; }
        }

        /// <summary>
        /// Gets the name of the database created or opened
        /// </summary>
        public string DatabaseName
        {
            get { return databaseName; }
        }

        /// <summary>
        /// True if the database is currently open
        /// </summary>
        public bool IsDatabaseOpen
        {
            get { return isDatabaseOpen; }
            private set { isDatabaseOpen = value; }
        }

        /// <summary>
        /// True if a transaction is currently open
        /// </summary>
        public bool IsTransactionOpen
        {
            get { return databaseContext.IsEncrypted; }
            private set { databaseContext.IsEncrypted = value; }
        }

        /// <summary>
        /// Optional, the username passed in on open database
        /// </summary>
        public string UserName
        {
            get { return passwordCache; }
            set { passwordCache = value; }
        }

        /// <summary>
        /// Optional, the license key passed in on open database
        /// </summary>
        public string LicenseKey
        {
            get { return licenseKey; }
            set { licenseKey = value; }
        }

        /// <summary>
        /// By default we use local application settings to store the data. Setting this property changes the storage mechanism.
        /// </summary>
        public IStorage Storage
        {
            get
            {
                return databaseContext.Storage;
            }
            set
            {
                // The storage can only be replaced while the database is closed, and it is changed
                // under the access lock.
                using (accessLock.CreateScope())
                {
                    if (value == null)
                        throw new ArgumentNullException();
                    if (IsDatabaseOpen)
                        throw new NinjaDbProException(ExceptionLibrary.CannotChangeStorageBecauseDatabaseOpen);

                    databaseContext.Storage = value as IStorage;
                }
            }
        }

        /// <summary>
        /// The assembly version of the database software
        /// </summary>
        public decimal DatabaseAssemblyVersion
        {
            get { return assemblyVersion; }
            private set { assemblyVersion = value; }
        }

        /// <summary>
        /// The file version of the database
        /// </summary>
        public decimal DatabaseFileVersion
        {
            get { return fileVersion; }
            private set { fileVersion = value; }
        }

        /// <summary>
        ///    By default we use XML and binary for speed and safety. You can now use JSON as an optional alternative.
        /// </summary>
        public EncodingFormat DataFormat
        {
            get { return databaseContext.Format; }
            set { databaseContext.Format = value; }
        }

        /// <summary>
        /// Optional, if this is a NinjaDbPro (encrypted file format) database this password is needed to open the file
        /// </summary>
        public string EncryptionPassword
        {
            get { return databaseContext.TableName; }
            set { databaseContext.TableName = value; }
        }

        /// <summary>
        /// Optional, if this is a NinjaDbPro (encrypted file format) database this salt is used to open the file
        /// </summary>
        public string EncryptionSalt
        {
            get { return encryptionSalt; }
            set { encryptionSalt = value; }
        }

        /// <summary>
        ///Optional, if this is a NinjaDbPro (encrypted file format) database this is the encrypted key size
        /// </summary>
        public uint EncryptionKeySize
        {
            get { return encryptionKeyBits; }
            set { encryptionKeyBits = value; }
        }

        /// <summary>
        /// When the index file is saved each saved value is padded (in characters) make sure this matches the size of the key
        /// </summary>
        public int IndexPadding
        {
            get { return databaseContext.Position; }
            set
            {
                // Negative padding is rejected. Zero is accepted.
                if (value < 0)
                    throw new ArgumentOutOfRangeException(
                        string.Format(ExceptionLibrary.NoNegativeValue, ExceptionLibrary.IndexPaddingParameter, value),
                        (Exception) null);
                databaseContext.Position = value;
            }
        }

        /// <summary>
        /// Returns the size in bytes of the index file
        /// </summary>
        public long IndexFileSize
        {
            get
            {
                long fileSize;
                // The file size is read under the access lock, and only after checking that the
                // database is open.
                using (this.accessLock.CreateScope())
                {
                    EnsureDatabaseOpen();
                    fileSize = databaseContext.IndexStream.Length;
                }

                return fileSize;
            }
        }

        /// <summary>
        /// Returns the size in bytes of the data file
        /// </summary>
        public long DataFileSize
        {
            get
            {
                long fileSize;
                using (this.accessLock.CreateScope())
                {
                    EnsureDatabaseOpen();
                    fileSize = GetSizeBytes();
                }

                return fileSize;
            }
        }

        /// <summary>
        /// Optional, if this is a NinjaDbPro (encrypted file format) database the SCHEMA file encryption setting is returned. This is just not a single password for the entire database. The schema uses it's own.
        /// </summary>
        public string SchemaEncryptionPassword
        {
            get { return databaseContext.Label; }
            set { databaseContext.Label = value; }
        }
        /// <summary>
        /// List of triggers that you can create
        /// </summary>
        public List<ITrigger> Triggers
        {
            get { return databaseContext.Triggers; }
        }

        /// <summary>
        /// Set how large the cache can grow. Objects that have not been accessed as often fall out and are reloaded when needed
        /// </summary>
        public long MaxCacheSize
        {
            get
            {
                return databaseContext.Schema.GetMaxSize();
            }
            set
            {
                databaseContext.Schema.SetMaxSize(value);
            }
        }

        /// <summary>
        /// If an object has not been accessed in this amount of time it will be removed from the cache and when accessed again
        /// reloaded from disk. This process is in place to minimize memory allocations and stay below a memory ceiling. 
        /// </summary>
        public TimeSpan CacheExpirationTime
        {
            get
            {
                return databaseContext.Schema.GetMaxAge();
            }
            set
            {
                databaseContext.Schema.SetMaxAge(value);
            }
        }

        /// <summary>
        /// Get just the size of the XML or JSON schema file. Useful if you require strict serialization or have a record of
        /// different versions of the software using encryption, etc.
        /// </summary>
        public Task<long> GetSchemaFileSizeAsync()
        {
            // The schema file is kept by the schema manager, which knows its path and size.
            return schemaManager.GetSchemaFileSizeAsync();
        }

        public Task<long> GetTotalFileSize()
        {
            return Task.Factory.StartNew(() =>
            {
                using (this.accessLock.CreateScope())
                {
                    long length = 0;
                    length += databaseContext.IndexStream.Length;
                    length += GetSizeBytes();
                    // Blocks on the schema size task while still holding accessLock. That task
                    // does not take accessLock, so waiting here does not deadlock on it.
                    length += GetSchemaFileSizeAsync().Result;

                    return length;
                }
            });
        }

        /// <summary>
        /// Rolls back the current bulk operation
        /// </summary>
        public Task RollbackBulkOperationAsync()
        {
            return InsertRemainingRecordsAsync();
        }

        /// <summary>
        /// This is a bulk operation that will remove references to objects that have been deleted. Before this is called if you had 10,000 objects and 5,000
        /// were deleted you would still have 10,000 in your database. This will remove the 5,000. You can also specify a cancellation token
        /// if you want to be able to stop this (after pack is complete for any items and that part of the database is packed)
        /// </summary>
        /// <param name="token"></param>
        /// <returns>Number of bytes recovered </returns>
        public Task<long> PackAsync(CancellationToken token)
        {
            return Task.Factory.StartNew(async () =>
            {
                // Packing copies the records the index still points at into a new data file and
                // returns the number of bytes recovered.
                using (this.accessLock.CreateScope())
                {
                    EnsureDatabaseOpen();
                    return await CompactDataFileAsync(token).ConfigureAwait(false);
                }
            }, token).Unwrap();
        }
        public Task<long> PackAsync()
        {
            return PackAsync(CancellationToken.None);
        }

        /// <summary>
        /// Return the next primary key value
        /// </summary>
        /// <typeparam name="T">The object type</typeparam> 
        public Task<long> GetNextPrimaryKeyValueAsync<T>() where T : class, new()
        {
            return Task.Factory.StartNew(() =>
            {
                return GetNextPrimaryKeyValue<T>();
            });
        }

        /// <summary>
        /// Save an object to disk.   You can set the primary key as public or private with or without a setter/getter
        /// Example:   [PrimaryKeyAttribute] List <int> Items { get; set; }
        /// ** You must mark a property or a field as the primary key ** 
        /// </summary>
        /// <param name="value">The object to save </param>
        /// <param name="token">Cancellation Token</param>
        /// <typeparam name="T">The object type</typeparam>
        /// <example>SaveAsync(new Person());</example>
        /// <returns>The saved object or null if cancelled</returns> 
        public Task<T> SaveAsync<T>(T value, CancellationToken token) where T : class, new()
        {
            return Task.Factory.StartNew(async () =>
            {
                if (token.IsCancellationRequested)
                    return null;

                return await Internal_SaveAsync(value);
            }).Unwrap();
        }

        /// <summary>
        /// Save an object to disk.   You can set the primary key as public or private with or without a setter/getter
        /// Example:   [PrimaryKeyAttribute] List <int> Items { get; set; }
        /// ** You must mark a property or a field as the primary key ** 
        /// </summary>
        /// <param name="value">The object to save </param>
        /// <typeparam name="T">The object type</typeparam>
        /// <example>SaveAsync(new Person());</example>
        /// <returns>The saved object</returns> 
        public Task<T> SaveAsync<T>(T value) where T : class, new()
        {
            return SaveAsync<T>(value, CancellationToken.None);
        }

        /// <summary>
        /// The list items will be saved in a single transaction.
        /// </summary>
        /// <typeparam name="T">The object type</typeparam>
        /// <param name="list">Objects to save</param>
        /// <param name="token">Cancellation Token</param> 
        /// <returns>The saved list or null if cancelled</returns> 
        public Task<List<T>> SaveAsync<T>(List<T> list, CancellationToken token) where T : class, new()
        {
            // The list is saved inside one bulk operation. On any failure it is rolled back and
            // the original exception is rethrown.
            return Task.Factory.StartNew(async () =>
            {
                // A token that was cancelled before the start returns null instead of a cancelled
                // task.
                if (token.IsCancellationRequested)
                    return null;

                List<T> savedItems;

                try
                {
                    await this.StartTransaction();

                    savedItems = await Internal_SaveAsync(list);
                    await this.CommitBulkOperationAsync();
                }
                catch (Exception ex)
                {
                    AddToError(ExceptionLibrary.RollbackBulkOperationalFailed, ex, this.DatabaseName);
                    await this.RollbackBulkOperationAsync();
                    throw;
                }

                return savedItems;
            }).Unwrap();
        }

        /// <summary>
        /// The list items will be saved in a single transaction.
        /// </summary>
        /// <typeparam name="T">The object type</typeparam>
        /// <param name="list">Objects to save</param> 
        /// <returns>The saved list</returns> 
        public Task<List<T>> SaveAsync<T>(List<T> list) where T : class, new()
        {
            return SaveAsync<T>(list, CancellationToken.None);
        }

        /// <summary>
        /// Save only some fields on an object.  Be sure to set the primary key on the object you are saving
        /// </summary>
        /// <typeparam name="T">The object type</typeparam>
        /// <param name="value">Object to save</param>
        /// <param name="fieldsOrPropertiesToSave">List of fields or properties to save</param>
        /// <returns>The object sent in</returns> 
        public Task<T> SavePartialAsync<T>(T value, List<string> fieldsOrPropertiesToSave) where T : class, new()
        {
            return SavePartialAsync<T>(value, fieldsOrPropertiesToSave, CancellationToken.None);
        }

        /// <summary>
        ///  Save only some fields on an object.  Be sure to set the primary key on the object you are saving
        /// </summary>
        /// <typeparam name="T">The object type</typeparam>
        /// <param name="value">Object to save</param>
        /// <param name="fieldsOrPropertiesToSave">List of fields or properties to save</param>
        /// <param name="token">Cancellation Token</param>
        /// <returns>The object sent in or null if cancelled</returns> 
        public Task<T> SavePartialAsync<T>(T value, List<string> fieldsOrPropertiesToSave, CancellationToken token)
            where
            T : class, new()
        {
            if (token.IsCancellationRequested)
                return Task.FromResult<T>(null);

            // Loads the stored object and blocks on the result before copying the chosen members
            // onto it. If no record exists for that key, Result may be null and the copy would
            // fail.
            var data = LoadAsync<T>(GetPrimaryKeyValueFromEntireObject(value));

            CopyMatchingMembers(value, data.Result, typeof(T), fieldsOrPropertiesToSave);

            // Saves the stored copy with the selected members overwritten, not the instance passed
            // in.
            return Task.Factory.StartNew(() => SaveAsync(data.Result)).Unwrap();
        }

        /// <summary>
        /// By supersizing your performance you can read in objects at the speed of reading raw physical devices.
        /// </summary>
        /// <typeparam name="T">The object type</typeparam> 
        /// <returns>All objects on disk</returns>
        /// <example>LoadAllAsync<Person />();</example>
        public Task<List<T>> LoadAllAsync<T>() where T : class, new()
        {
            return LoadAllAsync<T>(CancellationToken.None);
        }

        /// <summary>
        /// By supersizing your performance you can read in objects at the speed of reading raw physical devices.
        /// </summary>
        /// <typeparam name="T">The object type</typeparam>
        /// <param name="token">Cancellation token</param>
        /// <returns>All objects on disk</returns>
        /// <example>LoadAllAsync<Person />();</example> 
        public Task<List<T>> LoadAllAsync<T>(CancellationToken token) where T : class, new()
        {
            // Page 1 with a page size of int.MaxValue loads everything in ascending order.
            return LoadPageAsync<T>(1, int.MaxValue, true, token);
        }

        /// <summary>
        /// Loads one object from disk
        /// </summary>
        /// <param name="primaryKey">The primary key value to load </param> 
        /// <returns>The object of type T</returns>
        /// <typeparam name="T">The object type</typeparam>
        /// <example>LoadAsync[Person](primaryKeyValue);</example> 
        public Task<T> LoadAsync<T>(long primaryKey) where T : class, new()
        {
            return LoadAsync<T>(primaryKey, CancellationToken.None);
        }

        /// <summary>
        /// Loads one object from disk
        /// </summary>
        /// <param name="token">Cancellation token</param>
        /// <param name="primaryKey">The primary key value to load </param> 
        /// <returns>The object of type T</returns>
        /// <typeparam name="T">The object type</typeparam>
        /// <example>LoadAsync[Person](primaryKeyValue);</example> 
        public Task<T> LoadAsync<T>(long primaryKey, CancellationToken token)
            where
            T : class, new()
        {
            return Task.Factory.StartNew(() =>
            {
                if (token.IsCancellationRequested)
                    return null;

                return LoadInternal<T>(primaryKey, true);
            });
        }

        /// <summary>
        /// Loads one object from disk
        /// </summary>
        /// <param name="token">Cancellation token</param>
        /// <param name="primaryKey">The primary key value to load </param>
        /// <param name="type">The type to load</param>
        /// <returns>The object of type T</returns>
        /// <example>LoadAsync[Person](primaryKeyValue);</example>
        public Task<object> LoadAsync(Type type, long primaryKey, CancellationToken token)
        {
            return Task.Factory.StartNew(() =>
            {
                if (token.IsCancellationRequested)
                    return null;

                // Passes true as the second argument to LoadInternal, unlike the pack loop. The
                // lookup depends on LoadInternal keeping that name and having a single overload.
                var mi = typeof(NinjaDbPro).GetMethod("LoadInternal", BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var genericMethod = mi.MakeGenericMethod(type);
                var item = genericMethod.Invoke(this, new object[] { primaryKey, true });

                return item;
            }, token);
        }

        /// <summary>
        /// Loads one object from disk
        /// </summary>
        /// <param name="primaryKey">The primary key value to load</param>
        /// <param name="type">The type to load</param>
        /// <returns>The object of type T</returns>
        /// <example>LoadAsync[Person](primaryKeyValue);</example>
        public Task<object> LoadAsync(Type type, long primaryKey)
        {
            return LoadAsync(type, primaryKey, CancellationToken.None);
        }

        /// <summary>
        /// Load objects per page along with passing in a cancellation token.
        /// </summary>
        /// <typeparam name="T">The object type</typeparam> 
        /// <param name="pageNumber">The 1 based page number to load</param>
        /// <param name="pageSize">The number of objects per page</param>
        /// <param name="ascending">True to return the results in ascending order or false to descending</param> 
        public Task<List<T>> LoadPageAsync<T>(int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            return LoadPageAsync<T>(pageNumber, pageSize, ascending, CancellationToken.None);
        }


        /// <summary>
        /// Loads object per page along with passing in a cancellation token.
        /// </summary>
        /// <param name="pageNumber">The 1 based page number to load</param>
        /// <param name="pageSize">The number of objects per page</param>
        /// <param name="ascending">True to return the results in ascending order or false to descending</param> 
        /// <param name="token">Cancellation Token</param> 
        public Task<List<T>> LoadPageAsync<T>(int pageNumber, int pageSize, bool ascending, CancellationToken token)
            where T : class, new()
        {
            return Task.Factory.StartNew(() =>
            {
                if (token.IsCancellationRequested)
                    return null;

                List<T> list = Internal_LoadPageAync<T>(pageNumber, pageSize, ascending, false, false, null);
                return list;
            });
        }
        /// <summary>
        /// Retrieve all objects fully populated with their children via a foreign key attributed property.  It is an expensive
        /// operation because it just uses an inefficient join to build the objects.  This is "supersized" to take 
        /// advantage of using asynchronous tasks and LINQ's AsParallel function to take advantage of multicore. Regular 
        /// objects are cached in a soft reference for speed.
        /// </summary>
        /// <typeparam name="T">The object type to return by join</typeparam> 
        /// <returns>List of objects from disk</returns> 
        public Task<List<T>> LoadAllWithChildrenAsync<T>() where T : class, new()
        {
            return LoadAllWithChildrenAsync<T>(CancellationToken.None);
        }

        /// <summary>
        ///  Retrieve all objects fully populated with their children via a foreign key attributed property.  It is an expensive
        /// operation because it just uses an inefficient join to build the objects.  This is "supersized" to take 
        /// advantage of using asynchronous tasks and LINQ's AsParallel function to take advantage of multicore. Regular 
        /// objects are cached in a soft reference for speed.
        /// </summary>
        /// <typeparam name="T">The object type to return by join</typeparam>
        /// <param name="token">Cancellation Token</param> 
        /// <returns>List of objects from disk</returns>
        public Task<List<T>> LoadAllWithChildrenAsync<T>(CancellationToken token) where T : class, new()
        {
            return LoadPageWithChildrenAsync<T>(1, int.MaxValue, true, token);
        }

        /// <summary>
        /// Load objects per page along with passing in a cancellation token.
        /// </summary>
        /// <typeparam name="T">The object type</typeparam> 
        /// <param name="pageNumber">The 1 based page number to load</param>
        /// <param name="pageSize">The number of objects per page</param>
        /// <param name="ascending">True to return the results in ascending order or false to descending</param>
        /// <returns>Page of objects</returns>
        public Task<List<T>> LoadPageWithChildrenAsync<T>(int pageNumber, int pageSize, bool ascending)
            where T : class, new()
        {
            return LoadPageWithChildrenAsync<T>(pageNumber, pageSize, ascending, CancellationToken.None);
        }

        /// <summary>
        /// Load objects with a foreign key relationship defined as the property has [ForeignKeyAttribute(typeof(T))] where T
        /// is the type for the foreign key relationship. This is an extremely fast, efficient, and supersized way of loading
        /// a complete graph of objects. This will include expensive joins in your code
        /// </summary>
        /// <typeparam name="T">The object to find foreign keys for</typeparam> 
        /// <param name="pageNumber">The page number you want to start returning results</param>
        /// <param name="pageSize">The number of items per page, can be paged in and out</param>
        /// <param name="ascending">Return them in ascending or descending order</param>
        /// <param name="token">Cancellation Token</param>
        public Task<List<T>> LoadPageWithChildrenAsync<T>(int pageNumber, int pageSize, bool ascending,
            CancellationToken token) where T : class, new()
        {
            return Task.Factory.StartNew(() =>
            {
                if (token.IsCancellationRequested)
                    return null;

                var list = Internal_LoadPageAync<T>(pageNumber, pageSize, ascending, true, false, null);
                return list;
            });
        }

        /// <summary>
        /// Objects must implement the IndexAttribute attribute. This will return objects based on that index instead of the primary key
        /// index.
        /// </summary> 
        /// <typeparam name="T">The object type to return</typeparam>
        /// <param name="indexName">The name of the index</param> 
        /// <param name="pageNumber">The 1 based page number to load</param>
        /// <param name="pageSize">The page size</param>
        /// <param name="ascending">True for ascending, false for descending</param>
        /// <returns></returns>
        public Task<List<T>> LoadPageByIndexAsync<T>(string indexName, int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            return this.LoadPageByIndexAsync<T>(indexName, pageNumber, pageSize, ascending, CancellationToken.None);
        }

        /// <summary>
        /// Objects must implement the IndexAttribute attribute. This will return objects based on that index instead of the primary key
        /// index.
        /// </summary>
        /// <typeparam name="T">The object type to return</typeparam>
        /// <param name="indexName">The name of the index</param>
        /// <param name="pageNumber">The 1 based page number to load</param>
        /// <param name="pageSize">The page size</param>
        /// <param name="token">The cancellation token</param>
        /// <param name="ascending">True for ascending, false for descending</param> 
        public Task<List<T>> LoadPageByIndexAsync<T>(string indexName, int pageNumber, int pageSize, bool ascending, CancellationToken token) where T : class, new()
        {
            return Task.Factory.StartNew(() =>
            {
                if (token.IsCancellationRequested)
                    return null;

                // The values of the named index replace primary key order when the page is taken.
                var index = GetIndexValues<T>(indexName);

                List<T> list = Internal_LoadPageAync<T>(pageNumber, pageSize, ascending, false, false, index);
                return list;
            });
        }

        /// <summary>
        /// Load an object and only some properties or fields (pass in a list)
        /// </summary>
        /// <typeparam name="T">The object type return</typeparam> 
        /// <param name="primaryKey">The primary key to load</param>
        /// <param name="propertiesOrFieldsToLoad">The list of fields or properties to load</param>
        public Task<T> LoadPartialAsync<T>(long primaryKey, List<string> propertiesOrFieldsToLoad) where T : class, new()
        {
            return LoadPartialAsync<T>(primaryKey, propertiesOrFieldsToLoad, CancellationToken.None);
        }
    }
}
