/*
 * Reports methods whose body has a block holding nothing but a rethrow, either a bare "throw;" or
 * "throw" with a name, right after a closing parenthesis. Each method is tested with both patterns
 * in turn, and the first that matches decides its message. So a method gives at most one
 * violation, with its signature and starting line. ConfigValue is stored, but no count is compared
 * against it here.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using KellermanSoftware.StaticCodeAnalysis.Languages;

namespace KellermanSoftware.StaticCodeAnalysis.QualityChecks.CSharp {
    public class CSharpRethrow : IQualityCheck {
        #region Private Variables

        /// <summary>
        /// Instance fields rather than static, so each CSharpRethrow compiles its own pair of
        /// regexes.
        /// </summary>
        private readonly Regex _emptyRethrowRegex = new Regex(_emptyRethrowPattern, RegexOptions.Compiled | RegexOptions.Multiline);
        private readonly Regex _rethrowExRegex = new Regex(_rethrowExPattern, RegexOptions.Compiled | RegexOptions.Multiline);

        /// <summary>
        /// Matches ')' then '{', "throw;" and '}', with at least one whitespace character between
        /// each part, as in "catch (Exception)\r\n{\r\n    throw;\r\n}". "{throw;}" with no spaces
        /// and "catch { throw; }" with no ')' do not match.
        /// </summary>
        private const string _emptyRethrowPattern = @"\)\s+{\s+throw;\s+}";

        /// <summary>
        /// The same shape with "throw", one space and a name made only of letters and digits, so
        /// "throw ex;" matches but "throw _ex;" does not.
        /// </summary>
        private const string _rethrowExPattern = @"\)\s+{\s+throw [A-Za-z0-9]+;\s+}";

        #endregion

        #region Public Properties

        public List<string> Extensions {
            get {
                return new List<string>() {".cs"};
            }
        }

        public string Violation {
            get {
                return "Rethrow detected";
            }
        }

        public string ConfigName {
            get {
                return "CSharpMaxRethrow";
            }
        }

        public int ConfigValue { get; set; }

        #endregion

        #region Constructors

        public CSharpRethrow() {
            ConfigValue = 0;
        }

        #endregion

        #region Public Methods

        public List<QualityViolation> PerformQualityCheck(BaseLanguageParser parser) {

            List<QualityViolation> violations = new List<QualityViolation>();
            
            foreach (MethodInformation mi in parser.Methods) {
                
                //Delete catch {throw;}
                if (_emptyRethrowRegex.IsMatch(mi.MethodBody)) {

                    string msg = $"Empty throw; detected. Method {mi.MethodName} in file {parser.File}. Delete the empty throw.";

                    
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
                else if (_rethrowExRegex.IsMatch(mi.MethodBody)) {
                    string msg = $"Re-throw; detected. Method {mi.MethodName} in file {parser.File}. Delete the re-throw.";

                    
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
