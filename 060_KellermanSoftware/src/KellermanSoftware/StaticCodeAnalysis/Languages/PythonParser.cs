using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using KellermanSoftware.StaticCodeAnalysis.FileModel;

namespace KellermanSoftware.StaticCodeAnalysis.Languages
{
    /// <summary>
    /// Python language parser
    /// </summary>
    public class PythonParser : BaseLanguageParser
    {
        /// <summary>
        /// Language extensions
        /// </summary>
        public override List<string> Extensions
        {
            // A new list is built on every call.
            get { return new List<string>() { ".py" }; }
        }

        /// <summary>
        /// Method RegEx pattern
        /// </summary>
        private const string METHOD_PATTERN = @"(?<definition>def)+\s(?<methodName>[^\(\s]+)\s*\((?<parameters>[^\)]*)\)(\s*\->\s*)*(?<returnType>[^\:]+)*:";

        /// <summary>
        /// Converts the Method RegEx Patterns to a enumerable regex object
        /// </summary>
        private static readonly Regex _methodRegex = new Regex(METHOD_PATTERN, RegexOptions.Compiled | RegexOptions.Multiline);

        /// <summary>
        /// Single line comment
        /// </summary>
        public override string SingleLineComment => "#";

        /// <summary>
        /// Start comment block
        /// </summary>
        public override string BeginMultiLineComment => "\"\"\"";

        /// <summary>
        /// End comment block
        /// </summary>
        public override string EndMultiLineComment => "\"\"\"";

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
                // Newlines and tabs become spaces, and one Replace pass halves runs of spaces.
                info.Signature = match.Value.Replace('\r', ' ')
                    .Replace('\n', ' ')
                    .Replace('\t', ' ')
                    .Replace("  ", " ")
                    .Trim();

                // Only the first of identical name and signature pairs gets a body.
                if (!methods.Any(o => o.MethodName == info.MethodName && o.Signature == info.Signature))
                {
                    methods.Add(info);
                    PopulateMethodBody(ContentText, match, info);
                }
            }

            return methods;
        }

        /// <summary>
        /// Populates the method body using whitespaces
        /// </summary>
        /// <param name="input"></param>
        /// <param name="match"></param>
        /// <param name="info"></param>
        private void PopulateMethodBody(string input, Match match, MethodInformation info)
        {
            // Nesting is measured from changes in indentation, not from braces.
            var nest = 0;
            var maxNest = 0;
            // Blank lines are dropped, so they never change indentation or BodyLineCount.
            var defStart = input.IndexOf(match.Value);
            var defLineStart = input.LastIndexOfAny(new char[] { '\r', '\n' }, Math.Max(defStart - 1, 0)) + 1;
            var defPrefix = input.Substring(defLineStart, defStart - defLineStart);
            var defIndent = defPrefix.Length - defPrefix.TrimStart().Length;
            var rest = input.Substring(defStart + match.Value.Length);
            var onDefLine = rest.Length > 0 && rest[0] != '\r' && rest[0] != '\n';
            var lines = rest
                .Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            var remainingLines = new List<string>();
            int? lastLeadingWhite = null;
            int currentLeadingWhite;

            foreach (var line in lines)
            {
                // The body ends at the first code line indented no deeper than the def line, or at
                // the end of the file. Nested defs are included in the body.
                if (!onDefLine && line.Trim().Length > 0 && !line.TrimStart().StartsWith("#")
                    && line.Length - line.TrimStart().Length <= defIndent)
                    break;
                onDefLine = false;

                remainingLines.Add(line);
                info.BodyLineCount++;

                // The first body line sets the baseline indentation.
                if (!lastLeadingWhite.HasValue)
                    lastLeadingWhite = line.Length - line.TrimStart().Length;

                currentLeadingWhite = line.Length - line.TrimStart().Length;

                // Each increase counts as one level whatever its width. For example, indents of 4,
                // 8 and 16 give nest 0, 1 and 2. Each decrease subtracts one level, however far it
                // drops.
                if (currentLeadingWhite > lastLeadingWhite)
                    nest++;
                else if (lastLeadingWhite > currentLeadingWhite)
                    nest--;

                maxNest = System.Math.Max(maxNest, nest);
                lastLeadingWhite = currentLeadingWhite;
            }

            info.MethodBody = string.Join("\r\n", remainingLines);
            // No adjustment is applied, because the baseline line counts as level 0.
            info.MaximumNestingForBody = maxNest;
        }
    }
}
