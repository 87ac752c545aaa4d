using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.Indexing;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// A NoSQL Database with asynchronous support
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Async - Processes a list of entities inside a database session
        /// </summary>
        /// <typeparam name="TValue">Entity type</typeparam>
        /// <param name="items">Entities to process</param>
        /// <param name="token">Optional cancellation token</param>
        /// <returns>List</returns>
        public async Task<List<TValue>> ProcessListAsync<TValue>(List<TValue> items, CancellationToken token = default(CancellationToken)) where TValue : class, new()
        {
            // Disposing the scope after the awaited call keeps the lock until processing finishes,
            // including when it throws or is cancelled.
            using (SessionScope session = lockProvider.Open())
            {
                return await ProcessListCoreAsync<TValue>(items, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Async - Updates the named columns of a stored entity and saves it
        /// </summary>
        /// <typeparam name="TValue">Entity type</typeparam>
        /// <param name="entity">Entity holding the new values</param>
        /// <param name="columnNames">Names of the columns to copy</param>
        /// <param name="token">Optional cancellation token</param>
        /// <returns>The saved entity</returns>
        public async Task<TValue> UpdateColumnsAsync<TValue>(TValue entity, List<string> columnNames, CancellationToken token = default(CancellationToken)) where TValue : class, new()
        {
            Type entityType = typeof(TValue);
            PropertyInfo identityProperty = ReflectionCache.GetIdentityProperty(entityType);
            // The unboxing cast needs the identity property to be declared exactly as long; an int
            // or nullable property throws InvalidCastException here rather than converting.
            long key = (long)identityProperty.GetValue(entity, null);

            using (SessionScope session = lockProvider.Open())
            {
                TValue existing;

                //New entity, nothing stored yet
                if (key == 0L)
                {
                    existing = (TValue)Activator.CreateInstance(entityType);
                }
                else
                {
                    // The load and the save share one session, so the read-modify-write of the
                    // chosen columns happens under a single lock.
                    existing = await LoadByIdCoreAsync<TValue>(key, token).ConfigureAwait(false);
                }

                // Only the named columns are copied onto the stored copy; every other column keeps
                // its stored value, or the default of a fresh instance when the key is 0.
                CopyValues(entity, existing, entityType, columnNames);

                // The stored copy is saved, not the caller's entity, so values in columns not
                // named are never written.
                TValue saved = await SaveEntityCoreAsync<TValue>(existing, token).ConfigureAwait(false);

                //Hand the identity back to the caller's entity
                identityProperty.SetValue(entity, identityProperty.GetValue(saved, null), null);
                // The session is disposed only after this await completes, so the lock is held for
                // the whole save.
                return saved;
            }
        }

        /// <summary>
        /// Async - Loads an entity by its identifier
        /// </summary>
        /// <typeparam name="TValue">Entity type</typeparam>
        /// <param name="id">Identifier</param>
        /// <param name="token">Optional cancellation token</param>
        /// <returns>Entity with values filled in</returns>
        public async Task<TValue> LoadByIdAsync<TValue>(long id, CancellationToken token = default(CancellationToken)) where TValue : class, new()
        {
            using (SessionScope session = lockProvider.Open())
            {
                return await LoadByIdCoreAsync<TValue>(id, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Async - Loads an object of the given type by its identifier
        /// </summary>
        /// <param name="type">Entity type</param>
        /// <param name="id">Identifier</param>
        /// <param name="token">Optional cancellation token</param>
        /// <returns>Object with values filled in</returns>
        public async Task<object> LoadByIdAsync(Type type, long id, CancellationToken token = default(CancellationToken))
        {
            using (SessionScope session = lockProvider.Open())
            {
                // The untyped load skips the class, new() constraint, so the type is not checked
                // before reading.
                return await ReadObjectAsync(type, id, token).ConfigureAwait(false);
            }
        }
    }
}
