/*
 * Private helpers for entity-level work on the database. RunForEntityAsync reads an entity's
 * identity value and hands it on as a long. IndexRecordAndFlushAsync indexes one record, flushes
 * and returns cacheSize. RunTableOperationAsync needs an open database with no open transaction,
 * loads the table, then runs the caller's operation and the record writer.
 */
using TortaliaSoftware.Indexing;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Private Methods

        private async Task<int> RunForEntityAsync<T>(T obj) where T : class, new()
        {
            PropertyInfo info = ReflectionCache.GetIdentityProperty(typeof(T));
            if (info == null)
            {
                // Types without an identity property yield 0 and nothing further runs.
                return 0;
            }

            // Convert.ToInt64 widens any numeric id, so an int id of 42 becomes 42L.
            long id = Convert.ToInt64(info.GetValue(obj, null));
            int returnValue = await ႣႰ<T>(id).ConfigureAwait(continueOnCapturedContext: false);
            return returnValue;
        }

        private async Task<int> IndexRecordAndFlushAsync<T>(long id) where T : class, new()
        {
            // The reset means the returned value reflects only what this call's indexing and flush
            // set.
            cacheSize = 0;
            IndexRecord(typeof(T), id);
            await FlushAsync2().ConfigureAwait(continueOnCapturedContext: false);
            core.Ⴜ.Clear();
            return cacheSize;
        }

        private async Task WriteHeaderAndSyncAsync()
        {
            await WriteHeaderAsync(core.Ⴐ).ConfigureAwait(continueOnCapturedContext: false);
            await SetSyncModeAsync(false).ConfigureAwait(continueOnCapturedContext: false);
        }

        private async Task RunTableOperationAsync<T>(Func<Task> operation, string operationName) where T : class, new()
        {
            EnsureDatabaseOpen();
            if (IsTransactionOpen)
            {
                throw new NinjaDbProException(SchemaClass.DecodeString(1, null, 1978446281), new object[0]);
            }

            Type entityType = typeof(T);
            await LoadTableAsync(entityType).ConfigureAwait(continueOnCapturedContext: false);
            await operation().ConfigureAwait(continueOnCapturedContext: false);

            // The exception is held so the writer's second call runs before the same exception
            // reaches the caller.
            Exception error = null;
            try
            {
                await recordWriter.ႰႨ<T>(operationName).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception exception)
            {
                error = exception;
            }

            if (error != null)
            {
                await recordWriter.Ⴗ(entityType, operationName).ConfigureAwait(continueOnCapturedContext: false);
                throw error;
            }
        }

        #endregion
    }
}
