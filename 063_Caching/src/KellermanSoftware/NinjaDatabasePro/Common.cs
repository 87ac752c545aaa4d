/*
 * Static helpers for the index code: a default-equality comparison, the text of unique-index
 * violation errors, and a value conversion. The conversion unwraps nullable types, sends
 * int-to-enum through Enum.ToObject and turns every failed conversion into an
 * InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Internal helper methods
    /// </summary>
    public static class Common
    {
        /// <summary>
        ///Compares two items
        /// </summary>
        public static bool Compare<TCustom>(TCustom x, TCustom y)
        {
            // Uses the type's default comparer, so null equals null and two strings match when
            // their characters are equal, not when they are the same object.
            return EqualityComparer<TCustom>.Default.Equals(x, y);
        }
        
        public static string BuildUniqueIndexViolationMessage(object indexValue, long primaryKey,
                                       string className, string indexName)
        {
            // Only an exact List<object> is joined item by item. A subclass or any other value,
            // such as a serialized key string, is formatted with its own ToString. Each item gets
            // a separator after it, so the values 1 and "a" give "1, a, ".
            if (indexValue != null && indexValue.GetType() == typeof(List<object>))
            {
                var sb = new StringBuilder();
                var list = (List<object>) indexValue;

                foreach (var indexObject in list)
                {
                    if (indexObject == null)
                        sb.Append("null");
                    else
                        sb.Append(indexObject.ToString());

                    sb.Append(", ");
                }

                const string MESSAGE = "The attempted insert or update violates the unique index constraint for " +
                                       "primary key {1} in class {2} index {3} on values ({0})";

                return string.Format(MESSAGE, sb, primaryKey, className, indexName);
            }
            else
            {
                const string MESSAGE = "The attempted insert or update violates the unique index constraint for " +
                                       "primary key {1} in class {2} index {3} on values ({0})";

                return string.Format(MESSAGE, indexValue, primaryKey, className, indexName);
            }
        }

        public static object ChangeType(object value, Type valueType, Type conversionType)
        {
            // A nullable target accepts a null value as is. Otherwise the conversion runs against
            // the underlying type, so int? behaves as int.
            if (IsNullableType(conversionType))
            {
                if (value == null)
                {
                    return null;
                }

                conversionType = Nullable.GetUnderlyingType(conversionType);
            }

            if (IsNullableType(valueType))
            {
                Type underlyingType = Nullable.GetUnderlyingType(valueType);

                // A nullable source is treated as its underlying type only when converting to
                // string, or from int? to an enum. Other nullable sources keep their type for the
                // checks below.
                if (conversionType == typeof(string) || (underlyingType == typeof(int) && conversionType.IsEnum))
                {
                    valueType = underlyingType;
                }
            }

            // A char source becomes its numeric code so Convert.ChangeType can reach numeric
            // targets. For example, 'A' becomes 65 before converting to int. valueType stays char
            // for the checks that follow.
            if (valueType == typeof(char) && conversionType != typeof(string))
            {
                value = Convert.ToUInt16(value);
            }

            //No implicit conversions from other primitive types to char
            if (valueType.IsPrimitive && conversionType == typeof(char) && valueType != conversionType)
            {
                ThrowConversionError(valueType, conversionType, value);
            }

            object conversion = null;

            try
            {
                // An int headed for an enum uses Enum.ToObject, which also accepts numbers that
                // match no named member. Every other pair goes through Convert.ChangeType with the
                // current culture, so parsing "1,5" as a double depends on the thread's culture.
                if (valueType == typeof(int) && conversionType.IsEnum)
                    conversion = Enum.ToObject(conversionType, value);
                else
                    conversion = Convert.ChangeType(value, conversionType, CultureInfo.CurrentCulture);

                //Silverlight apparently doesn't throw OverflowException for double to float so we are doing our own checking 
                if (conversionType == typeof(float) && float.IsInfinity((float)conversion))
                {
                    // For example, 1e39 as a double converts to float infinity and is rejected
                    // here.
                    ThrowConversionError(valueType, conversionType, value);
                }
            }
            catch
            {
                // Any exception raised inside, including the one thrown just above, is caught here
                // and raised again as a fresh InvalidCastException.
                ThrowConversionError(valueType, conversionType, value);
            }

            return conversion;
        }

        private static void ThrowConversionError(Type valueType, Type conversionType, object value)
        {
            string valueString = string.Empty;

            //ToString() might throw, just ignore the ToString() if it throws
            try
            {
                if (value == null)
                    valueString = "null";
                else
                    valueString = value.ToString();
            }
            catch (Exception)
            {
            }

            // The format string comes from Constraint.RequiredAttribute.UnscrambleText. It
            // receives the source type, the target type and the value text as its three arguments.
            throw new InvalidCastException(
                string.Format(Constraint.RequiredAttribute.UnscrambleText(7, 939262696, null), valueType, conversionType, valueString));
        }

        private static bool IsNullableType(Type type)
        {
            // True only for Nullable<T> types such as int?. Strings and other reference types
            // return false.
            return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }
    }
}
