namespace KellermanSoftware.StaticCodeAnalysis.FileModel
{
    /// <summary>
    /// One method found by a language parser: its header, body and measurements
    /// </summary>
    public class MethodInformation
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MethodInformation()
        {
            // A parser leaves the body unset when the method closes on its first line; the checks
            // then see an empty body.
            MethodBody = string.Empty;
        }

        /// <summary>
        /// The method name
        /// </summary>
        public string MethodName { get; set; }

        /// <summary>
        /// The method header on one line
        /// </summary>
        public string Signature { get; set; }

        /// <summary>
        /// The text between the opening and the closing brace
        /// </summary>
        public string MethodBody { get; set; }

        /// <summary>
        /// The line of the header in the original file
        /// </summary>
        public int StartingLineNumber { get; set; }

        /// <summary>
        /// Number of non-blank lines in the body
        /// </summary>
        public int BodyLineCount { get; set; }

        /// <summary>
        /// Deepest nesting of blocks inside the body
        /// </summary>
        public int MaximumNestingForBody { get; set; }

        /// <summary>
        /// Cyclomatic complexity, set by the cyclomatic complexity check of the language
        /// </summary>
        public int CyclomaticComplexity { get; set; }
    }
}
