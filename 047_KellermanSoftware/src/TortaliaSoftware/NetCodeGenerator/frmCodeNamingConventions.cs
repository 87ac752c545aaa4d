/*
 * Runs a dialog where the user picks a file naming convention and a control naming convention, and
 * edits a prefix and a suffix string for each of sixteen kinds of control. The form acts as the
 * view for CodeNamingConventionsPresenter. The constructor builds the controls and passes the form
 * to a new presenter. The Load handler fills both combo boxes from enum values and then calls the
 * presenter's Load. OK calls the presenter's Save and only then closes with DialogResult.OK. Every
 * view property reads or writes the Text of one control directly, so the form keeps no state of
 * its own beyond its child controls. Cancel closes without calling Save.
 */
using System;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using TortaliaSoftware.Common.Gui;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using TortaliaSoftware.NetCodeGenerator.Logic.Presenters;
using TortaliaSoftware.NetCodeGenerator.Logic.Views;

namespace TortaliaSoftware.NetCodeGenerator
{
    /// <summary>
    /// Implements the view interface purely as pass-through properties over Krypton controls. All
    /// reading, defaulting and storing of the values happens in the presenter, not here.
    /// </summary>
    public class frmCodeNamingConventions : ComponentFactory.Krypton.Toolkit.KryptonForm, ICodeNamingConventionsView
    {
        /// <summary>
        /// Never assigned in InitializeComponent, so it stays null and Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlBottom;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnCancel;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnOK;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlFileNameOption;
        private ComponentFactory.Krypton.Toolkit.KryptonSplitContainer splitPrefixSuffix;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox grpPrefixes;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox grpControlSuffixes;
        private ComponentFactory.Krypton.Toolkit.KryptonSplitContainer splitTop;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox grpFileNameOption;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cboFileNamingConvention;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox grpControlOptions;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cboControlNamingConvention;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel2;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel11;
        /// <summary>
        /// Each prefix text box has a suffix text box for the same kind of control. The two group
        /// boxes use identical coordinates, so the rows line up when one sits above the other.
        /// </summary>
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtURLInputPrefix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel12;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtTextInputPrefix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel13;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtTextAreaInputPrefix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel14;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtRadioButtonPrefix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel15;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtPostalCodeInputPrefix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel16;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtPhoneInputPrefix;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtLabelPrefix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel17;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel10;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtIntegerInputPrefix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel9;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtGroupBoxPrefix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel8;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtFormPrefix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel7;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtEmailInputPrefix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel6;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtDropDownPrefix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel5;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtDateInputPrefix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel4;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtCurrencyInputPrefix;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtCheckboxPrefix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel3;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel18;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtURLInputSuffix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel19;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtTextInputSuffix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel20;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtTextAreaInputSuffix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel21;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtRadioButtonSuffix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel22;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtPostalCodeInputSuffix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel23;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtPhoneInputSuffix;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtLabelSuffix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel24;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel25;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtIntegerInputSuffix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel26;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtGroupBoxSuffix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel27;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtFormSuffix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel28;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtEmailInputSuffix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel29;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtDropDownSuffix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel30;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtDateInputSuffix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel31;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtCurrencyInputSuffix;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtCheckboxSuffix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel32;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel33;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtButtonPrefix;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel34;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtButtonSuffix;

        public frmCodeNamingConventions()
        {

            // Creating the controls first means every view property already has a backing control
            // by the time the presenter is given this form.
            this.InitializeComponent();
            this.Presenter = new CodeNamingConventionsPresenter(this);
        }

        #region Presenter

        /// <summary>
        /// Has a public setter, so a caller can swap in another presenter after construction. The
        /// Load and OK handlers always use whatever instance is here at that moment.
        /// </summary>
        public CodeNamingConventionsPresenter Presenter { get; set; }

        #endregion
        #region ICodeNamingConventionsView Members

        /// <summary>
        /// Returns the display text of the chosen enum item, so the presenter exchanges the
        /// convention as a string rather than as an enum value. The combo box is a DropDownList, so
        /// the user can only pick one of the items added in the Load handler.
        /// </summary>
        public string FileNamingConvention { get => this.cboFileNamingConvention.Text; set => this.cboFileNamingConvention.Text = value; }

        public string ControlNamingConvention { get => this.cboControlNamingConvention.Text; set => this.cboControlNamingConvention.Text = value; }

        /// <summary>
        /// Returns the raw box text with no trimming or validation; an empty box yields an empty
        /// string.
        /// </summary>
        public string CheckBoxPrefix { get => this.txtCheckboxPrefix.Text; set => this.txtCheckboxPrefix.Text = value; }

        public string CurrencyInputPrefix { get => this.txtCurrencyInputPrefix.Text; set => this.txtCurrencyInputPrefix.Text = value; }

        public string DateInputPrefix { get => this.txtDateInputPrefix.Text; set => this.txtDateInputPrefix.Text = value; }

        public string DropDownPrefix { get => this.txtDropDownPrefix.Text; set => this.txtDropDownPrefix.Text = value; }

        public string EmailInputPrefix { get => this.txtEmailInputPrefix.Text; set => this.txtEmailInputPrefix.Text = value; }

        public string FormPrefix { get => this.txtFormPrefix.Text; set => this.txtFormPrefix.Text = value; }

        public string GroupBoxPrefix { get => this.txtGroupBoxPrefix.Text; set => this.txtGroupBoxPrefix.Text = value; }

        public string IntegerInputPrefix { get => this.txtIntegerInputPrefix.Text; set => this.txtIntegerInputPrefix.Text = value; }

        public string LabelPrefix { get => this.txtLabelPrefix.Text; set => this.txtLabelPrefix.Text = value; }

        public string PhoneInputPrefix { get => this.txtPhoneInputPrefix.Text; set => this.txtPhoneInputPrefix.Text = value; }

        /// <summary>
        /// Backed by txtPostalCodeInputPrefix, the property name and the control name differ.
        /// </summary>
        public string PostalCodePrefix { get => this.txtPostalCodeInputPrefix.Text; set => this.txtPostalCodeInputPrefix.Text = value; }

        public string RadioButtonPrefix { get => this.txtRadioButtonPrefix.Text; set => this.txtRadioButtonPrefix.Text = value; }

        public string TextAreaPrefix { get => this.txtTextAreaInputPrefix.Text; set => this.txtTextAreaInputPrefix.Text = value; }

        public string TextInputPrefix { get => this.txtTextInputPrefix.Text; set => this.txtTextInputPrefix.Text = value; }

        public string UrlInputPrefix { get => this.txtURLInputPrefix.Text; set => this.txtURLInputPrefix.Text = value; }

