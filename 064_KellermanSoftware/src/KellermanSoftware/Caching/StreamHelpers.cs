using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.SerializationWinRT;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Helper methods for asynchronous reads from storage
    /// </summary>
  internal static partial class StreamHelpers
  {
    /// <summary>
    /// Read a four byte int from storage asynchronously
    /// </summary>
    /// <param name="storageStream"></param>
    /// <returns></returns>
    public static async Task<int> ReadInt32Async(IStorageStream storageStream)
    {
        // Checks room before reading so a truncated file fails with EndOfStreamException instead
        // of decoding a partly filled buffer.
        if (storageStream.Position + 4L > storageStream.Length)
            throw new System.IO.EndOfStreamException();

        byte[] intData = new byte[4];
        await storageStream.ReadAsync(intData, 0, intData.Length).ConfigureAwait(false);
        int result = LockedSession.ReadInt32(intData, 0, '\u0186', 478);
        return result;
    }

    /// <summary>
    /// Read an eight byte long from storage asynchronously
    /// </summary>
    /// <param name="storageStream"></param>
    /// <returns></returns>
    public static async Task<long> ReadInt64Async(IStorageStream storageStream)
    {
        if (storageStream.Position + 8L > storageStream.Length)
            throw new System.IO.EndOfStreamException();

        byte[] intData = new byte[8];
        await storageStream.ReadAsync(intData, 0, intData.Length).ConfigureAwait(false);
        long result = IgnoreColumnAttribute.ReadInt64(intData, 0, 131, 182);
        return result;
    }

    /// <summary>
    /// Read the bytes for an object from storage asynchronously
    /// </summary>
    /// <param name="storageStream"></param>
    /// <returns></returns>
    public static async Task<byte[]> ReadBytesAsync(IStorageStream storageStream)
    {
        int objectLength = await ReadInt32Async(storageStream).ConfigureAwait(false);
        // A negative length or one reaching past the end is rejected before the buffer is
        // allocated.
        if (objectLength < 0 || storageStream.Position + (long)objectLength > storageStream.Length)
            throw new System.IO.EndOfStreamException();

        byte[] objectBytes = new byte[objectLength];
        await storageStream.ReadAsync(objectBytes, 0, objectLength).ConfigureAwait(false);
        return objectBytes;
    }

    /// <summary>
    /// Read an int from storage and add the size of the int to it
    /// </summary>
    /// <param name="storageStream"></param>
    /// <returns></returns>
    public static async Task<int> ReadIntPairSumAsync(IStorageStream storageStream)
    {
        // Gives the length of a length-prefixed block including its own four byte prefix.
        return 4 + await ReadInt32Async(storageStream).ConfigureAwait(false);
    }

    /// <summary>
    /// Walk the marked sections of a storage and hand each one to a reader
    /// </summary>
    /// <param name="storageStream">Any readable stream based storage that supports the BaseStorage API</param>
    /// <param name="firstReader">Reader for sections marked with 0, the walk stops when it returns false</param>
    /// <param name="secondReader">Reader for sections marked with 1, the walk stops when it returns false</param>
    /// <returns></returns>
    public static async Task ReadConditionalAsync(IStorageStream storageStream, Func<IStorageStream, Task<bool>> firstReader, Func<IStorageStream, Task<bool>> secondReader)
    {
        // Length is taken once before the walk; readers are expected not to grow the stream.
        long length = storageStream.Length;
        bool hasRecords = true;

        // A section marker is a single byte; bytes other than 0 or 1 are consumed and skipped one
        // at a time, so unknown bytes between sections are passed over.
        while (storageStream.Position < length && hasRecords)
        {
            byte symbol = await storageStream.ReadByteAsync().ConfigureAwait(false);

            if (symbol == 0)
            {
                //Save the position
                long currentPos = storageStream.Position;

                if (firstReader != null)
                    hasRecords = await firstReader(storageStream).ConfigureAwait(false);

                //Skip past the section
                storageStream.Seek(currentPos + 20L);
            }
            else if (symbol == 1)
            {
                //Save the position
                long currentPos = storageStream.Position;

                if (secondReader != null)
                    hasRecords = await secondReader(storageStream).ConfigureAwait(false);

                //Skip past the section
                storageStream.Seek(currentPos + 40L);
            }
        }
    }

    /// <summary>
    /// Load the table of types and their ids from storage
    /// </summary>
    /// <param name="storageStream">Any readable stream based storage that supports the BaseStorage API</param>
    /// <param name="typeTable"></param>
    /// <param name="serializer"></param>
    /// <returns>The length of the table</returns>
    public static async Task<int> ReadTypeMapAsync(IStorageStream storageStream, Dictionary<Type, int> typeTable, Serializer serializer)
    {
        typeTable.Clear();

        int keyTableHeaderlength = await ReadInt32Async(storageStream).ConfigureAwait(false);
        ThrowIfNegative(MemoryStorage.DecodeString(12, 1, 1902417479), BaseStorage.ResolveCachedName(586853036, '\u00C3', 7, 4), keyTableHeaderlength);

        //Use the length of the header to do the search
        long endTablePtr = storageStream.Position + keyTableHeaderlength;

        while (storageStream.Position < endTablePtr)
        {
            byte[] objectBytes = await ReadBytesAsync(storageStream).ConfigureAwait(false);
            // Each block holds a four byte id followed by the serialized type name, so a block
            // shorter than 4 bytes makes this length negative and the allocation throws.
            byte[] nameBytes = new byte[objectBytes.Length - 4];
            Array.Copy(objectBytes, 4, nameBytes, 0, nameBytes.Length);

            string typeName = await serializer.DeserializeAsync<string>(nameBytes).ConfigureAwait(false);
            Type type = RecordKey.ResolveCustomType<string, string>(typeName, CacheStore.DecodeString(5, 593056030, null, null), 828, '\u0378');
            // Add throws on a duplicate type, so the table must list each type once; it was
            // cleared first so a reload does not collide with earlier entries.
            typeTable.Add(type, LockedSession.ReadInt32(objectBytes, 0, '\u02FF', 679));
        }

        // The returned value excludes the four length bytes; callers that need the full size must
        // add 4, as ReadIntPairSumAsync does for a bare length.
        return keyTableHeaderlength;
    }

    /// <summary>
    /// Load the index lookup from storage
    /// </summary>
    /// <param name="storageStream">Any readable stream based storage that supports the BaseStorage API</param>
    /// <param name="indexLookup"></param>
    /// <returns>The number of bytes read</returns>
    public static async Task<int> ReadIntListMapAsync(IStorageStream storageStream, Dictionary<int, List<int>> indexLookup)
    {
        indexLookup.Clear();

        int groupCount = await ReadInt32Async(storageStream).ConfigureAwait(false);
        // Starts at 4 to count the group count itself; each group then adds 8 for its key and
        // record count plus 4 per key, so one group with 3 keys gives 4 + 8 + 12 = 24.
        int loadedSize = 4;

        // A zero or negative group count reads nothing more and yields an empty lookup of size 4.
        for (int groupIndex = 0; groupIndex < groupCount; groupIndex++)
        {
            int key = await ReadInt32Async(storageStream).ConfigureAwait(false);
            loadedSize += 4;

            List<int> referencedKeys = new List<int>();
            int numRecords = await ReadInt32Async(storageStream).ConfigureAwait(false);
            loadedSize += 4;

            for (int x = 0; x < numRecords; x++)
            {
                int primaryKey = await ReadInt32Async(storageStream).ConfigureAwait(false);
                referencedKeys.Add(primaryKey);
                loadedSize += 4;
            }

            // Indexing rather than Add lets a repeated key replace the earlier group instead of
            // throwing.
            indexLookup[key] = referencedKeys;
        }

        return loadedSize;
    }

    /// <summary>
    /// Load the cache entries from storage
    /// </summary>
    /// <param name="storageStream">Any readable stream based storage that supports the BaseStorage API</param>
    /// <returns>The number of bytes read and the entries</returns>
    public static async Task<Tuple<int, List<FileSpan>>> ReadTupleAsync(IStorageStream storageStream)
    {
        List<FileSpan> cache = new List<FileSpan>();

        int count = await ReadInt32Async(storageStream).ConfigureAwait(false);
        // Each entry is 1 kind byte plus two eight byte values, 17 bytes, so two entries give 4 +
        // 34 = 38.
        int loadedSize = 4;

        for (int index = 0; index < count; index++)
        {
            byte symbol = await storageStream.ReadByteAsync().ConfigureAwait(false);
            // The byte is cast without checking that it names a defined FieldType.
            FieldType kind = (FieldType)symbol;
            loadedSize++;

            long id = await ReadInt64Async(storageStream).ConfigureAwait(false);
            loadedSize += 8;

            long value = await ReadInt64Async(storageStream).ConfigureAwait(false);
            loadedSize += 8;

            cache.Add(new FileSpan(kind, id, value));
        }

        return Tuple.Create(loadedSize, cache);
    }

    /// <summary>
    /// Throw when a value read from storage is negative
    /// </summary>
    private static void ThrowIfNegative(string paramName, string description, int value)
    {
        if (value >= 0)
            return;

        string message = SqlScriptBuilder.FormatText<object, string, object, object>(BaseStorage.ResolveCachedName(586853016, '\u00FA', 8, value), description, (object)value, paramName, 138, 255);
        throw new ArgumentOutOfRangeException(message);
    }
  }
}
