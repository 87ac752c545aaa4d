// Types and members the 064 files use and that neither 064 nor 050 holds, written from their callers.
using System.Collections.Generic;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase;
using KellermanSoftware.NinjaWinRTDatabase.Indices;

namespace KellermanSoftware.Caching
{
    /// <summary>Kind of a span of the data file, the key of the space lists (EntryCache).</summary>
    internal enum FieldType : byte
    {
        Free,
        Allocated,
        IndexFree,
        Padding,
        // The free and padding spans under the names the in-place rewrites of a record use.
        ResuableStorage = Free,
        UsedStorage = Padding,
        // A span written inside a transaction: one kind under the names its writer (Uncommitted), its
        // resizers (UsedStorageInTransaction), the frees of rows rewritten or deleted in it (Value, Row)
        // and the rollback (Allocated) use.
        Uncommitted = Allocated,
        UsedStorageInTransaction = Allocated,
        Row = Allocated,
        Value = Allocated
    }
}

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>The file-version byte at offset 9 of the data file.</summary>
    internal enum ColumnCache : byte
    {
        None = 0,
        Disabled = 1
    }
}

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    /// <summary>Type code of an index value (byte 1 of a serialized index key).</summary>
    internal enum DbColumnType : byte
    {
        Boolean, Byte, Char, Decimal, Double, Single, Int16, Int32, Int64, SByte, String,
        UInt16, UInt32, UInt64, DateTime, TimeSpan, Guid, Uri, Enum
    }
}

namespace KellermanSoftware.NinjaWinRTDatabase.Storages
{
    /// <summary>Base of the storages: copies one storage stream into another.</summary>
    public abstract class BaseStorage
    {
        public async Task CopyStreamAsync(IStorageStream input, IStorageStream output)
        {
            byte[] buffer = new byte[81920];
            int read;
            while ((read = await input.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                await output.WriteAsync(buffer, 0, read).ConfigureAwait(false);
        }

        /// <summary>The index table of a database, as IndexManager holds it.</summary>
        internal sealed class TableIndexContext
        {
            internal List<TableIndex> Indices;
            internal NinjaDbPro Database;
        }

        // Hidden strings: the decoders exist nowhere; a stable token from the call's arguments.
        internal static string ResolveCachedName(int id, char marker, int a, int b)
        {
            return "~" + id + "." + (int)marker + "." + a + "." + b;
        }

        internal static string ResolveCachedLabel(int a, int id, int b)
        {
            return "~" + id + "." + a + "." + b;
        }
    }
}

namespace KellermanSoftware.NinjaWinRTDatabase.Attributes
{
    public sealed partial class MaxLengthAttribute
    {
        /// <summary>The object LockedSession locks on.</summary>
        internal sealed class LengthState
        {
            internal object LockThis;
        }
    }
}

// Hidden strings: these decoders exist nowhere; each returns a stable token from its call's arguments.
namespace KellermanSoftware.NinjaWinRTDatabase.Attributes
{
    public sealed partial class DefaultValueAttribute
    {
        internal static string DecodeString(int a, char marker, int id, object b) { return "~" + id + "." + (int)marker + "." + a; }
    }

    public sealed partial class NotNullAttribute
    {
        internal static string DecodeText(int a, int id, object b) { return "~" + id + "." + a; }
    }

    public sealed partial class RequiredAttribute
    {
        internal static string DecodeValue(int a, int id, object b) { return "~" + id + "." + a; }
    }

    public sealed partial class MaxLengthAttribute
    {
        internal static string DecodeString(object b, int a, int id) { return "~" + id + "." + a; }
    }
}

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class Field
    {
        internal static string DecodeString(object b, int a, int id) { return "~" + id + "." + a; }
    }

