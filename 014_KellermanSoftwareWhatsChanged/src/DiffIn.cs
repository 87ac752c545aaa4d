namespace KellermanSoftware.WhatsChanged
{
    /// <summary>
    /// Holds one input line while the two texts are matched. The constructor sets only Line and
    /// LineNumber, so CompareLine stays null and every flag stays false until other code fills them
    /// in.
    /// </summary>
    internal class DiffIn
    {
        /// <summary>
        /// The line is stored exactly as given. Any case or whitespace normalisation for matching
        /// belongs in CompareLine, never in Line.
        /// </summary>
        public DiffIn(string newLine, int lineNumber)
        {
            Line = newLine;
            LineNumber = lineNumber;
        }

        /// <summary>
        /// The current line number being searched
        /// </summary>
        public int LineNumber { get; set; }

        /// <summary>
        /// The complete line being compared in one string
        /// </summary>
        public string Line { get; set; }

        /// <summary>
        /// This is the formatted string we will compare
        /// </summary>
        public string CompareLine { get; set; }

        /// <summary>
        /// The indent level while doing the comparison 
        /// </summary>
        public int SearchDepth { get; set; }

        /// <summary>
        /// If this line begins with an open xml tag
        /// </summary>
        public bool BeginTag { get; set; }

        /// <summary>
        /// If this line begins with a close xml tag
        /// </summary>
        public bool EndTag { get; set; }

        /// <summary>
        /// Is true if the comparison should be ignored
        /// </summary>
        public bool IgnoreLine { get; set; }

        /// <summary>
        /// Is true if the line is a blank
        /// </summary>
        public bool BlankLine { get; set; }
        
    }
}
