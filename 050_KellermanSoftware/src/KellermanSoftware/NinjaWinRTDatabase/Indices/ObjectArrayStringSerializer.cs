/*
 * Packs a list of values into one string and reads it back. Each entry becomes UTF-8 bytes made of
 * a presence byte, a TypeEnum type byte and the value's text, with a separator byte between
 * entries. Serialize walks the list, writing 0 for null entries and otherwise calling the private
 * Serialize overload, which uses GetTypeToByte and ObjectToBytes. Deserialize splits the string on
 * '|' and rebuilds each piece through GetObjectFromString and GetTypeFromByte. Values equal to
 * their type's default carry no text and are recreated with Activator.CreateInstance. The internal
 * methods at the end each forward to one framework call.
 */
using KellermanSoftware.Indexing;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Xml.Serialization;

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    /// <summary>
    /// Every member is static and no field is kept, so calls share no state and need no order.
    /// </summary>
    public static class ObjectArrayStringSerializer
    {
        /// <summary>
        /// For example, [null, 0] yields byte 0, the separator, then 1 and the TypeInt code with no
        /// digits, because 0 is int's default. An empty list yields an empty string, and a null
        /// list throws on objects.Count.
        /// </summary>
        public static string Serialize(List<object> objects)
        {
            List<byte> data = new List<byte>(objects.Count * 3);
            // Only the first UTF-8 byte of the decoded string is used as the separator.
            byte separator = GetBytesFromString(MemoryStorage.DecodeString(716981851, 0, 29, null)).First();

            for (int i = 0; i < objects.Count; i++)
            {
                object item = objects[i];

                //Add the object as a type and its value
                if (item == null)
                {
                    //Type indicator
                    data.Add(0);
                }
                else
                {
                    Serialize(item, data);
                }

                // The separator goes only between entries, so the output never ends with one.
                if (i < objects.Count - 1) data.Add(separator);
            }

            // The whole byte list is decoded as UTF-8 from offset 0, so the presence and type
            // bytes become characters of the returned string.
            return BytesToString(data.ToArray(), 0);
        }

        public static List<object> Deserialize(string serializedString)
        {
            List<object> objects = new List<object>();
            string[] pieces = serializedString.Split('|');

            foreach (var piece in pieces)
            {
                objects.Add(GetObjectFromString(piece));
            }

            return objects;
        }

        /// <summary>
        /// Rebuilds one entry from its bytes: byte 0 is the presence marker, byte 1 is the type
        /// code, and any bytes after them are the value text.
        /// </summary>
        private static object GetObjectFromString(string input)
        {
            byte[] bytes = GetBytesFromString(input);

            // A leading 0 is the null marker written by Serialize.
            if (bytes[0] == 0x00) return null;

            // An Enum code maps to int here, so enum values are not returned as their enum type.
            Type type = GetTypeFromByte((TypeEnum)bytes[1]);

            // Exactly two bytes means Serialize wrote no text because the value equalled its
            // type's default; int 0 comes back from Activator.CreateInstance as 0, and false as
            // false. String is handled separately because it has no parameterless constructor, and
            // an empty string is written with no text.
            if (bytes.Length <= 2)
            {
                if (type == typeof(String)) return String.Empty;

                return Activator.CreateInstance(type);
            }

            string value = BytesToString(bytes, 2);

            // Any text at all means true, because false is bool's default and is written with no
            // text.
            if (type == typeof(Boolean))
            {
                return true;
            }
            else if (type == typeof(DateTime))
            {
                // The text is the tick count that ObjectToBytes wrote with the invariant culture.
                return new DateTime(long.Parse(value));
            }

            // Every other type is converted from its string text by ReflectionCache.ConvertValue.
            return ReflectionCache.ConvertValue(value, typeof(string), type);
        }

        /// <summary>
        /// Writes the present marker 1 and the type byte, then the value text unless the value
        /// equals its type's default.
        /// </summary>
        private static void Serialize(object o, List<byte> bytes)
        {
            Type type = GetConcreteTypeFromNullable(o.GetType());

            //Type indicator
            bytes.Add((byte)0x1);
            bytes.Add((byte)GetTypeToByte(type));

            // For reference types the comparison is against null, which o never is here, so a
            // string always has its text written, even when it is empty.
            if (IsNullable(o, type))
            {                
                //Do nothing, its just a type indicator
                //Don't want to add a value
            }
            else
            {
                bytes.AddRange(ObjectToBytes(o, type));
            }           
        }

        /// <summary>
        /// Decodes from offset to the end of the array; GetObjectFromString passes 2 to skip the
        /// marker and type bytes.
        /// </summary>
        private static string BytesToString(byte[] input, int offset)
        {
            UTF8Encoding enc = new UTF8Encoding();
            return enc.GetString(input, offset, input.Length - offset);
        }

        private static byte[] GetBytesFromString(string s)
        {
            UTF8Encoding enc = new UTF8Encoding();
            byte[] b = enc.GetBytes(s);

            return b;
        }
      

        /// <summary>
        /// Builds the value text and returns its UTF-8 bytes.
        /// </summary>
        private static IEnumerable<byte> ObjectToBytes(object o, Type t)
        {
            string value;
            
            if (t == typeof(DateTime))
            {
                // A DateTime whose Ticks is 5 is written as the text "5".
                var time = Convert.ToDateTime(o);
                long val = time.Ticks;
                value = val.ToString(CultureInfo.InvariantCulture);
            }           
            else if (t == typeof(Boolean))
            {
                // Only true reaches this branch, since false equals bool's default and is skipped,
                // so a fixed text is enough to mark it.
                value = StringDecoder.DecodeString(16, 1, 1794408195);
            }
            else
            {
                // Uses the object's own ToString, then replaces one decoded substring with another
                // before encoding.
                value = o.ToString().Replace(MemoryStorage.DecodeString(716981853, 6, 16, null), Field.DecodeString(o, 4, 111254858));
            }

            return GetBytesFromString(value);
        }

        /// <summary>
        /// Returns the underlying T for Nullable&lt;T&gt; and the type unchanged otherwise.
        /// </summary>
        private static Type GetConcreteTypeFromNullable(Type type)
        {
            if (CanBeNull(type) == false) return type;

            return Nullable.GetUnderlyingType(type);
        }

        /// <summary>
        /// Maps a supported type to its TypeEnum code. Enum types are tested last through IsEnum
        /// and all share TypeEnum.Enum. Any other type throws NotSupportedException with the type's
        /// full name.
        /// </summary>
        private static TypeEnum GetTypeToByte(Type t)
        {
            TypeEnum size;

            if (t == typeof(Boolean)) size = TypeEnum.TypeBoolean;
            else if (t == typeof(byte)) size = TypeEnum.TypeByte;
            else if (t == typeof(char)) size = TypeEnum.TypeChar;
            else if (t == typeof(decimal)) size = TypeEnum.TypeDecimal;
            else if (t == typeof(double)) size = TypeEnum.TypeDouble;
            else if (t == typeof(float)) size = TypeEnum.TypeFloat;
            else if (t == typeof(int)) size = TypeEnum.TypeInt;
            else if (t == typeof(long)) size = TypeEnum.TypeLong;
            else if (t == typeof(sbyte)) size = TypeEnum.TypeSbyte;
            else if (t == typeof(short)) size = TypeEnum.TypeShort;
            else if (t == typeof(string)) size = TypeEnum.TypeString;
            else if (t == typeof(uint)) size = TypeEnum.TypeUint;
            else if (t == typeof(ulong)) size = TypeEnum.TypeUlong;
            else if (t == typeof(ushort)) size = TypeEnum.TypeUshort;
            else if (t == typeof(DateTime)) size = TypeEnum.TypeDateTime; 
            else if (t == typeof(TimeSpan)) size = TypeEnum.TimeSpan; 
            else if (t == typeof(Guid)) size = TypeEnum.Guid;           
            else if (t == typeof(Uri)) size = TypeEnum.Uri;
            else if (t.GetTypeInfo().IsEnum) size = TypeEnum.Enum;
            else throw new NotSupportedException(string.Format(ExpiringCache.ReadPooledString(3L, null, 6, 1904298538), t.FullName));
           
            return size;
        }

        /// <summary>
        /// Reverses GetTypeToByte for each code, except that Enum becomes int; an unknown code
        /// throws.
        /// </summary>
        private static Type GetTypeFromByte(TypeEnum typesize)
        {
            Type t;

            switch (typesize)
            {
                case TypeEnum.TypeBoolean:
                    t = typeof(Boolean);
                    break;

                case TypeEnum.TypeByte:
                    t = typeof(byte);
                    break;

                case TypeEnum.TypeChar:
                    t = typeof(char);
                    break;

                case TypeEnum.TypeDecimal:
                    t = typeof(decimal);
                    break;

                case TypeEnum.TypeDouble:
                    t = typeof(double);
                    break;

                case TypeEnum.TypeFloat:
                    t = typeof(float);
                    break;

                case TypeEnum.TypeInt:
                    t = typeof(int);
                    break;

                case TypeEnum.TypeLong:
                    t = typeof(long);
                    break;

                case TypeEnum.TypeSbyte:
                    t = typeof(sbyte);
                    break;

                case TypeEnum.TypeShort:
                    t = typeof(short);
                    break;

                case TypeEnum.TypeString:
                    t = typeof(string);
                    break;

                case TypeEnum.TypeUint:
                    t = typeof(uint);
                    break;

                case TypeEnum.TypeUlong:
                    t = typeof(ulong);
                    break;

                case TypeEnum.TypeUshort:
                    t = typeof(ushort);
                    break;

                case TypeEnum.TypeDateTime:
                    t = typeof(DateTime);
                    break;

                case TypeEnum.TimeSpan:
                    t = typeof(TimeSpan);
                    break;

                case TypeEnum.Guid:
                    t = typeof(Guid);
                    break;

                case TypeEnum.Uri:
                    t = typeof(Uri);
                    break;

                case TypeEnum.Enum:
                    t = typeof(int);
                    break;

                default:
                    throw new Exception(string.Format(MemoryStorage.DecodeString(716981886, 0, 13, null), typesize));
            }

            return t;
        }

        private static bool CanBeNull(Type type)
        {
            // True only for closed Nullable<T> types such as int?.
            return type.GetTypeInfo().IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        /// <summary>
        /// Gives the default instance for value types, such as 0, false or DateTime with zero
        /// ticks, and null for reference types.
        /// </summary>
        private static object CreateObjectForNullableType(Type type)
        {
            if (type.GetTypeInfo().IsValueType) return Activator.CreateInstance(type);

            return null;
        }

        private static bool IsNullable(object p, Type t)
        {
            // Tests whether p equals the default value of t; Serialize uses this to leave out the
            // value text.
            return Equals(p, CreateObjectForNullableType(t));
        }

        /// <summary>
        /// Returns member.Name; key1 and key2 play no part in the result.
        /// </summary>
        [SecuritySafeCritical]
        internal static string GetMemberName<T>(T member, short key1, int key2) where T : MemberInfo
        {
            return member.Name;
        }

        [SecuritySafeCritical]
        internal static string GetTypeFullName<T>(T type, int key1, short key2) where T : Type
        {
            return type.FullName;
        }

        [SecuritySafeCritical]
        internal static string DecodeWithEncoding<T>(T encoding, byte[] bytes, int index, int count, int key1, char key2) where T : Encoding
        {
            return encoding.GetString(bytes, index, count);
        }

        [SecuritySafeCritical]
        internal static CultureInfo GetCurrentCulture(int key1, int key2)
        {
            return CultureInfo.CurrentCulture;
        }

        /// <summary>
        /// Converts value with Convert.ChangeType using the given provider; the key arguments do
        /// not change the result.
        /// </summary>
        [SecuritySafeCritical]
        internal static object ChangeValueType<T0, T1, T2>(T1 value, T2 conversionType, T0 provider, int key1, char key2) where T0 : IFormatProvider where T2 : Type
        {
            return Convert.ChangeType(value, conversionType, provider);
        }

        /// <summary>
        /// The awaiter is passed by ref, and only its IsCompleted flag is read.
        /// </summary>
        [SecuritySafeCritical]
        internal static bool IsTaskCompleted(ref TaskAwaiter awaiter, int key1, short key2)
        {
            return awaiter.IsCompleted;
        }

        [SecuritySafeCritical]
        internal static decimal MultiplyDecimal(decimal input, decimal b, char key1, int key2)
        {
            return input * b;
        }

        /// <summary>
        /// Casts s and format to string before calling TryParseExact, so passing any other class
        /// type throws InvalidCastException; on success, result holds the parsed date.
        /// </summary>
        [SecuritySafeCritical]
        internal static bool TryParseDateExact<T0, T1, T2>(T2 s, T1 format, T0 provider, DateTimeStyles style, ref DateTime result, short key1, int key2) where T0 : IFormatProvider where T1 : class where T2 : class
        {
            return DateTime.TryParseExact((string)(object)s, (string)(object)format, provider, style, out result);
        }

        [SecuritySafeCritical]
        internal static void SerializeToXml<T0, T1, T2>(T2 serializer, T1 writer, T0 o, int key1, short key2) where T1 : TextWriter where T2 : XmlSerializer
        {
            // Writes o to the given writer through the supplied XmlSerializer.
            serializer.Serialize(writer, o);
        }
    }
}
