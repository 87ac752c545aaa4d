namespace KellermanSoftware.NetSftpLibraryDemo
{
    partial class Demo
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Demo));
            this.ListImageList = new System.Windows.Forms.ImageList(this.components);
            this.groupLogin = new System.Windows.Forms.GroupBox();
            this.lblProxyType = new System.Windows.Forms.Label();
            this.cboProxyType = new System.Windows.Forms.ComboBox();
            this.txtPassphrase = new System.Windows.Forms.TextBox();
            this.txtPrivateKey = new System.Windows.Forms.TextBox();
            this.lblPassphrase = new System.Windows.Forms.Label();
            this.lblPrivateKey = new System.Windows.Forms.Label();
            this.txtProxyPassword = new System.Windows.Forms.TextBox();
            this.lblProxyPassword = new System.Windows.Forms.Label();
            this.lblProxyUser = new System.Windows.Forms.Label();
            this.txtProxyUserName = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.lblHost = new System.Windows.Forms.Label();
            this.txtHost = new System.Windows.Forms.TextBox();
            this.lblPass = new System.Windows.Forms.Label();
            this.lblLogin = new System.Windows.Forms.Label();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.ConnectImageList = new System.Windows.Forms.ImageList(this.components);
            this.groupOptions = new System.Windows.Forms.GroupBox();
            this.btnLogFile = new System.Windows.Forms.Button();
            this.chkOverWrite = new System.Windows.Forms.CheckBox();
            this.lblLogFile = new System.Windows.Forms.Label();
            this.chkReadOnly = new System.Windows.Forms.CheckBox();
            this.txtFileLog = new System.Windows.Forms.TextBox();
            this.txtReadWriteTimeout = new System.Windows.Forms.TextBox();
            this.lblRWTimeout = new System.Windows.Forms.Label();
            this.btnConnect = new System.Windows.Forms.Button();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.Status = new System.Windows.Forms.ToolStripStatusLabel();
            this.ftpSplitContainer = new System.Windows.Forms.SplitContainer();
            this.grpLocalSystem = new System.Windows.Forms.GroupBox();
            this.btnSyncUpload = new System.Windows.Forms.Button();
            this.btnUploadUnique = new System.Windows.Forms.Button();
            this.cmboDrive = new System.Windows.Forms.ComboBox();
            this.listLocal = new System.Windows.Forms.ListView();
            this.remoteName = new System.Windows.Forms.ColumnHeader();
            this.remoteSize = new System.Windows.Forms.ColumnHeader();
            this.headerModified = new System.Windows.Forms.ColumnHeader();
            this.btnLocalRefresh = new System.Windows.Forms.Button();
            this.btnLocalRename = new System.Windows.Forms.Button();
            this.btnLocalNewFolder = new System.Windows.Forms.Button();
            this.btnLocalDelete = new System.Windows.Forms.Button();
            this.grpRemoteSystem = new System.Windows.Forms.GroupBox();
            this.btnDownloadSync = new System.Windows.Forms.Button();
            this.btnDeleteWildcard = new System.Windows.Forms.Button();
            this.btnFileDate = new System.Windows.Forms.Button();
            this.btnDirSize = new System.Windows.Forms.Button();
            this.btnFileSize = new System.Windows.Forms.Button();
            this.cmboRemotePath = new System.Windows.Forms.ComboBox();
            this.btnRemoteRefresh = new System.Windows.Forms.Button();
            this.btnRemoteRename = new System.Windows.Forms.Button();
            this.btnRemoteNewFolder = new System.Windows.Forms.Button();
            this.btnRemoteDelete = new System.Windows.Forms.Button();
            this.listRemote = new System.Windows.Forms.ListView();
            this.FileName = new System.Windows.Forms.ColumnHeader();
            this.FileSize = new System.Windows.Forms.ColumnHeader();
            this.Modified = new System.Windows.Forms.ColumnHeader();
            this.btnSync = new System.Windows.Forms.Button();
            this.btnDownload = new System.Windows.Forms.Button();
            this.btnUpload = new System.Windows.Forms.Button();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.fileDialog = new System.Windows.Forms.OpenFileDialog();
            this.btnPrivateKey = new System.Windows.Forms.Button();
            this.txtProxyPort = new System.Windows.Forms.TextBox();
            this.lblProxyPort = new System.Windows.Forms.Label();
            this.lblProxyHost = new System.Windows.Forms.Label();
            this.txtProxyHost = new System.Windows.Forms.TextBox();
            this.groupLogin.SuspendLayout();
            this.groupOptions.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.ftpSplitContainer.Panel1.SuspendLayout();
            this.ftpSplitContainer.Panel2.SuspendLayout();
            this.ftpSplitContainer.SuspendLayout();
            this.grpLocalSystem.SuspendLayout();
            this.grpRemoteSystem.SuspendLayout();
            this.pnlBottom.SuspendLayout();
            this.pnlTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // ListImageList
            // 
            this.ListImageList.Images.AddRange(new System.Drawing.Image[] { new System.Drawing.Bitmap(16, 16), new System.Drawing.Bitmap(16, 16) }); // blank: the images of Demo.resx are missing
            this.ListImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.ListImageList.Images.SetKeyName(0, "folder");
            this.ListImageList.Images.SetKeyName(1, "up");
            // 
            // groupLogin
            // 
            this.groupLogin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.groupLogin.Controls.Add(this.txtProxyHost);
            this.groupLogin.Controls.Add(this.lblProxyHost);
            this.groupLogin.Controls.Add(this.lblProxyPort);
            this.groupLogin.Controls.Add(this.txtProxyPort);
            this.groupLogin.Controls.Add(this.btnPrivateKey);
            this.groupLogin.Controls.Add(this.lblProxyType);
            this.groupLogin.Controls.Add(this.cboProxyType);
            this.groupLogin.Controls.Add(this.txtPassphrase);
            this.groupLogin.Controls.Add(this.txtPrivateKey);
            this.groupLogin.Controls.Add(this.lblPassphrase);
            this.groupLogin.Controls.Add(this.lblPrivateKey);
            this.groupLogin.Controls.Add(this.txtProxyPassword);
            this.groupLogin.Controls.Add(this.lblProxyPassword);
            this.groupLogin.Controls.Add(this.lblProxyUser);
            this.groupLogin.Controls.Add(this.txtProxyUserName);
            this.groupLogin.Controls.Add(this.txtPassword);
            this.groupLogin.Controls.Add(this.lblPort);
            this.groupLogin.Controls.Add(this.txtPort);
            this.groupLogin.Controls.Add(this.lblHost);
            this.groupLogin.Controls.Add(this.txtHost);
            this.groupLogin.Controls.Add(this.lblPass);
            this.groupLogin.Controls.Add(this.lblLogin);
            this.groupLogin.Controls.Add(this.txtUserName);
            this.groupLogin.Location = new System.Drawing.Point(6, 8);
            this.groupLogin.Name = "groupLogin";
            this.groupLogin.Size = new System.Drawing.Size(491, 167);
            this.groupLogin.TabIndex = 2;
            this.groupLogin.TabStop = false;
            this.groupLogin.Text = "Login Information";
            // 
            // lblProxyType
            // 
            this.lblProxyType.AutoSize = true;
            this.lblProxyType.Location = new System.Drawing.Point(269, 19);
            this.lblProxyType.Name = "lblProxyType";
            this.lblProxyType.Size = new System.Drawing.Size(60, 13);
            this.lblProxyType.TabIndex = 54;
            this.lblProxyType.Text = "Proxy Type";
            // 
            // cboProxyType
            // 
            this.cboProxyType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboProxyType.FormattingEnabled = true;
            this.cboProxyType.Items.AddRange(new object[] {
            "None",
            "Socks4",
            "Socks5",
            "Http"});
            this.cboProxyType.Location = new System.Drawing.Point(364, 14);
            this.cboProxyType.Name = "cboProxyType";
            this.cboProxyType.Size = new System.Drawing.Size(121, 21);
            this.cboProxyType.TabIndex = 53;
            // 
            // txtPassphrase
            // 
            this.txtPassphrase.Location = new System.Drawing.Point(72, 144);
            this.txtPassphrase.Name = "txtPassphrase";
            this.txtPassphrase.PasswordChar = '*';
            this.txtPassphrase.Size = new System.Drawing.Size(153, 20);
            this.txtPassphrase.TabIndex = 52;
            // 
            // txtPrivateKey
            // 
            this.txtPrivateKey.Location = new System.Drawing.Point(72, 118);
            this.txtPrivateKey.Name = "txtPrivateKey";
            this.txtPrivateKey.Size = new System.Drawing.Size(153, 20);
            this.txtPrivateKey.TabIndex = 51;
            // 
            // lblPassphrase
            // 
            this.lblPassphrase.AutoSize = true;
            this.lblPassphrase.Location = new System.Drawing.Point(6, 147);
            this.lblPassphrase.Name = "lblPassphrase";
            this.lblPassphrase.Size = new System.Drawing.Size(62, 13);
            this.lblPassphrase.TabIndex = 50;
            this.lblPassphrase.Text = "Passphrase";
            // 
            // lblPrivateKey
            // 
            this.lblPrivateKey.AutoSize = true;
            this.lblPrivateKey.Location = new System.Drawing.Point(6, 122);
            this.lblPrivateKey.Name = "lblPrivateKey";
            this.lblPrivateKey.Size = new System.Drawing.Size(61, 13);
            this.lblPrivateKey.TabIndex = 49;
            this.lblPrivateKey.Text = "Private Key";
            // 
            // txtProxyPassword
            // 
            this.txtProxyPassword.Location = new System.Drawing.Point(364, 120);
            this.txtProxyPassword.Name = "txtProxyPassword";
            this.txtProxyPassword.PasswordChar = '*';
            this.txtProxyPassword.Size = new System.Drawing.Size(121, 20);
            this.txtProxyPassword.TabIndex = 48;
            // 
            // lblProxyPassword
            // 
            this.lblProxyPassword.AutoSize = true;
            this.lblProxyPassword.Location = new System.Drawing.Point(269, 123);
            this.lblProxyPassword.Name = "lblProxyPassword";
            this.lblProxyPassword.Size = new System.Drawing.Size(82, 13);
            this.lblProxyPassword.TabIndex = 46;
            this.lblProxyPassword.Text = "Proxy Password";
            // 
            // lblProxyUser
            // 
            this.lblProxyUser.AutoSize = true;
            this.lblProxyUser.Location = new System.Drawing.Point(269, 97);
            this.lblProxyUser.Name = "lblProxyUser";
            this.lblProxyUser.Size = new System.Drawing.Size(89, 13);
            this.lblProxyUser.TabIndex = 43;
            this.lblProxyUser.Text = "Proxy User Name";
            // 
            // txtProxyUserName
            // 
            this.txtProxyUserName.Location = new System.Drawing.Point(364, 94);
            this.txtProxyUserName.Name = "txtProxyUserName";
            this.txtProxyUserName.Size = new System.Drawing.Size(121, 20);
            this.txtProxyUserName.TabIndex = 47;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(72, 66);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(153, 20);
            this.txtPassword.TabIndex = 2;
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(6, 97);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(26, 13);
            this.lblPort.TabIndex = 42;
            this.lblPort.Text = "Port";
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(72, 92);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(49, 20);
            this.txtPort.TabIndex = 32;
            this.txtPort.Text = "22";
            // 
            // lblHost
            // 
            this.lblHost.AutoSize = true;
            this.lblHost.Location = new System.Drawing.Point(6, 17);
            this.lblHost.Name = "lblHost";
            this.lblHost.Size = new System.Drawing.Size(29, 13);
            this.lblHost.TabIndex = 38;
            this.lblHost.Text = "Host";
            // 
            // txtHost
            // 
            this.txtHost.Location = new System.Drawing.Point(72, 14);
            this.txtHost.Name = "txtHost";
            this.txtHost.Size = new System.Drawing.Size(153, 20);
            this.txtHost.TabIndex = 0;
            // 
            // lblPass
            // 
            this.lblPass.AutoSize = true;
            this.lblPass.Location = new System.Drawing.Point(6, 69);
            this.lblPass.Name = "lblPass";
            this.lblPass.Size = new System.Drawing.Size(53, 13);
            this.lblPass.TabIndex = 33;
            this.lblPass.Text = "Password";
            // 
            // lblLogin
            // 
            this.lblLogin.AutoSize = true;
            this.lblLogin.Location = new System.Drawing.Point(6, 43);
            this.lblLogin.Name = "lblLogin";
            this.lblLogin.Size = new System.Drawing.Size(60, 13);
            this.lblLogin.TabIndex = 30;
            this.lblLogin.Text = "User Name";
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new System.Drawing.Point(72, 39);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(153, 20);
            this.txtUserName.TabIndex = 1;
            // 
            // ConnectImageList
            // 
            this.ConnectImageList.Images.AddRange(new System.Drawing.Image[] { new System.Drawing.Bitmap(16, 16), new System.Drawing.Bitmap(16, 16) }); // blank: the images of Demo.resx are missing
            this.ConnectImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.ConnectImageList.Images.SetKeyName(0, "connect");
            this.ConnectImageList.Images.SetKeyName(1, "disconnect");
            // 
            // groupOptions
            // 
            this.groupOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.groupOptions.Controls.Add(this.btnLogFile);
            this.groupOptions.Controls.Add(this.chkOverWrite);
            this.groupOptions.Controls.Add(this.lblLogFile);
            this.groupOptions.Controls.Add(this.chkReadOnly);
            this.groupOptions.Controls.Add(this.txtFileLog);
            this.groupOptions.Controls.Add(this.txtReadWriteTimeout);
            this.groupOptions.Controls.Add(this.lblRWTimeout);
            this.groupOptions.Location = new System.Drawing.Point(503, 26);
            this.groupOptions.Name = "groupOptions";
            this.groupOptions.Size = new System.Drawing.Size(224, 149);
            this.groupOptions.TabIndex = 55;
            this.groupOptions.TabStop = false;
            this.groupOptions.Text = "Options";
            // 
            // btnLogFile
            // 
            this.btnLogFile.Location = new System.Drawing.Point(196, 39);
            this.btnLogFile.Name = "btnLogFile";
            this.btnLogFile.Size = new System.Drawing.Size(28, 23);
            this.btnLogFile.TabIndex = 84;
            this.btnLogFile.Text = "...";
            this.btnLogFile.UseVisualStyleBackColor = true;
            // 
            // chkOverWrite
            // 
            this.chkOverWrite.AutoSize = true;
            this.chkOverWrite.Checked = true;
            this.chkOverWrite.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkOverWrite.Location = new System.Drawing.Point(91, 69);
            this.chkOverWrite.Name = "chkOverWrite";
            this.chkOverWrite.Size = new System.Drawing.Size(71, 17);
            this.chkOverWrite.TabIndex = 83;
            this.chkOverWrite.Text = "Overwrite";
            this.chkOverWrite.UseVisualStyleBackColor = true;
            // 
            // lblLogFile
            // 
            this.lblLogFile.AutoSize = true;
            this.lblLogFile.Location = new System.Drawing.Point(11, 47);
            this.lblLogFile.Name = "lblLogFile";
            this.lblLogFile.Size = new System.Drawing.Size(47, 13);
            this.lblLogFile.TabIndex = 81;
            this.lblLogFile.Text = "Log File:";
            // 
            // chkReadOnly
            // 
            this.chkReadOnly.AutoSize = true;
            this.chkReadOnly.Checked = true;
            this.chkReadOnly.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkReadOnly.Location = new System.Drawing.Point(91, 92);
            this.chkReadOnly.Name = "chkReadOnly";
            this.chkReadOnly.Size = new System.Drawing.Size(124, 17);
            this.chkReadOnly.TabIndex = 82;
            this.chkReadOnly.Text = "Overwrite Read Only";
            this.chkReadOnly.UseVisualStyleBackColor = true;
            // 
            // txtFileLog
            // 
            this.txtFileLog.Location = new System.Drawing.Point(91, 40);
            this.txtFileLog.Name = "txtFileLog";
            this.txtFileLog.Size = new System.Drawing.Size(102, 20);
            this.txtFileLog.TabIndex = 80;
            // 
            // txtReadWriteTimeout
            // 
            this.txtReadWriteTimeout.Location = new System.Drawing.Point(91, 14);
            this.txtReadWriteTimeout.Name = "txtReadWriteTimeout";
            this.txtReadWriteTimeout.Size = new System.Drawing.Size(86, 20);
            this.txtReadWriteTimeout.TabIndex = 78;
            // 
            // lblRWTimeout
            // 
            this.lblRWTimeout.AutoSize = true;
            this.lblRWTimeout.Location = new System.Drawing.Point(10, 17);
            this.lblRWTimeout.Name = "lblRWTimeout";
            this.lblRWTimeout.Size = new System.Drawing.Size(75, 13);
            this.lblRWTimeout.TabIndex = 77;
            this.lblRWTimeout.Text = "R/W Timeout:";
            // 
            // btnConnect
            // 
            this.btnConnect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnConnect.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnConnect.ImageIndex = 0;
            this.btnConnect.ImageList = this.ConnectImageList;
            this.btnConnect.Location = new System.Drawing.Point(6, 181);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(92, 28);
            this.btnConnect.TabIndex = 3;
            this.btnConnect.Text = "Connect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Status});
            this.statusStrip.Location = new System.Drawing.Point(0, 628);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(737, 22);
            this.statusStrip.SizingGrip = false;
            this.statusStrip.TabIndex = 58;
            this.statusStrip.Text = "statusStrip1";
            // 
            // Status
            // 
            this.Status.Name = "Status";
            this.Status.Size = new System.Drawing.Size(0, 17);
            // 
            // ftpSplitContainer
            // 
            this.ftpSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ftpSplitContainer.Enabled = false;
            this.ftpSplitContainer.IsSplitterFixed = true;
            this.ftpSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.ftpSplitContainer.Name = "ftpSplitContainer";
            // 
            // ftpSplitContainer.Panel1
            // 
            this.ftpSplitContainer.Panel1.Controls.Add(this.grpLocalSystem);
            this.ftpSplitContainer.Panel1MinSize = 309;
            // 
            // ftpSplitContainer.Panel2
            // 
            this.ftpSplitContainer.Panel2.Controls.Add(this.grpRemoteSystem);
            this.ftpSplitContainer.Panel2.Controls.Add(this.btnSync);
            this.ftpSplitContainer.Panel2.Controls.Add(this.btnDownload);
            this.ftpSplitContainer.Panel2.Controls.Add(this.btnUpload);
            this.ftpSplitContainer.Size = new System.Drawing.Size(737, 411);
            this.ftpSplitContainer.SplitterDistance = 312;
            this.ftpSplitContainer.TabIndex = 59;
            // 
            // grpLocalSystem
            // 
            this.grpLocalSystem.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grpLocalSystem.Controls.Add(this.btnSyncUpload);
            this.grpLocalSystem.Controls.Add(this.btnUploadUnique);
            this.grpLocalSystem.Controls.Add(this.cmboDrive);
            this.grpLocalSystem.Controls.Add(this.listLocal);
            this.grpLocalSystem.Controls.Add(this.btnLocalRefresh);
            this.grpLocalSystem.Controls.Add(this.btnLocalRename);
            this.grpLocalSystem.Controls.Add(this.btnLocalNewFolder);
            this.grpLocalSystem.Controls.Add(this.btnLocalDelete);
            this.grpLocalSystem.Location = new System.Drawing.Point(0, 0);
            this.grpLocalSystem.Name = "grpLocalSystem";
            this.grpLocalSystem.Size = new System.Drawing.Size(312, 408);
            this.grpLocalSystem.TabIndex = 2;
            this.grpLocalSystem.TabStop = false;
            this.grpLocalSystem.Text = "Local System";
            // 
            // btnSyncUpload
            // 
            this.btnSyncUpload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSyncUpload.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSyncUpload.Location = new System.Drawing.Point(216, 274);
            this.btnSyncUpload.Name = "btnSyncUpload";
            this.btnSyncUpload.Size = new System.Drawing.Size(90, 25);
            this.btnSyncUpload.TabIndex = 24;
            this.btnSyncUpload.Text = "Upload Sync";
            this.btnSyncUpload.UseVisualStyleBackColor = true;
            this.btnSyncUpload.Click += new System.EventHandler(this.btnSyncUpload_Click);
            // 
            // btnUploadUnique
            // 
            this.btnUploadUnique.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUploadUnique.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnUploadUnique.Location = new System.Drawing.Point(216, 243);
            this.btnUploadUnique.Name = "btnUploadUnique";
            this.btnUploadUnique.Size = new System.Drawing.Size(90, 25);
            this.btnUploadUnique.TabIndex = 23;
            this.btnUploadUnique.Text = "Upload Unique";
            this.btnUploadUnique.UseVisualStyleBackColor = true;
            this.btnUploadUnique.Click += new System.EventHandler(this.btnUploadUnique_Click);
            // 
            // cmboDrive
            // 
            this.cmboDrive.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmboDrive.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmboDrive.FormattingEnabled = true;
            this.cmboDrive.Location = new System.Drawing.Point(6, 19);
            this.cmboDrive.Name = "cmboDrive";
            this.cmboDrive.Size = new System.Drawing.Size(203, 21);
            this.cmboDrive.TabIndex = 20;
            this.cmboDrive.SelectedIndexChanged += new System.EventHandler(this.cmboDrive_SelectedIndexChanged);
            // 
            // listLocal
            // 
            this.listLocal.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listLocal.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.remoteName,
            this.remoteSize,
            this.headerModified});
            this.listLocal.Location = new System.Drawing.Point(6, 44);
            this.listLocal.Name = "listLocal";
            this.listLocal.ShowGroups = false;
            this.listLocal.Size = new System.Drawing.Size(203, 354);
            this.listLocal.SmallImageList = this.ListImageList;
            this.listLocal.TabIndex = 19;
            this.listLocal.UseCompatibleStateImageBehavior = false;
            this.listLocal.View = System.Windows.Forms.View.Details;
            this.listLocal.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listLocal_AfterLabelEdit);
            this.listLocal.DoubleClick += new System.EventHandler(this.listLocal_DoubleClick);
            // 
            // remoteName
            // 
            this.remoteName.Text = "Name";
            // 
            // remoteSize
            // 
            this.remoteSize.Text = "Size";
            // 
            // headerModified
            // 
            this.headerModified.Text = "Modified";
            this.headerModified.Width = 74;
            // 
            // btnLocalRefresh
            // 
            this.btnLocalRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLocalRefresh.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnLocalRefresh.Location = new System.Drawing.Point(216, 112);
            this.btnLocalRefresh.Name = "btnLocalRefresh";
            this.btnLocalRefresh.Size = new System.Drawing.Size(90, 25);
            this.btnLocalRefresh.TabIndex = 10;
            this.btnLocalRefresh.Text = "Refresh";
            this.btnLocalRefresh.UseVisualStyleBackColor = true;
            this.btnLocalRefresh.Click += new System.EventHandler(this.btnLocalRefresh_Click);
            // 
            // btnLocalRename
            // 
            this.btnLocalRename.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLocalRename.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnLocalRename.Location = new System.Drawing.Point(216, 50);
            this.btnLocalRename.Name = "btnLocalRename";
            this.btnLocalRename.Size = new System.Drawing.Size(90, 25);
            this.btnLocalRename.TabIndex = 9;
            this.btnLocalRename.Text = "Rename";
            this.btnLocalRename.UseVisualStyleBackColor = true;
            this.btnLocalRename.Click += new System.EventHandler(this.btnLocalRename_Click);
            // 
            // btnLocalNewFolder
            // 
            this.btnLocalNewFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLocalNewFolder.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnLocalNewFolder.Location = new System.Drawing.Point(216, 19);
            this.btnLocalNewFolder.Name = "btnLocalNewFolder";
            this.btnLocalNewFolder.Size = new System.Drawing.Size(90, 25);
            this.btnLocalNewFolder.TabIndex = 8;
            this.btnLocalNewFolder.Text = "New Dir";
            this.btnLocalNewFolder.UseVisualStyleBackColor = true;
            this.btnLocalNewFolder.Click += new System.EventHandler(this.btnLocalNewFolder_Click);
            // 
            // btnLocalDelete
            // 
            this.btnLocalDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLocalDelete.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnLocalDelete.Location = new System.Drawing.Point(216, 81);
            this.btnLocalDelete.Name = "btnLocalDelete";
            this.btnLocalDelete.Size = new System.Drawing.Size(90, 25);
            this.btnLocalDelete.TabIndex = 7;
            this.btnLocalDelete.Text = "Delete";
            this.btnLocalDelete.UseVisualStyleBackColor = true;
            this.btnLocalDelete.Click += new System.EventHandler(this.btnLocalDelete_Click);
            // 
            // grpRemoteSystem
            // 
            this.grpRemoteSystem.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grpRemoteSystem.Controls.Add(this.btnDownloadSync);
            this.grpRemoteSystem.Controls.Add(this.btnDeleteWildcard);
            this.grpRemoteSystem.Controls.Add(this.btnFileDate);
            this.grpRemoteSystem.Controls.Add(this.btnDirSize);
            this.grpRemoteSystem.Controls.Add(this.btnFileSize);
            this.grpRemoteSystem.Controls.Add(this.cmboRemotePath);
            this.grpRemoteSystem.Controls.Add(this.btnRemoteRefresh);
            this.grpRemoteSystem.Controls.Add(this.btnRemoteRename);
            this.grpRemoteSystem.Controls.Add(this.btnRemoteNewFolder);
            this.grpRemoteSystem.Controls.Add(this.btnRemoteDelete);
            this.grpRemoteSystem.Controls.Add(this.listRemote);
            this.grpRemoteSystem.Location = new System.Drawing.Point(96, 2);
            this.grpRemoteSystem.Name = "grpRemoteSystem";
            this.grpRemoteSystem.Size = new System.Drawing.Size(315, 406);
            this.grpRemoteSystem.TabIndex = 67;
            this.grpRemoteSystem.TabStop = false;
            this.grpRemoteSystem.Text = "Remote System";
            // 
            // btnDownloadSync
            // 
            this.btnDownloadSync.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDownloadSync.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnDownloadSync.Location = new System.Drawing.Point(220, 272);
            this.btnDownloadSync.Name = "btnDownloadSync";
            this.btnDownloadSync.Size = new System.Drawing.Size(90, 25);
            this.btnDownloadSync.TabIndex = 69;
            this.btnDownloadSync.Text = "Download Sync";
            this.btnDownloadSync.UseVisualStyleBackColor = true;
            this.btnDownloadSync.Click += new System.EventHandler(this.btnDownloadSync_Click);
            // 
            // btnDeleteWildcard
            // 
            this.btnDeleteWildcard.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDeleteWildcard.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnDeleteWildcard.Location = new System.Drawing.Point(219, 241);
            this.btnDeleteWildcard.Name = "btnDeleteWildcard";
            this.btnDeleteWildcard.Size = new System.Drawing.Size(90, 25);
            this.btnDeleteWildcard.TabIndex = 68;
            this.btnDeleteWildcard.Text = "Delete *.txt";
            this.btnDeleteWildcard.UseVisualStyleBackColor = true;
            this.btnDeleteWildcard.Click += new System.EventHandler(this.btnDeleteWildcard_Click);
            // 
            // btnFileDate
            // 
            this.btnFileDate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFileDate.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnFileDate.Location = new System.Drawing.Point(219, 210);
            this.btnFileDate.Name = "btnFileDate";
            this.btnFileDate.Size = new System.Drawing.Size(90, 25);
            this.btnFileDate.TabIndex = 24;
            this.btnFileDate.Text = "File Date";
            this.btnFileDate.UseVisualStyleBackColor = true;
            this.btnFileDate.Click += new System.EventHandler(this.btnFileDate_Click);
            // 
            // btnDirSize
            // 
            this.btnDirSize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDirSize.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnDirSize.Location = new System.Drawing.Point(219, 179);
            this.btnDirSize.Name = "btnDirSize";
            this.btnDirSize.Size = new System.Drawing.Size(90, 25);
            this.btnDirSize.TabIndex = 23;
            this.btnDirSize.Text = "Dir Size";
            this.btnDirSize.UseVisualStyleBackColor = true;
            this.btnDirSize.Click += new System.EventHandler(this.btnDirSize_Click);
            // 
            // btnFileSize
            // 
            this.btnFileSize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFileSize.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnFileSize.Location = new System.Drawing.Point(219, 148);
            this.btnFileSize.Name = "btnFileSize";
            this.btnFileSize.Size = new System.Drawing.Size(90, 25);
            this.btnFileSize.TabIndex = 22;
            this.btnFileSize.Text = "File Size";
            this.btnFileSize.UseVisualStyleBackColor = true;
            this.btnFileSize.Click += new System.EventHandler(this.btnFileSize_Click);
            // 
            // cmboRemotePath
            // 
            this.cmboRemotePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmboRemotePath.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmboRemotePath.FormattingEnabled = true;
            this.cmboRemotePath.Location = new System.Drawing.Point(7, 19);
            this.cmboRemotePath.Name = "cmboRemotePath";
            this.cmboRemotePath.Size = new System.Drawing.Size(206, 21);
            this.cmboRemotePath.TabIndex = 21;
            this.cmboRemotePath.SelectedIndexChanged += new System.EventHandler(this.cmboRemotePath_SelectedIndexChanged);
            // 
            // btnRemoteRefresh
            // 
            this.btnRemoteRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRemoteRefresh.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRemoteRefresh.Location = new System.Drawing.Point(219, 112);
            this.btnRemoteRefresh.Name = "btnRemoteRefresh";
            this.btnRemoteRefresh.Size = new System.Drawing.Size(90, 25);
            this.btnRemoteRefresh.TabIndex = 16;
            this.btnRemoteRefresh.Text = "Refresh";
            this.btnRemoteRefresh.UseVisualStyleBackColor = true;
            this.btnRemoteRefresh.Click += new System.EventHandler(this.btnRemoteRefresh_Click);
            // 
            // btnRemoteRename
            // 
            this.btnRemoteRename.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRemoteRename.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRemoteRename.Location = new System.Drawing.Point(219, 50);
            this.btnRemoteRename.Name = "btnRemoteRename";
            this.btnRemoteRename.Size = new System.Drawing.Size(90, 25);
            this.btnRemoteRename.TabIndex = 15;
            this.btnRemoteRename.Text = "Rename";
            this.btnRemoteRename.UseVisualStyleBackColor = true;
            this.btnRemoteRename.Click += new System.EventHandler(this.btnRemoteRename_Click);
            // 
            // btnRemoteNewFolder
            // 
            this.btnRemoteNewFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRemoteNewFolder.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRemoteNewFolder.Location = new System.Drawing.Point(219, 19);
            this.btnRemoteNewFolder.Name = "btnRemoteNewFolder";
            this.btnRemoteNewFolder.Size = new System.Drawing.Size(90, 25);
            this.btnRemoteNewFolder.TabIndex = 14;
            this.btnRemoteNewFolder.Text = "New Dir";
            this.btnRemoteNewFolder.UseVisualStyleBackColor = true;
            this.btnRemoteNewFolder.Click += new System.EventHandler(this.btnRemoteNewFolder_Click);
            // 
            // btnRemoteDelete
            // 
            this.btnRemoteDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRemoteDelete.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRemoteDelete.Location = new System.Drawing.Point(219, 81);
            this.btnRemoteDelete.Name = "btnRemoteDelete";
            this.btnRemoteDelete.Size = new System.Drawing.Size(90, 25);
            this.btnRemoteDelete.TabIndex = 13;
            this.btnRemoteDelete.Text = "Delete";
            this.btnRemoteDelete.UseVisualStyleBackColor = true;
            this.btnRemoteDelete.Click += new System.EventHandler(this.btnRemoteDelete_Click);
            // 
            // listRemote
            // 
            this.listRemote.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listRemote.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.FileName,
            this.FileSize,
            this.Modified});
            this.listRemote.Location = new System.Drawing.Point(7, 44);
            this.listRemote.Name = "listRemote";
            this.listRemote.ShowGroups = false;
            this.listRemote.Size = new System.Drawing.Size(206, 354);
            this.listRemote.SmallImageList = this.ListImageList;
            this.listRemote.TabIndex = 18;
            this.listRemote.UseCompatibleStateImageBehavior = false;
            this.listRemote.View = System.Windows.Forms.View.Details;
            this.listRemote.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listRemote_AfterLabelEdit);
            this.listRemote.DoubleClick += new System.EventHandler(this.listRemote_DoubleClick);
            // 
            // FileName
            // 
            this.FileName.Text = "Name";
            // 
            // FileSize
            // 
            this.FileSize.Text = "Size";
            // 
            // Modified
            // 
            this.Modified.Text = "Modified";
            this.Modified.Width = 74;
            // 
            // btnSync
            // 
            this.btnSync.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSync.Location = new System.Drawing.Point(5, 154);
            this.btnSync.Name = "btnSync";
            this.btnSync.Size = new System.Drawing.Size(86, 28);
            this.btnSync.TabIndex = 65;
            this.btnSync.Text = "Sync";
            this.btnSync.UseVisualStyleBackColor = true;
            this.btnSync.Click += new System.EventHandler(this.btnSync_Click);
            // 
            // btnDownload
            // 
            this.btnDownload.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnDownload.Location = new System.Drawing.Point(6, 95);
            this.btnDownload.Name = "btnDownload";
            this.btnDownload.Size = new System.Drawing.Size(86, 28);
            this.btnDownload.TabIndex = 64;
            this.btnDownload.Text = "Transfer";
            this.btnDownload.UseVisualStyleBackColor = true;
            this.btnDownload.Click += new System.EventHandler(this.btnDownload_Click);
            // 
            // btnUpload
            // 
            this.btnUpload.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnUpload.Location = new System.Drawing.Point(5, 61);
            this.btnUpload.Name = "btnUpload";
            this.btnUpload.Size = new System.Drawing.Size(86, 28);
            this.btnUpload.TabIndex = 63;
            this.btnUpload.Text = "Transfer";
            this.btnUpload.UseVisualStyleBackColor = true;
            this.btnUpload.Click += new System.EventHandler(this.btnUpload_Click);
            // 
            // pnlBottom
            // 
            this.pnlBottom.Controls.Add(this.groupLogin);
            this.pnlBottom.Controls.Add(this.btnConnect);
            this.pnlBottom.Controls.Add(this.groupOptions);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 411);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(737, 217);
            this.pnlBottom.TabIndex = 60;
            // 
            // pnlTop
            // 
            this.pnlTop.Controls.Add(this.ftpSplitContainer);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(737, 411);
            this.pnlTop.TabIndex = 61;
            // 
            // btnPrivateKey
            // 
            this.btnPrivateKey.Location = new System.Drawing.Point(231, 117);
            this.btnPrivateKey.Name = "btnPrivateKey";
            this.btnPrivateKey.Size = new System.Drawing.Size(30, 23);
            this.btnPrivateKey.TabIndex = 55;
            this.btnPrivateKey.Text = "...";
            this.btnPrivateKey.UseVisualStyleBackColor = true;
            this.btnPrivateKey.Click += new System.EventHandler(this.btnPrivateKey_Click);
            // 
            // txtProxyPort
            // 
            this.txtProxyPort.Location = new System.Drawing.Point(364, 66);
            this.txtProxyPort.Name = "txtProxyPort";
            this.txtProxyPort.Size = new System.Drawing.Size(121, 20);
            this.txtProxyPort.TabIndex = 56;
            this.txtProxyPort.Text = "1080";
            // 
            // lblProxyPort
            // 
            this.lblProxyPort.AutoSize = true;
            this.lblProxyPort.Location = new System.Drawing.Point(269, 69);
            this.lblProxyPort.Name = "lblProxyPort";
            this.lblProxyPort.Size = new System.Drawing.Size(55, 13);
            this.lblProxyPort.TabIndex = 57;
            this.lblProxyPort.Text = "Proxy Port";
            // 
            // lblProxyHost
            // 
            this.lblProxyHost.AutoSize = true;
            this.lblProxyHost.Location = new System.Drawing.Point(269, 46);
            this.lblProxyHost.Name = "lblProxyHost";
            this.lblProxyHost.Size = new System.Drawing.Size(58, 13);
            this.lblProxyHost.TabIndex = 58;
            this.lblProxyHost.Text = "Proxy Host";
            // 
            // txtProxyHost
            // 
            this.txtProxyHost.Location = new System.Drawing.Point(364, 41);
            this.txtProxyHost.Name = "txtProxyHost";
            this.txtProxyHost.Size = new System.Drawing.Size(121, 20);
            this.txtProxyHost.TabIndex = 59;
            // 
            // Demo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(737, 650);
            this.Controls.Add(this.pnlTop);
            this.Controls.Add(this.pnlBottom);
            this.Controls.Add(this.statusStrip);
            this.MinimumSize = new System.Drawing.Size(745, 540);
            this.Name = "Demo";
            this.Text = "Kellerman SFTP Complex Demo";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TestTransfer_FormClosing);
            this.groupLogin.ResumeLayout(false);
            this.groupLogin.PerformLayout();
            this.groupOptions.ResumeLayout(false);
            this.groupOptions.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ftpSplitContainer.Panel1.ResumeLayout(false);
            this.ftpSplitContainer.Panel2.ResumeLayout(false);
            this.ftpSplitContainer.ResumeLayout(false);
            this.grpLocalSystem.ResumeLayout(false);
            this.grpRemoteSystem.ResumeLayout(false);
            this.pnlBottom.ResumeLayout(false);
            this.pnlTop.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.GroupBox groupLogin;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.TextBox txtPort;
        private System.Windows.Forms.Label lblHost;
        private System.Windows.Forms.TextBox txtHost;
        private System.Windows.Forms.Label lblPass;
        private System.Windows.Forms.Label lblLogin;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.ImageList ConnectImageList;
        private System.Windows.Forms.ImageList ListImageList;
        private System.Windows.Forms.GroupBox groupOptions;
        private System.Windows.Forms.CheckBox chkOverWrite;
        private System.Windows.Forms.Label lblLogFile;
        private System.Windows.Forms.CheckBox chkReadOnly;
        private System.Windows.Forms.TextBox txtFileLog;
        private System.Windows.Forms.TextBox txtReadWriteTimeout;
        private System.Windows.Forms.Label lblRWTimeout;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.TextBox txtProxyPassword;
        private System.Windows.Forms.Label lblProxyPassword;
        private System.Windows.Forms.Label lblProxyUser;
        private System.Windows.Forms.TextBox txtProxyUserName;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel Status;
        private System.Windows.Forms.SplitContainer ftpSplitContainer;
        private System.Windows.Forms.Button btnSync;
        private System.Windows.Forms.Button btnDownload;
        private System.Windows.Forms.Button btnUpload;
        private System.Windows.Forms.GroupBox grpLocalSystem;
        private System.Windows.Forms.ComboBox cmboDrive;
        private System.Windows.Forms.ListView listLocal;
        private System.Windows.Forms.ColumnHeader remoteName;
        private System.Windows.Forms.ColumnHeader remoteSize;
        private System.Windows.Forms.ColumnHeader headerModified;
        private System.Windows.Forms.Button btnLocalRefresh;
        private System.Windows.Forms.Button btnLocalRename;
        private System.Windows.Forms.Button btnLocalNewFolder;
        private System.Windows.Forms.Button btnLocalDelete;
        private System.Windows.Forms.GroupBox grpRemoteSystem;
        private System.Windows.Forms.ComboBox cmboRemotePath;
        private System.Windows.Forms.Button btnRemoteRefresh;
        private System.Windows.Forms.Button btnRemoteRename;
        private System.Windows.Forms.Button btnRemoteNewFolder;
        private System.Windows.Forms.Button btnRemoteDelete;
        private System.Windows.Forms.ListView listRemote;
        private System.Windows.Forms.ColumnHeader FileName;
        private System.Windows.Forms.ColumnHeader FileSize;
        private System.Windows.Forms.ColumnHeader Modified;
        private System.Windows.Forms.Button btnFileDate;
        private System.Windows.Forms.Button btnDirSize;
        private System.Windows.Forms.Button btnFileSize;
        private System.Windows.Forms.Button btnSyncUpload;
        private System.Windows.Forms.Button btnUploadUnique;
        private System.Windows.Forms.Button btnDeleteWildcard;
        private System.Windows.Forms.Button btnDownloadSync;
        private System.Windows.Forms.Button btnLogFile;
        private System.Windows.Forms.Panel pnlBottom;
        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.TextBox txtPassphrase;
        private System.Windows.Forms.TextBox txtPrivateKey;
        private System.Windows.Forms.Label lblPassphrase;
        private System.Windows.Forms.Label lblPrivateKey;
        private System.Windows.Forms.ComboBox cboProxyType;
        private System.Windows.Forms.Label lblProxyType;
        private System.Windows.Forms.Button btnPrivateKey;
        private System.Windows.Forms.OpenFileDialog fileDialog;
        private System.Windows.Forms.Label lblProxyPort;
        private System.Windows.Forms.TextBox txtProxyPort;
        private System.Windows.Forms.TextBox txtProxyHost;
        private System.Windows.Forms.Label lblProxyHost;
    }
}
