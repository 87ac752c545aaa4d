using System;
using System.Threading.Tasks;
using Windows.Storage;
using KellermanSoftware.Indexing;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Flushes any pending writes of the open data streams
        /// </summary>
        /// <returns></returns>
        private async Task FlushStorageAsync()
        {
            EnsureDatabaseOpen();

            // Either stream may be null; each is flushed only when present.
            if (core.DataStream != null)
                await core.DataStream.FlushAsync().ConfigureAwait(false);

            if (fileStream != null)
                await fileStream.FlushAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Begins a transaction by copying the current data to the journal file
        /// </summary>
        /// <returns></returns>
        private async Task BeginTransactionCoreAsync()
        {
            EnsureDatabaseOpen();

            // A second begin would overwrite the journal holding the first transaction's snapshot.
            if (IsTransactionOpen)
                throw new NinjaDbProException(Resources.TransactionNotOpen, new object[0]);

            //Clear the current cache
            core.RecordCache.Clear();
            core.Status = DatabaseStatus.InTransaction;

            //Flush any pending writes to the files
            await SetSyncModeAsync(false).ConfigureAwait(false);

            // The copy starts from the stream's current position, so rewind first; otherwise the
            // journal would hold only the tail of the data file.
            core.DataStream.Seek(0L);

            //Copy the data to the journal file
            using (var journalStream = await core.Storage.StreamFactoryAsync(BuildJournalPath(), FileMode.Create, FileAccessMode.ReadWrite).ConfigureAwait(false))
            {
                await core.Storage.CopyStreamAsync(core.DataStream, journalStream).ConfigureAwait(false);
            }

            // Set only after the copy completes, so a failed copy leaves no transaction marked
            // open.
            IsTransactionOpen = true;
        }
    }
}
