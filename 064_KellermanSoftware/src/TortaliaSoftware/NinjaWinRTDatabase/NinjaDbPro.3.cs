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
            return Task.Factory.StartNew(() =>
            {
                // The schema file is looked up as <FilePath><separator><DatabaseName>.Schema in
                // the storage's file table. If it is missing, the result is 0 rather than an
                // error.
                var fileName = databaseContext.FilePath + Path.DirectorySeparatorChar + this.DatabaseName + ".Schema";
                try
                {
                    var fileAccess = this.Storage.GetFileAccess();
                    // Locks the shared FilesInfo dictionary so the existence check and the read
                    // happen as one step.
                    lock (fileAccess.FilesInfo)
                    {
                        if (fileAccess.FilesInfo.ContainsKey(fileName))
                        {
                            return fileAccess.FilesInfo[fileName].Length;
                        }
                    }

                    return 0;
                }
                catch (FileNotFoundException)
                {
                    return 0;
                }
            });
        }

        /// <summary>
        /// Gets the size of the files on disk (or in IsolatedStorage)
        /// </summary> 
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
            // Runs as an async lambda under StartNew, so the outer task yields a Task<Task<long>>;
            // Unwrap at the end makes the returned task finish only when the pack itself finishes.
            // The token passed to StartNew only stops the work if it is cancelled before it
            // starts.
            return Task.Factory.StartNew(async () =>
            {
                // One cloner is shared for every record in the pack, so each loaded object is
                // saved as a separate copy rather than the instance that came back from the load.
                var deep = new DeepClone(this);

                object fileAccess = null;
                long bytesRecovered = 0;

                try
                {
                    // The whole pack runs inside one bulk operation. Each exit path must either
                    // commit it (cancellation, normal end, or an empty byte[] result) or roll it
                    // back (the outer catch), so the operation is never left open.
                    await this.StartTransaction();

                    fileAccess = this.Storage.GetFileAccess();
                    // This first open only records the starting data file size. Each per-key step
                    // later compares against this value to work out how many bytes were recovered.
                    var fileStreamAccess = this.Storage.GetFileStreamAccess(fileAccess, databaseContext.FilePath + Path.DirectorySeparatorChar + this.DatabaseName + ".Data",
                        FileAccess.Read, FileMode.OpenOrCreate);

                    long fileSize;

                    using (var fileStream = fileStreamAccess.GetFileStream())
                    {
                        fileSize = fileStream.Length;
                    }

                    // Walks every key in the index. Cancellation is checked before and inside each
                    // step. Work done on earlier keys is committed rather than rolled back, so a
                    // cancelled pack keeps whatever it has already packed.
                    foreach (var key in IndexKeys())
                    {
                        if (token.IsCancellationRequested)
                        {
                            await this.CommitBulkOperationAsync();

                            if (fileAccess is IDisposable)
                                (fileAccess as IDisposable).Dispose();

                            return bytesRecovered;
                        }

                        long fileSizeNew;

                        using (
                            var fileStream = this.Storage.GetFileStreamAccess(fileAccess,
                                databaseContext.FilePath + Path.DirectorySeparatorChar + this.DatabaseName + ".Data",
                                FileAccess.Read, FileMode.OpenOrCreate).GetFileStream())
                        {
                            fileSizeNew = fileStream.Length;
                        }


                        // If the data file length changed outside this loop's own accounting, the
                        // index file is saved again and the new length becomes the baseline. That
                        // change is not counted as recovered bytes.
                        if (fileSizeNew != fileSize)
                        {
                            fileSize = fileSizeNew;

                            await SaveIndexFile();
                        }

                        using (var memoryStream = new MemoryStream())
                        {
                            if (token.IsCancellationRequested)
                            {
                                await this.CommitBulkOperationAsync();

                                if (fileAccess is IDisposable)
                                    (fileAccess as IDisposable).Dispose();

                                return bytesRecovered;
                            }

                            try
                            {
                                // The stored type for this key is needed because the load and save
                                // methods are generic and can only be reached through reflection
                                // here.
                                var objectType = INDEX_TYPE[key];

                                // LoadInternal is looked up by name, so renaming it, or adding an
                                // overload, breaks this lookup at run time. The second argument is
                                // false here, whereas the public LoadAsync(Type, ...) passes true.
                                var mi = typeof(NinjaDbPro).GetMethod("LoadInternal", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                                var genericMethod = mi.MakeGenericMethod(objectType);

                                // A null result means there is nothing to rewrite for this key,
                                // and the key is skipped.
                                var item = genericMethod.Invoke(this, new object[] { key, false });

                                if (item != null)
                                {
                                    // This lookup uses the default binding, so Internal_SaveAsync
                                    // has to stay public and have a single overload that GetMethod
                                    // can match. Otherwise the exception is swallowed by the inner
                                    // catch and every key is skipped.
                                    mi = typeof(NinjaDbPro).GetMethod("Internal_SaveAsync");
                                    genericMethod = mi.MakeGenericMethod(objectType);

                                    var itemClone = deep.MakeClone(item);
                                    // A clone is saved instead of the loaded instance. Reading the
                                    // primary key from the clone afterwards lets the code detect a
                                    // save that assigned a different key.
                                    var task = genericMethod.Invoke(this, new object[] { itemClone });
                                    var realTask = task as Task;

                                    await realTask.ConfigureAwait(false);

                                    // Declared dynamic so it can hold either an int or a long key.
                                    // Once it is set, it ends the property scan early. If no
                                    // property holds the key, the scan moves on to fields.
                                    dynamic newKey = null;

                                    //check to make sure we have the value we think we have
                                    foreach (var property in objectType.GetRuntimeProperties())
                                    {
                                        object[] attributes = property.GetCustomAttributes(true);
                                        foreach (var attr in attributes)
                                        {
                                            if (attr is PrimaryKeyAttribute)
                                            {
                                                // Only int and long primary keys are checked. Any
                                                // other key type leaves newKey null and passes
                                                // without a comparison.
                                                if (property.GetValue(item, null) is int)
                                                {
                                                    int value = int.Parse(property.GetValue(itemClone, null).ToString());
                                                    newKey = value;

                                                    // The saved clone must keep the key it was loaded
                                                    // under. A changed key would leave the index
                                                    // pointing at the wrong record, so this throws. Note
                                                    // that the inner catch below catches that exception
                                                    // too.
                                                    if (key != value)
                                                    {
                                                        throw new NinjaDbProException(ExceptionLibrary.KeyValueChanged);
                                                    }
                                                }
                                                else if (property.GetValue(item, null) is long)
                                                {
                                                    long value = long.Parse(property.GetValue(itemClone, null).ToString());
                                                    newKey = value;

                                                    if (key != value)
                                                    {
                                                        throw new NinjaDbProException(ExceptionLibrary.KeyValueChanged);
                                                    }
                                                }
                                                break;
                                            }
                                        }

                                        if (newKey != null)
                                        {
                                            break;
                                        }
                                    }

                                    // This runs even when a property already supplied the key.
                                    // Fields with a key attribute are checked the same way,
                                    // against the same loaded key.
                                    foreach (var field in objectType.GetRuntimeFields())
                                    {
                                        object[] attributes = field.GetCustomAttributes(true);
                                        foreach (var attr in attributes)
                                        {
                                            if (attr is PrimaryKeyAttribute)
                                            {
                                                if (field.GetValue(item) is int)
                                                {
                                                    int value = int.Parse(field.GetValue(itemClone).ToString());
                                                    newKey = value;

                                                    if (key != value)
                                                    {
                                                        throw new NinjaDbProException(ExceptionLibrary.KeyValueChanged);
                                                    }
                                                }
                                                else if (field.GetValue(item) is long)
                                                {
                                                    long value = long.Parse(field.GetValue(itemClone).ToString());
                                                    newKey = value;

                                                    if (key != value)
                                                    {
                                                        throw new NinjaDbProException(ExceptionLibrary.KeyValueChanged);
                                                    }
                                                }
                                                break;
                                            }
                                        }

                                        if (newKey != null)
                                        {
                                            break;
                                        }
                                    }

                                    //end sanity check

                                    long length;

                                    using (var fileStream = this.Storage.GetFileStreamAccess(fileAccess,
                                            databaseContext.FilePath + Path.DirectorySeparatorChar + this.DatabaseName + ".Data", FileAccess.Read,
                                            FileMode.OpenOrCreate).GetFileStream())
                                    {
                                        length = fileStream.Length;
                                    }

                                    // The bytes recovered for this key are the drop in data file
                                    // length caused by its rewrite. For example, going from 10,000
                                    // bytes to 9,200 adds 800. If the file grows, the total goes
                                    // down.
                                    bytesRecovered += (fileSize - length);
                                    fileSize = length;


                                    // The index is saved after every record, so the offsets on
                                    // disk match the rewritten data file before the next key is
                                    // processed.
                                    await SaveIndexFile();

                                    // Reads the save task's result members by name through
                                    // reflection, checking any property that starts with "Item".
                                    var prop = realTask.GetType().GetRuntimeProperties();
                                    foreach (var pp in prop)
                                    {
                                        if (!pp.Name.StartsWith("Item"))
                                            continue;

                                        var val = pp.GetValue(task, null);
                                        if (val == null)
                                            continue;
                                        var type = val.GetType();

                                        if (type.Name == "byte[]")
                                        {
                                            var data = val as byte[];

                                            // An empty serialized payload means a record was
                                            // written with no data. The bulk operation is
                                            // committed and the pack is stopped with an error.
                                            // This exception is also caught by the inner catch.
                                            if (data.Length == 0)
                                            {
                                                await this.CommitBulkOperationAsync();

                                                if (fileAccess is IDisposable)
                                                    (fileAccess as IDisposable).Dispose();

                                                throw new NinjaDbProException(ExceptionLibrary.PackOperationDataLengthZero);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure on a single record is logged and skipped, and the
                                // pack carries on with the next key.
                                Debug.WriteLine(ex);
                                //could be an old object the DeepClone doesn't work on
                                //just do nothing
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Only failures outside the per-record catch reach this point. The order is:
                    // roll back, save the index, release the file access, then close the database.
                    // The caller then has to reopen it.
                    AddToError(ExceptionLibrary.RollbackBulkOperationalFailed, ex, this.DatabaseName);
                    await this.RollbackBulkOperationAsync();
                    await SaveIndexFile();

                    //Close and remove locks
                    if (fileAccess is IDisposable)
                        (fileAccess as IDisposable).Dispose();

                    fileAccess = null;
                    await CloseDatabaseAsync();

                    // A NinjaDbProException is rethrown unchanged. Any other exception is wrapped
                    // in one.
                    if (ex is NinjaDbProException)
                        throw;

                    throw new NinjaDbProException(ExceptionLibrary.RollbackBulkOperationalFailed, ex);
                }
                finally
                {
                    if (fileAccess is IDisposable)
                        (fileAccess as IDisposable).Dispose();
                }

                // Normal completion commits the bulk operation only after the finally block has
                // released the file access.
                await this.CommitBulkOperationAsync();

                return bytesRecovered;
            }, token).Unwrap();
        }
        /// <summary>
        /// This is a bulk operation that will remove references to objects that have been deleted. Before this is called if you had 10,000 objects and 5,000
        /// were deleted you would still have 10,000 in your database. This will remove the 5,000. 
        /// </summary>
        /// <returns>Number of bytes recovered</returns> 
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
