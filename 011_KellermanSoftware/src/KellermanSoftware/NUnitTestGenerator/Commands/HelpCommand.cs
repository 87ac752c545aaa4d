/*
 * Launches the help file from the directory that FileUtil.GetCurrentDirectory returns, passing
 * ProcessUtil.Shell a maximized window style. The command is enabled every time.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using KellermanSoftware.Common;

namespace KellermanSoftware.NUnitTestGenerator.Commands
{
    internal static class HelpCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string file = Path.Combine(FileUtil.GetCurrentDirectory(), "NUnit-Test-Generator-Help.chm");

            // Any exception from Shell is discarded, so when launching fails the user sees no
            // error and nothing opens.
            try
            {
                ProcessUtil.Shell(file, string.Empty, ProcessWindowStyle.Maximized, false);
            }
            catch
            {
            }

        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }
}
