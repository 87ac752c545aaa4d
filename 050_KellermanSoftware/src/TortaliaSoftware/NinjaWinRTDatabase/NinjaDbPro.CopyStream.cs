/*
 * Copies a database's records into a target storage stream. When there is no in-memory index, it
 * probes a source stream with two loader callbacks; otherwise it feeds the existing index through
 * the same callbacks. Both callbacks share one DeleteContext, and its IndexEntries (table id, then
 * row key, then offset) and PendingRows are read back afterwards. Keys that TryAddRecords accepts
 * set their matching rows aside, fire AfterDelete triggers and record an offset, while other keys
 * get a header written. Pending rows not set aside and not matching a removed record are written
 * in full, and the removed-record list is cleared at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage;
using TortaliaSoftware.Indexing;
using TortaliaSoftware.NinjaWinRTDatabase.Attributes;
using TortaliaSoftware.NinjaWinRTDatabase.Indices;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;
using TortaliaSoftware.NinjaWinRTDatabase.Utils;
using TortaliaSoftware.Serialization;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Pro Version of Ninja Database
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// The source stream is only read when core.Index is null; otherwise the existing index is
        /// the input and source is not used.
        /// </summary>
        private async Task CopyStreamAsync(IStorageStream source, IStorageStream target)
        {
            DeleteContext loader = new DeleteContext();
            loader.Stream = target;
            loader.Database = this;
            loader.IndexEntries = new Dictionary<int, Dictionary<long, long>>();
            loader.PendingRows = new List<DataRecord>();
            // Both delegates are bound to the same loader, so the loops below read whatever they
            // gather from loader.IndexEntries and loader.PendingRows.
            Func<IStorageStream, Task<bool>> openFilter = loader.DeleteAsync4;
            Func<IStorageStream, Task<bool>> checkFilter = loader.InitAsync;

            if (core.Index == null)
            {
                core.Index = new RecordIndex2();
                // These are reset before probing so the callbacks do not see a table or record
                // left over from earlier work.
                currentTable = null;
                core.CurrentRecord = null;
                await AsyncStreamReader.ProbeStreamAsync(source, openFilter, checkFilter).ConfigureAwait(false);
            }
            else
            {
                foreach (var criteria in core.Index.GetRecords(null))
                {
                    // The open callback is given null, so it works from currentTable and
                    // core.Index rather than its argument.
                    currentTable = criteria;
                    core.Index.RemoveBounds(criteria.GetTableId(), criteria.GetKey());
                    await openFilter(null).ConfigureAwait(false);
                }

                foreach (var cell in core.Index.GetCells())
                {
                    // If a cell's value is not a DataRecord, CurrentRecord becomes null before the
                    // check callback runs.
                    core.CurrentRecord = cell.GetValue() as DataRecord;
                    await checkFilter(null).ConfigureAwait(false);
                }

                // Cells are cleared only after every one has been passed to the check callback.
                core.Index.ClearCells();
            }

            List<DataRecord> records = new List<DataRecord>();
            foreach (KeyValuePair<int, Dictionary<long, long>> entry in loader.IndexEntries)
            {
                GroupContext group = new GroupContext();
                group.Snapshot = entry;
                foreach (long key in group.Snapshot.Value.Keys)
                {
                    RecordFilter filter = new RecordFilter();
                    filter.Snapshot = group;
                    filter.Loader = loader;
                    filter.RowKey = key;

                    // PendingRows is passed in here and then filtered by the same key, so only
                    // rows tied to an accepted key are set aside.
                    if (TryAddRecords(group.Snapshot.Key, filter.RowKey, loader.PendingRows))
                    {
                        records.AddRange(loader.PendingRows.Where(filter.Matches));
                        cacheSize++;
                        Type type = GetTypeById(group.Snapshot.Key);
                        InvokeTriggers(type, filter.RowKey, TriggerAction.AfterDelete);
                        AddOffset(group.Snapshot.Key, filter.RowKey);
                    }
                    else
                    {
                        // The offset comes from the map being iterated; for example, table 3 with
                        // key 10 mapped to 512 writes a header for 3 and 10 at offset 512.
                        long offset = loader.IndexEntries[group.Snapshot.Key][filter.RowKey];
                        await StorageWriter.WriteHeaderAsync(loader.Stream, group.Snapshot.Key, filter.RowKey, offset, core.Index).ConfigureAwait(false);
                    }
                }
            }

            foreach (DataRecord row in loader.PendingRows)
            {
                FilterContext context = new FilterContext();
                context.Loader = loader;
                context.Expected = row;
                Func<DataRecord, bool> matcher = context.Matches;

                // Rows already set aside by an accepted key are skipped, so they are neither
                // written as records nor duplicated.
                if (records.Contains(context.Expected))
                    continue;

                if (core.RemovedRecords.Any(matcher))
                    continue;

                long minKey = context.Expected.Timestamp();
                long maxKey = context.Expected.Delay();
                await StorageWriter.WriteRecordAsync(loader.Stream, context.Expected.Version(), context.Expected.Count(), minKey, maxKey, context.Expected.Period(), context.Expected.Offset(), core.Index).ConfigureAwait(false);
            }

            // This runs only after the write loop has used the list to filter rows.
            core.RemovedRecords.Clear();
        }

        /// <summary>
        /// Groups a storage stream, its database and a cancellation token.
        /// </summary>
        private sealed class DatabaseContext
        {
            public IStorageStream Stream;
            public NinjaDbPro Database;
            public CancellationToken Token;
        }

        private sealed partial class AsyncWorker
        {
            public DatabaseContext Context;
            public RecordIndex2 Index;
            /// <summary>
            /// Same shape as IndexEntries: table id to row key to stored offset.
            /// </summary>
            public Dictionary<int, Dictionary<long, long>> KeyMap;
        }
    }
}
