using System;
using System.Data;
using System.Diagnostics;
using System.Net.Mail;
using System.Xml;

using KellermanSoftware.Common;
using TortaliaSoftware.Licensing;
using KellermanSoftware.NetLoggingLibrary.Targets;

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// Defines the interface for the Log class
    /// </summary>
    public interface ILog : IDisposable
    {
        /// <summary>
        /// A convenience property to get or set a text value before a log entry
        /// </summary>
        string MessagePrefix { get; set; }

        /// <summary>
        /// The current logger configuration
        /// </summary>
        Configuration Config { get; set; }

        /// <summary>
        /// Gets or sets the cached configuration xml
        /// </summary>
        string ConfigurationXml { get; set; }

        /// <summary>
        /// The total number of messages logged so far across all targets
        /// </summary>
        long TotalLogCount { get; }

        /// <summary>
        /// The number of log entries pending in the logging queue
        /// </summary>
        long QueueLength { get; }
        
        /// <summary>
        /// Provides information about the last logging exception
        /// </summary>
        Exception LoggingException { get; set; }

        /// <summary>
        /// Gets or sets the user name used for licensing
        /// </summary>
        string UserName { get; set; }

        /// <summary>
        /// Gets or sets the license key used for licensing
        /// </summary>
        string LicenseKey { get; set; }

        /// <summary>
        /// Log a debug message using a format string
        /// </summary>
        LogResponse DebugEx(string format, params object[] args);

        /// <summary>
        /// Log info using a format string
        /// </summary>
        LogResponse InfoEx(string format, params object[] args);

        /// <summary>
        /// Log a warning using a format string
        /// </summary>
        LogResponse WarnEx(string format, params object[] args);

        /// <summary>
        /// Log an error using a format string
        /// </summary>
        LogResponse ErrorEx(string format, params object[] args);

        /// <summary>
        /// Log a fatal error using a format string
        /// </summary>
        LogResponse FatalEx(string format, params object[] args);

        /// <summary>
        /// Saves the current configuration to an xml file.  Datasource property
        /// is encrypted for security reasons
        /// </summary>
        void SaveConfigurationToXmlFile();

        /// <summary>
        /// Saves the current configuration to an xml file.  Datasource property
        /// is encrypted for security reasons
        /// </summary>
        /// <param name="filePath">The path to the xml file</param>
        void SaveConfigurationToXmlFile(string filePath);

        /// <summary>
        /// Saves the current configuration to the current Web/App.config. Datasource property
        /// is encrypted for security reasons
        /// </summary>
        void SaveConfigurationToAppConfigOrWebConfig();

        /// <summary>
        /// Saves the current configuration to an xml file.  Datasource property
        /// is encrypted for security reasons
        /// </summary>
        /// <param name="filePath">The path to the app.config/web.config</param>
        void SaveConfigurationToAppConfigOrWebConfig(string filePath);

        /// <summary>
        /// Closes all open log targets and releases resources
        /// </summary>
        void CloseAllConnections();

        /// <summary>
        /// Loads the configuration settings if they exists
        /// </summary>
        void LoadConfiguration();

        /// <summary>
        /// Loads the configuration from a XML file on disk
        /// </summary>
        /// <param name="filePath">Full path to a file</param>
        void LoadConfigurationFromXml(string filePath);

        /// <summary>
        /// Loads the configuration from the app.config or web.config at the filepath supplied
        /// </summary>
        /// <param name="filePath">Full path to a file on disk</param>
        void LoadConfigurationFromAppConfig(string filePath);

        /// <summary>
        /// Loads an attachment from disk and logs to the file or database
        /// If you declared an emailtarget be sure to use LogAttachment to also send via email
        /// </summary>
        ///<param name="level">The logging level</param>
        ///<param name="message">The log message</param>
        ///<param name="filePath">Full path to the file on disk</param>
        LogResponse LogAttachment(LoggingLevel level, string message, string filePath);

        /// <summary>
        /// Loads an attachment from a stream and logs
        /// </summary>
        ///<param name="level">The logging level</param>
        ///<param name="message">The log message</param>
        ///<param name="attachmentName">The name of the attachment</param>
        ///<param name="attachmentStream">The stream to read the attachment from</param>
        LogResponse LogAttachment(LoggingLevel level, string message, string attachmentName, System.IO.Stream attachmentStream);

        /// <summary>
        /// Logs the current callstack to all active targets
        /// </summary>
        /// <param name="skipFrame">Number of frames to skip</param>
        LogResponse LogStackTrace(int skipFrame);

        /// <summary>
        /// Logs the current callstack to all active targets
        /// </summary>
        LogResponse LogStackTrace();

        /// <summary>
        /// Logs a message at the debug level
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="additionalInfo">Additional information to log</param>
        LogResponse Debug(string message, string additionalInfo);

        /// <summary>
        /// Logs a message at the debug level
        /// </summary>
        /// <param name="message">The message to log</param>
        LogResponse Debug(string message);

        /// <summary>
        /// Logs a custom log entry (advanced)
        /// </summary>
        /// <param name="entry">The LogEntry to log</param>
        LogResponse LogCustomLogEntry(LogEntry entry);

        /// <summary>
        /// Logs a message at the info level
        /// </summary>
        /// <param name="message">The message to log</param>
        LogResponse Info(string message);

        /// <summary>
        /// Logs a message at the info level
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="additionalInfo">Additional information to log</param>
        LogResponse Info(string message, string additionalInfo);

        /// <summary>
        /// Logs a message at the warning level
        /// </summary>
        /// <param name="message">The message to log</param>
        LogResponse Warn(string message);

        /// <summary>
        /// Logs a message at the warning level
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="additionalInfo">Additional information to log</param>
        LogResponse Warn(string message, string additionalInfo);

        /// <summary>
        /// Logs a message at the error level
        /// </summary>
        /// <param name="message">The message to log</param>
        LogResponse Error(string message);

        /// <summary>
        /// Logs a message at the error level
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="additionalInfo">Additional information to log</param>
        LogResponse Error(string message, string additionalInfo);

        /// <summary>
        /// Logs a message at the fatal level
        /// </summary>
        /// <param name="message">The message to log</param>
        LogResponse Fatal(string message);

        /// <summary>
        /// Logs a message at the fatal level
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="additionalInfo">Additional information to log</param>
        LogResponse Fatal(string message, string additionalInfo);

        /// <summary>
        /// Gets a target by name, returns null if not found
        /// </summary>
        /// <param name="name">The name of the target</param>
        BaseTarget GetTargetByName(string name);

        /// <summary>
        /// Logs any object by serializing it to xml.  Any data that is 
        /// internationalized (contains unicode) will be base64 encoded.
        /// 
        /// Warning, this may be an expensive method call so be careful using outside of
        /// a debug method.  If possible, log a custom field version of an object identifying 
        /// exactly what you need to log.
        /// </summary>
        /// <typeparam name="T">The object type</typeparam>
        /// <param name="level">The logging level</param>
        /// <param name="value">The object to log</param>
        LogResponse LogObject<T>(LoggingLevel level, T value) where T : class;

        /// <summary>
        /// Logs a datatable.  
        /// if you declared an emailtarget be sure to use LogAttachment to also send via email
        /// </summary>
        /// <param name="level">The logging level</param>
        /// <param name="table">The table to log</param>
        /// <param name="maxRows">Maximum rows to log</param>
        LogResponse LogDataTable(LoggingLevel level, DataTable table, int maxRows);

        /// <summary>
        /// Logs a dataset.  
        /// If you declared an emailtarget be sure to use LogAttachment to also send via email
        /// </summary>
        /// <param name="level">The logging level</param>
        /// <param name="dataset">The dataset to log</param>
        /// <param name="maxRows">The maximum rows to log</param>
        LogResponse LogDataSet(LoggingLevel level, DataSet dataset, int maxRows);

        /// <summary>
        /// Logs a dataview
        /// If you declared an emailtarget be sure to use LogAttachment to also send via email
        /// </summary>
        /// <param name="level">The logging level</param>
        /// <param name="view">The dataview to log</param>
        /// <param name="maxRows">The maximum rows to log</param>
        LogResponse LogDataView(LoggingLevel level, DataView view, int maxRows);

        /// <summary>
        /// Logs an xml document
        /// If you declared an emailtarget be sure to use LogAttachment to also send via email
        /// </summary>
        /// <param name="level">The logging level</param>
        /// <param name="document">The XmlDocument to log</param>
        LogResponse LogXmlDocument(LoggingLevel level, XmlDocument document);

        /// <summary>
        /// This method will clear all messages.
        /// 
        /// WARNING - THIS CLEARS ALL LOG FILES
        /// </summary>
        void ClearLog();

        /// <summary>
        /// Entry point to a method for a calling method to store behind the scenes
        /// </summary>
        /// <param name="className">The name of the class you are calling into</param>
        /// <param name="methodName">The name of the method you are calling into</param>
        LogResponse PushMethod(string className, string methodName);

        /// <summary>
        /// Exit point to a method for a calling method to store behind the scenes
        /// </summary>
        /// <param name="className">The name of the class you are calling into</param>
        /// <param name="methodName">The name of the method you are calling into</param>
        LogResponse PopMethod(string className, string methodName);

        /// <summary>
        /// Logs an exception.  Ex.ToString is the message
        /// </summary>
        /// <param name="ex">The exception</param>
        LogResponse LogException(Exception ex);

        /// <summary>
        /// Logs an exception
        /// </summary>
        /// <param name="ex">The exception</param>
        /// <param name="additionalInfo">Additional information to log</param>
        LogResponse LogException(Exception ex, string additionalInfo);

        /// <summary>
        /// Logs an exception using a format string
        /// </summary>
        LogResponse LogExceptionEx(Exception ex, string format, params object[] args);

        /// <summary>
        /// Resets to default the logging configuration
        /// </summary>
        void ResetConfiguration();

        /// <summary>
        /// Wait for all pending log entries to finish writing to every target
        /// </summary>
        /// <param name="maxMillisecondsToWait">Maximum number of elapsed milliseconds to wait</param>
        /// <returns>Was the flush successful</returns>
        /// <exception cref="TimeoutException">Thrown when maxMillisecondsToWait is elapsed and data is still in the logging queue</exception>
        bool Flush(int maxMillisecondsToWait);

        /// <summary>
        /// Email the current log file to the email address provided
        /// </summary>
        void EmailLogFile(EmailParameters parameters);

        /// <summary>
        /// Email a log file to the email address provided
        /// </summary>
        void EmailLogFile(EmailParameters parameters, BaseFileTarget fileTarget);

        /// <summary>
        /// Validate the current user name and license key
        /// </summary>
        bool ValidateUserNameAndKey(InvalidNotifyOptions notifyOptions);
    }

    /// <summary>
    /// An enumeration of Logging Levels. 
    ///</summary>
    [Serializable]
    public enum LoggingLevel
    {
        /// <summary>
        /// Lowest level logging switch. Provides the maximum number of messages to trace the code. 
        /// Designed for developer-only diagnostics.
        /// </summary>
        DEBUG = 1,
        /// <summary>
        /// General information only. Used to determine the health of the application. Typically the production default. 
        /// </summary>
        INFO = 2,
        /// <summary>
        /// Provides debug information to trace a potentially serious condition.
        /// </summary>
        WARN = 3,
        /// <summary>
        /// Logs error conditions that permit an application to continue operating.
        /// </summary>
        ERROR = 4,
        /// <summary>
        /// Logs a Fatal Error. Indicates a catastrophic condition in an application that would cause a termination or hangup
        /// with no methods for recovery. 
        /// </summary>
        FATAL = 5,
        /// <summary>
        /// Disables logging.
        /// </summary>
        OFF = 6
    }

    /// <summary>
    /// Represents the ways you can log. 
    /// </summary>
    public enum LoggingMode
    {
        /// <summary>
        /// Messages are logged serially and immediately. This may cause the calling 
        /// application to experience a slight delay.
        /// 
        /// Best used when you have few, critical messages
        ///
        /// Also use when your logging code is located in the same AppDomain and Process
        /// as the calling application (threaded area)
        /// </summary>
        Synchronous,

        /// <summary>
        /// Buffers until the size is reached or a call to flush is made or the Log instance is disposed
        /// 
        /// Best used when there will be a high volume of log entries in the same 
        /// AppDomain and Process as the calling application (threaded area)
        /// </summary>
        Buffered,

        /// <summary>
        /// Messages are logged asynchronously through separate threads or processes. This means 
        /// that the calling application experiences no delay as it continues processing.
        ///
        /// Best used when your logging code is located outside of
        /// the AppDomain and Process of the calling application
        /// </summary>
        Asynchronous
    }

    /// <summary>
    /// The underlying network type for TCP Chainsaw and UDP Chainsaw makes a build-in
    /// attempt to provide a logging channel to Chainsaw V2. To use these network types, specify 
    /// the "Network Type" on the NetworkConfiguration under Global.  Then configure the appropriate 
    /// Chainsaw Target
    /// </summary>
    public enum NetworkType
    {
        /// <summary>
        /// The network type is HTTP
        /// </summary>
        HTTP,

        /// <summary>
        /// The network type is UDP
        /// </summary>
        UDP,

        /// <summary>
        /// The network type is TCP
        /// </summary>
        TCP
    }


    /// <summary>
    /// An enumeration of how this library can roll a maximum number of entries on a target
    /// </summary>
    public enum RollingStyle
    {
        /// <summary>
        /// Never roll a location when a maximum number of entries is reached
        /// </summary>
        NoRolling,

        /// <summary>
        /// Copies the contents of the maximum number of entries to an archive location and resets to 0 lines
        /// </summary>
        ArchiveMaxLogEntries,

        /// <summary>
        /// Archives the log file if the size is reached
        /// </summary>
        ArchiveSize,

        /// <summary>
        /// Archives the log file if the time period has passed
        /// </summary>
        ArchiveTimePeriod,

        /// <summary>
        /// This method simply clears the entries at the maximum number reached.  
        /// This RollingStyle acts like a circular buffer and will not clear the log unless 
        /// the maximum number of entries is hit.
        /// </summary>
        DiscardMaxLogEntries
    }

    /// <summary>
    /// How often to log a new file if the RollingStyle is ArchiveTimePeriod
    /// </summary>
    [Serializable]
    public enum RollingTimePeriod
    {
        /// <summary>
        /// Roll the file every minute if logging messages
        /// </summary>
        Minute,

        /// <summary>
        /// Roll the file every hour if logging messages
        /// </summary>
        Hourly,

        /// <summary>
        /// Roll the file every day if logging messages
        /// </summary>
        Daily,

        /// <summary>
        /// Roll the file every week if logging messages
        /// </summary>
        Weekly,

        /// <summary>
        /// Roll the file every month if logging messages
        /// </summary>
        Monthly,

        /// <summary>
        /// Roll the file every quarter if logging messages
        /// </summary>
        Quarterly,

        /// <summary>
        /// Roll the file every year if logging messages
        /// </summary>
        Yearly
    }
}
