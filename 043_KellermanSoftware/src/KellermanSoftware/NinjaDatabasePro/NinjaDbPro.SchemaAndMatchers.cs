/*
 * Adds paging, schema and index queries and disposal to NinjaDbPro, along with small private
 * classes whose instance fields carry the values a predicate or per-record callback needs. Public
 * reads take the static syncLock, check tableIds for the requested type, and read entries through
 * an IStorageReader opened on storageStream. The walker classes take header values either from the
 * input stream or, when context.encoder or currentRecord is set, from those objects. They record
 * moved or deferred rows in pageMap dictionaries keyed by table id and then row id. The reflection
 * caches and syncLock are static, so every NinjaDbPro instance in the process shares them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using App.Indexing;
// ReSharper disable RedundantNameQualifier
// ReSharper disable RedundantCheckBeforeAssignment


namespace KellermanSoftware.NinjaDatabasePro
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Static, so the field list for a CLR type is kept once for all NinjaDbPro instances in
        /// the process.
        /// </summary>
        private static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();
        private static readonly Dictionary<Type, List<PropertyInfo>> propertyCache = new Dictionary<Type, List<PropertyInfo>>();
        /// <summary>
        /// Each of these maps holds at most one PropertyInfo per type, with one map for each role
        /// named in the field.
        /// </summary>
        private static readonly Dictionary<Type, PropertyInfo> keyProperties = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, PropertyInfo> createdDates = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, PropertyInfo> modifiedDates = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, PropertyInfo> flagProperties = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, PropertyInfo> captionFlagProperties = new Dictionary<Type, PropertyInfo>();
        
        /// <summary>
        /// Relationship pairs are kept per type, separately for fields and properties, which is the
        /// same split FieldBinder and PropertyBinder follow.
        /// </summary>
        private static readonly Dictionary<Type, List<KeyValuePair<FieldInfo, Relationship>>> foreignKeyFields = new Dictionary<Type, List<KeyValuePair<FieldInfo, Relationship>>>(); 
        private static readonly Dictionary<Type, List<KeyValuePair<PropertyInfo, Relationship>>> foreignKeyProperties = new Dictionary<Type, List<KeyValuePair<PropertyInfo, Relationship>>>(); 
        
        /// <summary>
        /// Because the lock is static, it serializes paging, schema reads and disposal across all
        /// instances, not only within one database.
        /// </summary>
        private static readonly object syncLock = new object();

        ///<summary>
        ///Read a "page" of records.  This call is similar to LINQ's "Skip()" and "Take()" syntax or MySQL's "LIMIT" clause
        ///This call will return the entire view/nested class structure
        ///</summary>
        public List<T> LoadPageWithChildren<T>(int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            // Page arguments are checked before the lock is taken, so bad input fails without
            // waiting on other callers.
            ValidatePageNumberAndSize(pageNumber, pageSize);

            lock (syncLock)
            {
                // The closed-database check runs inside the lock, so Dispose2, which takes the
                // same lock, cannot run between this check and the read.
                ThrowIfDatabaseClosed();
                List<T> records = new List<T>();
                Type t = typeof(T);

                // A type that was never stored has no table id and gets an empty list rather than
                // an error.
                if (!tableIds.ContainsKey(t))
                {
                    return records;
                }

                IStorageReader reader = OpenReader(storageStream);
                IEnumerable<EntryInfo> entries = reader.GetEntries(tableIds[t]);

                if (!ascending)
                {
                    // Descending order sorts entries by their file offset through GetRowPosition;
                    // ascending keeps the order the reader returns.
                    entries = entries.OrderByDescending<EntryInfo, long>(GetRowPosition<T>);
                }

                // Page numbers count from 1. For example, pageNumber 3 with pageSize 10 skips 20
                // entries and takes up to 10, giving rows 21 to 30. Skip and Take run after
                // ordering, so descending page 1 holds the ten highest offsets.
                entries = entries.Skip((pageNumber - 1) * pageSize).Take(pageSize);

                foreach (EntryInfo entry in entries)
                {
                    // The entry's length and offset tell BytesToType which bytes hold the record.
                    T row = (T) BytesToType(entry.GetLength(), t, entry.GetOffset());

                    //Go fetch a child record if there is a relationship
                    CollectRelatedObjects(row, t, entry.GetOffset());

                    // Rows that BytesToType returned as null are dropped, so a page can hold fewer
                    // than pageSize rows even when more entries exist.
                    if (row != null)
                    {
                        records.Add(row);
                    }
                }

                return records;
            }
        }

        ///<summary>
        ///Get a list of all the tables and properties in the database.  This is a lightweight call and only loads the schema
        ///</summary>
        public List<Table> LoadSchema()
        {
            // Builds one Table per type in tableIds from reflection data and index names alone; no
            // record bytes are read.
            lock (syncLock)
            {
                List<Table> tables = new List<Table>();

                foreach (Type tableType in tableIds.Keys)
                {
                    Table t = new Table();
                    t.TableType = tableType;

                    t.Fields = new List<Field>();
                    // The index list starts with the primary key property name (see
                    // GetIndexNames).
                    t.Indexes = GetIndexNames(tableType);

                    // Fields are listed before properties, each group in the order of its cached
                    // list.
                    foreach (FieldInfo fi in GetCachedFields(tableType))
                    {
                        t.Fields.Add(new Field()
                        {
                            FieldType = fi.FieldType,
                            Name = fi.Name
                        });
                    }

                    foreach (PropertyInfo pi in GetCachedProperties(tableType))
                    {
                        t.Fields.Add(new Field()
                        {
                            FieldType = pi.PropertyType,
                            Name = pi.Name,
                        });
                    }

                    tables.Add(t);
                }

                return tables;
            }
        }

        ///<summary>
        ///Check to see if an index exists on a type
        ///</summary>
        public bool IndexExists<T>(string indexName) where T : class, new()
        {
            return IndexExists(typeof(T), indexName);
        }

        ///<summary>
        ///Check to see if an index exists on a type
        ///</summary>
        public bool IndexExists(Type type, string indexName)
        {
            // A null type, and a null or empty name, both throw ArgumentNullException before any
            // table lookup.
            if (type == null)
                throw new ArgumentNullException("type");

            if (String.IsNullOrEmpty(indexName))
                throw new ArgumentNullException("indexName");

            // An unknown type has no indexes, so the answer is false without calling
            // GetIndexNames.
            if (!tableIds.ContainsKey(type))
                return false;

            // The primary key counts as an index: for a type whose key property is Id,
            // IndexExists(type, "Id") is true. List.Contains compares with default string
            // equality, which is case-sensitive.
            return GetIndexNames(type).Contains(indexName);
        }

        /// <summary>
        /// Get a list of indexes on the specified type
        /// </summary>
        private List<string> GetIndexNames(Type x)
        {
            List<string> indexes = new List<string>();

            // The primary key property name always comes first, followed by the names indexManager
            // keeps for the type's numeric table id.
            indexes.Add(GetPrimaryKeyProperty(x).Name);

            int tableId = GetTypeId(x);
            indexes.AddRange(indexManager.GetIndexNames(tableId));
            
            return indexes;
        }

        public void Dispose()
        {
            // All release work happens in Dispose2(true), under the same lock as the reads.
            Dispose2(true);
        }

         
        /// <summary>
        /// Each stream is closed and then set to null, so a second call finds both null and does
        /// nothing.
        /// </summary>
        private void CloseStreams()
        {
            if (storageStream != null)
            {
                storageStream.Close();
                storageStream = null;
            }

            if (dataStream != null)
            {
                dataStream.Close();
                dataStream = null;
            }
        }

         
        private void Dispose2(bool disposing)
        {
            lock (syncLock)
            { 
                // The context.isCompressed flag guards the whole method. The first call sets it
                // and every later call returns at once, so streams and storage are released only
                // once.
                if (context.isCompressed)
                    return;
                
                if (disposing)
                {
                    CloseStreams();

                    if (context.storage != null)
                        context.storage.Dispose();

                    // Finalization is suppressed only on the disposing path, after the streams and
                    // storage have been released.
                    GC.SuppressFinalize(this);
                }

                // The flag and IsDatabaseOpen are set even when disposing is false, in which case
                // nothing was closed.
                context.isCompressed = true;
                IsDatabaseOpen = false;
            }
        }

         
        /// <summary>
        /// Key selector over a type-to-id pair, usable wherever a delegate over
        /// KeyValuePair&lt;Type, int&gt; is needed.
        /// </summary>
        private static Type GetTableType(KeyValuePair<Type, int> kvp)
        {
            return kvp.Key;
        }

         
        /// <summary>
        /// A field is mapped unless IgnoreColumnAttribute is declared on it directly.
        /// </summary>
        private static bool IsMappedField(FieldInfo fi)
        {
            return fi.GetCustomAttributes(typeof(IgnoreColumnAttribute), false).Count() == 0;
        }

         
        /// <summary>
        /// Properties also need a public setter. GetSetMethod() with no arguments returns null for
        /// a missing or non-public setter, so read-only and private-set properties are left out.
        /// </summary>
        private static bool IsMappedProperty(PropertyInfo pi)
        {
            return pi.GetCustomAttributes(typeof(IgnoreColumnAttribute), false).Count() == 0 && pi.GetSetMethod() != null;
        }

         
        private static long GetRowId(EntryInfo r)
        {
            return r.GetLength();
        }

        private static long GetRowValue<T>(EntryInfo r) where T : class, new()
        {
            return r.GetOffset();
        }

        /// <summary>
        /// This is the sort key for descending pages: the entry's offset.
        /// </summary>
        private static long GetRowPosition<T>(EntryInfo r) where T : class, new()
        {
            return r.GetOffset();
        }

        /// <summary>
        /// Captures a table type and an action so that Matches can act as a predicate over
        /// triggers.
        /// </summary>
        private sealed class TriggerMatcher
        {
            public Type TableType;
            public TriggerAction Action;

            public bool Matches(ITrigger trigger)
            {
                // A trigger with no TriggerType applies to every table. Otherwise its type must
                // equal TableType or be a base class or interface of it, so a trigger typed as
                // object matches any table.
                return
                    trigger.TriggerAction == Action && (trigger.TriggerType == null ||
                                                 (trigger.TriggerType == TableType || trigger.TriggerType.IsAssignableFrom(TableType)));
            }
        }

        private sealed class OffsetValueMatcher
        {
            public long Value;

            public bool Matches(Dictionary<long, long> map)
            {
                // ContainsValue scans every entry in the row map, so the cost grows with the map's
                // size.
                return map.ContainsValue(this.Value);
            }
        }

        /// <summary>
        /// Reads one index record (table id, row id, then a 64-bit value) from input and registers
        /// it with reader.
        /// </summary>
        private sealed class RecordReader
        {
            public IStorageReader reader;
            public NinjaDbPro owner;

            public bool ReadRecord(IStorageStream input)
            {
                int? tableId = null;
                long? rowId = null;
                try
                {
                    tableId = ReadInt32(input);
                    rowId = ReadInt64(input);

                    // C# evaluates arguments left to right, so input.Position is taken before the
                    // final ReadInt64 advances the stream by 8 bytes.
                    reader.AddEntry(tableId.Value, rowId.Value, input.Position, ReadInt64(input));
                }
                catch (EndOfStreamException)
                {
                    // A short read is reported as a truncated record only if both ids were read.
                    // Every path, including truncation, returns true.
                    if (tableId.HasValue && rowId.HasValue)
                        owner.HandleTruncatedRecord(tableId.Value, rowId.Value);
                }

                return true;
            }

            /// <summary>
            /// Reads a header made of a table id, a parent id, a row id, a parent row id and two
            /// 64-bit values.
            /// </summary>
            public bool ReadEntry(IStorageStream input)
            {
                int? parentId = null;
                long? parentRowId = null;
                try
                {
                    var tableId = ReadInt32(input);
                    parentId = ReadInt32(input);
                    var rowId = ReadInt64(input);
                    parentRowId = ReadInt64(input);
                    // The header is registered at the position just before its last two 64-bit
                    // values.
                    var position = input.Position;

                    reader.AddHeader(new FileHeader(tableId, parentId.Value, rowId, parentRowId.Value, ReadInt64(input), ReadInt64(input)), position);
                }
                catch (EndOfStreamException)
                {
                    // Truncation is reported against the parent ids, not the record's own, and
                    // only once both have been read.
                    if (parentId.HasValue && parentRowId.HasValue)
                        owner.HandleTruncatedRecord(parentId.Value, parentRowId.Value);
                }

                return true;
            }
        }

        /// <summary>
        /// From Collect's use of currentRecord, a header's RowCount holds the parent table id,
        /// Offset the row id and Length the parent row id. This matcher requires TableId, RowCount
        /// and Length to equal Page, Slot and Offset, and MatchesRef applies the same test to a
        /// node's header.
        /// </summary>
        private sealed class PageKeyMatcher
        {
            public int Page;
            public int Slot;
            public long Offset;

            public bool Matches(FileHeader header)
            {
                return header.TableId() == this.Page && header.RowCount() == this.Slot && header.Length() == this.Offset;
            }

            public bool MatchesRef(RecordNode node)
            {
                return node.Header().TableId() == this.Page && node.Header().RowCount() == this.Slot && node.Header().Length() == this.Offset;
            }
        }

        /// <summary>
        /// Works like PageKeyMatcher but compares Key with the header's Offset instead of its
        /// Length.
        /// </summary>
        private sealed class RowKeyMatcher
        {
            public int Page;
            public int Slot;
            public long Key;

            public bool Matches(FileHeader header)
            {
                return header.TableId() == this.Page && header.RowCount() == this.Slot && header.Offset() == this.Key;
            }

            public bool MatchesRef(RecordNode node)
            {
                return node.Header().TableId() == this.Page && node.Header().RowCount() == this.Slot && node.Header().Offset() == this.Key;
            }
        }

        /// <summary>
        /// All four header values must equal the fields, so only headers with exactly these ids
        /// qualify.
        /// </summary>
        private sealed class FullKeyMatcher
        {
            public int Page;
            public int Slot;
            public long Key;
            public long Value;

            public bool Matches(FileHeader header)
            {
                return header.TableId() == this.Page && header.RowCount() == this.Slot && header.Offset() == this.Key && header.Length() == this.Value;
            }

            public bool MatchesRef(RecordNode node)
            {
                return node.Header().TableId() == this.Page && node.Header().RowCount() == this.Slot && node.Header().Offset() == this.Key &&
                       node.Header().Length() == this.Value;
            }
        }

        /// <summary>
        /// A three-value test on a node's header that leaves Length free.
        /// </summary>
        private sealed class KeyTripleMatcher
        {
            public int Page;
            public int Slot;
            public long Key;

            public bool Matches(RecordNode node)
            {
                return node.Header().TableId() == this.Page && node.Header().RowCount() == this.Slot && node.Header().Offset() == this.Key;
            }
        }

        /// <summary>
        /// Takes TableId, RowCount and Offset from KeyMatcher and Length from Reference's header,
        /// so a header matches only if it also agrees with the reference node on Length. Both
        /// fields must be set before Matches is called.
        /// </summary>
        private sealed class CompositeKeyMatcher
        {
            public KeyTripleMatcher KeyMatcher;
            public RecordNode Reference;

            public bool Matches(FileHeader header)
            {
                return header.TableId() == this.KeyMatcher.Page && header.RowCount() == this.KeyMatcher.Slot && header.Offset() == this.KeyMatcher.Key && header.Length() == this.Reference.Header().Length();
            }
        }

        /// <summary>
        /// Here Key is compared with the header's Length.
        /// </summary>
        private sealed class PositionMatcher
        {
            public int Page;
            public int Slot;
            public long Key;

            public bool Matches(RecordNode node)
            {
                return node.Header().TableId() == this.Page && node.Header().RowCount() == this.Slot && node.Header().Length() == this.Key;
            }
        }

        /// <summary>
        /// Takes TableId, RowCount and Length from Criteria and Offset from Reference's header.
        /// </summary>
        private sealed class PositionKeyMatcher
        {
            public PositionMatcher Criteria;
            public RecordNode Reference;

            public bool Matches(FileHeader header)
            {
                return header.TableId() == this.Criteria.Page && header.RowCount() == this.Criteria.Slot && header.Offset() == this.Reference.Header().Offset() &&
                       header.Length() == this.Criteria.Key;
            }
        }

        /// <summary>
        /// Holds the per-record callbacks over the index streams. Visit decides for each entry
        /// whether to skip it, defer it into pageMap, or copy it at once into stream with
        /// CopyRecord. Collect gathers headers into entries and substitutes offsets from
        /// offsetCache.
        /// </summary>
        private sealed class PageWalker
        {
            public Dictionary<int, Dictionary<long, long>> pageMap;
            public List<FileHeader> entries;
            public NinjaDbPro owner;
            public IStorageStream stream;

            public bool Visit(IStorageStream input)
            {
                // With an encoder present, the table id comes from GetWidth; otherwise 4 bytes are
                // read from input.
                int tableId = this.owner.context.encoder == null ? ReadInt32(input) : this.owner.context.encoder.GetWidth();
                var tableType = this.owner.GetTypeForId(tableId);
                // A table id found in context.positions is skipped. Only when it is first in that
                // list does the walk advance context.position and fire AfterDelete with row id 0.
                var index = this.owner.context.positions.IndexOf(tableId);

                if (index >= 0)
                {
                    if (index == 0)
                    {
                        this.owner.context.position++;
                        this.owner.FireTrigger((Type) tableType, 0, TriggerAction.AfterDelete);
                    }

                    return true;
                }

                long rowId = this.owner.context.encoder == null ? ReadInt64(input) : this.owner.context.encoder.GetOffset();
                long? offset = null;
                // An offset held in offsetCache for this table and row is used in place of the
                // stored one.
                if (this.owner.offsetCache.ContainsKey(tableId) && this.owner.offsetCache[tableId].ContainsKey(rowId))
                {
                    offset = this.owner.offsetCache[tableId][rowId];
                }

                if (!offset.HasValue)
                {
                    offset = this.owner.context.encoder == null ? ReadInt64(input) : this.owner.context.encoder.GetLength();
                }

                // Rows listed in pendingInserts for their own table are skipped with an
                // AfterDelete trigger. Rows whose table has an ancestor with pending entries are
                // deferred into pageMap with their offset: for example, table 5, row 9 at offset
                // 400 becomes pageMap[5][9] = 400.
                if (this.owner.pendingInserts.Count > 0)
                {
                    if (this.owner.pendingInserts.ContainsKey(tableId) && this.owner.pendingInserts[tableId].Contains(rowId))
                    {
                        this.owner.context.position++;
                        this.owner.FireTrigger((Type) tableType, rowId, TriggerAction.AfterDelete);
                        return true;
                    }

                    foreach (int ancestorId in this.owner.GetAncestorTables(tableId))
                    {
                        if (this.owner.pendingInserts.ContainsKey(ancestorId))
                        {
                            // Dictionary.Add throws ArgumentException if the same row id is
                            // deferred twice for one table.
                            if (pageMap.ContainsKey(tableId))
                                pageMap[tableId].Add(rowId, offset.Value);
                            else
                                pageMap.Add(tableId, new Dictionary<long, long>() {{rowId, offset.Value}});
                            return true;
                        }
                    }
                }

                // Every row that was not skipped or deferred is copied immediately.
                this.owner.CopyRecord(this.stream, tableId, rowId, offset.Value);
                return true;
            }

            /// <summary>
            /// Reads a six-value header, or takes it from currentRecord. The header is dropped when
            /// its table is in context.positions or its parent row is pending in pendingInserts.
            /// </summary>
            public bool Collect(IStorageStream input)
            {
                int tableId = this.owner.currentRecord == null ? ReadInt32(input) : this.owner.currentRecord.TableId();

                if (this.owner.context.positions.Contains(tableId))
                {
                    return true;
                }

                int parentId = this.owner.currentRecord == null ? ReadInt32(input) : this.owner.currentRecord.RowCount();
                long rowId = this.owner.currentRecord == null ? ReadInt64(input) : this.owner.currentRecord.Offset();
                long parentRowId = this.owner.currentRecord == null ? ReadInt64(input) : this.owner.currentRecord.Length();

                if (this.owner.pendingInserts.ContainsKey(parentId) && this.owner.pendingInserts[parentId].Contains(parentRowId))
                {
                    return true;
                }

                long first = this.owner.currentRecord == null ? ReadInt64(input) : this.owner.currentRecord.Capacity();
                long second = this.owner.currentRecord == null ? ReadInt64(input) : this.owner.currentRecord.Checkpoint();

                // Cached offsets replace the stored pair: first is looked up by the row's own
                // table and row id, second by the parent table and parent row id.
                if (this.owner.offsetCache.ContainsKey(tableId) && this.owner.offsetCache[tableId].ContainsKey(rowId))
                {
                    first = this.owner.offsetCache[tableId][rowId];
                }

                if (this.owner.offsetCache.ContainsKey(parentId) && this.owner.offsetCache[parentId].ContainsKey(parentRowId))
                {
                    second = this.owner.offsetCache[parentId][parentRowId];
                }

                entries.Add(new FileHeader(tableId, parentId, rowId, parentRowId, first, second));
                return true;
            }
        }

        /// <summary>
        /// Holds one pageMap entry so that a matcher can read the current table id and its row map.
        /// </summary>
        private sealed class PageEntryHolder
        {
            public KeyValuePair<int, Dictionary<long, long>> PageEntry;
        }

        private sealed class ValueMatcher
        {
            public PageEntryHolder Holder;
            public PageWalker Walker;
            public long Key;

            /// <summary>
            /// Matches a header whose parent table id (RowCount) equals the held entry's key and
            /// whose Length equals Key. Walker is not read here.
            /// </summary>
            public bool Matches(FileHeader header)
            {
                int rowCount = header.RowCount();
                var entry = this.Holder.PageEntry;

                return rowCount == entry.Key && header.Length() == this.Key;
            }
        }

        private sealed class RecordEqualityMatcher
        {
            public PageWalker Walker;
            public FileHeader Target;

            /// <summary>
            /// Requires all four header values to equal Target's; Walker is not read.
            /// </summary>
            public bool Matches(FileHeader header)
            {
                return header.TableId() == this.Target.TableId() && header.RowCount() == this.Target.RowCount() && header.Offset() == this.Target.Offset() &&
                       header.Length() == this.Target.Length();
            }
        }

        /// <summary>
        /// Reverse lookup that finds the type-to-id pair holding a given table id.
        /// </summary>
        private sealed class TableIdMatcher
        {
            public int TableId;

            public bool Matches(KeyValuePair<Type, int> pair)
            {
                return pair.Value == this.TableId;
            }
        }

        /// <summary>
        /// Matches every child header of one parent: RowCount must equal the parent table id and
        /// Length the parent row id.
        /// </summary>
        private sealed class PageRowMatcher
        {
            public int Page;
            public long Key;

            public bool Matches(FileHeader header)
            {
                return header.RowCount() == this.Page && header.Length() == this.Key;
            }
        }

        private sealed class RowMatcher
        {
            public PageRowMatcher PageRow;
            public FileHeader Target;

            /// <summary>
            /// A header matches when its parent table and parent row equal Target's table id and
            /// row id, that is, when it is a child of Target. PageRow is not read here.
            /// </summary>
            public bool Matches(FileHeader header)
            {
                return header.RowCount() == this.Target.TableId() && header.Length() == this.Target.Offset();
            }
        }

        /// <summary>
        /// Bundles the reader and the owning database that ReorderWalker's callbacks share.
        /// </summary>
        private sealed class DeleteContext
        {
            public IStorageReader Reader;
            public NinjaDbPro Owner;
        }

        /// <summary>
        /// Wraps the output stream in a reference so that every holder sees the same current
        /// stream.
        /// </summary>
        private sealed class StreamHolder
        {
            public IStorageStream Stream;
        }

        /// <summary>
        /// Visit copies each record from dataStream into StreamHolder.Stream and repoints its index
        /// entry at the new position. Collect then rewrites the header positions of moved rows from
        /// pageMap.
        /// </summary>
        private sealed class ReorderWalker
        {
            public StreamHolder StreamHolder;
            public DeleteContext Context;
            public Dictionary<int, Dictionary<long, long>> pageMap;

            public bool Visit(IStorageStream input)
            {
                int tableId = this.Context.Owner.context.encoder == null ? ReadInt32(input) : this.Context.Owner.context.encoder.GetWidth();
                long rowId = this.Context.Owner.context.encoder == null ? ReadInt64(input) : this.Context.Owner.context.encoder.GetOffset();
                long oldPosition = this.Context.Owner.context.encoder == null ? ReadInt64(input) : this.Context.Owner.context.encoder.GetLength();
                // newPosition is read before SaveRecord writes, so it is where the copied record
                // begins.
                long newPosition = this.StreamHolder.Stream.Position;
                this.Context.Owner.dataStream.Seek(oldPosition, SeekOrigin.Begin);
                this.Context.Owner.SaveRecord(this.StreamHolder.Stream, this.Context.Owner.DecodeRecordBytes(this.Context.Owner.dataStream), true, false);

                // Equal positions mean the record did not move, so the index and pageMap stay as
                // they are.
                if (newPosition == oldPosition)
                {
                    return true;
                }

                if (this.Context.Owner.context.encoder == null)
                {
                    // The last value read was the 8-byte old position, so seeking back 8 bytes
                    // overwrites exactly that field.
                    input.Seek(-8, SeekOrigin.Current);
                    WriteInt64(input, newPosition);
                }
                else
                {
                    // With an encoder, both the stored link and the reader's in-memory entry are
                    // updated to the new position.
                    var linkPosition = this.Context.Reader.FindEntryPosition(this.Context.Owner.context.encoder.GetWidth(), this.Context.Owner.context.encoder.GetOffset());
                    if (linkPosition.HasValue)
                        this.Context.Owner.WriteOffset(linkPosition.Value, newPosition);

                    this.Context.Reader.SetEntryPosition(this.Context.Owner.context.encoder.GetWidth(), this.Context.Owner.context.encoder.GetOffset(), newPosition);
                }

                // Only rows of tables with relations are recorded, for Collect to repoint the
                // headers that point at them.
                if (this.Context.Owner.HasRelations(tableId))
                {
                    if (this.pageMap.ContainsKey(tableId))
                        this.pageMap[tableId].Add(rowId, newPosition);
                    else
                        this.pageMap.Add(tableId, new Dictionary<long, long>() {{rowId, newPosition}});
                }

                return true;
            }

            /// <summary>
            /// Rewrites a header's two stored positions from pageMap: the first for the row itself,
            /// the second for its parent row.
            /// </summary>
            public bool Collect(IStorageStream input)
            {
                int tableId = this.Context.Owner.currentRecord == null ? ReadInt32(input) : this.Context.Owner.currentRecord.TableId();
                int parentId = this.Context.Owner.currentRecord == null ? ReadInt32(input) : this.Context.Owner.currentRecord.RowCount();
                var rowId = this.Context.Owner.currentRecord == null ? ReadInt64(input) : this.Context.Owner.currentRecord.Offset();
                var parentRowId = this.Context.Owner.currentRecord == null ? ReadInt64(input) : this.Context.Owner.currentRecord.Length();

                if (this.pageMap.ContainsKey(tableId) && this.pageMap[tableId].ContainsKey(rowId))
                {
                    var newPosition = this.pageMap[tableId][rowId];
                    if (this.Context.Owner.currentRecord == null)
                    {
                        // Without currentRecord, the four ids (24 bytes) have just been read, so
                        // input sits on the first position and this write replaces it.
                        WriteInt64(input, newPosition);
                    }
                    else
                    {
                        var linkPosition = this.Context.Reader.FindHeaderPosition(this.Context.Owner.currentRecord);

                        if (linkPosition.HasValue)
                            this.Context.Owner.WriteLink(linkPosition.Value, newPosition, true);

                        this.Context.Owner.currentRecord.SetCapacity(newPosition);
                    }
                }

                if (this.pageMap.ContainsKey(parentId) && this.pageMap[parentId].ContainsKey(parentRowId))
                {
                    var newPosition = this.pageMap[parentId][parentRowId];
                    if (this.Context.Owner.currentRecord == null)
                    {
                        // If the first position was not rewritten, input skips its 8 bytes so that
                        // this write lands on the second. If it was rewritten, that write already
                        // left input there.
                        if (!(this.pageMap.ContainsKey(tableId) && this.pageMap[tableId].ContainsKey(rowId)))
                            input.Seek(8, SeekOrigin.Current);
                        WriteInt64(input, newPosition);
                    }
                    else
                    {
                        var linkPosition = this.Context.Reader.FindHeaderPosition(this.Context.Owner.currentRecord);

                        if (linkPosition.HasValue)
                            this.Context.Owner.WriteLink(linkPosition.Value, newPosition, false);

                        this.Context.Owner.currentRecord.SetCheckpoint(newPosition);
                    }
                }

                return true;
            }
        }

        private sealed class TableRelationFilter
        {
            public int Page;
            public long Key;

            /// <summary>
            /// Matches selects a node by its own table id and row id, while MatchesRef selects
            /// nodes whose parent is that table and row.
            /// </summary>
            public bool Matches(RecordNode node)
            {
                return node.Header().TableId() == this.Page && node.Header().Offset() == this.Key;
            }

            public bool MatchesRef(RecordNode node)
            {
                return node.Header().RowCount() == this.Page && node.Header().Length() == this.Key;
            }
        }

        private sealed class ChildTableFilter
        {
            public int Id;

            /// <summary>
            /// True when the list contains Id.
            /// </summary>
            public bool Contains2(List<int> ids)
            {
                return ids.Contains(this.Id);
            }
        }

        private sealed class PropertyBinder
        {
            public KeyValuePair<PropertyInfo, Relationship> Relationship;

            /// <summary>
            /// Requires NodeType to equal the property's declared type exactly; a derived type does
            /// not match.
            /// </summary>
            public bool Matches(RelationNode node)
            {
                Type nodeType = node.NodeType();
                var relationship = this.Relationship;
                return nodeType == relationship.Key.PropertyType;
            }
        }

        private sealed class FieldBinder
        {
            public KeyValuePair<FieldInfo, Relationship> Relationship;

            /// <summary>
            /// Field counterpart of PropertyBinder: compares against the field's declared type.
            /// </summary>
            public bool Matches(RelationNode node)
            {
                return node.NodeType() == this.Relationship.Key.FieldType;
            }
        }

        private sealed class PropertyNameMatcher
        {
            public PropertyInfo Property;

            /// <summary>
            /// Expects split name parts with the member name at index 1; an array with fewer than
            /// two parts throws IndexOutOfRangeException.
            /// </summary>
            public bool Matches(string[] parts)
            {
                return parts[1] == this.Property.Name;
            }
        }

        private sealed class FieldNameMatcher
        {
            public FieldInfo Field;

            /// <summary>
            /// Field counterpart of PropertyNameMatcher, with the same two-part requirement.
            /// </summary>
            public bool Matches(string[] parts)
            {
                return parts[1] == this.Field.Name;
            }
        }

        private sealed class EntityNode2<T> where T : class, new()
        {
            public TableDefinition Column;

            /// <summary>
            /// Compares the definition's RowType and RowDefault with Column's SchemaType and
            /// SchemaDefault; T plays no part in the test.
            /// </summary>
            public bool Matches(TableDefinition definition)
            {
                return definition.RowType() == this.Column.SchemaType() && definition.RowDefault() == this.Column.SchemaDefault();
            }
        }
    }
}
