using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// Enum helpers: an enum value is shown by its Description attribute, or by its name when it has none.
	/// </summary>
	public static partial class ObjectUtil
	{
		/// <summary>
		/// The display texts of all the values of an enum, in declaration order
		/// </summary>
		public static List<string> EnumToList<T>() where T : struct
		{
			return Enum.GetValues(typeof(T)).Cast<Enum>().Select(GetEnumDescription).ToList();
		}

		/// <summary>
		/// The Description attribute of an enum value, or its name
		/// </summary>
		public static string GetEnumDescription(Enum value)
		{
			FieldInfo field = value.GetType().GetField(value.ToString());
			var attribute = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>(false);
			return attribute == null ? value.ToString() : attribute.Description;
		}

		/// <summary>
		/// The enum value whose description or name is the text; the first value when none is
		/// </summary>
		public static T StringToEnum<T>(string text) where T : struct
		{
			foreach (T value in Enum.GetValues(typeof(T)))
			{
				if (GetEnumDescription((Enum)(object)value) == text || value.ToString() == text)
					return value;
			}

			return default(T);
		}
			/// <summary>
		/// A table of two columns, one row per entry of the dictionary
		/// </summary>
		public static DataTable DictionaryToDataTable<TKey, TValue>(IDictionary<TKey, TValue> dictionary, string keyColumnName, string valueColumnName)
		{
			var table = new DataTable();
			table.Columns.Add(keyColumnName, typeof(TKey));
			table.Columns.Add(valueColumnName, typeof(TValue));
			foreach (var pair in dictionary)
				table.Rows.Add(pair.Key, pair.Value);
			return table;
		}

		/// <summary>
		/// A table of one column, one row per item of the list
		/// </summary>
		public static DataTable ListToDataTable<T>(IEnumerable<T> list, string columnName)
		{
			var table = new DataTable();
			table.Columns.Add(columnName, typeof(T));
			foreach (T item in list)
				table.Rows.Add(item);
			return table;
		}

		/// <summary>
		/// Rows of two named values, one row per entry of the dictionary
		/// </summary>
		public static List<Dictionary<string, object>> DictionaryToListDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary, string keyName, string valueName)
		{
			return dictionary.Select(o => new Dictionary<string, object> { { keyName, o.Key }, { valueName, o.Value } }).ToList();
		}

		/// <summary>
		/// Rows of one named value, one row per item of the list
		/// </summary>
		public static List<Dictionary<string, object>> ListToListDictionary<T>(IEnumerable<T> list, string name)
		{
			return list.Select(o => new Dictionary<string, object> { { name, o } }).ToList();
		}
	}
}
