/*
 * Reads stored objects of one type from the open database, either one by key or a list that is
 * sorted and optionally paged. Both paths check that the type is in core.TypeIndexes and get the
 * record index from InitializeAsync. Each value is read from its stored position with
 * ReadValueAsync and then passed to ApplyChangeAsync, which the paged path can skip.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using KellermanSoftware.Serialization;
using KellermanSoftware.Indexing;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private async Task<object> ReadObjectAsync(Type type, long key
            , CancellationToken cancellationToken)
        {
            EnsureDatabaseOpen();

            // An unregistered type has no records, so it returns null before the index is
            // initialized.
            if (!core.TypeIndexes.ContainsKey(type))
                return null;

            int typeIndex = core.TypeIndexes[type];
            RecordIndex2 recordIndex = await InitializeAsync().ConfigureAwait(false);
            long? position = recordIndex.GetSecondValue(typeIndex, key);

            // No position stored for this type and key means no such record.
            if (!position.HasValue)
                return null;

            object item = await ReadValueAsync(position.Value, type, key, cancellationToken)
                .ConfigureAwait(false);
            await ApplyChangeAsync(item, type, key, cancellationToken)
                .ConfigureAwait(false);
            return item;
        }

        private async Task<List<T>> LoadPageAsync<T>(int pageNumber, int pageSize
            , bool usePaging, bool applyChanges
            , CancellationToken cancellationToken) where T : class, new()
        {
            EnsureDatabaseOpen();
            List<T> results = new List<T>();
            Type type = typeof(T);

            if (!core.TypeIndexes.ContainsKey(type))
                return results;

            RecordIndex2 recordIndex = await InitializeAsync().ConfigureAwait(false);
            IEnumerable<StringDecoder> records = recordIndex.GetRecords(core.TypeIndexes[type]);
            // Sorting comes before paging, so page boundaries follow the descending CountRows<T>
            // order.
            records = records.OrderByDescending<StringDecoder, long>(CountRows<T>);

            if (usePaging)
                records = records.Skip((pageNumber - 1) * pageSize).Take(pageSize);

            foreach (StringDecoder record in records)
            {
                T item = (T)await ReadValueAsync(record.GetLimit(), type, record.GetOffset(), cancellationToken)
                    .ConfigureAwait(false);

                if (applyChanges)
                {
                    await ApplyChangeAsync(item, type, record.GetOffset(), cancellationToken)
                        .ConfigureAwait(false);
                }

                // Null reads are dropped, so a page may hold fewer than pageSize items.
                if (item != null)
                    results.Add(item);
            }

            return results;
        }
    }
}
