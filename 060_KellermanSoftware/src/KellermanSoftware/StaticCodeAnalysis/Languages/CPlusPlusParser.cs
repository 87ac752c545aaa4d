/*
 * Finds C++ function definitions in a file's comment-stripped text and records each one's name,
 * signature, starting line, body and nesting depth. GetMethods runs one regex over ContentText,
 * drops matches that begin with a control keyword (even after a leading '}'), and flattens
 * whitespace to build a signature. It keeps only the first match with a given name and signature.
 * For each kept match, PopulateMethodBody reads the lines after the opening brace and counts
 * braces until the body closes. The base class's Methods property calls GetMethods and caches the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace KellermanSoftware.StaticCodeAnalysis.Languages {
    public class CPlusPlusParser : BaseLanguageParser {

        /// <summary>
        /// Static, so it is compiled once for every CPlusPlusParser. The pattern has no ^ or $, so
        /// Multiline changes nothing.
        /// </summary>
        private static readonly Regex _methodRegex = new Regex(METHOD_PATTERN, RegexOptions.Compiled | RegexOptions.Multiline);
        
        /// <summary>
        /// Optional access or storage words, an optional virtual, a return type token, a name, a
        /// parameter list up to the first ')', an optional override, then '{'. "virtual void draw()
        /// override {" gives methodName "draw".
        /// </summary>
        private const string METHOD_PATTERN = @"(?<scope>public\s|static\s|friend\s|protected\s|private\s)*\s*(?<virtual>virtual\s)?(?<returnType>[^\s]+)\s(?<methodName>[^\(\s]+)\s*\((?<parameters>[^\)]*)\)\s*(?<override>override\s*)?\s*{";

        /// <summary>
        /// Adds catch to the words in the C list, since "catch (e) {" has the same shape as a
        /// function definition.
        /// </summary>
        private static List<string> _ignoreStartWords = new List<string>() {"if ", "else ", "while ", "for ", "case ", "catch ", "if(", "else(", "while(", "for(", "case(", "catch("};

        #region Public Properties

        public override List<string> Extensions =>
            new List<string>() {
                ".cpp", 
                ".cxx", 
                ".cc", 
                ".ixx"
            };

        public override string SingleLineComment => "//";

        public override string BeginMultiLineComment => "/*";

        public override string EndMultiLineComment => "*/";
        
        #endregion

        #region Constructors

        public CPlusPlusParser() {

        }

        #endregion

        #region Public Methods

        public override List<MethodInformation> GetMethods() {
            List<MethodInformation> methods = new List<MethodInformation>();

            foreach (Match match in _methodRegex.Matches(ContentText)) {

                //Causes false positive with functions like if (something...) {              
                if (_ignoreStartWords.Any(o => match.Value.Trim().TrimStart('}').TrimStart().StartsWith(o))) {
                    continue;
                }

                MethodInformation info = new MethodInformation();
                info.MethodName = match.Groups["methodName"].Value;
                // The line number comes from OriginalText. If the match text does not appear there
                // word for word, the result is 0.
                info.StartingLineNumber = GetLineNumber(match.Value);
                // Tabs and line breaks become spaces, and each pair of spaces collapses to one in
                // a single pass. A run of four spaces ends as two.
                info.Signature = match.Value.Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ')
                    .Replace("  ", " ")
                    .Trim();

                //Handle duplicate methods (preprocessor, directive)
                bool dupe = methods.Any(o => o.MethodName == info.MethodName && o.Signature == info.Signature);

                // A repeated name and signature, such as one from each branch of a preprocessor
                // block, is recorded only once.
                if (dupe == false) {
                    methods.Add(info);
                    PopulateMethodBody(ContentText, match, info);
                }
            }

            return methods;
        }

        private void PopulateMethodBody(string input, Match match, MethodInformation info) {
            // Reading starts just past the first place the match text occurs, with its '{' already
            // counted. Empty lines are removed.
            string[] lines = input.Substring(input.IndexOf(match.Value) + match.Value.Length).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> temp = new List<string>();
            int open = 1;
            int maxNest = 0;

            foreach (string line in lines) {

                // Lines are collected while the body is open. The closing line itself is collected
                // before its braces are counted.
                if (open >= 1) {
                    temp.Add(line);
                    info.BodyLineCount++;
                }

                foreach (char c in line) {
                    if (c == '{') {
                        open++;
                        maxNest = Math.Max(maxNest, open);
                    }

                    if (c == '}') {
                        open--;
                    }
                }

                // The final collected line carries the closing brace and is removed. If the input
                // runs out first, no body is set.
                if (open <= 0 && temp.Count > 1) {
                    temp.RemoveAt(temp.Count - 1); //The last line is the closing curly
                    info.MethodBody = string.Join("\r\n", temp);
                    // One is subtracted for the outer brace. A single nested block gives maxNest
                    // 2, so nesting is 1. With none, 0 is clamped to 0.
                    info.MaximumNestingForBody = Math.Max(maxNest - 1, 0);
                    return;
                }
                else if (open <= 0 && temp.Count == 1) {
                    // The whole body sits on the signature's line. Trailing '}' characters are
                    // trimmed from it, so "x++; }" leaves "x++; ".
                    temp[temp.Count - 1] = temp[temp.Count - 1].TrimEnd(new[] { '}' });
                    info.MethodBody = temp[temp.Count - 1];
                    info.MaximumNestingForBody = Math.Max(maxNest - 1, 0);
                    return;
                }


            }
        }
        #endregion
    }
}
