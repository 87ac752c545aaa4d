using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TortaliaSoftware.CodeSearcher.Logic.Views;
using ScintillaNET;

using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;


namespace TortaliaSoftware.CodeSearcher
{
    public partial class frmMain : KryptonForm, ICodeSearcherView
    {
        private KryptonDataGridView grdFiles;
        /// <summary>
        /// Owns the two context menus and epValidation, so they are disposed with the form.
        /// Components created without it are not.
        /// </summary>
        private System.ComponentModel.Container components;
        private KryptonPanel pnlTop;
        /// <summary>
        /// Starts with SelectedIndex 1, so the Options page is shown first, not Search.
        /// </summary>
        private KryptonNavigator nav;
        private KryptonPage pgSearch;
        private KryptonPanel pnlSearchTabRight;
        private KryptonPanel pnlSearchTabLeft;
        private KryptonComboBox cboSearchText;
        private KryptonLabel lblExcludeDirectories;
        private KryptonLabel lblExcludeFiles;
        private KryptonLabel lblFiles;
        private KryptonLabel lblDirectories;
        private KryptonLabel lblSearchText;
        private MenuStrip menuBar;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem maintainListsToolStripMenuItem;
        private ToolStripMenuItem maintainSearchTextToolStripMenuItem;
        private ToolStripMenuItem maintainDirectoriesToolStripMenuItem;
        private ToolStripMenuItem maintainFilesToolStripMenuItem;
        private ToolStripMenuItem maintainExcludeFilesToolStripMenuItem;
        private ToolStripMenuItem maintainExcludeDirectoriesToolStripMenuItem;
        private StatusStrip statusBar;
        private KryptonPanel pnlFile;
        private KryptonNavigator navFile;
        private KryptonPage pgFile;
        private KryptonPanel pnlButtons;
        private KryptonLabel lblFilePath;
        private KryptonLabel lblMatches;
        private KryptonButton btnLast;
        private KryptonButton btnNext;
        private KryptonButton btnPrevious;
        private KryptonButton btnFirst;
        private KryptonCheckBox chkSubfolders;
        private KryptonCheckBox chkCase;
        private KryptonComboBox cboFilesToExclude;
        private KryptonComboBox cboFilesToInclude;
        private KryptonComboBox cboDirectoriesToSearch;
        private ErrorProvider epValidation;
        private KryptonComboBox cboExcludeDirectoryType;
        private KryptonComboBox cboExcludeFileType;
        private KryptonComboBox cboFileSearchType;
        private KryptonComboBox cboSearchType;
        private KryptonComboBox cboDirectoriesToExclude;
        private ToolStripMenuItem helpMenuItem;
        /// <summary>
        /// Starts disabled, so Cancel cannot be clicked before a search is running.
        /// </summary>
        private KryptonButton btnCancel;
        private KryptonButton btnSearch;
        private KryptonLabel lblPathHeader;
        private KryptonCheckBox chkAdvanced;
        private KryptonLabel lblIndexes;
        private KryptonComboBox cboIndexes;
        private KryptonButton btnDeleteIndex;
        private KryptonButton btnRefreshIndex;
        private KryptonButton btnAddIndex;
        private FolderBrowserDialog folderDialog;
        private KryptonButton btnFolder;
        private KryptonPage pgOptions;
        private KryptonPanel pnlOptions;
        private KryptonDateTimePicker dtMaxDate;
        private KryptonDateTimePicker dtMinDate;
        private KryptonLabel kryptonLabel11;
        private KryptonLabel kryptonLabel12;
        /// <summary>
        /// Mask "9990" takes up to four digits with the last one required, so the value runs 0 to
        /// 9999 KB. txtMinKB uses the same mask.
        /// </summary>
        private KryptonMaskedTextBox txtMaxKB;
        private KryptonMaskedTextBox txtMinKB;
        private KryptonLabel kryptonLabel9;
        private KryptonLabel kryptonLabel10;
        /// <summary>
        /// Mask "999990" allows 0 to 999999 results.
        /// </summary>
        private KryptonMaskedTextBox txtMaxResults;
        /// <summary>
        /// Mask "990" allows 0 to 999.
        /// </summary>
        private KryptonMaskedTextBox txtFuzzyEditMax;
        private KryptonLabel kryptonLabel7;
        private KryptonLabel kryptonLabel8;
        private ToolStripMenuItem enterRegistrationCodeToolStripMenuItem;
        private ContextMenuStrip fileContextMenuStrip;
        private ToolStripMenuItem copyToolStripMenuItem;
        /// <summary>
        /// Shared by grdFiles and lblFilePath, so its items must work for a click on either
        /// control.
        /// </summary>
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem openWithDefaultToolStripMenuItem;
        private ToolStripMenuItem openWithToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem browseWithDirectoryOpusMenuItem;
        private ToolStripMenuItem browseToFolderToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem openConsoleWindowToolStripMenuItem;
        private ToolStripMenuItem openPowershellWindowToolStripMenuItem;
        private ToolStripMenuItem browseWithTotalCommanderMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        /// <summary>
        /// This item and the two after it start hidden.
        /// </summary>
        private ToolStripMenuItem visualStudioOpenSolutionMenuItem;
        private ToolStripMenuItem javaProjectMenuItem;
        private ToolStripMenuItem vsCodeProjectMenuItem;
        private KryptonLabel lblDefaultEditor;
        private KryptonButton btnEditors;
        private KryptonCheckBox chkIgnoreCommented;
        private KryptonButton btnValidExtensions;
        private KryptonGroupBox grpOtherOptions;
        private KryptonGroupBox grpEditors;
        private KryptonComboBox cboDefaultEditor;
        private KryptonGroupBox kryptonGroupBox3;
        private KryptonGroupBox kryptonGroupBox2;
        private KryptonGroupBox kryptonGroupBox1;
        private ToolStripProgressBar progressBar;
        private ToolStripStatusLabel lblSearchStatus;
        private ToolStripStatusLabel lblOperationStatus;
        private ToolStripStatusLabel lblMatchedFileStatus;
        private KryptonSplitContainer splitFiles;
        private Scintilla txtFile;
        private ToolStripMenuItem exportAllPathsToClipboardToolStripMenuItem;
        private ToolStripMenuItem copyPathToClipboardToolStripMenuItem;
        private KryptonButton btnSave;
        private ToolStripMenuItem openAdminConsoleWindowToolStripMenuItem;
        private ToolStripMenuItem openPowershellAdminWindowToolStripMenuItem;
        private ToolStripMenuItem copyAllToolStripMenuItem;

