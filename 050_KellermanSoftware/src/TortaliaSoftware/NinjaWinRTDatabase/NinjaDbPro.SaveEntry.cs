/*
 * Saves one record for the database, choosing between insert, update and delete from bulk mode and
 * the record's integer key. Each path runs the matching triggers, stamps time properties where the
 * record type has them, clears the record's boolean flag and writes through UpdateAsync or
 * DeleteAsync3. The final key is then stored on the context and the table for the record type is
 * saved.
 */
using TortaliaSoftware.NinjaWinRTDatabase.Storages;
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using TortaliaSoftware.Indexing;
using TortaliaSoftware.NinjaWinRTDatabase.Attributes;
using TortaliaSoftware.NinjaWinRTDatabase.Indices;
using Windows.Foundation;
using Windows.Storage;


namespace TortaliaSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Insert and update records

        /// <summary>
        /// Saves a record. A zero key inserts the record with a new key, a positive key updates it
        /// and a negative key is rejected.
        /// </summary>
        /// <param name="context">The record to save</param>
        /// <param name="cancelToken">The token to cancel the write</param>
        private async Task SaveAsync2(ColumnInfo context, CancellationToken cancelToken)
        {
            // The key is read once up front, and every branch below chooses its path from this
            // value. A key property that is not numeric fails in Convert.ToInt64 before any
            // trigger runs.
            PropertyInfo keyProperty = ReflectionCache.GetIdentityProperty(context.RecordType);
            PropertyInfo idProperty = ReflectionCache.GetBooleanProperty(context.RecordType);
            long id = Convert.ToInt64(keyProperty.GetValue(context.GetValue(), null));

            // Bulk mode skips the key check and the time stamps, so the key passes to UpdateAsync
            // unchanged, even when it is zero or negative.
            if (GetBulkMode())
            {
                await LoadTableAsync(context.RecordType).ConfigureAwait(false);
                InvokeTriggers(context.RecordType, context.GetValue(), TriggerAction.BeforeInsert);

                if (idProperty != null)
                    idProperty.SetValue(context.GetValue(), false, null);

                await UpdateAsync(context, id, cancelToken).ConfigureAwait(false);
            }
            else if (id == 0)
            {
                // Triggers run before the stamps and the key are set, so they still see a key of
                // zero.
                InvokeTriggers(context.RecordType, context.GetValue(), TriggerAction.BeforeInsert);

                PropertyInfo versionProperty = ReflectionCache.GetDateTimeProperty(context.RecordType);
                if (versionProperty != null)
                    versionProperty.SetValue(context.GetValue(), DateTime.Now, null);

                // DateTime.Now is read separately for each stamp, so the two stamped values can
                // differ slightly.
                PropertyInfo nameProperty = ReflectionCache.GetDateTimeColumnProperty(context.RecordType);
                if (nameProperty != null)
                    nameProperty.SetValue(context.GetValue(), DateTime.Now, null);

                // The new key is the table's current record count, so with 5 records the inserted
                // record gets key 5.
                id = await GetRecordCountAsync(context.RecordType).ConfigureAwait(false);

                if (keyProperty.PropertyType == typeof(int))
                {
                    // Convert.ToInt32 throws OverflowException if the count exceeds the int range.
                    keyProperty.SetValue(context.GetValue(), Convert.ToInt32(id), null);
                }
                else
                {
                    keyProperty.SetValue(context.GetValue(), id, null);
                }

                if (idProperty != null)
                    idProperty.SetValue(context.GetValue(), false, null);

                await UpdateAsync(context, id, cancelToken).ConfigureAwait(false);
            }
            else if (id > 0)
            {
                InvokeTriggers(context.RecordType, context.GetValue(), TriggerAction.BeforeUpdate);

                PropertyInfo computedProperty = ReflectionCache.GetDateTimeColumnProperty(context.RecordType);
                if (computedProperty != null)
                    computedProperty.SetValue(context.GetValue(), DateTime.Now, null);

                // On update, a record whose values test as zero goes to DeleteAsync3; any other
                // record has its flag cleared and is written here.
                bool found = ReflectionCache.IsZeroValue(context.GetValue());
                if (found)
                {
                    if (idProperty != null)
                        idProperty.SetValue(context.GetValue(), false, null);

                    await DeleteAsync3(context, id, cancelToken).ConfigureAwait(false);
                }
                else
                {
                    // This path writes the changed record through UpdateAsync.
                    context.SetFlag(false);
                    await UpdateAsync(context, id, cancelToken).ConfigureAwait(false);
                }
            }
            else
            {
                // A negative key throws here, before the context or the table is touched.
                throw new NinjaDbProException(ExceptionText.CANNOT_UPDATE_ID_MISSING_OR_NOT_POSITIVE);
            }

            // The context gets the final key, which for an insert is the count-based key, and the
            // table is saved after every path that did not throw.
            context.RecordId = id;
            await core.Tables.SaveTableAsync(context.RecordType).ConfigureAwait(false);
        }

        #endregion
    }
}
