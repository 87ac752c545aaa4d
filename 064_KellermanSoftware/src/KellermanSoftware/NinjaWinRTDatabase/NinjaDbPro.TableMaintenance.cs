/*
 * Maintains tables and indexes through the shared databaseContext. One helper runs a caller's
 * action and then rebuilds a named index, dropping that index if the rebuild throws. Another
 * removes a type's table, and the tables whose keys are linked to it, from the index and column
 * offset maps, then saves. The pendingPages list is scratch state for that removal and is emptied
 * after the save. The last helper rebuilds free space in the index stream, then saves.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Main class to manage your Ninja Database
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Private Functions

        /// <summary>
        /// Run the action, then the index step for the given name; when that step fails it is undone and the error is rethrown
        /// </summary>
        private async Task RunIndexOperationAsync<T>(Func<Task> action, string indexName) where T : class, new()
        {
            EnsureDatabaseOpen();

            // Index operations are refused while a transaction is open.
            if (IsTransactionOpen)
            {
                string error = MemoryStorage.DecodeString(20, 2, 1902417897);
                throw new NinjaDbProException(error, new object[0]);
            }

            var type = typeof(T);
            // The table for T is created first, so the action and the index rebuild have a table
            // to work on.
            await CreateTableAsync(type).ConfigureAwait(false);

            await action().ConfigureAwait(false);

            // A rebuild failure is held here instead of propagating, so the partly built index can
            // be dropped before the same exception is rethrown.
            Exception failure = null;

            try
            {
                await databaseContext.Mapper.RebuildIndex<T>(indexName).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                failure = ex;
            }

            if (failure != null)
            {
                await databaseContext.Mapper.DropIndex(type, indexName).ConfigureAwait(false);
                throw failure;
            }
        }

        /// <summary>
        /// Clean up reference links
        /// </summary>
        private async Task<int> CleanUpReferencesAsync<T>() where T : class, new()
        {
            EnsureDatabaseOpen();

            // The counter is reset here, and its value is the method's result.
            pendingOperations = 0;
            var entityType = typeof(T);

            // A type with no entry in ColumnOffsets has nothing to clean up, so zero is returned.
            if (!databaseContext.ColumnOffsets.ContainsKey(entityType))
            {
                return pendingOperations;
            }

            int typeId = databaseContext.ColumnOffsets[entityType];
            pendingPages.Add(typeId);
            // The type's own id and every key linked to it are all queued for removal.
            IEnumerable<int> childIds = EnumerateLinkedKeys(typeId);
            pendingPages.AddRange(childIds);

            var types = new List<Type>();

            foreach (int id in pendingPages)
            {
                if (databaseContext.IndexMap.ContainsKey(id))
                {
                    databaseContext.IndexMap.Remove(id);
                }

                // This is a reverse lookup by value, and only the first type found with a matching
                // id is collected.
                foreach (var pair in databaseContext.ColumnOffsets)
                {
                    if (pair.Value == id)
                    {
                        types.Add(pair.Key);
                        break;
                    }
                }
            }

            foreach (var type in types)
            {
                await databaseContext.Mapper.DropTableIndexes(type).ConfigureAwait(false);
                databaseContext.ColumnOffsets.Remove(type);

                typeIds.Remove(type);
            }

            await SaveAsync(false).ConfigureAwait(false);
            // The list is emptied after the save, so the next cleanup starts without stale ids.
            pendingPages.Clear();

            return pendingOperations;
        }

        /// <summary>
        /// Commit pending changes
        /// </summary>
        /// <returns></returns>
        private async Task CommitChangesAsync()
        {
            await RebuildFreeSpaceAsync(databaseContext.IndexStream).ConfigureAwait(false);

            await SaveAsync(false).ConfigureAwait(false);
        }
        #endregion
    }
}
