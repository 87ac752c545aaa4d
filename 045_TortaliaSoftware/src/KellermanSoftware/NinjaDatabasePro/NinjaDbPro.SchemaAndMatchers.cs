/*
 * Pages stored records of one type into objects, reports the schema and index names of registered
 * types, closes the database's streams, and defines small predicate and visitor classes used over
 * record headers, parent-child link entries and column mappings. The reflection caches are static
 * dictionaries keyed by Type, so every instance shares them. Paging, schema loading and release
 * take the static syncRoot lock. The visitor classes read fixed-width entries from a storage
 * stream, or take the same values from the owner's currentTable or schema.Layout when those are
 * set. Those values are routed into a RelationIndex, offset maps or the owner's append and track
 * methods. During compaction, CopyRecord fills movedOffsets, and UpdateLinks only rewrites link
 * offsets that appear in that map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Caching;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// An object oriented database with indexing
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Private Fields
        /// <summary>
        /// A cache of public fields to speed up performance
        /// </summary>
        private static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();
        /// <summary>
        /// A cache of public properties to speed up performance
        /// </summary>
        private static readonly Dictionary<Type, List<PropertyInfo>> propertyCache = new Dictionary<Type, List<PropertyInfo>>();
        /// <summary>
        /// Cache of key properties
        /// </summary>
        private static readonly Dictionary<Type, PropertyInfo> keyPropertyCache = new Dictionary<Type, PropertyInfo>();
        /// <summary>
        /// Cache of created date properties
        /// </summary>
        private static readonly Dictionary<Type, PropertyInfo> createdDateCache = new Dictionary<Type, PropertyInfo>();
        /// <summary>
        /// Cache of modified date properties
        /// </summary>
        private static readonly Dictionary<Type, PropertyInfo> modifiedDateCache = new Dictionary<Type, PropertyInfo>();
        /// <summary>
        /// Cache of child key properties
        /// </summary>
        private static readonly Dictionary<Type, PropertyInfo> childKeyCache = new Dictionary<Type, PropertyInfo>();
        /// <summary>
        /// Cache of active flag properties
        /// </summary>
        private static readonly Dictionary<Type, PropertyInfo> activeFlagCache = new Dictionary<Type, PropertyInfo>();
        /// <summary>
        /// Cache of public fields with a relationship 
        /// </summary>
        private static readonly Dictionary<Type, List<KeyValuePair<FieldInfo, Relationship>>> fieldRelationCache = new Dictionary<Type, List<KeyValuePair<FieldInfo, Relationship>>>();
        /// <summary>
        /// Cache of public properties with a relationship 
        /// </summary>
        private static readonly Dictionary<Type, List<KeyValuePair<PropertyInfo, Relationship>>> foreignKeyCache = new Dictionary<Type, List<KeyValuePair<PropertyInfo, Relationship>>>();
        /// <summary>
        /// Synchronizes access to the database
        /// </summary>
        private static readonly object syncRoot = new object();
        #endregion
        #region Public Methods

        /// <summary>
        /// Reads a list of records with a relationship
        /// </summary>
        /// <typeparam name="T">The class type</typeparam>
        /// <param name="pageNumber">The page number 1 based</param>
        /// <param name="pageSize">The number of records on a page</param>
        /// <param name="ascending">True if ascending, false if descending</param>
        /// <returns></returns>
        public List<T> LoadPageWithChildren<T>(int pageNumber, int pageSize, bool ascending) where T : class,new()
        {
            // The arguments are checked before the lock is taken, so bad input throws without
            // blocking other callers; for example, pageNumber 0 throws at once.
            ValidatePageArguments(pageNumber, pageSize);

            lock (syncRoot)
            {
                // The open check runs inside the same lock that ReleaseResources takes, so the
                // streams cannot be closed between this check and the reads below.
                EnsureOpen();

                List<T> records = new List<T>();
                Type tableType = typeof(T);

                // A type that was never registered in tableIds yields an empty list rather than an
                // error.
                if (tableIds.ContainsKey(tableType))
                {
                    // The relation index is rebuilt from storageStream on every call, then
                    // narrowed to the headers of this table's id.
                    RelationIndex relationIndex = LoadTable(storageStream);
                    IEnumerable<ExpiringEntry> recordHeaders = relationIndex.GetRecords(tableIds[tableType]);

                    // Ascending keeps the order that GetRecords returns; only the descending case
                    // sorts, by each header's Start through GetRecordKey.
                    if (!ascending)
                    {
                        recordHeaders = recordHeaders.OrderByDescending<ExpiringEntry, long>(GetRecordKey<T>);
                    }
                    // Worked example: pageNumber 3 with pageSize 10 skips 20 headers and takes at
                    // most 10, i.e. the 21st to 30th; a page beyond the end yields an empty list.
                    recordHeaders = recordHeaders.Skip((pageNumber - 1) * pageSize).Take(pageSize);

                    foreach (ExpiringEntry recordHeader in recordHeaders)
                    {
                        T record = (T)LoadRecord(recordHeader.End, tableType, recordHeader.Start);
                        CascadeSave(record, tableType, recordHeader.Start);
                        // Only non-null results are kept, so a page can hold fewer than pageSize
                        // records even when enough headers exist.
                        if (record != null)
                        {
                            records.Add(record);
                        }
                    }
                }

                return records;
            }
        }

        /// <summary>
        /// Verifies the paging arguments
        /// </summary>
        private void ValidatePageArguments(int pageNumber, int pageSize)
        {
            // Pages are 1-based, so zero or a negative number throws ArgumentOutOfRangeException;
            // pageNumber is checked before pageSize.
            if(pageNumber <=0)
            {
                throw new ArgumentOutOfRangeException(NinjaDbProException.GetPooledString(pageSize, 4, 1769833972, pageNumber), Schema.ReadCachedString(14L, null, 1830342388, 3));
            }

            // A page size below 1 is rejected here; zero would otherwise make Take return nothing
            // at all.
            if (pageSize <= 0)
            {
                throw new ArgumentOutOfRangeException(NinjaDbProException.GetPooledString(9, 6, 1769833955, pageNumber), Schema.ReadCachedString(8L, null, 1830342170, 2));
            }
        }

        /// <summary>
        /// Reads the database schema from the file
        /// </summary>
        public List<Table> LoadSchema()
        {
            // Builds one Table per registered type. It does not call EnsureOpen, and it reads only
            // tableIds, the reflection caches and the index names.
            lock (syncRoot)
            {
                List<Table> tables = new List<Table>();

                foreach (Type type in tableIds.Keys)
                {
                    Table table = new Table
                                  {
                                      TableType = type, 
                                      Fields = new List<Field>(), 
                                      Indexes = GetIndexNames(type)
                                  };

                    // Cached fields are added before cached properties, so each table's Fields
                    // list holds all of its fields first, then all of its properties.
                    foreach (var field in GetCachedFields(type))
                    {
                        table.Fields.Add(new Field {FieldType = field.FieldType, Name = field.Name});
                    }

                    foreach (var property in GetCachedProperties(type))
                    {
                        table.Fields.Add(new Field {Name = property.Name, FieldType = property.PropertyType});
                    }

                    tables.Add(table);
                }

                return tables;
            }
        }

        /// <summary>
        /// True if the index exists for the type 
        /// </summary>
        /// <typeparam name="T">The class type</typeparam>
        /// <param name="indexName">The index name</param>
        /// <returns></returns>
        public bool IndexExists<T>(string indexName) where T : class,new()
        {
            // The generic overload just forwards typeof(T) to the Type-based check, so both
            // overloads share the same null and empty rules.
            return IndexExists(typeof (T), indexName);
        }

        /// <summary>
        /// True if the index exists for the type 
        /// </summary>
        /// <param name="type">The class type</param>
        /// <param name="indexName">The index name</param>
        /// <returns></returns>
        public bool IndexExists(Type type, string indexName)
        {
            // A null type throws ArgumentNullException; a null or empty index name is rejected the
            // same way.
            if (type == null)
            {
                throw new ArgumentNullException(FileDatabase.DecodeString('ñ', 1473339679, 6, 'o'));
            }
            
            if (string.IsNullOrEmpty(indexName))
            {
                throw new ArgumentNullException(RecordConstraintValidator.DecodeString('Ã', 16, 0, 2029131039));
            }

            // An unregistered type answers false without calling GetIndexNames, which would
            // otherwise look up its primary key and table id.
            if (!tableIds.ContainsKey(type))
            {
                return false;
            }

            // List.Contains uses default string equality, which is exact and case-sensitive. The
            // primary key name counts as an index, so asking for the key property's own name
            // returns true.
            return GetIndexNames(type).Contains(indexName);
        }

        /// <summary>
        /// Closes the database
        /// </summary>
        public void Dispose()
        {
            // Calls ReleaseResources with disposing set to true; after the first call isClosed is
            // set, so later calls return at once.
            ReleaseResources(true);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Gets a list of indexes for a table
        /// </summary>
        /// <param name="t">The type</param>
        private List<string> GetIndexNames(Type t)
        {
            // The primary key's name always comes first, followed by the change log's index names
            // for the table's id; duplicates are not removed.
            List<string> response = new List<string> {GetPrimaryKey(t).Name};

            int tableId = GetTableId(t);
            response.AddRange(changeLog.GetIndexNames(tableId));

            return response;
        }

        /// <summary>
        /// Closes the streams
        /// </summary>
        private void CloseStorage()
        {
            // Each stream reference is set to null after closing, so a second call skips streams
            // that are already closed.
            if (storageStream != null)
            {
                storageStream.Close();
                storageStream = null;
            }

            // The schema's data stream is closed separately from storageStream; either one may
            // already be null.
            if (schema.DataStream != null)
            {
                schema.DataStream.Close();
                schema.DataStream = null;
            }
        }

        /// <summary>
        /// Releases the streams and marks the database closed
        /// </summary>
        private void ReleaseResources(bool disposing)
        {
            lock (syncRoot)
            {
                // Once closed, the method returns early, which makes repeated Dispose calls
                // harmless.
                if (isClosed)
                {
                    return;
                }

                // Only the disposing path closes the streams, disposes schema.Storage if there is
                // one, and suppresses finalization; the flags below are set on both paths.
                if (disposing)
                {
                    CloseStorage();

                    if (schema.Storage != null)
                    {
                        schema.Storage.Dispose();
                    }

                    //No finalizer needed
                    GC.SuppressFinalize(this);
                }

                // Both flags are set under the lock, so callers that check IsDatabaseOpen see the
                // change together with the closed streams.
                isClosed = true;
                IsDatabaseOpen = false;
            }
        }

        /// <summary>
        /// Projects a type-to-table-id pair onto its type.
        /// </summary>
        private static Type GetTableKey(KeyValuePair<Type, int> pair)
        {
            return pair.Key;
        }

        /// <summary>
        /// A field counts as a column unless IgnoreColumnAttribute is placed directly on it;
        /// inherited attributes are not consulted because inherit is false.
        /// </summary>
        private static bool IsColumnField(FieldInfo field)
        {
            return field.GetCustomAttributes(typeof(IgnoreColumnAttribute), false).Count() == 0;
        }

        /// <summary>
        /// GetSetMethod() without arguments returns only a public setter, so read-only properties
        /// and properties with a non-public setter are not column properties, even when they are
        /// not ignored.
        /// </summary>
        private static bool IsWritableColumnProperty(PropertyInfo property)
        {
            return property.GetCustomAttributes(typeof(IgnoreColumnAttribute), false).Count() == 0 && property.GetSetMethod() != null;
        }

        /// <summary>
        /// Returns the header's End value.
        /// </summary>
        private static long GetRecordId(ExpiringEntry entry)
        {
            return entry.End;
        }

        /// <summary>
        /// Returns the header's Start value; the type argument does not change the result.
        /// </summary>
        private static long GetRecordIdOf<TRecord>(ExpiringEntry entry) where TRecord : class, new()
        {
            return entry.Start;
        }

        /// <summary>
        /// Returns Start, the value the descending page sort in LoadPageWithChildren orders by.
        /// </summary>
        private static long GetRecordKey<TRecord>(ExpiringEntry entry) where TRecord : class, new()
        {
            return entry.Start;
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Pairs a record type with a trigger action and tests whether a given trigger applies to
        /// them.
        /// </summary>
        private sealed class TriggerFilter
        {
            public Type TriggerType;
            public TriggerAction TriggerAction;

            public bool Matches(ITrigger trigger)
            {
                // A trigger matches when its action is equal and its type is null, the same type,
                // or a base type or interface of TriggerType. For example, a trigger declared on a
                // base class also matches a derived record type.
                return trigger.TriggerAction == TriggerAction && (trigger.TriggerType == null || trigger.TriggerType == TriggerType || trigger.TriggerType.IsAssignableFrom(TriggerType));
            }
        }

        /// <summary>
        /// Holds one offset to search for among the values of a key-to-offset map.
        /// </summary>
        private sealed class OffsetFilter
        {
            public long Value;

            public bool ContainsValue(Dictionary<long, long> offsets)
            {
                // Dictionary.ContainsValue searches the values, not the keys, and scans the whole
                // map.
                return offsets.ContainsValue(Value);
            }
        }

        /// <summary>
        /// Reads raw header and link entries from a stream into pageSink. When an entry ends early,
        /// it reports the entry's table id and key to the owner as unused space.
        /// </summary>
        private sealed class RecordReader
        {
            public RelationIndex pageSink;
            public NinjaDbPro owner;

            /// <summary>
            /// A header entry is an Int32 table id, then an Int64 key, then an Int64 value: 20
            /// bytes in all.
            /// </summary>
            public bool ReadPageEntry(IStorageStream stream)
            {
                int? tableId = null;
                long? key = null;

                try
                {
                    tableId = ReadInt32(stream);
                    key = ReadInt64(stream);
                    // C# evaluates arguments left to right, so stream.Position is taken before the
                    // last Int64 is read. The link therefore records where that value sits, 12
                    // bytes into the entry.
                    pageSink.SetLink(tableId.Value, key.Value, stream.Position, ReadInt64(stream));
                }
                catch (EndOfStreamException)
                {
                    // Space is tracked only when the stream ended after both the table id and the
                    // key were read. An entry cut off earlier is dropped silently, and the method
                    // still returns true.
                    if (tableId.HasValue && key.HasValue)
                    {
                        owner.TrackUnusedSpace(tableId.Value, key.Value);
                    }
                }

                return true;
            }

            /// <summary>
            /// A link entry holds a parent table id, a child table id (Int32 each), a parent key, a
            /// child key and two offsets (Int64 each): 40 bytes in all.
            /// </summary>
            public bool ReadLinkEntry(IStorageStream stream)
            {
                int? childTableId = null;
                long? childKey = null;

                try
                {
                    int parentTableId = ReadInt32(stream);
                    childTableId = ReadInt32(stream);
                    long parentKey = ReadInt64(stream);
                    childKey = ReadInt64(stream);
                    // The position is captured after the four id fields, so it marks where the two
                    // offsets start, 24 bytes into the entry.
                    long position = stream.Position;
                    pageSink.LinkEntity(new ListElement(parentTableId, childTableId.Value, parentKey, childKey.Value, ReadInt64(stream), ReadInt64(stream)), position);
                }
                catch (EndOfStreamException)
                {
                    // A truncated link is reported by its child table and child key, and only if
                    // both had been read before the stream ended.
                    if (childTableId.HasValue && childKey.HasValue)
                    {
                        owner.TrackUnusedSpace(childTableId.Value, childKey.Value);
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Selects links by parent table, child table and child key, ignoring the parent key; here
        /// tableId, columnId and rowId stand for those three fields.
        /// </summary>
        private sealed class RecordFinder
        {
            public int tableId;
            public int columnId;
            public long rowId;

            public bool Matches(ListElement element)
            {
                return element.ParentTableId == tableId && element.ChildTableId == columnId && element.ChildKey == rowId;
            }

            public bool MatchesMapping(ColumnMapping mapping)
            {
                return mapping.GetOwner().ParentTableId == tableId && mapping.GetOwner().ChildTableId == columnId && mapping.GetOwner().ChildKey == rowId;
            }
        }

        /// <summary>
        /// Selects every link from one parent row: parent table, child table and parent key must
        /// all match, and the child key is ignored.
        /// </summary>
        private sealed class RecordCollector
        {
            public int tableId;
            public int columnId;
            public long rowId;

            public bool Matches(ListElement element)
            {
                return element.ParentTableId == tableId && element.ChildTableId == columnId && element.ParentKey == rowId;
            }

            public bool MatchesMapping(ColumnMapping mapping)
            {
                return mapping.GetOwner().ParentTableId == tableId && mapping.GetOwner().ChildTableId == columnId && mapping.GetOwner().ParentKey == rowId;
            }
        }

        /// <summary>
        /// Matches a single link exactly: all four of parent table, child table, parent key and
        /// child key must be equal.
        /// </summary>
        private sealed class ExactRowMatcher
        {
            public int tableId;
            public int columnId;
            public long rowId;
            public long valueId;

            public bool Matches(ListElement element)
            {
                return element.ParentTableId == tableId && element.ChildTableId == columnId && element.ParentKey == rowId && element.ChildKey == valueId;
            }

            public bool MatchesMapping(ColumnMapping mapping)
            {
                return mapping.GetOwner().ParentTableId == tableId && mapping.GetOwner().ChildTableId == columnId && mapping.GetOwner().ParentKey == rowId && mapping.GetOwner().ChildKey == valueId;
            }
        }

        /// <summary>
        /// Applies the RecordCollector test, parent table, child table and parent key, to column
        /// mappings only.
        /// </summary>
        private sealed class IndexFilter
        {
            public int tableId;
            public int columnId;
            public long rowId;

            public bool Matches(ColumnMapping mapping)
            {
                return mapping.GetOwner().ParentTableId == tableId && mapping.GetOwner().ChildTableId == columnId && mapping.GetOwner().ParentKey == rowId;
            }
        }

        /// <summary>
        /// Combines the parent coordinates from keyMatch with the child key of relation's owner, so
        /// it finds the link entry that this mapping's owner points at.
        /// </summary>
        private sealed class IndexAdder
        {
            public IndexFilter keyMatch;
            public ColumnMapping relation;

            public bool Matches(ListElement element)
            {
                return element.ParentTableId == keyMatch.tableId && element.ChildTableId == keyMatch.columnId && element.ParentKey == keyMatch.rowId && element.ChildKey == relation.GetOwner().ChildKey;
            }
        }

        /// <summary>
        /// Applies the RecordFinder test, parent table, child table and child key, to column
        /// mappings only.
        /// </summary>
        private sealed class KeyMatcher
        {
            public int tableId;
            public int columnId;
            public long rowId;

            public bool Matches(ColumnMapping mapping)
            {
                return mapping.GetOwner().ParentTableId == tableId && mapping.GetOwner().ChildTableId == columnId && mapping.GetOwner().ChildKey == rowId;
            }
        }

        /// <summary>
        /// Finds a link using keyMatch's tables and child key together with the parent key taken
        /// from mapping's owner.
        /// </summary>
        private sealed class CachedKeyMatcher
        {
            public KeyMatcher keyMatch;
            public ColumnMapping mapping;

            public bool Matches(ListElement element)
            {
                return element.ParentTableId == keyMatch.tableId && element.ChildTableId == keyMatch.columnId && element.ParentKey == mapping.GetOwner().ParentKey && element.ChildKey == keyMatch.rowId;
            }
        }

        /// <summary>
        /// Walks record headers and link entries during a cascading delete. Each record is either
        /// counted as deleted, parked in childCache, or appended to stream, and each surviving link
        /// is gathered into visitedRows.
        /// </summary>
        private sealed class CascadeDeleteWalker
        {
            public Dictionary<int, Dictionary<long, long>> childCache;
            public List<ListElement> visitedRows;
            public NinjaDbPro owner;
            public IStorageStream stream;

            public bool DeleteRecord(IStorageStream source)
            {
                // Header fields come from currentTable when it is set (Count, Start, End for table
                // id, key, offset); otherwise they are read from source in that order.
                int tableId = owner.currentTable == null ? ReadInt32(source) : owner.currentTable.Count;
                Type type = owner.GetTypeById(tableId);
                // A table listed in FreePages is skipped. Only when it is the first entry in that
                // list does the walker bump RecordCount and fire AfterDelete, with key 0.
                int freeIndex = owner.schema.FreePages.IndexOf(tableId);

                if (freeIndex >= 0)
                {
                    if (freeIndex == 0)
                    {
                        owner.schema.RecordCount++;
                        owner.FireTriggers(type, 0, TriggerAction.AfterDelete);
                    }

                    return true;
                }

                long key = owner.currentTable == null ? ReadInt64(source) : owner.currentTable.Start;
                long? offset = null;

                // An offset already recorded in recordOffsets wins over the stored one, and in
                // that case the stored offset is not read from the stream.
                if (owner.recordOffsets.ContainsKey(tableId) && owner.recordOffsets[tableId].ContainsKey(key))
                {
                    offset = owner.recordOffsets[tableId][key];
                }

                if (!offset.HasValue)
                {
                    offset = owner.currentTable == null ? ReadInt64(source) : owner.currentTable.End;
                }

                if (owner.schema.PageOffsets.Count > 0)
                {
                    // A key listed in PageOffsets for its own table counts as deleted: RecordCount
                    // is incremented and AfterDelete fires with that key.
                    if (owner.schema.PageOffsets.ContainsKey(tableId) && owner.schema.PageOffsets[tableId].Contains(key))
                    {
                        owner.schema.RecordCount++;
                        owner.FireTriggers(type, key, TriggerAction.AfterDelete);
                        return true;
                    }

                    // If any ancestor table has entries in PageOffsets, the record is parked in
                    // childCache under its own table id instead of being appended. Dictionary.Add
                    // throws if the same key is parked twice for one table.
                    foreach (int ancestorId in owner.GetAncestorIds(tableId))
                    {
                        if (owner.schema.PageOffsets.ContainsKey(ancestorId))
                        {
                            if (childCache.ContainsKey(tableId))
                            {
                                childCache[tableId].Add(key, offset.Value);
                            }
                            else
                            {
                                childCache.Add(tableId, new Dictionary<long, long> { { key, offset.Value } });
                            }

                            return true;
                        }
                    }
                }

                // Records not handled above are appended to stream with the resolved offset.
                owner.AppendRecord(stream, tableId, key, offset.Value);
                return true;
            }

            /// <summary>
            /// Link fields come from schema.Layout when it is set; otherwise they are read from
            /// source in the ReadLinkEntry order. The early returns below leave the rest of the
            /// entry unread.
            /// </summary>
            public bool CollectRow(IStorageStream source)
            {
                int parentTableId = owner.schema.Layout == null ? ReadInt32(source) : owner.schema.Layout.ParentTableId;

                // Links whose parent table is in FreePages are dropped.
                if (owner.schema.FreePages.Contains(parentTableId))
                {
                    return true;
                }

                int childTableId = owner.schema.Layout == null ? ReadInt32(source) : owner.schema.Layout.ChildTableId;
                long parentKey = owner.schema.Layout == null ? ReadInt64(source) : owner.schema.Layout.ParentKey;
                long childKey = owner.schema.Layout == null ? ReadInt64(source) : owner.schema.Layout.ChildKey;

                // Links whose child key is listed in PageOffsets for the child table are dropped.
                if (owner.schema.PageOffsets.ContainsKey(childTableId) && owner.schema.PageOffsets[childTableId].Contains(childKey))
                {
                    return true;
                }

                long parentOffset = owner.schema.Layout == null ? ReadInt64(source) : owner.schema.Layout.ParentOffset;
                long childOffset = owner.schema.Layout == null ? ReadInt64(source) : owner.schema.Layout.ChildOffset;

                // Offsets recorded in recordOffsets replace the stored parent and child offsets
                // before the link is kept.
                if (owner.recordOffsets.ContainsKey(parentTableId) && owner.recordOffsets[parentTableId].ContainsKey(parentKey))
                {
                    parentOffset = owner.recordOffsets[parentTableId][parentKey];
                }

                if (owner.recordOffsets.ContainsKey(childTableId) && owner.recordOffsets[childTableId].ContainsKey(childKey))
                {
                    childOffset = owner.recordOffsets[childTableId][childKey];
                }

                visitedRows.Add(new ListElement(parentTableId, childTableId, parentKey, childKey, parentOffset, childOffset));
                return true;
            }
        }

        /// <summary>
        /// Holds one table id together with its key-to-offset map.
        /// </summary>
        private sealed class CachedEntry
        {
            public KeyValuePair<int, Dictionary<long, long>> entry;
        }

        private sealed class CachedRowMatcher
        {
            public CachedEntry cachedEntry;
            public CascadeDeleteWalker walker;
            public long rowId;

            public bool Matches(ListElement element)
            {
                // Matches links whose child table is the cached entry's table id and whose child
                // key equals rowId.
                return element.ChildTableId == cachedEntry.entry.Key && element.ChildKey == rowId;
            }
        }

        private sealed class RecordCopyContext
        {
            public CascadeDeleteWalker walker;
            public ListElement element;

            public bool Matches(ListElement other)
            {
                // Compares the four ids and ignores the offsets, so a link is still found after
                // its offsets have been rewritten.
                return other.ParentTableId == element.ParentTableId && other.ChildTableId == element.ChildTableId && other.ParentKey == element.ParentKey && other.ChildKey == element.ChildKey;
            }
        }

        /// <summary>
        /// Finds a type by its table id in type-to-id pairs, the reverse of a tableIds lookup.
        /// </summary>
        private sealed class TypeIdFilter
        {
            public int tableId;

            public bool Matches(KeyValuePair<Type, int> pair)
            {
                return pair.Value == tableId;
            }
        }

        private sealed class KeyPairMatcher
        {
            public int tableId;
            public long key;

            public bool Matches(ListElement element)
            {
                // Matches links whose child side is the given table and key.
                return element.ChildTableId == tableId && element.ChildKey == key;
            }
        }

        private sealed class RelationStep
        {
            public KeyPairMatcher matcher;
            public ListElement element;

            public bool Matches(ListElement other)
            {
                // Matches links whose child is this element's parent, which moves one step up
                // toward an ancestor.
                return other.ChildTableId == element.ParentTableId && other.ChildKey == element.ParentKey;
            }
        }

        /// <summary>
        /// Shares the relation index and owning database with CompactionContext.
        /// </summary>
        private sealed class SchemaScanContext
        {
            public RelationIndex relations;
            public NinjaDbPro owner;
        }

        /// <summary>
        /// Wraps the stream that compaction writes into.
        /// </summary>
        private sealed class StreamContext
        {
            public IStorageStream stream;
        }

        /// <summary>
        /// Rewrites record data into target.stream and records each moved record in movedOffsets,
        /// so UpdateLinks can correct link offsets afterward.
        /// </summary>
        private sealed class CompactionContext
        {
            public StreamContext target;
            public SchemaScanContext scan;
            public Dictionary<int, Dictionary<long, long>> movedOffsets;

            /// <summary>
            /// Reads the table id, key and old offset, decodes the record found at that offset in
            /// the data stream, and writes it at target's current position.
            /// </summary>
            public bool CopyRecord(IStorageStream source)
            {
                int tableId = scan.owner.currentTable == null ? ReadInt32(source) : scan.owner.currentTable.Count;
                long key = scan.owner.currentTable == null ? ReadInt64(source) : scan.owner.currentTable.Start;
                long offset = scan.owner.currentTable == null ? ReadInt64(source) : scan.owner.currentTable.End;
                long position = target.stream.Position;

                scan.owner.schema.DataStream.Seek(offset, SeekOrigin.Begin);
                scan.owner.WriteRecordData(target.stream, scan.owner.DecodeData(scan.owner.schema.DataStream), true, false);

                // If the record lands at the same offset it came from, no header or link needs to
                // change.
                if (position == offset)
                {
                    return true;
                }

                if (scan.owner.currentTable == null)
                {
                    // The stream sits just past the 8-byte offset that was read, so it steps back
                    // 8 bytes and overwrites that offset in place. For example, a record moved
                    // from 500 to 320 gets 320 written into its header.
                    source.Seek(-8L, SeekOrigin.Current);
                    WriteInt64(source, position);
                }
                else
                {
                    // When a current table is set, the stored link and the relation index are
                    // updated instead of the raw header.
                    long? linkId = scan.relations.GetLinkOther(scan.owner.currentTable.Count, scan.owner.currentTable.Start);

                    if (linkId.HasValue)
                    {
                        scan.owner.WriteRecordId(linkId.Value, position);
                    }

                    scan.relations.UpdateLinkOther(scan.owner.currentTable.Count, scan.owner.currentTable.Start, position);
                }

                // Only tables that have relationships are remembered in movedOffsets. Add throws
                // if the same key moves twice within one table.
                if (scan.owner.HasRelationship(tableId))
                {
                    if (movedOffsets.ContainsKey(tableId))
                    {
                        movedOffsets[tableId].Add(key, position);
                    }
                    else
                    {
                        movedOffsets.Add(tableId, new Dictionary<long, long> { { key, position } });
                    }
                }

                return true;
            }

            /// <summary>
            /// After the four ids are read from source, the stream sits at the parent offset, which
            /// is followed by the child offset.
            /// </summary>
            public bool UpdateLinks(IStorageStream source)
            {
                int parentTableId = scan.owner.schema.Layout == null ? ReadInt32(source) : scan.owner.schema.Layout.ParentTableId;
                int childTableId = scan.owner.schema.Layout == null ? ReadInt32(source) : scan.owner.schema.Layout.ChildTableId;
                long parentKey = scan.owner.schema.Layout == null ? ReadInt64(source) : scan.owner.schema.Layout.ParentKey;
                long childKey = scan.owner.schema.Layout == null ? ReadInt64(source) : scan.owner.schema.Layout.ChildKey;

                if (movedOffsets.ContainsKey(parentTableId) && movedOffsets[parentTableId].ContainsKey(parentKey))
                {
                    long newOffset = movedOffsets[parentTableId][parentKey];

                    if (scan.owner.schema.Layout == null)
                    {
                        // Overwriting the parent offset advances the stream by 8 bytes, leaving it
                        // on the child offset.
                        WriteInt64(source, newOffset);
                    }
                    else
                    {
                        long? linkId = scan.relations.FindValue(scan.owner.schema.Layout);

                        if (linkId.HasValue)
                        {
                            scan.owner.WriteLinkId(linkId.Value, newOffset, true);
                        }

                        // With a layout, the stored link is rewritten through WriteLinkId, where
                        // true marks the parent side, and the in-memory layout is kept in step.
                        scan.owner.schema.Layout.ParentOffset = newOffset;
                    }
                }

                if (movedOffsets.ContainsKey(childTableId) && movedOffsets[childTableId].ContainsKey(childKey))
                {
                    long newOffset = movedOffsets[childTableId][childKey];

                    if (scan.owner.schema.Layout == null)
                    {
                        // If the parent offset was not rewritten, the stream is still on it, so it
                        // skips 8 bytes to reach the child offset; if it was rewritten, the stream
                        // is already there.
                        if (!(movedOffsets.ContainsKey(parentTableId) && movedOffsets[parentTableId].ContainsKey(parentKey)))
                        {
                            source.Seek(8L, SeekOrigin.Current);
                        }

                        WriteInt64(source, newOffset);
                    }
                    else
                    {
                        long? linkId = scan.relations.FindValue(scan.owner.schema.Layout);

                        if (linkId.HasValue)
                        {
                            // False marks the child side for WriteLinkId, matching the true passed
                            // for the parent above.
                            scan.owner.WriteLinkId(linkId.Value, newOffset, false);
                        }

                        scan.owner.schema.Layout.ChildOffset = newOffset;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Tests whether a mapping's link has the given record on its parent side or on its child
        /// side.
        /// </summary>
        private sealed class RecordFilter
        {
            public int TableId;
            public long RecordId;

            public bool MatchesParent(ColumnMapping mapping)
            {
                return mapping.GetOwner().ParentTableId == TableId && mapping.GetOwner().ParentKey == RecordId;
            }

            public bool MatchesChild(ColumnMapping mapping)
            {
                return mapping.GetOwner().ChildTableId == TableId && mapping.GetOwner().ChildKey == RecordId;
            }
        }

        private sealed class IdListMatcher
        {
            public int TableId;

            /// <summary>
            /// Tests whether the list contains TableId.
            /// </summary>
            public bool Matches(List<int> ids)
            {
                return ids.Contains(TableId);
            }
        }

        private sealed class PropertyPredicate
        {
            public KeyValuePair<PropertyInfo, Relationship> Property;

            public bool Matches(ColumnBinding binding)
            {
                // Requires exact type equality, so a binding of a derived or assignable type does
                // not match.
                return binding.ValueType == Property.Key.PropertyType;
            }
        }

        private sealed class FieldPredicate
        {
            public KeyValuePair<FieldInfo, Relationship> Field2;

            public bool Matches(ColumnBinding binding)
            {
                // Like PropertyPredicate, but for a field's type; it also requires exact type
                // equality.
                return binding.ValueType == Field2.Key.FieldType;
            }
        }

        private sealed class PropertyNameMatcher
        {
            public PropertyInfo property;

            public bool Matches(string[] parts)
            {
                // Compares only the second element with an exact, case-sensitive test; an array
                // with fewer than two elements throws IndexOutOfRangeException.
                return parts[1] == property.Name;
            }
        }

        private sealed class FieldNameMatcher
        {
            public FieldInfo field;

            public bool Matches(string[] parts)
            {
                // Matches the field's name against parts[1], with the same exact comparison and
                // the same length requirement as the property version.
                return parts[1] == field.Name;
            }
        }

        private sealed class RelationTargetMatcher<TRecord> where TRecord : class, new()
        {
            public CharKeys keys;

            /// <summary>
            /// Matches keys whose source type and source name equal this key's target type and
            /// target name, so it finds the entry that points back the other way.
            /// </summary>
            public bool Matches(CharKeys other)
            {
                return other.SourceType == keys.TargetType && other.SourceName == keys.TargetName;
            }
        }

        private sealed partial class ChildLink<TRecord> where TRecord : class, new()
        {
            /// <summary>
            /// Pairs a RelationTargetMatcher with the parent object it is applied to.
            /// </summary>
            public RelationTargetMatcher<TRecord> matcher;
            public object parent;
        }
        #endregion
	}
}
