using System;
using System.Reflection;

namespace CyreVan
{
    /// <summary>
    /// Handles an exception of a WPF program: the crash report window, or a message box while that
    /// window is open
    /// </summary>
    public static class GuiException
    {
        /// <summary>
        /// Name of the program the reports are about
        /// </summary>
        public static string ProgramName { get; set; }

        /// <summary>
        /// True: exceptions are shown in a message box instead of the error window
        /// </summary>
        public static bool MessageBoxErrorHandler { get; set; }

        public static void HandleException(Exception ex)
        {
            HandleException(ex, null, null, null, null);
        }

        public static void HandleException(Exception ex, string className, string methodName, object data, string license)
        {
            GuiUtility.HideWaitCursor();

            if (MessageBoxErrorHandler)
            {
                MessageBoxManager.ShowError(ex.Message, ProgramName ?? "Error");
                return;
            }

            Assembly entry = Assembly.GetEntryAssembly();
            ErrorInformation errorInformation = new ErrorInformation
            {
                ProgramName = ProgramName,
                Version = entry == null ? string.Empty : entry.GetName().Version.ToString(),
                License = license,
                ClassName = className,
                MethodName = methodName,
                GUIException = ex,
                ScreenShot = GuiUtility.GetScreenShot(),
                EventLogText = ErrorInformation.WriteErrorLog(ex)
            };

            ErrorWindow window = new ErrorWindow(errorInformation) { Owner = GuiUtility.GetWindow() };
            window.ShowDialog();
        }
    }
}
