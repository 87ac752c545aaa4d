/*
 * Shows the settings of a binary file log target. On load it first fills the rolling style and
 * time period drop-downs with fixed names, then copies the target's limits, path, index size,
 * header and footer into the fields. The lists are filled first so that the enum names
 * InitializeScreen writes can match an entry. SelectedTarget must be set before the Loaded event.
 */
namespace LoggerConfigEditor.UserControls
{
    /// <summary>
    /// Interaction logic for BinaryFileTargetUserControl.xaml
    /// </summary>
    public partial class BinaryFileTargetUserControl
    {
        #region Properties

        public KellermanSoftware.NetLoggingLibrary.Targets.BinaryFileTarget SelectedTarget { get; set; }

        #endregion

        public BinaryFileTargetUserControl()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                InitializeFileRollingStyleComboBox();
                InitializeFileRollingTimePeriodComboBox();

                // Runs after both lists exist, because the enum names written here can only find a
                // matching entry once the lists are filled.
                InitializeScreen();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Logger Config Editor", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void InitializeScreen()
        {
            this.maxLogEntriesTextBox.Text = this.SelectedTarget.MaxLogEntries.ToString();
            this.fileRollingMaxArchiveFilesTextBox.Text = this.SelectedTarget.FileRollingMaxArchiveFiles.ToString();
            // Enum ToString gives the member name, so a style of ArchiveSize becomes "ArchiveSize"
            // and selects that entry. A name that is not in the list selects nothing.
            this.FileRollingStyleComboBox.Text = this.SelectedTarget.FileRollingStyle.ToString();
            this.fileRollingMaxSizeTextBox.Text = this.SelectedTarget.FileRollingMaxSize.ToString();
            this.FileRollingTimePeriodComboBox.Text = this.SelectedTarget.FileRollingTimePeriod.ToString();
            this.logFilePathTextBox.Text = this.SelectedTarget.LogFilePath;
            this.indexSizeTextBox.Text = this.SelectedTarget.IndexSize.ToString();
            this.headerTextBox.Text = this.SelectedTarget.Header;
            this.footerTextBox.Text = this.SelectedTarget.Footer;
        }

        /// <summary>
        /// These entries must keep the same spelling as the rolling style member names, or the
        /// match in InitializeScreen finds nothing.
        /// </summary>
        private void InitializeFileRollingStyleComboBox()
        {
            this.FileRollingStyleComboBox.Items.Add("ArchiveMaxLogEntries");
            this.FileRollingStyleComboBox.Items.Add("ArchiveSize");
            this.FileRollingStyleComboBox.Items.Add("ArchiveTimePeriod");
            this.FileRollingStyleComboBox.Items.Add("DiscardMaxLogEntries");
            this.FileRollingStyleComboBox.Items.Add("NoRolling");        
        }

        /// <summary>
        /// The same rule applies here: each entry must match a time period member name, such as
        /// "Hourly", for the saved period to show as selected.
        /// </summary>
        private void InitializeFileRollingTimePeriodComboBox()
        {
            this.FileRollingTimePeriodComboBox.Items.Add("Daily");
            this.FileRollingTimePeriodComboBox.Items.Add("Hourly");
            this.FileRollingTimePeriodComboBox.Items.Add("Minute");
            this.FileRollingTimePeriodComboBox.Items.Add("Monthly");
            this.FileRollingTimePeriodComboBox.Items.Add("Quarterly");
            this.FileRollingTimePeriodComboBox.Items.Add("Weekly");
            this.FileRollingTimePeriodComboBox.Items.Add("Yearly");
        }
    }
}
