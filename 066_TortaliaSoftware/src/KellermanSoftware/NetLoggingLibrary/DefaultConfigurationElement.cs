/*
 * Describes one `Default` element of the logging configuration section and exposes each XML
 * attribute as a typed property. Every property reads and writes the base ConfigurationElement
 * indexer under the same string its ConfigurationProperty attribute declares. For a property to
 * round-trip, the attribute name, the getter key and the setter key must stay identical. The
 * configuration system fills the values when the section is read and converts attribute text to
 * int, bool or enum types, and the getters unbox those values with a direct cast. The property
 * names parallel the static settings in Defaults, and Name is the key inside
 * DefaultConfigurationElementCollection.
 */
using System.Configuration;

namespace KellermanSoftware.NetLoggingLibrary;

/// <summary>
/// Override the default configuration settings from the xml section found in the application configuration file
/// </summary>
public class DefaultConfigurationElement : ConfigurationElement
{
    /// <summary>
    /// Name is the key returned by DefaultConfigurationElementCollection.GetElementKey, so
    /// GetElementByName and RemoveElement match against it.
    /// </summary>
    [ConfigurationProperty("name")]
    public string Name
    {
        get { return this["name"].ToString(); }
        set { this["name"] = value; }
    }

    /// <summary>
    /// This attribute is enum-typed: the configuration system converts the XML text to LoggingMode
    /// before the getter casts it back.
    /// </summary>
    [ConfigurationProperty("defaultLoggingMode")]
    public LoggingMode DefaultLoggingMode
    {
        get { return (LoggingMode)this["defaultLoggingMode"]; }
        set { this["defaultLoggingMode"] = value; }
    }

    [ConfigurationProperty("defaultMessageFormat")]
    public string DefaultMessageFormat
    {
        get { return this["defaultMessageFormat"].ToString(); }
        set { this["defaultMessageFormat"] = value; }
    }

    /// <summary>
    /// Integer attributes such as this one are stored boxed, so the getter's (int) cast relies on
    /// the configuration system having already parsed the text.
    /// </summary>
    [ConfigurationProperty("defaultMaxLogEntries")]
    public int DefaultMaxLogEntries
    {
        get { return (int)this["defaultMaxLogEntries"]; }
        set { this["defaultMaxLogEntries"] = value; }
    }

    [ConfigurationProperty("defaultFileRollingStyle")]
    public RollingStyle DefaultFileRollingStyle
    {
        get { return (RollingStyle)this["defaultFileRollingStyle"]; }
        set { this["defaultFileRollingStyle"] = value; }
    }

    [ConfigurationProperty("defaultRollingTimePeriod")]
    public RollingTimePeriod DefaultRollingTimePeriod
    {
        get { return (RollingTimePeriod)this["defaultRollingTimePeriod"]; }
        set { this["defaultRollingTimePeriod"] = value; }
    }

    [ConfigurationProperty("defaultFileRollingMaxArchiveFiles")]
    public int DefaultFileRollingMaxArchiveFiles
    {
        get { return (int)this["defaultFileRollingMaxArchiveFiles"]; }
        set { this["defaultFileRollingMaxArchiveFiles"] = value; }
    }

    [ConfigurationProperty("defaultDateFormat")]
    public string DefaultDateFormat
    {
        get { return this["defaultDateFormat"].ToString(); }
        set { this["defaultDateFormat"] = value; }
    }

    /// <summary>
    /// Each of the five level switches below toggles one logging level; in this class none of them
    /// depends on another.
    /// </summary>
    [ConfigurationProperty("isDebugEnabled")]
    public bool IsDebugEnabled
    {
        get { return (bool)this["isDebugEnabled"]; }
        set { this["isDebugEnabled"] = value; }
    }

    [ConfigurationProperty("isInfoEnabled")]
    public bool IsInfoEnabled
    {
        get { return (bool)this["isInfoEnabled"]; }
        set { this["isInfoEnabled"] = value; }
    }

    [ConfigurationProperty("isWarnEnabled")]
    public bool IsWarnEnabled
    {
        get { return (bool)this["isWarnEnabled"]; }
        set { this["isWarnEnabled"] = value; }
    }

    [ConfigurationProperty("isErrorEnabled")]
    public bool IsErrorEnabled
    {
        get { return (bool)this["isErrorEnabled"]; }
        set { this["isErrorEnabled"] = value; }
    }

    [ConfigurationProperty("isFatalEnabled")]
    public bool IsFatalEnabled
    {
        get { return (bool)this["isFatalEnabled"]; }
        set { this["isFatalEnabled"] = value; }
    }

    [ConfigurationProperty("ignoreDuplicates")]
    public bool IgnoreDuplicates
    {
        get { return (bool)this["ignoreDuplicates"]; }
        set { this["ignoreDuplicates"] = value; }
    }

    /// <summary>
    /// Parallels Defaults.StackInactivityTimeout, which is documented there in seconds, with -1
    /// switching the timer off.
    /// </summary>
    [ConfigurationProperty("stackInactivityTimeout")]
    public int StackInactivityTimeout
    {
        get { return (int)this["stackInactivityTimeout"]; }
        set { this["stackInactivityTimeout"] = value; }
    }

    [ConfigurationProperty("autoIncreaseLevel")]
    public bool AutoIncreaseLevel
    {
        get { return (bool)this["autoIncreaseLevel"]; }
        set { this["autoIncreaseLevel"] = value; }
    }

    [ConfigurationProperty("isFailSafeLoggingEnabled")]
    public bool IsFailSafeLoggingEnabled
    {
        get { return (bool)this["isFailSafeLoggingEnabled"]; }
        set { this["isFailSafeLoggingEnabled"] = value; }
    }

    /// <summary>
    /// These attribute names drop the Get prefix: callingMethodDetails and environmentInfo line up
    /// with Defaults.GetCallingMethodDetails and Defaults.GetEnvironmentInfo.
    /// </summary>
    [ConfigurationProperty("callingMethodDetails")]
    public bool CallingMethodDetails
    {
        get { return (bool)this["callingMethodDetails"]; }
        set { this["callingMethodDetails"] = value; }
    }

    [ConfigurationProperty("environmentInfo")]
    public bool EnvironmentInfo
    {
        get { return (bool)this["environmentInfo"]; }
        set { this["environmentInfo"] = value; }
    }

    [ConfigurationProperty("defaultBufferSize")]
    public int DefaultBufferSize
    {
        get { return (int)this["defaultBufferSize"]; }
        set { this["defaultBufferSize"] = value; }
    }

    [ConfigurationProperty("maxDuplicates")]
    public int MaxDuplicates
    {
        get { return (int)this["maxDuplicates"]; }
        set { this["maxDuplicates"] = value; }
    }

    /// <summary>
    /// Parallels Defaults.SkipFrames, which LogEntry adds to its frame index as SkipFrames minus 1,
    /// so a value of 1 skips no extra frames.
    /// </summary>
    [ConfigurationProperty("skipFrames")]
    public int SkipFrames
    {
        get { return (int)this["skipFrames"]; }
        set { this["skipFrames"] = value; }
    }

    /// <summary>
    /// Useful when you are connecting to another appdomain with NetRemoting and want 
    /// to set your own currentappdomain.
    /// </summary>
    [ConfigurationProperty("overrideCurrentAppDomain")]
    public string OverrideCurrentAppDomain
    {
        // Parallels Defaults.OverrideCurrentAppDomain; LogEntry uses that value in place of the
        // AppDomain friendly name only when it is non-empty.
        get { return this["overrideCurrentAppDomain"].ToString(); }
        set { this["overrideCurrentAppDomain"] = value; }
    }
}
