/*
 * Loads log entries from an XML or binary log file the user picks, filters them by level and by
 * search text, sorts them newest first, and shows them in a data grid one page at a time. LoadData
 * chooses the reader by file extension. Both readers fill the shared LogEntries sequence and
 * m_totalRecords, bind the first PageSize entries to the grid, then refresh the page label and the
 * navigation buttons. The Move methods later re-slice that same LogEntries by CurrentPage, so
 * paging does nothing until a load has run. Other handlers open a detail dialog for a
 * double-clicked row, save an entry's binary data to disk, color rows by level and check
 * registration once the window is shown.
 */
using KellermanSoftware.NetLoggingLibrary;
using KellermanSoftware.NetLoggingLibrary.Targets;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using Tortalia.LogViewer;

namespace KellermanSoftware.LogViewer
{
    public partial class MainWindow
    {
        /// <summary>
        /// Creates the binary reader once, so every binary load reuses it, and starts at 100
        /// entries per page on page 1. TotalPages stays 0 until the first load computes it.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            m_binaryFileTarget = new BinaryFileTarget();

            PageSize = 100;
            CurrentPage = 1;
        }

        /// <summary>
        /// Reused by LoadBinaryLogEntries, which resets its LogFilePath to the text box value on
        /// each load before opening the connection.
        /// </summary>
        BinaryFileTarget m_binaryFileTarget = null;

        public int PageSize { get; set; }
        public int CurrentPage { get; set; }
        /// <summary>
        /// Computed by SetTotalPages from m_totalRecords and PageSize. The paging methods and the
        /// button-state logic compare CurrentPage against it.
        /// </summary>
        public int TotalPages { get; set; }
        /// <summary>
        /// Holds the whole filtered, newest-first result of the last load, and each page in the
        /// grid is a Skip/Take slice of it. It stays null until a load succeeds, which the paging
        /// methods check.
        /// </summary>
        public IEnumerable<LogEntry> LogEntries { get; set; }
        /// <summary>
        /// Count of LogEntries taken once per load and handed to SetTotalPages when the label is
        /// refreshed.
        /// </summary>
        private int m_totalRecords = 0;

