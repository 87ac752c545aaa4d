/*
 * Provides an in-memory implementation of the storage stream interface backed by one MemoryStream,
 * a set of static helpers that forward to framework calls (time difference, method visibility,
 * string search, array assignment, enumeration, byte conversion, serializer type lookup), and a
 * Table class holding a type, its fields and index names. Reads and writes share one position, so
 * data written must be followed by Seek(0) before it can be read back.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TortaliaSoftware.SerializationWinRT;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;
namespace TortaliaSoftware.Indexing {
internal sealed class MemoryStorageStream : IStorageStream, IDisposable {
    private readonly MemoryStream stream = new MemoryStream();
    public Task WriteAsync(byte[] buffer, int offset, int count) {
        return stream.WriteAsync(buffer, offset, count);
    }
    /// <summary>
    /// Returns the count actually read, which can be less than count and is 0 once the position is
    /// at the end.
    /// </summary>
    public async Task<int> ReadAsync(byte[] buffer, int offset, int count) {
        int bytesRead = await stream.ReadAsync(buffer, offset, count).ConfigureAwait(false);
        return bytesRead;
    }
    public Task FlushAsync() {
        return stream.FlushAsync();
    }
    /// <summary>
    /// The position is absolute from the start, so Seek(0) rewinds for reading after a write.
    /// </summary>
    public void Seek(long position) {
        stream.Seek(position, SeekOrigin.Begin);
    }
    public Task WriteByteAsync(byte value) {
        return stream.WriteAsync(new byte[] { value }, 0, 1);
    }
    /// <summary>
    /// At the end of the stream nothing is read and the returned byte is 0, the same as a stored
    /// zero byte.
    /// </summary>
    public async Task<byte> ReadByteAsync() {
        byte[] buffer = new byte[1];
        await stream.ReadAsync(buffer, 0, 1).ConfigureAwait(false);
        return buffer[0];
    }
    /// <summary>
    /// ToArray copies the whole content regardless of Position and leaves Position unchanged.
    /// </summary>
    public Task<byte[]> ReadAllBytesAsync() {
        var bytes = stream.ToArray();
        return Task.FromResult(bytes);
    }
    public long Position => stream.Position;
    public long Length => stream.Length;
    public void Dispose() {
        stream.Dispose();
    }
    [System.Security.SecuritySafeCriticalAttribute]
    internal static TimeSpan ComputeDuration(DateTime end, DateTime start, int key1, short key2) {
        return end - start;
    }
    [System.Security.SecuritySafeCriticalAttribute]
    internal static bool IsMethodPublic<T0>(T0 method, char key1, char key2) where T0 : MethodBase {
        return method.IsPublic;
    }
    [System.Security.SecuritySafeCriticalAttribute]
    internal static int IndexOfText<T0, T1>(T1 text, T0 value, int startIndex, short key1, short key2) where T0 : class where T1 : class {
        return ((string)(object)text).IndexOf((string)(object)value, startIndex);
    }
    [System.Security.SecuritySafeCriticalAttribute]
    internal static bool EndsWithText<T0, T1>(T0 text, T1 value, char key1, char key2) where T0 : class where T1 : class {
        return ((string)(object)text).EndsWith((string)(object)value);
    }
    [System.Security.SecuritySafeCriticalAttribute]
    internal static void ObserveResult(ref TaskAwaiter awaiter, short key1, int key2) {
        // GetResult rethrows the exception of a faulted task.
        awaiter.GetResult();
    }
    [System.Security.SecuritySafeCriticalAttribute]
    internal static Type ResolveType<T0, T1>(T0 typeName, T1 assemblyName, short key1, int key2) where T0 : class where T1 : class {
        return Serializer.GetCustomType((string)(object)typeName, (string)(object)assemblyName);
    }
    [System.Security.SecuritySafeCriticalAttribute]
    internal static void SetArrayValue<T0, T1>(T0 array, T1 value, int[] indices, short key1, char key2) {
        ((Array)(object)array).SetValue((object)value, indices);
    }
    [System.Security.SecuritySafeCriticalAttribute]
    internal static IEnumerator GetEnumeratorOf<T0>(T0 source, short key1, char key2) {
        return ((IEnumerable)(object)source).GetEnumerator();
    }
    [System.Security.SecuritySafeCriticalAttribute]
    internal static byte[] GetBytesOf(long value, char key1, char key2) {
        // Always 8 bytes, in the machine's byte order.
        return BitConverter.GetBytes(value);
    }
}
}
namespace TortaliaSoftware.NinjaWinRTDatabase {
public sealed class Table {
    private Type tableType;
    private System.Collections.Generic.List<string> indices;
    /// <summary>
    /// Fields reads and replaces the list held inside this container.
    /// </summary>
    private SchemaClass.FieldListContainer fieldList = new SchemaClass.FieldListContainer();
    public Type TableType { get { return tableType; } set { tableType = value; } }
    public System.Collections.Generic.List<Field> Fields { get { return fieldList.fields; } set { this.fieldList.fields = value; } }
    public System.Collections.Generic.List<string> Indices { get { return indices; } set { indices = value; } }
}
}
