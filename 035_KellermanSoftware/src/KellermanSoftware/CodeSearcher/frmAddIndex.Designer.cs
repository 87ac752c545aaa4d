namespace KellermanSoftware.CodeSearcher
{
    partial class frmAddIndex
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAddIndex));
            this.pnlButtons = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnOk = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.pnlMain = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.grpIndexOptions = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.kryptonGroupBox3 = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.dtMaxDate = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.dtMinDate = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.kryptonLabel11 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel12 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonGroupBox2 = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.kryptonLabel9 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtMaxKB = new ComponentFactory.Krypton.Toolkit.KryptonMaskedTextBox();
            this.txtMinKB = new ComponentFactory.Krypton.Toolkit.KryptonMaskedTextBox();
            this.kryptonLabel10 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cboExcludeDirectoryType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.btnExcludeDirectories = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.chkSubfolders = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.btnExcludeFiles = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.cboExcludeFileType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.cboFileSearchType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.btnFiles = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnDirectories = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.txtIndexName = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lblIndexName = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btnFolder = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.cboDirectoriesToExclude = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.cboFilesToExclude = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.cboFilesToInclude = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.cboDirectoriesToSearch = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.lblExcludeDirectories = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lblExcludeFiles = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lblFiles = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lblDirectories = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.epValidation = new System.Windows.Forms.ErrorProvider(this.components);
            this.folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.grpOtherOptions = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.chkIgnoreCommented = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.btnValidExtensions = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            ((System.ComponentModel.ISupportInitialize)(this.pnlButtons)).BeginInit();
            this.pnlButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnlMain)).BeginInit();
            this.pnlMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpIndexOptions)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpIndexOptions.Panel)).BeginInit();
            this.grpIndexOptions.Panel.SuspendLayout();
            this.grpIndexOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonGroupBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonGroupBox3.Panel)).BeginInit();
            this.kryptonGroupBox3.Panel.SuspendLayout();
            this.kryptonGroupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonGroupBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonGroupBox2.Panel)).BeginInit();
            this.kryptonGroupBox2.Panel.SuspendLayout();
            this.kryptonGroupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cboExcludeDirectoryType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboExcludeFileType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboFileSearchType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboDirectoriesToExclude)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboFilesToExclude)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboFilesToInclude)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboDirectoriesToSearch)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.epValidation)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpOtherOptions)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpOtherOptions.Panel)).BeginInit();
            this.grpOtherOptions.Panel.SuspendLayout();
            this.grpOtherOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnOk);
            this.pnlButtons.Controls.Add(this.btnCancel);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Location = new System.Drawing.Point(0, 435);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(1185, 62);
            this.pnlButtons.TabIndex = 0;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.Location = new System.Drawing.Point(946, 11);
            this.btnOk.Margin = new System.Windows.Forms.Padding(4);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(109, 39);
            this.btnOk.TabIndex = 15;
            this.btnOk.Values.Image = global::KellermanSoftware.CodeSearcher.Properties.Resources.button_ok;
            this.btnOk.Values.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(1063, 11);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(109, 38);
            this.btnCancel.TabIndex = 14;
            this.btnCancel.Values.Image = global::KellermanSoftware.CodeSearcher.Properties.Resources.Exit16x16;
            this.btnCancel.Values.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.grpIndexOptions);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Padding = new System.Windows.Forms.Padding(10);
            this.pnlMain.Size = new System.Drawing.Size(1185, 435);
            this.pnlMain.TabIndex = 1;
            // 
            // grpIndexOptions
            // 
            this.grpIndexOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpIndexOptions.Location = new System.Drawing.Point(10, 10);
            this.grpIndexOptions.Name = "grpIndexOptions";
            // 
            // grpIndexOptions.Panel
            // 
            this.grpIndexOptions.Panel.Controls.Add(this.grpOtherOptions);
            this.grpIndexOptions.Panel.Controls.Add(this.kryptonGroupBox3);
            this.grpIndexOptions.Panel.Controls.Add(this.kryptonGroupBox2);
            this.grpIndexOptions.Panel.Controls.Add(this.cboExcludeDirectoryType);
            this.grpIndexOptions.Panel.Controls.Add(this.btnExcludeDirectories);
            this.grpIndexOptions.Panel.Controls.Add(this.chkSubfolders);
            this.grpIndexOptions.Panel.Controls.Add(this.btnExcludeFiles);
            this.grpIndexOptions.Panel.Controls.Add(this.cboExcludeFileType);
            this.grpIndexOptions.Panel.Controls.Add(this.cboFileSearchType);
            this.grpIndexOptions.Panel.Controls.Add(this.btnFiles);
            this.grpIndexOptions.Panel.Controls.Add(this.btnDirectories);
            this.grpIndexOptions.Panel.Controls.Add(this.txtIndexName);
            this.grpIndexOptions.Panel.Controls.Add(this.lblIndexName);
            this.grpIndexOptions.Panel.Controls.Add(this.btnFolder);
            this.grpIndexOptions.Panel.Controls.Add(this.cboDirectoriesToExclude);
            this.grpIndexOptions.Panel.Controls.Add(this.cboFilesToExclude);
            this.grpIndexOptions.Panel.Controls.Add(this.cboFilesToInclude);
            this.grpIndexOptions.Panel.Controls.Add(this.cboDirectoriesToSearch);
            this.grpIndexOptions.Panel.Controls.Add(this.lblExcludeDirectories);
            this.grpIndexOptions.Panel.Controls.Add(this.lblExcludeFiles);
            this.grpIndexOptions.Panel.Controls.Add(this.lblFiles);
            this.grpIndexOptions.Panel.Controls.Add(this.lblDirectories);
            this.grpIndexOptions.Size = new System.Drawing.Size(1165, 415);
            this.grpIndexOptions.TabIndex = 0;
            this.grpIndexOptions.Values.Heading = "Index Options";
            // 
            // kryptonGroupBox3
            // 
            this.kryptonGroupBox3.Location = new System.Drawing.Point(351, 198);
            this.kryptonGroupBox3.Margin = new System.Windows.Forms.Padding(4);
            this.kryptonGroupBox3.Name = "kryptonGroupBox3";
            // 
            // kryptonGroupBox3.Panel
            // 
            this.kryptonGroupBox3.Panel.Controls.Add(this.dtMaxDate);
            this.kryptonGroupBox3.Panel.Controls.Add(this.dtMinDate);
            this.kryptonGroupBox3.Panel.Controls.Add(this.kryptonLabel11);
            this.kryptonGroupBox3.Panel.Controls.Add(this.kryptonLabel12);
            this.kryptonGroupBox3.Size = new System.Drawing.Size(243, 146);
            this.kryptonGroupBox3.TabIndex = 90;
            this.kryptonGroupBox3.Values.Heading = "Last Modified Date";
            // 
            // dtMaxDate
            // 
            this.dtMaxDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtMaxDate.Location = new System.Drawing.Point(104, 60);
            this.dtMaxDate.Margin = new System.Windows.Forms.Padding(4);
            this.dtMaxDate.Name = "dtMaxDate";
            this.dtMaxDate.Size = new System.Drawing.Size(120, 25);
            this.dtMaxDate.TabIndex = 8;
            // 
            // dtMinDate
            // 
            this.dtMinDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtMinDate.Location = new System.Drawing.Point(101, 22);
            this.dtMinDate.Margin = new System.Windows.Forms.Padding(4);
            this.dtMinDate.Name = "dtMinDate";
            this.dtMinDate.Size = new System.Drawing.Size(123, 25);
            this.dtMinDate.TabIndex = 7;
            // 
            // kryptonLabel11
            // 
            this.kryptonLabel11.Location = new System.Drawing.Point(12, 23);
            this.kryptonLabel11.Margin = new System.Windows.Forms.Padding(4);
            this.kryptonLabel11.Name = "kryptonLabel11";
            this.kryptonLabel11.Size = new System.Drawing.Size(74, 24);
            this.kryptonLabel11.TabIndex = 0;
            this.kryptonLabel11.Values.Text = "Min Date";
            // 
            // kryptonLabel12
            // 
            this.kryptonLabel12.Location = new System.Drawing.Point(12, 62);
            this.kryptonLabel12.Margin = new System.Windows.Forms.Padding(4);
            this.kryptonLabel12.Name = "kryptonLabel12";
            this.kryptonLabel12.Size = new System.Drawing.Size(77, 24);
            this.kryptonLabel12.TabIndex = 2;
            this.kryptonLabel12.Values.Text = "Max Date";
            // 
            // kryptonGroupBox2
            // 
            this.kryptonGroupBox2.Location = new System.Drawing.Point(158, 198);
            this.kryptonGroupBox2.Margin = new System.Windows.Forms.Padding(4);
            this.kryptonGroupBox2.Name = "kryptonGroupBox2";
            // 
            // kryptonGroupBox2.Panel
            // 
            this.kryptonGroupBox2.Panel.Controls.Add(this.kryptonLabel9);
            this.kryptonGroupBox2.Panel.Controls.Add(this.txtMaxKB);
            this.kryptonGroupBox2.Panel.Controls.Add(this.txtMinKB);
            this.kryptonGroupBox2.Panel.Controls.Add(this.kryptonLabel10);
            this.kryptonGroupBox2.Size = new System.Drawing.Size(173, 146);
            this.kryptonGroupBox2.TabIndex = 89;
            this.kryptonGroupBox2.Values.Heading = "Kilobytes";
            // 
            // kryptonLabel9
            // 
            this.kryptonLabel9.Location = new System.Drawing.Point(12, 23);
            this.kryptonLabel9.Margin = new System.Windows.Forms.Padding(4);
            this.kryptonLabel9.Name = "kryptonLabel9";
            this.kryptonLabel9.Size = new System.Drawing.Size(60, 24);
            this.kryptonLabel9.TabIndex = 0;
            this.kryptonLabel9.Values.Text = "Min KB";
            // 
            // txtMaxKB
            // 
            this.txtMaxKB.Location = new System.Drawing.Point(85, 62);
            this.txtMaxKB.Margin = new System.Windows.Forms.Padding(4);
            this.txtMaxKB.Mask = "9990";
            this.txtMaxKB.Name = "txtMaxKB";
            this.txtMaxKB.Size = new System.Drawing.Size(64, 27);
            this.txtMaxKB.TabIndex = 3;
            // 
            // txtMinKB
            // 
            this.txtMinKB.Location = new System.Drawing.Point(85, 23);
            this.txtMinKB.Margin = new System.Windows.Forms.Padding(4);
            this.txtMinKB.Mask = "9990";
            this.txtMinKB.Name = "txtMinKB";
            this.txtMinKB.Size = new System.Drawing.Size(64, 27);
            this.txtMinKB.TabIndex = 1;
            // 
            // kryptonLabel10
            // 
            this.kryptonLabel10.Location = new System.Drawing.Point(12, 62);
            this.kryptonLabel10.Margin = new System.Windows.Forms.Padding(4);
            this.kryptonLabel10.Name = "kryptonLabel10";
            this.kryptonLabel10.Size = new System.Drawing.Size(62, 24);
            this.kryptonLabel10.TabIndex = 2;
            this.kryptonLabel10.Values.Text = "Max KB";
            // 
            // cboExcludeDirectoryType
            // 
            this.cboExcludeDirectoryType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboExcludeDirectoryType.DropDownWidth = 121;
            this.cboExcludeDirectoryType.IntegralHeight = false;
            this.cboExcludeDirectoryType.Location = new System.Drawing.Point(989, 152);
            this.cboExcludeDirectoryType.Margin = new System.Windows.Forms.Padding(4);
            this.cboExcludeDirectoryType.Name = "cboExcludeDirectoryType";
            this.cboExcludeDirectoryType.Size = new System.Drawing.Size(161, 25);
            this.cboExcludeDirectoryType.StateCommon.ComboBox.Content.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.cboExcludeDirectoryType.TabIndex = 88;
            // 
            // btnExcludeDirectories
            // 
            this.btnExcludeDirectories.Location = new System.Drawing.Point(943, 147);
            this.btnExcludeDirectories.Margin = new System.Windows.Forms.Padding(4);
            this.btnExcludeDirectories.Name = "btnExcludeDirectories";
            this.btnExcludeDirectories.Size = new System.Drawing.Size(37, 30);
            this.btnExcludeDirectories.TabIndex = 87;
            this.btnExcludeDirectories.Values.Image = global::KellermanSoftware.CodeSearcher.Properties.Resources.list16x16;
            this.btnExcludeDirectories.Values.Text = "";
            this.btnExcludeDirectories.Click += new System.EventHandler(this.btnExcludeDirectories_Click);
            // 
            // chkSubfolders
            // 
            this.chkSubfolders.Location = new System.Drawing.Point(1001, 52);
            this.chkSubfolders.Margin = new System.Windows.Forms.Padding(4);
            this.chkSubfolders.Name = "chkSubfolders";
            this.chkSubfolders.Size = new System.Drawing.Size(97, 24);
            this.chkSubfolders.TabIndex = 83;
            this.chkSubfolders.Values.Text = "Subfolders";
            // 
            // btnExcludeFiles
            // 
            this.btnExcludeFiles.Location = new System.Drawing.Point(943, 113);
            this.btnExcludeFiles.Margin = new System.Windows.Forms.Padding(4);
            this.btnExcludeFiles.Name = "btnExcludeFiles";
            this.btnExcludeFiles.Size = new System.Drawing.Size(37, 30);
            this.btnExcludeFiles.TabIndex = 86;
            this.btnExcludeFiles.Values.Image = global::KellermanSoftware.CodeSearcher.Properties.Resources.list16x16;
            this.btnExcludeFiles.Values.Text = "";
            this.btnExcludeFiles.Click += new System.EventHandler(this.btnExcludeFiles_Click);
            // 
            // cboExcludeFileType
            // 
            this.cboExcludeFileType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboExcludeFileType.DropDownWidth = 121;
            this.cboExcludeFileType.IntegralHeight = false;
            this.cboExcludeFileType.Location = new System.Drawing.Point(989, 117);
            this.cboExcludeFileType.Margin = new System.Windows.Forms.Padding(4);
            this.cboExcludeFileType.Name = "cboExcludeFileType";
            this.cboExcludeFileType.Size = new System.Drawing.Size(161, 25);
            this.cboExcludeFileType.StateCommon.ComboBox.Content.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.cboExcludeFileType.TabIndex = 81;
            // 
            // cboFileSearchType
            // 
            this.cboFileSearchType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFileSearchType.DropDownWidth = 121;
            this.cboFileSearchType.IntegralHeight = false;
            this.cboFileSearchType.Location = new System.Drawing.Point(989, 80);
            this.cboFileSearchType.Margin = new System.Windows.Forms.Padding(4);
            this.cboFileSearchType.Name = "cboFileSearchType";
            this.cboFileSearchType.Size = new System.Drawing.Size(161, 25);
            this.cboFileSearchType.StateCommon.ComboBox.Content.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.cboFileSearchType.TabIndex = 82;
            // 
            // btnFiles
            // 
            this.btnFiles.Location = new System.Drawing.Point(943, 80);
            this.btnFiles.Margin = new System.Windows.Forms.Padding(4);
            this.btnFiles.Name = "btnFiles";
            this.btnFiles.Size = new System.Drawing.Size(37, 30);
            this.btnFiles.TabIndex = 85;
            this.btnFiles.Values.Image = global::KellermanSoftware.CodeSearcher.Properties.Resources.list16x16;
            this.btnFiles.Values.Text = "";
            this.btnFiles.Click += new System.EventHandler(this.btnFiles_Click);
            // 
            // btnDirectories
            // 
            this.btnDirectories.Location = new System.Drawing.Point(943, 47);
            this.btnDirectories.Margin = new System.Windows.Forms.Padding(4);
            this.btnDirectories.Name = "btnDirectories";
            this.btnDirectories.Size = new System.Drawing.Size(37, 30);
            this.btnDirectories.TabIndex = 84;
            this.btnDirectories.Values.Image = global::KellermanSoftware.CodeSearcher.Properties.Resources.list16x16;
            this.btnDirectories.Values.Text = "";
            this.btnDirectories.Click += new System.EventHandler(this.btnDirectories_Click);
            // 
            // txtIndexName
            // 
            this.txtIndexName.Location = new System.Drawing.Point(158, 15);
            this.txtIndexName.Name = "txtIndexName";
            this.txtIndexName.Size = new System.Drawing.Size(706, 27);
            this.txtIndexName.TabIndex = 80;
            // 
            // lblIndexName
            // 
            this.lblIndexName.Location = new System.Drawing.Point(15, 20);
            this.lblIndexName.Margin = new System.Windows.Forms.Padding(4);
            this.lblIndexName.Name = "lblIndexName";
            this.lblIndexName.Size = new System.Drawing.Size(94, 24);
            this.lblIndexName.TabIndex = 79;
            this.lblIndexName.Values.Text = "Index Name";
            // 
            // btnFolder
            // 
            this.btnFolder.Location = new System.Drawing.Point(898, 47);
            this.btnFolder.Margin = new System.Windows.Forms.Padding(4);
            this.btnFolder.Name = "btnFolder";
            this.btnFolder.Size = new System.Drawing.Size(37, 30);
            this.btnFolder.TabIndex = 78;
            this.btnFolder.Values.Image = global::KellermanSoftware.CodeSearcher.Properties.Resources.folder16x16;
            this.btnFolder.Values.Text = "";
            this.btnFolder.Click += new System.EventHandler(this.btnFolder_Click);
            // 
            // cboDirectoriesToExclude
            // 
            this.cboDirectoriesToExclude.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cboDirectoriesToExclude.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cboDirectoriesToExclude.DropDownWidth = 511;
            this.cboDirectoriesToExclude.IntegralHeight = false;
            this.cboDirectoriesToExclude.Location = new System.Drawing.Point(158, 149);
            this.cboDirectoriesToExclude.Margin = new System.Windows.Forms.Padding(4);
            this.cboDirectoriesToExclude.Name = "cboDirectoriesToExclude";
            this.cboDirectoriesToExclude.Size = new System.Drawing.Size(706, 25);
            this.cboDirectoriesToExclude.StateCommon.ComboBox.Content.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.cboDirectoriesToExclude.TabIndex = 77;
            // 
            // cboFilesToExclude
            // 
            this.cboFilesToExclude.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cboFilesToExclude.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cboFilesToExclude.DropDownWidth = 511;
            this.cboFilesToExclude.IntegralHeight = false;
            this.cboFilesToExclude.Location = new System.Drawing.Point(158, 116);
            this.cboFilesToExclude.Margin = new System.Windows.Forms.Padding(4);
            this.cboFilesToExclude.Name = "cboFilesToExclude";
            this.cboFilesToExclude.Size = new System.Drawing.Size(706, 25);
            this.cboFilesToExclude.StateCommon.ComboBox.Content.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.cboFilesToExclude.TabIndex = 76;
            // 
            // cboFilesToInclude
            // 
            this.cboFilesToInclude.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cboFilesToInclude.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cboFilesToInclude.DropDownWidth = 511;
            this.cboFilesToInclude.IntegralHeight = false;
            this.cboFilesToInclude.Location = new System.Drawing.Point(158, 83);
            this.cboFilesToInclude.Margin = new System.Windows.Forms.Padding(4);
            this.cboFilesToInclude.Name = "cboFilesToInclude";
            this.cboFilesToInclude.Size = new System.Drawing.Size(706, 25);
            this.cboFilesToInclude.StateCommon.ComboBox.Content.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.cboFilesToInclude.TabIndex = 75;
            // 
            // cboDirectoriesToSearch
            // 
            this.cboDirectoriesToSearch.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cboDirectoriesToSearch.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cboDirectoriesToSearch.DropDownWidth = 511;
            this.cboDirectoriesToSearch.IntegralHeight = false;
            this.cboDirectoriesToSearch.Location = new System.Drawing.Point(158, 49);
            this.cboDirectoriesToSearch.Margin = new System.Windows.Forms.Padding(4);
            this.cboDirectoriesToSearch.Name = "cboDirectoriesToSearch";
            this.cboDirectoriesToSearch.Size = new System.Drawing.Size(706, 25);
            this.cboDirectoriesToSearch.StateCommon.ComboBox.Content.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.cboDirectoriesToSearch.TabIndex = 74;
            // 
            // lblExcludeDirectories
            // 
            this.lblExcludeDirectories.Location = new System.Drawing.Point(15, 152);
            this.lblExcludeDirectories.Margin = new System.Windows.Forms.Padding(4);
            this.lblExcludeDirectories.Name = "lblExcludeDirectories";
            this.lblExcludeDirectories.Size = new System.Drawing.Size(141, 24);
            this.lblExcludeDirectories.TabIndex = 73;
            this.lblExcludeDirectories.Values.Text = "Exclude Directories";
            // 
            // lblExcludeFiles
            // 
            this.lblExcludeFiles.Location = new System.Drawing.Point(15, 118);
            this.lblExcludeFiles.Margin = new System.Windows.Forms.Padding(4);
            this.lblExcludeFiles.Name = "lblExcludeFiles";
            this.lblExcludeFiles.Size = new System.Drawing.Size(97, 24);
            this.lblExcludeFiles.TabIndex = 72;
            this.lblExcludeFiles.Values.Text = "Exclude Files";
            // 
            // lblFiles
            // 
            this.lblFiles.Location = new System.Drawing.Point(15, 85);
            this.lblFiles.Margin = new System.Windows.Forms.Padding(4);
            this.lblFiles.Name = "lblFiles";
            this.lblFiles.Size = new System.Drawing.Size(41, 24);
            this.lblFiles.TabIndex = 71;
            this.lblFiles.Values.Text = "Files";
            // 
            // lblDirectories
            // 
            this.lblDirectories.Location = new System.Drawing.Point(15, 52);
            this.lblDirectories.Margin = new System.Windows.Forms.Padding(4);
            this.lblDirectories.Name = "lblDirectories";
            this.lblDirectories.Size = new System.Drawing.Size(85, 24);
            this.lblDirectories.TabIndex = 70;
            this.lblDirectories.Values.Text = "Directories";
            // 
            // epValidation
            // 
            this.epValidation.ContainerControl = this;
            // 
            // folderDialog
            // 
            this.folderDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
            // 
            // grpOtherOptions
            // 
            this.grpOtherOptions.Location = new System.Drawing.Point(611, 198);
            this.grpOtherOptions.Name = "grpOtherOptions";
            // 
            // grpOtherOptions.Panel
            // 
            this.grpOtherOptions.Panel.Controls.Add(this.chkIgnoreCommented);
            this.grpOtherOptions.Panel.Controls.Add(this.btnValidExtensions);
            this.grpOtherOptions.Size = new System.Drawing.Size(253, 146);
            this.grpOtherOptions.TabIndex = 91;
            this.grpOtherOptions.Values.Heading = "Other Options";
            // 
            // chkIgnoreCommented
            // 
            this.chkIgnoreCommented.Location = new System.Drawing.Point(35, 22);
            this.chkIgnoreCommented.Margin = new System.Windows.Forms.Padding(4);
            this.chkIgnoreCommented.Name = "chkIgnoreCommented";
            this.chkIgnoreCommented.Size = new System.Drawing.Size(205, 24);
            this.chkIgnoreCommented.TabIndex = 35;
            this.chkIgnoreCommented.Values.Text = "Ignored Commented Lines";
            // 
            // btnValidExtensions
            // 
            this.btnValidExtensions.Location = new System.Drawing.Point(31, 62);
            this.btnValidExtensions.Margin = new System.Windows.Forms.Padding(4);
            this.btnValidExtensions.Name = "btnValidExtensions";
            this.btnValidExtensions.Size = new System.Drawing.Size(161, 31);
            this.btnValidExtensions.TabIndex = 14;
            this.btnValidExtensions.Values.Image = global::KellermanSoftware.CodeSearcher.Properties.Resources.documentValid16x16;
            this.btnValidExtensions.Values.Text = "Valid Extensions...";
            this.btnValidExtensions.Click += new System.EventHandler(this.btnValidExtensions_Click);
            // 
            // frmAddIndex
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1185, 497);
            this.Controls.Add(this.pnlMain);
            this.Controls.Add(this.pnlButtons);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAddIndex";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Add Index";
            this.Activated += new System.EventHandler(this.frmAddIndex_Activated);
            this.Load += new System.EventHandler(this.frmAddIndex_Load);
            this.ResizeEnd += new System.EventHandler(this.frmAddIndex_ResizeEnd);
            this.SizeChanged += new System.EventHandler(this.frmAddIndex_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.pnlButtons)).EndInit();
            this.pnlButtons.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pnlMain)).EndInit();
            this.pnlMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grpIndexOptions.Panel)).EndInit();
            this.grpIndexOptions.Panel.ResumeLayout(false);
            this.grpIndexOptions.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpIndexOptions)).EndInit();
            this.grpIndexOptions.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonGroupBox3.Panel)).EndInit();
            this.kryptonGroupBox3.Panel.ResumeLayout(false);
            this.kryptonGroupBox3.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonGroupBox3)).EndInit();
            this.kryptonGroupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonGroupBox2.Panel)).EndInit();
            this.kryptonGroupBox2.Panel.ResumeLayout(false);
            this.kryptonGroupBox2.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonGroupBox2)).EndInit();
            this.kryptonGroupBox2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cboExcludeDirectoryType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboExcludeFileType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboFileSearchType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboDirectoriesToExclude)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboFilesToExclude)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboFilesToInclude)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboDirectoriesToSearch)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.epValidation)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpOtherOptions.Panel)).EndInit();
            this.grpOtherOptions.Panel.ResumeLayout(false);
            this.grpOtherOptions.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpOtherOptions)).EndInit();
            this.grpOtherOptions.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlButtons;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnOk;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnCancel;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlMain;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox grpIndexOptions;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cboExcludeDirectoryType;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnExcludeDirectories;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chkSubfolders;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnExcludeFiles;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cboExcludeFileType;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cboFileSearchType;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnFiles;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnDirectories;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtIndexName;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblIndexName;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnFolder;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cboDirectoriesToExclude;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cboFilesToExclude;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cboFilesToInclude;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cboDirectoriesToSearch;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblExcludeDirectories;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblExcludeFiles;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblFiles;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblDirectories;
        private System.Windows.Forms.ErrorProvider epValidation;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox kryptonGroupBox3;
        private ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker dtMaxDate;
        private ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker dtMinDate;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel11;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel12;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox kryptonGroupBox2;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel9;
        private ComponentFactory.Krypton.Toolkit.KryptonMaskedTextBox txtMaxKB;
        private ComponentFactory.Krypton.Toolkit.KryptonMaskedTextBox txtMinKB;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel10;
        private System.Windows.Forms.FolderBrowserDialog folderDialog;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox grpOtherOptions;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chkIgnoreCommented;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnValidExtensions;
    }
}
