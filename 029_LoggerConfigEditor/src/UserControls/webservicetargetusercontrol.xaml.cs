/*
 * Control that shows a web service target's URL, method name, namespace, encoding and SOAP 1.1
 * flag. SelectedTarget must be set before the control loads, and any error while filling the
 * fields is shown in a message box.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace LoggerConfigEditor.UserControls
{
	/// <summary>
	/// Interaction logic for WebserviceTargetUserControl.xaml
	/// </summary>
	public partial class WebserviceTargetUserControl : UserControl
	{
		public KellermanSoftware.NetLoggingLibrary.Targets.WebserviceTarget SelectedTarget { get; set; }

		public WebserviceTargetUserControl()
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
				MessageBox.Show(ex.Message, "Logger Config Editor", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void InitializeScreen()
		{
			urlTextBox.Text = SelectedTarget.Url;
			webMethodNameTextBox.Text = SelectedTarget.WebMethodName;
			namespaceTextBox.Text = SelectedTarget.Namespace;

			// Adds every encoding the runtime reports, as Encoding objects, each time this method
			// runs.
			foreach (EncodingInfo encoding in Encoding.GetEncodings())
			{
				encodingComboBox.Items.Add(encoding.GetEncoding());
			}
			
			//Must come after the fill
			encodingComboBox.SelectedValue = SelectedTarget.CurrentEncoding;

			chkIsSoap11Request.IsChecked = SelectedTarget.IsSoap11Request;
		}
	}
}
