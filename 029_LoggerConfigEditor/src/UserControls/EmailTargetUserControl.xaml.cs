/*
 * Fills the email target fields when the control loads. The sender, recipients, copy lists,
 * subject, server, port, login and the HTML and SSL flags are copied from SelectedTarget into the
 * controls. The copy runs one way, and SelectedTarget must be set before the Loaded event.
 */
namespace LoggerConfigEditor.UserControls
{
    /// <summary>
    /// Interaction logic for EmailTargetUserControl.xaml
    /// </summary>
    public partial class EmailTargetUserControl
    {
        #region Properties

        public KellermanSoftware.NetLoggingLibrary.Targets.EmailTarget SelectedTarget { get; set; }

        #endregion

        public EmailTargetUserControl()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // A null SelectedTarget or a failing read is caught below and shown as an error
                // box. Any fields already set stay in place.
                this.InitializeScreen();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Logger Config Editor", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Populate the screen with the text from the object
        /// </summary>
        private void InitializeScreen()
        {
            this.fromEmailTextBox.Text = this.SelectedTarget.FromEmail;
            this.toEmailTextBox.Text = this.SelectedTarget.ToEmail;
            this.bccTextBox.Text = this.SelectedTarget.Bcc;
            this.CcTextBox.Text = this.SelectedTarget.Cc;
            this.subjectTextBox.Text = this.SelectedTarget.Subject;
            this.SmtpServerTextBox.Text = this.SelectedTarget.SmtpServer;
            // The port is turned to text with ToString, so a port of 25 shows as "25".
            this.SmtpPortTextBox.Text = this.SelectedTarget.SmtpPort.ToString();
            this.userNameTextBox.Text = this.SelectedTarget.UserName;
            this.passwordTextBox.Text = this.SelectedTarget.Password;
            this.isBodyHtmlCheckBox.IsChecked = this.SelectedTarget.IsBodyHtml;
            this.useSSLCheckBox.IsChecked = this.SelectedTarget.UseSsl;
        }
    }
}
