/*
 * Holds a document's metadata and its ordered list of worksheets. The list is created once with
 * the instance and exposed by reference through Worksheets, so callers add and remove sheets on it
 * directly rather than through methods.
 */
using System;
using System.Collections.Generic;

namespace KellermanSoftware.ExcelReports
{
	/// <summary>
	/// Represents an Excel Workbook
	/// </summary>
	public class Workbook
	{
		/// <summary>
		/// Get or Set - the File path of the workbook
		/// </summary>
		public string FilePath { get; set; }

		/// <summary>
		/// Gets or sets the author.
		/// </summary>
		public string Author { get; set; }

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// Gets or sets the last saved by.
		/// </summary>
		public string LastSavedBy { get; set; }

		/// <summary>
		/// Gets or sets the subject.
		/// </summary>
		public string Subject { get; set; }

		/// <summary>
		/// Gets or sets the created time.
		/// </summary>
		public DateTime CreatedTime { get; set; }

		/// <summary>
		/// Get the worksheets in the workbook
		/// </summary>
		/// <value>
		/// The worksheets.
		/// </value>
		public IList<Worksheet> Worksheets => _worksheets;

		#region Private Fields
		/// <summary>
		/// Readonly, so Worksheets always returns this same list.
		/// </summary>
		private readonly List<Worksheet> _worksheets = new List<Worksheet>();
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="Workbook"/> class.
		/// </summary>
		public Workbook()
		{
			// Stamped with local time when the object is built; callers may overwrite it
			// afterwards.
			CreatedTime = DateTime.Now;
		}
	}
}
