/*
 * Grows a stored record by borrowing space from a neighbouring free segment, rewrites the record
 * and updates the free-space list. Each method checks that the free segment plus the record's
 * current size covers the required size. It then writes a format byte followed by the buffer,
 * removes the free segment, re-adds any leftover part, and resets the record's own tracked segment
 * to its new position and size. Each returns a success flag with the written position, which is
 * zero on failure.
 */
using System;
using System.Threading.Tasks;
using KellermanSoftware.Indexing;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// The main database engine.
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Looks for a free segment that starts right after the record; for a 100-byte record at
        /// 1000 that is position 1100. It returns false when no segment is found, and also when the
        /// segment is too small, in which case it calls RebalanceNodes first.
        /// </summary>
        private async Task<Tuple<bool, long>> TryUpdateAsync(IStorageStream stream, long position, byte[] buffer, int requiredSize, int currentSize, TimeWindow recordSegment)
        {
            long newPosition = 0L;
            TimeWindow freeSegment = core.FreeSpace.Find(BlockKind.Data, position + currentSize);
            if (freeSegment == null)
                return Tuple.Create(false, newPosition);

            // EndTicks() acts as the free segment's length in these sums: with current size 100,
            // required size 130 and a segment of length 50, 150 covers 130.
            if (freeSegment.EndTicks() + currentSize < requiredSize)
            {
                RebalanceNodes(freeSegment);
                return Tuple.Create(false, newPosition);
            }

            newPosition = position;
            stream.Seek(newPosition);
            await stream.WriteByteAsync((byte)DataFormat).ConfigureAwait(false);
            await StorageWriter.WriteBytesAsync(stream, buffer).ConfigureAwait(false);
            core.FreeSpace.Remove(freeSegment);

            if (freeSegment.EndTicks() + currentSize > requiredSize)
            {
                // The leftover starts past the 30 borrowed units, so in the example it sits at
                // 1130 with length 20. No entry is re-added when the segment is used up exactly.
                long start = freeSegment.StartTicks() + requiredSize - currentSize;
                long size = freeSegment.EndTicks() - (requiredSize - currentSize);
                core.FreeSpace.Add(new TimeWindow(freeSegment.Parent(), start, size));
            }

            if (recordSegment != null)
            {
                // The record's segment is removed and added again rather than edited, so the list
                // holds its new start and size.
                core.FreeSpace.Remove(recordSegment);
                core.FreeSpace.Add(new TimeWindow(recordSegment.Parent(), newPosition, requiredSize));
            }

            return Tuple.Create(true, newPosition);
        }

        /// <summary>
        /// Uses a free segment supplied by the caller and moves the record backward into that
        /// segment's tail, so the record lands the growth amount before its old position.
        /// </summary>
        private async Task<Tuple<bool, long>> TryFindRecordAsync(IStorageStream stream, TimeWindow freeSegment, long position, byte[] buffer, int requiredSize, int currentSize, TimeWindow recordSegment)
        {
            long newPosition = 0L;
            if (freeSegment == null || freeSegment.EndTicks() + currentSize < requiredSize)
                return Tuple.Create(false, newPosition);

            newPosition = position - (requiredSize - currentSize);
            stream.Seek(newPosition);
            await stream.WriteByteAsync((byte)DataFormat).ConfigureAwait(false);
            await StorageWriter.WriteBytesAsync(stream, buffer).ConfigureAwait(false);
            core.FreeSpace.Remove(freeSegment);

            if (freeSegment.EndTicks() + currentSize > requiredSize)
            {
                // The leftover keeps its original start and only shrinks, because the record took
                // its end.
                long size = freeSegment.EndTicks() - (requiredSize - currentSize);
                core.FreeSpace.Add(new TimeWindow(freeSegment.Parent(), freeSegment.StartTicks(), size));
            }

            if (recordSegment != null)
            {
                core.FreeSpace.Remove(recordSegment);
                core.FreeSpace.Add(new TimeWindow(recordSegment.Parent(), newPosition, requiredSize));
            }

            return Tuple.Create(true, newPosition);
        }

        /// <summary>
        /// Uses the same arithmetic as TryUpdateAsync, but takes the segment from the caller and
        /// does not rebalance when it is too small.
        /// </summary>
        private async Task<Tuple<bool, long>> TryDeleteAsync(IStorageStream stream, TimeWindow freeSegment, long position, byte[] buffer, int requiredSize, int currentSize, TimeWindow recordSegment)
        {
            long newPosition = 0L;
            if (freeSegment == null || freeSegment.EndTicks() + currentSize < requiredSize)
                return Tuple.Create(false, newPosition);

            newPosition = position;
            stream.Seek(newPosition);
            await stream.WriteByteAsync((byte)DataFormat).ConfigureAwait(false);
            await StorageWriter.WriteBytesAsync(stream, buffer).ConfigureAwait(false);
            core.FreeSpace.Remove(freeSegment);

            if (freeSegment.EndTicks() + currentSize > requiredSize)
            {
                long start = freeSegment.StartTicks() + requiredSize - currentSize;
                long size = freeSegment.EndTicks() - (requiredSize - currentSize);
                core.FreeSpace.Add(new TimeWindow(freeSegment.Parent(), start, size));
            }

            if (recordSegment != null)
            {
                core.FreeSpace.Remove(recordSegment);
                core.FreeSpace.Add(new TimeWindow(recordSegment.Parent(), newPosition, requiredSize));
            }

            return Tuple.Create(true, newPosition);
        }
    }
}
