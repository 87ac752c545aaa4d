/*
 * Gives its CyclomaticComplexity base class the C++ file extensions and a regex of C++ branch
 * tokens.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace KellermanSoftware.StaticCodeAnalysis.QualityChecks.CPlusPlus {
    public class CPlusPlusCyclomaticComplexity : CyclomaticComplexity {

        private static readonly Regex _complexityRegex = new Regex(COMPLEXITY_PATTERN, RegexOptions.Compiled | RegexOptions.Multiline);
        /// <summary>
        /// Has the same tokens as the C pattern, plus " ?: ". Each token still needs whitespace on
        /// both sides, so "x?y:z" adds nothing.
        /// </summary>
        private const string COMPLEXITY_PATTERN = @"(\sif\s|\s\?\s|\sfor\s|\swhile\s|\scase\s|\s&&\s|\s\?:\s|\s\|\|\s)";

        public override List<string> Extensions {
            get {
                return new List<string>() {".cpp", ".cxx", ".cc", ".ixx"};
            }
        }

        public override Regex ComplexityRegex {
            get { return _complexityRegex; }
        }

        #region Constructors

        public CPlusPlusCyclomaticComplexity() {
        }

        #endregion
    }
}
