/*
 * Shows the details of a caught error, collects the user's steps to reproduce it and sends the
 * report to support. The constructor binds the window to an ErrorReproduceInfo and the information
 * grid to the ErrorInformation, and sets GuiException.MessageBoxErrorHandler while the window is
 * open; each way of closing clears it. OK validates the steps, copies them into the error
 * information, then sends by MAPI or by SMTP, falling back to a message handed to the mail client.
 * Close deletes the screenshot and event log files first.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using KellermanSoftware.Common;
using Win32Mapi;

namespace CyreVan
{
    /// <summary>
    /// Interaction logic for ErrorWindow.xaml
    /// </summary>
    public partial class ErrorWindow : Window
    {
        private ErrorInformation _errorInformation;
        /// <summary>
        /// Holds the typed reproduce steps; as the window's DataContext it is the binding source
        /// for txtReproduce.
        /// </summary>
        readonly ErrorReproduceInfo _reproduce = new ErrorReproduceInfo();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorInformation"></param>
        public ErrorWindow(ErrorInformation errorInformation)
        {
            InitializeComponent();

            //This property controls the exception message box
            GuiException.MessageBoxErrorHandler = true;

            _errorInformation = errorInformation;
            GuiUtility.HideWaitCursor();
            DataContext = _reproduce;
            gridInformation.DataContext = errorInformation;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Cleared on every close, including the title bar button, so the flag does not outlive
            // the window.
            GuiException.MessageBoxErrorHandler = false;
        }

        private void btnView_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GuiUtility.StartProcess(_errorInformation.GetNotepadMessage());
            }
            catch(Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Validation is switched on only now, and UpdateSource pushes the text into _reproduce
            // at once so the check runs before anything is sent; on error the window stays open.
            _reproduce.IsValidationEnabled = true;

            var be = txtReproduce.GetBindingExpression(TextBox.TextProperty);
            be.UpdateSource();

            if (Validation.GetHasError(txtReproduce))
            {
                return;
            }

            _errorInformation.Steps = _reproduce.ReproduceSteps;

            // When HasUnsecuredAccess(false) is false, the report goes by MAPI, or as a manual
            // mail-client message if that fails; either way the window stays open here.
            if (!GuiUtility.HasUnsecuredAccess(false))
            {
                if (!_SendToSupport())
                {
                    _SendManualEmail(_errorInformation.GetManualEmailMessage());
                }

                return;
            }

            // A failed SMTP send leaves the window open so the user can retry or close.
            if (!_SendEmail())
                return;

            GuiException.MessageBoxErrorHandler = false;

            Close();
        }

        private bool _SendManualEmail(string printable)
        {
            try
            {
                Mapi.SendWithClient(printable);
                return true;
            }
            catch
            {
                // Each retry passes printable.Left(printable.Length - 10), so a 25-character
                // message is retried with Left(15); retries stop once the length is 10 or less and
                // false is returned.
                if (printable.Length > 10)
                {
                    return _SendManualEmail(printable.Left(printable.Length - 10));
                }

                return false;
            }
        }

        private bool _SendToSupport()
        {
            try
            {
                var subject = "Problem with " + _errorInformation.ProgramName;

                _errorInformation.Steps = _reproduce.ReproduceSteps;
                var mapi = new Mapi();
                mapi.AddRecip(string.Empty, _errorInformation.SupportEmail, false);
                // The screenshot and event log are attached by their file paths, which
                // btnClose_Click later deletes.
                mapi.Attach(_errorInformation.ScreenShot);
                mapi.Attach(_errorInformation.EventLogText);
                mapi.Send(subject, _errorInformation.GetXMLMessage());

                return true;
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
                return false;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The temporary files are deleted only here, not after a successful send.
                if (File.Exists(_errorInformation.ScreenShot))
                    File.Delete(_errorInformation.ScreenShot);

                if (File.Exists(_errorInformation.EventLogText))
                    File.Delete(_errorInformation.EventLogText);

                GuiException.MessageBoxErrorHandler = false;

                Close();
            }
            catch(Exception ex)
            {
                GuiException.HandleException(ex);
                Close();
            }
        }

        private bool _SendEmail()
        {
            var subject = "Problem with " + _errorInformation.ProgramName;

            var attachment = "";
            var sm = new EmailEngine();

            try
            {
                // With no SMTP server, the mail-client hand-off is tried and true is returned
                // whatever its result, so OK closes the window.
                if (_errorInformation.SmtpServer == string.Empty)
                {
                    _SendManualEmail(_errorInformation.GetManualEmailMessage());
                    return true;
                }

                sm.SmtpServer = _errorInformation.SmtpServer;

                _errorInformation.Steps = _reproduce.ReproduceSteps;
                var message = _errorInformation.GetXMLMessage();

                // Attachments are passed as one comma-separated string, with a trailing comma.
                attachment += _errorInformation.ScreenShot + ",";
                attachment += _errorInformation.EventLogText + ",";

                sm.SendEmail(_errorInformation.Email, _errorInformation.SupportEmail, subject, message, attachment);

                return true;
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
                // The manual message is still offered, but returning false keeps the window open.
                _SendManualEmail(_errorInformation.GetManualEmailMessage());
                return false;
            }
        }
    }
}
