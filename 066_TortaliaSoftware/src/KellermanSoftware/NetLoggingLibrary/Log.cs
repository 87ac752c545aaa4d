/*
 * Exposes the whole logging API as static members that forward calls to whatever ILog instance
 * ConcreteLogger currently holds. The static constructor installs a ConcreteLog, so the class
 * works with no setup. Assigning ConcreteLogger redirects all later calls, including property
 * reads and writes, to the new instance. No state lives here: the prefix, configuration, user name
 * and counters all belong to the current logger, so values set before swapping loggers do not
 * carry over. The only logic of its own is in LogStackTrace, which captures a StackTrace here and
 * logs its text at the Debug level.
 */
using System.Data;
using System.Diagnostics;
using System.Xml;

namespace KellermanSoftware.NetLoggingLibrary;

/// <summary>
/// This is a static class for logging to the base target in the configuration manager. This log will be created if it does not exist. 
/// All calls are forwarded to the <see cref="ConcreteLogger"/>.
/// </summary>
public static class Log
{
    /// <summary>
    /// Runs once before the first member access, so ConcreteLogger is set unless a caller later
    /// assigns null, after which every forwarding member would throw a NullReferenceException.
    /// </summary>
    static Log()
    {
        ConcreteLogger = new ConcreteLog();
    }

    #region Properties

    /// <summary>
    /// All calls to the Log class will prefix this message.
    /// </summary>
    public static string MessagePrefix { get => ConcreteLogger.MessagePrefix; set => ConcreteLogger.MessagePrefix = value; }

    /// <summary>
    /// The concrete Log this static class forwards all calls to
    /// </summary>
    public static ILog ConcreteLogger { get; set; }

    /// <summary>
    /// The xml config for the Log
    /// </summary>
    public static string ConfigurationXml { get => ConcreteLogger.ConfigurationXml; set => ConcreteLogger.ConfigurationXml = value; }

    /// <summary>
    /// Like the other forwarding properties, this is stored on the current logger, so it must be
    /// set again after ConcreteLogger is replaced.
    /// </summary>
    public static string UserName { get => ConcreteLogger.UserName; set => ConcreteLogger.UserName = value; }

    /// <summary>
    /// Together with UserName, this is what ValidateUserNameAndKey checks according to that
    /// method's documentation.
    /// </summary>
    public static string LicenseKey { get => ConcreteLogger.LicenseKey; set => ConcreteLogger.LicenseKey = value; }

    /// <summary>
    /// Exceptions that occurred on the Last logging operation
    /// </summary>
    public static Exception LoggingException { get => ConcreteLogger.LoggingException; }

    /// <summary>
    /// Get and set both reach the current logger, so a Config assigned here is lost if
    /// ConcreteLogger is replaced afterwards.
    /// </summary>
    public static Configuration Config { get => ConcreteLogger.Config; set => ConcreteLogger.Config = value; }

    /// <summary>
    /// These counters are taken from the current logger, so after a swap they reflect the new
    /// instance, not the old one.
    /// </summary>
    public static long TotalLogCount { get => ConcreteLogger.TotalLogCount; }

    public static long QueueLength { get => ConcreteLogger.QueueLength; }
    #endregion

    #region Public Methods
    /// <summary>
    /// Close any open connections, shutdown any asynchronous threads
    /// </summary>
    public static void Dispose()
    {
        // Disposes only the current logger; the static field stays assigned, so any later call
        // still goes to the disposed object.
        ConcreteLogger.Dispose();
    }

    /// <summary>
    /// Saves the local configuration collections to an xml file using the full path of the entry assembly
    /// If the file does not exist it will be created. If the file already exists it will be overwritten.
    /// </summary>
    public static void SaveConfigurationToXmlFile()
    {
        // The parameterless form leaves the choice of file path to the current logger.
        ConcreteLogger.SaveConfigurationToXmlFile();
    }

