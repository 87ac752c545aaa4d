/*
 * Opens or creates the database's data and index storage and rebuilds in-memory state from it.
 * Cached table mappings, type ids, index entries and schema are cleared first, and then both
 * storage streams are opened concurrently. If both streams are empty, the database is new and its
 * initial structures are written to the index stream; otherwise state, column cache, type map,
 * index map and usually cache entries are read back. After the database is flagged open, its
 * stored state decides the next step: a closed database is marked open, an interrupted transaction
 * is replayed, or free space is rebuilt and saved.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using System.Windows;

using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Storages;


using Windows.Storage;
using Windows.Storage.Streams;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Object oriented NoSQL database for Windows Phone 8
    /// </summary>
    /// <seealso cref="NinjaDbProException"/>
    /// <seealso cref="DefaultValueAttribute"/>
    /// <seealso cref="FieldNameAttribute"/>
    /// <seealso cref="FriendlyNameAttribute"/>
    /// <seealso cref="IgnoreAttribute"/>
    /// <seealso cref="NinjaDbPro"/>
    /// <seealso cref="TableNameAttribute"/>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Open the data and index files and prepare the database for use
        /// </summary>
        private async Task OpenStorageAsync()
        {
            // Opening a disposed instance is rejected before any storage is touched.
            if (isDisposed)
                throw new ObjectDisposedException(RecordKey.DecodeText(1752048726, 24, null, 7));

            // A second open throws, so streams already held by the context are never replaced.
            if (IsDatabaseOpen)
                throw new NinjaDbProException(RecordKey.DecodeText(1752049060, 18, null, 2), new object[0]);

            // Pending deletes are flushed before the caches are cleared and the streams reopened.
            await FlushPendingDeletesAsync().ConfigureAwait(false);

            // Leftovers from an earlier session are discarded so that everything is rebuilt from
            // the files being opened.
            databaseContext.Mapper.ClearTableCache();
            typeIds.Clear();
            indexEntries.Clear();
            databaseContext.Schema.Reset();
            databaseHeader = null;

            // Both open tasks start before either is awaited, so the two files open concurrently.
            Task<IStorageStream> dataStreamTask = databaseContext.Storage.StreamFactoryAsync(GetDataFilePath(), Storages.FileMode.OpenOrCreate, FileAccessMode.ReadWrite);
            Task<IStorageStream> indexStreamTask = databaseContext.Storage.StreamFactoryAsync(GetIndexFilePath(), Storages.FileMode.OpenOrCreate, FileAccessMode.ReadWrite);

            databaseContext.DataStream = await dataStreamTask.ConfigureAwait(false);
            databaseContext.IndexStream = await indexStreamTask.ConfigureAwait(false);

            bool isNewDatabase = false;

            // The database counts as new only when both streams are empty; if only one holds data,
            // the read path is taken.
            if (databaseContext.DataStream.Length == 0L && databaseContext.IndexStream.Length == 0L)
            {
                isNewDatabase = true;
                // The file version takes the assembly version and is written to the data stream;
                // the other structures go to the index stream in this order.
                DatabaseFileVersion = DatabaseAssemblyVersion;
                await WriteDataFileVersionAsync(databaseContext.DataStream).ConfigureAwait(false);
                await WriteHeaderAsync(databaseContext.IndexStream).ConfigureAwait(false);
                await WriteStateAsync(databaseContext.IndexStream).ConfigureAwait(false);
                dataWriter = ColumnCache.None;
                await WriteFlagsAsync(databaseContext.IndexStream).ConfigureAwait(false);
                await WriteTypeMapAsync(databaseContext.IndexStream).ConfigureAwait(false);
                await SaveIndexMapAsync(databaseContext.IndexStream).ConfigureAwait(false);
                await SaveCacheEntriesAsync(databaseContext.IndexStream).ConfigureAwait(false);
            }
            else
            {
                // The read order follows the write order of the new-database branch: state, column
                // cache, type map, index map, cache entries.
                databaseContext.State = await ReadDatabaseStateAsync().ConfigureAwait(false);
                dataWriter = await ReadColumnCacheAsync().ConfigureAwait(false);
                await LoadTypeMapAsync().ConfigureAwait(false);
                await LoadIndexMapAsync().ConfigureAwait(false);

                // Cache entries are not loaded for a database left in Transaction state; that case
                // goes to InsertRemainingRecordsAsync below.
                if (databaseContext.State != DatabaseState.Transaction)
                    await LoadCacheEntriesAsync().ConfigureAwait(false);
            }

            // The open flag comes before the recovery steps below, which run against the open
            // database.
            IsDatabaseOpen = true;

            if (databaseContext.State == DatabaseState.Closed)
            {
                // A cleanly closed database is marked Open, and the state is written to the index
                // stream at once.
                databaseContext.State = DatabaseState.Open;
                await WriteStateAsync(databaseContext.IndexStream).ConfigureAwait(false);
            }
            else if (databaseContext.State == DatabaseState.Transaction)
            {
                // An interrupted transaction is marked open so that InsertRemainingRecordsAsync can
                // restore the data saved when it started.
                IsTransactionOpen = true;
                await InsertRemainingRecordsAsync().ConfigureAwait(false);
            }
            else if (!isNewDatabase && !isEncrypted && dataWriter == ColumnCache.None)
            {
                // This branch runs only for an existing, unencrypted database whose state is
                // neither Closed nor Transaction and whose stored column cache reads as None.
                await RebuildFreeSpaceAsync(databaseContext.IndexStream).ConfigureAwait(false);
                databaseContext.Schema.Reset();
                await SaveAsync(true).ConfigureAwait(false);
            }

            // On every path, dataWriter ends as None and the flags are rewritten.
            dataWriter = ColumnCache.None;
            await WriteFlagsAsync(databaseContext.IndexStream).ConfigureAwait(false);

            // Setup runs only for existing databases, because a new one already carries the
            // assembly version as its file version.
            if (!isNewDatabase)
                await Setup(DatabaseAssemblyVersion).ConfigureAwait(false);
        }
    }
}
