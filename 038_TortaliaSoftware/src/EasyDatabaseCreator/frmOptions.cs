/*
 * Implements the options dialog as an IOptionsView that an OptionsPresenter reads and writes
 * through ten typed properties. Each property keeps its value in a private field and mirrors it
 * into a Krypton control. Control change events convert the control's state back into the
 * property. The _isLoading flag stops a value pushed into a control from coming straight back
 * through that control's event. On load, the combo boxes are filled from enum lists before the
 * presenter loads the data, and OK asks the presenter to save before it closes the dialog.
 */
using TortaliaSoftware.Common;
using TortaliaSoftware.Common.Gui;
using Tortalia.EasyDatabaseCreatorLogic;
using Tortalia.EasyDatabaseCreatorLogic.Presenters;
using Tortalia.EasyDatabaseCreatorLogic.Views;
using TortaliaSoftware.NetDataAccessLayer;
using TortaliaSoftware.NetDataAccessLayer.Attributes;
using System;
using System.Windows.Forms;

namespace TortaliaSoftware.EasyDatabaseCreator
{
    /// <summary>
    /// Options form
    /// </summary>
    public partial class frmOptions : ComponentFactory.Krypton.Toolkit.KryptonForm, IOptionsView
    {
        /// <summary>
        /// Backing fields are the values the presenter sees through the getters; they change only
        /// through the property setters, never by reading the controls directly.
        /// </summary>
        private bool _pluralTableNames;
        private NamingConvention _tableNamingConvention;
        private NamingConvention _columnNamingConvention;
        private string _primaryKeyConvention;
        private PrimaryKeyType _primaryKeyType;
        private System.Data.DbType _primaryKeyDatabaseType;
        private bool _automaticallyCreatePrimaryKey;
        private bool _automaticallyCreateForeignKey;
        private ForeignKeyAction _defaultUpdateForeignKeyAction;
        private ForeignKeyAction _defaultDeleteForeignKeyAction;
        /// <summary>
        /// Starts true, so change events raised before frmOptions_Load finishes (for example while
        /// data sources are assigned) are ignored instead of overwriting the fields with partly
        /// built control state.
        /// </summary>
        private bool _isLoading = true;

        /// <summary>
        /// Presenter class for all actions on this form
        /// </summary>
        readonly OptionsPresenter _presenter;

        /// <summary>
        /// Default constructor
        /// </summary>
        public frmOptions()
        {
            // Must run before the presenter exists, because the property setters write into
            // controls that InitializeComponent creates.
            InitializeComponent();

            // The presenter is handed this form as its view, so its Load and Save calls go through
            // the IOptionsView properties below.
            _presenter = new OptionsPresenter(this);
        }

        /// <summary>
        /// True to make table names plural
        /// </summary>
        public bool PluralTableNames
        {
            get
            {
                // Returns the stored field, not chkPluralTableNames.Checked; the two match because
                // the setter and the CheckedChanged handler keep them in step.
                return _pluralTableNames;
            }
            set
            {
                _pluralTableNames = value;

                // Raising the flag around the control update makes
                // chkPluralTableNames_CheckedChanged return early, so setting Checked does not
                // call this setter again.
                _isLoading = true;
                chkPluralTableNames.Checked = value;
                // The flag is always cleared afterwards, whatever it was before the setter ran.
                _isLoading = false;
            }
        }

        /// <summary>
        /// Naming convention for tables
        /// </summary>
        public NamingConvention TableNamingConvention
        {
            get
            {
                return _tableNamingConvention;
            }
            set
            {
                _tableNamingConvention = value;

                _isLoading = true;
                // The combo shows enum descriptions, so the value is located by exact text match;
                // when no item has that text, FindStringExact gives -1, and the selection is
                // cleared rather than an exception being thrown.
                cboTableNamingConvention.SelectedIndex = cboTableNamingConvention.FindStringExact(ObjectUtil.GetEnumDescription(value));
                _isLoading = false;
            }
        }

        /// <summary>
        /// Naming convention for columns
        /// </summary>
        public NamingConvention ColumnNamingConvention
        {
            get
            {
                return _columnNamingConvention;
            }
            set
            {
                _columnNamingConvention = value;

                _isLoading = true;
                // Same lookup as the table convention, but on the column combo, whose list is
                // filled from the same NamingConvention enum.
                cboColumnNamingConvention.SelectedIndex = cboColumnNamingConvention.FindStringExact(ObjectUtil.GetEnumDescription(value));
                _isLoading = false;
            }
        }

        /// <summary>
        /// The convention for primary keys
        /// Examples: id, tpksid, tablename+id
        /// </summary>
        public string PrimaryKeyConvention
        {
            get
            {
                return _primaryKeyConvention;
            }
            set
            {
                _primaryKeyConvention = value;

                _isLoading = true;
                // Under the flag, so txtPrimaryKeyConvention_TextChanged does not feed this text
                // back into the property.
                txtPrimaryKeyConvention.Text = value;
                _isLoading = false;
            }
        }