    /// <summary>
    /// Saves the local configuration collections to a given xml file 
    /// If the file does not exist it will be created. If the file already exists it will be overwritten.
    /// </summary>
    public static void SaveConfigurationToXmlFile(string filePath)
    {
        // Same operation with an explicit path; the path is passed on without checks here.
        ConcreteLogger.SaveConfigurationToXmlFile(filePath);
    }

    /// <summary>
    /// Saves the local configuration collections to the app.config or web.config file.
    /// </summary>
    public static void SaveConfigurationToAppConfigOrWebConfig()
    {
        ConcreteLogger.SaveConfigurationToAppConfigOrWebConfig();
    }

    /// <summary>
    /// Saves the local configuration collections to the given app.config or web.config file.
    /// </summary>
    public static void SaveConfigurationToAppConfigOrWebConfig(string filePath)
    {
        // The path is forwarded unchecked, and any validation is left to the current logger.
        ConcreteLogger.SaveConfigurationToAppConfigOrWebConfig(filePath);
    }

    /// <summary>
    /// Specify the configuration file to load. You will lose all current log settings in memory.
    /// </summary>
    public static void LoadConfigurationFromAppConfig(string filePath)
    {
        // Affects the current logger only, so the loaded settings do not follow to a logger
        // assigned later.
        ConcreteLogger.LoadConfigurationFromAppConfig(filePath);
    }

    /// <summary>
    /// Closes all connections on all targets
    /// </summary>
    public static void CloseAllConnections()
    {
        ConcreteLogger.CloseAllConnections();
    }

    /// <summary>
    /// Log a file as an attachment at the specified level
    /// </summary>
    /// <param name="level"></param>
    /// <param name="message"></param>
    /// <param name="filePath"></param>
    public static LogResponse LogAttachment(LoggingLevel level,
        string message, string filePath)
    {
        // The file path is handed on as a string; the current logger decides whether the file must
        // exist at this point.
        return ConcreteLogger.LogAttachment(level, message, filePath);
    }

    /// <summary>
    /// Log a stream as an attachment at the specified level
    /// </summary>
    /// <param name="level"></param>
    /// <param name="message"></param>
    /// <param name="attachmentName"></param>
    /// <param name="attachmentStream"></param>
    public static LogResponse LogAttachment(LoggingLevel level,
        string message, string attachmentName, Stream attachmentStream)
    {
        // The stream is forwarded without being read, rewound or disposed here.
        return ConcreteLogger.LogAttachment(level, message, attachmentName, attachmentStream);
    }

    /// <summary>
    /// Logs the current stack trace to all debug targets in the configuration
    /// </summary>
    /// <param name="skipFrame"></param>
    public static LogResponse LogStackTrace(int skipFrame)
    {
        // With skipFrame 0 the trace includes this method itself; 1 starts at the caller, and 2
        // starts at the caller's caller.
        StackTrace st = new(skipFrame);
        // The trace text always goes to the Debug level, whatever level the caller might otherwise
        // use.
        return ConcreteLogger.Debug(st.ToString());
    }

    /// <summary>
    /// Logs the current stack trace to all debug targets in the configuration
    /// </summary>
    public static LogResponse LogStackTrace()
    {
        // Skipping one frame drops this method, so the trace starts at whoever called
        // LogStackTrace.
        StackTrace st = new(1);
        return ConcreteLogger.Debug(st.ToString());
    }

    /// <summary>
    /// Log a message at the debug level
    /// </summary>
    /// <param name="message"></param>
    /// <param name="additionalInfo"></param>
    public static LogResponse Debug(string message, string additionalInfo)
    {
        // additionalInfo stays separate from the message and is forwarded as its own argument.
        return ConcreteLogger.Debug(message, additionalInfo);
    }

    /// <summary>
    /// Log a message at the debug level
    /// </summary>
    /// <param name="message"></param>
    public static LogResponse Debug(string message)
    {
        return ConcreteLogger.Debug(message);
    }

