using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace KellermanSoftware.ExcelReports
{
    /// <summary>
    /// Prefix for header column names
    /// </summary>
    public enum ColumnHeaderPrefix
    {
        /// <summary>
        /// Zero is kept as Unknown so a default-initialised value is never mistaken for a real
        /// prefix.
        /// </summary>
        Unknown = 0,
        C,
        Col,
        Column
    }

    /// <summary>
    /// Defines a column for the excel worksheet
    /// </summary>
    public class ColumnDefinition
    {
        /// <summary>
        /// Column name
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// Cell Format
        /// </summary>
        public CellFormat? Format { get; set; }

        /// <summary>
        /// Custom format string for net or excel
        /// </summary>
        public string CustomFormatString { get; set; }

        /// <summary>
        /// Column width
        /// </summary>
        public int? ColumnWidth { get; set; }

        /// <summary>
        /// Back color
        /// </summary>
        public Color BackgroundColor { get; set; }

        /// <summary>
        /// Foreground color. Default is Black.
        /// </summary>
        public Color ForegroundColor { get; set; }

        /// <summary>
        /// Column header text. Default is ColumnName
        /// </summary>
        public string HeaderText { get; set; }

        /// <summary>
        /// Add total at the end for this column or not
        /// </summary>
        public bool AddTotalAtTheEnd { get; set; }

        /// <summary>
        /// Make total row bold
        /// </summary>
        public bool TotalBold { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ColumnDefinition()
        {
            // Set here because Color defaults to Color.Empty; SetRangeFormat always applies
            // ForegroundColor, so an unset value would reach the cell.
            ForegroundColor = Color.Black;
        }

        /// <summary>
        /// Creates a new column specification: no background fill, bold total
        /// </summary>
        /// <param name="columnName">Name of the column from</param>
        public ColumnDefinition(string columnName) : this()
        {
            ColumnName = columnName;
            BackgroundColor = Color.Transparent;
            TotalBold = true;
        }
    }

    /// <summary>
    /// Stores data for one cell
    /// </summary>
    public class CellData
    {
        /// <summary>
        /// Cell type
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// Cell value
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type">Cell type</param>
        /// <param name="value">Cell value</param>
        public CellData(Type type, object value)
        {
            // Type drives formatting in SetRangeFormatAndValue, so it should be the declared
            // column type, not Value's runtime type, which is null for empty cells.
            Type = type;
            Value = value;
        }
    }

    /// <summary>
    /// Represents a worksheet
    /// </summary>
    public class Worksheet
    {
        /// <summary>
        /// Worksheet name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Column names
        /// </summary>
        public List<string> ColumnNames { get; private set; }

        /// <summary>
        /// This collection allows control over individual column width and format
        /// </summary>
        public List<ColumnDefinition> ColumnDefinitions { get; private set; }

        /// <summary>
        /// Worksheet data
        /// </summary>
        public List<IList<CellData>> Data { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public Worksheet()
        {
            // Starts empty; callers must set a non-empty name, since the Generate and AddWorksheet
            // methods reject empty names.
            Name = String.Empty;
            ColumnNames = new List<string>();
            ColumnDefinitions = new List<ColumnDefinition>();
            // Each inner list holds one row in ColumnNames order; explicit-column output looks
            // cells up by that index.
            Data = new List<IList<CellData>>();
        }
    }

    /// <summary>
    /// Represents a workbook
    /// </summary>
    public class Workbook
    {
        /// <summary>
        /// Worksheets
        /// </summary>
        public List<Worksheet> Worksheets { get; private set; }

        /// <summary>
        /// Date for creation time
        /// </summary>
        public DateTime CreatedTime { get; set; }

        /// <summary>
        /// Author
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// Subject
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// File Path
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Last saved By
        /// </summary>
        public string LastSavedBy { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public Workbook()
        {
            // CreatedTime is left at DateTime.MinValue unless set, and that value is still written
            // into the core properties on save.
            Worksheets = new List<Worksheet>();
        }

        /// <summary>
        /// Return the number of worksheets
        /// </summary>
        public int Count
        {
            get { return Worksheets.Count; }
        }

        /// <summary>
        /// Indexer
        /// </summary>
        public Worksheet this[string name]
        {
            // Single throws when no worksheet has this name or when two share it, so sheet names
            // must be unique within a workbook.
            get { return Worksheets.Single((x) => x.Name == name); }
        }

        /// <summary>
        /// Get a worksheet
        /// </summary>
        public Worksheet GetWorksheet(string name)
        {
            // Same lookup as the indexer: throws unless exactly one worksheet carries the name.
            return Worksheets.Single((x) => x.Name == name);
        }
    }
}