        /// <summary>
        /// Shared entry point for the Load button and the file dialog. A blank path stops with a
        /// message. Otherwise CurrentPage goes back to 1 before the reader runs, so the first slice
        /// and the label agree.
        /// </summary>
        private void LoadData()
        {
            if (string.IsNullOrWhiteSpace(xmlFileTextBox.Text))
            {
                MessageBox.Show("Please select a valid file", "Northwind Log Viewer", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                return;
            }

            CurrentPage = 1;
            // The extension is lowercased before the test, so ".XML" or ".Bin" also match. Any
            // other extension loads nothing and leaves the grid as it was.
            if (Path.GetExtension(xmlFileTextBox.Text).ToLower().Equals(".xml"))
            {
                LoadXmlLogEntries();
            }
            else if (Path.GetExtension(xmlFileTextBox.Text).ToLower().Equals(".bin"))
            {
                LoadBinaryLogEntries();
            }
        }

        /// <summary>
        /// Reads every entry of the binary file through the shared target, then applies the same
        /// four filter cases as the XML reader.
        /// </summary>
        private void LoadBinaryLogEntries()
        {
            // The path is set before OpenConnection so the connection uses the file currently
            // named in the text box.
            m_binaryFileTarget.LogFilePath = xmlFileTextBox.Text;
            m_binaryFileTarget.OpenConnection();
            // The target's LogEntries value, cast to int, becomes the last index of a range
            // starting at 1, so the whole range is requested in one call.
            int lastIndex = (int)m_binaryFileTarget.LogEntries;
            var delimitedList = m_binaryFileTarget.GetLogEntries(1, lastIndex);

            // Four cases follow: a level only, a level plus search text, search text only, or
            // neither. SelectedIndex 0 means no level filter. The level test lowercases both
            // sides, so the combo text only has to match the enum name ignoring case. Search text
            // matches when it occurs in Message or AdditionalData, also ignoring case.
            if (loggingLevelComboBox.SelectedIndex > 0 && string.IsNullOrWhiteSpace(filterTextBox.Text))
            {
                // LogEntries is kept here as a deferred query, not a list. Count and every later
                // page change re-run the filter and sort, and read the combo box and filter text
                // as they are at that moment.
                LogEntries = delimitedList.Where(
                    child => child.Level.ToString().ToLower().Equals(loggingLevelComboBox.Text.ToLower()))
                    .OrderByDescending(child => child.LogDate);

                m_totalRecords = LogEntries.Count();
                // The first page is always Skip(0).Take(PageSize), matching the CurrentPage of 1
                // set by LoadData.
                logDataGrid.ItemsSource = LogEntries.Skip(0).Take(PageSize);
                // UpdatePagingStatus runs first because it recomputes TotalPages, which
                // UpdateNavigationButtonState then compares with CurrentPage.
                UpdatePagingStatus();
                UpdateNavigationButtonState();
            }
            else if (loggingLevelComboBox.SelectedIndex > 0 && !string.IsNullOrWhiteSpace(filterTextBox.Text))
            {
                LogEntries = delimitedList.Where(child => child.Level.ToString().ToLower().Equals(loggingLevelComboBox.Text.ToLower()) &&
                                                          (child.Message.ToLower().Contains(filterTextBox.Text.ToLower()) ||
                                                           child.AdditionalData.ToLower().Contains(filterTextBox.Text.ToLower())))
                    .OrderByDescending(child => child.LogDate);

                m_totalRecords = LogEntries.Count();
                logDataGrid.ItemsSource = LogEntries.Skip(0).Take(PageSize);
                UpdatePagingStatus();
                UpdateNavigationButtonState();
            }
            else if (loggingLevelComboBox.SelectedIndex <= 0 && !string.IsNullOrWhiteSpace(filterTextBox.Text))
            {
                LogEntries = delimitedList.Where(child => (child.Message.ToLower().Contains(filterTextBox.Text.ToLower()) || child.AdditionalData.ToLower().Contains(filterTextBox.Text.ToLower()))).OrderByDescending(child => child.LogDate);

                m_totalRecords = LogEntries.Count();
                logDataGrid.ItemsSource = LogEntries.Skip(0).Take(PageSize);
                UpdatePagingStatus();
                UpdateNavigationButtonState();
            }
            else
            {
                // With no level and no search text, every entry is kept and only sorted by
                // LogDate, newest first.
                LogEntries = delimitedList.OrderByDescending(child => child.LogDate);

                m_totalRecords = LogEntries.Count();
                logDataGrid.ItemsSource = LogEntries.Skip(0).Take(PageSize);
                UpdatePagingStatus();
                UpdateNavigationButtonState();
            }
        }

        /// <summary>
        /// Loads the whole XML file into memory and turns each descendant element of the root into
        /// a LogEntry, using the same four filter cases as the binary reader.
        /// </summary>
        private void LoadXmlLogEntries()
        {
            XDocument xdoc;
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // With DTDs prohibited, the reader throws an XmlException if the file contains a
            // DOCTYPE. The null resolver keeps it from fetching any external resource.
            readerSettings.DtdProcessing = DtdProcessing.Prohibit;
            readerSettings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(xmlFileTextBox.Text, readerSettings))
            {
                xdoc = XDocument.Load(reader);
            }

            if (loggingLevelComboBox.SelectedIndex > 0 && string.IsNullOrWhiteSpace(filterTextBox.Text))
            {
                // Every descendant of the root, at any depth, is treated as one entry and must
                // carry all the attributes read below. If one is missing, Attribute returns null,
                // and the resulting NullReferenceException reaches the caller's handler and is
                // shown as a message.
                var delimitedList =
                    xdoc.Root.Descendants().Where(
                        child => child.Attribute("logLevel").Value.ToLower().Equals(loggingLevelComboBox.Text.ToLower()))
                        .OrderByDescending(child => GetLogTime(child.Attribute("logTime").Value)).Select(
                            child =>
                            new LogEntry
                                {
                                    Message = child.Attribute("message").Value,
                                    LastLogTime = GetLogTime(child.Attribute("logTime").Value),
                                    LineNumber =
                                        child.Attribute("lineNumber").Value,
                                    LogDate =
                                        GetLogTime(child.Attribute("logTime").Value) +
                                        GetMillisecondsTimeSpan(child.Attribute("totalMiliseconds").Value),
                                    Level = (LoggingLevel)Enum.Parse(typeof(LoggingLevel), child.Attribute("logLevel").Value.ToString()),
                                    MachineName = child.Attribute("machineName").Value,
                                    UserName = child.Attribute("userName").Value,
                                    ProcessName = child.Attribute("processName").Value,
                                    MethodName = child.Attribute("callingMethod").Value,
                                    AdditionalData = child.Attribute("additional").Value
                                });

                // ToList fixes the result once. Unlike the binary path, paging then slices a
                // stored list and does not re-read the filter controls.
                LogEntries = delimitedList.ToList();
                m_totalRecords = LogEntries.Count();
                logDataGrid.ItemsSource = LogEntries.Skip(0).Take(PageSize);
                UpdatePagingStatus();
                UpdateNavigationButtonState();
            }
            else if (loggingLevelComboBox.SelectedIndex > 0 && !string.IsNullOrWhiteSpace(filterTextBox.Text))
            {
                // In this and the other XML cases the sort key is logTime alone. OrderByDescending
                // is stable, so entries that share a logTime stay in document order whatever
                // milliseconds are added into LogDate. The binary path sorts on LogDate instead.
                var delimitedList =
                    xdoc.Root.Descendants().Where(
                        child => child.Attribute("logLevel").Value.ToLower().Equals(loggingLevelComboBox.Text.ToLower()) &&
                                 (child.Attribute("message").Value.ToLower().Contains(filterTextBox.Text.ToLower()) ||
                                  child.Attribute("additional").Value.ToLower().Contains(filterTextBox.Text.ToLower())))
                        .OrderByDescending(child => GetLogTime(child.Attribute("logTime").Value)).Select(
                            child =>
                            new LogEntry
                            {
                                Message = child.Attribute("message").Value,
                                LastLogTime = GetLogTime(child.Attribute("logTime").Value),
                                LineNumber =
                                    child.Attribute("lineNumber").Value,
                                LogDate =
                                    GetLogTime(child.Attribute("logTime").Value) +
                                    GetMillisecondsTimeSpan(child.Attribute("totalMiliseconds").Value),
                                Level = (LoggingLevel)Enum.Parse(typeof(LoggingLevel), child.Attribute("logLevel").Value.ToString()),
                                MachineName = child.Attribute("machineName").Value,
                                UserName = child.Attribute("userName").Value,
                                ProcessName = child.Attribute("processName").Value,
                                MethodName = child.Attribute("callingMethod").Value,
                                AdditionalData = child.Attribute("additional").Value
                            });

                LogEntries = delimitedList.ToList();
                m_totalRecords = LogEntries.Count();
                logDataGrid.ItemsSource = LogEntries.Skip(0).Take(PageSize);
                UpdatePagingStatus();
                UpdateNavigationButtonState();
            }
            else if (loggingLevelComboBox.SelectedIndex <= 0 && !string.IsNullOrWhiteSpace(filterTextBox.Text))
            {
                // Enum.Parse is case sensitive here. A logLevel attribute that does not exactly
                // match a LoggingLevel name throws ArgumentException, even though the level filter
                // compares ignoring case.
                var delimitedList =
                    xdoc.Root.Descendants().Where(
                        child => child.Attribute("message").Value.ToLower().Contains(filterTextBox.Text.ToLower()) ||
                                 child.Attribute("additional").Value.ToLower().Contains(filterTextBox.Text.ToLower()))
                        .OrderByDescending(child => GetLogTime(child.Attribute("logTime").Value)).Select(
                            child =>
                            new LogEntry
                            {
                                Message = child.Attribute("message").Value,
                                LastLogTime = GetLogTime(child.Attribute("logTime").Value),
                                LineNumber =
                                    child.Attribute("lineNumber").Value,
                                LogDate =
                                    GetLogTime(child.Attribute("logTime").Value) +
                                    GetMillisecondsTimeSpan(child.Attribute("totalMiliseconds").Value),
                                Level = (LoggingLevel)Enum.Parse(typeof(LoggingLevel), child.Attribute("logLevel").Value.ToString()),
                                MachineName = child.Attribute("machineName").Value,
                                UserName = child.Attribute("userName").Value,
                                ProcessName = child.Attribute("processName").Value,
                                MethodName = child.Attribute("callingMethod").Value,
                                AdditionalData = child.Attribute("additional").Value
                            });

                LogEntries = delimitedList.ToList();
                m_totalRecords = LogEntries.Count();
                logDataGrid.ItemsSource = LogEntries.Skip(0).Take(PageSize);
                UpdatePagingStatus();
                UpdateNavigationButtonState();
            }
            else
            {
                // LogDate is the parsed logTime plus totalMiliseconds. A parsed logTime of
                // 10:00:00 with totalMiliseconds "250" gives 10:00:00.250, while LastLogTime keeps
                // 10:00:00.
                var delimitedList =
                    xdoc.Root.Descendants().OrderByDescending(child => GetLogTime(child.Attribute("logTime").Value)).Select(
                            child =>
                            new LogEntry
                            {
                                Message = child.Attribute("message").Value,
                                LastLogTime = GetLogTime(child.Attribute("logTime").Value),
                                LineNumber =
                                    child.Attribute("lineNumber").Value,
                                LogDate =
                                    GetLogTime(child.Attribute("logTime").Value) +
                                    GetMillisecondsTimeSpan(child.Attribute("totalMiliseconds").Value),
                                Level = (LoggingLevel)Enum.Parse(typeof(LoggingLevel), child.Attribute("logLevel").Value.ToString()),
                                MachineName = child.Attribute("machineName").Value,
                                UserName = child.Attribute("userName").Value,
                                ProcessName = child.Attribute("processName").Value,
                                MethodName = child.Attribute("callingMethod").Value,
                                AdditionalData = child.Attribute("additional").Value
                            });

                LogEntries = delimitedList.ToList();
                m_totalRecords = LogEntries.Count();
                logDataGrid.ItemsSource = LogEntries.Skip(0).Take(PageSize);
                UpdatePagingStatus();
                UpdateNavigationButtonState();
            }
        }

