using System.Globalization;

namespace KellermanSoftware.HTMLReports
{
    /// <summary>
    /// How values are written into the report tables
    /// </summary>
    public class HtmlReportsConfiguration
    {
        public HtmlReportsConfiguration()
        {
            DefaultCultureInfo = CultureInfo.CurrentCulture;
            DefaultDecimalFormat = "N2";
            DateTimeFormat = "g";
            NullText = string.Empty;
            TrueText = "Yes";
            FalseText = "No";
            MinValueDateText = string.Empty;
            NoItemsMessage = "No records found";
            TableDelimiterHtml = "<br />";
        }

        /// <summary>
        /// Culture used to format numbers and dates
        /// </summary>
        public CultureInfo DefaultCultureInfo { get; set; }

        /// <summary>
        /// Format of decimal values when the column has no format string
        /// </summary>
        public string DefaultDecimalFormat { get; set; }

        /// <summary>
        /// Format of dates when the column has no format string
        /// </summary>
        public string DateTimeFormat { get; set; }

        /// <summary>
        /// Text shown for null values
        /// </summary>
        public string NullText { get; set; }

        /// <summary>
        /// Text shown for true
        /// </summary>
        public string TrueText { get; set; }

        /// <summary>
        /// Text shown for false
        /// </summary>
        public string FalseText { get; set; }

        /// <summary>
        /// Text shown for DateTime.MinValue
        /// </summary>
        public string MinValueDateText { get; set; }

        /// <summary>
        /// Text of the row shown when a table has no records
        /// </summary>
        public string NoItemsMessage { get; set; }

        /// <summary>
        /// HTML written between two tables
        /// </summary>
        public string TableDelimiterHtml { get; set; }
    }
}
