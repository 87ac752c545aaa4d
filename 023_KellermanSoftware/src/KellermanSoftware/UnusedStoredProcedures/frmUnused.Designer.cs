namespace KellermanSoftware.UnusedStoredProcedures
{
    partial class frmUnused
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
            this.pnlButtons = new System.Windows.Forms.Panel();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pnlSettings = new System.Windows.Forms.Panel();
            this.lblConnectionString = new System.Windows.Forms.Label();
            this.txtConnectionString = new System.Windows.Forms.TextBox();
            this.lblDirectories = new System.Windows.Forms.Label();
            this.txtDirectories = new System.Windows.Forms.TextBox();
            this.btnAddDirectory = new System.Windows.Forms.Button();
            this.lblWildcardPattern = new System.Windows.Forms.Label();
            this.txtWildcardPattern = new System.Windows.Forms.TextBox();
            this.chkSkipSystemData = new System.Windows.Forms.CheckBox();
            this.lblTemplate = new System.Windows.Forms.Label();
            this.txtTemplate = new System.Windows.Forms.TextBox();
            this.pnlProgress = new System.Windows.Forms.Panel();
            this.lblCaption = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.lblPercent = new System.Windows.Forms.Label();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.pnlResults = new System.Windows.Forms.Panel();
            this.lblUnused = new System.Windows.Forms.Label();
            this.lstUnused = new System.Windows.Forms.ListBox();
            this.lblScript = new System.Windows.Forms.Label();
            this.txtScript = new System.Windows.Forms.TextBox();
            this.pnlButtons.SuspendLayout();
            this.pnlSettings.SuspendLayout();
            this.pnlProgress.SuspendLayout();
            this.pnlResults.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnNext);
            this.pnlButtons.Controls.Add(this.btnCancel);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Location = new System.Drawing.Point(0, 364);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(624, 44);
            // 
            // btnNext
            // 
            this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNext.Location = new System.Drawing.Point(436, 10);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(85, 25);
            this.btnNext.TabIndex = 0;
            this.btnNext.Text = "Next >";
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(527, 10);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(85, 25);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // pnlSettings
            // 
            this.pnlSettings.Controls.Add(this.lblConnectionString);
            this.pnlSettings.Controls.Add(this.txtConnectionString);
            this.pnlSettings.Controls.Add(this.lblDirectories);
            this.pnlSettings.Controls.Add(this.txtDirectories);
            this.pnlSettings.Controls.Add(this.btnAddDirectory);
            this.pnlSettings.Controls.Add(this.lblWildcardPattern);
            this.pnlSettings.Controls.Add(this.txtWildcardPattern);
            this.pnlSettings.Controls.Add(this.chkSkipSystemData);
            this.pnlSettings.Controls.Add(this.lblTemplate);
            this.pnlSettings.Controls.Add(this.txtTemplate);
            this.pnlSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlSettings.Name = "pnlSettings";
            this.pnlSettings.Size = new System.Drawing.Size(624, 364);
            // 
            // lblConnectionString
            // 
            this.lblConnectionString.AutoSize = true;
            this.lblConnectionString.Location = new System.Drawing.Point(12, 12);
            this.lblConnectionString.Name = "lblConnectionString";
            this.lblConnectionString.Text = "SQL Server Connection String:";
            // 
            // txtConnectionString
            // 
            this.txtConnectionString.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtConnectionString.Location = new System.Drawing.Point(12, 30);
            this.txtConnectionString.Name = "txtConnectionString";
            this.txtConnectionString.Size = new System.Drawing.Size(600, 20);
            this.txtConnectionString.TabIndex = 0;
            // 
            // lblDirectories
            // 
            this.lblDirectories.AutoSize = true;
            this.lblDirectories.Location = new System.Drawing.Point(12, 60);
            this.lblDirectories.Name = "lblDirectories";
            this.lblDirectories.Text = "Source Code Directories (one a line, searched recursively):";
            // 
            // txtDirectories
            // 
            this.txtDirectories.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDirectories.Location = new System.Drawing.Point(12, 78);
            this.txtDirectories.Multiline = true;
            this.txtDirectories.Name = "txtDirectories";
            this.txtDirectories.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDirectories.Size = new System.Drawing.Size(509, 80);
            this.txtDirectories.TabIndex = 1;
            // 
            // btnAddDirectory
            // 
            this.btnAddDirectory.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAddDirectory.Location = new System.Drawing.Point(527, 78);
            this.btnAddDirectory.Name = "btnAddDirectory";
            this.btnAddDirectory.Size = new System.Drawing.Size(85, 25);
            this.btnAddDirectory.TabIndex = 2;
            this.btnAddDirectory.Text = "Add...";
            this.btnAddDirectory.Click += new System.EventHandler(this.btnAddDirectory_Click);
            // 
            // lblWildcardPattern
            // 
            this.lblWildcardPattern.AutoSize = true;
            this.lblWildcardPattern.Location = new System.Drawing.Point(12, 168);
            this.lblWildcardPattern.Name = "lblWildcardPattern";
            this.lblWildcardPattern.Text = "File Patterns (comma separated):";
            // 
            // txtWildcardPattern
            // 
            this.txtWildcardPattern.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtWildcardPattern.Location = new System.Drawing.Point(12, 186);
            this.txtWildcardPattern.Name = "txtWildcardPattern";
            this.txtWildcardPattern.Size = new System.Drawing.Size(600, 20);
            this.txtWildcardPattern.TabIndex = 3;
            // 
            // chkSkipSystemData
            // 
            this.chkSkipSystemData.AutoSize = true;
            this.chkSkipSystemData.Location = new System.Drawing.Point(12, 214);
            this.chkSkipSystemData.Name = "chkSkipSystemData";
            this.chkSkipSystemData.TabIndex = 4;
            this.chkSkipSystemData.Text = "Skip .cs, .vb and .cpp files that do not reference System.Data";
            // 
            // lblTemplate
            // 
            this.lblTemplate.AutoSize = true;
            this.lblTemplate.Location = new System.Drawing.Point(12, 244);
            this.lblTemplate.Name = "lblTemplate";
            this.lblTemplate.Text = "Script Template (%STORED_PROCEDURE% is replaced by each unused stored procedure):";
            // 
            // txtTemplate
            // 
            this.txtTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTemplate.Location = new System.Drawing.Point(12, 262);
            this.txtTemplate.Multiline = true;
            this.txtTemplate.Name = "txtTemplate";
            this.txtTemplate.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtTemplate.Size = new System.Drawing.Size(600, 90);
            this.txtTemplate.TabIndex = 5;
            // 
            // pnlProgress
            // 
            this.pnlProgress.Controls.Add(this.lblCaption);
            this.pnlProgress.Controls.Add(this.progressBar);
            this.pnlProgress.Controls.Add(this.lblPercent);
            this.pnlProgress.Controls.Add(this.txtLog);
            this.pnlProgress.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlProgress.Name = "pnlProgress";
            this.pnlProgress.Size = new System.Drawing.Size(624, 364);
            // 
            // lblCaption
            // 
            this.lblCaption.AutoSize = true;
            this.lblCaption.Location = new System.Drawing.Point(12, 12);
            this.lblCaption.Name = "lblCaption";
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(12, 32);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(530, 20);
            // 
            // lblPercent
            // 
            this.lblPercent.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblPercent.AutoSize = true;
            this.lblPercent.Location = new System.Drawing.Point(550, 35);
            this.lblPercent.Name = "lblPercent";
            // 
            // txtLog
            // 
            this.txtLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLog.Location = new System.Drawing.Point(12, 62);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtLog.Size = new System.Drawing.Size(600, 290);
            this.txtLog.WordWrap = false;
            // 
            // pnlResults
            // 
            this.pnlResults.Controls.Add(this.lblUnused);
            this.pnlResults.Controls.Add(this.lstUnused);
            this.pnlResults.Controls.Add(this.lblScript);
            this.pnlResults.Controls.Add(this.txtScript);
            this.pnlResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlResults.Name = "pnlResults";
            this.pnlResults.Size = new System.Drawing.Size(624, 364);
            // 
            // lblUnused
            // 
            this.lblUnused.AutoSize = true;
            this.lblUnused.Location = new System.Drawing.Point(12, 12);
            this.lblUnused.Name = "lblUnused";
            this.lblUnused.Text = "Unused Stored Procedures:";
            // 
            // lstUnused
            // 
            this.lstUnused.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.lstUnused.IntegralHeight = false;
            this.lstUnused.Location = new System.Drawing.Point(12, 30);
            this.lstUnused.Name = "lstUnused";
            this.lstUnused.Size = new System.Drawing.Size(240, 322);
            // 
            // lblScript
            // 
            this.lblScript.AutoSize = true;
            this.lblScript.Location = new System.Drawing.Point(262, 12);
            this.lblScript.Name = "lblScript";
            this.lblScript.Text = "Script:";
            // 
            // txtScript
            // 
            this.txtScript.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtScript.Location = new System.Drawing.Point(262, 30);
            this.txtScript.Multiline = true;
            this.txtScript.Name = "txtScript";
            this.txtScript.ReadOnly = true;
            this.txtScript.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtScript.Size = new System.Drawing.Size(350, 322);
            this.txtScript.WordWrap = false;
            // 
            // frmUnused
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(624, 408);
            this.Controls.Add(this.pnlSettings);
            this.Controls.Add(this.pnlProgress);
            this.Controls.Add(this.pnlResults);
            this.Controls.Add(this.pnlButtons);
            this.MinimumSize = new System.Drawing.Size(560, 400);
            this.Name = "frmUnused";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Unused Stored Procedures";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmUnused_FormClosing);
            this.Load += new System.EventHandler(this.frmUnused_Load);
            this.pnlButtons.ResumeLayout(false);
            this.pnlSettings.ResumeLayout(false);
            this.pnlSettings.PerformLayout();
            this.pnlProgress.ResumeLayout(false);
            this.pnlProgress.PerformLayout();
            this.pnlResults.ResumeLayout(false);
            this.pnlResults.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel pnlButtons;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel pnlSettings;
        private System.Windows.Forms.Label lblConnectionString;
        private System.Windows.Forms.TextBox txtConnectionString;
        private System.Windows.Forms.Label lblDirectories;
        private System.Windows.Forms.TextBox txtDirectories;
        private System.Windows.Forms.Button btnAddDirectory;
        private System.Windows.Forms.Label lblWildcardPattern;
        private System.Windows.Forms.TextBox txtWildcardPattern;
        private System.Windows.Forms.CheckBox chkSkipSystemData;
        private System.Windows.Forms.Label lblTemplate;
        private System.Windows.Forms.TextBox txtTemplate;
        private System.Windows.Forms.Panel pnlProgress;
        private System.Windows.Forms.Label lblCaption;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label lblPercent;
        private System.Windows.Forms.TextBox txtLog;
        private System.Windows.Forms.Panel pnlResults;
        private System.Windows.Forms.Label lblUnused;
        private System.Windows.Forms.ListBox lstUnused;
        private System.Windows.Forms.Label lblScript;
        private System.Windows.Forms.TextBox txtScript;
    }
}
