/*
 * Settings for one report column: which source column it reads, its header text, number format,
 * colors and whether a total row is added. Only the column name is required; everything else is an
 * optional override set through properties after construction.
 */
using System.Drawing;

namespace KellermanSoftware.ExcelReports
{
    /// <summary>
    /// Describes a column for a report
    /// </summary>
    public class ColumnDefinition
    {
        /// <summary>
        /// Name of the column header in the report (default is data column name from table or object)
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// Text of the column header (default is "Column1", "Column2", etc.)
        /// </summary>
        public string HeaderText { get; set; }

        /// <summary>
        /// Cell format (defaults to none)
        /// </summary>
        public CellFormat? Format { get; set; }

        /// <summary>
        /// Custom format string (for example "$0.00" or "0.00%"). If set this value should be a .NET numeric format string
        /// </summary>
        public string CustomFormatString { get; set; }

        /// <summary>
        /// Whether to add the total at the end (defaults to no)
        /// </summary>
        public bool AddTotalAtTheEnd { get; set; }

        /// <summary>
        /// Background color (defaults to transparent)
        /// </summary>
        public Color BackgroundColor { get; set; }

        /// <summary>
        /// Foreground color (defaults to black)
        /// </summary>
        public Color ForegroundColor { get; set; }

        /// <summary>
        /// If true (default is true) the total will be bold at the end of the report
        /// </summary>
        public bool TotalBold { get; set; }

        /// <summary>
        /// Creates a new column specification
        /// </summary>
        /// <param name="columnName">Name of the column from</param>
        public ColumnDefinition(string columnName)
        {
            ColumnName = columnName;
            // Assigned explicitly because an unset Color property is Color.Empty rather than
            // transparent.
            BackgroundColor = Color.Transparent;
            ForegroundColor = Color.Black;
            // A bool starts false, so the documented bold-total default needs this assignment;
            // HeaderText, Format and CustomFormatString stay null until set.
            TotalBold = true;
        }

    }
}
