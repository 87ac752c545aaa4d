namespace KellermanSoftware.StaticCodeAnalysis
{
    /// <summary>
    /// One row of the quality check documentation
    /// </summary>
    public class QualityCheckInfo
    {
        /// <summary>
        /// Extensions the check applies to, comma separated
        /// </summary>
        public string Extensions { get; set; }

        /// <summary>
        /// Name of the violation
        /// </summary>
        public string Violation { get; set; }

        /// <summary>
        /// Name of the setting
        /// </summary>
        public string ConfigName { get; set; }

        /// <summary>
        /// Default value of the setting
        /// </summary>
        public int DefaultMaximumValue { get; set; }
    }
}
