using System.Configuration;

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// Used for setting default values for new Logger instances
    /// </summary>
    public class DefaultConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// The name of the logger to create
        /// </summary>
        [ConfigurationProperty("name")]
        public string Name
        {
            // The name is the key DefaultConfigurationElementCollection uses to find this element,
            // so each Default entry in a section needs its own name.
            get => this["name"].ToString();
            set => this["name"] = value;
        }

        /// <summary>
        /// The default logging mode
        /// </summary>
        [ConfigurationProperty("defaultLoggingMode")]
        public LoggingMode DefaultLoggingMode
        {
            // The configuration system turns the attribute text into the enum by member name, e.g.
            // defaultLoggingMode="Synchronous".
            get => (LoggingMode)this["defaultLoggingMode"];
            set => this["defaultLoggingMode"] = value;
        }

        /// <summary>
        /// The default message format
        /// </summary>
        [ConfigurationProperty("defaultMessageFormat")]
        public string DefaultMessageFormat
        {
            // Placeholders such as %LogTime% and %Message% are written as they stand; see
            // Defaults.DefaultMessageFormat for the full library default.
            get => this["defaultMessageFormat"].ToString();
            set => this["defaultMessageFormat"] = value;
        }

        /// <summary>
        /// The default maximum log entries 
        /// </summary>
        [ConfigurationProperty("defaultMaxLogEntries")]
        public int DefaultMaxLogEntries
        {
            // The attribute text is converted to int when the section is read, so this cast only
            // unboxes; text that is not a number fails at read time, not here.
            get => (int)this["defaultMaxLogEntries"];
            set => this["defaultMaxLogEntries"] = value;
        }

        /// <summary>
        /// The default style for file rolling
        /// </summary>
        [ConfigurationProperty("defaultFileRollingStyle")]
        public RollingStyle DefaultFileRollingStyle
        {
            // Enum attribute, written by member name, e.g.
            // defaultFileRollingStyle="DiscardMaxLogEntries".
            get => (RollingStyle)this["defaultFileRollingStyle"];
            set => this["defaultFileRollingStyle"] = value;
        }

        /// <summary>
        /// Defaults only apply to RollingStyle.Date
        /// What unit of time should elapse before the FileStream is closed and a new one is opened?
        /// I.e. time delta in which to create a new file
        /// </summary>
        [ConfigurationProperty("defaultRollingTimePeriod")]
        public RollingTimePeriod DefaultRollingTimePeriod
        {
            // Only matters when the rolling style is RollingStyle.Date; with other styles the
            // value is kept but not used for rolling.
            get => (RollingTimePeriod)this["defaultRollingTimePeriod"];
            set => this["defaultRollingTimePeriod"] = value;
        }

        /// <summary>
        /// The default maximum number of old archive files to keep on disk
        /// when using the RollingStyle rolling style.
        /// </summary>
        [ConfigurationProperty("defaultFileRollingMaxArchiveFiles")]
        public int DefaultFileRollingMaxArchiveFiles
        {
            // Library default is 7 archive files.
            get => (int)this["defaultFileRollingMaxArchiveFiles"];
            set => this["defaultFileRollingMaxArchiveFiles"] = value;
        }

        /// <summary>
        /// The default date format 
        /// </summary>
        [ConfigurationProperty("defaultDateFormat")]
        public string DefaultDateFormat
        {
            // .NET custom date format string; the library default "yyyy-MM-dd HH:mm:ss,fff" gives
            // milliseconds after a comma.
            get => this["defaultDateFormat"].ToString();
            set => this["defaultDateFormat"] = value;
        }

        /// <summary>
        /// By default Debug enabled
        /// </summary>
        [ConfigurationProperty("isDebugEnabled")]
        public bool IsDebugEnabled
        {
            get => (bool)this["isDebugEnabled"];
            set => this["isDebugEnabled"] = value;
        }

        /// <summary>
        /// Default Info enabled
        /// </summary>
        [ConfigurationProperty("isInfoEnabled")]
        public bool IsInfoEnabled
        {
            get => (bool)this["isInfoEnabled"];
            set => this["isInfoEnabled"] = value;
        }

        /// <summary>
        /// Default Warn enabled
        /// </summary>
        [ConfigurationProperty("isWarnEnabled")]
        public bool IsWarnEnabled
        {
            get => (bool)this["isWarnEnabled"];
            set => this["isWarnEnabled"] = value;
        }

        /// <summary>
        /// Default Error enabled
        /// </summary>
        [ConfigurationProperty("isErrorEnabled")]
        public bool IsErrorEnabled
        {
            get => (bool)this["isErrorEnabled"];
            set => this["isErrorEnabled"] = value;
        }

        /// <summary>
        /// Default Fatal enabled
        /// </summary>
        [ConfigurationProperty("isFatalEnabled")]
        public bool IsFatalEnabled
        {
            get => (bool)this["isFatalEnabled"];
            set => this["isFatalEnabled"] = value;
        }

        /// <summary>
        /// Default ignore duplicates
        /// </summary>
        [ConfigurationProperty("ignoreDuplicates")]
        public bool IgnoreDuplicates
        {
            get => (bool)this["ignoreDuplicates"];
            set => this["ignoreDuplicates"] = value;
        }

        /// <summary>
        /// Default stack inactivity timeout in seconds
        /// </summary>
        [ConfigurationProperty("stackInactivityTimeout")]
        public int StackInactivityTimeout
        {
            // In seconds: the library default of 180 is three minutes of inactivity.
            get => (int)this["stackInactivityTimeout"];
            set => this["stackInactivityTimeout"] = value;
        }

        /// <summary>
        /// Default auto increase level
        /// </summary>
        [ConfigurationProperty("autoIncreaseLevel")]
        public bool AutoIncreaseLevel
        {
            get => (bool)this["autoIncreaseLevel"];
            set => this["autoIncreaseLevel"] = value;
        }

        /// <summary>
        /// Default failsafe logging - so errors in logging don't cause application to go down
        /// </summary>
        [ConfigurationProperty("isFailSafeLoggingEnabled")]
        public bool IsFailSafeLoggingEnabled
        {
            get => (bool)this["isFailSafeLoggingEnabled"];
            set => this["isFailSafeLoggingEnabled"] = value;
        }

        /// <summary>
        /// Get Calling method details
        /// </summary>
        [ConfigurationProperty("callingMethodDetails")]
        public bool CallingMethodDetails
        {
            // Maps to Defaults.GetCallingMethodDetails; the names differ, so keep both in mind
            // when renaming either one.
            get => (bool)this["callingMethodDetails"];
            set => this["callingMethodDetails"] = value;
        }

        /// <summary>
        /// Get Environment info
        /// </summary>
        [ConfigurationProperty("environmentInfo")]
        public bool EnvironmentInfo
        {
            // Maps to Defaults.GetEnvironmentInfo despite the shorter name.
            get => (bool)this["environmentInfo"];
            set => this["environmentInfo"] = value;
        }

        /// <summary>
        /// Default buffer size
        /// </summary>
        [ConfigurationProperty("defaultBufferSize")]
        public int DefaultBufferSize
        {
            // Library default is 100; Defaults documents 0 as sending each message right away.
            get => (int)this["defaultBufferSize"];
            set => this["defaultBufferSize"] = value;
        }

        /// <summary>
        /// Default maximum duplicates if in background logging mode (set to 0 for unlimited)
        /// </summary>
        [ConfigurationProperty("maxDuplicates")]
        public int MaxDuplicates
        {
            // 0 means unlimited; the library default is 10.
            get => (int)this["maxDuplicates"];
            set => this["maxDuplicates"] = value;
        }

        /// <summary>
        /// Skip frames (if you write a wrapper around the library you will need to skip an extra stack frame)
        /// </summary>
        [ConfigurationProperty("skipFrames")]
        public int SkipFrames
        {
            // Library default is 1; a wrapper adds one more frame, making 2.
            get => (int)this["skipFrames"];
            set => this["skipFrames"] = value;
        }

        /// <summary>
        /// Overrides logging on the current application domain. Useful if you are running in IIS and your
        /// IIS user cannot access the registry which the library uses for logging configuration.
        /// </summary>
        [ConfigurationProperty("overrideCurrentAppDomain")]
        public string OverrideCurrentAppDomain
        {
            // Plain string attribute; the library default is string.Empty.
            get => this["overrideCurrentAppDomain"].ToString();
			set => this["overrideCurrentAppDomain"] = value;
		}
	}
}
