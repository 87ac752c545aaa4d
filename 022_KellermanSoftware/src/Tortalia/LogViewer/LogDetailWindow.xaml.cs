/*
 * Displays one log entry's fields in a detail window: the caller assigns SelectedLogEntry, and on
 * load the handler copies the entry's values into text boxes, showing any exception in an error
 * message box.
 */
using System;
using System.Windows;
using KellermanSoftware.NetLoggingLibrary;

namespace Tortalia.LogViewer
{
    /// <summary>
    /// Interaction logic for LogDetailWindow.xaml
    /// </summary>
    public partial class LogDetailWindow : Window
    {
        /// <summary>
        /// Stays null until a caller assigns SelectedLogEntry; while null, loading leaves every
        /// text box unchanged.
        /// </summary>
        private LogEntry _selectedLogEntry;
        /// <summary>
        /// The log entry to display in this window
        /// </summary>
        public LogEntry SelectedLogEntry
        {
            get { return _selectedLogEntry; }
            set { _selectedLogEntry = value; }
        }

        public LogDetailWindow()
        {
            InitializeComponent();
        }

        private void LoadLogDetails()
        {
            if (SelectedLogEntry != null)
            {
                messageTextBox.Text = SelectedLogEntry.Message;
                // ToShortTimeString keeps only the time of day, so the date of LastLogTime is not
                // shown.
                logTimeTextBox.Text = SelectedLogEntry.LastLogTime.ToShortTimeString();
                totalSecondsTextBox.Text = SelectedLogEntry.ElapsedSeconds.ToString();
                logLevelTextBox.Text = SelectedLogEntry.Level.ToString();
                machineTextBox.Text = SelectedLogEntry.MachineName;
                userTextBox.Text = SelectedLogEntry.UserName;
                processTextBox.Text = SelectedLogEntry.ProcessName;
                callingMethodTextBox.Text = SelectedLogEntry.CallingMethod;
                additionalTextBox.Text = SelectedLogEntry.AdditionalData;
            }
        }
         
        /// <summary>
        /// This is the only caller of LoadLogDetails, so assigning SelectedLogEntry after it runs
        /// does not refresh the boxes.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.LoadLogDetails();
            }
            catch (Exception ex)
            {
                
                // Any failure while filling the boxes is reported here instead of propagating out
                // of the event handler.
                MessageBox.Show(ex.Message, "Tortalia Log Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


    }
}
