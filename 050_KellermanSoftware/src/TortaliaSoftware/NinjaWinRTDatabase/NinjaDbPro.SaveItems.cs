/*
 * Saves entities in two ways: one item followed by a flush, or a whole list inside a transaction.
 * In the list path, items whose boolean column reads true are passed to IndexRecord by their
 * identity and removed from the list, while all others are saved; the pending rows are then
 * flushed. A transaction is opened only when none is already open, and only a transaction opened
 * here is committed or closed. The core's pending table rows are cleared after every list attempt,
 * whether it succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using TortaliaSoftware.Indexing;


namespace TortaliaSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Private Methods

        /// <summary>
        /// Saves a single item and flushes the pending changes
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>The saved item</returns>
        private async Task<T> InsertAndFlushAsync<T>(T entity, CancellationToken cancellationToken) where T : class, new()
        {
            T item = await SaveItemAsync<T>(entity, cancellationToken).ConfigureAwait(false);
            // The flush runs after the save has completed.
            await FlushAsync2().ConfigureAwait(false);
            return item;
        }

        /// <summary>
        /// Saves a list of items. Items flagged for deletion are removed from the database and from the list.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>The list of saved items</returns>
        private async Task<List<T>> SaveItemsAsync<T>(List<T> items, CancellationToken cancellationToken) where T : class, new()
        {
            Type entityType = typeof(T);
            PropertyInfo identityProperty = ReflectionCache.GetIdentityProperty(entityType);
            PropertyInfo deletedProperty = ReflectionCache.GetBooleanColumnProperty(entityType);
            List<int> removedIndexes = new List<int>();
            bool openedTransaction = false;

            // openedTransaction records that this call owns the transaction, so a transaction the
            // caller already opened is left for the caller to commit.
            if (!IsTransactionOpen)
            {
                await BeginTransactionCoreAsync().ConfigureAwait(false);
                openedTransaction = true;
            }

            Exception exception = null;

            try
            {
                for (var index = 0; index < items.Count; index++)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (deletedProperty != null)
                    {
                        // The property value is cast straight to bool, so the flag column must
                        // hold a non-null bool.
                        if ((bool)deletedProperty.GetValue(items[index], null))
                        {
                            long id = Convert.ToInt64(identityProperty.GetValue(items[index], null));
                            IndexRecord(entityType, id);
                            // Indexes are added in ascending order as the loop advances.
                            removedIndexes.Add(index);
                            continue;
                        }
                    }

                    await SaveItemAsync<T>(items[index], cancellationToken).ConfigureAwait(false);
                }

                // Removing from the end keeps the stored indexes valid. With 5 items and removed
                // [1,3], index 3 is removed first and then index 1. Going forward instead would
                // shift the old item 3 down to index 2.
                for (int i = removedIndexes.Count - 1; i >= 0; i--)
                {
                    items.RemoveAt(removedIndexes[i]);
                }

                await FlushAsync2().ConfigureAwait(false);
            }

            catch (Exception ex)
            {
                exception = ex;
            }

            finally
            {
                //Clear the currentTableRows so a later save does not write objects that are no longer pending
                core.CurrentTableRows.Clear();
            }

            // The exception is held until after the finally block has cleared the pending rows.
            if (exception != null)
            {
                // On failure, a transaction opened here is closed and never committed.
                if (IsTransactionOpen && openedTransaction)
                {
                    await CloseAsync().ConfigureAwait(false);
                }

                throw exception;
            }

            // The commit happens only after the flush has succeeded.
            if (IsTransactionOpen && openedTransaction)
            {
                await CommitAsync().ConfigureAwait(false);
            }

            return items;
        }

        #endregion
    }
}
