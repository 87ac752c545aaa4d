using System.ComponentModel;

namespace TortaliaSoftware.FileSearchLibrary
{
    /// <summary>
    /// fed ex,fed*,(fed*ex and cats),/fed.e/
    /// </summary>
    public enum SearchExpressionType
    {
        /// <summary>
        /// (apple or orange and cat) 
        /// </summary>
        [Description("Boolean Expression")]
        BooleanExpression,
        /// <summary>
        /// kitten will find mitten with a high enough score
        /// http://en.wikipedia.org/wiki/Fuzzy_matching_%28computer-assisted_translation%29
        /// </summary>
        [Description("Fuzzy Match")]
        Fuzzy,
        /// <summary>
        /// Can never use index, always uses real lines in file
        /// </summary>
        [Description("Multiline Regex")]
        MultilineRegularExpression,
        /// <summary>
        /// kitten != mittens, IndexOf
        /// </summary>
        [Description("Plain Text")]
        PlainText,
        /// <summary>
        /// Can only use index or cache to find /kitten.en/ via Regex.IsMatch method
        /// </summary>
        [Description("Regular Expression")]
        RegularExpression,
        /// <summary>
        /// Whole word match, cats matches cat but fatcat will not match
        /// </summary>
        [Description("Whole Word")]
        WholeWord,
        /// <summary>
        /// Only finds files with the criteria in the file name
        /// </summary>
        [Description("Files Only")]
        FilesOnly,
        /// <summary>
        /// Only finds directories with the criteria in the directory name
        /// </summary>
        [Description("Directories Only")]
        DirectoriesOnly        
    }
}
