namespace TortaliaSoftware.EasyDatabaseCreator
{
    partial class frmMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pnlCommands = new System.Windows.Forms.FlowLayoutPanel();
            this.btnNew = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnOpen = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnOpenDatabase = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnSave = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnSaveAs = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnEditIndexes = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnOptions = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.splitMain = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.grpTables = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.lstTables = new ComponentFactory.Krypton.Toolkit.KryptonListBox();
            this.grpFields = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.gridFields = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.grpIndexes = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.lstIndexes = new ComponentFactory.Krypton.Toolkit.KryptonListBox();
            this.pnlCommands.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlCommands
            // 
            this.pnlCommands.Controls.Add(this.btnNew);
            this.pnlCommands.Controls.Add(this.btnOpen);
            this.pnlCommands.Controls.Add(this.btnOpenDatabase);
            this.pnlCommands.Controls.Add(this.btnSave);
            this.pnlCommands.Controls.Add(this.btnSaveAs);
            this.pnlCommands.Controls.Add(this.btnEditIndexes);
            this.pnlCommands.Controls.Add(this.btnOptions);
            this.pnlCommands.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlCommands.Name = "pnlCommands";
            this.pnlCommands.Padding = new System.Windows.Forms.Padding(4);
            this.pnlCommands.Size = new System.Drawing.Size(800, 44);
            // 
            // btnNew
            // 
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(100, 30);
            this.btnNew.Values.Text = "New Project";
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
            // 
            // btnOpen
            // 
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new System.Drawing.Size(100, 30);
            this.btnOpen.Values.Text = "Open Project";
            this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
            // 
            // btnOpenDatabase
            // 
            this.btnOpenDatabase.Name = "btnOpenDatabase";
            this.btnOpenDatabase.Size = new System.Drawing.Size(110, 30);
            this.btnOpenDatabase.Values.Text = "Open Database";
            this.btnOpenDatabase.Click += new System.EventHandler(this.btnOpenDatabase_Click);
            // 
            // btnSave
            // 
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(80, 30);
            this.btnSave.Values.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnSaveAs
            // 
            this.btnSaveAs.Name = "btnSaveAs";
            this.btnSaveAs.Size = new System.Drawing.Size(80, 30);
            this.btnSaveAs.Values.Text = "Save As";
            this.btnSaveAs.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnEditIndexes
            // 
            this.btnEditIndexes.Name = "btnEditIndexes";
            this.btnEditIndexes.Size = new System.Drawing.Size(100, 30);
            this.btnEditIndexes.Values.Text = "Edit Indexes";
            this.btnEditIndexes.Click += new System.EventHandler(this.btnEditIndexes_Click);
            // 
            // btnOptions
            // 
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(80, 30);
            this.btnOptions.Values.Text = "Options";
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // splitMain
            // 
            this.splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitMain.Name = "splitMain";
            this.splitMain.Size = new System.Drawing.Size(800, 456);
            this.splitMain.SplitterDistance = 220;
            this.splitMain.Panel1.Controls.Add(this.grpTables);
            this.splitMain.Panel2.Controls.Add(this.grpFields);
            this.splitMain.Panel2.Controls.Add(this.grpIndexes);
            // 
            // grpTables
            // 
            this.grpTables.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpTables.Name = "grpTables";
            this.grpTables.Values.Heading = "Tables";
            this.grpTables.Panel.Controls.Add(this.lstTables);
            // 
            // lstTables
            // 
            this.lstTables.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstTables.IntegralHeight = false;
            this.lstTables.Name = "lstTables";
            this.lstTables.SelectedIndexChanged += new System.EventHandler(this.lstTables_SelectedIndexChanged);
            // 
            // grpFields
            // 
            this.grpFields.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpFields.Name = "grpFields";
            this.grpFields.Values.Heading = "Fields";
            this.grpFields.Panel.Controls.Add(this.gridFields);
            // 
            // gridFields
            // 
            this.gridFields.AllowUserToAddRows = false;
            this.gridFields.AllowUserToDeleteRows = false;
            this.gridFields.AutoGenerateColumns = false;
            this.gridFields.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.gridFields.Columns.Add(new System.Windows.Forms.DataGridViewTextBoxColumn { Name = "colColumnName", HeaderText = "Column", DataPropertyName = "ColumnName" });
            this.gridFields.Columns.Add(new System.Windows.Forms.DataGridViewTextBoxColumn { Name = "colDatabaseType", HeaderText = "Type", DataPropertyName = "DatabaseType" });
            this.gridFields.Columns.Add(new System.Windows.Forms.DataGridViewTextBoxColumn { Name = "colLength", HeaderText = "Length", DataPropertyName = "Length" });
            this.gridFields.Columns.Add(new System.Windows.Forms.DataGridViewCheckBoxColumn { Name = "colAllowDbNull", HeaderText = "Allow Null", DataPropertyName = "AllowDbNull" });
            this.gridFields.Columns.Add(new System.Windows.Forms.DataGridViewCheckBoxColumn { Name = "colIsPrimaryKey", HeaderText = "Primary Key", DataPropertyName = "IsPrimaryKey" });
            this.gridFields.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridFields.Name = "gridFields";
            this.gridFields.ReadOnly = true;
            this.gridFields.RowHeadersVisible = false;
            // 
            // grpIndexes
            // 
            this.grpIndexes.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.grpIndexes.Name = "grpIndexes";
            this.grpIndexes.Size = new System.Drawing.Size(576, 130);
            this.grpIndexes.Values.Heading = "Indexes";
            this.grpIndexes.Panel.Controls.Add(this.lstIndexes);
            // 
            // lstIndexes
            // 
            this.lstIndexes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstIndexes.IntegralHeight = false;
            this.lstIndexes.Name = "lstIndexes";
            this.lstIndexes.DoubleClick += new System.EventHandler(this.btnEditIndexes_Click);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 500);
            this.Controls.Add(this.splitMain);
            this.Controls.Add(this.pnlCommands);
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Easy Database Creator";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.pnlCommands.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.FlowLayoutPanel pnlCommands;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnNew;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnOpen;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnOpenDatabase;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnSave;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnSaveAs;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnEditIndexes;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnOptions;
        private ComponentFactory.Krypton.Toolkit.KryptonSplitContainer splitMain;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox grpTables;
        private ComponentFactory.Krypton.Toolkit.KryptonListBox lstTables;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox grpFields;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView gridFields;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox grpIndexes;
        private ComponentFactory.Krypton.Toolkit.KryptonListBox lstIndexes;
    }
}
