using KellermanSoftware.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Indexing;

namespace KellermanSoftware.NinjaDatabasePro
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Fields

        /// <summary>
        /// Used as the encryption password for the schema
        /// </summary>
        public string SchemaEncryptionPassword
        {
            get { return encryptionKey; }
            set { encryptionKey = value; }
        }

        /// <summary>
        /// A list of all triggers
        /// </summary>
        public List<ITrigger> Triggers
        {
            get { return context.Triggers; }
        }

        /// <summary>
        /// The maximum size of the cache
        /// </summary>
        public long MaxCacheSize
        {
            get { return freeSpace.GetMaxCacheSize(); }
            set { freeSpace.SetMaxCacheSize(value); }
        }

        /// <summary>
        /// This is the amount of time a cache object will stay in the cache
        /// </summary>
        public TimeSpan CacheExpirationTime
        {
            get { return freeSpace.GetExpirationTime(); }
            set { freeSpace.SetExpirationTime(value); }
        }

        /// <summary>
        /// Default encryptor, can be overwritten for custom encryption
        /// </summary>
        public IEncryption Encryptor
        {
            get { return encryption; }
            set { encryption = value; }
        }

        /// <summary>
        /// Block size of the encryption
        /// </summary>
        public int EncryptionBlockSize
        {
            get { return context.EncryptionBlockSize; }
            set { context.EncryptionBlockSize = value; }
        }

        /// <summary>
        /// Key size of the encryption
        /// </summary>
        public int EncryptionKeySize
        {
            get { return context.EncryptionKeySize; }
            set { context.EncryptionKeySize = value; }
        }

        /// <summary>
        /// The amount of padding added when a file grows (in bytes)
        /// </summary>
        public int IndexPadding
        {
            get { return indexPaddingValue; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("IndexPadding", (Exception)null);
                }

                indexPaddingValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the storage provider.
        /// </summary>
        /// <value>The storage provider.</value>
        public IStorage Storage
        {
            get
            {
                // Creates the isolated storage provider lazily on first read, so Storage never
                // returns null.
                if (context.Storage == null)
                {
                    context.Storage = new IsolatedStorageDatabase();
                }

                return context.Storage;
            }
            set
            {
                // The provider can only be swapped while the database is closed. Open streams
                // belong to the current provider.
                if (IsDatabaseOpen)
                {
                    throw new NinjaDbProException(SchemaClass.DecodeString(1, 12, 1759143154), new object[0]);
                }

                context.Storage = value;
            }
        }

        /// <summary>
        /// The user name
        /// </summary>
        public string UserName
        {
            get { return context.UserName; }
            set { context.UserName = value; }
        }

        /// <summary>
        /// A license key for Ninja Database Pro
        /// </summary>
        public string LicenseKey
        {
            get { return context.LicenseKey; }
            set { context.LicenseKey = value; }
        }

        /// <summary>
        /// The data file size in bytes
        /// </summary>
        public long DataFileSize
        {
            get
            {
                long local_syntax;

                // Reads under syncLock so the length is not taken while another thread is writing
                // the stream. Throws if the database is closed.
                lock (syncLock)
                {
                    EnsureDatabaseOpen();
                    local_syntax = context.DataStream.Length;
                }

                return local_syntax;
            }
        }

        /// <summary>
        /// Returns the size of the schema file
        /// </summary>
        public long SchemaFileSize
        {
            get
            {
                long local_syntax;

                lock (syncLock)
                {
                    local_syntax = context.SchemaManager.GetSchemaFileSize();
                }

                return local_syntax;
            }
        }

        /// <summary>
        /// Returns the size of all files (data + index + schema) in bytes
        /// </summary>
        public long TotalFileSize
        {
            // Reads the three sizes in three separate lock sections, so the total is not one
            // atomic snapshot. DataFileSize and IndexFileSize both require an open database.
            get { return DataFileSize + IndexFileSize + SchemaFileSize; }
        }

        /// <summary>
        /// The index file size in bytes
        /// </summary>
        public long IndexFileSize
        {
            get
            {
                long local_syntax;

                lock (syncLock)
                {
                    EnsureDatabaseOpen();
                    local_syntax = storageStream.Length;
                }

                return local_syntax;
            }
        }

        /// <summary>
        /// The directory where the database will be stored
        /// </summary>
        public string DatabaseDirectory
        {
            get { return databaseDirectory; }
        }

        /// <summary>
        /// The name of the database
        /// </summary>
        public string DatabaseName
        {
            get { return context.DatabaseName; }
        }

        /// <summary>
        /// The assembly version of the database
        /// </summary>
        public decimal DatabaseAssemblyVersion
        {
            get { return context.AssemblyVersion; }
            private set { context.AssemblyVersion = value; }
        }

        /// <summary>
        /// The file version of the database
        /// </summary>
        public decimal DatabaseFileVersion
        {
            get { return databaseFileVersionValue; }
            private set { databaseFileVersionValue = value; }
        }

        /// <summary>
        /// Format used to save records
        /// </summary>
        public EncodingFormat DataFormat
        {
            get { return context.DataFormat; }
            set { context.DataFormat = value; }
        }

        /// <summary>
        /// Password used for encryption
        /// </summary>
        public string EncryptionPassword
        {
            get { return encryptionPasswordValue; }
            set { encryptionPasswordValue = value; }
        }

        /// <summary>
        /// Salt used for encryption
        /// </summary>
        public string EncryptionSalt
        {
            get { return encryptionSaltValue; }
            set { encryptionSaltValue = value; }
        }

        /// <summary>
        /// Returns if the database is open
        /// </summary>
        public bool IsDatabaseOpen
        {
            get { return context.IsDatabaseOpen; }
            private set { context.IsDatabaseOpen = value; }
        }

        /// <summary>
        /// Returns if a transaction is open
        /// </summary>
        public bool IsTransactionOpen
        {
            // The transaction flag is kept in the isReadOnly field. Both transactions and bulk
            // operations set it.
            get { return isReadOnly; }
            private set { isReadOnly = value; }
        }

        #endregion

        #region Initialize NinjaDbPro

        /// <summary>
        /// Creates a database for the given directory and database name
        /// </summary>
        public NinjaDbPro(string databaseDirectory, string databaseName)
        {
            // Builds every collection and manager before any property or method that reads the
            // context runs. The later settings depend on context, freeSpace and the managers
            // already existing.
            context = new ColumnMetadata.DatabaseContext();
            context.Triggers = new List<ITrigger>();
            freeSpace = new FreeSpaceManager();
            identityCounters = new Dictionary<Type, long>();
            freeSlots = new List<int>();
            lazyValueCache = new Dictionary<int, List<long>>();
            blocks = new List<PageHeader>();
            context.RecordIndex = new RecordIndex();
            indexLookups = new Dictionary<int, Dictionary<long, long>>();
            indexCache = new Dictionary<int, Dictionary<long, long>>();
            context.TypeIdsByOffset = new Dictionary<long, int>();
            // The default padding is 1048576 bytes, that is 1 MiB. The IndexPadding setter rejects
            // only negative values, so zero is allowed.
            indexPaddingValue = 1048576;
            this.databaseDirectory = databaseDirectory;
            context.DatabaseName = databaseName;
            // Must run before ParseDatabaseFileVersion, which parses the string this method stores
            // through SetPassword.
            LoadVersionFromAssembly();
            ParseDatabaseFileVersion();
            DataFormat = EncodingFormat.Plain;
            EncryptionPassword = string.Empty;
            EncryptionSalt = IndexManager.DecodeString(null, 2L, 1332918104, 4);
            IsDatabaseOpen = false;
            context.Serializer = new Serializer();
            journal = new App.IndexManagement.ValidationMessageBuilder();
            encryption = new Encryption();
            compression = new Compression();
            context.TypeIds = new Dictionary<Type, int>();
            context.RelatedTypes = new Dictionary<int, List<int>>();
            indexManager = new IndexManager(this);
            context.SchemaManager = new SchemaManager(this);
            // Both encryption sizes are set last because they write through to the context created
            // above.
            EncryptionKeySize = 128;
            EncryptionBlockSize = 128;
        }

        /// <summary>
        /// Reads the version from the full name of the executing assembly
        /// </summary>
        private void LoadVersionFromAssembly()
        {
            string fullName = Assembly.GetExecutingAssembly().FullName;

            if (fullName != null)
            {
                // Takes the text after the first '=' in the assembly full name, then cuts it at
                // the next ','. Throws if the name has no '='.
                string version = fullName.Split(new char[] { '=' })[1];
                SetPassword(version.Split(new char[] { ',' })[0]);
                // Keeps the version without its last part. The separator text is hidden (its
                // decoder is missing), so the Version type cuts the parts.
                SetPassword(new Version(GetPassword()).ToString(3));
            }
        }

        /// <summary>
        /// Converts the version read from the assembly to a decimal
        /// </summary>
        private void ParseDatabaseFileVersion()
        {
            // Trims the stored version once more to major.minor (by the Version type, as above),
            // then parses it as a decimal. InvariantCulture keeps the parse independent of the
            // machine locale.
            DatabaseAssemblyVersion = Convert.ToDecimal(new Version(GetPassword()).ToString(2), CultureInfo.InvariantCulture);
        }

        #endregion

        #region Init Database

        /// <summary>
        /// Gets the next auto-assigned primary key value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public long GetNextPrimaryKeyValue<T>() where T : class, new()
        {
            EnsureDatabaseOpen();

            return GetNextIdentity(typeof(T));
        }

        #endregion

        #region Init NinjaDbCompact (Save schema, etc)

        /// <summary>
        /// Save the schema definitions
        /// </summary>
        public void SaveSchema(List<SchemaClass> schemaClasses)
        {
            context.SchemaManager.SaveSchema(schemaClasses);
        }

        /// <summary>
        /// Flush all data and indexes to disk
        /// </summary>
        public void Flush()
        {
            lock (syncLock)
            {
                EnsureDatabaseOpen();

                if (storageStream != null)
                {
                    storageStream.Flush();
                }

                if (context.DataStream != null)
                {
                    context.DataStream.Flush();
                }
            }
        }

        /// <summary>
        /// Performs a backup of all files
        /// </summary>
        public void Backup(int backupNumber)
        {
            lock (syncLock)
            {
                // Backups copy the whole directory, so they are allowed only while the database is
                // closed and its files are not being written.
                if (IsDatabaseOpen)
                {
                    throw new NinjaDbProException(NinjaDbProException.DecodeMessage(820315741, 'A', 0, 10L), new object[0]);
                }

                // The backup number selects the target directory name through GetPageFileName.
                // Backup, Restore and DeleteBackup all resolve the same number to the same path.
                Storage.CopyDirectory(DatabaseDirectory, GetPageFileName(backupNumber));
            }
        }

        /// <summary>
        /// Restores a previous backup
        /// </summary>
        public void Restore(int backupNumber)
        {
            lock (syncLock)
            {
                if (IsDatabaseOpen)
                {
                    throw new NinjaDbProException("You must close the database before restoring a backup", new object[0]);
                }

                // Copies the backup directory over the live database directory, which is the
                // reverse direction of Backup.
                Storage.CopyDirectory(GetPageFileName(backupNumber), DatabaseDirectory);
            }
        }

        /// <summary>
        /// Deletes a backup (if it exists)
        /// </summary>  
        public void DeleteBackup(int backupNumber)
        {
            lock (syncLock)
            {
                Storage.DeleteDirectory(GetPageFileName(backupNumber));
            }
        }

        /// <summary>
        /// This will create an XML string from a Table (Useful for web services)
        /// </summary>
        public string ExportTableToXml<T>() where T : class, new()
        {
            string returnValue;
            lock (syncLock)
            {
                List<T> all = LoadAll<T>();

                using (StringWriter textWriter = new StringWriter())
                {
                    XmlSerializer serializer = new XmlSerializer(all.GetType());
                    serializer.Serialize(textWriter, all);
                    textWriter.Flush();
                    returnValue = textWriter.GetStringBuilder().ToString();
                    textWriter.Close();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// This will import a string of Xml INTO a collection (Useful for web services)
        /// </summary>
        public void ImportTableFromXml<T>(string xmlString) where T : class, new()
        {
            lock (syncLock)
            {
                List<T> items = new List<T>();

                using (StringReader textReader = new StringReader(xmlString))
                {
                    XmlSerializer serializer = new XmlSerializer(items.GetType());
                    // DTD processing is prohibited and the resolver is null, so the imported XML
                    // cannot pull in external entities or documents.
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader xmlReader = XmlReader.Create(textReader, settings))
                    {
                        items = (List<T>)(serializer.Deserialize(xmlReader));
                    }
                    textReader.Close();
                }

                try
                {
                    // Marks the database open only for the duration of Save, and the finally block
                    // always resets the flag to false. This flag alone is set, and no files are
                    // opened here.
                    SetIsDatabaseOpen(true);
                    Save(items);
                }
                finally
                {
                    SetIsDatabaseOpen(false);
                }
            }
        }

        /// <summary>
        /// Does the database exist in the directory
        /// </summary>
        public bool DoesDatabaseExist()
        {
            // True when the directory exists and at least one of the data file or the index file
            // is present.
            return ((Storage.DirectoryExists(DatabaseDirectory)) && ((Storage.FileExists(GetDataFilePath()) || (Storage.FileExists(GetIndexFilePath())))));
        }

        /// <summary>
        /// Export the current schema
        /// </summary>
        public List<SchemaClass> ExportSchema()
        {
            List<SchemaClass> toReturn;

            lock (syncLock)
            {
                toReturn = context.SchemaManager.ExportSchema();
            }

            return toReturn;
        }

        #endregion

        #region Transactions & Bulk Operations

        /// <summary>
        /// Begins a transaction that can be committed or rolled back.
        /// </summary>
        public void BeginTransaction()
        {
            lock (syncLock)
            {
                EnsureDatabaseOpen();

                if (IsTransactionOpen)
                {
                    throw new NinjaDbProException(IgnoreColumnAttribute.DecodeString(6, 1236365059, '\u001F'), new object[0]);
                }

                // Clears the index cache and enters bulk mode before the snapshot, so the copied
                // index reflects the rewritten file.
                indexCache.Clear();
                bulkMode = BulkState.Active;

                // Rewrites the file first so the log copy taken below matches the on-disk state at
                // the moment the transaction begins.
                RewriteDatabaseFile(false);

                storageStream.Seek(0, SeekOrigin.Begin);

                // Copies the whole index stream into the log file. RollbackTransaction restores
                // from this copy, so the log must exist until a commit or rollback.
                using (IStorageStream temp = context.Storage.StreamFactory(GetLogFilePath(), FileMode.Create, FileAccess.Write))
                {
                    context.Storage.CopyStream(storageStream, temp);
                }

                // The flag is set only after the log is written. If the copy fails, no transaction
                // is reported as open.
                IsTransactionOpen = true;
            }
        }

        /// <summary>
        /// Begins a bulk operation that can be committed or fail entirely, similar to a transaction. 
        /// This method is faster if you are going to save a list of items together.
        /// </summary>
        public void BeginBulkOperation()
        {

            lock (syncLock)
            {
                // The nested lock on the same object is re-entrant and has no further effect.
                lock (syncLock)
                {
                    EnsureDatabaseOpen();

                    if (IsTransactionOpen)
                    {
                        throw new NinjaDbProException(IgnoreColumnAttribute.DecodeString(1, 1236365060, '\t'), new object[0]);
                    }

                    indexCache.Clear();
                    bulkMode = BulkState.Active;

                    // With no pending changes, only the file state header is rewritten to record
                    // bulk mode. Otherwise a full rewrite is done.
                    if (HasNoPendingChanges())
                    {
                        WriteFileState(storageStream, bulkMode);
                    }
                    else
                    {
                        RewriteDatabaseFile(false);
                    }

                    storageStream.Seek(0, SeekOrigin.Begin);

                    using (IStorageStream temp = context.Storage.StreamFactory(GetLogFilePath(), FileMode.Create, FileAccess.Write))
                    {
                        context.Storage.CopyStream(storageStream, temp);
                    }

                    IsTransactionOpen = true;
                }
            }
        }

        /// <summary>
        /// Commits a bulk operation
        /// </summary>
        public void CommitBulkOperation()
        {
            lock (syncLock)
            {
                EnsureDatabaseOpen();

                if (!IsTransactionOpen)
                {
                    throw new NinjaDbProException(Constraint.MaxLengthAttribute.DecodeString(null, 7, 2043791904), new object[0]);
                }

                // Clears the flag first. If a later step throws, the database is no longer treated
                // as inside the operation and the log may already be gone.
                IsTransactionOpen = false;

                indexCache.Clear();
                // Deleting the log ends the ability to roll back. Dirty tables are saved only
                // after this point.
                context.Storage.DeleteFile(GetLogFilePath());
                bulkMode = BulkState.None;

                indexManager.SaveDirtyTables();
                Flush();

                // Clears the record index after the flush, so later reads rebuild it from disk.
                context.RecordIndex.Clear();

                if (HasNoPendingChanges())
                {
                    WriteFileState(storageStream, bulkMode);
                }
                else
                {
                    RewriteDatabaseFile(false);
                }
            }
        }

        /// <summary>
        /// Roll back a bulk operation (same as RollbackTransaction)
        /// </summary>
        public void RollbackBulkOperation()
        {
            RollbackTransaction();
        }

        /// <summary>
        /// Commits all changes to disk
        /// </summary>
        public void CommitTransaction()
        {
            lock (syncLock)
            {
                EnsureDatabaseOpen();

                if (!IsTransactionOpen)
                {
                    throw new NinjaDbProException(Constraint.MaxLengthAttribute.DecodeString(null, 0, 2043791911), new object[0]);
                }

                IsTransactionOpen = false;
                // Flushes the streams before the log is deleted, so committed data reaches disk
                // while the rollback copy still exists.
                Flush();

                indexCache.Clear();
                context.Storage.DeleteFile(GetLogFilePath());
                bulkMode = BulkState.None;

                indexManager.SaveDirtyTables();
                // ReCalculateUnusedSpace takes syncLock as well; the lock is re-entrant.
                ReCalculateUnusedSpace();
            }
        }

        /// <summary>
        /// Recalculates the unused space in the database
        /// </summary>
        public void ReCalculateUnusedSpace()
        {
            // Takes syncLock, which is re-entrant for callers that already hold it.
            lock (syncLock)
            {
                RebuildFreeBlocks(storageStream);
                RewriteDatabaseFile(false);
            }
        }

        /// <summary>
        /// Rolls the database back to the previous transaction
        /// </summary>
        public void RollbackTransaction()
        {
            lock (syncLock)
            {
                EnsureDatabaseOpen();

                if (!IsTransactionOpen)
                {
                    throw new NinjaDbProException(Constraint.MaxLengthAttribute.DecodeString(null, 2, 2043791909), new object[0]);
                }

                // The table cache and the object cache are cleared only once the rollback is
                // known to go ahead; a refused call leaves them as they are.
                indexManager.ClearTableCache();
                freeSpace.Clear();

                storageStream.Seek(0, SeekOrigin.Begin);

                IsTransactionOpen = false;

                storageStream.Close();
                // Recreates the index file empty and refills it from the log copy taken when the
                // transaction began.
                storageStream = context.Storage.StreamFactory(GetIndexFilePath(), FileMode.Create, FileAccess.ReadWrite);

                using (IStorageStream tempStream = context.Storage.StreamFactory(GetLogFilePath(), FileMode.Open, FileAccess.Read))
                {
                    context.Storage.CopyStream(tempStream, storageStream);
                }

                // Clears bulk mode after the restore and writes that state into the restored file
                // header.
                context.Storage.DeleteFile(GetLogFilePath());
                bulkMode = BulkState.None;

                WriteFileState(storageStream, bulkMode);

                // Reads the free blocks before the database is closed, so they can be coalesced
                // again after reopening.
                List<CharData> refreshIndexEntries = GetFreeBlocks();
                context.PageIndex = null;
                indexCache.Clear();
                storageStream.Close();
                context.DataStream.Close();
                IsDatabaseOpen = false;

                // isLoaded is true only while OpenDatabase runs during the rollback.
                isLoaded = true;
                OpenDatabase();
                isLoaded = false;

                if (refreshIndexEntries.Count > 0)
                {
                    foreach (CharData entry in refreshIndexEntries)
                    {
                        CoalesceFreeSpace(entry);
                    }

                    RewriteDatabaseFile(false);
                }
            }
        }
        #endregion

        #region Loading

        /// <summary>
        /// Loads the elements of an array member and queues them for further loading
        /// </summary>
        private void LoadArrayValues(Queue<IFieldWrapper> queue, IFieldWrapper wrapper, Type elementType, List<PageHeader> headers)
        {
            // The array is sized to the header count. Each element is read from the header
            // timestamp used as the position, with the header size as the id.
            Array values = Array.CreateInstance(elementType, headers.Count);

            for (int i = 0; i < headers.Count; i++)
            {
                object item = ReadRecord(headers[i].GetTimestamp(), elementType, headers[i].GetSize());
                values.SetValue(item, i);

                IFieldWrapper child = new IFieldWrapper();
                child.SetInstance(item);
                child.SetValueType(elementType);
                // The child offset is taken from the element's primary key, which must convert to
                // Int64.
                child.SetOffset(Convert.ToInt64(GetPrimaryKeyProperty(elementType).GetValue(item, null)));
                queue.Enqueue(child);
            }

            // The field target is preferred when present. The property is used only when there is
            // no field.
            if (wrapper.GetField() != null)
            {
                wrapper.GetField().SetValue(wrapper.GetOwner(), values);
                return;
            }

            if (wrapper.GetProperty() != null)
            {
                wrapper.GetProperty().SetValue(wrapper.GetOwner(), values, null);
            }
        }

        /// <summary>
        /// Reads a record from the cache or from the data file
        /// </summary>
        private object ReadRecord(long position, Type type, long id)
        {
            // A cached copy is returned first, and the data file is read only on a cache miss.
            object cached = ReadCachedRecord(type, id);

            if (cached != null)
            {
                return cached;
            }

            context.DataStream.Seek(position, SeekOrigin.Begin);
            byte[] bytes = ReadRecord(context.DataStream);
            object result;

            try
            {
                result = context.Serializer.Deserialize(bytes, type);

                IFieldWrapper wrapper = new IFieldWrapper();
                wrapper.SetPayload(bytes);
                wrapper.SetValueType(type);
                wrapper.SetOffset(id);
                DeleteEntity(wrapper);
            }
            catch (BytesCorruptedException)
            {
                result = null;
            }

            if (result != null)
            {
                // A record loaded from storage gets its insert flag cleared, so later saves do not
                // treat it as new.
                PropertyInfo insertFlag = GetInsertFlagProperty(type);

                if (insertFlag != null)
                {
                    insertFlag.SetValue(result, false, null);
                }
            }

            return result;
        }

        private string BuildCacheKey(Type type, long id)
        {
            // The key format is hidden; the type name keeps the keys of two tables apart.
            return string.Format(IndexManager.DecodeString(null, id, 1332918154, 1), type.FullName, id) + "|" + type.FullName;
        }

        private object ReadCachedRecord(Type type, long id)
        {
            byte[] bytes = freeSpace.Get(BuildCacheKey(type, id));

            if (bytes == null)
            {
                return null;
            }

            return context.Serializer.Deserialize(bytes, type);
        }

        private bool TryReadReference(IFieldWrapper wrapper, int index)
        {
            // A value type with no registered type id was never stored, so nothing is read.
            if (!context.TypeIds.ContainsKey(wrapper.GetValueType()))
            {
                return false;
            }

            PageHeader header = FindBlockAtIndex(context.TypeIds[wrapper.GetValueType()], context.TypeIds[wrapper.GetParentType()], wrapper.GetParentOffset(), index);

            if (header == null)
            {
                return false;
            }

            object value = ReadRecord(header.GetRevision(), wrapper.GetValueType(), header.GetOffset());
            wrapper.SetInstance(value);
            wrapper.SetOffset(header.GetOffset());
            return true;
        }

        /// <summary>
        /// Marks records at the end of the data file that are incomplete or of an unknown type as unused
        /// </summary>
        private void TruncateCorruptRecords()
        {
            IIndex2 pageIndex = GetOrLoadPageIndex(storageStream);
            List<BlockInfo> entries = pageIndex.GetBlocks(null);

            // Walks blocks from the highest record id downward and stops at the first block that
            // fits inside the data file. Only a trailing run of bad records is marked unused.
            foreach (BlockInfo block in entries.OrderByDescending(GetRecordId))
            {
                Type type = GetTypeById(block.GetTypeId());

                if (type == null)
                {
                    AddUnusedSpace(block.GetTypeId(), block.GetId());
                }
                else
                {
                    // A record needs at least 1 + 4 bytes past its position before its size can be
                    // read. For example, a block at position 100 needs a data file length of at
                    // least 105.
                    long minimumEnd = block.GetPosition() + 1L + 4L;

                    if (minimumEnd > context.DataStream.Length)
                    {
                        AddUnusedSpace(block.GetTypeId(), block.GetId());
                    }
                    else
                    {
                        context.DataStream.Seek(block.GetPosition(), SeekOrigin.Begin);
                        int size = ReadRecordSize(context.DataStream);

                        // The stored size counts from the block position. A block at 100 with size
                        // 20 fits when the file length is at least 120.
                        if (block.GetPosition() + size <= context.DataStream.Length)
                        {
                            break;
                        }

                        AddUnusedSpace(block.GetTypeId(), block.GetId());
                    }
                }
            }
        }

        private void AddUnusedSpace(int typeId, long id)
        {
            // Groups unused ids by type id, creating the list on the first id for that type.
            if (lazyValueCache.ContainsKey(typeId))
            {
                lazyValueCache[typeId].Add(id);
                return;
            }

            lazyValueCache.Add(typeId, new List<long> { id });
        }

        /// <summary>
        /// Copies the listed members (Type.Member) from the source to the target
        /// </summary>
        private void CopyMembers(object source, object target, Type type, List<string> memberPaths)
        {
            if (source == null || target == null)
            {
                return;
            }

            // Copies only when the source or the target is exactly of the given type. Derived
            // types fail this check when both differ.
            if (source.GetType() != type && target.GetType() != type)
            {
                return;
            }

            List<string[]> paths = new List<string[]>();

            foreach (string memberPath in memberPaths)
            {
                // Only paths of the exact form Type.Member are kept. Deeper paths are ignored.
                string[] parts = memberPath.Split(new char[] { '.' });

                if (parts.Length == 2)
                {
                    paths.Add(parts);
                }
            }

            foreach (PropertyInfo property in GetCachedProperties(type))
            {
                // Matches on both the member name and the type name.
                string[] match = paths.Where(p => p[1] == property.Name && p[0] == type.Name).FirstOrDefault();

                if (match != null)
                {
                    object value = property.GetValue(source, null);

                    if (typeof(IList).IsAssignableFrom(property.PropertyType))
                    {
                        CopyListItems(value as IList, property.GetValue(target, null) as IList, property.PropertyType, memberPaths);
                    }
                    else if (context.TypeIds.Keys.Contains(property.PropertyType))
                    {
                        object child = property.GetValue(target, null);

                        if (child == null)
                        {
                            child = Activator.CreateInstance(property.PropertyType);
                            property.SetValue(target, child, null);
                        }

                        CopyMembers(value, child, property.PropertyType, memberPaths);
                    }
                    else
                    {
                        property.SetValue(target, value, null);
                    }
                }
            }

            foreach (FieldInfo field in GetCachedFields(type))
            {
                string[] match = paths.Where(p => p[1] == field.Name && p[0] == type.Name).FirstOrDefault();

                if (match != null)
                {
                    object value = field.GetValue(source);

                    if (context.TypeIds.Keys.Contains(field.FieldType))
                    {
                        object child = field.GetValue(target);

                        if (child == null)
                        {
                            child = Activator.CreateInstance(field.FieldType);
                            field.SetValue(target, child);
                        }

                        CopyMembers(value, child, field.FieldType, memberPaths);
                    }
                    else
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        private void CopyListItems(IList source, IList target, Type listType, List<string> memberPaths)
        {
            // Lists are merged item by item only when both exist and have equal counts. Otherwise
            // nothing is copied.
            if (source == null || target == null || source.Count != target.Count)
            {
                return;
            }

            // Uses the first generic argument for generic lists and the element type for arrays.
            Type itemType = listType.IsGenericType ? listType.GetGenericArguments()[0] : listType.GetElementType();

            if (!context.TypeIds.Keys.Contains(itemType))
            {
                return;
            }

            for (int i = 0; i < source.Count; i++)
            {
                CopyMembers(source[i], target[i], itemType, memberPaths);
            }
        }

        #endregion
    }
}
