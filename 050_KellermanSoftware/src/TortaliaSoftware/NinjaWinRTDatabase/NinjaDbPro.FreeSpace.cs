using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TortaliaSoftware.Indexing;
using TortaliaSoftware.NinjaWinRTDatabase.Indices;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;

namespace TortaliaSoftware.NinjaWinRTDatabase
{

    /// <summary>
    /// This is the main database for Ninja Database Pro
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Removes the queued index entries of each table and saves the changed indexes
        /// </summary>
        private async Task FlushPendingIndexDeletesAsync()
        {
            // Copy then clear so entries queued while the awaits below run are kept for the next
            // flush instead of being lost or changing the dictionary mid-loop.
            var snapshot = new Dictionary<int, List<long>>(core.PendingDeletes);
            core.PendingDeletes.Clear();

            foreach (var pair in snapshot)
            {
                IEnumerable<string> indexNames = await recordWriter.GetIndexNamesAsync(pair.Key).ConfigureAwait(false);

                //Tables without indexes have nothing to remove
                if (!indexNames.Any())
                {
                    continue;
                }

                foreach (long entryId in pair.Value)
                {
                    await recordWriter.DeleteIndexEntriesAsync(pair.Key, entryId).ConfigureAwait(false);
                }

                // Inside an open transaction the changed indexes stay unsaved here and are left
                // for the transaction to write.
                if (!IsTransactionOpen)
                {
                    await recordWriter.SaveIndexesAsync(pair.Key).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Rebuilds the list of unused blocks between the stored records
        /// </summary>
        private async Task BuildFreeSpaceMapAsync(IStorageStream stream)
        {
            // The map is built from scratch, so any old entries must go before the gaps are added
            // again.
            core.FreeBlocks.ClearAll();
            long length = GetStorageLength();

            RecordIndex2 record = await LoadDatabaseAsync(stream).ConfigureAwait(false);
            List<StringDecoder> columns = record.GetRecords(null);

            if (columns.Count > 0)
            {
                //The first 8 bytes hold the header
                long offset = 8L;
                bool hasIndex = false;

                foreach (var column in columns)
                {
                    //Gap before this block
                    if (offset < column.GetLimit())
                    {
                        // A gap that follows a table index block is marked as index space rather
                        // than plain free space.
                        BlockKind kind = hasIndex ? BlockKind.Index : BlockKind.Free;
                        core.FreeBlocks.Add2(new TimeWindow(kind, offset, column.GetLimit() - offset));
                    }

                    int chunk = await ReadBlockAsync(fileStream, column.GetLimit()).ConfigureAwait(false);
                    // The next gap starts where this block ends; for a block at 100 whose read
                    // returns 40, offset becomes 140.
                    offset = column.GetLimit() + chunk;

                    int indexType = GetTypeIndex(typeof(TableIndex));
                    hasIndex = column.GetIndex() == indexType;
                }

                //Gap after the last block
                if (offset < length)
                {
                    core.FreeBlocks.Add2(new TimeWindow(BlockKind.Free, offset, length - offset));
                }
            }
            else if (length > 8L)
            {
                core.FreeBlocks.Add2(new TimeWindow(BlockKind.Free, 8L, length - 8L));
            }
        }
    }
}
