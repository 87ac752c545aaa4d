/*
 * SaveAsync writes a fresh index image into a temporary file, replaces the index file with it and
 * then reopens the database. It writes the header, state, flags, type map, index map and cache
 * entries to the temp stream. Next it either copies trailing index data, shifting header
 * positions, or copies the whole index stream and reclaims row space. The temp contents are then
 * copied over a recreated index file. Finally the temp file is deleted, the dirty flag is cleared
 * and pending deletes may be flushed before reopening.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.Caching;
using Windows.Storage;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
#region Database Operations

        /// <summary>
        /// Writes the index into a temporary file, replaces the index file with it and reopens the database
        /// </summary>
        public async Task SaveAsync(bool isRetry)
        {
            // Set only in the else branch below; it later decides whether FlushPendingDeletesAsync
            // runs.
            bool found = false;

            // Move to the end of the data that has already been written
            databaseContext.IndexStream.Seek(ComputeFileLength());

            // Create a working file
            using (IStorageStream tempStream = await databaseContext.Storage.StreamFactoryAsync(GetTempFilePath(),
                                  FileMode.Create, FileAccessMode.ReadWrite).ConfigureAwait(false))
            {
                // These sections are written one after another to the same temp stream, so
                // changing the order of the calls changes the layout of the new index file.
                await WriteHeaderAsync(tempStream).ConfigureAwait(false);
                await WriteStateAsync(tempStream).ConfigureAwait(false);
                await WriteFlagsAsync(tempStream).ConfigureAwait(false);
                await WriteTypeMapAsync(tempStream).ConfigureAwait(false);
                await SaveIndexMapAsync(tempStream).ConfigureAwait(false);
                await SaveCacheEntriesAsync(tempStream).ConfigureAwait(false);

                // Taken only when IsEmpty() is true and this is not a retry; every other case goes
                // through the else branch.
                if (IsEmpty() && !isRetry)
                {
                    // Copies only when bytes remain past the position reached by seeking to
                    // ComputeFileLength().
                    if (databaseContext.IndexStream.Length > databaseContext.IndexStream.Position)
                    {
                        if (databaseHeader != null)
                        {
                            // Example: tempStream at 500 and the index stream at 300 give an
                            // offset of 200. That is the distance the copied data moves, and it is
                            // passed to AddToAll.
                            long offset = tempStream.Position - databaseContext.IndexStream.Position;
                            databaseHeader.AddToAll(offset);
                        }

                        await databaseContext.Storage.CopyStreamAsync(databaseContext.IndexStream, tempStream).ConfigureAwait(false);
                    }
                }
                else
                {
                    found = true;
                    // This uses the class's own CopyStreamAsync, not the storage helper used
                    // elsewhere.
                    await CopyStreamAsync(databaseContext.IndexStream, tempStream).ConfigureAwait(false);

                    if (IsTransactionOpen)
                    {
                        // For each row offset that FindValue resolves, its cached span is merged
                        // when Writer.Find returns one, and the value is removed.
                        foreach (KeyValuePair<int, List<long>> indexRow in databaseContext.RowOffsets)
                        {
                            foreach (long address in indexRow.Value)
                            {
                                long? value = FindValue(indexRow.Key, address);
                                if (value.HasValue)
                                {
                                    FileSpan cacheEntry = databaseContext.Writer.Find(FieldType.Row, value.Value);
                                    if (cacheEntry != null)
                                        MergeInterval(cacheEntry);

                                    RemoveValue(indexRow.Key, address);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no open transaction, free space is rebuilt from the newly written
                        // temp stream instead.
                        await RebuildFreeSpaceAsync(tempStream).ConfigureAwait(false);
                    }

                    indexEntries.Clear();
                }

                databaseContext.IndexStream.Dispose();
                // FileMode.Create replaces the old index file, so the previous stream is disposed
                // before it is reopened.
                databaseContext.IndexStream = await databaseContext.Storage.StreamFactoryAsync(GetIndexFilePath(),
                                  FileMode.Create, FileAccessMode.ReadWrite).ConfigureAwait(false);

                // Go to the beginning of the file
                tempStream.Seek(0L);
                // The whole temporary file, from offset 0, becomes the new index file.
                await databaseContext.Storage.CopyStreamAsync(tempStream, databaseContext.IndexStream).ConfigureAwait(false);
            }

            // Runs after the using block has disposed tempStream.
            await databaseContext.Storage.DeleteFileAsync(GetTempFilePath()).ConfigureAwait(false);
            databaseContext.IsDirty = false;

            if (found)
                await FlushPendingDeletesAsync().ConfigureAwait(false);

            // Runs last, so it reads the replaced index file after any pending deletes have been
            // flushed.
            await OpenAsync().ConfigureAwait(false);
        }
        #endregion
    }
}
