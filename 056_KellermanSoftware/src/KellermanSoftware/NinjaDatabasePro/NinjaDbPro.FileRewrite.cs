/*
 * Rebuilds the database's index and data files, and caches reflection results for mapped types.
 * CommitChanges chooses between a full rewrite and a plain flush. RewriteDatabaseFile writes a
 * fresh header into a stream at the backup path, then either copies the remaining records
 * unchanged or passes them through RewriteRecords, which drops rows that IsReferenced links to
 * deleted rows; it then copies the backup over a recreated index file. CompactFile repeats the
 * write-to-backup, copy-back, delete-backup order for the data stream. The steps share the
 * instance's dirtyRows, freeBlocks, indexMap, journal and session state, and each reflection cache
 * fills once per type under a lock on its own dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Caching.Internal;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// An object oriented database
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region _Startup

        /// <summary>
        /// Removes orphans and updates relationships
        /// </summary>
        /// <param name="sourceStream">Existing database</param>
        /// <param name="destinationStream">Newly minted database</param>
        private void RewriteRecords(IStorageStream sourceStream, IStorageStream destinationStream)
        {
            // The two handlers below are bound to this context, so whatever they gather lands in
            // its rowsByTable map (table id to row id to a stored value) and its pendingRecords
            // list, which the loops after the read phase consume.
            var context = new RewriteContext();
            context.stream = destinationStream;
            context.owner = this;
            context.rowsByTable = new Dictionary<int, Dictionary<long, long>>();
            context.pendingRecords = new List<ColumnLayout>();
            Func<IStorageStream, bool> deleteHandler = context.ReadDelete;
            Func<IStorageStream, bool> insertHandler = context.ReadInsert;

            // With no journal, ScanRecords walks the source stream and calls the handlers. The
            // current block and item are reset first because, in the journal branch, the handlers
            // get a null stream and work from exactly these two fields.
            if (journal == null)
            {
                session.CurrentBlock = null;
                currentItem = null;
                ScanRecords(sourceStream, deleteHandler, insertHandler);
            }
            else
            {
                // With a journal, the handlers are driven by journal entries instead of a stream
                // scan: each reading becomes the current block and is removed from the journal
                // before the delete handler runs, then each slot's address becomes the current
                // item for the insert handler.
                foreach (BlockInfo item in journal.GetReadings(null))
                {
                    session.CurrentBlock = item;
                    journal.Remove2(item.GetTypeId(), item.GetRowId());
                    deleteHandler(null);
                }

                foreach (Slot item in journal.GetSlots())
                {
                    currentItem = item.GetAddress();
                    insertHandler(null);
                }

                journal.ClearSlots();
            }

            // Collects pending records that belong to dropped rows, so the second pass below does
            // not write them back.
            var removedRecords = new List<ColumnLayout>();
            foreach (var table in context.rowsByTable)
            {
                var holder = new RowEntryHolder();
                holder.rowEntry = table;

                // Each row either reaches a deleted row, in which case it is counted as deleted,
                // its triggers fire and its references are removed, or it is appended to the new
                // file.
                foreach (long rowId in holder.rowEntry.Value.Keys)
                {
                    // The matcher's expectedVersion field carries the row id being checked, and
                    // every later call in this loop reads it from there.
                    var matcher = new EntryMatcher();
                    matcher.holder = holder;
                    matcher.loader = context;
                    matcher.expectedVersion = rowId;

                    if (IsReferenced(holder.rowEntry.Key, matcher.expectedVersion, context.pendingRecords))
                    {
                        removedRecords.AddRange(context.pendingRecords.Where(matcher.MatchesRecord));

                        deleteCount++;

                        // GetTypeById returns null when no registered type has this table id, and
                        // that null is passed on to FireTriggers unchanged.
                        var type = GetTypeById(holder.rowEntry.Key);

                        FireTriggers(type, matcher.expectedVersion, TriggerAction.AfterDelete);

                        DeleteReferences(holder.rowEntry.Key, matcher.expectedVersion);
                    }
                    else
                    {
                        // A kept row is written with the value the read handlers stored for this
                        // table and row id.
                        AppendRecord(context.stream, holder.rowEntry.Key, matcher.expectedVersion, context.rowsByTable[holder.rowEntry.Key][matcher.expectedVersion]);
                    }
                }
            }

            // Second pass: a pending record is written only if it was not removed above and no
            // entry in freeBlocks matches it exactly.
            foreach (var record in context.pendingRecords)
            {
                var child = new ChildRowContext();
                child.loader = context;
                child.row = record;

                if (!removedRecords.Contains(child.row))
                {
                    if (!freeBlocks.Any(child.MatchesExactly))
                    {
                        AppendRecord(context.stream, child.row.GetPrecision(), child.row.GetScale(), child.row.GetMinimum(), child.row.GetMaximum(), child.row.GetOffset(), child.row.GetStep());
                    }
                }
            }

            // Emptying freeBlocks here is one of the four conditions HasNoPendingChanges checks
            // before a later commit can take the fast-copy path.
            freeBlocks.Clear();
        }

        /// <summary>
        /// Tries to find the object type based on the table id
        /// </summary>
        /// <param name="dataType">Matching table id</param>
        /// <returns>The type, or null if there is none</returns>
        private Type GetTypeById(int dataType)
        {
            // tableIds maps types to ids, so a lookup by id scans every entry. FirstOrDefault
            // returns null when nothing matches and the first match when several types share an
            // id.
            var filter = new TypeIdFilter();
            filter.typeId = dataType;
            var query = tableIds.Where(filter.MatchesTypeId);
            var selector = query.Select(GetKeyType);
            var first = selector.FirstOrDefault();
            return first;
        }

        /// <summary>
        /// Is this record referenced by a record that is marked as deleted
        /// </summary>
        /// <param name="type">Table id of the record.</param>
        /// <param name="value">Row id of the record.</param>
        /// <param name="destLessFile">The records to follow.</param>
        /// <returns><c>true</c> if a deleted record is reached; otherwise, <c>false</c>.</returns>
        private bool IsReferenced(int type, long value, IEnumerable<ColumnLayout> destLessFile)
        {
            // Walks breadth-first from the records tied to this table id and row id, and returns
            // true as soon as one record on the walk points at a row in dirtyRows.
            var pair = new PairMatcher();
            pair.firstKey = type;
            pair.secondKey = value;

            // The queue is seeded with the records the pair matcher accepts, and the loop runs
            // until the queue is empty.
            var queue = new Queue<ColumnLayout>(); foreach (var record in destLessFile.Where(pair.MatchesRecord)) { queue.Enqueue(record); } while (queue.Count != 0)
            {
                var step = new ReachabilityStep();
                step.pairMatcher = pair;
                step.current = queue.Dequeue();
                // GetPrecision and GetMinimum serve as a table id and a row id against dirtyRows.
                // ContainsKey is checked first because the indexer throws for a table that has no
                // deleted rows.
                if (dirtyRows.ContainsKey(step.current.GetPrecision()) && dirtyRows[step.current.GetPrecision()].Contains(step.current.GetMinimum()))
                {
                    return true;
                }

                // Records the step accepts from the current one join the back of the queue. If
                // none of them reaches a deleted row, the method returns false.
                foreach (var objectToAdd in destLessFile.Where(step.MatchesRecord))
                { queue.Enqueue(objectToAdd); } }
            return false;
        }

        /// <summary>
        /// Writes pending changes, re-creating the file when needed
        /// </summary>
        private void CommitChanges()
        {
            // An open state or any deleted rows force a full rewrite. Otherwise the data is
            // flushed only outside a transaction, so inside one, with nothing deleted, nothing
            // happens here.
            if (isOpen || dirtyRows.Count > 0)
            {
                RewriteDatabaseFile(false);
                return;
            }

            if (!IsTransactionOpen)
            {
                Flush();
            }
        }

        /// <summary>
        /// Re-creates the file structure
        /// </summary>
        /// <param name="inMemory">True to always rewrite the records, false to copy them as they are when nothing changed</param>
        private void RewriteDatabaseFile(bool inMemory)
        {
            // Records whether RewriteRecords ran, which decides below whether CommitDirtyRows is
            // needed.
            bool rebuiltFile = false;

            // Positions the source just past its header. The Length > Position test and the offset
            // difference for the journal both measure from this point.
            session.IndexStream.Seek(ComputeHeaderSize(), SeekOrigin.Begin);
            // All new content goes to a stream at the backup path first, and the index file is
            // replaced from it only after every section has been written.
            IDisposable destinationStream = session.FileSystem.StreamFactory(BackupFilePath(), FileMode.Create, FileAccess.ReadWrite);

            try
            {
                // The header sections are written in this order, ahead of any record data.
                WriteDecimal(destinationStream as IStorageStream, DatabaseFileVersion);
                WriteState(destinationStream as IStorageStream, session.State);
                WriteMode(destinationStream as IStorageStream, session.Mode);
                WriteTypeTable(destinationStream as IStorageStream);
                WriteIndexTable(destinationStream as IStorageStream);
                WriteFreeBlocks(destinationStream as IStorageStream);

                // no deleted objects and nothing in the queue, so do a fast copy
                if (HasNoPendingChanges() && !inMemory)
                {
                    // The fast copy happens only when there are bytes after the header.
                    if (session.IndexStream.Length > session.IndexStream.Position)
                    {
                        if (journal != null)
                        {
                            // The new header can differ in length from the old one, so journal
                            // offsets move by the gap between them. For example, if the new header
                            // ends at 120 and the old one ended at 100, the journal shifts by 20.
                            long streamPosition = ((IStorageStream)destinationStream).Position;
                            long containerPosition = session.IndexStream.Position;
                            long difference = streamPosition - containerPosition;

                            journal.Shift(difference);
                        }
                        session.FileSystem.CopyStream(session.IndexStream, destinationStream as IStorageStream);
                    }
                }
                else
                {
                    RewriteRecords(session.IndexStream, destinationStream as IStorageStream);
                    rebuiltFile = true;

                    // Inside a transaction, each deleted row whose index entry is found has its
                    // record segment merged back as free space, if such a segment exists, and its
                    // index entry is removed. Outside a transaction, the whole free-space list is
                    // rebuilt from the new file instead.
                    if (IsTransactionOpen)
                    {
                        foreach (var collection in dirtyRows)
                        {
                            foreach (var objectId in collection.Value)
                            {
                                long? offset = FindIndexEntry(collection.Key, objectId);
                                if (offset.HasValue)
                                {
                                    Segment item = session.FreeSpace.Find(BlockKind.Record, offset.Value);

                                    if (item != null)
                                    {
                                        MergeFreeBlock(item);
                                    }
                                    RemoveIndexEntry(collection.Key, objectId);
                                }
                            }
                        }
                    }
                    else
                    {
                        BuildFreeSpaceList(destinationStream as IStorageStream);
                    }

                    indexMap.Clear();
                }

                // The old index stream is disposed and a new one is created with FileMode.Create.
                // The backup is then rewound to 0 and copied in whole, header included.
                session.IndexStream.Dispose();
                session.IndexStream = session.FileSystem.StreamFactory(IndexFilePath(), FileMode.Create, FileAccess.ReadWrite) as IStorageStream;
                ((IStorageStream)destinationStream).Seek(0, SeekOrigin.Begin);
                session.FileSystem.CopyStream(destinationStream as IStorageStream, session.IndexStream);
            }
            finally
            {
                ((IStorageStream)destinationStream)?.Dispose();
            }

            // This line is reached only if the copy back succeeded. If an exception is thrown, the
            // finally block still disposes the stream, but the backup file stays and isOpen keeps
            // its value.
            session.FileSystem.DeleteFile(BackupFilePath());
            isOpen = false;

            // The fast-copy path needs dirtyRows to be empty, so only a rebuild can leave deleted
            // rows to settle.
            if (rebuiltFile)
            {
                CommitDirtyRows();
            }

            Flush();
        }

        /// <summary>
        /// Checks to see if there is anything left to commit to file
        /// </summary>
        /// <returns>False if there are any changes to commit to file, otherwise true</returns>
        private bool HasNoPendingChanges()
        {
            // True only when the session's pending changes, dirtyRows, freeBlocks and indexMap are
            // all empty.
            return session.PendingChanges.Count == 0 && dirtyRows.Count == 0 && freeBlocks.Count == 0 && indexMap.Count == 0;
        }

        /// <summary>
        /// Executed after the file is rebuilt
        /// </summary>
        private void CommitDirtyRows()
        {
            // Copies the map before clearing it, so dirtyRows is empty from here on while the loop
            // still sees every entry. The row id lists are shared, not copied.
            var copyOfDeletedIndexes = new Dictionary<int, List<long>>(dirtyRows);
            dirtyRows.Clear();

            foreach (var kvp in copyOfDeletedIndexes)
            {
                var key = kvp;
                // Tables with no rows in the row index are skipped. For the others, each deleted
                // id is passed to Reduce, and Recalculate runs only outside a transaction.
                if (session.RowIndex.GetRows(key.Key).Count > 0)
                {
                    foreach (var value in kvp.Value)
                    {
                        session.RowIndex.Reduce(key.Key, value);
                    }

                    if (!IsTransactionOpen)
                    {
                        session.RowIndex.Recalculate(key.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the data file without the unused space
        /// </summary>
        /// <returns>The number of bytes the data file shrank by</returns>
        private long CompactFile()
        {
            // Holds the old data length minus the new one, which the method returns.
            long streamLength;
            var context = new CompactContext();
            context.owner = this;

            // Block sizes and free space are cleared because, once compacted, the old offsets no
            // longer describe the data file.
            blockSizes.Clear();
            session.FreeSpace.Clear();
            context.indexReader = GetTable(session.IndexStream);

            // Only the file version is written ahead of the relocated rows. The writer's Index map
            // starts empty and is filled by the handlers.
            var destination = new Session();
            destination.stream = session.FileSystem.StreamFactory(BackupFilePath(), FileMode.Create, FileAccess.ReadWrite) as IStorageStream;

            try
            {
                var writer = new CompactWriter();
                writer.Session = destination;
                writer.Context = context;

                WriteDecimal(destination.stream, DatabaseFileVersion);
                writer.Index = new Dictionary<int, Dictionary<long, long>>();

                Func<IStorageStream, bool> relocateHandler = writer.RelocateRow;
                Func<IStorageStream, bool> swapHandler = writer.SwapEntries;

                // Same two-way dispatch as RewriteRecords, but the journal branch reads its
                // readings and slots from the index table loaded into context.indexReader.
                if (journal == null)
                {
                    session.CurrentBlock = null;
                    currentItem = null;
                    session.IndexStream.Seek(ComputeHeaderSize(), SeekOrigin.Begin);
                    ScanRecords(session.IndexStream, relocateHandler, swapHandler);
                }
                else
                {
                    foreach (BlockInfo item in context.indexReader.GetReadings(null))
                    {
                        session.CurrentBlock = item;
                        relocateHandler(null);
                    }

                    foreach (Slot item in context.indexReader.GetSlots())
                    {
                        currentItem = item.GetAddress();
                        swapHandler(null);
                    }
                }

                // Measured before the old stream is disposed. For example, a 10,000-byte file
                // compacted to 7,500 bytes returns 2,500.
                streamLength = session.DataStream.Length - destination.stream.Length;
                session.DataStream.Dispose();

                // The data file is recreated empty, and the compacted copy is rewound and copied
                // into it from position 0.
                session.DataStream = session.FileSystem.StreamFactory(DataFilePath(), FileMode.Create, FileAccess.ReadWrite) as IStorageStream;
                destination.stream.Seek(0, SeekOrigin.Begin);
                session.FileSystem.CopyStream(destination.stream, session.DataStream);
            }
            finally
            {
                destination.stream?.Dispose();
            }

            session.FileSystem.DeleteFile(BackupFilePath());
            return streamLength;
        }

        /// <summary>
        /// Re-create the list of free space between the stored blocks
        /// </summary>
        /// <param name="sourceStream">Where to read from</param>
        private void BuildFreeSpaceList(IStorageStream sourceStream)
        {
            // This is -1 if TableIndex is not registered, and then no gap is marked as Index
            // below.
            int tableIndexDataType = GetTableId(typeof(TableIndex));

            session.FreeSpace.Clear();

            List<BlockInfo> firstIteration = GetTable(sourceStream).GetReadings(null) as List<BlockInfo>;

            if (firstIteration.Count > 0)
            {
                // Gaps are measured in list order from the end of the previous block to the start
                // of the next. A reading that starts before startingIndex adds no segment, so
                // readings need to come in ascending offset order.
                long startingIndex = 8;  // FileHeader size
                bool previousIndex = false;

                foreach (var item in firstIteration)
                {
                    if (startingIndex < item.GetOffset())
                    {
                        // A gap takes the kind Index when the block before it is a TableIndex
                        // block, and Data otherwise. For example, a block ending at 40 followed by
                        // one at 64 yields a segment at 40 of length 24.
                        var availableSpace = new Segment(previousIndex ? BlockKind.Index : BlockKind.Data, startingIndex, item.GetOffset() - startingIndex);
                        session.FreeSpace.Add(availableSpace);
                    }

                    // Block lengths are read from the data stream at each reading's offset, while
                    // the readings themselves come from sourceStream.
                    startingIndex = item.GetOffset() + GetRecordLength(session.DataStream, item.GetOffset());
                    previousIndex = item.GetTypeId() == tableIndexDataType;
                }

                // Any space between the end of the last block and DataFileSize becomes one Data
                // segment.
                if (startingIndex < DataFileSize)
                {
                    var availableSpace = new Segment(BlockKind.Data, startingIndex, DataFileSize - startingIndex);
                    session.FreeSpace.Add(availableSpace);
                }
            }
            else if (DataFileSize > 8)
            {
                // With no readings, everything past the header is free, but only when the file is
                // longer than the header.
                var availableSpace = new Segment(BlockKind.Data, 8, DataFileSize - 8);
                session.FreeSpace.Add(availableSpace);
            }
        }
        #endregion

        #region _Utility
        /// <summary>
        /// Joins several byte arrays into one
        /// </summary>
        /// <param name="joinedBytes">The arrays to join</param>
        /// <returns>All bytes of the arrays in order</returns>
        private static byte[] ConcatenateBytes(byte[][] joinedBytes)
        {
            // The first pass sums the lengths so the result is allocated once. The second pass
            // copies each array in order at a running offset; for example, {1,2} and {3} give
            // length 3, with copies at offsets 0 and 2. An empty input returns an empty array.
            int totalLengthOfAllArrays = 0;

            for (int i = 0; i < joinedBytes.GetLength(0); i++)
            {
                totalLengthOfAllArrays += joinedBytes[i].Length;
            }

            var arrayToBeReturned = new byte[totalLengthOfAllArrays];
            int whereToCopyTo = 0;
            for (int i = 0; i < joinedBytes.GetLength(0); i++)
            {
                joinedBytes[i].CopyTo(arrayToBeReturned, whereToCopyTo);
                whereToCopyTo += joinedBytes[i].Length;
            }

            return arrayToBeReturned;
        }
        #endregion

        #region _Data Types
        /// <summary>
        /// Gets the table id of a type
        /// </summary>
        /// <param name="dataType">Type which contains the data</param>
        /// <returns>Table id, or -1 if the type is not known</returns>
        internal int GetTableId(Type dataType)
        {
            // Returns -1 for types that have no table id yet, and callers compare against that
            // value.
            if (tableIds.ContainsKey(dataType))
            {
                return tableIds[dataType];
            }

            return -1;
        }
        #endregion

        #region _Cache
        /// <summary>
        /// Gets fields by type, caches for performance
        /// </summary>
        /// <param name="type">Type to analyze</param>
        /// <returns>IEnumerable FieldInfo</returns>
        internal static IEnumerable<FieldInfo> GetCachedFields(Type type)
        {
            // The check and the add both happen under the lock, so each type is reflected at most
            // once. Every later caller gets the same list instance.
            lock (fieldCache)
            {
                if (fieldCache.ContainsKey(type))
                {
                    return fieldCache[type];
                }

                // The result is materialised with ToList before caching, so the IsMappedField
                // filter runs only once per type.
                var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.SetField)
                                 .Where(IsMappedField);

                List<FieldInfo> listOfFields = fields.ToList();
                fieldCache.Add(type, listOfFields);

                return listOfFields;
            }
        }

        /// <summary>
        /// Gets properties by type, caches for performance
        /// </summary>
        /// <param name="type">Type to analyze</param>
        /// <returns>List of PropertyInfo</returns>
        internal static List<PropertyInfo> GetCachedProperties(Type type)
        {
            // Works like GetCachedFields but returns the cached List itself, which every caller
            // shares.
            lock (propertyCache)
            {
                if (propertyCache.ContainsKey(type))
                {
                    return propertyCache[type];
                }

                var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy)
                                     .Where(IsMappedProperty);

                List<PropertyInfo> listOfProperties = properties.ToList();
                propertyCache.Add(type, listOfProperties);

                return listOfProperties;
            }
        }

        /// <summary>
        /// Get a list of fields with the foreign key attribute
        /// </summary>
        /// <param name="type">Object to check</param>
        /// <returns>A list of FieldInfo containing the relationship</returns>
        private static IEnumerable<KeyValuePair<FieldInfo, Relationship>> GetForeignKeyFields(Type type)
        {
            // While holding this lock, the method calls GetCachedFields, which takes the
            // fieldCache lock, so the two locks are always taken in that order.
            lock (fieldRelationCache)
            {
                if (fieldRelationCache.ContainsKey(type))
                {
                    return fieldRelationCache[type];
                }

                var listOfFields = new List<KeyValuePair<FieldInfo, Relationship>>();
                foreach (FieldInfo field in GetCachedFields(type))
                {
                    // Only attributes declared directly on the field are read, because inherit is
                    // false. The as cast yields null if the array is not typed as
                    // ForeignKeyAttribute[], which the check below covers. When several are
                    // present, the first one's Relationship is used.
                    var foriegnKeyAttribute =
                        field.GetCustomAttributes(typeof(ForeignKeyAttribute), false) as ForeignKeyAttribute[];
                    if (foriegnKeyAttribute != null && foriegnKeyAttribute.Length > 0)
                    {
                        listOfFields.Add(new KeyValuePair<FieldInfo, Relationship>(field, foriegnKeyAttribute[0].Relationship));
                    }
                }

                fieldRelationCache.Add(type, listOfFields);
                return listOfFields;
            }
        }

        /// <summary>
        /// Get a list of properties with the foreign key attribute
        /// </summary>
        /// <param name="type">Object to check</param>
        /// <returns>A list of PropertyInfo containing the relationship</returns>
        private static IEnumerable<KeyValuePair<PropertyInfo, Relationship>> GetForeignKeyProperties(Type type)
        {
            // Mirrors GetForeignKeyFields for properties, taking this lock before the
            // propertyCache lock held inside GetCachedProperties.
            lock (foreignKeyPropertyCache)
            {
                if (foreignKeyPropertyCache.ContainsKey(type))
                {
                    return foreignKeyPropertyCache[type];
                }

                var listOfProperties = new List<KeyValuePair<PropertyInfo, Relationship>>();

                foreach (PropertyInfo property in GetCachedProperties(type))
                {
                    var foriegnKeyAttribute =
                        property.GetCustomAttributes(typeof(ForeignKeyAttribute), false) as ForeignKeyAttribute[];
                    if (foriegnKeyAttribute is ForeignKeyAttribute[] && foriegnKeyAttribute.Length > 0)
                    {
                        listOfProperties.Add(new KeyValuePair<PropertyInfo, Relationship>(property, foriegnKeyAttribute[0].Relationship));
                    }
                }

                foreignKeyPropertyCache.Add(type, listOfProperties);

                return listOfProperties;
            }
        }
        #endregion
    }
}
