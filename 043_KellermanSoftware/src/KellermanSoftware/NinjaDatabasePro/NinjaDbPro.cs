using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using App.Indexing;

namespace KellermanSoftware.NinjaDatabasePro
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region NinjaDataReader Methods

        /// <summary>
        /// Track the records linked to a parent row that haven't been touched yet
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="parentTableId"></param>
        /// <param name="parentRowId"></param>
        private void TrackUnlinkedRecord(int tableId, int parentTableId, long parentRowId)
        {
            // This reloads the index from the storage stream on every call and scans all records,
            // so the cost grows with the whole file, not just the children of one parent.
            foreach (var node in LoadIndex(storageStream).GetRecords().Where(
                record =>
                    record.Header().TableId() == tableId
                        && record.Header().ParentTableId() == parentTableId
                        && record.Header().ParentRowId() == parentRowId))
            {
                //Only add records we haven't already done something to, such as update or delete
                if (!context.segments.Where(
                    header =>
                        header.TableId() == node.Header().TableId()
                        && header.Offset() == node.Header().Offset()).Any())
                    context.segments.Add(node.Header());
            }
        }

        /// <summary>
        /// Copy the records into the new stream, fire the delete triggers and write the remaining rows
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        private void ApplyPendingChanges(IStorageStream source, IStorageStream target)
        {
            var offsets = new Dictionary<int, Dictionary<long, long>>();
            var headers = new List<FileHeader>();
            Func<IStorageStream, bool> copyEntry = stream => CopyEntry(target, offsets);
            Func<IStorageStream, bool> copyRecord = stream => CopyRecord(target, offsets, headers);

            if (context.context == null)
            {
                context.encoder = null;
                currentRecord = null;
                ScanRecords(source, copyEntry, copyRecord);
            }
            else
            {
                foreach (EntryInfo entry in context.context.GetEntries(null))
                {
                    context.encoder = entry;
                    context.context.SetPosition(entry.GetWidth(), entry.GetOffset());
                    copyEntry(null);
                }

                foreach (RecordNode node in context.context.GetRecords())
                {
                    currentRecord = node.Header();
                    copyRecord(null);
                }

                context.context.Reset();
            }

            var removedHeaders = new List<FileHeader>();

            foreach (var table in offsets)
            {
                foreach (long rowId in table.Value.Keys)
                {
                    //Is this row related to something being deleted?
                    if (IsRecordReachable(table.Key, rowId, headers))
                    {
                        // Headers of removed rows are collected here so the final write loop skips
                        // them; rows not removed have their offset rewritten to the new stream
                        // instead.
                        removedHeaders.AddRange(headers.Where(header => header.TableId() == table.Key && header.Offset() == rowId));
                        // The position counter rises once per deleted row, before its AfterDelete
                        // trigger fires.
                        context.position++;
                        // GetTypeForId returns null when no type is registered for the table
                        // number, and that null is passed on to the trigger.
                        FireTrigger(GetTypeForId(table.Key), rowId, TriggerAction.AfterDelete);
                        RemoveDeletedRow(table.Key, rowId);
                    }
                    else
                    {
                        UpdateRowOffset(target, table.Key, rowId, offsets[table.Key][rowId]);
                    }
                }
            }

            foreach (var header in headers)
            {
                if (removedHeaders.Contains(header))
                    continue;

                //Make sure this record hasn't been modified first in a batch relationship
                if (!context.segments.Any(
                    segment =>
                        segment.TableId() == header.TableId()
                        && segment.Offset() == header.Offset()))
                    WriteRowHeader(target, header.TableId(), header.RowCount(), header.Offset(), header.Length(), header.Capacity(), header.Checkpoint());
            }

            // Segments only hold rows for this pass, so they are cleared once every header has
            // been written.
            context.segments.Clear();
        }

