/*
 * Shows an isolated file target's log path, header and footer in a WPF form. The host sets
 * SelectedTarget, and the Loaded handler copies those three strings into text boxes, showing any
 * exception in an error message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using KellermanSoftware.NetLoggingLibrary.Targets;

namespace LoggerConfigEditor.UserControls
{
    /// <summary>
    /// Interaction logic for IsolatedFileTargetUserControl.xaml
    /// </summary>
    public partial class IsolatedFileTargetUserControl : UserControl
    {
        /// <summary>
        /// Read only when Loaded fires, so it can be assigned at any point before the control is
        /// shown.
        /// </summary>
        public BaseIsolatedFileTarget SelectedTarget { get; set; }

        public IsolatedFileTargetUserControl()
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
            this.logFileTextBox.Text = SelectedTarget.LogFilePath;
            this.headerTextBox.Text = SelectedTarget.Header;
            this.footerTextBox.Text = SelectedTarget.Footer;
        }

    }
}
