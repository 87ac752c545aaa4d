/*
 * Opens the database after refusing a disposed or already-open instance. It clears cached state
 * and opens or creates the data and index streams together. When both streams are empty it writes
 * a fresh layout; otherwise it loads, compacts and backs up the existing files. After the open
 * flag is set and the record writer started, the loaded status decides whether counts are
 * rewritten, the database closes again, or a reload runs, and the index is written last.
 */
using System;
using System.Threading.Tasks;
using TortaliaSoftware.Indexing;
using TortaliaSoftware.NinjaWinRTDatabase.Resources;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {        
	    public async Task OpenAsync( )
		{
			if (disposed) { throw new ObjectDisposedException(nameof(NinjaDbPro)); }

			if (IsDatabaseOpen) { throw new NinjaDbProException(Language.ExceptionDatabaseAlreadyOpen); }

            await CommitAsync2().ConfigureAwait(false);

            // Caches and indexes from any earlier open are dropped so none of them carry into this
            // load.
            core.TableCache.Clear();
            core.TypeCache.Clear();
            indexMaps.Clear();
            core.RecordIndex.ClearAll();
            core.CellIndex = null;

			//Setup database and create the storage files if missing
            Task<IStorageStream> dataStreamTask = core.StorageFactory.StreamFactoryAsync(BuildDataPath(), FileMode.OpenOrCreate, Windows.Storage.FileAccessMode.ReadWrite);
            // Both stream tasks are started before either is awaited, so the two files open
            // concurrently.
            Task<IStorageStream> indexStreamTask = core.StorageFactory.StreamFactoryAsync(BuildIndexPath(), FileMode.OpenOrCreate, Windows.Storage.FileAccessMode.ReadWrite);

            fileStream = await dataStreamTask.ConfigureAwait(false);
            core.IndexStream = await indexStreamTask.ConfigureAwait(false);

            bool isNew = false;

            // The database counts as new only when both streams are empty; if just one is empty,
            // the load path runs.
            if (fileStream.Length == 0L && core.IndexStream.Length == 0L)
            {
                isNew = true;
                DatabaseFileVersion = DatabaseAssemblyVersion;
                await WriteFileVersionAsync(fileStream).ConfigureAwait(false);
                await WriteFileVersionAsync(core.IndexStream).ConfigureAwait(false);
                await WriteCountAsync(core.IndexStream).ConfigureAwait(false);
                core.SyncMode = SyncMode.None;
                await WriteIndexAsync(core.IndexStream).ConfigureAwait(false);
                await WriteTableAsync(core.IndexStream).ConfigureAwait(false);
                await WriteSchemaAsync(core.IndexStream).ConfigureAwait(false);
                await ReadRecordAsync(core.IndexStream).ConfigureAwait(false);
            }
            else
            {
                core.Status = await LoadDatabaseAsync().ConfigureAwait(false);
                core.SyncMode = await ReadTableAsync().ConfigureAwait(false);
                await FlushAsync4().ConfigureAwait(false);
                await CompactAsync().ConfigureAwait(false);

                // Backup is skipped when a transaction was left open, because that status leads to
                // CloseAsync below.
                if (core.Status != DatabaseStatus.TransactionOpen)
                {
                    await BackupAsync2().ConfigureAwait(false);
                }
            }

			// IsDatabaseOpen is set before the status branches below, one of which calls
			// CloseAsync on this same instance.
			IsDatabaseOpen = true;
            recordWriter.Start();

            if (core.Status == DatabaseStatus.NeedsRecount)
            {
                core.Status = DatabaseStatus.Ok;
                await WriteCountAsync(core.IndexStream).ConfigureAwait(false);
            }
            else if (core.Status == DatabaseStatus.TransactionOpen)
            {
                IsTransactionOpen = true;
                await CloseAsync().ConfigureAwait(false);
            }
            else if (!isNew && !isDirty && core.SyncMode != SyncMode.None)
            {
                // Reload runs only for an existing, non-dirty database whose stored sync mode is
                // not None, and the record index is cleared again afterwards.
                await ReloadAsync().ConfigureAwait(false);
                core.RecordIndex.ClearAll();
                await SetSyncModeAsync(true).ConfigureAwait(false);
            }

            core.SyncMode = SyncMode.None;
            await WriteIndexAsync(core.IndexStream).ConfigureAwait(false);

            if (!isNew)
            {
                // Only existing databases reach SetCapacityAsync, because a new database already
                // has DatabaseFileVersion set to DatabaseAssemblyVersion.
                await SetCapacityAsync(DatabaseAssemblyVersion).ConfigureAwait(false);
            }
		}
    }
}