#endregion

        #region DataAccess

        /// <summary>
        /// Find the type we need
        /// </summary>
        /// <param name="tableId"></param>
        /// <returns></returns>
        private Type GetTypeForId(int tableId)
        {
            // The first type mapped to the table number wins; null is returned when none is.
            return tableIds.Where(item => item.Value == tableId).Select(item => item.Key).FirstOrDefault();
        }

        /// <summary>
        /// Searches for the row id in the relationship stack
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="rowId"></param>
        /// <param name="headers"></param>
        /// <returns></returns>
        private bool IsRecordReachable(int tableId, long rowId, IEnumerable<FileHeader> headers)
        {
            var queue = new Queue<FileHeader>();

            foreach (var header in headers.Where(
                item =>
                    item.TableId() == tableId
                        && item.Offset() == rowId))
                queue.Enqueue(header);

            //Keep going while we have nodes to traverse
            while (queue.Count != 0)
            {
                //Get the next node
                var current = queue.Dequeue();

                //All relationship deletes
                if (pendingInserts.ContainsKey(current.TableId()))
                {
                    //Is the delete we are check relavant?
                    if (pendingInserts[current.TableId()].Contains(current.Offset()))
                        return true;
                }

                // Children are matched only by parent table number, not by parent row, so every
                // header of a child table is queued; with self-referencing tables the loop keeps
                // running until a match returns true.
                foreach (var header in headers.Where(
                    item =>
                        item.ParentTableId() ==
                        current.TableId()))
                {
                    queue.Enqueue(header);
                }
            }

            //Not related to anything to be deleted
            return false;
        }

        /// <summary>
        /// Flush the database if needed
        /// </summary>
        private void CommitIfNeeded()
        {
            //Instead of flushing rewrite the database file
            if (hasPendingChanges || pendingInserts.Count > 0)
            {
                WriteDatabaseFile(false);
                return;
            }

            // With a transaction open the flush waits until the transaction ends.
            if (IsTransactionOpen)
                return;

            this.Flush();
        }
        
        /// <summary>
        ///     Rewrite the database file, applying the pending changes
        /// </summary>
        /// <param name="processRelationships"></param>
        private void WriteDatabaseFile(bool processRelationships)
        {
            bool processed = false;

            //Move our stream to the start of the data
            storageStream.Seek(GetDataStart(), SeekOrigin.Begin);

            //Get a temp stream 
            using (IStorageStream tempStream =
                context.storage.StreamFactory(GetTempFileName(), FileMode.Create, FileAccess.ReadWrite))
            {
                //Write our version number first
                this.WriteVersion(tempStream, DatabaseFileVersion);
                // The header tables are written in a fixed order right after the version, and
                // GetDataStart must match where this sequence ends.
                this.WritePageTable(tempStream, context.pageWriter);
                this.WriteIndexTable(tempStream, context.indexReader);
                this.WriteTableIds(tempStream);
                this.WriteRelationships(tempStream);
                this.WriteTriggers(tempStream);

                if (HasNoPendingChanges() && !processRelationships)
                {
                    //Copy whatever is left after the header
                    if (storageStream.Length > storageStream.Position)
                    {
                        if (context.context != null)
                        {
                            var newPosition = tempStream.Position;
                            var oldPosition = storageStream.Position;
                            // The data behind the header moves by the difference in header size,
                            // so cached positions in the context are shifted by the same amount
                            // before the bytes are copied. For example, an old data start of 400
                            // and a new one of 420 gives a shift of 20.
                            var shift = newPosition - oldPosition;
                            context.context.Shift(shift);
                        }

                        //Use a faster buffered copy method
                        context.storage.CopyStream(storageStream, tempStream);
                    }
                }
                else
                {
                    //Only clean nodes we processed
                    ApplyPendingChanges(storageStream, tempStream);
                    processed = true;

                    //We can't reuse the nodes b c they may be being using in the transaction
                    //We will clean up the unnecessary ids at the commit or rollback
                    if (IsTransactionOpen)
                    {
                        // With a transaction open, the blocks of pending inserts are released and
                        // their row positions dropped instead of rebuilding the free list, since
                        // those blocks may still be in use by the transaction.
                        foreach (var table in pendingInserts)
                        {
                            foreach (var rowId in table.Value)
                            {
                                //Find the node we need
                                var position = FindRowPosition(table.Key, rowId);

                                if (position.HasValue)
                                {
                                    var segment = context.pageReader.Find(BlockKind.Occupied, position.Value);

                                    if (segment != null)
                                        ReleaseBlock(segment);

                                    RemoveRowPosition(table.Key, rowId);
                                }
                            }
                        }
                    }
                    else
                    {
                        //Reuse the data now
                        BuildFreeSpaceList(tempStream);
                    }

                    //Free space
                    offsetCache.Clear();
                }

                //Get rid of the old database stream now
                storageStream.Dispose();

                // FileMode.Create truncates the old file before the temp contents are copied in; a
                // failure during the copy leaves the main file partly written.
                storageStream = context.storage.StreamFactory(GetStorageFileName(), FileMode.Create, FileAccess.ReadWrite);

                //Return to the beginning
                tempStream.Seek(0, SeekOrigin.Begin);

                //Replace the old file with the new one
                context.storage.CopyStream(tempStream, storageStream);
            }

            //Get rid of the temp file
            context.storage.DeleteFile(GetTempFileName());

            hasPendingChanges = false;

            // Pending inserts are cleared, and their ids removed from the indexes, only after
            // ApplyPendingChanges has used them.
            if (processed)
                FlushPendingInserts();

            this.Flush();
        }

        /// <summary>
        /// Is this table ok to compact?
        /// </summary>
        /// <returns></returns>
        private bool HasNoPendingChanges()
        {
            // Compaction by plain copy is only allowed when all four collections are empty; any
            // pending position, insert, segment or cached offset forces the slower rewrite through
            // ApplyPendingChanges.
            return context.positions.Count == 0 && pendingInserts.Count == 0 && context.segments.Count == 0 && offsetCache.Count == 0;
        }

        private void FlushPendingInserts()
        {
            //Clear the updates
            var inserts = new Dictionary<int, List<long>>(pendingInserts);
            pendingInserts.Clear();

            foreach (var item in inserts)
            {
                var table = item;

                if (indexManager.GetIndexNames(table.Key).Count > 0)
                {
                    //Remove the ids from the indexes
                    foreach (var rowId in item.Value)
                    {
                        indexManager.DeleteFromIndexes(table.Key, rowId);
                    }

                    //If we haven't written the data to the main database we can do it now
                    if (!IsTransactionOpen)
                        indexManager.SaveIfDirty(table.Key);
                }
            }
        }

        /// <summary>
        /// This is called internally only, compacts the data file and returns how many bytes were freed.
        /// </summary>
        private long CompactDatabaseFile()
        {
            long sizeDifference;
            recordSizes.Clear();

            //Allow us to reorganize our blocks
            context.pageReader.Rebuild();

            var reader = LoadIndex(storageStream);

            //After our compaction file has been made, scrap it
            using (IStorageStream compactStream = context.storage.StreamFactory(GetTempFileName(), FileMode.Create, FileAccess.ReadWrite))
            {
                //Write our version number first
                WriteVersion(compactStream, DatabaseFileVersion);

                //Keep all deltas since our last compaction
                var offsets = new Dictionary<int, Dictionary<long, long>>();
                Func<IStorageStream, bool> copyEntry = stream => CopyEntry(compactStream, offsets);
                Func<IStorageStream, bool> copyRecord = stream => CopyRecord(compactStream, offsets);
             
                if (context.context == null)
                {
                    context.encoder = null;
                    currentRecord = null;
                    storageStream.Seek(GetDataStart(), SeekOrigin.Begin);
                    ScanRecords(storageStream, copyEntry, copyRecord);
                }
                else
                {
                    foreach (EntryInfo entry in reader.GetEntries(null))
                    {
                        context.encoder = entry;
                        copyEntry(null);
                    }

                    //Loop thru each record only once per transaction
                    foreach (RecordNode node in reader.GetRecords())
                    {
                        currentRecord = node.Header();
                        copyRecord(null);
                    }
                }

                // The bytes freed are the old data file length minus the compacted length, for
                // example 10,000 minus 7,500 gives 2,500; a larger result file gives a negative
                // value.
                sizeDifference = dataStream.Length - compactStream.Length;

                //Get rid of the old data file
                dataStream.Dispose();

                //Copy the file we made to our main data file
                dataStream = context.storage.StreamFactory(GetDataFileName(), FileMode.Create, FileAccess.ReadWrite);

                //Move our stream back to the beginning
                compactStream.Seek(0, SeekOrigin.Begin);

                //Replace the old file with the new one
                context.storage.CopyStream(compactStream, dataStream);
            }

            context.storage.DeleteFile(GetTempFileName());

            return sizeDifference;
        }

        /// <summary>
        ///     Identify what records have been deleted so we can reclaim that space
        /// </summary>
        private void BuildFreeSpaceList(IStorageStream stream)
        {
            //First record found
            int tableIndexId = GetTypeId(typeof(TableIndex));

            //Rebuild everything
            context.pageReader.Rebuild();

            // The cast expects GetEntries to return a List; any other collection type throws here.
            var entries = (List<EntryInfo>)LoadIndex(stream).GetEntries(null);

            if (entries.Count > 0)
            {
                // Data begins at byte 8, so the first gap is measured from there.
                long position = 8;
                bool afterTableIndex = false;

                //Add blocks for any deleted stuff
                foreach (var entry in entries)
                {
                    //There was deleted data
                    if (position < entry.GetLength())
                    {
                        var segment = new CacheSegment(afterTableIndex ? BlockKind.TransactionEmpty : BlockKind.Empty, position,
                            entry.GetLength() - position);
                        context.pageReader.Add(segment);
                    }

                    // The next expected start is this entry's start plus its record size, for
                    // example 100 plus 40 gives 140.
                    position = entry.GetLength() + GetRecordSize(dataStream, entry.GetLength());
                    afterTableIndex = entry.GetWidth() == tableIndexId;
                }

                //Fill in the rest to the end
                if (position < DataFileSize)
                {
                    var segment = new CacheSegment(BlockKind.Empty, position, DataFileSize - position);
                    context.pageReader.Add(segment);
                }
            }
            else
            {
                // With no entries, everything after the first 8 bytes is free, if the file is
                // larger than that.
                if (DataFileSize > 8)
                {
                    //Fill in the rest to the end
                    var segment = new CacheSegment(BlockKind.Empty, 8, DataFileSize - 8);
                    context.pageReader.Add(segment);
                }
            }
        }

        /// <summary>
        /// Combine byte arrays
        /// </summary>
        /// <param name="arrays"></param>
        /// <returns></returns>
        private static byte[] ConcatBytes(byte[][] arrays)
        {
            var totalLength = 0;
            // Two passes: the first sizes the result, the second copies each array in order at a
            // running offset. For example, arrays of 3 and 5 bytes give 8 bytes, with the second
            // starting at offset 3. A null element throws.
            for (var index = 0; index < arrays.GetLength(0); index++)
            {
                totalLength += arrays[index].Length;
            }

            var result = new byte[totalLength];

            int offset = 0;

            for (int index = 0; index < arrays.GetLength(0); index++)
            {
                arrays[index].CopyTo(result, offset);
                offset += arrays[index].Length;
            }

            return result;
        }

