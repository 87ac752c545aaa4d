// ReSharper disable InconsistentNaming
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TortaliaSoftware.Indexing;
using TortaliaSoftware.NinjaWinRTDatabase.Indices;

// ReSharper disable CheckNamespace
namespace TortaliaSoftware.NinjaWinRTDatabase
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Class NinjaDbPro.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public sealed partial class NinjaDbPro : IDisposable
    {
		#region Methods

        /// <summary>
        /// Removes a pending record that matches the key, otherwise checks whether the index holds it.
        /// </summary>
        async Task<bool> TryUpdateAsync(int key, int index, long total, long expected)
        {
            var filter = new SearchFilter();
            filter.Key = key;
            filter.Index = index;
            filter.Total = total;
            filter.Expected = expected;

            // The pending list is checked before the stored index, so a key that is still pending
            // is removed here and never looked up on disk.
            IEnumerable<DataRecord> pending = core.PendingRecords.Where(filter.MatchesRecord);
            DataRecord record = pending.FirstOrDefault();

            if (record != null)
            {
                // Removing the match consumes it: a second call with the same filter falls through
                // to the index lookup.
                core.PendingRecords.Remove(record);
                return true;
            }

            // The index is loaded only when no pending record matched, which avoids the async read
            // in that case.
            RecordIndex2 recordIndex = await InitializeAsync().ConfigureAwait(false);
            IEnumerable<NodeEntry> entries = recordIndex.GetCells().Where(filter.MatchesWrapper);
            return entries.Any();
        }

        /// <summary>
        /// Reads the stored versions, creates the table index for a new database and updates the stored versions.
        /// </summary>
        async Task InitializeDatabaseAsync(decimal version)
        {
            decimal fileVersion = await ReadDecimalAsync(fileStream).ConfigureAwait(false);
            decimal indexVersion = await ReadDecimalAsync(core.IndexStream).ConfigureAwait(false);

            // A stored file version below 1.0 marks a new database, so the table index is created
            // before any version is written.
            if (fileVersion < 1.0m)
                await InsertAsync<TableIndex>().ConfigureAwait(false);

            // Each stored version is rewritten only when it differs from the requested version;
            // unchanged files are not written.
            if (fileVersion != version)
                await StorageWriter.WriteDecimalAsync(fileStream, DatabaseAssemblyVersion).ConfigureAwait(false);

            if (indexVersion != version)
                await StorageWriter.WriteDecimalAsync(core.IndexStream, DatabaseAssemblyVersion).ConfigureAwait(false);

            DatabaseFileVersion = version;
        }

        #endregion
    }
}
