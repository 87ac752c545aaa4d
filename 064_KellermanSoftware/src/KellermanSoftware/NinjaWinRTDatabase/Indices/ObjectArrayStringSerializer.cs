/*
 * Packs a list of simple values into one string and back, for use as an index key. Serialize
 * writes each item as bytes: a null item is a single 0, and any other item is a 1, then a
 * type-code byte, then its text form. A value equal to its type's default has no text. The items
 * are joined with '|' and the whole buffer is decoded as UTF-8. Deserialize splits that string on
 * '|', re-encodes each piece and reads the flag, type code and text back. For [5, null, "ab"] it
 * writes 1, Int32 code, '5' | 0 | 1, String code, 'a', 'b'.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using KellermanSoftware.Caching;

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    public static class ObjectArrayStringSerializer
    {
        public static string Serialize(List<object> objects)
        {
            // Reserves about three bytes per item: the flag, the type code and a separator.
            List<byte> byteArray = new List<byte>(objects.Count * 3);


            // '|' encodes to a single UTF-8 byte, so its first byte is the whole separator.
            var separator = GetBytes("|").First();



            for (int i = 0; i < objects.Count; i++)
            {
                var item = objects[i];

                if (item != null)
                {
                    SerializeObject(item, byteArray);
                }
                else
                {
                    byteArray.Add(0);
                }

                // Separators go only between items, so n items yield n-1 separators and Split
                // gives back n pieces.
                if (i < objects.Count - 1)
                {
                    byteArray.Add(separator);
                }
            }

            // Decoding from index 0 keeps the flag and type-code bytes as characters; Deserialize
            // re-encodes them to recover the bytes.
            return GetString(byteArray.ToArray(), 0);
        }

        public static List<object> Deserialize(string serializedString)
        {
            List<object> objects = new List<object>();

            // The value text holds no '|', because GetValueAsBytes strips it from non-DateTime,
            // non-Boolean values.
            var itemArray = serializedString.Split("|".ToArray());

            foreach (string item in itemArray)
            {
                objects.Add(DeserializeObject(item));
            }

            return objects;

        }

        /// <summary>
        /// Reads one piece. Byte 0 is the null flag, byte 1 is the type code, and any remaining
        /// bytes are the value text.
        /// </summary>
        private static object DeserializeObject(string serializedObject)
        {
            // Get the bytes
            byte[] byteArray = GetBytes(serializedObject);

            // A null item was written as the single byte 0.
            if (byteArray[0] == 0)
                return null;

            // Enum codes come back as typeof(int), so enum values are returned as that type, not
            // as the original enum.
            Type type = ConvertToType((DbColumnType)byteArray[1]);

            if (byteArray.Length > 2)
            {
                // Index 2 skips the flag and type-code bytes.
                string data = GetString(byteArray, 2);

                // Only true is stored, false is the default value
                if (type == typeof(Boolean))
                    return true;

                // DateTime text is the invariant tick count written by GetValueAsBytes; for
                // example "0" becomes DateTime.MinValue.
                if (type == typeof(DateTime))
                    return new DateTime(Convert.ToInt64(data));

                // Any other type is parsed from its ToString text by the metadata cache
                // conversion.
                return MetadataCache.ConvertValue(data, typeof(string), type);
            }

            // No data means the default value
            if (type == typeof(string))
                return string.Empty;

            // A missing value is rebuilt as the type's default. For example, an int 0 was stored
            // as flag and code only and returns as 0.
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// Unwraps Nullable&lt;T&gt; before choosing the type code. It throws NotSupportedException
        /// through ConvertToTypeCode for types outside the supported list.
        /// </summary>
        private static void SerializeObject(object item, List<byte> byteArray)
        {
            Type type = GetPropertyType(item.GetType());

            byteArray.Add(1); // indicate there is a value

            // The code is written as one byte; ConvertToType must map it back to the same type on
            // read.
            byteArray.Add((byte)ConvertToTypeCode(type));

            // Default values are not stored
            if (!IsDefaultValueType(item, type))
            {
                byteArray.AddRange(GetValueAsBytes(item, type));
            }
        }



        /// <summary>
        /// Decodes from index to the end of the array, so index 2 yields only the value text.
        /// </summary>
        private static string GetString(byte[] byteArray, int index)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(byteArray, index, byteArray.Length - index);
        }

        private static byte[] GetBytes(string value)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(value);
        }

        private static IEnumerable<byte> GetValueAsBytes(Object value, Type type)
        {
            string valueAsString;

            if (type == typeof(DateTime))
            {
                DateTime toLong = (DateTime)value;
                // The tick count goes in invariant culture, so Convert.ToInt64 in
                // DeserializeObject can read it back.
                valueAsString = ((long)toLong.Ticks).ToString(CultureInfo.InvariantCulture);
            }
            else if (type == typeof(Boolean))
            {
                // Only true reaches here, since false is the default and is never written;
                // DeserializeObject treats any text as true.
                valueAsString = value.ToString();
            }
            else
            {
                valueAsString = value.ToString().Replace("|", string.Empty); // remove the separator so the split works correctly
            }

            return GetBytes(valueAsString);
        }

        /// <summary>
        /// Returns T for Nullable&lt;T&gt; and any other type unchanged.
        /// </summary>
        private static Type GetPropertyType(Type propertyInfo)
        {
            var propertyType = propertyInfo.IsNullableType() ? Nullable.GetUnderlyingType(propertyInfo) : propertyInfo;

            return propertyType;
        }

        /// <summary>
        /// Maps each supported type to its code. The enum check comes last, so a listed type never
        /// falls through to it.
        /// </summary>
        private static DbColumnType ConvertToTypeCode(Type propertyInfo)
        {
            if (propertyInfo == typeof(bool)) return DbColumnType.Boolean; 
            if (propertyInfo == typeof(byte)) return DbColumnType.Byte; 
            if (propertyInfo == typeof(char)) return DbColumnType.Char; 
            if (propertyInfo == typeof(decimal)) return DbColumnType.Decimal; 
            if (propertyInfo == typeof(double)) return DbColumnType.Double; 
            if (propertyInfo == typeof(float)) return DbColumnType.Single; 
            if (propertyInfo == typeof(int)) return DbColumnType.Int32; 
            if (propertyInfo == typeof(long)) return DbColumnType.Int64; 
            if (propertyInfo == typeof(sbyte)) return DbColumnType.SByte; 
            if (propertyInfo == typeof(short)) return DbColumnType.Int16; 
            if (propertyInfo == typeof(string)) return DbColumnType.String; 
            if (propertyInfo == typeof(uint)) return DbColumnType.UInt32;
            if (propertyInfo == typeof(ulong)) return DbColumnType.UInt64;
            else if (propertyInfo == typeof(ushort)) return DbColumnType.UInt16;

            if (propertyInfo == typeof(DateTime))
                return DbColumnType.DateTime;
            if (propertyInfo == typeof(TimeSpan))
                return DbColumnType.TimeSpan;
            if (propertyInfo == typeof(Guid))
                return DbColumnType.Guid;
            if (propertyInfo == typeof(Uri))
                return DbColumnType.Uri;
            if (propertyInfo.GetTypeInfo().IsEnum)
                return DbColumnType.Enum;

            var errorMessage = String.Format("Exension does not support the type {0} by default.", propertyInfo.FullName);
            throw new NotSupportedException(errorMessage);
        }

        /// <summary>
        /// The inverse of ConvertToTypeCode, except that Enum maps to int. An unknown code throws.
        /// </summary>
        private static Type ConvertToType(DbColumnType user)
        {
            switch (user)
            {
                case DbColumnType.Boolean:
                    return typeof(bool);
                case DbColumnType.Byte:
                    return typeof(byte);
                case DbColumnType.Char:
                    return typeof(char);
                case DbColumnType.Decimal:
                    return typeof(decimal);
                case DbColumnType.Double:
                    return typeof(double);
                case DbColumnType.Single:
                    return typeof(float);
                case DbColumnType.Int32:
                    return typeof(int);
                case DbColumnType.Int64:
                    return typeof(long);
                case DbColumnType.SByte:
                    return typeof(sbyte);
                case DbColumnType.Int16:
                    return typeof(short);
                case DbColumnType.String:
                    return typeof(string);
                case DbColumnType.UInt32:
                    return typeof(uint);
                case DbColumnType.UInt64:
                    return typeof(ulong);
                case DbColumnType.UInt16:
                    return typeof(ushort);
                case DbColumnType.DateTime:
                    return typeof(DateTime);
                case DbColumnType.TimeSpan:
                    return typeof(TimeSpan);
                case DbColumnType.Guid:
                    return typeof(Guid);
                case DbColumnType.Enum:
                    return typeof (int);
                case DbColumnType.Uri:
                    return typeof(Uri);
            }
           
            throw new Exception(String.Format("Exension does not support the type {0}", user));
        }

        /// <summary>
        /// Only value types can be Nullable&lt;T&gt;, so reference types return false straight
        /// away.
        /// </summary>
        private static bool IsNullableType(this Type typeToCheck)
        {
            if (!typeToCheck.GetTypeInfo().IsValueType)
                return false;

            return typeToCheck.GetTypeInfo().IsGenericType && typeToCheck.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        /// <summary>
        /// Returns null for reference types, so no string, Uri or other reference value ever counts
        /// as default. An empty string is still written with no text, because its UTF-8 form has no
        /// bytes.
        /// </summary>
        private static object GetDefault(this Type typeToCheck)
        {
            if (!typeToCheck.GetTypeInfo().IsValueType)
                return null;

            // Default value type
            return Activator.CreateInstance(typeToCheck);
        }

        private static bool IsDefaultValueType(Object item, Type propertyType)
        {

            var val = GetDefault(propertyType);

            // Compares boxed values. For example, a boxed double 0.0 equals the default double and
            // is skipped, while 0.5 is written.
            return item.Equals(val);
        }
    }
}
