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
        ResuableStorage,
        Row,
        Uncommitted,
        UsedStorage,
        UsedStorageInTransaction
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

        // Hidden strings (PLAN.md): the decoders exist nowhere; a stable token from the call's arguments.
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

// Hidden strings (PLAN.md): these decoders exist nowhere; each returns a stable token from its call's arguments.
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
        internal static string DecodeString(int a, int id, object b, object c) { return "~" + id + "." + a; }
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
        internal const string NoNegativeValue = "{0} can not be negative: {1}";
        internal const string PackOperationDataLengthZero = "Pack found a record with no data";
        internal const string RollbackBulkOperationalFailed = "Rollback of the bulk operation failed: {0}";
    }
}
