using System.Collections.Generic;

using KellermanSoftware.DocXWR;

namespace KellermanSoftware.WordReports
{
    /// <summary>
    /// An item to replace in the Word document
    /// </summary>
    public class ReplacementItem
    {
        #region Properties
        /// <summary>
        /// What will be replaced
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// If this is a datasource - these are the columns to display
        /// </summary>
        public List<ColumnDefinition> ColumnDefinitions { get; set; }

        /// <summary>
        /// If this is a datasource - this is the shortcut to format everything (C2 for example)
        /// </summary>
        public string CustomFormatString { get; set; }

        /// <summary>
        /// The text wrapping of the image.  Only valid if Value is an Image
        /// </summary>
        public TextWrapping ImageTextWrapping { get; set; }

        /// <summary>
        /// The location of where this replacement should replace
        /// </summary>
        public Location Location { get; set; }
        #endregion

        /// <summary>
        /// Create a ReplacementItem
        /// </summary>
        public ReplacementItem()
        {
            // Images are placed in line with the text unless the caller chooses another wrapping.
            ImageTextWrapping = TextWrapping.InLineWithText;
            // By default a replacement applies to every location in the document.
            Location = Location.All;
        }
    }
}
