/*
 * Holds the process-wide default settings that are read when new log entries are created. The
 * static constructor calls Initialize, so every property has a value before its first read.
 * Calling Initialize again later overwrites all of them, including values changed at run time.
 * LogEntry's constructor reads GetCallingMethodDetails, GetEnvironmentInfo, SkipFrames and
 * OverrideCurrentAppDomain each time an entry is built, so changing them affects only entries
 * created afterwards.
 */
namespace KellermanSoftware.NetLoggingLibrary;

/// <summary>
/// Default values for creating a new <see cref="LogEntry"/>
/// </summary>
internal static class Defaults
{
    static Defaults()
    {
        // Runs once, before the first access to any member, so the values below are the starting
        // state.
        Initialize();
    }

    /// <summary>
    /// Initialize the default values to their initial state
    /// </summary>
    public static void Initialize()
    {
        DefaultMaxLogEntries = 10000;
        DefaultFileRollingStyle = RollingStyle.DiscardMaxLogEntries;
        DefaultRollingTimePeriod = RollingTimePeriod.Daily;
        DefaultFileRollingMaxArchiveFiles = 7;
        // A date-time pattern with a 24-hour clock and a comma before the three-digit millisecond
        // fraction.
        DefaultDateFormat = "yyyy-MM-dd HH:mm:ss,fff";
        IsDebugEnabled = true;
        IsInfoEnabled = true;
        IsWarnEnabled = true;
        IsErrorEnabled = true;
        IsFatalEnabled = true;
        IgnoreDuplicates = false;
        // 180 seconds, i.e. three minutes; according to the property's documentation, -1 turns the
        // inactivity timer off.
        StackInactivityTimeout = 180;
        AutoIncreaseLevel = false;
        IsFailSafeLoggingEnabled = true;
        // The template is built from %-delimited tokens. Several of them, such as %MachineName%
        // and %CallingMethod%, share names with LogEntry properties that stay empty strings when
        // GetEnvironmentInfo or GetCallingMethodDetails is false.
        DefaultMessageFormat = "%Indent%[%LogTime%] %Message%, Last Milliseconds: %TotalMilliseconds% [%LogLevel%] Machine: %MachineName% User: %UserName% Process: %ProcessName% CallingMethod: %CallingMethod% LineNumber: %LineNumber% %Additional%%NewLine%";
        DefaultLoggingMode = LoggingMode.Synchronous;
        // Both flags default to true, so each new LogEntry walks the stack and reads user,
        // machine, thread and app domain details unless they are switched off.
        GetCallingMethodDetails = true;
        GetEnvironmentInfo = true;
        DefaultBufferSize = 100;
        MaxDuplicates = 10;
        // LogEntry adds SkipFrames minus 1 to the index of the first caller outside ConcreteLog
        // and Log, so 1 selects that caller itself and 3 moves two frames further out.
        SkipFrames = 1;
        // An empty value makes LogEntry fall back to AppDomain.CurrentDomain.FriendlyName.
        OverrideCurrentAppDomain = string.Empty;
    }

    /// <summary>
    /// Gets or Sets the default <see cref="LoggingMode"/>
    /// </summary>
    public static LoggingMode DefaultLoggingMode { get; set; }

    /// <summary>
    /// Gets or Sets the default message format for the <see cref="LogEntry"/>
    /// </summary>
    public static string DefaultMessageFormat { get; set; }

    /// <summary>
    /// Gets or Sets the number of lines to keep in memory for message windows
    /// </summary>
    public static int DefaultMaxLogEntries { get; set; }

    /// <summary>
    /// Gets or Sets the default rolling file style
    /// </summary>
    public static RollingStyle DefaultFileRollingStyle { get; set; }

    /// <summary>
    /// Gets or Sets default rolling time period 
    /// </summary>
    public static RollingTimePeriod DefaultRollingTimePeriod { get; set; }

    /// <summary>
    /// Gets or Sets the default number of archive files to keep
    /// </summary>
    public static int DefaultFileRollingMaxArchiveFiles { get; set; }

    /// <summary>
    /// Gets or Sets the default date format for logging
    /// </summary>
    public static string DefaultDateFormat { get; set; }

    /// <summary>
    /// Gets or Sets if debug logging is enabled
    /// </summary>
    public static bool IsDebugEnabled { get; set; }

    /// <summary>
    /// Gets or Sets if info logging is enabled
    /// </summary>
    public static bool IsInfoEnabled { get; set; }

    /// <summary>
    /// Gets or Sets if warn logging is enabled
    /// </summary>
    public static bool IsWarnEnabled { get; set; }

    /// <summary>
    /// Gets or Sets if error logging is enabled
    /// </summary>
    public static bool IsErrorEnabled { get; set; }

    /// <summary>
    /// Gets or Sets if fatal logging is enabled
    /// </summary>
    public static bool IsFatalEnabled { get; set; }

    /// <summary>
    /// Gets or Sets if duplicate lines will be logged
    /// </summary>
    public static bool IgnoreDuplicates { get; set; }

    /// <summary>
    /// Gets or Sets the number of seconds that must elapse on the same method call before the stack is attributed to the parent stack.
    /// Use -1 property to turn off stack inactivity timer
    /// </summary>
    public static int StackInactivityTimeout { get; set; }

    /// <summary>
    /// Gets or Sets if the logging level should DecreaseLevel and IncreaseLevel by calling PopMethod and PushMethod
    /// </summary>
    public static bool AutoIncreaseLevel { get; set; }

    /// <summary>
    /// Gets or Sets if we will failsafe to the event log of file system on a failure to log
    /// </summary>
    public static bool IsFailSafeLoggingEnabled { get; set; }

    /// <summary>
    /// Gets or Sets if the stack frame should be retrieved to get the calling method
    /// </summary>
    public static bool GetCallingMethodDetails { get; set; }

    /// <summary>
    /// Gets or Sets if username/machine/process/app domain details should be retrieved
    /// </summary>
    public static bool GetEnvironmentInfo { get; set; }

    /// <summary>
    /// Gets or Sets the inital buffer size to store log entries when a target is failing
    /// </summary>
    public static int DefaultBufferSize { get; set; }

    /// <summary>
    /// Gets or Sets the default number of duplicates that should show in the file for each log entry
    /// </summary>
    public static int MaxDuplicates { get; set; }

    /// <summary>
    ///  Gets or Sets the number of frames to skip to get the calling method
    /// </summary>
    public static int SkipFrames { get; set; }

    /// <summary>
    /// Useful when you are connecting to another appdomain with NetRemoting and want 
    /// to set your own currentappdomain.
    /// </summary>
    public static string OverrideCurrentAppDomain { get; set; }
}
