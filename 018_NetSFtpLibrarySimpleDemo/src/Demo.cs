/*
 * Runs a Windows Forms window that logs into an SFTP server with the values typed into its fields,
 * then lets the user browse, create, rename, delete, upload and download remote files and
 * directories. One SFTP object is shared by every handler; Demo_Load builds it, and it is rebuilt
 * after each disconnect. Directory listings are kept in _files and shown in two tree views,
 * directories in one and files in the other. Transfers run asynchronously: the starting handler
 * disables the command buttons, progress events write status text, and the completion event
 * reloads the listing and enables the buttons again. Because those events may arrive off the UI
 * thread, SetStatus, SetCommandGui and LoadDirectory pass themselves to the UI thread through
 * Invoke.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using TortaliaSoftware.NetSFtpLibrary;
 
namespace NetSFtpLibrarySimpleDemo
{
    public partial class Demo : Form 
    {
        public Demo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shared session used by every handler. Demo_Load replaces it with a new instance after
        /// each disconnect, so handlers read the field each time instead of keeping their own
        /// reference.
        /// </summary>
        private SFTP _sftp;
        /// <summary>
        /// Listing last returned by GetDirectoryListing in LoadDirectory; every reload overwrites
        /// it.
        /// </summary>
        private List<FTPFileInfo> _files;

        #region Event Handlers

        /// <summary>
        /// Runs when an asynchronous transfer finishes. An empty name reloads the current directory
        /// without changing the path. It also enables the buttons that the starting handler
        /// disabled.
        /// </summary>
        void FtpTransferCompleted(object sender, TransferCompletedEventArgs e)
        {
            SetStatus("File transfer completed...");
            LoadDirectory(string.Empty);
            SetCommandGui(true);
        }

        /// <summary>
        /// Both the overall and the per-file progress events write to the same status label, so the
        /// most recent event wins. For example, 50 percent of 1024 bytes shows "50% (512 of 1024
        /// bytes)".
        /// </summary>
        void FtpTransferProgressChangedEvent(object sender, TransferProgressChangedEventArgs e)
        {
            SetStatus("Transfer [" 
                + _sftp.CurrentFileBeingTransferred 
                + " in " 
                + _sftp.CurrentDirectoryBeingTransferred 
                + "]: "
                + e.ProgressPercentage.ToString() 
                + "% (" 
                + e.BytesTransferred.ToString() 
                + " of " 
                + e.TotalBytesToTransfer.ToString() 
                + " bytes)");
        }

        /// <summary>
        /// Runs on the form's Load event and again after each disconnect. Each call creates a fresh
        /// session with logging on and subscribes this form's three handlers to it.
        /// </summary>
        private void Demo_Load(object sender, EventArgs e)
        {
            _sftp = new SFTP();
            _sftp.EnableLogging();
            _sftp.OverallProgressEvent += FtpTransferProgressChangedEvent;
            _sftp.FileProgressEvent += FtpTransferProgressChangedEvent;
            _sftp.TransferCompleteEvent += FtpTransferCompleted;
        }

        #endregion
      
        #region Private Methods

        /// <summary>
        /// Disabled while connected, so the values used by Connect cannot be edited; enabled again
        /// on disconnect.
        /// </summary>
        private void SetConnectGui(bool enabled)
        {
            txtHost.Enabled = enabled;
            txtLogin.Enabled = enabled;
            txtPass.Enabled = enabled;
            txtPort.Enabled = enabled;
            txtPrivateKeyFile.Enabled = enabled;
            txtPassphrase.Enabled = enabled;            
            chkOverWrite.Enabled = enabled;
            chkReadOnly.Enabled = enabled;
        }


        private void SetCommandGui(bool enabled)
        {
            // When called off the UI thread, as from the transfer-complete event, the method
            // passes itself to Invoke and returns, so the buttons are only touched on the UI
            // thread.
            if (InvokeRequired)
            {
                var s = new SetCommandGuiDelegate(SetCommandGui);
                Invoke(s, enabled);
                return;
            }

            btnCreateDirectory.Enabled = enabled;
            btnDeleteDirectory.Enabled = enabled;
            btnDownloadDir.Enabled = enabled;
            btnUploadDir.Enabled = enabled;
            btnDownloadFile.Enabled = enabled;
            btnUploadFile.Enabled = enabled;
            btnDeleteFile.Enabled = enabled;
            btnRenameFile.Enabled = enabled;
        }


        private void SetStatus(string s)
        {
            // Same pattern as SetCommandGui, but it invokes through the status strip.
            if (status.InvokeRequired)
            {
                var d = new SetStatusDelegate(SetStatus);
                status.Invoke(d, new object[] { s });
            }
            else
            {
                // Items are looked up by the names "Label" and "FTPCode" set in the designer.
                // Refresh repaints at once, so the text is visible before a blocking session call
                // that follows.
                status.Items["Label"].Text = s;
                status.Refresh();
            }
        }

        /// <summary>
        /// Shows the text of the session's last response. It is called only from click and
        /// label-edit handlers, which run on the UI thread.
        /// </summary>
        private void SetCode(FtpResponse response)
        {
            status.Items["FTPCode"].Text = "FTP Status: " + response.Text;
            status.Refresh();
        }


        private delegate void SetStatusDelegate(string text);
        private delegate void SetCommandGuiDelegate(bool enabled);
        private delegate void LoadDirectoryDelegate(string path); 

        /// <summary>
        /// An empty dirName reloads the current directory. Any other name is appended directly to
        /// CurrentDirectory before listing. Both trees are then cleared and refilled from the new
        /// listing.
        /// </summary>
        private void LoadDirectory(string dirName)
        {
            SetStatus("Loading directory listing...");

            // Off the UI thread, the whole method runs again through Invoke, so the loading
            // message is set a second time.
            if (treeDir.InvokeRequired)
            {
                var d = new LoadDirectoryDelegate(LoadDirectory);
                this.Invoke(d, new object[] { dirName });
            }
            else
            {
                if (dirName.Length > 0) _sftp.CurrentDirectory = _sftp.CurrentDirectory + dirName;
                
                _files = _sftp.GetDirectoryListing();
                treeDir.Nodes.Clear();
                treeFiles.Nodes.Clear();

                // Set when the listing contains "." or ".."; otherwise a ".." node is inserted at
                // the top, so there is always an entry for double-click navigation upward.
                var hasParent = false;

                foreach (var info in _files)
                {
                    if (info.IsDirectory)
                    {
                        treeDir.Nodes.Add(info.FileName);
                        if (info.FileName == ".." || info.FileName == ".") hasParent = true;
                    }
                    else
                    {
                        var node = treeFiles.Nodes.Add(info.FileName);
                        // The file tree shows node tooltips, so hovering shows each file's
                        // modified time and size from the listing.
                        node.ToolTipText = "Modified: " + info.Modified + "\nSize: " + info.SizeInBytes;
                    }
                }

                if (!hasParent) treeDir.Nodes.Insert(0, "..");

                SetStatus(string.Empty);
            }

            
        }
         


        #endregion

        #region Event Handlers

        /// <summary>
        /// The button works as a toggle keyed on its text: "Go" connects and "Dispose" tears the
        /// session down. It is disabled during the work, which blocks a second click.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            btnConnect.Enabled = false;

            if (btnConnect.Text == "Go")
            {

                SetStatus("Logging in...");
                SetConnectGui(false);
                // All form values are copied onto the session before Connect is called. The port
                // text defaults to 22 in the designer.
                _sftp.HostAddress = txtHost.Text;
                _sftp.UserName = txtLogin.Text;
                _sftp.Password = txtPass.Text;                             
                _sftp.Port = int.Parse(txtPort.Text);
                _sftp.OverwriteFiles = chkOverWrite.Checked;
                _sftp.OverwriteReadOnlyFiles = chkReadOnly.Checked;
                _sftp.SshKeyFile = txtPrivateKeyFile.Text;
                _sftp.SshPassphrase = txtPassphrase.Text;

                _sftp.Connect();


                // Once connected, the listing is loaded and the button text is switched, so the
                // next click takes the disconnect branch.
                LoadDirectory(string.Empty);
                btnConnect.Text = "Dispose";
                SetCommandGui(true);
            }
            else
            {
                // After Disconnect and Dispose, Demo_Load builds a new session and subscribes to
                // its events, because the disposed object is not used again.
                _sftp.Disconnect();
                _sftp.Dispose();
                Demo_Load(this, EventArgs.Empty);
                treeDir.Nodes.Clear();
                treeFiles.Nodes.Clear();               
                btnConnect.Text = "Go";
                SetConnectGui(true);
                SetCommandGui(false);
            }

            btnConnect.Enabled = true;
        }

        private void btnDeleteDirectory_Click(object sender, EventArgs e)
        {

            if (treeDir.SelectedNode != null)
            {
                // "." and ".." are skipped without a message. The tree reloads only when the
                // session reports success; on failure the old listing stays.
                if (treeDir.SelectedNode.Text != "." && treeDir.SelectedNode.Text != "..")
                {
                    SetStatus("Deleting directory...");
                    if (_sftp.DeleteDirectory(treeDir.SelectedNode.Text))
                    {
                        SetStatus(string.Empty);
                        LoadDirectory(string.Empty);
                        SetCode(_sftp.LastFtpResponse);
                    }
                    else
                        SetStatus("Directory deletion failed...");
                }

            }
            else
                MessageBox.Show("Please select a directory to delete!");
        }

        private void btnDeleteFile_Click(object sender, EventArgs e)
        {

            if (treeFiles.SelectedNode != null)
            {
                SetStatus("Deleting file...");
                // The result is not checked. The listing is reloaded and the server response is
                // shown either way.
                _sftp.DeleteFile(treeFiles.SelectedNode.Text);
                LoadDirectory(string.Empty);
                SetCode(_sftp.LastFtpResponse);
            }
            else
                MessageBox.Show("Please select a file to delete!");
        }

        private void treeDir_DoubleClick(object sender, EventArgs e)
        {
            // The selected name, including "..", goes to LoadDirectory, which appends it to the
            // current path.
            if (treeDir.SelectedNode != null) LoadDirectory(treeDir.SelectedNode.Text);
        }

        private void btnRenameFile_Click(object sender, EventArgs e)
        {

            if (treeFiles.SelectedNode == null)
            {
                MessageBox.Show("Please select a file to rename!");
            }
            else
            {
                // Label editing is switched on only for this edit; treeFiles_AfterLabelEdit
                // switches it off again.
                treeFiles.LabelEdit = true;
                if (!treeFiles.SelectedNode.IsEditing) treeFiles.SelectedNode.BeginEdit();
            }

        }

        private void treeFiles_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {

            // A null label means the edit was cancelled or left unchanged, so nothing is sent. A
            // blank name or one that already exists on the server cancels the edit, and the node
            // keeps its old text.
            if (e.Label != null)
            {
                if (e.Label.Length > 0)
                {
                    SetStatus("Checking for file existence...");
                    if (_sftp.FileExists(e.Label))
                    {
                        MessageBox.Show("File already exists!");
                        e.CancelEdit = true;
                    }
                    else
                    {
                        SetStatus("Renaming file...");
                        // Renames from the node's old text to the new label; both are names in the
                        // current directory.
                        _sftp.RenameFile(e.Node.Text, e.Label);
                        SetCode(_sftp.LastFtpResponse);
                    }
                    SetStatus(string.Empty);
                }
                else
                {
                    MessageBox.Show("File name's cannot be blank!");
                    e.CancelEdit = true;
                }
            }

            treeFiles.LabelEdit = false;
        }

        private void treeDir_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e.Label != null)
            {
                if (e.Label.Length > 0)
                {

                    var found = false;

                    // Duplicates are checked only against names already in the tree. The node
                    // being edited is skipped through IsEditing, so it cannot match itself.
                    foreach (TreeNode node in treeDir.Nodes)
                    {
                        if (node.Text == e.Label && !node.IsEditing)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        e.CancelEdit = true;
                        // The placeholder node added by btnCreateDirectory_Click is removed when
                        // its name collides.
                        e.Node.Remove();
                        MessageBox.Show("Directory already exists!");
                    }
                    else
                    {
                        SetStatus("Creating directory...");
                        // The directory is created only here, after the user confirms a name for
                        // the placeholder node.
                        _sftp.CreateDirectory(e.Label);
                        SetCode(_sftp.LastFtpResponse);
                    }

                    SetStatus(string.Empty);
                }
                else
                {
                    MessageBox.Show("Directory name cannot be blank!");
                    e.CancelEdit = true;
                }
            }

            treeDir.LabelEdit = false;
        }

        private void btnUploadFile_Click(object sender, EventArgs e)
        {

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Only the file name is kept, so the upload lands in the current remote directory
                // under the same name. It is refused when that name already exists there.
                var file = Path.GetFileName(openFileDialog.FileName);

                if (!_sftp.FileExists(file))
                {
                    SetCommandGui(false);
                    // The buttons stay disabled until TransferCompleteEvent enables them again.
                    _sftp.UploadFileAsync(openFileDialog.FileName, file);
                }
                else
                {
                    MessageBox.Show("File already exists!");
                }

            }
        }

        private void btnDownloadFile_Click(object sender, EventArgs e)
        {

            if (treeFiles.SelectedNode == null)
            {
                MessageBox.Show("Please select a file to download!");
            }
            else
            {
                // The save dialog is prefilled with the remote name. DownloadFileAsync takes the
                // local path first and the remote name second.
                saveFileDialog.FileName = treeFiles.SelectedNode.Text;

                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    SetCommandGui(false);
                    _sftp.DownloadFileAsync(saveFileDialog.FileName, treeFiles.SelectedNode.Text);
                }

            }
        }

        private void btnCreateDirectory_Click(object sender, EventArgs e)
        {
            treeDir.LabelEdit = true;
            // The placeholder uses "New Directory" as both key and text, and editing starts at
            // once; treeDir_AfterLabelEdit does the creation.
            var node = treeDir.Nodes.Add("New Directory", "New Directory");
            treeDir.SelectedNode = node;
            node.BeginEdit();
        }

        private void btnUploadDir_Click(object sender, EventArgs e)
        {
            if (folderBrowser.ShowDialog() == DialogResult.OK)
            {
                SetCommandGui(false);
                var dir = new DirectoryInfo(folderBrowser.SelectedPath);
                // The remote directory is named after the last segment of the local path; for
                // example, C:\data\photos becomes "photos".
                _sftp.UploadDirectoryAsync(folderBrowser.SelectedPath, dir.Name);
            }
        }

        private void btnDownloadDir_Click(object sender, EventArgs e)
        {
            if (treeDir.SelectedNode == null)
            {
                SetCommandGui(true);
                MessageBox.Show("Please select a directory to download!");
            }
            else
            {
                if (folderBrowser.ShowDialog() == DialogResult.OK)
                {
                    SetCommandGui(false);
                    // The local target folder comes first, followed by the remote directory name
                    // picked in the tree.
                    _sftp.DownloadDirectoryAsync(folderBrowser.SelectedPath, treeDir.SelectedNode.Text);
                }
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Asks the session to stop the running asynchronous transfer.
            _sftp.Cancel();
        }

        private void btnPrivateKeyFile_Click(object sender, EventArgs e)
        {
            // Uses the same openFileDialog as the upload button, so the two share its last folder
            // and file name.
            if(openFileDialog.ShowDialog()==DialogResult.OK)
            {
                txtPrivateKeyFile.Text = openFileDialog.FileName;
            }
        }

        #endregion


    }
}
