/*
 * Prompts about licensing: the window shows the licensing library's additional info, can launch
 * the purchase link, and can open a modal registration dialog that shares the same licensing
 * object. It closes itself after registration only if the license then checks out.
 */
#region

using System.Diagnostics;
using System.Windows;
using KellermanSoftware.Common;

#endregion

namespace CyreVan
{
    public partial class NagWindow
    {
        #region Properties

        private ILicenseInterface LicensingLibrary { get; set; }

        private string BuyNowLink { get; set; }

        #endregion

        #region Constructors

        public NagWindow(ILicenseInterface licensingLibrary, string buyNowLink)
        {
            InitializeComponent();
            LicensingLibrary = licensingLibrary;
            BuyNowLink = buyNowLink;
            // The message text is read once, at construction.
            tbMessage.FixCarriage(LicensingLibrary.AdditionalInfo);
        }

        #endregion

        #region Eventhandlers

        private void HandleBuyClick(object sender, RoutedEventArgs e)
        {
            ProcessUtil.Shell(BuyNowLink, string.Empty, ProcessWindowStyle.Maximized, false);
        }

        private void HandleRegisterClick(object sender, RoutedEventArgs e)
        {
            var registrationWindow = new RegistrationWindow(LicensingLibrary);
            registrationWindow.Owner = this;
            registrationWindow.ShowDialog();

            // ShowDialog blocks until registration ends, so this check sees its outcome; on
            // failure the window stays open.
            if (LicensingLibrary.CheckLicense())
                Close();
        }


        private void HandleOKClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}
