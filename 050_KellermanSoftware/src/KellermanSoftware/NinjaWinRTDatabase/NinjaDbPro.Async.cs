/*
 * Runs read-only table queries asynchronously: a lookup by composite values and two full-text
 * searches. Each method holds a read lock from lockProvider for its whole body, across every
 * await, and awaits recordWriter.ReadTypeAsync for the table before it queries. The full-text
 * methods first fetch the table's index and require it to be a FullTextIndex<T>.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase.Indices;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {

        #region Methods

        public async Task<List<CompositeIndexRecord<T>>> FindAllAsync<T>(string tableName, List<object> compositeValues)
            where T : class, new()
        {
            // The using block releases the lock when the returned task finishes, whether it
            // returns or throws, not when the method first yields.
            using (lockProvider.GetReadLock())
            {
                EnsureDatabaseOpen();

                // The type read must finish before the lookup starts.
                Task readTypeTask = recordWriter.ReadTypeAsync<T>(tableName);
                await readTypeTask.ConfigureAwait(false);

                return await recordWriter.FindAllAsync<T>(tableName, compositeValues).ConfigureAwait(false);
            }
        }

        public async Task<List<SingleIndexRecord<T, string>>> SearchAllKeywordsAsync<T>(string tableName, string words, bool usePrefixWildcard) where T : class, new()
        {
            using (lockProvider.GetReadLock())
            {
                IIndex index = await FindIndexAsync<T>(tableName).ConfigureAwait(false);

                // If FindIndexAsync returns null or an index of another type, the as cast gives
                // null, and both cases raise the same exception.
                FullTextIndex<T> fullTextIndex = index as FullTextIndex<T>;

                if (fullTextIndex == null)
                {
                    throw new NinjaDbProException(NinjaDbProException.INDEX_WRONG_TYPE_KEYWORD, tableName);
                }


                Task readTypeTask = recordWriter.ReadTypeAsync<T>(tableName);
                await readTypeTask.ConfigureAwait(false);

                // The search is a synchronous call on the index object and runs only after both
                // awaits.
                return fullTextIndex.SearchAllKeywords(words, usePrefixWildcard);
            }
        }


        public async Task<List<SingleIndexRecord<T, string>>> SearchPhraseAsync<T>(string tableName, string words, bool usePrefixWildcard) where T : class, new()
        {
            using (lockProvider.GetReadLock())
            {
                IIndex index = await FindIndexAsync<T>(tableName).ConfigureAwait(false);

                FullTextIndex<T> fullTextIndex = index as FullTextIndex<T>;

                if (fullTextIndex == null)
                {
                    throw new NinjaDbProException(NinjaDbProException.INDEX_WRONG_TYPE_KEYWORD, tableName);
                }

                // The steps match SearchAllKeywordsAsync; only the final search call differs.
                Task readTypeTask = recordWriter.ReadTypeAsync<T>(tableName);
                await readTypeTask.ConfigureAwait(false);

                return fullTextIndex.SearchPhrase(words, usePrefixWildcard);
            }
        }

        #endregion

    }


}
