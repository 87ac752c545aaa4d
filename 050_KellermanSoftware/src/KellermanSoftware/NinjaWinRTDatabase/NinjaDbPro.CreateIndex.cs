/*
 * Creates and registers indexes on a typed table, and checks whether a stored type has a named
 * column. Each public method takes the database lock, then passes a record-writer call and the
 * index name to RunTableTaskAsync. The private helper reads the type's column names through
 * GetColumnNamesAsync.
 */
#region Using Directives
using KellermanSoftware.Indexing;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
#endregion

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Private Methods
        /// <summary>
        /// Returns true if the stored type has a column with the given name
        /// </summary>
        private async Task<bool> ContainsColumnAsync(Type t, string name)
        {
            // A null type and a null or empty name both throw ArgumentNullException before any
            // lookup.
            if (t == null)
            {
                throw new ArgumentNullException(AsyncStreamReader.DecodeCachedString(13L, 4, 1730782510));
            }

            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(ExpiringCache.ReadTableString(1, null, 100415941, null));
            }

            // A type with no entry in core.TypeColumns counts as having no columns, so the method
            // returns false without calling GetColumnNamesAsync.
            if (!core.TypeColumns.ContainsKey(t))
            {
                return false;
            }

            List<string> names = await GetColumnNamesAsync(t).ConfigureAwait(false);

            // List.Contains uses default string equality, so the match is exact and
            // case-sensitive.
            return names.Contains(name);
        }
        #endregion

        #region Index Methods
        /// <summary>
        /// Creates an index on a single property of T
        /// </summary>
        public async Task CreateIndexAsync<T, V>(string indexName, string propertyName, IndexStyle indexStyle) where T : class, new()
        {
            // The lock is disposed only after the awaited table task completes, so it is held for
            // the whole index build.
            using (lockProvider.AcquireLock())
            {
                await RunTableTaskAsync<T>(() => recordWriter.AddSingleIndexAsync<T, V>(indexName, propertyName, indexStyle), indexName).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Creates an index over several properties of T
        /// </summary>
        public async Task CreateCompositeIndexAsync<T>(string indexName, List<string> propertyNames, IndexStyle indexStyle) where T : class, new()
        {
            using (lockProvider.AcquireLock())
            {
                await RunTableTaskAsync<T>(() => recordWriter.AddCompositeIndexAsync<T>(indexName, propertyNames, indexStyle), indexName).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Registers a single index with the database
        /// </summary>
        public async Task AddIndexAsync<T, V>(BaseSingleIndex<T, V> index) where T : class, new()
        {
            using (lockProvider.AcquireLock())
            {
                // index.IndexName is evaluated as an argument here, so a null index throws
                // NullReferenceException before RunTableTaskAsync runs.
                await RunTableTaskAsync<T>(() => recordWriter.RegisterSingleIndexAsync<T, V>(index), index.IndexName).ConfigureAwait(false);
            }
        }
        #endregion
    }
}
