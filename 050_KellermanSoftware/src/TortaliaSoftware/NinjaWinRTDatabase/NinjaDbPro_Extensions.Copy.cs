using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using TortaliaSoftware.NinjaWinRTDatabase.Indices;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro
    {
        /// <summary>
        /// Searches the full text index of a table for keywords.
        /// </summary>
        /// <typeparam name="T">A POCO object for the columns</typeparam>
        /// <param name="tableName">The name of the table</param>
        /// <param name="keywords">The keywords to search the columns for. Usually just the exact word you are searching for</param>
        /// <param name="allKeywords">If true, all the keywords are required to be found</param>
        /// <returns>The matching records of the index</returns>
        public async Task<List<SingleIndexRecord<T, string>>> SearchForWordsInTextFileAsync<T>(string tableName, string keywords, bool allKeywords = false)
            where T : class, new()
        {
            // The lock token is disposed only when the using block ends, so it stays held across
            // both awaits below and is released after the search, including when an exception is
            // thrown.
            using (var token = lockProvider.Open())
            {
                // A table whose index is not a FullTextIndex gives null through the as cast and is
                // rejected below just like a missing index.
                var fullTextIndex = await GetTableIndexAsync<T>(tableName).ConfigureAwait(false) as FullTextIndex<T>;
                if (fullTextIndex == null)
                    throw new NinjaDbProException("Index not found for table {0}", tableName);

                // The table's records are loaded before the search runs, so the index can return
                // records of type T.
                await recordWriter.LoadTableAsync<T>(tableName).ConfigureAwait(false);

                return fullTextIndex.SearchAnyKeywords(keywords, allKeywords);
            }
        }
    }
}
