namespace KellermanSoftware.NinjaDatabasePro
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Serialization;
    using Indexing;

    /// <summary>
    /// This is the primary database engine. It handles all data persistence.
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Private Data Members

        private readonly FreeSpaceManager freeSpace;
        private bool isDisposed;
        private readonly string databaseDirectory;
        private IStorageStream storageStream;
        private readonly Dictionary<Type, long> identityCounters;
        private readonly App.IndexManagement.ValidationMessageBuilder journal;
        private IEncryption encryption;
        private readonly Compression compression;
        private readonly List<int> freeSlots;
        private readonly Dictionary<int, List<long>> lazyValueCache;
        private readonly List<PageHeader> blocks;
        private readonly Dictionary<int, Dictionary<long, long>> indexLookups;
        private readonly Dictionary<int, Dictionary<long, long>> indexCache;
        private BulkState bulkMode;
        private ShutdownFlag indexType;
        private readonly IndexManager indexManager;
        private bool isLoaded;
        private int indexPaddingValue;
        private string password;
        private string encryptionKey;
        private decimal databaseFileVersionValue;
        private string encryptionPasswordValue;
        private string encryptionSaltValue;
        private bool isReadOnly;
        private ColumnMetadata.DatabaseContext context;

        #endregion

        #region Internal accessors

        internal bool GetIsDatabaseOpen()
        {
            return context.IsOpen;
        }

        internal void SetIsDatabaseOpen(bool value)
        {
            context.IsOpen = value;
        }

        internal string GetPassword()
        {
            return password;
        }

        internal void SetPassword(string value)
        {
            password = value;
        }

        #endregion

        #region Paths

        /// <summary>
        /// Path of the database file 
        /// </summary>
        private string GetDataFilePath()
        {
            return Path.Combine(this.DatabaseDirectory, this.DatabaseName + NinjaDatabaseExtensions.Database);
        }

        private string GetIndexFilePath()
        {
            return Path.Combine(this.DatabaseDirectory, this.DatabaseName + NinjaDatabaseExtensions.Backup);
        }

        private string GetLogFilePath()
        {
            return Path.Combine(this.DatabaseDirectory, this.DatabaseName + NinjaDatabaseExtensions.Lock);
        }

        private string GetTempFilePath()
        {
            return Path.Combine(this.DatabaseDirectory, this.DatabaseName + NinjaDatabaseExtensions.Cache);
        }

        /// <summary>
        /// Size of the header in front of the records
        /// </summary>
        private int GetHeaderSize()
        {
            // The 14 fixed bytes are the 8-byte version, the state byte at offset 8, the flags
            // byte at offset 9 and the 4-byte type table length prefix. TypeTableSize leaves that
            // prefix out, while IndexTableSize and RecordListSize already count their own 4-byte
            // count. All three sizes must match what was last written or read, or record scans
            // start at the wrong offset.
            return 14 + context.TypeTableSize + context.IndexTableSize + context.RecordListSize;
        }

        #endregion

        #region Private instance methods

        /// <summary>
        /// Returns the page index, loading it from the stream the first time.
        /// </summary>
        /// <returns></returns>
        private IIndex2 GetOrLoadPageIndex(IStorageStream stream)
        {
            // The scan happens lazily, once per context, and the result is cached until PageIndex
            // is cleared.
            if (context.PageIndex == null)
                context.PageIndex = LoadPageIndex(stream);

            return context.PageIndex;
        }

        /// <summary>
        /// Fires the triggers registered for the type and action
        /// </summary>
        /// <param name="type"></param>
        /// <param name="record"></param>
        /// <param name="action"></param>
        private void FireTriggers(Type type, object record, TriggerAction action)
        {
            // Triggers match on the exact type, not on base types, and run in the order they were
            // registered. An exception from one trigger stops the rest.
            var triggersToFire = context.Triggers.Where(trigger => trigger.TriggerType == type && trigger.TriggerAction == action);

            foreach (var trigger in triggersToFire)
            {
                trigger.ExecuteTrigger(type, record);
            }
        }

        /// <summary>
        /// Checks license
        /// </summary>
        private void ValidateLicense()
        {
            // The check runs once per context. After it passes, later calls return at once.
            if (context.IsLicenseChecked)
                return;

            var check = new LicenseChecker();

            // A failed check throws with the checker's own message and leaves the flag unset, so
            // the next call checks again.
            if (!check.IsValidLicense(Strings.NinjaDatabaseProProductId, Strings.VersionNumber, 2, this.UserName, this.LicenseKey))
                throw new Exception(check.ErrorMessage);

            context.IsLicenseChecked = true;
        }

        /// <summary>
        /// The name of a specific table index in the database
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private string GetPageFileName(int index)
        {
            return string.Format(Strings.TableIndex, this.DatabaseName, index);
        }

        /// <summary>
        /// Used by methods to check if a database is open
        /// </summary>
        private void EnsureDatabaseOpen()
        {
            if (!this.IsDatabaseOpen)
                throw new NinjaDbProException(Strings.DatabaseNoOpen);
        }

        /// <summary>
        /// Make sure the value is valid
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        private void ValidateValue(Type type, object value)
        {
            // The report is cast with "as". Anything that is not a string counts as no errors.
            var msg = journal.GetValidationMessage(type, value) as string;

            // A null or empty report means the value passed validation.
            if (!string.IsNullOrEmpty(msg))
                throw new NinjaDbProException(msg);
        }

        /// <summary>
        /// Fills a stream with zeroes
        /// </summary>
        /// <param name="storageStream"></param>
        /// <param name="bytes"></param>
        private static void WritePadding(IStorageStream storageStream, int bytes)
        {
            // The buffer is newly allocated, so every byte written is zero.
            storageStream.Write(new byte[bytes], 0, bytes);
        }

        /// <summary>
        /// Writes a 32 bit integer to a stream
        /// </summary>
        /// <param name="storageStream"></param>
        /// <param name="number"></param>
        private static void WriteInt32(IStorageStream storageStream, int number)
        {            
            storageStream.Write(BitConverter.GetBytes(number), 0, 4);
        }
        
        /// <summary>
        /// Reads a 32 bit integer from a stream
        /// </summary>
        /// <param name="storageStream"></param>
        /// <returns></returns>
        private static int ReadInt32(IStorageStream storageStream)
        {
            const int COUNT = 4;

            // Throws before reading when fewer than 4 bytes remain, so a truncated file never
            // yields a partly filled value.
            if (storageStream.Position + COUNT > storageStream.Length)
                throw new EndOfStreamException();

            var b = new byte[COUNT];
            storageStream.Read(b, 0, b.Length);
            return BitConverter.ToInt32(b, 0);
        }

        /// <summary>
        /// Writes a 64 bit long integer to a stream
        /// </summary>
        /// <param name="storageStream"></param>
        /// <param name="number"></param>
        private static void WriteInt64(IStorageStream storageStream, long number)
        {            
            storageStream.Write(BitConverter.GetBytes(number), 0, 8);
        }
        
        /// <summary>
        /// Reads a 64 bit long integer from a stream
        /// </summary>
        /// <param name="storageStream"></param>
        /// <returns></returns>
        private static long ReadInt64(IStorageStream storageStream)
        {
            const int COUNT = 8;

            // Throws before reading when fewer than 8 bytes remain.
            if (storageStream.Position + COUNT > storageStream.Length)
                throw new EndOfStreamException();

            var b = new byte[COUNT];
            storageStream.Read(b, 0, b.Length);
            return BitConverter.ToInt64(b, 0);
        }

        /// <summary>
        /// Writes a byte array to the stream
        /// </summary>
        /// <param name="storageStream"></param>
        /// <param name="data"></param>
        private void WriteByteArray(IStorageStream storageStream, byte[] data)
        {
            // The length goes first as 4 bytes, so ReadByteArray knows how many bytes to read
            // back.
            WriteInt32(storageStream, data.Length);
            storageStream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Reads a byte array from the stream
        /// </summary>
        /// <param name="storageStream"></param>
        /// <returns></returns>
        private static byte[] ReadByteArray(IStorageStream storageStream)
        {
            var count = ReadInt32(storageStream);

            // The length prefix is checked against the bytes left in the stream, so a corrupt
            // count cannot allocate a huge or negative array.
            if (count < 0 || count > storageStream.Length - storageStream.Position)
                throw new EndOfStreamException();

            var data = new byte[count];
            storageStream.Read(data, 0, count);
            return data;
        }

        /// <summary>
        /// Returns the size of this array
        /// </summary>
        /// <param name="storageStream"></param>
        /// <returns></returns>
        private static int GetStreamBlockSize(IStorageStream storageStream)
        {
            // The result includes the 4-byte length prefix, so it is the number of bytes the array
            // takes in the stream. Calling this consumes the prefix.
            return 4 + ReadInt32(storageStream);
        }

        /// <summary>
        /// Obtains the size of this byte array
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static int GetByteArrayBlockSize(byte[] data)
        {
            // The 4 bytes account for the length prefix that WriteByteArray writes.
            return 4 + data.Length;
        }

        /// <summary>
        /// Writes the database version
        /// </summary>
        /// <param name="storageStream"></param>
        /// <param name="version"></param>
        private static void WriteVersion(IStorageStream storageStream, decimal version)
        {
            // The version always sits in the first 8 bytes of the file, whatever the current
            // position is.
            storageStream.Seek(0, SeekOrigin.Begin);
            var major = (int) version;
            // Only two decimal places survive. For example, 2.05 gives major 2 and minor 205 - 200
            // = 5, and 2.057 also gives minor 5.
            var minor = (int) (version * 100) - major * 100;
            WriteInt32(storageStream, major);
            WriteInt32(storageStream, minor);
        }

        /// <summary>
        /// Writes the file state byte
        /// </summary>
        /// <param name="storageStream"></param>
        /// <param name="state"></param>
        private void WriteFileState(IStorageStream storageStream, BulkState state)
        {
            // The state byte comes right after the version.
            storageStream.Seek(8, SeekOrigin.Begin);
            storageStream.WriteByte((byte)state);
        }

        /// <summary>
        /// Writes the file flags byte
        /// </summary>
        /// <param name="storageStream"></param>
        /// <param name="flags"></param>
        private void WriteFileFlags(IStorageStream storageStream, ShutdownFlag flags)
        {
            // The flags byte follows the state byte.
            storageStream.Seek(9, SeekOrigin.Begin);
            storageStream.WriteByte((byte)flags);
        }

        /// <summary>
        /// Reads the file state byte
        /// </summary>
        /// <returns></returns>
        private BulkState ReadFileState()
        {
            storageStream.Seek(8, SeekOrigin.Begin);
            // ReadByte returns -1 at the end of the stream, and that value is cast to 255 here
            // rather than reported.
            return (BulkState)(byte)this.storageStream.ReadByte();
        }

        /// <summary>
        /// Reads the file flags byte
        /// </summary>
        /// <returns></returns>
        private ShutdownFlag ReadFileFlags()
        {
            this.storageStream.Seek(9, SeekOrigin.Begin);
            return (ShutdownFlag)(byte)this.storageStream.ReadByte();
        }

        /// <summary>
        /// Reads the database version
        /// </summary>
        /// <param name="storageStream"></param>
        /// <returns></returns>
        private static decimal ReadVersion(IStorageStream storageStream)
        {
            storageStream.Seek(0, SeekOrigin.Begin);
            var major = ReadInt32(storageStream);
            var minor = ReadInt32(storageStream);
            // This is the inverse of WriteVersion: major 2 and minor 5 read back as 2.05.
            return major + ((decimal) minor/100);
        }

        /// <summary>
        /// Writes the type table to the database
        /// </summary>
        /// <param name="storageStream"></param>
        private void WriteTypeTable(IStorageStream storageStream)
        {
            context.TypeTableSize = 0;

            var allSchemaBytes = new List<byte[]>(context.TypeTable.Count);

            //Get size first
            foreach (KeyValuePair<Type, int> kvp in context.TypeTable)
            {
                var indexBytes = BitConverter.GetBytes(kvp.Value);
                var typeBytes = context.Serializer.Serialize<string>(kvp.Key.AssemblyQualifiedName);

                var allBytes = new byte[2][]
                {
                    indexBytes,
                    typeBytes,
                };

                var schemaBytes = ConcatenateBytes(allBytes);
                allSchemaBytes.Add(schemaBytes);
                // Each entry takes its 4-byte length prefix from WriteByteArray plus the 4 index
                // bytes and the serialized type name. For example, a 30-byte name adds 4 + 34 = 38
                // bytes.
                context.TypeTableSize += 4 + schemaBytes.Length;
            }

            //Write the size
            WriteInt32(storageStream, context.TypeTableSize);

            //Write the data
            foreach (var bytes in allSchemaBytes)
            {
                WriteByteArray(storageStream, bytes);
            }
        }

        /// <summary>
        /// Reads the type table from the database stream
        /// </summary>
        private void ReadTypeTable()
        {
            // The table is cleared first, so reading into it replaces the old entries instead of
            // adding to them.
            context.TypeTable.Clear();

            context.TypeTableSize = ReadInt32(storageStream);

            this.ValidateNonNegative("Deserialize", "SchemaCollection", context.TypeTableSize);

            // The loop reads entries until it has consumed exactly TypeTableSize bytes after the
            // prefix.
            long endPosition = storageStream.Position + context.TypeTableSize;

            while (storageStream.Position < endPosition)
            {
                var allBytes = ReadByteArray(storageStream);

                // Every entry must hold at least the 4-byte type index ahead of the name. A
                // shorter entry throws here instead of failing in Array.Copy.
                this.ValidateNonNegative("Deserialize", "SchemaCollection", allBytes.Length - 4);

                var nameBytes = new byte[allBytes.Length - 4];
                Array.Copy(allBytes, 4, nameBytes, 0, nameBytes.Length);

                var typeName = context.Serializer.Deserialize<string>(nameBytes);
                var type = Serializer.GetCustomType(typeName, Strings.DbEngineTypeMissing);
                // The first 4 bytes of the entry are the type index. A type name that appears
                // twice makes Dictionary.Add throw.
                context.TypeTable.Add(type, BitConverter.ToInt32(allBytes, 0));
            }
        }

        private void ValidateNonNegative(string method, string schemaItem, int length)
        {
            if (length < 0)
                throw new ArgumentOutOfRangeException($"Method: {method}, Length: {length}, Item:{schemaItem}");
        }

        /// <summary>
        /// Writes the index table to the stream
        /// </summary>
        /// <param name="dbStream"></param>
        private void WriteIndexTable(IStorageStream dbStream)
        {
            WriteInt32(dbStream, context.IndexTable.Count);

            // The size starts at 4 for the table count. Each table then adds 8 bytes, for its key
            // and its record count, plus 4 bytes per record.
            context.IndexTableSize = 4;

            foreach (KeyValuePair<int, List<int>> table in context.IndexTable)
            {
                WriteInt32(dbStream, table.Key);
                context.IndexTableSize += 4;

                WriteInt32(dbStream, table.Value.Count);
                context.IndexTableSize += 4;

                foreach (int record in table.Value)
                {
                    WriteInt32(dbStream, record);
                    context.IndexTableSize += 4;
                }
            }
        }

        /// <summary>
        /// Reads the index table from the database stream
        /// </summary>
        private void ReadIndexTable()
        {
            context.IndexTable.Clear();

            int tableCount = ReadInt32(storageStream);

            // The size must be counted the same way as in WriteIndexTable, because GetHeaderSize
            // depends on it.
            context.IndexTableSize = 4;

            for (int i = 0; i < tableCount; i++)
            {
                int table = ReadInt32(storageStream);

                context.IndexTableSize += 4;

                var records = new List<int>();
                int recordCount = ReadInt32(storageStream);

                context.IndexTableSize += 4;

                for (int j = 0; j < recordCount; j++)
                {
                    records.Add(ReadInt32(storageStream));
                    context.IndexTableSize += 4;
                }

                context.IndexTable.Add(table, records);
            }
        }

        /// <summary>
        /// Writes the block list to the stream
        /// </summary>
        /// <param name="dbStream"></param>
        private void WriteRecordList(IStorageStream dbStream)
        {
            WriteInt32(dbStream, context.BlockMap.Count());
            // The count takes 4 bytes. Each block then takes 17 bytes: a 1-byte kind, an 8-byte
            // start and an 8-byte length.
            context.RecordListSize = 4;

            foreach (CharData block in context.BlockMap.GetAll())
            {
                dbStream.WriteByte((byte) block.GetKind());
                context.RecordListSize += 1;

                WriteInt64(dbStream, block.GetStart());
                context.RecordListSize += 8;

                WriteInt64(dbStream, block.GetLength());
                context.RecordListSize += 8;
            }
        }

        /// <summary>
        /// Reads the block list from the database stream
        /// </summary>
        private void ReadRecordList()
        {
            // The block map is cleared first, so reading into it replaces the old blocks.
            context.BlockMap.Clear();

            int count = ReadInt32(storageStream);
            // This follows the same 4 + 17 bytes per block layout as WriteRecordList.
            context.RecordListSize = 4;

            for (int i = 0; i < count; i++)
            {
                var kind = (BlockKind)(byte)storageStream.ReadByte();
                context.RecordListSize += 1;

                long start = ReadInt64(storageStream);
                context.RecordListSize += 8;

                long length = ReadInt64(storageStream);
                context.RecordListSize += 8;

                context.BlockMap.Add(new CharData(kind, start, length));
            }
        }

        /// <summary>
        /// Adds the record and its length to the cache
        /// </summary>
        /// <param name="table"></param>
        /// <param name="record"></param>
        /// <param name="length"></param>
        private void AddIndexEntry(int table, long record, long length)
        {
            // Each table gets its dictionary the first time it is used. Adding the same record
            // start twice for a table throws.
            if (!indexCache.ContainsKey(table))
                indexCache.Add(table, new Dictionary<long, long>());

            indexCache[table].Add(record, length);
        }

        /// <summary>
        /// Returns the cached length of the record if found.
        /// </summary>
        /// <param name="table"></param>
        /// <param name="record"></param>
        private long? FindIndexEntry(int table, long record)
        {
            // Returns null when the table or the record is not cached. A zero length is still a
            // real cached value.
            if (indexCache.ContainsKey(table) && indexCache[table].ContainsKey(record))
                return indexCache[table][record];

            return null;
        }

        /// <summary>
        /// Returns true if a record is found in this position
        /// </summary>
        /// <param name="recordStart"></param>
        private bool ContainsOffset(long recordStart)
        {
            // Checks every table, because a file position belongs to at most one record.
            return indexCache.Values.Any(recordDictionary => recordDictionary.ContainsKey(recordStart));
        }

        /// <summary>
        /// Removes a record length from the cache
        /// </summary>
        /// <param name="table"></param>
        /// <param name="recordStart"></param>
        private void RemoveIndexEntry(int table, long recordStart)
        {
            if (indexCache.ContainsKey(table) && indexCache[table].ContainsKey(recordStart))
                indexCache[table].Remove(recordStart);
        }

        /// <summary>
        /// Joins the block with its free neighbours
        /// </summary>
        /// <param name="block"></param>
        private void CoalesceFreeSpace(CharData block)
        {
            // Free neighbours are found by position. One that ends where this block starts, or one
            // that starts where it ends, is merged into a single Empty block.
            var previousBlock = context.BlockMap.FindEndingAt(BlockKind.Empty, block.GetStart());
            var nextBlock = context.BlockMap.FindStartingAt(BlockKind.Empty, block.GetStart() + block.GetLength());

            if (previousBlock != null && nextBlock != null)
            {
                context.BlockMap.Remove(previousBlock);
                context.BlockMap.Remove(nextBlock);

                // For example, Empty blocks of 10 and 30 bytes around a 20-byte block become one
                // 60-byte block at the start of the first.
                var joined = new CharData(BlockKind.Empty, previousBlock.GetStart(), previousBlock.GetLength() + block.GetLength() + nextBlock.GetLength());
                context.BlockMap.Add(joined);
            }
            else if (previousBlock != null)
            {
                context.BlockMap.Remove(previousBlock);
                var joined = new CharData(BlockKind.Empty, previousBlock.GetStart(), previousBlock.GetLength() + block.GetLength());
                context.BlockMap.Add(joined);
            }
            else if (nextBlock != null)
            {
                context.BlockMap.Remove(nextBlock);
                var joined = new CharData(BlockKind.Empty, block.GetStart(), block.GetLength() + nextBlock.GetLength());
                context.BlockMap.Add(joined);
            }
            else
            {
                var joined = new CharData(BlockKind.Empty, block.GetStart(), block.GetLength());
                context.BlockMap.Add(joined);
            }

            // The original block is removed last. By then the merged block covering it has already
            // been added.
            context.BlockMap.Remove(block);
        }

        /// <summary>
        /// Returns the free blocks with the file position and sizes
        /// </summary>
        /// <returns></returns>
        private List<CharData> GetFreeBlocks()
        {
            return context.BlockMap.GetByKind(BlockKind.Free);
        }

        /// <summary>
        /// Appends a record mark for this position and length
        /// </summary>
        /// <param name="dbStream"></param>
        /// <param name="table"></param>
        /// <param name="recordStart"></param>
        /// <param name="length"></param>
        private void WriteSimpleRecord(IStorageStream dbStream, int table, long recordStart, long length)
        {
            // Marks are only ever appended. Writing at any other position would overwrite existing
            // data.
            if (dbStream.Position != dbStream.Length) //Move to the end
                dbStream.Seek(0, SeekOrigin.End);

            //Write the begin record mark
            dbStream.WriteByte(0);
            WriteInt32(dbStream, table);
            WriteInt64(dbStream, recordStart);

            // The offset of the length field is stored in the page index, presumably so the length
            // can be rewritten in place later.
            long lengthPosition = dbStream.Position;
            WriteInt64(dbStream, length);

            // This loads the index from the file on first use. It runs after the mark has been
            // written, so the new mark may be read by the scan and then added a second time here.
            var pageIndex = this.GetOrLoadPageIndex(storageStream);
            pageIndex.AddRecord(table, recordStart, lengthPosition, length);
        }

        /// <summary>
        /// Appends an update mark to the database
        /// </summary>
        /// <param name="dbStream"></param>
        /// <param name="table"></param>
        /// <param name="recordIndex"></param>
        /// <param name="fromIndex"></param>
        /// <param name="toIndex"></param>
        /// <param name="firstData"></param>
        /// <param name="secondData"></param>
        private void WriteRangeRecord(IStorageStream dbStream, int table, int recordIndex, long fromIndex, long toIndex, long firstData, long secondData)
        {
            if (dbStream.Position != dbStream.Length) //Move to the end
                dbStream.Seek(0, SeekOrigin.End);

            // Tag byte 1 tells ScanRecords that this is an update mark.
            dbStream.WriteByte(1);
            WriteInt32(dbStream, table);
            WriteInt32(dbStream, recordIndex);
            WriteInt64(dbStream, fromIndex);
            WriteInt64(dbStream, toIndex);

            // The position of the two trailing data fields is kept for the page index, in the same
            // way as the length position in record marks.
            long nextRecord = dbStream.Position;
            WriteInt64(dbStream, firstData);
            WriteInt64(dbStream, secondData);

            var pageIndex = this.GetOrLoadPageIndex(storageStream);
            pageIndex.AddUpdate(new PageHeader(table, recordIndex, fromIndex, toIndex, firstData, secondData), nextRecord);
        }

        /// <summary>
        /// Reads a dbStream until the end of the file. The appropriate function is executed
        /// </summary>
        /// <param name="dbStream"></param>
        /// <param name="doStuffWithBeginRecord"></param>
        /// <param name="doStuffWithBeginUpdate"></param>
        private static void ScanRecords(IStorageStream dbStream, Func<IStorageStream, bool> doStuffWithBeginRecord, Func<IStorageStream, bool> doStuffWithBeginUpdate)
        {
            var length = dbStream.Length;
            var readAll = true;

            // The scan stops early once a callback returns false. A tag byte other than 0 or 1
            // matches no case, so the loop just moves on to the next byte.
            while (dbStream.Position < length && readAll != false)
            {
                long stored;

                switch ((byte) dbStream.ReadByte())
                {
                    case 0:
                        stored = dbStream.Position;

                        if (doStuffWithBeginRecord != null)
                            readAll = doStuffWithBeginRecord(dbStream);

                        // Skips past the 20 bytes of a record mark, which are a 4-byte table, an
                        // 8-byte start and an 8-byte length. The seek is made from the saved
                        // position, so the callback may leave the stream anywhere.
                        dbStream.Seek(stored + 20, SeekOrigin.Begin);
                        break;

                    case 1:
                        stored = dbStream.Position;

                        if (doStuffWithBeginUpdate != null)
                            readAll = doStuffWithBeginUpdate(dbStream);

                        // Skips past the 40 bytes of an update mark, which are two 4-byte ints and
                        // four 8-byte longs, whatever the callback has read.
                        dbStream.Seek(stored + 40, SeekOrigin.Begin);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the record marks of a database stream into a page index
        /// </summary>
        /// <param name="dbStream"></param>
        /// <returns></returns>
        private IIndex2 LoadPageIndex(IStorageStream dbStream)
        {
            var pageIndex = new IIndex2();

            Func<IStorageStream, bool> functionForBeginRecord = stream =>
            {
                var tableIndex = ReadInt32(stream);
                var recordStart = ReadInt64(stream);

                long lengthPosition = stream.Position;
                var length = ReadInt64(stream);

                pageIndex.AddRecord(tableIndex, recordStart, lengthPosition, length);
                return true;
            };

            Func<IStorageStream, bool> functionForBeginUpdate = stream =>
            {
                var tableIndex = ReadInt32(stream);
                var recordIndex = ReadInt32(stream);
                long fromIndex = ReadInt64(stream);
                long toIndex = ReadInt64(stream);

                long nextRecord = stream.Position;
                long firstData = ReadInt64(stream);
                long secondData = ReadInt64(stream);

                pageIndex.AddUpdate(new PageHeader(tableIndex, recordIndex, fromIndex, toIndex, firstData, secondData), nextRecord);
                return true;
            };

            // Record and update marks begin right after the header, so the table sizes must have
            // been read first.
            dbStream.Seek(this.GetHeaderSize(), SeekOrigin.Begin);

            ScanRecords(dbStream, functionForBeginRecord, functionForBeginUpdate);

            return pageIndex;
        }

        /// <summary>
        /// Get the number of record marks in this table
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        private int CountMatchingRecords(int table)
        {
            var pageIndex = this.GetOrLoadPageIndex(storageStream);

            return pageIndex.GetRecords(table).Count;
        }

        /// <summary>
        /// Gets the block at the position for the specified table
        /// </summary>
        /// <param name="table"></param>
        /// <param name="recordIndex"></param>
        /// <param name="offset"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private PageHeader FindBlockAtIndex(int table, int recordIndex, long offset, long position)
        {
            // When the block is already in the loaded list, the method returns null and does not
            // look anything up.
            if (blocks.Any(block => block.GetSlot() == table && block.GetRowCount() == recordIndex && block.GetOffset() == offset))
                return null;

            int currentCounter = 0;

            var entries = this.GetOrLoadPageIndex(storageStream)
                .GetRecords()
                .Where(entry => entry.GetParent().GetSlot() == table);

            foreach (var entry in entries)
            {
                // The position is the zero-based order among this table's entries in the page
                // index, not a file offset.
                if (currentCounter++ == position)
                    return entry.GetParent();
            }

            return null;
        }

        /// <summary>
        /// Returns the blocks of an entry in the table
        /// </summary>
        /// <param name="table"></param>
        /// <param name="recordIndex"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private List<PageHeader> FindBlocks(int table, int recordIndex, long offset)
        {
            var foundBlocks = new List<PageHeader>();

            // When the block is already loaded, an empty list is returned.
            if (blocks.Any(block => block.GetSlot() == table && block.GetRowCount() == recordIndex && block.GetOffset() == offset))
                return foundBlocks;

            var entries = this.GetOrLoadPageIndex(storageStream)
                .GetRecords()
                .Where(entry => entry.GetParent().GetSlot() == table && entry.GetParent().GetOffset() == offset);

            foreach (var entry in entries)
            {
                foundBlocks.Add(entry.GetParent());
            }

            return foundBlocks;
        }

        /// <summary>
        /// Removes a block, or reports whether the page index holds it
        /// </summary>
        /// <param name="table"></param>
        /// <param name="recordIndex"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private bool RemoveBlock(int table, int recordIndex, long offset, long length)
        {
            var block = blocks.FirstOrDefault(b => b.GetSlot() == table && b.GetRowCount() == recordIndex && b.GetOffset() == offset);

            // A block found in the loaded list is removed. Otherwise nothing changes, and the
            // result only tells whether the page index has a matching entry.
            if (block != null)
            {
                blocks.Remove(block);
                return true;
            }

            var entries = this.GetOrLoadPageIndex(storageStream)
                .GetRecords()
                .Where(entry => entry.GetParent().GetSlot() == table && entry.GetParent().GetOffset() == offset && entry.GetParent().GetSize() == length);

            return entries.Any();
        }

        /// <summary>
        /// Adds the blocks of the table from the page index
        /// </summary>
        /// <param name="table"></param>
        /// <param name="recordIndex"></param>
        /// <param name="offset"></param>
        private void AddBlocks(int table, int recordIndex, long offset)
        {
            var entries = this.GetOrLoadPageIndex(storageStream)
                .GetRecords()
                .Where(entry => entry.GetParent().GetSlot() == table && entry.GetParent().GetOffset() >= offset);

            foreach (var entry in entries)
            {
                var parent = entry.GetParent();

                // Blocks are matched on table and offset only, so the same entry is never added
                // twice.
                if (!blocks.Where(block => block.GetSlot() == parent.GetSlot() && block.GetOffset() == parent.GetOffset()).Any())
                    blocks.Add(entry.GetParent());
            }
        }

        #endregion
    }
}
