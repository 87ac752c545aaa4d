/*
 * Stores objects in a single stream that starts with a fixed 14-byte header, followed by a type
 * map, a link index and a free-space table, and ends with an append-only record log. Each section
 * writer records the section's byte size in a shared field (schema.PageSize, indexSize,
 * schema.PageCount). The matching reader rebuilds the in-memory collections and sets the same
 * size. GetDataStartOffset adds these sizes to find the first log record, so the sections must be
 * written or read in order before the log is scanned. The log is scanned once into a RelationIndex
 * cached on the schema, and the append methods update that index as they write. The pendingEntries
 * list sits over that index: a key matched in pendingEntries hides its logged rows from FindRecord
 * and FindRecords.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KellermanSoftware.NinjaDatabasePro.Constraint;
using KellermanSoftware.Serialization;

namespace KellermanSoftware.NinjaDatabasePro
{
    #region NJ_Pro
    /// <summary>
    /// A Fast .NET Object Database
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Fields
        /// <summary>
        /// Converts assembly-qualified type names to and from bytes for the type map section.
        /// </summary>
        private readonly Serializer serializer;
        private readonly Compression compression;
        #endregion

        #region Properties

        /// <summary>
        /// Indicates if the database is open
        /// </summary>
        internal bool IsDatabaseOpen
        {
            // Backed by isOpen; EnsureOpen reads this before allowing work.
            get { return isOpen; }
            set { isOpen = value; }
        }

        /// <summary>
        /// The storage path for the database
        /// </summary>
        internal string StoragePath
        {
            get { return storagePath; }
            set { storagePath = value; }
        }

        /// <summary>
        /// Returns complete path to the database
        /// </summary>

        private string GetDataFilePath()
        {
            // Each of the four path helpers joins DatabaseDirectory with DatabaseName plus a
            // suffix returned by a string helper, so the data, schema, index and journal files
            // share one directory and one base name.
            return Path.Combine(DatabaseDirectory, DatabaseName + FileDatabase.DecodeString('³', 1473339489, 6, 'õ'));
        }

        private string GetSchemaFilePath()
        {
            return Path.Combine(DatabaseDirectory, DatabaseName + Schema.ReadCachedString(3L, null, 1830342274, 1));
        }

        private string GetIndexFilePath()
        {
            return Path.Combine(DatabaseDirectory, DatabaseName + NinjaDbProException.GetPooledString(5, 5, 1769833777, 6));
        }

        private string GetJournalFilePath()
        {
            return Path.Combine(DatabaseDirectory, DatabaseName + NotNullAttribute.DecodeString(null, 1606787603, 1, null));
        }

        /// <summary>
        /// Returns the offset where the records start
        /// </summary>

        private int GetDataStartOffset()
        {

            // The sizes must be current, from a write or read of each section in this session.
            // PageSize leaves out the type map's own 4-byte size field, while indexSize and
            // PageCount include their count fields. Example: type map entries totalling 78, one
            // index key with 3 links (24) and two free-space entries (38) give 14 + 78 + 24 + 38 =
            // 154.
            return 14 + schema.PageSize + indexSize + schema.PageCount;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The table area with objects as bytes in the database
        /// </summary>

        private Caching.RelationIndex LoadTable(IStorageStream stream)
        {

            // The log is scanned only when no index is cached; later calls reuse schema.Index,
            // which AppendRecord and AppendRecordWithKey keep up to date through SetLink and
            // LinkEntity.
            if (schema.Index == null)
                schema.Index = ReadTable(stream) as Caching.RelationIndex;

            return schema.Index;
        }

        /// <summary>
        /// Executes any triggers of the specified type
        /// </summary>
        private void FireTriggers(System.Type type, object entity, TriggerAction action)
        {
            // The filter selects triggers registered for both this entity type and this action;
            // each match is cast to ITrigger and run with the entity as the Where is enumerated.
            var filter = new TriggerFilter();
            filter.TriggerType = type;
            filter.TriggerAction = action;

            var triggers = schema.Triggers.Where(filter.Matches);
            foreach (var trigger in triggers)
                (trigger as ITrigger).ExecuteTrigger(filter.TriggerType, entity);
        }

        private void ValidateLicense()
        {
            // IsReadOnly doubles as the marker that this check already passed, so a schema is
            // validated at most once until the flag is cleared.
            if (schema.IsReadOnly) return;

            var crypto = new Caching.StorageCrypto();
            // The check uses UserName and LicenseKey; on failure the validator's own message
            // becomes the exception text and the flag stays unset.
            if (!crypto.ValidateEntry(Caching.RecordConstraintValidator.DecodeString('Ù', 6, 6, 2029131073), IgnoreColumnAttribute.GetCachedString(93572405, 7, typeof(IsolatedStorageDatabase)), 2, UserName, LicenseKey))
                throw new Exception(crypto.Message);

            this.schema.IsReadOnly = true;
        }

        /// <summary>
        /// Builds the error message for the specified error number
        /// </summary>

        private string BuildErrorMessage(int number)
        {
            // The pooled format string is chosen by the error number, with DatabaseName as {0} and
            // the number as {1}.
            return string.Format(NinjaDbProException.GetPooledString(number, 8, 1769833787, number), DatabaseName, number);
        }

        /// <summary>
        /// Throw an exception if the database is not open
        /// </summary>

        private void EnsureOpen()
        {
            // Guards operations that need an open storage stream, using the IsDatabaseOpen flag.
            if (!IsDatabaseOpen)
                throw new NinjaDbProException(Caching.RecordConstraintValidator.DecodeString('\u008A', 4, 2, 2029131080));
        }

        /// <summary>
        /// Throws an exception if the value is not valid for the type
        /// </summary>

        private void ValidateValue(System.Type type, object value)
        {
            // A null or empty result means the value passed; any other text becomes the exception
            // message.
            var message = schema.Options.BuildValidationMessage(type, value);
            if (!string.IsNullOrEmpty(message as string))
                throw new NinjaDbProException(message as string);
        }

        /// <summary>
        /// Writes the specified number of bytes to the stream
        /// </summary>

        private static void WritePadding(IStorageStream stream, int count)
        {
            // A new array is zero-filled, so this writes count zero bytes; a count of 0 writes
            // nothing and a negative count throws OverflowException when the array is created.
            stream.Write(new byte[count], 0, count);
        }

        /// <summary>
        /// Writes an integer to the stream
        /// </summary>

        private static void WriteInt32(IStorageStream stream, int value)
        {
            // Byte order follows BitConverter on the running machine, and ReadInt32 uses the same
            // order, so values round-trip on one platform.
            stream.Write(BitConverter.GetBytes(value), 0, 4);
        }

        /// <summary>
        /// Reads an integer from the stream
        /// </summary>

        private static int ReadInt32(IStorageStream stream)
        {
            int size = 4;

            // Checking the remaining length first turns a truncated file into
            // EndOfStreamException; for example, Position 96 with Length 98 needs 100 bytes and
            // throws.
            if (stream.Position + size > stream.Length) throw new EndOfStreamException();

            var buffer = new byte[size];
            stream.Read(buffer, 0, buffer.Length);

            return BitConverter.ToInt32(buffer, 0);
        }

        /// <summary>
        /// Writes a long to the stream
        /// </summary>

        private static void WriteInt64(IStorageStream stream, long value)
        {
            stream.Write(BitConverter.GetBytes(value), 0, 8);
        }

        /// <summary>
        /// Reads a long from the stream
        /// </summary>

        private static long ReadInt64(IStorageStream stream)
        {
            int size = 8;

            if (stream.Position + size > stream.Length) throw new EndOfStreamException();

            var buffer = new byte[size];
            stream.Read(buffer, 0, buffer.Length);

            return BitConverter.ToInt64(buffer, 0);
        }

        /// <summary>
        /// Writes bytes to a stream
        /// </summary>

        private void WriteLengthPrefixed(IStorageStream stream, byte[] data)
        {
            // The block is a 4-byte length followed by the payload, which is the form
            // ReadLengthPrefixed expects.
            WriteInt32(stream, data.Length);
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Reads bytes from a stream
        /// </summary>

        private static byte[] ReadLengthPrefixed(IStorageStream stream)
        {
            // A negative stored length makes the allocation throw OverflowException.
            int length = ReadInt32(stream);

            var data = new byte[length];
            stream.Read(data, 0, length);

            return data;
        }

        /// <summary>
        /// Returns the number of bytes used for the length header and the byte data
        /// </summary>

        private static int ReadBlockSize(IStorageStream stream)
        {
            // Consumes only the length header and leaves the stream at the start of the payload; a
            // stored length of 10 returns 14.
            int length = ReadInt32(stream);

            return 4 + length;
        }

        /// <summary>
        /// Returns the length of the array plus the 4 bytes for the integer length header
        /// </summary>

        private static int GetBlockSize(byte[] data)
        {
            // The in-memory counterpart of ReadBlockSize: a 3-byte array gives 7.
            return 4 + data.Length;
        }

        /// <summary>
        /// Writes a decimal value to the stream
        /// </summary>

        private static void WriteDecimal(IStorageStream stream, decimal value)
        {
            // The decimal occupies header bytes 0 to 7 as a whole part and hundredths, and extra
            // digits are truncated. Example: 2.579 gives whole 2 and (int)257.9 - 200 = 57, while
            // -1.25 gives -1 and -25. The value times 100 must fit in an int, or the cast throws
            // OverflowException.
            stream.Seek(0, SeekOrigin.Begin);
            var whole = (int)value;
            var fraction = (int)(value * 100) - (whole * 100);

            WriteInt32(stream, whole);
            WriteInt32(stream, fraction);
        }

        /// <summary>
        /// Writes the status of the database to the stream
        /// </summary>

        private void WriteStatus(IStorageStream stream, Caching.DatabaseStatus status)
        {
            // The status byte sits at offset 8, right after the 8 decimal bytes.
            stream.Seek(8, SeekOrigin.Begin);

            var value = (byte)status;
            stream.WriteByte(value);
        }

        private void WriteMode(IStorageStream stream, Caching.BlockTable mode)
        {
            // The mode byte sits at offset 9, after the status byte.
            stream.Seek(9, SeekOrigin.Begin);

            var value = (byte)mode;
            stream.WriteByte(value);
        }

        private Caching.DatabaseStatus ReadStatus()
        {
            // Unlike the writers, this reads from the storageStream field. At end of stream
            // ReadByte returns -1, which the byte cast turns into 255.
            storageStream.Seek(8, SeekOrigin.Begin);

            return (Caching.DatabaseStatus)((byte)storageStream.ReadByte());
        }

        private Caching.BlockTable ReadMode()
        {
            storageStream.Seek(9, SeekOrigin.Begin);

            return (Caching.BlockTable)((byte)storageStream.ReadByte());
        }

        /// <summary>
        /// Reads a decimal value from the stream
        /// </summary>

        private static decimal ReadDecimal(IStorageStream stream)
        {
            // Mirrors WriteDecimal: stored parts 2 and 57 give 2 + 0.57 = 2.57, and -1 and -25
            // give -1.25.
            stream.Seek(0, SeekOrigin.Begin);
            var whole = ReadInt32(stream);
            var fraction = ReadInt32(stream);

            return whole + ((decimal)fraction / 100);
        }


        /// <summary>
        /// Builds collection of types in the database
        /// </summary>
        private void WriteTypeMap(IStorageStream stream)
        {
            // PageSize is rebuilt as the total of each entry plus its 4-byte length prefix. For
            // example, entries of 30 and 40 bytes give 34 + 44 = 78.
            this.schema.PageSize = 0;
            var entries = new List<byte[]>(tableIds.Count);

            foreach (var pair in tableIds)
            {
                // Each entry is the 4-byte table id followed by the serialized type name;
                // ReadTypeMap splits it at byte 4.
                var idBytes = BitConverter.GetBytes(pair.Value);
                var nameBytes = serializer.Serialize<string>(pair.Key.AssemblyQualifiedName);
                var entry = ConcatenateBytes(new byte[][]
                {
                    idBytes,
                    nameBytes
                });

                entries.Add(entry);
                schema.PageSize += (4 + entry.Length);
            }

            // The size goes first so the reader can stop by byte position instead of by entry
            // count.
            WriteInt32(stream, schema.PageSize);
            foreach (var data in entries)
                WriteLengthPrefixed(stream, data);
        }

        /// <summary>
        /// Reads the collection of binary data and converts it into the in memory database collection reference
        /// </summary>
        private void ReadTypeMap()
        {
            // Clearing first makes a reread replace the map instead of adding to it.
            tableIds.Clear();

            schema.PageSize = ReadInt32(storageStream);
            // A negative size is rejected before it is used to compute the section end.
            ThrowIfNegative(IgnoreColumnAttribute.GetCachedString(93572408, 5, typeof(Caching.PairMap<,>)), NotNullAttribute.DecodeString(null, 1606787604, 1, null), schema.PageSize);
            // The loop is bounded by the stored byte count, so the stream ends up at the start of
            // the index section.
            var end = storageStream.Position + schema.PageSize;

            while (storageStream.Position < end)
            {
                var entry = ReadLengthPrefixed(storageStream);
                // An entry shorter than 4 bytes gives a negative length here, and the allocation
                // throws OverflowException.
                var nameBytes = new byte[entry.Length - 4];

                Array.Copy(entry, 4, nameBytes, 0, nameBytes.Length);

                var typeName = serializer.Deserialize<string>(nameBytes);
                // The name is resolved to a Type through Serializer.GetCustomType; the second
                // argument comes from a string helper.
                var type = Serializer.GetCustomType(typeName as string, FileDatabase.DecodeString('8', 1473339494, 8, '¬'));
                // Dictionary.Add throws ArgumentException if the same type appears twice in the
                // section.
                tableIds.Add(type as Type, BitConverter.ToInt32(entry, 0));
            }
        }

        /// <summary>
        /// Validates the specified value is not less than zero. The message, name and value are used if the value is negative.
        /// </summary>

        private void ThrowIfNegative(string message, string name, int value)
        {
            // Zero and positive values pass; only a negative value builds the formatted text from
            // name, value and message and throws.
            if (value < 0)
                throw new ArgumentOutOfRangeException(
                        string.Format(FileDatabase.DecodeString('\u00A0', 1473339609, 1, 'ç'), name, value, message));
        }

        /// <summary>
        /// Creates data representing all indexes
        /// </summary>
        private void WriteIndex(IStorageStream stream)
        {
            // The layout is a key count, then for each key the key, its link count and the links,
            // all as 4-byte ints. indexSize counts every int, so one key with 3 links gives 4 + 4
            // + 4 + 12 = 24.
            WriteInt32(stream, schema.PageLinks.Count);
            indexSize = 4;

            foreach (var link in schema.PageLinks)
            {
                WriteInt32(stream, link.Key);
                indexSize += 4;
                WriteInt32(stream, link.Value.Count);
                indexSize += 4;

                foreach (var value in link.Value)
                {
                    WriteInt32(stream, value);
                    indexSize += 4;
                }
            }
        }

        /// <summary>
        /// Reads the specified seek positions for hash to seek position
        /// </summary>

        private void ReadIndex()
        {
            // Reads the layout WriteIndex produces and rebuilds indexSize the same way; a repeated
            // key makes Dictionary.Add throw.
            schema.PageLinks.Clear();

            var count = ReadInt32(storageStream);
            indexSize = 4;

            for (int i = 0; i < count; i++)
            {
                var key = ReadInt32(storageStream);
                indexSize += 4;

                var links = new List<int>();
                var linkCount = ReadInt32(storageStream);
                indexSize += 4;

                for (int j = 0; j < linkCount; j++)
                {
                    links.Add(ReadInt32(storageStream));
                    indexSize += 4;
                }

                schema.PageLinks.Add(key, links);
            }
        }

        /// <summary>
        /// Creates data representing the table of seek positions
        /// </summary>
        private void WriteFreeSpaces(IStorageStream stream)
        {
            // The layout is a 4-byte count, then 17 bytes per entry: a kind byte and two 8-byte
            // values. Two entries make PageCount 4 + 34 = 38.
            WriteInt32(stream, bulkBuffer.Count());
            this.schema.PageCount = 4;

            foreach (var entry in bulkBuffer.GetEntries())
            {
                stream.WriteByte((byte)entry.GetArea());
                schema.PageCount += 1;
                WriteInt64(stream, entry.GetLength());
                schema.PageCount += 8;
                WriteInt64(stream, entry.GetPosition());
                schema.PageCount += 8;
            }
        }

        /// <summary>
        /// Reads the database table of seek positions
        /// </summary>
        private void ReadFreeSpaces()
        {
            // The two longs are read back in the order written and passed to the StorageEntry
            // constructor in that order.
            bulkBuffer.Clear();

            var count = ReadInt32(storageStream);
            schema.PageCount = 4;
            for (var i = 0; i < count; i++)
            {
                var kind = (Caching.BlockKind)((byte)storageStream.ReadByte());
                schema.PageCount += 1;

                var first = ReadInt64(storageStream);
                schema.PageCount += 8;
                var second = ReadInt64(storageStream);
                schema.PageCount += 8;

                bulkBuffer.Add(new Caching.StorageEntry(kind, first, second));
            }
        }

        /// <summary>
        /// Updates the index offset pointer
        /// </summary>

        private void AddIndexEntry(int tableId, long key, long offset)
        {
            // The per-table dictionary is created on first use; adding a key already present for
            // that table throws ArgumentException.
            if (!schema.ValueOffsets.ContainsKey(tableId))
                schema.ValueOffsets.Add(tableId, new Dictionary<long, long>());

            schema.ValueOffsets[tableId].Add(key, offset);
        }

        /// <summary>
        /// A missing table or key gives null instead of an exception.
        /// </summary>
        private long? FindIndexEntry(int tableId, long key)
        {
            if (schema.ValueOffsets.ContainsKey(tableId))
                if (schema.ValueOffsets[tableId].ContainsKey(key))
                    return schema.ValueOffsets[tableId][key];

            return null;
        }

        /// <summary>
        /// Returns true if the index exists in the index file
        /// </summary>

        private bool HasIndexOffset(long offset)
        {
            // Tests every table's offset dictionary with the same filter, so the cost grows with
            // the total number of entries.
            var filter = new OffsetFilter();
            filter.Value = offset;
            return schema.ValueOffsets.Values.Any(filter.ContainsValue);
        }

        /// <summary>
        /// Removes an index entry
        /// </summary>

        private void RemoveIndexEntry(int tableId, long key)
        {
            // A missing table or key is a no-op, and an emptied per-table dictionary is kept.
            if (schema.ValueOffsets.ContainsKey(tableId))
                if (schema.ValueOffsets[tableId].ContainsKey(key))
                    schema.ValueOffsets[tableId].Remove(key);
        }

        /// <summary>
        /// Marks an area as available for database use
        /// </summary>

        private void MergeFreeSpace(Caching.StorageEntry area)
        {
            // In this method GetLength serves as a block's start and GetPosition as its size:
            // neighbours are unused blocks ending at the area's start or starting at its end.
            // Example: unused 100+20, area 120+30 and unused 150+10 merge into one unused block
            // starting at 100 with size 60.
            var before = bulkBuffer.FindEndingAt(Caching.BlockKind.Unused, area.GetLength());
            var after = bulkBuffer.FindStartingAt(Caching.BlockKind.Unused, area.GetLength() + area.GetPosition());

            if (before is Caching.StorageEntry && after is Caching.StorageEntry)
            {
                bulkBuffer.Remove(before as Caching.StorageEntry);
                this.bulkBuffer.Remove(after as Caching.StorageEntry);

                var merged = new Caching.StorageEntry(Caching.BlockKind.Unused, before.GetLength(), (before.GetPosition() + area.GetPosition()) + after.GetPosition());
                bulkBuffer.Add(merged);
            }
            else if (before is Caching.StorageEntry)
            {
                bulkBuffer.Remove(before as Caching.StorageEntry);
                var merged = new Caching.StorageEntry(Caching.BlockKind.Unused, before.GetLength(), before.GetPosition() + area.GetPosition());
                bulkBuffer.Add(merged);
            }
            else if (after is Caching.StorageEntry)
            {
                bulkBuffer.Remove(after as Caching.StorageEntry);
                var merged = new Caching.StorageEntry(Caching.BlockKind.Unused, area.GetLength(), area.GetPosition() + after.GetPosition());
                bulkBuffer.Add(merged);
            }
            else
            {
                var merged = new Caching.StorageEntry(Caching.BlockKind.Unused, area.GetLength(), area.GetPosition());
                bulkBuffer.Add(merged);
            }

            // The area is removed in every branch, because an unused entry covering it has already
            // been added.
            bulkBuffer.Remove(area);
        }

        /// <summary>
        /// Returns the empty areas in the file
        /// </summary>

        private List<Caching.StorageEntry> GetFreeSpaces()
        {
            // Only blocks of kind Unused are returned, not occupied areas.
            return bulkBuffer.GetEntries(Caching.BlockKind.Unused);
        }

        /// <summary>
        /// Writes an insert operation to the record log
        /// </summary>

        private void AppendRecord(IStorageStream stream, int tableId, long recordId, long offset)
        {
            // Log records are only ever appended, so the stream is moved to the end if it is not
            // already there.
            if (stream.Position != stream.Length)
                stream.Seek(0, SeekOrigin.End);

            // Type 0 records are a marker byte plus 20 bytes (int table id, long record id, long
            // offset), which matches the 20-byte skip in ScanRecords.
            stream.WriteByte(0);
            WriteInt32(stream, tableId);
            WriteInt64(stream, recordId);

            // The position of the offset field is passed to SetLink along with the offset value
            // itself.
            var offsetPosition = stream.Position;
            WriteInt64(stream, offset);

            // The cached index is updated right after the write, so lookups see the record without
            // scanning the log again.
            var index = this.LoadTable(this.storageStream);
            index.SetLink(tableId, recordId, offsetPosition, offset);
        }

        /// <summary>
        /// Writes an update operation to the record log
        /// </summary>

        private void AppendRecordWithKey(IStorageStream stream, int tableId, int columnId, long rowId, long valueId, long offset, long length)
        {
            if (stream.Position != stream.Length)
                stream.Seek(0, SeekOrigin.End);

            // Type 1 records are a marker byte plus 40 bytes (two ints and four longs), which
            // matches the 40-byte skip in ScanRecords.
            stream.WriteByte(1);
            WriteInt32(stream, tableId);
            WriteInt32(stream, columnId);
            WriteInt64(stream, rowId);
            WriteInt64(stream, valueId);

            var offsetPosition = stream.Position;
            WriteInt64(stream, offset);
            WriteInt64(stream, length);

            var index = this.LoadTable(this.storageStream);
            // The index gets the full element plus the file position of its offset field.
            index.LinkEntity(new Caching.ListElement(tableId, columnId, rowId, valueId, offset, length), offsetPosition);
        }

        private static void ScanRecords(IStorageStream stream, Func<IStorageStream, bool> pageReader, Func<IStorageStream, bool> linkReader)
        {
            // The length is read once, so bytes appended by a callback during the scan are not
            // visited.
            long length = stream.Length;
            bool keepReading = true;

            // A callback returning false stops the scan after its record.
            while (stream.Position < length && keepReading != false)
            {
                byte recordType = (byte)stream.ReadByte();

                // A marker byte other than 0 or 1 has no case, so only that byte is consumed and
                // the next byte is read as a marker.
                switch (recordType)
                {
                    case 0:
                        var start = stream.Position;
                        if (pageReader != null)
                            keepReading = pageReader(stream);

                        // The seek is relative to the record start, so the next marker is found no
                        // matter how much the callback read, or when there is no callback.
                        stream.Seek(start + 20L, SeekOrigin.Begin);
                        break;

                    case 1:
                        start = stream.Position;
                        if (linkReader != null)
                            keepReading = linkReader(stream);

                        // Same skip rule for type 1 records, whose payload is 40 bytes.
                        stream.Seek(start + 40L, SeekOrigin.Begin);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds an index of the data in the database
        /// </summary>
        private Caching.RelationIndex ReadTable(IStorageStream stream)
        {
            // The reader's callbacks fill a new RelationIndex and can reach this instance through
            // owner.
            var reader = new RecordReader();
            reader.owner = this;
            reader.pageSink = new Caching.RelationIndex();
            var pageReader = new Func<IStorageStream, bool>(reader.ReadPageEntry);
            var linkReader = new Func<IStorageStream, bool>(reader.ReadLinkEntry);
            // Depends on GetDataStartOffset, so the section sizes must already be set by an
            // earlier write or read of the sections.
            stream.Seek(GetDataStartOffset(), SeekOrigin.Begin);
            ScanRecords(stream, pageReader, linkReader);

            return reader.pageSink;
        }

        /// <summary>
        /// Counts the total rows in the specified table
        /// </summary>

        private int CountRecords(int tableId)
        {
            // Loads the cached index if needed and counts the records it lists for the table.
            Caching.RelationIndex index = this.LoadTable(this.storageStream);
            return index.GetRecords(new int?(tableId)).Count;
        }

        /// <summary>
        /// Returns the row at the specified position for the key
        /// </summary>

        private Caching.ListElement FindRecord(int tableId, int columnId, long rowId, long position)
        {
            // Returns nothing for a key that has a matching pending entry. Otherwise it walks the
            // matching mappings in index order and returns the one at the zero-based position:
            // position 2 returns the third match, and a position past the end returns null.
            var finder = new RecordFinder();
            finder.tableId = tableId;
            finder.columnId = columnId;
            finder.rowId = rowId;

            if (this.pendingEntries.Any(finder.MatchesElement))
                return null;

            var count = 0;
            var mappings = this.LoadTable(this.storageStream).GetEntities().Where(finder.MatchesMapping);

            foreach (var mapping in mappings)
            {
                if (count++ == position)
                    return mapping.GetOwner();
            }

            return null;
        }

        /// <summary>
        /// Returns the rows for the specified key
        /// </summary>

        private List<Caching.ListElement> FindRecords(int tableId, int columnId, long rowId)
        {
            // Uses the same pending-entry rule as FindRecord, but collects every match; a pending
            // match gives an empty list.
            var collector = new RecordCollector();
            collector.tableId = tableId;
            collector.columnId = columnId;
            collector.rowId = rowId;

            var records = new List<Caching.ListElement>();

            if (this.pendingEntries.Any(collector.MatchesElement))
                return records;

            var mappings = this.LoadTable(this.storageStream).GetEntities().Where(collector.MatchesMapping);

            foreach (var mapping in mappings)
            {
                records.Add(mapping.GetOwner());
            }

            return records;
        }

        /// <summary>
        /// Returns if a row is in the specified index
        /// </summary>

        private bool TryRemoveRecord(int tableId, int columnId, long rowId, long valueId)
        {
            // An exact pending match is removed from pendingEntries and reported as true.
            // Otherwise the result only says whether the index holds a matching mapping, and the
            // index is left unchanged.
            var matcher = new ExactRowMatcher();
            matcher.tableId = tableId;
            matcher.columnId = columnId;
            matcher.rowId = rowId;
            matcher.valueId = valueId;

            var pending = this.pendingEntries.FirstOrDefault(matcher.MatchesElement);
            if (pending is Caching.ListElement)
            {
                this.pendingEntries.Remove(pending);
                return true;
            }
            var mappings = this.LoadTable(this.storageStream).GetEntities().Where(matcher.MatchesMapping);
            return mappings.Any();
        }

        /// <summary>
        /// Indexes the specified row
        /// </summary>

        private void AddIndexRecords(int tableId, int columnId, long rowId)
        {
            // Copies the owners of the key's logged mappings into pendingEntries, which hides that
            // key from FindRecord and FindRecords.
            var filter = new IndexFilter();
            filter.tableId = tableId;
            filter.columnId = columnId;
            filter.rowId = rowId;

            var mappings = this.LoadTable(this.storageStream).GetEntities().Where(filter.MatchesMapping);

            var adder = new IndexAdder();
            adder.keyMatch = filter;
            foreach (var mapping in mappings)
            {
                adder.relation = mapping;
                // The predicate reads adder.relation, so the field is set before each Any runs; an
                // owner is skipped when MatchesElement matches an element already pending.
                var existing = pendingEntries.Where(adder.MatchesElement);
                if (!existing.Any())
                    this.pendingEntries.Add(adder.relation.GetOwner());
            }
        }

        /// <summary>
        /// Adds the rows of the specified key to the pending entries
        /// </summary>

        private void AddUniqueRecords(int tableId, int columnId, long rowId)
        {
            // Works like AddIndexRecords, but uses the KeyMatcher and CachedKeyMatcher predicates
            // to pick and deduplicate the mappings.
            var matcher = new KeyMatcher();
            matcher.tableId = tableId;
            matcher.columnId = columnId;
            matcher.rowId = rowId;

            var mappings = this.LoadTable(this.storageStream).GetEntities().Where(matcher.MatchesMapping);

            var cachedMatcher = new CachedKeyMatcher();
            cachedMatcher.keyMatch = matcher;
            foreach (var mapping in mappings)
            {
                cachedMatcher.mapping = mapping;
                var existing = pendingEntries.Where(cachedMatcher.MatchesElement);
                if (!existing.Any())
                    this.pendingEntries.Add(cachedMatcher.mapping.GetOwner());
            }
        }

        #endregion

        #region Variables

        /// <summary>
        /// Byte size of the index section, set by WriteIndex and ReadIndex and used by
        /// GetDataStartOffset.
        /// </summary>
        private int indexSize;

        private Caching.ExpiringEntry currentTable;

        private bool isClosed;

        /// <summary>
        /// The stream that ReadStatus, ReadMode, the section readers and LoadTable use; the writers
        /// take their stream as a parameter.
        /// </summary>
        private IStorageStream storageStream;

        #endregion
        /// <summary>
        /// Table id for each type
        /// </summary>
        private readonly Dictionary<System.Type, int> tableIds;

        /// <summary>
        /// Pending entries
        /// </summary>
        private readonly List<Caching.ListElement> pendingEntries;

        /// <summary>
        /// Areas indicating empty space in the database file
        /// </summary>
        private readonly Caching.FreeSpaceMap bulkBuffer;

        private readonly Dictionary<int, Dictionary<long, long>> recordOffsets;

        private readonly Dictionary<long, int> lengthMap;

        private readonly Caching.IndexManager changeLog;

        private bool hasNewTables;

        /// <summary>
        /// Backing field for IsDatabaseOpen.
        /// </summary>
        private bool isOpen;

        private string storagePath;

        private string backupPath;

        private int encryptionKeySize;

        private string lastError;

        private decimal databaseAssemblyVersion;

        /// <summary>
        /// Holds the state shared by these methods: section sizes, index links, value offsets, the
        /// cached RelationIndex, triggers, options and the read-only flag.
        /// </summary>
        private SchemaClass.DatabaseContext schema;
    }
    #endregion
}
