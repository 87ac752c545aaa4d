using System.Drawing;

namespace KellermanSoftware.WordReports
{
    /// <summary>
    /// A column in a charts table
    /// </summary>
    public class ColumnDefinition
    {
        /// <summary>
        /// The name of the column 
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// What should be displayed in the header (defaults to ColumnName)
        /// </summary>
        public string HeaderText { get; set; }

        /// <summary>
        /// The format string for the cell (e.g. C2)
        /// </summary>
        public string CustomFormatString { get; set; }

        /// <summary>
        /// Should a total be added at the end of this column?
        /// </summary>
        public bool AddTotalAtTheEnd { get; set; }

        /// <summary>
        /// The background color of the cell (Defaults to Color.White)
        /// </summary>
        public Color BackgroundColor { get; set; }

        /// <summary>
        /// The forground color of the text (Defaults to Color.Black)
        /// </summary>
        public Color ForegroundColor { get; set; }

        /// <summary>
        /// Indicates if the total is presented in a Bold font
        /// </summary>
        public bool TotalBold { get; set; }

        /// <summary>
        /// The alignment of data placed in the cell (Defaults to ColumnAlignment.Left)
        /// </summary>
        public ColumnAlignment Alignment { get; set; }

        /// <summary>
        /// Create a new column definition
        /// </summary>
        /// <param name="columnName">The name of the column</param>
        public ColumnDefinition(string columnName)
        {
            // HeaderText is left null here; the summary says the header falls back to ColumnName,
            // so a null HeaderText is expected and allowed.
            ColumnName = columnName;
            // White background and black text are set as explicit defaults, because a Color
            // property that is never assigned would otherwise be Color.Empty.
            BackgroundColor = Color.White;
            ForegroundColor = Color.Black;
            // Totals are bold unless the caller turns this off, and the setting only takes effect
            // when AddTotalAtTheEnd is true.
            TotalBold = true;
            Alignment = ColumnAlignment.Left;
        }
    }
}
