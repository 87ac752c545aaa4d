/*
 * Drives a two-pane file manager over one SFTP session: the left pane lists the local file system,
 * the right pane lists the server's current directory. The connect handler builds and configures
 * the session from the form's login and option fields. Every other handler then works on that
 * shared session and on the current local folder, and ends by rebuilding the affected pane with
 * LoadLocalDirectory or LoadRemoteDirectory. Both list views share one convention that handlers
 * branch on: ImageIndex 0 marks a folder, 1 marks the synthetic '..' row and the default -1 marks
 * a file. The main transfers run asynchronously behind a modal progress form wired to the
 * session's events, while the Upload Sync and Download Sync buttons call blocking library methods.
 */
using TortaliaSoftware.NetSFtpLibrary;
using TortaliaSoftware.NetSFtpLibrary.Interfaces;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace KellermanSoftware.NetSftpLibraryDemo
{
    public partial class Demo : Form
    {
        /// <summary>
        /// The one session all handlers use; a fresh instance replaces it on every connect, and
        /// Form1_Load also creates one just to read the default timeout.
        /// </summary>
        private SFTP _sftp;
        /// <summary>
        /// Always ends in a directory separator once set through CurrentLocalDirectory, so handlers
        /// build full paths by plain concatenation of this and an item's text.
        /// </summary>
        private string _currentLocalDirectory;
        /// <summary>
        /// True while LoadRemoteDirectory runs; it blocks re-entry, including the nested call that
        /// cmboRemotePath_SelectedIndexChanged would make when LoadRemoteDirectory sets the combo's
        /// selection.
        /// </summary>
        private bool _loading;

        public Demo()
        {
            InitializeComponent();
            // Selecting 'None' means the proxy type combo never has a null SelectedItem, which
            // btnConnect_Click converts with Enum.Parse.
            cboProxyType.SelectedIndex = 0;
        }

        /// <summary>
        /// Changes the remote current directory by dirName, lists it and refills listRemote. An
        /// empty dirName re-lists the current directory, and every other handler refreshes the
        /// right pane this way. '..' moves to the parent, and any other text is appended to
        /// CurrentDirectory by string concatenation.
        /// </summary>
        private void LoadRemoteDirectory(string dirName)
        {
            if (_loading)
                return;

            _loading = true;
            this.Cursor = Cursors.WaitCursor;

            if (dirName == "..")
            {
                _sftp.CurrentDirectory = _sftp.ParentDirectory;
            }
            else
            {
                _sftp.CurrentDirectory += dirName;
            }

            // When listing fails, the error is shown and the old rows stay in place. The cursor
            // and _loading must be reset on every exit path, or every later reload would return at
            // the guard above.
            List<FTPFileInfo> list;
            try
            {
                list = _sftp.GetDirectoryListing();
            }
            catch (WebException ex)
            {
                MessageBox.Show("Web error:" + ex.Message);
                this.Cursor = Cursors.Default;
                _loading = false;
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                this.Cursor = Cursors.Default;
                _loading = false;
                return;
            }

            // The synthetic '..' row always comes first, with ImageIndex 1, so double-click and
            // the transfer loops can tell it apart from real entries.
            listRemote.Items.Clear();
            ListViewItem item = new ListViewItem("..");
            item.ImageIndex = 1;
            listRemote.Items.Add(item);

            //Display only directories first
            foreach (FTPFileInfo fileInfo in list)
            {
                // Folders get ImageIndex 0 and no size or date columns. The server's own '.' and
                // '..' entries are dropped because the synthetic row already handles going up.
                if (fileInfo.IsDirectory)
                {
                    //Hide these from the list
                    if (fileInfo.FileName != ".." && fileInfo.FileName != ".")
                    {
                        item = new ListViewItem(fileInfo.FileName);
                        item.ImageIndex = 0;

                        listRemote.Items.Add(item);
                    }
                }
            }

            //Display only files second
            foreach (FTPFileInfo fileInfo in list)
            {
                if (!fileInfo.IsDirectory)
                {
                    // Files keep the default ImageIndex of -1, which is what handlers test to
                    // recognise a file; size in bytes and modified time fill the second and third
                    // columns.
                    item = new ListViewItem(fileInfo.FileName);
                    item.SubItems.Add(fileInfo.SizeInBytes.ToString());
                    item.SubItems.Add(fileInfo.Modified.ToString());

                    listRemote.Items.Add(item);
                }
            }

            //Keep track of the directories we have gone
            if (_sftp.CurrentDirectory != string.Empty && !cmboRemotePath.Items.Contains('/' + _sftp.CurrentDirectory))
                cmboRemotePath.Items.Add(_sftp.CurrentDirectory);

            // Setting SelectedItem raises SelectedIndexChanged. Because _loading is still true
            // here, cmboRemotePath_SelectedIndexChanged ignores that event, so _loading must be
            // cleared only after this line.
            cmboRemotePath.SelectedItem = _sftp.CurrentDirectory;
            this.Cursor = Cursors.Default;
            _loading = false;
        }

        /// <summary>
        /// The setter appends the separator when it is missing: 'C:' becomes 'C:\' and 'C:\Temp'
        /// becomes 'C:\Temp\', while 'C:\' stays as it is.
        /// </summary>
        private string CurrentLocalDirectory
        {
            get
            {
                return _currentLocalDirectory;
            }
            set
            {
                //Must always end with a backslash
                if (!value.EndsWith(new string(Path.DirectorySeparatorChar, 1)))
                    value = value + Path.DirectorySeparatorChar;

                _currentLocalDirectory = value;
            }
        }

        /// <summary>
        /// Navigates the local pane the same way LoadRemoteDirectory navigates the remote one:
        /// empty text re-lists CurrentLocalDirectory, '..' goes up, and any other text names a
        /// child folder.
        /// </summary>
        private void LoadLocalDirectory(string dirName)
        {
            DirectoryInfo dir;

            if (dirName == "..")
            {
                if (CurrentLocalDirectory.Length > 1)
                {
                    try
                    {
                        // Because CurrentLocalDirectory ends in a separator, GetParent returns the
                        // folder itself, and its Parent is the real parent. For 'C:\Temp\Sub\',
                        // GetParent gives 'C:\Temp\Sub' and Parent gives 'C:\Temp'. At a drive
                        // root one of them is null, and the directory stays as it was.
                        dir = Directory.GetParent(CurrentLocalDirectory);
                        if (dir != null && dir.Parent != null)
                            CurrentLocalDirectory = dir.Parent.FullName;
                    }
                    catch (WebException ex)
                    {
                        MessageBox.Show("Web error:" + ex.Message);
                        return;
                    }
                }
            }
            else
            {
                try
                {
                    // Probes the target before committing to it. An access or I/O error is shown
                    // and CurrentLocalDirectory keeps its old value, so the pane still matches a
                    // readable folder.
                    Directory.GetFileSystemEntries(CurrentLocalDirectory + dirName);
                }
                catch (UnauthorizedAccessException ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
                catch (IOException ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
                CurrentLocalDirectory = CurrentLocalDirectory + dirName;
            }

            listLocal.Items.Clear();
            ListViewItem item = new ListViewItem("..");
            item.ImageIndex = 1;
            listLocal.Items.Add(item);

            // Subfolders are listed before files, mirroring the remote pane, with only their names
            // shown.
            foreach (string d in Directory.GetDirectories(CurrentLocalDirectory))
            {
                dir = new DirectoryInfo(d);
                item = new ListViewItem(dir.Name);
                item.ImageIndex = 0;

                listLocal.Items.Add(item);             
            }

            // File rows keep ImageIndex -1, as in the remote pane, and show the length in bytes
            // and the last write time in UTC.
            DirectoryInfo dirInfo = new DirectoryInfo(CurrentLocalDirectory);

            foreach (FileInfo f in dirInfo.GetFiles())
            {
                item = new ListViewItem(f.Name);
                item.SubItems.Add(f.Length.ToString());
                item.SubItems.Add(f.LastWriteTimeUtc.ToString());
                listLocal.Items.Add(item);
            }
        }

        /// <summary>
        /// Toggles the session. Whether groupLogin is enabled is the only record of an open
        /// connection: it is disabled on success and re-enabled on disconnect.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            if (groupLogin.Enabled) //Trying to connect
            {
                // A new session object on each connect means settings typed after a disconnect
                // take effect. The port, timeout and proxy port boxes must hold integer text.
                _sftp = new SFTP();
                _sftp.HostAddress = txtHost.Text;
                _sftp.OverwriteFiles = chkOverWrite.Checked;
                _sftp.OverwriteReadOnlyFiles = chkReadOnly.Checked;
                _sftp.Password = txtPassword.Text;
                _sftp.Port = int.Parse(txtPort.Text);
                _sftp.ReadWriteTimeout = int.Parse(txtReadWriteTimeout.Text);
                _sftp.UserName = txtUserName.Text;
                _sftp.SshKeyFile = txtPrivateKey.Text;
                _sftp.SshPassphrase = txtPassphrase.Text;

                // The proxy combo text is parsed case-insensitively into ProxyType, so its items
                // 'None', 'Socks4', 'Socks5' and 'Http' must stay spelled as enum member names.
                _sftp.Proxy.Type = (ProxyType)Enum.Parse(typeof(ProxyType), cboProxyType.SelectedItem.ToString(), true);
                _sftp.Proxy.Host = txtProxyHost.Text;
                _sftp.Proxy.UserName = txtProxyUserName.Text;
                _sftp.Proxy.Password = txtProxyPassword.Text;
                _sftp.Proxy.Port = Convert.ToInt32(txtProxyPort.Text);

                // Logging is turned on only when a log file path was entered.
                if (txtFileLog.Text.Length > 0)
                    _sftp.EnableLogging(txtFileLog.Text);

                try
                {
                    // Only after Connect succeeds are the settings locked and the file panes
                    // enabled. On failure the form stays in its disconnected state and the error
                    // is shown.
                    _sftp.Connect();
                    groupLogin.Enabled = false;
                    groupOptions.Enabled = false;
                    btnConnect.Text = "Disconnect";
                    // The key must match a name in ConnectImageList, whose keys are 'connect' and
                    // 'disconnect'.
                    btnConnect.ImageKey = "disconnect";
                    ftpSplitContainer.Enabled = true;

                    // An empty name lists whatever directory the session starts in.
                    LoadRemoteDirectory(string.Empty);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "SFTP Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            else
            {
                // The session is closed and disposed, and the fields are unlocked, so the next
                // click builds a new session from them.
                _sftp.Disconnect();
                _sftp.Dispose();
                groupLogin.Enabled = true;
                groupOptions.Enabled = true;
                btnConnect.ImageKey = "connect";
                btnConnect.Text = "Connect";
                ftpSplitContainer.Enabled = false;
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Reads the library's default read/write timeout into its box, fills the drive list, shows
        /// the root of the working directory's drive and restores the saved host and user name. Any
        /// failure is shown, and the form still opens.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            try
            {
                _sftp = new SFTP();
                txtReadWriteTimeout.Text = _sftp.ReadWriteTimeout.ToString();

                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    // Drive names such as 'C:\' are compared with the root of the working
                    // directory to find the one to preselect.
                    if (drive.Name == Path.GetPathRoot(Environment.CurrentDirectory))
                    {
                        // Selecting the drive here raises cmboDrive_SelectedIndexChanged, which
                        // already loads that root; the lines after the loop set and load the same
                        // root again.
                        int i = cmboDrive.Items.Add(drive.Name);
                        cmboDrive.SelectedIndex = i;
                    }
                    else
                        cmboDrive.Items.Add(drive.Name);
                }

                // GetPathRoot gives the drive root of the working directory, for example 'C:\' for
                // 'C:\Apps\Demo'.
                CurrentLocalDirectory = Path.GetPathRoot(Environment.CurrentDirectory);

                LoadLocalDirectory(string.Empty);

                // Both values come from the current user's registry through GetReg and are empty
                // on a first run.
                txtHost.Text = GetReg("KellermanSoftware", "Kellerman SFTP", "Host");
                txtUserName.Text = GetReg("KellermanSoftware", "Kellerman SFTP", "Login");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Uploads every selected local entry into the remote current directory, with one modal
        /// progress form per entry.
        /// </summary>
        private void btnUpload_Click(object sender, EventArgs e)
        {
            try
            {
                // The '..' row is skipped, -1 means a file, and any other index is treated as a
                // folder.
                for (int i = 0; i < listLocal.SelectedItems.Count; i++)
                {
                    if (listLocal.SelectedItems[i].ImageIndex == 1)
                    {
                        //up directory
                        continue;
                    }
                    else if (listLocal.SelectedItems[i].ImageIndex == -1)
                    {
                        // The remote existence test uses the bare name. If the file exists, the
                        // user is offered a resume, and whatever the answer the loop stops, so
                        // later selections are not uploaded.
                        if (_sftp.FileExists(listLocal.SelectedItems[i].Text))
                        {
                            if (MessageBox.Show("File already exists! If you cancelled the upload and would like to resume it, press yes. If you did not cancel the upload, press no.", "Resume Upload", MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                // Every asynchronous transfer uses this wiring: subscribe the
                                // form's handlers, start the transfer, block on ShowDialog until
                                // the form closes, then unsubscribe. Removing with a new delegate
                                // works because delegates compare equal on target and method, so
                                // the closed form stops receiving events from the shared session.
                                ProgressForm pg = new ProgressForm();
                                pg.Sftp = _sftp;
                                pg.IsDownloading = false;
                                _sftp.FileProgressEvent += new SFTP.TransferProgressChangedEventHandler(pg.FtpProgressEvent);
                                _sftp.TransferCompleteEvent += new SFTP.TransferCompleteEventHandler(pg.FtpTransferCompleteEvent);
                                _sftp.ResumeUploadFileAsync(CurrentLocalDirectory + listLocal.SelectedItems[i].Text, _sftp.CurrentDirectory + listLocal.SelectedItems[i].Text);
                                pg.ShowDialog();
                                _sftp.FileProgressEvent -= new SFTP.TransferProgressChangedEventHandler(pg.FtpProgressEvent);
                                _sftp.TransferCompleteEvent -= new SFTP.TransferCompleteEventHandler(pg.FtpTransferCompleteEvent);
                                LoadRemoteDirectory(string.Empty);
                            }

                            return;
                        }
                        else
                        {
                            ProgressForm pg = new ProgressForm();
                            pg.Sftp = _sftp;
                            pg.IsDownloading = false;
                            _sftp.FileProgressEvent += new SFTP.TransferProgressChangedEventHandler(pg.FtpProgressEvent);
                            _sftp.TransferCompleteEvent += new SFTP.TransferCompleteEventHandler(pg.FtpTransferCompleteEvent);
                            // The remote path is the session's current directory plus the local
                            // name, so the file keeps its name on the server.
                            _sftp.UploadFileAsync(CurrentLocalDirectory + listLocal.SelectedItems[i].Text, _sftp.CurrentDirectory + listLocal.SelectedItems[i].Text);
                            pg.ShowDialog();
                            _sftp.FileProgressEvent -= new SFTP.TransferProgressChangedEventHandler(pg.FtpProgressEvent);
                            _sftp.TransferCompleteEvent -= new SFTP.TransferCompleteEventHandler(pg.FtpTransferCompleteEvent);
                            LoadRemoteDirectory(string.Empty);
                        }
                    }
                    else
                    {
                        ProgressForm pg = new ProgressForm();
                        pg.Sftp = _sftp;
                        pg.IsDownloading = false;
                        _sftp.FileProgressEvent += new SFTP.TransferProgressChangedEventHandler(pg.FtpProgressEvent);
                        _sftp.TransferCompleteEvent += new SFTP.TransferCompleteEventHandler(pg.FtpTransferCompleteEvent);
                        // A folder is sent with its own name as the remote target.
                        _sftp.UploadDirectoryAsync(CurrentLocalDirectory + listLocal.SelectedItems[i].Text, listLocal.SelectedItems[i].Text);
                        pg.ShowDialog();
                        _sftp.FileProgressEvent -= new SFTP.TransferProgressChangedEventHandler(pg.FtpProgressEvent);
                        _sftp.TransferCompleteEvent -= new SFTP.TransferCompleteEventHandler(pg.FtpTransferCompleteEvent);
                        LoadRemoteDirectory(string.Empty);
                    }
                }
            }
            catch (WebException ex)
            {
                MessageBox.Show("Web error:" + ex.Message);
            }
        }

        private void listRemote_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                // File rows (ImageIndex -1) are ignored. Folders and the '..' row navigate, the
                // latter through the '..' branch of LoadRemoteDirectory.
                if (listRemote.SelectedItems.Count == 0 || listRemote.SelectedItems[0].ImageIndex == -1)
                    return;

                LoadRemoteDirectory(listRemote.SelectedItems[0].Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnRemoteNewFolder_Click(object sender, EventArgs e)
        {
            // Adds a placeholder row and starts editing it. listRemote_AfterLabelEdit recognises a
            // creation by the placeholder text 'New Folder' together with ImageIndex 0.
            listRemote.LabelEdit = true;
            ListViewItem newItem = listRemote.Items.Add("New Folder");
            newItem.ImageIndex = 0;
            newItem.BeginEdit();
        }

        private void btnRemoteDelete_Click(object sender, EventArgs e)
        {
            // Acts on the first selected row only, and the '..' row is never deleted. Folders go
            // to DeleteDirectory and everything else to DeleteFile.
            if (listRemote.SelectedItems.Count == 0 || listRemote.SelectedItems[0].Text == "..")
                return;

            try
            {
                if (listRemote.SelectedItems[0].ImageIndex == 0)
                {
                    //directory
                    _sftp.DeleteDirectory(listRemote.SelectedItems[0].Text);
                }
                else
                {
                    _sftp.DeleteFile(listRemote.SelectedItems[0].Text);
                }
            }
            catch (WebException ex)
            {
                MessageBox.Show("Web error:" + ex.Message);
                return;
            }

            // The rebuild makes the deleted entry disappear from the pane.
            LoadRemoteDirectory(string.Empty);
        }

        private void btnRemoteRefresh_Click(object sender, EventArgs e)
        {
            LoadRemoteDirectory(string.Empty);
        }

        /// <summary>
        /// Applies an in-place edit on the server. CancelEdit starts true, so the typed label is
        /// dropped unless the server call reports success. A null label from a cancelled edit, or
        /// an empty one, changes nothing.
        /// </summary>
        private void listRemote_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            e.CancelEdit = true;

            if (string.IsNullOrEmpty(e.Label))
                return;

            try
            {
                // Folder rows split into create and rename by the placeholder text, and the
                // library's Boolean results decide whether the new label is kept.
                if (listRemote.Items[e.Item].ImageIndex == 0)
                {
                    //directory
                    if (listRemote.Items[e.Item].Text == "New Folder")
                    {
                        //create folder
                        if (_sftp.CreateDirectory(e.Label))
                        {
                            e.CancelEdit = false;
                        }
                        else
                        {
                            MessageBox.Show("Directory creation failed.");
                        }
                    }
                    else
                    {
                        //rename folder
                        if (_sftp.RenameDirectory(listRemote.Items[e.Item].Text, e.Label))
                        {
                            e.CancelEdit = false;
                        }
                        else
                        {
                            MessageBox.Show("Directory rename failed.");
                        }
                    }

                }
                else
                {
                    //rename file
                    if (_sftp.RenameFile(listRemote.Items[e.Item].Text, e.Label))
                    {
                        e.CancelEdit = false;
                    }
                    else
                    {
                        MessageBox.Show("File rename failed.");
                    }
                }
            }
            catch (WebException ex)
            {
                MessageBox.Show("Web error:" + ex.Message);
                return;
            }

            // Reloading rebuilds the list from the server, which also removes a placeholder row
            // whose creation returned false.
            LoadRemoteDirectory(string.Empty);
        }

        /// <summary>
        /// Turns on label editing and edits the first selected row; the rename itself happens in
        /// listRemote_AfterLabelEdit.
        /// </summary>
        private void btnRemoteRename_Click(object sender, EventArgs e)
        {
            if (listRemote.SelectedItems.Count == 0 || listRemote.SelectedItems[0].Text == "..")
                return;

            listRemote.LabelEdit = true;
            listRemote.SelectedItems[0].BeginEdit();
        }

        /// <summary>
        /// Same rule as the remote pane: files are ignored, and folders and '..' navigate.
        /// </summary>
        private void listLocal_DoubleClick(object sender, EventArgs e)
        {
            if (listLocal.SelectedItems.Count == 0 || listLocal.SelectedItems[0].ImageIndex == -1)
                return;

            LoadLocalDirectory(listLocal.SelectedItems[0].Text);
        }

        /// <summary>
        /// Local counterpart of listRemote_AfterLabelEdit, using System.IO. Each branch refuses a
        /// target name that already exists, so Directory.Move and File.Move never replace an entry.
        /// Any exception is reported as a generic failure, and the label is dropped.
        /// </summary>
        private void listLocal_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            e.CancelEdit = true;

            if (string.IsNullOrEmpty(e.Label))
                return;

            if (listLocal.Items[e.Item].ImageIndex == 0)
            {
                //directory
                if (listLocal.Items[e.Item].Text == "New Folder")
                {
                    //create folder
                    try
                    {
                        if (!Directory.Exists(CurrentLocalDirectory + e.Label))
                        {
                            Directory.CreateDirectory(CurrentLocalDirectory + e.Label);
                            e.CancelEdit = false;
                        }
                        else
                            MessageBox.Show("Directory creation failed.");
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Directory creation failed.");
                    }
                }
                else
                {
                    //rename folder
                    try
                    {
                        if (!Directory.Exists(CurrentLocalDirectory + e.Label))
                        {
                            Directory.Move(CurrentLocalDirectory + listLocal.Items[e.Item].Text, CurrentLocalDirectory + e.Label);
                            e.CancelEdit = false;
                        }
                        else
                            MessageBox.Show("Directory rename failed.");
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Directory rename failed.");
                    }
                }
            }
            else
            {
                //rename file
                try
                {
                    if (!File.Exists(CurrentLocalDirectory + e.Label))
                    {
                        File.Move(CurrentLocalDirectory + listLocal.Items[e.Item].Text, CurrentLocalDirectory + e.Label);
                        e.CancelEdit = false;
                    }
                    else
                        MessageBox.Show("File rename failed.");
                }
                catch (Exception)
                {
                    MessageBox.Show("File rename failed.");
                }
            }

            // The pane is always re-listed, which also clears a placeholder left by a failed
            // create.
            LoadLocalDirectory(string.Empty);
        }

        /// <summary>
        /// Same placeholder pattern as the remote New Dir button, recognised later by
        /// listLocal_AfterLabelEdit.
        /// </summary>
        private void btnLocalNewFolder_Click(object sender, EventArgs e)
        {
            listLocal.LabelEdit = true;
            ListViewItem newItem = listLocal.Items.Add("New Folder");
            newItem.ImageIndex = 0;
            newItem.BeginEdit();
        }

        private void btnLocalDelete_Click(object sender, EventArgs e)
        {
            // Label editing is switched off first. Only the first selected row is deleted, and a
            // folder is removed recursively with everything inside it.
            listLocal.LabelEdit = false;

            if (listLocal.SelectedItems.Count == 0 || listLocal.SelectedItems[0].Text == "..")
                return;

            try
            {
                string s = CurrentLocalDirectory + listLocal.SelectedItems[0].Text;
                if (listLocal.SelectedItems[0].ImageIndex == 0)
                {
                    //directory
                    Directory.Delete(s, true);
                }
                else
                {
                    File.Delete(s);
                }
            }
            catch (WebException ex)
            {
                MessageBox.Show("Web error:" + ex.Message);
                return;
            }
            catch (IOException ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            catch (UnauthorizedAccessException ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }

            LoadLocalDirectory(string.Empty);
        }

        private void btnLocalRefresh_Click(object sender, EventArgs e)
        {
            LoadLocalDirectory(string.Empty);
        }

        private void btnLocalRename_Click(object sender, EventArgs e)
        {
            if (listLocal.SelectedItems.Count == 0 || listLocal.SelectedItems[0].Text == "..")
                return;

            listLocal.LabelEdit = true;
            listLocal.SelectedItems[0].BeginEdit();
        }

        /// <summary>
        /// Downloads every selected remote entry into CurrentLocalDirectory.
        /// </summary>
        private void btnDownload_Click(object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i < listRemote.SelectedItems.Count; i++)
                {
                    // The '..' row is skipped, -1 means a file, and any other index is treated as
                    // a folder.
                    if (listRemote.SelectedItems[i].ImageIndex == 1)
                    {
                        //up directory
                        continue;
                    }
                    else if (listRemote.SelectedItems[i].ImageIndex == -1)
                    {
                        //download file
                        if (File.Exists(CurrentLocalDirectory + listRemote.SelectedItems[i].Text))
                        {
                            // A local file of the same name offers a resume, and the loop then
                            // stops whether or not the resume was chosen.
                            if (MessageBox.Show("File already exists! If you cancelled the download and would like to resume it, press yes. If you did not cancel the download, press no.", "Resume Download", MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                ProgressForm pg = new ProgressForm();
                                pg.Sftp = _sftp;
                                pg.IsDownloading = true;
                                _sftp.FileProgressEvent += new SFTP.TransferProgressChangedEventHandler(pg.FtpProgressEvent);
                                _sftp.TransferCompleteEvent += new SFTP.TransferCompleteEventHandler(pg.FtpTransferCompleteEvent);
                                // Download calls take the local path first and the remote name
                                // second.
                                _sftp.ResumeDownloadFileAsync(CurrentLocalDirectory + listRemote.SelectedItems[i].Text, listRemote.SelectedItems[i].Text);
                                // ShowDialog on a disposed form throws ObjectDisposedException, so
                                // the dialog is shown only while the form is still undisposed.
                                if (!pg.IsDisposed)
                                    pg.ShowDialog();
                                _sftp.FileProgressEvent -= new SFTP.TransferProgressChangedEventHandler(pg.FtpProgressEvent);
                                _sftp.TransferCompleteEvent -= new SFTP.TransferCompleteEventHandler(pg.FtpTransferCompleteEvent);
                                LoadLocalDirectory(string.Empty);
                            }

                            return;
                        }
                        else
                        {
                            ProgressForm pg = new ProgressForm();
                            pg.Sftp = _sftp;
                            pg.IsDownloading = true;
                            _sftp.FileProgressEvent += new SFTP.TransferProgressChangedEventHandler(pg.FtpProgressEvent);
                            _sftp.TransferCompleteEvent += new SFTP.TransferCompleteEventHandler(pg.FtpTransferCompleteEvent);
                            _sftp.DownloadFileAsync(CurrentLocalDirectory + listRemote.SelectedItems[i].Text, listRemote.SelectedItems[i].Text);
                            if (!pg.IsDisposed)
                                pg.ShowDialog();
                            _sftp.FileProgressEvent -= new SFTP.TransferProgressChangedEventHandler(pg.FtpProgressEvent);
                            _sftp.TransferCompleteEvent -= new SFTP.TransferCompleteEventHandler(pg.FtpTransferCompleteEvent);
                        }
                    }
                    else
                    {
                        ProgressForm pg = new ProgressForm();
                        pg.Sftp = _sftp;
                        pg.IsDownloading = true;
                        // Folder downloads report through OverallProgressEvent instead of
                        // FileProgressEvent, so that same event is the one removed afterwards. The
                        // local target is the current folder itself rather than a subfolder path.
                        _sftp.OverallProgressEvent += new SFTP.TransferProgressChangedEventHandler(pg.FtpProgressEvent);
                        _sftp.TransferCompleteEvent += new SFTP.TransferCompleteEventHandler(pg.FtpTransferCompleteEvent);
                        _sftp.DownloadDirectoryAsync(CurrentLocalDirectory, listRemote.SelectedItems[i].Text);
                        if (!pg.IsDisposed)
                            pg.ShowDialog();
                        _sftp.OverallProgressEvent -= new SFTP.TransferProgressChangedEventHandler(pg.FtpProgressEvent);
                        _sftp.TransferCompleteEvent -= new SFTP.TransferCompleteEventHandler(pg.FtpTransferCompleteEvent);
                    }
                }
                // One reload after the loop covers all the finished downloads.
                LoadLocalDirectory(string.Empty);
            }
            catch (WebException ex)
            {
                MessageBox.Show("Web error:" + ex.Message);
            }
        }

        /// <summary>
        /// Pushes selected local entries: plain files upload with no existence check, while folders
        /// go through SynchronizeUploadAsync under their own name.
        /// </summary>
        private void btnSync_Click(object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i < listLocal.SelectedItems.Count; i++)
                {

                    if (listLocal.SelectedItems[i].ImageIndex == 1)
                    {
                        //up directory
                        continue;
                    }
                    else if (listLocal.SelectedItems[i].ImageIndex == -1)
                    {
                        ProgressForm pg = new ProgressForm();
                        pg.Sftp = _sftp;
                        pg.IsDownloading = false;
                        _sftp.FileProgressEvent += new SFTP.TransferProgressChangedEventHandler(pg.FtpProgressEvent);
                        _sftp.TransferCompleteEvent += new SFTP.TransferCompleteEventHandler(pg.FtpTransferCompleteEvent);
                        _sftp.UploadFileAsync(CurrentLocalDirectory + listLocal.SelectedItems[i].Text, _sftp.CurrentDirectory + listLocal.SelectedItems[i].Text);
                        pg.ShowDialog();
                        _sftp.FileProgressEvent -= new SFTP.TransferProgressChangedEventHandler(pg.FtpProgressEvent);
                        _sftp.TransferCompleteEvent -= new SFTP.TransferCompleteEventHandler(pg.FtpTransferCompleteEvent);
                        LoadRemoteDirectory(string.Empty);
                    }
                    else
                    {
                        ProgressForm pg = new ProgressForm();
                        pg.Sftp = _sftp;
                        pg.IsDownloading = false;
                        _sftp.FileProgressEvent += new SFTP.TransferProgressChangedEventHandler(pg.FtpProgressEvent);
                        _sftp.TransferCompleteEvent += new SFTP.TransferCompleteEventHandler(pg.FtpTransferCompleteEvent);
                        _sftp.SynchronizeUploadAsync(CurrentLocalDirectory + listLocal.SelectedItems[i].Text, listLocal.SelectedItems[i].Text);
                        pg.ShowDialog();
                        _sftp.FileProgressEvent -= new SFTP.TransferProgressChangedEventHandler(pg.FtpProgressEvent);
                        _sftp.TransferCompleteEvent -= new SFTP.TransferCompleteEventHandler(pg.FtpTransferCompleteEvent);
                        LoadRemoteDirectory(string.Empty);
                    }
                }
            }
            catch (WebException ex)
            {
                MessageBox.Show("Web error:" + ex.Message);
            }
        }

        /// <summary>
        /// Switching drives jumps to that drive's root; a drive name such as 'C:\' already ends in
        /// a separator.
        /// </summary>
        private void cmboDrive_SelectedIndexChanged(object sender, EventArgs e)
        {
            CurrentLocalDirectory = cmboDrive.Text;
            LoadLocalDirectory(string.Empty);
        }

        /// <summary>
        /// Combo entries hold full directory strings, so CurrentDirectory is cleared first and
        /// LoadRemoteDirectory's append yields exactly the chosen path. The _loading test ignores
        /// the event raised when LoadRemoteDirectory sets the selection itself.
        /// </summary>
        private void cmboRemotePath_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_loading)
            {
                _sftp.CurrentDirectory = "";
                LoadRemoteDirectory((string)cmboRemotePath.SelectedItem);
            }
        }

        /// <summary>
        /// Shows one size message per selected file. didOne stays false when only folders or the
        /// '..' row are selected, and that triggers the reminder after the loop.
        /// </summary>
        private void btnFileSize_Click(object sender, EventArgs e)
        {
            bool didOne = false;

            try
            {
                for (int i = 0; i < listRemote.SelectedItems.Count; i++)
                {

                    if (listRemote.SelectedItems[i].ImageIndex == 1)
                    {
                        //up directory
                        continue;
                    }
                    else if (listRemote.SelectedItems[i].ImageIndex == -1)
                    {
                        MessageBox.Show(_sftp.GetFileSize(listRemote.SelectedItems[i].Text).ToString());
                        didOne = true;
                    }
                }
            }
            catch (WebException ex)
            {
                MessageBox.Show("Web error:" + ex.Message);
                return;
            }

            if (!didOne)
                MessageBox.Show("Please select a file!");
        }

        /// <summary>
        /// Folder counterpart of btnFileSize_Click: only ImageIndex 0 rows are measured, under a
        /// wait cursor, because each GetDirectorySize call blocks.
        /// </summary>
        private void btnDirSize_Click(object sender, EventArgs e)
        {
            bool didOne = false;
            this.Cursor = Cursors.WaitCursor;

            try
            {
                for (int i = 0; i < listRemote.SelectedItems.Count; i++)
                {

                    if (listRemote.SelectedItems[i].ImageIndex == 1)
                    {
                        //up directory
                        continue;
                    }
                    else if (listRemote.SelectedItems[i].ImageIndex == 0)
                    {
                        MessageBox.Show(_sftp.GetDirectorySize(listRemote.SelectedItems[i].Text).ToString());
                        didOne = true;
                    }
                }

                if (!didOne)
                    MessageBox.Show("Please select a directory!");
            }
            catch (WebException ex)
            {
                MessageBox.Show("Web error:" + ex.Message);
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Same shape as btnFileSize_Click, showing each selected file's date from GetFileDate.
        /// </summary>
        private void btnFileDate_Click(object sender, EventArgs e)
        {
            bool didOne = false;

            try
            {
                for (int i = 0; i < listRemote.SelectedItems.Count; i++)
                {

                    if (listRemote.SelectedItems[i].ImageIndex == 1)
                    {
                        //up directory
                        continue;
                    }
                    else if (listRemote.SelectedItems[i].ImageIndex == -1)
                    {
                        MessageBox.Show(_sftp.GetFileDate(listRemote.SelectedItems[i].Text).ToString());
                        didOne = true;
                    }
                }
            }
            catch (WebException ex)
            {
                MessageBox.Show("Web error:" + ex.Message);
                return;
            }

            if (!didOne)
                MessageBox.Show("Please select a file!");
        }

        /// <summary>
        /// Blocking upload of the first selected entry through UploadFileUnique. The returned
        /// string is the name actually used on the server, shown after the pane is refreshed.
        /// </summary>
        private void btnUploadUnique_Click(object sender, EventArgs e)
        {
            if (listLocal.SelectedItems.Count == 0 || listLocal.SelectedItems[0].Text == "..")
                return;

            this.Cursor = Cursors.WaitCursor;
            try
            {
                string s = _sftp.UploadFileUnique(CurrentLocalDirectory + listLocal.SelectedItems[0].Text, listLocal.SelectedItems[0].Text);
                LoadRemoteDirectory(string.Empty);
                MessageBox.Show("Uploaded file as:" + s);
            }
            catch (WebException ex)
            {
                MessageBox.Show("Web error:" + ex.Message);
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Blocking variant of the upload loop. The first selected file that already exists
        /// remotely stops the whole loop, and each finished entry reloads the remote pane before
        /// the next one begins.
        /// </summary>
        private void btnSyncUpload_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                for (int i = 0; i < listLocal.SelectedItems.Count; i++)
                {
                    if (listLocal.SelectedItems[i].ImageIndex == 1)
                    {
                        //up directory
                        continue;
                    }
                    else if (listLocal.SelectedItems[i].ImageIndex == -1)
                    {
                        if (_sftp.FileExists(listLocal.SelectedItems[i].Text))
                        {
                            MessageBox.Show("File already exists!");
                            this.Cursor = Cursors.Default;
                            return;
                        }
                        _sftp.UploadFile(CurrentLocalDirectory + listLocal.SelectedItems[i].Text, _sftp.CurrentDirectory + listLocal.SelectedItems[i].Text);
                        LoadRemoteDirectory(string.Empty);
                    }
                    else
                    {
                        _sftp.UploadDirectory(CurrentLocalDirectory + listLocal.SelectedItems[i].Text, listLocal.SelectedItems[i].Text);
                        LoadRemoteDirectory(string.Empty);
                    }
                }
            }
            catch (WebException ex)
            {
                MessageBox.Show("Web error:" + ex.Message);
                // The cursor is reset on this exit as well as after the loop.
                this.Cursor = Cursors.Default;
                return;
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Deletes remote entries matching '*.txt' through the library, whatever rows are selected,
        /// then reloads.
        /// </summary>
        private void btnDeleteWildcard_Click(object sender, EventArgs e)
        {
            try
            {
                _sftp.DeleteByWildcard("*.txt", false);
            }
            catch (WebException ex)
            {
                MessageBox.Show("Web error:" + ex.Message);
                return;
            }

            LoadRemoteDirectory(string.Empty);
        }

        /// <summary>
        /// Blocking download of each selected entry. Unlike btnDownload_Click, an existing local
        /// file gets no resume prompt, and the remote path is written out with the session's
        /// current directory.
        /// </summary>
        private void btnDownloadSync_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                for (int i = 0; i < listRemote.SelectedItems.Count; i++)
                {
                    if (listRemote.SelectedItems[i].ImageIndex == 1)
                    {
                        //up directory
                        continue;
                    }
                    else if (listRemote.SelectedItems[i].ImageIndex == -1)
                    {
                        //download file
                        _sftp.DownloadFile(CurrentLocalDirectory + listRemote.SelectedItems[i].Text, _sftp.CurrentDirectory + listRemote.SelectedItems[i].Text);
                        LoadLocalDirectory(string.Empty);
                    }
                    else
                    {
                        _sftp.DownloadDirectory(CurrentLocalDirectory, listRemote.SelectedItems[i].Text);
                        LoadLocalDirectory(string.Empty);
                    }
                }
            }
            catch (WebException ex)
            {
                MessageBox.Show("Web error:" + ex.Message);
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Writes one string under HKEY_CURRENT_USER\SOFTWARE\&lt;company&gt;\&lt;program&gt;,
        /// creating the key when it is missing. sValue is the value name and sSetting its data, so
        /// passing 'Host' and txtHost.Text stores the host under the value 'Host'.
        /// </summary>
        public static void SaveReg(string sCompanyName, string sProgramName, string sValue, string sSetting)
        {
            string sSubKey = "SOFTWARE\\" + sCompanyName + "\\" + sProgramName;
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(sSubKey);
            if (rk != null)
                rk.SetValue(sValue, sSetting);
        }

        /// <summary>
        /// Reads a value written by SaveReg. A missing key and a missing value both give an empty
        /// string, so callers never receive null.
        /// </summary>
        public static string GetReg(string sCompanyName, string sProgramName, string sValue)
        {
            string sSetting = string.Empty;
            string sKeyName = "SOFTWARE\\" + sCompanyName + "\\" + sProgramName;
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(sKeyName);
            if (rk != null)
                sSetting = rk.GetValue(sValue, "").ToString();

            return sSetting;
        }

        /// <summary>
        /// Disconnects the session and stores the current host and user name, so Form1_Load can
        /// restore them on the next run.
        /// </summary>
        private void TestTransfer_FormClosing(object sender, FormClosingEventArgs e)
        {
            _sftp.Disconnect();
            SaveReg("KellermanSoftware", "Kellerman SFTP", "Host", txtHost.Text);
            SaveReg("KellermanSoftware", "Kellerman SFTP", "Login", txtUserName.Text);
        }

        /// <summary>
        /// Fills the private key path only when the dialog returns OK; cancelling keeps the old
        /// text.
        /// </summary>
        private void btnPrivateKey_Click(object sender, EventArgs e)
        {
            if (fileDialog.ShowDialog(this) == DialogResult.OK)
                txtPrivateKey.Text = fileDialog.FileName;
        }

    }
}
