/*
 * Finds Go func declarations in ContentText with a regular expression and records each distinct
 * one as a MethodInformation. GetMethods flattens each match into a one-line signature, skips a
 * repeat of an earlier name and signature, and passes the rest to PopulateMethodBody.
 * PopulateMethodBody counts braces after the match to cut out the body, count its lines and
 * measure its deepest nesting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using KellermanSoftware.StaticCodeAnalysis.FileModel;

namespace KellermanSoftware.StaticCodeAnalysis.Languages
{
    /// <summary>
    /// Go lang language parser
    /// </summary>
    public class GoParser : BaseLanguageParser
    {
        /// <summary>
        /// Language extensions
        /// </summary>
        public override List<string> Extensions
        {
            get { return new List<string>() {".go"}; }
        }

        /// <summary>
        /// Method RegEx pattern
        /// </summary>
        private const string METHOD_PATTERN = @"func\s+(?:\([^\)]*\)\s*)?(?<methodName>[^\(\s]+)\s*(?<parameters>[^\)]*)\)\s*(?<returnType>[^{\r\n]*?)\s*{";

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
                var info = new MethodInformation();
                info.MethodName = match.Groups["methodName"].Value;
                info.StartingLineNumber = GetLineNumber(match.Value);
                info.Signature = match.Value.Replace('\r', ' ')
                    .Replace('\n', ' ')
                    .Replace('\t', ' ')
                    .Replace("  ", " ")
                    .Trim();

                // A repeat of an earlier name and flattened signature is skipped and its body is
                // not parsed.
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
            // Starts at 1 for the opening brace the match ends with; every '{' and '}' character
            // in each later line moves the count.
            var nest = 1;
            var maxNest = 0;
            var lines = input.Substring(input.IndexOf(match.Value) + match.Value.Length)
                .Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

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

                if (nest <= 0 && remainingLines.Count > 1)
                {
                    remainingLines.RemoveAt(remainingLines.Count - 1);
                    info.MethodBody = string.Join("\r\n", remainingLines);
                    // maxNest includes the method's own level, so one inner brace level, which
                    // sets maxNest to 2, is reported as 1; no inner braces gives 0.
                    info.MaximumNestingForBody = System.Math.Max(maxNest - 1, 0);
                    return;
                }
                else if (nest <= 0 && remainingLines.Count == 1)
                {
                    // Closing brace on the first line after the match. Example: func f() { return
                    // } leaves " return }", which takes nest to 0; trimming trailing '}' gives the
                    // body " return " with nesting 0.
                    remainingLines[remainingLines.Count - 1] = remainingLines[remainingLines.Count - 1].TrimEnd('}');
                    info.MethodBody = remainingLines[remainingLines.Count - 1];
                    info.MaximumNestingForBody = System.Math.Max(maxNest - 1, 0);
                    return;
                }
            }
        }
    }
}