    /// <summary>
    /// Log a custom log entry
    /// </summary>
    /// <param name="entry"></param>
    public static LogResponse LogCustomLogEntry(LogEntry entry)
    {
        // If the entry is constructed outside ConcreteLog and Log, LogEntry's stack walk finds
        // none of those frames and leaves its calling-method fields empty.
        return ConcreteLogger.LogCustomLogEntry(entry);
    }

    /// <summary>
    /// A debug level log message using the supplied parameters for formatting.  
    /// </summary>
    /// <param name="format"></param>
    /// <param name="args">Optional list of formatting arguments</param>
    public static LogResponse DebugEx(string format, params object[] args)
    {
        // The format string and args array are forwarded as received; an empty args array is
        // allowed, since params supplies one.
        return ConcreteLogger.DebugEx(format, args);
    }

    /// <summary>
    /// An info level log message using the supplied parameters for formatting.  
    /// </summary>
    /// <param name="format"></param>
    /// <param name="args">Optional list of formatting arguments</param>
    public static LogResponse InfoEx(string format, params object[] args)
    {
        // Same forwarding pattern as DebugEx, differing only in the level method called on the
        // logger.
        return ConcreteLogger.InfoEx(format, args);
    }


    /// <summary>
    /// A warn level log message using the supplied parameters for formatting.  
    /// </summary>
    /// <param name="format"></param>
    /// <param name="args">Optional list of formatting arguments</param>
    public static LogResponse WarnEx(string format, params object[] args)
    {
        return ConcreteLogger.WarnEx(format, args);
    }

    /// <summary>
    /// An error level log message using the supplied parameters for formatting.  
    /// </summary>
    /// <param name="format"></param>
    /// <param name="args">Optional list of formatting arguments</param>
    public static LogResponse ErrorEx(string format, params object[] args)
    {
        return ConcreteLogger.ErrorEx(format, args);
    }

    /// <summary>
    /// A fatal level log message using the supplied parameters for formatting.  
    /// </summary>
    /// <param name="format"></param>
    /// <param name="args">Optional list of formatting arguments</param>
    public static LogResponse FatalEx(string format, params object[] args)
    {
        return ConcreteLogger.FatalEx(format, args);
    }

    /// <summary>
    /// Log a string to all <see cref="BaseTarget"/> objects at the Info level
    /// </summary>
    /// <param name="message"></param>
    public static LogResponse Info(string message)
    {
        // Like the other level methods, the returned LogResponse comes straight from the current
        // logger.
        return ConcreteLogger.Info(message);
    }

    /// <summary>
    /// Log a string and additional info to all <see cref="BaseTarget"/> objects at the Info level
    /// </summary>
    /// <param name="message"></param>
    /// <param name="additionalInfo"></param>
    public static LogResponse Info(string message, string additionalInfo)
    {
        return ConcreteLogger.Info(message, additionalInfo);
    }

    /// <summary>
    /// Log a string to all <see cref="BaseTarget"/> objects at the Warn level
    /// </summary>
    /// <param name="message"></param>
    public static LogResponse Warn(string message)
    {
        return ConcreteLogger.Warn(message);
    }

    /// <summary>
    /// Log a string and additional info to all <see cref="BaseTarget"/> objects at the Warn level
    /// </summary>
    /// <param name="message"></param>
    /// <param name="additionalInfo"></param>
    public static LogResponse Warn(string message, string additionalInfo)
    {
        return ConcreteLogger.Warn(message, additionalInfo);
    }

    /// <summary>
    /// Log a string to all <see cref="BaseTarget"/> objects at the Error level
    /// </summary>
    /// <param name="message"></param>
    public static LogResponse Error(string message)
    {
        return ConcreteLogger.Error(message);
    }

