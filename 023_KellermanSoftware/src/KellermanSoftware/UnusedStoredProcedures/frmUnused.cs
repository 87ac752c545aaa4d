/*
 * Runs a three-step wizard for finding unused stored procedures. The settings step collects a
 * connection string, source directories, file patterns and a drop-script template, and Next
 * validates, saves and searches with them. The search runs inside the Next click, so the window
 * stays on the progress step until SearchLogic.Process returns. Cancel and closing only set the
 * shared _parms.Cancel flag, which Search reads afterwards to go back to the settings step. A
 * second Next shows the results kept in _results, and Settings.Default keeps the settings between
 * runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using KellermanSoftware.UnusedStoredProcedures.Properties;

namespace KellermanSoftware.UnusedStoredProcedures
{
    /// <summary>
    /// The main window, a wizard of three steps: the search settings, the search with its progress
    /// and log, and the unused stored procedures with their script.
    /// </summary>
    public partial class frmUnused : Form
    {
        /// <summary>
        /// Used when the saved pattern or template is empty; the template's %STORED_PROCEDURE%
        /// marker is what ValidateSettings insists on.
        /// </summary>
        private const string DEFAULT_WILDCARD_PATTERN = "*.cs,*.vb,*.cpp,*.aspx,*.config";
        private const string DEFAULT_TEMPLATE = "DROP PROCEDURE %STORED_PROCEDURE%\r\nGO";

        /// <summary>
        /// These live across the wizard steps: Search fills _parms and _results, ShowResults reads
        /// _results, and the cancel handlers write _parms.Cancel while _searching is true.
        /// </summary>
        private SearchParams _parms;
        private SearchResults _results;
        private bool _searching;

        public frmUnused()
        {
            InitializeComponent();
        }

        private void frmUnused_Load(object sender, EventArgs e)
        {
            Settings settings = Settings.Default;

            // Only SaveSettings writes this marker, and only while the window is in the normal
            // state, so the bounds of a maximized window are never restored.
            if (settings.FormLocationSaved == "true")
            {
                Width = settings.FormWidth;
                Height = settings.FormHeight;
                Top = settings.FormTop;
                Left = settings.FormLeft;
            }

            txtConnectionString.Text = settings.ConnectionString;
            txtDirectories.Text = settings.Directories;
            txtWildcardPattern.Text = string.IsNullOrEmpty(settings.WildcardPattern) ? DEFAULT_WILDCARD_PATTERN : settings.WildcardPattern;
            txtTemplate.Text = string.IsNullOrEmpty(settings.Template) ? DEFAULT_TEMPLATE : settings.Template;
            // SearchParams skips source files without System.Data unless told otherwise
            chkSkipSystemData.Checked = string.IsNullOrEmpty(settings.SkipSystemData) || ConvertUtil.cBool(settings.SkipSystemData);

            ShowStep(pnlSettings);
        }

        private void frmUnused_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A search still running is asked to stop; the settings are saved either way.
            if (_searching)
            {
                _parms.Cancel = true;
            }

            SaveSettings();
        }

        private void SaveSettings()
        {
            Settings settings = Settings.Default;

            // Bounds are recorded only in the normal state, so closing while maximized keeps the
            // last normal bounds.
            if (WindowState == FormWindowState.Normal)
            {
                settings.FormWidth = Width;
                settings.FormHeight = Height;
                settings.FormTop = Top;
                settings.FormLeft = Left;
                settings.FormLocationSaved = "true";
            }

            settings.ConnectionString = txtConnectionString.Text;
            settings.Directories = txtDirectories.Text;
            settings.WildcardPattern = txtWildcardPattern.Text;
            settings.Template = txtTemplate.Text;
            // Stored as the text of a bool, which the load step reads back with ConvertUtil.cBool.
            settings.SkipSystemData = chkSkipSystemData.Checked.ToString();
            settings.Save();
        }

        /// <summary>
        /// The directories to search, one a line
        /// </summary>
        private List<string> GetDirectories()
        {
            // Lines are trimmed and empty ones dropped, so the lines "  C:\src " and "" give just
            // "C:\src".
            return txtDirectories.Lines.Select(o => o.Trim()).Where(o => o.Length > 0).ToList();
        }

        /// <summary>
        /// The search parameters of the settings step, with the controls that show the progress
        /// </summary>
        private SearchParams GetSearchParams()
        {
            SearchParams parms = new SearchParams();
            parms.ConnectionString = txtConnectionString.Text.Trim();
            parms.Directories = GetDirectories();
            parms.WildcardPattern = txtWildcardPattern.Text.Trim();
            parms.Template = txtTemplate.Text;
            parms.SkipSystemData = chkSkipSystemData.Checked;
            // The progress controls travel with the parameters into SearchLogic.Process.
            parms.Progress = progressBar;
            parms.Caption = lblCaption;
            parms.Percent = lblPercent;
            parms.ProcessLog = txtLog;
            return parms;
        }

        /// <summary>
        /// The reason the settings can't be searched, or null when they can
        /// </summary>
        private string ValidateSettings()
        {
            // The checks run in order and the first failure is the message shown; each directory
            // must exist when Next is pressed.
            if (txtConnectionString.Text.Trim().Length == 0)
                return "Please enter the connection string of the database.";

            List<string> directories = GetDirectories();

            if (directories.Count == 0)
                return "Please enter the directories of the source code to search.";

            string missing = directories.FirstOrDefault(o => !Directory.Exists(o));

            if (missing != null)
                return "The directory does not exist: " + missing;

            if (txtWildcardPattern.Text.Trim().Length == 0)
                return "Please enter the file patterns to search, for example *.cs,*.vb";

            // Ordinal match, so the marker must appear in exactly this case.
            if (txtTemplate.Text.IndexOf("%STORED_PROCEDURE%", StringComparison.Ordinal) < 0)
                return "The template must contain %STORED_PROCEDURE%";

            return null;
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            // Next does something different on each step: on settings it validates and searches,
            // and on progress it shows the results; on the results step it is hidden.
            if (pnlSettings.Visible)
            {
                string error = ValidateSettings();

                if (error != null)
                {
                    MessageBox.Show(error, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }

                // Saved before the search, so the settings persist even when the search then
                // throws.
                SaveSettings();
                Search();
            }
            else if (pnlProgress.Visible)
            {
                ShowResults();
            }
        }

        private void Search()
        {
            _parms = GetSearchParams();
            _results = null;
            txtLog.Clear();
            ShowStep(pnlProgress);
            // Next stays disabled until a search ends without an error or a cancel.
            btnNext.Enabled = false;
            _searching = true;

            try
            {
                lblCaption.Text = "Getting the list of stored procedures...";
                lblCaption.Visible = true;
                // Lets the window paint the caption and the progress step before the blocking
                // database call.
                Application.DoEvents();

                // The full list of stored procedures is read first and handed to the search in
                // _parms.AllSprocs.
                using (SqlHelper sql = new SqlHelper(_parms.ConnectionString))
                {
                    _parms.AllSprocs = sql.GetListOfSprocs();
                }

                _results = new SearchLogic().Process(_parms);
            }
            catch (Exception ex)
            {
                // Any failure, from the database or the search, is shown, and the user goes back
                // to the settings step with _results still null.
                _searching = false;
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                ShowStep(pnlSettings);
                return;
            }

            _searching = false;

            // After a cancel the results are not shown and the settings step returns.
            if (_parms.Cancel)
            {
                ShowStep(pnlSettings);
                return;
            }

            btnNext.Enabled = true;
        }

        private void ShowResults()
        {
            lstUnused.Items.Clear();
            // Each unused procedure is listed by its Formatted text.
            lstUnused.Items.AddRange(_results.UnusedSProcs.Select(o => (object)o.Formatted).ToArray());
            lblUnused.Text = string.Format("Unused Stored Procedures: {0} of {1}", _results.UnusedSProcs.Count, _results.AllSProcs.Count);
            // The script pieces are joined with no separator between them.
            txtScript.Text = string.Concat(_results.Script);
            ShowStep(pnlResults);
        }

        private void ShowStep(Panel step)
        {
            // Exactly one panel is visible; Next is enabled only on settings and hidden on
            // results, where Cancel reads Close.
            pnlSettings.Visible = step == pnlSettings;
            pnlProgress.Visible = step == pnlProgress;
            pnlResults.Visible = step == pnlResults;
            btnNext.Enabled = step == pnlSettings;
            btnNext.Visible = step != pnlResults;
            btnCancel.Text = step == pnlResults ? "Close" : "Cancel";
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // During a search Cancel only raises the flag, and Search then returns to settings
            // instead of closing the window.
            if (_searching)
            {
                _parms.Cancel = true;
                return;
            }

            Close();
        }

        private void btnAddDirectory_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // A newline is added only when the box has text that doesn't already end in a
                    // line break, so each chosen folder lands on its own line for GetDirectories.
                    txtDirectories.AppendText((txtDirectories.TextLength > 0 && !txtDirectories.Text.EndsWith("\n") ? Environment.NewLine : string.Empty) + dialog.SelectedPath);
                }
            }
        }
    }
}
