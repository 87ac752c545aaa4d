namespace TortaliaSoftware.QualityChecker
{
    /// <summary>
    /// One named value of the summary of a quality result
    /// </summary>
    public class Metric
    {
        /// <summary>
        /// Name of the value
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The value as text
        /// </summary>
        public string Value { get; set; }
    }
}
