/*
 * Static helpers for equality through the default comparer, for building the unique-index
 * violation message and for converting values between types. ChangeType unwraps nullable targets,
 * and unwraps nullable sources only for string or int-to-enum targets. It turns chars into their
 * numeric codes, maps int to enum directly and sends everything else through Convert.ChangeType.
 * Conversion failures surface as an InvalidCastException built by one shared helper.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace KellermanSoftware.NinjaDatabasePro;

public static class Common
{
    public static bool Compare<TCustom>(TCustom x, TCustom y)
    {
        return EqualityComparer<TCustom>.Default.Equals(x, y);
    }

    public static string BuildUniqueIndexViolationMessage(object indexValue, long primaryKey, string className, string indexName)
    {
        // Only an exact List<object> is joined; other collections are formatted with their own
        // ToString. Items are joined with ", ", leaving a trailing separator, e.g. [5, null] gives
        // "5, null, ".
        if (indexValue != null && indexValue.GetType() == typeof(List<object>))
        {
            StringBuilder stringBuilder = new StringBuilder();
			List<object> list = (List<object>)indexValue;
            foreach (object item in list)
            {
                if (item == null)
                {
					stringBuilder.Append("null");
                }
                else
                {
					stringBuilder.Append(item.ToString());
                }

                stringBuilder.Append(", ");
            }

            string format = "A unique index violation was detected. Index value = {0}, RowID = {1}, class = {2}, IndexName = {3}";
            object[] array = new object[4];
            array[0] = stringBuilder;
            array[1] = primaryKey;
            array[2] = className;
            array[3] = indexName;

			return string.Format(format, array);
        }
        else
        {
            string format2 = "A unique index violation was detected. Index value = {0}, RowID = {1}, class = {2}, IndexName = {3}";
            object[] array2 = new object[4];
			array2[0] = indexValue;
			array2[1] = primaryKey;
			array2[2] = className;
			array2[3] = indexName;

			return string.Format(format2, array2);
        }
    }

    private static bool IsNullableType(Type type)
    {
        return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
    }

    public static object ChangeType(object value, Type valueType, Type conversionType)
    {
        // A null value for a nullable target returns null; otherwise the target is unwrapped, so
        // int? is converted as int.
        if (IsNullableType(conversionType))
        {
            if (value == null)
            {
                return null;
            }

            conversionType = Nullable.GetUnderlyingType(conversionType);
        }

        // A nullable source is treated as its underlying type only for string targets or int? to
        // enum.
        if (IsNullableType(valueType))
        {
            Type underlyingType = Nullable.GetUnderlyingType(valueType);
            if (conversionType == typeof(string) || (underlyingType == typeof(int) && conversionType.IsEnum))
            {
                valueType = underlyingType;
            }
        }

        // A char source is replaced by its UInt16 code, e.g. 'A' becomes 65, so numeric targets
        // can be reached.
        if (valueType == typeof(char) && conversionType != typeof(string))
        {
            value = Convert.ToUInt16(value);
        }

        // Any other primitive going to char is rejected, e.g. int 65 to char throws.
        if (valueType.IsPrimitive && conversionType == typeof(char) && valueType != conversionType)
        {
            ThrowInvalidCast(valueType, conversionType, value);
        }

        object obj = null;
        try
        {
            if (valueType == typeof(int) && conversionType.IsEnum)
            {
                // Enum.ToObject does not check that the value is defined, so 99 yields an enum
                // value of 99.
                return Enum.ToObject(conversionType, value);
            }
            else
            {
                // Uses the current culture, so a string such as "1.5" parses differently depending
                // on its decimal separator.
                obj = Convert.ChangeType(value, conversionType, CultureInfo.CurrentCulture);
            }

            // A double too large for float converts to Infinity, which is reported as a failed
            // cast.
            if (conversionType == typeof(float) && float.IsInfinity((float)obj))
            {
                ThrowInvalidCast(valueType, conversionType, value);
            }
        }
        catch
        {
            // Also catches the exception thrown at the infinity check and throws a new one with
            // the same message.
            ThrowInvalidCast(valueType, conversionType, value);
        }

        return obj;
    }

    /// <summary>
    /// Always throws; if the value's ToString fails, the message reports an empty value instead.
    /// </summary>
    private static void ThrowInvalidCast(Type valueType, Type conversionType, object value)
    {
        string valueToReport = string.Empty;
        try
        {
            if (value == null)
            {
                valueToReport = "null";
            }
            else
            {
                valueToReport = value.ToString();
            }
        }
        catch (Exception)
        {
        }

        throw new InvalidCastException(string.Format("Unable to convert {0} to {1}.  {2} is not a valid type or exceeds the size limit of the field", valueType, conversionType, valueToReport));
    }
}
