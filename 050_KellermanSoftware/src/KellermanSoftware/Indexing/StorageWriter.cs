/*
 * Static helpers that append fixed-width integers, length-prefixed byte blocks and tagged records
 * to an IStorageStream. The collection writers return how many bytes they produced. The header and
 * record writers first move to the end of the stream, then tell an optional RecordIndex2 where the
 * trailing values landed. The wrappers at the bottom forward to framework calls and never read
 * their extra char or short arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.SerializationWinRT;

namespace KellermanSoftware.Indexing
{
	internal static class StorageWriter
	{
		public static Task WriteInt64Async(IStorageStream stream, long value)
		{
			// Writes only the first 8 bytes of the returned array.
			return stream.WriteAsync(MemoryStorageStream.GetBytesOf(value, '\u00A2', '\u00D0'), 0, 8);
		}

		public static Task SeekAndWriteByteAsync(IStorageStream stream, int position, byte value)
		{
			stream.Seek(position);
			return stream.WriteByteAsync(value);
		}

		public static async Task WriteDecimalAsync(IStorageStream stream, decimal value)
		{
			// Fraction is the second conversion minus whole*100; if that conversion yields the
			// value scaled by 100, 12.34 gives whole 12 and fraction 1234-1200=34.
			int whole = ForeignKeyAttribute.DecimalToInt(value, 843, 865);
			int fraction = ForeignKeyAttribute.DecimalToInt(ObjectArrayStringSerializer.MultiplyDecimal(value, 100m, '\u038B', 935), 472, 498) - whole * 100;

			// Rewinds first, so the 8 bytes overwrite the start of the stream rather than
			// appending.
			stream.Seek(0L);
			await WriteInt32Async(stream, whole).ConfigureAwait(false);
			await WriteInt32Async(stream, fraction).ConfigureAwait(false);
		}

		public static async Task<int> SaveTypeSizesAsync(IStorageStream stream, Dictionary<Type, int> typeSizes, Serializer serializer)
		{
			int total = 0;
			// Chunks are buffered because the total must be written before any of them.
			List<List<byte>> chunks = new List<List<byte>>(typeSizes.Count);

			foreach (KeyValuePair<Type, int> pair in typeSizes)
			{
				List<byte> bytes = new List<byte>(RecordIndex2.ToBytes(pair.Value, 835, '\u0363'));
				byte[] name = await serializer.SerializeAsync<string>(Field.GetQualifiedName<Type>(pair.Key, 829, '\u0302')).ConfigureAwait(false);
				bytes.AddRange(name);
				chunks.Add(bytes);
				// The extra 4 covers the length prefix WriteBytesAsync adds per chunk; the
				// returned total excludes the leading 4-byte total itself, and an empty dictionary
				// writes and returns 0.
				total += 4 + bytes.Count;
			}

			await WriteInt32Async(stream, total).ConfigureAwait(false);

			foreach (List<byte> chunk in chunks)
			{
				await WriteBytesAsync(stream, chunk.ToArray()).ConfigureAwait(false);
			}

			return total;
		}

		public static async Task<int> WriteChunkMapAsync(IStorageStream stream, Dictionary<int, List<int>> map)
		{
			await WriteInt32Async(stream, map.Count).ConfigureAwait(false);
			// Count prefix included: map {5:[1,2]} returns 4+4+4+8=20.
			int total = 4;

			foreach (KeyValuePair<int, List<int>> pair in map)
			{
				await WriteInt32Async(stream, pair.Key).ConfigureAwait(false);
				total += 4;

				await WriteInt32Async(stream, pair.Value.Count).ConfigureAwait(false);
				total += 4;

				foreach (int number in pair.Value)
				{
					await WriteInt32Async(stream, number).ConfigureAwait(false);
					total += 4;
				}
			}

			return total;
		}

		public static async Task<int> WriteItemsAsync(IStorageStream stream, IEnumerable<TimeWindow> items)
		{
			// Count() and the loop each enumerate items, so the sequence must yield the same
			// elements both times or the count will not match the entries.
			await WriteInt32Async(stream, items.Count()).ConfigureAwait(false);
			int total = 4;

			foreach (TimeWindow item in items)
			{
				// The cast keeps only the low 8 bits; each entry is 1+8+8=17 bytes, giving a total
				// of 4+17n.
				await stream.WriteByteAsync((byte)item.Parent()).ConfigureAwait(false);
				total++;

				await WriteInt64Async(stream, item.StartTicks()).ConfigureAwait(false);
				total += 8;

				await WriteInt64Async(stream, item.EndTicks()).ConfigureAwait(false);
				total += 8;
			}

			return total;
		}

		public static async Task WriteBytesAsync(IStorageStream stream, byte[] bytes)
		{
			await WriteInt32Async(stream, bytes.Length).ConfigureAwait(false);
			await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
		}

		public static async Task WriteHeaderAsync(IStorageStream stream, int key, long firstValue, long secondValue, RecordIndex2 index)
		{
			// Seeks only when not already at the end; every header is appended.
			if (stream.Position != stream.Length)
			{
				stream.Seek(stream.Length);
			}

			await stream.WriteByteAsync(0).ConfigureAwait(false);
			await WriteInt32Async(stream, key).ConfigureAwait(false);
			await WriteInt64Async(stream, firstValue).ConfigureAwait(false);

			// Captured before secondValue is written so the index records where that value lives,
			// letting it be located later.
			long position = stream.Position;
			await WriteInt64Async(stream, secondValue).ConfigureAwait(false);

			if (index != null)
			{
				index.SetBounds(key, firstValue, position, secondValue);
			}
		}

		public static async Task WriteRecordAsync(IStorageStream stream, int key, int count, long value1, long value2, long value3, long value4, RecordIndex2 index)
		{
			if (stream.Position != stream.Length)
			{
				stream.Seek(stream.Length);
			}

			// Marker 1 tags a record (0 tags a header); a record is 1+4+4+8*4=41 bytes.
			await stream.WriteByteAsync(1).ConfigureAwait(false);
			await WriteInt32Async(stream, key).ConfigureAwait(false);
			await WriteInt32Async(stream, count).ConfigureAwait(false);
			await WriteInt64Async(stream, value1).ConfigureAwait(false);
			await WriteInt64Async(stream, value2).ConfigureAwait(false);

			// Offset of value3, passed to the index with the record.
			long position = stream.Position;
			await WriteInt64Async(stream, value3).ConfigureAwait(false);
			await WriteInt64Async(stream, value4).ConfigureAwait(false);

			if (index != null)
			{
				index.AddOrUpdateCell(new DataRecord(key, count, value1, value2, value3, value4), position);
			}
		}

		public static Task WriteZerosAsync(IStorageStream stream, int size)
		{
			// A negative size throws OverflowException during allocation; zero writes nothing.
			byte[] buffer = new byte[size];
			return stream.WriteAsync(buffer, 0, size);
		}

		private static Task WriteInt32Async(IStorageStream stream, int value)
		{
			// Writes 4 bytes; every Int32 field in this class goes through here.
			return stream.WriteAsync(RecordIndex2.ToBytes(value, 611, '\u0243'), 0, 4);
		}

		[SecuritySafeCritical]
		internal static void BindStateMachine<T0>(ref AsyncTaskMethodBuilder builder, T0 stateMachine, short first, char second) where T0 : IAsyncStateMachine
		{
			builder.SetStateMachine(stateMachine);
		}

		[SecuritySafeCritical]
		internal static bool ValuesEqual<T0, T1>(T1 left, T0 right, char first, int second)
		{
			// Boxes left, so a null left throws NullReferenceException.
			return ((object)left).Equals(right);
		}

		[SecuritySafeCritical]
		internal static AsyncTaskMethodBuilder CreateBuilder(char first, short second)
		{
			return AsyncTaskMethodBuilder.Create();
		}

		[SecuritySafeCritical]
		internal static Task RunActionAsync<T0>(T0 action, int first, int second) where T0 : Delegate
		{
			// Throws InvalidCastException unless the delegate is an Action.
			return Task.Run((Action)(Delegate)action);
		}

		[SecuritySafeCritical]
		internal static int CompareStrings<T0, T1>(T1 left, T0 right, StringComparison comparison, char first, short second) where T0 : class where T1 : class
		{
			// Both arguments must be strings or null, otherwise the casts throw.
			return string.Compare((string)(object)left, (string)(object)right, comparison);
		}

		[SecuritySafeCritical]
		internal static int ReadInt32(byte[] bytes, int offset, int first, short second)
		{
			// BitConverter uses the machine's byte order and reads 4 bytes from offset.
			return BitConverter.ToInt32(bytes, offset);
		}

		[SecuritySafeCritical]
		internal static bool IsAssignableType<T0, T1>(T0 target, T1 source, short first, char second) where T0 : TypeInfo where T1 : TypeInfo
		{
			return target.IsAssignableFrom(source);
		}

		[SecuritySafeCritical]
		internal static CancellationToken GetNoneCancellationToken(short first, short second)
		{
			return CancellationToken.None;
		}

		/// <summary>
		/// Mutable holder: the DataRecord is a public field and can be replaced in place.
		/// </summary>
		internal sealed class StateHolder
		{
			internal DataRecord Content;
		}
	}
}
