/*
 * Shows a network log target's address and network type. On load it fills the type drop-down with
 * HTTP, UDP and TCP and then copies the target's values in. SelectedTarget must be set before the
 * Loaded event, and a null one ends in the error box below.
 */
namespace LoggerConfigEditor.UserControls
{
    /// <summary>
    /// Interaction logic for ChainsawTargetUserControl.xaml
    /// </summary>
    public partial class ChainsawTargetUserControl
    {
        #region Properties

        public KellermanSoftware.NetLoggingLibrary.Targets.ChainSawTarget SelectedTarget { get; set; }

        #endregion

        public ChainsawTargetUserControl()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                this.InitializeNetworkTypeComboBox();
                this.InitializeScreen();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Logger Config Editor", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void InitializeScreen()
        {
            this.addressTextBox.Text = this.SelectedTarget.Address;
            // The enum's ToString name becomes the combo box text, so it selects an entry only
            // when it is spelled exactly like one of the three names, for example "UDP".
            this.networkTypeComboBox.Text = this.SelectedTarget.NetworkType.ToString();
        }

        private void InitializeNetworkTypeComboBox()
        {
            this.networkTypeComboBox.Items.Add("HTTP");
            this.networkTypeComboBox.Items.Add("UDP");
            this.networkTypeComboBox.Items.Add("TCP");
        }
    }
}
