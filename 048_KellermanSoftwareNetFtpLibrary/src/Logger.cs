/*
 * Sends each log line to every configured sink: the console, an appended file, a Unicode memory
 * stream, a StringBuilder and a custom event handler. An exception is turned into indented text,
 * including every inner exception, and then logged as one entry. All sinks are optional and start
 * off; a caller turns them on by setting the properties before calling Log.
 */
using System;
using System.IO;
using System.Text;

namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// Logging methods. Global static availability
    /// </summary>
    internal class Logger
    {
        /// <summary>
        /// If true a log will be sent to the console
        /// </summary>
        public bool LogConsole { get; set; }

        /// <summary>
        /// If logFile is a valid path log output to the file
        /// </summary>
        public string LogFile { get; set; }

        /// <summary>
        /// Store the log in the array of bytes in memory
        /// </summary>
        public MemoryStream LogMemory { get; set; }

        /// <summary>
        /// An event handler that will fire whenever a log entry is added.
        /// </summary>
        public FTP.CustomLoggerEventHandler CustomLogger { get; set; }

        /// <summary>
        /// Byte position in LogMemory where the next entry is written. Log seeks here first, so
        /// entries stay contiguous even if something else moves the stream's position.
        /// </summary>
        public long LogMemoryOffset { get; set; }

        /// <summary>
        /// Append the log to this StringBuilder
        /// </summary>
        public StringBuilder StringBuilder { get; set; }

        public Logger()
        {
            LogConsole = false;
            LogFile = null;
            LogMemory = null;
            CustomLogger = null;
            LogMemoryOffset = 0;
        }

        public void Log(Exception e)
        {
            Log(GetExceptionLines(e, string.Empty));
        }

        /// <summary>
        /// Builds one text block per exception and recurses into InnerException. Indentation grows
        /// by the four spaces added here plus the one added at the recursive call. So the outer
        /// exception gets 4 spaces, its inner exception 9, and the next one 14.
        /// </summary>
        private string GetExceptionLines(Exception ex, string indent)
        {
            if (ex == null)
            {
                return "\r\nException object is null\r\n";
            }

            string message = ex.Message;
            string source = ex.Source;
            string targetSite = string.Empty;
            string stackTrace = ex.StackTrace;
            string exceptionString = ex.ToString();
            string dataString = string.Empty;
            indent += "    ";

            foreach (var key in ex.Data.Keys)
            {
                // Each Data entry becomes one line of the form Key: kValue: v, with nothing
                // between the key and the word Value.
                dataString = string.Concat(dataString, $"Key: {key}Value: {ex.Data[key]}");
                dataString += "\r\n";
            }

            // Blank or whitespace-only fields are replaced by (null), so every labelled line shows
            // some text.
            if (message == null || message.Trim().Length == 0)
            {
                message = "(null)";
            }

            if (ex.Data == null || ex.Data.ToString().Trim().Length == 0)
            {
                dataString = "(null)";
            }

            if (source == null || source.Trim().Length == 0)
            {
                source = "(null)";
            }

            if (stackTrace == null || stackTrace.Trim().Length == 0)
            {
                stackTrace = "(null)";
            }

            if (exceptionString == null || exceptionString.Trim().Length == 0)
            {
                exceptionString = "(null)";
            }

            message = "\r\n" + indent + "Message: " + message;
            source = indent + "Source: " + source;
            stackTrace = indent + "Stack Trace: " + stackTrace;
            dataString = indent + "Data: " + dataString;
            string exceptionDetails = message + "\r\n" + source + "\r\n" +
                                      targetSite + "\r\n" +
                                      stackTrace + "\r\n" + dataString;


            if (ex.InnerException != null)
            {
                // The inner block follows on a new line and carries its own Message, Source, Stack
                // Trace and Data labels.
                exceptionDetails += "\r\n" + GetExceptionLines(ex.InnerException, indent + " ");
            }

            return exceptionDetails;
        }

        /// <summary>
        /// Null lines are dropped. Otherwise a newline is appended and the same text goes to each
        /// enabled sink in turn.
        /// </summary>
        public void Log(String line)

        {
            if (line == null)
                return;

            line += Environment.NewLine;

            //no need to hold onto the file since we can open it every time
            try
            {
                if (LogConsole)
                {
                    Console.Write(line);
                }

                if (!string.IsNullOrEmpty(LogFile))
                {
                    // The file is opened, appended to and closed on every call, so nothing holds
                    // it open between entries.
                    File.AppendAllText(LogFile, line);
                }

                if (LogMemory != null)
                {
                    // Each line is stored as UTF-16 little-endian bytes with no byte-order mark,
                    // so a reader of LogMemory must decode it with the same encoding.
                    UnicodeEncoding u = new UnicodeEncoding();
                    byte[] b = u.GetBytes(line);
                    LogMemory.Seek(LogMemoryOffset, SeekOrigin.Begin);
                    LogMemory.Write(b, 0, b.Length);
                    LogMemoryOffset = LogMemory.Position;
                }

                if (StringBuilder != null)
                {
                    StringBuilder.Append(line);
                }

                if (CustomLogger != null)
                {
                    // The handler receives a null sender and the line with its trailing newline.
                    CustomLogger(null, line);
                }
            }
            catch (Exception)
            {
            }

            //We do not want to fail here, logging failures would be silent

        }



    }
}
