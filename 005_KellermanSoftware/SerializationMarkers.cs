// The byte markers the built 005 files read and write, SerializerException.FieldHolder and the declaration of
// StringResolver.ResolveString, which stand in none of its parts; the markers' byte values follow what the writers
// write (0 = null / already written, 1 = value / new).
using System.Reflection;

namespace KellermanSoftware.Internal
{
    /// <summary>Marker before a value: written as (byte)0 for a default value, (byte)1 for a value</summary>
    internal enum ValueKind : byte
    {
        SerializedNull = 0,
        Serialized = 1
    }

    /// <summary>Marker before an object: (byte)0 with its index when already written, (byte)1 when new</summary>
    internal enum ReferenceKind : byte
    {
        Existing = 0,
        New = 1
    }

    internal enum NullableFlag : byte
    {
        VALUETYPE = 0,
        NULLABLE = 1
    }

    /// <summary>The type tag written before each value</summary>
    internal enum TypeMarker : byte
    {
        COMPLEX = 0,
        BOOL,
        BYTE,
        CHAR,
        DECIMAL,
        DOUBLE,
        FLOAT,
        INT,
        LONG,
        SBYTE,
        SHORT,
        STRING,
        UINT,
        ULONG,
        USHORT,
        DATE,
        TIMESPAN,
        GUID,
        URI,
        BITARRAY,
        WRITEABLEBITMAP,
        ENUM,
        ARRAY
    }

    /// <summary>What an ObjectAssembler rebuilds</summary>
    internal enum CollectionKind
    {
        Array,
        List,
        Dictionary
    }
}

namespace KellermanSoftware.SerializationWinRT
{
    public partial class SerializerException
    {
        /// <summary>Holds the field a member descriptor belongs to</summary>
        internal sealed class FieldHolder
        {
            internal FieldInfo Field;
        }
    }
}

namespace KellermanSoftware.Internal
{
    internal sealed partial class StringResolver
    {
        /// <summary>
        /// The hidden-string decoder its callers name exists nowhere: this gives a stable
        /// token made from the call's own arguments, not the hidden text, so that names and keys stay distinct.
        /// </summary>
        internal static string ResolveString(int id, char key, int a, int b)
        {
            return "S" + id + "_" + (int)key + "_" + a + "_" + b;
        }
    }
}
