/*
 * A dialog that follows one transfer of the SFTP class. FtpProgressEvent and
 * FtpTransferCompleteEvent take the transfer's event arguments and pass their UI work to the
 * form's thread with BeginInvoke, so they can be raised from another thread. _completed records
 * completion so that a transfer ending before the form appears still closes it once shown. Cancel
 * forwards to Sftp.Cancel, so Sftp must be set before the user can press it.
 */
using System;
using System.Windows.Forms;
using TortaliaSoftware.NetSFtpLibrary;

namespace KellermanSoftware.NetSftpLibraryDemo
{
    /// <summary>
    /// Shows the progress of an asynchronous transfer, cancels it on request and closes when it completes
    /// </summary>
    public partial class ProgressForm : Form
    {
        private readonly ProgressBar progressBar = new ProgressBar();
        private readonly Label lblStatus = new Label();
        private readonly Button btnCancel = new Button();
        private bool _completed;

        public ProgressForm()
        {
            Text = "Transfer";
            ClientSize = new System.Drawing.Size(400, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            lblStatus.SetBounds(12, 10, 376, 20);
            progressBar.SetBounds(12, 35, 376, 20);
            btnCancel.SetBounds(313, 65, 75, 25);
            btnCancel.Text = "Cancel";
            btnCancel.Click += btnCancel_Click;
            Controls.AddRange(new Control[] { lblStatus, progressBar, btnCancel });
            Shown += ProgressForm_Shown;
        }

        /// <summary>The SFTP instance doing the transfer</summary>
        public SFTP Sftp { get; set; }

        /// <summary>True for a download, false for an upload</summary>
        public bool IsDownloading { get; set; }

        public void FtpProgressEvent(object sender, TransferProgressChangedEventArgs e)
        {
            // BeginInvoke needs a window handle, so updates that arrive before the handle exists
            // are dropped instead of throwing.
            if (!IsHandleCreated)
                return;
            BeginInvoke((MethodInvoker)delegate
            {
                // ProgressBar.Value throws outside its range, which defaults to 0 to 100, so the
                // percentage is clamped: 130 shows as 100 and -5 shows as 0.
                progressBar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
                lblStatus.Text = string.Format("{0} {1} of {2} bytes", IsDownloading ? "Downloaded" : "Uploaded", e.BytesTransferred, e.TotalBytesToTransfer);
            });
        }

        public void FtpTransferCompleteEvent(object sender, TransferCompletedEventArgs e)
        {
            // This is set before the handle check, so the Shown handler can still close the form
            // when completion arrives first.
            _completed = true;
            if (!IsHandleCreated)
                return;
            BeginInvoke((MethodInvoker)delegate
            {
                // The error box is owned by this form and shown before Close, so it appears over
                // the progress dialog.
                if (e.LastException != null)
                    MessageBox.Show(this, e.LastException.Message, "SFTP Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Close();
            });
        }

        /// <summary>
        /// Runs when the form first appears.
        /// </summary>
        private void ProgressForm_Shown(object sender, EventArgs e)
        {
            // the transfer may have ended before the form was shown
            if (_completed)
                Close();
        }

        /// <summary>
        /// The form does not close here; only the completion handler and the Shown check call
        /// Close.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Sftp.Cancel();
        }
    }
}
