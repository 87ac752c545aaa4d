/*
 * Finds Java method declarations in ContentText with a regular expression and records each
 * distinct one as a MethodInformation. GetMethods drops a match whose trimmed text begins with a
 * word from _ignoreStartWords and flattens the rest into a signature. It skips repeats of an
 * earlier name and signature and calls PopulateMethodBody for the others. That method counts
 * braces after the match to take out the body text, its line count and its deepest nesting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using KellermanSoftware.StaticCodeAnalysis.FileModel;

namespace KellermanSoftware.StaticCodeAnalysis.Languages
{
    /// <summary>
    /// Java language parser
    /// </summary>
    public class JavaParser : BaseLanguageParser
    {
        /// <summary>
        /// Language extensions
        /// </summary>
        public override List<string> Extensions
        {
            get {return new List<string>() { ".java" }; }
        }

        /// <summary>
        /// These are the words we want to be ignored as a method match
        /// </summary>
        private static List<string> _ignoreStartWords = new List<string>()
        {
            "if ", "else ", "while ", "for ", "case ",
            "if(", "else(", "while(", "for(", "case("
        };

        /// <summary>
        /// Method RegEx pattern
        /// </summary>
        private const string METHOD_PATTERN = @"(?<scope>public\s|static\s|default\s|protected\s|private\s)+\s*(?<final>final\s)?(?<returnType>[^\s]+)\s(?<methodName>[^\(\s]+)\s*\((?<parameters>[^\)]*)\)[^{]*{";

        /// <summary>
        /// Converts the Method RegEx Patterns to a enumerable regex object
        /// </summary>
        private static readonly Regex _methodRegex = new Regex(METHOD_PATTERN, RegexOptions.Compiled | RegexOptions.Multiline);

        /// <summary>
        /// Single line comment
        /// </summary>
        public override string SingleLineComment => "//";

        /// <summary>
        /// Start comment block
        /// </summary>
        public override string BeginMultiLineComment => "/*";

        /// <summary>
        /// End comment block
        /// </summary>
        public override string EndMultiLineComment => "*/";

        /// <summary>
        /// Get methods from the text
        /// </summary>
        /// <returns>A list of found methods</returns>
        public override List<MethodInformation> GetMethods()
        {
            var methods = new List<MethodInformation>();
            foreach (Match match in _methodRegex.Matches(ContentText))
            {
                if (_ignoreStartWords.Any(o => match.Value.Trim().StartsWith(o)))
                    continue;

                var info = new MethodInformation();
                info.MethodName = match.Groups["methodName"].Value;
                info.StartingLineNumber = GetLineNumber(match.Value);
                info.Signature = match.Value.Replace('\r', ' ')
                    .Replace('\n', ' ')
                    .Replace('\t', ' ')
                    .Replace("  ", " ")
                    .Trim();

                // A repeat of an earlier name and flattened signature is skipped before its body
                // is parsed, so only the first is kept.
                if (!methods.Any(o => o.MethodName == info.MethodName && o.Signature == info.Signature))
                {
                    methods.Add(info);
                    PopulateMethodBody(ContentText, match, info);
                }
            }

            return methods;
        }

        /// <summary>
        /// Populates the method body using nesting
        /// </summary>
        /// <param name="input"></param>
        /// <param name="match"></param>
        /// <param name="info"></param>
        private void PopulateMethodBody(string input, Match match, MethodInformation info)
        {
            var nest = 1;
            var maxNest = 0;
            // nest starts at 1 for the brace the match already consumed; the text after the match
            // is split into non-empty lines, so blank lines are neither in the body nor counted.
            var lines = input.Substring(input.IndexOf(match.Value) + match.Value.Length)
                .Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            var remainingLines = new List<string>();

            foreach (var line in lines)
            {
                // Checked before this line's braces are scanned, so the line that closes the
                // method is still collected.
                if (nest >= 1)
                {
                    remainingLines.Add(line);
                    info.BodyLineCount++;
                }

                foreach (var ch in line)
                {
                    if (ch == '{')
                    {
                        nest++;
                        maxNest = System.Math.Max(maxNest, nest);
                    }
                    if (ch == '}')
                        nest--;
                }

                if (nest <= 0 && remainingLines.Count > 1)
                {
                    // BodyLineCount already counted this closing line, so it is one more than the
                    // lines in MethodBody.
                    remainingLines.RemoveAt(remainingLines.Count - 1);
                    info.MethodBody = string.Join("\r\n", remainingLines);
                    info.MaximumNestingForBody = System.Math.Max(maxNest - 1, 0);
                    return;
                }
                else if (nest <= 0 && remainingLines.Count == 1)
                {
                    // Closing brace on the first line after the match. Example: public int get() {
                    // return x; } leaves " return x; }"; nest hits 0 and trimming the trailing '}'
                    // gives the body " return x; ".
                    remainingLines[remainingLines.Count - 1] = remainingLines[remainingLines.Count - 1].TrimEnd('}');
                    info.MethodBody = remainingLines[remainingLines.Count - 1];
                    info.MaximumNestingForBody = System.Math.Max(maxNest - 1, 0);
                    return;
                }
            }
        }
    }
}
