/*
 * Turns a list of simple values into one string and back. Serialize writes each item as bytes: a
 * lone 0 for null, or a 1, a one-byte type code and, unless the value equals its type's default,
 * the value's UTF-8 text. It puts a '|' byte between items and decodes the whole buffer as UTF-8.
 * Deserialize splits the string on '|', and DeserializeValue reads each part's marker, maps the
 * type code back to a Type and rebuilds the value from the remaining text. Both directions rely on
 * GetTypeCodeSerializationModel and MapTypeCodeToSerializationModel agreeing on the
 * SerializedTypeCode numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Caching;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Binary serialization of individual objects into a string usable in serialization
    /// </summary>
    public static class ObjectArrayStringSerializer
    {
        #region Public Methods

        /// <summary>
        /// Deserializes a string that was created by this class' serialize function
        /// </summary>
        public static List<object> Deserialize(string serializedString)
        {
            // The input is split on '|', so every part, including the last, is decoded as one
            // value; an empty input, as written for an empty list, yields an empty list.
            List<object> results = new List<object>();
            if (serializedString.Length == 0)
            {
                return results;
            }
            string[] parts = serializedString.Split('|');

            foreach (string part in parts)
            {
                results.Add(DeserializeValue(part as string));
            }

            List<object> result = results as List<object>;

            return result;
        }

        /// <summary>
        /// Serializes a list of objects into a string
        /// </summary>
        public static string Serialize(List<object> objects)
        {
            // The capacity is a first guess of three bytes per item (marker, type code,
            // separator); the list grows past it for any payload. A null list throws here at
            // objects.Count.
            List<byte> buildingArray = new List<byte>(objects.Count * 3);
            // The separator is the '|' that Deserialize splits on (as the other version of this
            // class writes it in plain text).
            var byteArray = "|";
            // '|' is a single byte in UTF-8, so First() is its whole encoding.
            var separator = ConvertToBytes(byteArray).First();

            for (int i = 0; i < objects.Count; i++)
            {
                object o = objects[i];
                if (o == null)
                {
                    // A null item is only the 0 marker, with no type code, which is exactly what
                    // DeserializeValue's data[0] == 0 check returns null for.
                    buildingArray.Add(0);
                }
                else
                {
                    WriteObjectToStream(o, buildingArray as List<byte>);
                }

                //Write the separator
                if (i < objects.Count - 1)
                {
                    // Separators go only between items, so n items produce n - 1 separators and
                    // Split gives back n parts; for example [5, null] becomes 1,6,'5','|',0.
                    buildingArray.Add(separator);
                }
            }

            // The marker bytes and type codes 0 to 18 are all below 0x80, so each decodes to one
            // character and re-encodes to the same byte in DeserializeValue.
            return Encoding(buildingArray.ToArray());
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Writes an object to a stream using binary encoding
        /// </summary>
        private static void WriteObjectToStream(object value, List<byte> ms)
        {
            Type destType = value.GetType();
            Type serializationType = GetObjectUnderNullableType(destType);

            // The marker 1 separates a present value from null, which is written as 0.
            ms.Add(1);
            // An unsupported type throws here, after the marker byte has already been added to ms.
            ms.Add((byte)GetTypeCodeSerializationModel(serializationType));

            // A default value writes no payload, only two bytes; for example int 0 becomes 1,6,
            // and DeserializeValue rebuilds it from its type.
            if (!ObjectValuesAreEqual(value, serializationType))
            {
                ms.AddRange(GetBytesForObject(value, serializationType));
            }
        }

        /// <summary>
        /// Decodes from offset to the end of the array; DeserializeValue passes 2 to skip the
        /// marker and type code.
        /// </summary>
        private static string Encoding(byte[] bytes, int offset = 0)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(bytes, offset, bytes.Length - offset);
        }

        /// <summary>
        /// Converts a string to an array of bytes
        /// </summary>
        private static byte[] ConvertToBytes(string stringMethod)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(stringMethod);
        }

        /// <summary>
        /// Obtains an object in a stream as IEnumerable bytes
        /// </summary>
        private static IEnumerable<byte> GetBytesForObject(object value, Type serializationModel)
        {
            string stringValue;
            if (serializationModel == typeof(DateTime))
            {
                // A DateTime is stored as its tick count in invariant digits; a value with 10
                // ticks becomes "10", which DeserializeValue passes back to new DateTime.
                stringValue = Convert.ToDateTime(value).Ticks.ToString(CultureInfo.InvariantCulture);
            }
            else if (serializationModel == typeof(bool))
            {
                // Only true reaches this point, because false equals bool's default and
                // WriteObjectToStream writes no payload for it; the text itself is never parsed on
                // reading.
                stringValue = "true";
            }
            else
            {
                // All other types use ToString(), with any occurrence of the text from
                // DecodeTypeName replaced by "@@".
                stringValue = value.ToString().Replace(IgnoreColumnAttribute.DecodeTypeName(typeof(NinjaDbPro.RewriteContext), 722059871, 4), "@@");
            }

            return ConvertToBytes(stringValue);
        }

        /// <summary>
        /// If a type is nullable returns the underlying type, otherwise just returns the type
        /// </summary>
        private static Type GetObjectUnderNullableType(Type destType)
        {
            // For example int? gives int, while int and string are returned unchanged.
            bool nullableCheck = IsNullableType(destType);
            Type nullableType = nullableCheck ? Nullable.GetUnderlyingType(destType) : destType;
            return nullableType;
        }

        /// <summary>
        /// Maps serialization model to allow mapping Type to byte
        /// </summary>
        private static SerializedTypeCode GetTypeCodeSerializationModel(Type serializationModel)
        {
            // Types are matched one by one, with enums checked last; any type that is neither
            // listed nor an enum throws NotSupportedException, so only these types can be
            // serialized.
            if (serializationModel == typeof(bool))
            {
                return SerializedTypeCode.Boolean;
            }
            if (serializationModel == typeof(byte))
            {
                return SerializedTypeCode.Byte;
            }
            if (serializationModel == typeof(char))
            {
                return SerializedTypeCode.Char;
            }
            if (serializationModel == typeof(decimal))
            {
                return SerializedTypeCode.Decimal;
            }
            if (serializationModel == typeof(double))
            {
                return SerializedTypeCode.Double;
            }
            if (serializationModel == typeof(float))
            {
                return SerializedTypeCode.Single;
            }
            if (serializationModel == typeof(int))
            {
                return SerializedTypeCode.Int32;
            }
            if (serializationModel == typeof(long))
            {
                return SerializedTypeCode.Int64;
            }
            if (serializationModel == typeof(sbyte))
            {
                return SerializedTypeCode.SByte;
            }
            if (serializationModel == typeof(short))
            {
                return SerializedTypeCode.Int16;
            }
            if (serializationModel == typeof(string))
            {
                return SerializedTypeCode.String;
            }
            if (serializationModel == typeof(uint))
            {
                return SerializedTypeCode.UInt32;
            }
            if (serializationModel == typeof(ulong))
            {
                return SerializedTypeCode.UInt64;
            }
            if (serializationModel == typeof(ushort))
            {
                return SerializedTypeCode.UInt16;
            }
            if (serializationModel == typeof(DateTime))
            {
                return SerializedTypeCode.DateTime;
            }
            if (serializationModel == typeof(TimeSpan))
            {
                return SerializedTypeCode.TimeSpan;
            }
            if (serializationModel == typeof(Guid))
            {
                return SerializedTypeCode.Guid;
            }
            if (serializationModel == typeof(Uri))
            {
                return SerializedTypeCode.Uri;
            }
            if (serializationModel.IsEnum)
            {
                return SerializedTypeCode.Enum;
            }
            throw new NotSupportedException("Serialization not currently supported for type " + serializationModel.FullName);
        }

        /// <summary>
        /// Maps a byte value to serialization Type to allow mapping Type to Byte
        /// </summary>
        private static Type MapTypeCodeToSerializationModel(SerializedTypeCode code)
        {
            Type destType;

            // This must mirror GetTypeCodeSerializationModel code for code, or values would be
            // read back as a different type.
            switch (code)
            {
                case SerializedTypeCode.Boolean:
                    destType = typeof(bool);
                    break;
                case SerializedTypeCode.Byte:
                    destType = typeof(byte);
                    break;
                case SerializedTypeCode.Char:
                    destType = typeof(char);
                    break;
                case SerializedTypeCode.Decimal:
                    destType = typeof(decimal);
                    break;
                case SerializedTypeCode.Double:
                    destType = typeof(double);
                    break;
                case SerializedTypeCode.Single:
                    destType = typeof(float);
                    break;
                case SerializedTypeCode.Int32:
                    destType = typeof(int);
                    break;
                case SerializedTypeCode.Int64:
                    destType = typeof(long);
                    break;
                case SerializedTypeCode.SByte:
                    destType = typeof(sbyte);
                    break;
                case SerializedTypeCode.Int16:
                    destType = typeof(short);
                    break;
                case SerializedTypeCode.String:
                    destType = typeof(string);
                    break;
                case SerializedTypeCode.UInt32:
                    destType = typeof(uint);
                    break;
                case SerializedTypeCode.UInt64:
                    destType = typeof(ulong);
                    break;
                case SerializedTypeCode.UInt16:
                    destType = typeof(ushort);
                    break;
                case SerializedTypeCode.DateTime:
                    destType = typeof(DateTime);
                    break;
                case SerializedTypeCode.TimeSpan:
                    destType = typeof(TimeSpan);
                    break;
                case SerializedTypeCode.Guid:
                    destType = typeof(Guid);
                    break;
                case SerializedTypeCode.Uri:
                    destType = typeof(Uri);
                    break;
                case SerializedTypeCode.Enum:
                    // Only the code is stored, not the enum type, so enum items are read back with
                    // int as the target type.
                    destType = typeof(int);
                    break;
                default:
                    // An unknown code byte in the input ends up here and throws, naming the code.
                    throw new Exception(string.Format("Unknown TypeCode conversion:{0}", code));
            }

            return destType;
        }

        /// <summary>
        /// Checks if this type is a generic nullable type
        /// </summary>
        private static bool IsNullableType(Type type)
        {
            // For example int? is true, while int and string are false because they are not a
            // constructed Nullable<>.
            return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        private static object GetDefaultValue(Type type)
        {
            // Reference types such as string and Uri have null as their default; value types get
            // their zeroed default, for example 0, false, Guid.Empty or TimeSpan.Zero.
            if (!type.IsValueType)
            {
                return null;
            }

            //C# can create any struct using this method, even GUID.
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// Checks if two objects are equal to each other
        /// </summary>
        private static bool ObjectValuesAreEqual(object value, Type type)
        {
            // object.Equals compares boxed values by value, so a boxed long 0 matches default long
            // 0. A non-null string never equals null, so strings always take the payload path,
            // even when it is empty.
            return object.Equals(value, GetDefaultValue(type));
        }

        /// <summary>
        /// Deserializes a single value that was created by this class' serialize function
        /// </summary>
        private static object DeserializeValue(string serializedString)
        {
            // Re-encoding the part to UTF-8 gives back the bytes that Serialize wrote, because the
            // header bytes are all below 0x80.
            byte[] data = ConvertToBytes(serializedString);

            if (data[0] == 0)
            {
                return null;
            }

            // A non-null part always starts with the marker and then the type code written by
            // WriteObjectToStream.
            SerializedTypeCode typeCode = (SerializedTypeCode)data[1];

            Type objectType = MapTypeCodeToSerializationModel(typeCode);

            // Exactly two bytes means no payload was written, so the value was its type's default.
            // A string comes back as string.Empty rather than null, since a null item carries the
            // 0 marker instead.
            if (data.Length <= 2)
            {
                if (objectType == typeof(string))
                {
                    return string.Empty;
                }
                else
                {
                    return Activator.CreateInstance(objectType);
                }
            }
            else
            {
                // The text after the two header bytes is the payload that GetBytesForObject
                // produced.
                string s = Encoding(data as byte[], 2);
                
                if (objectType == typeof(bool))
                {
                    // Any payload for a bool means true, since false is stored without one.
                    return true;
                }
                else if (objectType == typeof(DateTime))
                {
                    return new DateTime(Convert.ToInt64(s as string));
                }
                else
                {
                    // Every other type is converted from its payload text by Common.ChangeType,
                    // from string to the Type mapped from the code.
                    return Common.ChangeType(s as string, typeof(string), objectType);
                }
            }
        }

        #endregion

        internal sealed class SerializedValue
        {
            internal byte[] Data;
            internal long Id;
            internal DateTime Timestamp;
        }
    }
}
