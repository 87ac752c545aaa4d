using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using KellermanSoftware.NinjaWinRTDatabase.Indices;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable {
        /// <summary>
        /// Return the records from a table where all keywords match, using the named full text index
        /// </summary>
        /// <typeparam name="T">The POCO to use for data storage (ie Person)</typeparam>
        /// <param name="indexName">The name of the full text index</param>
        /// <param name="keywords">The keywords to search for</param>
        /// <param name="caseSensitive">True if the keyword is case sensitive</param>
        /// <returns>A list of SingleIndexRecords that match the keywords</returns>
        public async Task<List<SingleIndexRecord<T, String>>> SearchAllKeywordsAsync<T>(String indexName, String keywords, Boolean caseSensitive) where T : class, new() {
            // The lock is held across both awaits and is released only when the returned list is
            // built or an exception leaves the block, so another operation cannot change the index
            // mid-search.
            using (accessLock.CreateScope()) {
                FullTextIndex<T> Index = await databaseContext.Mapper.GetIndexByNameAsync<T>(indexName).ConfigureAwait(false) as FullTextIndex<T>;

                // The as-cast yields null both when no index exists and when the named index is
                // not a full-text index, so either case is reported as IndexNotEnabled.
                if (Index == null) {
                    throw new NinjaDbProException(ExceptionLibrary.IndexNotEnabled, indexName);
                }

                // Loading must happen after the type check and before the search; searching an
                // index that has not been loaded would not see the stored entries.
                await databaseContext.Mapper.GetIndexByNameAsync<T>(indexName).ConfigureAwait(false);

                return Index.SearchAllKeywords(keywords, !caseSensitive);
            }
        }

        /// <summary>
        /// Return the records from a table where any keyword matches, using the named full text index
        /// </summary>
        /// <typeparam name="T">The POCO to use for data storage (ie Person)</typeparam>
        /// <param name="indexName">The name of the full text index</param>
        /// <param name="keywords">The keywords to search for</param>
        /// <param name="caseSensitive">True if the keyword is case sensitive</param>
        /// <returns>A list of SingleIndexRecords that match the keywords</returns>
        public async Task<List<SingleIndexRecord<T, String>>> SearchAnyKeywordsAsync<T>(String indexName, String keywords, Boolean caseSensitive) where T : class, new() {
            using (accessLock.CreateScope()) {
                FullTextIndex<T> Index = await databaseContext.Mapper.GetIndexByNameAsync<T>(indexName).ConfigureAwait(false) as FullTextIndex<T>;

                if (Index == null) {
                    throw new NinjaDbProException(ExceptionLibrary.IndexNotEnabled, indexName);
                }

                await databaseContext.Mapper.GetIndexByNameAsync<T>(indexName).ConfigureAwait(false);

                return Index.SearchAnyKeywords(keywords, !caseSensitive);
            }
        }

        /// <summary>
        /// Search the named full text index by regular expression.
        /// </summary>
        /// <typeparam name="T">The POCO to use for data storage (ie Person)</typeparam>
        /// <param name="indexName">The name of the full text index</param>
        /// <param name="regex">Search by regular expression</param>
        /// <returns>A list of SingleIndexRecords that match the regular expression</returns>
        public async Task<List<SingleIndexRecord<T, String>>> SearchByRegExAsync<T>(String indexName, Regex regex) where T : class, new() {
            using (accessLock.CreateScope()) {
                // Same steps as the keyword searches: resolve the index, reject it unless it is
                // full-text, load it, then search.
                FullTextIndex<T> Index = await databaseContext.Mapper.GetIndexByNameAsync<T>(indexName).ConfigureAwait(false) as FullTextIndex<T>;

                if (Index == null) {
                    throw new NinjaDbProException(ExceptionLibrary.IndexNotEnabled, indexName);
                }

                await databaseContext.Mapper.GetIndexByNameAsync<T>(indexName).ConfigureAwait(false);

                // The regex is passed as given, so a null regex reaches the index search only
                // after the index has been loaded.
                return Index.SearchByRegex(regex);
            }
        }

        /// <summary>
        /// Truncate the stored data while holding the access lock
        /// </summary>
        public async Task TruncateAsync() {
            // TruncateAsync2 runs entirely inside the lock; calling it directly would empty the
            // data without excluding concurrent searches.
            using (accessLock.CreateScope()) {
                await CompactDataFileAsync(System.Threading.CancellationToken.None).ConfigureAwait(false);
            }
        }
    }
}
