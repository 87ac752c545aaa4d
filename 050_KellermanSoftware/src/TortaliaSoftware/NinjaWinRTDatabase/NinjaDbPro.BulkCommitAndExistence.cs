namespace TortaliaSoftware.NinjaWinRTDatabase
{
    using System;
    using System.Threading.Tasks;
    using TortaliaSoftware.Indexing;

    /// <summary>
    /// A flexible object database with indexing support
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Ends the open bulk operation, removes the journal and saves the changes
        /// </summary>
        public async Task CommitBulkOperationAsync()
        {
            // The lock is held across every await below, so no other locked operation can
            // interleave with the commit.
            using (lockProvider.Open())
            {
                EnsureDatabaseOpen();

                if (!IsTransactionOpen)
                {
                    throw new NinjaDbProException(AsyncStreamReader.DecodePooledString(7L, 6, 1365082178), new object[0]);
                }

                // The flag is cleared before any awaited step, so a failure further down still
                // leaves no bulk operation open.
                IsTransactionOpen = false;
                core.DeletedObjectIds.Clear();

                //Delete the journal file
                await core.StorageFile.DeleteFileAsync(BuildJournalPath()).ConfigureAwait(false);
                core.Status = DatabaseStatus.None;

                await recordWriter.FlushAsync().ConfigureAwait(false);
                // Compaction runs only after the record writer has flushed its pending output.
                await CompactAsync2().ConfigureAwait(false);
                core.JournalIndex.Rollback();

                if (IsEmpty())
                {
                    await WriteCountAsync(core.DataStream).ConfigureAwait(false);
                }
                else
                {
                    await SetSyncModeAsync(false).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Returns true if the index file or the data file of the database exists
        /// </summary>
        public async Task<bool> DoesDatabaseExistAsync()
        {
            // Both existence checks start before either is awaited, so they run concurrently; the
            // data check's result is ignored when the index file exists.
            Task<bool> indexExists = core.StorageFile.FileExistsAsync(BuildIndexPath());
            Task<bool> dataExists = core.StorageFile.FileExistsAsync(BuildDataPath());

            if (await indexExists.ConfigureAwait(false))
            {
                return true;
            }

            return await dataExists.ConfigureAwait(false);
        }
    }
}
