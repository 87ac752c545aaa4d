using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Caching;
using TortaliaSoftware.NinjaDatabasePro.Constraint;
using TortaliaSoftware.Serialization;

namespace TortaliaSoftware.NinjaDatabasePro
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Public members

        /// <summary>
        /// Specifies the password that is used to encrypt the schema to disk. If you omit this all the bytes in the schema will be written unencrypted
        /// </summary>
        public string SchemaEncryptionPassword
        {
            get { return backupPath; }
            set { backupPath = value; }
        }

        /// <summary>
        /// Add functions here that should occur after the database methods are invoked
        /// </summary>
        public List<ITrigger> Triggers { get { return schema.Triggers; } }
       
        /// <summary>
        /// The maximum number of bytes to keep in the cache.
        /// </summary>
        public long MaxCacheSize
        {
            get { return schema.Header.MaxSize; }
            set { schema.Header.MaxSize = value; }
        }

        /// <summary>
        /// The time a cache item remains in cache.
        /// </summary>
        public TimeSpan CacheExpirationTime
        {
            get { return schema.Header.Lifetime; }
            set { schema.Header.Lifetime = value; }
        }

        /// <summary>
        /// If you would like to override the default EncryptData() and DecryptData() functions that are called in the Encrypt and Decrypt methods you may do so here
        /// </summary>
        public IEncryption Encryptor { get { return schema.Encryption; } set { schema.Encryption = value; } }

        /// <summary>
        /// The block size for encryption in bits
        /// </summary>
        public int EncryptionBlockSize { get { return schema.Timeout; } set { schema.Timeout = value; } }

        /// <summary>
        /// The key size for encryption in bits
        /// </summary>
        public int EncryptionKeySize { get { return encryptionKeySize; } set { encryptionKeySize = value; } }

        /// <summary>
        /// The amount of space in the index file to use when new entries are added. 
        /// This will reduce "File reorgs" because new entries will be left at the end of 
        /// the index file in the specified size of this property. Default is 1 megabyte
        /// </summary>
        public int IndexPadding
        {
            get { return schema.BlockSize; }
            set
            {
                // Negative padding is rejected, while zero is accepted.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(NinjaDbProException.GetPooledString(value, 2, 1769833747, 2), (Exception)null);
                }

                schema.BlockSize = value;
            }
        }

        /// <summary>
        /// Set this property if want to override the default storage. Use this if you want to store files in the cloud
        /// or different than the isolated storage provided by Microsft. Setting this property after the database is
        /// open will throw an exception.
        /// </summary>
        public IStorage Storage
        {
            get
            {
                // A default storage is created on first access when none has been set.
                if (schema.Storage == null)
                {
                    schema.Storage = new IsolatedStorageDatabase();
                }

                return schema.Storage;
            }
            set
            {
                // The storage cannot be replaced once the database is open, because open streams
                // belong to the current storage.
                if (IsDatabaseOpen)
                {
                    throw new NinjaDbProException(IgnoreColumnAttribute.GetCachedString(93572519, 8, typeof(RecordReader)));
                }

                schema.Storage = value;
            }
        }

        /// <summary>
        /// The username associated with this database. Must be set for a licensed database
        /// </summary>
        public string UserName { get { return lastError; } set { lastError = value; } }

        /// <summary>
        /// The license key associated with this database. Must be set for a licensed database
        /// </summary>
        public string LicenseKey { get { return schema.Comment; } set { schema.Comment = value; } }

        /// <summary>
        /// Returns the data file Length that is on disk
        /// </summary>
        public long DataFileSize
        {
            get
            {
                long size;
                lock (syncRoot)
                {
                    // Reading the size requires an open database, and the lock keeps the length
                    // consistent with concurrent writes.
                    EnsureOpen();
                    size = schema.DataStream.Length;

                }

                return size;
            }
        }

        /// <summary>
        /// Returns the schema file size on disk
        /// </summary>
        public long SchemaFileSize
        {
            get
            {
                long size;
                lock (syncRoot)
                {
                    size = schema.ColumnMap.GetSchemaFileSize();
                }

                return size;
            }
        }

        /// <summary>
        /// Sum of the schema,index, and data file which is the entire size on disk
        /// </summary>
        public long TotalFileSize
        {
            get
            {
                // Each part takes the lock separately, so the total is not an atomic snapshot. It
                // also throws if the database is not open.
                return DataFileSize + IndexFileSize + SchemaFileSize;
            }
        }

        /// <summary>
        /// Returns the index file Length that is on disk
        /// </summary>
        public long IndexFileSize
        {
            get
            {
                long size;
                lock (syncRoot)
                {
                    EnsureOpen();
                    size = storageStream.Length;
                }

                return size;
            }
        }

        /// <summary>
        /// The directory where the database is stored
        /// </summary>
        public string DatabaseDirectory
        {
            get
            {
                return schema.FilePath;
            }
        }

        /// <summary>
        /// The name of this database
        /// </summary>
        public string DatabaseName
        {
            get
            {
                return schema.Password;
            }
        }

        /// <summary>
        /// The assembly version of NinjaDbPro
        /// </summary>
        public decimal DatabaseAssemblyVersion
        {
            get { return databaseAssemblyVersion; }
            private set { databaseAssemblyVersion = value; }
        }

        /// <summary>
        /// The version of the NinjaDbPro file format that this instance supports
        /// </summary>
        public decimal DatabaseFileVersion
        {
            get
            {
                return schema.Ratio;
            }
            private set
            {
                schema.Ratio = value;
            }
        }

        /// <summary>
        /// Indicates if the results saved to the database should be compressed.Default is EncodingFormat.Plain which stores the serialized data with no compression
        /// </summary>
        public EncodingFormat DataFormat
        {
            get { return schema.Format; }
            set { schema.Format = value; }
        }

        /// <summary>
        /// If set, this password is used when calling Encrypt() or Decrypt() methods or when the encryption DataFormat is set
        /// </summary>
        public string EncryptionPassword
        {
            get { return schema.Collation; }
            set { schema.Collation = value; }
        }

        /// <summary>
        /// If set, this salt is used when calling Encrypt() or Decrypt() or when the encryption DataFormat is set
        /// </summary>
        public string EncryptionSalt { get { return schema.Locale; } set { schema.Locale = value; } }

        /// <summary>
        /// Returns true if the database has been opened via the Open method
        /// </summary>
        public bool IsDatabaseOpen
        {
            get { return schema.IsCompressed; }
            private set { schema.IsCompressed = value; }
        }

        /// <summary>
        /// Indicates if a transaction has been opened via the BeginTransaction method
        /// </summary>
        public bool IsTransactionOpen
        {
            get { return schema.IsDirty; }
            private set { schema.IsDirty = value; }
        }


        #endregion

        #region Constructors

        /// <summary>
        /// Create a new  instance of the Database class. Database files will be stored in the isolated storage directory.
        /// </summary>
        public NinjaDbPro(string databaseDirectory, string databaseName)
        {
            schema = new SchemaClass.DatabaseContext();
            schema.Triggers = new List<ITrigger>();
            schema.Header = new ExpiringCache();
            schema.SizeByType = new Dictionary<Type, long>();
            schema.FreePages = new List<int>();
            schema.PageOffsets = new Dictionary<int, List<long>>();
            pendingEntries = new List<ListElement>();
            bulkBuffer = new FreeSpaceMap();
            recordOffsets = new Dictionary<int, Dictionary<long, long>>();
            schema.ValueOffsets = new Dictionary<int, Dictionary<long, long>>();
            lengthMap = new Dictionary<long, int>();
            // The default padding is 1048576 bytes, which is 1 megabyte.
            schema.BlockSize = 1048576;
            schema.FilePath = databaseDirectory;
            schema.Password = databaseName;
            ParseAssemblyInfo();
            ParseAssemblyVersion();

            DataFormat = EncodingFormat.Plain;
            EncryptionPassword = string.Empty;
            EncryptionSalt = Schema.ReadCachedString(244L, null, 1558956091, 4);
            IsDatabaseOpen = false;

            serializer = new Serializer();
            schema.Options = new RecordConstraintValidator();
            schema.Encryption = new Encryption();
            compression = new Compression();
            tableIds = new Dictionary<Type, int>();
            schema.PageLinks = new Dictionary<int, List<int>>();
            changeLog = new IndexManager(this);
            schema.ColumnMap = new SchemaManager(this);
            EncryptionKeySize = 128; //Default for .NET managed AES encryption
            EncryptionBlockSize = 128;
        }

        #endregion

        #region Private Methods

        private void ParseAssemblyInfo()
        {
            string fullName = Assembly.GetExecutingAssembly().FullName;
            if (fullName != null)
            {
                string[] parts = fullName.Split(new char[] { '=' });
                string[] versionParts = parts[1].Split(new char[] { ',' });
                StoragePath = versionParts[0];
                int index = StoragePath.LastIndexOf(RecordConstraintValidator.DecodeString('5', 8, 3, 2029131024));
                StoragePath = StoragePath.Substring(0, index);
            }
        }

        private void ParseAssemblyVersion()
        {
            int index = StoragePath.LastIndexOf(RecordConstraintValidator.DecodeString('\u0013', 20, 2, 2029131025));
            string version = StoragePath.Substring(0, index);
            // The invariant culture is used so that parsing the decimal does not depend on the
            // device locale.
            DatabaseAssemblyVersion = Convert.ToDecimal(version, CultureInfo.InvariantCulture);
        }
		
		#endregion

		#region  Public Methods	

		/*! \defgroup DataFilesAndDirectories Data Files & Directories
         *  Database manipulation on files and directories for backup, restore, delete, and doing a file reorg
         *  \{
        */

        /// <summary>
        /// Returns the next Primary key value that will be used to insert an object into the DB
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public long GetNextPrimaryKeyValue<T>() where T : class, new()
        {
            // The database must be open before the next key can be read.
            EnsureOpen();
            return NextId(typeof(T));
        }

        /// <summary>
        /// Overwrite the current database schema (All classes and properties)
        /// </summary>
        /// <param name="schemaClasses">A list of classes to be written to the schema</param>
        public void SaveSchema(List<SchemaClass> schemaClasses)
        {
            schema.ColumnMap.SaveSchemas(schemaClasses);
        }

        /// <summary>
        /// Flushes the data and index stream to disk
        /// </summary>
        public void Flush()
        {
            lock (syncRoot)
            {
                EnsureOpen();

                        if (storageStream != null)
                            storageStream.Flush();

                        if (schema.DataStream != null)
                            schema.DataStream.Flush();

            }

        }

        /// <summary>
        /// Backup all files in the database by copying all files from the database directory to the Backup directory
        /// </summary>
        public void Backup(int backupNumber)
        {
            lock (syncRoot)
            {
                // Backup is refused while the database is open, so files are not copied while they
                // may be written to.
                if (IsDatabaseOpen) throw new NinjaDbProException(NotNullAttribute.DecodeString(null, 1606787767, 6, null));

                Storage.CopyDirectory(DatabaseDirectory, BuildErrorMessage(backupNumber));
            }
        }

        /// <summary>
        /// Restore all files in the database by copying all files from the backup directory to the database directory. Make sure
        /// you call Close() on all open databases to insure a proper restore.
        /// </summary>
        public void Restore(int backupNumber)
        {
            lock (syncRoot)
            {
                // Restore is refused while the database is open, because open streams would still
                // point at the replaced files.
                if (IsDatabaseOpen) throw new NinjaDbProException("Cannot Restore an open Database. Call Close() to close the database");

                Storage.CopyDirectory(BuildErrorMessage(backupNumber), DatabaseDirectory);
            }
        }

        /// <summary>
        /// Delete any database files that were copied to the Backup directory
        /// </summary>
        public void DeleteBackup(int backupNumber)
        {
            lock (syncRoot)
            {
                Storage.DeleteDirectory(BuildErrorMessage(backupNumber));
            }
        }

        /// <summary>
        /// Export all the objects in a table to an XML string
        /// </summary>
        /// <typeparam name="T">Type of object to be exported</typeparam>
        public string ExportTableToXml<T>() where T : class, new()
        {
            string xml;

            lock (syncRoot)
            {

                object value = LoadAll<T>();
                using (StringWriter stringwriter = new StringWriter())
                {
                    // The serializer is built for the runtime type of the loaded list, so the XML
                    // root describes a list of T.
                    XmlSerializer xmlSerializer = new XmlSerializer(value.GetType());
                    xmlSerializer.Serialize(stringwriter, value as List<T>);
                    stringwriter.Flush();
                    xml = stringwriter.GetStringBuilder().ToString();
                    stringwriter.Close();
                }

            }

            return xml;
        }

        /// <summary>
        /// Import all the objects in an XML file to a database
        /// </summary>
        public void ImportTableFromXml<T>(string xmlString) where T : class, new()
        {
            lock (syncRoot)
            {

                object list = new List<T>();
                using (StringReader stringreader = new StringReader(xmlString))
                {
                    XmlSerializer serial = new XmlSerializer(list.GetType());
                    // DTD processing is prohibited and no resolver is set, so the imported XML
                    // cannot expand a DTD or fetch external entities.
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader xmlReader = XmlReader.Create(stringreader, settings))
                    {
                        list = serial.Deserialize(xmlReader) as List<T>;
                    }
                    stringreader.Close();
                }

                bool wasOpen = IsDatabaseOpen;
                try
                {
                    // Save works only when the open flag is set, so the flag is raised just for
                    // this import.
                    IsDatabaseOpen = true;
                    Save<T>(list as List<T>);
                }
                finally
                {
                    // The finally block restores the flag even if Save throws. The database is left
                    // in the open state it had before the import.
                    IsDatabaseOpen = wasOpen;
                }

            }
        }

        /// <summary>
        /// Returns true if the database has previously been created
        /// </summary>
        /// <returns>True or false whteher  the database exists</returns>
        public bool DoesDatabaseExist()
        {
            // The database counts as existing if its directory exists and it holds either a data
            // file or a schema file.
            return Storage.DirectoryExists(DatabaseDirectory) &&
                    (Storage.FileExists(GetDataFilePath()) || Storage.FileExists(GetSchemaFilePath()));
        }

        /// <summary>
        /// Returns a list of the current schema classes for the database
        /// </summary>
        /// <exception cref="TortaliaSoftware.NinjaDatabasePro.NinjaDbProException">If this is called when the schema version is unsupported</exception>
        public List<SchemaClass> ExportSchema()
        {
            List<SchemaClass> schemaClasses;

            lock (syncRoot)
            {
                schemaClasses = schema.ColumnMap.GetSchemas() as List<SchemaClass>;
            }

            return schemaClasses;

        }

        /// <summary>
        /// Begin a database transaction which is stored in memory. If you call this method you must call CommitTransaction() or RollbackTransaction(). 
        /// Searches in the same instance will use a copy of the database in memory. Any search from a different instance or process (ASP.NET) will not use 
        /// the updated objects in the copy of the database in memory. Nested transactions are not supported
        /// </summary>
        /// <exception cref="TortaliaSoftware.NinjaDatabasePro.NinjaDbProException">If one if thrown during the end session process or a nested transaction occurs</exception>
        public void BeginTransaction()
        {
            lock (syncRoot)
            {
                EnsureOpen();

                if (IsTransactionOpen)
                {
                    throw new NinjaDbProException(Schema.ReadCachedString(9L, null, 1830342274, 6));
                }

                schema.ValueOffsets.Clear();
                schema.SegmentIndex = DatabaseStatus.InTransaction;

                // The InTransaction status is written before the index is copied, so the copy on
                // disk records that a transaction is in progress.
                WriteDatabase(false);

                // The stream is rewound so the whole index, from byte zero, is copied to the
                // index-file path. Commit deletes that copy, and rollback depends on it.
                storageStream.Seek(0, SeekOrigin.Begin);
                using (IStorageStream copy = schema.Storage.StreamFactory(GetIndexFilePath(), FileMode.Create, FileAccess.Write))
                {
                    schema.Storage.CopyStream(storageStream, copy);
                }

                IsTransactionOpen = true;
            }
        }

        /// <summary>
        /// Begins the bulk operation.
        /// </summary>
        /// <exception cref="TortaliaSoftware.NinjaDatabasePro.NinjaDbProException">If one if thrown during the end session process</exception>
        public void BeginBulkOperation()
        {
            lock (syncRoot)
            {
                lock (syncRoot)
                {
                    EnsureOpen();

                    if (IsTransactionOpen)
                    {
                        throw new NinjaDbProException(Schema.ReadCachedString(3L, null, 1830342277, 1));
                    }

                    schema.ValueOffsets.Clear();
                    schema.SegmentIndex = DatabaseStatus.InTransaction;

                    // If nothing is pending, only the status is rewritten. Otherwise the full
                    // database state is written.
                    if (IsClean())
                        WriteStatus(storageStream, schema.SegmentIndex);
                    else
                        WriteDatabase(false);

                    storageStream.Seek(0, SeekOrigin.Begin);
                    using (IStorageStream copy = schema.Storage.StreamFactory(GetIndexFilePath(), FileMode.Create, FileAccess.Write))
                    {
                        schema.Storage.CopyStream(storageStream, copy);
                    }

                    IsTransactionOpen = true;
                }
            }
        }

        /// <summary>
        /// Commits the bulk operation.
        /// </summary>
        /// <exception cref="TortaliaSoftware.NinjaDatabasePro.NinjaDbProException">If a bulk operation is not open</exception>
        public void CommitBulkOperation()
        {
            lock (syncRoot)
            {
                EnsureOpen();

                if (IsTransactionOpen == false)
                {
                    throw new NinjaDbProException(NotNullAttribute.DecodeString(null, 1606787805, 0, null));
                }

                // The flag is cleared before the commit steps run. If a later step throws, the
                // operation is no longer counted as open.
                IsTransactionOpen = false;

                schema.ValueOffsets.Clear();
                // Deleting the index copy is what ends the bulk operation on disk. After this
                // point there is nothing to roll back to.
                schema.Storage.DeleteFile(GetIndexFilePath());
                schema.SegmentIndex = DatabaseStatus.Committed;
                changeLog.SaveDirtyIndexes();
                Flush();
                bulkBuffer.Clear();

                if (IsClean())
                    WriteStatus(storageStream, schema.SegmentIndex);
                else
                    WriteDatabase(false);
            }
        }

        public void RollbackBulkOperation()
        {
            RollbackTransaction();
        }

        /// <summary>
        /// Saves all pending databse writes to the Database from the memory. If this function is not called, all pending writes performed during a transaction 
        /// will be lost if the program exits the using block or calls the Close() method.
        /// </summary>
        /// <exception cref="TortaliaSoftware.NinjaDatabasePro.NinjaDbProException">If one if thrown during the end session process or the transaction is not open</exception>
        public void CommitTransaction()
        {
            lock (syncRoot)
            {
                EnsureOpen();

                if (IsTransactionOpen == false)
                {
                    throw new NinjaDbProException(NotNullAttribute.DecodeString(null, 1606787800, 5, null));
                }

                IsTransactionOpen = false;

                // Data is flushed before the index copy is deleted, so committed data reaches the
                // disk before the rollback copy disappears.
                Flush();
                schema.ValueOffsets.Clear();
                schema.Storage.DeleteFile(GetIndexFilePath());
                schema.SegmentIndex = DatabaseStatus.Committed;

                changeLog.SaveDirtyIndexes();

                // The free-space figures are recomputed and the database state is rewritten after
                // every commit.
                ReCalculateUnusedSpace();

            }
        }

        /*! \}
        */

        /// <summary>
        /// Calculates the unused space on the index and data file. If this is called when "Open()" is enabled it could take a while to execute.
        /// </summary>
        public void ReCalculateUnusedSpace()
        {
            AddFreeSpaceBlocks(storageStream);
            WriteDatabase(false);
        }

        #endregion

        #region Private Methods

        private void EnqueueArrayItems(Queue<ColumnBinding> queue, ColumnBinding binding, Type elementType, List<ListElement> elements)
        {
            // The array has exactly one slot per element, filled in the same order as the elements
            // list.
            Array array = Array.CreateInstance(elementType, elements.Count);
            for (int i = 0; i < elements.Count; i++)
            {
                object item = LoadRecord(elements[i].ItemOffset, elementType, elements[i].ItemId);
                array.SetValue(item, i);

                ColumnBinding child = new ColumnBinding();
                child.Value = item;
                child.ValueType = elementType;
                // Each loaded child is queued with its primary key, so its own references can be
                // resolved later.
                child.Key = Convert.ToInt64(GetPrimaryKey(elementType).GetValue(item, null));
                queue.Enqueue(child);
            }

            // When the binding has a field, the array is assigned to the field and the property is
            // ignored.
            if (binding.Field != null)
            {
                binding.Field.SetValue(binding.Target, array);
                return;
            }

            if (binding.Property != null)
            {
                binding.Property.SetValue(binding.Target, array, null);
            }
        }

        private object LoadRecord(long offset, Type type, long id)
        {
            // On a cache hit the record is returned without seeking, so the data stream position
            // is left unchanged.
            object cached = TryLoadFromCache(type, id);
            if (cached != null)
            {
                return cached;
            }

            // The record is read from the given offset. Callers pass offsets taken from the index.
            schema.DataStream.Seek(offset, SeekOrigin.Begin);
            byte[] data = DecodeData(schema.DataStream);
            object result;
            try
            {
                result = serializer.Deserialize(data, type);

                ColumnBinding binding = new ColumnBinding();
                binding.Data = data;
                binding.ValueType = type;
                binding.Key = id;
                UpdateIndexRow(binding);
            }
            catch (BytesCorruptedException)
            {
                result = null;
            }

            if (result != null)
            {
                // Every record loaded from disk has its active-flag property, if the type has one,
                // set to false.
                PropertyInfo activeFlag = GetActiveFlagProperty(type);
                if (activeFlag != null)
                {
                    activeFlag.SetValue(result, false, null);
                }
            }

            return result;
        }

        private string BuildCacheKey(Type type, long id)
        {
            return string.Format(NotNullAttribute.DecodeString(null, 1606787720, 3, null), type.FullName, id);
        }

        private object TryLoadFromCache(Type type, long id)
        {
            string key = BuildCacheKey(type, id);
            // The cache holds serialized bytes, so every hit deserializes a new object. Callers
            // never share one instance through the cache.
            byte[] cached = (byte[])schema.Header.Get(key);
            if (cached == null)
            {
                return null;
            }

            return serializer.Deserialize(cached, type);
        }

        private bool TryLoadReference(ColumnBinding binding, int value)
        {
            // Both the value type and the declaring type must already have table ids, or the
            // dictionary lookup throws.
            ListElement element = FindRecord(tableIds[binding.ValueType], tableIds[binding.DeclaringType], binding.Offset, value);
            if (element == null)
            {
                return false;
            }

            object item = LoadRecord(element.DataOffset, binding.ValueType, element.RecordId);
            binding.Value = item;
            binding.Key = element.RecordId;
            return true;
        }

        private void TruncateInvalidRecords()
        {
            RelationIndex index = LoadTable(storageStream);
            List<ExpiringEntry> entries = index.GetRecords(null);

            // Entries are walked from the highest record id down. Entries at the tail of the data
            // file whose bytes are missing or cut short are recorded as unused space.
            foreach (ExpiringEntry entry in entries.OrderByDescending(GetRecordId))
            {
                // An entry whose table id maps to no known type cannot be read, so its start
                // offset is reclaimed as unused space.
                Type type = GetTypeById(entry.Count);
                if (type == null)
                {
                    TrackUnusedSpace(entry.Count, entry.Start);
                }
                else
                {
                    // A record needs at least five bytes past its End offset before its header
                    // size is read. For example, End = 100 requires a data stream of at least 105
                    // bytes, otherwise the entry is treated as unused.
                    long minimumEnd = entry.End + 1L + 4L;
                    if (minimumEnd > schema.DataStream.Length)
                    {
                        TrackUnusedSpace(entry.Count, entry.Start);
                    }
                    else
                    {
                        schema.DataStream.Seek(entry.End, SeekOrigin.Begin);
                        int length = ReadRecordHeaderSize(schema.DataStream);
                        // The first record that fits completely inside the data stream ends the
                        // scan. All lower ids are assumed intact and are not checked.
                        if (entry.End + length <= schema.DataStream.Length)
                        {
                            break;
                        }

                        TrackUnusedSpace(entry.Count, entry.Start);
                    }
                }
            }
        }

        private void TrackUnusedSpace(int tableId, long offset)
        {
            // Offsets are grouped per table id. The same offset added twice is stored twice,
            // because the list does not remove duplicates.
            if (schema.PageOffsets.ContainsKey(tableId))
            {
                schema.PageOffsets[tableId].Add(offset);
                return;
            }

            List<long> offsets = new List<long>();
            offsets.Add(offset);
            schema.PageOffsets.Add(tableId, offsets);
        }

        private void ApplyIncludePaths(object source, object target, Type type, List<string> includePaths)
        {
            if (source == null || target == null)
            {
                return;
            }

            // Nothing is copied unless at least one of the two objects is exactly of the given
            // type.
            if (source.GetType() != type && target.GetType() != type)
            {
                return;
            }

            List<string[]> paths = new List<string[]>();
            foreach (string includePath in includePaths)
            {
                string[] parts = includePath.Split(new char[] { '.' });
                // Only paths of the form "Type.Member" are used. Paths with any other number of
                // parts are ignored.
                if (parts.Length == 2)
                {
                    paths.Add(parts);
                }
            }

            PropertyNameMatcher propertyMatcher = new PropertyNameMatcher();
            Func<string[], bool> propertyPredicate = null;
            foreach (PropertyInfo property in GetCachedProperties(type))
            {
                propertyMatcher.Property = property;
                if (propertyPredicate == null)
                {
                    propertyPredicate = propertyMatcher.Matches;
                }

                string[] path = paths.Where(propertyPredicate).FirstOrDefault();
                // The first part must match the type's simple Name, not its full name.
                if (path != null && path[0] == type.Name)
                {
                    object value = property.GetValue(source, null);
                    // List properties are handled element by element rather than assigned as a
                    // whole.
                    if (typeof(IList).IsAssignableFrom(property.PropertyType))
                    {
                        ApplyListPaths(value as IList, property.GetValue(target, null) as IList, property.PropertyType, includePaths);
                    }
                    else if (tableIds.Keys.Contains(property.PropertyType))
                    {
                        object child = property.GetValue(target, null);
                        if (child == null)
                        {
                            // A missing child is created with its parameterless constructor before
                            // the include paths are applied to it.
                            child = Activator.CreateInstance(property.PropertyType);
                            property.SetValue(target, child, null);
                        }

                        ApplyIncludePaths(value, child, property.PropertyType, includePaths);
                    }
                    else
                    {
                        // Members that are neither lists nor table types are copied by reference
                        // from the source.
                        property.SetValue(target, value, null);
                    }
                }
            }

            FieldNameMatcher fieldMatcher = new FieldNameMatcher();
            Func<string[], bool> fieldPredicate = null;
            foreach (FieldInfo field in GetCachedFields(type))
            {
                fieldMatcher.Field = field;
                if (fieldPredicate == null)
                {
                    fieldPredicate = fieldMatcher.Matches;
                }

                string[] path = paths.Where(fieldPredicate).FirstOrDefault();
                if (path != null && path[0] == type.Name)
                {
                    object value = field.GetValue(source);
                    if (tableIds.Keys.Contains(field.FieldType))
                    {
                        object child = field.GetValue(target);
                        if (child == null)
                        {
                            child = Activator.CreateInstance(field.FieldType);
                            field.SetValue(target, child);
                        }

                        ApplyIncludePaths(value, child, field.FieldType, includePaths);
                    }
                    else
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        private void ApplyListPaths(IList source, IList target, Type listType, List<string> includePaths)
        {
            // The lists must be the same length, because elements are paired by index. A mismatch
            // copies nothing.
            if (source == null || target == null || source.Count != target.Count)
            {
                return;
            }

            // For a generic list the first type argument is used. For an array the element type is
            // used.
            Type elementType = listType.IsGenericType ? listType.GetGenericArguments()[0] : listType.GetElementType();
            // Lists whose elements are not table types are left unchanged.
            if (!tableIds.Keys.Contains(elementType))
            {
                return;
            }

            for (int i = 0; i < source.Count; i++)
            {
                ApplyIncludePaths(source[i], target[i], elementType, includePaths);
            }
        }

        #endregion

    }
}
