/*
 * Builds a record key from six values and appends it to the row loader's Keys list, unless the
 * record is skipped. Each value comes from the database context's current key when one is set, or
 * else is read in sequence from the stream. Two checks on the owner's shared state can stop the
 * method early. Owner index entries can replace the fifth and sixth values before the key is
 * stored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private sealed partial class RowLoader
        {
            public async Task<bool> DeleteRecordsAsync(IStorageStream stream)
            {
                // When CurrentKey is null, the stream is read in a fixed order: Int32 page key,
                // Int32 header key, then four Int64 values. The reads below must keep that order.
                int pageKey;

                if (Owner.databaseContext.CurrentKey != null)
                {
                    pageKey = Owner.databaseContext.CurrentKey.GetKeyId();
                }

                else
                {
                    pageKey = await StreamHelpers.ReadInt32Async(stream).ConfigureAwait(false);
                }

                // A page listed in pendingPages is skipped. With stream input, only the page key
                // has been read at this point, so the stream stays just past it.
                if (Owner.pendingPages.Contains(pageKey))
                {
                    return true;
                }

                int headerKey;

                if (Owner.databaseContext.CurrentKey != null)
                {
                    headerKey = Owner.databaseContext.CurrentKey.GetRank();
                }

                else
                {
                    headerKey = await StreamHelpers.ReadInt32Async(stream).ConfigureAwait(false);
                }

                long innerKey;

                if (Owner.databaseContext.CurrentKey != null)
                {
                    innerKey = Owner.databaseContext.CurrentKey.GetKeyValue();
                }

                else
                {
                    innerKey = await StreamHelpers.ReadInt64Async(stream).ConfigureAwait(false);
                }

                long columnKey;

                if (Owner.databaseContext.CurrentKey != null)
                {
                    columnKey = Owner.databaseContext.CurrentKey.GetOffset();
                }

                else
                {
                    columnKey = await StreamHelpers.ReadInt64Async(stream).ConfigureAwait(false);
                }

                // The record is skipped when the header key's row offsets already hold columnKey.
                // With stream input, the last two Int64 fields are then left unread.
                if (Owner.databaseContext.RowOffsets.ContainsKey(headerKey))
                {
                    if (Owner.databaseContext.RowOffsets[headerKey].Contains(columnKey))
                    {
                        return true;
                    }
                }

                long value;

                if (Owner.databaseContext.CurrentKey != null)
                {
                    value = Owner.databaseContext.CurrentKey.GetKeyLimit();
                }

                else
                {
                    value = await StreamHelpers.ReadInt64Async(stream).ConfigureAwait(false);
                }

                long count;

                if (Owner.databaseContext.CurrentKey != null)
                {
                    count = Owner.databaseContext.CurrentKey.GetRevision();
                }

                else
                {
                    count = await StreamHelpers.ReadInt64Async(stream).ConfigureAwait(false);
                }

                // An index entry under pageKey and innerKey overrides value. For example, if
                // indexEntries[5][100] is 42, pageKey 5 and innerKey 100 give value 42 whatever
                // was read.
                if (Owner.indexEntries.ContainsKey(pageKey))
                {
                    if (Owner.indexEntries[pageKey].ContainsKey(innerKey))
                    {
                        value = Owner.indexEntries[pageKey][innerKey];
                    }
                }

                // count is overridden the same way, using headerKey as the outer key and columnKey
                // as the inner key.
                if (Owner.indexEntries.ContainsKey(headerKey))
                {
                    if (Owner.indexEntries[headerKey].ContainsKey(columnKey))
                    {
                        count = Owner.indexEntries[headerKey][columnKey];
                    }
                }

                Keys.Add(new RecordKey(pageKey, headerKey, innerKey, columnKey, value, count));

                // Every path through the method returns true, whether the record was added or
                // skipped.
                return true;
            }
        }
    }
}
