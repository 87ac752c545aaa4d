using System;
using System.Globalization;
using System.Windows;

namespace KellermanSoftware.Common
{
    /// <summary>
    /// Saves and restores where a window stands, as text for the settings: "left,top,width,height,state"
    /// </summary>
    public static class WindowPlacement
    {
        /// <summary>
        /// The window's placement as text
        /// </summary>
        public static string GetPlacement(Window window)
        {
            Rect bounds = window.WindowState == WindowState.Normal
                ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
                : window.RestoreBounds;

            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}",
                bounds.Left, bounds.Top, bounds.Width, bounds.Height, window.WindowState == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal);
        }

        /// <summary>
        /// Puts the window where the text says; empty or unreadable text leaves it where it is
        /// </summary>
        public static void SetPlacement(Window window, string placement)
        {
            if (string.IsNullOrEmpty(placement))
                return;

            string[] parts = placement.Split(',');
            double left, top, width, height;
            WindowState state;
            if (parts.Length != 5
                || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out left)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out top)
                || !double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out width)
                || !double.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out height)
                || !Enum.TryParse(parts[4], out state))
                return;

            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = left;
            window.Top = top;
            window.Width = width;
            window.Height = height;
            window.WindowState = state;
        }
    }
}
