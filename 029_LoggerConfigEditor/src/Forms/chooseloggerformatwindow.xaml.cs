/*
 * Dialog that asks which config format to use and exposes the choice through IsXmlFile once the
 * window has closed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace LoggerConfigEditor.Forms
{
	/// <summary>
	/// Interaction logic for ChooseLoggerFormatWindow.xaml
	/// </summary>
	public partial class ChooseLoggerFormatWindow : Window
	{
		/// <summary>
		/// Stays true unless OK is pressed, so closing the window any other way reports XML.
		/// </summary>
		private bool _isXmlFile = true;

		public ChooseLoggerFormatWindow()
		{
			InitializeComponent();
		}

		public bool IsXmlFile
		{
			get
			{
				return _isXmlFile;
			}
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			_isXmlFile = LogConfigRadioButton.IsChecked.Value;
			this.Close();
		}
	}
}
