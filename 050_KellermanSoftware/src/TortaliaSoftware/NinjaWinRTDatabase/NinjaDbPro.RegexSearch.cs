using TortaliaSoftware.Indexing;
using TortaliaSoftware.NinjaWinRTDatabase.Indices;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// POCO friendly database for Windows Store 8, Windows Store 8.1, Windows Runtime Universal and Windows Phone 8.1 Runtimes
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Searches the full text index of a table with a regular expression.
        /// </summary>
        /// <typeparam name="T">A POCO object for the columns</typeparam>
        /// <param name="tableName">The name of the table</param>
        /// <param name="regex">The regular expression to search the columns with</param>
        /// <returns>The matching records of the index</returns>
        public async Task<List<SingleIndexRecord<T, string>>> SearchByRegexAsync<T>(string tableName, Regex regex)
            where T : class, new()
        {
            // The lock token is disposed only when the using block ends, so the index lookup, the
            // table load and the regex search all run under one hold of the lock.
            using (var token = lockProvider.Open())
            {
                // The as cast turns any index that is not a FullTextIndex into null, so such a
                // table fails the same way as one with no index.
                var fullTextIndex = await GetTableIndexAsync<T>(tableName).ConfigureAwait(false) as FullTextIndex<T>;
                if (fullTextIndex == null)
                    throw new NinjaDbProException("Index not found for table {0}", tableName);

                // The table is loaded only after the index check passes, so a table without a
                // full-text index is never loaded.
                await recordWriter.LoadTableAsync<T>(tableName).ConfigureAwait(false);

                return fullTextIndex.SearchByRegex(regex);
            }
        }

        /// <summary>
        /// Deletes while holding the database lock
        /// </summary>
        private async Task DeleteWithLockAsync()
        {
            // The lock is held for the whole awaited delete and released on disposal, even when
            // DeleteAsync2 throws.
            using (var token = lockProvider.Open())
            {
                // ConfigureAwait(false) lets the delete continue off the caller's context while
                // the lock is still held.
                await DeleteAsync2().ConfigureAwait(false);
            }
        }
    }
}
