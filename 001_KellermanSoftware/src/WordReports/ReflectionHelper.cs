using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace KellermanSoftware.WordReports
{
    /// <summary>
    /// Helps in reflection
    /// </summary>
    internal static class ReflectionHelper
    {
        /// <summary>
        /// Stores previously used properties for each type
        /// </summary>
        private static readonly Dictionary<Type, PropertyInfo[]> _properties =  new Dictionary<Type, PropertyInfo[]>();

        /// <summary>
        /// Returns all public properties 
        /// </summary>
        /// <param name="type">The type to check</param>
        /// <returns>An enumerable of PropertyInfo objects</returns>
        public static IEnumerable<PropertyInfo> GetPublicProperties(Type type)
        {
            // This cache is a plain static Dictionary, so every access to it is made under a lock
            // to allow calls for new types from several threads at once.
            lock (_properties)
            {
                if (_properties.ContainsKey(type))
                {
                    return _properties[type];
                }
            }

            // Indexers are left out because reading them needs index arguments.
            IEnumerable<PropertyInfo> result = from property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                                               where property.GetIndexParameters().Any() == false
                                               select property;

            // The cached array and the returned query hold the same properties, but the query
            // returned on this first call runs the reflection again each time it is enumerated.
            lock (_properties)
            {
                _properties[type] = result.ToArray();
            }

            return result;
        }

        /// <summary>
        /// Is this a datatable (this is valid for DataTable and TypedDataTable)
        /// </summary>
        /// <param name="value">The variable to check</param>
        /// <returns>True if datatable</returns>
        public static bool IsDataTable(object value)
        {
            // Classes derived from DataTable, such as typed data tables, also pass this check.
            return value as DataTable != null;
        }

        /// <summary>
        /// Is this a list
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <returns>True if a list</returns>
        public static bool IsList(object value)
        {
            // Only List<T> itself matches; arrays, other collections and classes derived from
            // List<T> return false.
            return value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>);
        }

        /// <summary>
        /// Is this variable a boolean
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <returns>True if boolean</returns>
        public static bool IsBoolean(object value)
        {
            // A boxed nullable value is boxed as its underlying type or as null, so the nullable
            // check adds no new cases and null returns false. The same holds for the other type
            // checks in this class.
            return value is bool || value is bool?;
        }

        /// <summary>
        /// Is this variable a decimal
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <returns>True if a decimal</returns>
        public static bool IsDecimal(object value)
        {
            return value is decimal || value is decimal?;
        }

        /// <summary>
        /// Is this variable an enum?
        /// </summary>
        /// <param name="value">Value to check</param>
        /// <returns>returns true if value is enum or nullable enum and false otherwise</returns>
        public static bool IsEnum(object value)
        {
            if (value == null)
            {
                return false;
            }
            Type type = value.GetType();
            if (type.IsEnum)
            {
                return true;
            }
            // A boxed value never has a Nullable type, so in practice only the IsEnum check above
            // can return true.
            Type nullable = Nullable.GetUnderlyingType(type);
            return nullable != null && nullable.IsEnum;
        }

        /// <summary>
        /// Is this variable a date
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <returns>True if a date or nullable date</returns>
        public static bool IsDateTime(object value)
        {
            return value is DateTime || value is DateTime?;
        }

        /// <summary>
        /// Get the object types of the list
        /// </summary>
        /// <param name="list">The list to check</param>
        /// <returns>The type of objects stored in the list</returns>
        public static Type GetElementType(object list)
        {
            // The caller must pass a generic instance such as one that passed IsList, or indexing
            // the empty argument array throws. A null list throws as well.
            return list.GetType().GetGenericArguments()[0];
        }

        /// <summary>
        /// Is this variable a byte
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <returns>True if a byte</returns>
        public static bool IsByte(object value)
        {
            return value is byte || value is byte?;
        }

        /// <summary>
        /// Is this variable a double
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <returns>True if a double</returns>
        public static bool IsDouble(object value)
        {
            return value is double || value is double?;
        }

        /// <summary>
        /// Is this variable a float
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <returns>True if a float</returns>
        public static bool IsFloat(object value)
        {
            return value is float || value is float?;
        }

        /// <summary>
        /// Is this variable an integer
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <returns>True if an integer</returns>
        public static bool IsInt(object value)
        {
            return value is int || value is int?;
        }

        /// <summary>
        /// Is this variable a long
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <returns>True if a long</returns>
        public static bool IsLong(object value)
        {
            return value is long || value is long?;
        }

        /// <summary>
        /// Is this variable a short?
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <returns>True if a short</returns>
        public static bool IsShort(object value)
        {
            return value is short || value is short?;
        }

        /// <summary>
        /// Is this variable an unsigned int
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <returns>True if it is an unsigned int</returns>
        public static bool IsUInt(object value)
        {
            return value is uint || value is uint?;
        }

        /// <summary>
        /// Is this an unsigned long
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <returns>True if it is an unsigned long</returns>
        public static bool IsULong(object value)
        {
            return value is ulong || value is ulong?;
        }

        /// <summary>
        /// Is this an unsigned short
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <returns>True if it is an unsigned short</returns>
        public static bool IsUShort(object value)
        {
            return value is ushort || value is ushort?;
        }

        /// <summary>
        /// Is this an image
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <returns>True if it is an image</returns>
        public static bool IsImage(object value)
        {
            // Any class derived from Image, such as Bitmap or Metafile, counts as an image.
            return value is Image;
        }
    }
}
