/*
 * Rewrites the database's live content into a temporary file, then replaces the data file with
 * that copy and deletes the temporary file. Content comes either from the in-memory index or from
 * a scan of the data file. Both paths feed the same two worker callbacks, which share state
 * through currentTable and core.CurrentRecord. The return value is how many bytes the data file
 * shrank.
 */
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.Indexing;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// The main entry point for NinjaDB
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        public async Task<long> ExportAsync(CancellationToken cancellationToken)
        {
            DatabaseContext context = new DatabaseContext();
            context.Token = cancellationToken;
            context.Database = this;
            core.RecordPositions.Clear();
            core.MemoryDatabaseStream.ClearAll();
            context.Stream = await core.Storage.StreamFactoryAsync(BuildTempPath(), FileMode.Create, FileAccessMode.ReadWrite)
                .ConfigureAwait(false);
            long endingPosition;
            using (context.Stream)
            {
                AsyncWorker worker = new AsyncWorker();
                worker.Context = context;
                // The version header is written first, so all copied content follows it in the
                // temporary file.
                await WriteFileVersionAsync(context.Stream).ConfigureAwait(false);
                worker.Index = await InitializeAsync().ConfigureAwait(false);
                worker.KeyMap = new Dictionary<int, Dictionary<long, long>>();
                Func<IStorageStream, Task<bool>> existsPredicate = worker.LoadAsync2;
                Func<IStorageStream, Task<bool>> matchPredicate = worker.BeginLoadAsync;

                // With a memory index, tables and then cells are read from the index. Without one,
                // the data file is scanned from just past its header.
                if (core.MemoryIndex != null)
                {
                    foreach (var table in worker.Index.GetRecords(null))
                    {
                        currentTable = table;
                        // The callback gets a null stream because the current table is handed over
                        // through the currentTable field set just above.
                        await existsPredicate(null).ConfigureAwait(false);
                    }

                    foreach (var cell in worker.Index.GetCells())
                    {
                        core.CurrentRecord = cell.GetRecord() as DataRecord;
                        // As with tables, each record is passed through core.CurrentRecord rather
                        // than through the stream argument.
                        await matchPredicate(null).ConfigureAwait(false);
                    }
                }
                else
                {
                    currentTable = null;
                    core.CurrentRecord = null;
                    core.DataStream.Seek(ComputeHeaderSize());
                    await AsyncStreamReader.ProbeStreamAsync(core.DataStream, existsPredicate, matchPredicate)
                        .ConfigureAwait(false);
                }

                // Old length minus rewritten length. For example, 10,000 bytes before and 7,500
                // after returns 2,500.
                endingPosition = fileStream.Length - context.Stream.Length;
                fileStream.Dispose();
                // FileMode.Create truncates the data file, so the copied content fully replaces
                // the old contents.
                fileStream = await core.Storage.StreamFactoryAsync(BuildDataPath(), FileMode.Create, FileAccessMode.ReadWrite)
                    .ConfigureAwait(false);
                // Writing left the temporary stream at its end, so it is rewound to copy from byte
                // zero.
                context.Stream.Seek(0L);
                await core.Storage.CopyStreamAsync(context.Stream, fileStream).ConfigureAwait(false);
            }

            // This runs after the using block has disposed the temporary stream.
            await core.Storage.DeleteFileAsync(BuildTempPath()).ConfigureAwait(false);
            return endingPosition;
        }
    }
}
