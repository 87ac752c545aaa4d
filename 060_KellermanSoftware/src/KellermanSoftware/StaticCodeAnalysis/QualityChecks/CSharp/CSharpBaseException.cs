/*
 * Reports each parsed method whose body creates and throws Exception or ApplicationException more
 * times than ConfigValue allows. It makes one QualityViolation per offending method, holding the
 * file's directory and name, the method's signature and the method's starting line. The parser
 * must be able to produce Methods, which it does on first use and then caches.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using KellermanSoftware.StaticCodeAnalysis.Languages;

namespace KellermanSoftware.StaticCodeAnalysis.QualityChecks.CSharp {
    public class CSharpBaseException : IQualityCheck {

        #region Private Variables

        private static readonly Regex _exceptionRegex = new Regex(EXCEPTION_PATTERN, RegexOptions.Compiled | RegexOptions.Multiline);
        /// <summary>
        /// Needs exactly one whitespace character between each word and a '(' right after the type.
        /// "throw new Exception(" matches, but "throw new ArgumentException(" and "throw new
        /// Exception (" do not.
        /// </summary>
        private const string EXCEPTION_PATTERN = @"throw\snew\s(Exception|ApplicationException)\(";

        #endregion

        #region Public Properties

        public List<string> Extensions {
            get {
                return new List<string>() {".cs"};
            }
        }

        public string Violation {
            get {
                return "Don't throw base Exception";
            }
        }

        public string ConfigName {
            get {
                return "CSharpMaxThrowBaseException";
            }
        }

        /// <summary>
        /// The highest number of matches a method may have. The constructor sets 0, so a single
        /// match is already a violation.
        /// </summary>
        public int ConfigValue { get; set; }

        #endregion

        #region Constructors

        public CSharpBaseException() {
            ConfigValue = 0;
        }

        #endregion

        #region Public Methods

        public List<QualityViolation> PerformQualityCheck(BaseLanguageParser parser) {

            List<QualityViolation> violations = new List<QualityViolation>();
            
            foreach (MethodInformation mi in parser.Methods) {
                
                MatchCollection matches = _exceptionRegex.Matches(mi.MethodBody);

                // Counted per method. Two methods with one throw each give two violations at the
                // default threshold.
                if (matches.Count > ConfigValue) {

                    string msg = $"Method {mi.MethodName} in file {parser.File} has a throw Exception or throw ApplicationException. Do not throw Exception or ApplicationException. Inherit from Exception.";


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
