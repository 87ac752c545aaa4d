/*
 * OpenAsync rebuilds the storage from its journal. It resets the record writer and cache, requires
 * an open transaction, then recreates the index-path file and fills it by copying the journal
 * stream. After that it deletes the journal, writes a count, captures all entries and tears down
 * the record index, records and streams. It then flushes and calls RebalanceNodes for each
 * captured entry. GetAsync reads the object stored at a position and casts it to the requested
 * type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using KellermanSoftware.Indexing;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

#pragma warning disable 4014

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        public async Task OpenAsync()
        {
            recordWriter.Reset();
            cache.Clear();
            EnsureDatabaseOpen();
            // Everything after this check assumes an open transaction; the method clears that flag
            // itself below.
            if (!IsTransactionOpen)
            {
                throw new NinjaDbProException(AsyncStreamReader.DecodePooledString(12L, 3, 1365082183), new object[0]);
            }
            core.Stream.Seek(0L);
            IsTransactionOpen = false;
            core.Stream.Dispose();
            // The index-path file is opened with FileMode.Create and then filled from the journal.
            Task<IStorageStream> createTask = core.StorageClass.StreamFactoryAsync(BuildIndexPath(), FileMode.Create, FileAccessMode.ReadWrite);
            core.Stream = await createTask.ConfigureAwait(false);
            Task<IStorageStream> openTask = core.StorageClass.StreamFactoryAsync(BuildJournalPath(), FileMode.Open, FileAccessMode.Read);
            IStorageStream stream = await openTask.ConfigureAwait(false);
            try
            {
                // Awaited so the copy completes before the journal stream is
                // disposed and the journal file deleted below.
                await core.StorageClass.CopyStreamAsync(stream, core.Stream).ConfigureAwait(false);
            }
            finally
            {
                // Disposing in finally releases the journal stream even if the copy throws.
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
            Task deleteTask = core.StorageClass.DeleteFileAsync(BuildJournalPath());
            await deleteTask.ConfigureAwait(false);
            core.Status = DatabaseStatus.None;
            Task writeCountTask = WriteCountAsync(core.Stream);
            await writeCountTask.ConfigureAwait(false);
            // The entries are captured before RecordIndex and Records are cleared, and are used
            // again after the flush.
            List<TimeWindow> entries = GetAllEntries();
            core.RecordIndex = null;
            core.Records.Clear();
            core.Stream.Dispose();
            fileStream.Dispose();
            IsDatabaseOpen = false;
            // isDirty stays true only for the duration of FlushAsync3.
            isDirty = true;
            Task flushTask = FlushAsync3();
            await flushTask.ConfigureAwait(false);
            isDirty = false;
            // With no captured entries, both rebalancing and the SetSyncModeAsync(false) call are
            // skipped.
            if (entries.Count > 0)
            {
                foreach (TimeWindow item in entries)
                {
                    RebalanceNodes(item);
                }
                Task syncTask = SetSyncModeAsync(false);
                await syncTask.ConfigureAwait(false);
            }
        }

        private async Task<T> GetAsync<T>(long position, CancellationToken cancellationToken) where T:class, new()
        {
            // The explicit cast throws InvalidCastException if the stored object is not a T.
            var result = (T) await ReadObjectAsync(typeof(T), position, cancellationToken).ConfigureAwait(false);
            return result;
        }
    }
}