        /// <summary>
        /// Turns the totalMiliseconds attribute into a TimeSpan. It parses with the invariant
        /// culture and NumberStyles.Float, so "1.5" gives 1.5 ms whatever the user's locale. Text
        /// that fails to parse, such as "abc", counts as zero instead of throwing.
        /// </summary>
        private TimeSpan GetMillisecondsTimeSpan(string ms)
        {
            double result;

            if (Double.TryParse(ms, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return TimeSpan.FromMilliseconds(result);
            }

            return TimeSpan.FromMilliseconds(0);
        }

        /// <summary>
        /// First tries the exact DateFormat of a new FileTarget under en-US rules. It then falls
        /// back to DateTime.Parse with the current culture, which throws FormatException if the
        /// text still cannot be read, and that exception ends the whole load.
        /// </summary>
        private DateTime GetLogTime(string logTime)
        {
            DateTime result;

            if (DateTime.TryParseExact(logTime, (new FileTarget()).DateFormat, new CultureInfo("en-US", true), DateTimeStyles.None, out result))
            {
                return result;
            }

            return DateTime.Parse(logTime);
        }

        /// <summary>
        /// Updates the page of the paging status label
        /// </summary>
        private void UpdatePagingStatus()
        {
            // Does nothing before the first load, leaving the label unchanged. After loading 250
            // entries on page 1 it reads "Page 1 of 3".
            if (LogEntries != null)
            {
                SetTotalPages(m_totalRecords);
                navigationStatusLabel.Content = "Page " + CurrentPage + " of " + TotalPages;
            }
        }

        /// <summary>
        /// Sets the total amount of pages
        /// </summary>
        /// <param name="totalRecords">The number of total records</param>
        private void SetTotalPages(int totalRecords)
        {
            // Ceiling division: 250 records give (250 + 99) / 100 = 3 pages, and 200 give 2. Fewer
            // than PageSize records, including zero, give 1 page, so the label never shows "of 0".
            if (totalRecords < PageSize) TotalPages = 1;
            else TotalPages = (totalRecords + PageSize - 1) / PageSize;
        }

        /// <summary>
        /// Updates the state of the next and previous buttons
        /// </summary>
        private void UpdateNavigationButtonState()
        {
            // Page 1 is tested first. With a single page, first and previous are disabled while
            // next and last stay enabled, and clicking those does nothing because CurrentPage is
            // not below TotalPages.
            if (CurrentPage == 1)
            {
                firstRecordButton.IsEnabled = false;
                previousRecordButton.IsEnabled = false;
                lastRecordButton.IsEnabled = true;
                nextRecordButton.IsEnabled = true;
            }
            else if (CurrentPage == TotalPages)
            {
                firstRecordButton.IsEnabled = true;
                previousRecordButton.IsEnabled = true;
                lastRecordButton.IsEnabled = false;
                nextRecordButton.IsEnabled = false;
            }
            else
            {
                firstRecordButton.IsEnabled = true;
                previousRecordButton.IsEnabled = true;
                lastRecordButton.IsEnabled = true;
                nextRecordButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Shows one entry in a modal dialog centered on the screen and kept off the taskbar.
        /// ShowDialog blocks until the user closes it.
        /// </summary>
        private void OpenLogDetailWindow(LogEntry logEntry)
        {
            Tortalia.LogViewer.LogDetailWindow logDetail = new LogDetailWindow();
            logDetail.SelectedLogEntry = logEntry;
            logDetail.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            logDetail.ShowInTaskbar = false;
            logDetail.ShowDialog();
        }

        /// <summary>
        /// Lets the user pick an .xml or .bin file. On OK the path goes into the text box and
        /// LoadData runs at once; on cancel nothing changes.
        /// </summary>
        private void OpenFileOpenDialog()
        {
            // Configure open file dialog box
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            // DefaultExt is appended when the user types a name with no extension.
            openFileDialog1.DefaultExt = ".xml";
            openFileDialog1.Filter = "Xml or Binary Files|*.xml;*.bin";

            // Process open file dialog box results
            bool? result = openFileDialog1.ShowDialog();

            // Get the selected file name (something like C:\CSVFile.csv)
            if (result == true)
            {
                // Open document
                string filename = openFileDialog1.FileName;
                xmlFileTextBox.Text = filename;
                LoadData();
            }
        }

        /// <summary>
        /// Writes the given bytes to a file the user chooses, then opens that file with the program
        /// the shell associates with its extension. FileMode.Create replaces any existing file, and
        /// cancelling the dialog writes nothing.
        /// </summary>
        private void SaveFileDialog(string fileName, byte[] data)
        {
            // Configure save file dialog box
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            // The suggested name comes from DownloadFile and may be empty.
            saveFileDialog1.FileName = fileName;
            saveFileDialog1.Filter = "Xml or Binary Files|*.xml;*.bin";

            // Process save file dialog box results
            bool? result = saveFileDialog1.ShowDialog();

            // Get the selected file name (something like C:\CSVFile.csv)
            if (result == true)
            {
                // Open document
                using (FileStream stream = new FileStream(saveFileDialog1.FileName, FileMode.Create, FileAccess.ReadWrite))
                {

                    stream.Write(data, 0, data.Length);
                }

                System.Diagnostics.Process.Start(saveFileDialog1.FileName);
            }
        }

        /// <summary>
        /// Moves one page forward only while a later page exists. Page n starts at entry (n - 1) *
        /// PageSize, so page 3 at 100 per page skips 200 and takes up to 100.
        /// </summary>
        private void MoveToNextPage()
        {
            if (LogEntries != null  && CurrentPage < TotalPages)
            {
                CurrentPage += 1;
                logDataGrid.ItemsSource = (LogEntries).Skip((CurrentPage - 1) * PageSize).Take(PageSize);
                // Here the buttons are refreshed before the label. That order works because paging
                // never changes TotalPages; only a load does.
                UpdateNavigationButtonState();
                UpdatePagingStatus();
            }
        }

        /// <summary>
        /// Jumps to page TotalPages, whose slice can hold fewer than PageSize entries: 250 entries
        /// end with 50 on page 3.
        /// </summary>
        private void MoveToLastPage()
        {
            if (LogEntries != null && CurrentPage < TotalPages)
            {
                CurrentPage = TotalPages;
                logDataGrid.ItemsSource = (LogEntries).Skip((CurrentPage - 1) * PageSize).Take(PageSize);
                UpdateNavigationButtonState();
                UpdatePagingStatus();
            }
        }

        /// <summary>
        /// Steps back one page and re-slices LogEntries. The previous button is disabled on page 1
        /// by UpdateNavigationButtonState.
        /// </summary>
        private void MoveToPreviousPage()
        {
            if (LogEntries != null  && CurrentPage > 0)
            {
                CurrentPage -= 1;
                logDataGrid.ItemsSource = (LogEntries).Skip((CurrentPage - 1) * PageSize).Take(PageSize);
                UpdateNavigationButtonState();
                UpdatePagingStatus();
            }
        }

        /// <summary>
        /// Returns to page 1 and shows the first PageSize entries again without re-reading the
        /// file.
        /// </summary>
        private void MoveToFirstPage()
        {
            if (LogEntries != null && CurrentPage > 0)
            {
                CurrentPage = 1;
                logDataGrid.ItemsSource = (LogEntries).Skip((CurrentPage - 1) * PageSize).Take(PageSize);
                UpdateNavigationButtonState();
                UpdatePagingStatus();
            }
        }

        /// <summary>
        /// Saves the binary data of the selected grid row; no selection, or a row without
        /// BinaryData, does nothing. A non-blank AdditionalData becomes the suggested file name;
        /// otherwise the save dialog starts with an empty name.
        /// </summary>
        private void DownloadFile()
        {
            string fileName = string.Empty;
            LogEntry selectedLogEntry = ((LogEntry)logDataGrid.SelectedItem);

            if (selectedLogEntry != null
                && selectedLogEntry.BinaryData != null)
            {
                if (!string.IsNullOrWhiteSpace(selectedLogEntry.AdditionalData))
                    fileName = selectedLogEntry.AdditionalData;

                SaveFileDialog(fileName, selectedLogEntry.BinaryData);
            }
        }

        #region Event Handlers

        /// <summary>
        /// Open log file dialog window
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The arguments of the event</param>
        private void sourceDirectoryBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // Shows ex.ToString(), so unlike the other handlers the message includes the exception
            // type and stack trace.
            try
            {
                OpenFileOpenDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Northwind Log Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
            }
           
        }


        /// <summary>
        /// Handles the loaded of the window
        /// </summary>
        /// <param name="sender">The control sending the event</param>
        /// <param name="e">The event arguments</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Index 0 is what the loaders treat as no level filter, so the first load shows every
            // level.
            loggingLevelComboBox.SelectedIndex = 0;

            firstRecordButton.Content = "<<";
            previousRecordButton.Content = "<";
            nextRecordButton.Content = ">";
            lastRecordButton.Content =  ">>";
        }

        /// <summary>
        /// Validates the registration once the window has rendered
        /// </summary>
        /// <param name="sender">The control sending the event</param>
        /// <param name="e">The event arguments</param>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            //See if program has been registered, will throw an exception if not

            Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\KellermanSoftware\Logger");

            // CreateSubKey opens the key under the current user and creates it if absent. On a
            // first run neither value exists, and both reads fall back to empty strings.
            string userName = registryKey.GetValue("UserName", string.Empty).ToString();
            string licenseKey = registryKey.GetValue("License", string.Empty).ToString();

            // The stored name and key are handed to Log for checking. An exception from the check
            // is taken to mean the program is not registered.
            try
            {
                Log.UserName = userName;
                Log.LicenseKey = licenseKey;
                Log.ValidateUserNameAndKey(InvalidNotifyOptions.MessageBox);
            }
            catch (Exception validationError)
            {
                System.Windows.MessageBox.Show(this, validationError.Message, "Registration error", MessageBoxButton.OK, MessageBoxImage.Error);

                RegisterWindow registerWindow = new RegisterWindow();
                registerWindow.Owner = this;

                // Comparing with false closes the main window only when the registration dialog
                // returns false; a true result keeps it open.
                if (false == registerWindow.ShowDialog())
                {
                    Close();
                }
            }
        }