        public string ButtonPrefix { get => this.txtButtonPrefix.Text; set => this.txtButtonPrefix.Text = value; }

        /// <summary>
        /// Suffix properties mirror the prefix set one for one, each backed by the matching text
        /// box in the suffix group.
        /// </summary>
        public string CheckBoxSuffix { get => this.txtCheckboxSuffix.Text; set => this.txtCheckboxSuffix.Text = value; }

        public string CurrencyInputSuffix { get => this.txtCurrencyInputSuffix.Text; set => this.txtCurrencyInputSuffix.Text = value; }

        public string DateInputSuffix { get => this.txtDateInputSuffix.Text; set => this.txtDateInputSuffix.Text = value; }

        public string DropDownSuffix { get => this.txtDropDownSuffix.Text; set => this.txtDropDownSuffix.Text = value; }

        public string EmailInputSuffix { get => this.txtEmailInputSuffix.Text; set => this.txtEmailInputSuffix.Text = value; }

        public string FormSuffix { get => this.txtFormSuffix.Text; set => this.txtFormSuffix.Text = value; }

        public string GroupBoxSuffix { get => this.txtGroupBoxSuffix.Text; set => this.txtGroupBoxSuffix.Text = value; }

        public string IntegerInputSuffix { get => this.txtIntegerInputSuffix.Text; set => this.txtIntegerInputSuffix.Text = value; }

        public string LabelSuffix { get => this.txtLabelSuffix.Text; set => this.txtLabelSuffix.Text = value; }

        public string PhoneInputSuffix { get => this.txtPhoneInputSuffix.Text; set => this.txtPhoneInputSuffix.Text = value; }

        public string PostalCodeSuffix { get => this.txtPostalCodeInputSuffix.Text; set => this.txtPostalCodeInputSuffix.Text = value; }

        public string RadioButtonSuffix { get => this.txtRadioButtonSuffix.Text; set => this.txtRadioButtonSuffix.Text = value; }

        public string TextAreaSuffix { get => this.txtTextAreaInputSuffix.Text; set => this.txtTextAreaInputSuffix.Text = value; }

        public string TextInputSuffix { get => this.txtTextInputSuffix.Text; set => this.txtTextInputSuffix.Text = value; }

        public string UrlInputSuffix { get => this.txtURLInputSuffix.Text; set => this.txtURLInputSuffix.Text = value; }

        public string ButtonSuffix { get => this.txtButtonSuffix.Text; set => this.txtButtonSuffix.Text = value; }

        #endregion

        /// <summary>
        /// Runs once when the form is first shown, after the constructor has created the presenter.
        /// </summary>
        private void frmCodeNamingConventions_Load(object sender, EventArgs e)
        {
            try
            {
                // The combo lists must be filled before Presenter.Load runs, so that a convention
                // set through the view properties can match an existing item.
                this.cboFileNamingConvention.Items.AddRange(ObjectUtil.EnumToList<FileNameOption>().ToArray());
                this.cboControlNamingConvention.Items.AddRange(ObjectUtil.EnumToList<ControlNameOption>().ToArray());

                this.Presenter.Load();
            }
            catch (Exception ex)
            {
                // Any failure in filling the lists or in the presenter's Load is reported here and
                // does not stop the form from opening, possibly with empty or default fields.
                GuiException.HandleException(ex);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Sets the result before closing so a caller using ShowDialog sees Cancel. Save is
            // never called, so any edits are discarded.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                // Save comes first. If it throws, the lines that set OK and close are skipped, so
                // the dialog stays open with the user's edits intact.
                this.Presenter.Save();

                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception ex)
            {
                // Reports a failed save without closing, which lets the user correct the values
                // and press OK again.
                GuiException.HandleException(ex);
            }
        }       

