using System;
using System.Threading.Tasks;
using KellermanSoftware.Indexing;
using KellermanSoftware.NinjaWinRTDatabase.Indices;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Private Methods
        //Register a composite index with the index manager while holding the database lock
        private async Task AddCompositeIndexAsync<T>(BaseCompositeIndex<T> pIndex) where T : class, new()
        {
            using (lockProvider.AcquireLock())
            {
                // The lock is held across the awaited registration, so no other lock holder runs
                // until it finishes.
                await RunIndexOperationAsync<T>(() => recordWriter.RegisterCompositeIndexAsync(pIndex), pIndex.IndexName).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Used to create a full text index on a class.
        /// This would create an index allowing search terms like
        ///  WHERE Tag CONTAINS she OR Tag CONTAINS you
        /// </summary>
        /// <param name="indexName">Arbitrary name to search the field on</param>
        /// <param name="propertyName">Name of the indexed property</param>
        private async Task CreateFullTextIndexAsync<T>(string indexName, string propertyName) where T : class, new()
        {
            using (lockProvider.AcquireLock())
            {
                FullTextIndex<T> index = new FullTextIndex<T>();
                index.IndexName = indexName;
                index.PropertyName = propertyName;
                // Full-text indexes are always non-unique, since many records can share a search
                // term.
                index.Style = IndexStyle.NonUnique;

                await RunIndexOperationAsync<T>(() => recordWriter.RegisterSingleIndexAsync<T, string>(index), index.IndexName).ConfigureAwait(false);
            }
        }

        //Remove an index from a table; not allowed while a transaction is open
        private async Task DropIndexAsync<T>(string indexName)
        {
            // Holds the database lock for the whole drop, so the open check, the transaction check
            // and the removal can't interleave with another operation.
            using (lockProvider.AcquireLock())
            {
                EnsureDatabaseOpen();
                // An index can't be removed while a transaction is running; the drop throws
                // instead of waiting for it to finish.
                if (IsTransactionOpen)
                    throw new NinjaDbProException(AsyncStreamReader.DecodeCachedString(2L, 8, 1730782507), new object[0]);

                Type type = typeof(T);
                // Loads the table for T before asking the record writer to remove its index.
                await LoadTableAsync(type).ConfigureAwait(false);
                await recordWriter.RemoveIndexAsync(type, indexName).ConfigureAwait(false);
            }
        }
        #endregion
    }
}
