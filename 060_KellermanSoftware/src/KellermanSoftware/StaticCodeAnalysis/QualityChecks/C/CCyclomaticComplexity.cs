/*
 * Gives its CyclomaticComplexity base class the .c extension and a regex of C branch tokens.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace KellermanSoftware.StaticCodeAnalysis.QualityChecks.C {
    public class CCyclomaticComplexity : CyclomaticComplexity {

        private static readonly Regex _complexityRegex = new Regex(COMPLEXITY_PATTERN, RegexOptions.Compiled | RegexOptions.Multiline);
        /// <summary>
        /// Every token needs whitespace on both sides. " if (" counts, but "if(" and "a&amp;&amp;b"
        /// do not.
        /// </summary>
        private const string COMPLEXITY_PATTERN = @"(\sif\s|\s\?\s|\sfor\s|\swhile\s|\scase\s|\s&&\s|\s\|\|\s)";

        public override List<string> Extensions {
            get {
                return new List<string>() {".c"};
            }
        }

        public override Regex ComplexityRegex {
            get { return _complexityRegex; }
        }

        #region Constructors

        public CCyclomaticComplexity() {
        }

        #endregion
    }
}
