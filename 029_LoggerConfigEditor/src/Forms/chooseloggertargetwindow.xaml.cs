/*
 * Dialog that lets the user pick a target type name from a fixed list and returns it through
 * SelectedTarget. The constructor subscribes to Loaded, so the combo box is filled only after the
 * window has loaded. OK checks that the box text is not blank before storing it and closing, while
 * Cancel stores an empty string. Closing through the title bar sets nothing, so SelectedTarget
 * stays null in that case.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LoggerConfigEditor.Forms
{
	/// <summary>
	/// Interaction logic for ChooseLoggerTargetWindow.xaml
	/// </summary>
	public partial class ChooseLoggerTargetWindow : Window
	{
		public ChooseLoggerTargetWindow()
		{
			InitializeComponent();

			//Populate combobox with logger names
			this.Loaded += new RoutedEventHandler(ChoseLoggerTargetWindow_Loaded);
		}

		/// <summary>
		/// Set only by the button handlers; OK copies the combo box Text rather than SelectedItem.
		/// </summary>
		public string SelectedTarget { get; set; }

		void ChoseLoggerTargetWindow_Loaded(object sender, RoutedEventArgs e)
		{
			PopulateComboBoxWithLoggerNames();
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			// Blank or whitespace-only text keeps the window open with a prompt instead of
			// returning an empty target.
			if (String.IsNullOrWhiteSpace(targetComboBox.Text))
			{
				MessageBox.Show("Please select a target", "Logger Config Editor", MessageBoxButton.OK, MessageBoxImage.Information);
			}
			else
			{
				SelectedTarget = targetComboBox.Text;
				this.Close();
			}
		}

		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			// An empty string, not null, so Cancel is distinguishable from a window closed without
			// pressing either button.
			SelectedTarget = String.Empty;
			this.Close();
		}

		/// <summary>
		/// Adds the names in this fixed order without sorting, so the on-screen list follows this
		/// order, and offering a new target type means adding a line here.
		/// </summary>
		private void PopulateComboBoxWithLoggerNames()
		{
			targetComboBox.Items.Add("AspTraceTarget");
			targetComboBox.Items.Add("AzureTarget");
			targetComboBox.Items.Add("BinaryFileTarget");
			targetComboBox.Items.Add("ChainSawTarget");
			targetComboBox.Items.Add("ColoredConsoleTarget");
			targetComboBox.Items.Add("ConsoleTarget");
			targetComboBox.Items.Add("CsvTarget");
			targetComboBox.Items.Add("DataTableTarget");
			targetComboBox.Items.Add("DebugTarget");
			targetComboBox.Items.Add("EmailTarget");
			targetComboBox.Items.Add("EventLogTarget");
			targetComboBox.Items.Add("FileTarget");
			targetComboBox.Items.Add("FirebirdTarget");
			targetComboBox.Items.Add("HtmlTarget");
			targetComboBox.Items.Add("HttpPostTarget");
			targetComboBox.Items.Add("IsolatedCsvTarget");
			targetComboBox.Items.Add("IsolatedFileTarget");
			targetComboBox.Items.Add("IsolatedHtmlTarget");
			targetComboBox.Items.Add("IsolatedXmlTarget");
			targetComboBox.Items.Add("Log4ViewUdpTarget");
			targetComboBox.Items.Add("MemoryStreamTarget");
			targetComboBox.Items.Add("MessageBoxTarget");
			targetComboBox.Items.Add("MsAccessTarget");
			targetComboBox.Items.Add("MsmqTarget");
			targetComboBox.Items.Add("MySqlTarget");
			targetComboBox.Items.Add("NLogViewerTarget");
			targetComboBox.Items.Add("OdbcTarget");
			targetComboBox.Items.Add("OleDbTarget");
			targetComboBox.Items.Add("OracleTarget");
			targetComboBox.Items.Add("PerfCounterTarget");
			targetComboBox.Items.Add("ResponseWriteTarget");
			targetComboBox.Items.Add("RichTextboxTarget");
			targetComboBox.Items.Add("SqLiteTarget");
			targetComboBox.Items.Add("SqlServerTarget");
			targetComboBox.Items.Add("StringBuilderTarget");
			targetComboBox.Items.Add("SybaseOdbcTarget");
			targetComboBox.Items.Add("TcpIpTarget");
			targetComboBox.Items.Add("TelnetTarget");
			targetComboBox.Items.Add("TextboxTarget");
			targetComboBox.Items.Add("TraceTarget");
			targetComboBox.Items.Add("UdpTarget");
			targetComboBox.Items.Add("WebserviceTarget");
			targetComboBox.Items.Add("XmlLog4jTarget");
			targetComboBox.Items.Add("XmlTarget");
			targetComboBox.Items.Add("WpfTextboxTarget");
			targetComboBox.Items.Add("WpfRichTextboxTarget");
		}
	}
}