#endregion

        #region Indexes

        /// <summary>
        /// Find the integer identifier value for this type 
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        internal int GetTypeId(Type type)
        {
            if (tableIds.ContainsKey(type))
                return tableIds[type];

            // Returns -1 for a type that has no table number.
            return -1;
        }

#endregion

        #region Properties and Fields

        /// <summary>
        /// Find the public fields on this class
        /// </summary>
        /// <returns></returns>
        internal static IEnumerable<FieldInfo> GetCachedFields(Type type)
        {
            // The lock covers both the lookup and the add, so two threads cannot build and add the
            // same type twice, which would throw on the duplicate key.
            lock (fieldCache)
            {
                if (fieldCache.ContainsKey(type))
                    return fieldCache[type];

                var fields = type.GetFields(
                    BindingFlags.SetField | BindingFlags.Public |
                    BindingFlags.FlattenHierarchy | BindingFlags.Instance);

                // The predicate keeps a field only when its declaring type's name contains
                // "Dictionary" or its full name starts with the HashSet namespace; fields declared
                // on other types are dropped, and "_pk" and static fields are always excluded.
                var filtered = fields.Where(field => !field.IsStatic && field.DeclaringType != null &&
                                     field.Name != "_pk" &&                                                              //Not primary key since it is serialized separately
                                     (field.DeclaringType.Name.Contains("Dictionary") ||                               //We can't serialize dictionaries(they will fail) in Portable PCL (in serialization)
                                         field.DeclaringType.FullName.StartsWith("System.Collections.Generic.HashSet")     //We can't serialize hashsets in the Portable PCL (in deserialization)
                                     ));

                var result = filtered.ToList();

                fieldCache.Add(type, result);

                return result;
            }
        }

        /// <summary>
        /// Find the public properties on this class
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        internal static List<PropertyInfo> GetCachedProperties(Type type)
        {
            lock (propertyCache)
            {
                if (propertyCache.ContainsKey(type))
                    return propertyCache[type];

                var properties = type.GetProperties(BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.Instance);
                
                // Only readable and writable properties without NotMapped, including an inherited
                // NotMapped, are kept.
                var filtered = properties.Where(property => property.GetCustomAttributes(typeof(NotMappedAttribute), true).Length == 0 && property.CanRead && property.CanWrite);

                var result = filtered.ToList();

                propertyCache.Add(type, result);

                return result;
            }
        }

#endregion
    }
}
