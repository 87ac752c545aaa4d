using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Caching;

namespace KellermanSoftware.NinjaDatabasePro
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region  Helper Functions

        /// <summary>
        /// Remember the rows that reference the deleted row so they are removed on the next rewrite
        /// </summary>
        /// <param name="tableId">The id of the table</param>
        /// <param name="columnId">The id of the column</param>
        /// <param name="rowId">The id of the row</param>
        private void CollectDeletedRows(int tableId, int columnId, long rowId)
        {
            var filter = new DeleteFilterContext();
            filter.TableId = tableId;
            filter.ColumnId = columnId;
            filter.RowId = rowId;

            foreach (ColumnBinding binding in ReadDirectory(storageStream).GetBindings().Where(filter.Matches))
            {
                var row = new RowContext();
                row.Filter = filter;
                row.Binding = binding;

                // A binding is added only once, even when several deletes reach the same
                // referencing row.
                if (!session.PendingChildren.Where(row.Matches).Any())
                {
                    session.PendingChildren.Add(row.Binding.ColumnInfo());
                }
            }
        }

        /// <summary>
        /// Copy the records to the new stream, dropping the pending deletes and writing the pending children
        /// </summary>
        /// <param name="source">The stream to read the records from</param>
        /// <param name="target">The stream to write the records to</param>
        private void ApplyPendingChanges(IStorageStream source, IStorageStream target)
        {
            var rewrite = new RewriteContext();
            rewrite.Target = target;
            rewrite.Owner = this;
            rewrite.Offsets = new Dictionary<int, Dictionary<long, long>>();
            rewrite.Children = new List<ChildValue>();

            Func<IStorageStream, bool> visitRow = rewrite.VisitRow;
            Func<IStorageStream, bool> visitChild = rewrite.VisitChild;

            // Without a directory the source is scanned record by record; with one, rows and
            // bindings are taken from it, each row is removed from the directory as it is visited,
            // and the directory is cleared at the end.
            if (session.Directory == null)
            {
                session.CurrentRow = null;
                session.CurrentChild = null;
                ScanRecords(source, visitRow, visitChild);
            }
            else
            {
                foreach (RowRecord row in session.Directory.GetRows(null))
                {
                    session.CurrentRow = row;
                    session.Directory.RemoveRow(row.Version(), row.Total());
                    visitRow(null);
                }

                foreach (ColumnBinding binding in session.Directory.GetBindings())
                {
                    session.CurrentChild = binding.ColumnInfo();
                    visitChild(null);
                }

                session.Directory.Clear();
            }

            var handled = new List<ChildValue>();

            // Each collected record is either dropped, when it or anything under it is waiting to
            // be deleted, or copied to the target at its recorded offset.
            foreach (KeyValuePair<int, Dictionary<long, long>> table in rewrite.Offsets)
            {
                var entry = new TableEntryContext();
                entry.Entry = table;

                foreach (long key in entry.Entry.Value.Keys)
                {
                    var keyContext = new KeyContext();
                    keyContext.TableEntry = entry;
                    keyContext.Rewrite = rewrite;
                    keyContext.Key = key;

                    if (ContainsPendingReference(entry.Entry.Key, keyContext.Key, rewrite.Children))
                    {
                        handled.AddRange(rewrite.Children.Where(keyContext.Matches));
                        // The after-delete trigger fires before DeleteRow, once for each dropped
                        // record.
                        session.DeletedCount++;

                        Type tableType = GetTableType(entry.Entry.Key);
                        FireTrigger(tableType, keyContext.Key, TriggerAction.AfterDelete);
                        DeleteRow(entry.Entry.Key, keyContext.Key);
                    }
                    else
                    {
                        CopyRecord(rewrite.Target, entry.Entry.Key, keyContext.Key, rewrite.Offsets[entry.Entry.Key][keyContext.Key]);
                    }
                }
            }

            // Child values are written only when their record was not dropped above and they are
            // not already listed in PendingChildren.
            foreach (ChildValue child in rewrite.Children)
            {
                var pending = new PendingRowContext();
                pending.Rewrite = rewrite;
                pending.Child = child;

                if (!handled.Contains(pending.Child) && !session.PendingChildren.Any(pending.Matches))
                {
                    WriteChildValue(rewrite.Target, pending.Child.TableId(), pending.Child.RowId(), pending.Child.Position(), pending.Child.Length(), pending.Child.ParentTableId(), pending.Child.ParentPosition());
                }
            }

            // Cleared at the end so the children collected for this rewrite are not used again in
            // the next one.
            session.PendingChildren.Clear();
        }

        /// <summary>
        /// Get  the "real" type from the table index
        /// </summary>
        /// <param name="tableId">The index to use for reading the type</param>
        /// <returns></returns>
        private Type GetTableType(int tableId)
        {
            var context = new TableIdContext();
            context.TableId = tableId;

            IEnumerable<KeyValuePair<Type, int>> matches = tableIds.Where(context.Matches);

            // The delegate is created once and reused across calls.
            if (selectTableType == null)
            {
                selectTableType = new Func<KeyValuePair<Type, int>, Type>(GetMappingType);
            }

            // Returns null when no type is mapped to the table id.
            return matches.Select(selectTableType).FirstOrDefault();
        }


        /// <summary>
        /// Return true if this data chunk or one of its children is waiting to be deleted
        /// </summary>
        /// <param name="tableId">The index of the table</param>
        /// <param name="position">The start of the data chunk</param>
        /// <param name="children">The child values to search</param>
        private bool ContainsPendingReference(int tableId, long position, IEnumerable<ChildValue> children)
        {
            var search = new ReferenceSearchContext();
            search.TableId = tableId;
            search.Position = position;

            var queue = new Queue<ChildValue>();

            // Breadth-first search: it starts from the children of the given record and follows
            // each child's own children, returning at the first one found in pendingDeletes.
            foreach (var child in children.Where(search.Matches))
            {
                queue.Enqueue(child);
            }

            // A hierarchy that refers back to itself keeps refilling the queue, because visited
            // children are not tracked.
            while (queue.Count != 0)
            {
                var step = new SearchStepContext();
                step.Search = search;
                step.Current = queue.Dequeue();

                if (pendingDeletes.ContainsKey(step.Current.TableId()) && pendingDeletes[step.Current.TableId()].Contains(step.Current.Position()))
                {
                    //Return early if we find the item
                    return true;
                }

                //Traverse the entire hierarchy
                foreach (var child in children.Where(step.IsChild))
                {
                    queue.Enqueue(child);
                }
            }

            return false;
        }


        /// <summary>
        /// Rewrite the data file when there are pending deletes, otherwise flush when no transaction is open
        /// </summary>
        private void FlushOrRewrite()
        {
            // A disposed flag forces a full rewrite even with no deletes; RewriteDataFile resets
            // the flag to false afterwards.
            if (isDisposed || pendingDeletes.Count > 0)
            {
                RewriteDataFile(false);
                return;
            }

            if (!IsTransactionOpen)
            {
                Flush();
            }
        }


        /// <summary>
        /// Flush the fileStream - write the in memory items to disk
        /// </summary>
        /// <param name="force">True to apply the pending changes even when there are none</param>
        private void RewriteDataFile(bool force)
        {
            var rewritten = false;

            storageStream.Seek(DataStartPosition(), SeekOrigin.Begin);

            using (IStorageStream writer = storage.StreamFactory(GetTempFileName(), FileMode.Create, FileAccess.ReadWrite))
            {
                //Serialize the header to the new stream
                WriteDatabaseFileHeaders(writer, DatabaseFileVersion);

                //Serialize the offsets
                WriteDatabaseOffsetInformation(writer, session.Offsets);

                //Serialize database indexes
                WriteDatabaseIndexes(writer, fileHeader);

                //Serialize deletes
                WriteStandardDeleteInformation(writer);

                //Serialize insert triggers
                WriteTransactionInsertTriggers(writer);

                //Serialize update triggers
                WriteTransactionUpdateTriggers(writer);

                // With nothing pending, the remaining records are copied unchanged after the
                // freshly written header sections instead of being visited one by one.
                if (HasNoPendingWork() && !force)
                {
                    if (storageStream.Length > storageStream.Position)
                    {
                        if (session.Directory != null)
                        {
                            // The new header sections can be longer or shorter than the old ones,
                            // so every directory position moves by the difference between the two
                            // write positions, e.g. old data at 400 and new at 420 gives a shift
                            // of 20.
                            long shift = writer.Position - storageStream.Position;
                            session.Directory.Shift(shift);
                        }

                        //Copy what we have to disk
                        storage.CopyStream(storageStream, writer);
                    }
                }
                else
                {
                    ApplyPendingChanges(storageStream, writer);
                    rewritten = true;

                    // Inside a transaction the reserved blocks of deleted rows are released one by
                    // one; outside one the whole free space list is rebuilt from the rewritten
                    // stream.
                    if (IsTransactionOpen)
                    {
                        foreach (KeyValuePair<int, List<long>> table in pendingDeletes)
                        {
                            foreach (long rowId in table.Value)
                            {
                                long? position = FindRecordPosition(table.Key, rowId);

                                if (position.HasValue)
                                {
                                    IndexEntry entry = session.FreeSpace.Find(BlockKind.Reserved, position.Value);

                                    if (entry != null)
                                    {
                                        ReleaseBlock(entry);
                                    }

                                    RemoveRecord(table.Key, rowId);
                                }
                            }
                        }
                    }
                    else
                    {
                        BuildFreeSpaceList(writer);
                    }

                    // Cleared only after the pending changes are applied, because HasNoPendingWork
                    // checks this collection to decide whether a rewrite is needed.
                    partitionOffsets.Clear();
                }

                //Reset the files
                storageStream.Dispose();

                //Recreate the data file and get the write pointer
                storageStream = storage.StreamFactory(GetDataFileName(), FileMode.Create, FileAccess.ReadWrite);

                // The temp stream is rewound so the copy back into the recreated data file starts
                // from its first byte.
                writer.Seek(0, SeekOrigin.Begin);

                //Copy the new data file back the the original
                storage.CopyStream(writer, storageStream);
            }

            //No need to have this around
            storage.DeleteFile(GetTempFileName());

            // Cleared after the rewrite so a later FlushOrRewrite does not rewrite again only
            // because of this flag.
            isDisposed = false;

            // Indexes are updated only when records were rewritten; ReindexPendingTables also
            // clears pendingDeletes, so it must run after ApplyPendingChanges has used them.
            if (rewritten)
            {
                ReindexPendingTables();
            }

            Flush();
        }

        /// <summary>
        /// Check if we are committed - no need to capture deletes, updates and inserts
        /// </summary>
        /// <returns></returns>
        private bool HasNoPendingWork()
        {
            return deletedRowIds.Count == 0 && pendingDeletes.Count == 0 && session.PendingChildren.Count == 0 && partitionOffsets.Count == 0;
        }


        /// <summary>
        /// Remove the deleted rows from the indexes of their tables
        /// </summary>
        private void ReindexPendingTables()
        {
            //Get a backup of the items
            var previousDeletes = new Dictionary<int, List<long>>(pendingDeletes);

            //Reset the items
            pendingDeletes.Clear();

            foreach (var td in previousDeletes)
            {
                var index = td;

                //Are there any indexes?
                if (indexStore.GetIndexNames(index.Key).Count > 0)
                {
                    foreach (long rowId in td.Value)
                    {
                        indexStore.DeleteFromIndexes(index.Key, rowId);
                    }

                    //For performance reasons save after all rows have been removed, if not in a transaction
                    if (!IsTransactionOpen)
                    {
                        indexStore.SaveIfDirty(index.Key);
                    }
                }
            }
        }


        /// <summary>
        /// Copy the live records to a new file and return the number of bytes saved
        /// </summary>
        private long CompactDataFile()
        {
            long saved;

            var compact = new CompactContext();
            compact.Owner = this;

            // Relocations and free space are reset because compaction writes every live record to
            // a new position.
            session.Relocations.Clear();
            session.FreeSpace.Reset();

            compact.Directory = ReadDirectory(storageStream);

            var target = new CompactTargetContext();
            target.Target = storage.StreamFactory(GetTempFileName(), FileMode.Create, FileAccess.ReadWrite);

            try
            {
                var visitor = new CompactVisitorContext();
                visitor.TargetContext = target;
                visitor.Compact = compact;

                //Serialize the header to the new stream
                WriteDatabaseFileHeaders(target.Target, DatabaseFileVersion);

                visitor.Offsets = new Dictionary<int, Dictionary<long, long>>();

                Func<IStorageStream, bool> visitRow = visitor.VisitRow;
                Func<IStorageStream, bool> visitChild = visitor.VisitChild;

                if (session.Directory == null)
                {
                    session.CurrentRow = null;
                    session.CurrentChild = null;
                    storageStream.Seek(DataStartPosition(), SeekOrigin.Begin);
                    ScanRecords(storageStream, visitRow, visitChild);
                }
                else
                {
                    foreach (RowRecord row in compact.Directory.GetRows(null))
                    {
                        session.CurrentRow = row;
                        visitRow(null);
                    }

                    foreach (ColumnBinding binding in compact.Directory.GetBindings())
                    {
                        session.CurrentChild = binding.ColumnInfo();
                        visitChild(null);
                    }
                }

                // Bytes saved is the old store length minus the compacted length, e.g. 10,000 -
                // 7,500 = 2,500.
                saved = session.Stream.Length - target.Target.Length;

                session.Stream.Dispose();
                session.Stream = storage.StreamFactory(GetStoreFileName(), FileMode.Create, FileAccess.ReadWrite);

                target.Target.Seek(0, SeekOrigin.Begin);
                storage.CopyStream(target.Target, session.Stream);
            }
            finally
            {
                // The temp stream is disposed even if copying fails; the temp file is deleted only
                // on success.
                if (target.Target != null)
                {
                    target.Target.Dispose();
                }
            }

            storage.DeleteFile(GetTempFileName());

            return saved;
        }


        /// <summary>
        /// Record the gaps between the records of the stream as free space
        /// </summary>
        /// <param name="stream">The stream to read the records from</param>
        private void BuildFreeSpaceList(IStorageStream stream)
        {
            int indexTableId = GetTableId(typeof(TableIndex));

            session.FreeSpace.Reset();

            var rows = ReadDirectory(stream).GetRows(null);

            if (rows.Count > 0)
            {
                // Records start at byte 8, so the first gap, if any, is measured from there.
                long position = 8L;
                bool afterIndexTable = false;

                foreach (RowRecord row in rows)
                {
                    // Any space before a record's start is a gap; a gap right after a row of the
                    // index table is marked as an index gap rather than plain free space.
                    if (position < row.Timestamp())
                    {
                        var gap = new IndexEntry(afterIndexTable ? BlockKind.IndexGap : BlockKind.Free, position, row.Timestamp() - position);
                        session.FreeSpace.Add(gap);
                    }

                    // The next expected position is the record's start plus its stored length,
                    // e.g. 120 + 40 = 160.
                    position = row.Timestamp() + GetRecordLength(session.Stream, row.Timestamp());
                    afterIndexTable = row.Version() == indexTableId;
                }

                // Space after the last record up to the file size becomes one free block at the
                // tail.
                if (position < DataFileSize)
                {
                    var tail = new IndexEntry(BlockKind.Free, position, DataFileSize - position);
                    session.FreeSpace.Add(tail);
                }
            }
            else if (DataFileSize > 8L)
            {
                var whole = new IndexEntry(BlockKind.Free, 8L, DataFileSize - 8L);
                session.FreeSpace.Add(whole);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Join the buffers into one array
        /// </summary>
        /// <param name="buffers">The buffers to join</param>
        private static byte[] ConcatenateBuffers(byte[][] buffers)
        {
            // The total length is computed first so the result array is allocated once; a null
            // entry in buffers throws.
            int totalLength = 0;

            for (int i = 0; i < buffers.GetLength(0); i++)
            {
                totalLength += buffers[i].Length;
            }

            var result = new byte[totalLength];
            int offset = 0;

            for (int i = 0; i < buffers.GetLength(0); i++)
            {
                buffers[i].CopyTo(result, offset);
                offset += buffers[i].Length;
            }

            return result;
        }

        /// <summary>
        /// Get the table id of the type, or -1 if the type has no table
        /// </summary>
        /// <param name="type">The type to look up</param>
        internal int GetTableId(Type type)
        {
            // Types without a registered table yield -1 instead of throwing.
            if (tableIds.ContainsKey(type))
            {
                return tableIds[type];
            }

            return -1;
        }

        /// <summary>
        /// Get the stored fields of the type, cached per type
        /// </summary>
        /// <param name="type">The type to read</param>
        internal static IEnumerable<FieldInfo> GetCachedFields(Type type)
        {
            // The lock makes the check and the add one step, so two threads cannot both add the
            // same type to the cache.
            lock (fieldCache)
            {
                if (fieldCache.ContainsKey(type))
                {
                    return fieldCache[type];
                }

                // Only public instance fields, including inherited ones, are considered;
                // IsStoredField then picks which of them are stored.
                FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.SetField);

                if (fieldFilter == null)
                {
                    fieldFilter = new Func<FieldInfo, bool>(IsStoredField);
                }

                // The cached list is returned directly, so callers share one instance per type.
                List<FieldInfo> result = fields.Where(fieldFilter).ToList();
                fieldCache.Add(type, result);

                return result;
            }
        }

        /// <summary>
        /// Get the stored properties of the type, cached per type
        /// </summary>
        /// <param name="type">The type to read</param>
        internal static List<PropertyInfo> GetCachedProperties(Type type)
        {
            lock (propertyCache)
            {
                if (propertyCache.ContainsKey(type))
                {
                    return propertyCache[type];
                }

                // Only public instance properties, including inherited ones, are read;
                // IsStoredProperty picks the stored ones and the result is cached for each type.
                PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);

                if (propertyFilter == null)
                {
                    propertyFilter = new Func<PropertyInfo, bool>(IsStoredProperty);
                }

                List<PropertyInfo> result = properties.Where(propertyFilter).ToList();
                propertyCache.Add(type, result);

                return result;
            }
        }

        #endregion
    }
}
