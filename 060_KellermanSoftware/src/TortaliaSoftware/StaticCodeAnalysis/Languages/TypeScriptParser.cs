using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TortaliaSoftware.File_Search_Library;

namespace TortaliaSoftware.StaticCodeAnalysis.Languages
{
    /// <summary>
    /// A parser for TypeScript
    /// </summary>
    public class TypeScriptParser : BaseLanguageParser
    {
        #region Class Variables

        /// <summary>
        /// Four alternatives: named functions, variables assigned a function, variables assigned an
        /// arrow function, and class members with modifiers and an optional return type.
        /// </summary>
        private const string METHOD_PATTERN =
            @"(function\s+(?<methodName>[^\(\s]+)\s*" + //Grab the method name
            @"\((?<parameters>[^\)]*)\))" + //With parenthesis in group parameters
            @"|((?<methodName>[a-zA-Z0-9\._\-]+)\s+=\s+function" + //Variable pointing to function
            @"\((?<parameters>[^\)]*)\))" + //With parenthesis in group parameters
            @"|((?<methodName>[a-zA-Z0-9\._\-]+)\s+=\s+" +
            @"\((?<parameters>[^\)]*)\)\s+=>)" + //With parenthesis in group parameters - arrow functions
            @"|((?<scope>public\s|static\s|protected\s|private\s|async\s|get\s|set\s)+\s*" + //Public, private, etc
            @"(?<override>override\s)?" +
            @"(?<methodName>[^\(\s]+)\s*" + //Grab the method name
            @"\((?<parameters>[^\)]*)\)\s*:?\s*" + //With parenthesis in group parameters
            @"(?<returnType>[^{\s]+)?)"; //And the return type

        private static readonly Regex _methodRegex = new Regex(METHOD_PATTERN,
            RegexOptions.Compiled | RegexOptions.Multiline);

        private static List<string> _ignoreStartWords = new List<string> { "if ", "else ", "while ", "for ", "foreach ", "case ", "if(", "else(", "while(", "for(", "foreach(", "case(" };

        #endregion

        #region Properties

        public override List<string> Extensions => new List<string>() { ".ts" };

        public override string SingleLineComment => @"//";

        public override string BeginMultiLineComment => @"/*";

        public override string EndMultiLineComment => @"*/";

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
                // Control statements such as "if (x)" can look like a member call with
                // parentheses, so they are skipped.
                if (_ignoreStartWords.Any(o => match.Value.Trim().StartsWith(o)))
                    continue;

                var info = new MethodInformation();
                info.MethodName = match.Groups["methodName"].Value;
                info.StartingLineNumber = GetLineNumber(match.Value);
                info.Signature = match.Value.Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ').Replace("  ", " ").Trim();

                // Duplicate name-and-signature pairs are kept once.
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
            // Starts at 0 because this pattern stops before the opening brace; lines are collected
            // only once a '{' has been seen.
            int bracesFound = 0;
            int maxNesting = 0;
            
            // As in the Razor parser, the body is read after the first occurrence of the matched
            // text, and blank lines are not counted.
            var lines = input.Substring(input.IndexOf(match.Value) + match.Value.Length).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var bodyText = new List<string>();

            // On the line holding the opening brace, only the text after that brace is added to the
            // body.
            foreach (var line in lines)
            {
                var openIndex = bracesFound < 1 ? line.IndexOf('{') : -1;

                if (bracesFound >= 1)
                {
                    bodyText.Add(line);
                    info.BodyLineCount++;
                }
                else if (maxNesting == 0 && match.Value.EndsWith("=>") && line.Trim().Length > 0 && !line.TrimStart().StartsWith("{"))
                {
                    // An arrow function with an expression body has no braces; the expression is the body.
                    info.MethodBody = line.Trim();
                    info.BodyLineCount++;
                    return;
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

                if (openIndex >= 0 && !String.IsNullOrWhiteSpace(line.Substring(openIndex + 1)))
                {
                    bodyText.Add(line.Substring(openIndex + 1));
                    info.BodyLineCount++;
                }

                if (bracesFound <= 0 && bodyText.Count > 1)
                {
                    //Remove last brace
                    bodyText.RemoveAt(bodyText.Count - 1);

                    info.MethodBody = String.Join("\r\n", bodyText);
                    // One level is subtracted for the method's own brace, so a flat body reports
                    // 0.
                    info.MaximumNestingForBody = Math.Max(maxNesting - 1, 0);
                    return;
                }
                else if (bracesFound <= 0 && bodyText.Count == 1)
                {
                    //Remove last brace from one liner
                    bodyText[bodyText.Count - 1] = bodyText[bodyText.Count - 1].TrimEnd(new char[] { '}' });

                    info.MethodBody = bodyText[bodyText.Count - 1];
                    info.MaximumNestingForBody = Math.Max(maxNesting - 1, 0);
                    return;
                }
            }
        }

        #endregion
    }
}
