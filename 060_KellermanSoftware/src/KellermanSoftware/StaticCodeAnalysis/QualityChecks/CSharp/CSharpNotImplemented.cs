/*
 * Reports each parsed method whose body throws a new NotImplementedException more times than
 * ConfigValue allows. It builds one violation per method with the file's directory and name, the
 * method's signature and its starting line. Methods is supplied by the parser, which parses the
 * file on first access and caches the result.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using KellermanSoftware.StaticCodeAnalysis.Languages;

namespace KellermanSoftware.StaticCodeAnalysis.QualityChecks.CSharp {
    public class CSharpNotImplemented : IQualityCheck {

        #region Private Variables

        private static readonly Regex _notImplementedRegex = new Regex(NOT_IMPLEMENTED_PATTERN, RegexOptions.Compiled | RegexOptions.Multiline);
        /// <summary>
        /// Allows any amount of whitespace, including line breaks, between the words and before
        /// '('. "throw  new NotImplementedException ()" still matches.
        /// </summary>
        private const string NOT_IMPLEMENTED_PATTERN = @"throw\s+new\s+NotImplementedException\s*\(";

        #endregion

        #region Public Properties

        public List<string> Extensions {
            get {
                return new List<string>() {".cs"};
            }
        }

        public string Violation {
            get {
                return "throw new NotImplementedException detected";
            }
        }

        public string ConfigName {
            get {
                return "CSharpMaxNotImplementedException";
            }
        }

        /// <summary>
        /// Per-method threshold. At the constructor's value of 0, any single match is a violation.
        /// </summary>
        public int ConfigValue { get; set; }

        #endregion

        #region Constructors

        public CSharpNotImplemented() {
            ConfigValue = 0;
        }

        #endregion

        #region Public Methods

        public List<QualityViolation> PerformQualityCheck(BaseLanguageParser parser) {

            List<QualityViolation> violations = new List<QualityViolation>();
            
            foreach (MethodInformation mi in parser.Methods) {
                
                MatchCollection matches = _notImplementedRegex.Matches(mi.MethodBody);

                // Compared per method. Two stub methods in one file give two separate violations.
                if (matches.Count > ConfigValue) {

                    string msg = $"throw new NotImplementedException detected.  Method {mi.MethodName} in file {parser.File} has a throw new NotImplementedException statement. Implement.";


                    QualityViolation violation = new QualityViolation() {
                        Directory = parser.Directory, 
                        File = parser.File, 
                        MethodSignature = mi.Signature, 
                        Message = msg, 
                        Violation = Violation, 
                        LineNumber = mi.StartingLineNumber, 
                        QualityCheck = this
                    };

                    violations.Add(violation);
                    
                }
            }

            return violations;
        }

        #endregion
    }
}
