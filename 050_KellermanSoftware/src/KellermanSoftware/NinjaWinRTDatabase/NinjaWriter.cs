/*
 * Writes the database file's header sections and key index records to an IStorageStream as raw
 * BitConverter bytes, with ints taking 4 bytes and longs 8. The section writers return how many
 * bytes they wrote, so callers can track the layout. Key records are appended at the stream's end
 * and, when a cache is given, also stored in IndexCache together with the position where their
 * offset fields begin. Every write except the version and the single-byte overload continues from
 * the stream's current position, so callers must order their calls to match the layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase.Cache;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.SerializationWinRT;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    internal static class NinjaWriter
    {
        public static Task WriteAsync(IStorageStream stream, long value)
        {
            // BitConverter emits bytes in the machine's byte order, so the long takes exactly 8
            // bytes.
            return stream.WriteAsync(BitConverter.GetBytes(value), 0, 8);
        }

        /// <summary>
        /// After the call the position sits one past offset, and later sequential writes continue
        /// from there.
        /// </summary>
        public static Task WriteAsync(IStorageStream stream, int offset, byte value)
        {
            stream.Seek(offset);
            return stream.WriteByteAsync(value);
        }


        /// <summary>
        /// Only two decimal places survive: 1.257 gives major 1 and minor (int)125.7 - 100 = 25.
        /// The two parts go out as 4-byte ints at offsets 0 and 4.
        /// </summary>
        public static async Task WriteVersionAsync(IStorageStream stream, decimal version)
        {
            var major = (int)version;
            var minor = (int) (version*100) - major*100;

            stream.Seek(0);
            await WriteAsync(stream, major).ConfigureAwait(false);
            await WriteAsync(stream, minor).ConfigureAwait(false);
        }

        /// <summary>
        /// Entries are buffered first because their total length must precede them. Each entry is a
        /// length-prefixed blob holding a 4-byte id and the serialized assembly-qualified type
        /// name. The total, which is also the return value, counts each prefix but not itself. For
        /// example, a name serializing to 20 bytes gives a 24-byte entry and adds 28.
        /// </summary>
        public static async Task<int> WriteTablesDefinitionAsync(IStorageStream stream, Dictionary<Type, int> tablesId,
            Serializer serializer)
        {
            var ret = 0;

            var tableInfos = new List<List<byte>>(tablesId.Count);

            foreach (var tableId in tablesId)
            {
                var info = new List<byte>(BitConverter.GetBytes(tableId.Value));
                info.AddRange(await serializer.SerializeAsync(tableId.Key.AssemblyQualifiedName).ConfigureAwait(false));
                tableInfos.Add(info);

                ret += 4 + info.Count; //4 for length of custom data, rest - table id and serialized name
            }

            await WriteAsync(stream, ret).ConfigureAwait(false);  //tables info length

            foreach (var tableInfo in tableInfos)
                await WriteCustomDataAsync(stream, tableInfo.ToArray()).ConfigureAwait(false);

            return ret;
        }

        /// <summary>
        /// Every value here is a 4-byte int, and the return includes the leading count. For
        /// example, one table with two references writes 4 + 4 + 4 + 8 = 20 bytes.
        /// </summary>
        public static async Task<int> WriteTablesReferencesAsync(IStorageStream stream,
            Dictionary<int, List<int>> tablesReferences)
        {
            var ret = 4;
            await WriteAsync(stream, tablesReferences.Count).ConfigureAwait(false);

            foreach (var table in tablesReferences)
            {
                await WriteAsync(stream, table.Key).ConfigureAwait(false);
                ret += 4;
                await WriteAsync(stream, table.Value.Count).ConfigureAwait(false);
                ret += 4;

                foreach (var reference in table.Value)
                {
                    await WriteAsync(stream, reference).ConfigureAwait(false);
                    ret += 4;
                }
            }

            return ret;
        }

        /// <summary>
        /// The return counts 17 bytes per entry: a type byte, then 8 for the offset and 8 for the
        /// length, plus 4 for the leading count.
        /// </summary>
        public static async Task<int> WriteUnusedSpacesAsync(IStorageStream stream, IEnumerable<UnusedSpace> unusedSpaces)
        {
            await WriteAsync(stream, unusedSpaces.Count()).ConfigureAwait(false);   //the amount of unused spaces
            var ret = 4;

            foreach (var unusedSpace in unusedSpaces)
            {
                await stream.WriteByteAsync((byte)unusedSpace.UnusedSpaceType).ConfigureAwait(false);    //unused space mode

                ret += 1;
                await WriteAsync(stream, unusedSpace.Offset).ConfigureAwait(false);     //offset of unused space

                ret += 8;
                await WriteAsync(stream, unusedSpace.Length).ConfigureAwait(false);     //length of unused space

                ret += 8;
            }

            return ret;
        }

        /// <summary>
        /// An empty array writes only a zero length prefix.
        /// </summary>
        public static async Task WriteCustomDataAsync(IStorageStream stream, byte[] data)
        {
            await WriteAsync(stream, data.Length).ConfigureAwait(false);    //length of custom data in bytes
            await stream.WriteAsync(data, 0, data.Length).ConfigureAwait(false);
        }

        /// <summary>
        /// The record is 21 bytes: a 0 byte, the table id, the key value and the data offset.
        /// </summary>
        public static async Task WritePrimaryKeyAsync(IStorageStream stream, int tableId, long value, long dataOffset,
            IndexCache keysCache)
        {
            if (stream.Position != stream.Length) stream.Seek(stream.Length);

            byte active = 0;
            await stream.WriteByteAsync(active).ConfigureAwait(false);
            await WriteAsync(stream, tableId).ConfigureAwait(false);
            await WriteAsync(stream, value).ConfigureAwait(false);

            // The cache receives the position of the data-offset field, not the record's start.
            long recordOffset = stream.Position;
            await WriteAsync(stream, dataOffset).ConfigureAwait(false);

            if (keysCache != null)
                keysCache.StorePrimaryKey(tableId, value, recordOffset, dataOffset);
        }

        /// <summary>
        /// This record leads with a 1 byte, where primary key records lead with 0. It then holds
        /// two 4-byte ids, two 8-byte key values and two 8-byte offsets, 41 bytes in all.
        /// </summary>
        public static async Task WriteForeignKeyAsync(IStorageStream stream, int parentTableId, int childTableId, long parentPrimaryKeyValue,
            long childPrimaryKeyValue, long parentOffset, long childOffset, IndexCache keysCache)
        {
            if (stream.Position != stream.Length) stream.Seek(stream.Length);

            byte active = 1;
            await stream.WriteByteAsync(active).ConfigureAwait(false);
            await WriteAsync(stream, parentTableId).ConfigureAwait(false);
            await WriteAsync(stream, childTableId).ConfigureAwait(false);
            await WriteAsync(stream, parentPrimaryKeyValue).ConfigureAwait(false);
            await WriteAsync(stream, childPrimaryKeyValue).ConfigureAwait(false);

            // This marks the position of the parentOffset field, with childOffset 8 bytes later.
            long recordOffset = stream.Position;
            await WriteAsync(stream, parentOffset).ConfigureAwait(false);
            await WriteAsync(stream, childOffset).ConfigureAwait(false);

            if (keysCache != null)
                keysCache.StoreForeignKey(new ForeignKey(parentTableId, childTableId, parentPrimaryKeyValue,
                    childPrimaryKeyValue, parentOffset, childOffset), recordOffset);
        }


        /// <summary>
        /// This writes zero bytes, and a negative length throws when the array is allocated.
        /// </summary>
        public static Task WritePaddingAsync(IStorageStream stream, int length)
        {
            return stream.WriteAsync(new byte[length], 0, length);
        }

        /// <summary>
        /// Arguments of type int bind to this overload rather than widening to the long one, so
        /// counts and ids take 4 bytes.
        /// </summary>
        private static Task WriteAsync(IStorageStream stream, int value)
        {
            return stream.WriteAsync(BitConverter.GetBytes(value), 0, 4);
        }
    }
}
