/*
 * Fills a WPF form from an MsAccessTarget: after the host sets SelectedTarget, the Loaded handler
 * copies the connection string, table name, entry limit and auto-create flag into their controls,
 * and reports any exception in an error message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using KellermanSoftware.NetLoggingLibrary.Targets;

namespace LoggerConfigEditor.UserControls
{
    /// <summary>
    /// Interaction logic for MSAccessUserControl.xaml
    /// </summary>
    public partial class MSAccessUserControl : UserControl
    {
        public MsAccessTarget SelectedTarget { get; set; }

        public MSAccessUserControl()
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
            this.connectionStringTextBox.Text = SelectedTarget.ConnectionString;
            this.tableNameTextBox.Text = SelectedTarget.TableName;
            // The number is shown as text in the current culture's format, and nothing in this
            // class parses it back.
            this.maxEntriesTextBox.Text = SelectedTarget.MaxEntries.ToString();
            this.chkAutoCreateTable.IsChecked = SelectedTarget.AutoCreateTable;
        }

    }
}
