/*
 * Shows the event log name and source from SelectedTarget when the control loads. Both are plain
 * strings copied straight into their text boxes. SelectedTarget must be set before the Loaded
 * event.
 */
namespace LoggerConfigEditor.UserControls
{
    /// <summary>
    /// Interaction logic for EventLogTargetUserControl.xaml
    /// </summary>
    public partial class EventLogTargetUserControl
    {
        #region Properties

        public KellermanSoftware.NetLoggingLibrary.Targets.EventLogTarget SelectedTarget { get; set; }

        #endregion

        public EventLogTargetUserControl()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // A null SelectedTarget throws here, and the catch below shows its message in an
                // error box instead of letting it escape the event.
                this.InitializeScreen();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Logger Config Editor", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        private void InitializeScreen()
        {
            this.eventLogNameTextBox.Text = this.SelectedTarget.EventLogName;
            this.eventLogSourceTextBox.Text = this.SelectedTarget.EventLogSource;
        }
    }
}
