using TortaliaSoftware.Indexing;
using System;
using System.Threading.Tasks;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    /// <summary> A hybrid heap table/memory database that allows SQL and strongly-typed queries </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Methods

        /// <summary> Rolls back the open transaction </summary>
        public async Task RollbackDbTransactionAsync()
        {
            EnsureDatabaseOpen();

            // Rolling back requires an open transaction; calling this with none throws instead of
            // silently doing nothing.
            if (!IsTransactionOpen)
                throw new NinjaDbProException("UNREADABLE_MESSAGE", new object[0]);

            // The flag is cleared before any restore work, so a failure below still leaves the
            // transaction closed.
            IsTransactionOpen = false;
            await CompactAsync2().ConfigureAwait(false);
            core.TransactionLog.Clear();
            await core.Storage.DeleteFileAsync(BuildJournalPath()).ConfigureAwait(false);
            // Marking the database uninitialized makes it reload from the restored data on next
            // use.
            core.Status = DatabaseStatus.NotInitialized;

            await recordWriter.ResetAsync().ConfigureAwait(false);
            await DeleteAsync2().ConfigureAwait(false);
        }
        #endregion
    }
}
