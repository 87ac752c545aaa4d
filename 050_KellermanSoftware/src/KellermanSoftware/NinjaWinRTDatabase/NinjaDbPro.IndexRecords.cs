using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using KellermanSoftware.Indexing;
using KellermanSoftware.NinjaWinRTDatabase.Indices;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// The class that manages all resources for a Ninja database
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Gets all records of a single column index
        /// </summary>
        /// <typeparam name="T">Any POCO</typeparam>
        /// <typeparam name="TKey">The type of the indexed column</typeparam>
        /// <param name="indexName">The name of the index</param>
        /// <returns>The index records</returns>
        public async Task<List<SingleIndexRecord<T, TKey>>> GetSingleIndexRecordsAsync<T, TKey>(string indexName)
            where T : class, new()
        {
            // The scope is disposed when the awaited read completes or throws, so the lock stays
            // held across both awaits and is released on failure too.
            using (SessionScope scope = lockProvider.Open())
            {
                // The session scope is opened before the open check, so the check runs while the
                // lock is held and the database cannot close between the check and the read.
                EnsureDatabaseOpen();

                // The index must be loaded before it is queried; the query call that follows does
                // not load it itself.
                await recordWriter.EnsureLoadedAsync<T>(indexName).ConfigureAwait(false);

                return await recordWriter.GetSingleIndexRecordsAsync<T, TKey>(indexName).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets the records of a single column index that match a key value
        /// </summary>
        /// <typeparam name="T">Any POCO</typeparam>
        /// <typeparam name="TKey">The type of the indexed column</typeparam>
        /// <param name="indexName">The name of the index</param>
        /// <param name="keyValue">The value to look for</param>
        /// <returns>The matching index records</returns>
        public async Task<List<SingleIndexRecord<T, TKey>>> FindSingleIndexRecordsAsync<T, TKey>(string indexName, TKey keyValue)
            where T : class, new()
        {
            using (SessionScope scope = lockProvider.Open())
            {
                EnsureDatabaseOpen();

                await recordWriter.EnsureLoadedAsync<T>(indexName).ConfigureAwait(false);

                // Only records whose key equals keyValue are returned, which may be an empty list.
                return await recordWriter.FindSingleIndexRecordsAsync<T, TKey>(indexName, keyValue).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets all records of a composite index
        /// </summary>
        /// <typeparam name="T">Any POCO</typeparam>
        /// <param name="indexName">The name of the index</param>
        /// <returns>The index records</returns>
        public async Task<List<CompositeIndexRecord<T>>> GetCompositeIndexRecordsAsync<T>(string indexName)
            where T : class, new()
        {
            using (SessionScope scope = lockProvider.Open())
            {
                EnsureDatabaseOpen();

                await recordWriter.EnsureLoadedAsync<T>(indexName).ConfigureAwait(false);

                // A composite index has no single key type, so only the record type is given.
                return await recordWriter.GetCompositeIndexRecordsAsync<T>(indexName).ConfigureAwait(false);
            }
        }
    }
}
