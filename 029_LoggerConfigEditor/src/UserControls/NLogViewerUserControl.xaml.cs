/*
 * Shows the URL of an NLog viewer logging target in a text box. SelectedTarget must be set before
 * the load handler runs, since InitializeScreen reads it without a null check. Any resulting
 * exception is only shown in an error message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LoggerConfigEditor.UserControls {
    /// <summary>
    /// Interaction logic for NLogViewerUserControl.xaml
    /// </summary>
    public partial class NLogViewerUserControl : UserControl {
        public KellermanSoftware.NetLoggingLibrary.Targets.NLogViewerTarget SelectedTarget { get; set; }

       
        #region Constructor

        public NLogViewerUserControl() {
            InitializeComponent();
        }

        #endregion Constructor
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            try {
                InitializeScreen();
            }
            catch (Exception exception) {
                MessageBox.Show(exception.Message, "Tortalia Config Editor", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
        private void InitializeScreen() {
                // The copy goes one way: nothing here writes an edited URL back to the target.
                urlTextBox.Text = SelectedTarget.Url;
        }
    }
}
