/*
 * Updates and gathers records held in the index that InitializeAsync returns. WriteRecordAsync
 * points the entries for one table and key at a new offset, calling ReadAtOffsetAsync for each one
 * first when no transaction is open. SelectRecordsAsync queues the entries matching a partition,
 * category and version into core.PendingRecords, skipping ones already queued.
 */
using KellermanSoftware.Indexing;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private async Task WriteRecordAsync(int tableId, long key, long offset)
        {
            RecordFilter2 filter = new RecordFilter2();
            filter.TableId = tableId;
            filter.Key = key;

            // A table without a node returns here, before the index is loaded, and nothing is
            // written.
            if (!HasNode(filter.TableId))
            {
                return;
            }

            RecordIndex2 index = await InitializeAsync().ConfigureAwait(false);

            foreach (NodeEntry entry in index.GetCells().Where(filter.MatchesPrimary))
            {
                // Outside a transaction the read runs for each entry before its target is changed.
                // Inside one, only the in-memory target is set.
                if (!IsTransactionOpen)
                {
                    await ReadAtOffsetAsync(entry.GetOffset(), offset, true).ConfigureAwait(false);
                }

                entry.GetTarget().Period = offset;
            }

            // Secondary matches get their Offset set, while primary matches above got Period. The
            // flag passed to ReadAtOffsetAsync is false here.
            foreach (NodeEntry entry in index.GetCells().Where(filter.MatchesSecondary))
            {
                if (!IsTransactionOpen)
                {
                    await ReadAtOffsetAsync(entry.GetOffset(), offset, false).ConfigureAwait(false);
                }

                entry.GetTarget().Offset = offset;
            }
        }

        private async Task SelectRecordsAsync(int partition, int category, long version)
        {
            RecordIndex2 index = await InitializeAsync().ConfigureAwait(false);

            var entries = index.GetCells().Where(e => e.GetTarget().Version == partition
                                                      && e.GetTarget().Count == category
                                                      && e.GetTarget().Timestamp == version);

            foreach (NodeEntry entry in entries)
            {
                long id = entry.GetTarget().Delay;

                // The query is lazy, so Any runs it against the current list on each pass and also
                // sees targets added earlier in this loop. Two entries with equal Version, Count,
                // Timestamp and Delay are therefore queued only once.
                var existing = core.PendingRecords.Where(r => r.Version == partition
                                                              && r.Count == category
                                                              && r.Timestamp == version
                                                              && r.Delay == id);

                if (!existing.Any())
                {
                    core.PendingRecords.Add(entry.GetTarget());
                }
            }
        }

        private sealed class QueryContext
        {
            public int partition;

            public int category;

            public long version;

            /// <summary>
            /// Compares Version, then Count, then Delay with the stored fields, returning false at
            /// the first mismatch.
            /// </summary>
            public bool Matches(NodeEntry entry)
            {
                if (entry.GetTarget().Version != partition)
                {
                    return false;
                }

                if (entry.GetTarget().Count != category)
                {
                    return false;
                }

                return entry.GetTarget().Delay == version;
            }
        }

        private sealed partial class KeyedRowFilter
        {
            public QueryContext Scope;

            public long RecordId;
        }
    }
}