    /// <summary>050's decoder host of this name (the product names of the licence check)</summary>
    internal static class ExpiringCache
    {
        internal static string ReadTableString(int a, object b, int id, object c) { return "~" + id + "." + a; }
    }
}

namespace KellermanSoftware.NinjaWinRTDatabase.Storages
{
    public sealed partial class MemoryStorage
    {
        internal static string DecodeString(int a, int b, int id) { return "~" + id + "." + a + "." + b; }
    }
}

namespace KellermanSoftware.Caching
{
    internal sealed partial class CacheStore
    {
        // One caller formats a cache key with this value (BuildKeyText), so the token keeps the two
        // format items of that call; the keys of different records then stay distinct.
        internal static string DecodeString(int a, int id, object b, object c) { return "~" + id + "." + a + "/{0}/{1}"; }
    }
}

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>The library's messages; callers name it also Resources, ErrorLibrary, NinjaExceptions and Constants.</summary>
    internal static class ExceptionLibrary
    {
        internal const string ArgumentCanNotBeNull = "Argument can not be null";
        internal const string CannotChangeStorageBecauseDatabaseOpen = "The storage can not be changed while the database is open";
        internal const string DatabaseMustBeOpenFirst = "The database must be opened first";
        internal const string IndexNotEnabled = "Index {0} is not a full text index";
        internal const string IndexPaddingParameter = "IndexPadding";
        internal const string KeyValueChanged = "The primary key value changed";
        internal const string NotOpen = "The database is open; close it first";
        internal const string TransactionOpenOnOpen = "No bulk operation is open";
        internal const string NoNegativeValue = "{0} can not be negative: {1}";
        internal const string PackOperationDataLengthZero = "Pack found a record with no data";
        internal const string RollbackBulkOperationalFailed = "Rollback of the bulk operation failed: {0}";
    }
}

// Call proxies the files call and that exist nowhere, written like the ones that do (SchemaClass.SetKeySize,
// RecordKey.IsAssignableType): each makes its call when key1 XOR key2 gives the value its callers pass. Where two
// proxies stand under one name, the value tells them apart.
namespace KellermanSoftware.NinjaWinRTDatabase.Attributes
{
    public sealed partial class CaptionAttribute
    {
        internal static byte[] DecryptBytesWithKey(KellermanSoftware.SerializationWinRT.Encryptor encryptor, byte[] data, string password, int key1, int key2)
        {
            return ((key1 ^ key2) - 13) == 0 ? encryptor.DecryptBytes(data, password) : data;
        }
    }

    public sealed partial class DefaultValueAttribute
    {
        internal static void SetSalt(KellermanSoftware.SerializationWinRT.Encryptor encryptor, string salt, int key1, int key2)
        {
            if (((key1 ^ key2) - 111) == 0)
                encryptor.Salt = salt;
        }

        internal static bool StringMatches(string value, string other, int key1, int key2)
        {
            if (((key1 ^ key2) - 74) == 0)
                return value == other;
            if (((key1 ^ key2) - 75) == 0)
                return value.EndsWith(other, System.StringComparison.Ordinal);
            return false;
        }

        internal static void DisposeStream<T0>(T0 stream, int key1, int key2) where T0 : System.IO.Stream
        {
            if (((key1 ^ key2) - 117) == 0)
                stream.Dispose();
        }
    }

    public sealed partial class IgnoreColumnAttribute
    {
        internal static long ReadInt64(byte[] bytes, int index, int key1, int key2)
        {
            return ((key1 ^ key2) - 53) == 0 ? System.BitConverter.ToInt64(bytes, index) : 0L;
        }

        internal static System.Reflection.TypeInfo ToTypeInfo<T0>(T0 type, int key1, int key2) where T0 : System.Type
        {
            return ((key1 ^ key2) - 125) == 0 ? System.Reflection.IntrospectionExtensions.GetTypeInfo(type) : null;
        }
    }

    public sealed partial class NotNullAttribute
    {
        internal static Task FlushStreamAsync<T0>(T0 stream, int key1, int key2) where T0 : System.IO.Stream
        {
            return ((key1 ^ key2) - 96) == 0 ? stream.FlushAsync() : Task.FromResult(0);
        }
    }

