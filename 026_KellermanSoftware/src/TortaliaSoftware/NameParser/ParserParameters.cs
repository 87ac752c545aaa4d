using System.Collections.Generic;

namespace TortaliaSoftware.NameParser
{
    /// <summary>
    /// Internal class to pass around the parts
    /// </summary>
    internal class ParserParameters
    {
        /// <summary>
        /// The entire name the user passed in
        /// </summary>
        public string OriginalName { get; set; }

        /// <summary>
        /// The original parts the user passed in
        /// </summary>
        public List<string> OriginalParts { get; set; }

        /// <summary>
        /// The name as parts for lookup
        /// </summary>
        public List<ParsedNamePart> ParsedNameParts { get; set; }

        /// <summary>
        /// After parsing is the name split as "last, firsts"?
        /// </summary>
        public bool LastNameFirst { get; set; }

        /// <summary>
        /// The final parsed name
        /// </summary>
        public NameParts ParseResult { get; set; }

        /// <summary>
        /// The position of the first name in original parts
        /// </summary>
        public int? FirstNameIndex { get; set; }

        /// <summary>
        /// The order enum for the name
        /// </summary>
        public NameOrder NameOrder { get; set; }

        /// <summary>
        /// Does the name start with a rank
        /// </summary>
        public bool? StartsWithRank { get; set; }

        /// <summary>
        /// Initialize a new object
        /// </summary>
        /// <param name="nameMatchingLogic"></param>
        public ParserParameters(NameMatchingLogic nameMatchingLogic)
        {
            // ParseResult always exists from construction on, so parsing steps can fill it in
            // without a null check.
            ParseResult = new NameParts(nameMatchingLogic);
        }
    }
}
