using System;
using System.ComponentModel;
using System.Globalization;

namespace KellermanSoftware.CsvReports
{
    /// <summary>
    /// Converts raw field text into a target type, including Nullable, enum, Guid and bool targets.
    /// </summary>
    internal static class ConvertLogic
    {
        /// <summary>
        /// This method extends Convert.ChangeType. It can convert not only to value types
        /// like Int, Double but also to Nullable Type, Reference Type and even Enums.
        /// This method is useful when converting a string into a type that is not known.
        /// </summary>
        /// <param name="value">value to convert</param>
        /// <param name="conversionType">type of result</param>
        /// <param name="cultureInfo">culture used for the conversion</param>
        /// <returns></returns>
        public static object ChangeType(object value, Type conversionType, CultureInfo cultureInfo)
        {
            // Check for nullable type
            if (conversionType == null)
            {
                throw new ArgumentNullException("conversionType");
            }

            // For Nullable<T> a null value gives null; anything else is converted as T, so int? is
            // handled as int.
            if (conversionType.IsGenericType && conversionType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
            {
                // Nullable type - check for null value
                if (value == null)
                {
                    return null;
                }

                var nullableConverter = new NullableConverter(conversionType);
                conversionType = nullableConverter.UnderlyingType;
            }

            if (conversionType == typeof(Guid))
            {
                // Guid gets its own branch because Convert.ChangeType cannot produce a Guid.
                return new Guid(value.ToString());
            }

            if (conversionType.IsEnum)
            {
                return StringToEnum(conversionType, value);
            }

            if (conversionType == typeof(bool))
            {
                // Only "yes" or "true", in any case, give true; every other text, including "1"
                // and empty, gives false instead of throwing.
                return value.ToString().ToLower() == "yes" || value.ToString().ToLower() == "true" ? true : false;
            }

            // All other types fall back to Convert.ChangeType using the given culture.
            return Convert.ChangeType(value, conversionType, cultureInfo);
        }

        /// <summary>
        /// Converts an object to an enum type
        /// </summary>
        /// <param name="enumType">Type of the enum</param>
        /// <param name="enumObject">Object that will be converted</param>
        /// <returns>An enum of the wanted type or an exception</returns>
        private static object StringToEnum(Type enumType, object enumObject)
        {
            // Convert Enum value to string and make it lowercase for comparision
            var stringValue = enumObject.ToString().ToLower();

            // Go through all the possible enum values for this enum and return a match
            foreach (var value in Enum.GetValues(enumType))
            {
                // For each value the name is tried before the Description, and the first value in
                // declaration order that matches wins.
                var enumeration = value as Enum;

                // match the exact value
                if (enumeration.ToString().ToLower() == stringValue)
                {
                    return value;
                }

                // match the description
                if (GetEnumDescription(enumeration).ToLower() == stringValue)
                {
                    return value;
                }
            }

            throw new Exception(string.Format("Could not map {0} to enum type {1}", stringValue, enumType.Name));
        }

        /// <summary>
        /// Get the description of an enum variable
        /// </summary>
        /// <param name="value">The value of the enum</param>
        /// <returns>The description text</returns>
        private static string GetEnumDescription(Enum value)
        {
            var description = string.Empty;

            if (value != null)
            {
                var attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
                // Without a DescriptionAttribute the enum name itself is used as the description.
                description = attributes.Length > 0 ? attributes[0].Description : value.ToString();
            }

            return description;
        }



    }
}
