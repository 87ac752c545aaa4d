/*
 * Finds Kotlin fun declarations in ContentText with a regular expression and records each distinct
 * one as a MethodInformation. GetMethods flattens each match into a one-line signature, skips a
 * repeat of an earlier name and signature, and sends the rest to PopulateMethodBody.
 * PopulateMethodBody counts braces after the match to take out the body, count its lines and find
 * its deepest nesting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using KellermanSoftware.StaticCodeAnalysis.FileModel;

namespace KellermanSoftware.StaticCodeAnalysis.Languages
{
    /// <summary>
    /// Kotlin language parser
    /// </summary>
    public class KotlinParser : BaseLanguageParser
    {
        /// <summary>
        /// Language extensions
        /// </summary>
        public override List<string> Extensions
        {
            get { return new List<string>() {  ".kt" }; }
        }

        /// <summary>
        /// Method RegEx pattern
        /// </summary>
        private const string METHOD_PATTERN = @"(?=\S)(?<scope>public\s|static\s|internal\s|protected\s|private\s)*\s*(?<open>open\s)*(?<final>final\s)?\s*(?<override>override\s)?\s*\bfun\s+(?<methodName>[^\(\s]+)\s*\((?<parameters>[^\)]*)\)\s*(?::\s*(?<returnType>[^{]+))?\s*{";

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
                // Tabs and line breaks become spaces so the signature reads as one line and can be
                // compared below.
                info.Signature = match.Value.Replace('\r', ' ')
                    .Replace('\n', ' ')
                    .Replace('\t', ' ')
                    .Replace("  ", " ")
                    .Trim();

                // Only the first of matches sharing a name and flattened signature is kept and has
                // its body parsed.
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
            // Starts at 1 for the brace ending the match. Example: lines "    if (a) { b() }", "}"
            // take nest to 1 then 0; the last line is dropped, the body is the if line,
            // BodyLineCount is 2 and the nesting is 2 - 1 = 1.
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
                    info.MaximumNestingForBody = System.Math.Max(maxNest - 1, 0);
                    return;
                }
                else if (nest <= 0 && remainingLines.Count == 1)
                {
                    // Closing brace on the first line after the match: for fun f() { g() } the
                    // line " g() }" becomes the body " g() " after trailing '}' are trimmed.
                    remainingLines[remainingLines.Count - 1] = remainingLines[remainingLines.Count - 1].TrimEnd('}');
                    info.MethodBody = remainingLines[remainingLines.Count - 1];
                    info.MaximumNestingForBody = System.Math.Max(maxNest - 1, 0);
                    return;
                }
            }
        }
    }
}
