/*
 * Writes record bytes into a storage stream and keeps the block index's Free, Overwrite and
 * Transaction windows matched to the space each record actually uses. WritePageAsync writes a slot
 * and gives any unused tail back to the index. TryReadRecordAsync tries a fixed chain of placement
 * steps in order and stops at the first one that reports success.
 */
#pragma warning disable 1591
namespace TortaliaSoftware.NinjaWinRTDatabase
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using System.Diagnostics.CodeAnalysis;
    using TortaliaSoftware.NinjaWinRTDatabase.Exceptions;
    using TortaliaSoftware.NinjaWinRTDatabase.Indices;
    using System.Collections.Concurrent;
    using TortaliaSoftware.NinjaWinRTDatabase.Attributes;
    using TortaliaSoftware.NinjaWinRTDatabase.Storages;
    using TortaliaSoftware.NinjaWinRTDatabase.Utility;
    using TortaliaSoftware.Indexing;
    using System.Collections.Generic;

    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Writes the format byte and then the data at start; allowedLength is the slot size and
        /// dataLength the bytes used, and the index is told about any difference.
        /// </summary>
        private async Task WritePageAsync(IStorageStream stream, long start, byte[] data, int dataLength, int allowedLength, bool overwrite)
        {
            // Seek must come first because both writes that follow go to the stream's current
            // position.
            stream.Seek(start);

            var updateTask = stream.WriteByteAsync((byte)this.DataFormat);

            await updateTask.ConfigureAwait(false);

            var bytesTask = StorageWriter.WriteBytesAsync(stream, data);

            await bytesTask.ConfigureAwait(false);

            // Example: with start 1000, allowedLength 100 and dataLength 60, 40 bytes from 1060
            // are left unused.
            if (dataLength < allowedLength)
            {
                TimeWindow segment = null;

                if (overwrite)
                {
                    // With overwrite set, an Overwrite window right after the slot is preferred to
                    // a Free one.
                    segment = this.core.BlockIndex.Find(BlockKind.Overwrite, start + allowedLength);
                }

                if (segment == null)
                {
                    segment = this.core.BlockIndex.Find(BlockKind.Free, start + allowedLength);
                }

                if (segment != null)
                {
                    this.core.BlockIndex.Remove(segment);

                    // The neighbour is removed and re-added with its start pulled back by the
                    // unused gap and with its kind kept, so in the example a window starting at
                    // 1100 becomes one starting at 1060.
                    var newStart = segment.StartTicks() - (allowedLength - dataLength);

                    var newLength = segment.EndTicks() + allowedLength - dataLength;

                    var merged = new TimeWindow(segment.Parent(), newStart, newLength);

                    this.core.BlockIndex.Add2(merged);
                }
                else
                {
                    // With no neighbour to join, the gap becomes its own Free window, 40 bytes at
                    // 1060 in the example.
                    var freed = new TimeWindow(BlockKind.Free, start + dataLength, allowedLength - dataLength);

                    this.core.BlockIndex.Add2(freed);
                }
            }

            // Inside a transaction, the window recorded for this slot is shrunk to dataLength so
            // that it covers only the bytes just written.
            if (this.IsTransactionOpen)
            {
                var pending = this.core.BlockIndex.Find(BlockKind.Transaction, start);

                if (pending != null)
                {
                    this.core.BlockIndex.Remove(pending);

                    var resized = new TimeWindow(pending.Parent(), pending.StartTicks(), dataLength);

                    this.core.BlockIndex.Add2(resized);
                }
            }
        }

        /// <summary>
        /// Each step gets the same transaction window; the result of WriteBlockAsync is returned
        /// whether it succeeded or not.
        /// </summary>
        private async Task<Tuple<bool, long>> TryReadRecordAsync(IStorageStream stream, long start, byte[] data, int dataLength, int allowedLength, bool forward)
        {
            TimeWindow transaction = null;

            if (this.IsTransactionOpen)
            {
                transaction = this.core.BlockIndex.Find(BlockKind.Transaction, start);
            }

            var result = await this.TryUpdateAsync(stream, start, data, dataLength, allowedLength, transaction).ConfigureAwait(false);

            // An in-place success ends the search.
            if (result.Item1)
            {
                return Tuple.Create(true, result.Item2);
            }

            // Free space at the slot's start is looked up only after the in-place attempt fails,
            // and it is passed on to the final step as well.
            var startRange = this.core.BlockIndex.FindComposite(BlockKind.Free, start);

            result = await this.TryDeleteAsync(stream, startRange, start, data, dataLength, allowedLength, transaction).ConfigureAwait(false);

            if (result.Item1)
            {
                return Tuple.Create(true, result.Item2);
            }

            var endRange = this.core.BlockIndex.Find(BlockKind.Free, start + allowedLength);

            result = await this.TryFindRecordAsync(stream, endRange, start, data, dataLength, allowedLength, transaction).ConfigureAwait(false);

            if (result.Item1)
            {
                return Tuple.Create(true, result.Item2);
            }

            // Both neighbouring ranges go to WriteBlockAsync, and endRange may be null.
            return await this.WriteBlockAsync(stream, startRange, endRange, data, dataLength, allowedLength, transaction).ConfigureAwait(false);
        }
    }
}
#pragma warning restore 1591
