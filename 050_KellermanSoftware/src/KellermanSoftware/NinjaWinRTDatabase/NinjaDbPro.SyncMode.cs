/*
 * Rebuilds the database file through a temporary file. It starts reading the data stream just past
 * the header and writes a fixed sequence of sections into a new temp stream. It then copies the
 * remaining data into it, in one of two ways depending on whether the database is empty and the
 * isWriting flag. After that, core.DataStream is replaced by a new file at the index path, which
 * is filled from the temp stream. The temp file is then deleted, the dirty flag is cleared, and
 * ImportAsync (only on the non-empty path) and CompactAsync2 follow.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using KellermanSoftware.Indexing;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Constraints;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Records;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.Serialization;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Class for managing the Ninja for Windows Runtime Database.
    /// </summary>
    public sealed partial class NinjaDbPro: IDisposable
    {
        /// <summary>
        /// Saves structures to the file system that have changed
        /// </summary>
        internal async Task SetSyncModeAsync(bool isWriting)
        {
            bool isReadOnly = false;
            // Later copies read from here, so only bytes after the header are carried over.
            core.DataStream.Seek(ComputeHeaderSize());

            //Create the temporary file
            var openStreamTask = core.Storage.StreamFactoryAsync(BuildTempPath(), Storages.FileMode.Create, Windows.Storage.FileAccessMode.ReadWrite);

            using (IStorageStream tempStream = await openStreamTask.ConfigureAwait(false))
            {
                // The order of these writes sets the section layout of the rebuilt file.
                await WriteFileVersionAsync(tempStream).ConfigureAwait(false);
                await WriteCountAsync(tempStream).ConfigureAwait(false);
                await WriteIndexAsync(tempStream).ConfigureAwait(false);
                await WriteTableAsync(tempStream).ConfigureAwait(false);
                await WriteSchemaAsync(tempStream).ConfigureAwait(false);
                await ReadRecordAsync(tempStream).ConfigureAwait(false);

                // The light path, a plain tail copy, runs only when IsEmpty() is true and
                // isWriting is false.
                if (IsEmpty() && !isWriting)
                {
                    if (core.DataStream.Length > core.DataStream.Position)
                    {
                        if (core.OffsetMap != null)
                        {
                            // Example: temp stream at 500 and data stream at 300 gives a delta of
                            // 200, which is passed to Shift before the bytes are appended.
                            long delta = tempStream.Position - core.DataStream.Position;
                            core.OffsetMap.Shift(delta);
                        }

                        var copyTask = core.Storage.CopyStreamAsync(core.DataStream, tempStream);
                        await copyTask.ConfigureAwait(false);
                    }
                }
                else
                {
                    // This flag makes ImportAsync run after the file swap.
                    isReadOnly = true;
                    await CopyStreamAsync(core.DataStream, tempStream).ConfigureAwait(false);

                    if (IsTransactionOpen)
                    {
                        foreach (var pair in core.PendingOffsets)
                        {
                            foreach (var offset in pair.Value)
                            {
                                // Pending entries without a value are skipped; TimeWindow records
                                // are rebalanced; every visited entry is then removed.
                                long? value = GetValue(pair.Key, offset);

                                if (!value.HasValue)
                                {
                                    continue;
                                }

                                object record = core.RecordIndex.Find(BlockKind.Record, value.Value);

                                if (record is TimeWindow)
                                {
                                    RebalanceNodes(record as TimeWindow);
                                }

                                RemoveValue(pair.Key, offset);
                            }
                        }
                    }
                    else
                    {
                        // The header is written only when no transaction is open.
                        await WriteHeaderAsync(tempStream).ConfigureAwait(false);
                    }

                    indexMaps.Clear();
                }

                //Close file handles
                core.DataStream.Dispose();

                //Create the table file
                var createStreamTask = core.Storage.StreamFactoryAsync(BuildIndexPath(), Storages.FileMode.Create, Windows.Storage.FileAccessMode.ReadWrite);
                core.DataStream = await createStreamTask.ConfigureAwait(false);

                // The temp stream is rewound so its whole content, not just the part after its
                // current position, is copied into the new file.
                tempStream.Seek(0L);
                await core.Storage.CopyStreamAsync(tempStream, core.DataStream).ConfigureAwait(false);
            }

            // The using block has closed the temp stream before the temp file is deleted.
            await core.Storage.DeleteFileAsync(BuildTempPath()).

                ConfigureAwait(false);

            core.IsDirty = false;

            if (isReadOnly)
                await ImportAsync().

                    ConfigureAwait(false);

            // Compaction runs last on every path.
            await CompactAsync2().

                ConfigureAwait(false);
        }
    }
}
