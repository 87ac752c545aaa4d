/*
 * Places serialized records in a storage stream and keeps the block list in core.Blocks in step
 * with what was written. WriteBytesAsync reuses the nearest free block or appends at the stream
 * end, while WriteBlockAsync spans freeBlock and nextBlock together; each writes a format byte
 * before the payload and turns any unused tail into a new block. ReadLengthAsync reads back the
 * size of a record that starts with that format byte, and GetColumnNamesAsync wraps the core's
 * column lookup.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Storage;
using Windows.Storage.Streams;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.Serialization;
using KellermanSoftware.Indexing;


namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Professional indexed database
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Returns (false, 0) without writing when either block is null or their combined EndTicks
        /// values plus offset fall short of length; on success the pair holds true and freeBlock's
        /// start.
        /// </summary>
        private async Task<Tuple<bool, long>> WriteBlockAsync(IStorageStream storage, TimeWindow freeBlock, TimeWindow nextBlock, byte[] bytes, int length, int offset, TimeWindow currentBlock)
        {
            long position = 0L;

            if (freeBlock == null || nextBlock == null)
                return Tuple.Create(false, position);

            if (freeBlock.EndTicks() + nextBlock.EndTicks() + offset < length)
                return Tuple.Create(false, position);

            position = freeBlock.StartTicks();
            storage.Seek(position);
            await storage.WriteByteAsync((byte)DataFormat).ConfigureAwait(false);

            await StorageWriter.WriteBytesAsync(storage, bytes).ConfigureAwait(false);

            core.Blocks.Remove(freeBlock);
            core.Blocks.Remove(nextBlock);

            // Example: free EndTicks 10, next start 100 and EndTicks 20, offset 0, length 25 gives
            // 15 taken from next, so the remainder starts at 115 with size 5.
            if (freeBlock.EndTicks() + nextBlock.EndTicks() + offset > length)
            {
                long start = nextBlock.StartTicks() + length - offset - freeBlock.EndTicks();
                long size = nextBlock.EndTicks() - (length - offset - freeBlock.EndTicks());
                object remainder = new TimeWindow(nextBlock.Parent(), start, size);
                core.Blocks.Add2(remainder as TimeWindow);
            }

            // The record's existing block is replaced by one at the new position with the same
            // parent.
            if (currentBlock != null)
            {
                core.Blocks.Remove(currentBlock);
                object moved = new TimeWindow(currentBlock.Parent(), position, length);
                core.Blocks.Add2(moved as TimeWindow);
            }

            return Tuple.Create(true, position);
        }

        private async Task<long> WriteBytesAsync(IStorageStream storage, byte[] bytes, int length, bool padded)
        {
            // The padding is counted in the length used to find and split the block, so the
            // Padding block added below sits at the tail of that range.
            if (padded)
                length += IndexPadding;

            TimeWindow block = core.Blocks.FindNearest(BlockKind.Free, (long)length);

            long position;

            // With no free block large enough, the record is appended at the end of the stream.
            if (block == null)
            {
                if (storage.Position != storage.Length)
                    storage.Seek(storage.Length);

                position = storage.Position;
            }
            else
            {
                position = block.StartTicks();
                storage.Seek(block.StartTicks());

                core.Blocks.Remove(block);

                // Example: a block at 200 with EndTicks 50 and length 30 leaves a remainder at 230
                // of size 20; an exact fit leaves none.
                if (block.EndTicks() > length)
                {
                    object remainder = new TimeWindow(block.Parent(), block.StartTicks() + length, block.EndTicks() - length);
                    core.Blocks.Add2(remainder as TimeWindow);
                }
            }

            byte format = (byte)DataFormat;
            await storage.WriteByteAsync(format).ConfigureAwait(false);

            await StorageWriter.WriteBytesAsync(storage, bytes).ConfigureAwait(false);

            // Inside an open transaction the written range is recorded as a Transaction block.
            if (IsTransactionOpen)
            {
                object written = new TimeWindow(BlockKind.Transaction, position, length);
                core.Blocks.Add2((TimeWindow)written);
            }

            if (padded && IndexPadding > 0)
            {
                await StorageWriter.WriteZerosAsync(storage, IndexPadding).ConfigureAwait(false);

                TimeWindow padding = new TimeWindow(BlockKind.Padding, position + length - IndexPadding, IndexPadding);
                core.Blocks.Add2(padding);
            }

            return position;
        }

        private static async Task<int> ReadLengthAsync(IStorageStream storage)
        {
            // The format byte is read and discarded; the added 1 below counts it in the returned
            // length.
            await storage.ReadByteAsync().ConfigureAwait(false);

            Task<int> readTask = AsyncStreamReader.ReadInt32SumAsync(storage);

            int formatLength = 1;
            return formatLength + await readTask.ConfigureAwait(false);
        }

        private async Task<List<string>> GetColumnNamesAsync(Type tableType)
        {
            var names = new List<string>();

            var loaded = await core.GetColumnNamesAsync(tableType).ConfigureAwait(false);

            // A null result from core yields an empty list rather than null.
            if (loaded != null)
                names = new List<string>(loaded);

            return names;
        }
    }
}
