/*
 * Rewrites the two offset links of one record after offsets have moved. The link values come from
 * the database context's current cached key, or from the stream when there is no cached key. Each
 * link is paired with a type id, and OffsetMap maps a type id to a table of old-to-new offsets; a
 * link changes only when both its type id and its old offset appear there. Links read from the
 * stream are written back through StreamWriter, while cached ones are written through the owner
 * and then set on the key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private sealed partial class ChunkProcessor
        {
            /// <summary>
            /// Reads the two links of the current record and replaces each moved offset with its new value,
            /// either in the stream or in the cached record.
            /// </summary>
            /// <param name="stream">The storage stream positioned at the record links</param>
            public async Task<bool> ProcessChunkAsync(IStorageStream stream)
            {
                // Whether CurrentKey is null decides the source for all four values. In the stream
                // case they are read in declaration order as two Int32 and two Int64 values, 24
                // bytes in all, so this order must match the record layout.
                int firstTypeId = Context.Owner.databaseContext.CurrentKey != null
                    ? Context.Owner.databaseContext.CurrentKey.GetKeyId()
                    : await StreamHelpers.ReadInt32Async(stream).ConfigureAwait(false);

                int secondTypeId = Context.Owner.databaseContext.CurrentKey != null
                    ? Context.Owner.databaseContext.CurrentKey.GetRank()
                    : await StreamHelpers.ReadInt32Async(stream).ConfigureAwait(false);

                long firstOffset = Context.Owner.databaseContext.CurrentKey != null
                    ? Context.Owner.databaseContext.CurrentKey.GetKeyLimit()
                    : await StreamHelpers.ReadInt64Async(stream).ConfigureAwait(false);

                long secondOffset = Context.Owner.databaseContext.CurrentKey != null
                    ? Context.Owner.databaseContext.CurrentKey.GetRevision()
                    : await StreamHelpers.ReadInt64Async(stream).ConfigureAwait(false);

                // Example: with OffsetMap {5: {100: 240}}, a first type id of 5 and a first offset
                // of 100 give a new first offset of 240. An unknown type id or offset leaves the
                // link untouched.
                if (OffsetMap.ContainsKey(firstTypeId))
                {
                    Dictionary<long, long> firstOffsets = OffsetMap[firstTypeId];
                    if (firstOffsets.ContainsKey(firstOffset))
                    {
                        long newFirstOffset = firstOffsets[firstOffset];
                        if (Context.Owner.databaseContext.CurrentKey == null)
                        {
                            await StreamWriter.WriteLongAsync(stream, newFirstOffset).ConfigureAwait(false);
                        }
                        else
                        {
                            // In the cached case, WriteLongAtOrAfterAsync runs with the new offset
                            // before the cached record is changed, and only when GetOwnerValue
                            // returns a value. The flag is true for the first link and false for
                            // the second.
                            long? ownerValue = Store.GetOwnerValue(Context.Owner.databaseContext.CurrentKey);
                            if (ownerValue.HasValue)
                            {
                                await Context.Owner.WriteLongAtOrAfterAsync(ownerValue.Value, newFirstOffset, true).ConfigureAwait(false);
                            }

                            // The key is updated even when GetOwnerValue returned no value.
                            Context.Owner.databaseContext.CurrentKey.SetKeyLimit(newFirstOffset);
                        }
                    }
                }

                // The second link is looked up by its own type id, so either link can change
                // without the other.
                if (OffsetMap.ContainsKey(secondTypeId))
                {
                    Dictionary<long, long> secondOffsets = OffsetMap[secondTypeId];
                    if (secondOffsets.ContainsKey(secondOffset))
                    {
                        long newSecondOffset = secondOffsets[secondOffset];
                        if (Context.Owner.databaseContext.CurrentKey == null)
                        {
                            await StreamWriter.WriteLongAsync(stream, newSecondOffset).ConfigureAwait(false);
                        }
                        else
                        {
                            long? ownerValue = Store.GetOwnerValue(Context.Owner.databaseContext.CurrentKey);
                            if (ownerValue.HasValue)
                            {
                                await Context.Owner.WriteLongAtOrAfterAsync(ownerValue.Value, newSecondOffset, false).ConfigureAwait(false);
                            }

                            Context.Owner.databaseContext.CurrentKey.SetRevision(newSecondOffset);
                        }
                    }
                }

                // Every path that completes returns true, whether or not a link changed.
                return true;
            }
        }
    }
}
