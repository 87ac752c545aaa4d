/*
 * Loads a log file chosen by the user, filters it by logging level and by text, and shows it in a
 * data grid 100 rows per page, newest entries first. LoadData picks the XML or binary path from
 * the file extension. Both paths store the full filtered, sorted sequence in LogEntries and the
 * match count in m_totalRecords, then bind only the first page to the grid. The paging methods
 * slice LogEntries again using CurrentPage, PageSize and TotalPages. On first render the window
 * checks the registration values stored in the registry and opens a registration window if they
 * fail validation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using KellermanSoftware.NetLoggingLibrary;
using KellermanSoftware.NetLoggingLibrary.Targets;
using Microsoft.Win32;

namespace KellermanSoftware.LogViewer
{
        /// <summary>
        /// Logic for the main window
        /// </summary>
        public partial class MainWindow
        {

		#region Private Instance Variables
		/// <summary>
		/// Count of entries that passed the current filters. Set by each load branch and read by
		/// SetTotalPages, so it must be updated before UpdatePagingStatus runs.
		/// </summary>
		private int m_totalRecords = 0;
		/// <summary>
		/// Created once and reused for every binary load; each load only resets LogFilePath and
		/// reopens the connection.
		/// </summary>
		private BinaryFileTarget m_binaryFileTarget = null;
		#endregion

		#region Public Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public MainWindow()
		{
			// Must run first so the named controls exist before anything touches them.
			InitializeComponent();
			m_binaryFileTarget = new BinaryFileTarget();
			// Defaults to 100 rows per page, starting on page 1.
			PageSize = 100;
			CurrentPage = 1;

		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Rows shown per grid page. Every Skip/Take slice and the page count are computed from it.
		/// </summary>
		public int PageSize { get; set; }

		public int CurrentPage { get; set; }
		/// <summary>
		/// Recomputed from m_totalRecords on every UpdatePagingStatus call. It is never below 1.
		/// </summary>
		public int TotalPages { get; set; }

		/// <summary>
		/// The whole filtered and sorted result. The grid only ever shows a Take(PageSize) slice of
		/// it.
		/// </summary>
		public IEnumerable<LogEntry> LogEntries { get; set; }
		#endregion

		#region Private Methods
		/// <summary>
		/// Load data into the grid and determine the type of file
		/// </summary>
		private void LoadData()
		{
			//Make sure a file is specified
			if (string.IsNullOrWhiteSpace(xmlFileTextBox.Text))
			{
				// A blank path stops here with a notice, so no load method ever sees an empty file
				// name.
				MessageBox.Show("Please select a valid file", "Contoso Log Viewer", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}

			// Reset before loading so the status label and button state start at page 1 for the
			// new result.
			CurrentPage = 1;

			//Similar data in binary and xml files, the binary data is a little simpler
			if (Path.GetExtension(xmlFileTextBox.Text).ToLower().Equals(".xml"))
			{
                // The extension is lower-cased before comparing, so "Log.XML" also matches. Any
                // extension other than .xml or .bin loads nothing and leaves the grid unchanged.
                LoadXmlLogEntries();
			}
			else if (Path.GetExtension(xmlFileTextBox.Text).ToLower().Equals(".bin"))
			{
                LoadBinaryLogEntries();
			}
		}

		/// <summary>
		/// Load Binary Log File
		/// </summary>
		private void LoadBinaryLogEntries()
		{
			// The path must be set before OpenConnection, which opens whatever LogFilePath holds.
			m_binaryFileTarget.LogFilePath = xmlFileTextBox.Text;
			m_binaryFileTarget.OpenConnection();

			// LogEntries on the target is cast to int and used as the count, so GetLogEntries is
			// asked for every entry starting at 1.
			int total = (int)m_binaryFileTarget.LogEntries ;

			List<LogEntry> logEntries = m_binaryFileTarget.GetLogEntries(1, total);


			// Four branches cover the filter combinations. Combo index 0 means no level filter,
			// and a blank filter text means no text filter. Level and text comparisons are both
			// case-insensitive.
			if (loggingLevelComboBox.SelectedIndex > 0 && string.IsNullOrWhiteSpace(filterTextBox.Text))
			{
				// These binary queries are deferred, not turned into a list. Each Count, Skip or
				// Take runs the filter and sort again, reading the combo box and filter text as
				// they are at that moment, including during later paging.
				LogEntries = from child in logEntries 
						 where child.Level.ToString().ToLower().Equals(loggingLevelComboBox.Text.ToLower()) 
						 orderby child.LogDate descending 
						 select child;

				// Count enumerates the whole query, which also sets the page total used by
				// SetTotalPages.
				m_totalRecords = LogEntries.Count();

				// The first page is entries 0 to PageSize-1 of the sorted result.
				logDataGrid.ItemsSource = LogEntries.Skip(0).Take(PageSize);

				// Paging status runs before the button state because the button logic compares
				// CurrentPage with TotalPages, which SetTotalPages sets.
				UpdatePagingStatus();
				UpdateNavigationButtonState();
			}
			else if (loggingLevelComboBox.SelectedIndex > 0 && !string.IsNullOrWhiteSpace(filterTextBox.Text))
			{
				LogEntries = from child in logEntries 
						 where child.Level.ToString().ToLower().Equals(loggingLevelComboBox.Text.ToLower()) && (child.Message.ToLower().Contains(filterTextBox.Text.ToLower()) || child.AdditionalData.ToLower().Contains(filterTextBox.Text.ToLower())) 
						 orderby child.LogDate descending 
						 select child ;

				m_totalRecords = LogEntries.Count();

				logDataGrid.ItemsSource = LogEntries.Skip(0).Take(PageSize);

				UpdatePagingStatus();
				UpdateNavigationButtonState();
			}
			else if (loggingLevelComboBox.SelectedIndex <= 0 && !string.IsNullOrWhiteSpace(filterTextBox.Text))
			{
				LogEntries = from child in logEntries 
						 where child.Message.ToLower().Contains(filterTextBox.Text.ToLower()) || child.AdditionalData.ToLower().Contains(filterTextBox.Text.ToLower()) 
						 orderby child.LogDate descending 
						 select child;

				m_totalRecords = LogEntries.Count();

				logDataGrid.ItemsSource = LogEntries.Skip(0).Take(PageSize);

				UpdatePagingStatus();
				UpdateNavigationButtonState();
			}
			else
			{
				// With no level and no text filter, every entry is shown, sorted by LogDate from
				// newest to oldest.
				LogEntries = from child in logEntries 
						 orderby child.LogDate descending 
						 select child;

				m_totalRecords = LogEntries.Count();

				logDataGrid.ItemsSource = LogEntries.Skip(0).Take(PageSize);

				UpdatePagingStatus();
				UpdateNavigationButtonState();
			}


		}

		/// <summary>
		/// Load XML Log File
		/// </summary>
		private void LoadXmlLogEntries()
		{
			// The whole file is parsed into memory. A malformed file throws here, and
			// loadButton_Click shows the error.
			XDocument document = XDocument.Load(xmlFileTextBox.Text);

			// The same four filter branches as the binary path, here applied to XML attributes.
			if (loggingLevelComboBox.SelectedIndex > 0 && string.IsNullOrWhiteSpace(filterTextBox.Text))
			{
				// Every descendant of the root is read as one entry, so each must carry all the
				// attributes below. Attribute returns null for a missing one, and reading Value
				// then throws. Enum.Parse also throws on a level name that LoggingLevel does not
				// define.
				var query = from child in document.Root.Descendants()
						where child.Attribute("logLevel").Value.ToLower().Equals(loggingLevelComboBox.Text.ToLower())
						orderby GetLogTime(child.Attribute("logTime").Value) descending
						select new LogEntry()
						{
							// LogDate is logTime plus totalMiliseconds. For example, a logTime of
							// 10:15:30 with "250" gives 10:15:30.250. Sorting uses logTime alone.
							Message = child.Attribute("message").Value,
							LastLogTime = GetLogTime(child.Attribute("logTime").Value),
							LineNumber = child.Attribute("lineNumber").Value,
							LogDate = GetLogTime(child.Attribute("logTime").Value) + this.GetMillisecondsTimeSpan(child.Attribute("totalMiliseconds").Value),
							Level = (LoggingLevel)Enum.Parse(typeof(LoggingLevel), child.Attribute("logLevel").Value.ToString()),
							MachineName = child.Attribute("machineName").Value,
							UserName = child.Attribute("userName").Value,
							ProcessName = child.Attribute("processName").Value,
							MethodName = child.Attribute("callingMethod").Value,
                              AdditionalData  = child.Attribute("additional").Value
						};


				// ToList fixes the result once, so the later Count and paging slices do not
				// re-parse the attributes.
				var list = query.ToList();
				LogEntries = list;

				m_totalRecords = LogEntries.Count();

				logDataGrid.ItemsSource = LogEntries.Skip(0).Take(PageSize);

				UpdatePagingStatus();
				UpdateNavigationButtonState();
			}
			else if (loggingLevelComboBox.SelectedIndex > 0 && !string.IsNullOrWhiteSpace(filterTextBox.Text))
			{
				// A level match is required, plus the filter text appearing in either message or
				// additional.
				var query = from child in document.Root.Descendants()
						where child.Attribute("logLevel").Value.ToLower().Equals(loggingLevelComboBox.Text.ToLower())
							 && (child.Attribute("message").Value.ToLower().Contains(filterTextBox.Text.ToLower()) || child.Attribute("additional").Value.ToLower().Contains(filterTextBox.Text.ToLower()))
						orderby GetLogTime(child.Attribute("logTime").Value) descending
						select new LogEntry()
						{
							Message = child.Attribute("message").Value,
							LastLogTime = GetLogTime(child.Attribute("logTime").Value),
							LineNumber = child.Attribute("lineNumber").Value,
							LogDate = GetLogTime(child.Attribute("logTime").Value) + this.GetMillisecondsTimeSpan(child.Attribute("totalMiliseconds").Value),
							Level = (LoggingLevel)Enum.Parse(typeof(LoggingLevel), child.Attribute("logLevel").Value.ToString()),
							MachineName = child.Attribute("machineName").Value,
							UserName = child.Attribute("userName").Value,
							ProcessName = child.Attribute("processName").Value,
							MethodName = child.Attribute("callingMethod").Value,
							AdditionalData = child.Attribute("additional").Value

						};


				var list = query.ToList();
				LogEntries = list;

				m_totalRecords = LogEntries.Count();

				logDataGrid.ItemsSource = LogEntries.Skip(0).Take(PageSize);

				UpdatePagingStatus();
				UpdateNavigationButtonState();
			}
			else if (loggingLevelComboBox.SelectedIndex <= 0 && !string.IsNullOrWhiteSpace(filterTextBox.Text))
			{
				// Only the text filter applies, matched in message or additional.
				var query = from child in document.Root.Descendants()
						where child.Attribute("message").Value.ToLower().Contains(filterTextBox.Text.ToLower()) || child.Attribute("additional").Value.ToLower().Contains(filterTextBox.Text.ToLower())
						orderby GetLogTime(child.Attribute("logTime").Value) descending
						select new LogEntry()
						{
							Message = child.Attribute("message").Value,
							LastLogTime = GetLogTime(child.Attribute("logTime").Value),
							LineNumber = child.Attribute("lineNumber").Value,
							LogDate = GetLogTime(child.Attribute("logTime").Value) + this.GetMillisecondsTimeSpan(child.Attribute("totalMiliseconds").Value),
							Level = (LoggingLevel)Enum.Parse(typeof(LoggingLevel), child.Attribute("logLevel").Value.ToString()),
							MachineName = child.Attribute("machineName").Value,
							UserName = child.Attribute("userName").Value,
							ProcessName = child.Attribute("processName").Value,
							MethodName = child.Attribute("callingMethod").Value,
							AdditionalData = child.Attribute("additional").Value

						};


				var list = query.ToList();
				LogEntries = list;

				m_totalRecords = LogEntries.Count();

				logDataGrid.ItemsSource = LogEntries.Skip(0).Take(PageSize);

				UpdatePagingStatus();
				UpdateNavigationButtonState();



			}
			else
			{
				// No filter: all elements, newest first by logTime.
				var query = from child in document.Root.Descendants()
						orderby GetLogTime(child.Attribute("logTime").Value) descending
						select new LogEntry()
						{
							Message = child.Attribute("message").Value,
							LastLogTime = GetLogTime(child.Attribute("logTime").Value),
							LineNumber = child.Attribute("lineNumber").Value,
							LogDate = GetLogTime(child.Attribute("logTime").Value) + this.GetMillisecondsTimeSpan(child.Attribute("totalMiliseconds").Value),
							Level = (LoggingLevel)Enum.Parse(typeof(LoggingLevel), child.Attribute("logLevel").Value.ToString()),
							MachineName = child.Attribute("machineName").Value,
							UserName = child.Attribute("userName").Value,
							ProcessName = child.Attribute("processName").Value,
							MethodName = child.Attribute("callingMethod").Value,
                              AdditionalData  = child.Attribute("additional").Value

						};


				var list = query.ToList();
				LogEntries = list;

				m_totalRecords = LogEntries.Count();

				logDataGrid.ItemsSource = LogEntries.Skip(0).Take(PageSize);

				UpdatePagingStatus();
				UpdateNavigationButtonState();
			}
			

		}

              /// <summary>
              /// Turns a millisecond string into a TimeSpan. For example, "12.5" becomes 12.5 ms.
              /// Text that does not parse, or null, gives zero instead of throwing.
              /// </summary>
              private TimeSpan GetMillisecondsTimeSpan(string ms)
              {
                  double milliseconds;
                  // The invariant culture makes "12.5" read with a dot decimal point whatever the
                  // machine's culture is.
                  if (double.TryParse(ms, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out milliseconds))
                  {
                      return TimeSpan.FromMilliseconds(milliseconds);
                  }
               
                  return TimeSpan.FromMilliseconds(0);
         
         
              }

              /// <summary>
              /// Parses a logTime attribute. It first tries the exact DateFormat of a new
              /// FileTarget under en-US, then falls back to a general parse.
              /// </summary>
              private DateTime GetLogTime(string logTime)
              {
                  DateTime result;
                  // A fresh FileTarget is built only to read its DateFormat, once per call. The
                  // XML queries call this several times per element.
                  FileTarget ft = new FileTarget();
                  if (DateTime.TryParseExact(logTime, ft.DateFormat, new System.Globalization.CultureInfo("en-US", true),DateTimeStyles.None, out result))
                  {
                      return result;
                  }
                  else
                  {
                      // The fallback uses the current culture and throws a FormatException on
                      // unparseable text, which aborts the whole load.
                      return DateTime.Parse(logTime);
                  }
         
              }


		/// <summary>
		/// Update the paging controls
		/// </summary>
		private void UpdatePagingStatus()
		{
			// Nothing happens until a load has set LogEntries.
			if (LogEntries != null)
			{
				


				// Page count is derived from the stored match count, not by counting LogEntries
				// again.
				SetTotalPages(m_totalRecords);

				navigationStatusLabel.Content = "Page " + CurrentPage + " of " + TotalPages;


				
			}
		}

		/// <summary>
		/// Ceiling division with a floor of one page. For example, 250 records with PageSize 100
		/// give (250+99)/100 = 3 pages. 100 records give 1 page, and 0 records also give 1 page.
		/// </summary>
		private void SetTotalPages(int totalRecords)
		{
			if (totalRecords < PageSize)
				TotalPages = 1;
			else
				TotalPages = (totalRecords + PageSize - 1) / PageSize;
		}

		/// <summary>
		/// Enables or disables the four paging buttons from CurrentPage and TotalPages.
		/// </summary>
		private void UpdateNavigationButtonState()
		{
			// Page 1 is checked first, so with a single page the next and last buttons stay
			// enabled. MoveToNextPage and MoveToLastPage then do nothing because their CurrentPage
			// < TotalPages guard fails.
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
		/// Opens details about a log entry
		/// </summary>
		/// <param name="logEntry"></param>
		private void OpenLogDetailWindow(LogEntry logEntry)
		{
			// Shown modally, centred on screen and kept out of the taskbar. This call blocks until
			// the detail window closes.
			Tortalia.LogViewer.LogDetailWindow logDetailWindow = new Tortalia.LogViewer.LogDetailWindow();
			logDetailWindow.SelectedLogEntry = logEntry;
			logDetailWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			logDetailWindow.ShowInTaskbar = false;
			logDetailWindow.ShowDialog();
		}

		/// <summary>
		/// Opens a file open dialog
		/// </summary>
		private void OpenFileOpenDialog()
		{
			// The filter offers .xml and .bin files together, matching the two extensions LoadData
			// accepts.
			OpenFileDialog fileOpenDialog = new OpenFileDialog();
			fileOpenDialog.DefaultExt = ".xml";
			fileOpenDialog.Filter = "Xml or Binary Files|*.xml;*.bin";

			// ShowDialog returns bool?. Only true, meaning a file was chosen, continues. Cancel
			// gives false.
			if (fileOpenDialog.ShowDialog() == true)
			{
				string filename = fileOpenDialog.FileName;
				// The path goes through the text box because LoadData reads it from there.
				xmlFileTextBox.Text = filename;
				LoadData();
			}
		}

		/// <summary>
		/// Save a file to a path
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="data"></param>
		private void SaveFileDialog(string fileName, byte[] data)
		{

			// Pre-fills the suggested name. An empty name leaves the dialog field blank.
			Microsoft.Win32.SaveFileDialog fileSaveDialog = new SaveFileDialog();
			fileSaveDialog.FileName = fileName;
			fileSaveDialog.Filter = "Xml or Binary Files|*.xml;*.bin";


			


			if (fileSaveDialog.ShowDialog() == true)
			{
				// FileMode.Create replaces any existing file, and the whole byte array is written
				// in one call.
				using (FileStream fs = new FileStream(fileSaveDialog.FileName, FileMode.Create, FileAccess.ReadWrite))
				{
					fs.Write(data, 0, data.Length);
				}

				// The saved file is then opened with whatever program the system associates with
				// its extension.
				System.Diagnostics.Process.Start(fileSaveDialog.FileName);
			}
		}

		/// <summary>
		/// Move to the next page of log data
		/// </summary>
		private void MoveToNextPage()
		{
			// Stops at the last page and does nothing before any load.
			if (LogEntries != null && CurrentPage < TotalPages)
			{

				CurrentPage = CurrentPage + 1;

				// CurrentPage is 1-based, so the slice starts at (CurrentPage-1)*PageSize. For
				// example, page 3 skips 200 and takes 100.
				logDataGrid.ItemsSource = LogEntries.Skip((CurrentPage - 1) * PageSize).Take(PageSize);

				UpdateNavigationButtonState();
				UpdatePagingStatus();

			}
		}

		/// <summary>
		/// Move to the last page of log data
		/// </summary>
		private void MoveToLastPage()
		{
			// The guard means clicking while already on the last page does nothing.
			if (LogEntries != null && CurrentPage < TotalPages)
			{
				CurrentPage = TotalPages;

				// For example, 250 records give 3 pages, so this skips 200 and shows the final 50.
				logDataGrid.ItemsSource = LogEntries.Skip((CurrentPage - 1) * PageSize).Take(PageSize);
				UpdateNavigationButtonState();
				UpdatePagingStatus();

			}
		}

		/// <summary>
		/// Move to the previous page of log data
		/// </summary>
		private void MoveToPreviousPage()
		{
			if (LogEntries != null && CurrentPage > 0)
			{
				// The page number is decremented before slicing, so the offset uses the new page.
				// Going from 3 to 2 skips 100.
				CurrentPage = CurrentPage - 1;

				logDataGrid.ItemsSource = LogEntries.Skip((CurrentPage - 1) * PageSize).Take(PageSize);
				UpdateNavigationButtonState();
				UpdatePagingStatus();

			}
		}

		/// <summary>
		/// Move to the first page of log data
		/// </summary>
		private void MoveToFirstPage()
		{
			if (LogEntries != null && CurrentPage > 0)
			{
				// Always returns to the first PageSize entries, whatever the current page.
				CurrentPage = 1;
				logDataGrid.ItemsSource = LogEntries.Skip(0).Take(PageSize);
			

				UpdateNavigationButtonState();
				UpdatePagingStatus();
			}
		}
		
		/// <summary>
		/// Download the attached file
		/// </summary>
		private void DownloadFile()
		{
			// Saves the binary attachment of the selected row. Nothing happens when no row is
			// selected or the entry has no BinaryData.
			string fileName = string.Empty;

			//get the additional binary data from the log entry
			LogEntry logEntry = (LogEntry)logDataGrid.SelectedItem;

			// AdditionalData, when present, becomes the suggested file name in the save dialog.
			if (logEntry != null && logEntry.BinaryData != null)
			{
				//the logged file name is stored in the additional data field
				if (!string.IsNullOrWhiteSpace(logEntry.AdditionalData))
					fileName = logEntry.AdditionalData;

				//Open a save file dialog
				SaveFileDialog(fileName, logEntry.BinaryData);
			}
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Open source directory for viewing log files
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void sourceDirectoryBrowseButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Any failure, including one from the load that follows, is shown in full with
				// ex.ToString().
				OpenFileOpenDialog();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), "Contoso Log Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Wire up some user interface elements
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Index 0 is the no-level-filter choice that the load branches test with SelectedIndex
			// > 0.
			loggingLevelComboBox.SelectedIndex = 0;
			firstRecordButton.Content = "<<";
			previousRecordButton.Content = "<";
			nextRecordButton.Content = ">";
			lastRecordButton.Content = ">>";


		}

		/// <summary>
		/// Display registration info
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_ContentRendered(object sender, EventArgs e)
		{
			// CreateSubKey opens the key, or creates it when missing. Missing values default to
			// empty strings, so ToString is never called on null here.
			Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\KellermanSoftware\Logger");

			//Get User Name And License Key
			string userName = registryKey.GetValue("UserName", string.Empty).ToString();
			string licenseKey = registryKey.GetValue("License", string.Empty).ToString();

			try
			{
				//Pass the key on so logging calls will work
				Log.UserName = userName;
				Log.LicenseKey = licenseKey;

				// With ThrowError, a failed validation arrives as an exception and leads into the
				// registration prompt below.
				Log.ValidateUserNameAndKey(InvalidNotifyOptions.ThrowError);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Registration error", MessageBoxButton.OK, MessageBoxImage.Error);
				// The registration window is owned by this window and shown modally.
				LoggerConfigEditor.Forms.RegisterWindow registerForm = new LoggerConfigEditor.Forms.RegisterWindow();
				registerForm.Owner = this;
				bool? dialogOpen = registerForm.ShowDialog();

				// Only an explicit false result closes the main window. A true or null result
				// leaves it open.
				if (dialogOpen == false)
				{
					this.Close();
				}

                  
			}
		}

		/// <summary>
		/// Load data from the log file that the user selected
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void loadButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Exceptions from parsing, the binary target or the queries reach here and are
				// shown by message only.
				LoadData();
			}
			catch (Exception ex)
			{
                  MessageBox.Show(ex.Message, "Contoso Log Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Display details about a log entry in a popup window
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void logDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// The element directly under the pointer decides whether the double-click counts.
				var dependencyObj = e.MouseDevice.DirectlyOver as FrameworkElement;

				if (dependencyObj != null)
				{

					if (dependencyObj.Parent is System.Windows.Controls.DataGridCell)
					{
						// Only a double-click on something whose parent is a grid cell opens
						// details. Clicks on headers or empty grid space are ignored. The entry
						// comes from CurrentItem, not SelectedItem.
						OpenLogDetailWindow((LogEntry)logDataGrid.CurrentItem);
					}
				}
			}
			catch (Exception ex)
			{
                  MessageBox.Show(ex.Message, "Contoso Log Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Highlight some rows
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void logDataGrid_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
		{
			try
			{
				// Each row item is a LogEntry, because both load paths bind LogEntry sequences.
				LogEntry current = (LogEntry)e.Row.Item;

				//highlight some log messages
				if (current.Level == LoggingLevel.DEBUG)
				{
					// DEBUG rows are light green, ERROR and FATAL rows orange-red, and WARN rows
					// yellow. Other levels keep the default background.
					e.Row.Background = new SolidColorBrush(Colors.LightGreen);
				}
				else if (current.Level == LoggingLevel.FATAL || current.Level == LoggingLevel.ERROR)
				{
					e.Row.Background = new SolidColorBrush(Colors.OrangeRed);
				}
				else if (current.Level == LoggingLevel.WARN)
				{
					e.Row.Background = new SolidColorBrush(Colors.Yellow);
				}
			}
			catch (Exception ex)
			{
                  MessageBox.Show(ex.Message, "Contoso Log Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		/// <summary>
		/// Move to the next page of log data
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void nextRecordButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The paging buttons each wrap one Move method so that a failure shows a message
				// rather than ending the application.
				MoveToNextPage();
			}
			catch (Exception ex)
			{
                  MessageBox.Show(ex.Message, "Contoso Log Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Move to the last page of log data
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void lastRecordButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				MoveToLastPage();
			}
			catch (Exception ex)
			{
                  MessageBox.Show(ex.Message, "Contoso Log Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Move to the previous page of log data
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void previousRecordButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				MoveToPreviousPage();
			}
			catch (Exception ex)
			{
                  MessageBox.Show(ex.Message, "Contoso Log Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Move to the first page of log data
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void firstRecordButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				MoveToFirstPage();
			}
			catch (Exception ex)
			{
                  MessageBox.Show(ex.Message, "Contoso Log Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void OnHyperlinkClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// The hyperlink acts on the grid's selected row, not on the row that holds the
				// link.
				DownloadFile();
			}
			catch (Exception ex)
			{
                  MessageBox.Show(ex.Message, "Contoso Log Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void RegisterMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// Opens the same registration window used after a failed validation. Its result is
			// ignored here.
			LoggerConfigEditor.Forms.RegisterWindow registerForm = new LoggerConfigEditor.Forms.RegisterWindow();
			registerForm.Owner = this;
			registerForm.ShowDialog();
		}
		#endregion
    }


}
