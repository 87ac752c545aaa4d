/*
 * Holds the report-wide options shared by all columns: whether a header is created and its colors,
 * text substituted for booleans, null values, minimum dates and empty reports, gray-bar shading,
 * borders and page breaks. The constructor fills in every default, so a new instance works as is
 * and single properties can be changed afterwards.
 */
using System.Drawing;

namespace KellermanSoftware.ExcelReports
{
    /// <summary>
    /// General rules of report generation
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Create a header with column names (defaults to true)
        /// </summary>
        public bool CreateHeader { get; set; }

        /// <summary>
        /// Background color of header (defaults to Black)
        /// </summary>
        public Color HeaderBackgroundColor { get; set; }

        /// <summary>
        /// Foreground color of header (defaults to White)
        /// </summary>
        public Color HeaderForegroundColor { get; set; }

        /// <summary>
        /// Insert a space before an uppercased letter or number in the header (defaults to true)
        /// </summary>
        public bool InsertSpacesIntoHeaderColumns { get; set; }

        /// <summary>
        /// Insert a space before an uppercased letter or number in an enum string value (defaults to true)
        /// </summary>
        public bool InsertSpacesIntoEnumValues { get; set; }

        /// <summary>
        /// Value to use for Booleans when true
        /// </summary>
        public string TrueText { get; set; }

        /// <summary>
        /// Value to use for Booleans when false
        /// </summary>
        public string FalseText { get; set; }

        /// <summary>
        /// Value to use for Date values when equal to DateTime.MinValue
        /// </summary>
        public string MinValueDateText { get; set; }

        /// <summary>
        /// Value to use when data is null
        /// </summary>
        public string NullText { get; set; }

        /// <summary>
        /// Value to use when no data is in the report
        /// </summary>
        public string NoItemsMessage { get; set; }

        /// <summary>
        /// Fill every other row with a gray background (defaults to true)
        /// </summary>
        public bool UseGrayBar { get; set; }

        /// <summary>
        /// Applies a border to the data. (Defaults to false)
        /// </summary>
        public bool UseBorder { get; set; }

        /// <summary>
        /// Background color of gray bars in report (defaults to LightGray)
        /// </summary>
        public Color GrayBarColor { get; set; }

        /// <summary>
        /// Word Reports: start each repeated record on a new page (defaults to false)
        /// </summary>
        public bool InsertPageBreaks { get; set; }

        /// <summary>
        /// Creates a new ExcelReport configuration file
        /// <para/>CreateHeader = true;
        /// <para/>InsertSpacesIntoHeaderColumns = true;
        /// <para/>TrueText = "True";
        /// <para/>FalseText = "False";
        /// <para/>HeaderBackgroundColor = Color.Black;
        /// <para/>HeaderForegroundColor = Color.White;
        /// <para/>MinValueDateText = string.Empty;
        /// <para/>NullText = string.Empty;
        /// <para/>InsertSpacesIntoEnumValues = true;
        /// <para/>UseGrayBar = true;
        /// <para/>GrayBarColor = Color.LightGray;
        /// </summary>
        public Configuration()
        {
            // UseBorder and InsertPageBreaks are not assigned here, so they start false.
            CreateHeader = true;
            UseGrayBar = true;
            // Colors are set explicitly because an unset Color property is Color.Empty rather than
            // a usable color.
            GrayBarColor = Color.LightGray;
            HeaderBackgroundColor = Color.Black;
            HeaderForegroundColor = Color.White;
            InsertSpacesIntoHeaderColumns = true;
            InsertSpacesIntoEnumValues = true;
            // Booleans are written using these strings, so callers can swap in other wording, for
            // example "Yes" and "No".
            TrueText = "True";
            FalseText = "False";
            // Both of these default to empty text, the substitute for DateTime.MinValue dates and
            // null values.
            MinValueDateText = string.Empty;
            NullText = string.Empty;
            // The only text default beyond the boolean words, used when the report has no data.
            NoItemsMessage = "No Items";
        }
    }
}
