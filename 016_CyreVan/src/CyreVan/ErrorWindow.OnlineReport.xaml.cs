/*
 * Shows a crash report window that collects an email address and reproduction steps, then tries to
 * deliver the report. Sending first validates the two text boxes through their bindings. If the
 * internet is reachable, it requests a support URL built from URL-encoded query values; otherwise
 * it sends a MAPI email with the screenshot and event log attached, and falls back to handing a
 * manual email message to Process.Start. Closing without sending deletes the screenshot and event
 * log files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TortaliaSoftware.Common;

namespace CyreVan
{
	public partial class ErrorWindow : Window
	{
        private readonly ErrorInformation _errorInformation;

        private ErrorReproduceInfo ErrorReproduceInfo { get; set; }

	    public ErrorWindow(ErrorInformation errorInformation)
        {
            // The window's DataContext is this reproduce info, while the expander below binds to
            // the error information, so user input and crash details stay in separate objects.
            ErrorReproduceInfo errorReproduceInfo = new ErrorReproduceInfo();
            ErrorReproduceInfo = errorReproduceInfo;            
            InitializeComponent();

            // Set while the window is open; the send, close and OnClosing paths all set it back to
            // false.
            GuiException.MessageBoxErrorHandler = true;
            _errorInformation = errorInformation;

            GuiUtility.HideWaitCursor();
		    
		    SetInputControl(this, ErrorReproduceInfo);
            UserInputExpander.DataContext = errorInformation;
        }    

        internal static void SetInputControl<TElement, TData>(TElement element, TData data) where TElement : FrameworkElement
        {
            element.DataContext = data;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            GuiException.MessageBoxErrorHandler = false;
        }

	    private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GuiUtility.CreateTextFileAndShowInNotepad(_errorInformation.GetNotepadMessage());
            }
            catch (Exception ex)
            {                
                GuiException.HandleException(ex);
            }
        }

       
        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            ErrorReproduceInfo.IsValidationEnabled = true;

            // UpdateSource pushes the typed text into ErrorReproduceInfo now, so the validation
            // just enabled runs before the error check.
            BindingExpression stepsBinding = EmailTextBox.GetBindingExpression(TextBox.TextProperty);
            stepsBinding.UpdateSource();

            BindingExpression emailBinding = ReproduceTextBox.GetBindingExpression(TextBox.TextProperty);
            emailBinding.UpdateSource();

            // The non-short-circuit | reads the errors of both boxes, and any error on either one
            // keeps the window open.
            if ((Validation.GetErrors(EmailTextBox).Count > 0) | (Validation.GetErrors(ReproduceTextBox).Count > 0))
            {
                return;
            }

            // Steps must be copied before either send path, because the form and the XML message
            // both read it from the error information.
            _errorInformation.Steps = ErrorReproduceInfo.ReproduceSteps;
            if (GuiUtility.IsInternetAvailable(false))
            {
                // SubmitError already falls back to the manual email on failure, so a failed
                // submit only returns, leaving the window open.
                if (!SubmitError())
                    return;
            }
            else if (!SendError())
            {
                SendManualEmail(_errorInformation.GetManualEmailMessage());
            }

            GuiException.MessageBoxErrorHandler = false;
	        Close();	        
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
	    {
            try
            {
	            // File.Exists returns false for a null or missing path, so a report without a
	            // screenshot or event log skips the delete.
	            bool hasScreenShot = File.Exists(_errorInformation.ScreenShot);
            
                if (hasScreenShot)
                    File.Delete(_errorInformation.ScreenShot);

                bool hasEventLog = File.Exists(_errorInformation.EventLogText);
            
                if (hasEventLog)
                    File.Delete(_errorInformation.EventLogText);

		        GuiException.MessageBoxErrorHandler = false;
                Close();                
            }
            catch (Exception ex)
            {                
                GuiException.HandleException(ex);
                // The window closes even when a delete throws, so a locked file cannot trap the
                // user in the dialog.
                Close();
            }
        }

        private bool SendError()
        {
            try
            {
                string subject = "Crash Reporter for " + _errorInformation.ProgramName;            
                _errorInformation.Steps = ErrorReproduceInfo.ReproduceSteps;

                //Send the email
                Win32Mapi.Mapi eMail = new Win32Mapi.Mapi();
                // An empty support address makes AddRecip skip the recipient, and empty attachment
                // paths are skipped the same way.
                eMail.AddRecip(string.Empty, _errorInformation.SupportEmail, false);
                eMail.Attach(_errorInformation.ScreenShot);
                eMail.Attach(_errorInformation.EventLogText);
                eMail.Send(subject, _errorInformation.GetXMLMessage());
                return true;
            }
            catch (Exception ex)
            {                
                GuiException.HandleException(ex);
                return false;
            }
        }

        private bool SendManualEmail(string emailMessage)
        {
            try
            {
                Process.Start(emailMessage);
                return true;
            }
            catch
            {
                // Each failure retries with the last 10 characters cut off. For example, a
                // 25-character message is retried at 15 characters, then at 5; if that also fails,
                // 5 is not above 10, so the method returns false.
                if (emailMessage.Length > 10)
                    return SendManualEmail(StringUtil.Left(emailMessage, emailMessage.Length - 10));

                return false;
            }
        }

        private bool SubmitError()
        {
            try
            {
                // WebRequest.Create on an https URL sends a GET, so every value travels in the
                // query string; any exception from the request counts as a failed submit.
                WebRequest request = WebRequest.Create(BuildFormValues());
                request.GetResponse();
                return true;
            }
            catch (Exception ex)
            {                
                GuiException.HandleException(ex);
                SendManualEmail(_errorInformation.GetManualEmailMessage());
                return false;
            }
        }

        private string BuildFormValues()
        {
            StringBuilder form = new StringBuilder();
            form.Append("https://support.example/ErrorReport.aspx?");
            // Each value is URL-encoded so that spaces, ampersands and line breaks in the steps or
            // exception message cannot break the query string.
            form.AppendFormat("Email={0}&", HttpUtility.UrlEncode(ErrorReproduceInfo.Email));
            form.AppendFormat("Program={0}&", HttpUtility.UrlEncode(_errorInformation.ProgramName));
            form.AppendFormat("Version={0}&", HttpUtility.UrlEncode(_errorInformation.Version));
            form.AppendFormat("License={0}&", HttpUtility.UrlEncode(_errorInformation.License));
            form.AppendFormat("Steps={0}&", HttpUtility.UrlEncode(_errorInformation.Steps));
            form.AppendFormat("Details={0}", HttpUtility.UrlEncode(_errorInformation.GUIException.Message));
            return form.ToString();
        }
	}
}
