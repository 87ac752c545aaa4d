/*
 * Shows a file logging target's settings in a WPF form. The host assigns SelectedTarget, and when
 * the Loaded event fires both combo boxes are filled with fixed names before every field is copied
 * from the target into its text box or combo box. Any exception along the way is shown in an error
 * message box instead of escaping the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using KellermanSoftware.NetLoggingLibrary.Targets;

namespace LoggerConfigEditor.UserControls
{
    /// <summary>
    /// Interaction logic for FileLoggerUserControl.xaml
    /// </summary>
    public partial class FileLoggerUserControl : UserControl
    {
        /// <summary>
        /// Must be set before the control loads; if it is null, the first read in InitializeScreen
        /// throws and the error box shows that message.
        /// </summary>
        public BaseFileTarget SelectedTarget { get; set; }

        public FileLoggerUserControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The lists are filled before InitializeScreen so that the combo Text set there
                // can match a name that is already in the list.
                InitializeFileRollingStyleComboBox();
                InitializeFileRollingTimePeriodComboBox();
                InitializeScreen();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Tortalia Config Editor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void InitializeScreen()
        {
            this.maxLogEntriesTextBox.Text = SelectedTarget.MaxLogEntries.ToString();
            this.fileRollingMaxArchiveFilesTextBox.Text = SelectedTarget.FileRollingMaxArchiveFiles.ToString();
            // An enum's ToString gives its member name, so a style named ArchiveSize becomes the
            // text "ArchiveSize", the second name added below.
            this.FileRollingStyleComboBox.Text = SelectedTarget.FileRollingStyle.ToString();
            this.fileRollingMaxSizeTextBox.Text = SelectedTarget.FileRollingMaxSize.ToString();
            this.FileRollingTimePeriodComboBox.Text = SelectedTarget.FileRollingTimePeriod.ToString();
            this.logFilePathTextBox.Text = SelectedTarget.LogFilePath;
            this.headerTextBox.Text = SelectedTarget.Header;
            this.footerTextBox.Text = SelectedTarget.Footer;
        }

        private void InitializeFileRollingStyleComboBox()
        {
            FileRollingStyleComboBox.Items.Add("ArchiveMaxLogEntries");
            FileRollingStyleComboBox.Items.Add("ArchiveSize");
            FileRollingStyleComboBox.Items.Add("ArchiveTimePeriod");
            FileRollingStyleComboBox.Items.Add("DiscardMaxLogEntries");
            FileRollingStyleComboBox.Items.Add("NoRolling");
        }
        private void InitializeFileRollingTimePeriodComboBox()
        {
            FileRollingTimePeriodComboBox.Items.Add("Daily");
            FileRollingTimePeriodComboBox.Items.Add("Hourly");
            FileRollingTimePeriodComboBox.Items.Add("Minute");
            FileRollingTimePeriodComboBox.Items.Add("Monthly");
            FileRollingTimePeriodComboBox.Items.Add("Quarterly");
            FileRollingTimePeriodComboBox.Items.Add("Weekly");
            FileRollingTimePeriodComboBox.Items.Add("Yearly");
        }

    }
}
