/*
 * Fills text boxes with a Sybase ODBC logging target's connection string, table name and maximum
 * entry count. The caller assigns SelectedTarget and the load handler calls InitializeScreen. Any
 * exception from it, such as one from a null target, is caught and shown in an error message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LoggerConfigEditor.UserControls {
    /// <summary>
    /// Interaction logic for SybaseOdbcTargetUserControl.xaml
    /// </summary>
    public partial class SybaseOdbcTargetUserControl : UserControl {
        public KellermanSoftware.NetLoggingLibrary.Targets.SybaseOdbcTarget SelectedTarget { get; set; }

      
        #region Constructor

        public SybaseOdbcTargetUserControl() {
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
  
                connectionStringTextBox.Text = SelectedTarget.ConnectionString;
                tableNameTextBox.Text = SelectedTarget.TableName;
                // MaxEntries is turned into text for display, and nothing in this class converts
                // it back.
                maxEntriesTextBox.Text = SelectedTarget.MaxEntries.ToString();
        }


    }
}
