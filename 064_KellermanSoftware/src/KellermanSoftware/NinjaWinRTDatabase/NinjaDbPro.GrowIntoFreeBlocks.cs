/*
 * Enlarges a stored record in place by letting it take over free space beside it: the free block
 * before it, the one after it, or both. Each method first checks that the free space's Priority
 * plus the old record length covers the new length; if not, it returns false with position 0 and
 * writes nothing. On success it seeks to the new start, writes the DataFormat byte and then the
 * data, removes the used free block from databaseContext.Writer, adds back any leftover part as a
 * smaller FileSpan, and re-registers recordEntry at the new position and length. The tuple returns
 * success and the new start.
 */
using System;
using System.Threading.Tasks;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Grows a record backwards into the free block that lies in front of it
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="previousBlock"></param>
        /// <param name="recordPosition"></param>
        /// <param name="data"></param>
        /// <param name="newLength"></param>
        /// <param name="oldLength"></param>
        /// <param name="recordEntry"></param>
        private async Task<Tuple<bool, long>> GrowIntoPreviousBlockAsync(
          IStorageStream stream,
          FileSpan previousBlock,
          long recordPosition,
          byte[] data,
          int newLength,
          int oldLength,
          FileSpan recordEntry)
        {
            long position = 0L;
            // Priority is used as the free block's length, so the record fits when the free length
            // plus the space it already holds reaches newLength.
            if (previousBlock == null || previousBlock.Priority + oldLength < newLength)
            {
                return Tuple.Create<bool, long>(false, position);
            }

            // The record grows backwards, so its new start moves left by the growth. Example:
            // record at 150 growing from 20 to 40 starts at 130.
            position = recordPosition - (newLength - oldLength);
            stream.Seek(position);
            await stream.WriteByteAsync((byte)DataFormat).ConfigureAwait(false);
            await StreamWriter.WriteBytesAsync(stream, data).ConfigureAwait(false);

            databaseContext.Writer.Remove(previousBlock);
            // An exact fit leaves no remainder, so no free block is re-added.
            if (previousBlock.Priority + oldLength > newLength)
            {
                // The leftover keeps the free block's start (Id) and loses the growth from its
                // end. Example: free block 100 to 149 (length 50), growth 20, leaves 100 to 129
                // (length 30).
                long remainingLength = previousBlock.Priority - (newLength - oldLength);
                FileSpan remainingBlock = new FileSpan(previousBlock.Key, previousBlock.Id, remainingLength);
                databaseContext.Writer.Add2(remainingBlock);
            }

            // With no recordEntry, the data is still written but no index entry is moved.
            if (recordEntry != null)
            {
                databaseContext.Writer.Remove(recordEntry);
                FileSpan movedEntry = new FileSpan(recordEntry.Key, position, newLength);
                databaseContext.Writer.Add2(movedEntry);
            }

            return Tuple.Create<bool, long>(true, position);
        }

        /// <summary>
        /// Grows a record forwards into the free block that follows it
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="nextBlock"></param>
        /// <param name="recordPosition"></param>
        /// <param name="data"></param>
        /// <param name="newLength"></param>
        /// <param name="oldLength"></param>
        /// <param name="recordEntry"></param>
        private async Task<Tuple<bool, long>> GrowIntoNextBlockAsync(
          IStorageStream stream,
          FileSpan nextBlock,
          long recordPosition,
          byte[] data,
          int newLength,
          int oldLength,
          FileSpan recordEntry)
        {
            long position = 0L;
            // Same fit test as the backwards case, applied to the block after the record.
            if (nextBlock == null || nextBlock.Priority + oldLength < newLength)
            {
                return Tuple.Create<bool, long>(false, position);
            }

            // Growing forwards keeps the record's start, so only the free block after it shrinks.
            position = recordPosition;
            stream.Seek(position);
            await stream.WriteByteAsync((byte)DataFormat).ConfigureAwait(false);
            await StreamWriter.WriteBytesAsync(stream, data).ConfigureAwait(false);

            databaseContext.Writer.Remove(nextBlock);
            if (nextBlock.Priority + oldLength > newLength)
            {
                // The leftover starts past the growth. Example: record at 150 growing from 20 to
                // 40 uses the free block at 170 up to 189, so with length 50 the leftover is 190
                // to 219 (length 30).
                long remainingStart = nextBlock.Id + newLength - oldLength;
                long remainingLength = nextBlock.Priority - (newLength - oldLength);
                FileSpan remainingBlock = new FileSpan(nextBlock.Key, remainingStart, remainingLength);
                databaseContext.Writer.Add2(remainingBlock);
            }

            if (recordEntry != null)
            {
                databaseContext.Writer.Remove(recordEntry);
                FileSpan movedEntry = new FileSpan(recordEntry.Key, position, newLength);
                databaseContext.Writer.Add2(movedEntry);
            }

            return Tuple.Create<bool, long>(true, position);
        }

        /// <summary>
        /// Grows a record into the free blocks on both sides of it
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="previousBlock"></param>
        /// <param name="nextBlock"></param>
        /// <param name="data"></param>
        /// <param name="newLength"></param>
        /// <param name="oldLength"></param>
        /// <param name="recordEntry"></param>
        private async Task<Tuple<bool, long>> GrowIntoSurroundingBlocksAsync(
          IStorageStream stream,
          FileSpan previousBlock,
          FileSpan nextBlock,
          byte[] data,
          int newLength,
          int oldLength,
          FileSpan recordEntry)
        {
            long position = 0L;
            // Both neighbours must exist, and their lengths together with the old record must
            // cover newLength.
            if (previousBlock == null
                || nextBlock == null
                || previousBlock.Priority + nextBlock.Priority + oldLength < newLength)
            {
                return Tuple.Create<bool, long>(false, position);
            }

            // The record moves to the start of the previous free block and takes all of it.
            position = previousBlock.Id;
            stream.Seek(position);
            await stream.WriteByteAsync((byte)DataFormat).ConfigureAwait(false);
            await StreamWriter.WriteBytesAsync(stream, data).ConfigureAwait(false);

            databaseContext.Writer.Remove(previousBlock);
            databaseContext.Writer.Remove(nextBlock);
            if (previousBlock.Priority + nextBlock.Priority + oldLength > newLength)
            {
                // The previous block is used up, so the rest of the growth comes out of the next
                // block. Example: previous 100 (length 50), record 150 (20), next 170 (50), new
                // length 100: start 170+100-20-50=200, length 50-30=20.
                long remainingStart = nextBlock.Id + newLength - oldLength - previousBlock.Priority;
                long remainingLength = nextBlock.Priority - (newLength - oldLength - previousBlock.Priority);
                FileSpan remainingBlock = new FileSpan(nextBlock.Key, remainingStart, remainingLength);
                databaseContext.Writer.Add2(remainingBlock);
            }

            // The old index entry is removed and replaced by one at previousBlock.Id with
            // newLength.
            if (recordEntry != null)
            {
                databaseContext.Writer.Remove(recordEntry);
                FileSpan movedEntry = new FileSpan(recordEntry.Key, position, newLength);
                databaseContext.Writer.Add2(movedEntry);
            }

            return Tuple.Create<bool, long>(true, position);
        }
    }
}
