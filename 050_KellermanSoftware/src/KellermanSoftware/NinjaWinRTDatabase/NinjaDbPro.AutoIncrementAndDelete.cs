/*
 * Hands out per-type auto-increment values and writes one record with its indexes, header and
 * triggers. Counters live in core.Marhsal, and the first request for a type seeds its counter.
 * DeleteAsync3 indexes, serializes and writes the record, caches it, then saves indexes or defers
 * them to an open transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.Indexing;
using KellermanSoftware.NinjaWinRTDatabase.Indices;


namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Get the next auto increment column value for the table type
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>System.Int64.</returns>
        private async Task<long> GetNextAutoIncrementAsync(Type type)
        {
            // Once a type has a counter, each call increments and returns it, so stored keys are
            // read only on the first call for that type.
            if (core.Marhsal.ContainsKey(type))
            {
                core.Marhsal[type] = core.Marhsal[type] + 1;
                return core.Marhsal[type];
            }

            // The type has a table id, so the counter is seeded from existing keys, e.g. keys {3,
            // 7, 5} give 8, and no keys give 1.
            if (core.Columns.ContainsKey(type))
            {
                RecordIndex2 values = await InitializeAsync().ConfigureAwait(false);
                List<long> list = values.GetKeys(core.Columns[type]);
                long autoIncrement;

                if (list.Count == 0)
                {
                    autoIncrement = 1;
                }
                else
                {
                    autoIncrement = list.Max() + 1;
                }

                core.Marhsal.Add(type, autoIncrement);
                return autoIncrement;
            }

            // The type has neither a counter nor a table id, so its table is loaded and the
            // counter starts at 1 without reading stored keys.
            await LoadTableAsync(type).ConfigureAwait(false);
            core.Marhsal.Add(type, 1);
            return 1;
        }

        /// <summary>
        /// Insert a record: update the indexes, write the serialized value and its header, then fire the after insert triggers
        /// </summary>
        /// <param name="request">The record to insert.</param>
        /// <param name="recordKey">The key of the record.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        private async Task DeleteAsync3(ColumnInfo request, long recordKey, CancellationToken cancellationToken)
        {
            await recordWriter.InsertIndexEntriesAsync(request.RecordType, request.GetValue(), recordKey).ConfigureAwait(false);

            byte[] payload = await core.Serializer.SerializeAsync(request.GetValue(), request.RecordType, cancellationToken).ConfigureAwait(false);
            // The returned position is where the payload landed; the header written below maps
            // tableId and recordKey to it.
            long position = await WriteBytesAsync(fileStream, payload, true, request.RecordType == typeof(TableIndex), cancellationToken).ConfigureAwait(false);
            int tableId = core.Columns[request.RecordType];

            RecordIndex2 index = await InitializeAsync().ConfigureAwait(false);
            await StorageWriter.WriteHeaderAsync(core.IndexStream, tableId, recordKey, position, index).ConfigureAwait(false);

            // The request gets its payload, position and key before caching, so the cached entry
            // matches what was written.
            request.Payload = payload;
            request.SetPosition(position);
            request.RecordId = recordKey;
            AddToCache(request);

            // Inside a transaction the index save is skipped and SetValue2 receives the table id,
            // key and position instead.
            if (IsTransactionOpen)
            {
                SetValue2(tableId, recordKey, position);
            }
            else
            {
                await recordWriter.SaveIndexesAsync(tableId).ConfigureAwait(false);
            }

            // Triggers fire only after every awaited step above completes; an exception earlier
            // skips them.
            InvokeTriggers(request.RecordType, request.GetValue(), TriggerAction.AfterInsert);
        }
    }
}
