/*
 * Registration dialog that loads a stored user name and license key from a per-user registry key
 * into its text boxes. When OK is pressed, it validates them with the logging library and writes
 * them back only if validation passes. DialogResult is true after a successful save and false on
 * Cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LoggerConfigEditor.Forms
{
	/// <summary>
	/// Interaction logic for RegisterWindow.xaml
	/// </summary>
	public partial class RegisterWindow : Window
	{
		private Microsoft.Win32.RegistryKey _regKey;

		public RegisterWindow()
		{
			// Opened or created before the window loads, so both Window_Loaded and OK can use it.
			_regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\KellermanSoftware\\Logger");
			InitializeComponent();
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			KellermanSoftware.NetLoggingLibrary.Log.UserName = usernameTextBox.Text;
			KellermanSoftware.NetLoggingLibrary.Log.LicenseKey = licenseKeyTextBox.Text;

			try
			{
				// ThrowError makes an invalid pair throw, so the catch shows the message and the
				// window stays open with nothing written to the registry.
				KellermanSoftware.NetLoggingLibrary.Log.ValidateUserNameAndKey(KellermanSoftware.NetLoggingLibrary.InvalidNotifyOptions.ThrowError);

				
				_regKey.SetValue("UserName", usernameTextBox.Text, Microsoft.Win32.RegistryValueKind.String);
				_regKey.SetValue("License", licenseKeyTextBox.Text, Microsoft.Win32.RegistryValueKind.String);

				this.DialogResult = true;
				this.Close();
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Registration error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
		}

		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			usernameTextBox.Text = _regKey.GetValue("UserName", string.Empty).ToString();
			licenseKeyTextBox.Text = _regKey.GetValue("License", string.Empty).ToString();
		}
	}
}
