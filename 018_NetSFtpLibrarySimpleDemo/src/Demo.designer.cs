using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using KellermanSoftware.NetSFtpLibrary;
namespace NetSFtpLibrarySimpleDemo
{
    partial class Demo
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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
            this.txtLogin = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.txtHost = new System.Windows.Forms.TextBox();
            this.chkOverWrite = new System.Windows.Forms.CheckBox();
            this.chkReadOnly = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.txtPass = new System.Windows.Forms.TextBox();
            this.btnConnect = new System.Windows.Forms.Button();
            this.treeDir = new System.Windows.Forms.TreeView();
            this.status = new System.Windows.Forms.StatusStrip();
            this.Label = new System.Windows.Forms.ToolStripStatusLabel();
            this.FTPCode = new System.Windows.Forms.ToolStripStatusLabel();
            this.treeFiles = new System.Windows.Forms.TreeView();
            this.btnDownloadDir = new System.Windows.Forms.Button();
            this.btnUploadDir = new System.Windows.Forms.Button();
            this.btnUploadFile = new System.Windows.Forms.Button();
            this.btnDownloadFile = new System.Windows.Forms.Button();
            this.btnDeleteDirectory = new System.Windows.Forms.Button();
            this.btnDeleteFile = new System.Windows.Forms.Button();
            this.btnRenameFile = new System.Windows.Forms.Button();
            this.btnCreateDirectory = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.txtPrivateKeyFile = new System.Windows.Forms.TextBox();
            this.txtPassphrase = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.btnPrivateKeyFile = new System.Windows.Forms.Button();
            this.status.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtLogin
            // 
            this.txtLogin.Location = new System.Drawing.Point(90, 30);
            this.txtLogin.Name = "txtLogin";
            this.txtLogin.Size = new System.Drawing.Size(124, 20);
            this.txtLogin.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(2, 33);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(36, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Login:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(2, 59);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Password:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(3, 6);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(32, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Host:";
            // 
            // txtHost
            // 
            this.txtHost.Location = new System.Drawing.Point(90, 3);
            this.txtHost.Name = "txtHost";
            this.txtHost.Size = new System.Drawing.Size(124, 20);
            this.txtHost.TabIndex = 1;
            // 
            // chkOverWrite
            // 
            this.chkOverWrite.AutoSize = true;
            this.chkOverWrite.Checked = true;
            this.chkOverWrite.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkOverWrite.Location = new System.Drawing.Point(223, 59);
            this.chkOverWrite.Name = "chkOverWrite";
            this.chkOverWrite.Size = new System.Drawing.Size(95, 17);
            this.chkOverWrite.TabIndex = 8;
            this.chkOverWrite.Text = "Overwrite Files";
            this.chkOverWrite.UseVisualStyleBackColor = true;
            // 
            // chkReadOnly
            // 
            this.chkReadOnly.AutoSize = true;
            this.chkReadOnly.Location = new System.Drawing.Point(223, 32);
            this.chkReadOnly.Name = "chkReadOnly";
            this.chkReadOnly.Size = new System.Drawing.Size(148, 17);
            this.chkReadOnly.TabIndex = 7;
            this.chkReadOnly.Text = "Overwrite Read Only Files";
            this.chkReadOnly.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(220, 6);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(29, 13);
            this.label3.TabIndex = 14;
            this.label3.Text = "Port:";
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(255, 3);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(110, 20);
            this.txtPort.TabIndex = 4;
            this.txtPort.Text = "22";
            // 
            // txtPass
            // 
            this.txtPass.Location = new System.Drawing.Point(90, 56);
            this.txtPass.Name = "txtPass";
            this.txtPass.PasswordChar = '*';
            this.txtPass.Size = new System.Drawing.Size(124, 20);
            this.txtPass.TabIndex = 3;
            // 
            // btnConnect
            // 
            this.btnConnect.Location = new System.Drawing.Point(377, 4);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(109, 72);
            this.btnConnect.TabIndex = 10;
            this.btnConnect.Text = "Go";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // treeDir
            // 
            this.treeDir.Location = new System.Drawing.Point(5, 147);
            this.treeDir.Name = "treeDir";
            this.treeDir.ShowLines = false;
            this.treeDir.ShowNodeToolTips = true;
            this.treeDir.Size = new System.Drawing.Size(275, 114);
            this.treeDir.TabIndex = 17;
            this.treeDir.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeDir_AfterLabelEdit);
            this.treeDir.DoubleClick += new System.EventHandler(this.treeDir_DoubleClick);
            // 
            // status
            // 
            this.status.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Label,
            this.FTPCode});
            this.status.Location = new System.Drawing.Point(0, 464);
            this.status.Name = "status";
            this.status.Size = new System.Drawing.Size(495, 22);
            this.status.SizingGrip = false;
            this.status.TabIndex = 18;
            this.status.Text = "Not Logged In";
            // 
            // Label
            // 
            this.Label.Name = "Label";
            this.Label.Size = new System.Drawing.Size(0, 17);
            // 
            // FTPCode
            // 
            this.FTPCode.Name = "FTPCode";
            this.FTPCode.Size = new System.Drawing.Size(0, 17);
            // 
            // treeFiles
            // 
            this.treeFiles.Location = new System.Drawing.Point(4, 271);
            this.treeFiles.Name = "treeFiles";
            this.treeFiles.ShowLines = false;
            this.treeFiles.ShowNodeToolTips = true;
            this.treeFiles.Size = new System.Drawing.Size(276, 183);
            this.treeFiles.TabIndex = 19;
            this.treeFiles.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeFiles_AfterLabelEdit);
            // 
            // btnDownloadDir
            // 
            this.btnDownloadDir.Enabled = false;
            this.btnDownloadDir.Location = new System.Drawing.Point(286, 147);
            this.btnDownloadDir.Name = "btnDownloadDir";
            this.btnDownloadDir.Size = new System.Drawing.Size(199, 24);
            this.btnDownloadDir.TabIndex = 20;
            this.btnDownloadDir.Text = "Download Directory";
            this.btnDownloadDir.UseVisualStyleBackColor = true;
            this.btnDownloadDir.Click += new System.EventHandler(this.btnDownloadDir_Click);
            // 
            // btnUploadDir
            // 
            this.btnUploadDir.Enabled = false;
            this.btnUploadDir.Location = new System.Drawing.Point(286, 177);
            this.btnUploadDir.Name = "btnUploadDir";
            this.btnUploadDir.Size = new System.Drawing.Size(199, 24);
            this.btnUploadDir.TabIndex = 21;
            this.btnUploadDir.Text = "Upload Directory";
            this.btnUploadDir.UseVisualStyleBackColor = true;
            this.btnUploadDir.Click += new System.EventHandler(this.btnUploadDir_Click);
            // 
            // btnUploadFile
            // 
            this.btnUploadFile.Enabled = false;
            this.btnUploadFile.Location = new System.Drawing.Point(286, 301);
            this.btnUploadFile.Name = "btnUploadFile";
            this.btnUploadFile.Size = new System.Drawing.Size(199, 24);
            this.btnUploadFile.TabIndex = 23;
            this.btnUploadFile.Text = "Upload File";
            this.btnUploadFile.UseVisualStyleBackColor = true;
            this.btnUploadFile.Click += new System.EventHandler(this.btnUploadFile_Click);
            // 
            // btnDownloadFile
            // 
            this.btnDownloadFile.Enabled = false;
            this.btnDownloadFile.Location = new System.Drawing.Point(286, 271);
            this.btnDownloadFile.Name = "btnDownloadFile";
            this.btnDownloadFile.Size = new System.Drawing.Size(199, 24);
            this.btnDownloadFile.TabIndex = 22;
            this.btnDownloadFile.Text = "Download File";
            this.btnDownloadFile.UseVisualStyleBackColor = true;
            this.btnDownloadFile.Click += new System.EventHandler(this.btnDownloadFile_Click);
            // 
            // btnDeleteDirectory
            // 
            this.btnDeleteDirectory.Enabled = false;
            this.btnDeleteDirectory.Location = new System.Drawing.Point(286, 207);
            this.btnDeleteDirectory.Name = "btnDeleteDirectory";
            this.btnDeleteDirectory.Size = new System.Drawing.Size(199, 24);
            this.btnDeleteDirectory.TabIndex = 24;
            this.btnDeleteDirectory.Text = "Delete Directory";
            this.btnDeleteDirectory.UseVisualStyleBackColor = true;
            this.btnDeleteDirectory.Click += new System.EventHandler(this.btnDeleteDirectory_Click);
            // 
            // btnDeleteFile
            // 
            this.btnDeleteFile.Enabled = false;
            this.btnDeleteFile.Location = new System.Drawing.Point(286, 331);
            this.btnDeleteFile.Name = "btnDeleteFile";
            this.btnDeleteFile.Size = new System.Drawing.Size(199, 24);
            this.btnDeleteFile.TabIndex = 25;
            this.btnDeleteFile.Text = "Delete File";
            this.btnDeleteFile.UseVisualStyleBackColor = true;
            this.btnDeleteFile.Click += new System.EventHandler(this.btnDeleteFile_Click);
            // 
            // btnRenameFile
            // 
            this.btnRenameFile.Enabled = false;
            this.btnRenameFile.Location = new System.Drawing.Point(286, 361);
            this.btnRenameFile.Name = "btnRenameFile";
            this.btnRenameFile.Size = new System.Drawing.Size(199, 24);
            this.btnRenameFile.TabIndex = 26;
            this.btnRenameFile.Text = "Rename File";
            this.btnRenameFile.UseVisualStyleBackColor = true;
            this.btnRenameFile.Click += new System.EventHandler(this.btnRenameFile_Click);
            // 
            // btnCreateDirectory
            // 
            this.btnCreateDirectory.Enabled = false;
            this.btnCreateDirectory.Location = new System.Drawing.Point(286, 237);
            this.btnCreateDirectory.Name = "btnCreateDirectory";
            this.btnCreateDirectory.Size = new System.Drawing.Size(199, 24);
            this.btnCreateDirectory.TabIndex = 27;
            this.btnCreateDirectory.Text = "Create Directory";
            this.btnCreateDirectory.UseVisualStyleBackColor = true;
            this.btnCreateDirectory.Click += new System.EventHandler(this.btnCreateDirectory_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(286, 391);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(199, 24);
            this.btnCancel.TabIndex = 30;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(1, 83);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(83, 13);
            this.label5.TabIndex = 31;
            this.label5.Text = "Private Key File:";
            // 
            // txtPrivateKeyFile
            // 
            this.txtPrivateKeyFile.Location = new System.Drawing.Point(90, 82);
            this.txtPrivateKeyFile.Name = "txtPrivateKeyFile";
            this.txtPrivateKeyFile.Size = new System.Drawing.Size(94, 20);
            this.txtPrivateKeyFile.TabIndex = 32;
            // 
            // txtPassphrase
            // 
            this.txtPassphrase.Location = new System.Drawing.Point(90, 108);
            this.txtPassphrase.Name = "txtPassphrase";
            this.txtPassphrase.PasswordChar = '*';
            this.txtPassphrase.Size = new System.Drawing.Size(124, 20);
            this.txtPassphrase.TabIndex = 33;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(1, 111);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(65, 13);
            this.label6.TabIndex = 34;
            this.label6.Text = "Passphrase:";
            // 
            // btnPrivateKeyFile
            // 
            this.btnPrivateKeyFile.Location = new System.Drawing.Point(190, 80);
            this.btnPrivateKeyFile.Name = "btnPrivateKeyFile";
            this.btnPrivateKeyFile.Size = new System.Drawing.Size(24, 23);
            this.btnPrivateKeyFile.TabIndex = 35;
            this.btnPrivateKeyFile.Text = "...";
            this.btnPrivateKeyFile.UseVisualStyleBackColor = true;
            this.btnPrivateKeyFile.Click += new System.EventHandler(this.btnPrivateKeyFile_Click);
            // 
            // Demo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(495, 486);
            this.Controls.Add(this.btnPrivateKeyFile);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.txtPassphrase);
            this.Controls.Add(this.txtPrivateKeyFile);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnCreateDirectory);
            this.Controls.Add(this.btnRenameFile);
            this.Controls.Add(this.btnDeleteFile);
            this.Controls.Add(this.btnDeleteDirectory);
            this.Controls.Add(this.btnUploadFile);
            this.Controls.Add(this.btnDownloadFile);
            this.Controls.Add(this.btnUploadDir);
            this.Controls.Add(this.btnDownloadDir);
            this.Controls.Add(this.treeFiles);
            this.Controls.Add(this.status);
            this.Controls.Add(this.treeDir);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.txtPass);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtPort);
            this.Controls.Add(this.chkReadOnly);
            this.Controls.Add(this.chkOverWrite);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtHost);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtLogin);
            this.MaximizeBox = false;
            this.Name = "Demo";
            this.Text = ".NET SFTP Library Simple Example";
            this.Load += new System.EventHandler(this.Demo_Load);
            this.status.ResumeLayout(false);
            this.status.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private TextBox txtLogin;
        private Label label1;
        private Label label2;
        private Label label4;
        private TextBox txtHost;
        private CheckBox chkOverWrite;
        private CheckBox chkReadOnly;
        private Label label3;
        private TextBox txtPort;
        private TextBox txtPass;
        private Button btnConnect;
        private TreeView treeDir;
        private StatusStrip status;
        private ToolStripStatusLabel Label;
        private TreeView treeFiles;
        private Button btnDownloadDir;
        private Button btnUploadDir;
        private Button btnUploadFile;
        private Button btnDownloadFile;
        private Button btnDeleteDirectory;
        private Button btnDeleteFile;
        private Button btnRenameFile;
        private Button btnCreateDirectory;
        private OpenFileDialog openFileDialog;
        private SaveFileDialog saveFileDialog;
        private FolderBrowserDialog folderBrowser;
        private ToolStripStatusLabel FTPCode;
        private Button btnCancel;
        private Label label5;
        private TextBox txtPrivateKeyFile;
        private TextBox txtPassphrase;
        private Label label6;
        private Button btnPrivateKeyFile;
    }
}
