/*
 * Closes the database, flushes it, and begins or commits a transaction, each inside a scope opened
 * from lockProvider that stays open until the awaited work finishes. Closing finishes any open
 * transaction first, then marks the core closed and idle, releases streams, and clears the record
 * index, cache and writer indexes.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using KellermanSoftware.Indexing;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

#endregion

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private async Task CloseDatabase()
        {
            using (var scope = lockProvider.Open())
            {
                if (!IsDatabaseOpen) throw new NinjaDbProException("Database is not open", new object[0]);

                // An open transaction is closed before ReleaseStreams, while the streams are still
                // held.
                if (IsTransactionOpen) await CloseAsync().ConfigureAwait(false);

                core.Status = DatabaseStatus.Closed;
                core.Mode = SyncMode.Idle;

                await SetSyncModeAsync(false).ConfigureAwait(false);

                ReleaseStreams();

                core.RecordIndex = null;

                cache.Clear();
                recordWriter.ClearIndexes();

                // Cleared last, so if any earlier step throws, the flag stays true and a later
                // close does not fail with "not open".
                IsDatabaseOpen = false;
            }
        }

        private async Task Flush()
        {
            using (var scope = lockProvider.Open())
            {
                // Flushing is carried out as a compaction.
                await CompactAsync2().ConfigureAwait(false);
            }
        }

        private async Task BeginTransaction()
        {
            using (var scope = lockProvider.Open())
            {
                await BeginTransactionCoreAsync().ConfigureAwait(false);
            }
        }

        private async Task CommitTransaction()
        {
            using (var scope = lockProvider.Open())
            {
                await CommitAsync().ConfigureAwait(false);
            }
        }
    }
}