        private void loadButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadData();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Northwind Log Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
            }
           
        }

        /// <summary>
        /// Opens the detail dialog only when the element directly under the mouse has a
        /// DataGridCell as its parent, so double clicks on headers or empty grid space are ignored.
        /// The entry shown is the grid's CurrentItem.
        /// </summary>
        private void logDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var dep = (DependencyObject)e.MouseDevice.DirectlyOver;
                if (dep != null && dep is FrameworkElement)
                {
                    if (((FrameworkElement) dep).Parent is DataGridCell)
                    {
                        OpenLogDetailWindow((LogEntry) ((DataGrid) e.Source).CurrentItem);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Northwind Log Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
        }

        /// <summary>
        /// Colors each row as it loads: Information and Trace light green, Error and Fatal orange
        /// red, Warning yellow. Any other level leaves the background unchanged.
        /// </summary>
        private void logDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            try
            {
                // The cast expects every grid item to be a LogEntry, as both loaders bind slices
                // of LogEntries.
                var selected = (LogEntry)e.Row.Item;

                if (selected.Level == LoggingLevel.Information || selected.Level == LoggingLevel.Trace)
                {
                    e.Row.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGreen);
                }
                else if (selected.Level == LoggingLevel.Error || selected.Level == LoggingLevel.Fatal)
                {
                    e.Row.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.OrangeRed);
                }
                else if (selected.Level == LoggingLevel.Warning)
                {
                    e.Row.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Northwind Log Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
            }
           
        }

        /// <summary>
        /// Each of the four paging handlers only wraps its Move method, so an exception is shown in
        /// a message box instead of propagating out of the click event.
        /// </summary>
        private void nextRecordButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MoveToNextPage();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Northwind Log Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
            }
           
        }

        private void lastRecordButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MoveToLastPage();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Northwind Log Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
        }

        private void previousRecordButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MoveToPreviousPage();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Northwind Log Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
        }

        private void firstRecordButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MoveToFirstPage();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Northwind Log Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Saves the selected row's attached data. Errors from the dialog, the file write or
        /// opening the file are shown as a message.
        /// </summary>
        private void OnHyperlinkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                DownloadFile();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Northwind Log Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the registration dialog on demand. Unlike the check after rendering, its result is
        /// ignored and the main window stays open.
        /// </summary>
        private void RegisterMenuItem_Click(object sender, RoutedEventArgs e)
        {
            RegisterWindow registerWindow = new RegisterWindow();
            registerWindow.Owner = this;

            registerWindow.ShowDialog();
        }

        #endregion







    }

}
