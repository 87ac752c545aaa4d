/*
 * Edits a logging configuration in a WPF window. The user opens a .config file or starts a new
 * one, adjusts the level flags and formats, adds, edits or deletes targets, and then saves. All
 * edits go to the static Log.Config object: InitializeScreen copies it onto the controls, and
 * SaveConfiguration copies the controls back into it just before writing. The _xmlFile flag is set
 * when a file loads or a new format is chosen, and it decides whether saving writes standalone
 * serialized XML or a section inside an app or web config. Targets are tracked by name in the list
 * box, and each edit or delete looks the target up again by that name, while the click handlers
 * show any exception in a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.Win32;
using KellermanSoftware.NetLoggingLibrary;
using KellermanSoftware.NetLoggingLibrary.Targets;
using LoggerConfigEditor.Forms;

namespace LoggerConfigEditor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// True when the configuration is a standalone serialized XML file, false when it lives
        /// inside an app or web config. LoadData and the new-config handler set it, and
        /// SaveConfiguration reads it to choose the writer.
        /// </summary>
        bool _xmlFile = false;

        public MainWindow()
        {
            InitializeComponent();

            // Editing controls start disabled, so nothing can be added or saved until a file is
            // opened or a new configuration is created. Both of those paths turn the controls on
            // again.
            EnableDisableControls(false);
        }

        private void sourceDirectoryBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // OpenFileOpenDialog restores the previous file name and format before rethrowing
                // a load failure, so this catch shows the reason while the screen keeps its
                // earlier state.
                OpenFileOpenDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Tortalia Config Editor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // AddTarget can open two dialogs in turn, the target chooser and then the target
                // editor, and an exception from either ends here.
                AddTarget();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Tortalia Config Editor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DeleteTarget();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Tortalia Config Editor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void editButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EditTarget();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Tortalia Config Editor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The text box holds the current target file. When it is blank, SaveConfiguration
                // falls back to the Save As prompt instead of writing.
                SaveConfiguration(xmlFileTextBox.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Tortalia Config Editor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void saveAsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cancelling the save dialog makes this a no-op, so no message is shown.
                SaveAsConfiguration();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Tortalia Config Editor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void newConfigFileButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var form = new ChooseLoggerFormatWindow();
                form.ShowDialog();
                // The chosen format is read after the chooser closes and is stored before
                // NewConfiguration runs. From then on it decides how SaveConfiguration writes the
                // file.
                _xmlFile = form.IsXmlFile;
                NewConfiguration();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Tortalia Config Editor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void RegisterMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Registration can be opened from the menu at any time, and unlike the startup check,
            // this dialog's result is ignored.
            RegisterWindow form = new RegisterWindow();
            form.Owner = this;
            form.ShowDialog();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {

            //Validate registration
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\KellermanSoftware\\Logger");
            // CreateSubKey opens the key or creates it when absent. GetValue returns the
            // empty-string default for a missing value, so a first run passes empty credentials to
            // the validator.
            string storedKey = key.GetValue("UserName", string.Empty).ToString();
            string storedLicense = key.GetValue("License", string.Empty).ToString();

            try
            {
                Log.UserName = storedKey;
                Log.LicenseKey = storedLicense;
                // ThrowError makes a failed check raise an exception, which is what routes control
                // into the registration prompt below.
                Log.ValidateUserNameAndKey(InvalidNotifyOptions.ThrowError);
            }
            catch (Exception ex)
            {
                // The error is shown owned by this window before the registration form opens, so
                // the user sees why they are being asked to register.
                MessageBox.Show(this, ex.Message, "Registration error", MessageBoxButton.OK, MessageBoxImage.Error);

                //Call the registration form
                RegisterWindow form = new RegisterWindow();
                form.Owner = this;

                // ShowDialog returns a nullable bool, and only an explicit false closes the main
                // window; true or null keeps the editor open.
                if (form.ShowDialog() == false)
                {
                    this.Close();
                }
            }

        }

        /// <summary>
        /// Create a new config
        /// </summary>
        private void NewConfiguration()
        {
            // The list, the file name and the library's configuration are all reset. The blank
            // file name makes the first Save go through the Save As prompt.
            lstLoggers.Items.Clear();
            xmlFileTextBox.Text = string.Empty;
            Log.ResetConfiguration();
            EnableDisableControls(true);
            // Copies the freshly reset Log.Config's values into the checkboxes and text boxes and
            // fills the target list from its targets.
            InitializeScreen(Log.Config);
        }

        /// <summary>
        /// Save changes to the config to a different location. 
        /// </summary>
        private void SaveAsConfiguration()
        {
            // An empty result means the dialog was cancelled. Both checks below then skip, leaving
            // the current file name and any saved file unchanged.
            string fileName = GetSaveAsFileName();

            // The text box must be set before saving, because SaveConfiguration tests the text
            // box, not its argument, to decide whether a file name exists. Without it, an untitled
            // configuration would send control straight back to this prompt.
            if (String.IsNullOrWhiteSpace(fileName) == false)
                xmlFileTextBox.Text = fileName;

            if (String.IsNullOrWhiteSpace(fileName) == false)
                SaveConfiguration(fileName);
        }

        /// <summary>
        /// Save the changes back to the config file
        /// </summary>
        /// <param name="fileName"></param>
        private void SaveConfiguration(string fileName)
        {
            //Set the value on the configuration class
            if (String.IsNullOrWhiteSpace(xmlFileTextBox.Text) == false)
            {
                // The controls are copied into Log.Config just before writing, so on-screen edits
                // reach the file only through a save from this window.
                Log.Config.IsDebugEnabled = chkDebugEnabled.IsChecked.Value;
                Log.Config.IsInfoEnabled = chkInfoEnabled.IsChecked.Value;
                Log.Config.IsWarnEnabled = chkWarnEnabled.IsChecked.Value;
                Log.Config.IsErrorEnabled = chkErrorEnabled.IsChecked.Value;
                Log.Config.IsFatalEnabled = chkFatalEnabled.IsChecked.Value;
                Log.Config.IgnoreDuplicates = chkIgnoreDuplicate.IsChecked.Value;
                Log.Config.AutoIncreaseLevel = chkAutoIncreaseLevel.IsChecked.Value;
                Log.Config.DefaultMessageFormat = txtDefaultMessageFormat.Text;
                Log.Config.DefaultDateFormat = txtDefaultDateFormat.Text;
                // int.Parse throws on blank or non-numeric text such as "30s". The exception goes
                // to the click handler's message box and nothing is written, though the settings
                // assigned above are already on Log.Config.
                Log.Config.StackInactivityTimeout = int.Parse(txtStackInactivityTimeout.Text);

                // XML mode serializes the whole Configuration object to the file; otherwise the
                // library writes its section into an app or web config.
                if (_xmlFile)
                {
                    ConfigurationLogic.SerializeToXml<Configuration>(Log.Config, fileName);
                }
                else
                {
                    // A missing target file is first created holding only an empty configuration
                    // root element, so the app-config writer always has an existing XML file to
                    // write into.
                    if (File.Exists(fileName) == false)
                    {
                        using (TextWriter tw = File.CreateText(fileName))
                        {
                            tw.WriteLine("<configuration>");
                            tw.WriteLine("</configuration>");
                        }
                    }

                    Log.SaveConfigurationToAppConfigOrWebConfig(fileName);
                }

              
                // Shown only after a writer returns normally. An exception from either writer
                // skips it and reaches the caller's message box.
                MessageBox.Show("Configuration information has been saved.", "Tortalia Config Editor", 
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                //A file name wasn't chosen yet, prompt for one.
                SaveAsConfiguration();
            }
        }

        /// <summary>
        /// Add a new target in the config
        /// </summary>
        private void AddTarget()
        {
            //Prompt the user for a target
            ChooseLoggerTargetWindow form = new ChooseLoggerTargetWindow();
            // SelectedTarget is a type name such as "FileTarget". Nothing happens when it is blank
            // or when that exact string is already listed.
            form.ShowDialog();
            if (string.IsNullOrWhiteSpace(form.SelectedTarget) == false && lstLoggers.Items.Contains(form.SelectedTarget) == false)
            {
                //Try to get an existing target with the same name
                var copyTarget = Log.GetTargetByName(form.SelectedTarget);

                // When the library already has a target under that name, that target is appended;
                // otherwise AddToTargets creates a new one from the type name.
                if (copyTarget != null)
                {
                    //Add the existing target to the configuration
                    Log.Config.Targets.Add(copyTarget);
                }
                else
                {
                    //Did not find an existing target, just add a new target
                    AddToTargets(form.SelectedTarget);
                }

                //Get the newly added target
                var newTarget = Log.Config.Targets.Last<BaseTarget>();

                //Append a number to the target to identify it
                string baseName = newTarget.Name;
                // Suffixes start at the target count and rise past names already in the list box.
                // Example: with three targets in the configuration and "FileTarget-3" already
                // listed, the loop moves on and the name becomes "FileTarget-4".
                int suffix = Log.Config.Targets.Count;
                while (lstLoggers.Items.Contains(baseName + "-" + suffix.ToString()))
                    suffix++;
                // The name is set before it is listed and edited, because EditTarget and every
                // later edit or delete find the target by this exact string.
                newTarget.Name = baseName + "-" + suffix.ToString();

                //Add the target to the listbox
                lstLoggers.Items.Add(newTarget.Name);

                //Edit it.
                EditTarget(newTarget.Name);
            }
        }

        /// <summary>
        /// Remove a target from the config
        /// </summary>
        private void DeleteTarget()
        {
            // Delete works on the list selection, whose text is the name that links the list item
            // to the configuration target.
            if (lstLoggers.SelectedItem == null)
            {
                MessageBox.Show("Please select a logger", "Tortalia Config Editor", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                var loggerTarget = Log.GetTargetByName(lstLoggers.SelectedItem.ToString());

                // When no target with that name is found, nothing is removed and no message is
                // shown.
                if (loggerTarget != null)
                {
                    // The configuration entry and the list item are both removed, and only after a
                    // Yes answer, so the list and Log.Config.Targets stay in step.
                    if (MessageBox.Show("Are you sure you want to delete this target?", "Tortalia Config Editor",
                            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        //Remove it from the configuration
                        Log.Config.Targets.Remove(loggerTarget);

                        //Remove from the UI
                        lstLoggers.Items.Remove(lstLoggers.SelectedItem);
                    }
                }
            }
        }

        /// <summary>
        /// Edit the target in the UI
        /// </summary>
        private void EditTarget()
        {
            // Without a selection there is no name to look up, so the user is prompted instead.
            if (lstLoggers.SelectedItem == null)
            {
                MessageBox.Show("Please select a logger", "Tortalia Config Editor", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // Hands the selected name to the name-based overload, which AddTarget also calls
                // right after adding a target.
                EditTarget(lstLoggers.SelectedItem.ToString());
            }
        }

        /// <summary>
        /// Edit a target with the given name
        /// </summary>
        /// <param name="targetName"></param>
        private void EditTarget(string targetName)
        {
            //Find the selected type
            var selectedTarget = Log.GetTargetByName(targetName);

            //Launch the edit screen
            ConfigureTargetWindow form = new ConfigureTargetWindow();
            // The lookup result is passed as is, including null when no target has that name.
            form.SelectedTarget = selectedTarget;

            //If clone in the name, just use the first portion for the form logic
            if (targetName.Contains("-")) targetName = targetName.Split('-')[0];

            //Set the original selected type so that settings are populated appropriately on the UI
            form.SelectedType = targetName;
            // By now targetName has lost its suffix: "FileTarget-4" was split on '-', and element
            // 0, "FileTarget", is what the form gets as SelectedType. A name with several dashes
            // keeps only the text before the first one.
            form.ShowDialog();
        }

        /// <summary>
        /// Add a new target based on the target name
        /// </summary>
        /// <param name="targetName"></param>
        private void AddToTargets(string targetName)
        {
            //Add a new target to the colleciton
            switch (targetName)
            {
                //AspTraceTarget
                case "AspTraceTarget":
                    // Matching is exact and case-sensitive, so a name that differs only in case,
                    // such as "SQLiteTarget" instead of "SqLiteTarget", falls to the default case.
                    // Each match appends a new target with the library's default settings.
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.AspTraceTarget());
                    break;
                //BinaryFileTarget
                case "BinaryFileTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.BinaryFileTarget());
                    break;
                //ChainSawTarget
                case "ChainSawTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.ChainSawTarget());
                    break;
                //ColoredConsoleTarget
                case "ColoredConsoleTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.ColoredConsoleTarget());
                    break;
                //ConsoleTarget
                case "ConsoleTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.ConsoleTarget());
                    break;
                //CsvTarget
                case "CsvTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.CsvTarget());
                    break;
                //DataTableTarget
                case "DataTableTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.DataTableTarget());
                    break;
                //DebugTarget
                case "DebugTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.DebugTarget());
                    break;
                //EmailTarget
                case "EmailTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.EmailTarget());
                    break;
                //EventLogTarget
                case "EventLogTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.EventLogTarget());
                    break;
                //FileTarget
                case "FileTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.FileTarget());
                    break;
                //FirebirdTarget
                case "FirebirdTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.FirebirdTarget());
                    break;
                //HtmlTarget
                case "HtmlTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.HtmlTarget());
                    break;
                //HttpPostTarget
                case "HttpPostTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.HttpPostTarget());
                    break;
                //IsolatedCsvTarget
                case "IsolatedCsvTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.IsolatedCsvTarget());
                    break;
                //IsolatedFileTarget
                case "IsolatedFileTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.IsolatedFileTarget());
                    break;
                //IsolatedHtmlTarget
                case "IsolatedHtmlTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.IsolatedHtmlTarget());
                    break;
                //IsolatedXmlTarget
                case "IsolatedXmlTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.IsolatedXmlTarget());
                    break;
                //MemoryStreamTarget
                case "MemoryStreamTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.MemoryStreamTarget());
                    break;
                //MessageBoxTarget
                case "MessageBoxTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.MessageBoxTarget());
                    break;
                //MsAccessTarget
                case "MsAccessTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.MsAccessTarget());
                    break;
                //AzureTarget
                case "AzureTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.AzureTarget());
                    break;
                //MsmqTarget
                case "MsmqTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.MsmqTarget());
                    break;
                //MySqlTarget
                case "MySqlTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.MySqlTarget());
                    break;
                //NLogViewerTarget
                case "NLogViewerTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.NLogViewerTarget());
                    break;
                //OdbcTarget
                case "OdbcTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.OdbcTarget());
                    break;
                //OleDbTarget
                case "OleDbTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.OleDbTarget());
                    break;
                //OracleTarget
                case "OracleTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.OracleTarget());
                    break;
                //PerfCounterTarget
                case "PerfCounterTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.PerfCounterTarget());
                    break;
                //ResponseWriteTarget
                case "ResponseWriteTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.ResponseWriteTarget());
                    break;
                //RichTextboxTarget
                case "RichTextboxTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.RichTextboxTarget());
                    break;
                //SQLiteTarget
                case "SqLiteTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.SqLiteTarget());
                    break;
                //SqlServerTarget
                case "SqlServerTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.SqlServerTarget());
                    break;
                //SybaseOdbcTarget
                case "SybaseOdbcTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.SybaseOdbcTarget());
                    break;
                //StringBuilderTarget
                case "StringBuilderTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.StringBuilderTarget());
                    break;
                //TcpIpTarget
                case "TcpIpTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.TcpIpTarget());
                    break;
                //TelnetTarget
                case "TelnetTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.TelnetTarget());
                    break;
                //TextboxTarget
                case "TextboxTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.TextboxTarget());
                    break;
                //TraceTarget
                case "TraceTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.TraceTarget());
                    break;
                //UdpTarget
                case "UdpTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.UdpTarget());
                    break;
                //Log4ViewUdpTarget
                case "Log4ViewUdpTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.Log4ViewUdpTarget());
                    break;
                //WebserviceTarget
                case "WebserviceTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.WebserviceTarget());
                    break;
                //XmlTarget
                case "XmlTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.XmlTarget());
                    break;
                //XmlLog4JTarget
                case "XmlLog4jTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.XmlLog4jTarget());
                    break;
                //WpfTextboxTarget
                case "WpfTextboxTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.WpfTextboxTarget());
                    break;
                //WpfRichtextboxTarget
                case "WpfRichTextboxTarget":
                    Log.Config.Targets.Add(new KellermanSoftware.NetLoggingLibrary.Targets.WpfRichTextboxTarget());
                    break;
                // An unrecognized name leaves the collection unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// Turn the UI controls on or off
        /// </summary>
        /// <param name="isEnabled"></param>
        private void EnableDisableControls(bool isEnabled)
        {
            //Configuration items
            chkAutoIncreaseLevel.IsEnabled = isEnabled;
            // Every editable setting, target button and save button follows the one flag. The
            // browse and new-config buttons are not touched, so a file can always be opened or
            // created.
            chkFatalEnabled.IsEnabled = isEnabled;
            chkDebugEnabled.IsEnabled = isEnabled;
            chkErrorEnabled.IsEnabled = isEnabled;
            chkIgnoreDuplicate.IsEnabled = isEnabled;
            chkInfoEnabled.IsEnabled = isEnabled;
            chkWarnEnabled.IsEnabled = isEnabled;
            txtDefaultDateFormat.IsEnabled = isEnabled;
            txtDefaultMessageFormat.IsEnabled = isEnabled;
            txtStackInactivityTimeout.IsEnabled = isEnabled;

            //Targets
            addButton.IsEnabled = isEnabled;
            editButton.IsEnabled = isEnabled;
            deleteButton.IsEnabled = isEnabled;

            //Save
            saveButton.IsEnabled = isEnabled;
            saveAsButton.IsEnabled = isEnabled;
        }
        
        /// <summary>
        /// Show the file open dialog
        /// </summary>
        private void OpenFileOpenDialog()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            // The dialog offers only .config files, the extension both loaders are given.
            dlg.DefaultExt = ".config";
            dlg.Filter = "Xml Configuration Files|*.config";

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                string fileName = dlg.FileName;
                // The previous path and format flag are kept because LoadData reads the path from
                // the text box and resets _xmlFile. On failure, both are restored before the
                // exception is rethrown.
                string previousFileName = xmlFileTextBox.Text;
                bool previousXmlFile = _xmlFile;
                xmlFileTextBox.Text = fileName;
                try
                {
                    LoadData();
                }
                catch
                {
                    xmlFileTextBox.Text = previousFileName;
                    _xmlFile = previousXmlFile;
                    throw;
                }
                // Reached only after LoadData succeeds, so the controls turn on only for a loaded
                // configuration.
                EnableDisableControls(true);
            }
        }

        /// <summary>
        /// Show the save as dialog
        /// </summary>
        /// <returns></returns>
        private string GetSaveAsFileName()
        {
            SaveFileDialog dlg = new SaveFileDialog();
           
            dlg.Filter = "Xml Configuration Files|*.config";

            bool? result = dlg.ShowDialog();

            // Cancel returns an empty string, which SaveAsConfiguration treats as no choice.
            if (result == true)
                return dlg.FileName;
            else
                return string.Empty;
        }

        /// <summary>
        /// Load the configuration data
        /// </summary>
        private void LoadData()
        {
            Configuration config = null;
            bool found = false;
            // The flag is cleared first and set true only when XML deserialization succeeds, so an
            // app-config file or a failed load ends with it false.
            _xmlFile = false;

            try
            {
                // The standalone XML format is tried first, and any exception from it falls
                // through to the app-config attempt.
                config = ConfigurationLogic.DeserializeFromXml<Configuration>(xmlFileTextBox.Text);
                found = true;
                _xmlFile = true;
            }
            catch (Exception)
            { }

            if (found == false)
            {
                try
                {
                    // The second attempt loads the file through the library into Log.Config and
                    // takes that as the result; its exceptions are also swallowed.
                    Log.LoadConfigurationFromAppConfig(xmlFileTextBox.Text);
                    config = Log.Config;
                    found = true;
                }
                catch (Exception)
                { }
            }
            
            //Throw an error if we couldn't find it
            if (found)
            {
                InitializeScreen(config);
            }
            else
            {
                // Reached only when both formats failed. The specific errors from each attempt are
                // discarded, and this generic message is what the user sees.
                throw new Exception("Invalid config file format");
            }
        }

        /// <summary>
        /// Load the config on the screen
        /// </summary>
        /// <param name="config"></param>
        private void InitializeScreen(Configuration config)
        {
            // A null config leaves both the screen and Log.Config untouched.
            if (config != null)
            {
                //Configuration items
                chkDebugEnabled.IsChecked = config.IsDebugEnabled;
                chkInfoEnabled.IsChecked = config.IsInfoEnabled;
                chkWarnEnabled.IsChecked = config.IsWarnEnabled;
                chkErrorEnabled.IsChecked = config.IsErrorEnabled;
                chkFatalEnabled.IsChecked = config.IsFatalEnabled;
                chkIgnoreDuplicate.IsChecked = config.IgnoreDuplicates;
                chkAutoIncreaseLevel.IsChecked = config.AutoIncreaseLevel;
                txtDefaultMessageFormat.Text = config.DefaultMessageFormat;
                txtDefaultDateFormat.Text = config.DefaultDateFormat;
                // The timeout is shown as text and parsed back with int.Parse on save, so it must
                // stay numeric.
                txtStackInactivityTimeout.Text = config.StackInactivityTimeout.ToString();
                // Log.Config is replaced so that after an XML load the library works on the
                // deserialized object, which later edits and saves then use.
                Log.Config = config;

                //Populate the loggers
                PopulateLoggerListBox();
            }

        }

        /// <summary>
        /// Load the loggers  into the target list box
        /// </summary>
        private void PopulateLoggerListBox()
        {
            // Clearing first keeps a reload from duplicating entries. Each item is a target name,
            // the key every edit and delete uses to find the target again.
            lstLoggers.Items.Clear();
            foreach (BaseTarget target in Log.Config.Targets)
            {
                lstLoggers.Items.Add(target.Name);
            }
        }
    }
}
