using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase.Indices;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Indices

        /// <summary>
        ///     Create a standard index
        /// </summary>
        /// <typeparam name="T">Type to index</typeparam>
        /// <typeparam name="TKey">Type of the indexed property</typeparam>
        /// <param name="indexName">Name of index</param>
        /// <param name="propertyName">property to index</param>
        /// <param name="style">Unique or Not Unique</param>
        /// <returns>Task</returns>
        public async Task CreateIndexAsync<T, TKey>(string indexName, string propertyName, IndexStyle style) where T : class, new()
        {
            // The scope is disposed only after the awaited transaction finishes. The lock
            // therefore covers the whole creation, and the using block releases it even when
            // creation throws.
            using (accessLock.CreateScope())
            {
                await RunIndexOperationAsync<T>(() => databaseContext.Mapper.CreateSingleIndex<T, TKey>(indexName, propertyName, style), indexName).ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Create composite index - Async
        /// </summary>
        /// <typeparam name="T">Type to index</typeparam>
        /// <param name="indexName">Name of index</param>
        /// <param name="propertyNames">properties to index</param>
        /// <param name="style">Type of index</param>
        /// <returns>Task</returns>
        public async Task CreateIndexAsync<T>(string indexName, List<string> propertyNames, IndexStyle style) where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                // The lambda defers the IndexManager call so it runs inside the transaction. The
                // propertyNames list is handed over as given.
                await RunIndexOperationAsync<T>(() => databaseContext.Mapper.CreateCompositeIndex<T>(indexName, propertyNames, style), indexName).ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Create an index from a single property index definition - Async
        /// </summary>
        /// <typeparam name="T">Type to index</typeparam>
        /// <typeparam name="TKey">Type of the indexed property</typeparam>
        /// <param name="index">Index definition</param>
        /// <returns>Task</returns>
        public async Task CreateIndexAsync<T, TKey>(BaseSingleIndex<T, TKey> index) where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                // The transaction takes its name from the definition's IndexName, so that name
                // must be set before this call.
                await RunIndexOperationAsync<T>(() => databaseContext.Mapper.AddSingleIndex<T, TKey>(index), index.IndexName).ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Create an index from a composite index definition - Async
        /// </summary>
        /// <typeparam name="T">Type to index</typeparam>
        /// <param name="index">Index definition</param>
        /// <returns>Task</returns>
        public async Task CreateIndexAsync<T>(BaseCompositeIndex<T> index) where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                await RunIndexOperationAsync<T>(() => databaseContext.Mapper.AddCompositeIndex<T>(index), index.IndexName).ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Create a full text index, not unique - Async
        /// </summary>
        /// <typeparam name="T">Type to index</typeparam>
        /// <param name="indexName">Name of index</param>
        /// <param name="propertyName">property to index</param>
        /// <returns>Task</returns>
        public async Task CreateFullTextIndexAsync<T>(string indexName, string propertyName) where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                // The definition is built inside the lock scope, but nothing shared is touched
                // until the transaction runs.
                var index = new FullTextIndex<T>();
                index.IndexName = indexName;
                index.PropertyName = propertyName;
                // A full-text index is always non-unique; callers have no style parameter to
                // override this.
                index.Style = IndexStyle.NonUnique;

                // The full-text index is registered through the single-property path with a string
                // key, so the indexed property is treated as a string.
                await RunIndexOperationAsync<T>(() => databaseContext.Mapper.AddSingleIndex<T, string>(index), index.IndexName).ConfigureAwait(false);
            }
        }

        #endregion

    }
}
