using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace KellermanSoftware.FileSearchLibrary
{
    /// <summary>
    /// Handles stripping comments out of different code types
    /// </summary>
    internal class RemoveCommentLogic
    {
        /// <summary>
        /// The cache is static and shared by all instances, so every access is locked.
        /// </summary>
        static readonly object _locker = new object();
        static readonly Dictionary<string, Regex> _regexCache = new Dictionary<string, Regex>();

        /// <summary>
        /// Remove comments from the file based on the file extension
        /// </summary>
        /// <param name="text">The file text</param>
        /// <param name="filePath">The file path</param>
        /// <returns>Text without HTML/JS/CSS comments </returns>
        public string RemoveComments(string text, string filePath)
        {
            // Extension matching ignores case; a file with no extension falls to the default and
            // is returned unchanged.
            switch ((Path.GetExtension(filePath) ?? string.Empty).ToLower())
            {
                //styles
                case ".css":
                    return Common.ReplaceAllTags(text, "/*", "*/", string.Empty);

                //styles that support /* */ and //
                case ".scss":
                case ".less":
                    text = Common.ReplaceAllTags(text, "/*", "*/", string.Empty);
                    // Only lines whose first non-space text is // are cleared; a trailing //
                    // comment after code stays.
                    text = RemoveLineComments(text, "^\\s*//.*");
                    return text;

                //code
                case ".java":
                case ".cs":
                case ".js":
                case ".ts":
                    text = StripComments(text);
                    return text;

                //xml/config/html
                case ".htm":
                case ".xml":
                case ".html":
                case ".xaml":
                case ".xhtml":
                case ".config":
                    return Common.ReplaceAllTags(text, "<!--", "-->", string.Empty);

                //MVC 
                case ".cshtml":
                    text = Common.ReplaceAllTags(text, "<!--", "-->", string.Empty);
                    text = Common.ReplaceAllTags(text, "@*", "*@", string.Empty);
                    return text;

                //SQL
                case ".sql":
                    // Only whole-line -- comments are removed, for the same reason as the //
                    // pattern above.
                    return RemoveLineComments(text, "^\\s*--.*");

                //VisualBasic
                case ".asp":
                case ".vb":
                    return RemoveLineComments(text, "^\\s*'.*");

                //Classic ASP
                case ".aspx":
                case ".ascx":
                    return Common.ReplaceAllTags(text, "<%--", "--%>", string.Empty);
                
                //Java Server Pages
                case ".jsp":
                    text = Common.ReplaceAllTags(text, "<%--", "--%>", string.Empty);
                    text = Common.ReplaceAllTags(text, "<!--", "-->", string.Empty);
                    return text;
                
                default:
                    return text;
            }
        }

        #region C# Comment Removal
        private string StripComments(string code)
        {
            string pattern = @"(@(?:""[^""]*"")+|""(?:[^""\n\\]+|\\.)*""|'(?:[^'\n\\]+|\\.)*')|//.*|/\*(?s:.*?)\*/";
            Regex regex = GetRegex(pattern, false);
            return regex.Replace(code, "$1");
        }

        /// <summary>
        /// Removes lines where a comment character was found
        /// </summary>
        /// <param name="text">Text to be parsed</param>
        /// <param name="pattern">The regex pattern</param>
        /// <returns>Text with comments removed</returns>
        private string RemoveLineComments(string text, string pattern)
        {
            var regex = GetRegex(pattern, true);
            // Empty lines are removed, so blank lines are lost and the output line count no longer
            // matches the file.
            string[] lines = text.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < lines.Length; i++)
            {
                // A commented line becomes a newline rather than being deleted outright.
                lines[i] = regex.Replace(lines[i], System.Environment.NewLine);
            }

            return string.Join(System.Environment.NewLine, lines);
        }
        #endregion

        /// <summary>
        /// Gets a reference to the Regex object. Locks the target of the statement.
        /// </summary>
        /// <param name="pattern">The pattern to search for</param>
        /// <param name="singleLine">True for s, otherwise false</param>
        /// <returns>A reference to the Regex object</returns>
        private Regex GetRegex(string pattern, bool singleLine)
        {
            // Check and add happen under one lock so two threads cannot both add the same key,
            // which would throw.
            lock (_locker)
            {
                // Keyed only by pattern, so the first call's singleLine choice wins for that
                // pattern afterwards.
                if (!_regexCache.ContainsKey(pattern))
                {
                    if (singleLine)
                    { 
                        Regex regxSingleLine = new Regex(pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        _regexCache.Add(pattern,regxSingleLine);
                    }
                    else
                    {
                        Regex regx = new Regex(pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
                        _regexCache.Add(pattern, regx);
                    }
                }
            }

            lock (_locker)
            {
                return _regexCache[pattern];
            }
        }
    }
}
