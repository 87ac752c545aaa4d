/*
 * Extension methods that write values to a BinaryWriter and read them back from a BinaryReader in
 * one binary format. A type is written as two bytes, a NullableFlag and then a TypeMarker. For
 * COMPLEX types, the assembly-qualified name follows, and ReadType turns that header back into a
 * Type. Values of the built-in kinds go through WritePrimitive and ReadPrimitive, and each must
 * consume exactly the bytes the other produced. A caller therefore writes the header, then the
 * value, and reads them back in the same order. A BitArray gets its own length-prefixed writer.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using TortaliaSoftware.SerializationWinRT;
using Windows.UI.Xaml.Media.Imaging;

namespace TortaliaSoftware.Internal
{
    #region CharData
    /// <summary>
    /// Reading half of the format; each branch here must match the byte layout produced by the
    /// matching branch in ByteData.
    /// </summary>
    internal static class CharData
    {
        internal static char[] CharBuffer;

        #region ReadType
        /// <summary>
        /// Consumes exactly two bytes, plus a length-prefixed string for COMPLEX, and rebuilds the
        /// Type. Both bytes are read before either is checked, so a bad type marker is reported
        /// before a bad flag byte, and the stream has advanced past both either way.
        /// </summary>
        public static Type ReadType(this BinaryReader reader)
        {
            var typeLocation = (NullableFlag)reader.ReadByte();
            var simpleType = (TypeMarker)reader.ReadByte();

            Type type;

            switch (simpleType)
            {
                case TypeMarker.COMPLEX:
                    // The name is the AssemblyQualifiedName written by WriteType; resolving it is
                    // left to TypeHelper, with a label naming this caller.
                    var className = reader.ReadString();
                    type = TypeHelper.ResolveType(className, "ReadNullableAndValueType");
                    break;
                case TypeMarker.BOOL:
                    type = typeof(bool);
                    break;
                case TypeMarker.BYTE:
                    type = typeof(Byte);
                    break;
                case TypeMarker.CHAR:
                    type = typeof(Char);
                    break;
                case TypeMarker.DECIMAL:
                    type = typeof(Decimal);
                    break;
                case TypeMarker.DOUBLE:
                    type = typeof(Double);
                    break;
                case TypeMarker.FLOAT:
                    type = typeof(Single);
                    break;
                case TypeMarker.INT:
                    type = typeof(Int32);
                    break;
                case TypeMarker.LONG:
                    type = typeof(Int64);
                    break;
                case TypeMarker.SBYTE:
                    type = typeof(SByte);
                    break;
                case TypeMarker.SHORT:
                    type = typeof(Int16);
                    break;
                case TypeMarker.STRING:
                    type = typeof(String);
                    break;
                case TypeMarker.UINT:
                    type = typeof(UInt32);
                    break;
                case TypeMarker.ULONG:
                    type = typeof(UInt64);
                    break;
                case TypeMarker.USHORT:
                    type = typeof(UInt16);
                    break;
                case TypeMarker.DATE:
                    type = typeof(DateTime);
                    break;
                case TypeMarker.TIMESPAN:
                    type = typeof(TimeSpan);
                    break;
                case TypeMarker.GUID:
                    type = typeof(Guid);
                    break;
                case TypeMarker.ENUM:
                    // The enum's own type is not in the stream, so a value written with the ENUM
                    // marker comes back typed as Int32, matching the four bytes WritePrimitive
                    // emits for enums.
                    type = typeof(Int32); // Could be other types... but this is right
                    break;
                case TypeMarker.URI:
                    type = typeof(Uri);
                    break;
                case TypeMarker.BITARRAY:
                    type = typeof(BitArray);
                    break;
                case TypeMarker.WRITEABLEBITMAP:
                    type = typeof(WriteableBitmap);
                    break;
                // This marker always maps to object[]; WriteType emits ARRAY only for exactly
                // object[], while other array types fall through to COMPLEX.
                case TypeMarker.ARRAY:
                    type = typeof(Object[]);
                    break;
                // Catches marker bytes this switch does not list and bytes read from a misaligned
                // stream; the raw byte value goes into the message.
                default:
                    String error = "Invalid SimpleType read from stream: {0}.";
                    var message = String.Format(error, (Byte)simpleType);
                    throw new SerializerException(message);
            }

            switch (typeLocation)
            {
                // MakeGenericType needs a non-nullable value type here, so this works only for
                // value-type markers; reference markers such as STRING, URI, BITARRAY or a COMPLEX
                // class make it throw ArgumentException.
                case NullableFlag.NULLABLE:
                    return typeof(Nullable<>).MakeGenericType(type);

                case NullableFlag.VALUETYPE:
                    return type;

                default:
                    String error = "Invalid TypeLocation read from stream {0}.";
                    var message = String.Format(error, (Byte)typeLocation);
                    throw new SerializerException(message);
            }
        }
        #endregion

        #region ReadPrimitive
        /// <summary>
        /// Reads one value whose layout is chosen by objectType, which the caller supplies,
        /// typically from ReadType. Strings use BinaryReader's length-prefixed form. DateTime and
        /// TimeSpan are a single Int64 of ticks, so a DateTime returns with Kind Unspecified. A
        /// Guid is 16 raw bytes, and a Uri is its original text parsed as RelativeOrAbsolute so
        /// relative addresses survive. Enums are tested after every exact match and read as Int32.
        /// </summary>
        public static Object ReadPrimitive(this BinaryReader reader, Type objectType)
        {
            if (objectType == typeof(bool))
                return reader.ReadBoolean();
            else if (objectType == typeof(byte))
                return reader.ReadByte();
            else if (objectType == typeof(char))
                return reader.ReadChar();
            else if (objectType == typeof(decimal))
            {
                // A decimal is the four Int32 words from Decimal.GetBits, in the order low, mid,
                // high, then flags.
                Int32[] bits = new Int32[4];
                for (int i = 0; i < 4; i++)
                    bits[i] = reader.ReadInt32();

                // The flags word keeps the sign in bit 31 and the scale in bits 16 to 23. For
                // -1.5m the words are 15, 0, 0 and 0x80010000, giving sign true and scale 1, so 15
                // with one decimal place, negated.
                Boolean sign = (bits[3] >> 31 & 1) == 1;
                Byte scale = (Byte)((bits[3] >> 16) & 0xFF);
                return new Decimal(bits[0], bits[1], bits[2], sign, scale);
            }
            else if (objectType == typeof(double))
                return reader.ReadDouble();
            else if (objectType == typeof(float))
                return reader.ReadSingle();
            else if (objectType == typeof(int))
                return reader.ReadInt32();
            else if (objectType == typeof(long))
                return reader.ReadInt64();
            else if (objectType == typeof(sbyte))
                return reader.ReadSByte();
            else if (objectType == typeof(short))
                return reader.ReadInt16();
            else if (objectType == typeof(string))
                return reader.ReadString();
            else if (objectType == typeof(uint))
                return reader.ReadUInt32();
            else if (objectType == typeof(ulong))
                return reader.ReadUInt64();
            else if (objectType == typeof(ushort))
                return reader.ReadUInt16();
            else if (objectType == typeof(DateTime))
                return new DateTime(reader.ReadInt64());
            else if (objectType == typeof(TimeSpan))
                return new TimeSpan(reader.ReadInt64());
            else if (objectType == typeof(Guid))
                return new Guid(reader.ReadBytes(16));
            else if (objectType == typeof(Uri))
                return new Uri(reader.ReadString(), UriKind.RelativeOrAbsolute);
            else if (objectType.GetTypeInfo().IsEnum)
                return Enum.ToObject(objectType, reader.ReadInt32());
            else
            {
                // Reached for BitArray, WriteableBitmap, object[] and any other type without a
                // fixed layout here; nothing is read from the stream first.
                var message = string.Format("Unable to handle the type {0}", objectType);
                throw new SerializerException(message);
            }
        }
        #endregion
    }
    #endregion

    #region ByteData
    /// <summary>
    /// Writing half of the format, mirrored branch for branch by CharData.
    /// </summary>
    internal static class ByteData
    {
        internal static byte[] ByteBuffer;

        #region WriteType
        /// <summary>
        /// Writes the flag byte, then the marker byte, and for unrecognised types the
        /// assembly-qualified name as a length-prefixed string. When isNullable is true, objectType
        /// must be a Nullable&lt;T&gt;; otherwise GetUnderlyingType yields null and the enum test
        /// below throws NullReferenceException.
        /// </summary>
        public static void WriteType(this BinaryWriter writer, Boolean isNullable, Type objectType)
        {
            writer.Write((byte)(isNullable ? NullableFlag.NULLABLE : NullableFlag.VALUETYPE));

            // The marker always describes the underlying type and only the flag records
            // nullability; for example, int? is written as NULLABLE then INT.
            Type type = isNullable ? Nullable.GetUnderlyingType(objectType) : objectType;

            // Exact matches come first and the enum test near the end, so an enum never matches
            // its underlying integer type; every enum gets ENUM whatever its base type.
            if (type == typeof(bool))
                writer.Write((byte)TypeMarker.BOOL);
            else if (type == typeof(byte))
                writer.Write((byte)TypeMarker.BYTE);
            else if (type == typeof(char))
                writer.Write((byte)TypeMarker.CHAR);
            else if (type == typeof(decimal))
                writer.Write((byte)TypeMarker.DECIMAL);
            else if (type == typeof(double))
                writer.Write((byte)TypeMarker.DOUBLE);
            else if (type == typeof(float))
                writer.Write((byte)TypeMarker.FLOAT);
            else if (type == typeof(int))
                writer.Write((byte)TypeMarker.INT);
            else if (type == typeof(long))
                writer.Write((byte)TypeMarker.LONG);
            else if (type == typeof(sbyte))
                writer.Write((byte)TypeMarker.SBYTE);
            else if (type == typeof(short))
                writer.Write((byte)TypeMarker.SHORT);
            else if (type == typeof(string))
                writer.Write((byte)TypeMarker.STRING);
            else if (type == typeof(uint))
                writer.Write((byte)TypeMarker.UINT);
            else if (type == typeof(ulong))
                writer.Write((byte)TypeMarker.ULONG);
            else if (type == typeof(ushort))
                writer.Write((byte)TypeMarker.USHORT);
            else if (type == typeof(DateTime))
                writer.Write((byte)TypeMarker.DATE);
            else if (type == typeof(TimeSpan))
                writer.Write((byte)TypeMarker.TIMESPAN);
            else if (type == typeof(Guid))
                writer.Write((byte)TypeMarker.GUID);
            else if (type == typeof(Uri))
                writer.Write((byte)TypeMarker.URI);
            else if (type == typeof(BitArray))
                writer.Write((byte)TypeMarker.BITARRAY);
            else if (type == typeof(WriteableBitmap))
                writer.Write((byte)TypeMarker.WRITEABLEBITMAP);
            else if (type.GetTypeInfo().IsEnum)
                writer.Write((byte)TypeMarker.ENUM);
            else if (type == typeof(Object[]))
                writer.Write((byte)TypeMarker.ARRAY);
            else
            {
                // Everything else, including arrays other than object[] and any other class or
                // struct, is identified by name so the reader can resolve it.
                writer.Write((byte)TypeMarker.COMPLEX);
                writer.Write(type.AssemblyQualifiedName);
            }
        }
        #endregion

        #region WritePrimitive
        /// <summary>
        /// Emits the value in the layout ReadPrimitive expects for the same objectType. obj must be
        /// boxed as that exact type because each branch unboxes directly; for example, a boxed int
        /// with objectType long throws InvalidCastException. Enums go through Convert.ToInt32, so
        /// an enum value outside the Int32 range throws OverflowException.
        /// </summary>
        public static void WritePrimitive(this BinaryWriter writer, Object obj, Type objectType)
        {
            if (objectType == typeof(bool))
                writer.Write((bool)obj);
            else if (objectType == typeof(byte))
                writer.Write((byte)obj);
            else if (objectType == typeof(char))
                writer.Write((char)obj);
            else if (objectType == typeof(decimal))
            {
                // Always four words, so a decimal takes 16 bytes, read back word by word in
                // ReadPrimitive.
                int[] bits = Decimal.GetBits((decimal)obj);
                foreach (int i in bits)
                {
                    writer.Write(i);
                }
            }
            else if (objectType == typeof(double))
                writer.Write((double)obj);
            else if (objectType == typeof(float))
                writer.Write((float)obj);
            else if (objectType == typeof(int))
                writer.Write((int)obj);
            else if (objectType == typeof(long))
                writer.Write((long)obj);
            else if (objectType == typeof(sbyte))
                writer.Write((sbyte)obj);
            else if (objectType == typeof(short))
                writer.Write((short)obj);
            else if (objectType == typeof(string))
                writer.Write((string)obj);
            else if (objectType == typeof(uint))
                writer.Write((uint)obj);
            else if (objectType == typeof(ulong))
                writer.Write((ulong)obj);
            else if (objectType == typeof(ushort))
                writer.Write((ushort)obj);
            else if (objectType == typeof(DateTime))
                writer.Write(((DateTime)obj).Ticks);
            else if (objectType == typeof(TimeSpan))
                writer.Write(((TimeSpan)obj).Ticks);
            else if (objectType == typeof(Guid))
                writer.Write(((Guid)obj).ToByteArray());
            else if (objectType == typeof(Uri))
                writer.Write(((Uri)obj).OriginalString);
            else if (objectType.GetTypeInfo().IsEnum)
                writer.Write(Convert.ToInt32(obj));
            else
            {
                // BitArray and WriteableBitmap also land here; a BitArray is written through
                // WriteBitArray instead.
                var message = String.Format("Unable to write value as type {0}", obj.GetType());
                throw new SerializerException(message);
            }
        }
        #endregion

        #region WriteBitArray
        /// <summary>
        /// Writes the bit count as an Int32 followed by one Boolean byte per bit, so 10 bits take 4
        /// + 10 = 14 bytes; bits are not packed together.
        /// </summary>
        public static void WriteBitArray(this BinaryWriter writer, BitArray array)
        {
            writer.Write(array.Length);
            // The bits are copied out through ICollection.CopyTo, which BitArray supports for bool
            // arrays, and then written in index order.
            bool[] allBits = new Boolean[array.Length];
            ((ICollection)array).CopyTo(allBits, 0);
            foreach (bool bit in allBits)
            {
                writer.Write(bit);
            }
        }
        #endregion
    }
    #endregion
}
