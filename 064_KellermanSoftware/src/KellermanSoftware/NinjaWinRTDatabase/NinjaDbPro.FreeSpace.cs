/*
 * Rebuilds the writer's list of free spans by walking the stored record headers in order and
 * treating any space between one record's end and the next header's start as free. Record lengths
 * are counted once per position and kept in databaseContext.FreeSpace for reuse. The remaining
 * helpers read the version and two single bytes from fixed offsets at the start of a stream, and
 * write the type map.
 */
using System;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.Caching;
using System.Collections.Generic;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : System.IDisposable
    {
        private async Task RebuildFreeSpaceAsync(IStorageStream stream)
        {
            // Clearing first keeps spans from an earlier rebuild from being added twice.
            databaseContext.Writer.Clear();
            long totalSize = GetSizeBytes();
            CacheStore store = await ReadStreamAsync(stream).ConfigureAwait(false);
            List<RecordHeader> headers = store.GetAllEntries(null);
            if (headers.Count > 0)
            {
                // Scanning starts at 8 because the first 8 bytes hold the two Int32 version values
                // that ReadVersionAsync reads.
                long position = 8;
                bool afterTableIndex = false;
                foreach (RecordHeader header in headers)
                {
                    if (position < header.Size)
                    {
                        // A gap just after a TableIndex record is marked IndexFree, and other gaps
                        // are marked Free; for example, with position 8 and header.Size 20, the
                        // span starts at 8 with length 12.
                        FileSpan gap = new FileSpan(afterTableIndex ? FieldType.IndexFree : FieldType.Free, position, header.Size - position);
                        databaseContext.Writer.Add2(gap);
                    }
                    Task<int> readTask = ReadPageAsync(databaseContext.DataStream, header.Size);
                    long length = await readTask.ConfigureAwait(false);
                    // The next span may start only where this record ends.
                    position = header.Size + length;
                    int tableIndexId = GetTypeIndex(typeof(TableIndex));
                    afterTableIndex = header.Ordinal == tableIndexId;
                }
                // This adds any space left after the last record up to the total size.
                if (position < totalSize)
                    databaseContext.Writer.Add2(new FileSpan(FieldType.Free, position, totalSize - position));
            }
            else if (totalSize > 8)
            {
                // With no headers, everything past byte 8 is free, and a total size of 8 or less
                // adds nothing.
                databaseContext.Writer.Add2(new FileSpan(FieldType.Free, 8, totalSize - 8));
            }
        }

        private async Task<int> ReadPageAsync(IStorageStream stream, long position)
        {
            // The ContainsKey check also keeps the Add below from throwing on a duplicate key.
            if (databaseContext.FreeSpace.ContainsKey(position))
                return databaseContext.FreeSpace[position];
            stream.Seek(position);
            int count = await CountRecordsAsync(stream).ConfigureAwait(false);
            databaseContext.FreeSpace.Add(position, count);
            return count;
        }

        private static async Task<decimal> ReadVersionAsync(IStorageStream stream)
        {
            stream.Seek(0);
            int major = await StreamHelpers.ReadInt32Async(stream).ConfigureAwait(false);
            int minor = await StreamHelpers.ReadInt32Async(stream).ConfigureAwait(false);
            // Minor is read as hundredths: major 2 and minor 5 give 2.05.
            return (decimal)major + ((decimal)minor / 100);
        }

        private async Task<DatabaseState> ReadDatabaseStateAsync()
        {
            // The state byte sits at offset 8, right after the version.
            databaseContext.IndexStream.Seek(8);
            byte value = await databaseContext.IndexStream.ReadByteAsync();
            return (DatabaseState)value;
        }

        private async Task<ColumnCache> ReadColumnCacheAsync()
        {
            // This byte follows the state byte.
            databaseContext.IndexStream.Seek(9);
            byte value = await databaseContext.IndexStream.ReadByteAsync();
            return (ColumnCache)value;
        }

        private async Task WriteTypeMapAsync(IStorageStream stream)
        {
            Task<int> writeTask = StreamWriter.WriteTypeMapAsync(stream, databaseContext.ColumnOffsets, serializer);
            databaseContext.Version = await writeTask.ConfigureAwait(false);
        }
    }
}
