/*
 * Edits one logging target in a dialog. When the window loads, it copies the common properties of
 * SelectedTarget into text boxes and combo boxes. It then picks a type-specific user control by
 * the target's runtime class name and places it in userControlPlaceholder. On OK, the common
 * fields are written back into the same SelectedTarget instance, and a second switch on that class
 * name calls the matching Save method, which reads the control created during loading. The user
 * control fields are the only state shared by the two phases, so both switches must agree on every
 * type name; any exception in either phase is reported in a message box.
 */
using System.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using KellermanSoftware.NetLoggingLibrary;
using KellermanSoftware.NetLoggingLibrary.Targets;
using LoggerConfigEditor.UserControls;
using System.Net;

namespace LoggerConfigEditor.Forms
{
    /// <summary>
    /// Interaction logic for ConfigureTargetWindow.xaml
    /// </summary>
    public partial class ConfigureTargetWindow
    {
        #region Private variables

        //USER CONTROLS

        private FileLoggerUserControl _fileLogger;
        /// <summary>
        /// Only one user control field is assigned per window: InitializeTargetSpecificControls
        /// creates the control for the target's type, and the rest stay null. The Save method for
        /// that type reads exactly that field. _fileLogger above is shared by the File, Csv, Html,
        /// Xml and XmlLog4j targets. The binary file target has its own control because its save
        /// also parses an index size.
        /// </summary>
        private BinaryFileTargetUserControl _binaryFileTarget;

        private ChainsawTargetUserControl _chainsawTarget;
        private EmailTargetUserControl _emailTarget;
        private EventLogTargetUserControl _eventLogTarget;
        /// <summary>
        /// Created only for FirebirdTarget; the other database-style targets each get a dedicated
        /// control type of their own below.
        /// </summary>
        private DatabaseTargetUserControl _databaseTarget;
        private HttpPostTargetUserControl _httpPostTarget;
        /// <summary>
        /// Shared by the IsolatedCsv, IsolatedFile, IsolatedHtml and IsolatedXml targets, which
        /// differ on screen only in the group header text set while loading. All four Save methods
        /// read the same logFileTextBox, headerTextBox and footerTextBox from it.
        /// </summary>
        private IsolatedFileTargetUserControl _isolatedFileTarget;
        private MSAccessUserControl _MSAccessUserControl;
        private AzureUserControl _azureUserControl;
        private MsmqTargetUserControl _msmqTargetUserControl;
        private MySQLUserControl _mySqlTargetUserControl;
        private NLogViewerUserControl _nLogViewerTargetUserControl;
        private OdbcTargetUserControl _odbcTargetUserControl;
        private OleDbTargetUserControl _oleDbTargetUserControl;
        private OracleTargetUserControl _oracleTargetUserControl;
        private PerfCounterUserControl _perfCounterTargetUserControl;
        private SqLiteTargetUserControl _sqLiteTargetUserControl;
        private SqlServerTargetUserControl _sqlServerTargetUserControl;
        private TcpIpTargetUserControl _tcpIpTargetUserControl;
        private TelnetTargetUserControl _telnetTargetUserControl;
        private WebserviceTargetUserControl _webserviceTargetUserControl;
        /// <summary>
        /// Shared by UdpTarget and Log4ViewUdpTarget; both Save methods read the same
        /// ipAddressTextBox and portTextBox from this one control.
        /// </summary>
        private UdpTargetUserControl _udpTargetUserControl;
        private SybaseOdbcTargetUserControl _sybaseOdbcTargetUserControl;

        #endregion

        public string SelectedType { get; set; }
        /// <summary>
        /// The target being edited. The caller must assign it before the window's Loaded event,
        /// because InitializeScreen dereferences it at once; a null value surfaces as a load error
        /// message. The window edits this instance in place rather than producing a copy, so the
        /// caller sees every property SaveTarget assigns as soon as it assigns it.
        /// </summary>
        public BaseTarget SelectedTarget { get; set; }

        public ConfigureTargetWindow()
        {
            // Builds the named controls from markup (the text boxes, combo boxes and
            // userControlPlaceholder used below). Nothing reads SelectedTarget here, so the
            // property may still be assigned after construction, as long as that happens before
            // the window loads.
            InitializeComponent();
        }

