using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.SerializationWinRT;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Helpers for deserializing the database files
    /// </summary>
    static class NinjaReader
    {
        /// <summary>
        /// Primary key length in bytes
        /// </summary>
        private const int _primaryKeyLength = 20;
        /// <summary>
        /// Foreign key length in bytes
        /// </summary>
        private const int _foreignKeyLength = 40;

        /// <summary>
        /// Gets next int (4 bytes) from the stream
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static async Task<int> ReadIntAsync(IStorageStream stream)
        {
            // Checks the bytes remaining before reading, so a truncated file throws
            // EndOfStreamException instead of decoding a partly filled buffer.
            if (stream.Position + sizeof(Int32) > stream.Length) throw new EndOfStreamException();

            var buffer = new byte[sizeof(Int32)];
            await stream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
            // BitConverter uses the machine byte order, so the file is read in the same order the
            // writing machine used.
            return BitConverter.ToInt32(buffer, 0);
        }

        /// <summary>
        /// Gets next long (8 bytes) from the stream
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static async Task<long> ReadLongAsync(IStorageStream stream)
        {
            if (stream.Position + sizeof(Int64) > stream.Length) throw new EndOfStreamException();

            var buffer = new byte[sizeof(Int64)];
            await stream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
            return BitConverter.ToInt64(buffer, 0);
        }

        /// <summary>
        /// Computes length of custom data serialized chunk
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static async Task<int> ReadCustomDataLengthAsync(IStorageStream stream)
        {
            //Computed from reading one 4 bytes int a custom data length
            var computedLength = await ReadIntAsync(stream).ConfigureAwait(false);
            // The result counts the 4-byte prefix as well, e.g. a prefix holding 12 gives 16, the
            // full size of the chunk on disk.
            return sizeof(int) + computedLength;
        }

        /// <summary>
        /// Deserializes shared indices file and loads all primary and foreign keys
        /// </summary>
        /// <param name="indexStream"></param>
        /// <param name="primaryKeyReader"></param>
        /// <param name="foreignKeyReader"></param>
        public static async Task ReadIndicesAsync(IStorageStream indexStream, 
            Func<IStorageStream, Task<bool>> primaryKeyReader,
            Func<IStorageStream, Task<bool>> foreignKeyReader)
        {
            var length = indexStream.Length;
            var shouldContinue = true;
            
            // Stops at the end of the stream, or as soon as a callback returns false.
            while (indexStream.Position < length && shouldContinue)
            {
                var key = await indexStream.ReadByteAsync().ConfigureAwait(false);
                switch (key)
                {
                    // Tag byte 0 marks a primary key record; any tag other than 0 or 1 is consumed
                    // alone and the loop reads the next byte as a tag.
                    case 0:
                        {
                            var start = indexStream.Position;
                            if (primaryKeyReader != null) shouldContinue = await primaryKeyReader(indexStream).ConfigureAwait(false);
                            // Seeking from the saved start skips exactly one fixed-size primary
                            // key record, whether the callback read all of it, part of it or none,
                            // or was null.
                            indexStream.Seek(start + _primaryKeyLength);
                            break;
                        }
                    case 1:
                        {
                            var start = indexStream.Position;
                            if (foreignKeyReader != null) shouldContinue = await foreignKeyReader(indexStream).ConfigureAwait(false);
                            // Foreign key records are 40 bytes, so the next record starts at start
                            // + 40 regardless of what the callback consumed.
                            indexStream.Seek(start + _foreignKeyLength);
                            break;
                        }
                }

            }
        }

        /// <summary>
        /// Reads tables definition (ids and names) from stream
        /// </summary>
        /// <param name="stream"></param>
        public static async Task<int> ReadTablesDefinitionAsync(IStorageStream stream, Dictionary<Type, int> tablesId, 
            Serializer serializer)
        {
            // The map is rebuilt from scratch, so entries left from an earlier open never survive.
            tablesId.Clear();

            var tablesDefinitionLength = await ReadIntAsync(stream).ConfigureAwait(false);
            ValidateRange("ReadTablesDefinitionAsync", "tablesDefinitionLength", tablesDefinitionLength);
            
            // The length prefix counts only the entries that follow it, so the loop stops at the
            // end of this section.
            var chunkStopPosition = stream.Position + tablesDefinitionLength;

            while (stream.Position < chunkStopPosition)
            {
                var customDataBuffer = await NinjaReader.ReadCustomDataAsync(stream).ConfigureAwait(false);
                
                //Each data with custom type [1..N] contains [0..4] byte representing type ID, [5..N] bytes of serialized data
                var customDataLength = customDataBuffer.Length - 4;
                // A chunk shorter than the 4-byte type ID gives a negative length here and is
                // rejected before the array is allocated.
                ValidateRange("ReadTablesDefinitionAsync", "customDataLength", customDataLength);
                var customTypeData = new byte[customDataLength];
                Array.Copy(customDataBuffer, 4, customTypeData, 0, customTypeData.Length);

                //Build type from fullQualifiedTypename
                var typeName = await serializer.DeserializeAsync<string>(customTypeData).ConfigureAwait(false);
                var type = Serializer.GetCustomType(typeName, "Cannot open database, missing type. Do an ExportSchema or include the following business class in your project: {0}");

                // The first 4 bytes of the chunk hold the table ID. Add throws if two entries name
                // the same type.
                tablesId.Add(type, BitConverter.ToInt32(customDataBuffer, 0));
            }

            // Returns the section length without its own 4-byte prefix, unlike
            // ReadTablesReferencesAsync, which counts its prefix.
            return tablesDefinitionLength;
        }

        /// <summary>
        /// Reads tables references (which tables are required for my class)
        /// </summary>
        /// <param name="stream"></param>
        public static async Task<int> ReadTablesReferencesAsync(IStorageStream stream,
            Dictionary<int, List<int>> tablesReferences)
        {
            tablesReferences.Clear();

            //Labels count
            int labelsCount = await ReadIntAsync(stream).ConfigureAwait(false);
            // Counts every byte consumed, starting with the 4-byte label count, so callers can
            // advance past the section.
            int bytesReaded = sizeof(int);

            //Key
            for (int n = 0; n < labelsCount; n++)
            {
                var labelsInFileId = await ReadIntAsync(stream).ConfigureAwait(false);
                bytesReaded += sizeof(int);

                //Tables list
                var references = new List<int>();

                var referencesCount = await ReadIntAsync(stream).ConfigureAwait(false);
                bytesReaded += sizeof(int);

                // A zero or negative count leaves an empty list for this label.
                for (int i = 0; i < referencesCount; i++)
                {
                    //Single value
                    var reference = await ReadIntAsync(stream).ConfigureAwait(false);
                    references.Add(reference);
                    bytesReaded += sizeof(int);
                }

                // Assigning by index lets a repeated label ID replace the earlier list instead of
                // throwing.
                tablesReferences[labelsInFileId] = references;
            }

            return bytesReaded;
        }

        /// <summary>
        /// Reads unused spaces tuple (length and spaces array)
        /// </summary>
        /// <param name="stream"></param>
        public static async Task<Tuple<int, List<UnusedSpace>>> ReadUnusedSpacesAsync(IStorageStream stream)
        {
            //Unused places
            List<UnusedSpace> spaces = new List<UnusedSpace>();

            //Read length
            int arrayLength = await ReadIntAsync(stream).ConfigureAwait(false);
            // Each entry takes 17 bytes: 1 type byte and two 8-byte longs. For example, 3 entries
            // give 4 + 3 * 17 = 55.
            int readed = sizeof(int);

            //Read contents
            for (int i = 0; i < arrayLength; i++)
            {
                var type = (SpaceType)await stream.ReadByteAsync().ConfigureAwait(false);
                readed += sizeof(byte);

                var address = await ReadLongAsync(stream).ConfigureAwait(false);
                readed += sizeof(long);

                var length = await ReadLongAsync(stream).ConfigureAwait(false);
                readed += sizeof(long);

                spaces.Add(new UnusedSpace(type, address, length));
            }

            return Tuple.Create(readed, spaces);
        }

        /// <summary>
        /// Loads custom data unit = {id, type, bytes}
        /// </summary>
        /// <param name="stream"></param>
        public static async Task<byte[]> ReadCustomDataAsync(IStorageStream stream)
        {
            //Read whole chunk
            int chunklen = await ReadIntAsync(stream).ConfigureAwait(false);
            ValidateRange("ReadCustomDataAsync", "chunklen", chunklen);
            // Checked before allocating, so a corrupt length past the end of the file throws
            // instead of allocating and reading short.
            if (stream.Position + chunklen > stream.Length) throw new EndOfStreamException();

            var chunk = new byte[chunklen];
            await stream.ReadAsync(chunk, 0, chunklen).ConfigureAwait(false);

            return chunk;
        }

        private static void ValidateRange(string procedure, string variable, int value)
        {
            // Zero is allowed; only negative values are rejected.
            if (value < 0)
            {
                var message = string.Format("Value of {0} is less than zero ({1}) in {2}", variable,
                    value, procedure);

                throw new ArgumentOutOfRangeException(message);
            }
        }
    }
}
