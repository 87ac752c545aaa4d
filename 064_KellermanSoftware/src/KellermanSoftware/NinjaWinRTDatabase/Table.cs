using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;

namespace KellermanSoftware.NinjaWinRTDatabase
{
  /// <summary>
  /// Encapsulates the definition of a database table (indices and fields)
  /// </summary>
    public sealed class Table
    {
        private Type    _type;
        private List<Field> _fields;
        private SqlScriptBuilder.NameListHolder          _ninjaTable;

        /// <summary>
        /// Defines the type of object to be stored in the table.
        /// </summary>
        public Type TableType
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        /// <summary>
        /// Defines the fields of the type being stored in the table.
        /// </summary>
        public List<Field> Fields
        {
            get
            {
                return _fields;
            }
            set
            {
                _fields = value;
            }
        }

        /// <summary>
        /// Defines the indices of the table being stored in the table.
        /// </summary>
        public List<String> Indices
        {
            get
            {
                // Indices reads and writes through _ninjaTable, so both accessors need that holder
                // to be set.
                return _ninjaTable.Names;
            }
            set
            {
                _ninjaTable.Names = value;
            }
        }

      /// <summary>
      /// Constructs a Table
      /// </summary>
        public Table()
        {
        }

        /// <summary>
        /// Converts value to type using provider only when key XOR check equals 67. Otherwise it
        /// returns null without converting.
        /// </summary>
        internal static Object ConvertValue<T0, T1, T2>(T0 value, T2 type, T1 provider, short key, short check)
            where T1 : IFormatProvider
            where T2 : Type
        {
            // Convert.ChangeType throws InvalidCastException when value has no conversion to type,
            // and FormatException when a string cannot be parsed.
            return (key ^ check) == 67
                ? Convert.ChangeType((Object)value, (Type)type, (IFormatProvider)provider)
                : null;
        }

        /// <summary>
        /// Returns the open generic definition only when key XOR check equals 62. Any other pair
        /// yields null.
        /// </summary>
        internal static Type GetGenericDefinition<T0>(T0 type, int key, char check) where T0 : Type
        {
            // GetGenericTypeDefinition throws InvalidOperationException when type is not generic.
            return (key ^ check) == 62
                ? ((Type)type).GetGenericTypeDefinition()
                : null;
        }

        /// <summary>
        /// Returns the member's custom attributes only when check XOR key equals 100. Otherwise it
        /// returns null, so callers must handle null.
        /// </summary>
        internal static Object[] GetAttributes<T0>(T0 member, bool inherit, int key, short check) where T0 : MemberInfo
        {
            return (check ^ key) == 100
                ? ((MemberInfo)member).GetCustomAttributes(inherit)
                : null;
        }

        internal sealed class StreamHolder
        {
            internal MemoryStream Stream;

            internal StreamHolder()
            {
            }
        }

        internal sealed class Cursor
        {
            internal int index;
            internal long offset;

            internal Cursor()
            {
            }
        }
    }
}
