namespace TortaliaSoftware.EasyDatabaseCreator
{
    partial class frmDashboard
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDashboard));
            this.tblPanel = new System.Windows.Forms.TableLayoutPanel();
            this.pnlNewProject = new System.Windows.Forms.Panel();
            this.btnNewProject = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.pnlOpenProject = new System.Windows.Forms.Panel();
            this.pnlRecent = new System.Windows.Forms.Panel();
            this.grpRecent = new System.Windows.Forms.GroupBox();
            this.pnlRecentList = new System.Windows.Forms.Panel();
            this.lstRecentProjects = new System.Windows.Forms.ListBox();
            this.pnlRecentButtons = new System.Windows.Forms.Panel();
            this.btnOpenOtherProject = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnOpenRecentProject = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.pnlOpenDatabase = new System.Windows.Forms.Panel();
            this.grpRecentDatabase = new System.Windows.Forms.GroupBox();
            this.lstRecentDatabases = new System.Windows.Forms.ListBox();
            this.pnlDatabaseButtons = new System.Windows.Forms.Panel();
            this.btnOpenOtherDatabase = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnOpenRecentDatabase = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.tblPanel.SuspendLayout();
            this.pnlNewProject.SuspendLayout();
            this.pnlOpenProject.SuspendLayout();
            this.pnlRecent.SuspendLayout();
            this.grpRecent.SuspendLayout();
            this.pnlRecentList.SuspendLayout();
            this.pnlRecentButtons.SuspendLayout();
            this.pnlOpenDatabase.SuspendLayout();
            this.grpRecentDatabase.SuspendLayout();
            this.pnlDatabaseButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // tblPanel
            // 
            this.tblPanel.ColumnCount = 3;
            this.tblPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 150F));
            this.tblPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblPanel.Controls.Add(this.pnlNewProject, 0, 0);
            this.tblPanel.Controls.Add(this.pnlOpenProject, 1, 0);
            this.tblPanel.Controls.Add(this.pnlOpenDatabase, 2, 0);
            this.tblPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblPanel.Location = new System.Drawing.Point(0, 0);
            this.tblPanel.Name = "tblPanel";
            this.tblPanel.RowCount = 1;
            this.tblPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblPanel.Size = new System.Drawing.Size(798, 419);
            this.tblPanel.TabIndex = 0;
            // 
            // pnlNewProject
            // 
            this.pnlNewProject.Controls.Add(this.btnNewProject);
            this.pnlNewProject.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlNewProject.Location = new System.Drawing.Point(3, 3);
            this.pnlNewProject.Name = "pnlNewProject";
            this.pnlNewProject.Size = new System.Drawing.Size(144, 413);
            this.pnlNewProject.TabIndex = 0;
            // 
            // btnNewProject
            // 
            this.btnNewProject.Location = new System.Drawing.Point(9, 156);
            this.btnNewProject.Name = "btnNewProject";
            this.btnNewProject.Size = new System.Drawing.Size(116, 46);
            this.btnNewProject.TabIndex = 1;
            this.btnNewProject.Values.Image = global::TortaliaSoftware.EasyDatabaseCreator.Properties.Resources.NewDocument32x32;
            this.btnNewProject.Values.Text = "New Project";
            this.btnNewProject.Click += new System.EventHandler(this.btnNewProject_Click);
            // 
            // pnlOpenProject
            // 
            this.pnlOpenProject.Controls.Add(this.pnlRecent);
            this.pnlOpenProject.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlOpenProject.Location = new System.Drawing.Point(153, 3);
            this.pnlOpenProject.Name = "pnlOpenProject";
            this.pnlOpenProject.Padding = new System.Windows.Forms.Padding(10);
            this.pnlOpenProject.Size = new System.Drawing.Size(318, 413);
            this.pnlOpenProject.TabIndex = 1;
            // 
            // pnlRecent
            // 
            this.pnlRecent.Controls.Add(this.grpRecent);
            this.pnlRecent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlRecent.Location = new System.Drawing.Point(10, 10);
            this.pnlRecent.Name = "pnlRecent";
            this.pnlRecent.Size = new System.Drawing.Size(298, 393);
            this.pnlRecent.TabIndex = 2;
            // 
            // grpRecent
            // 
            this.grpRecent.Controls.Add(this.pnlRecentList);
            this.grpRecent.Controls.Add(this.pnlRecentButtons);
            this.grpRecent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpRecent.Location = new System.Drawing.Point(0, 0);
            this.grpRecent.Name = "grpRecent";
            this.grpRecent.Padding = new System.Windows.Forms.Padding(10);
            this.grpRecent.Size = new System.Drawing.Size(298, 393);
            this.grpRecent.TabIndex = 0;
            this.grpRecent.TabStop = false;
            this.grpRecent.Text = "Recent Projects";
            // 
            // pnlRecentList
            // 
            this.pnlRecentList.Controls.Add(this.lstRecentProjects);
            this.pnlRecentList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlRecentList.Location = new System.Drawing.Point(10, 23);
            this.pnlRecentList.Name = "pnlRecentList";
            this.pnlRecentList.Size = new System.Drawing.Size(278, 307);
            this.pnlRecentList.TabIndex = 1;
            // 
            // lstRecentProjects
            // 
            this.lstRecentProjects.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstRecentProjects.FormattingEnabled = true;
            this.lstRecentProjects.Location = new System.Drawing.Point(0, 0);
            this.lstRecentProjects.Name = "lstRecentProjects";
            this.lstRecentProjects.Size = new System.Drawing.Size(278, 307);
            this.lstRecentProjects.TabIndex = 0;
            this.lstRecentProjects.SelectedIndexChanged += new System.EventHandler(this.lstRecentProjects_SelectedIndexChanged);
            this.lstRecentProjects.DoubleClick += new System.EventHandler(this.lstRecentProjects_DoubleClick);
            // 
            // pnlRecentButtons
            // 
            this.pnlRecentButtons.Controls.Add(this.btnOpenOtherProject);
            this.pnlRecentButtons.Controls.Add(this.btnOpenRecentProject);
            this.pnlRecentButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlRecentButtons.Location = new System.Drawing.Point(10, 330);
            this.pnlRecentButtons.Name = "pnlRecentButtons";
            this.pnlRecentButtons.Size = new System.Drawing.Size(278, 53);
            this.pnlRecentButtons.TabIndex = 0;
            // 
            // btnOpenOtherProject
            // 
            this.btnOpenOtherProject.Location = new System.Drawing.Point(136, 6);
            this.btnOpenOtherProject.Name = "btnOpenOtherProject";
            this.btnOpenOtherProject.Size = new System.Drawing.Size(128, 38);
            this.btnOpenOtherProject.TabIndex = 2;
            this.btnOpenOtherProject.Values.Image = global::TortaliaSoftware.EasyDatabaseCreator.Properties.Resources.OpenDocument32x32;
            this.btnOpenOtherProject.Values.Text = "Open Other";
            this.btnOpenOtherProject.Click += new System.EventHandler(this.btnOpenOtherProject_Click);
            // 
            // btnOpenRecentProject
            // 
            this.btnOpenRecentProject.Enabled = false;
            this.btnOpenRecentProject.Location = new System.Drawing.Point(3, 6);
            this.btnOpenRecentProject.Name = "btnOpenRecentProject";
            this.btnOpenRecentProject.Size = new System.Drawing.Size(127, 38);
            this.btnOpenRecentProject.TabIndex = 1;
            this.btnOpenRecentProject.Values.Image = global::TortaliaSoftware.EasyDatabaseCreator.Properties.Resources.OpenDocument32x32;
            this.btnOpenRecentProject.Values.Text = "Open Recent";
            this.btnOpenRecentProject.Click += new System.EventHandler(this.btnOpenRecentProject_Click);
            // 
            // pnlOpenDatabase
            // 
            this.pnlOpenDatabase.Controls.Add(this.grpRecentDatabase);
            this.pnlOpenDatabase.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlOpenDatabase.Location = new System.Drawing.Point(477, 3);
            this.pnlOpenDatabase.Name = "pnlOpenDatabase";
            this.pnlOpenDatabase.Padding = new System.Windows.Forms.Padding(10);
            this.pnlOpenDatabase.Size = new System.Drawing.Size(318, 413);
            this.pnlOpenDatabase.TabIndex = 2;
            // 
            // grpRecentDatabase
            // 
            this.grpRecentDatabase.Controls.Add(this.lstRecentDatabases);
            this.grpRecentDatabase.Controls.Add(this.pnlDatabaseButtons);
            this.grpRecentDatabase.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpRecentDatabase.Location = new System.Drawing.Point(10, 10);
            this.grpRecentDatabase.Name = "grpRecentDatabase";
            this.grpRecentDatabase.Padding = new System.Windows.Forms.Padding(10);
            this.grpRecentDatabase.Size = new System.Drawing.Size(298, 393);
            this.grpRecentDatabase.TabIndex = 0;
            this.grpRecentDatabase.TabStop = false;
            this.grpRecentDatabase.Text = "Recent Databases";
            // 
            // lstRecentDatabases
            // 
            this.lstRecentDatabases.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstRecentDatabases.FormattingEnabled = true;
            this.lstRecentDatabases.Location = new System.Drawing.Point(10, 23);
            this.lstRecentDatabases.Name = "lstRecentDatabases";
            this.lstRecentDatabases.Size = new System.Drawing.Size(278, 306);
            this.lstRecentDatabases.TabIndex = 1;
            this.lstRecentDatabases.SelectedIndexChanged += new System.EventHandler(this.lstRecentDatabases_SelectedIndexChanged);
            this.lstRecentDatabases.DoubleClick += new System.EventHandler(this.lstRecentDatabases_DoubleClick);
            // 
            // pnlDatabaseButtons
            // 
            this.pnlDatabaseButtons.Controls.Add(this.btnOpenOtherDatabase);
            this.pnlDatabaseButtons.Controls.Add(this.btnOpenRecentDatabase);
            this.pnlDatabaseButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlDatabaseButtons.Location = new System.Drawing.Point(10, 329);
            this.pnlDatabaseButtons.Name = "pnlDatabaseButtons";
            this.pnlDatabaseButtons.Size = new System.Drawing.Size(278, 54);
            this.pnlDatabaseButtons.TabIndex = 0;
            // 
            // btnOpenOtherDatabase
            // 
            this.btnOpenOtherDatabase.Location = new System.Drawing.Point(147, 7);
            this.btnOpenOtherDatabase.Name = "btnOpenOtherDatabase";
            this.btnOpenOtherDatabase.Size = new System.Drawing.Size(128, 38);
            this.btnOpenOtherDatabase.TabIndex = 3;
            this.btnOpenOtherDatabase.Values.Image = global::TortaliaSoftware.EasyDatabaseCreator.Properties.Resources.OpenDatabase32x32;
            this.btnOpenOtherDatabase.Values.Text = "Open Other";
            this.btnOpenOtherDatabase.Click += new System.EventHandler(this.btnOpenOtherDatabase_Click);
            // 
            // btnOpenRecentDatabase
            // 
            this.btnOpenRecentDatabase.Enabled = false;
            this.btnOpenRecentDatabase.Location = new System.Drawing.Point(3, 7);
            this.btnOpenRecentDatabase.Name = "btnOpenRecentDatabase";
            this.btnOpenRecentDatabase.Size = new System.Drawing.Size(127, 38);
            this.btnOpenRecentDatabase.TabIndex = 2;
            this.btnOpenRecentDatabase.Values.Image = global::TortaliaSoftware.EasyDatabaseCreator.Properties.Resources.OpenDatabase32x32;
            this.btnOpenRecentDatabase.Values.Text = "Open Recent";
            this.btnOpenRecentDatabase.Click += new System.EventHandler(this.btnOpenRecentDatabase_Click);
            // 
            // frmDashboard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(798, 419);
            this.Controls.Add(this.tblPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmDashboard";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Dashboard";
            this.Load += new System.EventHandler(this.frmDashboard_Load);
            this.tblPanel.ResumeLayout(false);
            this.pnlNewProject.ResumeLayout(false);
            this.pnlOpenProject.ResumeLayout(false);
            this.pnlRecent.ResumeLayout(false);
            this.grpRecent.ResumeLayout(false);
            this.pnlRecentList.ResumeLayout(false);
            this.pnlRecentButtons.ResumeLayout(false);
            this.pnlOpenDatabase.ResumeLayout(false);
            this.grpRecentDatabase.ResumeLayout(false);
            this.pnlDatabaseButtons.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tblPanel;
        private System.Windows.Forms.Panel pnlNewProject;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnNewProject;
        private System.Windows.Forms.Panel pnlOpenProject;
        private System.Windows.Forms.Panel pnlRecent;
        private System.Windows.Forms.GroupBox grpRecent;
        private System.Windows.Forms.Panel pnlRecentList;
        private System.Windows.Forms.ListBox lstRecentProjects;
        private System.Windows.Forms.Panel pnlRecentButtons;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnOpenOtherProject;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnOpenRecentProject;
        private System.Windows.Forms.Panel pnlOpenDatabase;
        private System.Windows.Forms.GroupBox grpRecentDatabase;
        private System.Windows.Forms.ListBox lstRecentDatabases;
        private System.Windows.Forms.Panel pnlDatabaseButtons;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnOpenOtherDatabase;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnOpenRecentDatabase;
    }
}
