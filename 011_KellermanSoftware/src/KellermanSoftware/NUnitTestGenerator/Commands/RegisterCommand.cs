using System.Windows;
using System.Windows.Input;

namespace KellermanSoftware.NUnitTestGenerator.Commands
{
    /// <summary>
    ///  Instead of using App.xaml.cs to track the command this static class is used
    /// </summary>
    static class RegisterCommand
    {
        /// <summary>
        /// The sender is passed as owner; when it is not a Window, null is passed.
        /// </summary>
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //Register the product
            LicenseManager.Register(sender as Window);
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            //Always allow this item
            e.CanExecute = true;
        }
    }
}
