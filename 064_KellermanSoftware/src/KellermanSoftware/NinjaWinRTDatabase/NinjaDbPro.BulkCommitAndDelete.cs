/*
 * Ends a bulk operation by closing the open transaction, removing its log, saving the dirty tables
 * and reopening the database, then writing either the state alone or a full save. It also reports
 * whether the index or data file exists, and deletes the data, index and schema files.
 */
namespace KellermanSoftware.NinjaWinRTDatabase
{
    using System;
    using System.Threading.Tasks;
    using Windows.Storage;    
    using KellermanSoftware.Caching;
    using Attributes;

    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// The lock scope is held until ClearAsync finishes, because the using block wraps the
        /// await.
        /// </summary>
        public async Task CommitBulkOperationAsync() { using (var scope = accessLock.CreateScope()) { await ClearAsync().ConfigureAwait(false); } }
        /// <summary>
        /// The state is reset to default before the dirty tables are saved and the database
        /// reopened. An empty database then writes only its state to the index stream; otherwise it
        /// does a full save.
        /// </summary>
        private async Task ClearAsync() { { EnsureDatabaseOpen(); if (!IsTransactionOpen) throw new NinjaDbProException(ExceptionLibrary.TransactionOpenOnOpen); IsTransactionOpen = false; nestedOffsets.Clear(); await databaseContext.Storage.DeleteFileAsync(GetLogFilePath()).ConfigureAwait(false); databaseContext.State = default(DatabaseState); await databaseContext.Mapper.SaveAllDirtyTables().ConfigureAwait(false); await OpenAsync().ConfigureAwait(false); databaseContext.Writer.Clear(); if (IsEmpty()) { await WriteStateAsync(databaseContext.IndexStream).ConfigureAwait(false); } else { await SaveAsync(false).ConfigureAwait(false); } } }
        /// <summary>
        /// Both existence checks start before either is awaited. A true index result returns at
        /// once, so the data result is never awaited.
        /// </summary>
        public async Task<bool> DoesDatabaseExistAsync() { var indexExists = databaseContext.Storage.FileExistsAsync(GetIndexFilePath()); var dataExists = databaseContext.Storage.FileExistsAsync(GetDataFilePath()); if (await indexExists.ConfigureAwait(false)) return true; return await dataExists.ConfigureAwait(false); }
        /// <summary>
        /// The data and index files are deleted inside the lock scope. The schema file deletion and
        /// the header reset run after that scope is disposed.
        /// </summary>
        public async Task DeleteEntireDatabaseAsync() { using (var scope = accessLock.CreateScope()) { if (IsDatabaseOpen) throw new NinjaDbProException(ExceptionLibrary.NotOpen); await databaseContext.Storage.DeleteFileAsync(GetDataFilePath()).ConfigureAwait(false); await databaseContext.Storage.DeleteFileAsync(GetIndexFilePath()).ConfigureAwait(false); } await databaseContext.Storage.DeleteFileAsync(schemaManager.SchemaFilePath).ConfigureAwait(false); databaseHeader = null; }
    }
}
