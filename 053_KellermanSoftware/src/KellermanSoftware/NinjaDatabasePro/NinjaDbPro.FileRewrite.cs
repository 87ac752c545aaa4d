/*
 * Rewrites and compacts the database's storage files through a temporary stream, and caches
 * reflection data per type. WriteFile builds a new image (version, header, indexes, table index,
 * data, additions). It then either appends the old index stream's tail or, when deletions, queued
 * records, moves or freed ids are pending, rebuilds records through ApplyChanges, and copies the
 * image over a recreated index stream. ApplyChanges and CompactFile feed two read callbacks either
 * from ReadRecords or from a dependency graph's nodes and cells. DeletedRecords, table id to
 * positions, is read during the rewrite and cleared afterwards by FlushIndexChanges.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using App.IndexManagement;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Embedded database library
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        ///<summary>
        ///Rewrites the records of the source stream into the target stream
        ///</summary>
        ///<param name="source"></param>
        ///<param name="target"></param>
        private void ApplyChanges(IStorageStream source, IStorageStream target)
        {
            // moves maps a table id to a map from old record position to new position, and layouts
            // collects link records; both are handed to the rewrite read callbacks, and everything
            // after the reads works from what they then hold.
            var moves = new Dictionary<int, Dictionary<long, long>>();
            var layouts = new List<StorageLayout>();

            // Both callbacks ignore their stream argument and always work on target, which is why
            // the dependency branch can invoke them with null.
            Func<IStorageStream, bool> storageFileObjectBeginRead =
                s => BeginRewriteRead(target, moves, layouts);

            Func<IStorageStream, bool> storageFileObjectFinishedRead =
                s => FinishRewriteRead(target, moves, layouts);

            // Without a dependency graph the records are read straight from source, with
            // CurrentItem and currentRecord reset first so the callbacks start with no item or
            // record set.
            if (fileContext.Dependencies == null)
            {
                fileContext.CurrentItem = null;
                currentRecord = null;

                ReadRecords(source, storageFileObjectBeginRead, storageFileObjectFinishedRead);
            }
            else
            {
                // With a dependency graph every node is released in the graph and then replayed
                // through the begin callback, then every cell's record goes through the finish
                // callback; the graph is cleared afterwards.
                foreach (StringDecoder item in fileContext.Dependencies.GetNodes(null))
                {
                    fileContext.CurrentItem = item;
                    fileContext.Dependencies.Release(item.GetIndex(), item.GetTimestamp());

                    storageFileObjectBeginRead(null);
                }

                foreach (ValueCell cell in fileContext.Dependencies.GetCells())
                {
                    currentRecord = cell.GetRecord();
                    storageFileObjectFinishedRead(null);
                }

                fileContext.Dependencies.Clear();
            }

            List<StorageLayout> removed = new List<StorageLayout>();

            // Each moved record either cascades as a delete, when it or anything linked to it is
            // in DeletedRecords, or is copied from its old position s to its new position
            // moves[table][s] in target.
            foreach (var item in moves)
            {
                //Keep track of removed items
                foreach (long s in item.Value.Keys)
                {
                    if (HasDependents(item.Key, s, layouts))
                    {
                        // Layouts whose width and origin match the deleted record are remembered
                        // so the layout loop below does not write them to target.
                        removed.AddRange(layouts.Where(layout => layout.GetWidth() == item.Key && layout.GetOrigin() == s));

                        deletedCount++;

                        // GetTableType yields null for an id no registered type has; the trigger
                        // and cache removal follow once the record has been left out of target.
                        Type type = GetTableType(item.Key);
                        FireTrigger(type, s, TriggerAction.AfterDelete);
                        DeleteFromCache(item.Key, s);
                    }
                    else
                    {
                        CopyRecord(target, item.Key, s, moves[item.Key][s]);
                    }
                }
            }

            // Surviving layouts are written to target unless a queued record has the same width
            // and origin; QueuedRecords is cleared afterwards so the next rewrite does not filter
            // against these entries again.
            foreach (StorageLayout layout in layouts)
            {
                if (removed.Contains(layout))
                    continue;

                if (!fileContext.QueuedRecords.Any(queued => queued.GetWidth() == layout.GetWidth() && queued.GetOrigin() == layout.GetOrigin()))
                {
                    WriteLayout(target, layout.GetWidth(), layout.GetHeight(), layout.GetOrigin(), layout.GetSize(), layout.GetCapacity(), layout.GetReserve());
                }
            }

            fileContext.QueuedRecords.Clear();
        }

        /// <summary>
        /// Gets the type for a table id
        /// </summary>
        private Type GetTableType(int id)
        {
            // Reverse lookup over tableIds by value; FirstOrDefault yields null when no type has
            // the id.
            return (from pair in tableIds where pair.Value.Equals(id) select pair.Key).FirstOrDefault();
        }

        ///<summary>
        ///Determines if a record or one of the records it is linked to has been deleted
        ///</summary>
        ///<param name="tableId"></param>
        ///<param name="sourcePosition"></param>
        ///<param name="connectedPositions"></param>
        ///<returns></returns>
        private bool HasDependents(int tableId, long sourcePosition, IEnumerable<StorageLayout> connectedPositions)
        {
            // Breadth-first walk over the links. The start is every layout whose height matches
            // the table id and whose size matches the source position. Each next step follows a
            // link whose height and size match the current layout's width and origin. It returns
            // true when any record it reaches is in DeletedRecords, so a deletion cascades through
            // any number of links. A visited set lets each layout be queued through a link at most
            // once, so the walk also ends when the links form a cycle.
            Queue<StorageLayout> queue = new Queue<StorageLayout>();
            HashSet<StorageLayout> visited = new HashSet<StorageLayout>();

            foreach (StorageLayout layout in connectedPositions.Where(s => s.GetHeight() == tableId && s.GetSize() == sourcePosition))
            {
                queue.Enqueue(layout);
            }

            while (queue.Count > 0)
            {
                StorageLayout current = queue.Dequeue();

                // DeletedRecords is keyed by table id, so a layout's width is used as the table id
                // and its origin as the record position; the start layouts are tested as well, not
                // only those reached through links.
                if (fileContext.DeletedRecords.ContainsKey(current.GetWidth()) &&
                    fileContext.DeletedRecords[current.GetWidth()].Contains(current.GetOrigin()))
                    return true;

                foreach (StorageLayout innerLayout in connectedPositions.Where(s => s.GetHeight() == current.GetWidth() && s.GetSize() == current.GetOrigin()))
                {
                    if (visited.Add(innerLayout))
                        queue.Enqueue(innerLayout);
                }
            }

            return false;
        }

        /// <summary>
        /// Saves the pending changes or flushes
        /// </summary>
        private void AutoSave()
        {
            // Any pending save or deletion forces a full WriteFile; otherwise a flush happens only
            // outside a transaction, so inside an open transaction with nothing pending this does
            // nothing.
            if (fileContext.SaveNeeded || fileContext.DeletedRecords.Count > 0)
            {
                WriteFile(false);
            }
            else if (!IsTransactionOpen)
            {
                Flush();
            }
        }

        /// <summary>
        /// Saves a database
        /// </summary>
        private void WriteFile(bool bypass)
        {
            // loadData is set only on the rewrite path, where the deleted records must afterwards
            // be removed from the index cache.
            bool loadData = false;

            //Position yourself at the end of the data, this is where we append
            indexStream.Seek(GetAppendPosition(), SeekOrigin.Begin);

            // The new image is built in a temp stream and copied over the index stream at the end;
            // leaving this using block disposes temp before its file is deleted below.
            using (IStorageStream temp = fileContext.Storage.StreamFactory(GetTempFilename(), FileMode.Create, FileAccess.ReadWrite))
            {
                //Write out the database version
                WriteVersion(temp, DatabaseFileVersion);

                WriteHeader(temp, fileState);

                WriteIndexes(temp, fileContext.IndexManager);

                //Write the table index block
                WriteIndex(temp);

                //Write the data file
                WriteData(temp);

                WriteAdditions(temp);

                //If nothing was removed or moved we can append to the file
                if (HasNoPendingChanges() && !bypass)
                {
                    // Appending is done only if the old stream still holds bytes past the append
                    // position; those bytes are copied behind the newly written sections.
                    if (indexStream.Length > indexStream.Position)
                    {
                        if (fileContext.Dependencies != null)
                        {
                            // The old tail lands at temp's current position rather than where it
                            // was, so every dependency location shifts by the difference; for
                            // example temp at 500 and the old stream at 420 move each location 80
                            // bytes later.
                            long tempPosition = temp.Position;
                            long dataStreamPosition = indexStream.Position;
                            long diff = tempPosition - dataStreamPosition;

                            //Adjust the object dependency locations
                            fileContext.Dependencies.AdjustLocations(diff);
                        }

                        //Copy the rest of the old file to the new one
                        fileContext.Storage.CopyStream(indexStream, temp);
                    }
                }
                else
                {
                    // The rewrite copies surviving records into temp and drops deleted ones; it
                    // runs while DeletedRecords still holds the deletions, which are cleared only
                    // at the end of WriteFile.
                    ApplyChanges(indexStream, temp);

                    loadData = true;

                    // Inside a transaction the free list is not rebuilt; each deleted record that
                    // still has an index key has its Record block released, if one is found, and
                    // its index entry removed. Outside a transaction the free list is rebuilt from
                    // the new image.
                    if (IsTransactionOpen)
                    {
                        foreach (KeyValuePair<int, List<long>> pair in fileContext.DeletedRecords)
                        {
                            foreach (long position in pair.Value)
                            {
                                long? key = GetIndexKey(pair.Key, position);

                                if (key.HasValue)
                                {
                                    RecordLocator locator = freeBlocks.FindByKey(BlockKind.Record, key.Value);

                                    if (locator != null)
                                        ReleaseBlock(locator);

                                    RemoveIndexEntry(pair.Key, position);
                                }
                            }
                        }
                    }
                    else
                        BuildFreeSpaceList(temp);

                    // pendingMoves is emptied so HasNoPendingChanges can report no changes on the
                    // next save.
                    pendingMoves.Clear();
                }

                //Close your stream and create a new one
                indexStream.Dispose();

                // FileMode.Create truncates the old file, so the index stream ends up holding
                // exactly the rewound temp image.
                indexStream = fileContext.Storage.StreamFactory(GetIndexFilename(),
                                                                FileMode.Create,
                                                                FileAccess.ReadWrite);

                //Move temp file to data file
                temp.Seek(0, SeekOrigin.Begin);

                fileContext.Storage.CopyStream(temp, indexStream);
            }

            //Remove your temp file
            fileContext.Storage.DeleteFile(GetTempFilename());

            //Reset variables
            fileContext.SaveNeeded = false;

            // FlushIndexChanges empties DeletedRecords, so it must run after the rewrite and the
            // transaction loop above have read it.
            if (loadData)
                FlushIndexChanges();

            Flush();
        }

        /// <summary>
        /// True if nothing was removed, deleted or moved
        /// </summary>
        private bool HasNoPendingChanges()
        {
            // WriteFile takes the append path only when all four collections are empty; a single
            // freed id, deletion, queued record or pending move forces a full rewrite.
            return freeIds.Count == 0 && fileContext.DeletedRecords.Count == 0 && fileContext.QueuedRecords.Count == 0 && pendingMoves.Count == 0;
        }

        /// <summary>
        /// Removes the deleted records from the indexes
        /// </summary>
        private void FlushIndexChanges()
        {
            // The deletions are copied and the shared dictionary cleared before processing, and
            // the copy holds the same position lists; tables with no cached index entries are
            // skipped, so their positions are simply dropped.
            var deleted = new Dictionary<int, List<long>>(fileContext.DeletedRecords);
            fileContext.DeletedRecords.Clear();

            foreach (KeyValuePair<int, List<long>> pair in deleted)
            {
                if (fileContext.IndexCache.GetTableEntries(pair.Key).Count > 0)
                {
                    foreach (long position in pair.Value)
                    {
                        fileContext.IndexCache.RemoveEntry(pair.Key, position);
                    }

                    // Inside a transaction the removals stay in the cache without being saved.
                    if (!IsTransactionOpen)
                        fileContext.IndexCache.Save(pair.Key);
                }
            }
        }

        /// <summary>
        /// Compacts the data file, returns the number of bytes saved
        /// </summary>
        private long CompactFile()
        {
            long saved;

            blockSizes.Clear();
            freeBlocks.Clear();

            var nodeIndex = ReadNodeIndex(indexStream);

            using (IStorageStream temp = fileContext.Storage.StreamFactory(GetTempFilename(), FileMode.Create, FileAccess.ReadWrite))
            {
                WriteVersion(temp, DatabaseFileVersion);

                var moves = new Dictionary<int, Dictionary<long, long>>();

                Func<IStorageStream, bool> storageFileObjectBeginRead =
                    s => BeginCompactRead(temp, nodeIndex, moves);

                Func<IStorageStream, bool> storageFileObjectFinishedRead =
                    s => FinishCompactRead(temp, nodeIndex, moves);

                // Same callback pattern as ApplyChanges, except that the graph replayed is the
                // node index just read from the stream rather than fileContext.Dependencies, and
                // nothing is released or cleared.
                if (fileContext.Dependencies == null)
                {
                    fileContext.CurrentItem = null;
                    currentRecord = null;

                    indexStream.Seek(GetAppendPosition(), SeekOrigin.Begin);
                    ReadRecords(indexStream, storageFileObjectBeginRead, storageFileObjectFinishedRead);
                }
                else
                {
                    foreach (StringDecoder item in nodeIndex.GetNodes(null))
                    {
                        fileContext.CurrentItem = item;
                        storageFileObjectBeginRead(null);
                    }

                    foreach (ValueCell cell in nodeIndex.GetCells())
                    {
                        currentRecord = cell.GetRecord();
                        storageFileObjectFinishedRead(null);
                    }
                }

                // Measured before dataStream is replaced: a 10000-byte data stream and a 7500-byte
                // temp image return 2500.
                saved = dataStream.Length - temp.Length;

                dataStream.Dispose();

                // Recreated with FileMode.Create so it ends up exactly as long as temp.
                dataStream = fileContext.Storage.StreamFactory(GetDataFilename(), FileMode.Create, FileAccess.ReadWrite);

                temp.Seek(0, SeekOrigin.Begin);
                fileContext.Storage.CopyStream(temp, dataStream);
            }

            fileContext.Storage.DeleteFile(GetTempFilename());

            return saved;
        }

        /// <summary>
        /// Builds the list of free blocks between the records of the file
        /// </summary>
        private void BuildFreeSpaceList(IStorageStream destination)
        {
            // GetTableId yields -1 when TableIndex is not registered, and then a gap is marked
            // IndexGap only after a node whose index is also -1.
            int tableIndexId = GetTableId(typeof(TableIndex));

            freeBlocks.Clear();

            // Node positions come from destination, while the block sizes below are read from
            // dataStream.
            var nodes = ReadNodeIndex(destination).GetNodes(null);

            if (nodes.Count > 0)
            {
                // Free space is searched from offset 8 onward, so the first 8 bytes are never
                // listed as free.
                long nextPosition = 8;
                bool lastWasIndex = false;

                foreach (StringDecoder node in nodes)
                {
                    // Gaps are found only between consecutive nodes in the order GetNodes returns
                    // them; a node at 8 with a 100-byte block followed by a node at 150 gives a
                    // block at 108 of length 42.
                    if (nextPosition < node.GetPosition())
                    {
                        // A gap is typed by the block before it: IndexGap after a table index
                        // record, Free otherwise, including any gap before the first node.
                        var block = new RecordLocator(lastWasIndex ? BlockKind.IndexGap : BlockKind.Free, nextPosition, node.GetPosition() - nextPosition);
                        freeBlocks.Add2(block);
                    }

                    nextPosition = node.GetPosition() + ReadBlockSize(dataStream, node.GetPosition());

                    lastWasIndex = node.GetIndex() == tableIndexId;
                }

                // Space after the last block up to DataFileSize is free.
                if (nextPosition < DataFileSize)
                {
                    var block = new RecordLocator(BlockKind.Free, nextPosition, DataFileSize - nextPosition);
                    freeBlocks.Add2(block);
                }
            }
            else if (DataFileSize > 8)
            {
                // With no nodes, everything past offset 8 is free, provided the file is longer
                // than 8 bytes.
                var block = new RecordLocator(BlockKind.Free, 8, DataFileSize - 8);
                freeBlocks.Add2(block);
            }
        }

        /// <summary>
        /// Joins the arrays in order into one buffer sized by a first pass, so {1,2} and {3} give
        /// {1,2,3}; an empty outer array gives an empty buffer and a null inner array throws.
        /// </summary>
        private static byte[] ConcatenateBytes(byte[][] target)
        {
            int totalSize = 0;

            for (int i = 0;i<target.GetLength(0);i++)
            {
                totalSize += target[i].Length;
            }

            var buffer = new byte[totalSize];
            int position = 0;

            for (int i = 0; i < target.GetLength(0); i++)
            {
                target[i].CopyTo(buffer, position);
                position += target[i].Length;
            }

            return buffer;
        }

        /// <summary>
        /// Gets the table id of a registered type
        /// </summary>
        internal int GetTableId(Type type)
        {
            // -1 marks an unregistered type.
            if (tableIds.ContainsKey(type))
                return tableIds[type];

            return -1;
        }

        /// <summary>
        /// Keeps the public instance fields whose declared type carries ProtoContractAttribute,
        /// checked on the type and not on the field. Each type is computed once and kept in the
        /// static fieldCache; the lock makes the check and add one step, so two threads cannot both
        /// add the same type.
        /// </summary>
        internal static IEnumerable<FieldInfo> GetCachedFields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.ContainsKey(type))
                {
                    return fieldCache[type];
                }

                var rawFields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.SetField);

                var fields = rawFields.Where(field => {
                                             var attributes = field.FieldType.GetCustomAttributes(typeof (ProtoContractAttribute), false) as ProtoContractAttribute[];

                                             return ((attributes != null) && (attributes.Length > 0)); 
                                         }).ToList();

                fieldCache.Add(type, fields);
                return fields;
            }
        }

        /// <summary>
        /// As GetCachedFields but for properties, which must also have both a getter and a setter;
        /// the cached list itself is returned, so callers share one instance per type.
        /// </summary>
        internal static List<PropertyInfo> GetCachedProperties(Type type)
        {
            lock (propertyCache)
            {
                if (propertyCache.ContainsKey(type))
                {
                    return propertyCache[type];
                }

                var rawProperties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);

                var properties = rawProperties.Where(property =>
                {
                    var rawProperty = property as PropertyInfo;

                    var attributes = (property.PropertyType.GetCustomAttributes(typeof(ProtoContractAttribute), false) as ProtoContractAttribute[]);

                    return (rawProperty.CanWrite && rawProperty.CanRead) && (attributes != null) && (attributes.Length > 0);
                                         }).ToList();

                propertyCache.Add(type, properties);
                return properties;
            }
        }

        /// <summary>
        /// Keeps, among the ProtoContract-typed fields, those whose field carries
        /// ForeignKeyAttribute, paired with the first attribute's Relationship; the fieldCache lock
        /// is taken while foreignKeyFieldCache is held, and types without foreign keys cache an
        /// empty list.
        /// </summary>
        private static IEnumerable<KeyValuePair<FieldInfo, Relationship>> GetForeignKeyFields(Type type)
        {
            lock (foreignKeyFieldCache)
            {
                if (foreignKeyFieldCache.ContainsKey(type))
                {
                    return foreignKeyFieldCache[type];
                }

                var fields = new List<KeyValuePair<FieldInfo, Relationship>>();

                foreach (var rawField in GetCachedFields(type))
                {
                    object attributes =
                       ((rawField as FieldInfo).GetCustomAttributes(typeof(ForeignKeyAttribute), false) as ForeignKeyAttribute[]);

                    if ((attributes != null) && (attributes as ForeignKeyAttribute[]).Length > 0)
                        fields.Add(new KeyValuePair<FieldInfo, Relationship>((FieldInfo)rawField, (attributes as ForeignKeyAttribute[])[0].Relationship));
                }

                foreignKeyFieldCache.Add(type, fields);

                return fields;
            }
        }

        /// <summary>
        /// Same as GetForeignKeyFields for read-write ProtoContract-typed properties, taking the
        /// propertyCache lock inside the foreignKeyPropertyCache lock.
        /// </summary>
        private static IEnumerable<KeyValuePair<PropertyInfo, Relationship>> GetForeignKeyProperties(Type type)
        {
            lock (foreignKeyPropertyCache)
            {
                if (foreignKeyPropertyCache.ContainsKey(type))
                {
                    return foreignKeyPropertyCache[type];
                }

                var properties = new List<KeyValuePair<PropertyInfo, Relationship>>();

                foreach (object rawProperty in GetCachedProperties(type))
                {
                    object attributes =
                       ((rawProperty as PropertyInfo).GetCustomAttributes(typeof(ForeignKeyAttribute), false) as ForeignKeyAttribute[]);

                    if ((attributes is ForeignKeyAttribute[]) && ((attributes as ForeignKeyAttribute[]).Length > 0))
                        properties.Add(new KeyValuePair<PropertyInfo, Relationship>((PropertyInfo)rawProperty, (attributes as ForeignKeyAttribute[])[0].Relationship));
                }

                foreignKeyPropertyCache.Add(type, properties);

                return properties;
            }
        }
    }
}
