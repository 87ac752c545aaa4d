using TortaliaSoftware.StaticCodeAnalysis.QualityChecks;

namespace KellermanSoftware.StaticCodeAnalysis
{
    /// <summary>
    /// One violation of a quality check in a method. The public properties are what the exports
    /// and baselines hold; the internal ones serve the scan itself.
    /// </summary>
    public class QualityViolation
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
        /// Signature of the method that violates the check
        /// </summary>
        public string MethodSignature { get; set; }

        /// <summary>
        /// Name of the violated check
        /// </summary>
        public string Violation { get; set; }

        /// <summary>
        /// Line of the method in the file; null in a saved baseline
        /// </summary>
        public int? LineNumber { get; set; }

        /// <summary>
        /// What was found and what to do about it
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// The check that reported the violation
        /// </summary>
        internal IQualityCheck QualityCheck { get; set; }

        /// <summary>
        /// True when a cyclomatic complexity check reported it
        /// </summary>
        internal bool IsCyclomaticComplexity { get; set; }

        /// <summary>
        /// Method name, for cyclomatic complexity
        /// </summary>
        internal string Method { get; set; }

        /// <summary>
        /// Measured value, for cyclomatic complexity
        /// </summary>
        internal int Value { get; set; }

        /// <summary>
        /// The baseline key: directory, file name, method signature and violation name
        /// </summary>
        internal string Combined
        {
            get { return Directory + "|" + File + "|" + MethodSignature + "|" + Violation; }
        }
    }
}
