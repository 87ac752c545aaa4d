/*
 * Finds stored procedures that neither the scanned source files nor any procedure found in use
 * refer to, and builds a script line from a template for each one left. Process seeds every
 * procedure as unused. ProcessFiles then moves names found in matching files to the used list, and
 * CalcDependencies reads each used procedure's text from the database and moves what it names.
 * ProcessTrial masks names, and GenerateScript emits the lines. Progress and log output go to
 * controls held by SearchParams, and each step pumps window messages so the form stays live and
 * Cancel can stop the scans.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using KellermanSoftware.Common;

namespace KellermanSoftware.UnusedStoredProcedures
{
    public class SearchLogic
    {
        private const string PLEASE_PURCHASE = "To see this Unused Stored Procedure please purchase the full version at www.kellermansoftware.com";
        /// <summary>
        /// Count of unused procedures left readable in trial mode: indexes 0 to 4 keep their names.
        /// </summary>
        private const int MAX_TRIAL_ITEMS = 5;

        /// <summary>
        /// Window message and scroll code that ScrollTextBoxEnd sends to move the log box to its
        /// bottom.
        /// </summary>
        private const uint WM_VSCROLL = 277;
        private const int SB_JUSTBOTTOMLEFT = 7;

        private SearchParams _parms;
        private SearchResults _results;

        /// <summary>
        /// Compiled regexes keyed by pattern text, filled on first use and kept for this instance's
        /// life, so each term's pattern is built once though it is tested against every file.
        /// </summary>
        private readonly Dictionary<string, Regex> _regexCache = new Dictionary<string, Regex>();

        //Replacement for tb.ScrollToCaret() which in most cases was causing the process to hang
        [DllImport("User32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        [System.Security.SecurityCritical]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [System.Security.SecuritySafeCritical]
        private void ScrollTextBoxEnd(TextBox tb)
        {
            // User32 exists on Windows only; elsewhere (Mono) the caret is moved to the end instead
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                tb.Select(tb.TextLength, 0);
                tb.ScrollToCaret();
                return;
            }

            IntPtr ptrWparam = new IntPtr(SB_JUSTBOTTOMLEFT);
            IntPtr ptrLParam = new IntPtr(0);
            SendMessage(tb.Handle, WM_VSCROLL, ptrWparam, ptrLParam);
        }

        /// <summary>
        /// Process the search
        /// </summary>
        /// <param name="parms">Search parameters</param>
        /// <returns>Search results</returns>
        public SearchResults Process(SearchParams parms)
        {
            // State lives in fields, so one instance runs one search at a time; each call starts a
            // fresh result set but reuses the regex cache.
            _parms = parms;
            _results = new SearchResults();

            _results.AllSProcs = _parms.AllSprocs;
            // UnusedSProcs gets its own list of the same Sproc objects, so later RemoveAt calls
            // leave AllSProcs whole, while trial renames show through both.
            _results.UnusedSProcs.AddRange(_results.AllSProcs.ToArray());

            // Order matters: file matches seed UsedSprocs for the dependency pass, and masking
            // comes before the script so masked names are skipped there.
            ProcessFiles();
            CalcDependencies();
            ProcessTrial();
            GenerateScript();

            InitProgress("Finished.  Please click the Next button.", 100);

            return _results;
        }

        private Regex GetFromCache(string regexPattern)
        {
            if (!_regexCache.ContainsKey(regexPattern))
            {
                // IgnoreCase makes matching case-blind, and Multiline lets $ match at each line
                // end, which IsSprocMatch relies on.
                _regexCache.Add(regexPattern, new Regex(regexPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled));
            }

            return _regexCache[regexPattern];
        }

        private void ProcessTrial()
        {
            if (_parms.TrialMode)
            {
                // Example: with 8 unused procedures, indexes 5, 6 and 7 are renamed and the first
                // five stay; with 5 or fewer nothing changes.
                for (int i = MAX_TRIAL_ITEMS; i < _results.UnusedSProcs.Count; i++)
                {
                    _results.UnusedSProcs[i].SprocName = PLEASE_PURCHASE;
                }
            }
        }

        private void GenerateScript()
        {
            InitProgress("Generating Script...", _results.UnusedSProcs.Count);

            // Trailing whitespace is cut from the template and written back to the parameters;
            // each entry gets its own Environment.NewLine item instead.
            _parms.Template = _parms.Template.TrimEnd();

            foreach (Sproc proc in _results.UnusedSProcs)
            {
                if (proc.SprocName != PLEASE_PURCHASE)
                {
                    // Every %STORED_PROCEDURE% marker becomes the procedure's Formatted name, so a
                    // template of DROP PROCEDURE %STORED_PROCEDURE% yields one DROP line per
                    // unused procedure.
                    _results.Script.Add(_parms.Template.Replace("%STORED_PROCEDURE%", proc.Formatted));
                    _results.Script.Add(Environment.NewLine);
                }

                UpdateProgress();
            }
        }

        /// <summary>
        /// Calculate stored procedure dependencies from within other stored procedures
        /// </summary>
        private void CalcDependencies()
        {
            InitProgress("Calculating Dependencies...", _results.AllSProcs.Count);

            SqlHelper sql = new SqlHelper(_parms.ConnectionString);
            sql.Open();

            // UsedSprocs grows inside this loop and Count is reread each pass, so newly found
            // procedures are scanned in turn: if code calls A, A calls B and B calls C, B is added
            // while reading A and C while reading B.
            for (int i = 0; i < _results.UsedSprocs.Count; i++)
            {
                if (UserCancelled())
                {
                    // break rather than return, so the connection is still closed below.
                    break;
                }

                string text = GetStoredProcedureText(sql, _results.UsedSprocs[i].Formatted);

                // Runs backwards because RemoveAt shifts later items down; a forward loop would
                // skip the item after each removal.
                for (int j = _results.UnusedSProcs.Count - 1; j >= 0; j--)
                {
                    if (IsSprocMatch(text, _results.UnusedSProcs[j].SprocName))
                    {
                        _results.UsedSprocs.Add(_results.UnusedSProcs[j]);

                        LogIt(string.Format("{0} used by stored procedure {1}", _results.UnusedSProcs[j].Formatted, _results.UsedSprocs[i].Formatted));

                        _results.UnusedSProcs.RemoveAt(j);
                    }
                }
                UpdateProgress();
            }

            sql.Close();
        }

        /// <summary>
        /// Each message is appended to the results log, then the whole log replaces the text box
        /// content and the box is scrolled to its end.
        /// </summary>
        private void LogIt(string message)
        {
            _results.ProcessLog.Add(message);

            _parms.ProcessLog.Text = StringUtil.ListToString(_results.ProcessLog);
            ScrollTextBoxEnd(_parms.ProcessLog);
        }

        private string GetStoredProcedureText(SqlHelper helper, string name)
        {
            // Lowercased to line up with the lowercased term in IsSprocMatch; comments are
            // stripped so commented-out calls do not count as use.
            string procText = helper.GetStoredProcedureText(name).ToLower();
            return RemoveSprocComments(procText);
        }

        /// <summary>
        /// Remove remarks from the sproc text
        /// </summary>
        /// <param name="sprocText">Raw text</param>
        /// <returns>Text with comments removed</returns>
        public string RemoveSprocComments(string sprocText)
        {
            // Line comments need at least one character after -- and end at a CR LF pair, which is
            // removed with them; block comments match only when their body is non-empty and has no
            // asterisk.
            const string SQL_COMMENT_PATTERN = @"--[^\r\n]+\r\n";
            const string SQL_BLOCK_COMMENT_PATTERN = @"/\*[^\*]+\*/";

            //Form regular expressions that we'll use to remove comments
            Regex lineCommentRegex = GetFromCache(SQL_COMMENT_PATTERN);
            Regex blockCommentRegex = GetFromCache(SQL_BLOCK_COMMENT_PATTERN);

            sprocText = lineCommentRegex.Replace(sprocText, string.Empty);
            // A block comment is replaced by a line break so the text on either side stays apart.
            sprocText = blockCommentRegex.Replace(sprocText, Environment.NewLine);

            return sprocText;
        }

        private void ProcessFiles()
        {
            List<string> files = GetFiles();

            InitProgress("Searching Files...", files.Count);

            foreach (string file in files)
            {
                if (UserCancelled())
                {
                    return;
                }

                string text = GetFileText(file);

                // With SkipSystemData on, .cs, .vb and .cpp files whose raw text lacks the
                // case-sensitive "System.Data" are skipped but still counted for progress.
                if (SystemDataRequired(file) && text.IndexOf("System.Data") < 0)
                {
                    UpdateProgress();
                    continue;
                }
                // Case-blind matching comes from lowercasing here and in IsSourceMatch; apostrophe
                // comments are stripped only for .vb files.
                text = RemoveFileComments(text.ToLower(), file.EndsWith(".vb"));
                ProcessTerms(file, text);
                UpdateProgress();
            }
        }

        private bool SystemDataRequired(string file)
        {
            return _parms.SkipSystemData && (file.EndsWith(".cs") || file.EndsWith(".vb") || file.EndsWith(".cpp"));
        }

        private bool UserCancelled()
        {
            // Pumps pending window messages so clicks, including one that sets Cancel, are handled
            // between steps.
            Application.DoEvents();

            return _parms.Cancel;
        }

        /// <summary>
        /// Is the source text a match to our string
        /// </summary>
        /// <param name="fileText">Source text</param>
        /// <param name="term">Term to look for</param>
        /// <returns>True if the term matches</returns>
        public bool IsSourceMatch(string fileText, string term)
        {
            // The term must sit between delimiters: whitespace, '.', '[', '>' or a double quote
            // before it, and whitespace, '.', ']', '<' or a double quote after. Example: "exec
            // dbo.getorders " matches getorders, but "getordersbyid" does not.
            string pattern = string.Format("{0}{1}{2}", @"[\s\.\[>\x22]", term.ToLower(), @"[\s\.\]<\x22]");

            //Convert the search term to a regular expression and make it case insensitive
            Regex regex = GetFromCache(pattern);
            return regex.IsMatch(fileText);
        }

        /// <summary>
        /// Is the source text a match to our string
        /// </summary>
        /// <param name="sprocText">Source text</param>
        /// <param name="term">Term to look for</param>
        /// <returns>True if the term matches</returns>
        public bool IsSprocMatch(string sprocText, string term)
        {
            //If the stored proc text contains the term surrounding by spacers
            //OR the sproc is at the end of the procedure

            string surroundedPattern = string.Format("{0}{1}{2}", @"[\s \.\[""]", term.ToLower(), @"[\s \]""]");
            // The second pattern covers a name that ends a line or the text, since Multiline lets
            // $ match there; unlike IsSourceMatch, '.' may not follow the name. Example: "exec
            // [dbo].[getorders]" matches via '[' and ']'.
            string atEndPattern = string.Format("{0}{1}{2}", @"[\s \.\[""]", term.ToLower(), @"$");

            //Convert the search term to a regular expression and make it case insensitive
            Regex surroundedRegex = GetFromCache(surroundedPattern);
            Regex atEndRegex = GetFromCache(atEndPattern);

            return surroundedRegex.IsMatch(sprocText) || atEndRegex.IsMatch(sprocText);
        }

        private void ProcessTerms(string filename, string fileText)
        {
            // Backwards for the RemoveAt reason; only still-unused procedures are tested, so each
            // is logged once, for the first file naming it.
            for (int i = _results.UnusedSProcs.Count - 1; i >= 0; i--)
            {
                if (UserCancelled())
                {
                    break;
                }

                //Find the word in the file text
                if (IsSourceMatch(fileText, _results.UnusedSProcs[i].SprocName))
                {
                    _results.UsedSprocs.Add(_results.UnusedSProcs[i]);

                    LogIt(string.Format("{0} found in file {1}", _results.UnusedSProcs[i].Formatted, filename));

                    _results.UnusedSProcs.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Get the text from a file
        /// </summary>
        /// <param name="file">Filename to read</param>
        /// <returns>All text from the file</returns>
        public string GetFileText(string file)
        {
            return File.ReadAllText(file);
        }

        /// <summary>
        /// Remove remarks from the file text
        /// </summary>
        /// <param name="fileText">Raw text</param>
        /// <param name="vbComments">Whether an apostrophe starts a comment (VB); in C#, SQL and the like it quotes a literal</param>
        /// <returns>Text with comments removed</returns>
        public string RemoveFileComments(string fileText, bool vbComments = true)
        {
            const string C_STYLE_PATTERN = @"/\*[^\*]+\*/";
            const string HTML_PATTERN = @"<!--[^-]+-->";
            const string SQL_COMMENT_PATTERN = @"--[^\r\n]+\r\n";
            const string VB_COMMENT_PATTERN = @"'[^\r\n]+\r\n";
            const string CPP_STYLE_PATTERN = @"//[^\r\n]+\r\n";

            //Form regular expressions that we'll use to remove comments
            Regex cStyleRegex = GetFromCache(C_STYLE_PATTERN);
            Regex htmlRegex = GetFromCache(HTML_PATTERN);
            Regex sqlCommentRegex = GetFromCache(SQL_COMMENT_PATTERN);
            Regex vbCommentRegex = GetFromCache(VB_COMMENT_PATTERN);
            Regex cppStyleRegex = GetFromCache(CPP_STYLE_PATTERN);

            // Passes run in this order: blocks, HTML comments, then --, apostrophe and // line
            // comments; block and HTML comments are dropped outright, while line comments become a
            // line break.
            fileText = cStyleRegex.Replace(fileText, string.Empty);
            fileText = htmlRegex.Replace(fileText, string.Empty);
            fileText = sqlCommentRegex.Replace(fileText, Environment.NewLine);
            if (vbComments)
                fileText = vbCommentRegex.Replace(fileText, Environment.NewLine);
            fileText = cppStyleRegex.Replace(fileText, Environment.NewLine);

            return fileText;
        }

        private void InitProgress(string caption, int max)
        {
            _parms.Progress.Value = 0;
            _parms.Progress.Maximum = max;
            _parms.Progress.Minimum = 0;
            _parms.Progress.Visible = true;
            _parms.Caption.Visible = true;
            _parms.Caption.Text = caption;
            _parms.Percent.Visible = true;
            _parms.Percent.Text = "0%";

            Application.DoEvents();
        }

        private void UpdateProgress()
        {
            _parms.Progress.Value += 1;

            // Example: Value 3 of Maximum 8 gives 0.375, shown by the p2 format as 37.50 % with
            // culture-specific symbols.
            decimal percent = ((decimal)_parms.Progress.Value) / ((decimal)_parms.Progress.Maximum);
            _parms.Percent.Text = percent.ToString("p2");

            Application.DoEvents();
        }

        private List<string> GetFiles()
        {
            // Comma-separated masks, each turned into an anchored regex; an empty pattern yields
            // ^$, which no file name matches.
            string[] wildcards = _parms.WildcardPattern.Split(',');

            List<string> fileList = new List<string>();

            List<Regex> regexList = new List<Regex>();

            foreach (string wildcard in wildcards)
            {
                regexList.Add(GetFromCache(WildcardToRegex(wildcard)));
            }

            foreach (string directory in _parms.Directories)
            {
                foreach (string file in Directory.GetFiles(directory, "*.*", SearchOption.AllDirectories))
                {
                    foreach (Regex regex in regexList)
                    {
                        //Find the word in the file text
                        if (regex.IsMatch(Path.GetFileName(file) ?? string.Empty))
                        {
                            fileList.Add(file);
                        }
                    }
                }
            }

            return fileList;
        }

        /// <summary>
        /// Convert a Wildcard pattern to a Regular Expression
        /// </summary>
        /// <param name="wildcard">Wildcard pattern</param>
        /// <returns>Regular Expression</returns>
        private string WildcardToRegex(string wildcard)
        {
            StringBuilder sb = new StringBuilder(wildcard.Length + 8);

            // Anchors make the whole name match, e.g. *.cs becomes ^.*\.cs$, so a.cs.bak is
            // rejected.
            sb.Append("^");
            for (int i = 0; i < wildcard.Length; i++)
            {
                switch (wildcard[i])
                {
                    case '*':
                        sb.Append(".*");
                        break;
                    case '?':
                        sb.Append(".");
                        break;
                    // escape special regexp-characters
                    case '\\':
                        // A backslash makes the next character literal; a backslash at the very
                        // end is dropped.
                        if (i < wildcard.Length - 1)
                        {
                            sb.Append(Regex.Escape(wildcard[++i].ToString()));
                        }
                        break;
                    default:
                        sb.Append(Regex.Escape(wildcard[i].ToString()));
                        break;
                }
            }
            sb.Append("$");
            return (sb.ToString());
        }
    }

}
