/*
 * Static helpers for a WPF desktop app. They set or clear an app-wide wait cursor, capture the
 * primary screen to a temporary JPEG, find the active window, write text to a temporary file shown
 * in Notepad, and probe internet access with one web request. Temporary files get a new GUID name
 * under the user's temp folder, so calls never collide, and the files are left on disk after use.
 * Both cursor methods write the single Mouse.OverrideCursor value, and the flag-only connectivity
 * check delegates to the overload that takes a domain.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.IO;
using KellermanSoftware.Common;
using System.Diagnostics;
using System.Windows.Forms;
using System.Net;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Input;

namespace CyreVan
{
    /// <summary>
    /// Additional GUI utilities
    /// </summary>
    public static partial class GuiUtility
    {
        #region Methods with No Arguments

        /// <summary>
        /// Show the wait cursor for the entire application
        /// </summary>
        public static void ShowWaitCursor()
        {
            // The override applies this cursor to every element until it is cleared. It does not
            // nest, so one HideWaitCursor undoes any number of show calls.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        }

        /// <summary>
        /// Hide the wait cursor for the entire application
        /// </summary>
        public static void HideWaitCursor()
        {
            // Null removes the override, so each element shows its own cursor again.
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Captures the primary display to a Jpg and returns the file path
        /// </summary>
        /// <returns>Path to image</returns>
        internal static string ScreenShot()
        {
            //http://stackoverflow.com/questions/1163761/capture-screenshot-of-active-window

            string path = Path.GetTempPath() + Guid.NewGuid().ToString() + ".jpg";

            // Any failure, from screen access to saving the file, is swallowed and the method
            // returns null, so callers must check the result for null.
            try
            {
                Rectangle bounds = Screen.PrimaryScreen.Bounds;

                // The bitmap matches the primary screen size, for example 1920 by 1080, in the
                // default 32-bit ARGB format.
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(bounds.Width, bounds.Height))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        // Copying starts at the screen's own origin and lands at pixel 0,0 of the
                        // bitmap, so a primary screen that is not at the desktop origin still
                        // fills the image.
                        g.CopyFromScreen(Screen.PrimaryScreen.Bounds.X, Screen.PrimaryScreen.Bounds.Y, 0, 0, Screen.PrimaryScreen.Bounds.Size, CopyPixelOperation.SourceCopy);
                    }

                    // The file is written before the bitmap is disposed at the end of the using
                    // block.
                    bitmap.Save(path, ImageFormat.Jpeg);

                    return path;
                }
            }
            catch
            {
                //Got sporadic reports of errors on this
            }

            return null;
        }

        /// <summary>
        /// Get the first window in the current application domain
        /// </summary>
        /// <returns>First window</returns>
        internal static Window GetFirstOpenWindow()
        {
            // This returns the app window that currently has focus. It returns null when none is
            // active, for example while another program is in front.
            return System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(e => e.IsActive);
        }
        #endregion

        #region Methods with One Argument
        /// <summary>
        /// Writes the text to the users temporary path and opens the file in notepad
        /// </summary>
        /// <param name="text">Text to write to disk</param>
        /// <returns>Path to file</returns>
        internal static string CreateTextFileAndShowInNotepad(string text)
        {
            string path = Path.GetTempPath() + Guid.NewGuid().ToString() + ".txt";
            // Append mode has no effect because the GUID name is always new, and UTF8 encoding
            // writes a byte order mark at the start of the file.
            using (StreamWriter writer = new StreamWriter(path, true, Encoding.UTF8))
            {
                writer.Write(text);
            }

            // The writer is closed before Notepad starts, so the whole text is on disk when the
            // editor opens it.
            ProcessUtil.Shell("notepad.exe", path, ProcessWindowStyle.Normal, false);       
            
            return path;
        }

        /// <summary>
        /// Check to see if you are connected to the internet
        /// </summary>
        /// <param name="showMessage">If not connected true to open help guide</param>
        /// <returns>True if connected to internet</returns>
        internal static bool IsInternetAvailable(bool showMessage)
        {
            // An empty domain makes the other overload probe its built-in default address.
            if (IsInternetAvailable(string.Empty, showMessage))
                return true;
   
            return false;
        }

        /// <summary>
        /// Check to see if you are connected the internet
        /// </summary>
        /// <param name="domain">Domain to check. Blank to check common sites</param>
        /// <param name="showMessage">If not connected true to open help guide</param>
        /// <returns>True if connected to internet</returns>
        internal static bool IsInternetAvailable(string domain, bool showMessage)
        {
            //http://stackoverflow.com/questions/2031824/what-is-the-best-way-to-check-for-internet-connectivity-using-net
            try
            {
                // Null and empty both fall back to the built-in address.
                if (string.IsNullOrEmpty(domain))
                    domain = "http://connectivity-check.example/";

                WebRequest googleRequest = WebRequest.Create(domain);
                // Only the success of the request matters. The response is disposed at once to
                // release the connection, and an error status or network failure throws into the
                // catch.
                using (WebResponse response = googleRequest.GetResponse())
                { 
                }

                return true;
            }
            catch
            {
                // Without the flag, the failure is silent and control falls through to the final
                // return false.
                if (showMessage)
                {
                    // The help page opens only when the user answers Yes, and either way the
                    // result is false.
                    if (MessageBoxManager.ShowQuestion("No internet connection was found, would you like help?", "Help") == MessageBoxResult.Yes)
                    {
                        ProcessUtil.Shell("http://whatsmyipaddress.com/no-internet-connection", string.Empty, ProcessWindowStyle.Normal, false);
                    }

                    return false;
                }
            }

            return false;
        }
        #endregion
    }
}
