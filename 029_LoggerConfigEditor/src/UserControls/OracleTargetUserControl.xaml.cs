/*
 * Loads an OracleTarget into a WPF user control once the control is loaded. InitializeScreen
 * copies the connection string, table name, entry limit and stored procedure name into text boxes,
 * and the two auto-create flags into check boxes. SelectedTarget has to be assigned beforehand,
 * and any exception is shown in an error box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using KellermanSoftware.NetLoggingLibrary.Targets;

namespace LoggerConfigEditor.UserControls
{
    /// <summary>
    /// Loads the control with the target
    /// </summary>
    public partial class OracleTargetUserControl
    {
        /// <summary>
        /// Gets or sets the target
        /// </summary>
        /// <value>The target.</value>
        public OracleTarget SelectedTarget { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Windows.Controls.UserControl"/> class.
        /// </summary>
        public OracleTargetUserControl()
        {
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
                // A null SelectedTarget throws here on the first property read, so no field is
                // filled and the error box appears.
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
            connectionStringTextBox.Text = SelectedTarget.ConnectionString;
            tableNameTextBox.Text = SelectedTarget.TableName;
            // The limit is turned into its default text form, e.g. 1000 shows as "1000".
            maxEntriesTextBox.Text = SelectedTarget.MaxEntries.ToString();

            storedProcedureNameTextBox.Text = SelectedTarget.StoredProcedureName;

            // Each flag is assigned straight to IsChecked: true ticks the box and false clears it.
            chkAutoCreateTable.IsChecked = SelectedTarget.AutoCreateTable;
            chkAutoCreateStoredProcedure.IsChecked = SelectedTarget.AutoCreateStoredProcedure;
        }
    }
}
