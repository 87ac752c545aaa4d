/*
 * Implements the main window of a code search tool as the view its presenter talks to. The
 * constructor creates the presenter with this form as its view, and the form exposes combo box
 * contents, validation errors and settings as properties that the presenter reads and writes.
 * PerformSearch resets the results grid and the file pane, then hands the search to the presenter.
 * LoadFile fills the Scintilla editor with the text and match locations the presenter returns,
 * resets _currentMatch to zero, and UpdateHighlightsAndScroll then paints highlights, scrolls and
 * updates the navigation buttons from those two fields. Setters that touch controls use Invoke
 * when called off the UI thread.
 */
using ComponentFactory.Krypton.Toolkit;
using ComponentFactory.Krypton.Navigator;
using TortaliaSoftware.CodeSearcher.Logic;
using TortaliaSoftware.CodeSearcher.Logic.Presenters;
using TortaliaSoftware.CodeSearcher.Logic.Views;
using TortaliaSoftware.CodeSearcher.MaintainLists;
using TortaliaSoftware.Common;
using TortaliaSoftware.Common.Gui;
using TortaliaSoftware.FileSearchLibrary;
using ScintillaNET;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace TortaliaSoftware.CodeSearcher
{
    public partial class frmMain : KryptonForm, ICodeSearcherView
    {
        #region Constants

        private const int PATH_INDEX = 2;
        private readonly CodeSearcherPresenter _presenter;


        #endregion

        #region Member Variables

        private string _initialDirectory;

        /// <summary>
        /// Stays the grid's data source for the form's lifetime; PerformSearch only swaps the list
        /// behind it, so ClearResults clears whichever list is bound at that moment.
        /// </summary>
        private readonly BindingSource _bindingSource = new BindingSource();
        private BindingList<FileItem> _fileItems = new BindingList<FileItem>();
        /// <summary>
        /// Zero-based index into _matchLocations; the label adds one, so index 2 of 5 matches reads
        /// "3 of 5 matches".
        /// </summary>
        private int _currentMatch;
        private string _version;
        private string _productCode;
        private string _productName;
        private string _webSite;
        private string _formCaption;
        private string _companyName;
        private int _trialDays;
        private bool _exitingApplication;
        private bool _trialMode = true;
        private readonly MaintainListLogic _maintainListLogic = new MaintainListLogic();

        //Scintilla indicator settings
        private const int INDICATOR = 8; // All
        private const int CURRENT = 9; // Current
        private const int LINE = 10; // Line

        /// <summary>
        /// Replaced as a whole by LoadFile with the matches of the file being shown; every
        /// highlight and navigation method reads it together with _currentMatch.
        /// </summary>
        private List<MatchLocation> _matchLocations = new List<MatchLocation>();

        /// <summary>
        /// Empty while no file is shown; LoadFile sets it only after the text is loaded and
        /// highlighted without an exception.
        /// </summary>
        private string _currentFile;

        #endregion

        #region Initialization

        public frmMain(string initialDirectory)
        {
            InitializeComponent();
            InitializeVariables();

            // Created after InitializeComponent so the presenter receives a form whose controls
            // already exist.
            _presenter = new CodeSearcherPresenter(this);
            _initialDirectory = initialDirectory;
        }

        private void InitializeVariables()
        {
            // Only the major version goes into the product code, while the caption also adds the
            // minor version: version 4.2 gives "CDSCH-V4" and "Code Searcher 4.2".
            _version = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString();
            _productCode = "CDSCH-V" + _version;
            _productName = "Code Searcher";
            _webSite = "https://www.vendor.example/products/source-code-search-tool";
            _formCaption = _productName + " " + _version + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor;
            _companyName = "Tortalia Software";
            _trialDays = 30;
            GuiException.ProgramName = "Code Searcher";
        }

        /// <summary>
        /// Turning off AutoGenerateColumns keeps the grid to the three columns added here, each
        /// bound to a FileItem property through DataPropertyName; directory and path stay hidden
        /// but still hold their values in each row.
        /// </summary>
        private void SetupGrid()
        {
            grdFiles.AutoGenerateColumns = false;
            grdFiles.AutoSize = true;
            grdFiles.RowHeadersWidth = 4;


            var columnFileName = new KryptonDataGridViewTextBoxColumn()
            {
                Name = "fileName",
                HeaderText = "File Name",
                DataPropertyName = "FileName"
            };
            grdFiles.Columns.Add(columnFileName);

            var columnDirectory = new KryptonDataGridViewTextBoxColumn()
            {
                Name = "directory",
                HeaderText = "Directory",
                DataPropertyName = "Directory",
                Visible = false
            };
            grdFiles.Columns.Add(columnDirectory);

            var columnFilePath = new KryptonDataGridViewTextBoxColumn()
            {
                Name = "filePath",
                HeaderText = "File Path",
                DataPropertyName = "FilePath",
                Visible = false
            };
            grdFiles.Columns.Add(columnFilePath);

            grdFiles.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Enables all four buttons, then switches groups off: one match or none turns off all of
        /// them, the first match turns off First and Previous, and the last turns off Next and
        /// Last. With 5 matches and index 4 the label reads "5 of 5" and only First and Previous
        /// stay on.
        /// </summary>
        private void UpdateControlsState()
        {
            lblMatches.Text = string.Format("{0} of {1} matches", _currentMatch + 1, _matchLocations.Count);

            btnFirst.Enabled = btnPrevious.Enabled = btnNext.Enabled = btnLast.Enabled = true;

            if (_matchLocations.Count <= 1)
            {
                btnFirst.Enabled = btnPrevious.Enabled = btnNext.Enabled = btnLast.Enabled = false;
            }

            if (_currentMatch <= 0)
            {
                btnFirst.Enabled = btnPrevious.Enabled = false;
            }

            if (_currentMatch >= _matchLocations.Count - 1)
            {
                btnNext.Enabled = btnLast.Enabled = false;
            }
        }

        /// <summary>
        /// The three steps share one try block, so an exception while highlighting skips scrolling
        /// and button updates and goes to GuiException instead.
        /// </summary>
        private void UpdateHighlightsAndScroll()
        {
            try
            {
                UpdateHighlights();
                ScrollToCurrentMatch();
                UpdateControlsState();
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        /// <summary>
        /// Does nothing for an index outside the list, which covers an empty list. The caret first
        /// jumps 400 characters past the match in the direction of travel, so the later ScrollCaret
        /// back to the match leaves surrounding text on screen instead of parking the match on the
        /// edge line.
        /// </summary>
        private void ScrollToCurrentMatch()
        {
            if (_currentMatch >= 0 && _currentMatch < _matchLocations.Count)
            {
                var position = (int)_matchLocations[_currentMatch].StartPosition;

                // Moving forward, the match is shown with text below it and the caret ends at the
                // match start. Moving back, it is shown with text above it and the caret ends just
                // after the match.
                if (txtFile.CurrentPosition < position)
                {
                    //Change the position so we are not at the first line
                    if ((position + 400) < txtFile.TextLength)
                    {
                        // Skipped when fewer than 400 characters follow the match, so the jump
                        // never goes past the end of the text.
                        txtFile.GotoPosition(position + 400);
                        txtFile.ScrollCaret();
                    }

                    txtFile.GotoPosition(position);
                    txtFile.ScrollCaret();
                }
                else
                {
                    //Change the position so we are not at the bottom line

                    if ((position - 400) > 0)
                    {
                        txtFile.GotoPosition(position - 400);
                        txtFile.ScrollCaret();
                    }

                    // StartPosition plus Length puts the caret after the last character of the
                    // match; a match at 120 of length 5 leaves it at 125.
                    txtFile.GotoPosition(position + (int)_matchLocations[_currentMatch].Length);
                    txtFile.ScrollCaret();
                }
            }
        }

        /// <summary>
        /// The order of steps matters. INDICATOR and LINE are cleared before filling, every match
        /// gets its whole line shaded, and every match except the current one gets a gray box.
        /// CURRENT is cleared and filled last, so the current match is the only one drawn in pink.
        /// </summary>
        private void UpdateHighlights()
        {
            // Indicators 0-7 could be in use by a lexer
            // so we'll use indicator 8 to highlight words.
            txtFile.IndicatorCurrent = INDICATOR;

            // Remove all uses of our indicator
            txtFile.IndicatorClearRange(0, txtFile.TextLength);

            // Setup indicator for other matches
            txtFile.Indicators[INDICATOR].Style = IndicatorStyle.FullBox;
            txtFile.Indicators[INDICATOR].Under = true;
            txtFile.Indicators[INDICATOR].ForeColor = Color.Gray; 
            txtFile.Indicators[INDICATOR].OutlineAlpha = 100;
            txtFile.Indicators[INDICATOR].Alpha = 100;

            txtFile.IndicatorCurrent = LINE;

            // Remove all uses of our indicator
            txtFile.IndicatorClearRange(0, txtFile.TextLength);

            // Setup indicator for entire line
            txtFile.Indicators[LINE].Style = IndicatorStyle.FullBox;
            txtFile.Indicators[LINE].Under = true;
            txtFile.Indicators[LINE].ForeColor = Color.LightGray;
            txtFile.Indicators[LINE].OutlineAlpha = 100;
            txtFile.Indicators[LINE].Alpha = 100;

            for (int i = 0; i < _matchLocations.Count; i++)
            {
                var match = _matchLocations[i];

                //Highlight entire line             

                txtFile.IndicatorCurrent = LINE;
                // First throws if no line starts at or before the match and ends after it, for
                // example a match starting at the very end of the text; the caller's catch then
                // handles it.
                Line line = txtFile.Lines.First(x => x.Position <= match.StartPosition && x.EndPosition > match.StartPosition);
                txtFile.IndicatorFillRange(line.Position, line.Length);

                //Highlight single word
                if (i != _currentMatch)
                {
                    txtFile.IndicatorCurrent = INDICATOR;
                    txtFile.IndicatorFillRange((int)match.StartPosition, (int)match.Length);
                }
            }


            txtFile.IndicatorCurrent = CURRENT;
            // Remove all uses of our indicator
            txtFile.IndicatorClearRange(0, txtFile.TextLength);
            // Setup indicator for current match
            txtFile.Indicators[CURRENT].Style = IndicatorStyle.FullBox;
            txtFile.Indicators[CURRENT].Under = true;
            txtFile.Indicators[CURRENT].ForeColor = Color.DeepPink;
            txtFile.Indicators[CURRENT].OutlineAlpha = 100;
            txtFile.Indicators[CURRENT].Alpha = 100;

            // Without this check an empty list would make the indexer throw, even after the
            // clearing and setup above had run.
            if (_matchLocations.Count > 0)
            {
                // Highlight the current match
                var match = _matchLocations[_currentMatch];
                txtFile.IndicatorFillRange((int)match.StartPosition, (int)match.Length);
            }

        }

        /// <summary>
        /// Select(0, 0) collapses the text selection in each of the four combo boxes. Off the UI
        /// thread, each call goes through its own Invoke.
        /// </summary>
        private void UnselectKrypton()
        {
            //There is a bug in this control that causes a highlight when another
            //window has focus.  See: https://forums.componentfactory.com/viewtopic.php?t=15426

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(delegate
                {
                    cboDirectoriesToExclude.Select(0, 0);
                }));

                Invoke(new MethodInvoker(delegate
                {
                    cboDirectoriesToSearch.Select(0, 0);
                }));

                Invoke(new MethodInvoker(delegate
                {
                    cboFilesToExclude.Select(0, 0);
                }));

                Invoke(new MethodInvoker(delegate
                {
                    cboFilesToInclude.Select(0, 0);
                }));
            }
            else
            {
                cboDirectoriesToExclude.Select(0, 0);
                cboDirectoriesToSearch.Select(0, 0);
                cboFilesToExclude.Select(0, 0);
                cboFilesToInclude.Select(0, 0);
            }
        }

        /// <summary>
        /// Binds a fresh empty list and clears the file pane and save button before the presenter's
        /// Search runs, so the grid and editor show nothing from the previous search.
        /// </summary>
        private void PerformSearch()
        {
            _fileItems = new BindingList<FileItem>();

            _bindingSource.DataSource = _fileItems;
            grdFiles.DataSource = _bindingSource;
            txtFile.Text = string.Empty;
            _currentFile = string.Empty;
            pgFile.Text = "File";
            btnSave.Enabled = false;
            
            _presenter.Search();
        }

        /// <summary>
        /// Clears the bound list in place instead of replacing it, so the grid bound through
        /// _bindingSource empties as well.
        /// </summary>
        private void ClearResults()
        {
            btnFirst.Enabled = false;
            btnPrevious.Enabled = false;
            btnNext.Enabled = false;
            btnLast.Enabled = false;
            lblMatches.Text = string.Empty;
            lblFilePath.Text = string.Empty;
            lblPathHeader.Text = string.Empty;
            txtFile.Text = string.Empty;
            _currentFile = string.Empty;
            pgFile.Text = "File";

            btnSave.Enabled = false;


            _fileItems.Clear();
        }

        /// <summary>
        /// Any exception while styling, loading or highlighting is reported through GuiException
        /// and leaves _currentFile and the save button as they were before the call.
        /// </summary>
        private void LoadFile(string filePath)
        {
            try
            {
                lblPathHeader.Text = "Path:";
                lblFilePath.Text = filePath;

                // The search type is found by comparing the combo text with the enum's description
                // string. Boolean expression searches show only the path, with the viewer and
                // navigation disabled, and return before any text is loaded.
                if (cboSearchType.Text == ObjectUtil.GetEnumDescription(SearchExpressionType.BooleanExpression))
                {
                    txtFile.Enabled = false;
                    btnSave.Enabled = false;
                    lblMatches.Text = string.Empty;
                    btnFirst.Enabled = false;
                    btnPrevious.Enabled = false;
                    btnNext.Enabled = false;
                    btnLast.Enabled = false;
                    return;
                }

                txtFile.Enabled = true;

                var codeStyleLogic = new CodeStyleLogic();

                codeStyleLogic.ApplyStyles(txtFile, filePath);

                // Copies the current search settings from the form's own properties, so the
                // matches shown for a file follow the settings in effect when it is selected.
                var search = new SearchParms(true)
                {
                    SearchString = SearchString,
                    SearchExpressionType = SearchExpressionType,
                    CaseSensitive = CaseSensitive,
                    IgnoreCommentedLines = IgnoreCommentedLines,
                };

                var result = _presenter.LoadFileMatches(search, filePath);


                txtFile.Text = result.FileText;
                _matchLocations = result.MatchLocations;

                
                // Every newly loaded file starts on its first match before highlights and
                // scrolling are worked out.
                _currentMatch = 0;

                UpdateHighlightsAndScroll();

                _currentFile = filePath;

                // Saving requires the presenter to accept the path and requires commented lines
                // not to be ignored.
                btnSave.Enabled = _presenter.IsValidFileToSave(filePath) && !search.IgnoreCommentedLines;
                pgFile.Text = "File";
            }

            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        /// <summary>
        /// Returns the status bar to its idle state: zero progress, "Ready" and empty search and
        /// match texts.
        /// </summary>
        private void ClearStatusBar()
        {
            Progress = 0;
            OperationStatus = "Ready";
            SearchStatus = string.Empty;
            MatchedFileStatus = string.Empty;
        }

        private void LoadCombosThatDoNotChange()
        {            
            ListToCombo(cboSearchType, _presenter.GetSearchExpressionTypes());

            // One list of file search types fills three combos; ListToCombo passes each combo its
            // own array copy made with ToArray.
            var searchTypes = _presenter.GetFileSearchTypes();            
            ListToCombo(cboFileSearchType, searchTypes);
            ListToCombo(cboExcludeFileType, searchTypes);
            ListToCombo(cboExcludeDirectoryType, searchTypes);
            ListToCombo(cboIndexes, _presenter.GetIndexNames());
        }

        /// <summary>
        /// Replaces every item in the combo with the list's items in their given order. Off the UI
        /// thread, the clear and the add run as two separate Invoke calls, one after the other.
        /// </summary>
        private void ListToCombo(KryptonComboBox cbo, List<string> list)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(delegate
                {
                    cbo.Items.Clear();
                }));

                Invoke(new MethodInvoker(delegate
                {
                    cbo.Items.AddRange(list.ToArray());
                }));
            }
            else
            {
                cbo.Items.Clear();
                cbo.Items.AddRange(list.ToArray());
            }                     
        }

        /// <summary>
        /// Returns every item in the combo as a string through ToString, not just the selected one;
        /// an empty combo gives an empty list.
        /// </summary>
        private List<string> ComboToList(KryptonComboBox cbo)
        {
            List<string> list = new List<string>();
           
            foreach (var item in cbo.Items)
            {
                list.Add(item.ToString());
            }
          
            return list;
        }

        /// <summary>
        /// Does nothing unless a file path is shown. It then opens a shell, elevated through the
        /// "runas" verb when isAdmin is set, whose working folder is the shown file's directory.
        /// GetDirectoryName can return null, for example for a root path, and that falls back to an
        /// empty string.
        /// </summary>
        private void LaunchProcess(string processName, bool isAdmin)
        {
            if (!string.IsNullOrEmpty(lblFilePath.Text))
            {
                string folder = Path.GetDirectoryName(lblFilePath.Text) ?? string.Empty;

                var proc = new Process();

                // PowerShell receives the folder in a single-quoted string where each quote is
                // doubled, so C:\it's becomes 'C:\it''s'. Any other process gets cmd syntax, where
                // /k keeps the window open and /d lets cd change drive.
                var info = new ProcessStartInfo
                {
                    WindowStyle = ProcessWindowStyle.Normal,
                    FileName = processName,
                    Arguments = processName == "powershell.exe"
                        ? "-NoExit -Command cd '" + folder.Replace("'", "''") + "'"
                        : "/k cd /d \"" + folder + "\"",
                };

                if (isAdmin)
                {
                    info.Verb = "runas";
                }

                proc.StartInfo = info;

                proc.Start();
            }
        }


        
        /// <summary>
        /// Marks the default editor combo with an error when none is selected. It hands the
        /// presenter's installed editors, the chosen editor name and the shown path to
        /// EditorsLogic.
        /// </summary>
        private void OpenWithDefaultEditor()
        {
            string file = lblFilePath.Text;

            if (string.IsNullOrEmpty(DefaultEditor))
            {
                epValidation.SetError(cboDefaultEditor, "Please select default editor first");
            }

            var editorsLogic = new EditorsLogic();
            editorsLogic.OpenWithEditor(_presenter.InstalledEditors, DefaultEditor, file);
        }



        #endregion

        #region Properties

        /// <summary>
        /// The getter reads the label directly, while the setter uses Invoke when called off the UI
        /// thread.
        /// </summary>
        public string MatchedFileStatus
        {
            get
            {
                return lblMatchedFileStatus.Text;
            }
            set
            {
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(delegate
                    {
                        lblMatchedFileStatus.Text = value;
                    }));
                }
                else
                {
                    lblMatchedFileStatus.Text = value;
                }
            }
        }

        /// <summary>
        /// This and the next four properties read and write the ErrorProvider text on one input
        /// combo each; setting an empty string removes the error icon.
        /// </summary>
        public string SearchTextValidationError
        {
            get
            {
                return epValidation.GetError(cboSearchText);
            }
            set
            {
                epValidation.SetError(cboSearchText, value);
            }
        }

        public string DirectoriesToIncludeValidationError
        {
            get
            {
                return epValidation.GetError(cboDirectoriesToSearch);
            }
            set
            {
                epValidation.SetError(cboDirectoriesToSearch, value);
            }
        }

        public string FilesToIncludeValidationError
        {
            get
            {
                return epValidation.GetError(cboFilesToInclude);
            }
            set
            {
                epValidation.SetError(cboFilesToInclude, value);
            }
        }

        public string FilesToExcludeValidationError
        {
            get
            {
                return epValidation.GetError(cboFilesToExclude);
            }
            set
            {
                epValidation.SetError(cboFilesToExclude, value);
            }
        }

        public string DirectoriesToExcludeValidationError
        {
            get
            {
                return epValidation.GetError(cboDirectoriesToExclude);
            }
            set
            {
                epValidation.SetError(cboDirectoriesToExclude, value);
            }
        }

        public void MessageBoxWarning(string text, string caption)
        {
            GuiUtility.MessageBoxWarning(text, caption);
        }

        /// <summary>
        /// This and the next four list properties go through ComboToList and ListToCombo, so
        /// getting one returns a new copy and setting one replaces every item in the combo.
        /// </summary>
        public List<string> SearchTextList
        { 
            get
            {
                return ComboToList(cboSearchText);
            }
            set
            {
                ListToCombo(cboSearchText, value);
            }
        }

        public List<string> DirectoriesToSearchList
        {
            get
            {
                return ComboToList(cboDirectoriesToSearch);
            }
            set
            {
                ListToCombo(cboDirectoriesToSearch, value);
            }
        }

        public List<string> FilesToIncludeList
        {
            get
            {
                return ComboToList(cboFilesToInclude);
            }
            set
            {
                ListToCombo(cboFilesToInclude, value);
            }
        }

        public List<string> FilesToExcludeList
        {
            get
            {
                return ComboToList(cboFilesToExclude);
            }
            set
            {
                ListToCombo(cboFilesToExclude, value);
            }
        }

        public List<string> DirectoriesToExcludeList
        {
            get
            {
                return ComboToList(cboDirectoriesToExclude);
            }
            set
            {
                ListToCombo(cboDirectoriesToExclude, value);
            }
        }

        /// <summary>
        /// Only the setter marshals to the UI thread; the getter reads the checkbox directly.
        /// </summary>
        public bool Advanced
        {
            get
            {
                return chkAdvanced.Checked;
            }
            set
            {
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(delegate
                    {
                        chkAdvanced.Checked = value;
                    }));
                }
                else
                {
                    chkAdvanced.Checked = value;
                }
            }
        }

        /// <summary>
        /// The getter converts the text box contents with ConvertUtil.cInt; the setter writes the
        /// number back as text.
        /// </summary>
        public int MaxSearchResults
        {
            get { return ConvertUtil.cInt(txtMaxResults.Text); }
            set
            {
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(delegate
                    {
                        txtMaxResults.Text = value.ToString();
                    }));
                }
                else
                {
                    txtMaxResults.Text = value.ToString();
                }
            }
        }

        public List<String> ValidExtensions
        {
            get;
            set;
        }

        public List<String> Editors
        {
            get;
            set;
        }


        /// <summary>
        /// The getter returns the display text of the selected item. The setter selects the item
        /// whose text matches exactly; when none matches, FindStringExact returns -1 and the
        /// selection is cleared.
        /// </summary>
        public string DefaultEditor
        {
            get { return cboDefaultEditor.GetItemText(cboDefaultEditor.SelectedItem); }
            set
            {
                if (InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate
                    {
                        cboDefaultEditor.SelectedIndex = cboDefaultEditor.FindStringExact(value);
                    }));
                }
                else
                {
                    cboDefaultEditor.SelectedIndex = cboDefaultEditor.FindStringExact(value);
                }
            }

        }

        /// <summary>
        /// Holds the text of cboIndexes as a string, reading it directly and marshalling writes to
        /// the UI thread.
        /// </summary>
        public string SelectedIndex
        {
            get { return cboIndexes.Text; }
            set
            {
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(delegate
                    {
                        cboIndexes.Text = value;
                    }));
                }
                else
                {
                    cboIndexes.Text = value;
                }
            }
        }

        #endregion
    }
}
