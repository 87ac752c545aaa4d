/*
 * Describes a table's schema: the CLR type of the stored objects, its fields and its index names,
 * each exposed as a plain settable property.
 */
using System;
using System.Collections.Generic;
using KellermanSoftware.NinjaDatabasePro;

namespace KellermanSoftware.NinjaDatabasePro
{
	/// <summary>
	/// Holds a schema for a database table
	/// </summary>
	public class Table
	{
		/// <summary>
		/// All three members start null and change only through the properties, so callers must
		/// assign them or check for null before enumerating.
		/// </summary>
		private Type tableType =  null;

		private List<string> indexes = null;

		private List<Field> fields = null;
		/// <summary>
		/// Object represents a database table
		/// </summary>
		public Table()
		{

		}

		/// <summary>
		/// The type of the objects stored in the table
		/// </summary>
		public Type TableType
		{
			get { return tableType; }
			set { tableType = value; }
		}

		/// <summary>
		/// The fields of the table
		/// </summary>
		public List<Field> Fields
		{
			get { return this.fields; }
			set { this.fields = value; }
		}

		/// <summary>
		/// The indexes of the table
		/// </summary>
		public List<string> Indexes { get { return indexes; } set { indexes = value; } }

	}
}
