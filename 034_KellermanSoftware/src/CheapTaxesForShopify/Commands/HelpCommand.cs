/*
 * Handles the Help command by launching the help file in the program's current directory,
 * maximized, and keeps the command always enabled.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using KellermanSoftware.Common;

namespace KellermanSoftware.CheapTaxesForShopify.Commands
{
    static class HelpCommand
    { 
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            String chmFile = Path.Combine(FileUtil.GetCurrentDirectory(), "Cheap-Taxes-For-Shopify-Help.chm");
            // Any exception from launching is caught and ignored, so a failed launch neither shows
            // a message nor stops the program.
            try
            {
                ProcessUtil.Shell(chmFile, String.Empty, ProcessWindowStyle.Maximized, false);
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
