namespace TortaliaSoftware.EasyDatabaseCreator
{
    partial class frmEditIndexes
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEditIndexes));
            this.pnlButtons = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnOK = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.splitEditIndexes = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.grpIndexes = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.lstIndexes = new ComponentFactory.Krypton.Toolkit.KryptonListBox();
            this.grpIndex = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.pnlGrid = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.grid = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.pnlIndex = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.chkIsUnique = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.txtWhereClause = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.txtIndexName = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lblIndexName = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pnlButtons)).BeginInit();
            this.pnlButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitEditIndexes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitEditIndexes.Panel1)).BeginInit();
            this.splitEditIndexes.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitEditIndexes.Panel2)).BeginInit();
            this.splitEditIndexes.Panel2.SuspendLayout();
            this.splitEditIndexes.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpIndexes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpIndexes.Panel)).BeginInit();
            this.grpIndexes.Panel.SuspendLayout();
            this.grpIndexes.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpIndex)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpIndex.Panel)).BeginInit();
            this.grpIndex.Panel.SuspendLayout();
            this.grpIndex.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnlGrid)).BeginInit();
            this.pnlGrid.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlIndex)).BeginInit();
            this.pnlIndex.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnOK);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Location = new System.Drawing.Point(0, 586);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(1192, 55);
            this.pnlButtons.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(12, 10);
            this.btnOK.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(91, 34);
            this.btnOK.TabIndex = 3;
            this.btnOK.Values.Image = global::TortaliaSoftware.EasyDatabaseCreator.Properties.Resources.button_ok;
            this.btnOK.Values.Text = "&OK";
            // 
            // splitEditIndexes
            // 
            this.splitEditIndexes.Cursor = System.Windows.Forms.Cursors.Default;
            this.splitEditIndexes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitEditIndexes.Location = new System.Drawing.Point(0, 0);
            this.splitEditIndexes.Name = "splitEditIndexes";
            // 
            // splitEditIndexes.Panel1
            // 
            this.splitEditIndexes.Panel1.Controls.Add(this.grpIndexes);
            this.splitEditIndexes.Panel1.Padding = new System.Windows.Forms.Padding(10);
            // 
            // splitEditIndexes.Panel2
            // 
            this.splitEditIndexes.Panel2.Controls.Add(this.grpIndex);
            this.splitEditIndexes.Panel2.Padding = new System.Windows.Forms.Padding(10);
            this.splitEditIndexes.Size = new System.Drawing.Size(1192, 586);
            this.splitEditIndexes.SplitterDistance = 389;
            this.splitEditIndexes.TabIndex = 2;
            // 
            // grpIndexes
            // 
            this.grpIndexes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpIndexes.Location = new System.Drawing.Point(10, 10);
            this.grpIndexes.Name = "grpIndexes";
            // 
            // grpIndexes.Panel
            // 
            this.grpIndexes.Panel.Controls.Add(this.lstIndexes);
            this.grpIndexes.Panel.Padding = new System.Windows.Forms.Padding(10);
            this.grpIndexes.Size = new System.Drawing.Size(369, 566);
            this.grpIndexes.TabIndex = 0;
            this.grpIndexes.Values.Heading = "Indexes";
            // 
            // lstIndexes
            // 
            this.lstIndexes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstIndexes.Location = new System.Drawing.Point(10, 10);
            this.lstIndexes.Name = "lstIndexes";
            this.lstIndexes.Size = new System.Drawing.Size(345, 518);
            this.lstIndexes.TabIndex = 0;
            this.lstIndexes.SelectedIndexChanged += new System.EventHandler(this.lstIndexes_SelectedIndexChanged);
            // 
            // grpIndex
            // 
            this.grpIndex.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpIndex.Location = new System.Drawing.Point(10, 10);
            this.grpIndex.Name = "grpIndex";
            // 
            // grpIndex.Panel
            // 
            this.grpIndex.Panel.Controls.Add(this.pnlGrid);
            this.grpIndex.Panel.Controls.Add(this.pnlIndex);
            this.grpIndex.Panel.Padding = new System.Windows.Forms.Padding(10);
            this.grpIndex.Size = new System.Drawing.Size(778, 566);
            this.grpIndex.TabIndex = 0;
            this.grpIndex.Values.Heading = "Index";
            // 
            // pnlGrid
            // 
            this.pnlGrid.Controls.Add(this.grid);
            this.pnlGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlGrid.Location = new System.Drawing.Point(10, 131);
            this.pnlGrid.Name = "pnlGrid";
            this.pnlGrid.Size = new System.Drawing.Size(754, 397);
            this.pnlGrid.TabIndex = 1;
            // 
            // grid
            // 
            this.grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.Location = new System.Drawing.Point(0, 0);
            this.grid.Name = "grid";
            this.grid.RowTemplate.Height = 24;
            this.grid.Size = new System.Drawing.Size(754, 397);
            this.grid.TabIndex = 0;
            this.grid.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_CellValueChanged);
            this.grid.RowLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_RowLeave);
            this.grid.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.grid_UserDeletingRow);
            // 
            // pnlIndex
            // 
            this.pnlIndex.Controls.Add(this.chkIsUnique);
            this.pnlIndex.Controls.Add(this.txtWhereClause);
            this.pnlIndex.Controls.Add(this.txtIndexName);
            this.pnlIndex.Controls.Add(this.kryptonLabel3);
            this.pnlIndex.Controls.Add(this.kryptonLabel2);
            this.pnlIndex.Controls.Add(this.lblIndexName);
            this.pnlIndex.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlIndex.Location = new System.Drawing.Point(10, 10);
            this.pnlIndex.Name = "pnlIndex";
            this.pnlIndex.Size = new System.Drawing.Size(754, 121);
            this.pnlIndex.TabIndex = 0;
            // 
            // chkIsUnique
            // 
            this.chkIsUnique.Location = new System.Drawing.Point(128, 80);
            this.chkIsUnique.Name = "chkIsUnique";
            this.chkIsUnique.Size = new System.Drawing.Size(19, 13);
            this.chkIsUnique.TabIndex = 5;
            this.chkIsUnique.Values.Text = "";
            this.chkIsUnique.CheckedChanged += new System.EventHandler(this.chkIsUnique_CheckedChanged);
            // 
            // txtWhereClause
            // 
            this.txtWhereClause.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtWhereClause.Location = new System.Drawing.Point(128, 42);
            this.txtWhereClause.Name = "txtWhereClause";
            this.txtWhereClause.Size = new System.Drawing.Size(607, 27);
            this.txtWhereClause.TabIndex = 4;
            this.txtWhereClause.TextChanged += new System.EventHandler(this.txtWhereClause_TextChanged);
            // 
            // txtIndexName
            // 
            this.txtIndexName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtIndexName.Location = new System.Drawing.Point(128, 9);
            this.txtIndexName.Name = "txtIndexName";
            this.txtIndexName.Size = new System.Drawing.Size(607, 27);
            this.txtIndexName.TabIndex = 3;
            this.txtIndexName.Leave += new System.EventHandler(this.txtIndexName_Leave);
            // 
            // kryptonLabel3
            // 
            this.kryptonLabel3.Location = new System.Drawing.Point(19, 72);
            this.kryptonLabel3.Name = "kryptonLabel3";
            this.kryptonLabel3.Size = new System.Drawing.Size(61, 24);
            this.kryptonLabel3.TabIndex = 2;
            this.kryptonLabel3.Values.Text = "Unique";
            // 
            // kryptonLabel2
            // 
            this.kryptonLabel2.Location = new System.Drawing.Point(19, 42);
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.Size = new System.Drawing.Size(105, 24);
            this.kryptonLabel2.TabIndex = 1;
            this.kryptonLabel2.Values.Text = "Where Clause";
            // 
            // lblIndexName
            // 
            this.lblIndexName.Location = new System.Drawing.Point(19, 12);
            this.lblIndexName.Name = "lblIndexName";
            this.lblIndexName.Size = new System.Drawing.Size(94, 24);
            this.lblIndexName.TabIndex = 0;
            this.lblIndexName.Values.Text = "Index Name";
            // 
            // frmEditIndexes
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1192, 641);
            this.Controls.Add(this.splitEditIndexes);
            this.Controls.Add(this.pnlButtons);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmEditIndexes";
            this.Text = "Edit Indexes";
            this.Load += new System.EventHandler(this.frmEditIndexes_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pnlButtons)).EndInit();
            this.pnlButtons.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitEditIndexes.Panel1)).EndInit();
            this.splitEditIndexes.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitEditIndexes.Panel2)).EndInit();
            this.splitEditIndexes.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitEditIndexes)).EndInit();
            this.splitEditIndexes.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grpIndexes.Panel)).EndInit();
            this.grpIndexes.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grpIndexes)).EndInit();
            this.grpIndexes.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grpIndex.Panel)).EndInit();
            this.grpIndex.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grpIndex)).EndInit();
            this.grpIndex.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pnlGrid)).EndInit();
            this.pnlGrid.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlIndex)).EndInit();
            this.pnlIndex.ResumeLayout(false);
            this.pnlIndex.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion


        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlButtons;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnOK;
        private ComponentFactory.Krypton.Toolkit.KryptonSplitContainer splitEditIndexes;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox grpIndexes;
        private ComponentFactory.Krypton.Toolkit.KryptonListBox lstIndexes;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox grpIndex;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlGrid;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView grid;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlIndex;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chkIsUnique;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtWhereClause;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtIndexName;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel3;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel2;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblIndexName;
    }
}
