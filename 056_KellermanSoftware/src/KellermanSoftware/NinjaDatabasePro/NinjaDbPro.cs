/*
 * Keeps an in-process database in a file that holds a header and then a list of appended, tagged
 * records. The header has a state byte at offset 8, a mode byte at offset 9, a type table, an
 * index table and a free-block table. Each table has a Write method that serializes in-memory
 * state and a Read method that rebuilds it, and each records its byte size so that
 * ComputeHeaderSize can find where the records begin. The record index is built lazily by scanning
 * past the header and is cached, so the table sizes must be current before the first lookup. Later
 * lookups check the freeBlocks list before they consult the cached index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Caching.Internal;
using KellermanSoftware.Serialization;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Provides easy to use operations for an in-proc. database
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Member Variables

        /// <summary>
        /// Declared read-only and never assigned or read in the members shown here.
        /// </summary>
        private readonly RecordCache storage;
        /// <summary>
        /// Byte size of the serialized type table, excluding its own leading length int; set by
        /// WriteTypeTable and ReadTypeTable and used by ComputeHeaderSize.
        /// </summary>
        private int typeTableSize;
        /// <summary>
        /// Lazily loaded record index; null until GetTable first scans the file, then reused for
        /// every lookup.
        /// </summary>
        private RecordIndex journal;
        private ColumnLayout currentItem;
        private readonly string databaseDirectory;
        private readonly string databaseName;
        /// <summary>
        /// Per-type counter keyed by CLR type.
        /// </summary>
        private readonly Dictionary<Type, long> identityByType = new Dictionary<Type, long>();
        private readonly Compression compression = new Compression();
        /// <summary>
        /// Maps each record type to its table number; persisted as the type table.
        /// </summary>
        private readonly Dictionary<Type, int> tableIds = new Dictionary<Type, int>();
        /// <summary>
        /// Integer key to list of integer ids; persisted as the index table in the header.
        /// </summary>
        private readonly Dictionary<int, List<int>> childIds = new Dictionary<int, List<int>>();
        private readonly Dictionary<int, List<long>> dirtyRows = new Dictionary<int, List<long>>();
        private int deleteCount;
        /// <summary>
        /// Record addresses collected by AddFreeBlocks and ReleaseBlocks; a key matched here makes
        /// FindRecord and FindRecords return nothing.
        /// </summary>
        private readonly List<ColumnLayout> freeBlocks;
        private readonly Dictionary<int, Dictionary<long, long>> indexMap = new Dictionary<int, Dictionary<long, long>>();
        /// <summary>
        /// Table number to a key-to-value map, managed by AddIndexEntry, FindIndexEntry and
        /// RemoveIndexEntry.
        /// </summary>
        private readonly Dictionary<int, Dictionary<long, long>> secondaryIndex = new Dictionary<int, Dictionary<long, long>>();
        private readonly Dictionary<long, int> blockSizes = new Dictionary<long, int>();
        private bool isOpen;
        private readonly SchemaDocumenter changeNotifier;
        private bool licenseValidated;
        private bool isDirty;
        private string lastError;
        private string tempPath;
        private string backupPath;
        /// <summary>
        /// Holds the open data file, header table sizes, triggers and recycled segments that most
        /// helpers read and update.
        /// </summary>
        private Engine.DatabaseSession session;

        #endregion Member Variables

        #region Ninja Implementation

        /// <summary>
        /// Exposes the session's modified flag to the rest of the class.
        /// </summary>
        internal bool IsModified()
        {
            return session.Modified;
        }

        internal void SetModified(bool value)
        {
            session.Modified = value;
        }

        internal string CurrentTableName()
        {
            return session.TableName;
        }

        internal void SetCurrentTableName(string value)
        {
            session.TableName = value;
        }

        /// <summary>
        /// The four file paths share the directory and base name and differ only in extension.
        /// </summary>
        private string DataFilePath()
        {
            return Path.Combine(DatabaseDirectory, DatabaseName + ".pridx");
        }

        private string IndexFilePath()
        {
            return Path.Combine(DatabaseDirectory, DatabaseName + ".noproj");
        }

        private string TempFilePath()
        {
            return Path.Combine(DatabaseDirectory, DatabaseName + ".prirl");
        }

        private string BackupFilePath()
        {
            return Path.Combine(DatabaseDirectory, DatabaseName + ".prisc");
        }

        /// <summary>
        /// Records start right after the header, so the three table sizes must match the tables
        /// last written or read. Example: sizes 40, 36 and 38 give 14 + 40 + 36 + 38 = 128.
        /// </summary>
        private int ComputeHeaderSize()
        {
            return 14 + typeTableSize + session.IndexTableSize + session.FreeBlockTableSize;
        }

        #endregion Ninja Implementation

        #region Private Helpers

        /// <summary>
        /// Loads the index on first call only; later calls return the cached instance even when a
        /// different stream is passed.
        /// </summary>
        private RecordIndex GetTable(IStorageStream stream)
        {
            if (journal == null)
            {
                journal = LoadTable(stream);
            }
            return journal;
        }

        /// <summary>
        /// Runs, in list order, each session trigger that the context accepts for this type and
        /// action, passing the affected value.
        /// </summary>
        private void FireTriggers(Type type, object value, TriggerAction action)
        {
            var context = new TriggerContext { TriggerType = type, TriggerActionKind = action };
            foreach (var item in session.TriggersList.Where(context.Matches))
            {
                item.ExecuteTrigger(context.TriggerType, value);
            }
        }

        /// <summary>
        /// The result is cached per instance, so the check runs at most once successfully; a failed
        /// check throws with the checker's message and is retried on the next call.
        /// </summary>
        private void ValidateLicense()
        {
            if (licenseValidated) return;
            var checker = new LicenseChecker();
            if (!checker.ValidLicense("8909MLD8PN2LP89479030593LKJDKJDLLD9PU48493041099288297370175977PQONV8LKDF", "Ninja Developer/WebMaster", UserName, LicenseKey))
                throw new Exception(checker.ErrorMessage);
            licenseValidated = true;
        }

        /// <summary>
        /// Example: a database named Orders with fileNumber 3 yields "Orders.3.prifl".
        /// </summary>
        private string FormatDatabaseFile(int fileNumber)
        {
            return string.Format("{0}.{1}.prifl", DatabaseName, fileNumber);
        }

        private void EnsureOpen()
        {
            if (!IsDatabaseOpen)
                throw new NinjaDbProException("Database must be open", new object[0]);
        }

        /// <summary>
        /// Index triggers return a message; any non-empty message rejects the value by throwing,
        /// and null or empty lets it through.
        /// </summary>
        private void ValidateValue(Type type, object value)
        {
            var message = session.IndexTriggers.DoIndexTriggers(type, value);
            if (!string.IsNullOrEmpty((string)message))
                throw new NinjaDbProException((string)message, new object[0]);
        }

        private static void WriteZeros(IStorageStream stream, int count)
        {
            stream.Write(new byte[count], 0, count);
        }

        private static void WriteInt(IStorageStream stream, int value)
        {
            stream.Write(BitConverter.GetBytes(value), 0, 4);
        }

        /// <summary>
        /// Checks the remaining length first so a truncated file raises EndOfStreamException
        /// instead of yielding a partial value.
        /// </summary>
        private static int ReadInt(IStorageStream stream)
        {
            const int size = 4;
            if (stream.Position + size > stream.Length)
            {
                throw new EndOfStreamException();
            }
            var buffer = new byte[size];
            stream.Read(buffer, 0, buffer.Length);
            return BitConverter.ToInt32(buffer, 0);
        }

        private static void WriteLong(IStorageStream stream, long value)
        {
            stream.Write(BitConverter.GetBytes(value), 0, 8);
        }

        private static long ReadLong(IStorageStream stream)
        {
            const int size = 8;
            if (stream.Position + size > stream.Length)
            {
                throw new EndOfStreamException();
            }
            var buffer = new byte[size];
            stream.Read(buffer, 0, buffer.Length);
            return BitConverter.ToInt64(buffer, 0);
        }

        /// <summary>
        /// Writes a 4-byte length prefix followed by the bytes, which is the layout ReadByteArray
        /// expects.
        /// </summary>
        private void WriteByteArray(IStorageStream stream, byte[] data)
        {
            WriteInt(stream, data.Length);
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Relies on ReadInt for the prefix bounds check; the payload read itself is not
        /// length-checked.
        /// </summary>
        private static byte[] ReadByteArray(IStorageStream stream)
        {
            var length = ReadInt(stream);
            var buffer = new byte[length];
            stream.Read(buffer, 0, length);
            return buffer;
        }

        /// <summary>
        /// Consumes the 4-byte length from the stream and adds the prefix size itself; example: a
        /// stored length of 10 returns 14.
        /// </summary>
        private static int GetPrefixedSize(IStorageStream stream)
        {
            return 4 + ReadInt(stream);
        }

        private static int GetPrefixedSize(byte[] data)
        {
            return 4 + data.Length;
        }

        /// <summary>
        /// Writes at offset 0 as two ints, the whole part and hundredths, truncating further
        /// digits. Example: 3.457 gives whole 3, (int)345.7 = 345, fraction 345 - 300 = 45, which
        /// reads back as 3.45.
        /// </summary>
        private static void WriteDecimal(IStorageStream stream, decimal value)
        {
            stream.Seek(0L, SeekOrigin.Begin);
            // Casting to int truncates toward zero, so -1.25 gives whole -1 and fraction -25, and
            // ReadDecimal restores -1.25.
            var whole = (int)value;
            var fraction = (int)(value * 100) - whole * 100;
            WriteInt(stream, whole);
            WriteInt(stream, fraction);
        }

        /// <summary>
        /// State and mode are single bytes at fixed offsets 8 and 9, so they can be rewritten in
        /// place without moving the tables.
        /// </summary>
        private void WriteState(IStorageStream stream, DatabaseState state)
        {
            stream.Seek(8L, SeekOrigin.Begin);
            stream.WriteByte((byte)state);
        }

        private void WriteMode(IStorageStream stream, DatabaseMode mode)
        {
            stream.Seek(9L, SeekOrigin.Begin);
            stream.WriteByte((byte)mode);
        }

        private DatabaseState ReadState()
        {
            session.DatabaseFile.Seek(8L, SeekOrigin.Begin);
            return (DatabaseState)(byte)session.DatabaseFile.ReadByte();
        }

        private DatabaseMode ReadMode()
        {
            session.DatabaseFile.Seek(9L, SeekOrigin.Begin);
            return (DatabaseMode)(byte)session.DatabaseFile.ReadByte();
        }

        private static decimal ReadDecimal(IStorageStream stream)
        {
            stream.Seek(0L, SeekOrigin.Begin);
            var whole = ReadInt(stream);
            var fraction = ReadInt(stream);
            return whole + fraction / 100m;
        }

        /// <summary>
        /// Entries are built first so the total size can be written ahead of them. Each entry is a
        /// 4-byte table number followed by the serialized assembly-qualified type name, and each
        /// adds its length plus 4 for its prefix; a 30-byte entry adds 34.
        /// </summary>
        private void WriteTypeTable(IStorageStream stream)
        {
            typeTableSize = 0;
            var entries = new List<byte[]>(tableIds.Count);
            foreach (var pair in tableIds)
            {
                var idBytes = BitConverter.GetBytes(pair.Value);
                var nameBytes = session.Cereal.Serialize(pair.Key.AssemblyQualifiedName);
                var entry = ConcatenateBytes(new[] { idBytes, nameBytes });
                entries.Add(entry);
                typeTableSize += 4 + entry.Length;
            }
            WriteInt(stream, typeTableSize);
            foreach (var entry in entries)
            {
                WriteByteArray(stream, entry);
            }
        }

        /// <summary>
        /// Reads from the current file position, so the stream must already sit at the type table.
        /// Entries are read until the byte count in the leading int is consumed.
        /// </summary>
        private void ReadTypeTable()
        {
            tableIds.Clear();
            typeTableSize = ReadInt(session.DatabaseFile);
            ValidateNonNegative(nameof(ReadTypeTable), "NextTableNumberDictionaryPosition", typeTableSize);
            var end = session.DatabaseFile.Position + typeTableSize;
            while (session.DatabaseFile.Position < end)
            {
                var entry = ReadByteArray(session.DatabaseFile);
                // The first 4 bytes of each entry are the table number and the remainder is the
                // serialized type name.
                var nameBytes = new byte[entry.Length - 4];
                Array.Copy(entry, 4, nameBytes, 0, nameBytes.Length);
                var typeName = session.Cereal.Deserialize<string>(nameBytes);
                var type = Serializer.GetCustomType(typeName, "KellermanSoftware.NinjaDatabasePro.IDatabaseRecord, KellermanSoftware.NinjaDatabasePro");
                // Dictionary.Add throws if the same type appears twice in the table.
                tableIds.Add(type, BitConverter.ToInt32(entry, 0));
            }
        }

        private void ValidateNonNegative(string routine, string name, int value)
        {
            if (value < 0)
            {
                var message = $"The {name} (value: {value}) passed to the {routine} routine cannot be negative";
                throw new ArgumentOutOfRangeException(message);
            }
        }

        /// <summary>
        /// Layout is a count, then for each key the key, its id count and the ids. The size is 4 +
        /// sum(8 + 4n); keys with 3 and 1 ids give 4 + 20 + 12 = 36.
        /// </summary>
        private void WriteIndexTable(IStorageStream stream)
        {
            WriteInt(stream, childIds.Count);
            session.IndexTableSize = 4;
            foreach (var pair in childIds)
            {
                WriteInt(stream, pair.Key);
                session.IndexTableSize += 4;
                WriteInt(stream, pair.Value.Count);
                session.IndexTableSize += 4;
                foreach (var id in pair.Value)
                {
                    WriteInt(stream, id);
                    session.IndexTableSize += 4;
                }
            }
        }

        /// <summary>
        /// Mirrors WriteIndexTable and recomputes IndexTableSize while reading, so
        /// ComputeHeaderSize stays correct after opening.
        /// </summary>
        private void ReadIndexTable()
        {
            childIds.Clear();
            var count = ReadInt(session.DatabaseFile);
            session.IndexTableSize = 4;
            for (var i = 0; i < count; i++)
            {
                var key = ReadInt(session.DatabaseFile);
                session.IndexTableSize += 4;
                var ids = new List<int>();
                var idCount = ReadInt(session.DatabaseFile);
                session.IndexTableSize += 4;
                for (var j = 0; j < idCount; j++)
                {
                    ids.Add(ReadInt(session.DatabaseFile));
                    session.IndexTableSize += 4;
                }
                childIds.Add(key, ids);
            }
        }

        /// <summary>
        /// Each segment takes 17 bytes (1 kind byte, 8 start, 8 length), so FreeBlockTableSize = 4
        /// + 17n; for example, 2 segments give 38.
        /// </summary>
        private void WriteFreeBlocks(IStorageStream stream)
        {
            WriteInt(stream, session.DiskRecycling.Count());
            session.FreeBlockTableSize = 4;
            foreach (var segment in session.DiskRecycling.Items())
            {
                stream.WriteByte((byte)segment.Key());
                session.FreeBlockTableSize += 1;
                WriteLong(stream, segment.Start());
                session.FreeBlockTableSize += 8;
                WriteLong(stream, segment.Length());
                session.FreeBlockTableSize += 8;
            }
        }

        /// <summary>
        /// Clears the recycled segments and rebuilds them from the file, recomputing
        /// FreeBlockTableSize as in WriteFreeBlocks.
        /// </summary>
        private void ReadFreeBlocks()
        {
            session.DiskRecycling.Clear();
            var count = ReadInt(session.DatabaseFile);
            session.FreeBlockTableSize = 4;
            for (var i = 0; i < count; i++)
            {
                var kind = (BlockKind)(byte)session.DatabaseFile.ReadByte();
                session.FreeBlockTableSize += 1;
                var start = ReadLong(session.DatabaseFile);
                session.FreeBlockTableSize += 8;
                var length = ReadLong(session.DatabaseFile);
                session.FreeBlockTableSize += 8;
                session.DiskRecycling.Add(new Segment(kind, start, length));
            }
        }

        /// <summary>
        /// Creates the per-table map on first use; Dictionary.Add throws if the key already exists
        /// for that table.
        /// </summary>
        private void AddIndexEntry(int tableId, long key, long value)
        {
            if (!secondaryIndex.ContainsKey(tableId))
            {
                secondaryIndex.Add(tableId, new Dictionary<long, long>());
            }
            secondaryIndex[tableId].Add(key, value);
        }

        /// <summary>
        /// Returns null when the table or the key is absent rather than throwing.
        /// </summary>
        private long? FindIndexEntry(int tableId, long key)
        {
            return secondaryIndex.ContainsKey(tableId) && secondaryIndex[tableId].ContainsKey(key) ? secondaryIndex[tableId][key] : (long?)null;
        }

        /// <summary>
        /// Checks every table's map, not one table, for the given value.
        /// </summary>
        private bool ContainsIndexKey(long value)
        {
            var filter = new KeyFilter { targetValue = value };
            return secondaryIndex.Values.Any(filter.ContainsValue);
        }

        private void RemoveIndexEntry(int tableId, long key)
        {
            if (secondaryIndex.ContainsKey(tableId) && secondaryIndex[tableId].ContainsKey(key))
            {
                secondaryIndex[tableId].Remove(key);
            }
        }

        /// <summary>
        /// Coalesces the block with free segments that end where it starts or start where it ends.
        /// Example: free 100+50, block 150+20 and free 170+30 merge into one free segment 100+100.
        /// </summary>
        private void MergeFreeBlock(Segment block)
        {
            var before = session.DiskRecycling.FindEndingAt(BlockKind.Free, block.Start());
            var after = session.DiskRecycling.FindStartingAt(BlockKind.Free, block.Start() + block.Length());
            switch (before != null)
            {
                case true when after != null:
                    session.DiskRecycling.Delete(before);
                    session.DiskRecycling.Delete(after);
                    var joined = new Segment(BlockKind.Free, before.Start(), before.Length() + block.Length() + after.Length());
                    session.DiskRecycling.Add(joined);
                    break;
                case true:
                    session.DiskRecycling.Delete(before);
                    var extended = new Segment(BlockKind.Free, before.Start(), before.Length() + block.Length());
                    session.DiskRecycling.Add(extended);
                    break;
                default:
                    if (after != null)
                    {
                        session.DiskRecycling.Delete(after);
                        var merged = new Segment(BlockKind.Free, block.Start(), block.Length() + after.Length());
                        session.DiskRecycling.Add(merged);
                    }
                    else
                    {
                        var merged = new Segment(BlockKind.Free, block.Start(), block.Length());
                        session.DiskRecycling.Add(merged);
                    }
                    break;
            }
            // The incoming block is deleted in every branch because its span is now covered by the
            // added free segment.
            session.DiskRecycling.Delete(block);
        }

        private List<Segment> GetFreeBlocks()
        {
            return session.DiskRecycling.GetAll(BlockKind.Free);
        }

        /// <summary>
        /// Always appends at end of file. A type-0 record is tag, table int, key long and value
        /// long, 21 bytes. The value field's offset is handed to the index along with the value.
        /// </summary>
        private void AppendRecord(IStorageStream stream, int tableId, long key, long value)
        {
            if (stream.Position != stream.Length)
            {
                stream.Seek(0L, SeekOrigin.End);
            }
            stream.WriteByte(0);
            WriteInt(stream, tableId);
            WriteLong(stream, key);
            var valuePosition = stream.Position;
            WriteLong(stream, value);
            var table = GetTable(session.DatabaseFile);
            table.Store(tableId, key, valuePosition, value);
        }

        /// <summary>
        /// A type-1 record is tag, table, column, row, version, position and length, 41 bytes; the
        /// index receives the layout and the offset of the position field.
        /// </summary>
        private void AppendRecord(IStorageStream stream, int tableId, int columnId, long rowId, long version, long position, long length)
        {
            if (stream.Position != stream.Length)
            {
                stream.Seek(0L, SeekOrigin.End);
            }
            stream.WriteByte(1);
            WriteInt(stream, tableId);
            WriteInt(stream, columnId);
            WriteLong(stream, rowId);
            WriteLong(stream, version);
            var dataPosition = stream.Position;
            WriteLong(stream, position);
            WriteLong(stream, length);
            var table = GetTable(session.DatabaseFile);
            table.Assign(new ColumnLayout(tableId, columnId, rowId, version, position, length), dataPosition);
        }

        /// <summary>
        /// Walks tagged records from the current position. A callback returning false stops the
        /// scan. After each callback the stream is re-seeked past the fixed body, 20 bytes for tag
        /// 0 and 40 for tag 1, so callbacks may read freely without breaking the walk.
        /// </summary>
        private static void ScanRecords(IStorageStream stream, Func<IStorageStream, bool> onEntry, Func<IStorageStream, bool> onRecord)
        {
            var length = stream.Length;
            var proceed = true;
            while (stream.Position < length && proceed != false)
            {
                long position;
                // A byte other than 0 or 1 matches no case and the loop moves on one byte.
                switch ((byte)stream.ReadByte())
                {
                    case 0:
                        position = stream.Position;
                        if (onEntry != null) proceed = onEntry(stream);
                        stream.Seek(position + 20L, SeekOrigin.Begin);
                        break;

                    case 1:
                        position = stream.Position;
                        if (onRecord != null) proceed = onRecord(stream);
                        stream.Seek(position + 40L, SeekOrigin.Begin);
                        break;
                }
            }
        }

        /// <summary>
        /// Seeks to the first record past the header, so the header tables must already be read or
        /// written. The reader's callbacks fill a fresh index that is then returned.
        /// </summary>
        private RecordIndex LoadTable(IStorageStream stream)
        {
            var reader = new IndexReader { owner = this, entryReader = new RecordIndex() };
            stream.Seek(ComputeHeaderSize(), SeekOrigin.Begin);
            ScanRecords(stream, reader.ReadIndexEntry, reader.ReadIndexEntryWithPosition);
            return reader.entryReader;
        }

        private int CountRows(int tableId)
        {
            var table = GetTable(session.DatabaseFile);
            return table.GetReadings(tableId).Count;
        }

        /// <summary>
        /// index is zero-based among matching slots in GetSlots order; 0 returns the first match
        /// and an index past the last returns null.
        /// </summary>
        private ColumnLayout FindRecord(int tableId, int columnId, long rowId, long index)
        {
            var matcher = new ExactKeyMatcher { tableId = tableId, columnId = columnId, rowId = rowId };
            if (freeBlocks.Any(matcher.MatchesRecord))
            {
                return null;
            }
            var i = 0;
            foreach (var slot in GetTable(session.DatabaseFile).GetSlots().Where(matcher.MatchesEntry))
            {
                if (i++ == index)
                    return slot.GetAddress();
            }
            return null;
        }

        /// <summary>
        /// Returns an empty list, not null, when a freeBlocks entry matches or nothing is found.
        /// </summary>
        private List<ColumnLayout> FindRecords(int tableId, int columnId, long rowId)
        {
            var context = new FindRecordsContext { tableKey = tableId, columnKey = columnId, rowKey = rowId };
            var records = new List<ColumnLayout>();
            if (freeBlocks.Any(context.MatchesRecord))
            {
                return records;
            }
            foreach (var slot in GetTable(session.DatabaseFile).GetSlots().Where(context.MatchesEntry))
            {
                records.Add(slot.GetAddress());
            }
            return records;
        }

        /// <summary>
        /// A match in freeBlocks is removed from that list and reported as true; otherwise the
        /// result only tells whether the index holds a matching slot.
        /// </summary>
        private bool RemoveRecord(int tableId, int columnId, long rowId, long version)
        {
            var matcher = new FullKeyMatcher { tableNumber = tableId, columnNumber = columnId, rowNumber = rowId, versionNumber = version };
            var record = freeBlocks.FirstOrDefault(matcher.MatchesRecord);
            if (record != null)
            {
                freeBlocks.Remove(record);
                return true;
            }
            var slots = GetTable(session.DatabaseFile).GetSlots().Where(matcher.MatchesEntry);
            return slots.Any();
        }

        /// <summary>
        /// Adds the address of each matching index slot to freeBlocks, skipping any that an
        /// existing entry already matches, so repeated calls add no duplicates.
        /// </summary>
        private void AddFreeBlocks(int tableId, int columnId, long rowId)
        {
            var context = new AddFreeContext { tableCode = tableId, columnCode = columnId, rowCode = rowId };
            foreach (var slot in GetTable(session.DatabaseFile).GetSlots().Where(context.MatchesEntry))
            {
                var blockContext = new AddFreeBlockContext { partialKey = context, parentEntry = slot };
                if (!freeBlocks.Where(blockContext.MatchesRecord).Any())
                {
                    freeBlocks.Add(blockContext.parentEntry.GetAddress());
                }
            }
        }

        /// <summary>
        /// Uses the same pattern as AddFreeBlocks: each matching slot's address is added once
        /// unless freeBlocks already holds a matching entry.
        /// </summary>
        private void ReleaseBlocks(int tableId, int columnId, long rowId)
        {
            var matcher = new NodeKeyMatcher { nodeTable = tableId, nodeColumn = columnId, nodeRow = rowId };
            foreach (var slot in GetTable(session.DatabaseFile).GetSlots().Where(matcher.MatchesEntry))
            {
                var childMatcher = new ChildNodeMatcher { nodeKey = matcher, entryNode = slot };
                if (!freeBlocks.Where(childMatcher.MatchesRecord).Any())
                {
                    freeBlocks.Add(childMatcher.entryNode.GetAddress());
                }
            }
        }

        #endregion Private Helpers
    }
}
