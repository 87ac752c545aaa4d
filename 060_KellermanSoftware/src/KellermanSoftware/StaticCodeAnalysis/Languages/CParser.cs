/*
 * Finds C function definitions in a file's comment-stripped text and records each one's name,
 * signature, starting line, body and nesting depth. GetMethods runs one regex over ContentText,
 * drops matches that begin with a control keyword, and flattens whitespace in the rest to build a
 * signature. It keeps only the first match with a given name and signature. For each kept match,
 * PopulateMethodBody reads the lines after the opening brace and counts braces until the body
 * closes. The base class's Methods property calls GetMethods and caches the list that comes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace KellermanSoftware.StaticCodeAnalysis.Languages {
    public class CParser : BaseLanguageParser {

        /// <summary>
        /// Static, so it is built once and shared by every CParser. The pattern has no ^ or $, so
        /// Multiline does not change what it matches.
        /// </summary>
        private static readonly Regex _methodRegex = new Regex(METHOD_PATTERN, RegexOptions.Compiled | RegexOptions.Multiline);
        /// <summary>
        /// For "int add(int a, int b) {" the groups are returnType "int", methodName "add" and
        /// parameters "int a, int b". The parameter group stops at the first ')'.
        /// </summary>
        private const string METHOD_PATTERN = @"(?<returnType>[^\s]+)\s(?<methodName>[^\(\s]+)\s*\((?<parameters>[^\)]*)\)\s*{";

        /// <summary>
        /// Tested against the start of the trimmed match. "else if (x) {" matches the pattern with
        /// returnType "else" and methodName "if", and the "else " entry skips it.
        /// </summary>
        private static List<string> _ignoreStartWords = new List<string>(){"if ", "else ", "while ", "for ", "case ", "if(", "else(", "while(", "for(", "case("};

        #region Public Properties

        public override List<string> Extensions =>
            new List<string>() {
                ".c"
            };

        public override string SingleLineComment => "//";

        public override string BeginMultiLineComment => "/*";

        public override string EndMultiLineComment => "*/";
        
        #endregion

        #region Constructors

        public CParser() {

        }

        #endregion

        #region Public Methods

        public override List<MethodInformation> GetMethods() {
            List<MethodInformation> methods = new List<MethodInformation>();

            foreach (Match match in _methodRegex.Matches(ContentText)) {

                //Causes false positive with functions like if (something...) {              
                if (_ignoreStartWords.Any(o => match.Value.Trim().StartsWith(o))) {
                    continue;
                }

                MethodInformation info = new MethodInformation();
                info.MethodName = match.Groups["methodName"].Value;
                // GetLineNumber searches OriginalText, not ContentText. If the matched text does
                // not appear word for word in the original file, the line number is 0.
                info.StartingLineNumber = GetLineNumber(match.Value); 

                // Tabs and line breaks become spaces, then each pair of spaces becomes one in a
                // single pass. "int\tf(int a,\r\nint b) {" becomes "int f(int a, int b) {". Longer
                // runs of spaces are only halved.
                info.Signature = match.Value.Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ')
                    .Replace("  ", " ")
                    .Trim();

                //Handle duplicate methods (preprocessor, directive)
                bool dupe = methods.Any(o => o.MethodName == info.MethodName && o.Signature == info.Signature);
                
                // A second match with the same name and signature, such as one from each branch of
                // a preprocessor block, is skipped entirely.
                if (dupe == false) {
                    methods.Add(info);
                    // info is already in the list, so the body fields set here show up there.
                    PopulateMethodBody(ContentText, match, info);
                }
            }

            return methods;
        }

        private void PopulateMethodBody(string input, Match match, MethodInformation info) {
            // The text begins right after the first place the match occurs, so the signature's '{'
            // has already been read. Blank lines are dropped.
            string[] lines = input.Substring(input.IndexOf(match.Value) + match.Value.Length).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> temp = new List<string>();
            // Starts at 1 to count the brace that ends the signature.
            int open = 1;
            int maxNest = 0;

            foreach (string line in lines) {

                // A line is added only while the body is still open. The line that closes it is
                // still added, before its braces are counted.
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

                // Several lines were read, and the last one holds the closing brace, so it is
                // dropped. If the text ends before the braces balance, MethodBody and
                // MaximumNestingForBody are not set.
                if (open <= 0 && temp.Count > 1) {
                    temp.RemoveAt(temp.Count - 1); //The last line is the closing curly
                    info.MethodBody = string.Join("\r\n", temp);
                    // maxNest includes the outer brace. One inner block sets it to 2, giving
                    // nesting 1. With no inner block it stays 0, and the result is clamped to 0.
                    info.MaximumNestingForBody = Math.Max(maxNest - 1, 0);
                    return;
                }
                else if (open <= 0 && temp.Count == 1) {
                    // Body and closing brace share one line. "return 0; }" becomes "return 0; "
                    // once the trailing braces are trimmed.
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