    /// <summary>
    /// Log a string and additional info to all <see cref="BaseTarget"/> objects at the Error level
    /// </summary>
    /// <param name="message"></param>
    /// <param name="additionalInfo"></param>
    public static LogResponse Error(string message, string additionalInfo)
    {
        return ConcreteLogger.Error(message, additionalInfo);
    }

    /// <summary>
    /// Log a string to all <see cref="BaseTarget"/> objects at the Fatal level
    /// </summary>
    /// <param name="message"></param>
    public static LogResponse Fatal(string message)
    {
        // Fatal, like Error and Warn, has a message-only overload and a
        // message-plus-additional-info overload that differ only in the arguments forwarded.
        return ConcreteLogger.Fatal(message);
    }

    /// <summary>
    /// Log a string and additional info to all <see cref="BaseTarget"/> objects at the Fatal level
    /// </summary>
    /// <param name="message"></param>
    /// <param name="additionalInfo"></param>
    public static LogResponse Fatal(string message, string additionalInfo)
    {
        return ConcreteLogger.Fatal(message, additionalInfo);
    }

    /// <summary>
    /// Retrieve a target by name
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public static Targets.BaseTarget GetTargetByName(string name)
    {
        // Returns whatever the current logger finds for the name, without any lookup of its own
        // here.
        return ConcreteLogger.GetTargetByName(name);
    }

    /// <summary>
    /// Log an object to all targets based on the configuration
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="level"></param>
    /// <param name="value"></param>
    public static LogResponse LogObject<T>(LoggingLevel level, T value) where T : class
    {
        // The class constraint limits T to reference types, so a value type must be passed as
        // object to be logged this way.
        return ConcreteLogger.LogObject(level, value);
    }

    /// <summary>
    /// Log a <see cref="DataTable"/> to all targets based on the configuration
    /// </summary>
    /// <param name="table"></param>
    /// <param name="maxRows"></param>
    public static LogResponse LogDataTable(LoggingLevel level, DataTable table, int maxRows)
    {
        // maxRows is not range-checked here; the current logger decides what zero or negative
        // values mean.
        return ConcreteLogger.LogDataTable(level, table, maxRows);
    }

    /// <summary>
    /// Log a <see cref="DataSet"/> to all targets based on the configuration
    /// </summary>
    /// <param name="dataset"></param>
    /// <param name="maxRows"></param>
    public static LogResponse LogDataSet(LoggingLevel level, DataSet dataset, int maxRows)
    {
        // maxRows is forwarded unchecked, as in LogDataTable.
        return ConcreteLogger.LogDataSet(level, dataset, maxRows);
    }

    /// <summary>
    /// Log a <see cref="DataView"/> to all targets based on the configuration
    /// </summary>
    /// <param name="view"></param>
    /// <param name="maxRows"></param>
    public static LogResponse LogDataView(LoggingLevel level, DataView view, int maxRows)
    {
        return ConcreteLogger.LogDataView(level, view, maxRows);
    }

    /// <summary>
    /// Log an <see cref="XmlDocument"/> to all targets based on the configuration
    /// </summary>
    /// <param name="document"></param>
    public static LogResponse LogXmlDocument(LoggingLevel level, XmlDocument document)
    {
        // The document is forwarded as an object, not serialized here.
        return ConcreteLogger.LogXmlDocument(level, document);
    }

    /// <summary>
    /// Clears the logs for all targets that can be cleared
    /// </summary>
    public static void ClearLog()
    {
        ConcreteLogger.ClearLog();
    }

    /// <summary>
    ///  To make the Debug output neater, you may call these versions when you enter a new method on the stack
    /// </summary>
    /// <param name="className"></param>
    /// <param name="methodName"></param>
    public static LogResponse PushMethod(string className, string methodName)
    {
        // PushMethod is called on entering a method and PopMethod on leaving it;
        // Defaults.AutoIncreaseLevel documents that these calls can also raise and lower the
        // level.
        return ConcreteLogger.PushMethod(className, methodName);
    }