        /// <summary>
        /// The default primary key type for a standard primary key
        /// </summary>
        public PrimaryKeyType PrimaryKeyType
        {
            get
            {
                return _primaryKeyType;
            }
            set
            {
                _primaryKeyType = value;

                _isLoading = true;
                cboPrimaryKeyType.SelectedIndex = cboPrimaryKeyType.FindStringExact(ObjectUtil.GetEnumDescription(value));
                _isLoading = false;
            }
        }

        /// <summary>
        /// The database type to use for primary keys
        /// </summary>
        public System.Data.DbType PrimaryKeyDatabaseType
        {
            get
            {
                return _primaryKeyDatabaseType;
            }
            set
            {
                _primaryKeyDatabaseType = value;

                _isLoading = true;
                // The list holds every System.Data.DbType entry loaded in frmOptions_Load, matched
                // by the description text ObjectUtil produces for the value.
                cboPrimaryKeyDatabaseType.SelectedIndex = cboPrimaryKeyDatabaseType.FindStringExact(ObjectUtil.GetEnumDescription(value));
                _isLoading = false;
            }
        }

        /// <summary>
        /// True to automatically create a primary key
        /// </summary>
        public bool AutomaticallyCreatePrimaryKey
        {
            get
            {
                return _automaticallyCreatePrimaryKey;
            }
            set
            {
                _automaticallyCreatePrimaryKey = value;

                _isLoading = true;
                chkAutomaticallyCreatePrimaryKey.Checked = value;
                _isLoading = false;
            }
        }

        /// <summary>
        /// True to automatically create a foreign key
        /// </summary>
        public bool AutomaticallyCreateForeignKey
        {
            get
            {
                return _automaticallyCreateForeignKey;
            }
            set
            {
                _automaticallyCreateForeignKey = value;

                _isLoading = true;
                chkAutomaticallyCreateForeignKey.Checked = value;
                _isLoading = false;
            }
        }

        /// <summary>
        /// Default action to take when updating a foreign key
        /// </summary>
        public ForeignKeyAction DefaultUpdateForeignKeyAction
        {
            get
            {
                return _defaultUpdateForeignKeyAction;
            }
            set
            {
                _defaultUpdateForeignKeyAction = value;

                _isLoading = true;
                // Update and delete actions use separate combos over the same ForeignKeyAction
                // list, so the two defaults are stored and selected independently.
                cboDefaultUpdateForeignKeyAction.SelectedIndex = cboDefaultUpdateForeignKeyAction.FindStringExact(ObjectUtil.GetEnumDescription(value));
                _isLoading = false;
            }
        }

        /// <summary>
        /// Default action to take when deleting a foreign key
        /// </summary>
        public ForeignKeyAction DefaultDeleteForeignKeyAction
        {
            get
            {
                return _defaultDeleteForeignKeyAction;
            }
            set
            {
                _defaultDeleteForeignKeyAction = value;

                _isLoading = true;
                cboDefaultDeleteForeignKeyAction.SelectedIndex = cboDefaultDeleteForeignKeyAction.FindStringExact(ObjectUtil.GetEnumDescription(value));
                _isLoading = false;
            }
        }

