using System.Windows.Input;

namespace KellermanSoftware.NUnitTestGenerator.Commands
{
    /// <summary>
    ///  Instead of using App.xaml.cs to track the command this static class is used
    /// </summary>
    static class ClearChosenFilesCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindow mw = (MainWindow)sender;
            // Clearing the list disables the process command, since it needs at least one chosen
            // file.
            mw.ChosenFiles.Clear();
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }
}
