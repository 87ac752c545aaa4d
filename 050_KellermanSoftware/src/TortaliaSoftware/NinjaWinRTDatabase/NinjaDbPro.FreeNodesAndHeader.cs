/*
 * Manages free space in the block cache and writes single values into the file header. Releasing a
 * block looks up free neighbours on each side. It replaces them and the released range with one
 * merged free entry, then drops the released window from the cache. The header helpers write the
 * version decimal at the stream's current position and two single bytes at fixed offsets 8 and 9.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TortaliaSoftware.Indexing;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Release a block and merge it with the free blocks directly before and after it
        /// </summary>
        private void RebalanceNodes(TimeWindow window)
        {
            // The second value of a window acts as its length, so the next neighbour is looked up
            // at start plus length, and merged sizes are sums.
            TimeWindow previous = core.Cache.FindComposite(BlockKind.Free, window.StartTicks());
            TimeWindow next = core.Cache.Find(BlockKind.Free, window.StartTicks() + window.EndTicks());

            if (previous != null && next != null)
            {
                core.Cache.Remove(previous);
                core.Cache.Remove(next);

                // Example: previous at 60 with length 40, window at 100 with length 20 and next at
                // 120 with length 30 give one free entry at 60 with length 90.
                var merged = new TimeWindow(BlockKind.Free, previous.StartTicks(), previous.EndTicks() + window.EndTicks() + next.EndTicks());
                core.Cache.Add2(merged);
            }
            else if (previous != null)
            {
                core.Cache.Remove(previous);

                var merged = new TimeWindow(BlockKind.Free, previous.StartTicks(), previous.EndTicks() + window.EndTicks());
                core.Cache.Add2(merged);
            }
            else if (next != null)
            {
                core.Cache.Remove(next);

                var merged = new TimeWindow(BlockKind.Free, window.StartTicks(), window.EndTicks() + next.EndTicks());
                core.Cache.Add2(merged);
            }
            else
            {
                var freeBlock = new TimeWindow(BlockKind.Free, window.StartTicks(), window.EndTicks());
                core.Cache.Add2(freeBlock);
            }

            // The released window leaves the cache in every branch, after its free replacement has
            // been added.
            core.Cache.Remove(window);
        }

        private List<TimeWindow> GetAllEntries()
        {
            // Only allocated blocks are returned; free entries are not included.
            return core.Cache.GetByKey(BlockKind.Allocated);
        }

        /// <summary>
        /// Write a new file version to the header
        /// </summary>
        private async Task WriteFileVersionAsync(IStorageStream storageStream)
        {
            await StorageWriter.WriteDecimalAsync(storageStream, DatabaseFileVersion);
        }

        private async Task ReadFileVersionAsync(IStorageStream storageStream)
        {
            await StorageWriter.WriteDecimalAsync(storageStream, DatabaseFileVersion);
        }

        private async Task WriteCountAsync(IStorageStream storageStream)
        {
            // The header value is stored as one byte at offset 8.
            await StorageWriter.SeekAndWriteByteAsync(storageStream, 8, (byte)core.Header);
        }

        private async Task WriteIndexAsync(IStorageStream storageStream)
        {
            // The layout value goes in the byte right after the header byte.
            await StorageWriter.SeekAndWriteByteAsync(storageStream, 9, (byte)core.Layout);
        }
    }
}
