using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using KellermanSoftware.StaticCodeAnalysis.FileModel;

namespace KellermanSoftware.StaticCodeAnalysis.Languages
{
    /// <summary>
    /// PHP language parser
    /// </summary>
    public class PhpParser : BaseLanguageParser
    {
        /// <summary>
        /// Language extensions
        /// </summary>
        public override List<string> Extensions
        {
            // A new list is built on every call.
            get
            { return new List<string>() { ".php" }; }
        }

        /// <summary>
        /// Method RegEx pattern
        /// </summary>
        private const string METHOD_PATTERN =
            @"(function\s+(?<methodName>[^\(\s]+)\s*\((?<parameters>[^\)]*)\)\s*:\s*(?<returnType>[^\s{]+))|(function\s+(?<methodName>[^\(\s]+)\((?<parameters>[^\)]*)\))\s*{";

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
        /// PHP parser
        /// </summary>
        public PhpParser()
        {
            // "#" also starts a single-line comment in PHP, next to "//".
            AltSingleLineComment = "#";
        }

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
                // The line number is looked up from the matched text alone.
                info.StartingLineNumber = GetLineNumber(match.Value);
                info.Signature = match.Value.Replace('\r', ' ')
                    .Replace('\n', ' ')
                    .Replace('\t', ' ')
                    .Replace("  ", " ")
                    .Trim();

                // A repeated name and signature pair is kept once.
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
            // Starts at 1 as the brace is consumed. For a return-type match, the scan begins
            // after the opening brace that follows the match.
            var nest = 1;
            var maxNest = 0;
            // The scan resumes after the first occurrence of the matched text. Blank lines are
            // dropped by the split.
            var start = input.IndexOf(match.Value) + match.Value.Length;
            if (!match.Value.EndsWith("{") && input.IndexOf('{', start) >= 0)
                start = input.IndexOf('{', start) + 1;
            var lines = input.Substring(start)
                .Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            var remainingLines = new List<string>();

            foreach (var line in lines)
            {
                if (nest >= 1)
                {
                    remainingLines.Add(line);
                    info.BodyLineCount++;
                }

                // Braces are counted per character, so several on one line all take effect.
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

                // The closing line was recorded while nest was positive, so it is removed here.
                if (nest <= 0 && remainingLines.Count > 1)
                {
                    remainingLines.RemoveAt(remainingLines.Count - 1);
                    info.MethodBody = string.Join("\r\n", remainingLines);
                    info.MaximumNestingForBody = System.Math.Max(maxNest - 1, 0);
                    return;
                }
                else if (nest <= 0 && remainingLines.Count == 1)
                {
                    remainingLines[remainingLines.Count - 1] = remainingLines[remainingLines.Count - 1].TrimEnd('}');
                    info.MethodBody = remainingLines[remainingLines.Count - 1];
                    // The function brace is level 1. For example, maxNest 3 gives nesting 2.
                    info.MaximumNestingForBody = System.Math.Max(maxNest - 1, 0);
                    return;
                }
            }
        }
    }
}