    /// <summary>
    /// To make the debug output neater, you may call these versions when you exit a method on the stack
    /// </summary>
    /// <param name="className"></param>
    /// <param name="methodName"></param>
    public static LogResponse PopMethod(string className, string methodName)
    {
        // Takes the same class and method names as the corresponding PushMethod call, on method
        // exit.
        return ConcreteLogger.PopMethod(className, methodName);
    }

    /// <summary>
    ///  Log an exception at the error level
    /// </summary>
    /// <param name="ex"></param>
    public static LogResponse LogException(Exception ex)
    {
        // The exception is forwarded as an object, so its stack trace and inner exceptions remain
        // available to the logger.
        return ConcreteLogger.LogException(ex);
    }

    /// <summary>
    /// Log an exception at the error level
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="additionalInfo"></param>
    public static LogResponse LogException(Exception ex, string additionalInfo)
    {
        return ConcreteLogger.LogException(ex, additionalInfo);
    }

    /// <summary>
    ///  Log an exception with formatting
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="format"></param>
    /// <param name="args"></param>
    public static LogResponse LogExceptionEx(Exception ex, string format, params object[] args)
    {
        // Combines an exception with a formatted message; format and args travel on unchanged, as
        // in the Ex level methods.
        return ConcreteLogger.LogExceptionEx(ex, format, args);
    }

    /// <summary>
    /// Load the static configuration from the existing xml or the current AppSettings configuration
    /// </summary>

    public static void LoadConfiguration()
    {
        ConcreteLogger.LoadConfiguration();
    }

    public static void LoadConfigurationFromXml(string filePath)
    {
        // Reads settings from the given XML file through the current logger, whereas
        // LoadConfigurationFromAppConfig takes an application configuration file.
        ConcreteLogger.LoadConfigurationFromXml(filePath);
    }

    /// <summary>
    /// Reset all settings to the default values
    /// </summary>
    public static void ResetConfiguration()
    {
        // Acts on the current logger only.
        ConcreteLogger.ResetConfiguration();
    }

    /// <summary>
    /// Call this method to force the log to write everything to all targets.  Is is only needed 
    /// in threaded / async mode if you want to shutdown the log and need to ensure the last few lines are logged
    /// </summary>
    /// <param name="maxMillisecondsToWait">The maximum time to wait for all logging functions to complete</param>
    /// <returns>Returns true if all logging operations completed in the time provided.  False if the time expired</returns>
    public static bool Flush(int maxMillisecondsToWait)
    {
        // The boolean result comes back from the logger unchanged, so callers can detect a timeout
        // and decide whether to keep waiting.
        return ConcreteLogger.Flush(maxMillisecondsToWait);
    }

    /// <summary>
    /// Email all targets with the specified parameters
    /// </summary>
    /// <param name="parameters"></param>
    public static void EmailLogFile(EmailParameters parameters)
    {
        // The parameters are forwarded as given; EmailParameters already defaults SmtpPort to 25
        // and supplies empty attachment lists.
        ConcreteLogger.EmailLogFile(parameters);
    }

    /// <summary>
    /// Email a specific target with the specified parameters
    /// </summary>
    /// <param name="parameters"></param>
    public static void EmailLogFile(EmailParameters parameters, Targets.BaseFileTarget fileTarget)
    {
        // Restricts the email to one file target instead of all targets.
        ConcreteLogger.EmailLogFile(parameters, fileTarget);
    }

    /// <summary>
    /// Validates the username stored in the <see cref="ILog"/> and the license key.
    /// </summary>
    public static bool ValidateUserNameAndKey(InvalidNotifyOptions notifyOptions)
    {
        // notifyOptions is passed through, and the boolean result reflects the current logger's
        // UserName and LicenseKey.
        return ConcreteLogger.ValidateUserNameAndKey(notifyOptions);
    }

    #endregion

}
