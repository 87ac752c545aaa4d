/*
 * Gathers diagnostic helpers for the WPF GUI. They capture the primary screen to a temporary JPEG,
 * find the first loaded window, write license text to a temp file and open it in Notepad, and
 * probe whether a web address answers. The methods share no state and can be called in any order.
 * Failures in the screenshot and connectivity checks are caught and returned as null or false
 * rather than thrown.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Input;
using KellermanSoftware.Common;
using Application = System.Windows.Application;
using Screen = System.Windows.Forms.Screen;

namespace CyreVan
{
    /// <summary>
    /// Some miscellaneous gui methods
    /// </summary>
    public static partial class GuiUtility
    {
        // ShowWaitCursor and HideWaitCursor: one copy, in GuiUtility.cs (the same in both).

        internal static string GetScreenShot()
        {
            // The GUID name gives each call a new file, and the caller receives the path.
            string path = Path.GetTempPath() + Guid.NewGuid().ToString() + ".jpg";

            try
            {
                Rectangle r = Screen.PrimaryScreen.Bounds;

                using (Bitmap b = new Bitmap(r.Width, r.Height))
                {
                    using (Graphics g = Graphics.FromImage(b))
                    {
                        // Copying from the screen's own X/Y origin to 0,0 keeps the capture
                        // aligned with a bitmap sized to the same bounds.
                        g.CopyFromScreen(Screen.PrimaryScreen.Bounds.X, Screen.PrimaryScreen.Bounds.Y, 0, 0,
                                         Screen.PrimaryScreen.Bounds.Size,
                                         CopyPixelOperation.SourceCopy);
                    }

                    b.Save(path, ImageFormat.Jpeg);
                }

                return path;
            }
            catch
            {
                // Any failure, including the save, yields null, so callers must check the path
                // before using it.
                return null;
            }
        }

        internal static Window GetWindow()
        {
            var windows = Application.Current.Windows.OfType<Window>();
            // Yields null when no window has finished loading.
            return windows.FirstOrDefault(r => r.IsLoaded);
        }

        internal static string OpenLicenseToFile(string licenseText)
        {
            string temp = Path.GetTempFileName();

            // A fresh temp file is empty, so append mode just writes the text; Encoding.Default is
            // the system code page.
            using (TextWriter writer = new StreamWriter(temp, true, Encoding.Default))
            {
                writer.Write(licenseText);
            }

            ProcessUtil.Shell("notepad.exe", temp, ProcessWindowStyle.Normal, false);
            return temp;
        }

        internal static bool NoInternetPrompt(bool suppressMessages)
        {
            // An empty address makes the overload fall back to its default URL.
            return NoInternetPrompt(string.Empty, suppressMessages);
        }

        internal static bool NoInternetPrompt(string address, bool suppressMessages)
        {
            try
            {
                string url = string.IsNullOrEmpty(address) ? "http://www.google.com/" : address;
                WebRequest request = WebRequest.Create(url);
                // The response is only opened and disposed; an error status or unreachable host
                // throws into the catch.
                using (WebResponse response = request.GetResponse())
                {
                }

                return true;
            }
            catch
            {
                if (!suppressMessages)
                {
                    if (
                        MessageBoxManager.ShowQuestion(
                            "The Internet could not be detected.  Would you like to run the network diagnostics?",
                            "No Network") == MessageBoxResult.Yes)
                    {
                        ProcessUtil.Shell("netsh.exe", "diag gui", ProcessWindowStyle.Normal, false);
                    }
                }
                // Returns false whatever the user answers, so true always means the request
                // succeeded.
                return false;
            }
        }
    }
}
