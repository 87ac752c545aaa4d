/*
 * Shows a message queue target's settings in a WPF form. On Loaded the priority combo box is
 * filled with a fixed list of names, and then the queue, format, label, create flag and priority
 * are copied from SelectedTarget, which the host must set beforehand. An exception at any step
 * stops the remaining steps and appears in an error message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using KellermanSoftware.NetLoggingLibrary.Targets;

namespace LoggerConfigEditor.UserControls
{
    /// <summary>
    /// Interaction logic for MsmqTargetUserControl.xaml
    /// </summary>
    public partial class MsmqTargetUserControl : UserControl
    {
        public MsmqTarget SelectedTarget { get; set; }

        public MsmqTargetUserControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Filling must come first, because InitializeScreen picks the priority by setting
                // the combo's Text to one of these names.
                InitializeMessagePriorityComboBox();
                InitializeScreen();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Tortalia Config Editor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void InitializeMessagePriorityComboBox()
        {
            messagePriorityComboBox.Items.Add("AboveNormal");
            messagePriorityComboBox.Items.Add("High");
            messagePriorityComboBox.Items.Add("Highest");
            messagePriorityComboBox.Items.Add("Low");
            messagePriorityComboBox.Items.Add("Lowest");
            messagePriorityComboBox.Items.Add("Normal");
            messagePriorityComboBox.Items.Add("VeryHigh");
            messagePriorityComboBox.Items.Add("VeryLow");
        }
        private void InitializeScreen()
        {
            this.queueTextBox.Text = SelectedTarget.Queue;
            this.messageFormatTextBox.Text = SelectedTarget.MessageFormat;
            this.messageLabelTextBox.Text = SelectedTarget.MessageLabel;
            this.CreateNewQueueCheckBox.IsChecked = SelectedTarget.CreateNewQueue;
            // ToString gives the priority's name, so a priority named High yields "High", the
            // second name in the list.
            this.messagePriorityComboBox.Text = SelectedTarget.Priority.ToString();
        }

    }
}
