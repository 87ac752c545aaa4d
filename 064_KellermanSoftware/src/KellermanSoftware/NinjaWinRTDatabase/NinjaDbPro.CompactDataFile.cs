/*
 * Rewrites the database's data file through a temporary file and returns how many bytes shorter
 * the result is than the old file. A ChunkProcessor, given a FileEntry that carries the temp
 * stream, cancellation token and owner, writes the file version and then copies data chunk by
 * chunk. Record headers are handled first, then keys, taken either from the loaded store or from a
 * scan of the index stream. databaseContext is the shared state: its current header and key are
 * set before each processor call. RecordMatcher compares a key, or a cursor's owner, against a
 * stored table id, item id and version.
 */
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private async Task<long> CompactDataFileAsync(CancellationToken cancellationToken)
        {
            var fileEntry = new FileEntry();
            fileEntry.CancelToken = cancellationToken;
            fileEntry.Owner = this;
            // The free-space list and writer are cleared so nothing from the old file layout
            // carries into the rewritten file.
            databaseContext.FreeSpace.Clear();
            databaseContext.Writer.Clear();
            var openTask = databaseContext.Storage.StreamFactoryAsync(GetTempFilePath(), FileMode.Create, FileAccessMode.ReadWrite);
            fileEntry.Stream = await openTask.ConfigureAwait(false);
            long bytesReclaimed;
            // The using block disposes the temp stream before DeleteFileAsync removes that file.
            using (IStorageStream tempStream = fileEntry.Stream)
            {
                var processor = new ChunkProcessor();
                processor.Context = fileEntry;
                await WriteDataFileVersionAsync(fileEntry.Stream).ConfigureAwait(false);
                processor.Store = await LoadDatabaseAsync().ConfigureAwait(false);
                processor.OffsetMap = new Dictionary<int, Dictionary<long, long>>();
                Func<IStorageStream, Task<bool>> copyPredicate = processor.ReadChunkAsync;
                Func<IStorageStream, Task<bool>> checker = processor.ProcessChunkAsync;

                if (databaseHeader != null)
                {
                    // The delegates get a null stream here, so the item to handle is passed
                    // through databaseContext; every header is handled before any key.
                    foreach (RecordHeader node in processor.Store.GetAllEntries(null))
                    {
                        databaseContext.CurrentHeader = node;
                        await copyPredicate(null).ConfigureAwait(false);
                    }

                    foreach (AwaitToken cursor in processor.Store.GetItems())
                    {
                        databaseContext.CurrentKey = cursor.GetOwner();
                        await checker(null).ConfigureAwait(false);
                    }
                }
                else
                {
                    // With no header, both current values are reset and the index stream is
                    // positioned at ComputeFileLength() before the conditional read feeds both
                    // delegates.
                    databaseContext.CurrentHeader = null;
                    databaseContext.CurrentKey = null;
                    databaseContext.IndexStream.Seek(ComputeFileLength());
                    await StreamHelpers.ReadConditionalAsync(databaseContext.IndexStream, copyPredicate, checker).ConfigureAwait(false);
                }

                // Computed before the old data stream is disposed and replaced; afterwards
                // databaseContext.DataStream is the new file and its length no longer measures the old
                // size. Example: 10,000 bytes old, 6,500 copied, gives 3,500.
                bytesReclaimed = databaseContext.DataStream.Length - fileEntry.Stream.Length;
                // The old stream must be closed before its path is reopened with FileMode.Create,
                // which truncates the file.
                databaseContext.DataStream.Dispose();
                openTask = databaseContext.Storage.StreamFactoryAsync(GetDataFilePath(), FileMode.Create, FileAccessMode.ReadWrite);
                databaseContext.DataStream = await openTask.ConfigureAwait(false);
                // Rewinding is needed because writing left the position at the end, and the copy
                // must start at the version header.
                fileEntry.Stream.Seek(0L);
                await databaseContext.Storage.CopyStreamAsync(fileEntry.Stream, databaseContext.DataStream).ConfigureAwait(false);
            }

            await databaseContext.Storage.DeleteFileAsync(GetTempFilePath()).ConfigureAwait(false);
            return bytesReclaimed;
        }

        private sealed class RecordMatcher
        {
            public int TableId;
            public int ItemId;
            public long Version;

            public bool MatchesRecord(RecordKey key)
            {
                // All three fields must match; Version is compared with the key's offset.
                return key.GetKeyId() == TableId && key.GetRank() == ItemId && key.GetOffset() == Version;
            }

            public bool MatchesCursor(AwaitToken token)
            {
                // Same three-field test, applied to the key that owns the cursor.
                return token.GetOwner().GetKeyId() == TableId
                    && token.GetOwner().GetRank() == ItemId
                    && token.GetOwner().GetOffset() == Version;
            }
        }
    }
}
