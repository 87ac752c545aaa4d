using System.Collections.Generic;

namespace KellermanSoftware.WhatsChanged
{
    /// <summary>
    /// The result of the comparison
    /// </summary>
    public class ComparisonResult
    {
        /// <summary>
        /// Set the comparison to use case sensitive or case insensitive string comparisons
        /// </summary>
        public bool CaseSensitive { get; set; }

        /// <summary>
        /// Ignore the difference between tabs and spaces
        /// </summary>
        public bool IgnoreWhitespaceDifferences { get; set; }

        /// <summary>
        /// The name of the original string
        /// </summary>
        public string OriginalName { get; set; }

        /// <summary>
        /// The name of the changed string
        /// </summary>
        public string ChangedName { get; set; }

        /// <summary>
        /// The number of different lines between the two strings
        /// </summary>
        public int Differences { get; set; }

        /// <summary>
        /// The raw output of the comparison on the Original string.  
        /// </summary>
        public List<DiffOut> Original { get; set; }

        /// <summary>
        /// The raw output of the comparison on the Changed String
        /// </summary>
        public List<DiffOut> Changed { get; set; }
    }
}
