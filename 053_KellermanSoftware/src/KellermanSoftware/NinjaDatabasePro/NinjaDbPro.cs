using System;
using System.Collections.Generic;
using System.Linq;
using App.IndexManagement;
using KellermanSoftware.Serialization;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// This is the primary class used within Ninja Database Pro
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Fields
        /// <summary>
        /// Data structure used to store all properties of the database
        /// </summary>
        private readonly DatabaseCore _fileHeader;

        /// <summary>
        /// Size in bytes of the type table block
        /// </summary>
        private int typeTableSize;

        /// <summary>
        /// Size in bytes of the free block list
        /// </summary>
        private int indexOffset;

        private StorageLayout currentRecord;

        private readonly string baseFileName;

        /// <summary>
        /// Access to the data file
        /// </summary>
        private IStorageStream dataStream;

        /// <summary>
        /// Access to the index file
        /// </summary>
        private IStorageStream indexStream;

        private readonly Dictionary<Type, long> nextIds;

        private readonly ValidationMessageBuilder validator;

        private readonly Dictionary<Type, int> tableIds;

        private readonly List<int> freeIds;

        private int deletedCount;

        private readonly RecordIndex freeBlocks;

        private readonly Dictionary<int, Dictionary<long, long>> pendingMoves;

        private readonly Dictionary<int, Dictionary<long, long>> uniqueIndexes;

        private readonly Dictionary<long, int> blockSizes;

        private FileHeader fileState;

        private readonly SchemaCache cachedTables;

        private int transactionDepth;

        private bool isOpened;

        private string errorText;

        private int bufferSize;

        private string lastError;

        private decimal formatVersion;

        private decimal minimumVersion;

        private DatabaseCore.Services fileContext;
        #endregion

        #region Properties
        internal bool IsOpened
        {
            get { return isOpened; }
            set { isOpened = value; }
        }

        internal string ErrorMessage
        {
            get { return errorText; }
            set { errorText = value; }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Returns the full name of the database data file
        /// </summary>
        /// <returns></returns>
        private string GetFullDataName()
        {
            return System.IO.Path.Combine(DatabaseDirectory, DatabaseName + Common.DataFileExtension);
        }

        /// <summary>
        /// Gets the full name of the database undo file
        /// </summary>
        /// <returns></returns>
        private string GetFullUndoName()
        {
            return System.IO.Path.Combine(DatabaseDirectory, DatabaseName + Common.UndoFileExtension);
        }

        /// <summary>
        /// Gets the full name of the database log file
        /// </summary>
        /// <returns></returns>
        private string GetFullLogName()
        {
            return System.IO.Path.Combine(DatabaseDirectory, DatabaseName + Common.LogFileExtension);
        }

        /// <summary>
        /// Gets the full name of the database lock file
        /// </summary>
        /// <returns></returns>
        private string GetFullLockName()
        {
            return System.IO.Path.Combine(DatabaseDirectory, DatabaseName + Common.LockFileExtension);
        }

        /// <summary>
        /// Gets the combined size of the header, the type table, the index list and the free block list
        /// </summary>
        /// <returns></returns>
        private int GetMaxBlockMapSize()
        {
            // The leading 14 bytes are the fixed header: 8 for the two ints of the edit count, 1
            // for the database type at offset 8, 1 for the undo type at offset 9, and 4 for the
            // type table size prefix. The three sizes must match what was last read or written, or
            // record scanning starts at the wrong offset. For example, a type table of 40 bytes,
            // an index list of 12 and a free list of 4 give 70.
            return 14 + typeTableSize + fileContext.IndexListSize + indexOffset;
        }

        /// <summary>
        /// Returns the database file object after ensuring it is open
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private TimedCache GetDatabaseFile(IStorageStream stream)
        {
            // The cache is built once, on first use, from whichever stream is passed then. Later
            // calls return it unchanged and ignore their argument until BlockCache is cleared.
            if (fileContext.BlockCache == null)
            {
                fileContext.BlockCache = OpenDatabase(stream);
            }
            return fileContext.BlockCache;
        }
        /// <summary>
        /// Calls all of the triggers
        /// </summary>
        /// <param name="t"></param>
        /// <param name="obj"></param>
        /// <param name="triggerAction"></param>
        private void TriggerCall(Type t, object obj, TriggerAction triggerAction)
        {
            // A trigger with a null Type fires for every type, and one with TriggerAction.Unknown
            // fires for every action. Otherwise both must match.
            foreach (
                ITrigger trigger in
                    fileContext.Triggers.Where(
                        trigger =>
                            (trigger.Type == null || trigger.Type == t) &&
                            (trigger.TriggerAction == TriggerAction.Unknown || trigger.TriggerAction == triggerAction)))
            {
                trigger.ExecuteTrigger(t, obj);
            }
        }

        /// <summary>
        /// Ensures the user has registered
        /// </summary>
        private void RegistrationCheck()
        {
            // Once a check succeeds the result is kept in the context, so the licence is checked
            // at most once per context.
            if (fileContext.IsRegistered)
            {
                return;
            }

            LicenseChecker licenseCheck = new LicenseChecker();
            // A failed check throws with the checker's failure text and leaves IsRegistered false,
            // so the next call checks again.
            if (licenseCheck.CheckCurrentUser(EmbeddedResource.DatabaseLiteLicenseKey, DatabaseType.NinjaDatabasePro, UserName, LicenseKey) == false)
            {
                throw new Exception(licenseCheck.Failure);
            }

            fileContext.IsRegistered = true;
        }

        /// <summary>
        /// Returns the name of the undo file
        /// </summary>
        /// <param name="undoNumber"></param>
        /// <returns></returns>
        private string GetUndoFileName(int undoNumber)
        {
            return string.Format(Common.UndoExtensionFormat, DatabaseName, undoNumber);
        }

        private void CheckDatabaseOpen()
        {
            if (!IsDatabaseOpen)
            {
                throw new NinjaDbProException(EmbeddedResource.DatabaseNotOpen);
            }
        }

        private void CheckValue(Type dataType, object id)
        {
            // The message is only acted on when the validator returns it as a string. Null, empty
            // or any other sequence lets the value pass.
            IEnumerable<char> check = validator.GetValidationMessage(dataType, id);
            if (!string.IsNullOrEmpty(check as string))
            {
                throw new NinjaDbProException(check as string);
            }
        }
        /// <summary>
        /// Writes t zero bytes to the stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="t"></param>
        private static void WriteZeros(IStorageStream stream, int t)
        {
            // A count of zero writes nothing. A negative count throws when the array is allocated.
            stream.Write(new byte[t], 0, t);
        }

        /// <summary>
        /// Writes an int to the stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="number"></param>
        private static void Write(IStorageStream stream, int number)
        {
            // BitConverter uses the platform's byte order, so files are read back correctly only
            // on a platform with the same endianness.
            stream.Write(BitConverter.GetBytes(number), 0, 4);
        }

        /// <summary>
        /// Reads an int from the stream
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private static int ReadInt(IStorageStream stream)
        {
            const int dataSize = 4;
            // Fewer than 4 bytes left means a truncated file. It throws rather than returning a
            // partly filled value.
            if (stream.Position + dataSize > stream.Length)
            {
                throw new System.IO.EndOfStreamException();
            }

            byte[] b = new byte[dataSize];
            stream.Read(b, 0, b.Length);
            return BitConverter.ToInt32(b, 0);

        }

        /// <summary>
        /// Writes a long to the stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="number"></param>
        private static void Write(IStorageStream stream, long number)
        {
            stream.Write(BitConverter.GetBytes(number), 0, 8);
        }

        /// <summary>
        /// Reads a long from the stream
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private static long ReadLong(IStorageStream stream)
        {
            const int dataSize = 8;
            if (stream.Position + dataSize > stream.Length)
            {
                throw new System.IO.EndOfStreamException();
            }

            var i = new byte[dataSize];
            stream.Read(i, 0, i.Length);
            return BitConverter.ToInt64(i, 0);
            
        }

        /// <summary>
        /// Writes a byte array to the stream.  First the length of the data is written then the data.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="value"></param>
        private void WriteByteArray(IStorageStream stream, byte[] value)
        {
            // The 4-byte length prefix comes first. ReadByteArray and GetLengthOfByteArray depend
            // on that order.
            Write(stream, value.Length);
            stream.Write(value, 0, value.Length);
        }

        /// <summary>
        /// Reads a byte array from the stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private static byte[] ReadByteArray(IStorageStream stream)
        {
            // A negative prefix makes the array allocation throw. A prefix larger than what is
            // left is not checked here before reading.
            int dataSize = ReadInt(stream);
            var data = new byte[dataSize];
            stream.Read(data, 0, dataSize);
            return data;
        }

        /// <summary>
        /// Reads the length of the next byte array in the stream and returns it including the length prefix
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private static int GetLengthOfByteArray(IStorageStream stream)
        {
            int countSize = 4;
            // This advances the stream past the 4-byte prefix but not past the data. The caller
            // must seek over the returned total itself.
            int count = ReadInt(stream);
            return count + countSize;
        }

        /// <summary>
        /// Returns the total length of the INT  + byte array length for this array.  Does not seek the stream
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static int GetTotalLengthOfByteArray(byte[] data)
        {
            int countSize = 4;
            return countSize + data.Length;
        }

        /// <summary>
        /// Writes the value at the start of the stream as its whole part and its hundredths
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="count"></param>
        private static void WriteEditCount(IStorageStream stream, decimal count)
        {
            // The value always goes at offset 0, ahead of the type bytes at 8 and 9.
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            int whole = (int)count;
            // Only two decimal places survive. For example, 1.257 becomes whole 1 and frac 25 and
            // reads back as 1.25. A negative value such as -1.25 gives -1 and -25, which reads
            // back as -1.25.
            int frac = (int)(count * 100) - (whole * 100);
            Write(stream, whole);
            Write(stream, frac);
        }

        /// <summary>
        /// Writes the type of the database to the stream
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="type"></param>
        private void WriteDatabaseType(IStorageStream stream, FileHeader type)
        {
            // Offset 8 is the byte just after the two edit count ints.
            stream.Seek(8, System.IO.SeekOrigin.Begin);
            stream.WriteByte((byte)type);
        }

        /// <summary>
        /// Writes the type of undo operation to the stream
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="type"></param>
        private void WriteUndoType(IStorageStream stream, FileFlags type)
        {
            stream.Seek(9, System.IO.SeekOrigin.Begin);
            stream.WriteByte((byte)type);
        }

        private FileHeader ReadDatabaseType()
        {
            // This always reads from the index stream, whatever stream the value was written to.
            indexStream.Seek(8, System.IO.SeekOrigin.Begin);
            return (FileHeader)(byte)indexStream.ReadByte();

        }

        private FileFlags ReadUndoType()
        {
            indexStream.Seek(9, System.IO.SeekOrigin.Begin);
            return (FileFlags)(byte)indexStream.ReadByte();
        }

        /// <summary>
        /// Reads the value written by WriteEditCount from the start of the stream
        /// </summary>
        /// <param name="stream"></param>
        private static decimal ReadEditCount(IStorageStream stream)
        {
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            int whole = ReadInt(stream);
            int frac = ReadInt(stream);
            // This is the inverse of WriteEditCount. For example, 3 and 5 give 3.05.
            return whole + frac / (decimal)100;
        }

        /// <summary>
        /// Writes the bit map block to the stream
        /// </summary>
        /// <param name="stream"></param>
        private void WriteBitMap(IStorageStream stream)
        {
            // The size is rebuilt from scratch on every write. It counts each entry's own 4-byte
            // prefix but not the leading size int, which belongs to the fixed 14 header bytes.
            typeTableSize = 0;
            IList<byte[]> items = new List<byte[]>(tableIds.Count);

            foreach (KeyValuePair<Type, int> typeAndIndex in tableIds)
            {
                // Each entry is a 4-byte table id followed by the serialized assembly-qualified
                // type name. ReadBitMap splits it at byte 4.
                byte[] bit = BitConverter.GetBytes(typeAndIndex.Value);
                byte[] ser = fileContext.Serializer.Serialize<string>(typeAndIndex.Key.AssemblyQualifiedName);
                byte[] all = ConcatenateBytes(new[] { bit, ser });
                items.Add(all);

                // For example, a name serialized to 30 bytes gives an entry of 34 bytes, which
                // adds 38 with its prefix.
                typeTableSize += 4 + all.Length;

            }

            Write(stream, typeTableSize);
            foreach (byte[] item in items)
            {
                WriteByteArray(stream, item);
            }
        }

        /// <summary>
        /// Reads the bit map block from the index stream
        /// </summary>
        private void ReadBitMap()
        {
            
            tableIds.Clear();
            typeTableSize = ReadInt(indexStream);
            // Only a negative size is rejected. A size of zero gives an empty table.
            CheckValueAboveZero(EmbeddedResource.ReadBitMapBlock, EmbeddedResource.UndoString, typeTableSize);
            long end = indexStream.Position + typeTableSize;

            // Entries are read until the declared size is used up. A size that does not land on an
            // entry boundary reads past the block.
            while (indexStream.Position < end)
            {
                byte[] dataAll = ReadByteArray(indexStream);
                byte[] index = new byte[dataAll.Length - 4];

                Array.Copy(dataAll, 4, index, 0, index.Length);

                string typeName = fileContext.Serializer.Deserialize<string>(index);

                Type type = Serializer.GetCustomType(typeName, Common.Default);

                // A type appearing twice throws from Dictionary.Add.
                tableIds.Add(type, BitConverter.ToInt32(dataAll, 0));

            }
        }

        /// <summary>
        /// Validates that the length is not negative
        /// </summary>
        /// <param name="value"></param>
        /// <param name="parameterName"></param>
        /// <param name="length"></param>
        private void CheckValueAboveZero(string value, string parameterName, int length)
        {
            if (length < 0)
            {
                string message = string.Format(EmbeddedResource.ValueMustBeGreaterThan0, parameterName, length, value);
                throw new ArgumentOutOfRangeException(message);
            }

        }

        /// <summary>
        /// Writes the lock heap block to the stream
        /// </summary>
        /// <param name="stream"></param>
        private void WriteLockHeapBlock(IStorageStream stream)
        {
            Write(stream, freeBlocks.GetCount());
            // The size is 4 for the count plus 17 per entry (1 kind byte and two longs). For
            // example, 3 blocks give 55 bytes.
            indexOffset = 4;

            foreach (RecordLocator block in freeBlocks.GetEntries())
            {
                stream.WriteByte((byte)block.GetSource());
                indexOffset++;
                Write(stream, block.GetPrimaryKey());
                indexOffset += 8;
                Write(stream, block.GetIndexValue());
                indexOffset += 8;
            }
        }

        /// <summary>
        /// Reads the lock heap block from the index stream
        /// </summary>
        private void ReadLockHeapBlock()
        {
            freeBlocks.Clear();

            int count = ReadInt(indexStream);
            // This must stay in step with WriteLockHeapBlock, because GetMaxBlockMapSize relies on
            // it to find where the record area starts.
            indexOffset = 4;

            for (int i = 0; i < count; i++)
            {
                BlockKind lockType = (BlockKind)(byte)indexStream.ReadByte();
                indexOffset++;
                long position = ReadLong(indexStream);
                indexOffset += 8;
                long length = ReadLong(indexStream);
                indexOffset += 8;
                
                freeBlocks.Add2(new RecordLocator(lockType, position, length));
            }
        }

        /// <summary>
        /// Helper function to add values to the dictionary structure
        /// </summary>
        /// <param name="indexId"></param>
        /// <param name="uniqueObjectId"></param>
        /// <param name="position"></param>
        private void IndexValuesAdd(int indexId, long uniqueObjectId, long position)
        {

            if (!uniqueIndexes.ContainsKey(indexId))
            {
                uniqueIndexes.Add(indexId, new Dictionary<long, long>());
            }

            // Adding an id that is already present in the same index throws ArgumentException.
            uniqueIndexes[indexId].Add(uniqueObjectId, position);
        }

        /// <summary>
        /// Returns the position of the unique object id in the specified index
        /// </summary>
        /// <param name="indexId"></param>
        /// <param name="uniqueObjectId"></param>
        /// <returns></returns>

        private long? IndexValuesGet(int indexId, long uniqueObjectId)
        {
            if (uniqueIndexes.ContainsKey(indexId) && uniqueIndexes[indexId].ContainsKey(uniqueObjectId))
            {
                return uniqueIndexes[indexId][uniqueObjectId];
            }

            return null;
        }
        /// <summary>
        /// Returns true if the specified object id is part of any index
        /// </summary>
        /// <param name="objectId"></param>
        /// <returns></returns>
        private bool IndexValuesContains(long objectId)
        {
            return uniqueIndexes.Values.Any(index => index.ContainsKey(objectId));
        }


        /// <summary>
        /// Helper function to remove values from the dictionary structure
        /// </summary>
        /// <param name="indexId"></param>
        /// <param name="uniqueObjectId"></param>

        private void IndexValuesRemove(int indexId, long uniqueObjectId)
        {
            if (uniqueIndexes.ContainsKey(indexId) && uniqueIndexes[indexId].ContainsKey(uniqueObjectId))
            {
                uniqueIndexes[indexId].Remove(uniqueObjectId);
            }
        }

        /// <summary>
        /// Releases a block to the free list, merging it with the adjacent free blocks
        /// </summary>
        /// <param name="lockHeapBlock"></param>
        private void LockHeapBlockAdd(RecordLocator lockHeapBlock)
        {

            // The block to the right is the free block starting exactly where this one ends. All
            // cases below replace the touching free blocks with one merged free block.
            RecordLocator left = freeBlocks.FindComposite(BlockKind.Free, lockHeapBlock.GetPrimaryKey());
            RecordLocator right = freeBlocks.FindByKey(BlockKind.Free, lockHeapBlock.GetPrimaryKey() + lockHeapBlock.GetIndexValue());

            if (left != null && right != null)
            {
                freeBlocks.Remove3(left);
                freeBlocks.Remove3(right);

                // For example, a left block at 100 of length 20, this block of 30 and a right
                // block of 10 become one free block at 100 of length 60.
                RecordLocator newBlock = new RecordLocator(BlockKind.Free, left.GetPrimaryKey(), left.GetIndexValue() + lockHeapBlock.GetIndexValue() + right.GetIndexValue());
                freeBlocks.Add2(newBlock);
            }
            else if (left != null)
            {
                freeBlocks.Remove3(left);
                RecordLocator newBlock = new RecordLocator(BlockKind.Free, left.GetPrimaryKey(), left.GetIndexValue() + lockHeapBlock.GetIndexValue());
                freeBlocks.Add2(newBlock);
            }
            else if (right != null)
            {
                freeBlocks.Remove3(right);
                RecordLocator newBlock = new RecordLocator(BlockKind.Free, lockHeapBlock.GetPrimaryKey(), lockHeapBlock.GetIndexValue() + right.GetIndexValue());
                freeBlocks.Add2(newBlock);
            }
            else
            {
                
                RecordLocator newBlock = new RecordLocator(BlockKind.Free, lockHeapBlock.GetPrimaryKey(), lockHeapBlock.GetIndexValue());
                freeBlocks.Add2(newBlock);
            }

            // The released block's own entry is dropped last, after the merged free block has been
            // added.
            freeBlocks.Remove3(lockHeapBlock);
        }

        /// <summary>
        /// Returns the blocks that have been moved
        /// </summary>
        /// <returns></returns>
        private List<RecordLocator> GetMovedBlocks()
        {
            return freeBlocks.GetByIndexValue(BlockKind.Moved);
        }

        
        /// <summary>
        /// Writes each index created to the stream
        /// </summary>
        /// <param name="stream"></param>
        private void WriteIndexList(IStorageStream stream)
        {
            Write(stream, fileContext.Indexes.Count);

            // The size is 4 for the count plus, for each index, 8 bytes of key and count and 4 per
            // value. For example, two indexes holding 3 and 1 values give 4 + 20 + 12 = 36.
            fileContext.IndexListSize = 4;
            foreach (KeyValuePair<int, List<int>> item in fileContext.Indexes) // list
            {
                Write(stream, item.Key);
                fileContext.IndexListSize += 4;

                Write(stream, item.Value.Count);
                fileContext.IndexListSize += 4;

                foreach (int index in item.Value) // list
                {
                    Write(stream, index);
                    fileContext.IndexListSize += 4;
                }
            }
        }

        /// <summary>
        /// Reads all indexes from the index stream
        /// </summary>
        private void ReadIndexList()
        {
            fileContext.Indexes.Clear();

            int itemCount = ReadInt(indexStream);
            fileContext.IndexListSize = 4;

            for (int i = 0; i < itemCount; i++)
            {
                int hasCode = ReadInt(indexStream);
                fileContext.IndexListSize += 4;

                List<int> values = new List<int>();

                int count = ReadInt(indexStream);

                fileContext.IndexListSize += 4;

                for (int j = 0; j < count; j++)
                {
                    values.Add(ReadInt(indexStream));
                    fileContext.IndexListSize += 4;
                }

                // A repeated key overwrites the earlier list instead of throwing.
                fileContext.Indexes[hasCode] = values;
            }
        }
        /// <summary>
        /// Writes the heap block to the database
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="hasCode"></param>
        /// <param name="destinationPosition"></param>
        /// <param name="sourcePosition"></param>
        private void WriteHeapBlockCopy(IStorageStream stream, int hasCode, long destinationPosition, long sourcePosition)
        {
            
            // Entries are only ever appended, so the stream is moved to the end first.
            if (stream.Position != stream.Length)
            {
                stream.Seek(0, System.IO.SeekOrigin.End);
            }

            // A copy entry is the tag byte 0, a 4-byte code, then two longs: 21 bytes.
            // ForEachModify skips 20 bytes after the tag, so the layout must not change without
            // changing it there too.
            stream.WriteByte(0); //copy
            Write(stream, hasCode);
            Write(stream, destinationPosition);

            // The offset of the source position is saved so the cache can find and rewrite that
            // field later.
            long position = stream.Position;
            Write(stream, sourcePosition);

            TimedCache indexFile = GetDatabaseFile(indexStream);
            indexFile.Store(hasCode, destinationPosition, position, sourcePosition);

        }

        /// <summary>
        /// Appends a modify entry and registers it in the block cache.
        /// </summary>
        private void WriteHeapBlockModify(IStorageStream stream,
            int hasCode,
            int length,
            long updatePosition,
            long updateStructPosition,
            long previousStructPosition,
            long nextStructPosition)
        {
            if (stream.Position != stream.Length)
            {
                stream.Seek(0, System.IO.SeekOrigin.End);
            }

            // A modify entry is the tag byte 1, two ints, then four longs: 41 bytes. ForEachModify
            // skips 40 bytes after the tag.
            stream.WriteByte(1); //modify
            Write(stream, hasCode);
            Write(stream, length);
            Write(stream, updatePosition);
            Write(stream, updateStructPosition);

            // The offset of the previous and next struct positions is saved so the cache can
            // rewrite those two links later.
            long position = stream.Position;
            Write(stream, previousStructPosition);
            Write(stream, nextStructPosition);

            TimedCache indexFile = GetDatabaseFile(indexStream);
            indexFile.Bind(new StorageLayout(hasCode, length, updatePosition, updateStructPosition,
                                                       previousStructPosition, nextStructPosition), position);

        }

        /// <summary>
        /// Reads the entries of the stream and passes each copy or modify entry to its callback
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="streamModifyCallback"></param>
        /// <param name="streamCopyCallback"></param>
        private static void ForEachModify(IStorageStream stream, Func<IStorageStream, bool> streamModifyCallback, Func<IStorageStream, bool> streamCopyCallback)
        {
            long length = stream.Length;
            bool shouldContinue = true;

            // Stops at the end of the stream as it was at the start, or as soon as a callback
            // returns false.
            while (stream.Position < length && shouldContinue != false)
            {
                
                byte b = (byte)stream.ReadByte();
                long position;

                // An unknown tag byte falls through both cases, so the scan moves on one byte at a
                // time.
                switch (b)
                {
                    case 0:
                        position = stream.Position;

                        if (streamCopyCallback != null)
                        {
                            shouldContinue = streamCopyCallback(stream);

                        }

                        // The stream seeks from the saved offset whatever the callback read, so a
                        // callback may read any part of the entry. 4 + 16 covers the int and the
                        // two longs of a copy entry.
                        stream.Seek(position + 4 + 16, System.IO.SeekOrigin.Begin);
                        break;
                    case 1:
                        position = stream.Position;

                        if (streamModifyCallback != null)
                        {
                            shouldContinue = streamModifyCallback(stream);

                        }

                        // 5 * 8 equals the two ints plus the four longs of a modify entry.
                        stream.Seek(position + (5 * 8), System.IO.SeekOrigin.Begin);
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the block cache by replaying every copy and modify entry that follows the block
        /// map.
        /// </summary>
        private TimedCache OpenDatabase(IStorageStream stream)
        {
            TimedCache newFile = new TimedCache();

            Func<IStorageStream, bool> modifyCallback = (heapBlockModifyStream) =>
                                {
                                    byte[] hash = new byte[4];
                                    heapBlockModifyStream.Read(hash, 0, hash.Length);
                                    int hasCode = BitConverter.ToInt32(hash, 0);

                                    byte[] length = new byte[4];
                                    heapBlockModifyStream.Read(length, 0, length.Length);
                                    int lengthInt = BitConverter.ToInt32(length, 0);

                                    byte[] updatePosition = new byte[8];
                                    heapBlockModifyStream.Read(updatePosition, 0, updatePosition.Length);
                                    long updatePositionLong = BitConverter.ToInt64(updatePosition, 0);

                                    byte[] updateStructPosition = new byte[8];
                                    heapBlockModifyStream.Read(updateStructPosition, 0, updateStructPosition.Length);
                                    long updateStructPositionLong = BitConverter.ToInt64(updateStructPosition, 0);

                                    // This is the same saved offset as in WriteHeapBlockModify, so
                                    // entries loaded from the file and new entries are registered
                                    // the same way.
                                    long holderPosition = heapBlockModifyStream.Position;

                                    byte[] previousStructPosition = new byte[8];
                                    heapBlockModifyStream.Read(previousStructPosition, 0, previousStructPosition.Length);
                                    long previousStructPositionLong = BitConverter.ToInt64(previousStructPosition, 0);

                                    byte[] nextStructPosition = new byte[8];
                                    heapBlockModifyStream.Read(nextStructPosition, 0, nextStructPosition.Length);
                                    long nextStructPositionLong = BitConverter.ToInt64(nextStructPosition, 0);

                                    newFile.Bind(
                                        new StorageLayout(hasCode, lengthInt, updatePositionLong, updateStructPositionLong,
                                                            previousStructPositionLong, nextStructPositionLong),
                                        holderPosition);

                                    return true;

                                };

            Func<IStorageStream, bool> copyCallback = stream1 =>
                                                          {

                                                              byte[] hash = new byte[4];

                                                              stream1.Read(hash, 0, hash.Length);
                                                              int hasCode = BitConverter.ToInt32(hash, 0);

                                                              byte[] destPos = new byte[8];

                                                              stream1.Read(destPos, 0, destPos.Length);
                                                              long destPosLong = BitConverter.ToInt64(destPos, 0);

                                                              // This matches the offset saved in
                                                              // WriteHeapBlockCopy.
                                                              long holderPosition = stream1.Position;

                                                              byte[] sourcePosition = new byte[8];
                                                              stream1.Read(sourcePosition, 0,
                                                                           sourcePosition.Length);
                                                              long sourcePositionLong = BitConverter.ToInt64(sourcePosition, 0);

                                                              newFile.Store(hasCode, destPosLong, holderPosition, sourcePositionLong);

                                                              return true;
                                                          };

            // The scan starts right after the header and the three tables, so their sizes must
            // already have been read or written before this is called.
            stream.Seek(GetMaxBlockMapSize(), System.IO.SeekOrigin.Begin);
            ForEachModify(stream, modifyCallback, copyCallback);
            return newFile;
        }

        /// <summary>
        /// Returns the number of items stored for the specified index
        /// </summary>
        /// <param name="indexId"></param>
        /// <returns></returns>
        private int IndexCount(int indexId)
        {
            TimedCache file = GetDatabaseFile(indexStream);
            return file.GetItems(indexId).Count;
        }

        /// <summary>
        /// Returns the itemPosition-th (counting from 0) modify block with this index id and
        /// length. It returns null when the object already has a block in the undo list, or when
        /// there are fewer matches.
        /// </summary>
        private StorageLayout IndexOfHeapBlockModify(int indexId, int length, long uniqueObjectId, long itemPosition)
        {
            int index = 0;

            //If this block is already being used, we don't need to return it
            if (fileContext.UndoBlocks.Any(heapBlock => heapBlock.GetHeight() == indexId && heapBlock.GetOrigin() == uniqueObjectId))
            {
                return null;
            }

            foreach (ValueCell cell in GetDatabaseFile(indexStream).GetBindings().Where(item => item.GetRecord().GetHeight() == indexId && item.GetRecord().GetWidth() == length))
            {
                if (index++ == itemPosition)
                {
                    return cell.GetRecord();
                }

            }

            return null;

        }

        /// <summary>
        /// Returns every modify block with this index id and length, or an empty list when the
        /// object already has a block in the undo list.
        /// </summary>
        private List<StorageLayout> IndexRangeOfLongHeapBlockModify(int indexId, int length, long uniqueObjectId)
        {
            List<StorageLayout> heapBlocks = new List<StorageLayout>();

            //If this block is already being used, we don't need to return it
            if (fileContext.UndoBlocks.Any(heapBlock => heapBlock.GetHeight() == indexId && heapBlock.GetOrigin() == uniqueObjectId))
            {
                return heapBlocks;
            }

            foreach (ValueCell cell in GetDatabaseFile(indexStream).GetBindings().Where(item => item.GetRecord().GetHeight() == indexId && item.GetRecord().GetWidth() == length))
            {
                heapBlocks.Add(cell.GetRecord());
            }

            return heapBlocks;
        }

        /// <summary>
        /// Returns true if the heap was found,  will remove the item from the undo temp list
        /// </summary>
        /// <param name="indexId"></param>
        /// <param name="length"></param>
        /// <param name="uniqueObjectId"></param>
        /// <param name="position"></param>
        /// <returns></returns>

        private bool IndexWasteHeapBlockModify(int indexId, int length, long uniqueObjectId, long position)
        {
            // A match in the undo list is used up here. A second call with the same arguments
            // falls through to the cache lookup.
            StorageLayout found = fileContext.UndoBlocks.FirstOrDefault(s => s.GetHeight() == indexId && s.GetOrigin() == uniqueObjectId);
            if (found != null)
            {
                //we don't need this record any more so we can delete it
                fileContext.UndoBlocks.Remove(found);
                return true;

            }

            // Without an undo entry, this is true only if a cached block with this id and length
            // is bound at this position.
            IEnumerable<ValueCell> heaps = GetDatabaseFile(indexStream).GetBindings().Where(item => item.GetRecord().GetHeight() == indexId && item.GetRecord().GetWidth() == length && item.GetSize() == position);
            return heaps.Any();
        }

        /// <summary>
        /// Adds the matching blocks to the undo temp list unless they are already there
        /// </summary>
        /// <param name="indexId"></param>
        /// <param name="length"></param>
        /// <param name="position"></param>
        private void IndexWasteHeapBlockModifyAdd(int indexId, int length, long position)
        {
            IEnumerable<ValueCell> heapBlocks = GetDatabaseFile(indexStream).GetBindings().Where(item => item.GetRecord().GetHeight() == indexId && item.GetRecord().GetWidth() == length && item.GetSize() == position);
            foreach (ValueCell heapBlock in heapBlocks)
            {
                //Don't add the record if we already have it
                if (!fileContext.UndoBlocks.Any(s => s.GetOrigin() == heapBlock.GetRecord().GetOrigin()))
                {
                    fileContext.UndoBlocks.Add(heapBlock.GetRecord());
                }
            }
        }
        /// <summary>
        /// Adds the matching blocks to the undo temp list unless they are already there
        /// </summary>
        /// <param name="indexId"></param>
        /// <param name="length"></param>
        /// <param name="position"></param>
        private void IndexWasteHeapBlockModifyAllAdd(int indexId, int length, long position)
        {
            // Unlike the method above, this matches on the record's origin instead of the binding
            // position.
            IEnumerable<ValueCell> heapBlocks = GetDatabaseFile(indexStream).GetBindings().Where(item => item.GetRecord().GetHeight() == indexId && item.GetRecord().GetWidth() == length && item.GetRecord().GetOrigin() == position);
            foreach (ValueCell heapBlock in heapBlocks)
            {
                //Don't add the record if we already have it
                if (!fileContext.UndoBlocks.Any(s => s.GetOrigin() == heapBlock.GetRecord().GetOrigin()))
                {
                    fileContext.UndoBlocks.Add(heapBlock.GetRecord());
                }
            }
        }
        #endregion
    }
}
