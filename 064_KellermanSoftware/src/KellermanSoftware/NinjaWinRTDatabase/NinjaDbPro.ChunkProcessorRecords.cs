/*
 * Copies one entry's bytes from the database data stream into Context.Stream, then repoints
 * whatever held the old location. The index, key and position come from the context's current
 * header or, when there is none, from an int32 and two int64 values read in turn from the header
 * stream. The new location is then saved through the Store or over the header stream's last eight
 * bytes. Referenced indexes also record it in OffsetMap.
 */
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace KellermanSoftware.NinjaWinRTDatabase
{
	public sealed partial class NinjaDbPro : IDisposable
	{
		private sealed partial class ChunkProcessor
		{
			/// <summary>
			/// Reads one entry header, copies the entry data to the target stream and records where it now lives.
			/// </summary>
			/// <param name="stream">The stream holding the entry headers.</param>
			/// <returns>True when the entry was processed</returns>
			public async Task<bool> ReadChunkAsync(IStorageStream stream)
			{
				int index;
				if (Context.Owner.databaseContext.CurrentHeader != null)
				{
					index = Context.Owner.databaseContext.CurrentHeader.Ordinal;
				}
				else
				{
					index = await StreamHelpers.ReadInt32Async(stream).ConfigureAwait(false);
				}

				long key;
				if (Context.Owner.databaseContext.CurrentHeader != null)
				{
					key = Context.Owner.databaseContext.CurrentHeader.Offset;
				}
				else
				{
					key = await StreamHelpers.ReadInt64Async(stream).ConfigureAwait(false);
				}

				long position;
				if (Context.Owner.databaseContext.CurrentHeader != null)
				{
					position = Context.Owner.databaseContext.CurrentHeader.Size;
				}
				else
				{
					position = await StreamHelpers.ReadInt64Async(stream).ConfigureAwait(false);
				}

				// Taken before the append, so this is where the copied data starts in the target
				// stream.
				long newPosition = Context.Stream.Position;
				Context.Owner.databaseContext.DataStream.Seek(position);

				byte[] data = await Context.Owner.DeserializeBytesAsync(Context.Owner.databaseContext.DataStream, Context.CancelToken).ConfigureAwait(false);
				await Context.Owner.AppendDataToDatabase(Context.Stream, data, true, false, Context.CancelToken).ConfigureAwait(false);

				// Data that lands where it was read from needs no pointer updates: position 4096
				// copied to 4096 returns here.
				if (newPosition == position)
				{
					return true;
				}

				if (Context.Owner.databaseContext.CurrentHeader != null)
				{
					// An existing counter location is patched in place before the Store entry is
					// set.
					long? existing = Store.FindCounter(index, key);

					if (existing.HasValue)
					{
						await Context.Owner.WriteLongAtAsync(existing.Value, newPosition).ConfigureAwait(false);
					}

					Store.SetEntryValue(index, key, newPosition);
				}
				else
				{
					//Step back over the stored position and overwrite it
					stream.Seek(stream.Position - 8L);
					await StreamWriter.WriteLongAsync(stream, newPosition).ConfigureAwait(false);
				}

				// Every path returns true; unreferenced indexes simply skip the offset map.
				if (!Context.Owner.IsReferenced(index))
				{
					return true;
				}

				if (!OffsetMap.ContainsKey(index))
				{
					var offsets = new Dictionary<long, long>();
					offsets.Add(key, newPosition);
					OffsetMap.Add(index, offsets);
				}
				else
				{
					// Dictionary.Add throws if the same key is recorded twice for one index.
					OffsetMap[index].Add(key, newPosition);
				}

				return true;
			}
		}
	}
}
