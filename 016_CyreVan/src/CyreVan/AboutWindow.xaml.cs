using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace CyreVan
{
    /// <summary>
    /// Shows the program, version, copyright, contacts and licence status of the AboutSettings
    /// </summary>
    public partial class AboutWindow : Window
    {
        /// <summary>
        /// The values the About window shows of a program
        /// </summary>
        public sealed class AboutData
        {
            public string ProgramName { get; set; }
            public string SalesEmail { get; set; }
            public string LicenseStatus { get; set; }
        }

        public AboutWindow(AboutSettings settings)
        {
            InitializeComponent();
            DataContext = settings;
            Title = "About " + settings.ProgramName;
            tbLicenseStatus.FixCarriage(settings.LicenseStatus);
        }

        private void HandleRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                ProcessUtil.Shell(e.Uri.AbsoluteUri, string.Empty, ProcessWindowStyle.Normal, false);
            }
            catch (System.Exception ex)
            {
                GuiException.HandleException(ex);
            }

            e.Handled = true;
        }

        private void HandleOKClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
