/*
 * Drives two WinForms demo applications end to end through FormHost. The tests fill the connection
 * text boxes and invoke the private click handlers by reflection. They point the file dialog or
 * the local pane at a temp file, upload it, and wait for the remote view to show it. A separate
 * SFTP session then checks and removes the file, which proves the demo's own disconnect kept the
 * upload. Random file and folder names keep runs from colliding on the shared server.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TortaliaSoftware.NetSFtpLibrary;
using Xunit;

namespace Tests.Sftp
{
    /// <summary>
    /// The demos 007 and 018 drive one transfer each through their own handlers against the loopback sshd
    /// </summary>
    [Collection("Sftp demos")]
    public class DemoTests
    {
        /// <summary>
        /// Opens its own session only after the demo has closed. Comparing the ASCII text proves
        /// the demo uploaded the file unaltered, and deleting it keeps the server directory from
        /// growing between runs.
        /// </summary>
        private static void AssertUploadedAndDelete(string name, string text)
        {
            using (SFTP sftp = SftpServer.Create())
            {
                var back = new MemoryStream();
                sftp.DownloadStream(back, name);
                Assert.Equal(text, System.Text.Encoding.ASCII.GetString(back.ToArray()));
                sftp.DeleteFile(name);
            }
        }

        [Fact]
        public void SimpleDemoUploadsAFileThroughItsHandlers()
        {
            // Eight hex characters of a GUID keep the remote name short yet unlikely to repeat.
            string name = "simple-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".txt";
            string localDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(localDir);
            File.WriteAllText(Path.Combine(localDir, name), "from the simple demo");

            // The factory runs on FormHost's STA thread, so the form is created on the thread that
            // owns its message loop.
            using (var host = new FormHost(() => new NetSFtpLibrarySimpleDemo.Demo()))
            {
                // Text boxes are set through On because WinForms controls must be touched on the
                // thread that created them.
                host.On(() =>
                {
                    host.Control<TextBox>("txtHost").Text = SftpServer.Host;
                    host.Control<TextBox>("txtPort").Text = "2222";
                    host.Control<TextBox>("txtLogin").Text = "sftptest";
                    host.Control<TextBox>("txtPass").Text = "sftptest";
                    return null;
                });
                // Call blocks until the handler returns. The connect button's caption reading
                // Dispose is then how this demo shows it is connected.
                host.Call("btnConnect_Click", null, EventArgs.Empty);
                Assert.Equal("Dispose", host.On(() => host.Control<Button>("btnConnect").Text));

                var dialog = host.Control<OpenFileDialog>("openFileDialog");
                host.On(() => { dialog.InitialDirectory = localDir; dialog.FileName = name; return null; });
                // The timer is armed before the click because Call blocks while the handler waits
                // on the dialog. Only a timer already running on the form thread can accept it.
                host.AcceptNextDialog();
                host.Call("btnUploadFile_Click", null, EventArgs.Empty);

                // the completion handler reloads the listing and enables the commands again
                Assert.True(host.WaitFor(() => host.Control<TreeView>("treeFiles").Nodes.Cast<TreeNode>().Any(n => n.Text == name)
                                               && host.Control<Button>("btnUploadFile").Enabled));
                // Clicking the same button again ends the demo's session before the host closes
                // the form.
                host.Call("btnConnect_Click", null, EventArgs.Empty);
            }

            // Checked only after the host is disposed, so the demo's form and session are already
            // closed.
            AssertUploadedAndDelete(name, "from the simple demo");
            Directory.Delete(localDir, true);
        }

        [Fact]
        public void FullDemoUploadsAFileThroughItsHandlers()
        {
            string name = "full-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".txt";
            string localDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(localDir);
            File.WriteAllText(Path.Combine(localDir, name), "from the full demo");

            using (var host = new FormHost(() => new KellermanSoftware.NetSftpLibraryDemo.Demo()))
            {
                host.On(() =>
                {
                    host.Control<TextBox>("txtHost").Text = SftpServer.Host;
                    host.Control<TextBox>("txtPort").Text = "2222";
                    host.Control<TextBox>("txtUserName").Text = "sftptest";
                    host.Control<TextBox>("txtPassword").Text = "sftptest";
                    return null;
                });
                host.Call("btnConnect_Click", null, EventArgs.Empty);
                Assert.Equal("Disconnect", host.On(() => host.Control<Button>("btnConnect").Text));

                // the local pane shows the directory; the file is selected and uploaded with the progress form
                host.Set("CurrentLocalDirectory", localDir);
                // LoadLocalDirectory is called after the property is set, so listLocal is filled
                // from the temp folder before an item is selected. Its string argument is passed
                // empty.
                host.Call("LoadLocalDirectory", string.Empty);
                host.On(() =>
                {
                    ListView local = host.Control<ListView>("listLocal");
                    // Single throws if the file is missing or listed twice, so a bad local pane
                    // fails here rather than at the upload.
                    local.Items.Cast<ListViewItem>().Single(i => i.Text == name).Selected = true;
                    return null;
                });
                host.Call("btnUpload_Click", null, EventArgs.Empty);

                // WaitFor polls until listRemote shows the name, allowing the upload to finish
                // after btnUpload_Click has returned.
                Assert.True(host.WaitFor(() => host.Control<ListView>("listRemote").Items.Cast<ListViewItem>().Any(i => i.Text == name)));
                host.Call("btnConnect_Click", null, EventArgs.Empty);
            }

            AssertUploadedAndDelete(name, "from the full demo");
            Directory.Delete(localDir, true);
        }
    }
}
