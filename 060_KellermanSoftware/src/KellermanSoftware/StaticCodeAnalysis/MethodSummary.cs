namespace KellermanSoftware.StaticCodeAnalysis
{
    /// <summary>
    /// One method of a method summary
    /// </summary>
    public class MethodSummary
    {
        /// <summary>
        /// Directory of the file
        /// </summary>
        public string Directory { get; set; }

        /// <summary>
        /// File name
        /// </summary>
        public string File { get; set; }

        /// <summary>
        /// Method header on one line
        /// </summary>
        public string MethodSignature { get; set; }

        /// <summary>
        /// Number of non-blank lines in the body
        /// </summary>
        public int BodyLineCount { get; set; }
    }
}
