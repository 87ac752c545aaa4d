using System.ComponentModel;

namespace TortaliaSoftware.FileSearchLibrary
{
    /// <summary>
    /// Chooses how file names are matched. Each file match logic class reports one of these values
    /// through its FileSearchType property.
    /// </summary>
    public enum FileSearchType
    {
        /// <summary>
        /// Fuzzy match, kitten = mittens when fuzzy factor is up to 3
        /// </summary>
        Fuzzy,
        /// <summary>
        /// Boolean OR, kitten or cat = kitten
        /// </summary>
        Boolean,
        /// <summary>
        /// Plain text match using IndexOf, kitten != mittens
        /// </summary>
        [Description("Plain Text")]
        PlainText,
        /// <summary>
        /// Wildcard Search, kitten* matches kittens
        /// </summary>
        Wildcard,
        /// <summary>
        /// Regular Expression Match
        /// </summary>
        [Description("Regular Expression")]
        RegularExpression,
        /// <summary>
        /// Whole Word Match
        /// </summary>
        [Description("Whole Word")]
        WholeWord,
    }
}
