/*
 * Sorts property types into categories (boolean, char, integer, real, date, string, enum),
 * accepting both the plain and the nullable form of each value type. It also caches each type's
 * public, non-indexed instance properties in one static dictionary shared by all callers, guarded
 * by a lock on that dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace KellermanSoftware.ExcelReports
{
	/// <summary>
	/// Helper methods for working with reflection
	/// </summary>
	internal static class ReflectionHelper
	{
		#region Public Interface
		/// <summary>
		/// Gets the public properties on a class that are not indexed
		/// </summary>
		public static IEnumerable<PropertyInfo> GetPublicProperties(Type type)
		{
			// The check and the Add sit in one lock so that two threads missing the cache together
			// cannot both Add the same key, which would throw.
			lock (_properties)
			{
				if (_properties.ContainsKey(type))
				{
					return _properties[type];
				}

				// Indexers such as this[int] are left out because they cannot be read without
				// index arguments.
				IEnumerable<PropertyInfo> result = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(property => !property.GetIndexParameters().Any());

				_properties.Add(type, result.ToArray());

				// The first call returns the deferred query, which reruns the filter each time it
				// is enumerated; later calls return the cached array with the same properties.
				return result;
			}
		}

		/// <summary>
		/// Determines whether the type is a Boolean  
		/// </summary>
		public static bool IsBoolean(Type type)
		{
			return (type == typeof(bool) ||
					type == typeof(bool?));
		}

		/// <summary>
		/// Determines whether the type is a Char  
		/// </summary>
		public static bool IsChar(Type type)
		{
			return (type == typeof(char) ||
					type == typeof(char?));
		}

		/// <summary>
		/// Determines whether the type is a Decimal  
		/// </summary>
		public static bool IsDecimal(Type type)
		{
			return (type == typeof(decimal) ||
					type == typeof(decimal?));
		}

		/// <summary>
		/// Determines whether the type is a Float or Double
		/// </summary>
		public static bool IsSingleOrDouble(Type type)
		{
			return (type == typeof(float) ||
					type == typeof(float?) ||
					type == typeof(double) ||
					type == typeof(double?));
		}

		/// <summary>
		/// Determines whether the type is a string
		/// </summary>
		public static bool IsString(Type type)
		{
			// String is a reference type and has no nullable form, so one comparison covers it.
			return (type == typeof(string));
		}

		/// <summary>
		/// Determines whether the type is a DateTime
		/// </summary>
		public static bool IsDateTime(Type type)
		{
			return (type == typeof(DateTime) ||
					type == typeof(DateTime?));
		}

		/// <summary>
		/// Determines whether [the specified type] [is enum].
		/// </summary>
		public static bool IsEnum(Type type)
		{
			if (type.IsEnum)
			{
				return true;
			}

			// GetUnderlyingType returns null for anything that is not Nullable<T>; for
			// typeof(DayOfWeek?) it returns DayOfWeek, so the result is true.
			Type underlyingType = Nullable.GetUnderlyingType(type);
			return underlyingType != null && underlyingType.IsEnum;
		}

		/// <summary>
		/// Determines whether [the specified type] [is integer].
		/// </summary>
		public static bool IsInteger(Type type)
		{
			// Char, bool and decimal are not counted here; decimal falls under IsReal instead.
			return type == typeof(byte) || type == typeof(byte?) ||
				type == typeof(int) || type == typeof(int?) ||
				type == typeof(long) || type == typeof(long?) ||
				type == typeof(short) || type == typeof(short?) ||
				type == typeof(uint) || type == typeof(uint?) ||
				type == typeof(ulong) || type == typeof(ulong?) ||
				type == typeof(ushort) || type == typeof(ushort?);
		}

		/// <summary>
		/// Determines whether [the specified type] [is real].
		/// </summary>
		public static bool IsReal(Type type)
		{
			// Float, double and decimal, plain or nullable, count as real, and none of them counts
			// as an integer.
			return IsSingleOrDouble(type) || IsDecimal(type);
		}
		#endregion

		#region Private Fields
		/// <summary>
		/// Keyed by the exact Type; entries are never removed, so each type is reflected at most
		/// once per process.
		/// </summary>
		private static readonly Dictionary<Type, PropertyInfo[]> _properties = new Dictionary<Type, PropertyInfo[]>();
		#endregion
	}
}
