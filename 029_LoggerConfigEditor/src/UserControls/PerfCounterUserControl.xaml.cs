/*
 * Shows a PerfCounterTarget in a WPF user control. On load, the handler first fills the type combo
 * box with a fixed list of counter type names. InitializeScreen then copies the counter name,
 * instance and category into text boxes and selects the target's type by its name. The list must
 * be filled before the type is set, because the selection is made by matching text against the
 * list's items. Any exception in either step is reported in an error box.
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
    public partial class PerfCounterUserControl
    {
        /// <summary>
        /// Gets or sets the target
        /// </summary>
        /// <value>The target.</value>
        public PerfCounterTarget SelectedTarget { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Windows.Controls.UserControl"/> class.
        /// </summary>
        public PerfCounterUserControl()
        {
            // Creates the named controls that both Loaded steps write to, so it must run before
            // them.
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
                // Order matters here: with the list still empty, setting typeComboBox.Text in
                // InitializeScreen would have no item to match.
                InitializePerfCounterTypeComboBox();
                InitializeScreen();
            }
            catch (Exception ex)
            {
                // An exception from either call ends the load at that point, and its message is
                // shown in a modal error box with an OK button.
                MessageBox.Show(ex.Message, "Tortalia Config Editor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Initializes the perf counter type combo box.
        /// </summary>
        private void InitializePerfCounterTypeComboBox()
        {
            // Each string is spelled like an enum member name, since the selection compares these
            // items with the text that ToString gives for SelectedTarget.Type.
            typeComboBox.Items.Add("NumberOfItemsHEX32");
            typeComboBox.Items.Add("NumberOfItemsHEX64");
            typeComboBox.Items.Add("NumberOfItems32");
            typeComboBox.Items.Add("NumberOfItems64");
            typeComboBox.Items.Add("CounterDelta32");
            typeComboBox.Items.Add("CounterDelta64");
            typeComboBox.Items.Add("SampleCounter");
            typeComboBox.Items.Add("CountPerTimeInterval32");
            typeComboBox.Items.Add("CountPerTimeInterval64");
            typeComboBox.Items.Add("RateOfCountsPerSecond32");
            typeComboBox.Items.Add("RateOfCountsPerSecond64");
            typeComboBox.Items.Add("RawFraction");
            typeComboBox.Items.Add("CounterTimer");
            typeComboBox.Items.Add("Timer100Ns");
            typeComboBox.Items.Add("SampleFraction");
            typeComboBox.Items.Add("CounterTimerInverse");
            typeComboBox.Items.Add("Timer100NsInverse");
            typeComboBox.Items.Add("CounterMultiTimer");
            typeComboBox.Items.Add("CounterMultiTimer100Ns");
            typeComboBox.Items.Add("CounterMultiTimerInverse");
            typeComboBox.Items.Add("CounterMultiTimer100NsInverse");
            typeComboBox.Items.Add("AverageTimer32");
            typeComboBox.Items.Add("ElapsedTime");
            typeComboBox.Items.Add("AverageCount64");
            typeComboBox.Items.Add("SampleBase");
            typeComboBox.Items.Add("AverageBase");
            typeComboBox.Items.Add("RawBase");
            typeComboBox.Items.Add("CounterMultiBase");
        }

        /// <summary>
        /// Loads the form with the current data
        /// </summary>
        private void InitializeScreen()
        {
            // The text values are copied as they are. The type below is selected by name: a Type
            // of CounterDelta32 gives "CounterDelta32", which matches the fifth item in the list.
            counterNameTextBox.Text = SelectedTarget.CounterName;
            instanceTextBox.Text = SelectedTarget.Instance;
            categoryTextBox.Text = SelectedTarget.Category;

            // For enums you can do a ToString() to show the value in the combo box
            typeComboBox.Text = SelectedTarget.Type.ToString();
        }

    }
}
