/*
 * Processes a list of entities, or a single record by primary key, against the database's storage.
 * InsertManyAsync walks the list and sends each item either to InsertRecord by its key or to
 * SaveObjectAsync, depending on a nullable bool property. It then removes the items sent to
 * InsertRecord from the list and saves. DeleteItemAsync reads an item's key and passes it to
 * InsertByIdAsync, which records it, saves and returns pendingOperations.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Linq.Expressions;
using System.Windows;
using Windows.Storage;
using Windows.Phone.Storage.SharedAccess;
using Windows.Storage.Streams;
using Windows.Foundation;
using System.Threading.Tasks;

using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private async Task<List<T>> InsertManyAsync<T>(List<T> items, CancellationToken cancellationToken) where T : class, new()
        {
            Type entityType = typeof(T);
            PropertyInfo keyProperty = MetadataCache.GetPrimaryKeyProperty(entityType);
            PropertyInfo keyProperty2 = MetadataCache.FindNullableBoolProperty(entityType);

            // Indexes are added in ascending order, because i only increases.
            List<int> indexes = new List<int>(); //Keep track of the items stored directly

            //If this flag is true then the transaction was started here
            bool userTransactionFlag = false;
            // A transaction is opened here only if none is open, and userTransactionFlag marks it
            // as owned by this call, so only this call finishes it.
            if (IsTransactionOpen == false)
            {
                await StartTransaction().ConfigureAwait(false);
                userTransactionFlag = true;
            }

            // The exception is kept so that pendingPages is cleared in finally before the
            // transaction handling below runs.
            Exception ex = null;
            try
            {
                for (int i = 0; i < items.Count; i++)
                {
                    // Cancellation is checked between items. An OperationCanceledException takes
                    // the same failure path as any other exception.
                    cancellationToken.ThrowIfCancellationRequested();

                    // A null flag value is treated as false.
                    if (keyProperty2 != null && (bool?)keyProperty2.GetValue(items[i], null) == true)
                    {
                        //get the primary key value
                        long keyValue = Convert.ToInt64(keyProperty.GetValue(items[i], null));

                        InsertRecord(entityType, keyValue);

                        indexes.Add(i);
                    }
                    else
                    {
                        await SaveObjectAsync<T>(items[i], cancellationToken).ConfigureAwait(false);
                    }
                }

                //Cleanup after save
                for (int i = indexes.Count - 1; i >= 0; i--)
                {
                    // Removing from the highest index down keeps the remaining indexes valid. For
                    // example, with indexes [1,3], removing 3 and then 1 drops the right items,
                    // while removing 1 first would shift the item at 3 to position 2.
                    items.RemoveAt(indexes[i]);
                }

                await SaveAsync(false).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                ex = e;
            }
            finally
            {
                //clear index tracking
                pendingPages.Clear();
            }

            // On failure, InsertRemainingRecordsAsync runs only if this call opened the
            // transaction and it is still open; the original exception is then rethrown.
            if (ex != null)
            {
                if (IsTransactionOpen)
                {
                    if (userTransactionFlag)
                    {
                        Task pendingTask = InsertRemainingRecordsAsync();
                        await pendingTask.ConfigureAwait(false);
                    }
                }

                throw ex;
            }

            // On success, ClearAsync runs only for a transaction that this call opened.
            if (IsTransactionOpen)
            {
                if (userTransactionFlag)
                {
                    await ClearAsync().ConfigureAwait(false);
                }
            }

            // The same list instance is returned, now holding only the items that went through
            // SaveObjectAsync.
            return items;
        }

        private async Task<int> DeleteItemAsync<T>(T item) where T : class, new()
        {
            PropertyInfo primaryKeyValue = MetadataCache.GetPrimaryKeyProperty(typeof(T));
            // A type with no primary key property yields 0, and nothing is recorded.
            if (primaryKeyValue == null)
            {
                return 0;
            }

            long keyValue = Convert.ToInt64(primaryKeyValue.GetValue(item, null));
            Task<int> countTask = InsertByIdAsync<T>(keyValue);
            return await countTask.ConfigureAwait(false);
        }

        private async Task<int> InsertByIdAsync<T>(long id) where T : class, new()
        {
            // The counter is reset so that the value returned reflects only what happens after
            // this point.
            pendingOperations = 0;
            InsertRecord(typeof(T), id);

            await SaveAsync(false).ConfigureAwait(false);

            //clear index tracking
            pendingPages.Clear();

            return pendingOperations;
        }
    }
}
