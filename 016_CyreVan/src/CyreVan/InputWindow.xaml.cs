/*
 * Shows a prompt dialog with the given title and prompt text, and on OK exposes the typed text
 * through Input.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyreVan
{

   /// <summary>
   /// Interaction logic for InputWindow.xaml
   /// </summary>
   public partial class InputWindow : Window
   {
      public InputWindow(string title, string prompt)
      {
         InitializeComponent();
         Title = title;
         Prompt.Text = prompt;
         InputTextBox.Focus();

      }

      /// <summary>
      /// Stays null unless OK was clicked.
      /// </summary>
      public string Input { get; private set; }

      private void Ok_Click(object sender, RoutedEventArgs e)
      {
         Input = InputTextBox.Text;
         // Setting DialogResult closes a window opened with ShowDialog, which then returns true.
         DialogResult = true;
      }

   }
}
