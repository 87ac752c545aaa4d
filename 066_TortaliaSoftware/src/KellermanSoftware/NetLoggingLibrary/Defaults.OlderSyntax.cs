namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// Default library settings. Can be overridden by xml DefaultConfigurationSection
    /// </summary>
    internal static class Defaults
    {
        /// <summary>
        /// Static constructor
        /// </summary>
        static Defaults()
        {
            // Our first call will initialize the defaults
            Initialize();
        }

        /// <summary>
        /// Initialize with default values
        /// </summary>
        public static void Initialize()
        {
            // Max # of entries in a log file or database
            DefaultMaxLogEntries = 10000;

            // Default file rolling style - discard old logs
            DefaultFileRollingStyle = RollingStyle.DiscardMaxLogEntries;

            // File rolling by days, hours (etc.)
            DefaultRollingTimePeriod = RollingTimePeriod.Daily;

            // Number of backup log files to keep
            DefaultFileRollingMaxArchiveFiles = 7;

            // 2016-01-21 17:58:04,234
            DefaultDateFormat = "yyyy-MM-dd HH:mm:ss,fff";

            // By default Debug enabled
            IsDebugEnabled = true;

            // By default Info enabled
            IsInfoEnabled = true;

            // By default Warn enabled
            IsWarnEnabled = true;

            // By default Error enabled
            IsErrorEnabled = true;

            // By default Fatal enabled
            IsFatalEnabled = true;

            // By default allow duplicates
            IgnoreDuplicates = false;

            // How long to wait before remove entries from the LogStack
            StackInactivityTimeout = 180;

            // By default do not auto-increase level
            AutoIncreaseLevel = false;

            // By default to avoid exceptions in logging being caused - be on the safe side
            IsFailSafeLoggingEnabled = true;

            // Horribly verbose but shows how the name of the constants should map
            DefaultMessageFormat =
                "%Indent%[%LogTime%] %Message%, Last Milliseconds: %TotalMilliseconds% [%LogLevel%] Machine: %MachineName% User: %UserName% Process: %ProcessName% CallingMethod: %CallingMethod% LineNumber: %LineNumber% %Additional%%NewLine%";

            // Logging mode
            DefaultLoggingMode = LoggingMode.Synchronous;

            // Calling method info
            GetCallingMethodDetails = true;

            // Get environment info
            GetEnvironmentInfo = true;

            // Default buffer size for asynchronous or background logging modes
            DefaultBufferSize = 100;

            // Maximum duplicate entries 
            MaxDuplicates = 10;

            // Stack frame skips
            SkipFrames = 1;

            // Current AppDomain override is blank
            OverrideCurrentAppDomain = string.Empty;
        }

        /// <summary>
        /// By default logging mode is set to LoggingMode.Synchronous
        /// </summary>
        public static LoggingMode DefaultLoggingMode { get; set; }

        /// <summary>
        /// Default message format
        /// </summary>
        public static string DefaultMessageFormat { get; set; }

        /// <summary>
        /// Maximum log entries for File and Database loggers
        /// </summary>
        public static int DefaultMaxLogEntries { get; set; }

        /// <summary>
        /// File rolling dtyle - can use date, file size, both, or max log entries
        /// </summary>
        public static RollingStyle DefaultFileRollingStyle { get; set; }

        /// <summary>
        /// The time when you want file rolling when using RollingStyle.Date
        /// </summary>
        public static RollingTimePeriod DefaultRollingTimePeriod { get; set; }

        /// <summary>
        /// How many files to hold on disk if using RollingStyle in the file rolling
        /// </summary>
        public static int DefaultFileRollingMaxArchiveFiles { get; set; }

        /// <summary>
        /// Date format in messages
        /// </summary>
        public static string DefaultDateFormat { get; set; }

        /// <summary>
        /// Allows debug level messages
        /// </summary>
        public static bool IsDebugEnabled { get; set; }

        /// <summary>
        /// Allows info level messages
        /// </summary>
        public static bool IsInfoEnabled { get; set; }

        /// <summary>
        /// Allows warn level messages
        /// </summary>
        public static bool IsWarnEnabled { get; set; }

        /// <summary>
        /// Allows error level messages
        /// </summary>
        public static bool IsErrorEnabled { get; set; }

        /// <summary>
        /// Allows fatal level messages
        /// </summary>
        public static bool IsFatalEnabled { get; set; }

        /// <summary>
        /// Ignores duplicate messages
        /// </summary>
        public static bool IgnoreDuplicates { get; set; }

        /// <summary>
        /// Inactivity time in seconds before the LogStack is cleared
        /// </summary>
        public static int StackInactivityTimeout { get; set; }

        /// <summary>
        /// If true the library keeps track of the level you are at in code automatically
        /// </summary>
        public static bool AutoIncreaseLevel { get; set; }

        /// <summary>
        /// By default true
        /// Avoids exceptions happening in the logger application breaking your application since logging is so important
        /// </summary>
        public static bool IsFailSafeLoggingEnabled { get; set; }

        /// <summary>
        /// Find the class where the logging occurs (slow); 
        /// </summary>
        public static bool GetCallingMethodDetails { get; set; }

        /// <summary>
        /// Get CLR verison, User Information and process name (slow the first time) 
        /// </summary>
        public static bool GetEnvironmentInfo { get; set; }

        /// <summary>
        /// Background mode will not send something to the log until this buffer is reached or the applciation exits
        /// If set to 0 a message will be sent right away
        /// </summary>
        public static int DefaultBufferSize { get; set; }

        /// <summary>
        /// How many times will a duplicate message be logged before skipped (performance) 
        /// </summary>
        public static int MaxDuplicates { get; set; }

        /// <summary>
        /// How many stack frames to skip when looking for the caller
        /// </summary>
        public static int SkipFrames { get; set; }

        /// <summary>
        /// Appdomain name to override, useful for IIS
        /// </summary>
        public static string OverrideCurrentAppDomain { get; set; }
    }
}
