/*
 * Reports each parsed method whose body uses goto more times than ConfigValue allows. It makes one
 * violation per method, located by the method's signature and starting line. Methods comes from
 * the parser, which builds and caches it on first use.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using KellermanSoftware.StaticCodeAnalysis.Languages;

namespace KellermanSoftware.StaticCodeAnalysis.QualityChecks.CSharp {
    public class CSharpGoTo : IQualityCheck {

        #region Private Variables

        private static readonly Regex _gotoRegex = new Regex(GOTO_PATTERN, RegexOptions.Compiled | RegexOptions.Multiline);
        /// <summary>
        /// Needs whitespace on both sides. Indented lines such as "    goto retry;" and "goto case
        /// 1;" match. "goto" at the very start of MethodBody, with nothing before it, does not.
        /// </summary>
        private const string GOTO_PATTERN = @"\sgoto\s";

        #endregion

        #region Public Properties

        public List<string> Extensions {
            get {
                return new List<string>() {".cs"};
            }
        }

        public string Violation {
            get {
                return "Don't use goto";
            }
        }

        public string ConfigName {
            get {
                return "CSharpMaxGoToStatements";
            }
        }

        /// <summary>
        /// Per-method threshold, set to 0 by the constructor, so one goto is enough to be reported.
        /// </summary>
        public int ConfigValue { get; set; }


        #endregion
        #region Constructors

        public CSharpGoTo() {
            ConfigValue = 0;
        }

        #endregion

        #region Public Methods

        public List<QualityViolation> PerformQualityCheck(BaseLanguageParser parser) {

            List<QualityViolation> violations = new List<QualityViolation>();
            
            foreach (MethodInformation mi in parser.Methods) {
                
                MatchCollection matches = _gotoRegex.Matches(mi.MethodBody);

                // Each method is judged on its own count, and the total for the file is not used.
                if (matches.Count > ConfigValue) {

                    string msg = $"goto statement detected. Method {mi.MethodName} in file {parser.File} has a goto statement.  Do not use goto.";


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
