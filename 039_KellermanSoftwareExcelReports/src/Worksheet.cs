/*
 * Holds one sheet's name, its public column definitions, and its internal column names and row
 * data; each list is created with the instance and handed out by reference for callers to fill.
 */
using System.Collections.Generic;

namespace KellermanSoftware.ExcelReports
{
	/// <summary>
	/// Represents an Excel Worksheet
	/// </summary>
	public class Worksheet
	{
		/// <summary>
		/// Get or set - The Name to display the worksheet
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name { get; set; }

		/// <summary>
		/// Gets the column definitions.
		/// </summary>
		public IList<ColumnDefinition> ColumnDefinitions => _columnDefinitions;

		#region Internal Properties
		internal IList<string> ColumnNames => _columnNames;

		internal IList<IList<CellData>> Data => _data;
		#endregion

		#region Private Fields
		private readonly List<ColumnDefinition> _columnDefinitions = new List<ColumnDefinition>();
		private readonly List<string> _columnNames = new List<string>();

		/// <summary>
		/// Outer list holds rows and each inner list holds that row's cells.
		/// </summary>
		private readonly List<IList<CellData>> _data = new List<IList<CellData>>();
		#endregion
	}
}
