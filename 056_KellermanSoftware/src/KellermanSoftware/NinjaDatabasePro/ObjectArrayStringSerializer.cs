/*
 * Converts a list of simple values to one string and back. Each non-null value becomes marker byte
 * 1, a one-byte type code and a UTF-8 text payload, and the payload is left out when the value
 * equals its type's default. A null becomes a single 0 byte. Serialize joins the encoded values
 * with a separator byte and decodes the whole byte list as UTF-8. Deserialize splits on '|',
 * re-encodes each part and rebuilds the value from its type code and payload.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Caching.Internal;

namespace KellermanSoftware.NinjaDatabasePro
{
  /// <summary>
  /// Serializer class for simple objects and lists
  /// </summary>
  public static class ObjectArrayStringSerializer
  {
    #region Methods

    /// <summary>
    /// Deserialize the string into a C# list
    /// </summary>
    /// <param name="serializedString">list of objects</param>
    /// <returns>object list</returns>
    public static List<object> Deserialize(string serializedString)
    {
      var values = new List<object>();
      string text = serializedString;
      // Empty input gives an empty list instead of one entry; otherwise each separator adds one
      // value, so two separators give three values.
      if (text.Length == 0)
      {
        return values;
      }

      var parts = text.Split(new[] { '|' });

      foreach (var part in parts)
      {
        values.Add(DeserializeValue(part));
      }

      return values;
    }

    /// <summary>
    /// Serialize the objects from the list into a simple string 
    /// </summary>
    /// <param name="objects">list of objects</param>
    /// <returns>serialized list</returns>
    public static string Serialize(List<object> objects)
    {
      // Initial capacity assumes about three bytes per value: marker, type code and one more byte.
      var bytes = new List<byte>(objects.Count * 3);
      // Only the first byte of the decoded separator text is used.
      byte separator = GetBytes(ErrorMessages.DecodeString(6, 24, 768444165, 8)).First();

      for (int index = 0; index < objects.Count; index++)
      {
        object value = objects[index];

        if (value == null)
        {
          bytes.Add(0);
        }
        else
        {
          SerializeValue(value, bytes);
        }

        // Separators go only between values, so n values get n-1 separators, and a list holding
        // just null yields the single 0 byte.
        if (index < objects.Count - 1)
        {
          bytes.Add(separator);
        }
      }

      // The header bytes become characters of the returned string; Deserialize turns them back
      // into bytes with the same UTF-8 encoding.
      return GetString(bytes.ToArray(), 0);
    }

    #endregion

    #region Private Methods

    private static object DeserializeValue(string serializedString)
    {
      byte[] bytes = GetBytes(serializedString);

      // Marker 0 is what Serialize writes for null.
      if (bytes[0] == 0)
      {
        return null;
      }

      // The second byte selects the target type; an unknown code throws inside GetTypeFromCode.
      Type type = GetTypeFromCode((ValueTypeCode)bytes[1]);

      // Only marker and type code are present because the payload was omitted for a default value,
      // so the default is rebuilt: empty for string, Activator's zero value otherwise, e.g. 0 for
      // int or false for bool.
      if (bytes.Length <= 2)
      {
        if (type == typeof(string))
        {
          return string.Empty;
        }

        return Activator.CreateInstance(type);
      }

      string text = GetString(bytes, 2);

      // ToBytes writes a payload for bool only when the value is true, since false is the default
      // and is omitted, so any payload means true.
      if (type == typeof(bool))
      {
        return true;
      }

      if (type == typeof(DateTime))
      {
        // The payload is the invariant tick count written by ToBytes.
        return new DateTime(Convert.ToInt64(text));
      }

      return Common.ChangeType(text, typeof(string), type);
    }

    private static void SerializeValue(object value, List<byte> bytes)
    {
      Type valueType = value.GetType();
      Type type = GetUnderlyingType(valueType);

      // Marker 1 distinguishes a present value from the null marker 0.
      bytes.Add(1);
      bytes.Add((byte)GetTypeCode(type));

      // GetDefault gives null for reference types, so a non-null string or Uri always gets its
      // payload written.
      if (!IsDefault(value, type))
      {
        bytes.AddRange(ToBytes(value, type));
      }
    }

    private static string GetString(byte[] bytes, int index)
    {
      var encoding = new UTF8Encoding();
      // Decodes from index to the end; index 2 skips the marker and type code.
      return encoding.GetString(bytes, index, bytes.Length - index);
    }

    private static byte[] GetBytes(string str)
    {
      var encoding = new UTF8Encoding();
      return encoding.GetBytes(str);
    }

    private static IEnumerable<byte> ToBytes(object value, Type type)
    {
      string text;
      if (type == typeof(DateTime))
      {
        // Ticks are formatted with the invariant culture so the digits do not depend on the
        // current culture.
        text = Convert.ToDateTime(value).Ticks.ToString(CultureInfo.InvariantCulture);
      }
      else if (type == typeof(bool))
      {
        // Reached only for true, because false is a default and never gets a payload; the text is
        // a fixed value.
        text = MemoryStorageStream.DecodeString(null, null, 3, 871895900);
      }
      else
      {
        // Other types use ToString with one substring replaced before encoding.
        text = value.ToString().Replace(ErrorMessages.DecodeString(20, 26, 768444173, 0), Segment.DecodeString(1005590104, 1, 6));
      }

      return GetBytes(text);
    }

    private static Type GetUnderlyingType(Type type)
    {
      bool nullable = IsNullable(type);
      // A Nullable<T> maps to T, so the type code matches the inner type.
      return nullable ? Nullable.GetUnderlyingType(type) : type;
    }

    private static ValueTypeCode GetTypeCode(Type type)
    {
      if (type == typeof(bool))
        return ValueTypeCode.Boolean;
      if (type == typeof(byte))
        return ValueTypeCode.Byte;
      if (type == typeof(char))
        return ValueTypeCode.Char;
      if (type == typeof(decimal))
        return ValueTypeCode.Decimal;
      if (type == typeof(double))
        return ValueTypeCode.Double;
      if (type == typeof(float))
        return ValueTypeCode.Single;
      if (type == typeof(int))
        return ValueTypeCode.Int32;
      if (type == typeof(long))
        return ValueTypeCode.Int64;
      if (type == typeof(sbyte))
        return ValueTypeCode.SByte;
      if (type == typeof(short))
        return ValueTypeCode.Int16;
      if (type == typeof(string))
        return ValueTypeCode.String;
      if (type == typeof(uint))
        return ValueTypeCode.UInt32;
      if (type == typeof(ulong))
        return ValueTypeCode.UInt64;
      if (type == typeof(ushort))
        return ValueTypeCode.UInt16;
      if (type == typeof(DateTime))
        return ValueTypeCode.DateTime;
      if (type == typeof(TimeSpan))
        return ValueTypeCode.TimeSpan;
      if (type == typeof(Guid))
        return ValueTypeCode.Guid;
      if (type == typeof(Uri))
        return ValueTypeCode.Uri;
      // Enums are checked last and all share one code; the enum type itself is not recorded.
      if (type.IsEnum)
        return ValueTypeCode.Enum;
      // Any other type throws NotSupportedException with the type's full name appended.
      throw new NotSupportedException(RecordCache.DecodeString('Ç', 2, 1245009911) + type.FullName);
    }

    private static Type GetTypeFromCode(ValueTypeCode typeCode)
    {
      Type type;
      switch (typeCode)
      {
        case ValueTypeCode.Boolean:
          type = typeof(bool);
          break;
        case ValueTypeCode.Byte:
          type = typeof(byte);
          break;
        case ValueTypeCode.Char:
          type = typeof(char);
          break;
        case ValueTypeCode.Decimal:
          type = typeof(decimal);
          break;
        case ValueTypeCode.Double:
          type = typeof(double);
          break;
        case ValueTypeCode.Single:
          type = typeof(float);
          break;
        case ValueTypeCode.Int32:
          type = typeof(int);
          break;
        case ValueTypeCode.Int64:
          type = typeof(long);
          break;
        case ValueTypeCode.SByte:
          type = typeof(sbyte);
          break;
        case ValueTypeCode.Int16:
          type = typeof(short);
          break;
        case ValueTypeCode.String:
          type = typeof(string);
          break;
        case ValueTypeCode.UInt32:
          type = typeof(uint);
          break;
        case ValueTypeCode.UInt64:
          type = typeof(ulong);
          break;
        case ValueTypeCode.UInt16:
          type = typeof(ushort);
          break;
        case ValueTypeCode.DateTime:
          type = typeof(DateTime);
          break;
        case ValueTypeCode.TimeSpan:
          type = typeof(TimeSpan);
          break;
        case ValueTypeCode.Guid:
          type = typeof(Guid);
          break;
        case ValueTypeCode.Uri:
          type = typeof(Uri);
          break;
        case ValueTypeCode.Enum:
          // An Enum code rebuilds as int, not as the original enum type.
          type = typeof(int);
          break;
        default:
          // An unrecognized code throws a general Exception with the code formatted into the
          // message.
          throw new Exception(string.Format(Segment.DecodeString(1005590102, 5, 4), typeCode));
      }
      return type;
    }

    private static bool IsNullable(Type type)
    {
      // True only for constructed Nullable<T> types.
      return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
    }

    private static object GetDefault(Type type)
    {
      // Value types get their zero value from Activator, and reference types get null.
      return (type.IsValueType) ? Activator.CreateInstance(type) : null;
    }

    private static bool IsDefault(object value, Type type)
    {
      // object.Equals compares boxed values by value, so a boxed 0 equals the Activator-created 0.
      return object.Equals(value, GetDefault(type));
    }
    #endregion

    [StructLayout(LayoutKind.Auto)]
    internal struct Owner
    {
      internal NinjaDbPro Database;
    }
  }
}
