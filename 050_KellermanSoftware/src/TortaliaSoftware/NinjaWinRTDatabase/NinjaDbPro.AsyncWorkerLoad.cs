/*
 * Relocates one stored entry during an async load. It reads the entry's key, first value and end
 * position from the current table when there is one, or else from the given stream. It then copies
 * the bytes found at that end position in the database file to the worker's stream, and records
 * where the copy begins. That new position goes into the index, or is written back over the
 * header's end-position field, and into KeyMap.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TortaliaSoftware.Indexing;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private sealed partial class AsyncWorker
        {
            public async Task<bool> LoadAsync2(IStorageStream stream)
            {
                // All three header values come from the same source: the current table if set,
                // otherwise three consecutive reads from stream (4 + 8 + 8 bytes).
                int key;
                if (Context.Database.currentTable != null)
                {
                    key = Context.Database.currentTable.ReadKey();
                }
                else
                {
                    key = await AsyncStreamReader.ReadInt32Async(stream).ConfigureAwait(false);
                }

                long firstValue;
                if (Context.Database.currentTable != null)
                {
                    firstValue = Context.Database.currentTable.ReadFirstValue();
                }
                else
                {
                    firstValue = await AsyncStreamReader.ReadInt64Async(stream).ConfigureAwait(false);
                }

                long endPosition;
                if (Context.Database.currentTable != null)
                {
                    endPosition = Context.Database.currentTable.ReadEndPosition();
                }
                else
                {
                    endPosition = await AsyncStreamReader.ReadInt64Async(stream).ConfigureAwait(false);
                }

                // Captured before the copy, so it marks where the copied bytes begin in
                // Context.Stream.
                long startPosition = Context.Stream.Position;
                Context.Database.fileStream.Seek(endPosition);

                byte[] buffer = await Context.Database.ReadBytesAsync(Context.Database.fileStream, Context.Token).ConfigureAwait(false);
                await Context.Database.WriteBytesAsync(Context.Stream, buffer, true, false, Context.Token).ConfigureAwait(false);

                // When the entry already sits at its target position, the index, header and KeyMap
                // updates are all skipped.
                if (startPosition == endPosition)
                {
                    return true;
                }

                if (Context.Database.currentTable != null)
                {
                    // An existing offset for this key and first value is passed with the new start
                    // to ReadStreamAsync before the index is repointed.
                    long? offset = Index.GetOffset(key, firstValue);
                    if (offset.HasValue)
                    {
                        await Context.Database.ReadStreamAsync(offset.Value, startPosition).ConfigureAwait(false);
                    }

                    Index.SetOffset(key, firstValue, startPosition);
                }
                else
                {
                    // After the three reads the stream sits 8 bytes past the end-position field.
                    // If the header starts at 100, the position is 120, so the seek to 112
                    // overwrites endPosition with startPosition.
                    stream.Seek(stream.Position - 8L);
                    await StorageWriter.WriteInt64Async(stream, startPosition).ConfigureAwait(false);
                }

                // Only keys that have a node get a firstValue-to-position entry; the inner
                // dictionary is created on the first entry for a key.
                if (Context.Database.HasNode(key))
                {
                    if (KeyMap.ContainsKey(key))
                    {
                        KeyMap[key].Add(firstValue, startPosition);
                    }
                    else
                    {
                        KeyMap.Add(key, new Dictionary<long, long>() { { firstValue, startPosition } });
                    }
                }

                return true;
            }
        }
    }
}
