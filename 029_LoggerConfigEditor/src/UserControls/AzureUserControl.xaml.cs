/*
 * Copies the SelectedTarget's connection string, table name, entry limit and auto-create flag into
 * this control's fields when it loads. The copy runs one way, from target to screen.
 * SelectedTarget must be set before the Loaded event, because InitializeScreen reads it without a
 * null check.
 */
namespace LoggerConfigEditor.UserControls
{
    /// <summary>
    /// Interaction logic for AzureUserControl.xaml
    /// </summary>
    public partial class AzureUserControl
    {
        #region Properties

        public KellermanSoftware.NetLoggingLibrary.Targets.AzureTarget SelectedTarget { get; set; }

        #endregion

        public AzureUserControl()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // A null SelectedTarget throws here, and the catch below turns that into an error
                // box instead of ending the program.
                this.InitializeScreen();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Logger Config Editor", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void InitializeScreen()
        {
            this.connectionStringTextBox.Text = this.SelectedTarget.ConnectionString;
            this.tableNameTextBox.Text = this.SelectedTarget.TableName;
            this.maxEntriesTextBox.Text = this.SelectedTarget.MaxEntries.ToString();
            this.chkAutoCreateTable.IsChecked = this.SelectedTarget.AutoCreateTable;
        }
    }
}
