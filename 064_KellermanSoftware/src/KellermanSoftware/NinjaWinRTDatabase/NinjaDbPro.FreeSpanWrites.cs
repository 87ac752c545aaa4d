using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using System;
using System.Threading.Tasks;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro: IDisposable
    {
        /// <summary>
        /// Writes the record at offset recordPosition, then, when it shrank from oldLength to
        /// newLength bytes (newLength &lt; oldLength), returns the tail oldLength - newLength to free
        /// space and trims any transaction entry for recordPosition to the new length newLength.
        /// </summary>
        private async Task SaveRecordAsync(IStorageStream stream, long recordPosition, byte[] data, int newLength, int oldLength, bool keepExisting)
        {
            stream.Seek(recordPosition);
            await stream.WriteByteAsync((byte)DataFormat).ConfigureAwait(false);
            await StreamWriter.WriteBytesAsync(stream, data).ConfigureAwait(false);
            // Nothing was freed when the new length is equal or larger, so the bookkeeping stays
            // as it is.
            if (newLength >= oldLength)
                return;
            FileSpan neighbour = null;
            // With keepExisting set, a used entry that starts right after the old end is looked up first; a
            // reusable entry at that offset is the fallback.
            if (keepExisting)
                neighbour = databaseContext.Writer.Find(FieldType.UsedStorage, recordPosition + oldLength);
            if (neighbour == null)
                neighbour = databaseContext.Writer.Find(FieldType.ResuableStorage, recordPosition + oldLength);
            // No neighbour starts at the old end, so the tail becomes a free entry of its own at recordPosition
            // + newLength. Example: recordPosition = 100, newLength = 30, oldLength = 50 gives an entry at 130 of length 20.
            if (neighbour == null)
            {
                FileSpan freeEntry = new FileSpan(FieldType.ResuableStorage, recordPosition + newLength, oldLength - newLength);
                databaseContext.Writer.Add2(freeEntry);
            }
            else
            {
                // The neighbour is removed before the grown entry is added, so the same space is
                // never listed twice.
                databaseContext.Writer.Remove(neighbour);
                // The neighbour is moved back by oldLength - newLength and grown by the same amount, which joins
                // the freed tail to it.
                long mergedStart = neighbour.Id - (oldLength - newLength);
                long mergedLength = neighbour.Priority + oldLength - newLength;
                FileSpan mergedEntry = new FileSpan(neighbour.Key, mergedStart, mergedLength);
                databaseContext.Writer.Add2(mergedEntry);
            }
            if (IsTransactionOpen)
            {
                FileSpan transactionEntry = databaseContext.Writer.Find(FieldType.UsedStorageInTransaction, recordPosition);
                if (transactionEntry != null)
                {
                    databaseContext.Writer.Remove(transactionEntry);

                    // The transaction entry keeps its key and offset, and its length becomes newLength.
                    FileSpan trimmedEntry = new FileSpan(transactionEntry.Key, transactionEntry.Id, newLength);
                    databaseContext.Writer.Add2(trimmedEntry);
                }
            }
        }

        /// <summary>
        /// Tries, in order, an in-place write (only when keepExisting is set), then the reusable entry
        /// ending at recordPosition, then the reusable entry at recordPosition + oldLength, then
        /// GrowIntoSurroundingBlocksAsync. The first success returns its offset.
        /// </summary>
        private async Task<Tuple<bool, long>> FindSegmentAsync(IStorageStream stream, long recordPosition, byte[] data, int newLength, int oldLength, bool keepExisting)
        {
            FileSpan recordEntry = null;
            if (IsTransactionOpen)
            {
                recordEntry = databaseContext.Writer.Find(FieldType.UsedStorageInTransaction, recordPosition);
            }
            Tuple<bool, long> attempt = keepExisting ? await TryWriteInPlaceAsync(stream, recordPosition, data, newLength, oldLength, recordEntry).ConfigureAwait(false) : Tuple.Create<bool, long>(false, 0L);
            if (keepExisting && attempt.Item1)
            {
                return Tuple.Create<bool, long>(true, attempt.Item2);
            }
            FileSpan previousBlock = databaseContext.Writer.FindByIdPriority(FieldType.ResuableStorage, recordPosition);
            attempt = await GrowIntoPreviousBlockAsync(stream, previousBlock, recordPosition, data, newLength, oldLength, recordEntry).ConfigureAwait(false);
            if (attempt.Item1)
            {
                return Tuple.Create<bool, long>(true, attempt.Item2);
            }
            FileSpan nextBlock = databaseContext.Writer.Find(FieldType.ResuableStorage, recordPosition + oldLength);
            attempt = await GrowIntoNextBlockAsync(stream, nextBlock, recordPosition, data, newLength, oldLength, recordEntry).ConfigureAwait(false);
            if (attempt.Item1)
            {
                return Tuple.Create<bool, long>(true, attempt.Item2);
            }
            return await GrowIntoSurroundingBlocksAsync(stream, previousBlock, nextBlock, data, newLength, oldLength, recordEntry).ConfigureAwait(false);
        }

        private async Task<Tuple<bool, long>> TryWriteInPlaceAsync(IStorageStream stream, long recordPosition, byte[] data, int newLength, int oldLength, FileSpan recordEntry)
        {
            long position = 0L;
            FileSpan followingEntry = databaseContext.Writer.Find(FieldType.UsedStorage, recordPosition + oldLength);
            if (followingEntry == null)
            {
                return Tuple.Create<bool, long>(false, position);
            }
            // The used entry after the record, together with the record's oldLength bytes, is too small to
            // hold newLength bytes.
            if (followingEntry.Priority + oldLength < newLength)
            {
                MergeInterval(followingEntry);
                return Tuple.Create<bool, long>(false, position);
            }
            position = recordPosition;
            stream.Seek(position);
            await stream.WriteByteAsync((byte)DataFormat).ConfigureAwait(false);
            await StreamWriter.WriteBytesAsync(stream, data).ConfigureAwait(false);
            databaseContext.Writer.Remove(followingEntry);
            // Any space left beyond newLength bytes is put back with its start moved forward and its
            // length cut by newLength - oldLength.
            if (followingEntry.Priority + oldLength > newLength)
            {
                long remainderStart = followingEntry.Id + newLength - oldLength;
                long remainderLength = followingEntry.Priority - (newLength - oldLength);
                FileSpan remainder = new FileSpan(followingEntry.Key, remainderStart, remainderLength);
                databaseContext.Writer.Add2(remainder);
            }
            if (recordEntry != null)
            {
                databaseContext.Writer.Remove(recordEntry);
                FileSpan transactionEntry = new FileSpan(recordEntry.Key, position, newLength);
                databaseContext.Writer.Add2(transactionEntry);
            }
            return Tuple.Create<bool, long>(true, position);
        }
    }
}