    public sealed partial class RequiredAttribute
    {
        internal static string GetMemberName<T0>(T0 member, int key1, int key2) where T0 : System.Reflection.MemberInfo
        {
            return ((key1 ^ key2) - 114) == 0 ? member.Name : null;
        }
    }
}

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    public abstract partial class BaseIndex
    {
        internal static byte[] EncryptWithKey(KellermanSoftware.SerializationWinRT.Encryptor encryptor, byte[] data, string password, int key1, int key2)
        {
            return ((key1 ^ key2) - 115) == 0 ? encryptor.EncryptBytes(data, password) : data;
        }
    }
}

namespace KellermanSoftware.NinjaWinRTDatabase.Storages
{
    public sealed partial class LocalFileStorage
    {
        internal static string FlushWriter(System.Type type, int key1, int key2)
        {
            return ((key1 ^ key2) - 44) == 0 ? type.Name : null;
        }
    }

    public sealed partial class MemoryStorage
    {
        internal static double GetDurationMilliseconds(ref System.TimeSpan span, int key1, int key2)
        {
            return ((key1 ^ key2) - 124) == 0 ? span.TotalMilliseconds : 0d;
        }
    }
}

namespace KellermanSoftware.Caching
{
    internal sealed partial class CacheStore
    {
        /// <summary>Adds the span its caller hands in, which GetDurationMilliseconds gives in milliseconds.</summary>
        internal static System.DateTime AddMinutesTo(ref System.DateTime time, double milliseconds, int key1, int key2)
        {
            return ((key1 ^ key2) - 124) == 0 ? time.AddMilliseconds(milliseconds) : time;
        }
    }

    internal sealed partial class EntryCache
    {
        internal static long StreamLength<T0>(T0 stream, int key1, int key2) where T0 : System.IO.Stream
        {
            if (((key1 ^ key2) - 85) == 0)
                return stream.Position;
            return ((key1 ^ key2) - 86) == 0 ? stream.Length : 0L;
        }
    }

    internal sealed partial class IndexManager
    {
        internal static void ReleaseResources(object lockObject, int key1, int key2)
        {
            if (((key1 ^ key2) - 114) == 0)
                System.Threading.Monitor.PulseAll(lockObject);
        }

        internal static void ReleaseResources<T0>(T0 owner, int key1, int key2)
        {
            if (((key1 ^ key2) - 115) == 0)
                System.GC.SuppressFinalize(owner);
        }
    }

    internal sealed partial class LockedSession
    {
        internal static int ReadInt32(byte[] bytes, int index, int key1, int key2)
        {
            return ((key1 ^ key2) - 88) == 0 ? System.BitConverter.ToInt32(bytes, index) : 0;
        }

        internal static byte[] ToByteArray<T0>(T0 stream, int key1, int key2) where T0 : System.IO.MemoryStream
        {
            return ((key1 ^ key2) - 110) == 0 ? stream.ToArray() : null;
        }
    }

    internal sealed partial class RandomAccessStreamAdapter
    {
        internal static System.TimeSpan SubtractTimes(System.DateTime time, System.DateTime other, int key1, int key2)
        {
            return ((key1 ^ key2) - 30) == 0 ? time - other : System.TimeSpan.Zero;
        }
    }

    internal sealed partial class SqlScriptBuilder
    {
        internal static string FormatText<T0, T1, T2, T3>(T0 format, T1 arg0, T2 arg1, T3 arg2, int key1, int key2)
        {
            return ((key1 ^ key2) - 117) == 0 ? string.Format(format.ToString(), arg0, arg1, arg2) : null;
        }
    }

    internal static partial class StreamHelpers
    {
        internal static void WaitMonitor(object lockObject, int key1, int key2)
        {
            if (((key1 ^ key2) - 80) == 0)
                System.Threading.Monitor.Wait(lockObject);
        }

        internal static Task WriteBytesAsync<T0>(T0 stream, byte[] buffer, int offset, int count, int key1, int key2) where T0 : System.IO.Stream
        {
            return ((key1 ^ key2) - 80) == 0 ? stream.WriteAsync(buffer, offset, count) : Task.FromResult(0);
        }
    }
}
