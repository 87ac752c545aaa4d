using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.SerializationWinRT;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Writes primitive values, tables and record headers to a storage stream
    /// </summary>
    internal static class StreamWriter
    {
        #region public methods

        /// <summary>
        /// Writes a long as 8 bytes
        /// </summary>
        public static Task WriteLongAsync(IStorageStream stream, long value)
        {
            // BitConverter uses the platform's byte order, so readers must decode with the same
            // order.
            return stream.WriteAsync(BitConverter.GetBytes(value), 0, 8);
        }

        /// <summary>
        /// Moves to the position and writes a single byte
        /// </summary>
        public static Task SeekAndWriteByteAsync(IStorageStream stream, int position, byte value)
        {
            // The byte goes at an absolute position, and the stream is left just after it.
            stream.Seek(position);
            return stream.WriteByteAsync(value);
        }

        /// <summary>
        /// Writes a decimal at the start of the stream as its integer part and its hundredths
        /// </summary>
        public static async Task WriteDecimalAsync(IStorageStream stream, decimal value)
        {
            int integerPart = (int)value;
            // Both casts truncate toward zero, so only two decimal places survive. For 12.345,
            // 1234 - 1200 gives 34. For -1.25, -125 - (-100) gives -25, so both parts carry the
            // sign.
            int fractionPart = (int)(value * 100m) - integerPart * 100;

            // The decimal always goes into the first 8 bytes of the stream and overwrites whatever
            // is there.
            stream.Seek(0L);
            await WriteIntAsync(stream, integerPart).ConfigureAwait(false);
            await WriteIntAsync(stream, fractionPart).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the type ids and the serialized type names
        /// </summary>
        /// <returns>The total length of the type entries</returns>
        public static async Task<int> WriteTypeMapAsync(IStorageStream stream, Dictionary<Type, int> counts, Serializer serializer)
        {
            int totalLength = 0;
            List<List<byte>> buckets = new List<List<byte>>(counts.Count);

            foreach (KeyValuePair<Type, int> current in counts)
            {
                List<byte> bucketBytes = new List<byte>(BitConverter.GetBytes(current.Value));
                bucketBytes.AddRange(await serializer.SerializeAsync(current.Key.AssemblyQualifiedName).ConfigureAwait(false));
                buckets.Add(bucketBytes);
                // Each bucket is later written with a 4-byte length prefix, so the 4 counts that
                // prefix. The bucket itself holds a 4-byte id plus the serialized name.
                totalLength += 4 + bucketBytes.Count;
            }

            // The total is written before the buckets, which is why every name is serialized into
            // memory first.
            await WriteIntAsync(stream, totalLength).ConfigureAwait(false);

            foreach (List<byte> currentBytes in buckets)
            {
                await WriteBytesAsync(stream, currentBytes.ToArray()).ConfigureAwait(false);
            }

            return totalLength;
        }

        /// <summary>
        /// Writes a map of keys to lists of values
        /// </summary>
        /// <returns>The number of bytes written</returns>
        public static async Task<int> WriteIndexMapAsync(IStorageStream stream, Dictionary<int, List<int>> map)
        {
            await WriteIntAsync(stream, map.Count).ConfigureAwait(false);
            // The count of 4 covers the entry-count field. One key with two values adds 4 + 4 + 8,
            // giving a total of 20.
            int total = 4;

            foreach (KeyValuePair<int, List<int>> current in map)
            {
                await WriteIntAsync(stream, current.Key).ConfigureAwait(false);
                total += 4;

                await WriteIntAsync(stream, current.Value.Count).ConfigureAwait(false);
                total += 4;

                foreach (int key in current.Value)
                {
                    await WriteIntAsync(stream, key).ConfigureAwait(false);
                    total += 4;
                }
            }

            return total;
        }

        /// <summary>
        /// Writes the cache entries
        /// </summary>
        /// <returns>The number of bytes written</returns>
        public static async Task<int> WriteEntriesAsync(IStorageStream stream, IEnumerable<FileSpan> items)
        {
            // Count() enumerates the items once before the loop enumerates them again, so the
            // sequence must yield the same items both times.
            await WriteIntAsync(stream, items.Count()).ConfigureAwait(false);
            int count = 4;

            foreach (FileSpan currentItem in items)
            {
                // Only the low 8 bits of the key are kept. Each entry takes 1 + 8 + 8 = 17 bytes.
                await stream.WriteByteAsync((byte)currentItem.Key).ConfigureAwait(false);
                count++;

                await WriteLongAsync(stream, currentItem.Id).ConfigureAwait(false);
                count += 8;

                await WriteLongAsync(stream, currentItem.Priority).ConfigureAwait(false);
                count += 8;
            }

            return count;
        }

        /// <summary>
        /// Writes a byte array preceded by its length
        /// </summary>
        public static async Task WriteBytesAsync(IStorageStream stream, byte[] bytes)
        {
            // The length prefix lets a reader know how many bytes follow. An empty array writes
            // only the 4-byte zero length.
            await WriteIntAsync(stream, bytes.Length).ConfigureAwait(false);
            await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
        }

        /// <summary>
        /// Appends a record header and registers it with the store
        /// </summary>
        public static async Task WriteRecordHeaderAsync(IStorageStream stream, int offset, long startPosition, long endPosition, CacheStore store)
        {
            // Records are always appended, so a caller's earlier seek elsewhere is ignored and the
            // stream is moved to its end first.
            if (stream.Position != stream.Length)
            {
                stream.Seek(stream.Length);
            }

            byte flag = 0;
            await stream.WriteByteAsync(flag).ConfigureAwait(false);
            await WriteIntAsync(stream, offset).ConfigureAwait(false);
            await WriteLongAsync(stream, startPosition).ConfigureAwait(false);

            // The store is given the position of the end-position field, not the record start.
            // This is taken before that field is written and after the flag, offset and start
            // position, which are 13 bytes.
            long position = stream.Position;
            await WriteLongAsync(stream, endPosition).ConfigureAwait(false);

            if (store != null)
            {
                // A null store skips registration, but the bytes are still written.
                store.AddEntry(offset, startPosition, position, endPosition);
            }
        }

        /// <summary>
        /// Appends a record and registers it with the store
        /// </summary>
        public static async Task WriteRecordAsync(IStorageStream stream, int offset, int count, long value1, long value2, long value3, long value4, CacheStore store)
        {
            if (stream.Position != stream.Length)
            {
                stream.Seek(stream.Length);
            }

            byte flag = 1;
            await stream.WriteByteAsync(flag).ConfigureAwait(false);
            await WriteIntAsync(stream, offset).ConfigureAwait(false);
            await WriteIntAsync(stream, count).ConfigureAwait(false);
            await WriteLongAsync(stream, value1).ConfigureAwait(false);
            await WriteLongAsync(stream, value2).ConfigureAwait(false);

            // The position registered with the store is that of value3, after the flag, offset,
            // count, value1 and value2, which are 25 bytes.
            long position = stream.Position;
            await WriteLongAsync(stream, value3).ConfigureAwait(false);
            await WriteLongAsync(stream, value4).ConfigureAwait(false);

            if (store != null)
            {
                store.UpsertItem(new RecordKey(offset, count, value1, value2, value3, value4), position);
            }
        }

        /// <summary>
        /// Writes the given number of zero bytes
        /// </summary>
        public static Task WriteZerosAsync(IStorageStream stream, int count)
        {
            // A zero count writes nothing, and a negative count fails when the array is allocated.
            return stream.WriteAsync(new byte[count], 0, count);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Writes an int as 4 bytes
        /// </summary>
        private static Task WriteIntAsync(IStorageStream stream, int value)
        {
            return stream.WriteAsync(BitConverter.GetBytes(value), 0, 4);
        }

        #endregion

        /// <summary>
        /// Caches properties and their values by type
        /// </summary>
        internal sealed class PropertyCache
        {
            internal Dictionary<Type, Dictionary<PropertyInfo, object>> valueCache;
            internal Dictionary<Type, List<PropertyInfo>> propertyCache;

            internal PropertyCache()
            {
            }
        }
    }
}
