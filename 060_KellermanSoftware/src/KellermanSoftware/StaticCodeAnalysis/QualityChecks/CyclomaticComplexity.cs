/*
 * Computes a cyclomatic complexity figure for each method the parser found and reports the methods
 * whose figure exceeds a configurable limit. Each language subclass supplies its file extensions
 * and a regex matching one decision point, and the shared check counts the matches in every method
 * body. The figure is stored back on each MethodInformation whether or not it is reported. Every
 * reported method becomes a QualityViolation that carries its location, its value and a reference
 * back to this check.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using KellermanSoftware.StaticCodeAnalysis.Languages;

namespace KellermanSoftware.StaticCodeAnalysis.QualityChecks
{
    /// <summary>
    /// Cyclomatic complexity of each method: one plus the decision points the language's
    /// ComplexityRegex finds in the body. Methods above ConfigValue are reported.
    /// </summary>
    public abstract class CyclomaticComplexity : IQualityCheck
    {
        #region Public Properties

        public abstract List<string> Extensions { get; }

        /// <summary>
        /// Matches one decision point of the language
        /// </summary>
        public abstract Regex ComplexityRegex { get; }

        public string Violation
        {
            get { return "Cyclomatic complexity too high"; }
        }

        /// <summary>
        /// One name per language, e.g. CSharpMaxCyclomaticComplexity
        /// </summary>
        public string ConfigName
        {
            // Derives the setting name from the concrete type, so a subclass named
            // CSharpCyclomaticComplexity reads the setting CSharpMaxCyclomaticComplexity.
            get { return GetType().Name.Replace("CyclomaticComplexity", "MaxCyclomaticComplexity"); }
        }

        public int ConfigValue { get; set; }

        #endregion

        #region Constructors

        protected CyclomaticComplexity()
        {
            // Default limit: a method is reported from 11 upward.
            ConfigValue = 10;
        }

        #endregion

        #region Public Methods

        public List<QualityViolation> PerformQualityCheck(BaseLanguageParser parser)
        {
            List<QualityViolation> violations = new List<QualityViolation>();

            foreach (MethodInformation mi in parser.Methods)
            {
                // One plus the number of regex matches: a body with 3 matches scores 4, and a body
                // with no matches scores 1.
                int complexity = ComplexityRegex.Matches(mi.MethodBody).Count + 1;
                mi.CyclomaticComplexity = complexity;

                // Strictly greater, so a value equal to ConfigValue passes: with the limit 10, a
                // score of 10 is not reported but 11 is.
                if (complexity > ConfigValue)
                {
                    string msg = $"Cyclomatic complexity of {complexity} is above {ConfigValue}. Method {mi.MethodName} in file {parser.File}. Split the method into smaller methods.";

                    QualityViolation violation = new QualityViolation()
                    {
                        Directory = parser.Directory,
                        File = parser.File,
                        MethodSignature = mi.Signature,
                        Message = msg,
                        Violation = Violation,
                        LineNumber = mi.StartingLineNumber,
                        QualityCheck = this,
                        IsCyclomaticComplexity = true,
                        Method = mi.MethodName,
                        Value = complexity
                    };

                    violations.Add(violation);
                }
            }

            return violations;
        }

        #endregion
    }
}