        #region event handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading runs in two steps, common fields first and then the type-specific control.
            // If either step throws, for example because SelectedTarget is null or has an
            // unexpected subtype, the error is only reported. The window stays open with whatever
            // was filled in before the failure.
            try
            {
                // Also fills the mode and level combo boxes, whose texts SaveTarget later parses
                // back into enum values, so this must run before the user can press OK.
                InitializeScreen();

                //Add any child user controls
                InitializeTargetSpecificControls();
            }
            catch (Exception exc)
            {
                // Only the exception message is shown; the exception type and stack trace are not
                // displayed or kept anywhere.
                MessageBox.Show(exc.Message, "Logger Config Editor", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Close runs only when SaveTarget returns normally, so a bad value in any field
                // keeps the dialog open for correction. Properties assigned before the failing
                // line stay assigned on SelectedTarget, because SaveTarget writes into it directly
                // as it goes.
                SaveTarget();
                Close();
            }
            catch (Exception exc)
            {
                // Typical messages here come from int.Parse, which throws FormatException for text
                // like 'abc' and OverflowException for '99999999999'. Enum.Parse adds
                // ArgumentException for an unknown name, and a null IsChecked adds
                // InvalidOperationException.
                MessageBox.Show(exc.Message, "Logger Config Editor", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes without calling SaveTarget, so SelectedTarget keeps every value it had
                // when the window opened; nothing in the load path writes to it.
                Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Logger Config Editor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region private


        /// <summary>
        /// Save the common target info
        /// </summary>
        private void SaveTarget()
        {
            // Writes each common property straight from its control, in the order below. String
            // properties take the raw text, including an empty string when a box has been cleared;
            // nothing is trimmed or validated here.
            SelectedTarget.AssemblyNameFilter = assemblyNameFilterTextBox.Text;
            SelectedTarget.ClassNameFilter = classNameFilterTextBox.Text;
            SelectedTarget.DateFormat = dateFormatTextBox.Text;
            SelectedTarget.MachineNameFilter = machineNameFilterTextBox.Text;
            SelectedTarget.MessageFormat = messageFormatTextBox.Text;
            SelectedTarget.MethodNameFilter = methodNameFilterTextBox.Text;
            // The level text is upper-cased before Enum.Parse, whose (Type, string) overload is
            // case-sensitive. Typed text such as 'warn' therefore becomes 'WARN', the same
            // spelling the combo box lists. An empty selection skips the assignment and keeps the
            // previous level, while any other unrecognized text throws ArgumentException.
            string targetValue = minimumLevelComboBox.Text.ToUpper();
            if (!string.IsNullOrEmpty(targetValue))
                SelectedTarget.MinimumLevel = (KellermanSoftware.NetLoggingLibrary.LoggingLevel)System.Enum.Parse(typeof(KellermanSoftware.NetLoggingLibrary.LoggingLevel), targetValue);

            // Mode text is parsed as entered, without case folding, so it must match a LoggingMode
            // member name with the same casing. Enum.Parse also accepts a numeric string such as
            // '1' and maps it to the member with that value. Empty text skips the assignment and
            // keeps the current mode.
            if (!string.IsNullOrEmpty(modeComboBox.Text))
                SelectedTarget.Mode = (LoggingMode)Enum.Parse(typeof(LoggingMode), modeComboBox.Text);
            SelectedTarget.Name = nameTextBox.Text;
            SelectedTarget.NamespaceFilter = namespaceFilterTextBox.Text;
            SelectedTarget.ThreadNameFilter = threadNameFilterTextBox.Text;
            SelectedTarget.UserNameFilter = userNameFilterTextBox.Text;
            // BufferSize is the only common field parsed as an integer. An empty or non-numeric
            // box throws FormatException here, after every other common property has been written,
            // and the type-specific save below is then skipped.
            SelectedTarget.BufferSize = int.Parse(bufferSizeTextBox.Text);

            // Type-specific properties are saved only after every common property succeeded,
            // because any exception above ends SaveTarget before this call is reached.
            SaveTargetSpecificProperties();
        }

        /// <summary>
        /// Set the values of some dropdowns and textboxes
        /// </summary>
        private void InitializeScreen()
        {

            // The Populate methods append items and do not clear them, so InitializeScreen is
            // expected to run once per window. A second call would list every mode and level
            // twice.
            PopulateModeComboBox();

            PopulateMinimumLevelComboBox();

            // Shows the runtime class name, for example FileTarget, for display only; SaveTarget
            // never reads this box back.
            loggerTargetTypeTextBox.Text = SelectedTarget.GetType().Name;
            nameTextBox.Text = SelectedTarget.Name;

            // Enum values are shown through ToString, which yields the member name. SaveTarget
            // turns these texts back into values with Enum.Parse, so the text left in the combo
            // box decides what is saved.
            modeComboBox.Text = (SelectedTarget.Mode).ToString();
            messageFormatTextBox.Text = SelectedTarget.MessageFormat;
            dateFormatTextBox.Text = SelectedTarget.DateFormat;

            // The level is shown as the enum's own ToString text. On save it is upper-cased before
            // parsing, so the casing shown here does not have to match the upper-case list items.
            minimumLevelComboBox.Text = (SelectedTarget.MinimumLevel).ToString();
            assemblyNameFilterTextBox.Text = SelectedTarget.AssemblyNameFilter;
            namespaceFilterTextBox.Text = SelectedTarget.NamespaceFilter;
            classNameFilterTextBox.Text = SelectedTarget.ClassNameFilter;
            methodNameFilterTextBox.Text = SelectedTarget.MethodNameFilter;
            threadNameFilterTextBox.Text = SelectedTarget.ThreadNameFilter;
            userNameFilterTextBox.Text = SelectedTarget.UserNameFilter;
            machineNameFilterTextBox.Text = SelectedTarget.MachineNameFilter;

            // The integer is shown with a plain ToString, which has no group separators, so
            // int.Parse in SaveTarget reads an unedited value back unchanged.
            bufferSizeTextBox.Text = SelectedTarget.BufferSize.ToString();
        }


        /// <summary>
        /// Add the modes
        /// </summary>
        private void PopulateModeComboBox()
        {
            // SaveTarget passes these strings to Enum.Parse for LoggingMode without changing their
            // case, so each must equal a member name exactly. A new mode must be added here with
            // its exact spelling.
            modeComboBox.Items.Add("Synchronous");
            modeComboBox.Items.Add("Buffered");
            modeComboBox.Items.Add("Asynchronous");
        }

        /// <summary>
        /// Add the levels
        /// </summary>
        private void PopulateMinimumLevelComboBox()
        {
            // Listed in upper case to match SaveTarget, which upper-cases the chosen text before
            // parsing it as LoggingLevel. The order only sets the display order in the drop-down.
            minimumLevelComboBox.Items.Add("DEBUG");
            minimumLevelComboBox.Items.Add("INFO");
            minimumLevelComboBox.Items.Add("WARN");
            minimumLevelComboBox.Items.Add("ERROR");
            minimumLevelComboBox.Items.Add("FATAL");
            minimumLevelComboBox.Items.Add("OFF");
        }

        /// <summary>
        /// Configure the target specific controls based on type
        /// </summary>
        private void InitializeTargetSpecificControls()
        {
     
            // The switch key is the short runtime class name without a namespace. A subclass with
            // a different class name falls to the default branch, even if it derives from one of
            // the listed types.
            string targetType = SelectedTarget.GetType().Name;

            //Make FileTarget-99789098 return FileTarget, the suffix keeps the name unique
            if (SelectedTarget.Name.Contains("-"))
                targetType = targetType.Split('-')[0];


            // Each case runs the same three steps: create the control, attach it through
            // SetUserControlProperties, then give it the target cast to its concrete class. The
            // cast is a reference conversion, so the control and this window hold the same object.
            // Every case label must also appear in SaveTargetSpecificProperties, or the edits made
            // in that control are never written back.
            switch (targetType)
            {
                case "FileTarget":
                    _fileLogger = new FileLoggerUserControl();
                    SetUserControlProperties(_fileLogger);
                    _fileLogger.SelectedTarget = (FileTarget)SelectedTarget;
                    break;
                case "BinaryFileTarget":
                    _binaryFileTarget = new BinaryFileTargetUserControl();
                    SetUserControlProperties(_binaryFileTarget);
                    _binaryFileTarget.SelectedTarget = (BinaryFileTarget)SelectedTarget;
                    break;
                // Matching is case-sensitive, and this label uses a capital S (ChainSawTarget)
                // while the field and control names spell chainsaw; the label must equal the class
                // name exactly.
                case "ChainSawTarget":
                    _chainsawTarget = new ChainsawTargetUserControl();
                    SetUserControlProperties(_chainsawTarget);
                    _chainsawTarget.SelectedTarget = (ChainSawTarget)SelectedTarget;
                    break;
                // CsvTarget reuses the file logger control and only relabels its group box;
                // SaveCsvLoggerInfo later reads the same text boxes that SaveFileLoggerInfo reads.
                case "CsvTarget":
                    _fileLogger = new FileLoggerUserControl();
                    SetUserControlProperties(_fileLogger);
                    // grpHeader is the group box on the shared control. Changing its Header is the
                    // only visible difference between the Csv, Html, Xml and plain file cases.
                    _fileLogger.grpHeader.Header = "Csv Logger Options";
                    _fileLogger.SelectedTarget = (CsvTarget)SelectedTarget;
                    break;
                case "EmailTarget":
                    _emailTarget = new EmailTargetUserControl();
                    SetUserControlProperties(_emailTarget);
                    _emailTarget.SelectedTarget = (EmailTarget)SelectedTarget;
                    break;
                case "EventLogTarget":
                    _eventLogTarget = new EventLogTargetUserControl();
                    SetUserControlProperties(_eventLogTarget);
                    _eventLogTarget.SelectedTarget = (EventLogTarget)SelectedTarget;
                    break;
                // Firebird is the only target routed to the generic DatabaseTargetUserControl. Its
                // save reads the connection string, table name, max entries and auto-create flag.
                case "FirebirdTarget":
                    _databaseTarget = new DatabaseTargetUserControl();
                    SetUserControlProperties(_databaseTarget);
                    _databaseTarget.SelectedTarget = (FirebirdTarget)SelectedTarget;
                    break;
                case "HtmlTarget":
                    _fileLogger = new FileLoggerUserControl();
                    SetUserControlProperties(_fileLogger);
                    _fileLogger.grpHeader.Header = "Html Logger Options";
                    _fileLogger.SelectedTarget = (HtmlTarget)SelectedTarget;
                    break;
                case "HttpPostTarget":
                    _httpPostTarget = new HttpPostTargetUserControl();
                    SetUserControlProperties(_httpPostTarget);
                    _httpPostTarget.SelectedTarget = (HttpPostTarget)SelectedTarget;
                    break;
                // The four isolated cases share one control and differ only in header text and in
                // the concrete class used for the cast.
                case "IsolatedCsvTarget":
                    _isolatedFileTarget = new IsolatedFileTargetUserControl();
                    SetUserControlProperties(_isolatedFileTarget);
                    _isolatedFileTarget.grpHeader.Header = "Isolated Csv Target Options";
                    _isolatedFileTarget.SelectedTarget = (IsolatedCsvTarget)SelectedTarget;
                    break;
                case "IsolatedFileTarget":
                    _isolatedFileTarget = new IsolatedFileTargetUserControl();
                    SetUserControlProperties(_isolatedFileTarget);
                    _isolatedFileTarget.grpHeader.Header = "Isolated File Target Options";
                    _isolatedFileTarget.SelectedTarget = (IsolatedFileTarget)SelectedTarget;
                    break;
                case "IsolatedHtmlTarget":
                    _isolatedFileTarget = new IsolatedFileTargetUserControl();
                    SetUserControlProperties(_isolatedFileTarget);
                    _isolatedFileTarget.grpHeader.Header = "Isolated Html Target Options";
                    _isolatedFileTarget.SelectedTarget = (IsolatedHtmlTarget)SelectedTarget;
                    break;
                case "IsolatedXmlTarget":
                    _isolatedFileTarget = new IsolatedFileTargetUserControl();
                    SetUserControlProperties(_isolatedFileTarget);
                    _isolatedFileTarget.grpHeader.Header = "Isolated Xml Target Options";
                    _isolatedFileTarget.SelectedTarget = (IsolatedXmlTarget)SelectedTarget;
                    break;
                // The label is spelled MsAccessTarget while the field is _MSAccessUserControl.
                // Only the label has to match the runtime class name for this case to be taken.
                case "MsAccessTarget":
                    _MSAccessUserControl = new MSAccessUserControl();
                    SetUserControlProperties(_MSAccessUserControl);
                    _MSAccessUserControl.SelectedTarget = (MsAccessTarget)SelectedTarget;
                    break;
                case "AzureTarget":
                    _azureUserControl = new AzureUserControl();
                    SetUserControlProperties(_azureUserControl);
                    _azureUserControl.SelectedTarget = (AzureTarget)SelectedTarget;
                    break;
                case "MsmqTarget":
                    _msmqTargetUserControl = new MsmqTargetUserControl();
                    SetUserControlProperties(_msmqTargetUserControl);
                    _msmqTargetUserControl.SelectedTarget = (MsmqTarget)SelectedTarget;
                    break;
                case "MySqlTarget":
                    _mySqlTargetUserControl = new MySQLUserControl();
                    SetUserControlProperties(_mySqlTargetUserControl);
                    _mySqlTargetUserControl.SelectedTarget = (MySqlTarget)SelectedTarget;
                    break;
                // The NLog viewer control has a single URL field, which SaveNLogViewerTargetInfo
                // copies back as raw text.
                case "NLogViewerTarget":
                    _nLogViewerTargetUserControl = new NLogViewerUserControl();
                    SetUserControlProperties(_nLogViewerTargetUserControl);
                    _nLogViewerTargetUserControl.SelectedTarget = (NLogViewerTarget)SelectedTarget;
                    break;
                case "OdbcTarget":
                    _odbcTargetUserControl = new OdbcTargetUserControl();
                    SetUserControlProperties(_odbcTargetUserControl);
                    _odbcTargetUserControl.SelectedTarget = (OdbcTarget)SelectedTarget;
                    break;
                case "OleDbTarget":
                    _oleDbTargetUserControl = new OleDbTargetUserControl();
                    SetUserControlProperties(_oleDbTargetUserControl);
                    _oleDbTargetUserControl.SelectedTarget = (OleDbTarget)SelectedTarget;
                    break;
                case "OracleTarget":
                    _oracleTargetUserControl = new OracleTargetUserControl();
                    SetUserControlProperties(_oracleTargetUserControl);
                    _oracleTargetUserControl.SelectedTarget = (OracleTarget)SelectedTarget;
                    break;
                case "PerfCounterTarget":
                    _perfCounterTargetUserControl = new PerfCounterUserControl();
                    SetUserControlProperties(_perfCounterTargetUserControl);
                    _perfCounterTargetUserControl.SelectedTarget = (PerfCounterTarget)SelectedTarget;
                    break;
                case "SqLiteTarget":
                    _sqLiteTargetUserControl = new SqLiteTargetUserControl();
                    SetUserControlProperties(_sqLiteTargetUserControl);
                    _sqLiteTargetUserControl.SelectedTarget = (SqLiteTarget)SelectedTarget;
                    break;
                case "SqlServerTarget":
                    _sqlServerTargetUserControl = new SqlServerTargetUserControl();
                    SetUserControlProperties(_sqlServerTargetUserControl);
                    _sqlServerTargetUserControl.SelectedTarget = (SqlServerTarget)SelectedTarget;
                    break;
                // Sybase ODBC has its own control rather than reusing the ODBC one. Its save has
                // no parameter character field.
                case "SybaseOdbcTarget":
                    _sybaseOdbcTargetUserControl = new SybaseOdbcTargetUserControl();
                    SetUserControlProperties(_sybaseOdbcTargetUserControl);
                    _sybaseOdbcTargetUserControl.SelectedTarget = (SybaseOdbcTarget)SelectedTarget;
                    break;
                case "TcpIpTarget":
                    _tcpIpTargetUserControl = new TcpIpTargetUserControl();
                    SetUserControlProperties(_tcpIpTargetUserControl);
                    _tcpIpTargetUserControl.SelectedTarget = (TcpIpTarget)SelectedTarget;
                    break;
                case "TelnetTarget":
                    _telnetTargetUserControl = new TelnetTargetUserControl();
                    SetUserControlProperties(_telnetTargetUserControl);
                    _telnetTargetUserControl.SelectedTarget = (TelnetTarget)SelectedTarget;
                    break;
                case "WebserviceTarget":
                    _webserviceTargetUserControl = new WebserviceTargetUserControl();
                    SetUserControlProperties(_webserviceTargetUserControl);
                    _webserviceTargetUserControl.SelectedTarget = (WebserviceTarget)SelectedTarget;
                    break;
                case "UdpTarget":
                    _udpTargetUserControl = new UdpTargetUserControl();
                    SetUserControlProperties(_udpTargetUserControl);
                    _udpTargetUserControl.SelectedTarget = (UdpTarget)SelectedTarget;
                    break;
                // Log4ViewUdpTarget reuses the UDP control, and SaveLog4ViewUdpTargetInfo reads
                // the same two text boxes that SaveUdpTargetInfo reads.
                case "Log4ViewUdpTarget":
                    _udpTargetUserControl = new UdpTargetUserControl();
                    SetUserControlProperties(_udpTargetUserControl);
                    _udpTargetUserControl.SelectedTarget = (Log4ViewUdpTarget)SelectedTarget;
                    break;
                // XmlLog4jTarget keeps the file logger control's own group header, unlike the Csv,
                // Html and Xml cases, which relabel it.
                case "XmlLog4jTarget":
                    _fileLogger = new FileLoggerUserControl();
                    SetUserControlProperties(_fileLogger);
                    _fileLogger.SelectedTarget = (XmlLog4jTarget)SelectedTarget;
                    break;
                case "XmlTarget":
                    _fileLogger = new FileLoggerUserControl();
                    SetUserControlProperties(_fileLogger);
                    _fileLogger.grpHeader.Header = "Xml Logger Options";
                    _fileLogger.SelectedTarget = (XmlTarget)SelectedTarget;
                    break;
                // Unknown types get no extra control, and the save switch has no case for them, so
                // only the common properties are ever saved for such a target.
                default:
                    // The type text box is set to 231 wide and the window to 405. Left grows by
                    // 200, so the narrower dialog moves 200 device-independent units to the right
                    // instead of staying at its original left edge.
                    loggerTargetTypeTextBox.Width = 231;
                    Width = 405;
                    Left += 200;
                    break;
            }

        }


        /// <summary>
        /// Set common user control properties
        /// </summary>
        /// <param name="control"></param>
        private void SetUserControlProperties(UserControl control)
        {
            // Stretching vertically but pinning to the left edge lines up controls of different
            // natural widths on the left side of the placeholder.
            control.VerticalAlignment = VerticalAlignment.Stretch;
            control.HorizontalAlignment = HorizontalAlignment.Left;

            // The control appears only after this Add. Each case creates a fresh control, so no
            // element is added to a second parent.
            userControlPlaceholder.Children.Add(control);
        }


        /// <summary>
        /// Save the specific target type info
        /// </summary>
        private void SaveTargetSpecificProperties()
        {
            // Uses the runtime class name again, cut at the first hyphen. For example,
            // 'FileTarget-99789098' has its hyphen at index 10, so Substring(0, 10) gives
            // 'FileTarget'. A name without a hyphen is used unchanged.
            string targetType = SelectedTarget.GetType().Name;
            if (targetType.Contains("-"))
                targetType = targetType.Substring(0, targetType.IndexOf("-", StringComparison.CurrentCulture));
            // With no default case, a type without a label here saves only the common properties
            // already written by SaveTarget. Each Save method reads the control field that only
            // the matching load case creates. An entry present only in the load switch shows a
            // control whose edits are never saved, and an entry present only here reads a field
            // that is still null.
            switch (targetType)
            {
                case "FileTarget":
                    SaveFileLoggerInfo();
                    break;
                case "BinaryFileTarget":
                    SaveBinaryFileTarget();
                    break;
                case "ChainSawTarget":
                    SaveChainSawTarget();
                    break;
                case "CsvTarget":
                    SaveCsvLoggerInfo();
                    break;
                case "EmailTarget":
                    SaveEmailTargetInfo();
                    break;
                case "EventLogTarget":
                    SaveEventLogTargetInfo();
                    break;
                case "FirebirdTarget":
                    SaveFirebirdTargetInfo();
                    break;
                case "HtmlTarget":
                    SaveHtmlLoggerInfo();
                    break;
                case "HttpPostTarget":
                    SaveHttpPostTargetInfo();
                    break;
                case "IsolatedCsvTarget":
                    SaveIsolatedCsvTargetInfo();
                    break;
                case "IsolatedFileTarget":
                    SaveIsolatedFileTargetInfo();
                    break;
                case "IsolatedHtmlTarget":
                    SaveIsolatedHtmlTargetInfo();
                    break;
                case "IsolatedXmlTarget":
                    SaveIsolatedXmlTargetInfo();
                    break;
                case "MsAccessTarget":
                    SaveMSAccessTargetInfo();
                    break;
                case "AzureTarget":
                    SaveAzureTargetInfo();
                    break;
                case "MsmqTarget":
                    SaveMsmqTargetInfo();
                    break;
                case "MySqlTarget":
                    SaveMySqlTargetInfo();
                    break;
                case "NLogViewerTarget":
                    SaveNLogViewerTargetInfo();
                    break;
                case "OdbcTarget":
                    SaveOdbcTargetInfo();
                    break;
                case "OleDbTarget":
                    SaveOleDbTargetInfo();
                    break;
                case "OracleTarget":
                    SaveOracleTargetInfo();
                    break;
                case "PerfCounterTarget":
                    SavePerfCounterTargetInfo();
                    break;
                case "SqLiteTarget":
                    SaveSqLiteTargetInfo();
                    break;
                case "SqlServerTarget":
                    SaveSqlServerTargetInfo();
                    break;
                case "SybaseOdbcTarget":
                    SaveSybaseOdbcTargetInfo();
                    break;
                case "TcpIpTarget":
                    SaveTcpIpTargetInfo();
                    break;
                case "TelnetTarget":
                    SaveTelnetTargetInfo();
                    break;
                case "WebserviceTarget":
                    SaveWebserviceTargetInfo();
                    break;
                case "UdpTarget":
                    SaveUdpTargetInfo();
                    break;
                case "Log4ViewUdpTarget":
                    SaveLog4ViewUdpTargetInfo();
                    break;
                case "XmlTarget":
                    SaveXmlLoggerTargetInfo();
                    break;
                case "XmlLog4jTarget":
                    SaveXmlLog4jTargetInfo();
                    break;
            }
        }

        /// <summary>
        /// Copies every field of the shared file logger control into a FileTarget. The order is max
        /// entries, archive count, style, period, max size, then path, header and footer. Each
        /// numeric box goes through int.Parse, so a blank or non-numeric value throws and stops the
        /// method, with the earlier properties already stored.
        /// </summary>
        private void SaveFileLoggerInfo()
        {
            ((FileTarget)SelectedTarget).MaxLogEntries = int.Parse(_fileLogger.maxLogEntriesTextBox.Text);
            ((FileTarget)SelectedTarget).FileRollingMaxArchiveFiles = int.Parse(_fileLogger.fileRollingMaxArchiveFilesTextBox.Text);

            // Rolling style is matched by exact, case-sensitive string comparison against five
            // names. Text that matches none of them, such as an empty combo box, leaves
            // FileRollingStyle at its previous value instead of throwing.
            if (_fileLogger.FileRollingStyleComboBox.Text.Equals("ArchiveMaxLogEntries"))
                ((FileTarget)SelectedTarget).FileRollingStyle = RollingStyle.ArchiveMaxLogEntries;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("ArchiveSize"))
                ((FileTarget)SelectedTarget).FileRollingStyle = RollingStyle.ArchiveSize;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("ArchiveTimePeriod"))
                ((FileTarget)SelectedTarget).FileRollingStyle = RollingStyle.ArchiveTimePeriod;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("DiscardMaxLogEntries"))
                ((FileTarget)SelectedTarget).FileRollingStyle = RollingStyle.DiscardMaxLogEntries;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("NoRolling"))
                ((FileTarget)SelectedTarget).FileRollingStyle = RollingStyle.NoRolling;

