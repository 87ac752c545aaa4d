/*
 * Extracts method signatures and bodies from the C# inside a Razor component's @code block.
 * ContentText strips everything before the first "@code" marker and then the comments and blank
 * lines, caching the result under a lock. GetMethods runs a regex over that text, skips
 * control-flow starts and repeated signatures, and passes each kept match to PopulateMethodBody.
 * PopulateMethodBody walks the following lines, counting braces to collect the body, its line
 * count and its nesting depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TortaliaSoftware.File_Search_Library;

namespace TortaliaSoftware.StaticCodeAnalysis.Languages
{
    /// <summary>
    /// A parser for Razor components
    /// </summary>
    public class RazorParser : BaseLanguageParser
    {
        #region Class Variables

        /// <summary>
        /// Locking for thread safety
        /// </summary>
        private readonly object _locker = new object();

        /// <summary>
        /// The pattern needs at least one scope keyword and ends at the opening brace, so every
        /// match text includes its "{"; PopulateMethodBody depends on this by starting its brace
        /// count at 1.
        /// </summary>
        private const string METHOD_PATTERN =
            @"(?<scope>public\s|static\s|internal\s|protected\s|private\s)+\s*" + //Public, private, etc
            @"(?<virtual>virtual\s)*(?<override>override\s)?(?<async>async\s)?(?<returnType>[^\s]+)\s" + //return type
            @"(?<methodName>[^\(\s]+)\s*" + //Grab the method name
            @"\((?<parameters>[^\)]*)\)\s*{"; //With parenthesis in group parameters and the opening brace

        private static readonly Regex _methodRegex = new Regex(METHOD_PATTERN,
            RegexOptions.Compiled | RegexOptions.Multiline);

        private string _contentText;
        /// <summary>
        /// GetMethods skips any match whose trimmed text starts with one of these words.
        /// </summary>
        private static List<string> _ignoreStartWords = new List<string> { "if ", "else ", "while ", "for ", "foreach ", "case ", "if(", "else(", "while(", "for(", "foreach(", "case(" };

        #endregion

        #region Properties

        public override List<string> Extensions => new List<string>() { ".razor" };

        public override string SingleLineComment => @"//";

        public override string BeginMultiLineComment => @"/*";

        public override string EndMultiLineComment => @"*/";

        public override string ContentText
        {
            get
            {
                lock (_locker)
                {
                    // The text is computed only on the first read; every later read returns the
                    // cached string.
                    if (_contentText == null)
                    {
                        _contentText = RemoveAnythingBeforeCode(OriginalText);
                        _contentText = RemoveCommentsAndBlankLines(_contentText);
                    }
                }

                return _contentText;
            }
        }
  
        private string RemoveAnythingBeforeCode(string text)
        {
            // With no "@code" marker the content is empty, so GetMethods finds no methods; when
            // the marker is found, the kept text begins with the marker itself.
            int index = text.IndexOf("@code", StringComparison.InvariantCulture);
            if (index < 0)
                return string.Empty;
            return text.Substring(index);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Return the list of methods
        /// </summary>
        /// <returns></returns>
        public override List<MethodInformation> GetMethods()
        {
            var methodList = new List<MethodInformation>();

            foreach (Match match in _methodRegex.Matches(ContentText))
            {
                if (_ignoreStartWords.Any(o => match.Value.Trim().StartsWith(o)))
                    continue;

                var info = new MethodInformation();
                info.MethodName = match.Groups["methodName"].Value;
                info.StartingLineNumber = GetLineNumber(match.Value);
                // Carriage returns, line feeds and tabs become spaces, and then a single pass
                // collapses double spaces, so a run of four spaces ends up as two.
                info.Signature = match.Value.Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ').Replace("  ", " ").Trim();

                // A match whose name and normalized signature equal an earlier one is dropped
                // before its body is parsed.
                if (methodList.Any(o => o.MethodName == info.MethodName && o.Signature == info.Signature))
                    continue;

                methodList.Add(info);

                PopulateMethodBody(ContentText, match, info);
            }

            return methodList;
        }

        /// <summary>
        /// Find the method body
        /// </summary>
        /// <param name="input">The input code</param>
        /// <param name="match">The regex match for the method</param>
        /// <param name="info">The method's information</param>
        private void PopulateMethodBody(string input, Match match, MethodInformation info)
        {
            // Starts at 1 because the regex match has already consumed the method's opening brace.
            int bracesFound = 1;
            int maxNesting = 0;
            
            // Splitting with RemoveEmptyEntries drops blank lines, so BodyLineCount counts only
            // non-empty lines.
            var lines = input.Substring(input.IndexOf(match.Value) + match.Value.Length).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var bodyText = new List<string>();

            foreach (var line in lines)
            {
                // A line is collected if the count is at least 1 when the line starts, so the line
                // holding the closing brace is also collected and is dealt with below.
                if (bracesFound >= 1)
                {
                    bodyText.Add(line);
                    info.BodyLineCount++;
                }

                foreach (var c in line)
                {
                    if (c == '{')
                    {
                        bracesFound++;
                        maxNesting = Math.Max(maxNesting, bracesFound);
                    }

                    if (c == '}')
                        bracesFound--;
                }

                // Example: lines "x();" and "}" are both collected, the count reaches 0, and the
                // last line is removed, leaving "x();" with nesting 0. One inner block raises
                // maxNesting to 2, which gives 1. If the braces never balance, the loop ends
                // without setting MethodBody or the nesting value.
                if (bracesFound <= 0 && bodyText.Count > 1)
                {
                    //Remove last brace
                    bodyText.RemoveAt(bodyText.Count - 1);

                    info.MethodBody = String.Join("\r\n", bodyText);
                    info.MaximumNestingForBody = Math.Max(maxNesting - 1, 0);
                    return;
                }
                else if (bracesFound <= 0 && bodyText.Count == 1)
                {
                    //Remove last brace from one liner
                    bodyText[bodyText.Count - 1] = bodyText[bodyText.Count - 1].TrimEnd(new char[] { '}' });

                    // For a body such as " return 1; }" on a single line, only the trailing
                    // closing braces are trimmed.
                    info.MethodBody = bodyText[bodyText.Count - 1];
                    info.MaximumNestingForBody = Math.Max(maxNesting - 1, 0);
                    return;
                }
            }
        }

        #endregion
    }
}
