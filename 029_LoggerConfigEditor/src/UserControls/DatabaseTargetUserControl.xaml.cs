/*
 * Copies the SelectedTarget's connection string, table name, entry limit and auto-create flag into
 * this control's fields when it loads. The values go one way, from target to screen.
 * SelectedTarget must be set before the Loaded event.
 */
namespace LoggerConfigEditor.UserControls
{
    /// <summary>
    /// Interaction logic for FirebirdTargetUserControl.xaml
    /// </summary>
    public partial class DatabaseTargetUserControl
    {
        #region Properties

        public KellermanSoftware.NetLoggingLibrary.Targets.FirebirdTarget SelectedTarget { get; set; }

        #endregion

        public DatabaseTargetUserControl()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Any exception here, such as one from a null SelectedTarget, is shown in an error
                // box. Fields that were already filled keep their values.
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
