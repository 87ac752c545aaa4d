namespace TortaliaSoftware.NetCodeGenerator
{
    partial class frmFillFromDatabase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmFillFromDatabase));
            this.pnlConnection = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.grpConnection = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.btnNewConnection = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.picOk = new System.Windows.Forms.PictureBox();
            this.btnConnect = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.cboConnections = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.lblConnections = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.pnlBottom = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnClearSchemaCache = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnOK = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.split = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.grpTables = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.lstTables = new System.Windows.Forms.CheckedListBox();
            this.pnlTableButtons = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnSelectAllTables = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.grpColumns = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.grid = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.pnlColumnButtons = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnSelectNoneColumns = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnSelectAllColumns = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnSelectNoneTables = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.epValidation = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pnlConnection)).BeginInit();
            this.pnlConnection.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpConnection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpConnection.Panel)).BeginInit();
            this.grpConnection.Panel.SuspendLayout();
            this.grpConnection.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picOk)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboConnections)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlBottom)).BeginInit();
            this.pnlBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.split)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.split.Panel1)).BeginInit();
            this.split.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.split.Panel2)).BeginInit();
            this.split.Panel2.SuspendLayout();
            this.split.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpTables)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpTables.Panel)).BeginInit();
            this.grpTables.Panel.SuspendLayout();
            this.grpTables.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnlTableButtons)).BeginInit();
            this.pnlTableButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpColumns)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpColumns.Panel)).BeginInit();
            this.grpColumns.Panel.SuspendLayout();
            this.grpColumns.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlColumnButtons)).BeginInit();
            this.pnlColumnButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.epValidation)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlConnection
            // 
            this.pnlConnection.Controls.Add(this.grpConnection);
            this.pnlConnection.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlConnection.Location = new System.Drawing.Point(0, 0);
            this.pnlConnection.Name = "pnlConnection";
            this.pnlConnection.Padding = new System.Windows.Forms.Padding(10);
            this.pnlConnection.Size = new System.Drawing.Size(1042, 93);
            this.pnlConnection.TabIndex = 0;
            // 
            // grpConnection
            // 
            this.grpConnection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpConnection.Location = new System.Drawing.Point(10, 10);
            this.grpConnection.Name = "grpConnection";
            // 
            // grpConnection.Panel
            // 
            this.grpConnection.Panel.Controls.Add(this.btnNewConnection);
            this.grpConnection.Panel.Controls.Add(this.picOk);
            this.grpConnection.Panel.Controls.Add(this.btnConnect);
            this.grpConnection.Panel.Controls.Add(this.cboConnections);
            this.grpConnection.Panel.Controls.Add(this.lblConnections);
            this.grpConnection.Size = new System.Drawing.Size(1022, 73);
            this.grpConnection.TabIndex = 0;
            this.grpConnection.Values.Heading = "Connection";
            // 
            // btnNewConnection
            // 
            this.btnNewConnection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNewConnection.Location = new System.Drawing.Point(881, 9);
            this.btnNewConnection.Name = "btnNewConnection";
            this.btnNewConnection.Size = new System.Drawing.Size(127, 28);
            this.btnNewConnection.TabIndex = 5;
            this.btnNewConnection.Values.Image = global::TortaliaSoftware.NetCodeGenerator.Properties.Resources.data_new;
            this.btnNewConnection.Values.Text = "New Connection";
            this.btnNewConnection.Click += new System.EventHandler(this.btnNewConnection_Click);
            // 
            // picOk
            // 
            this.picOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.picOk.BackColor = System.Drawing.Color.Transparent;
            this.picOk.Image = global::TortaliaSoftware.NetCodeGenerator.Properties.Resources.ok;
            this.picOk.Location = new System.Drawing.Point(761, 12);
            this.picOk.Name = "picOk";
            this.picOk.Size = new System.Drawing.Size(18, 23);
            this.picOk.TabIndex = 4;
            this.picOk.TabStop = false;
            this.picOk.Visible = false;
            // 
            // btnConnect
            // 
            this.btnConnect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnConnect.Location = new System.Drawing.Point(785, 9);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(90, 28);
            this.btnConnect.TabIndex = 2;
            this.btnConnect.Values.Image = global::TortaliaSoftware.NetCodeGenerator.Properties.Resources.database_connect;
            this.btnConnect.Values.Text = "Connect";
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // cboConnections
            // 
            this.cboConnections.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cboConnections.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboConnections.DropDownWidth = 388;
            this.cboConnections.IntegralHeight = false;
            this.cboConnections.Location = new System.Drawing.Point(96, 11);
            this.cboConnections.Name = "cboConnections";
            this.cboConnections.Size = new System.Drawing.Size(659, 21);
            this.cboConnections.StateCommon.ComboBox.Content.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.cboConnections.TabIndex = 1;
            // 
            // lblConnections
            // 
            this.lblConnections.Location = new System.Drawing.Point(13, 12);
            this.lblConnections.Name = "lblConnections";
            this.lblConnections.Size = new System.Drawing.Size(78, 20);
            this.lblConnections.TabIndex = 0;
            this.lblConnections.Values.Text = "Connections";
            // 
            // pnlBottom
            // 
            this.pnlBottom.Controls.Add(this.btnClearSchemaCache);
            this.pnlBottom.Controls.Add(this.btnCancel);
            this.pnlBottom.Controls.Add(this.btnOK);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 634);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(1042, 55);
            this.pnlBottom.TabIndex = 1;
            // 
            // btnClearSchemaCache
            // 
            this.btnClearSchemaCache.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClearSchemaCache.Location = new System.Drawing.Point(879, 14);
            this.btnClearSchemaCache.Name = "btnClearSchemaCache";
            this.btnClearSchemaCache.Size = new System.Drawing.Size(151, 29);
            this.btnClearSchemaCache.TabIndex = 2;
            this.btnClearSchemaCache.Values.Image = global::TortaliaSoftware.NetCodeGenerator.Properties.Resources.clear;
            this.btnClearSchemaCache.Values.Text = "Clear Schema Cache";
            this.btnClearSchemaCache.Click += new System.EventHandler(this.btnClearSchemaCache_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(108, 14);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 29);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Values.Image = global::TortaliaSoftware.NetCodeGenerator.Properties.Resources.Exit16x16;
            this.btnCancel.Values.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(12, 14);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(90, 29);
            this.btnOK.TabIndex = 0;
            this.btnOK.Values.Image = global::TortaliaSoftware.NetCodeGenerator.Properties.Resources.button_ok;
            this.btnOK.Values.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // split
            // 
            this.split.Cursor = System.Windows.Forms.Cursors.Default;
            this.split.Dock = System.Windows.Forms.DockStyle.Fill;
            this.split.Location = new System.Drawing.Point(0, 93);
            this.split.Name = "split";
            // 
            // split.Panel1
            // 
            this.split.Panel1.Controls.Add(this.grpTables);
            this.split.Panel1.Padding = new System.Windows.Forms.Padding(10);
            // 
            // split.Panel2
            // 
            this.split.Panel2.Controls.Add(this.grpColumns);
            this.split.Panel2.Padding = new System.Windows.Forms.Padding(10);
            this.split.Size = new System.Drawing.Size(1042, 541);
            this.split.SplitterDistance = 346;
            this.split.TabIndex = 2;
            // 
            // grpTables
            // 
            this.grpTables.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpTables.Location = new System.Drawing.Point(10, 10);
            this.grpTables.Name = "grpTables";
            // 
            // grpTables.Panel
            // 
            this.grpTables.Panel.Controls.Add(this.lstTables);
            this.grpTables.Panel.Controls.Add(this.pnlTableButtons);
            this.grpTables.Panel.Padding = new System.Windows.Forms.Padding(10);
            this.grpTables.Size = new System.Drawing.Size(326, 521);
            this.grpTables.TabIndex = 0;
            this.grpTables.Values.Heading = "Tables";
            // 
            // lstTables
            // 
            this.lstTables.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstTables.FormattingEnabled = true;
            this.lstTables.Location = new System.Drawing.Point(10, 10);
            this.lstTables.Name = "lstTables";
            this.lstTables.Size = new System.Drawing.Size(302, 426);
            this.lstTables.TabIndex = 1;
            this.lstTables.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lstTables_ItemCheck);
            this.lstTables.SelectedIndexChanged += new System.EventHandler(this.lstTables_SelectedIndexChanged);
            // 
            // pnlTableButtons
            // 
            this.pnlTableButtons.Controls.Add(this.btnSelectAllTables);
            this.pnlTableButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlTableButtons.Location = new System.Drawing.Point(10, 436);
            this.pnlTableButtons.Name = "pnlTableButtons";
            this.pnlTableButtons.Size = new System.Drawing.Size(302, 51);
            this.pnlTableButtons.TabIndex = 0;
            // 
            // btnSelectAllTables
            // 
            this.btnSelectAllTables.Location = new System.Drawing.Point(3, 13);
            this.btnSelectAllTables.Name = "btnSelectAllTables";
            this.btnSelectAllTables.Size = new System.Drawing.Size(90, 25);
            this.btnSelectAllTables.TabIndex = 0;
            this.btnSelectAllTables.Values.Image = global::TortaliaSoftware.NetCodeGenerator.Properties.Resources.SelectAll;
            this.btnSelectAllTables.Values.Text = "Select All";
            this.btnSelectAllTables.Click += new System.EventHandler(this.btnSelectAllTables_Click);
            // 
            // grpColumns
            // 
            this.grpColumns.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpColumns.Location = new System.Drawing.Point(10, 10);
            this.grpColumns.Name = "grpColumns";
            // 
            // grpColumns.Panel
            // 
            this.grpColumns.Panel.Controls.Add(this.grid);
            this.grpColumns.Panel.Controls.Add(this.pnlColumnButtons);
            this.grpColumns.Panel.Padding = new System.Windows.Forms.Padding(10);
            this.grpColumns.Size = new System.Drawing.Size(671, 521);
            this.grpColumns.TabIndex = 0;
            this.grpColumns.Values.Heading = "Columns";
            // 
            // grid
            // 
            this.grid.AllowUserToAddRows = false;
            this.grid.AllowUserToDeleteRows = false;
            this.grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.Location = new System.Drawing.Point(10, 10);
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(647, 426);
            this.grid.TabIndex = 1;
            this.grid.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.grid_CellPainting);
            this.grid.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.grid_DataError);
            this.grid.RowLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_RowLeave);
            // 
            // pnlColumnButtons
            // 
            this.pnlColumnButtons.Controls.Add(this.btnSelectNoneColumns);
            this.pnlColumnButtons.Controls.Add(this.btnSelectAllColumns);
            this.pnlColumnButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlColumnButtons.Location = new System.Drawing.Point(10, 436);
            this.pnlColumnButtons.Name = "pnlColumnButtons";
            this.pnlColumnButtons.Size = new System.Drawing.Size(647, 51);
            this.pnlColumnButtons.TabIndex = 0;
            // 
            // btnSelectNoneColumns
            // 
            this.btnSelectNoneColumns.Location = new System.Drawing.Point(118, 13);
            this.btnSelectNoneColumns.Name = "btnSelectNoneColumns";
            this.btnSelectNoneColumns.Size = new System.Drawing.Size(96, 25);
            this.btnSelectNoneColumns.TabIndex = 2;
            this.btnSelectNoneColumns.Values.Image = global::TortaliaSoftware.NetCodeGenerator.Properties.Resources.SelectNone;
            this.btnSelectNoneColumns.Values.Text = "Select None";
            this.btnSelectNoneColumns.Click += new System.EventHandler(this.btnSelectNoneColumns_Click);
            // 
            // btnSelectAllColumns
            // 
            this.btnSelectAllColumns.Location = new System.Drawing.Point(13, 13);
            this.btnSelectAllColumns.Name = "btnSelectAllColumns";
            this.btnSelectAllColumns.Size = new System.Drawing.Size(90, 25);
            this.btnSelectAllColumns.TabIndex = 1;
            this.btnSelectAllColumns.Values.Image = global::TortaliaSoftware.NetCodeGenerator.Properties.Resources.SelectAll;
            this.btnSelectAllColumns.Values.Text = "Select All";
            this.btnSelectAllColumns.Click += new System.EventHandler(this.btnSelectAllColumns_Click);
            // 
            // btnSelectNoneTables
            // 
            this.btnSelectNoneTables.Location = new System.Drawing.Point(121, 574);
            this.btnSelectNoneTables.Name = "btnSelectNoneTables";
            this.btnSelectNoneTables.Size = new System.Drawing.Size(96, 25);
            this.btnSelectNoneTables.TabIndex = 1;
            this.btnSelectNoneTables.Values.Image = global::TortaliaSoftware.NetCodeGenerator.Properties.Resources.SelectNone;
            this.btnSelectNoneTables.Values.Text = "Select None";
            this.btnSelectNoneTables.Click += new System.EventHandler(this.btnSelectNoneTables_Click);
            // 
            // epValidation
            // 
            this.epValidation.ContainerControl = this;
            // 
            // frmFillFromDatabase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1042, 689);
            this.Controls.Add(this.btnSelectNoneTables);
            this.Controls.Add(this.split);
            this.Controls.Add(this.pnlBottom);
            this.Controls.Add(this.pnlConnection);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmFillFromDatabase";
            this.Text = "Fill From Database";
            this.Load += new System.EventHandler(this.frmFillFromDatabase_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pnlConnection)).EndInit();
            this.pnlConnection.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grpConnection.Panel)).EndInit();
            this.grpConnection.Panel.ResumeLayout(false);
            this.grpConnection.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpConnection)).EndInit();
            this.grpConnection.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picOk)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboConnections)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlBottom)).EndInit();
            this.pnlBottom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.split.Panel1)).EndInit();
            this.split.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.split.Panel2)).EndInit();
            this.split.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.split)).EndInit();
            this.split.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grpTables.Panel)).EndInit();
            this.grpTables.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grpTables)).EndInit();
            this.grpTables.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pnlTableButtons)).EndInit();
            this.pnlTableButtons.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grpColumns.Panel)).EndInit();
            this.grpColumns.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grpColumns)).EndInit();
            this.grpColumns.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlColumnButtons)).EndInit();
            this.pnlColumnButtons.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.epValidation)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlConnection;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox grpConnection;
        private System.Windows.Forms.PictureBox picOk;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnConnect;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cboConnections;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblConnections;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnNewConnection;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlBottom;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnCancel;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnOK;
        private ComponentFactory.Krypton.Toolkit.KryptonSplitContainer split;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox grpTables;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlTableButtons;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnSelectNoneTables;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnSelectAllTables;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox grpColumns;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView grid;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlColumnButtons;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnSelectNoneColumns;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnSelectAllColumns;
        private System.Windows.Forms.ErrorProvider epValidation;
        private System.Windows.Forms.CheckedListBox lstTables;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnClearSchemaCache;
    }
}
