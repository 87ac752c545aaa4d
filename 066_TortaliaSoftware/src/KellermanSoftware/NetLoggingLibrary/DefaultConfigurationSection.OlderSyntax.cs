using System.Configuration;

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// Default configuration section you would place in your XML file - Overrides library defaults
    /// 
    /// Example:
    /// 
    ///  <code>
    ///  <configuration>
    ///
    ///        <configSections>
    ///                <section name="DefaultConfiguration" type="KellermanSoftware.NetLoggingLibrary.DefaultConfigurationSection" />
    ///        </configSections>
    ///    
    ///    <DefaultConfiguration>
    ///        <Default name="MyLogger"
    ///                 defaultLoggingMode="Synchronous"
    ///                 defaultMessageFormat="%Indent%[%LogTime%] %Message%, Last Milliseconds: %TotalMilliseconds% [%LogLevel%] Machine: %MachineName% User: %UserName% Process: %ProcessName% CallingMethod: %CallingMethod% LineNumber: %LineNumber% %Additional%%NewLine%"
    ///                 defaultMaxLogEntries="10000"
    ///                 defaultFileRollingStyle="DiscardMaxLogEntries"
    ///                 defaultDateFormat="yyyy-MM-dd HH:mm:ss,fff"
    ///                 defaultFileRollingMaxArchiveFiles="7"
    ///                 defaultRollingTimePeriod="Daily"
    ///                 isDebugEnabled="true"
    ///                 isInfoEnabled="true"
    ///                 isWarnEnabled="true"
    ///                 isErrorEnabled="true"
    ///                 isFatalEnabled="true"
    ///                 ignoreDuplicates="false"
    ///                 stackInactivityTimeout="180"
    ///                 autoIncreaseLevel="false"
    ///                 isFailSafeLoggingEnabled="true"
    ///                 defaultBufferSize="100"
    ///                 overrideCurrentAppDomain="" />
    ///    </DefaultConfiguration>
    ///
    /// </configuration>
    /// </code>
    /// </summary>
    public class DefaultConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// A null name together with IsDefaultCollection lets Default elements sit straight under
        /// the section tag, with no wrapping collection element.
        /// </summary>
        private static readonly ConfigurationProperty _defaultElements = new ConfigurationProperty(
            null, // No name 
            typeof(DefaultConfigurationElementCollection), null, ConfigurationPropertyOptions.IsDefaultCollection);

        /// <summary>
        /// Static, so the property set is built once and shared by every section instance the
        /// configuration system creates.
        /// </summary>
        private static readonly ConfigurationPropertyCollection _properties = new ConfigurationPropertyCollection { _defaultElements };

        /// <summary>
        /// Represents the section properties
        /// </summary>
        protected override ConfigurationPropertyCollection Properties => _properties;

        /// <summary>
        /// Get the default element collection
        /// </summary>
        public DefaultConfigurationElementCollection Defaults => (DefaultConfigurationElementCollection)base[_defaultElements];
    }
}
