using System;
using System.Threading.Tasks;
using Windows.Storage;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    ///<summary>
    ///    ninja database pro
    ///</summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Save the changes to disk
        /// </summary>
        public async Task SaveChanges()
        {
            // Throws before touching the streams when the database is not open, so the null checks
            // below only cover a context that is open but lacks one of them.
            EnsureDatabaseOpen();

            if (databaseContext.IndexStream != null)
            {
                await databaseContext.IndexStream.FlushAsync().ConfigureAwait(false);
            }
            if (databaseContext.DataStream != null)
            {
                await databaseContext.DataStream.FlushAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Delete the modified database contents and go back to the last save point
        /// </summary>
        public async Task Rollback()
        {
            EnsureDatabaseOpen();
            if (!IsTransactionOpen)
                throw new NinjaDbProException("You must call StartTransaction() first");

            // The index saved by StartTransaction is copied back and the database reopened; this
            // clears the open transaction, so Rollback cannot be repeated.
            await InsertRemainingRecordsAsync().ConfigureAwait(false);

            nestedOffsets.Clear();

            // The backup made by StartTransaction is removed only after the data has been
            // reopened.
            await databaseContext.Storage.DeleteFileAsync(GetLogFilePath()).ConfigureAwait(false);

            databaseContext.State = DatabaseState.Open;

            await databaseContext.Mapper.SaveAllDirtyTables().ConfigureAwait(false);

            await CompactDataFileAsync(System.Threading.CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// Start a transaction that can be reverted with Rollback()
        /// </summary>
        public async Task StartTransaction()
        {
            EnsureDatabaseOpen();
            if (IsTransactionOpen)
                throw new NinjaDbProException("You already called StartTransaction()");

            nestedOffsets.Clear();
            databaseContext.State = DatabaseState.Transaction;

            // The index file is rewritten before the copy so the backup taken here is the only
            // save point for this transaction.
            await SaveAsync(false).ConfigureAwait(false);
            // Rewinds the index stream so the copy starts at offset 0 and the backup holds the
            // whole index file.
            databaseContext.IndexStream.Seek(0);

            using (var ninjaBackupStream = (IStorageStream)await databaseContext.Storage.StreamFactoryAsync(GetLogFilePath(), FileMode.Create, FileAccessMode.ReadWrite).ConfigureAwait(false))
            {
                await databaseContext.Storage.CopyStreamAsync(databaseContext.IndexStream, ninjaBackupStream).ConfigureAwait(false);
            }

            // Set only after the backup stream is closed, so a failed copy leaves no transaction
            // open.
            IsTransactionOpen = true;
        }
    }
}
