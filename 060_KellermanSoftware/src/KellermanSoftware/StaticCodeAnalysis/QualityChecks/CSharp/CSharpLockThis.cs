/*
 * Reports each parsed method whose body contains lock(this) more times than ConfigValue allows.
 * The message suggests locking a private object instead. There is one violation per method,
 * carrying the method's signature and starting line, and the parser builds and caches Methods on
 * first use.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using KellermanSoftware.StaticCodeAnalysis.Languages;

namespace KellermanSoftware.StaticCodeAnalysis.QualityChecks.CSharp {
    public class CSharpLockThis : IQualityCheck {

        #region Private Variables

        private static readonly Regex _lockThisRegex = new Regex(LOCK_THIS_PATTERN, RegexOptions.Compiled | RegexOptions.Multiline);
        /// <summary>
        /// Needs whitespace before lock and no spaces inside. " lock(this)" matches, but " lock
        /// (this)" and " lock( this )" do not.
        /// </summary>
        private const string LOCK_THIS_PATTERN = @"\slock\(this\)";

        #endregion

        #region Public Properties

        public List<string> Extensions {
            get {
                return new List<string>() {".cs"};
            }
        }

        public string Violation {
            get {
                return "Don't use lock(this)";
            }
        }

        public string ConfigName {
            get {
                return "CSharpMaxLockThis";
            }
        }

        /// <summary>
        /// Per-method threshold. The constructor sets 0, so a single lock(this) is reported.
        /// </summary>
        public int ConfigValue { get; set; }


        #endregion
        #region Constructors

        public CSharpLockThis() {
            ConfigValue = 0;
        }

        #endregion

        #region Public Methods

        public List<QualityViolation> PerformQualityCheck(BaseLanguageParser parser) {

            List<QualityViolation> violations = new List<QualityViolation>();
            
            foreach (MethodInformation mi in parser.Methods) {
                
                MatchCollection matches = _lockThisRegex.Matches(mi.MethodBody);
                
                // A method with three matches still gives just one violation.
                if (matches.Count > ConfigValue) {

                    string msg = $"lock(this) statement detected. Method {mi.MethodName} in file {parser.File} has a lock(this) statement. " +
                                 $"Create: private object _locker = new object(); Then use lock(_locker)" +
                                 $"https://stackoverflow.com/questions/251391/why-is-lockthis-bad";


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