            // Period follows the same rule: one of seven exact names sets it, and any other text
            // keeps the earlier period. Style and period are set independently, so a period is
            // stored even when the chosen style is not time based.
            if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Daily"))
                ((FileTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Daily;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Hourly"))
                ((FileTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Hourly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Minute"))
                ((FileTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Minute;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Monthly"))
                ((FileTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Monthly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Quarterly"))
                ((FileTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Quarterly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Weekly"))
                ((FileTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Weekly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Yearly"))
                ((FileTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Yearly;

            ((FileTarget)SelectedTarget).FileRollingMaxSize = int.Parse(_fileLogger.fileRollingMaxSizeTextBox.Text);
            ((FileTarget)SelectedTarget).LogFilePath = _fileLogger.logFilePathTextBox.Text;

            ((FileTarget)SelectedTarget).Header = _fileLogger.headerTextBox.Text;
            ((FileTarget)SelectedTarget).Footer = _fileLogger.footerTextBox.Text;

        }

        /// <summary>
        /// Same field order and parsing as SaveFileLoggerInfo, but cast to CsvTarget. All five
        /// file-style savers read the same _fileLogger control, so a change to one of them
        /// typically has to be repeated in the Html, Xml and XmlLog4j versions.
        /// </summary>
        private void SaveCsvLoggerInfo()
        {
            ((CsvTarget)SelectedTarget).MaxLogEntries = int.Parse(_fileLogger.maxLogEntriesTextBox.Text);
            ((CsvTarget)SelectedTarget).FileRollingMaxArchiveFiles = int.Parse(_fileLogger.fileRollingMaxArchiveFilesTextBox.Text);

            // As with the other file-style savers, style text matching none of the five names
            // leaves the CSV target's style unchanged.
            if (_fileLogger.FileRollingStyleComboBox.Text.Equals("ArchiveMaxLogEntries"))
                ((CsvTarget)SelectedTarget).FileRollingStyle = RollingStyle.ArchiveMaxLogEntries;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("ArchiveSize"))
                ((CsvTarget)SelectedTarget).FileRollingStyle = RollingStyle.ArchiveSize;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("ArchiveTimePeriod"))
                ((CsvTarget)SelectedTarget).FileRollingStyle = RollingStyle.ArchiveTimePeriod;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("DiscardMaxLogEntries"))
                ((CsvTarget)SelectedTarget).FileRollingStyle = RollingStyle.DiscardMaxLogEntries;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("NoRolling"))
                ((CsvTarget)SelectedTarget).FileRollingStyle = RollingStyle.NoRolling;

            if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Daily"))
                ((CsvTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Daily;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Hourly"))
                ((CsvTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Hourly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Minute"))
                ((CsvTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Minute;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Monthly"))
                ((CsvTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Monthly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Quarterly"))
                ((CsvTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Quarterly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Weekly"))
                ((CsvTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Weekly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Yearly"))
                ((CsvTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Yearly;

            ((CsvTarget)SelectedTarget).FileRollingMaxSize = int.Parse(_fileLogger.fileRollingMaxSizeTextBox.Text);
            ((CsvTarget)SelectedTarget).LogFilePath = _fileLogger.logFilePathTextBox.Text;
            ((CsvTarget)SelectedTarget).Header = _fileLogger.headerTextBox.Text;
            ((CsvTarget)SelectedTarget).Footer = _fileLogger.footerTextBox.Text;

        }

        /// <summary>
        /// Same sequence as the text-file savers, but reads its own _binaryFileTarget control and
        /// also parses IndexSize before the header and footer. A bad index size throws after the
        /// path and max size are already stored.
        /// </summary>
        private void SaveBinaryFileTarget()
        {
            ((BinaryFileTarget)SelectedTarget).MaxLogEntries = int.Parse(_binaryFileTarget.maxLogEntriesTextBox.Text);
            ((BinaryFileTarget)SelectedTarget).FileRollingMaxArchiveFiles = int.Parse(_binaryFileTarget.fileRollingMaxArchiveFilesTextBox.Text);

            // The style and period chains match exact names only; unmatched text keeps the binary
            // target's previous values.
            if (_binaryFileTarget.FileRollingStyleComboBox.Text.Equals("ArchiveMaxLogEntries"))
                ((BinaryFileTarget)SelectedTarget).FileRollingStyle = RollingStyle.ArchiveMaxLogEntries;
            else if (_binaryFileTarget.FileRollingStyleComboBox.Text.Equals("ArchiveSize"))
                ((BinaryFileTarget)SelectedTarget).FileRollingStyle = RollingStyle.ArchiveSize;
            else if (_binaryFileTarget.FileRollingStyleComboBox.Text.Equals("ArchiveTimePeriod"))
                ((BinaryFileTarget)SelectedTarget).FileRollingStyle = RollingStyle.ArchiveTimePeriod;
            else if (_binaryFileTarget.FileRollingStyleComboBox.Text.Equals("DiscardMaxLogEntries"))
                ((BinaryFileTarget)SelectedTarget).FileRollingStyle = RollingStyle.DiscardMaxLogEntries;
            else if (_binaryFileTarget.FileRollingStyleComboBox.Text.Equals("NoRolling"))
                ((BinaryFileTarget)SelectedTarget).FileRollingStyle = RollingStyle.NoRolling;

            if (_binaryFileTarget.FileRollingTimePeriodComboBox.Text.Equals("Daily"))
                ((BinaryFileTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Daily;
            else if (_binaryFileTarget.FileRollingTimePeriodComboBox.Text.Equals("Hourly"))
                ((BinaryFileTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Hourly;
            else if (_binaryFileTarget.FileRollingTimePeriodComboBox.Text.Equals("Minute"))
                ((BinaryFileTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Minute;
            else if (_binaryFileTarget.FileRollingTimePeriodComboBox.Text.Equals("Monthly"))
                ((BinaryFileTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Monthly;
            else if (_binaryFileTarget.FileRollingTimePeriodComboBox.Text.Equals("Quarterly"))
                ((BinaryFileTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Quarterly;
            else if (_binaryFileTarget.FileRollingTimePeriodComboBox.Text.Equals("Weekly"))
                ((BinaryFileTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Weekly;
            else if (_binaryFileTarget.FileRollingTimePeriodComboBox.Text.Equals("Yearly"))
                ((BinaryFileTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Yearly;

            ((BinaryFileTarget)SelectedTarget).FileRollingMaxSize = int.Parse(_binaryFileTarget.fileRollingMaxSizeTextBox.Text);
            ((BinaryFileTarget)SelectedTarget).LogFilePath = _binaryFileTarget.logFilePathTextBox.Text;
            ((BinaryFileTarget)SelectedTarget).IndexSize = int.Parse(_binaryFileTarget.indexSizeTextBox.Text);
            ((BinaryFileTarget)SelectedTarget).Header = _binaryFileTarget.headerTextBox.Text;
            ((BinaryFileTarget)SelectedTarget).Footer = _binaryFileTarget.footerTextBox.Text;

        }

        /// <summary>
        /// Address is stored as raw text with no format check. NetworkType is set only for the
        /// exact upper-case texts HTTP, UDP or TCP, so other text, including lower-case 'udp',
        /// keeps the previous network type.
        /// </summary>
        private void SaveChainSawTarget()
        {
            ((ChainSawTarget)SelectedTarget).Address = _chainsawTarget.addressTextBox.Text;

            if (_chainsawTarget.networkTypeComboBox.Text.Equals("HTTP"))
                ((ChainSawTarget)SelectedTarget).NetworkType = NetworkType.HTTP;

            else if (_chainsawTarget.networkTypeComboBox.Text.Equals("UDP"))
                ((ChainSawTarget)SelectedTarget).NetworkType = NetworkType.UDP;

            else if (_chainsawTarget.networkTypeComboBox.Text.Equals("TCP"))
                ((ChainSawTarget)SelectedTarget).NetworkType = NetworkType.TCP;

        }

        private void SaveEmailTargetInfo()
        {
            // One cast up front, then plain assignments in order. SmtpPort uses int.Parse, so a
            // blank port throws FormatException after the addresses, subject and server are set,
            // and before the user name, password and flags are written.
            var target = (EmailTarget)SelectedTarget;
            target.FromEmail = _emailTarget.fromEmailTextBox.Text;
            target.ToEmail = _emailTarget.toEmailTextBox.Text;
            target.Bcc = _emailTarget.bccTextBox.Text;
            target.Cc = _emailTarget.CcTextBox.Text;
            target.Subject = _emailTarget.subjectTextBox.Text;
            target.SmtpServer = _emailTarget.SmtpServerTextBox.Text;
            target.SmtpPort = int.Parse(_emailTarget.SmtpPortTextBox.Text);
            target.UserName = _emailTarget.userNameTextBox.Text;
            target.Password = _emailTarget.passwordTextBox.Text;
            // IsChecked is a nullable bool, and .Value throws InvalidOperationException when it is
            // null, the indeterminate state. A check box that is not three-state does not reach
            // that state through clicking.
            target.IsBodyHtml = _emailTarget.isBodyHtmlCheckBox.IsChecked.Value;
            target.UseSsl = _emailTarget.useSSLCheckBox.IsChecked.Value;
        }


        private void SaveEventLogTargetInfo()
        {
            // Log name and source are copied verbatim; nothing here checks whether they exist on
            // the machine.
            var target = (EventLogTarget)SelectedTarget;
            target.EventLogName = _eventLogTarget.eventLogNameTextBox.Text;
            target.EventLogSource = _eventLogTarget.eventLogSourceTextBox.Text;
        }

        private void SaveFirebirdTargetInfo()
        {
            // MaxEntries is the only parsed field here, so apart from a null IsChecked it is the
            // only line that can throw on bad input.
            var target = (FirebirdTarget)SelectedTarget;
            target.ConnectionString = _databaseTarget.connectionStringTextBox.Text;
            target.TableName = _databaseTarget.tableNameTextBox.Text;
            target.MaxEntries = int.Parse(_databaseTarget.maxEntriesTextBox.Text);
            target.AutoCreateTable = _databaseTarget.chkAutoCreateTable.IsChecked.Value;
        }


        /// <summary>
        /// Html counterpart of SaveFileLoggerInfo, reading the shared _fileLogger control with the
        /// same parse and no-match rules, cast to HtmlTarget.
        /// </summary>
        private void SaveHtmlLoggerInfo()
        {
            ((HtmlTarget)SelectedTarget).MaxLogEntries = int.Parse(_fileLogger.maxLogEntriesTextBox.Text);
            ((HtmlTarget)SelectedTarget).FileRollingMaxArchiveFiles = int.Parse(_fileLogger.fileRollingMaxArchiveFilesTextBox.Text);

            if (_fileLogger.FileRollingStyleComboBox.Text.Equals("ArchiveMaxLogEntries"))
                ((HtmlTarget)SelectedTarget).FileRollingStyle = RollingStyle.ArchiveMaxLogEntries;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("ArchiveSize"))
                ((HtmlTarget)SelectedTarget).FileRollingStyle = RollingStyle.ArchiveSize;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("ArchiveTimePeriod"))
                ((HtmlTarget)SelectedTarget).FileRollingStyle = RollingStyle.ArchiveTimePeriod;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("DiscardMaxLogEntries"))
                ((HtmlTarget)SelectedTarget).FileRollingStyle = RollingStyle.DiscardMaxLogEntries;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("NoRolling"))
                ((HtmlTarget)SelectedTarget).FileRollingStyle = RollingStyle.NoRolling;

            if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Daily"))
                ((HtmlTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Daily;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Hourly"))
                ((HtmlTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Hourly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Minute"))
                ((HtmlTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Minute;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Monthly"))
                ((HtmlTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Monthly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Quarterly"))
                ((HtmlTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Quarterly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Weekly"))
                ((HtmlTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Weekly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Yearly"))
                ((HtmlTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Yearly;

            ((HtmlTarget)SelectedTarget).FileRollingMaxSize = int.Parse(_fileLogger.fileRollingMaxSizeTextBox.Text);
            ((HtmlTarget)SelectedTarget).LogFilePath = _fileLogger.logFilePathTextBox.Text;

            ((HtmlTarget)SelectedTarget).Header = _fileLogger.headerTextBox.Text;
            ((HtmlTarget)SelectedTarget).Footer = _fileLogger.footerTextBox.Text;

        }

        private void SaveHttpPostTargetInfo()
        {
            // The URI is stored as a string and is not parsed here, so malformed text is accepted
            // and saved as is.
            var target = (HttpPostTarget)SelectedTarget;
            target.Uri = _httpPostTarget.uriTextBox.Text;
        }

        private void SaveIsolatedCsvTargetInfo()
        {
            // The four isolated savers perform the same three assignments with different casts.
            // The shared control's path box is named logFileTextBox, not logFilePathTextBox as on
            // the file logger control.
            var target = (IsolatedCsvTarget) SelectedTarget;
            target.LogFilePath = _isolatedFileTarget.logFileTextBox.Text;
            target.Header = _isolatedFileTarget.headerTextBox.Text;
            target.Footer = _isolatedFileTarget.footerTextBox.Text;
        }

        private void SaveIsolatedFileTargetInfo()
        {
            var target = (IsolatedFileTarget)SelectedTarget;
            target.LogFilePath = _isolatedFileTarget.logFileTextBox.Text;
            target.Header = _isolatedFileTarget.headerTextBox.Text;
            target.Footer = _isolatedFileTarget.footerTextBox.Text;
        }

        private void SaveIsolatedHtmlTargetInfo()
        {
            var target = (IsolatedHtmlTarget)SelectedTarget;
            target.LogFilePath = _isolatedFileTarget.logFileTextBox.Text;
            target.Header = _isolatedFileTarget.headerTextBox.Text;
            target.Footer = _isolatedFileTarget.footerTextBox.Text;
        }

        private void SaveIsolatedXmlTargetInfo()
        {
            var target = (IsolatedXmlTarget)SelectedTarget;
            target.LogFilePath = _isolatedFileTarget.logFileTextBox.Text;
            target.Header = _isolatedFileTarget.headerTextBox.Text;
            target.Footer = _isolatedFileTarget.footerTextBox.Text;
        }

        private void SaveMSAccessTargetInfo()
        {
            // Same shape as the Firebird and Azure savers, but it reads its own control. int.Parse
            // on max entries is the only text that can make it fail.
            var target = (MsAccessTarget)SelectedTarget;
            target.ConnectionString = _MSAccessUserControl.connectionStringTextBox.Text;
            target.TableName = _MSAccessUserControl.tableNameTextBox.Text;
            target.MaxEntries = int.Parse(_MSAccessUserControl.maxEntriesTextBox.Text);
            target.AutoCreateTable = _MSAccessUserControl.chkAutoCreateTable.IsChecked.Value;
        }

        private void SaveAzureTargetInfo()
        {
            // Reads the Azure control's four fields. The connection string and table name are
            // stored as raw text, and max entries must be a valid integer.
            var target = (AzureTarget)SelectedTarget;
            target.ConnectionString = _azureUserControl.connectionStringTextBox.Text;
            target.TableName = _azureUserControl.tableNameTextBox.Text;
            target.MaxEntries = int.Parse(_azureUserControl.maxEntriesTextBox.Text);
            target.AutoCreateTable = _azureUserControl.chkAutoCreateTable.IsChecked.Value;
        }

        private void SaveMsmqTargetInfo()
        {
            var target = (MsmqTarget)SelectedTarget;
            target.Queue = _msmqTargetUserControl.queueTextBox.Text;
            target.MessageLabel = _msmqTargetUserControl.messageLabelTextBox.Text;
            target.MessageFormat = _msmqTargetUserControl.messageFormatTextBox.Text;
            // Priority is parsed from the combo box text into System.Messaging.MessagePriority
            // with the case-sensitive overload. Unlike the rolling-style chains, an empty or
            // unknown priority throws ArgumentException and stops the save before CreateNewQueue
            // is written.
            target.Priority = (System.Messaging.MessagePriority)System.Enum.Parse(typeof(System.Messaging.MessagePriority), _msmqTargetUserControl.messagePriorityComboBox.Text);
            target.CreateNewQueue = _msmqTargetUserControl.CreateNewQueueCheckBox.IsChecked.Value;
        }

        private void SaveMySqlTargetInfo()
        {
            // Adds a stored procedure name and its auto-create flag to the usual connection, table
            // and max entries fields. Both flags are read with .Value and throw if null.
            var target = (MySqlTarget)SelectedTarget;
            target.ConnectionString = _mySqlTargetUserControl.connectionStringTextBox.Text;
            target.TableName = _mySqlTargetUserControl.tableNameTextBox.Text;
            target.MaxEntries = int.Parse(_mySqlTargetUserControl.maxEntriesTextBox.Text);
            target.StoredProcedureName = _mySqlTargetUserControl.storedProcedureNameTextBox.Text;
            target.AutoCreateStoredProcedure = _mySqlTargetUserControl.chkAutoCreateStoredProcedure.IsChecked.Value;
            target.AutoCreateTable = _mySqlTargetUserControl.chkAutoCreateTable.IsChecked.Value;
        }

        private void SaveNLogViewerTargetInfo()
        {
            var target = (NLogViewerTarget)SelectedTarget;
            // Only the URL is saved, stored as raw text.
            target.Url = _nLogViewerTargetUserControl.urlTextBox.Text;

        }

        private void SaveOdbcTargetInfo()
        {
            var target = (OdbcTarget)SelectedTarget;
            target.ConnectionString = _odbcTargetUserControl.connectionStringTextBox.Text;
            target.TableName = _odbcTargetUserControl.tableNameTextBox.Text;
            target.MaxEntries = int.Parse(_odbcTargetUserControl.maxEntriesTextBox.Text);
            // ParameterCharacter is stored as the full text of its box, so whatever the user types
            // there is saved unchanged, whatever its length.
            target.ParameterCharacter = _odbcTargetUserControl.parameterCharacterTextBox.Text;

        }

        private void SaveSybaseOdbcTargetInfo()
        {
            // Sybase ODBC saves only the connection string, table and max entries; there is no
            // parameter character as in OdbcTarget.
            var target = (SybaseOdbcTarget)SelectedTarget;
            target.ConnectionString = _sybaseOdbcTargetUserControl.connectionStringTextBox.Text;
            target.TableName = _sybaseOdbcTargetUserControl.tableNameTextBox.Text;
            target.MaxEntries = int.Parse(_sybaseOdbcTargetUserControl.maxEntriesTextBox.Text);
        }

        private void SaveOleDbTargetInfo()
        {
            // Same four fields as the ODBC saver, read from the OleDb control, with
            // ParameterCharacter kept as raw text.
            var target = (OleDbTarget)SelectedTarget;
            target.ConnectionString = _oleDbTargetUserControl.connectionStringTextBox.Text;
            target.TableName = _oleDbTargetUserControl.tableNameTextBox.Text;
            target.MaxEntries = int.Parse(_oleDbTargetUserControl.maxEntriesTextBox.Text);
            target.ParameterCharacter = _oleDbTargetUserControl.parameterCharacterTextBox.Text;
        }

        private void SaveOracleTargetInfo()
        {
            // Same six fields as the MySQL saver, read from the Oracle control: connection, table,
            // max entries, procedure name and two auto-create flags.
            var target = (OracleTarget)SelectedTarget;
            target.ConnectionString = _oracleTargetUserControl.connectionStringTextBox.Text;
            target.TableName = _oracleTargetUserControl.tableNameTextBox.Text;
            target.MaxEntries = int.Parse(_oracleTargetUserControl.maxEntriesTextBox.Text);
            target.StoredProcedureName = _oracleTargetUserControl.storedProcedureNameTextBox.Text;
            target.AutoCreateStoredProcedure = _oracleTargetUserControl.chkAutoCreateStoredProcedure.IsChecked.Value;
            target.AutoCreateTable = _oracleTargetUserControl.chkAutoCreateTable.IsChecked.Value;
        }

        private void SavePerfCounterTargetInfo()
        {
            // Counter name, instance and category are stored as text. The counter type comes from
            // the chain below.
            var target = (PerfCounterTarget)SelectedTarget;
            target.CounterName = _perfCounterTargetUserControl.counterNameTextBox.Text;
            target.Instance = _perfCounterTargetUserControl.instanceTextBox.Text;
            target.Category = _perfCounterTargetUserControl.categoryTextBox.Text;

            // Each compared string equals the name of the PerformanceCounterType member it sets.
            // The chain therefore acts like a case-sensitive name parse that ignores unknown text
            // instead of throwing: an empty or unmatched combo box keeps the previous Type.
            if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("NumberOfItemsHEX32"))
                target.Type = System.Diagnostics.PerformanceCounterType.NumberOfItemsHEX32;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("NumberOfItemsHEX64"))
                target.Type = System.Diagnostics.PerformanceCounterType.NumberOfItemsHEX64;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("NumberOfItems32"))
                target.Type = System.Diagnostics.PerformanceCounterType.NumberOfItems32;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("NumberOfItems64"))
                target.Type = System.Diagnostics.PerformanceCounterType.NumberOfItems64;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("CounterDelta32"))
                target.Type = System.Diagnostics.PerformanceCounterType.CounterDelta32;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("CounterDelta64"))
                target.Type = System.Diagnostics.PerformanceCounterType.CounterDelta64;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("SampleCounter"))
                target.Type = System.Diagnostics.PerformanceCounterType.SampleCounter;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("CountPerTimeInterval32"))
                target.Type = System.Diagnostics.PerformanceCounterType.CountPerTimeInterval32;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("CountPerTimeInterval64"))
                target.Type = System.Diagnostics.PerformanceCounterType.CountPerTimeInterval64;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("RateOfCountsPerSecond32"))
                target.Type = System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond32;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("RateOfCountsPerSecond64"))
                target.Type = System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("RawFraction"))
                target.Type = System.Diagnostics.PerformanceCounterType.RawFraction;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("CounterTimer"))
                target.Type = System.Diagnostics.PerformanceCounterType.CounterTimer;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("Timer100Ns"))
                target.Type = System.Diagnostics.PerformanceCounterType.Timer100Ns;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("SampleFraction"))
                target.Type = System.Diagnostics.PerformanceCounterType.SampleFraction;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("CounterTimerInverse"))
                target.Type = System.Diagnostics.PerformanceCounterType.CounterTimerInverse;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("Timer100NsInverse"))
                target.Type = System.Diagnostics.PerformanceCounterType.Timer100NsInverse;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("CounterMultiTimer"))
                target.Type = System.Diagnostics.PerformanceCounterType.CounterMultiTimer;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("CounterMultiTimer100Ns"))
                target.Type = System.Diagnostics.PerformanceCounterType.CounterMultiTimer100Ns;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("CounterMultiTimerInverse"))
                target.Type = System.Diagnostics.PerformanceCounterType.CounterMultiTimerInverse;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("CounterMultiTimer100NsInverse"))
                target.Type = System.Diagnostics.PerformanceCounterType.CounterMultiTimer100NsInverse;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("AverageTimer32"))
                target.Type = System.Diagnostics.PerformanceCounterType.AverageTimer32;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("ElapsedTime"))
                target.Type = System.Diagnostics.PerformanceCounterType.ElapsedTime;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("AverageCount64"))
                target.Type = System.Diagnostics.PerformanceCounterType.AverageCount64;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("SampleBase"))
                target.Type = System.Diagnostics.PerformanceCounterType.SampleBase;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("AverageBase"))
                target.Type = System.Diagnostics.PerformanceCounterType.AverageBase;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("RawBase"))
                target.Type = System.Diagnostics.PerformanceCounterType.RawBase;
            else if (_perfCounterTargetUserControl.typeComboBox.Text.Equals("CounterMultiBase"))
                target.Type = System.Diagnostics.PerformanceCounterType.CounterMultiBase;

        }

        private void SaveSqLiteTargetInfo()
        {
            // Four fields, as for Firebird: raw connection string and table, parsed max entries,
            // and the auto-create flag read with .Value.
            var target = (SqLiteTarget)SelectedTarget;
            target.ConnectionString = _sqLiteTargetUserControl.connectionStringTextBox.Text;
            target.TableName = _sqLiteTargetUserControl.tableNameTextBox.Text;
            target.MaxEntries = int.Parse(_sqLiteTargetUserControl.maxEntriesTextBox.Text);
            target.AutoCreateTable= _sqLiteTargetUserControl.chkAutoCreateTable.IsChecked.Value;
        }

        private void SaveSqlServerTargetInfo()
        {
            // UseDateTimeOffset is the extra flag for SQL Server. All three check boxes are read
            // with .Value, so any null state throws before the remaining assignments.
            var target = (SqlServerTarget)SelectedTarget;
            target.ConnectionString = _sqlServerTargetUserControl.connectionStringTextBox.Text;
            target.TableName = _sqlServerTargetUserControl.tableNameTextBox.Text;
            target.MaxEntries = int.Parse(_sqlServerTargetUserControl.maxEntriesTextBox.Text);
            target.StoredProcedureName = _sqlServerTargetUserControl.storedProcedureNameTextBox.Text;
            target.AutoCreateStoredProcedure = _sqlServerTargetUserControl.chkAutoCreateStoredProcedure.IsChecked.Value;
            target.AutoCreateTable = _sqlServerTargetUserControl.chkAutoCreateTable.IsChecked.Value;
            target.UseDateTimeOffset = _sqlServerTargetUserControl.chkUseDateTimeOffset.IsChecked.Value;
        }

        private void SaveTcpIpTargetInfo()
        {
            // CurrentIpAddress is stored as text without parsing. Port uses int.Parse, so blank or
            // non-numeric text throws, and no 0 to 65535 range check happens here.
            var target = (TcpIpTarget)SelectedTarget;
            target.CurrentIpAddress = _tcpIpTargetUserControl.currentIpAddressTextBox.Text;
            target.Port = int.Parse(_tcpIpTargetUserControl.portTextBox.Text);
        }

        private void SaveTelnetTargetInfo()
        {
            // Only the port is saved, through int.Parse, with the same failure behavior as the TCP
            // saver.
            var target = (TelnetTarget)SelectedTarget;
            target.Port = int.Parse(_telnetTargetUserControl.portTextBox.Text);
        }

        private void SaveWebserviceTargetInfo()
        {
            var target = (WebserviceTarget)SelectedTarget;
            target.Url = _webserviceTargetUserControl.urlTextBox.Text;
            target.WebMethodName = _webserviceTargetUserControl.webMethodNameTextBox.Text;
            target.Namespace = _webserviceTargetUserControl.namespaceTextBox.Text;
            // The encoding comes from SelectedValue rather than Text, so the combo box must yield
            // Encoding objects as its selected value. No selection stores null, and any other
            // object type throws InvalidCastException.
            target.CurrentEncoding = (Encoding) _webserviceTargetUserControl.encodingComboBox.SelectedValue;
            target.IsSoap11Request = _webserviceTargetUserControl.chkIsSoap11Request.IsChecked.Value;
        }

        private void SaveUdpTargetInfo()
        {
            var target = (UdpTarget)SelectedTarget;
            target.CurrentIpAddress = _udpTargetUserControl.ipAddressTextBox.Text;

            // Port uses TryParse, so a blank or non-numeric box keeps the previous port instead of
            // throwing, unlike the TCP and Telnet savers. For example, '514' sets Port to 514,
            // while 'abc' leaves it as it was.
            int outValue;
            if (int.TryParse(_udpTargetUserControl.portTextBox.Text, out outValue))
            {
                target.Port = outValue;
            }
        }

        private void SaveLog4ViewUdpTargetInfo()
        {
            // Same steps as SaveUdpTargetInfo on the shared UDP control, cast to
            // Log4ViewUdpTarget; a non-numeric port likewise keeps the old value.
            var target = (Log4ViewUdpTarget)SelectedTarget;
            target.CurrentIpAddress = _udpTargetUserControl.ipAddressTextBox.Text;

            int outValue;
            if (int.TryParse(_udpTargetUserControl.portTextBox.Text, out outValue))
            {
                target.Port = outValue;
            }
        }

        /// <summary>
        /// Xml counterpart of SaveFileLoggerInfo over the shared _fileLogger control, with the same
        /// parse, exact-match and no-match rules.
        /// </summary>
        private void SaveXmlLoggerTargetInfo()
        {
            ((XmlTarget)SelectedTarget).MaxLogEntries = int.Parse(_fileLogger.maxLogEntriesTextBox.Text);
            ((XmlTarget)SelectedTarget).FileRollingMaxArchiveFiles = int.Parse(_fileLogger.fileRollingMaxArchiveFilesTextBox.Text);

            if (_fileLogger.FileRollingStyleComboBox.Text.Equals("ArchiveMaxLogEntries"))
                ((XmlTarget)SelectedTarget).FileRollingStyle = RollingStyle.ArchiveMaxLogEntries;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("ArchiveSize"))
                ((XmlTarget)SelectedTarget).FileRollingStyle = RollingStyle.ArchiveSize;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("ArchiveTimePeriod"))
                ((XmlTarget)SelectedTarget).FileRollingStyle = RollingStyle.ArchiveTimePeriod;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("DiscardMaxLogEntries"))
                ((XmlTarget)SelectedTarget).FileRollingStyle = RollingStyle.DiscardMaxLogEntries;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("NoRolling"))
                ((XmlTarget)SelectedTarget).FileRollingStyle = RollingStyle.NoRolling;

            if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Daily"))
                ((XmlTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Daily;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Hourly"))
                ((XmlTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Hourly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Minute"))
                ((XmlTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Minute;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Monthly"))
                ((XmlTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Monthly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Quarterly"))
                ((XmlTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Quarterly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Weekly"))
                ((XmlTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Weekly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Yearly"))
                ((XmlTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Yearly;

            ((XmlTarget)SelectedTarget).FileRollingMaxSize = int.Parse(_fileLogger.fileRollingMaxSizeTextBox.Text);
            ((XmlTarget)SelectedTarget).LogFilePath = _fileLogger.logFilePathTextBox.Text;

            ((XmlTarget)SelectedTarget).Header = _fileLogger.headerTextBox.Text;
            ((XmlTarget)SelectedTarget).Footer = _fileLogger.footerTextBox.Text;

        }

        /// <summary>
        /// XmlLog4j counterpart of SaveFileLoggerInfo. Integer boxes throw on bad text, while
        /// unmatched style or period text keeps the old values.
        /// </summary>
        private void SaveXmlLog4jTargetInfo()
        {
            ((XmlLog4jTarget)SelectedTarget).MaxLogEntries = int.Parse(_fileLogger.maxLogEntriesTextBox.Text);
            ((XmlLog4jTarget)SelectedTarget).FileRollingMaxArchiveFiles = int.Parse(_fileLogger.fileRollingMaxArchiveFilesTextBox.Text);

            if (_fileLogger.FileRollingStyleComboBox.Text.Equals("ArchiveMaxLogEntries"))
                ((XmlLog4jTarget)SelectedTarget).FileRollingStyle = RollingStyle.ArchiveMaxLogEntries;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("ArchiveSize"))
                ((XmlLog4jTarget)SelectedTarget).FileRollingStyle = RollingStyle.ArchiveSize;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("ArchiveTimePeriod"))
                ((XmlLog4jTarget)SelectedTarget).FileRollingStyle = RollingStyle.ArchiveTimePeriod;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("DiscardMaxLogEntries"))
                ((XmlLog4jTarget)SelectedTarget).FileRollingStyle = RollingStyle.DiscardMaxLogEntries;
            else if (_fileLogger.FileRollingStyleComboBox.Text.Equals("NoRolling"))
                ((XmlLog4jTarget)SelectedTarget).FileRollingStyle = RollingStyle.NoRolling;

            if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Daily"))
                ((XmlLog4jTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Daily;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Hourly"))
                ((XmlLog4jTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Hourly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Minute"))
                ((XmlLog4jTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Minute;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Monthly"))
                ((XmlLog4jTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Monthly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Quarterly"))
                ((XmlLog4jTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Quarterly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Weekly"))
                ((XmlLog4jTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Weekly;
            else if (_fileLogger.FileRollingTimePeriodComboBox.Text.Equals("Yearly"))
                ((XmlLog4jTarget)SelectedTarget).FileRollingTimePeriod = RollingTimePeriod.Yearly;

            ((XmlLog4jTarget)SelectedTarget).FileRollingMaxSize = int.Parse(_fileLogger.fileRollingMaxSizeTextBox.Text);
            ((XmlLog4jTarget)SelectedTarget).LogFilePath = _fileLogger.logFilePathTextBox.Text;

            ((XmlLog4jTarget)SelectedTarget).Header = _fileLogger.headerTextBox.Text;
            ((XmlLog4jTarget)SelectedTarget).Footer = _fileLogger.footerTextBox.Text;

        }

        /// <summary>
        /// Turns 'address:port' text into an IPEndPoint. The last colon-separated piece is always
        /// the port. With more than two pieces, the others are joined back with ':', so IPv6 text,
        /// which contains colons itself, parses as a single address. Every failure throws
        /// FormatException with the same message.
        /// </summary>
        private static System.Net.IPEndPoint CreateIPEndPoint(string endPoint)
        {
            string[] ep = endPoint.Split(':');
            // Fewer than two pieces means the text had no colon at all, so there is no port to
            // read.
            if (ep.Length < 2) throw new FormatException("Invalid endpoint format");
            IPAddress ip;
            if (ep.Length > 2)
            {
                // With four pieces, for example, string.Join uses start 0 and count ep.Length - 1,
                // giving 'p0:p1:p2' as the address text, and piece 3 alone becomes the port.
                if (!IPAddress.TryParse(string.Join(":", ep, 0, ep.Length - 1), out ip))
                {
                    throw new FormatException("Invalid endpoint format");
                }
            }
            else
            {
                // With exactly two pieces, the first must parse as an address by itself; a host
                // name is not resolved and throws.
                if (!IPAddress.TryParse(ep[0], out ip))
                {
                    throw new FormatException("Invalid endpoint format");
                }
            }
            int port;
            // NumberStyles.None allows digits only: '8080' parses, while ' 8080', '+8080' or
            // '8,080' fail and throw FormatException. A value above 65535 passes this parse, but
            // the IPEndPoint constructor then throws ArgumentOutOfRangeException.
            if (!int.TryParse(ep[ep.Length - 1], System.Globalization.NumberStyles.None, System.Globalization.NumberFormatInfo.CurrentInfo, out port))
            {
                throw new FormatException("Invalid endpoint format");
            }
            return new System.Net.IPEndPoint(ip, port);
        }

        #endregion

    }
}