        protected override void Dispose(bool disposing)
        {
            // The disposing flag is false when called from a finalizer; in that case only base
            // cleanup runs.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds three stacked regions: a 44-pixel button bar docked bottom, an 89-pixel top panel
        /// holding the two convention combos side by side, and a horizontally split area holding
        /// the prefix and suffix groups. Worked numbers: 89 + 594 = 683, which is where the bottom
        /// bar starts, and 683 + 44 = 727, the client height. splitPrefixSuffix is added to
        /// Controls before the two docked panels, so its Fill docking gets only the space they
        /// leave. Both button Click handlers and the form's Load handler are wired up inside this
        /// method.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCodeNamingConventions));
            this.pnlBottom = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnOK = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.pnlFileNameOption = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.splitTop = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.grpFileNameOption = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.cboFileNamingConvention = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.grpControlOptions = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.cboControlNamingConvention = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.splitPrefixSuffix = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.grpPrefixes = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.kryptonLabel11 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtURLInputPrefix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel12 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtTextInputPrefix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel13 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtTextAreaInputPrefix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel14 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtRadioButtonPrefix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel15 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtPostalCodeInputPrefix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel16 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtPhoneInputPrefix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.txtLabelPrefix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel17 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel10 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtIntegerInputPrefix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel9 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtGroupBoxPrefix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel8 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtFormPrefix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel7 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtEmailInputPrefix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel6 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtDropDownPrefix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel5 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtDateInputPrefix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel4 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtCurrencyInputPrefix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.txtCheckboxPrefix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.grpControlSuffixes = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.kryptonLabel18 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtURLInputSuffix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel19 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtTextInputSuffix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel20 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtTextAreaInputSuffix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel21 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtRadioButtonSuffix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel22 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtPostalCodeInputSuffix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel23 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtPhoneInputSuffix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.txtLabelSuffix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel24 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel25 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtIntegerInputSuffix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel26 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtGroupBoxSuffix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel27 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtFormSuffix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel28 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtEmailInputSuffix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel29 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtDropDownSuffix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel30 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtDateInputSuffix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel31 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtCurrencyInputSuffix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.txtCheckboxSuffix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel32 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel33 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtButtonPrefix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel34 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtButtonSuffix = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.pnlBottom)).BeginInit();
            this.pnlBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnlFileNameOption)).BeginInit();
            this.pnlFileNameOption.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitTop)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitTop.Panel1)).BeginInit();
            this.splitTop.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitTop.Panel2)).BeginInit();
            this.splitTop.Panel2.SuspendLayout();
            this.splitTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpFileNameOption)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpFileNameOption.Panel)).BeginInit();
            this.grpFileNameOption.Panel.SuspendLayout();
            this.grpFileNameOption.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cboFileNamingConvention)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpControlOptions)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpControlOptions.Panel)).BeginInit();
            this.grpControlOptions.Panel.SuspendLayout();
            this.grpControlOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cboControlNamingConvention)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitPrefixSuffix)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitPrefixSuffix.Panel1)).BeginInit();
            this.splitPrefixSuffix.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitPrefixSuffix.Panel2)).BeginInit();
            this.splitPrefixSuffix.Panel2.SuspendLayout();
            this.splitPrefixSuffix.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpPrefixes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpPrefixes.Panel)).BeginInit();
            this.grpPrefixes.Panel.SuspendLayout();
            this.grpPrefixes.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpControlSuffixes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpControlSuffixes.Panel)).BeginInit();
            this.grpControlSuffixes.Panel.SuspendLayout();
            this.grpControlSuffixes.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlBottom
            // 
            this.pnlBottom.Controls.Add(this.btnCancel);
            this.pnlBottom.Controls.Add(this.btnOK);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 683);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(1004, 44);
            this.pnlBottom.TabIndex = 0;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(83, 10);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(68, 28);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Values.Image = global::TortaliaSoftware.NetCodeGenerator.Properties.Resources.Exit16x16;
            this.btnCancel.Values.Text = "&Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(11, 10);
            this.btnOK.Margin = new System.Windows.Forms.Padding(2);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(68, 28);
            this.btnOK.TabIndex = 8;
            this.btnOK.Values.Image = global::TortaliaSoftware.NetCodeGenerator.Properties.Resources.button_ok;
            this.btnOK.Values.Text = "&OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // pnlFileNameOption
            // 
            this.pnlFileNameOption.Controls.Add(this.splitTop);
            this.pnlFileNameOption.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlFileNameOption.Location = new System.Drawing.Point(0, 0);
            this.pnlFileNameOption.Name = "pnlFileNameOption";
            this.pnlFileNameOption.Padding = new System.Windows.Forms.Padding(10);
            this.pnlFileNameOption.Size = new System.Drawing.Size(1004, 89);
            this.pnlFileNameOption.TabIndex = 2;
            // 
            // splitTop
            // 
            this.splitTop.Cursor = System.Windows.Forms.Cursors.Default;
            this.splitTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitTop.Location = new System.Drawing.Point(10, 10);
            this.splitTop.Name = "splitTop";
            this.splitTop.Panel1.Controls.Add(this.grpFileNameOption);
            this.splitTop.Panel2.Controls.Add(this.grpControlOptions);
            this.splitTop.Size = new System.Drawing.Size(984, 69);
            this.splitTop.SplitterDistance = 479;
            this.splitTop.TabIndex = 0;
            // 
            // grpFileNameOption
            // 
            this.grpFileNameOption.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpFileNameOption.Location = new System.Drawing.Point(0, 0);
            this.grpFileNameOption.Name = "grpFileNameOption";
            this.grpFileNameOption.Panel.Controls.Add(this.cboFileNamingConvention);
            this.grpFileNameOption.Panel.Controls.Add(this.kryptonLabel1);
            this.grpFileNameOption.Size = new System.Drawing.Size(479, 69);
            this.grpFileNameOption.TabIndex = 14;
            this.grpFileNameOption.Values.Heading = "File Options";
            // 
            // cboFileNamingConvention
            // 
            this.cboFileNamingConvention.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cboFileNamingConvention.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFileNamingConvention.DropDownWidth = 333;
            this.cboFileNamingConvention.IntegralHeight = false;
            this.cboFileNamingConvention.Location = new System.Drawing.Point(197, 10);
            this.cboFileNamingConvention.Name = "cboFileNamingConvention";
            this.cboFileNamingConvention.Size = new System.Drawing.Size(270, 21);
            this.cboFileNamingConvention.StateCommon.ComboBox.Content.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.cboFileNamingConvention.TabIndex = 1;
            // 
            // kryptonLabel1
            // 
            this.kryptonLabel1.Location = new System.Drawing.Point(27, 11);
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.Size = new System.Drawing.Size(142, 20);
            this.kryptonLabel1.TabIndex = 0;
            this.kryptonLabel1.Values.Text = "File Naming Convention";
            // 
            // grpControlOptions
            // 
            this.grpControlOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpControlOptions.Location = new System.Drawing.Point(0, 0);
            this.grpControlOptions.Name = "grpControlOptions";
            this.grpControlOptions.Panel.Controls.Add(this.cboControlNamingConvention);
            this.grpControlOptions.Panel.Controls.Add(this.kryptonLabel2);
            this.grpControlOptions.Size = new System.Drawing.Size(500, 69);
            this.grpControlOptions.TabIndex = 3;
            this.grpControlOptions.Values.Heading = "Control Options";
            // 
            // cboControlNamingConvention
            // 
            this.cboControlNamingConvention.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cboControlNamingConvention.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboControlNamingConvention.DropDownWidth = 333;
            this.cboControlNamingConvention.IntegralHeight = false;
            this.cboControlNamingConvention.Location = new System.Drawing.Point(197, 11);
            this.cboControlNamingConvention.Name = "cboControlNamingConvention";
            this.cboControlNamingConvention.Size = new System.Drawing.Size(283, 21);
            this.cboControlNamingConvention.StateCommon.ComboBox.Content.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.cboControlNamingConvention.TabIndex = 1;
            // 
            // kryptonLabel2
            // 
            this.kryptonLabel2.Location = new System.Drawing.Point(27, 12);
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.Size = new System.Drawing.Size(164, 20);
            this.kryptonLabel2.TabIndex = 0;
            this.kryptonLabel2.Values.Text = "Control Naming Convention";
            // 
            // splitPrefixSuffix
            // 
            this.splitPrefixSuffix.Cursor = System.Windows.Forms.Cursors.Default;
            this.splitPrefixSuffix.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitPrefixSuffix.Location = new System.Drawing.Point(0, 89);
            this.splitPrefixSuffix.Name = "splitPrefixSuffix";
            this.splitPrefixSuffix.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitPrefixSuffix.Panel1.Controls.Add(this.grpPrefixes);
            this.splitPrefixSuffix.Panel1.Padding = new System.Windows.Forms.Padding(10);
            this.splitPrefixSuffix.Panel2.Controls.Add(this.grpControlSuffixes);
            this.splitPrefixSuffix.Panel2.Padding = new System.Windows.Forms.Padding(10);
            this.splitPrefixSuffix.Size = new System.Drawing.Size(1004, 594);
            this.splitPrefixSuffix.SplitterDistance = 292;
            this.splitPrefixSuffix.TabIndex = 4;
            // 
            // grpPrefixes
            // 
            this.grpPrefixes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpPrefixes.Location = new System.Drawing.Point(10, 10);
            this.grpPrefixes.Name = "grpPrefixes";
            this.grpPrefixes.Panel.Controls.Add(this.kryptonLabel33);
            this.grpPrefixes.Panel.Controls.Add(this.txtButtonPrefix);
            this.grpPrefixes.Panel.Controls.Add(this.kryptonLabel11);
            this.grpPrefixes.Panel.Controls.Add(this.txtURLInputPrefix);
            this.grpPrefixes.Panel.Controls.Add(this.kryptonLabel12);
            this.grpPrefixes.Panel.Controls.Add(this.txtTextInputPrefix);
            this.grpPrefixes.Panel.Controls.Add(this.kryptonLabel13);
            this.grpPrefixes.Panel.Controls.Add(this.txtTextAreaInputPrefix);
            this.grpPrefixes.Panel.Controls.Add(this.kryptonLabel14);
            this.grpPrefixes.Panel.Controls.Add(this.txtRadioButtonPrefix);
            this.grpPrefixes.Panel.Controls.Add(this.kryptonLabel15);
            this.grpPrefixes.Panel.Controls.Add(this.txtPostalCodeInputPrefix);
            this.grpPrefixes.Panel.Controls.Add(this.kryptonLabel16);
            this.grpPrefixes.Panel.Controls.Add(this.txtPhoneInputPrefix);
            this.grpPrefixes.Panel.Controls.Add(this.txtLabelPrefix);
            this.grpPrefixes.Panel.Controls.Add(this.kryptonLabel17);
            this.grpPrefixes.Panel.Controls.Add(this.kryptonLabel10);
            this.grpPrefixes.Panel.Controls.Add(this.txtIntegerInputPrefix);
            this.grpPrefixes.Panel.Controls.Add(this.kryptonLabel9);
            this.grpPrefixes.Panel.Controls.Add(this.txtGroupBoxPrefix);
            this.grpPrefixes.Panel.Controls.Add(this.kryptonLabel8);
            this.grpPrefixes.Panel.Controls.Add(this.txtFormPrefix);
            this.grpPrefixes.Panel.Controls.Add(this.kryptonLabel7);
            this.grpPrefixes.Panel.Controls.Add(this.txtEmailInputPrefix);
            this.grpPrefixes.Panel.Controls.Add(this.kryptonLabel6);
            this.grpPrefixes.Panel.Controls.Add(this.txtDropDownPrefix);
            this.grpPrefixes.Panel.Controls.Add(this.kryptonLabel5);
            this.grpPrefixes.Panel.Controls.Add(this.txtDateInputPrefix);
            this.grpPrefixes.Panel.Controls.Add(this.kryptonLabel4);
            this.grpPrefixes.Panel.Controls.Add(this.txtCurrencyInputPrefix);
            this.grpPrefixes.Panel.Controls.Add(this.txtCheckboxPrefix);
            this.grpPrefixes.Panel.Controls.Add(this.kryptonLabel3);
            this.grpPrefixes.Size = new System.Drawing.Size(984, 272);
            this.grpPrefixes.TabIndex = 0;
            this.grpPrefixes.Values.Heading = "Control Prefixes";
            // 
            // kryptonLabel11
            // 
            this.kryptonLabel11.Location = new System.Drawing.Point(511, 190);
            this.kryptonLabel11.Name = "kryptonLabel11";
            this.kryptonLabel11.Size = new System.Drawing.Size(64, 20);
            this.kryptonLabel11.TabIndex = 29;
            this.kryptonLabel11.Values.Text = "URL Input";
            // 
            // txtURLInputPrefix
            // 
            this.txtURLInputPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtURLInputPrefix.Location = new System.Drawing.Point(681, 187);
            this.txtURLInputPrefix.Name = "txtURLInputPrefix";
            this.txtURLInputPrefix.Size = new System.Drawing.Size(162, 23);
            this.txtURLInputPrefix.TabIndex = 28;
            // 
            // kryptonLabel12
            // 
            this.kryptonLabel12.Location = new System.Drawing.Point(511, 161);
            this.kryptonLabel12.Name = "kryptonLabel12";
            this.kryptonLabel12.Size = new System.Drawing.Size(65, 20);
            this.kryptonLabel12.TabIndex = 27;
            this.kryptonLabel12.Values.Text = "Text Input";
            // 
            // txtTextInputPrefix
            // 
            this.txtTextInputPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTextInputPrefix.Location = new System.Drawing.Point(681, 158);
            this.txtTextInputPrefix.Name = "txtTextInputPrefix";
            this.txtTextInputPrefix.Size = new System.Drawing.Size(162, 23);
            this.txtTextInputPrefix.TabIndex = 26;
            // 
            // kryptonLabel13
            // 
            this.kryptonLabel13.Location = new System.Drawing.Point(511, 132);
            this.kryptonLabel13.Name = "kryptonLabel13";
            this.kryptonLabel13.Size = new System.Drawing.Size(94, 20);
            this.kryptonLabel13.TabIndex = 25;
            this.kryptonLabel13.Values.Text = "Text Area Input";
            // 
            // txtTextAreaInputPrefix
            // 
            this.txtTextAreaInputPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTextAreaInputPrefix.Location = new System.Drawing.Point(681, 129);
            this.txtTextAreaInputPrefix.Name = "txtTextAreaInputPrefix";
            this.txtTextAreaInputPrefix.Size = new System.Drawing.Size(162, 23);
            this.txtTextAreaInputPrefix.TabIndex = 24;
            // 
            // kryptonLabel14
            // 
            this.kryptonLabel14.Location = new System.Drawing.Point(511, 103);
            this.kryptonLabel14.Name = "kryptonLabel14";
            this.kryptonLabel14.Size = new System.Drawing.Size(82, 20);
            this.kryptonLabel14.TabIndex = 23;
            this.kryptonLabel14.Values.Text = "Radio Button";
            // 
            // txtRadioButtonPrefix
            // 
            this.txtRadioButtonPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtRadioButtonPrefix.Location = new System.Drawing.Point(681, 100);
            this.txtRadioButtonPrefix.Name = "txtRadioButtonPrefix";
            this.txtRadioButtonPrefix.Size = new System.Drawing.Size(162, 23);
            this.txtRadioButtonPrefix.TabIndex = 22;
            // 
            // kryptonLabel15
            // 
            this.kryptonLabel15.Location = new System.Drawing.Point(511, 74);
            this.kryptonLabel15.Name = "kryptonLabel15";
            this.kryptonLabel15.Size = new System.Drawing.Size(108, 20);
            this.kryptonLabel15.TabIndex = 21;
            this.kryptonLabel15.Values.Text = "Postal Code Input";
            // 
            // txtPostalCodeInputPrefix
            // 
            this.txtPostalCodeInputPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPostalCodeInputPrefix.Location = new System.Drawing.Point(681, 71);
            this.txtPostalCodeInputPrefix.Name = "txtPostalCodeInputPrefix";
            this.txtPostalCodeInputPrefix.Size = new System.Drawing.Size(162, 23);
            this.txtPostalCodeInputPrefix.TabIndex = 20;
            // 
            // kryptonLabel16
            // 
            this.kryptonLabel16.Location = new System.Drawing.Point(511, 45);
            this.kryptonLabel16.Name = "kryptonLabel16";
            this.kryptonLabel16.Size = new System.Drawing.Size(77, 20);
            this.kryptonLabel16.TabIndex = 19;
            this.kryptonLabel16.Values.Text = "Phone Input";
            // 
            // txtPhoneInputPrefix
            // 
            this.txtPhoneInputPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPhoneInputPrefix.Location = new System.Drawing.Point(681, 42);
            this.txtPhoneInputPrefix.Name = "txtPhoneInputPrefix";
            this.txtPhoneInputPrefix.Size = new System.Drawing.Size(162, 23);
            this.txtPhoneInputPrefix.TabIndex = 18;
            // 
            // txtLabelPrefix
            // 
            this.txtLabelPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLabelPrefix.Location = new System.Drawing.Point(681, 13);
            this.txtLabelPrefix.Name = "txtLabelPrefix";
            this.txtLabelPrefix.Size = new System.Drawing.Size(162, 23);
            this.txtLabelPrefix.TabIndex = 17;
            // 
            // kryptonLabel17
            // 
            this.kryptonLabel17.Location = new System.Drawing.Point(511, 16);
            this.kryptonLabel17.Name = "kryptonLabel17";
            this.kryptonLabel17.Size = new System.Drawing.Size(39, 20);
            this.kryptonLabel17.TabIndex = 16;
            // 
            // kryptonLabel10
            // 
            this.kryptonLabel10.Location = new System.Drawing.Point(27, 219);
            this.kryptonLabel10.Name = "kryptonLabel10";
            this.kryptonLabel10.Size = new System.Drawing.Size(82, 20);
            this.kryptonLabel10.TabIndex = 15;
            this.kryptonLabel10.Values.Text = "Integer Input";
            // 
            // txtIntegerInputPrefix
            // 
            this.txtIntegerInputPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtIntegerInputPrefix.Location = new System.Drawing.Point(197, 216);
            this.txtIntegerInputPrefix.Name = "txtIntegerInputPrefix";
            this.txtIntegerInputPrefix.Size = new System.Drawing.Size(162, 23);
            this.txtIntegerInputPrefix.TabIndex = 14;
            // 
            // kryptonLabel9
            // 
            this.kryptonLabel9.Location = new System.Drawing.Point(27, 190);
            this.kryptonLabel9.Name = "kryptonLabel9";
            this.kryptonLabel9.Size = new System.Drawing.Size(65, 20);
            this.kryptonLabel9.TabIndex = 13;
            this.kryptonLabel9.Values.Text = "GroupBox";
            // 
            // txtGroupBoxPrefix
            // 
            this.txtGroupBoxPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtGroupBoxPrefix.Location = new System.Drawing.Point(197, 187);
            this.txtGroupBoxPrefix.Name = "txtGroupBoxPrefix";
            this.txtGroupBoxPrefix.Size = new System.Drawing.Size(162, 23);
            this.txtGroupBoxPrefix.TabIndex = 12;
            // 
            // kryptonLabel8
            // 
            this.kryptonLabel8.Location = new System.Drawing.Point(27, 161);
            this.kryptonLabel8.Name = "kryptonLabel8";
            this.kryptonLabel8.Size = new System.Drawing.Size(39, 20);
            this.kryptonLabel8.TabIndex = 11;
            this.kryptonLabel8.Values.Text = "Form";
            // 
            // txtFormPrefix
            // 
            this.txtFormPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFormPrefix.Location = new System.Drawing.Point(197, 158);
            this.txtFormPrefix.Name = "txtFormPrefix";
            this.txtFormPrefix.Size = new System.Drawing.Size(162, 23);
            this.txtFormPrefix.TabIndex = 10;
            // 
            // kryptonLabel7
            // 
            this.kryptonLabel7.Location = new System.Drawing.Point(27, 132);
            this.kryptonLabel7.Name = "kryptonLabel7";
            this.kryptonLabel7.Size = new System.Drawing.Size(72, 20);
            this.kryptonLabel7.TabIndex = 9;
            this.kryptonLabel7.Values.Text = "Email Input";
            // 
            // txtEmailInputPrefix
            // 
            this.txtEmailInputPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtEmailInputPrefix.Location = new System.Drawing.Point(197, 129);
            this.txtEmailInputPrefix.Name = "txtEmailInputPrefix";
            this.txtEmailInputPrefix.Size = new System.Drawing.Size(162, 23);
            this.txtEmailInputPrefix.TabIndex = 8;
            // 
            // kryptonLabel6
            // 
            this.kryptonLabel6.Location = new System.Drawing.Point(27, 103);
            this.kryptonLabel6.Name = "kryptonLabel6";
            this.kryptonLabel6.Size = new System.Drawing.Size(70, 20);
            this.kryptonLabel6.TabIndex = 7;
            this.kryptonLabel6.Values.Text = "DropDown";
            // 
            // txtDropDownPrefix
            // 
            this.txtDropDownPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDropDownPrefix.Location = new System.Drawing.Point(197, 100);
            this.txtDropDownPrefix.Name = "txtDropDownPrefix";
            this.txtDropDownPrefix.Size = new System.Drawing.Size(162, 23);
            this.txtDropDownPrefix.TabIndex = 6;
            // 
            // kryptonLabel5
            // 
            this.kryptonLabel5.Location = new System.Drawing.Point(27, 74);
            this.kryptonLabel5.Name = "kryptonLabel5";
            this.kryptonLabel5.Size = new System.Drawing.Size(68, 20);
            this.kryptonLabel5.TabIndex = 5;
            this.kryptonLabel5.Values.Text = "Date Input";
            // 
            // txtDateInputPrefix
            // 
            this.txtDateInputPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDateInputPrefix.Location = new System.Drawing.Point(197, 71);
            this.txtDateInputPrefix.Name = "txtDateInputPrefix";
            this.txtDateInputPrefix.Size = new System.Drawing.Size(162, 23);
            this.txtDateInputPrefix.TabIndex = 4;
            // 
            // kryptonLabel4
            // 
            this.kryptonLabel4.Location = new System.Drawing.Point(27, 45);
            this.kryptonLabel4.Name = "kryptonLabel4";
            this.kryptonLabel4.Size = new System.Drawing.Size(91, 20);
            this.kryptonLabel4.TabIndex = 3;
            this.kryptonLabel4.Values.Text = "Currency Input";
            // 
            // txtCurrencyInputPrefix
            // 
            this.txtCurrencyInputPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtCurrencyInputPrefix.Location = new System.Drawing.Point(197, 42);
            this.txtCurrencyInputPrefix.Name = "txtCurrencyInputPrefix";
            this.txtCurrencyInputPrefix.Size = new System.Drawing.Size(162, 23);
            this.txtCurrencyInputPrefix.TabIndex = 2;
            // 
            // txtCheckboxPrefix
            // 
            this.txtCheckboxPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtCheckboxPrefix.Location = new System.Drawing.Point(197, 13);
            this.txtCheckboxPrefix.Name = "txtCheckboxPrefix";
            this.txtCheckboxPrefix.Size = new System.Drawing.Size(162, 23);
            this.txtCheckboxPrefix.TabIndex = 1;
            // 
            // kryptonLabel3
            // 
            this.kryptonLabel3.Location = new System.Drawing.Point(27, 16);
            this.kryptonLabel3.Name = "kryptonLabel3";
            this.kryptonLabel3.Size = new System.Drawing.Size(63, 20);
            this.kryptonLabel3.TabIndex = 0;
            this.kryptonLabel3.Values.Text = "CheckBox";
            // 
            // grpControlSuffixes
            // 
            this.grpControlSuffixes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpControlSuffixes.Location = new System.Drawing.Point(10, 10);
            this.grpControlSuffixes.Name = "grpControlSuffixes";
            this.grpControlSuffixes.Panel.Controls.Add(this.kryptonLabel34);
            this.grpControlSuffixes.Panel.Controls.Add(this.kryptonLabel18);
            this.grpControlSuffixes.Panel.Controls.Add(this.txtButtonSuffix);
            this.grpControlSuffixes.Panel.Controls.Add(this.txtURLInputSuffix);
            this.grpControlSuffixes.Panel.Controls.Add(this.kryptonLabel19);
            this.grpControlSuffixes.Panel.Controls.Add(this.txtTextInputSuffix);
            this.grpControlSuffixes.Panel.Controls.Add(this.kryptonLabel20);
            this.grpControlSuffixes.Panel.Controls.Add(this.txtTextAreaInputSuffix);
            this.grpControlSuffixes.Panel.Controls.Add(this.kryptonLabel21);
            this.grpControlSuffixes.Panel.Controls.Add(this.txtRadioButtonSuffix);
            this.grpControlSuffixes.Panel.Controls.Add(this.kryptonLabel22);
            this.grpControlSuffixes.Panel.Controls.Add(this.txtPostalCodeInputSuffix);
            this.grpControlSuffixes.Panel.Controls.Add(this.kryptonLabel23);
            this.grpControlSuffixes.Panel.Controls.Add(this.txtPhoneInputSuffix);
            this.grpControlSuffixes.Panel.Controls.Add(this.txtLabelSuffix);
            this.grpControlSuffixes.Panel.Controls.Add(this.kryptonLabel24);
            this.grpControlSuffixes.Panel.Controls.Add(this.kryptonLabel25);
            this.grpControlSuffixes.Panel.Controls.Add(this.txtIntegerInputSuffix);
            this.grpControlSuffixes.Panel.Controls.Add(this.kryptonLabel26);
            this.grpControlSuffixes.Panel.Controls.Add(this.txtGroupBoxSuffix);
            this.grpControlSuffixes.Panel.Controls.Add(this.kryptonLabel27);
            this.grpControlSuffixes.Panel.Controls.Add(this.txtFormSuffix);
            this.grpControlSuffixes.Panel.Controls.Add(this.kryptonLabel28);
            this.grpControlSuffixes.Panel.Controls.Add(this.txtEmailInputSuffix);
            this.grpControlSuffixes.Panel.Controls.Add(this.kryptonLabel29);
            this.grpControlSuffixes.Panel.Controls.Add(this.txtDropDownSuffix);
            this.grpControlSuffixes.Panel.Controls.Add(this.kryptonLabel30);
            this.grpControlSuffixes.Panel.Controls.Add(this.txtDateInputSuffix);
            this.grpControlSuffixes.Panel.Controls.Add(this.kryptonLabel31);
            this.grpControlSuffixes.Panel.Controls.Add(this.txtCurrencyInputSuffix);
            this.grpControlSuffixes.Panel.Controls.Add(this.txtCheckboxSuffix);
            this.grpControlSuffixes.Panel.Controls.Add(this.kryptonLabel32);
            this.grpControlSuffixes.Size = new System.Drawing.Size(984, 277);
            this.grpControlSuffixes.TabIndex = 0;
            this.grpControlSuffixes.Values.Heading = "Control Suffixes";
            // 
            // kryptonLabel18
            // 
            this.kryptonLabel18.Location = new System.Drawing.Point(511, 190);
            this.kryptonLabel18.Name = "kryptonLabel18";
            this.kryptonLabel18.Size = new System.Drawing.Size(64, 20);
            this.kryptonLabel18.TabIndex = 59;
            this.kryptonLabel18.Values.Text = "URL Input";
            // 
            // txtURLInputSuffix
            // 
            this.txtURLInputSuffix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtURLInputSuffix.Location = new System.Drawing.Point(681, 187);
            this.txtURLInputSuffix.Name = "txtURLInputSuffix";
            this.txtURLInputSuffix.Size = new System.Drawing.Size(162, 23);
            this.txtURLInputSuffix.TabIndex = 58;
            // 
            // kryptonLabel19
            // 
            this.kryptonLabel19.Location = new System.Drawing.Point(511, 161);
            this.kryptonLabel19.Name = "kryptonLabel19";
            this.kryptonLabel19.Size = new System.Drawing.Size(65, 20);
            this.kryptonLabel19.TabIndex = 57;
            this.kryptonLabel19.Values.Text = "Text Input";
            // 
            // txtTextInputSuffix
            // 
            this.txtTextInputSuffix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTextInputSuffix.Location = new System.Drawing.Point(681, 158);
            this.txtTextInputSuffix.Name = "txtTextInputSuffix";
            this.txtTextInputSuffix.Size = new System.Drawing.Size(162, 23);
            this.txtTextInputSuffix.TabIndex = 56;
            // 
            // kryptonLabel20
            // 
            this.kryptonLabel20.Location = new System.Drawing.Point(511, 132);
            this.kryptonLabel20.Name = "kryptonLabel20";
            this.kryptonLabel20.Size = new System.Drawing.Size(94, 20);
            this.kryptonLabel20.TabIndex = 55;
            this.kryptonLabel20.Values.Text = "Text Area Input";
            // 
            // txtTextAreaInputSuffix
            // 
            this.txtTextAreaInputSuffix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTextAreaInputSuffix.Location = new System.Drawing.Point(681, 129);
            this.txtTextAreaInputSuffix.Name = "txtTextAreaInputSuffix";
            this.txtTextAreaInputSuffix.Size = new System.Drawing.Size(162, 23);
            this.txtTextAreaInputSuffix.TabIndex = 54;
            // 
            // kryptonLabel21
            // 
            this.kryptonLabel21.Location = new System.Drawing.Point(511, 103);
            this.kryptonLabel21.Name = "kryptonLabel21";
            this.kryptonLabel21.Size = new System.Drawing.Size(82, 20);
            this.kryptonLabel21.TabIndex = 53;
            this.kryptonLabel21.Values.Text = "Radio Button";
            // 
            // txtRadioButtonSuffix
            // 
            this.txtRadioButtonSuffix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtRadioButtonSuffix.Location = new System.Drawing.Point(681, 100);
            this.txtRadioButtonSuffix.Name = "txtRadioButtonSuffix";
            this.txtRadioButtonSuffix.Size = new System.Drawing.Size(162, 23);
            this.txtRadioButtonSuffix.TabIndex = 52;
            // 
            // kryptonLabel22
            // 
            this.kryptonLabel22.Location = new System.Drawing.Point(511, 74);
            this.kryptonLabel22.Name = "kryptonLabel22";
            this.kryptonLabel22.Size = new System.Drawing.Size(108, 20);
            this.kryptonLabel22.TabIndex = 51;
            this.kryptonLabel22.Values.Text = "Postal Code Input";
            // 
            // txtPostalCodeInputSuffix
            // 
            this.txtPostalCodeInputSuffix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPostalCodeInputSuffix.Location = new System.Drawing.Point(681, 71);
            this.txtPostalCodeInputSuffix.Name = "txtPostalCodeInputSuffix";
            this.txtPostalCodeInputSuffix.Size = new System.Drawing.Size(162, 23);
            this.txtPostalCodeInputSuffix.TabIndex = 50;
            // 
            // kryptonLabel23
            // 
            this.kryptonLabel23.Location = new System.Drawing.Point(511, 45);
            this.kryptonLabel23.Name = "kryptonLabel23";
            this.kryptonLabel23.Size = new System.Drawing.Size(77, 20);
            this.kryptonLabel23.TabIndex = 49;
            this.kryptonLabel23.Values.Text = "Phone Input";
            // 
            // txtPhoneInputSuffix
            // 
            this.txtPhoneInputSuffix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPhoneInputSuffix.Location = new System.Drawing.Point(681, 42);
            this.txtPhoneInputSuffix.Name = "txtPhoneInputSuffix";
            this.txtPhoneInputSuffix.Size = new System.Drawing.Size(162, 23);
            this.txtPhoneInputSuffix.TabIndex = 48;
            // 
            // txtLabelSuffix
            // 
            this.txtLabelSuffix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLabelSuffix.Location = new System.Drawing.Point(681, 13);
            this.txtLabelSuffix.Name = "txtLabelSuffix";
            this.txtLabelSuffix.Size = new System.Drawing.Size(162, 23);
            this.txtLabelSuffix.TabIndex = 47;
            // 
            // kryptonLabel24
            // 
            this.kryptonLabel24.Location = new System.Drawing.Point(511, 16);
            this.kryptonLabel24.Name = "kryptonLabel24";
            this.kryptonLabel24.Size = new System.Drawing.Size(39, 20);
            this.kryptonLabel24.TabIndex = 46;
            // 
            // kryptonLabel25
            // 
            this.kryptonLabel25.Location = new System.Drawing.Point(27, 219);
            this.kryptonLabel25.Name = "kryptonLabel25";
            this.kryptonLabel25.Size = new System.Drawing.Size(82, 20);
            this.kryptonLabel25.TabIndex = 45;
            this.kryptonLabel25.Values.Text = "Integer Input";
            // 
            // txtIntegerInputSuffix
            // 
            this.txtIntegerInputSuffix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtIntegerInputSuffix.Location = new System.Drawing.Point(197, 216);
            this.txtIntegerInputSuffix.Name = "txtIntegerInputSuffix";
            this.txtIntegerInputSuffix.Size = new System.Drawing.Size(162, 23);
            this.txtIntegerInputSuffix.TabIndex = 44;
            // 
            // kryptonLabel26
            // 
            this.kryptonLabel26.Location = new System.Drawing.Point(27, 190);
            this.kryptonLabel26.Name = "kryptonLabel26";
            this.kryptonLabel26.Size = new System.Drawing.Size(65, 20);
            this.kryptonLabel26.TabIndex = 43;
            this.kryptonLabel26.Values.Text = "GroupBox";
            // 
            // txtGroupBoxSuffix
            // 
            this.txtGroupBoxSuffix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtGroupBoxSuffix.Location = new System.Drawing.Point(197, 187);
            this.txtGroupBoxSuffix.Name = "txtGroupBoxSuffix";
            this.txtGroupBoxSuffix.Size = new System.Drawing.Size(162, 23);
            this.txtGroupBoxSuffix.TabIndex = 42;
            // 
            // kryptonLabel27
            // 
            this.kryptonLabel27.Location = new System.Drawing.Point(27, 161);
            this.kryptonLabel27.Name = "kryptonLabel27";
            this.kryptonLabel27.Size = new System.Drawing.Size(39, 20);
            this.kryptonLabel27.TabIndex = 41;
            this.kryptonLabel27.Values.Text = "Form";
            // 
            // txtFormSuffix
            // 
            this.txtFormSuffix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFormSuffix.Location = new System.Drawing.Point(197, 158);
            this.txtFormSuffix.Name = "txtFormSuffix";
            this.txtFormSuffix.Size = new System.Drawing.Size(162, 23);
            this.txtFormSuffix.TabIndex = 40;
            // 
            // kryptonLabel28
            // 
            this.kryptonLabel28.Location = new System.Drawing.Point(27, 132);
            this.kryptonLabel28.Name = "kryptonLabel28";
            this.kryptonLabel28.Size = new System.Drawing.Size(72, 20);
            this.kryptonLabel28.TabIndex = 39;
            this.kryptonLabel28.Values.Text = "Email Input";
            // 
            // txtEmailInputSuffix
            // 
            this.txtEmailInputSuffix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtEmailInputSuffix.Location = new System.Drawing.Point(197, 129);
            this.txtEmailInputSuffix.Name = "txtEmailInputSuffix";
            this.txtEmailInputSuffix.Size = new System.Drawing.Size(162, 23);
            this.txtEmailInputSuffix.TabIndex = 38;
            // 
            // kryptonLabel29
            // 
            this.kryptonLabel29.Location = new System.Drawing.Point(27, 103);
            this.kryptonLabel29.Name = "kryptonLabel29";
            this.kryptonLabel29.Size = new System.Drawing.Size(70, 20);
            this.kryptonLabel29.TabIndex = 37;
            this.kryptonLabel29.Values.Text = "DropDown";
            // 
            // txtDropDownSuffix
            // 
            this.txtDropDownSuffix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDropDownSuffix.Location = new System.Drawing.Point(197, 100);
            this.txtDropDownSuffix.Name = "txtDropDownSuffix";
            this.txtDropDownSuffix.Size = new System.Drawing.Size(162, 23);
            this.txtDropDownSuffix.TabIndex = 36;
            // 
            // kryptonLabel30
            // 
            this.kryptonLabel30.Location = new System.Drawing.Point(27, 74);
            this.kryptonLabel30.Name = "kryptonLabel30";
            this.kryptonLabel30.Size = new System.Drawing.Size(68, 20);
            this.kryptonLabel30.TabIndex = 35;
            this.kryptonLabel30.Values.Text = "Date Input";
            // 
            // txtDateInputSuffix
            // 
            this.txtDateInputSuffix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDateInputSuffix.Location = new System.Drawing.Point(197, 71);
            this.txtDateInputSuffix.Name = "txtDateInputSuffix";
            this.txtDateInputSuffix.Size = new System.Drawing.Size(162, 23);
            this.txtDateInputSuffix.TabIndex = 34;
            // 
            // kryptonLabel31
            // 
            this.kryptonLabel31.Location = new System.Drawing.Point(27, 45);
            this.kryptonLabel31.Name = "kryptonLabel31";
            this.kryptonLabel31.Size = new System.Drawing.Size(91, 20);
            this.kryptonLabel31.TabIndex = 33;
            this.kryptonLabel31.Values.Text = "Currency Input";
            // 
            // txtCurrencyInputSuffix
            // 
            this.txtCurrencyInputSuffix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtCurrencyInputSuffix.Location = new System.Drawing.Point(197, 42);
            this.txtCurrencyInputSuffix.Name = "txtCurrencyInputSuffix";
            this.txtCurrencyInputSuffix.Size = new System.Drawing.Size(162, 23);
            this.txtCurrencyInputSuffix.TabIndex = 32;
            // 
            // txtCheckboxSuffix
            // 
            this.txtCheckboxSuffix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtCheckboxSuffix.Location = new System.Drawing.Point(197, 13);
            this.txtCheckboxSuffix.Name = "txtCheckboxSuffix";
            this.txtCheckboxSuffix.Size = new System.Drawing.Size(162, 23);
            this.txtCheckboxSuffix.TabIndex = 31;
            // 
            // kryptonLabel32
            // 
            this.kryptonLabel32.Location = new System.Drawing.Point(27, 16);
            this.kryptonLabel32.Name = "kryptonLabel32";
            this.kryptonLabel32.Size = new System.Drawing.Size(63, 20);
            this.kryptonLabel32.TabIndex = 30;
            this.kryptonLabel32.Values.Text = "CheckBox";
            // 
            // kryptonLabel33
            // 
            this.kryptonLabel33.Location = new System.Drawing.Point(511, 219);
            this.kryptonLabel33.Name = "kryptonLabel33";
            this.kryptonLabel33.Size = new System.Drawing.Size(47, 20);
            this.kryptonLabel33.TabIndex = 31;
            this.kryptonLabel33.Values.Text = "Button";
            // 
            // txtButtonPrefix
            // 
            this.txtButtonPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtButtonPrefix.Location = new System.Drawing.Point(681, 216);
            this.txtButtonPrefix.Name = "txtButtonPrefix";
            this.txtButtonPrefix.Size = new System.Drawing.Size(162, 23);
            this.txtButtonPrefix.TabIndex = 30;
            // 
            // kryptonLabel34
            // 
            this.kryptonLabel34.Location = new System.Drawing.Point(511, 219);
            this.kryptonLabel34.Name = "kryptonLabel34";
            this.kryptonLabel34.Size = new System.Drawing.Size(47, 20);
            this.kryptonLabel34.TabIndex = 33;
            this.kryptonLabel34.Values.Text = "Button";
            // 
            // txtButtonSuffix
            // 
            this.txtButtonSuffix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtButtonSuffix.Location = new System.Drawing.Point(681, 216);
            this.txtButtonSuffix.Name = "txtButtonSuffix";
            this.txtButtonSuffix.Size = new System.Drawing.Size(162, 23);
            this.txtButtonSuffix.TabIndex = 32;
            // 
            // frmCodeNamingConventions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1004, 727);
            this.Controls.Add(this.splitPrefixSuffix);
            this.Controls.Add(this.pnlFileNameOption);
            this.Controls.Add(this.pnlBottom);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmCodeNamingConventions";
            this.Text = "Code Naming Conventions";
            this.Load += new System.EventHandler(this.frmCodeNamingConventions_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pnlBottom)).EndInit();
            this.pnlBottom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pnlFileNameOption)).EndInit();
            this.pnlFileNameOption.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitTop.Panel1)).EndInit();
            this.splitTop.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitTop.Panel2)).EndInit();
            this.splitTop.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitTop)).EndInit();
            this.splitTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grpFileNameOption.Panel)).EndInit();
            this.grpFileNameOption.Panel.ResumeLayout(false);
            this.grpFileNameOption.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpFileNameOption)).EndInit();
            this.grpFileNameOption.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cboFileNamingConvention)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpControlOptions.Panel)).EndInit();
            this.grpControlOptions.Panel.ResumeLayout(false);
            this.grpControlOptions.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpControlOptions)).EndInit();
            this.grpControlOptions.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cboControlNamingConvention)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitPrefixSuffix.Panel1)).EndInit();
            this.splitPrefixSuffix.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitPrefixSuffix.Panel2)).EndInit();
            this.splitPrefixSuffix.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitPrefixSuffix)).EndInit();
            this.splitPrefixSuffix.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grpPrefixes.Panel)).EndInit();
            this.grpPrefixes.Panel.ResumeLayout(false);
            this.grpPrefixes.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpPrefixes)).EndInit();
            this.grpPrefixes.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grpControlSuffixes.Panel)).EndInit();
            this.grpControlSuffixes.Panel.ResumeLayout(false);
            this.grpControlSuffixes.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpControlSuffixes)).EndInit();
            this.grpControlSuffixes.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
