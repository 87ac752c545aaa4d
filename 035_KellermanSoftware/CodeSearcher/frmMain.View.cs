/*
 * Implements the view side of the code searcher's main form: properties the presenter reads and
 * writes, plus the handlers for menus, buttons, the results grid and the file pane. Setters and
 * view methods go through OnUiThread, which marshals onto the UI thread with a blocking Invoke, so
 * they can be called from any thread. Most handlers pass work to _presenter or EditorsLogic inside
 * Try, so an exception ends in GuiException instead of escaping the event. Found files collect in
 * _fileItems, which Load binds to the results grid through _bindingSource; entering a row loads
 * that file, and the context menus act on it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using KellermanSoftware.Licensing;

namespace TortaliaSoftware.CodeSearcher
{
    /// <summary>
    /// The ICodeSearcherView members and the event handlers that frmMain.cs and frmMain.Designer.cs name
    /// but do not hold: thin view code that hands on to the presenter.
    /// </summary>
    public partial class frmMain
    {
        #region View Members

        public string SearchString
        {
            get { return cboSearchText.Text; }
            // Each setter runs through OnUiThread so any thread may call it, while the getters
            // read the controls directly.
            set { OnUiThread(delegate { cboSearchText.Text = value; }); }
        }

        public SearchExpressionType SearchExpressionType
        {
            // The combo shows the enum's description text, and the getter maps that text back
            // through ObjectUtil, so the two must agree for every value offered.
            get { return ObjectUtil.StringToEnum<SearchExpressionType>(cboSearchType.Text); }
            set { OnUiThread(delegate { cboSearchType.Text = ObjectUtil.GetEnumDescription(value); }); }
        }

        public List<string> DirectoriesToSearch
        {
            // List properties round-trip through the combo text with CommonLogic.SplitString and
            // JoinString, so one box holds several entries.
            get { return CommonLogic.SplitString(cboDirectoriesToSearch.Text); }
            set { OnUiThread(delegate { cboDirectoriesToSearch.Text = CommonLogic.JoinString(value); }); }
        }

        public bool IncludeSubfolders
        {
            get { return chkSubfolders.Checked; }
            set { OnUiThread(delegate { chkSubfolders.Checked = value; }); }
        }

        public List<string> FilesToInclude
        {
            get { return CommonLogic.SplitString(cboFilesToInclude.Text); }
            set { OnUiThread(delegate { cboFilesToInclude.Text = CommonLogic.JoinString(value); }); }
        }

        public FileSearchType FileIncludeSearchType
        {
            get { return ObjectUtil.StringToEnum<FileSearchType>(cboFileSearchType.Text); }
            set { OnUiThread(delegate { cboFileSearchType.Text = ObjectUtil.GetEnumDescription(value); }); }
        }

        public List<string> FilesToExclude
        {
            get { return CommonLogic.SplitString(cboFilesToExclude.Text); }
            set { OnUiThread(delegate { cboFilesToExclude.Text = CommonLogic.JoinString(value); }); }
        }

        public FileSearchType FileExcludeSearchType
        {
            get { return ObjectUtil.StringToEnum<FileSearchType>(cboExcludeFileType.Text); }
            set { OnUiThread(delegate { cboExcludeFileType.Text = ObjectUtil.GetEnumDescription(value); }); }
        }

        public List<string> DirectoriesToExclude
        {
            get { return CommonLogic.SplitString(cboDirectoriesToExclude.Text); }
            set { OnUiThread(delegate { cboDirectoriesToExclude.Text = CommonLogic.JoinString(value); }); }
        }

        public FileSearchType DirectoryExcludeSearchType
        {
            get { return ObjectUtil.StringToEnum<FileSearchType>(cboExcludeDirectoryType.Text); }
            set { OnUiThread(delegate { cboExcludeDirectoryType.Text = ObjectUtil.GetEnumDescription(value); }); }
        }

        public bool IgnoreCommentedLines
        {
            get { return chkIgnoreCommented.Checked; }
            set { OnUiThread(delegate { chkIgnoreCommented.Checked = value; }); }
        }

        public bool CaseSensitive
        {
            get { return chkCase.Checked; }
            set { OnUiThread(delegate { chkCase.Checked = value; }); }
        }

        public int FuzzyEditMax
        {
            get { return ConvertUtil.cInt(txtFuzzyEditMax.Text); }
            set { OnUiThread(delegate { txtFuzzyEditMax.Text = value.ToString(); }); }
        }

        public int? MinKB
        {
            //Return null if blank
            get { return string.IsNullOrEmpty(txtMinKB.Text) ? (int?)null : ConvertUtil.cInt(txtMinKB.Text); }
            // Null clears the box, which the getter reads back as null; only an empty string
            // counts as blank, so spaces still go to ConvertUtil.cInt.
            set { OnUiThread(delegate { txtMinKB.Text = value.HasValue ? value.ToString() : string.Empty; }); }
        }

        public int? MaxKB
        {
            get { return string.IsNullOrEmpty(txtMaxKB.Text) ? (int?)null : ConvertUtil.cInt(txtMaxKB.Text); }
            set { OnUiThread(delegate { txtMaxKB.Text = value.HasValue ? value.ToString() : string.Empty; }); }
        }

        public DateTime? MinLastWriteDate
        {
            // The picker's MinDate marks "no lower limit", as in frmAddIndex.
            get { return dtMinDate.Value == dtMinDate.MinDate ? (DateTime?)null : dtMinDate.Value; }
            set
            {
                OnUiThread(delegate
                {
                    // A null value is written as MinDate, which the getter turns back into null;
                    // the ValueNullable line first puts the picker at that same MinDate.
                    dtMinDate.ValueNullable = dtMinDate.MinDate;
                    dtMinDate.Value = value ?? dtMinDate.MinDate;
                });
            }
        }

        public DateTime? MaxLastWriteDate
        {
            get { return dtMaxDate.Value == dtMaxDate.MaxDate ? (DateTime?)null : dtMaxDate.Value; }
            set
            {
                OnUiThread(delegate
                {
                    // Mirror of MinLastWriteDate at the other end: MaxDate stands for no upper
                    // limit, and null is stored as it.
                    dtMaxDate.ValueNullable = dtMaxDate.MaxDate;
                    dtMaxDate.Value = value ?? dtMaxDate.MaxDate;
                });
            }
        }

        public int Progress
        {
            get { return progressBar.Value; }
            // ProgressBar.Value throws outside Minimum..Maximum, so the value is clamped first;
            // with 0..100, 150 shows as 100 and -5 as 0.
            set { OnUiThread(delegate { progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, value)); }); }
        }

        public string OperationStatus
        {
            get { return lblOperationStatus.Text; }
            set { OnUiThread(delegate { lblOperationStatus.Text = value; }); }
        }

        public string SearchStatus
        {
            get { return lblSearchStatus.Text; }
            set { OnUiThread(delegate { lblSearchStatus.Text = value; }); }
        }

        public bool SearchEnabled
        {
            get { return btnSearch.Enabled; }
            set { OnUiThread(delegate { btnSearch.Enabled = value; }); }
        }

        public bool CancelEnabled
        {
            get { return btnCancel.Enabled; }
            set { OnUiThread(delegate { btnCancel.Enabled = value; }); }
        }

        public List<string> IndexesList
        {
            get { return ComboToList(cboIndexes); }
            set { ListToCombo(cboIndexes, value); }
        }

        public void SetDefaultEditorList(List<string> editorList)
        {
            ListToCombo(cboDefaultEditor, editorList);
        }

        public void FileFound(string filePath)
        {
            OnUiThread(delegate
            {
                // Adding to _fileItems on the UI thread updates the results grid, which
                // frmMain_Load binds to it through _bindingSource.
                _fileItems.Add(new FileItem
                {
                    FileName = Path.GetFileName(filePath),
                    Directory = Path.GetDirectoryName(filePath),
                    FilePath = filePath
                });
            });
        }

        public void LoadSearchIndexResult(List<string> files)
        {
            OnUiThread(delegate
            {
                // The whole block runs on the UI thread, so the nested FileFound calls see
                // InvokeRequired false and add directly; old results are cleared first, so the
                // grid shows exactly the index's files.
                ClearResults();
                files.ForEach(FileFound);
                MatchedFileStatus = string.Format("Found {0} Files", files.Count);
            });
        }

        public void DoEvents()
        {
            // Processes pending window messages, so the form stays responsive while a caller loops
            // on the UI thread.
            Application.DoEvents();
        }

        public string InputBox(string prompt, string caption)
        {
            // The Visual Basic input box returns an empty string when the user cancels.
            return Microsoft.VisualBasic.Interaction.InputBox(prompt, caption);
        }

        public bool Question(string prompt, string caption)
        {
            return MessageBox.Show(this, prompt, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        /// <summary>
        /// A file search takes its criteria from the view; an index search takes them from the
        /// index, which only Refresh and Delete act on.
        /// </summary>
        public void SetFileMode(bool enabled)
        {
            OnUiThread(delegate
            {
                // True enables the file criteria and disables Refresh and Delete; false does the
                // reverse, so the two sets are never usable together.
                foreach (Control control in new Control[] { cboDirectoriesToSearch, btnFolder, chkSubfolders, cboFilesToInclude, cboFileSearchType,
                             cboFilesToExclude, cboExcludeFileType, cboDirectoriesToExclude, cboExcludeDirectoryType })
                    control.Enabled = enabled;

                btnRefreshIndex.Enabled = btnDeleteIndex.Enabled = !enabled;
            });
        }

        /// <summary>
        /// The indexes are the advanced part of the search page.
        /// </summary>
        public void ShowAdvanced(bool advanced)
        {
            OnUiThread(delegate
            {
                // Only visibility changes here; the index buttons keep the enabled state that
                // SetFileMode gave them.
                foreach (Control control in new Control[] { lblIndexes, cboIndexes, btnAddIndex, btnRefreshIndex, btnDeleteIndex })
                    control.Visible = advanced;
            });
        }

        public void HandleException(Exception ex)
        {
            // The error is marshalled like the setters, so it can be reported from any thread.
            OnUiThread(delegate { GuiException.HandleException(ex); });
        }

        private void OnUiThread(MethodInvoker action)
        {
            // Invoke blocks until the action has run on the UI thread, so a worker-thread caller
            // finds the control updated when the call returns.
            if (InvokeRequired)
                Invoke(action);
            else
                action();
        }

        #endregion

        #region Form Events

        private void frmMain_Load(object sender, EventArgs e)
        {
            try
            {
                Text = _formCaption;

                // Trial days apply only to this check; the registration handler builds its library
                // from the entered name and key instead.
                var licensing = new LicensingLibrary(_productCode, _productName, _webSite, string.Empty, string.Empty) { TrialDays = _trialDays };

                // The trial stays in force: when it has run out the program says why and ends.
                if (_trialMode && !licensing.CheckLicense())
                {
                    // _exitingApplication makes frmMain_FormClosing skip SaveSettings for a
                    // session that never loaded them.
                    MessageBoxWarning(licensing.AdditionalInfo, _productName);
                    _exitingApplication = true;
                    Close();
                    return;
                }

                // The order is grid setup, binding to _fileItems, fixed combos, then the saved
                // settings.
                SetupGrid();
                _bindingSource.DataSource = _fileItems;
                grdFiles.DataSource = _bindingSource;
                LoadCombosThatDoNotChange();
                _presenter.LoadSettings();

                // Set after LoadSettings, so a start-up directory replaces the saved directories
                // to search.
                if (!string.IsNullOrEmpty(_initialDirectory))
                    DirectoriesToSearch = new List<string> { _initialDirectory };

                ClearStatusBar();
                ClearResults();
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        private void frmMain_Activated(object sender, EventArgs e)
        {
            //Must occur after controls loaded
            UnselectKrypton();
        }

        private void frmMain_SizeChanged(object sender, EventArgs e)
        {
            UnselectKrypton();
        }

        private void frmMain_ResizeEnd(object sender, EventArgs e)
        {
            UnselectKrypton();
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Any running search is cancelled before the settings are written.
                _presenter.Cancel();

                if (!_exitingApplication)
                    _presenter.SaveSettings();
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, _formCaption + Environment.NewLine + _companyName + Environment.NewLine + _webSite,
                "About " + _productName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void helpMenuItem_Click(object sender, EventArgs e)
        {
            // The help menu opens the product web site through the shell.
            Try(() => ProcessUtil.Shell(_webSite, string.Empty, ProcessWindowStyle.Normal, false));
        }

        private void enterRegistrationCodeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Both prompts must be answered; a cancelled or empty one returns before any check.
            string userName = InputBox("User name", "Enter Registration Code");
            string licenseKey = InputBox("Registration code", "Enter Registration Code");

            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(licenseKey))
                return;

            // This library carries the entered name and key, and CheckLicense decides on them.
            var licensing = new LicensingLibrary(_productCode, _productName, _webSite, userName, licenseKey);

            if (!licensing.CheckLicense())
            {
                MessageBoxWarning(licensing.AdditionalInfo, "Enter Registration Code");
                return;
            }

            // Success only clears the in-memory trial flag; this method writes the key nowhere.
            _trialMode = false;
        }

        #endregion

        #region Search Events

        private void btnSearch_Click(object sender, EventArgs e)
        {
            Try(PerformSearch);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            _presenter.Cancel();
        }

        private void cboSearchText_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the search text or the include-files box starts a search, the same as the
            // Search button.
            if (e.KeyCode == Keys.Enter)
                Try(PerformSearch);
        }

        private void cboFilesToInclude_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                Try(PerformSearch);
        }

        /// <summary>
        /// An index is searched as the text is typed.
        /// </summary>
        private void cboSearchText_TextChanged(object sender, EventArgs e)
        {
            // FILE_SEARCH_MODE and an empty selection are excluded, so typing never starts a
            // file-system search.
            if (SelectedIndex != CodeSearcherPresenter.FILE_SEARCH_MODE && !string.IsNullOrEmpty(SelectedIndex))
                Try(PerformSearch);
        }

        private void btnFolder_Click(object sender, EventArgs e)
        {
            // A picked folder replaces the whole directories text rather than being appended.
            if (folderDialog.ShowDialog(this) == DialogResult.OK)
                cboDirectoriesToSearch.Text = folderDialog.SelectedPath;
        }

        private void chkAdvanced_CheckedChanged(object sender, EventArgs e)
        {
            ShowAdvanced(chkAdvanced.Checked);
        }

        #endregion

        #region Index Events

        private void cboIndexes_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Old results are cleared before the presenter loads the newly chosen index.
            Try(() =>
            {
                ClearResults();
                _presenter.LoadIndex(SelectedIndex);
            });
        }

        private void btnAddIndex_Click(object sender, EventArgs e)
        {
            Try(() =>
            {
                // The dialog is disposed after use; only an OK result adds an index, with the name
                // and criteria read from the closed form.
                using (var form = new frmAddIndex())
                {
                    if (form.ShowDialog(this) == DialogResult.OK)
                    {
                        ClearResults();
                        _presenter.AddIndex(form.IndexName, form.SearchParms);
                    }
                }
            });
        }

        private void btnRefreshIndex_Click(object sender, EventArgs e)
        {
            Try(() =>
            {
                ClearResults();
                _presenter.RefreshIndex();
            });
        }

        private void btnDeleteIndex_Click(object sender, EventArgs e)
        {
            Try(() =>
            {
                ClearResults();
                _presenter.DeleteIndex();
            });
        }

        #endregion

        #region Results Events

        private void grdFiles_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            // The index is checked against the current row count before the path cell at
            // PATH_INDEX is read and loaded.
            if (e.RowIndex >= 0 && e.RowIndex < grdFiles.Rows.Count)
                LoadFile(Convert.ToString(grdFiles.Rows[e.RowIndex].Cells[PATH_INDEX].Value));
        }

        private void grdFiles_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            Try(OpenWithDefaultEditor);
        }

        private void grdFiles_RowContextMenuStripNeeded(object sender, DataGridViewRowContextMenuStripNeededEventArgs e)
        {
            // The row under the mouse becomes the current one, so the menu acts on its file.
            grdFiles.CurrentCell = grdFiles.Rows[e.RowIndex].Cells[0];
            // Setting CurrentCell moves to that row, which raises RowEnter and loads its file
            // before the menu opens.
            e.ContextMenuStrip = contextMenuStrip;
        }

        private void btnFirst_Click(object sender, EventArgs e)
        {
            // The match buttons only move _currentMatch; UpdateHighlightsAndScroll does the
            // highlighting and scrolling from it.
            _currentMatch = 0;
            UpdateHighlightsAndScroll();
        }

        private void btnPrevious_Click(object sender, EventArgs e)
        {
            _currentMatch--;
            UpdateHighlightsAndScroll();
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            _currentMatch++;
            UpdateHighlightsAndScroll();
        }

        private void btnLast_Click(object sender, EventArgs e)
        {
            // Last is one less than the number of match locations; with no matches this is -1.
            _currentMatch = _matchLocations.Count - 1;
            UpdateHighlightsAndScroll();
        }

        private void txtFile_TextChanged(object sender, EventArgs e)
        {
            // LoadFile sets the caption back to "File" once the new text is in.
            pgFile.Text = "File *";
        }

        private void txtFile_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+S saves only while the Save button is enabled, the same rule as clicking it.
            if (e.Control && e.KeyCode == Keys.S && btnSave.Enabled)
                btnSave_Click(sender, e);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            Try(() =>
            {
                // The presenter decides whether the current file may be saved; if it may not,
                // nothing is written.
                if (!_presenter.IsValidFileToSave(_currentFile))
                    return;

                // The whole file is replaced by the pane's text, and the caption loses the "*"
                // that txtFile_TextChanged added.
                File.WriteAllText(_currentFile, txtFile.Text);
                pgFile.Text = "File";
            });
        }

        private void fileContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clipboard.SetText throws on an empty string, so Copy needs a selection and Copy All
            // needs text.
            copyToolStripMenuItem.Enabled = txtFile.SelectedText.Length > 0;
            copyAllToolStripMenuItem.Enabled = txtFile.TextLength > 0;
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(txtFile.SelectedText);
        }

        private void copyAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(txtFile.Text);
        }

        #endregion

        #region Context Menu Events

        /// <summary>
        /// Fills "Open With ..." with the installed editors and shows the project actions that fit
        /// the file.
        /// </summary>
        private void contextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string file = lblFilePath.Text;
            var editorsLogic = new EditorsLogic();
            // A null editors map is treated as empty, so the menu still opens when no editors are
            // known.
            var installedEditors = _presenter.InstalledEditors ?? new Dictionary<string, string>();

            openWithDefaultToolStripMenuItem.Text = "Open With " + DefaultEditor;
            // The submenu is rebuilt each time the menu opens, so added or removed editors show at
            // once.
            openWithToolStripMenuItem.DropDownItems.Clear();

            foreach (var editorName in installedEditors.Keys.OrderBy(o => o))
            {
                // The item text is the editor name, which openWithEditorMenuItem_Click passes back
                // as the key into InstalledEditors.
                var item = new ToolStripMenuItem(editorName, null, openWithEditorMenuItem_Click);

                try
                {
                    item.Image = _presenter.GetIconForEditor(editorName).ToBitmap();
                }
                catch (Exception)
                {
                    // An editor whose icon cannot be read is listed without one.
                }

                openWithToolStripMenuItem.DropDownItems.Add(item);
            }

            string javaEditor = editorsLogic.GetJavaEditor(installedEditors.Keys.ToList());

            visualStudioOpenSolutionMenuItem.Visible = editorsLogic.IsValidFileForVisualStudio(file);
            // The Java entry needs both a fitting file and an installed Java editor; an empty name
            // from GetJavaEditor hides it.
            javaProjectMenuItem.Visible = editorsLogic.IsValidFileForJavaEditor(file) && javaEditor.Length > 0;
            javaProjectMenuItem.Text = "Open Project with " + javaEditor;
            // The VS Code, Directory Opus and Total Commander entries show only when that key is
            // among the installed editors.
            vsCodeProjectMenuItem.Visible = installedEditors.ContainsKey(EditorsLogic.VS_CODE);
            browseWithDirectoryOpusMenuItem.Visible = installedEditors.ContainsKey(EditorsLogic.DIRECTORY_OPUS);
            browseWithTotalCommanderMenuItem.Visible = installedEditors.ContainsKey(EditorsLogic.TOTAL_COMMANDER);
        }

        private void openWithEditorMenuItem_Click(object sender, EventArgs e)
        {
            Try(() => new EditorsLogic().OpenWithEditor(_presenter.InstalledEditors, ((ToolStripMenuItem)sender).Text, lblFilePath.Text));
        }

        private void openWithDefaultToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Try(OpenWithDefaultEditor);
        }

        private void browseWithDirectoryOpusMenuItem_Click(object sender, EventArgs e)
        {
            // The file managers are given the file's folder rather than the file itself.
            Try(() => new EditorsLogic().OpenWithEditor(_presenter.InstalledEditors, EditorsLogic.DIRECTORY_OPUS, Path.GetDirectoryName(lblFilePath.Text)));
        }

        private void browseWithTotalCommanderMenuItem_Click(object sender, EventArgs e)
        {
            Try(() => new EditorsLogic().OpenWithEditor(_presenter.InstalledEditors, EditorsLogic.TOTAL_COMMANDER, Path.GetDirectoryName(lblFilePath.Text)));
        }

        private void browseToFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Explorer's /select opens the folder with the file highlighted; the path is quoted so
            // spaces survive.
            Try(() => ProcessUtil.Shell("explorer.exe", "/select,\"" + lblFilePath.Text + "\"", ProcessWindowStyle.Normal, false));
        }

        private void visualStudioOpenSolutionMenuItem_Click(object sender, EventArgs e)
        {
            Try(() =>
            {
                // A false result means no solution was found, and the user is told so instead of
                // nothing happening.
                if (!new EditorsLogic().OpenSolutionWithVisualStudio(_presenter.InstalledEditors, lblFilePath.Text))
                    MessageBoxWarning("No solution file was found for " + lblFilePath.Text, "Open Solution");
            });
        }

        private void javaProjectMenuItem_Click(object sender, EventArgs e)
        {
            Try(() =>
            {
                if (!new EditorsLogic().OpenProjectWithJavaEditor(_presenter.InstalledEditors, lblFilePath.Text))
                    MessageBoxWarning("No pom.xml was found for " + lblFilePath.Text, "Open Project");
            });
        }

        private void vsCodeProjectMenuItem_Click(object sender, EventArgs e)
        {
            Try(() => new EditorsLogic().OpenProjectPath(_presenter.InstalledEditors, EditorsLogic.VS_CODE, lblFilePath.Text));
        }

        private void openConsoleWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The second argument is true only for the admin variants of the console and
            // PowerShell entries.
            Try(() => LaunchProcess("cmd.exe", false));
        }

        private void openAdminConsoleWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Try(() => LaunchProcess("cmd.exe", true));
        }

        private void openPowershellWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Try(() => LaunchProcess("powershell.exe", false));
        }

        private void openPowershellAdminWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Try(() => LaunchProcess("powershell.exe", true));
        }

        private void copyPathToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Guarded because Clipboard.SetText throws on an empty string.
            if (!string.IsNullOrEmpty(lblFilePath.Text))
                Clipboard.SetText(lblFilePath.Text);
        }

        private void exportAllPathsToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // All found paths are copied, one per line.
            if (_fileItems.Count > 0)
                Clipboard.SetText(string.Join(Environment.NewLine, _fileItems.Select(o => o.FilePath)));
        }

        #endregion

        #region Options Events

        private void btnEditors_Click(object sender, EventArgs e)
        {
            // After the editors are saved the settings are loaded again, so the presenter rereads
            // them; the other lists are only saved.
            Editors = MaintainList("Maintain Editors", "Name;Path", Editors, false);
            Try(() =>
            {
                _presenter.SaveSettings();
                _presenter.LoadSettings();
            });
        }

        private void btnValidExtensions_Click(object sender, EventArgs e)
        {
            ValidExtensions = MaintainList("Maintain Valid Extensions", "Extension", ValidExtensions, false);
            Try(_presenter.SaveSettings);
        }

        private void maintainSearchTextToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SearchTextList = MaintainList("Maintain Search Text", "Search Text", SearchTextList, false);
            Try(_presenter.SaveSettings);
        }

        private void maintainDirectoriesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only the directories list offers the Folder button in the dialog.
            DirectoriesToSearchList = MaintainList("Maintain Directories to Search", "Directory", DirectoriesToSearchList, true);
            Try(_presenter.SaveSettings);
        }

        private void maintainFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FilesToIncludeList = MaintainList("Maintain Files to Include", "File Pattern", FilesToIncludeList, false);
            Try(_presenter.SaveSettings);
        }

        private void maintainExcludeFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FilesToExcludeList = MaintainList("Maintain Files to Exclude", "File Pattern", FilesToExcludeList, false);
            Try(_presenter.SaveSettings);
        }

        private void maintainExcludeDirectoriesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DirectoriesToExcludeList = MaintainList("Maintain Directories to Exclude", "Directory Pattern", DirectoriesToExcludeList, false);
            Try(_presenter.SaveSettings);
        }

        private List<string> MaintainList(string caption, string columnName, List<string> list, bool showFolder)
        {
            // _maintainListLogic.MaintainList gets this parm and returns the list, which each
            // caller stores back in the matching property.
            var parm = new MaintainListParm
            {
                Caption = caption,
                ColumnName = columnName,
                ListToMaintain = list,
                Owner = this,
                ShowFolder = showFolder
            };

            return _maintainListLogic.MaintainList(parm);
        }

        /// <summary>
        /// Runs a handler's work; an error is shown to the user.
        /// </summary>
        private void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // The error is shown and swallowed, so the event handler returns normally and the
                // form keeps running.
                GuiException.HandleException(ex);
            }
        }

        #endregion
    }
}
