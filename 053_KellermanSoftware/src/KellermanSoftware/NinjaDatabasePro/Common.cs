/*
 * Static helpers for the index code: a generic equality check, the text of a unique-index
 * violation message, and a type conversion that reports failed or lossy conversions as an
 * InvalidCastException. ChangeType uses IsNullableType to unwrap Nullable types before converting
 * and routes its failures through ThrowInvalidCast.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace KellermanSoftware.NinjaDatabasePro
{
    public static class Common
    {
        /// <summary>
        /// Uses the type's default equality comparer, so two nulls compare equal and an overridden
        /// Equals or IEquatable&lt;T&gt; implementation decides the result.
        /// </summary>
        public static bool Compare<TCustom>(TCustom x, TCustom y)
        {
            return EqualityComparer<TCustom>.Default.Equals(x, y);
        }


        /// <summary>
        /// Builds the message that is sent when a unique index violation occurs
        /// </summary>        
        public static string BuildUniqueIndexViolationMessage(object indexValue, long primaryKey, string className, string indexName)
        {
            // Composite index values arrive as a List<object>, and the exact type is checked, so a
            // subclass of the list takes the single-value branch. Each element is written followed
            // by a comma: values 5 and null produce the key text "5,<null>,".
            if (indexValue!=null  && indexValue.GetType() == typeof(List<object>))
            {
                StringBuilder indexBuilder = new StringBuilder();

                List<object> keys = (List<object>)indexValue;

                foreach (object key in keys)
                {
                    if (key == null)
                    {
                        indexBuilder.Append("<null>");
                    }
                    else
                    {
                        indexBuilder.Append(key.ToString());
                    }
                    indexBuilder.Append(",");
                }

                const string msgFormat = "Cannot add key {0} with primary key {1} to unique index.  Class {2} Index {3}";

                return string.Format(msgFormat, indexBuilder, primaryKey, className, indexName);
            }
            else
            {
                // Single values are formatted directly; string.Format writes a null argument as
                // empty text.
                const string msgFormat = "Cannot add key {0} with primary key {1} to unique index.  Class {2} Index {3}";

                return String.Format(msgFormat, indexValue, primaryKey, className, indexName);
            }
        }

        #region >>> Methods
        /// <summary>
        /// Determines if the type is a Nullable type
        /// </summary>
        private static bool IsNullableType(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        /// <summary>
        /// Converts from a type to another type
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="valueType">Type of the value.</param>
        /// <param name="conversionType">Type of the conversion.</param>
        public static object ChangeType(object value, Type valueType, Type conversionType)
        {
            //If the conversion type is nullable we need to get the underlying type
            if (IsNullableType(conversionType))
            {
                // A null value maps to null for a nullable target. Otherwise the conversion
                // proceeds against the underlying type, so int? becomes int.
                if (value == null)
                {
                    return null;
                }
                else
                {
                    conversionType = Nullable.GetUnderlyingType(conversionType);
                }
            }

            //If the value type is nullable we need to get the underlying type
            if (IsNullableType(valueType))
            {
                // A nullable source is unwrapped only when the target is string or when an int?
                // goes to an enum, which lets the enum test below match.
                Type underlyingType = Nullable.GetUnderlyingType(valueType);
                if (conversionType == typeof(string) || (underlyingType == typeof(int) && conversionType.IsEnum))
                {
                    valueType = underlyingType;
                }
            }

            // A char source is turned into its numeric code first so it can reach numeric targets;
            // 'A' becomes 65.
            if (valueType == typeof(char) && conversionType != typeof(string))
            {
                value = Convert.ToUInt16(value);
            }

            // Conversions from any other primitive type to char are rejected before Convert is
            // called.
            if (valueType.IsPrimitive && conversionType == typeof(char) && valueType != conversionType)
            {
                ThrowInvalidCast(valueType, conversionType, value);
            }

            object result = null;

            try
            {
                // An int going to an enum goes through Enum.ToObject, since Convert.ChangeType
                // does not produce enum values.
                if (valueType == typeof(int) && conversionType.IsEnum)
                {
                    result = Enum.ToObject(conversionType, value);
                }
                else
                {
                    // Uses the current culture, so parsing text such as "1,5" depends on the
                    // machine's settings.
                    result = Convert.ChangeType(value, conversionType, System.Globalization.CultureInfo.CurrentCulture);
                }

                // A value outside float range becomes infinity when converted; a double of 1e39
                // gives infinity and is treated as a failed cast.
                if (conversionType == typeof(float) && float.IsInfinity((float)result))
                {
                    ThrowInvalidCast(valueType, conversionType, value);
                }
            }
            catch
            {
                // Any exception from the conversion is replaced by an InvalidCastException,
                // including the one Convert raises for a null value with a non-nullable target.
                ThrowInvalidCast(valueType, conversionType, value);
            }

            return result;
        }

        /// <summary>
        /// Throws an InvalidCastException describing the failed conversion
        /// </summary>
        private static void ThrowInvalidCast(Type valueType, Type conversionType, object value)
        {
            string valueText = string.Empty;

            // Getting the text is guarded so that a ToString that throws does not hide the cast
            // failure.
            try
            {
                if (value == null)
                {
                    valueText = "<null>";
                }
                else
                {
                    valueText = value.ToString();
                }
            }
            catch (Exception)
            {
            }

            throw new InvalidCastException(string.Format("Cannot convert from {0} to {1}", valueType, conversionType, valueText));
        }
        #endregion
    }
}
