/*
 * Loads a TcpIpTarget into a WPF user control. On load, InitializeScreen puts the target's current
 * IP address and port into two text boxes. The caller sets SelectedTarget before the control
 * loads, and any exception from the copy is shown in an error box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using KellermanSoftware.NetLoggingLibrary;
using KellermanSoftware.NetLoggingLibrary.Targets;


namespace LoggerConfigEditor.UserControls
{
    /// <summary>
    /// Loads the control with the target
    /// </summary>
    public partial class TcpIpTargetUserControl
    {
        /// <summary>
        /// Gets or sets the target
        /// </summary>
        /// <value>The target.</value>
        public TcpIpTarget SelectedTarget { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Windows.Controls.UserControl"/> class.
        /// </summary>
        public TcpIpTargetUserControl()
        {
            // Creates the two named text boxes, which stay null until this runs.
            InitializeComponent();
        }

        /// <summary>
        /// Handles the Loaded event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null SelectedTarget makes the first read throw, so neither box is filled and
                // the catch reports it.
                InitializeScreen();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Tortalia Config Editor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Loads the form with the current data
        /// </summary>
        private void InitializeScreen()
        {
            currentIpAddressTextBox.Text = SelectedTarget.CurrentIpAddress;
            // The port is numeric and is shown as plain text, e.g. 9000 becomes "9000".
            portTextBox.Text = SelectedTarget.Port.ToString();
        }

      
    }
}