        /// <summary>
        /// Designer-style setup. Every panel and control is put into BeginInit/SuspendLayout before
        /// its properties are set and gets EndInit/ResumeLayout only at the end, so layout runs
        /// once on final values. The form adds splitFiles, statusBar, pnlTop, menuBar in that
        /// order. Docking lays out the last-added control first, so the menu sits on top, pnlTop
        /// below it, the status bar at the bottom, and splitFiles fills what is left. Reordering
        /// those Add calls changes the layout.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmMain));
            this.menuBar = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.maintainListsToolStripMenuItem = new ToolStripMenuItem();
            this.maintainSearchTextToolStripMenuItem = new ToolStripMenuItem();
            this.maintainDirectoriesToolStripMenuItem = new ToolStripMenuItem();
            this.maintainFilesToolStripMenuItem = new ToolStripMenuItem();
            this.maintainExcludeFilesToolStripMenuItem = new ToolStripMenuItem();
            this.maintainExcludeDirectoriesToolStripMenuItem = new ToolStripMenuItem();
            this.helpToolStripMenuItem = new ToolStripMenuItem();
            this.aboutToolStripMenuItem = new ToolStripMenuItem();
            this.enterRegistrationCodeToolStripMenuItem = new ToolStripMenuItem();
            this.helpMenuItem = new ToolStripMenuItem();
            this.pnlTop = new KryptonPanel();
            this.nav = new KryptonNavigator();
            this.pgSearch = new KryptonPage();
            this.pnlSearchTabLeft = new KryptonPanel();
            this.btnDeleteIndex = new KryptonButton();
            this.btnRefreshIndex = new KryptonButton();
            this.btnAddIndex = new KryptonButton();
            this.btnFolder = new KryptonButton();
            this.cboIndexes = new KryptonComboBox();
            this.lblIndexes = new KryptonLabel();
            this.chkCase = new KryptonCheckBox();
            this.cboExcludeDirectoryType = new KryptonComboBox();
            this.chkSubfolders = new KryptonCheckBox();
            this.cboExcludeFileType = new KryptonComboBox();
            this.cboFileSearchType = new KryptonComboBox();
            this.cboSearchType = new KryptonComboBox();
            this.cboDirectoriesToExclude = new KryptonComboBox();
            this.cboFilesToExclude = new KryptonComboBox();
            this.cboFilesToInclude = new KryptonComboBox();
            this.cboDirectoriesToSearch = new KryptonComboBox();
            this.cboSearchText = new KryptonComboBox();
            this.lblExcludeDirectories = new KryptonLabel();
            this.lblExcludeFiles = new KryptonLabel();
            this.lblFiles = new KryptonLabel();
            this.lblDirectories = new KryptonLabel();
            this.lblSearchText = new KryptonLabel();
            this.pnlSearchTabRight = new KryptonPanel();
            this.chkAdvanced = new KryptonCheckBox();
            this.btnSearch = new KryptonButton();
            this.btnCancel = new KryptonButton();
            this.pgOptions = new KryptonPage();
            this.pnlOptions = new KryptonPanel();
            this.grpEditors = new KryptonGroupBox();
            this.cboDefaultEditor = new KryptonComboBox();
            this.lblDefaultEditor = new KryptonLabel();
            this.btnEditors = new KryptonButton();
            this.grpOtherOptions = new KryptonGroupBox();
            this.chkIgnoreCommented = new KryptonCheckBox();
            this.btnValidExtensions = new KryptonButton();
            this.kryptonGroupBox3 = new KryptonGroupBox();
            this.dtMaxDate = new KryptonDateTimePicker();
            this.dtMinDate = new KryptonDateTimePicker();
            this.kryptonLabel11 = new KryptonLabel();
            this.kryptonLabel12 = new KryptonLabel();
            this.kryptonGroupBox2 = new KryptonGroupBox();
            this.kryptonLabel9 = new KryptonLabel();
            this.txtMaxKB = new KryptonMaskedTextBox();
            this.txtMinKB = new KryptonMaskedTextBox();
            this.kryptonLabel10 = new KryptonLabel();
            this.kryptonGroupBox1 = new KryptonGroupBox();
            this.kryptonLabel7 = new KryptonLabel();
            this.txtMaxResults = new KryptonMaskedTextBox();
            this.txtFuzzyEditMax = new KryptonMaskedTextBox();
            this.kryptonLabel8 = new KryptonLabel();
            this.statusBar = new StatusStrip();
            this.progressBar = new ToolStripProgressBar();
            this.lblOperationStatus = new ToolStripStatusLabel();
            this.lblSearchStatus = new ToolStripStatusLabel();
            this.lblMatchedFileStatus = new ToolStripStatusLabel();
            this.splitFiles = new KryptonSplitContainer();
            this.grdFiles = new KryptonDataGridView();
            this.contextMenuStrip = new ContextMenuStrip(this.components);
            this.openWithDefaultToolStripMenuItem = new ToolStripMenuItem();
            this.openWithToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.browseWithDirectoryOpusMenuItem = new ToolStripMenuItem();
            this.browseWithTotalCommanderMenuItem = new ToolStripMenuItem();
            this.browseToFolderToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.visualStudioOpenSolutionMenuItem = new ToolStripMenuItem();
            this.javaProjectMenuItem = new ToolStripMenuItem();
            this.vsCodeProjectMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.openConsoleWindowToolStripMenuItem = new ToolStripMenuItem();
            this.openAdminConsoleWindowToolStripMenuItem = new ToolStripMenuItem();
            this.openPowershellWindowToolStripMenuItem = new ToolStripMenuItem();
            this.openPowershellAdminWindowToolStripMenuItem = new ToolStripMenuItem();
            this.copyPathToClipboardToolStripMenuItem = new ToolStripMenuItem();
            this.exportAllPathsToClipboardToolStripMenuItem = new ToolStripMenuItem();
            this.pnlFile = new KryptonPanel();
            this.navFile = new KryptonNavigator();
            this.pgFile = new KryptonPage();
            this.txtFile = new Scintilla();
            this.fileContextMenuStrip = new ContextMenuStrip(this.components);
            this.copyToolStripMenuItem = new ToolStripMenuItem();
            this.copyAllToolStripMenuItem = new ToolStripMenuItem();
            this.pnlButtons = new KryptonPanel();
            this.btnSave = new KryptonButton();
            this.lblPathHeader = new KryptonLabel();
            this.lblFilePath = new KryptonLabel();
            this.lblMatches = new KryptonLabel();
            this.btnLast = new KryptonButton();
            this.btnNext = new KryptonButton();
            this.btnPrevious = new KryptonButton();
            this.btnFirst = new KryptonButton();
            this.epValidation = new ErrorProvider(this.components);
            this.folderDialog = new FolderBrowserDialog();
            this.menuBar.SuspendLayout();
            ((ISupportInitialize)(this.pnlTop)).BeginInit();
            this.pnlTop.SuspendLayout();
            ((ISupportInitialize)(this.nav)).BeginInit();
            this.nav.SuspendLayout();
            ((ISupportInitialize)(this.pgSearch)).BeginInit();
            this.pgSearch.SuspendLayout();
            ((ISupportInitialize)(this.pnlSearchTabLeft)).BeginInit();
            this.pnlSearchTabLeft.SuspendLayout();
            ((ISupportInitialize)(this.cboIndexes)).BeginInit();
            ((ISupportInitialize)(this.cboExcludeDirectoryType)).BeginInit();
            ((ISupportInitialize)(this.cboExcludeFileType)).BeginInit();
            ((ISupportInitialize)(this.cboFileSearchType)).BeginInit();
            ((ISupportInitialize)(this.cboSearchType)).BeginInit();
            ((ISupportInitialize)(this.cboDirectoriesToExclude)).BeginInit();
            ((ISupportInitialize)(this.cboFilesToExclude)).BeginInit();
            ((ISupportInitialize)(this.cboFilesToInclude)).BeginInit();
            ((ISupportInitialize)(this.cboDirectoriesToSearch)).BeginInit();
            ((ISupportInitialize)(this.cboSearchText)).BeginInit();
            ((ISupportInitialize)(this.pnlSearchTabRight)).BeginInit();
            this.pnlSearchTabRight.SuspendLayout();
            ((ISupportInitialize)(this.pgOptions)).BeginInit();
            this.pgOptions.SuspendLayout();
            ((ISupportInitialize)(this.pnlOptions)).BeginInit();
            this.pnlOptions.SuspendLayout();
            ((ISupportInitialize)(this.grpEditors)).BeginInit();
            ((ISupportInitialize)(this.grpEditors.Panel)).BeginInit();
            this.grpEditors.Panel.SuspendLayout();
            this.grpEditors.SuspendLayout();
            ((ISupportInitialize)(this.cboDefaultEditor)).BeginInit();
            ((ISupportInitialize)(this.grpOtherOptions)).BeginInit();
            ((ISupportInitialize)(this.grpOtherOptions.Panel)).BeginInit();
            this.grpOtherOptions.Panel.SuspendLayout();
            this.grpOtherOptions.SuspendLayout();
            ((ISupportInitialize)(this.kryptonGroupBox3)).BeginInit();
            ((ISupportInitialize)(this.kryptonGroupBox3.Panel)).BeginInit();
            this.kryptonGroupBox3.Panel.SuspendLayout();
            this.kryptonGroupBox3.SuspendLayout();
            ((ISupportInitialize)(this.kryptonGroupBox2)).BeginInit();
            ((ISupportInitialize)(this.kryptonGroupBox2.Panel)).BeginInit();
            this.kryptonGroupBox2.Panel.SuspendLayout();
            this.kryptonGroupBox2.SuspendLayout();
            ((ISupportInitialize)(this.kryptonGroupBox1)).BeginInit();
            ((ISupportInitialize)(this.kryptonGroupBox1.Panel)).BeginInit();
            this.kryptonGroupBox1.Panel.SuspendLayout();
            this.kryptonGroupBox1.SuspendLayout();
            this.statusBar.SuspendLayout();
            ((ISupportInitialize)(this.splitFiles)).BeginInit();
            ((ISupportInitialize)(this.splitFiles.Panel1)).BeginInit();
            this.splitFiles.Panel1.SuspendLayout();
            ((ISupportInitialize)(this.splitFiles.Panel2)).BeginInit();
            this.splitFiles.Panel2.SuspendLayout();
            this.splitFiles.SuspendLayout();
            ((ISupportInitialize)(this.grdFiles)).BeginInit();
            this.contextMenuStrip.SuspendLayout();
            ((ISupportInitialize)(this.pnlFile)).BeginInit();
            this.pnlFile.SuspendLayout();
            ((ISupportInitialize)(this.navFile)).BeginInit();
            this.navFile.SuspendLayout();
            ((ISupportInitialize)(this.pgFile)).BeginInit();
            this.pgFile.SuspendLayout();
            this.fileContextMenuStrip.SuspendLayout();
            ((ISupportInitialize)(this.pnlButtons)).BeginInit();
            this.pnlButtons.SuspendLayout();
            ((ISupportInitialize)(this.epValidation)).BeginInit();
            this.SuspendLayout();
            // 
            // menuBar
            // 
            this.menuBar.Font = new Font("Segoe UI", 9F);
            this.menuBar.ImageScalingSize = new Size(20, 20);
            this.menuBar.Items.AddRange(new ToolStripItem[] {
                this.fileToolStripMenuItem,
                this.maintainListsToolStripMenuItem,
                this.helpToolStripMenuItem});
            this.menuBar.Location = new Point(0, 0);
            this.menuBar.Margin = new Padding(0, 0, 0, 8);
            this.menuBar.Name = "menuBar";
            this.menuBar.Padding = new Padding(4, 2, 0, 0);
            this.menuBar.Size = new Size(1008, 24);
            this.menuBar.TabIndex = 2;
            this.menuBar.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new Size(37, 22);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Image = Properties.Resources.exitDoor16x16;
            this.exitToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new Size(93, 22);
            this.exitToolStripMenuItem.Text = "&Exit";
            this.exitToolStripMenuItem.Click += new EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // maintainListsToolStripMenuItem
            // 
            this.maintainListsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.maintainSearchTextToolStripMenuItem,
                this.maintainDirectoriesToolStripMenuItem,
                this.maintainFilesToolStripMenuItem,
                this.maintainExcludeFilesToolStripMenuItem,
                this.maintainExcludeDirectoriesToolStripMenuItem});
            this.maintainListsToolStripMenuItem.Name = "maintainListsToolStripMenuItem";
            this.maintainListsToolStripMenuItem.Size = new Size(92, 22);
            this.maintainListsToolStripMenuItem.Text = "Maintain Lists";
            // 
            // maintainSearchTextToolStripMenuItem
            // 
            this.maintainSearchTextToolStripMenuItem.Image = Properties.Resources.list16x16;
            this.maintainSearchTextToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.maintainSearchTextToolStripMenuItem.Name = "maintainSearchTextToolStripMenuItem";
            this.maintainSearchTextToolStripMenuItem.Size = new Size(224, 22);
            this.maintainSearchTextToolStripMenuItem.Text = "Maintain Search Text";
            this.maintainSearchTextToolStripMenuItem.Click += new EventHandler(this.maintainSearchTextToolStripMenuItem_Click);
            // 
            // maintainDirectoriesToolStripMenuItem
            // 
            this.maintainDirectoriesToolStripMenuItem.Image = Properties.Resources.list16x16;
            this.maintainDirectoriesToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.maintainDirectoriesToolStripMenuItem.Name = "maintainDirectoriesToolStripMenuItem";
            this.maintainDirectoriesToolStripMenuItem.Size = new Size(224, 22);
            this.maintainDirectoriesToolStripMenuItem.Text = "Maintain Directories";
            this.maintainDirectoriesToolStripMenuItem.Click += new EventHandler(this.maintainDirectoriesToolStripMenuItem_Click);
            // 
            // maintainFilesToolStripMenuItem
            // 
            this.maintainFilesToolStripMenuItem.Image = Properties.Resources.list16x16;
            this.maintainFilesToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.maintainFilesToolStripMenuItem.Name = "maintainFilesToolStripMenuItem";
            this.maintainFilesToolStripMenuItem.Size = new Size(224, 22);
            this.maintainFilesToolStripMenuItem.Text = "Maintain Files";
            this.maintainFilesToolStripMenuItem.Click += new EventHandler(this.maintainFilesToolStripMenuItem_Click);
            // 
            // maintainExcludeFilesToolStripMenuItem
            // 
            this.maintainExcludeFilesToolStripMenuItem.Image = Properties.Resources.list16x16;
            this.maintainExcludeFilesToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.maintainExcludeFilesToolStripMenuItem.Name = "maintainExcludeFilesToolStripMenuItem";
            this.maintainExcludeFilesToolStripMenuItem.Size = new Size(224, 22);
            this.maintainExcludeFilesToolStripMenuItem.Text = "Maintain Exclude Files";
            this.maintainExcludeFilesToolStripMenuItem.Click += new EventHandler(this.maintainExcludeFilesToolStripMenuItem_Click);
            // 
            // maintainExcludeDirectoriesToolStripMenuItem
            // 
            this.maintainExcludeDirectoriesToolStripMenuItem.Image = Properties.Resources.list16x16;
            this.maintainExcludeDirectoriesToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.maintainExcludeDirectoriesToolStripMenuItem.Name = "maintainExcludeDirectoriesToolStripMenuItem";
            this.maintainExcludeDirectoriesToolStripMenuItem.Size = new Size(224, 22);
            this.maintainExcludeDirectoriesToolStripMenuItem.Text = "Maintain Exclude Directories";
            this.maintainExcludeDirectoriesToolStripMenuItem.Click += new EventHandler(this.maintainExcludeDirectoriesToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.aboutToolStripMenuItem,
                this.enterRegistrationCodeToolStripMenuItem,
                this.helpMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new Size(44, 22);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Image = Properties.Resources.about16x16;
            this.aboutToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new Size(198, 22);
            this.aboutToolStripMenuItem.Text = "&About";
            this.aboutToolStripMenuItem.Click += new EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // enterRegistrationCodeToolStripMenuItem
            // 
            this.enterRegistrationCodeToolStripMenuItem.Image = Properties.Resources.Unlock16x16;
            this.enterRegistrationCodeToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.enterRegistrationCodeToolStripMenuItem.Name = "enterRegistrationCodeToolStripMenuItem";
            this.enterRegistrationCodeToolStripMenuItem.Size = new Size(198, 22);
            this.enterRegistrationCodeToolStripMenuItem.Text = "&Enter Registration Code";
            this.enterRegistrationCodeToolStripMenuItem.Click += new EventHandler(this.enterRegistrationCodeToolStripMenuItem_Click);
            // 
            // helpMenuItem
            // 
            this.helpMenuItem.Image = Properties.Resources.help16x16;
            this.helpMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.helpMenuItem.Name = "helpMenuItem";
            this.helpMenuItem.Size = new Size(198, 22);
            this.helpMenuItem.Text = "&Help";
            this.helpMenuItem.Click += new EventHandler(this.helpMenuItem_Click);
            // 
            // pnlTop
            // 
            this.pnlTop.Controls.Add(this.nav);
            this.pnlTop.Dock = DockStyle.Top;
            this.pnlTop.Location = new Point(0, 24);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Padding = new Padding(5);
            this.pnlTop.Size = new Size(1008, 205);
            this.pnlTop.TabIndex = 3;
            // 
            // nav
            // 
            this.nav.Button.CloseButtonDisplay = ButtonDisplay.Hide;
            this.nav.Button.NextButtonDisplay = ButtonDisplay.Hide;
            this.nav.Button.PreviousButtonDisplay = ButtonDisplay.Hide;
            this.nav.Dock = DockStyle.Fill;
            this.nav.Location = new Point(5, 5);
            this.nav.Name = "nav";
            this.nav.Pages.AddRange(new KryptonPage[] {
                this.pgSearch,
                this.pgOptions});
            this.nav.SelectedIndex = 1;
            this.nav.Size = new Size(998, 195);
            this.nav.TabIndex = 0;
            this.nav.Text = "kryptonNavigator1";
            // 
            // pgSearch
            // 
            this.pgSearch.AutoHiddenSlideSize = new Size(200, 200);
            this.pgSearch.Controls.Add(this.pnlSearchTabLeft);
            this.pgSearch.Controls.Add(this.pnlSearchTabRight);
            this.pgSearch.Flags = 65534;
            this.pgSearch.LastVisibleSet = true;
            this.pgSearch.MinimumSize = new Size(50, 50);
            this.pgSearch.Name = "pgSearch";
            this.pgSearch.Size = new Size(996, 168);
            this.pgSearch.Text = "Search";
            this.pgSearch.ToolTipTitle = "Page ToolTip";
            this.pgSearch.UniqueName = "7F7F0953D00F4655B591E22D01381485";
            // 
            // pnlSearchTabLeft
            // 
            this.pnlSearchTabLeft.Controls.Add(this.btnDeleteIndex);
            this.pnlSearchTabLeft.Controls.Add(this.btnRefreshIndex);
            this.pnlSearchTabLeft.Controls.Add(this.btnAddIndex);
            this.pnlSearchTabLeft.Controls.Add(this.btnFolder);
            this.pnlSearchTabLeft.Controls.Add(this.cboIndexes);
            this.pnlSearchTabLeft.Controls.Add(this.lblIndexes);
            this.pnlSearchTabLeft.Controls.Add(this.chkCase);
            this.pnlSearchTabLeft.Controls.Add(this.cboExcludeDirectoryType);
            this.pnlSearchTabLeft.Controls.Add(this.chkSubfolders);
            this.pnlSearchTabLeft.Controls.Add(this.cboExcludeFileType);
            this.pnlSearchTabLeft.Controls.Add(this.cboFileSearchType);
            this.pnlSearchTabLeft.Controls.Add(this.cboSearchType);
            this.pnlSearchTabLeft.Controls.Add(this.cboDirectoriesToExclude);
            this.pnlSearchTabLeft.Controls.Add(this.cboFilesToExclude);
            this.pnlSearchTabLeft.Controls.Add(this.cboFilesToInclude);
            this.pnlSearchTabLeft.Controls.Add(this.cboDirectoriesToSearch);
            this.pnlSearchTabLeft.Controls.Add(this.cboSearchText);
            this.pnlSearchTabLeft.Controls.Add(this.lblExcludeDirectories);
            this.pnlSearchTabLeft.Controls.Add(this.lblExcludeFiles);
            this.pnlSearchTabLeft.Controls.Add(this.lblFiles);
            this.pnlSearchTabLeft.Controls.Add(this.lblDirectories);
            this.pnlSearchTabLeft.Controls.Add(this.lblSearchText);
            this.pnlSearchTabLeft.Dock = DockStyle.Fill;
            this.pnlSearchTabLeft.Location = new Point(0, 0);
            this.pnlSearchTabLeft.Name = "pnlSearchTabLeft";
            this.pnlSearchTabLeft.Size = new Size(899, 168);
            this.pnlSearchTabLeft.TabIndex = 2;
            // 
            // btnDeleteIndex
            // 
            this.btnDeleteIndex.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnDeleteIndex.Location = new Point(676, 137);
            this.btnDeleteIndex.Name = "btnDeleteIndex";
            this.btnDeleteIndex.Size = new Size(28, 24);
            this.btnDeleteIndex.TabIndex = 34;
            this.btnDeleteIndex.ToolTipValues.Description = "Delete the selected index.";
            this.btnDeleteIndex.ToolTipValues.EnableToolTips = true;
            this.btnDeleteIndex.ToolTipValues.Heading = "Delete Index";
            this.btnDeleteIndex.ToolTipValues.Image = Properties.Resources.tip16x16;
            this.btnDeleteIndex.Values.Image = Properties.Resources.delete16x16;
            this.btnDeleteIndex.Values.Text = "";
            this.btnDeleteIndex.Click += new EventHandler(this.btnDeleteIndex_Click);
            // 
            // btnRefreshIndex
            // 
            this.btnRefreshIndex.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnRefreshIndex.Location = new Point(710, 137);
            this.btnRefreshIndex.Name = "btnRefreshIndex";
            this.btnRefreshIndex.Size = new Size(28, 24);
            this.btnRefreshIndex.TabIndex = 33;
            this.btnRefreshIndex.ToolTipValues.Description = "Refresh the selected index.";
            this.btnRefreshIndex.ToolTipValues.EnableToolTips = true;
            this.btnRefreshIndex.ToolTipValues.Heading = "Refresh Index";
            this.btnRefreshIndex.ToolTipValues.Image = Properties.Resources.tip16x16;
            this.btnRefreshIndex.Values.Image = Properties.Resources.refreshBlue16x16;
            this.btnRefreshIndex.Values.Text = "";
            this.btnRefreshIndex.Click += new EventHandler(this.btnRefreshIndex_Click);
            // 
            // btnAddIndex
            // 
            this.btnAddIndex.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnAddIndex.Location = new Point(642, 137);
            this.btnAddIndex.Name = "btnAddIndex";
            this.btnAddIndex.Size = new Size(28, 24);
            this.btnAddIndex.TabIndex = 32;
            this.btnAddIndex.ToolTipValues.Description = "Add a Seach Index for rapid searching";
            this.btnAddIndex.ToolTipValues.EnableToolTips = true;
            this.btnAddIndex.ToolTipValues.Heading = "Add Index";
            this.btnAddIndex.ToolTipValues.Image = Properties.Resources.tip16x16;
            this.btnAddIndex.Values.Image = Properties.Resources.add16x16;
            this.btnAddIndex.Values.Text = "";
            this.btnAddIndex.Click += new EventHandler(this.btnAddIndex_Click);
            // 
            // btnFolder
            // 
            this.btnFolder.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnFolder.Location = new Point(642, 30);
            this.btnFolder.Name = "btnFolder";
            this.btnFolder.Size = new Size(28, 24);
            this.btnFolder.TabIndex = 31;
            this.btnFolder.ToolTipValues.Description = "Select a folder to be searched.";
            this.btnFolder.ToolTipValues.EnableToolTips = true;
            this.btnFolder.ToolTipValues.Heading = "Select Folder";
            this.btnFolder.ToolTipValues.Image = Properties.Resources.tip16x16;
            this.btnFolder.Values.Image = Properties.Resources.folder16x16;
            this.btnFolder.Values.Text = "";
            this.btnFolder.Click += new EventHandler(this.btnFolder_Click);
            // 
            // cboIndexes
            // 
            this.cboIndexes.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cboIndexes.DropDownWidth = 121;
            this.cboIndexes.IntegralHeight = false;
            this.cboIndexes.Location = new Point(114, 141);
            this.cboIndexes.Name = "cboIndexes";
            this.cboIndexes.Size = new Size(506, 21);
            this.cboIndexes.StateCommon.ComboBox.Content.TextH = PaletteRelativeAlign.Near;
            this.cboIndexes.TabIndex = 14;
            this.cboIndexes.ToolTipValues.Description = "A list of user created indexes to perform rapid searches of files.";
            this.cboIndexes.ToolTipValues.EnableToolTips = true;
            this.cboIndexes.ToolTipValues.Heading = "Indexes";
            this.cboIndexes.ToolTipValues.Image = Properties.Resources.tip16x16;
            this.cboIndexes.SelectedIndexChanged += new EventHandler(this.cboIndexes_SelectedIndexChanged);
            // 
            // lblIndexes
            // 
            this.lblIndexes.Location = new Point(7, 141);
            this.lblIndexes.Name = "lblIndexes";
            this.lblIndexes.Size = new Size(52, 20);
            this.lblIndexes.TabIndex = 15;
            this.lblIndexes.Values.Text = "Indexes";
            // 
            // chkCase
            // 
            this.chkCase.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.chkCase.Location = new Point(676, 7);
            this.chkCase.Name = "chkCase";
            this.chkCase.Size = new Size(49, 20);
            this.chkCase.TabIndex = 29;
            this.chkCase.ToolTipValues.Description = "If selected, perform a case sensitive search.";
            this.chkCase.ToolTipValues.EnableToolTips = true;
            this.chkCase.ToolTipValues.Heading = "Case Sensitivity";
            this.chkCase.ToolTipValues.Image = Properties.Resources.tip16x16;
            this.chkCase.Values.Text = "Case";
            // 
            // cboExcludeDirectoryType
            // 
            this.cboExcludeDirectoryType.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cboExcludeDirectoryType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboExcludeDirectoryType.DropDownWidth = 121;
            this.cboExcludeDirectoryType.IntegralHeight = false;
            this.cboExcludeDirectoryType.Location = new Point(764, 115);
            this.cboExcludeDirectoryType.Name = "cboExcludeDirectoryType";
            this.cboExcludeDirectoryType.Size = new Size(121, 21);
            this.cboExcludeDirectoryType.StateCommon.ComboBox.Content.TextH = PaletteRelativeAlign.Near;
            this.cboExcludeDirectoryType.TabIndex = 28;
            this.cboExcludeDirectoryType.ToolTipValues.Description = "Exclude Directories by several different options.";
            this.cboExcludeDirectoryType.ToolTipValues.EnableToolTips = true;
            this.cboExcludeDirectoryType.ToolTipValues.Heading = "Exclude Directories Options";
            this.cboExcludeDirectoryType.ToolTipValues.Image = Properties.Resources.tip16x16;
            // 
            // chkSubfolders
            // 
            this.chkSubfolders.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.chkSubfolders.Location = new Point(676, 33);
            this.chkSubfolders.Name = "chkSubfolders";
            this.chkSubfolders.Size = new Size(82, 20);
            this.chkSubfolders.TabIndex = 30;
            this.chkSubfolders.ToolTipValues.Description = "If selected, sub folders will be searched.";
            this.chkSubfolders.ToolTipValues.EnableToolTips = true;
            this.chkSubfolders.ToolTipValues.Heading = "Search Subfolders";
            this.chkSubfolders.Values.Text = "Subfolders";
            // 
            // cboExcludeFileType
            // 
            this.cboExcludeFileType.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cboExcludeFileType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboExcludeFileType.DropDownWidth = 121;
            this.cboExcludeFileType.IntegralHeight = false;
            this.cboExcludeFileType.Location = new Point(764, 88);
            this.cboExcludeFileType.Name = "cboExcludeFileType";
            this.cboExcludeFileType.Size = new Size(121, 21);
            this.cboExcludeFileType.StateCommon.ComboBox.Content.TextH = PaletteRelativeAlign.Near;
            this.cboExcludeFileType.TabIndex = 1;
            this.cboExcludeFileType.ToolTipValues.Description = "Exclude Files by several different options.";
            this.cboExcludeFileType.ToolTipValues.EnableToolTips = true;
            this.cboExcludeFileType.ToolTipValues.Heading = "Exclude Files Options";
            this.cboExcludeFileType.ToolTipValues.Image = Properties.Resources.tip16x16;
            // 
            // cboFileSearchType
            // 
            this.cboFileSearchType.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cboFileSearchType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboFileSearchType.DropDownWidth = 121;
            this.cboFileSearchType.IntegralHeight = false;
            this.cboFileSearchType.Location = new Point(764, 56);
            this.cboFileSearchType.Name = "cboFileSearchType";
            this.cboFileSearchType.Size = new Size(121, 21);
            this.cboFileSearchType.StateCommon.ComboBox.Content.TextH = PaletteRelativeAlign.Near;
            this.cboFileSearchType.TabIndex = 2;
            this.cboFileSearchType.ToolTipValues.Description = "Include files by several different options.";
            this.cboFileSearchType.ToolTipValues.EnableToolTips = true;
            this.cboFileSearchType.ToolTipValues.Heading = "Include Files Options";
            this.cboFileSearchType.ToolTipValues.Image = Properties.Resources.tip16x16;
            // 
            // cboSearchType
            // 
            this.cboSearchType.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cboSearchType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboSearchType.DropDownWidth = 121;
            this.cboSearchType.IntegralHeight = false;
            this.cboSearchType.Location = new Point(764, 7);
            this.cboSearchType.Name = "cboSearchType";
            this.cboSearchType.Size = new Size(121, 21);
            this.cboSearchType.StateCommon.ComboBox.Content.TextH = PaletteRelativeAlign.Near;
            this.cboSearchType.TabIndex = 0;
            this.cboSearchType.ToolTipValues.Description = "Search Text by Plain Text, Boolean Expression etc.";
            this.cboSearchType.ToolTipValues.EnableToolTips = true;
            this.cboSearchType.ToolTipValues.Heading = "Search Text Options";
            this.cboSearchType.ToolTipValues.Image = Properties.Resources.tip16x16;
            // 
            // cboDirectoriesToExclude
            // 
            this.cboDirectoriesToExclude.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cboDirectoriesToExclude.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this.cboDirectoriesToExclude.AutoCompleteSource = AutoCompleteSource.ListItems;
            this.cboDirectoriesToExclude.DropDownWidth = 511;
            this.cboDirectoriesToExclude.IntegralHeight = false;
            this.cboDirectoriesToExclude.Location = new Point(114, 113);
            this.cboDirectoriesToExclude.Name = "cboDirectoriesToExclude";
            this.cboDirectoriesToExclude.Size = new Size(506, 21);
            this.cboDirectoriesToExclude.StateCommon.ComboBox.Content.TextH = PaletteRelativeAlign.Near;
            this.cboDirectoriesToExclude.TabIndex = 23;
            this.cboDirectoriesToExclude.ToolTipValues.Description = "A list of wildcard patterns of directories to exclude seperated by semicolon. For other options click Advanced.";
            this.cboDirectoriesToExclude.ToolTipValues.EnableToolTips = true;
            this.cboDirectoriesToExclude.ToolTipValues.Heading = "Exclude Directories";
            this.cboDirectoriesToExclude.ToolTipValues.Image = Properties.Resources.tip16x16;
            // 
            // cboFilesToExclude
            // 
            this.cboFilesToExclude.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cboFilesToExclude.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this.cboFilesToExclude.AutoCompleteSource = AutoCompleteSource.ListItems;
            this.cboFilesToExclude.DropDownWidth = 511;
            this.cboFilesToExclude.IntegralHeight = false;
            this.cboFilesToExclude.Location = new Point(114, 86);
            this.cboFilesToExclude.Name = "cboFilesToExclude";
            this.cboFilesToExclude.Size = new Size(506, 21);
            this.cboFilesToExclude.StateCommon.ComboBox.Content.TextH = PaletteRelativeAlign.Near;
            this.cboFilesToExclude.TabIndex = 22;
            this.cboFilesToExclude.ToolTipValues.Description = "A list of wildcard patterns of files to exclude seperated by semicolon.  For other options click Advanced.";
            this.cboFilesToExclude.ToolTipValues.EnableToolTips = true;
            this.cboFilesToExclude.ToolTipValues.Heading = "Exclude Files";
            this.cboFilesToExclude.ToolTipValues.Image = Properties.Resources.tip16x16;
            // 
            // cboFilesToInclude
            // 
            this.cboFilesToInclude.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cboFilesToInclude.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this.cboFilesToInclude.AutoCompleteSource = AutoCompleteSource.ListItems;
            this.cboFilesToInclude.DropDownWidth = 511;
            this.cboFilesToInclude.IntegralHeight = false;
            this.cboFilesToInclude.Location = new Point(114, 59);
            this.cboFilesToInclude.Name = "cboFilesToInclude";
            this.cboFilesToInclude.Size = new Size(506, 21);
            this.cboFilesToInclude.StateCommon.ComboBox.Content.TextH = PaletteRelativeAlign.Near;
            this.cboFilesToInclude.TabIndex = 21;
            this.cboFilesToInclude.ToolTipValues.Description = "A list of file wildcard patterns to include seperated by semicolon.  For other options, click Advanced.";
            this.cboFilesToInclude.ToolTipValues.EnableToolTips = true;
            this.cboFilesToInclude.ToolTipValues.Heading = "Files to Include";
            this.cboFilesToInclude.ToolTipValues.Image = Properties.Resources.tip16x16;
            this.cboFilesToInclude.KeyDown += new KeyEventHandler(this.cboFilesToInclude_KeyDown);
            // 
            // cboDirectoriesToSearch
            // 
            this.cboDirectoriesToSearch.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cboDirectoriesToSearch.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this.cboDirectoriesToSearch.AutoCompleteSource = AutoCompleteSource.ListItems;
            this.cboDirectoriesToSearch.DropDownWidth = 511;
            this.cboDirectoriesToSearch.IntegralHeight = false;
            this.cboDirectoriesToSearch.Location = new Point(114, 32);
            this.cboDirectoriesToSearch.Name = "cboDirectoriesToSearch";
            this.cboDirectoriesToSearch.Size = new Size(506, 21);
            this.cboDirectoriesToSearch.StateCommon.ComboBox.Content.TextH = PaletteRelativeAlign.Near;
            this.cboDirectoriesToSearch.TabIndex = 20;
            this.cboDirectoriesToSearch.ToolTipValues.Description = "A list of directories to be searched seperated by semicolon.";
            this.cboDirectoriesToSearch.ToolTipValues.EnableToolTips = true;
            this.cboDirectoriesToSearch.ToolTipValues.Heading = "Directories";
            this.cboDirectoriesToSearch.ToolTipValues.Image = Properties.Resources.tip16x16;
            // 
            // cboSearchText
            // 
            this.cboSearchText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cboSearchText.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this.cboSearchText.AutoCompleteSource = AutoCompleteSource.ListItems;
            this.cboSearchText.DropDownWidth = 417;
            this.cboSearchText.IntegralHeight = false;
            this.cboSearchText.Location = new Point(114, 5);
            this.cboSearchText.Name = "cboSearchText";
            this.cboSearchText.Size = new Size(506, 21);
            this.cboSearchText.StateCommon.ComboBox.Content.TextH = PaletteRelativeAlign.Near;
            this.cboSearchText.TabIndex = 19;
            this.cboSearchText.ToolTipValues.Description = "The text to search for. By default it is plain text.  Click Advanced for more options.";
            this.cboSearchText.ToolTipValues.EnableToolTips = true;
            this.cboSearchText.ToolTipValues.Heading = "Search Text";
            this.cboSearchText.ToolTipValues.Image = Properties.Resources.tip16x16;
            this.cboSearchText.TextChanged += new EventHandler(this.cboSearchText_TextChanged);
            this.cboSearchText.KeyDown += new KeyEventHandler(this.cboSearchText_KeyDown);
            // 
            // lblExcludeDirectories
            // 
            this.lblExcludeDirectories.Location = new Point(7, 115);
            this.lblExcludeDirectories.Name = "lblExcludeDirectories";
            this.lblExcludeDirectories.Size = new Size(114, 20);
            this.lblExcludeDirectories.TabIndex = 9;
            this.lblExcludeDirectories.Values.Text = "Exclude Directories";
            // 
            // lblExcludeFiles
            // 
            this.lblExcludeFiles.Location = new Point(7, 88);
            this.lblExcludeFiles.Name = "lblExcludeFiles";
            this.lblExcludeFiles.Size = new Size(79, 20);
            this.lblExcludeFiles.TabIndex = 7;
            this.lblExcludeFiles.Values.Text = "Exclude Files";
            // 
            // lblFiles
            // 
            this.lblFiles.Location = new Point(7, 61);
            this.lblFiles.Name = "lblFiles";
            this.lblFiles.Size = new Size(34, 20);
            this.lblFiles.TabIndex = 6;
            this.lblFiles.Values.Text = "Files";
            // 
            // lblDirectories
            // 
            this.lblDirectories.Location = new Point(7, 34);
            this.lblDirectories.Name = "lblDirectories";
            this.lblDirectories.Size = new Size(69, 20);
            this.lblDirectories.TabIndex = 5;
            this.lblDirectories.Values.Text = "Directories";
            // 
            // lblSearchText
            // 
            this.lblSearchText.Location = new Point(7, 7);
            this.lblSearchText.Name = "lblSearchText";
            this.lblSearchText.Size = new Size(73, 20);
            this.lblSearchText.TabIndex = 0;
            this.lblSearchText.Values.Text = "Search Text";
            // 
            // pnlSearchTabRight
            // 
            this.pnlSearchTabRight.Controls.Add(this.chkAdvanced);
            this.pnlSearchTabRight.Controls.Add(this.btnSearch);
            this.pnlSearchTabRight.Controls.Add(this.btnCancel);
            this.pnlSearchTabRight.Dock = DockStyle.Right;
            this.pnlSearchTabRight.Location = new Point(899, 0);
            this.pnlSearchTabRight.Name = "pnlSearchTabRight";
            this.pnlSearchTabRight.Size = new Size(97, 168);
            this.pnlSearchTabRight.TabIndex = 1;
            // 
            // chkAdvanced
            // 
            this.chkAdvanced.Location = new Point(7, 86);
            this.chkAdvanced.Name = "chkAdvanced";
            this.chkAdvanced.Size = new Size(77, 20);
            this.chkAdvanced.TabIndex = 14;
            this.chkAdvanced.ToolTipValues.Description = "Show or Hide the Advanced Options";
            this.chkAdvanced.ToolTipValues.EnableToolTips = true;
            this.chkAdvanced.ToolTipValues.Heading = "Advanced";
            this.chkAdvanced.ToolTipValues.Image = Properties.Resources.tip16x16;
            this.chkAdvanced.Values.Text = "Advanced";
            this.chkAdvanced.CheckedChanged += new EventHandler(this.chkAdvanced_CheckedChanged);
            // 
            // btnSearch
            // 
            this.btnSearch.Location = new Point(6, 7);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new Size(82, 32);
            this.btnSearch.TabIndex = 13;
            this.btnSearch.ToolTipValues.Description = "Perform a file search";
            this.btnSearch.ToolTipValues.EnableToolTips = true;
            this.btnSearch.ToolTipValues.Heading = "Search";
            this.btnSearch.ToolTipValues.Image = Properties.Resources.tip16x16;
            this.btnSearch.Values.Image = Properties.Resources.find16x16;
            this.btnSearch.Values.Text = "Search";
            this.btnSearch.Click += new EventHandler(this.btnSearch_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Enabled = false;
            this.btnCancel.Location = new Point(6, 46);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(82, 31);
            this.btnCancel.TabIndex = 12;
            this.btnCancel.ToolTipValues.Description = "Cancel the File Search";
            this.btnCancel.ToolTipValues.EnableToolTips = true;
            this.btnCancel.ToolTipValues.Heading = "Cancel";
            this.btnCancel.ToolTipValues.Image = Properties.Resources.tip16x16;
            this.btnCancel.Values.Image = Properties.Resources.Exit16x16;
            this.btnCancel.Values.Text = "Cancel";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // pgOptions
            // 
            this.pgOptions.AutoHiddenSlideSize = new Size(200, 200);
            this.pgOptions.Controls.Add(this.pnlOptions);
            this.pgOptions.Flags = 65534;
            this.pgOptions.LastVisibleSet = true;
            this.pgOptions.MinimumSize = new Size(50, 50);
            this.pgOptions.Name = "pgOptions";
            this.pgOptions.Size = new Size(996, 168);
            this.pgOptions.Text = "Options";
            this.pgOptions.ToolTipTitle = "Page ToolTip";
            this.pgOptions.UniqueName = "7511EE8BE4874FE1B79DB4F1C14F11BD";
            // 
            // pnlOptions
            // 
            this.pnlOptions.Controls.Add(this.grpEditors);
            this.pnlOptions.Controls.Add(this.grpOtherOptions);
            this.pnlOptions.Controls.Add(this.kryptonGroupBox3);
            this.pnlOptions.Controls.Add(this.kryptonGroupBox2);
            this.pnlOptions.Controls.Add(this.kryptonGroupBox1);
            this.pnlOptions.Dock = DockStyle.Fill;
            this.pnlOptions.Location = new Point(0, 0);
            this.pnlOptions.Name = "pnlOptions";
            this.pnlOptions.Size = new Size(996, 168);
            this.pnlOptions.TabIndex = 0;
            // 
            // grpEditors
            // 
            this.grpEditors.Location = new Point(700, 7);
            this.grpEditors.Margin = new Padding(2);
            this.grpEditors.Name = "grpEditors";
            this.grpEditors.Panel.Controls.Add(this.cboDefaultEditor);
            this.grpEditors.Panel.Controls.Add(this.lblDefaultEditor);
            this.grpEditors.Panel.Controls.Add(this.btnEditors);
            this.grpEditors.Size = new Size(286, 119);
            this.grpEditors.TabIndex = 37;
            this.grpEditors.Values.Heading = "Editors";
            // 
            // cboDefaultEditor
            // 
            this.cboDefaultEditor.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboDefaultEditor.DropDownWidth = 250;
            this.cboDefaultEditor.IntegralHeight = false;
            this.cboDefaultEditor.Location = new Point(86, 17);
            this.cboDefaultEditor.Margin = new Padding(2);
            this.cboDefaultEditor.Name = "cboDefaultEditor";
            this.cboDefaultEditor.Size = new Size(188, 21);
            this.cboDefaultEditor.StateCommon.ComboBox.Content.TextH = PaletteRelativeAlign.Near;
            this.cboDefaultEditor.TabIndex = 16;
            this.cboDefaultEditor.ToolTipValues.Description = "The default editor when double clicking a file.";
            this.cboDefaultEditor.ToolTipValues.EnableToolTips = true;
            this.cboDefaultEditor.ToolTipValues.Heading = "Default Editor";
            this.cboDefaultEditor.ToolTipValues.Image = Properties.Resources.tip16x16;
            // 
            // lblDefaultEditor
            // 
            this.lblDefaultEditor.Location = new Point(6, 18);
            this.lblDefaultEditor.Name = "lblDefaultEditor";
            this.lblDefaultEditor.Size = new Size(86, 20);
            this.lblDefaultEditor.TabIndex = 15;
            this.lblDefaultEditor.Values.Text = "Default Editor";
            // 
            // btnEditors
            // 
            this.btnEditors.Location = new Point(86, 45);
            this.btnEditors.Name = "btnEditors";
            this.btnEditors.Size = new Size(121, 25);
            this.btnEditors.TabIndex = 14;
            this.btnEditors.ToolTipValues.Description = "Maintain a list of valid editors";
            this.btnEditors.ToolTipValues.EnableToolTips = true;
            this.btnEditors.ToolTipValues.Heading = "Editors";
            this.btnEditors.ToolTipValues.Image = Properties.Resources.tip16x16;
            this.btnEditors.Values.Image = Properties.Resources.documentEdit16x16;
            this.btnEditors.Values.Text = "Editors...";
            this.btnEditors.Click += new EventHandler(this.btnEditors_Click);
            // 
            // grpOtherOptions
            // 
            this.grpOtherOptions.Location = new Point(513, 7);
            this.grpOtherOptions.Margin = new Padding(2);
            this.grpOtherOptions.Name = "grpOtherOptions";
            this.grpOtherOptions.Panel.Controls.Add(this.chkIgnoreCommented);
            this.grpOtherOptions.Panel.Controls.Add(this.btnValidExtensions);
            this.grpOtherOptions.Size = new Size(173, 119);
            this.grpOtherOptions.TabIndex = 36;
            this.grpOtherOptions.Values.Heading = "Other Options";
            // 
            // chkIgnoreCommented
            // 
            this.chkIgnoreCommented.Location = new Point(12, 18);
            this.chkIgnoreCommented.Name = "chkIgnoreCommented";
            this.chkIgnoreCommented.Size = new Size(161, 20);
            this.chkIgnoreCommented.TabIndex = 35;
            this.chkIgnoreCommented.ToolTipValues.Description = "When searching ignore commented lines.";
            this.chkIgnoreCommented.ToolTipValues.EnableToolTips = true;
            this.chkIgnoreCommented.ToolTipValues.Heading = "Ignore Commented Lines";
            this.chkIgnoreCommented.ToolTipValues.Image = Properties.Resources.tip16x16;
            this.chkIgnoreCommented.Values.Text = "Ignore Commented Lines";
            // 
            // btnValidExtensions
            // 
            this.btnValidExtensions.Location = new Point(12, 45);
            this.btnValidExtensions.Name = "btnValidExtensions";
            this.btnValidExtensions.Size = new Size(121, 25);
            this.btnValidExtensions.TabIndex = 14;
            this.btnValidExtensions.ToolTipValues.Description = "When searching for all files, these are the valid extensions.";
            this.btnValidExtensions.ToolTipValues.EnableToolTips = true;
            this.btnValidExtensions.ToolTipValues.Heading = "Valid Extensions";
            this.btnValidExtensions.ToolTipValues.Image = Properties.Resources.tip16x16;
            this.btnValidExtensions.Values.Image = Properties.Resources.documentValid16x16;
            this.btnValidExtensions.Values.Text = "Valid Extensions...";
            this.btnValidExtensions.Click += new EventHandler(this.btnValidExtensions_Click);
            // 
            // kryptonGroupBox3
            // 
            this.kryptonGroupBox3.Location = new Point(316, 7);
            this.kryptonGroupBox3.Name = "kryptonGroupBox3";
            this.kryptonGroupBox3.Panel.Controls.Add(this.dtMaxDate);
            this.kryptonGroupBox3.Panel.Controls.Add(this.dtMinDate);
            this.kryptonGroupBox3.Panel.Controls.Add(this.kryptonLabel11);
            this.kryptonGroupBox3.Panel.Controls.Add(this.kryptonLabel12);
            this.kryptonGroupBox3.Size = new Size(182, 119);
            this.kryptonGroupBox3.TabIndex = 6;
            this.kryptonGroupBox3.Values.Heading = "Last Modified Date";
            // 
            // dtMaxDate
            // 
            this.dtMaxDate.Format = DateTimePickerFormat.Short;
            this.dtMaxDate.Location = new Point(78, 49);
            this.dtMaxDate.Name = "dtMaxDate";
            this.dtMaxDate.Size = new Size(90, 21);
            this.dtMaxDate.TabIndex = 8;
            this.dtMaxDate.ToolTipValues.Description = "The maximum modified date for a file to be included in the search.";
            this.dtMaxDate.ToolTipValues.EnableToolTips = true;
            this.dtMaxDate.ToolTipValues.Heading = "Maximum Modified Date";
            this.dtMaxDate.ToolTipValues.Image = Properties.Resources.tip16x16;
            // 
            // dtMinDate
            // 
            this.dtMinDate.Format = DateTimePickerFormat.Short;
            this.dtMinDate.Location = new Point(76, 18);
            this.dtMinDate.Name = "dtMinDate";
            this.dtMinDate.Size = new Size(92, 21);
            this.dtMinDate.TabIndex = 7;
            this.dtMinDate.ToolTipValues.Description = "The minimum modified date for a file to be included in the search.";
            this.dtMinDate.ToolTipValues.EnableToolTips = true;
            this.dtMinDate.ToolTipValues.Heading = "Minimum Modified Date";
            this.dtMinDate.ToolTipValues.Image = Properties.Resources.tip16x16;
            // 
            // kryptonLabel11
            // 
            this.kryptonLabel11.Location = new Point(9, 19);
            this.kryptonLabel11.Name = "kryptonLabel11";
            this.kryptonLabel11.Size = new Size(61, 20);
            this.kryptonLabel11.TabIndex = 0;
            this.kryptonLabel11.Values.Text = "Min Date";
            // 
            // kryptonLabel12
            // 
            this.kryptonLabel12.Location = new Point(9, 50);
            this.kryptonLabel12.Name = "kryptonLabel12";
            this.kryptonLabel12.Size = new Size(63, 20);
            this.kryptonLabel12.TabIndex = 2;
            this.kryptonLabel12.Values.Text = "Max Date";
            // 
            // kryptonGroupBox2
            // 
            this.kryptonGroupBox2.Location = new Point(183, 7);
            this.kryptonGroupBox2.Name = "kryptonGroupBox2";
            this.kryptonGroupBox2.Panel.Controls.Add(this.kryptonLabel9);
            this.kryptonGroupBox2.Panel.Controls.Add(this.txtMaxKB);
            this.kryptonGroupBox2.Panel.Controls.Add(this.txtMinKB);
            this.kryptonGroupBox2.Panel.Controls.Add(this.kryptonLabel10);
            this.kryptonGroupBox2.Size = new Size(116, 119);
            this.kryptonGroupBox2.TabIndex = 5;
            this.kryptonGroupBox2.Values.Heading = "Kilobytes";
            // 
            // kryptonLabel9
            // 
            this.kryptonLabel9.Location = new Point(9, 19);
            this.kryptonLabel9.Name = "kryptonLabel9";
            this.kryptonLabel9.Size = new Size(49, 20);
            this.kryptonLabel9.TabIndex = 0;
            this.kryptonLabel9.Values.Text = "Min KB";
            // 
            // txtMaxKB
            // 
            this.txtMaxKB.Location = new Point(64, 50);
            this.txtMaxKB.Mask = "9990";
            this.txtMaxKB.Name = "txtMaxKB";
            this.txtMaxKB.Size = new Size(43, 23);
            this.txtMaxKB.TabIndex = 3;
            this.txtMaxKB.ToolTipValues.Description = "The maximum number of kilobytes for a file to be included in a search.";
            this.txtMaxKB.ToolTipValues.EnableToolTips = true;
            this.txtMaxKB.ToolTipValues.Heading = "Maximum Kilobytes";
            this.txtMaxKB.ToolTipValues.Image = Properties.Resources.tip16x16;
            // 
            // txtMinKB
            // 
            this.txtMinKB.Location = new Point(64, 19);
            this.txtMinKB.Mask = "9990";
            this.txtMinKB.Name = "txtMinKB";
            this.txtMinKB.Size = new Size(43, 23);
            this.txtMinKB.TabIndex = 1;
            this.txtMinKB.ToolTipValues.Description = "The minimum kilobytes required for a file to be included in a search.";
            this.txtMinKB.ToolTipValues.EnableToolTips = true;
            this.txtMinKB.ToolTipValues.Heading = "Minimum Kilobytes";
            this.txtMinKB.ToolTipValues.Image = Properties.Resources.tip16x16;
            // 
            // kryptonLabel10
            // 
            this.kryptonLabel10.Location = new Point(9, 50);
            this.kryptonLabel10.Name = "kryptonLabel10";
            this.kryptonLabel10.Size = new Size(51, 20);
            this.kryptonLabel10.TabIndex = 2;
            this.kryptonLabel10.Values.Text = "Max KB";
            // 
            // kryptonGroupBox1
            // 
            this.kryptonGroupBox1.Location = new Point(7, 7);
            this.kryptonGroupBox1.Name = "kryptonGroupBox1";
            this.kryptonGroupBox1.Panel.Controls.Add(this.kryptonLabel7);
            this.kryptonGroupBox1.Panel.Controls.Add(this.txtMaxResults);
            this.kryptonGroupBox1.Panel.Controls.Add(this.txtFuzzyEditMax);
            this.kryptonGroupBox1.Panel.Controls.Add(this.kryptonLabel8);
            this.kryptonGroupBox1.Size = new Size(164, 119);
            this.kryptonGroupBox1.TabIndex = 4;
            this.kryptonGroupBox1.Values.Heading = "Limits";
            // 
            // kryptonLabel7
            // 
            this.kryptonLabel7.Location = new Point(9, 19);
            this.kryptonLabel7.Name = "kryptonLabel7";
            this.kryptonLabel7.Size = new Size(91, 20);
            this.kryptonLabel7.TabIndex = 0;
            this.kryptonLabel7.Values.Text = "Fuzzy Edit Max";
            // 
            // txtMaxResults
            // 
            this.txtMaxResults.Location = new Point(103, 50);
            this.txtMaxResults.Mask = "999990";
            this.txtMaxResults.Name = "txtMaxResults";
            this.txtMaxResults.Size = new Size(48, 23);
            this.txtMaxResults.TabIndex = 3;
            this.txtMaxResults.ToolTipValues.Description = "The maximum number of results to display.";
            this.txtMaxResults.ToolTipValues.EnableToolTips = true;
            this.txtMaxResults.ToolTipValues.Heading = "Max Results";
            this.txtMaxResults.ToolTipValues.Image = Properties.Resources.tip16x16;
            // 
            // txtFuzzyEditMax
            // 
            this.txtFuzzyEditMax.Location = new Point(103, 19);
            this.txtFuzzyEditMax.Mask = "990";
            this.txtFuzzyEditMax.Name = "txtFuzzyEditMax";
            this.txtFuzzyEditMax.Size = new Size(48, 23);
            this.txtFuzzyEditMax.TabIndex = 1;
            this.txtFuzzyEditMax.ToolTipValues.Description = "The minimum Levenshtein distance";
            this.txtFuzzyEditMax.ToolTipValues.EnableToolTips = true;
            this.txtFuzzyEditMax.ToolTipValues.Heading = "Fuzzy Edit Max";
            this.txtFuzzyEditMax.ToolTipValues.Image = Properties.Resources.tip16x16;
            // 
            // kryptonLabel8
            // 
            this.kryptonLabel8.Location = new Point(9, 50);
            this.kryptonLabel8.Name = "kryptonLabel8";
            this.kryptonLabel8.Size = new Size(75, 20);
            this.kryptonLabel8.TabIndex = 2;
            this.kryptonLabel8.Values.Text = "Max Results";
            // 
            // statusBar
            // 
            this.statusBar.ImageScalingSize = new Size(20, 20);
            this.statusBar.Items.AddRange(new ToolStripItem[] {
                this.progressBar,
                this.lblOperationStatus,
                this.lblSearchStatus,
                this.lblMatchedFileStatus});
            this.statusBar.Location = new Point(0, 707);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new Size(1008, 22);
            this.statusBar.TabIndex = 4;
            this.statusBar.Text = "statusStrip1";
            // 
            // progressBar
            // 
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(100, 16);
            // 
            // lblOperationStatus
            // 
            this.lblOperationStatus.Name = "lblOperationStatus";
            this.lblOperationStatus.Size = new Size(39, 17);
            this.lblOperationStatus.Text = "Ready";
            // 
            // lblSearchStatus
            // 
            this.lblSearchStatus.Margin = new Padding(100, 3, 0, 2);
            this.lblSearchStatus.Name = "lblSearchStatus";
            this.lblSearchStatus.Size = new Size(117, 17);
            this.lblSearchStatus.Text = "Searching x of y Files";
            // 
            // lblMatchedFileStatus
            // 
            this.lblMatchedFileStatus.Margin = new Padding(100, 3, 0, 2);
            this.lblMatchedFileStatus.Name = "lblMatchedFileStatus";
            this.lblMatchedFileStatus.Size = new Size(76, 17);
            this.lblMatchedFileStatus.Text = "Found x Files";
            // 
            // splitFiles
            // 
            this.splitFiles.Cursor = Cursors.Default;
            this.splitFiles.Dock = DockStyle.Fill;
            this.splitFiles.Location = new Point(0, 229);
            this.splitFiles.Name = "splitFiles";
            this.splitFiles.Panel1.Controls.Add(this.grdFiles);
            this.splitFiles.Panel1.Padding = new Padding(5);
            this.splitFiles.Panel2.Controls.Add(this.pnlFile);
            this.splitFiles.Panel2.Controls.Add(this.pnlButtons);
            this.splitFiles.Panel2.Padding = new Padding(5);
            this.splitFiles.Size = new Size(1008, 478);
            this.splitFiles.SplitterDistance = 192;
            this.splitFiles.TabIndex = 5;
            // 
            // grdFiles
            // 
            this.grdFiles.AllowUserToAddRows = false;
            this.grdFiles.AllowUserToDeleteRows = false;
            this.grdFiles.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grdFiles.ContextMenuStrip = this.contextMenuStrip;
            this.grdFiles.Dock = DockStyle.Fill;
            this.grdFiles.Location = new Point(5, 5);
            this.grdFiles.MultiSelect = false;
            this.grdFiles.Name = "grdFiles";
            this.grdFiles.ReadOnly = true;
            this.grdFiles.Size = new Size(182, 468);
            this.grdFiles.TabIndex = 0;
            this.grdFiles.CellDoubleClick += new DataGridViewCellEventHandler(this.grdFiles_CellDoubleClick);
            this.grdFiles.RowContextMenuStripNeeded += new DataGridViewRowContextMenuStripNeededEventHandler(this.grdFiles_RowContextMenuStripNeeded);
            this.grdFiles.RowEnter += new DataGridViewCellEventHandler(this.grdFiles_RowEnter);
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Font = new Font("Segoe UI", 9F);
            this.contextMenuStrip.ImageScalingSize = new Size(20, 20);
            this.contextMenuStrip.Items.AddRange(new ToolStripItem[] {
                this.openWithDefaultToolStripMenuItem,
                this.openWithToolStripMenuItem,
                this.toolStripSeparator1,
                this.browseWithDirectoryOpusMenuItem,
                this.browseWithTotalCommanderMenuItem,
                this.browseToFolderToolStripMenuItem,
                this.toolStripSeparator3,
                this.visualStudioOpenSolutionMenuItem,
                this.javaProjectMenuItem,
                this.vsCodeProjectMenuItem,
                this.toolStripSeparator2,
                this.openConsoleWindowToolStripMenuItem,
                this.openAdminConsoleWindowToolStripMenuItem,
                this.openPowershellWindowToolStripMenuItem,
                this.openPowershellAdminWindowToolStripMenuItem,
                this.copyPathToClipboardToolStripMenuItem,
                this.exportAllPathsToClipboardToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new Size(250, 330);
            this.contextMenuStrip.Opening += new CancelEventHandler(this.contextMenuStrip_Opening);
            // 
            // openWithDefaultToolStripMenuItem
            // 
            this.openWithDefaultToolStripMenuItem.Name = "openWithDefaultToolStripMenuItem";
            this.openWithDefaultToolStripMenuItem.Size = new Size(249, 22);
            this.openWithDefaultToolStripMenuItem.Text = "Open With";
            this.openWithDefaultToolStripMenuItem.Click += new EventHandler(this.openWithDefaultToolStripMenuItem_Click);
            // 
            // openWithToolStripMenuItem
            // 
            this.openWithToolStripMenuItem.Name = "openWithToolStripMenuItem";
            this.openWithToolStripMenuItem.Size = new Size(249, 22);
            this.openWithToolStripMenuItem.Text = "Open With ...";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(246, 6);
            // 
            // browseWithDirectoryOpusMenuItem
            // 
            this.browseWithDirectoryOpusMenuItem.Name = "browseWithDirectoryOpusMenuItem";
            this.browseWithDirectoryOpusMenuItem.Size = new Size(249, 22);
            this.browseWithDirectoryOpusMenuItem.Text = "Browse with Directory Opus";
            this.browseWithDirectoryOpusMenuItem.Click += new EventHandler(this.browseWithDirectoryOpusMenuItem_Click);
            // 
            // browseWithTotalCommanderMenuItem
            // 
            this.browseWithTotalCommanderMenuItem.Name = "browseWithTotalCommanderMenuItem";
            this.browseWithTotalCommanderMenuItem.Size = new Size(249, 22);
            this.browseWithTotalCommanderMenuItem.Text = "Browse with Total Commander";
            this.browseWithTotalCommanderMenuItem.Click += new EventHandler(this.browseWithTotalCommanderMenuItem_Click);
            // 
            // browseToFolderToolStripMenuItem
            // 
            this.browseToFolderToolStripMenuItem.Image = Properties.Resources.folder16x16;
            this.browseToFolderToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.browseToFolderToolStripMenuItem.Name = "browseToFolderToolStripMenuItem";
            this.browseToFolderToolStripMenuItem.Size = new Size(249, 22);
            this.browseToFolderToolStripMenuItem.Text = "Browse with Explorer";
            this.browseToFolderToolStripMenuItem.Click += new EventHandler(this.browseToFolderToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new Size(246, 6);
            // 
            // visualStudioOpenSolutionMenuItem
            // 
            this.visualStudioOpenSolutionMenuItem.Name = "visualStudioOpenSolutionMenuItem";
            this.visualStudioOpenSolutionMenuItem.Size = new Size(249, 22);
            this.visualStudioOpenSolutionMenuItem.Text = "Open Solution with Visual Studio";
            this.visualStudioOpenSolutionMenuItem.Visible = false;
            this.visualStudioOpenSolutionMenuItem.Click += new EventHandler(this.visualStudioOpenSolutionMenuItem_Click);
            // 
            // javaProjectMenuItem
            // 
            this.javaProjectMenuItem.Name = "javaProjectMenuItem";
            this.javaProjectMenuItem.Size = new Size(249, 22);
            this.javaProjectMenuItem.Text = "Open Project with";
            this.javaProjectMenuItem.Visible = false;
            this.javaProjectMenuItem.Click += new EventHandler(this.javaProjectMenuItem_Click);
            // 
            // vsCodeProjectMenuItem
            // 
            this.vsCodeProjectMenuItem.Name = "vsCodeProjectMenuItem";
            this.vsCodeProjectMenuItem.Size = new Size(249, 22);
            this.vsCodeProjectMenuItem.Text = "Open Project with VS Code";
            this.vsCodeProjectMenuItem.Visible = false;
            this.vsCodeProjectMenuItem.Click += new EventHandler(this.vsCodeProjectMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(246, 6);
            // 
            // openConsoleWindowToolStripMenuItem
            // 
            this.openConsoleWindowToolStripMenuItem.Image = Properties.Resources.console16x16;
            this.openConsoleWindowToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.openConsoleWindowToolStripMenuItem.Name = "openConsoleWindowToolStripMenuItem";
            this.openConsoleWindowToolStripMenuItem.Size = new Size(249, 22);
            this.openConsoleWindowToolStripMenuItem.Text = "Open Console Window";
            this.openConsoleWindowToolStripMenuItem.Click += new EventHandler(this.openConsoleWindowToolStripMenuItem_Click);
            // 
            // openAdminConsoleWindowToolStripMenuItem
            // 
            this.openAdminConsoleWindowToolStripMenuItem.Image = Properties.Resources.consoleAdmin16x16;
            this.openAdminConsoleWindowToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.openAdminConsoleWindowToolStripMenuItem.Name = "openAdminConsoleWindowToolStripMenuItem";
            this.openAdminConsoleWindowToolStripMenuItem.Size = new Size(249, 22);
            this.openAdminConsoleWindowToolStripMenuItem.Text = "Open Admin Console Window";
            this.openAdminConsoleWindowToolStripMenuItem.Click += new EventHandler(this.openAdminConsoleWindowToolStripMenuItem_Click);
            // 
            // openPowershellWindowToolStripMenuItem
            // 
            this.openPowershellWindowToolStripMenuItem.Image = Properties.Resources.console16x16;
            this.openPowershellWindowToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.openPowershellWindowToolStripMenuItem.Name = "openPowershellWindowToolStripMenuItem";
            this.openPowershellWindowToolStripMenuItem.Size = new Size(249, 22);
            this.openPowershellWindowToolStripMenuItem.Text = "Open Powershell Window";
            this.openPowershellWindowToolStripMenuItem.Click += new EventHandler(this.openPowershellWindowToolStripMenuItem_Click);
            // 
            // openPowershellAdminWindowToolStripMenuItem
            // 
            this.openPowershellAdminWindowToolStripMenuItem.Image = Properties.Resources.consoleAdmin16x16;
            this.openPowershellAdminWindowToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.openPowershellAdminWindowToolStripMenuItem.Name = "openPowershellAdminWindowToolStripMenuItem";
            this.openPowershellAdminWindowToolStripMenuItem.Size = new Size(249, 22);
            this.openPowershellAdminWindowToolStripMenuItem.Text = "Open Powershell Admin Window";
            this.openPowershellAdminWindowToolStripMenuItem.Click += new EventHandler(this.openPowershellAdminWindowToolStripMenuItem_Click);
            // 
            // copyPathToClipboardToolStripMenuItem
            // 
            this.copyPathToClipboardToolStripMenuItem.Image = Properties.Resources.clipboard16x16;
            this.copyPathToClipboardToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.copyPathToClipboardToolStripMenuItem.Name = "copyPathToClipboardToolStripMenuItem";
            this.copyPathToClipboardToolStripMenuItem.Size = new Size(249, 22);
            this.copyPathToClipboardToolStripMenuItem.Text = "Copy Path to Clipboard";
            this.copyPathToClipboardToolStripMenuItem.Click += new EventHandler(this.copyPathToClipboardToolStripMenuItem_Click);
            // 
            // exportAllPathsToClipboardToolStripMenuItem
            // 
            this.exportAllPathsToClipboardToolStripMenuItem.Image = Properties.Resources.clipboard16x16;
            this.exportAllPathsToClipboardToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.exportAllPathsToClipboardToolStripMenuItem.Name = "exportAllPathsToClipboardToolStripMenuItem";
            this.exportAllPathsToClipboardToolStripMenuItem.Size = new Size(249, 22);
            this.exportAllPathsToClipboardToolStripMenuItem.Text = "Export All Paths to Clipboard";
            this.exportAllPathsToClipboardToolStripMenuItem.Click += new EventHandler(this.exportAllPathsToClipboardToolStripMenuItem_Click);
            // 
            // pnlFile
            // 
            this.pnlFile.Controls.Add(this.navFile);
            this.pnlFile.Dock = DockStyle.Fill;
            this.pnlFile.Location = new Point(5, 60);
            this.pnlFile.Name = "pnlFile";
            this.pnlFile.Size = new Size(801, 413);
            this.pnlFile.TabIndex = 3;
            // 
            // navFile
            // 
            this.navFile.Button.CloseButtonDisplay = ButtonDisplay.Hide;
            this.navFile.Button.ContextButtonDisplay = ButtonDisplay.Hide;
            this.navFile.Dock = DockStyle.Fill;
            this.navFile.Location = new Point(0, 0);
            this.navFile.Name = "navFile";
            this.navFile.Pages.AddRange(new KryptonPage[] {
                this.pgFile});
            this.navFile.SelectedIndex = 0;
            this.navFile.Size = new Size(801, 413);
            this.navFile.TabIndex = 0;
            this.navFile.Text = "kryptonNavigator1";
            // 
            // pgFile
            // 
            this.pgFile.AutoHiddenSlideSize = new Size(200, 200);
            this.pgFile.Controls.Add(this.txtFile);
            this.pgFile.Flags = 65534;
            this.pgFile.LastVisibleSet = true;
            this.pgFile.MinimumSize = new Size(50, 50);
            this.pgFile.Name = "pgFile";
            this.pgFile.Size = new Size(799, 386);
            this.pgFile.Text = "File";
            this.pgFile.ToolTipTitle = "Page ToolTip";
            this.pgFile.UniqueName = "b3600f7bc1a648898f14cdfc4fa48a75";
            // 
            // txtFile
            // 
            this.txtFile.ContextMenuStrip = this.fileContextMenuStrip;
            this.txtFile.Dock = DockStyle.Fill;
            this.txtFile.Location = new Point(0, 0);
            this.txtFile.Name = "txtFile";
            this.txtFile.Size = new Size(799, 386);
            this.txtFile.TabIndex = 0;
            this.txtFile.TextChanged += new EventHandler(this.txtFile_TextChanged);
            this.txtFile.KeyDown += new KeyEventHandler(this.txtFile_KeyDown);
            // 
            // fileContextMenuStrip
            // 
            this.fileContextMenuStrip.Font = new Font("Segoe UI", 9F);
            this.fileContextMenuStrip.ImageScalingSize = new Size(20, 20);
            this.fileContextMenuStrip.Items.AddRange(new ToolStripItem[] {
                this.copyToolStripMenuItem,
                this.copyAllToolStripMenuItem});
            this.fileContextMenuStrip.Name = "fileContextMenuStrip";
            this.fileContextMenuStrip.Size = new Size(189, 48);
            this.fileContextMenuStrip.Opening += new CancelEventHandler(this.fileContextMenuStrip_Opening);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.Size = new Size(188, 22);
            this.copyToolStripMenuItem.Text = "Copy";
            this.copyToolStripMenuItem.Click += new EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // copyAllToolStripMenuItem
            // 
            this.copyAllToolStripMenuItem.Name = "copyAllToolStripMenuItem";
            this.copyAllToolStripMenuItem.Size = new Size(188, 22);
            this.copyAllToolStripMenuItem.Text = "Copy All to Clipboard";
            this.copyAllToolStripMenuItem.Click += new EventHandler(this.copyAllToolStripMenuItem_Click);
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnSave);
            this.pnlButtons.Controls.Add(this.lblPathHeader);
            this.pnlButtons.Controls.Add(this.lblFilePath);
            this.pnlButtons.Controls.Add(this.lblMatches);
            this.pnlButtons.Controls.Add(this.btnLast);
            this.pnlButtons.Controls.Add(this.btnNext);
            this.pnlButtons.Controls.Add(this.btnPrevious);
            this.pnlButtons.Controls.Add(this.btnFirst);
            this.pnlButtons.Dock = DockStyle.Top;
            this.pnlButtons.Location = new Point(5, 5);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new Size(801, 55);
            this.pnlButtons.TabIndex = 2;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnSave.Location = new Point(757, 6);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(33, 25);
            this.btnSave.TabIndex = 7;
            this.btnSave.Values.Image = Properties.Resources.save;
            this.btnSave.Values.Text = "";
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // lblPathHeader
            // 
            this.lblPathHeader.LabelStyle = LabelStyle.BoldControl;
            this.lblPathHeader.Location = new Point(2, 32);
            this.lblPathHeader.Margin = new Padding(2);
            this.lblPathHeader.Name = "lblPathHeader";
            this.lblPathHeader.Size = new Size(40, 20);
            this.lblPathHeader.TabIndex = 6;
            this.lblPathHeader.Values.Text = "Path:";
            // 
            // lblFilePath
            // 
            this.lblFilePath.ContextMenuStrip = this.contextMenuStrip;
            this.lblFilePath.Location = new Point(44, 31);
            this.lblFilePath.Margin = new Padding(2);
            this.lblFilePath.Name = "lblFilePath";
            this.lblFilePath.Size = new Size(67, 20);
            this.lblFilePath.TabIndex = 5;
            this.lblFilePath.Values.Text = "lblFilePath";
            // 
            // lblMatches
            // 
            this.lblMatches.Location = new Point(227, 11);
            this.lblMatches.Name = "lblMatches";
            this.lblMatches.Size = new Size(91, 20);
            this.lblMatches.TabIndex = 4;
            this.lblMatches.Values.Text = "0 of 0 matches";
            // 
            // btnLast
            // 
            this.btnLast.Location = new Point(183, 6);
            this.btnLast.Name = "btnLast";
            this.btnLast.Size = new Size(40, 25);
            this.btnLast.TabIndex = 3;
            this.btnLast.Values.Image = Properties.Resources.last16x16;
            this.btnLast.Values.Text = "";
            this.btnLast.Click += new EventHandler(this.btnLast_Click);
            // 
            // btnNext
            // 
            this.btnNext.Location = new Point(124, 6);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new Size(40, 25);
            this.btnNext.TabIndex = 2;
            this.btnNext.Values.Image = Properties.Resources.next16x16;
            this.btnNext.Values.Text = "";
            this.btnNext.Click += new EventHandler(this.btnNext_Click);
            // 
            // btnPrevious
            // 
            this.btnPrevious.Location = new Point(64, 6);
            this.btnPrevious.Name = "btnPrevious";
            this.btnPrevious.Size = new Size(40, 25);
            this.btnPrevious.TabIndex = 1;
            this.btnPrevious.Values.Image = Properties.Resources.previous16x16;
            this.btnPrevious.Values.Text = "";
            this.btnPrevious.Click += new EventHandler(this.btnPrevious_Click);
            // 
            // btnFirst
            // 
            this.btnFirst.Location = new Point(6, 6);
            this.btnFirst.Name = "btnFirst";
            this.btnFirst.Size = new Size(40, 25);
            this.btnFirst.TabIndex = 0;
            this.btnFirst.Values.Image = Properties.Resources.first16x16;
            this.btnFirst.Values.Text = "";
            this.btnFirst.Click += new EventHandler(this.btnFirst_Click);
            // 
            // epValidation
            // 
            this.epValidation.ContainerControl = this;
            // 
            // folderDialog
            // 
            this.folderDialog.RootFolder = Environment.SpecialFolder.MyComputer;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1008, 729);
            this.Controls.Add(this.splitFiles);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.pnlTop);
            this.Controls.Add(this.menuBar);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "frmMain";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Code Searcher";
            this.Activated += new EventHandler(this.frmMain_Activated);
            this.FormClosing += new FormClosingEventHandler(this.frmMain_FormClosing);
            this.Load += new EventHandler(this.frmMain_Load);
            this.ResizeEnd += new EventHandler(this.frmMain_ResizeEnd);
            this.SizeChanged += new EventHandler(this.frmMain_SizeChanged);
            this.menuBar.ResumeLayout(false);
            this.menuBar.PerformLayout();
            ((ISupportInitialize)(this.pnlTop)).EndInit();
            this.pnlTop.ResumeLayout(false);
            ((ISupportInitialize)(this.nav)).EndInit();
            this.nav.ResumeLayout(false);
            ((ISupportInitialize)(this.pgSearch)).EndInit();
            this.pgSearch.ResumeLayout(false);
            ((ISupportInitialize)(this.pnlSearchTabLeft)).EndInit();
            this.pnlSearchTabLeft.ResumeLayout(false);
            this.pnlSearchTabLeft.PerformLayout();
            ((ISupportInitialize)(this.cboIndexes)).EndInit();
            ((ISupportInitialize)(this.cboExcludeDirectoryType)).EndInit();
            ((ISupportInitialize)(this.cboExcludeFileType)).EndInit();
            ((ISupportInitialize)(this.cboFileSearchType)).EndInit();
            ((ISupportInitialize)(this.cboSearchType)).EndInit();
            ((ISupportInitialize)(this.cboDirectoriesToExclude)).EndInit();
            ((ISupportInitialize)(this.cboFilesToExclude)).EndInit();
            ((ISupportInitialize)(this.cboFilesToInclude)).EndInit();
            ((ISupportInitialize)(this.cboDirectoriesToSearch)).EndInit();
            ((ISupportInitialize)(this.cboSearchText)).EndInit();
            ((ISupportInitialize)(this.pnlSearchTabRight)).EndInit();
            this.pnlSearchTabRight.ResumeLayout(false);
            this.pnlSearchTabRight.PerformLayout();
            ((ISupportInitialize)(this.pgOptions)).EndInit();
            this.pgOptions.ResumeLayout(false);
            ((ISupportInitialize)(this.pnlOptions)).EndInit();
            this.pnlOptions.ResumeLayout(false);
            ((ISupportInitialize)(this.grpEditors.Panel)).EndInit();
            this.grpEditors.Panel.ResumeLayout(false);
            this.grpEditors.Panel.PerformLayout();
            ((ISupportInitialize)(this.grpEditors)).EndInit();
            this.grpEditors.ResumeLayout(false);
            ((ISupportInitialize)(this.cboDefaultEditor)).EndInit();
            ((ISupportInitialize)(this.grpOtherOptions.Panel)).EndInit();
            this.grpOtherOptions.Panel.ResumeLayout(false);
            this.grpOtherOptions.Panel.PerformLayout();
            ((ISupportInitialize)(this.grpOtherOptions)).EndInit();
            this.grpOtherOptions.ResumeLayout(false);
            ((ISupportInitialize)(this.kryptonGroupBox3.Panel)).EndInit();
            this.kryptonGroupBox3.Panel.ResumeLayout(false);
            this.kryptonGroupBox3.Panel.PerformLayout();
            ((ISupportInitialize)(this.kryptonGroupBox3)).EndInit();
            this.kryptonGroupBox3.ResumeLayout(false);
            ((ISupportInitialize)(this.kryptonGroupBox2.Panel)).EndInit();
            this.kryptonGroupBox2.Panel.ResumeLayout(false);
            this.kryptonGroupBox2.Panel.PerformLayout();
            ((ISupportInitialize)(this.kryptonGroupBox2)).EndInit();
            this.kryptonGroupBox2.ResumeLayout(false);
            ((ISupportInitialize)(this.kryptonGroupBox1.Panel)).EndInit();
            this.kryptonGroupBox1.Panel.ResumeLayout(false);
            this.kryptonGroupBox1.Panel.PerformLayout();
            ((ISupportInitialize)(this.kryptonGroupBox1)).EndInit();
            this.kryptonGroupBox1.ResumeLayout(false);
            this.statusBar.ResumeLayout(false);
            this.statusBar.PerformLayout();
            ((ISupportInitialize)(this.splitFiles.Panel1)).EndInit();
            this.splitFiles.Panel1.ResumeLayout(false);
            ((ISupportInitialize)(this.splitFiles.Panel2)).EndInit();
            this.splitFiles.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.splitFiles)).EndInit();
            this.splitFiles.ResumeLayout(false);
            ((ISupportInitialize)(this.grdFiles)).EndInit();
            this.contextMenuStrip.ResumeLayout(false);
            ((ISupportInitialize)(this.pnlFile)).EndInit();
            this.pnlFile.ResumeLayout(false);
            ((ISupportInitialize)(this.navFile)).EndInit();
            this.navFile.ResumeLayout(false);
            ((ISupportInitialize)(this.pgFile)).EndInit();
            this.pgFile.ResumeLayout(false);
            this.fileContextMenuStrip.ResumeLayout(false);
            ((ISupportInitialize)(this.pnlButtons)).EndInit();
            this.pnlButtons.ResumeLayout(false);
            this.pnlButtons.PerformLayout();
            ((ISupportInitialize)(this.epValidation)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
