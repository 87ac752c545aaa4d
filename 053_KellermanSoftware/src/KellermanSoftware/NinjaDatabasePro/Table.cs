/*
 * Holds a table's CLR type, its fields and its index names in settable properties.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace KellermanSoftware.NinjaDatabasePro
{
	public class Table
	{
        #region Properties

        public System.Type TableType { get; set; }

		/// <summary>
		/// No initializer, so this stays null until a caller assigns a list.
		/// </summary>
		public List<Field> Fields { get; set; }

		public List<string> Indexes { get; set; }
		#endregion
    }
}
