/*
 * Control that shows a UDP target's IP address and port. SelectedTarget must be set before the
 * control loads, and any error while filling the fields is shown in a message box rather than
 * propagated.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LoggerConfigEditor.UserControls
{
	/// <summary>
	/// Interaction logic for UdpTargetUserControl.xaml
	/// </summary>
	public partial class UdpTargetUserControl : UserControl
	{
		public KellermanSoftware.NetLoggingLibrary.Targets.UdpTarget SelectedTarget { get; set; }

		public UdpTargetUserControl()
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
			ipAddressTextBox.Text = SelectedTarget.CurrentIpAddress;
			portTextBox.Text = SelectedTarget.Port.ToString();
		}
	}
}
