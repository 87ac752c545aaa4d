/*
 * Acts as the Add Index dialog and as the IAddIndexView that AddIndexPresenter reads and writes.
 * Its properties turn controls into typed values: masked boxes become nullable ints, date pickers
 * become nullable dates with their range limits meaning "no limit", and combo boxes supply both a
 * split list from their text and a saved list from their items. Load fills the three search-type
 * combos and then has the presenter load settings into the view. Each list button edits a saved
 * list through MaintainListLogic and saves settings at once. OK closes the dialog only after the
 * presenter validates and builds SearchParms.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using KellermanSoftware.CodeSearcher.Logic;
using KellermanSoftware.CodeSearcher.Logic.Presenters;
using KellermanSoftware.CodeSearcher.Logic.Views;
using KellermanSoftware.Common.Gui;
using KellermanSoftware.FileSearchLibrary;
using KellermanSoftware.CodeSearcher.MaintainLists;
using KellermanSoftware.Common;

namespace KellermanSoftware.CodeSearcher
{
    public partial class frmAddIndex : ComponentFactory.Krypton.Toolkit.KryptonForm, IAddIndexView
    {
        public frmAddIndex()
        {
            // The presenter gets the view before InitializeComponent creates the controls. In this
            // class its calls that read the view run from event handlers, which fire after
            // construction.
            _presenter = new AddIndexPresenter(this);
            InitializeComponent();
        }

        #region IAddIndexView Members

        /// <summary>
        /// Set by btnOk_Click only after validation passes, so a caller that sees DialogResult.OK
        /// can read the result here.
        /// </summary>
        public SearchParms SearchParms { get; set; }

        public string IndexName
        {
            get => txtIndexName.Text;
            set => txtIndexName.Text = value;
        }

        /// <summary>
        /// The designer mask "9990" allows at most four digits, so values run from 0 to 9999. For
        /// example, text "250" returns 250, and an empty box returns null.
        /// </summary>
        public int? MinKB
        {
            get
            {
                //Return null if blank
                if (string.IsNullOrEmpty(txtMinKB.Text)) return null;

                return ConvertUtil.cInt(txtMinKB.Text);
            }
            set
            {
                // The box is cleared first so that null leaves it empty. For example, null gives
                // "", and 512 gives "512".
                txtMinKB.Text = string.Empty;
                if (value.HasValue) txtMinKB.Text = value.ToString();
            }
        }

        public int? MaxKB
        {
            get
            {
                //Return null if blank
                if (string.IsNullOrEmpty(txtMaxKB.Text)) return null;

                return ConvertUtil.cInt(txtMaxKB.Text);
            }
            set
            {
                txtMaxKB.Text = string.Empty;
                if (value.HasValue) txtMaxKB.Text = value.ToString();
            }
        }

        public DateTime? MinLastWriteDate
        {
            get
            {
                // The picker's MinDate marks "no lower limit"; when the picker still holds that
                // value, null is returned instead of a date.
                if (dtMinDate.Value == dtMinDate.MinDate)
                    return null;

                return dtMinDate.Value;
            }
            set
            {
                // ValueNullable is set before Value so the marker is in place whether or not a
                // real date follows.
                dtMinDate.ValueNullable = dtMinDate.MinDate;

                if (!value.HasValue)
                {
                    // Storing the MinDate marker for null lets the getter return null again, so
                    // null makes a round trip.
                    dtMinDate.Value = dtMinDate.MinDate;
                    return;
                }

                dtMinDate.Value = value.Value;
            }
        }

        public DateTime? MaxLastWriteDate
        {
            get
            {
                // The picker's MaxDate is the "no upper limit" marker here, mirroring MinDate on the
                // minimum picker.
                if (dtMaxDate.Value == dtMaxDate.MaxDate) return null;

                return dtMaxDate.Value;
            }
            set
            {
                dtMaxDate.ValueNullable = dtMaxDate.MaxDate;

                if (!value.HasValue)
                {
                    // As with the minimum picker, null is stored as MaxDate so the getter reports
                    // no upper limit.
                    dtMaxDate.Value = dtMaxDate.MaxDate;
                    return;
                }

                dtMaxDate.Value = value.Value;
            }
        }

        public bool IgnoreCommentedLines
        {
            get => chkIgnoreCommented.Checked;
            set => chkIgnoreCommented.Checked = value;
        }

        /// <summary>
        /// No control backs this list. It changes only through btnValidExtensions_Click or through
        /// whoever sets it, such as the presenter.
        /// </summary>
        public List<string> ValidExtensions { get; set; }

        /// <summary>
        /// Reads the combo's typed Text, split by CommonLogic.SplitString. DirectoriesToSearchList
        /// reads the same combo's Items instead, so the current entry and the saved list can
        /// differ.
        /// </summary>
        public List<string> DirectoriesToSearch
        {
            get => CommonLogic.SplitString(cboDirectoriesToSearch.Text);
            set => cboDirectoriesToSearch.Text = CommonLogic.JoinString(value);
        }

        public List<string> DirectoriesToSearchList
        {
            get => ComboToList(cboDirectoriesToSearch);
            set => ListToCombo(cboDirectoriesToSearch, value);
        }

        /// <summary>
        /// Replaces every item rather than merging. Because ToArray is called on list, list must
        /// not be null.
        /// </summary>
        private void ListToCombo(ComponentFactory.Krypton.Toolkit.KryptonComboBox cbo, List<string> list)
        {
            cbo.Items.Clear();
            cbo.Items.AddRange(list.ToArray());
        }

        public string IndexNameValidationError
        {
            // Each validation property maps to the ErrorProvider icon beside one control. Setting
            // an empty string clears that control's error.
            get => epValidation.GetError(txtIndexName);

            set => epValidation.SetError(txtIndexName, value);
        }

        public string DirectoriesToIncludeValidationError
        {
            get => epValidation.GetError(cboDirectoriesToSearch);

            set => epValidation.SetError(cboDirectoriesToSearch, value);
        }

        public string FilesToIncludeValidationError
        {
            get => epValidation.GetError(cboFilesToInclude);

            set => epValidation.SetError(cboFilesToInclude, value);
        }

        public string FilesToExcludeValidationError
        {
            get => epValidation.GetError(cboFilesToExclude);

            set => epValidation.SetError(cboFilesToExclude, value);
        }

        public string DirectoriesToExcludeValidationError
        {
            get => epValidation.GetError(cboDirectoriesToExclude);

            set => epValidation.SetError(cboDirectoriesToExclude, value);
        }

        public List<string> FilesToIncludeList
        {
            get => ComboToList(cboFilesToInclude);
            set => ListToCombo(cboFilesToInclude, value);
        }

        public List<string> FilesToExcludeList
        {
            get => ComboToList(cboFilesToExclude);
            set => ListToCombo(cboFilesToExclude, value);
        }

        public List<string> DirectoriesToExcludeList
        {
            get => ComboToList(cboDirectoriesToExclude);
            set => ListToCombo(cboDirectoriesToExclude, value);
        }

        public bool IncludeSubfolders
        {
            get => chkSubfolders.Checked;
            set => chkSubfolders.Checked = value;
        }

        public List<string> FilesToInclude
        {
            get => CommonLogic.SplitString(cboFilesToInclude.Text);
            set => cboFilesToInclude.Text = CommonLogic.JoinString(value);
        }

        public FileSearchType FileIncludeSearchType
        {
            // The combo text is parsed back to the enum, and the setter writes the enum's
            // description. So the texts from GetFileSearchTypes and those descriptions have to
            // parse as FileSearchType names.
            get => ObjectUtil.StringToEnum<FileSearchType>(cboFileSearchType.Text);
            set => cboFileSearchType.Text = ObjectUtil.GetEnumDescription(value);
        }

        public List<string> FilesToExclude
        {
            get => CommonLogic.SplitString(cboFilesToExclude.Text);
            set => cboFilesToExclude.Text = CommonLogic.JoinString(value);
        }

        public FileSearchType FileExcludeSearchType
        {
            get => ObjectUtil.StringToEnum<FileSearchType>(cboExcludeFileType.Text);
            set => cboExcludeFileType.Text = ObjectUtil.GetEnumDescription(value);
        }

        public List<string> DirectoriesToExclude
        {
            get => CommonLogic.SplitString(cboDirectoriesToExclude.Text);
            set => cboDirectoriesToExclude.Text = CommonLogic.JoinString(value);
        }

        public FileSearchType DirectoryExcludeSearchType
        {
            get => ObjectUtil.StringToEnum<FileSearchType>(cboExcludeDirectoryType.Text);
            set => cboExcludeDirectoryType.Text = ObjectUtil.GetEnumDescription(value);
        }

        #endregion

        /// <summary>
        /// Copies the ToString of each item. Text typed into the combo but never added as an item
        /// is not included.
        /// </summary>
        private List<string> ComboToList(ComponentFactory.Krypton.Toolkit.KryptonComboBox cbo)
        {
            var list = new List<string>();
            foreach (var combo in cbo.Items) list.Add(combo.ToString());

            return list;
        }

        #region Private Methods

        /// <summary>
        ///     Krypton Toolkit has a bug where the comboboxes periodically clear their text
        ///     Unselect any comboboxes so it does not cause a problem later
        /// </summary>
        private void UnselectKrypton()
        {
            // Select(0, 0) sets an empty selection at the start of each free-text combo. The three
            // DropDownList type combos are left alone.
            cboDirectoriesToExclude.Select(0, 0);
            cboDirectoriesToSearch.Select(0, 0);
            cboFilesToExclude.Select(0, 0);
            cboFilesToInclude.Select(0, 0);
        }

        /// <summary>
        ///     Load combo that does not change
        /// </summary>
        private void LoadCombosThatDoNotChange()
        {
            // One list fills all three type combos. Load calls this before LoadSettings, so these
            // combos already hold their items when settings are written into them.
            var searchType = _presenter.GetFileSearchTypes();

            ListToCombo(cboFileSearchType, searchType);
            ListToCombo(cboExcludeFileType, searchType);
            ListToCombo(cboExcludeDirectoryType, searchType);
        }

        public void MessageBoxWarning(string text, string caption)
        {
            GuiUtility.MessageBoxWarning(text, caption);
        }

        #endregion

        #region Events

        private void btnFolder_Click(object sender, EventArgs e)
        {
            // Only an OK result changes anything. The chosen path replaces the whole text,
            // including any other directories already typed there.
            if (folderDialog.ShowDialog(this) == DialogResult.OK) cboDirectoriesToSearch.Text = folderDialog.SelectedPath;
        }

        private void frmAddIndex_Activated(object sender, EventArgs e)
        {
            //Must occur after controls loaded
            UnselectKrypton();
        }

        private void frmAddIndex_SizeChanged(object sender, EventArgs e)
        {
            // Resizing can lead to the same cleared-text problem, so both SizeChanged and
            // ResizeEnd repeat the unselect.
            UnselectKrypton();
        }

        private void frmAddIndex_ResizeEnd(object sender, EventArgs e)
        {
            UnselectKrypton();
        }

        private void frmAddIndex_Load(object sender, EventArgs e)
        {
            LoadCombosThatDoNotChange();
            // Runs after the type combos are filled; see LoadCombosThatDoNotChange.
            _presenter.LoadSettings();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // If validation fails, the dialog stays open, DialogResult stays unset and SearchParms
            // is not rebuilt.
            if (_presenter.Validate())
            {
                SearchParms = _presenter.ViewToSearchParms();
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The designer sets this button's DialogResult to Cancel, so the caller sees Cancel
            // and SearchParms keeps whatever value it had.
            Close();
        }

        private void btnDirectories_Click(object sender, EventArgs e)
        {
            // The editor receives the directory combo's current items, not its typed text.
            // ShowFolder is true only for this list.
            var parm = new MaintainListParm
            {
                Caption = "Maintain Directories to Search",
                ColumnName = "Directory",
                ListToMaintain = DirectoriesToSearchList,
                Owner = this,
                ShowFolder = true
            };
            // The returned list replaces the combo items. SaveSettings then stores it at once, so
            // the edit is kept even if the dialog is cancelled later.
            DirectoriesToSearchList = _maintainListLogic.MaintainList(parm);
            _presenter.SaveSettings();
        }

        private void btnFiles_Click(object sender, EventArgs e)
        {
            var parm = new MaintainListParm
            {
                Caption = "Maintain Files to Include",
                ColumnName = "File Pattern",
                ListToMaintain = FilesToIncludeList,
                Owner = this,
                ShowFolder = false
            };
            // As with directories, the edited patterns replace the include combo's items and are
            // saved immediately.
            FilesToIncludeList = _maintainListLogic.MaintainList(parm);
            _presenter.SaveSettings();
        }

        private void btnExcludeFiles_Click(object sender, EventArgs e)
        {
            var parm = new MaintainListParm
            {
                Caption = "Maintain Files to Exclude",
                ColumnName = "File Pattern",
                ListToMaintain = FilesToExcludeList,
                Owner = this,
                ShowFolder = false
            };
            // Same flow for the exclude-files combo: replace its items, then save.
            FilesToExcludeList = _maintainListLogic.MaintainList(parm);
            _presenter.SaveSettings();
        }

        private void btnExcludeDirectories_Click(object sender, EventArgs e)
        {
            var parm = new MaintainListParm
            {
                Caption = "Maintain Directories to Exclude",
                ColumnName = "Directory Pattern",
                ListToMaintain = DirectoriesToExcludeList,
                Owner = this,
                ShowFolder = false
            };
            // Same flow for the exclude-directories combo's items.
            DirectoriesToExcludeList = _maintainListLogic.MaintainList(parm);
            _presenter.SaveSettings();
        }

        private void btnValidExtensions_Click(object sender, EventArgs e)
        {
            // ValidExtensions is passed to the editor as it stands, which may be null unless the
            // presenter has set it.
            var parm = new MaintainListParm
            {
                Caption = "Maintain Valid Extensions",
                ColumnName = "Extension",
                ListToMaintain = ValidExtensions,
                Owner = this,
                ShowFolder = false
            };
            // The new list is kept only in the property. SaveSettings follows immediately, as with
            // the other list buttons.
            ValidExtensions = _maintainListLogic.MaintainList(parm);
            _presenter.SaveSettings();
        }

        #endregion

        #region Fields

        /// <summary>
        /// Assigned once in the constructor and used by every event handler that goes through the
        /// presenter.
        /// </summary>
        private AddIndexPresenter _presenter;
        /// <summary>
        /// One instance is shared by all five list buttons.
        /// </summary>
        private readonly MaintainListLogic _maintainListLogic = new MaintainListLogic();

        #endregion
    }
}
