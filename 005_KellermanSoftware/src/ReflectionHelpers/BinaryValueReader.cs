/*
 * Converts values to and from a compact binary layout. BinaryValueWriter.WriteType writes a
 * two-byte header: a nullability byte, then a SimpleType code. Any type outside the fixed list
 * also gets its assembly-qualified name. WriteValue then writes the raw value bytes.
 * BinaryValueReader reads the same layout in the same order: ReadType consumes the header and
 * ReadValue the value, which carries no type tag of its own. The value encodings in WriteValue and
 * ReadValue mirror each other branch for branch, so a type added to one side needs the same byte
 * layout on the other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TortaliaSoftware.SerializationWinRT;

namespace ReflectionHelpers
{
    /// <summary>
    /// Reads type headers and simple values from a binary stream
    /// </summary>
    internal static class BinaryValueReader
    {
        /// <summary>
        /// Returns the type to deserialize
        /// </summary>
        public static Type ReadType(BinaryReader reader)
        {   
            //Read byte 0
            SerializeType serializeType = (SerializeType)reader.ReadByte();

            //Read byte 1
            SimpleType simpleType = (SimpleType)reader.ReadByte();

            //Get the simple type
            Type t;
            // Byte 1 is mapped to a runtime type. Every code except Custom consumes nothing
            // further from the stream, which keeps the reader aligned with what WriteType wrote.
            switch (simpleType)
            {
                case SimpleType.Custom:
                    // Custom headers carry one more field: the assembly-qualified name that
                    // WriteType writes right after byte 1, read back as a length-prefixed string.
                    string customType = reader.ReadString();

                    // The name goes to TypeMemberCache.ResolveType together with a second argument
                    // taken from StringTable. The resolved Type becomes the base type that the
                    // nullability switch below may wrap.
                    t = TypeMemberCache.ResolveType(customType, StringTable.DecodeString(14, 1226135947, 1));
                    break;
                case SimpleType.Bool:
                    t = typeof(bool);
                    break;
                case SimpleType.Byte:
                    t = typeof(byte);
                    break;
                case SimpleType.Char:
                    t = typeof(char);
                    break;
                case SimpleType.Decimal:
                    t = typeof(decimal);
                    break;
                case SimpleType.Double:
                    t = typeof(double);
                    break;
                case SimpleType.Float:
                    t = typeof(float);
                    break;
                case SimpleType.Int:
                    t = typeof(int);
                    break;
                case SimpleType.Long:
                    t = typeof(long);
                    break;
                case SimpleType.SByte:
                    t = typeof(sbyte);
                    break;
                case SimpleType.Short:
                    t = typeof(short);
                    break;
                case SimpleType.String:
                    t = typeof(string);
                    break;
                case SimpleType.UInt:
                    t = typeof(uint);
                    break;
                case SimpleType.ULong:
                    t = typeof(ulong);
                    break;
                case SimpleType.UShort:
                    t = typeof(ushort);
                    break;
                case SimpleType.DateTime:
                    t = typeof(DateTime);
                    break;
                case SimpleType.TimeSpan:
                    t = typeof(TimeSpan);
                    break;
                case SimpleType.Guid:
                    t = typeof(Guid);
                    break;
                case SimpleType.Uri:
                    t = typeof(Uri);
                    break;
                case SimpleType.BitArray:
                    t = typeof(BitArray);
                    break;
                case SimpleType.WriteableBitmap:
                    t = typeof(Windows.UI.Xaml.Media.Imaging.WriteableBitmap);
                    break;
                case SimpleType.Enum:
                    // The header does not record which enum was written, so the type comes back as
                    // int. WriteValue stores every enum as an Int32, so the value bytes still line
                    // up when read as int.
                    t = typeof(int);
                    break;
                case SimpleType.Array:
                    // This code always resolves to object[]. WriteType emits it only for exactly
                    // object[]; other array types go out as Custom with their full name.
                    t = typeof(object[]);
                    break;
                default:
                    // An unknown code in byte 1, for example from a corrupted header, stops
                    // reading here before any following bytes are misread.
                    string message = $"Type {simpleType} not implemented";
                    throw new SerializerException(message);
            }

            //Get serialization type
            switch (serializeType)
            {
                case SerializeType.NotNullableForced:
                    {
                        // The base type is returned unchanged, so a Bool code yields typeof(bool).
                        return t;
                    }
                case SerializeType.Nullable:
                    {
                        // The base type is wrapped, so an Int code yields typeof(int?).
                        // MakeGenericType throws ArgumentException for reference types such as
                        // string or Uri, because Nullable<T> needs a value type.
                        Type typedNullable = typeof(Nullable<>).MakeGenericType(t);
                        return typedNullable;
                    }
                default:
                    // Any other value of byte 0 is rejected; the message names the simple type
                    // code read from byte 1.
                    string message = $"Type {simpleType} not implemented.";
                    throw new SerializerException(message);
            }
        }

        /// <summary>
        /// Reads a value of the given type
        /// </summary>
        public static object ReadValue(BinaryReader binaryReader, Type propertyType)
        {
            // Dispatch is by exact Type equality, apart from the IsEnum test near the end. A
            // Nullable<T> such as ReadType can return matches no branch and must be unwrapped
            // first. Each branch consumes exactly the bytes the matching WriteValue branch
            // produced.
            if (propertyType == typeof(bool))
            {
                return binaryReader.ReadBoolean();
            } 
            else if (propertyType == typeof(byte))
            {
                return binaryReader.ReadByte();
            }
            else if (propertyType == typeof(char))
            {
                // ReadChar decodes one character with the reader's encoding, so the reader must
                // use the same encoding as the writer or multi-byte characters misalign the
                // stream.
                return binaryReader.ReadChar();
            }
            else if (propertyType == typeof(decimal))
            {
                // Rebuilds a decimal from the four Int32 words that decimal.GetBits gave the
                // writer: the low, middle and high 32 bits of the 96-bit integer, then the flags
                // word.
                int[] bits = new int[4];

                for (int i = 0; i < 4; i++)
                {
                    bits[i] = binaryReader.ReadInt32();
                }

                // Bit 31 of the flags word is the sign.
                bool sign = ((bits[3] >> 31) & 1) == 1;
                // Bits 16 to 23 of the flags word hold the scale, 0 to 28. For example, 1.5m is
                // stored as 15, 0, 0, 0x00010000, giving scale 1 and sign false; -1.5m differs
                // only in its flags word, 0x80010000.
                byte scale = (byte)((bits[3] >> 16) & 0xFF);

                return new decimal(bits[0], bits[1], bits[2], sign, scale);
            }
            else if (propertyType == typeof(double))
            {
                // Reads the eight IEEE 754 bytes that BinaryWriter wrote, so NaN and the
                // infinities round-trip unchanged.
                return binaryReader.ReadDouble();
            }
            else if (propertyType == typeof(float))
            {
                return binaryReader.ReadSingle();
            }
            else if (propertyType == typeof(int))
            {
                return binaryReader.ReadInt32();
            }
            else if (propertyType == typeof(long))
            {
                return binaryReader.ReadInt64();
            }
            else if (propertyType == typeof(sbyte))
            {
                return binaryReader.ReadSByte();
            }
            else if (propertyType == typeof(short))
            {
                return binaryReader.ReadInt16();
            }
            else if (propertyType == typeof(string))
            {
                // Reads a 7-bit-encoded length prefix, then that many encoded bytes. A prefix
                // larger than the remaining data makes ReadString throw EndOfStreamException.
                return binaryReader.ReadString();
            }
            else if (propertyType == typeof(uint))
            {
                return binaryReader.ReadUInt32();
            }
            else if (propertyType == typeof(ulong))
            {
                return binaryReader.ReadUInt64();
            }
            else if (propertyType == typeof(ushort))
            {
                return binaryReader.ReadUInt16();
            }
            else if (propertyType == typeof(DateTime))
            {
                // The value is stored as its Int64 tick count. new DateTime(ticks) throws
                // ArgumentOutOfRangeException if the stored count lies outside the DateTime range.
                long ticks = binaryReader.ReadInt64();
                return new DateTime(ticks);
            }
            else if (propertyType == typeof(TimeSpan))
            {
                // Same Int64 tick layout as DateTime; any Int64 is a valid TimeSpan, so this
                // branch cannot fail on range.
                long ticks = binaryReader.ReadInt64();
                return new TimeSpan(ticks);
            }
            else if (propertyType == typeof(Guid))
            {
                // Reads exactly the 16 bytes that Guid.ToByteArray wrote. If the stream ends
                // early, ReadBytes returns fewer bytes and the Guid constructor throws
                // ArgumentException.
                byte[] bytes = binaryReader.ReadBytes(16);
                return new Guid(bytes);
            }
            else if (propertyType == typeof(Uri))
            {
                string location = binaryReader.ReadString();
                // RelativeOrAbsolute accepts relative text too, because the writer stores
                // OriginalString, which may be a relative reference such as a bare path.
                return new Uri(location, UriKind.RelativeOrAbsolute);
            }
            else if (propertyType.GetTypeInfo().IsEnum)
            {                
                // Enums of any underlying type are read as a 32-bit value and converted with
                // Enum.ToObject, matching the Convert.ToInt32 used by WriteValue.
                int value = binaryReader.ReadInt32();
                return Enum.ToObject(propertyType, value);
            }
            else
            {
                // Any type with no branch above, including Nullable<T> wrappers, ends here with a
                // SerializerException that names the type.
                string message = $"{nameof(BinaryValueReader)} Compile <T> : type not implemented {propertyType}";
                throw new SerializerException(string.Format(message, propertyType));
            }
        }

        /// <summary>
        /// Plain data holder that pairs a PropertyInfo with an integer index; it has no behavior of
        /// its own.
        /// </summary>
        internal sealed class PropertyMapping
        {
            internal int Index;
            internal PropertyInfo Property;
        }
    }

    /// <summary>
    /// Writes type headers and simple values to a binary stream
    /// </summary>
    internal static class BinaryValueWriter
    {
        /// <summary>
        /// Write a simple header byte
        /// </summary>
        public static void WriteType(BinaryWriter binaryWriter, bool nullable, Type simpleType)
        {
            //Byte 0 - For for non-nullable or check for nullable
            binaryWriter.Write(nullable ? (byte)0x00 : (byte)0x01);

            //Get the underlying nullable type
            Type trueType = nullable ?
                Nullable.GetUnderlyingType(simpleType)
                : simpleType;

            // When nullable is true, simpleType must be a Nullable<T>. Otherwise
            // Nullable.GetUnderlyingType returns null, every equality test fails, and the IsEnum
            // check throws. Enums are tested after all fixed types and before object[]; anything
            // left falls through to Custom.
            if (trueType == typeof(bool))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.Bool);
            }
            else if (trueType == typeof(byte))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.Byte);
            }
            else if (trueType == typeof(char))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.Char);
            }
            else if (trueType == typeof(decimal))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.Decimal);
            }
            else if (trueType == typeof(double))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.Double);
            }
            else if (trueType == typeof(float))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.Float);
            }
            else if (trueType == typeof(int))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.Int);
            }
            else if (trueType == typeof(long))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.Long);
            }
            else if (trueType == typeof(sbyte))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.SByte);
            }
            else if (trueType == typeof(short))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.Short);
            }
            else if (trueType == typeof(string))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.String);
            }
            else if (trueType == typeof(uint))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.UInt);
            }
            else if (trueType == typeof(ulong))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.ULong);
            }
            else if (trueType == typeof(ushort))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.UShort);
            }
            else if (trueType == typeof(DateTime))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.DateTime);
            }
            else if (trueType == typeof(TimeSpan))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.TimeSpan);
            }
            else if (trueType == typeof(Guid))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.Guid);
            }
            else if (trueType == typeof(Uri))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.Uri);
            }
            else if (trueType == typeof(BitArray))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.BitArray);
            }
            else if (trueType == typeof(Windows.UI.Xaml.Media.Imaging.WriteableBitmap))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.WriteableBitmap);
            }
            else if (trueType.GetTypeInfo().IsEnum)
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.Enum);
            }
            else if (trueType == typeof(object[]))
            {
                //Byte 1 - Simple type
                binaryWriter.Write((byte)SimpleType.Array);
            }
            else
            {
                //Custom type
                binaryWriter.Write((byte)SimpleType.Custom);
                // Custom types also write the assembly-qualified name as a length-prefixed string.
                // ReadType reads it straight after byte 1 and resolves it back to a Type.
                binaryWriter.Write(trueType.AssemblyQualifiedName);
            }
        }

        /// <summary>
        /// Writes a value of the given type
        /// </summary>
        public static void WriteValue(BinaryWriter binaryWriter, object propertyValue, Type propertyType)
        {
            // Mirrors ReadValue branch for branch. propertyValue must be boxed as exactly
            // propertyType, because each unboxing cast throws InvalidCastException otherwise; a
            // boxed int cast to long fails, for example.
            if (propertyType == typeof(bool))
            {
                binaryWriter.Write((bool)propertyValue);
            }            
            else if (propertyType == typeof(byte))
            {
                binaryWriter.Write((byte)propertyValue);
            }
            else if (propertyType == typeof(char))
            {
                binaryWriter.Write((char)propertyValue);
            }
            else if (propertyType == typeof(decimal))
            {
                // GetBits always yields four Int32 words (low, middle, high, flags), written in
                // that order as 16 bytes for ReadValue to reassemble.
                int[] bits = decimal.GetBits((decimal)propertyValue);

                for (int i = 0; i < bits.Length; i++)
                {
                    binaryWriter.Write(bits[i]);
                }
            }
            else if (propertyType == typeof(double))
            {
                binaryWriter.Write((double)propertyValue);
            }
            else if (propertyType == typeof(float))
            {
                binaryWriter.Write((float)propertyValue);
            }
            else if (propertyType == typeof(int))
            {
                binaryWriter.Write((int)propertyValue);
            }
            else if (propertyType == typeof(long))
            {
                binaryWriter.Write((long)propertyValue);
            }
            else if (propertyType == typeof(sbyte))
            {
                binaryWriter.Write((sbyte)propertyValue);
            }
            else if (propertyType == typeof(short))
            {
                binaryWriter.Write((short)propertyValue);
            }
            else if (propertyType == typeof(string))
            {
                // Writes a 7-bit-encoded length, then the encoded characters, which is the form
                // BinaryReader.ReadString expects. A null string makes BinaryWriter.Write throw
                // ArgumentNullException.
                binaryWriter.Write((string)propertyValue);
            }
            else if (propertyType == typeof(uint))
            {
                binaryWriter.Write((uint)propertyValue);
            }
            else if (propertyType == typeof(ulong))
            {
                binaryWriter.Write((ulong)propertyValue);
            }
            else if (propertyType == typeof(ushort))
            {
                binaryWriter.Write((ushort)propertyValue);
            }
            else if (propertyType == typeof(DateTime))
            {
                // Only the tick count is written; ReadValue rebuilds the value from it with new
                // DateTime(ticks).
                long propDateTimeValue = ((DateTime)propertyValue).Ticks;
                binaryWriter.Write(propDateTimeValue);
            }
            else if (propertyType == typeof(TimeSpan))
            {
                long propTimeSpanValue = ((TimeSpan)propertyValue).Ticks;
                binaryWriter.Write(propTimeSpanValue);
            }
            else if (propertyType == typeof(Guid))
            {
                // ToByteArray always gives 16 bytes, matching the fixed ReadBytes(16) on the read
                // side.
                byte[] guidBytes = ((Guid)propertyValue).ToByteArray();
                binaryWriter.Write(guidBytes);
            }
            else if (propertyType == typeof(Uri))
            {
                // OriginalString keeps the text exactly as given, so relative references
                // round-trip through the RelativeOrAbsolute parse in ReadValue.
                string location = ((Uri)propertyValue).OriginalString;
                binaryWriter.Write(location);
            }
            else if (propertyType.GetTypeInfo().IsEnum)
            {
                // Convert.ToInt32 accepts any enum whose value fits in Int32. A long- or
                // ulong-backed value outside that range throws OverflowException.
                int eValue = Convert.ToInt32(propertyValue);
                binaryWriter.Write(eValue);
            }
            else
            {
                // Types with no branch above are rejected with a SerializerException that names
                // the runtime type of the value.
                string message = $"{nameof(BinaryValueWriter)} Compile <> cannot serialize type {propertyValue.GetType()}.";
                throw new SerializerException(string.Format(message, propertyValue.GetType()));
            }
        }

        /// <summary>
        /// Serializes a BitArray
        /// </summary>
        public static void WriteBitArray(BinaryWriter binaryWriter, BitArray array)
        {
            // The layout is an Int32 bit count followed by one byte per bit, since BinaryWriter
            // writes a bool as a single byte. A 10-bit array takes 4 + 10 = 14 bytes.
            binaryWriter.Write(array.Length);

            // Copying through ICollection.CopyTo into a bool[] gives one element per bit, in index
            // order, for the loop below to write.
            bool[] localArray = new bool[array.Length];
            ((ICollection)array).CopyTo(localArray, 0);

            foreach (bool b in localArray)
            {
                binaryWriter.Write(b);
            }
        }

        /// <summary>
        /// Holds two queues and a list of pending items. None of the fields has an initializer, so
        /// they are null until whoever creates the context assigns them.
        /// </summary>
        internal sealed class WriteContext
        {
            internal Queue<TypedValue> PendingItems;
            internal Queue<ElementDescriptor> PendingNodes;
            internal List<MemberEntry> PendingRecords;
        }
    }
}
