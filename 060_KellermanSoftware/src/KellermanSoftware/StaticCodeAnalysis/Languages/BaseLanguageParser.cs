using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace KellermanSoftware.StaticCodeAnalysis.Languages {
    /// <summary>
    /// Holds one source file and lazily computes its text, lines, methods and totals, each once
    /// under a shared lock. Results are cached, so changing FilePath after the first read has no
    /// effect.
    /// </summary>
    public abstract class BaseLanguageParser {
        
        #region Private Variables

        /// <summary>
        /// One lock guards every cache. The getters call each other while holding it, which works
        /// because Monitor locks are reentrant on the same thread.
        /// </summary>
        private readonly object _locker = new object();

        private string _originalText;
        private string _contentText;

        private int? _contentLineCount;
        private int? _originalLineCount;
        private int? _totalMethodLineCount;
        private int? _totalMethods;
        private int? _totalParameterCount;
        private long? _totalCyclomaticComplexity;
        private int? _totalNesting;

        private string[] _contentLines;
        private List<MethodInformation> _methods;

        #endregion

        #region Public Properties

        /// <summary>
        /// The extensions for this language type
        /// </summary>
        public abstract List<string> Extensions { get; }
        
        public abstract string SingleLineComment { get; }
        
        /// <summary>
        /// For alternative single line comment. Example Visual Basic uses '
        /// </summary>
        public string AltSingleLineComment { get; set; }

        public abstract string BeginMultiLineComment { get; }
        
        public abstract string EndMultiLineComment { get; }
        
        /// <summary>
        /// The full path to the file
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// The directory path to the file, no filename
        /// </summary>
        public string Directory => FileUtil.ExtractPath(FilePath);

        /// <summary>
        /// The filename with no path, no extension
        /// </summary>
        public string File => FileUtil.ExtractFileName(FilePath);

        /// <summary>
        /// The content text split by lines
        /// </summary>
        public string[] ContentLines {
            get {
                lock (_locker) {
                    if (_contentLines == null) {
                        // Empty entries are dropped, so this counts only non-blank lines. "\r\n"
                        // does not turn into an extra line.
                        _contentLines = ContentText.Split(new char[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
                    }
                }
                return _contentLines;
            }
        }

        /// <summary>
        /// The contents of the file without any transforming such as comment removal
        /// </summary>
        public string OriginalText {
            get {
                lock (_locker) {
                    if (_originalText == null) {
                        // The whole file is read on first access; a missing file throws here, and
                        // so does every property built on it.
                        _originalText = System.IO.File.ReadAllText(FilePath);
                    }
                }
                
                return _originalText;
            }
        }
        
        /// <summary>
        /// The text of the file after comments and blank lines have been removed
        /// </summary>
        public virtual string ContentText {
            get {
                lock (_locker) {
                    if (_contentText == null) {
                        _contentText = RemoveCommentsAndBlankLines(OriginalText);
                    }
                }

                return _contentText;
            }
        }

        /// <summary>
        /// The number of code lines (not comments) in the file
        /// </summary>
        public int ContentLineCount {
            get {
                lock (_locker) {
                    if (_contentLineCount == null) {
                        // Equal to the number of lines in ContentText, because
                        // RemoveCommentsAndBlankLines already dropped blank lines.
                        _contentLineCount = ContentLines.Length;
                    }
                }
                
                return _contentLineCount.Value;
            }
        }

        /// <summary>
        /// The number of lines in the original file
        /// </summary>
        public int OriginalLineCount {
            get {
                lock (_locker) {
                    if (_originalLineCount == null) {
                        // Empty entries are kept, so blank lines count. A "\r\n" pair counts as a
                        // single line break.
                        string[] lines = OriginalText.Split(new string[] {"\r\n", "\r", "\n"}, StringSplitOptions.None);
                        _originalLineCount = lines.Length;
                    }
                }

                return _originalLineCount.Value;
            }
        }

        /// <summary>
        /// The total method line count
        /// </summary>
        public int TotalMethodLineCount {
            get {
                lock (_locker) {
                    if (_totalMethodLineCount == null) {
                        _totalMethodLineCount = 0;
                        // ToList copies the list before summing, so the loop does not iterate the
                        // cached list itself.
                        foreach (MethodInformation mi in Methods.ToList()) {
                            _totalMethodLineCount += mi.BodyLineCount;
                        }
                    }
                }
                
                return _totalMethodLineCount.Value;
            }
        }

        public int TotalNesting {
            get {
                lock (_locker) {
                    if (_totalNesting == null) {
                        _totalNesting = 0;
                        foreach (MethodInformation mi in Methods.ToList()) {
                            // Adds each method's deepest nesting. This is a sum across methods,
                            // not a maximum.
                            _totalNesting += mi.MaximumNestingForBody;
                        }
                    }
                }
                
                return _totalNesting.Value;
            }
        }

        public int TotalParameterCount {
            get {
                lock (_locker) {
                    if (_totalParameterCount == null) {
                        _totalParameterCount = 0;
                        foreach (MethodInformation mi in Methods.ToList()) {

                            // Counts top-level commas in the parameter list. A method with no
                            // parameters counts 0, and "f(int a, int b)" counts 2.
                            _totalParameterCount += CountParameters(mi.Signature, mi.MethodName);

                        }
                    }
                }
                
                return _totalParameterCount.Value;
            }
        }

        public int TotalMethods {
            get {
                lock (_locker) {
                    if (_totalMethods == null) {
                        _totalMethods = Methods.Count;
                    }
                }
                
                return _totalMethods.Value;
            }
        }

        public long TotalCyclomaticComplexity {
            get {
                lock (_locker) {
                    if (_totalCyclomaticComplexity == null) {
                        _totalCyclomaticComplexity = 0;
                        foreach (MethodInformation mi in Methods.ToList()) {

                            // The sum is a long, so many large per-method values do not overflow
                            // an int here.
                            _totalCyclomaticComplexity += mi.CyclomaticComplexity;
                        }
                    }
                }

                return _totalCyclomaticComplexity.Value;
            }
        }

        /// <summary>
        ///     A list of method definitions for methods in the files
        /// </summary>
        public List<MethodInformation> Methods {
            get {
                lock (_locker) {
                    if (_methods == null) {
                        // GetMethods runs at most once per parser. It reads ContentText, so it
                        // must not read Methods again or it would recurse.
                        _methods = GetMethods();
                    }
                }
                return _methods;
            }
        }
        

        #endregion

        #region Protected Methods

        private static int CountParameters(string signature, string methodName) {
            // The list is the first after the method name, so a Go receiver is skipped, and it ends
            // at its matching ')', so a Go result list is not counted.
            int start = signature.IndexOf('(', Math.Max(signature.IndexOf(methodName, StringComparison.Ordinal), 0));
            string list = start >= 0 ? signature.Substring(start + 1) : signature;
            int depth = 0;
            int count = 1;
            int length = 0;
            foreach (char c in list) {
                if (c == ')' && depth == 0) {
                    break;
                }
                length++;
                if (c == '<' || c == '(' || c == '[') {
                    depth++;
                }
                else if ((c == '>' || c == ')' || c == ']') && depth > 0) {
                    depth--;
                }
                else if (c == ',' && depth == 0) {
                    count++;
                }
            }
            return list.Substring(0, length).Trim().Length == 0 ? 0 : count;
        }

        /// <summary>
        /// Remove comments and blank lines
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        protected string RemoveCommentsAndBlankLines(string input) {
            // Works line by line. Comments are recognised only at the start or end of a trimmed
            // line, so a trailing "// note" after code is kept.
            List<string> output = new List<string>();

            string[] lines = input.Split(new char[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
            bool inComment = false;

            foreach (string line in lines) {
                string temp = line.Trim();
                
                bool oneLineComment = !string.IsNullOrEmpty(BeginMultiLineComment) && temp.StartsWith(BeginMultiLineComment) && temp.EndsWith(EndMultiLineComment) 
                                                                             && temp.Length >= BeginMultiLineComment.Length + EndMultiLineComment.Length; // '/**/'

                bool multiLineComment = !string.IsNullOrEmpty(BeginMultiLineComment) && temp.StartsWith(BeginMultiLineComment) && !inComment; // '/*'

                bool multiLineCommentEnd = !string.IsNullOrEmpty(EndMultiLineComment) && temp.EndsWith(EndMultiLineComment) && inComment; // '*/'
                
                // Single-line and one-line comments are tested first, so they never change
                // inComment. Note that && binds tighter than ||.
                if ((!string.IsNullOrEmpty(SingleLineComment) && temp.StartsWith(SingleLineComment) || (!string.IsNullOrEmpty(AltSingleLineComment) && temp.StartsWith(AltSingleLineComment))) || oneLineComment || temp.Length == 0) {
                    
                    //Still a comment
                }
                else if (multiLineComment) {
                    // When the comment does not close on this line, the opening line is dropped.
                    // Any code on it before the comment marker is lost as well.
                    int close = temp.IndexOf(EndMultiLineComment, BeginMultiLineComment.Length, StringComparison.Ordinal);
                    if (close < 0) {
                        inComment = true;
                    }
                    else {
                        output.Add(temp.Substring(close + EndMultiLineComment.Length));
                    }
                }
                else if (multiLineCommentEnd) {
                    inComment = false;
                }
                else if (!inComment) {
                    output.Add(line);
                }
            }

            // Lines are rejoined with CRLF whatever the original line endings were.
            return String.Join("\r\n", output);
        }

        #endregion

        #region Protected Abstract Methods

        /// <summary>
        ///     Returns all methods in the file
        /// </summary>
        /// <returns></returns>
        public abstract List<MethodInformation> GetMethods();
        
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the 1-based line of the first occurrence of matchText in the unmodified file, or
        /// 0 when it is absent.
        /// </summary>
        public int GetLineNumber(string matchText) {

            // The search uses OriginalText, while method text comes from ContentText. A match that
            // spans a removed comment or blank line is not found, and the result is 0.
            int pos = OriginalText.IndexOf(matchText, StringComparison.InvariantCulture);

            if (pos == -1) {
                return 0;
            }
            
            // Counts the newlines before the match plus one. A match at position 0 gives line 1.
            return OriginalText.Substring(0, pos).Split('\n').Length;

        }
        #endregion
    }
}
