using System;
using System.Collections.Generic;
using KellermanSoftware.NetLoggingLibrary.Targets;

#nullable enable

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// Class used for storing logging configuration to Flatfile or Database
    /// </summary>
    [Serializable]
    public class Configuration
    {
        /// <summary>
        /// Every property except Targets reads and writes members of Defaults rather than state
        /// held by this object. Setting a value on any Configuration therefore changes it for the
        /// whole process and for every other Configuration instance.
        /// </summary>
        public Configuration()
        {
            // Targets starts as an empty list rather than null, so callers can add destinations
            // straight after construction. It is the only value this instance keeps for itself,
            // and the setter still lets a caller replace it with any list.
            Targets = new List<BaseTarget>();
        }

        #region Public Properties
        /// <summary>
        /// Gets or sets the number of frames to skip when using the LogMethodCallType.LogDetailedMethodCall method
        /// </summary>
        public int SkipFrames
        {
            // None of the forwarding properties check their input. Zero, negative or otherwise
            // out-of-range numbers go into Defaults as given.
            get { return Defaults.SkipFrames; }
            set { Defaults.SkipFrames = value; }
        }

        /// <summary>
        /// Gets or sets the default maximum number of log entries before cleanup occurs
        /// </summary>
        public int DefaultMaxLogEntries
        {
            get { return Defaults.DefaultMaxLogEntries; }
            set { Defaults.DefaultMaxLogEntries = value; }
        }

        /// <summary>
        /// Gets or sets the default string to apply in string.Format() when writing messages
        /// </summary>
        public string DefaultMessageFormat
        {
            // A getter reports whatever Defaults holds when it is read, not what was set through
            // this object. If other code changes Defaults after this Configuration was filled in,
            // the new value is what shows up here.
            get { return Defaults.DefaultMessageFormat; }
            set { Defaults.DefaultMessageFormat = value; }
        }

        /// <summary>
        /// Gets or sets the file rolling style for log files
        /// </summary>
        public RollingStyle DefaultFileRollingStyle
        {
            get { return Defaults.DefaultFileRollingStyle; }
            set { Defaults.DefaultFileRollingStyle = value; }
        }

        /// <summary>
        /// Gets or sets the rolling time period for log files
        /// </summary>
        public RollingTimePeriod DefaultRollingTimePeriod
        {
            get { return Defaults.DefaultRollingTimePeriod; }
            set { Defaults.DefaultRollingTimePeriod = value; }
        }

        /// <summary>
        /// Gets or sets the maximum number of archived files allowed for log files
        /// </summary>
        public int DefaultFileRollingMaxArchiveFiles
        {
            get { return Defaults.DefaultFileRollingMaxArchiveFiles; }
            set { Defaults.DefaultFileRollingMaxArchiveFiles = value; }
        }

        /// <summary>
        /// Gets or sets the default DateTime format to use when writing to text.
        /// </summary>
        /// <value>The default DateTime format to use when writing to text.</value>
        public string DefaultDateFormat
        {
            get { return Defaults.DefaultDateFormat; }
            set { Defaults.DefaultDateFormat = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Debug events are logged
        /// </summary>
        public bool IsDebugEnabled
        {
            get { return Defaults.IsDebugEnabled; }
            set { Defaults.IsDebugEnabled = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Info events are logged
        /// </summary>
        public bool IsInfoEnabled
        {
            get { return Defaults.IsInfoEnabled; }
            set { Defaults.IsInfoEnabled = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Warn events are logged
        /// </summary>
        public bool IsWarnEnabled
        {
            get { return Defaults.IsWarnEnabled; }
            set { Defaults.IsWarnEnabled = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Error events are logged
        /// </summary>
        public bool IsErrorEnabled
        {
            get { return Defaults.IsErrorEnabled; }
            set { Defaults.IsErrorEnabled = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Fatal events are logged
        /// </summary>
        public bool IsFatalEnabled
        {
            get { return Defaults.IsFatalEnabled; }
            set { Defaults.IsFatalEnabled = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether duplicate messages are ignored.  Used in conjuction with MaxDuplicates
        /// </summary>
        public bool IgnoreDuplicates
        {
            // The duplicate setting and MaxDuplicates both live in Defaults, so changing either
            // one through any Configuration changes duplicate handling wherever those defaults are
            // read.
            get { return Defaults.IgnoreDuplicates; }
            set { Defaults.IgnoreDuplicates = value; }
        }

        /// <summary>
        /// Gets or sets the number of seconds of inactivity before the stack is reset
        /// </summary>
        public int StackInactivityTimeout
        {
            get { return Defaults.StackInactivityTimeout; }
            set { Defaults.StackInactivityTimeout = value; }
        }

        /// <summary>
        /// Gets or sets a value whether to increase the stack level on LogMethodCallType.MethodCallStart or decrease the stack level on report
        /// </summary>
        public bool AutoIncreaseLevel
        {
            get { return Defaults.AutoIncreaseLevel; }
            set { Defaults.AutoIncreaseLevel = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether fail safe logging is enabled
        /// </summary>
        public bool IsFailSafeLoggingEnabled
        {
            get { return Defaults.IsFailSafeLoggingEnabled; }
            set { Defaults.IsFailSafeLoggingEnabled = value; }
        }


        /// <summary>
        /// Gets or sets the mode for the logger
        /// </summary>
        public LoggingMode DefaultLoggingMode
        {
            get { return Defaults.DefaultLoggingMode; }
            set { Defaults.DefaultLoggingMode = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to get parmeter information from calling method
        /// </summary>
        public bool GetCallingMethodDetails
        {
            get { return Defaults.GetCallingMethodDetails; }
            set { Defaults.GetCallingMethodDetails = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to get environment information (Machine Name, IP Address etc.)
        /// </summary>
        public bool GetEnvironmentInfo
        {
            get { return Defaults.GetEnvironmentInfo; }
            set { Defaults.GetEnvironmentInfo = value; }
        }

        /// <summary>
        /// Gets or sets the default buffer size used by the logger
        /// </summary>
        public int DefaultBufferSize
        {
            get { return Defaults.DefaultBufferSize; }
            set { Defaults.DefaultBufferSize = value; }
        }

        /// <summary>
        /// Gets or sets the maximum number of duplicate messages before we start ignoring them.
        /// </summary>
        public int MaxDuplicates
        {
            get { return Defaults.MaxDuplicates; }
            set { Defaults.MaxDuplicates = value; }
        }

        /// <summary>
        /// Gets or sets the value used in place of the current app domain
        /// </summary>
        public string OverrideCurrentAppDomain
        {
            get { return Defaults.OverrideCurrentAppDomain; }
            // Nothing here rejects null or empty text. Whatever is assigned is passed to Defaults
            // unchanged, as with the other string properties.
            set { Defaults.OverrideCurrentAppDomain = value;}
        }

        /// <summary>
        /// Gets or sets the logging targets
        /// </summary>
        public List<BaseTarget> Targets { get; set; }
        #endregion
    }
}
