/*
 * Gives its CyclomaticComplexity base class the .cs and .razor extensions and a regex of C# branch
 * tokens.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace KellermanSoftware.StaticCodeAnalysis.QualityChecks.CSharp {
    public class CSharpCyclomaticComplexity : CyclomaticComplexity {

        private static readonly Regex _complexityRegex = new Regex(COMPLEXITY_PATTERN, RegexOptions.Compiled | RegexOptions.Multiline);
        /// <summary>
        /// Only foreach needs just leading whitespace, so " foreach(" counts. Every other token,
        /// including " ?? " and " ^ ", needs whitespace on both sides.
        /// </summary>
        private const string COMPLEXITY_PATTERN = @"(\sif\s|\s\?\s|\sforeach|\sfor\s|\scase\s|\s&&\s|\s\?\?\s|\s\^\s|\s\|\|\s|\swhile\s)";

        public override List<string> Extensions {
            get {
                return new List<string>() {".cs", ".razor"};
            }
        }

        public override Regex ComplexityRegex {
            get { return _complexityRegex; }
        }

        #region Constructors

        public CSharpCyclomaticComplexity() {
        }

        #endregion
    }
}
