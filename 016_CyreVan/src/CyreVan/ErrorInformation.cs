using System;
using System.IO;
using System.Text;
using System.Xml;

namespace CyreVan
{
    /// <summary>
    /// What the error window reports about a crash: the program, the exception, the user's steps and
    /// the files (screen shot, error log) sent with it
    /// </summary>
    public sealed class ErrorInformation
    {
        public ErrorInformation()
        {
            SmtpServer = string.Empty;
        }

        public string ProgramName { get; set; }
        public string Version { get; set; }
        public string License { get; set; }
        public string SupportEmail { get; set; }
        /// <summary>E-mail of the user who reports</summary>
        public string Email { get; set; }
        public string SmtpServer { get; set; }
        /// <summary>Path of the screen shot (JPG) or null</summary>
        public string ScreenShot { get; set; }
        /// <summary>Path of the text file with the error log or null</summary>
        public string EventLogText { get; set; }
        /// <summary>Steps to reproduce, typed by the user</summary>
        public string Steps { get; set; }
        public string ClassName { get; set; }
        public string MethodName { get; set; }
        public Exception GUIException { get; set; }

        /// <summary>
        /// The report as plain text, to read or copy in notepad
        /// </summary>
        public string GetNotepadMessage()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Program: " + ProgramName);
            sb.AppendLine("Version: " + Version);
            sb.AppendLine("License: " + License);
            sb.AppendLine("Email: " + Email);
            if (!string.IsNullOrEmpty(ClassName) || !string.IsNullOrEmpty(MethodName))
                sb.AppendLine("Location: " + ClassName + "." + MethodName);
            sb.AppendLine("Steps to reproduce:");
            sb.AppendLine(Steps);
            sb.AppendLine("Error:");
            sb.AppendLine(GUIException == null ? string.Empty : GUIException.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// A mailto: link to the support address with the report as its body
        /// </summary>
        public string GetManualEmailMessage()
        {
            return "mailto:" + SupportEmail
                   + "?subject=" + Uri.EscapeDataString("Crash Reporter for " + ProgramName)
                   + "&body=" + Uri.EscapeDataString(GetNotepadMessage());
        }

        /// <summary>
        /// The report as XML, the body of the mail to support
        /// </summary>
        public string GetXMLMessage()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("ErrorReport");
                writer.WriteElementString("ProgramName", ProgramName ?? string.Empty);
                writer.WriteElementString("Version", Version ?? string.Empty);
                writer.WriteElementString("License", License ?? string.Empty);
                writer.WriteElementString("Email", Email ?? string.Empty);
                writer.WriteElementString("ClassName", ClassName ?? string.Empty);
                writer.WriteElementString("MethodName", MethodName ?? string.Empty);
                writer.WriteElementString("Steps", Steps ?? string.Empty);
                writer.WriteElementString("ExceptionType", GUIException == null ? string.Empty : GUIException.GetType().FullName);
                writer.WriteElementString("Message", GUIException == null ? string.Empty : GUIException.Message);
                writer.WriteElementString("StackTrace", GUIException == null ? string.Empty : GUIException.ToString());
                writer.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes the exception to a new temp text file and returns its path
        /// </summary>
        internal static string WriteErrorLog(Exception ex)
        {
            string path = FileUtil.GetTempFileName(".txt");
            File.WriteAllText(path, ex.ToString(), Encoding.UTF8);
            return path;
        }
    }
}
