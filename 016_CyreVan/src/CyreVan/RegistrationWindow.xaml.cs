/*
 * Collects the registered user name and licence key through bindings to a RegistrationInfo. OK
 * pushes both boxes' text into it, stops if it is invalid, then hands the values to the licence
 * library. A failed check shows the library's AdditionalInfo and leaves the window open; a passed
 * check sets DialogResult, which closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyreVan
{
    /// <summary>
    /// Asks for the registered user name and licence key, then checks the licence
    /// </summary>
    public partial class RegistrationWindow : Window
    {
        private readonly ILicenseInterface _licensingLibrary;
        private readonly RegistrationInfo _registrationInfo = new RegistrationInfo();

        public RegistrationWindow(ILicenseInterface licensingLibrary)
        {
            InitializeComponent();
            _licensingLibrary = licensingLibrary;
            DataContext = _registrationInfo;
        }

        private void HandleOKClick(object sender, RoutedEventArgs e)
        {
            // Validation is switched on first, then both boxes push their text, so IsValid is read
            // on the values just typed.
            _registrationInfo.EnableValidation();
            txtUserName.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            txtLicenseKey.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            if (!_registrationInfo.IsValid)
                return;

            _licensingLibrary.UserName = _registrationInfo.UserName;
            _licensingLibrary.LicenseKey = _registrationInfo.LicenseKey;
            // The name and key must be set on the library before CheckLicense runs.
            if (!_licensingLibrary.CheckLicense())
            {
                MessageBoxManager.ShowError(_licensingLibrary.AdditionalInfo, "Registration");
                return;
            }

            DialogResult = true;
        }
    }
}
