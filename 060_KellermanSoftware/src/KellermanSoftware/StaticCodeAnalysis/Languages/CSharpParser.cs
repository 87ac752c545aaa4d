/*
 * Finds C# method declarations in ContentText with a regular expression and builds a
 * MethodInformation for each distinct match. GetMethods runs the pattern over the whole text and
 * flattens each match into a signature. It drops any match whose name and signature equal an
 * earlier one, and hands each kept match to PopulateMethodBody. That method counts braces in the
 * text after the match to find where the body ends, then fills in the body text, its line count
 * and its deepest nesting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using KellermanSoftware.StaticCodeAnalysis.FileModel;

namespace KellermanSoftware.StaticCodeAnalysis.Languages
{
    /// <summary>
    /// C# language parser
    /// </summary>
    public class CSharpParser : BaseLanguageParser
    {
        /// <summary>
        /// Language extensions
        /// </summary>
        public override List<string> Extensions
        {
            get { return new List<string>() {".cs"}; }
        }

        /// <summary>
        /// Method RegEx pattern
        /// </summary>
        private const string METHOD_PATTERN = @"(?<scope>public\s|static\s|internal\s|protected\s|private\s)+\s*(?<virtual>virtual\s)?(?<override>override\s)?(?<async>async\s)?(?<returnType>[^\s]+)\s(?<methodName>[^\(\s]+)\s*\((?<parameters>[^\)]*)\)\s*{";

        /// <summary>
        /// Converts the Method RegEx Patterns to a enumerable regex object
        /// </summary>
        private static readonly Regex _methodRegex = new Regex(METHOD_PATTERN, RegexOptions.Compiled | RegexOptions.Multiline);

        /// <summary>
        /// These are the words we want to be ignored as a method match
        /// </summary>
        private static List<string> _ignoreStartWords = new List<string>()
        {
            "if ", "else ", "while ", "for ", "foreach ", "case ",
            "if(", "else(", "while(", "for(", "foreach(", "case("
        };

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
        /// Get methods for C#
        /// </summary>
        /// <returns>List of method information</returns>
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
                // Newlines and tabs become spaces, and pairs of spaces become one in a single
                // pass, so four spaces in a row leave two.
                info.Signature = match.Value.Replace('\r', ' ')
                    .Replace('\n', ' ')
                    .Replace('\t', ' ')
                    .Replace("  ", " ")
                    .Trim();

                // A repeat of an earlier name and signature is dropped before its body is parsed;
                // overloads differ in their parameters and are kept.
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
            // Starts at 1 for the opening brace the match ends with. Example: lines "  if (x) {",
            // "    y();", "  }", "}" take nest to 2, 2, 1, 0; BodyLineCount becomes 4, the last
            // line is dropped from the body, and MaximumNestingForBody is 2 - 1 = 1.
            var nest = 1;
            var maxNest = 0;
            var lines = input.Substring(input.IndexOf(match.Value) + match.Value.Length)
                .Split(new char[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);

            var remainingLines = new List<string>();

            foreach (var line in lines)
            {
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

                // Returns only when nest is at or below zero and at least two lines were
                // collected; if the text ends first, MethodBody and MaximumNestingForBody are not
                // set.
                if (nest <= 0 && remainingLines.Count > 1)
                {
                    remainingLines.RemoveAt(remainingLines.Count - 1);
                    info.MethodBody = string.Join("\r\n", remainingLines);
                    info.MaximumNestingForBody = System.Math.Max(maxNest - 1, 0);
                    return;
                }
            }
        }
    }
}
