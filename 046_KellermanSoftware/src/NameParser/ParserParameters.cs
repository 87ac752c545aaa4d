using System.Collections.Generic;

namespace KellermanSoftware.NameParser
{
    /// <summary>
    /// Shared state passed between parse steps for a single name.
    /// </summary>
    internal class ParserParameters
    {
        public ParserParameters()
        {
            // The result is created up front so parse steps can fill its fields without null
            // checks.
            ParseResult = new NameParts();
        }

        /// <summary>
        /// List of parts the user entered
        /// </summary>
        public List<string> OriginalParts { get; set; }

        /// <summary>
        /// List of parts and information about each name part
        /// </summary>
        public List<ParsedNamePart> ParsedNameParts { get; set; }

        /// <summary>
        /// Last name is entered first
        /// </summary>
        public bool LastNameFirst { get; set; }

        /// <summary>
        /// Final result of the parse
        /// </summary>
        public NameParts ParseResult { get; set; }

        /// <summary>
        /// Location of the first name
        /// </summary>
        public int? FirstNameIndex { get; set; }

        /// <summary>
        /// Order of the first and last names
        /// </summary>
        public NameOrder NameOrder { get; set; }

    }
}
