/*
 * Dialog that edits a Configuration object through data binding and reports acceptance through
 * DialogResult.
 */
using System;
using System.Linq;
using System.Windows;
using KellermanSoftware.NUnitTestGenerator_Library;

namespace KellermanSoftware.NUnitTestGenerator
{
    /// <summary>
    /// Interaction logic for ConfigurationWindow.xaml
    /// </summary>
    public partial class ConfigurationWindow : Window
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigurationWindow()
        {
            // This constructor leaves Configuration null and the casing list empty.
            InitializeComponent();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigurationWindow(Configuration configuration)
        {
            InitializeComponent();

            // The window keeps the passed object itself, so after ShowDialog returns true the
            // caller reads the edited values from Configuration.
            Configuration = configuration;
            // The combo box lists every Casing member, in the order Enum.GetValues returns them.
            casingComboBox.ItemsSource = Enum.GetValues(typeof(Casing)).Cast<Casing>();
            DataContext = configuration;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Provides access to Configuration in the case of returning DialogResult.OK
        /// </summary>
        public Configuration Configuration { get; private set; }

        #endregion

        #region Event Handling

        /// <summary>
        /// Dialog result OK processing
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }

        #endregion
    }
}
