using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase.Indices;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        
        //Async operations
        //**************************************************************
        /// <summary>
        /// Search a Multi-Index and return a result set
        /// </summary>
        /// <typeparam name="Target">The data type you want returned</typeparam>
        /// <param name="indexName">The name of the multi-index</param>
        /// <returns></returns>
        public async Task<List<CompositeIndexRecord<Target>>> SearchMultiIndexAsync<Target>(string indexName) where Target : class, new()
        { 
            // The scope is held across both awaits, so the load and the search run as one step
            // under the lock and the scope is released when the task completes or faults.
            using (var session = accessLock.CreateScope())
            {
                // Checked before touching the index manager, so a closed database fails here
                // rather than inside the load.
                EnsureDatabaseOpen();
                await databaseContext.Mapper.GetIndexByNameAsync<Target>(indexName).ConfigureAwait(false);

                return await databaseContext.Mapper.QueryCompositeIndex<Target>(indexName).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Search a Multi-Index for the given values and return a result set
        /// </summary>
        /// <typeparam name="Target">The data type you want returned</typeparam>
        /// <param name="indexName">The name of the multi-index</param>
        /// <param name="values">The values to match</param>
        /// <returns></returns>
        public async Task<List<CompositeIndexRecord<Target>>> SearchMultiIndexAsync<Target>(string indexName, List<object> values) where Target : class, new()
        {
            using (var session = accessLock.CreateScope())
            {
                EnsureDatabaseOpen();
                // The index must be loaded before the search; the search reads only what
                // LoadIndexAsync brought in.
                await databaseContext.Mapper.GetIndexByNameAsync<Target>(indexName).ConfigureAwait(false);

                return await databaseContext.Mapper.QueryCompositeIndexExactMatch<Target>(indexName, values).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Search a FullText index for a phrase and return a result set
        /// </summary>
        /// <typeparam name="Target">The data type you want returned</typeparam>
        /// <param name="indexName">The name of the full text index</param>
        /// <param name="phrase">The phrase to search for</param>
        /// <param name="exactMatch">True to match the phrase exactly</param>
        /// <returns></returns>
        public async Task<List<SingleIndexRecord<Target, string>>> SearchFullTextPhraseAsync<Target>(string indexName, string phrase, bool exactMatch) where Target : class, new()
        {
            // Unlike the multi-index searches, this never calls EnsureDatabaseOpen itself; it goes
            // straight to CreateIndexAsync while holding the lock.
            using (var session = accessLock.CreateScope())
            {
                // The `as` cast yields null when the named index exists but is not a full-text
                // index, so a wrong index kind surfaces as the exception below rather than an
                // InvalidCastException.
                var a = await databaseContext.Mapper.GetIndexByNameAsync<Target>(indexName).ConfigureAwait(false) as FullTextIndex<Target>;

                if (a == null)
                {
                    throw new NinjaDbProException(ExceptionLibrary.IndexNotEnabled, indexName);
                }

                // Loading happens after the type check, so a non-full-text index is never loaded
                // here; SearchPhrase then reads the loaded data.
                await databaseContext.Mapper.GetIndexByNameAsync<Target>(indexName).ConfigureAwait(false);

                return a.SearchPhrase(phrase, exactMatch);
            }
        }

        //**************************************************************
        
    }
}
