namespace KellermanSoftware.HTMLReports
{
    /// <summary>
    /// A column of a report table: the property or key it shows, its header, format and grouping
    /// </summary>
    public class HtmlColumn
    {
        public HtmlColumn(string propertyName, string headerName, string formatString, bool shouldGroup)
        {
            PropertyName = propertyName;
            HeaderName = headerName;
            FormatString = formatString;
            ShouldGroup = shouldGroup;
        }

        /// <summary>
        /// Name of the property (or dictionary key) shown in the column
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Text of the column header
        /// </summary>
        public string HeaderName { get; set; }

        /// <summary>
        /// Optional format string for numbers and dates
        /// </summary>
        public string FormatString { get; set; }

        /// <summary>
        /// When true a group row is written each time the value changes
        /// </summary>
        public bool ShouldGroup { get; set; }

        /// <summary>
        /// The last group value written for this column
        /// </summary>
        public string LastGroupThatWasOutput { get; set; }
    }
}
