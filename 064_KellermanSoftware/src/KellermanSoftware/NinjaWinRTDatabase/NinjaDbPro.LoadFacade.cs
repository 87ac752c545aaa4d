/*
 * Public load entry points for NinjaDbPro. Each method enters a scope from accessLock, holds it
 * through the awaited work, and hands off to LoadObjectAsync, ReadValueAsync or QueryAsync. The
 * paged methods call ValidateRange before taking the scope. The index pager gets matching primary
 * keys from the mapper, cuts out one page of them, and then loads each object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Gets a single object by it's primary key asynchronously.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="primaryKey"></param>
        public async Task<T> LoadAsync<T>(long primaryKey, CancellationToken cancellationToken)
            where T : class, new()
        {
            // The using block disposes the scope only after the awaited load completes, so the
            // lock covers the whole read and not just its start.
            using (accessLock.CreateScope())
            {
                return await LoadObjectAsync<T>(primaryKey, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<object> LoadAsync(Type entityType, long primaryKey, CancellationToken cancellationToken)
        {
            using (accessLock.CreateScope())
            {
                return await ReadValueAsync(entityType, primaryKey, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<List<T>> LoadPageAsync<T>(int pageNumber, int pageSize, bool includeAll,
            CancellationToken cancellationToken) where T : class, new()
        {
            ValidateRange(pageNumber, pageSize);

            using (accessLock.CreateScope())
            {
                return await QueryAsync<T>(pageNumber, pageSize, includeAll, false, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<List<T>> LoadPageWithChildrenAsync<T>(int pageNumber, int pageSize, bool includeAll,
            CancellationToken cancellationToken) where T : class, new()
        {
            ValidateRange(pageNumber, pageSize);

            using (accessLock.CreateScope())
            {
                // This differs from LoadPageAsync only in passing true instead of false as
                // QueryAsync's fourth argument.
                return await QueryAsync<T>(pageNumber, pageSize, includeAll, true, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<List<T>> LoadPageByIndexAsync<T>(string queryText, int pageNumber, int pageSize, bool useCache,
            CancellationToken cancellationToken) where T : class, new()
        {
            ValidateRange(pageNumber, pageSize);

            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();
                // When useCache is true, keys come from GetPrimaryKeys; when it is false, they
                // come from GetPrimaryKeysDescending. The flag therefore also chooses which key
                // ordering gets paged.
                var idsTask = useCache
                    ? databaseContext.Mapper.GetPrimaryKeys<T>(queryText)
                    : databaseContext.Mapper.GetPrimaryKeysDescending<T>(queryText);
                IEnumerable<long> ids = await idsTask.ConfigureAwait(false);
                // Pages are 1-based: page 3 with pageSize 10 skips 20 keys and takes keys 21 to
                // 30. A page past the end gives an empty list.
                ids = ids.Skip((pageNumber - 1) * pageSize).Take(pageSize);

                var results = new List<T>();

                // Objects load one at a time in key order, all inside the lock scope.
                foreach (var currentId in ids)
                {
                    results.Add(await LoadObjectAsync<T>(currentId, cancellationToken).ConfigureAwait(false));
                }

                return results;
            }
        }
    }
}
