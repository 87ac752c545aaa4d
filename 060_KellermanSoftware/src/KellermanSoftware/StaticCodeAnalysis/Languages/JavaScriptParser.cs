using KellermanSoftware.StaticCodeAnalysis.FileModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace KellermanSoftware.StaticCodeAnalysis.Languages
{
    /// <summary>
    /// JavaScript language parser
    /// </summary>
    public class JavaScriptParser : BaseLanguageParser
    {
        /// <summary>
        /// Language extensions
        /// </summary>
        public override List<string> Extensions
        {
            // A new list is built on every call.
            get { return new List<string>() { ".js" }; }
        }

        /// <summary>
        /// Method RegEx pattern
        /// </summary>
        private const string METHOD_PATTERN =
            @"(function\s+(?<methodName>[^\(\s]+)\s*\((?<parameters>[^\)]*)\))|((?<methodName>[a-zA-Z0-9\._\-]+)\s+=\s+function\((?<parameters>[^\)]*)\))|((?<methodName>[a-zA-Z0-9\._\-]+)\s+=\s+\((?<parameters>[^\)]*)\)\s+=>)";

        /// <summary>
        /// Converts the Method RegEx Patterns to a enumerable regex object
        /// </summary>
        private static readonly Regex _methodRegex = new Regex(METHOD_PATTERN, RegexOptions.Compiled | RegexOptions.Multiline);

        /// <summary>
        /// These are the words we want to be ignored as a method match
        /// </summary>
        private static List<string> _ignoreStartWords = new List<string>()
        {
            "if ", "else ", "while ", "for ", "case ",
            "if(", "else(", "while(", "for(", "case("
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
        /// Get methods from the text
        /// </summary>
        /// <returns>A list of found methods</returns>
        public override List<MethodInformation> GetMethods()
        {
            var methods = new List<MethodInformation>();
            // A match whose trimmed text starts with one of the ignore words is skipped.
            foreach (Match match in _methodRegex.Matches(ContentText))
            {
                if (_ignoreStartWords.Any(o => match.Value.Trim().StartsWith(o)))
                    continue;

                var info = new MethodInformation();
                info.MethodName = match.Groups["methodName"].Value;
                info.StartingLineNumber = GetLineNumber(match.Value);
                // Newlines and tabs become spaces, and one pass of double-space replacement halves
                // runs of spaces.
                info.Signature = match.Value.Replace('\r', ' ')
                    .Replace('\n', ' ')
                    .Replace('\t', ' ')
                    .Replace("  ", " ")
                    .Trim();

                // An identical name and signature pair is recorded once. Its body is taken only
                // for the first.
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
            // Starts at 0 because the pattern stops before the opening brace. The rest of the
            // signature line is seen first and raises nest to 1.
            var nest = 0;
            var maxNest = 0;
            // The scan begins after the first occurrence of the matched text. Blank lines are
            // dropped by the split.
            var lines = input.Substring(input.IndexOf(match.Value) + match.Value.Length)
                .Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            var remainingLines = new List<string>();

            foreach (var line in lines)
            {
                // Lines are recorded once nest is at least 1. On the line holding the opening brace,
                // only the text after that brace is added to the body.
                var openIndex = nest < 1 ? line.IndexOf('{') : -1;

                if (nest >= 1)
                {
                    remainingLines.Add(line);
                    info.BodyLineCount++;
                }
                else if (maxNest == 0 && match.Value.EndsWith("=>") && line.Trim().Length > 0 && !line.TrimStart().StartsWith("{"))
                {
                    // An arrow function with an expression body has no braces; the expression is the body.
                    info.MethodBody = line.Trim();
                    info.BodyLineCount++;
                    return;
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

                if (openIndex >= 0 && !String.IsNullOrWhiteSpace(line.Substring(openIndex + 1)))
                {
                    remainingLines.Add(line.Substring(openIndex + 1));
                    info.BodyLineCount++;
                }

                // The closing line was added while nest was still positive, so it is removed here.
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
                    info.MethodBody = remainingLines[remainingLines.Count-1];
                    // The function's own brace is level 1. For example, a single if block gives
                    // maxNest 2 and nesting 1.
                    info.MaximumNestingForBody = System.Math.Max(maxNest - 1, 0);
                    return;
                }
            }
        }
    }
}