        /// <summary>
        /// Save the options
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                // If Save throws, the next two lines are skipped: DialogResult stays unset, the
                // form stays open and the error goes to GuiException.
                _presenter.Save();
                DialogResult = System.Windows.Forms.DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                // Errors are reported by GuiException rather than thrown out of the click event.
                GuiException.HandleException(ex);
            }
        }

        /// <summary>
        /// Cancel - close form without saving
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The designer sets this button's DialogResult to Cancel and makes it the form's
            // CancelButton, so Escape or this click closes the form without any presenter call,
            // and the caller sees Cancel.
            Close();
        }

        /// <summary>
        /// Save selection of table naming conventions
        /// </summary>
        private void cboTableNamingConvention_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Skips changes caused by filling the data source or by a property setter syncing
                // the control.
                if (!_isLoading)
                {
                    // A selection index of -1 (nothing chosen, for example after a failed exact
                    // match) is ignored, so the field keeps its last valid value.
                    if (cboTableNamingConvention.SelectedIndex >= 0)
                    {
                        // Traced example: the user picks the item at index 2, its text is turned
                        // back into a NamingConvention, the setter stores it, finds the same text
                        // at index 2 and reselects it with the flag raised.
                        TableNamingConvention = ObjectUtil.StringToEnum<NamingConvention>(cboTableNamingConvention.Text);
                    }
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        /// <summary>
        /// True to make table names plural
        /// </summary>
        private void chkPluralTableNames_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_isLoading)
                {
                    // Copies the new check state into the field; the setter's Checked write then
                    // matches the current state.
                    PluralTableNames = chkPluralTableNames.Checked;
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        /// <summary>
        /// Save selection of column naming conventions
        /// </summary>
        private void cboColumnNamingConvention_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_isLoading)
                {
                    if (cboColumnNamingConvention.SelectedIndex >= 0)
                    {
                        ColumnNamingConvention = ObjectUtil.StringToEnum<NamingConvention>(cboColumnNamingConvention.Text);
                    }
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        /// <summary>
        /// Set the primary key convention
        /// </summary>
        private void txtPrimaryKeyConvention_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_isLoading)
                {
                    // Runs on every text change, so the stored convention follows each keystroke,
                    // and an empty box stores an empty string.
                    PrimaryKeyConvention = txtPrimaryKeyConvention.Text;
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        /// <summary>
        /// Primary key type convention
        /// </summary>
        private void cboPrimaryKeyType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_isLoading)
                {
                    if (cboPrimaryKeyType.SelectedIndex >= 0)
                    {
                        // Same pattern as the naming combos: convert the shown text to
                        // PrimaryKeyType, then store it through the property.
                        PrimaryKeyType = ObjectUtil.StringToEnum<PrimaryKeyType>(cboPrimaryKeyType.Text);
                    }
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        /// <summary>
        /// True to automatically create primary keys
        /// </summary>
        private void chkAutomaticallyCreatePrimaryKey_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_isLoading)
                {
                    // When the box is ticked or unticked, the state goes into the field the
                    // presenter reads on Save.
                    AutomaticallyCreatePrimaryKey = chkAutomaticallyCreatePrimaryKey.Checked;
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        /// <summary>
        /// True to automatically create foreign keys
        /// </summary>
        private void chkAutomaticallyCreateForeignKey_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_isLoading)
                {
                    AutomaticallyCreateForeignKey = chkAutomaticallyCreateForeignKey.Checked;
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        /// <summary>
        /// Default action to take when updating a foreign key
        /// </summary>
        private void cboDefaultUpdateForeignKeyAction_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_isLoading)
                {
                    if (cboDefaultUpdateForeignKeyAction.SelectedIndex >= 0)
                    {
                        // Converts the displayed text to ForeignKeyAction; StringToEnum failures
                        // are caught below and reported rather than crashing the form.
                        DefaultUpdateForeignKeyAction = ObjectUtil.StringToEnum<ForeignKeyAction>(cboDefaultUpdateForeignKeyAction.Text);
                    }
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        /// <summary>
        /// Default action to take when deleting a foreign key
        /// </summary>
        private void cboDefaultDeleteForeignKeyAction_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_isLoading)
                {
                    if (cboDefaultDeleteForeignKeyAction.SelectedIndex >= 0)
                    {
                        // Mirrors the update-action handler, but for the delete action combo.
                        DefaultDeleteForeignKeyAction = ObjectUtil.StringToEnum<ForeignKeyAction>(cboDefaultDeleteForeignKeyAction.Text);
                    }
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        /// <summary>
        /// Load the options data automatically
        /// </summary>
        private void frmOptions_Load(object sender, EventArgs e)
        {
            try
            {
                // Assigning a DataSource can raise SelectedIndexChanged, so the flag is raised
                // first so that those events cannot write default list items into the fields.
                _isLoading = true;

                //Load the combo boxes
                cboTableNamingConvention.DataSource = ObjectUtil.EnumToList<NamingConvention>();
                cboColumnNamingConvention.DataSource = ObjectUtil.EnumToList<NamingConvention>();
                cboPrimaryKeyType.DataSource = ObjectUtil.EnumToList<PrimaryKeyType>();
                cboPrimaryKeyDatabaseType.DataSource = ObjectUtil.EnumToList<System.Data.DbType>();
                cboDefaultUpdateForeignKeyAction.DataSource = ObjectUtil.EnumToList<ForeignKeyAction>();
                cboDefaultDeleteForeignKeyAction.DataSource = ObjectUtil.EnumToList<ForeignKeyAction>();

                // The flag is cleared before the presenter loads, so the setters it drives update
                // the controls with their own guard, and later user edits are taken in by the
                // handlers.
                _isLoading = false;

                //Load all the data
                _presenter.Load();
            }
            catch (Exception ex)
            {
                // A failure while filling the lists or loading data is reported, and the form
                // stays open with whatever state was reached.
                GuiException.HandleException(ex);
            }
        }

        /// <summary>
        /// Changed the database type for the primary key
        /// </summary>
        private void cboPrimaryKeyDatabaseType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_isLoading)
                {
                    if (cboPrimaryKeyDatabaseType.SelectedIndex >= 0)
                    {
                        // Converts the chosen description back into a System.Data.DbType and
                        // stores it through PrimaryKeyDatabaseType, which reselects the same item
                        // under the loading guard.
                        PrimaryKeyDatabaseType = ObjectUtil.StringToEnum<System.Data.DbType>(cboPrimaryKeyDatabaseType.Text);
                    }
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }
    }
}
