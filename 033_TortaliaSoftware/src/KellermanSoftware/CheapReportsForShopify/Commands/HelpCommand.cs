/*
 * Hands the help file path, built from FileUtil.GetCurrentDirectory, to ProcessUtil.Shell with a
 * maximized window style; the command is always available.
 */
using System.Windows.Input;
using TortaliaSoftware.Common;
using System.Diagnostics;
using System.IO;


namespace KellermanSoftware.CheapReportsForShopify.Commands
{
    static class HelpCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string helpFile = Path.Combine(FileUtil.GetCurrentDirectory(), "Cheap-Reports-For-Shopify-Help.chm");
            // Any exception from that call is caught and dropped, so a failed launch shows nothing
            // to the user.
            try
            {
                ProcessUtil.Shell(helpFile, string.Empty, ProcessWindowStyle.Maximized, false);
            }
            catch { }
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }
}
