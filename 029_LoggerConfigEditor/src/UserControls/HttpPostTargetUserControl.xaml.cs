/*
 * Shows an HTTP post target's address in a WPF form: once the host has set SelectedTarget, the
 * Loaded handler copies its Uri into a text box and turns any exception into an error message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using KellermanSoftware.NetLoggingLibrary.Targets;

namespace LoggerConfigEditor.UserControls
{
    /// <summary>
    /// Interaction logic for HttpPostTargetUserControl.xaml
    /// </summary>
    public partial class HttpPostTargetUserControl : UserControl
    {
        public HttpPostTarget SelectedTarget { get; set; }

        public HttpPostTargetUserControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializeScreen();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Tortalia Config Editor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void InitializeScreen()
        {
            // Throws if SelectedTarget was never assigned; the Loaded handler catches it and shows
            // the message.
            this.uriTextBox.Text = SelectedTarget.Uri;
        }

    }
}
