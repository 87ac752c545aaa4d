/*
 * Reads a record header from a storage stream in one of two layouts and hands the parsed values,
 * with a stream position, to Result. If the stream ends partway through, the method calls
 * Owner.AddOffset, but only when the table id and record key were both read. Both methods return
 * true either way.
 */
using TortaliaSoftware.Indexing;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;
using System;
using System.IO;
using System.Threading.Tasks;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private sealed partial class ReadClosure
        {
            private async Task<bool> VerifyAsync(IStorageStream stream)
            {
                // These are nullable so the catch block can tell which fields were read before the
                // stream ended.
                int? tableId = null;
                long? recordKey = null;

                try
                {
                    tableId = await AsyncStreamReader.ReadInt32Async(stream).ConfigureAwait(false);
                    recordKey = await AsyncStreamReader.ReadInt64Async(stream).ConfigureAwait(false);
                    // The position is taken before the last Int64 is read, so it points at that
                    // value, not past it.
                    long position = stream.Position;
                    long lastValue = await AsyncStreamReader.ReadInt64Async(stream).ConfigureAwait(false);
                    Result.SetBounds(tableId.Value, recordKey.Value, position, lastValue);
                }
                catch (EndOfStreamException)
                {
                    // If the stream ends after the table id but before the key, nothing is
                    // recorded.
                    if (tableId.HasValue && recordKey.HasValue)
                    {
                        Owner.AddOffset(tableId.Value, recordKey.Value);
                    }
                }

                // A header cut short gives the same result as a complete one.
                return true;
            }

            private async Task<bool> VerifyCachedAsync(IStorageStream stream)
            {
                int? tableId = null;
                long? recordKey = null;

                try
                {
                    // The layout is an Int32 count, an Int32 table id, then four Int64 values, of
                    // which the second is the record key.
                    int count = await AsyncStreamReader.ReadInt32Async(stream).ConfigureAwait(false);
                    tableId = await AsyncStreamReader.ReadInt32Async(stream).ConfigureAwait(false);
                    long firstLong = await AsyncStreamReader.ReadInt64Async(stream).ConfigureAwait(false);
                    recordKey = await AsyncStreamReader.ReadInt64Async(stream).ConfigureAwait(false);
                    long secondLong = await AsyncStreamReader.ReadInt64Async(stream).ConfigureAwait(false);
                    long thirdLong = await AsyncStreamReader.ReadInt64Async(stream).ConfigureAwait(false);
                    // Unlike VerifyAsync, this position lies just past the whole header.
                    long position = stream.Position;
                    Result.AddOrUpdateCell(new DataRecord(count, tableId.Value, firstLong, recordKey.Value, secondLong, thirdLong), position);
                }
                catch (EndOfStreamException)
                {
                    if (tableId.HasValue && recordKey.HasValue)
                    {
                        Owner.AddOffset(tableId.Value, recordKey.Value);
                    }
                }

                return true;
            }
        }
    }
}
