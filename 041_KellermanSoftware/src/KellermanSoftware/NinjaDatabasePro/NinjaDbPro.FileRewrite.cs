/*
 * Rewrites the database's index file and compacts its data file. Each works by streaming into a
 * temporary stream and then copying that stream back over the original file. SaveChanges picks a
 * path: a full rewrite when changes are pending, otherwise a plain flush. RewriteDatabaseFile
 * writes the header tables and then either copies the old body unchanged or calls
 * MergeTransactionChanges. That merge drops records queued for deletion and rows of truncated
 * tables, cascades through relationship headers via HasDependentRecord, and writes surviving
 * records before headers. CompactDataFile packs records into a new data file, remaps header
 * positions, then forces a full index rewrite; the lazyValueCache, freeSlots, blocks and
 * indexLookups collections and the shared context carry state between these steps.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System;
using System.IO;
using Indexing;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// A .NET object database
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Queues the parent header of every page-index key reference that matches this type, node
        /// and record id into blocks. A header is skipped when blocks already holds one with the
        /// same row count, slot and offset, so repeated calls for the same record add it once.
        /// </summary>
        private void AddPendingRecord(int typeId, int node, long recordIndex)
        {
            foreach (var otherNode in GetOrLoadPageIndex(storageStream).GetKeyReferences()
                .Where(r => r.GetParent().GetRowCount() == typeId && r.GetParent().GetSlot() == node && r.GetId() == recordIndex))
            {
                // Matching uses the type id plus the parent's slot and offset, not object
                // identity, so an equal header that is a separate instance still counts as
                // present.
                var listNodes = blocks.Where(n => n.GetRowCount() == typeId && n.GetSlot() == otherNode.GetParent().GetSlot() && n.GetOffset() == otherNode.GetParent().GetOffset());
                if (!listNodes.Any())
                {
                    blocks.Add(otherNode.GetParent());
                }
            }
        }

        /// <summary>
        /// Builds the body of the new index file from the old one. Records and headers are first
        /// gathered into memory, then records are written, and headers follow only after all
        /// records are written. At the end blocks is emptied.
        /// </summary>
        private void MergeTransactionChanges(IStorageStream currentStream, IStorageStream newStream)
        {
            // Maps type id to record id to the record's position in the old stream; only records
            // that survive deletion are placed here.
            var newMap = new Dictionary<int, Dictionary<long, long>>();
            // Every relationship header seen during the gather, kept in gather order; it is both
            // the output list and the graph searched by HasDependentRecord.
            var pendingHeaders = new List<PageHeader>();
            Func<IStorageStream, bool> collectRecord = stream =>
            {
                var block = context.CurrentBlock;
                // Records queued for deletion and the rows of truncated tables are not gathered, so
                // they never reach the new file; the after-delete triggers of a queued record fire.
                if (freeSlots.Contains(block.GetTypeId()) || lazyValueCache.ContainsKey(block.GetTypeId()) && lazyValueCache[block.GetTypeId()].Contains(block.GetRecordId()))
                {
                    context.RowsDeleted++;
                    FireTriggers(GetTypeById(block.GetTypeId()), block.GetRecordId(), TriggerAction.AfterDelete);
                    return true;
                }

                // The inner map for a type is created on its first surviving record.
                if (!newMap.ContainsKey(block.GetTypeId()))
                {
                    newMap.Add(block.GetTypeId(), new Dictionary<long, long>());
                }

                // Assignment by indexer means a record id seen twice keeps the position seen last,
                // so no duplicate-key exception is thrown.
                newMap[block.GetTypeId()][block.GetRecordId()] = block.GetPosition();
                return true;
            };
            Func<IStorageStream, bool> collectHeader = stream =>
            {
                pendingHeaders.Add(context.CurrentHeader);
                return true;
            };

            // Without an in-memory graph the old stream is scanned, and the callbacks read the
            // current block or header from the context. Clearing both first keeps a stale value
            // from an earlier pass out of the scan.
            if (context.Graph == null)
            {
                context.CurrentBlock = null;
                context.CurrentHeader = null;
                ScanRecords(currentStream, collectRecord, collectHeader);
            }
            else
            {
                // With a graph, each block is removed from it as it is gathered, and the graph is
                // reset after the headers are read. The graph is therefore empty once the merge
                // ends.
                foreach (var block in context.Graph.GetBlocks(null))
                {
                    context.CurrentBlock = block;
                    context.Graph.Remove(block.GetTypeId(), block.GetRecordId());
                    collectRecord(null);
                }

                foreach (var reference in context.Graph.GetKeyReferences())
                {
                    context.CurrentHeader = reference.GetParent();
                    collectHeader(null);
                }

                context.Graph.Reset();
            }

            // Headers that belong to cascaded records; they are skipped in the header pass below.
            var excludeInserts = new List<PageHeader>();
            foreach (var pendingMapItem in newMap)
            {
                foreach (var pendingMapKey in pendingMapItem.Value.Keys)
                {
                    // A surviving record that can be reached through headers from a record queued
                    // for deletion is deleted as well. Its headers are excluded, the cascade count
                    // rises, its after-delete triggers fire and its space is returned, and it is
                    // not written.
                    if (HasDependentRecord(pendingMapItem.Key, pendingMapKey, pendingHeaders))
                    {
                        // A header belongs to a record when its row count equals the record's type
                        // id and its size equals the record id.
                        excludeInserts.AddRange(pendingHeaders.Where(h => h.GetRowCount() == pendingMapItem.Key && h.GetSize() == pendingMapKey));
                        context.CascadeCount++;

                        var foundTypeId = this.GetTypeById(pendingMapItem.Key);

                        FireTriggers(foundTypeId, pendingMapKey, TriggerAction.AfterDelete);

                        AddUnusedSpace(pendingMapItem.Key, pendingMapKey);

                        continue;
                    }

                    // Only records not caught by the cascade reach the new stream, each with the
                    // position gathered for it.
                    WriteSimpleRecord(newStream, pendingMapItem.Key, pendingMapKey, newMap[pendingMapItem.Key][pendingMapKey]);
                }

            }

            // Headers are written only after all records, and only when they are not excluded, do
            // not link into a truncated table and are not already listed in the block list, which
            // stops duplicates.
            foreach (var input in pendingHeaders)
            {
                if (!excludeInserts.Contains(input) && !freeSlots.Contains(input.GetRowCount()))
                {
                    if (!blocks.Any(b => b.GetSlot() == input.GetSlot() && b.GetOffset() == input.GetOffset()))
                    {
                        WriteRangeRecord(newStream, input.GetSlot(), input.GetRowCount(), input.GetOffset(), input.GetSize(), input.GetRevision(), input.GetTimestamp());
                    }
                }
            }

            // Emptying blocks matters to HasNoPendingChanges; otherwise the next save would take
            // the merge path again.
            blocks.Clear();
        }

        /// <summary>
        /// Reverse lookup from table id to type. When no entry has that id, FirstOrDefault returns
        /// a default pair and the result is null.
        /// </summary>
        private Type GetTypeById(int foundTypeId)
        {
            var typePair = context.Types.FirstOrDefault(s => s.Value == foundTypeId);
            var foundType = typePair.Key;
            return foundType;
        }

        /// <summary>
        /// Breadth-first walk over headers, starting from those that point at the given record (row
        /// count equals the type, size equals the node). It returns true as soon as a reached
        /// header's other end, its slot and offset, is listed in lazyValueCache as queued for
        /// deletion.
        /// </summary>
        private bool HasDependentRecord(int destinationType, long destinationNode, IEnumerable<PageHeader> serializersToProcess)
        {
            //Also check indirect
            var q = new Queue<PageHeader>();
            // Guards the queue, so a header is processed once even when several paths lead to it.
            var visited = new HashSet<PageHeader>();

            foreach (var s in serializersToProcess.Where(s => s.GetRowCount() == destinationType && s.GetSize() == destinationNode))
            {
                if (visited.Add(s))
                {
                    q.Enqueue(s);
                }
            }

            while (q.Count != 0)
            {
                var currentRelationship = q.Dequeue();

                // The slot is used as the type id and the offset as the record id in the deletion
                // queue.
                if (lazyValueCache.ContainsKey(currentRelationship.GetSlot()))
                {
                    if (lazyValueCache[currentRelationship.GetSlot()].Contains(currentRelationship.GetOffset()))
                    {
                        return true;
                    }
                }


                // Headers that point at the current related record are queued in turn. Each
                // header is queued at most once, so cycles among headers end the walk.
                foreach (var subRelationship in serializersToProcess.Where(s => s.GetRowCount() == currentRelationship.GetSlot() && s.GetSize() == currentRelationship.GetOffset()))
                {
                    if (visited.Add(subRelationship))
                    {
                        q.Enqueue(subRelationship);
                    }
                }

            }

            // The queue emptied without reaching a queued deletion, so the record has no deleted
            // ancestor.
            return false;
        }

        /// <summary>
        /// Any forced rewrite or queued deletion needs a new file; only when neither is present is
        /// a plain flush enough.
        /// </summary>
        private void SaveChanges()
        {
            if (context.RequiresRewrite || lazyValueCache.Count > 0)
            {
                //There are updates which means we must create a new file
                RewriteDatabaseFile(false);
            }
            else
            {
                // Inside an open transaction even the flush is held back, leaving the file
                // untouched until the transaction completes.
                if (IsTransactionOpen)
                {
                    return;
                }

                //No updates so just do a fast flush
                Flush();
            }
        }

        /// <summary>
        /// When newFile is false and nothing is pending, the body after the header is copied as is;
        /// otherwise it goes through the merge. The finished temp stream then replaces the index
        /// file, which is created anew. Pending deletions are pushed into the indexes only on the
        /// merge path.
        /// </summary>
        private void RewriteDatabaseFile(bool newFile)
        {
            bool needIndex = false;
            // The page index is read from the old file while the header sizes still describe it;
            // the merge below and the position shift work on it.
            GetOrLoadPageIndex(storageStream);
            // Leaves the old stream just past its header, so its position marks where its body
            // starts; the copy and the shift below rely on that.
            storageStream.Seek(GetHeaderSize(), SeekOrigin.Begin);
            using (var newStream = context.Storage.StreamFactory(GetTempFilePath(), FileMode.Create,
                FileAccess.ReadWrite))
            {
                // The header sections are written in a fixed order that the reader of the file
                // expects.
                WriteVersion(newStream, DatabaseFileVersion);
                WriteFileState(newStream, bulkMode);
                WriteFileFlags(newStream, indexType);
                WriteTypeTable(newStream);
                WriteIndexTable(newStream);
                WriteRecordList(newStream);


                // Passing true for newFile forces the merge even when no collection holds pending
                // work, as CompactDataFile does.
                if (HasNoPendingChanges() && !newFile)
                {
                    if (storageStream.Length > storageStream.Position)
                    {

                        if (context.Graph != null)
                        {
                            // The new header may differ in size from the old one. Example: if the
                            // new body starts at 140 and the old at 120, positionMove is 20 and
                            // the graph is told of that 20-byte shift.
                            long newTriggersOffset = newStream.Position;
                            long oldTriggersOffset = storageStream.Position;
                            long positionMove = newTriggersOffset - oldTriggersOffset;
                            context.Graph.UpdateStreamPosition(positionMove);
                        }

                        context.Storage.CopyStream(storageStream, newStream);
                    }
                }
                else
                {
                    // Setting needIndex here makes the index deletions run after the file is
                    // replaced.
                    MergeTransactionChanges(storageStream, newStream);
                    needIndex = true;

                    // Inside a transaction the free-space map is adjusted one deleted record at a
                    // time. Outside one, it is rebuilt from the whole new stream.
                    if (IsTransactionOpen)
                    {
                        foreach (KeyValuePair<int, List<long>> mapItem in lazyValueCache)
                        {
                            foreach (long node in mapItem.Value)
                            {
                                long? position = FindIndexEntry(mapItem.Key, node);
                                if (position != null)
                                {
                                    var obj = context.Serializer.Deserialize(BlockKind.Data, position.Value);
                                    if (obj is CharData)
                                    {
                                        CoalesceFreeSpace(obj as CharData);

                                    }
                                    // The record's index entry is removed only when one was found,
                                    // so missing entries are skipped.
                                    RemoveIndexEntry(mapItem.Key, node);
                                }
                            }
                        }
                    }
                    else
                    {
                        RebuildFreeBlocks(newStream);
                    }

                    // Cached lookups point into the old file layout, so they are dropped after a
                    // merge.
                    indexLookups.Clear();

                }

                // The old stream is disposed before the index file is opened again with
                // FileMode.Create, which truncates it. The temp stream is then copied in from its
                // start.
                storageStream.Dispose();
                storageStream = context.Storage.StreamFactory(GetIndexFilePath(), FileMode.Create,
                    FileAccess.ReadWrite);
                newStream.Seek(0, SeekOrigin.Begin);
                context.Storage.CopyStream(newStream, storageStream);
            }

            // The temp file is deleted only after its using block has closed it.
            context.Storage.DeleteFile(GetTempFilePath());
            bool saveNeedsLock = needIndex;
            context.RequiresRewrite = false;
            if (saveNeedsLock)
            {
                FlushPendingJournal();
            }

            // Flush runs on both paths, after the journal flush when there was one.
            Flush();
        }

        /// <summary>
        /// True only when no truncated table, queued deletion, queued header or cached lookup
        /// remains.
        /// </summary>
        private bool HasNoPendingChanges()
        {
            return freeSlots.Count == 0 && lazyValueCache.Count == 0 && blocks.Count == 0 && indexLookups.Count == 0;
        }

        /// <summary>
        /// The queue is copied and cleared before use, so it is empty even if an index update
        /// throws part way. Deletions are applied only to types that have named indexes.
        /// </summary>
        private void FlushPendingJournal()
        {
            var items = new Dictionary<int, List<long>>(lazyValueCache);
            lazyValueCache.Clear();

            foreach (var item in items)
            {
                if (indexManager.GetIndexNames(item.Key).Count > 0)
                {
                    foreach (var value in item.Value)
                    {
                        indexManager.DeleteRecordFromIndexes(item.Key, value);
                    }

                    // Inside a transaction the index deletions stay in memory; they are saved only
                    // when no transaction is open.
                    if (!IsTransactionOpen)
                        indexManager.SaveIfDirty(item.Key);
                }
            }
        }

        /// <summary>
        /// Copies every record back to back into a new data file and returns the number of bytes
        /// saved. Example: a 10,000-byte data file packed to 7,500 bytes returns 2,500.
        /// </summary>
        private long CompactDataFile()
        {
            //Clear serializer cache since we are streaming all objects sequentially
            long newSize;
            // Sizes and cached objects refer to old offsets, so both are cleared before any record
            // moves.
            context.RecordSizes.Clear();
            context.Serializer.ClearCache();
            var pageIndex = GetOrLoadPageIndex(storageStream);

            using (var newStream = context.Storage.StreamFactory(GetTempFilePath(), FileMode.Create, FileAccess.ReadWrite))
            {
                WriteVersion(newStream, DatabaseFileVersion);

                var newMap = new Dictionary<int, Dictionary<long, long>>();
                // newMap here maps type id to old data position to new position, which is the
                // reverse of its use in the merge.
                Func<IStorageStream, bool> copyRecord = stream =>
                {
                    var block = context.CurrentBlock;
                    if (!newMap.ContainsKey(block.GetTypeId()))
                    {
                        newMap.Add(block.GetTypeId(), new Dictionary<long, long>());
                    }

                    newMap[block.GetTypeId()][block.GetPosition()] = newStream.Position;
                    context.DataStream.Seek(block.GetPosition(), SeekOrigin.Begin);
                    // A record is its format byte and its byte array; the page index follows it.
                    newStream.WriteByte((byte)context.DataStream.ReadByte());
                    // The page index gets the new position before the byte array is written,
                    // because the record starts at the position noted before its format byte.
                    pageIndex.SetRecordPosition(block.GetTypeId(), block.GetKey(), newMap[block.GetTypeId()][block.GetPosition()]);
                    WriteByteArray(newStream, ReadByteArray(context.DataStream));
                    return true;
                };
                // Each header's parent end (revision, keyed under its slot) and child end
                // (timestamp, keyed under its row count) are remapped. A position not in newMap
                // stays as it was.
                Func<IStorageStream, bool> moveHeader = stream =>
                {
                    var header = context.CurrentHeader;
                    Dictionary<long, long> positions;
                    if (newMap.TryGetValue(header.GetSlot(), out positions) && positions.ContainsKey(header.GetRevision()))
                    {
                        header.SetRevision(positions[header.GetRevision()]);
                    }

                    // The child end (the timestamp) moves the same way.
                    if (newMap.TryGetValue(header.GetRowCount(), out positions) && positions.ContainsKey(header.GetTimestamp()))
                    {
                        header.SetTimestamp(positions[header.GetTimestamp()]);
                    }

                    return true;
                };

                // In the graph branch all records are copied before any header is moved, so every
                // copied position is in newMap by then.
                if (context.Graph == null)
                {
                    context.CurrentBlock = null;
                    context.CurrentHeader = null;
                    storageStream.Seek(GetHeaderSize(), SeekOrigin.Begin);
                    ScanRecords(storageStream, copyRecord, moveHeader);
                }
                else
                {
                    foreach (var block in pageIndex.GetBlocks(null))
                    {
                        context.CurrentBlock = block;
                        copyRecord(null);
                    }

                    foreach (var reference in pageIndex.GetKeyReferences())
                    {
                        context.CurrentHeader = reference.GetParent();
                        moveHeader(null);
                    }
                }

                // Taken before the old data stream is closed, while both lengths are still
                // readable.
                newSize = context.DataStream.Length - newStream.Length;
                context.DataStream.Dispose();

                context.DataStream = context.Storage.StreamFactory(GetDataFilePath(), FileMode.Create, FileAccess.ReadWrite);
                newStream.Seek(0, SeekOrigin.Begin);
                context.Storage.CopyStream(newStream, context.DataStream);
            }

            context.Storage.DeleteFile(GetTempFilePath());

            // The index file is written again from the moved page index, and the free space is
            // counted anew.
            context.RecordIndex.Clear();
            // Clearing RecordIndex and passing true forces the merge path. That path writes
            // positions from the updated page index and rebuilds the free-space map.
            RewriteDatabaseFile(true);

            return newSize;

        }
        /// <summary>
        /// Rebuilds the free-space map from the gaps between blocks in the new file. Blocks are
        /// read in the order given, and each gap is measured only against the block before it.
        /// </summary>
        private void RebuildFreeBlocks(IStorageStream newStream)
        {
            // Gaps that follow a TableIndex record are marked as index space rather than general
            // free space; the id is -1 when that type is not registered.
            int hashCode = GetTableId(typeof(TableIndex));
            context.Serializer.ClearCache();

            var metas = GetOrLoadPageIndex(newStream).GetBlocks(null);

            if (metas.Count > 0)
            {
                // Offsets below 8 are never counted as free.
                long nextStart = 8;
                bool isTableIndex = false;
                foreach (var meta in metas)
                {
                    // Example: blocks at 8 (20 bytes) and 50 (10 bytes) with a data file of 100
                    // bytes give a gap of 22 bytes at 28, then a tail of 40 bytes at 60.
                    if (nextStart < meta.GetPosition())
                    {
                        var fragment = new CharData(isTableIndex ? BlockKind.Index : BlockKind.Free, nextStart,
                            meta.GetPosition() - nextStart);

                        context.Serializer.AddFreeBlock(fragment);
                    }

                    nextStart = meta.GetPosition() + GetRecordSize(context.DataStream, meta.GetPosition());
                    // The kind of the next gap depends on the block just passed.
                    isTableIndex = meta.GetTypeId() == hashCode;
                }

                // Space after the last block up to the end of the data file is always plain free
                // space.
                if (nextStart < DataFileSize)
                {
                    var fragment = new CharData(BlockKind.Free, nextStart, DataFileSize - nextStart);
                    context.Serializer.AddFreeBlock(fragment);
                }
            }
            else
            {
                // With no blocks at all, everything after the first 8 bytes is one free block,
                // unless the file is 8 bytes or less.
                if (DataFileSize > 8)
                {
                    var fragment = new CharData(BlockKind.Free, 8, DataFileSize - 8);
                    context.Serializer.AddFreeBlock(fragment);
                }
            }


        }

        /// <summary>
        /// Appends all the byte[] in order
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        static byte[] ConcatenateBytes(params byte[][] bytes)
        {
            // Two passes: the first sums the lengths so that a single array of the exact size can
            // be made, and the second copies each array at its running offset. Example: arrays of
            // 3 and 5 bytes give 8 bytes, the second starting at offset 3. No arguments give an
            // empty array.
            var totalLength = 0;
            for (var i = 0; i < bytes.GetLength(0); i++)
            {
                totalLength += bytes[i].Length;
            }

            var combinedBytes = new byte[totalLength];
            var startPosition = 0;

            for (var i = 0; i < bytes.GetLength(0); i++)
            {
                bytes[i].CopyTo(combinedBytes, startPosition);
                startPosition += bytes[i].Length;
            }

            return combinedBytes;
        }

        /// <summary>
        /// Looks for the type in the types dictionary
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        internal int GetTableId(Type type)
        {
            // Returns -1 for a type that has no table id.
            return context.Types.ContainsKey(type) ? context.Types[type] : -1;
        }

        /// <summary>
        /// Returns writable fields
        /// </summary>
        /// <param name="typeObject"></param>
        /// <returns></returns>
        internal static IEnumerable<FieldInfo> GetCachedFields(Type typeObject)
        {
            // The lock makes the check-then-add atomic, so two threads cannot add the same type
            // twice. Later calls return the same cached list instance.
            lock (fieldCache)
            {
                if (fieldCache.ContainsKey(typeObject)) return fieldCache[typeObject];

                // Only public instance fields that pass IsColumnField are kept.
                var fields = typeObject.GetFields(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetField);
                var fieldInfos = fields.Where(IsColumnField);
                var fieldList = fieldInfos.ToList();
                fieldCache.Add(typeObject, fieldList);

                return fieldList;
            }
        }

        /// <summary>
        /// Returns the settable properties of the object
        /// </summary>
        /// <param name="typeObject"></param>
        /// <returns></returns>
        internal static List<PropertyInfo> GetCachedProperties(Type typeObject)
        {
            // Same caching scheme as the fields, keeping public instance properties that pass
            // IsWritableColumnProperty.
            lock (propertyCache)
            {
                if (propertyCache.ContainsKey(typeObject)) return propertyCache[typeObject];

                var properties = typeObject.GetProperties(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public);
                var propertyInfos = properties.Where(IsWritableColumnProperty);
                var propertyList = propertyInfos.ToList();
                propertyCache.Add(typeObject, propertyList);

                return propertyList;
            }
        }

    }
}
