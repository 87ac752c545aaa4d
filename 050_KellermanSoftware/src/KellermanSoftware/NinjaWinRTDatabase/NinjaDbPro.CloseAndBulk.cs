/*
 * Closes the database and begins bulk operations, each under the lock from lockProvider. Beginning
 * a bulk operation clears pending items, marks the core as in transaction and prepares the data
 * stream. It then copies the data stream from its start into a newly opened journal stream, and
 * only then sets IsTransactionOpen.
 */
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
        /// Closes the database while holding the database lock
        /// </summary>
        /// <returns></returns>
        public async Task CloseDatabaseAsync()
        {
            // The lock is released only after the awaited close has completed.
            using (lockProvider.Lock())
            {
                await CloseAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Starts a bulk operation by copying the data file to the journal file
        /// </summary>
        /// <returns></returns>
        public async Task BeginBulkOperationAsync()
        {
            using (lockProvider.Lock())
            {
                EnsureDatabaseOpen();

                // A second bulk operation cannot begin while one is already open.
                if (IsTransactionOpen)
                {
                    throw new NinjaDbProException(ExpiringCache.ReadTableString(6, null, 100415910, null), new object[0]);
                }

                core.PendingItems.Clear();
                core.Status = DatabaseStatus.InTransaction;

                // An empty database gets its count written; otherwise sync mode is turned off
                // before the copy.
                if (IsEmpty())
                {
                    await WriteCountAsync(core.DataStream).ConfigureAwait(false);
                }
                else
                {
                    await SetSyncModeAsync(false).ConfigureAwait(false);
                }

                // Rewinding to offset zero makes the copy begin at the start of the data stream.
                core.DataStream.Seek(0L);

                using (IStorageStream journal = await core.Storage.StreamFactoryAsync(BuildJournalPath(), FileMode.Create, FileAccessMode.ReadWrite).ConfigureAwait(false))
                {
                    await core.Storage.CopyStreamAsync(core.DataStream, journal).ConfigureAwait(false);
                }

                // If the copy throws, Status is already InTransaction but IsTransactionOpen stays
                // false.
                IsTransactionOpen = true;
            }
        }
    }
}
