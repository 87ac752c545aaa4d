using System;
using System.IO;
using System.Xml.Serialization;
using KellermanSoftware.Common;

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// Builds a Configuration from Log.Config, the application config, or environment defaults, and
    /// handles XML serialization.
    /// </summary>
    public class ConfigurationLogic
    {
        internal const string CONFIG_FILE_NAME = "Log.Config";

        #region Load Configuration Logic
        /// <summary>
        ///     Check for log file, then web.config (or app.config), then .Net logic
        /// </summary>
        public Configuration LoadConfiguration()
        {
            // The order gives precedence: a Log.Config file beside the application wins over the
            // application config, which wins over the defaults.
            var log = LoadFromConfigFile();

            if (log != null)
                return log;

            if (AppConfigExists())
                return LoadConfigFromAppConfig();

            return LoadBasedOnWebVsDesktop();
        }
        
        /// <summary>
        ///     Loads the configuration from an existing log file
        /// </summary>
        /// <returns></returns>
        public Configuration LoadFromConfigFile()
        {
            var destination = Path.Combine(Util.GetCurrentDirectory(), CONFIG_FILE_NAME);

            // A file that exists but is malformed throws instead of falling back to the next
            // source.
            if (File.Exists(destination))
                return DeserializeFromXml<Configuration>(destination);

            return null;
        }

        /// <summary>
        ///     Load from App.Config
        /// </summary>
        private bool AppConfigExists()
        {
            // Any failure while reading the application config is treated as no section, so
            // loading falls back to the defaults.
            try
            {
                if (AppConfigLogic.CurrentConfiguration == null)
                    return false;

                return AppConfigLogic.CurrentConfiguration.Sections["LoggingTargets"] != null;
            }
            catch (Exception)
            {
               return false;
            }
        }

        /// <summary>
        ///     Loads the configuration from an App.Config file
        /// </summary>
        public Configuration LoadConfigFromAppConfig()
        {
            //Make sure we get a new updated config
            AppConfigLogic.CurrentConfiguration = null;

            var log = new Configuration();

            // Without a LoggingTargets section the result is an empty configuration with no
            // targets.
            if (!AppConfigExists())
                return log;

            // Defaults are applied first, so the LoggingTargets section overrides them.
            var defaults = AppConfigLogic.CreateDefaultConfigurationSection("Default");
            AppConfigLogic.InitializeConfigurationFromAppConfig(log, defaults);

            var targets = (LoggingTargetConfigurationSection)AppConfigLogic.CurrentConfiguration.Sections["LoggingTargets"];
            AppConfigLogic.InitializeConfigurationFromAppConfig(log, targets);
               
            return log;
        }

        /// <summary>
        ///     Loads the configuration based on if this is running in win or web mode
        /// </summary>
        public Configuration LoadBasedOnWebVsDesktop()
        {
            var log = new Configuration();
            var isDesktop = Util.InWinFormApplication();

            if (isDesktop)
            {
                // The file target is added only on Windows; the console target is always added on
                // the desktop.
                if (OperatingSystemHelper.IsWindows())
                    log.Targets.Add(new Targets.FileTarget());

                log.Targets.Add(new Targets.ConsoleTarget());
            }
            else
            {
                // Outside a desktop application the configuration stays without targets.
                Util.InWebService();
            }

            return log;
        }
        #endregion

        #region Serialization
        /// <summary>
        ///     Serialize an object to an XML string
        /// </summary>
        public static string SerializeToXmlString<T>(T value) where T : class
        {
            using (TextWriter stringWriter = new StringWriter())
            {
                var serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(stringWriter, value);

                return stringWriter.ToString();
            }
        }

        /// <summary>
        ///     Deserialize an object from an XML string
        /// </summary>
        public static T DeserializeFromXmlString<T>(string xmlString) where T : class
        {
            using (TextReader textReader = new StringReader(xmlString))
            {
                var serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(textReader);
            }
        }

        /// <summary>
        ///     Serializes a configuration to an XML file
        /// </summary>
        public static void SerializeToXml<T>(T value, string filePath) where T : class
        {
            // FileMode.Create overwrites any existing file. Path tags are expanded before the file
            // is opened.
            using (var stream = new FileStream(Util.ReplaceFilePathTags(filePath), FileMode.Create))
            {
                var serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(stream, value);
            }
        }

        /// <summary>
        ///     Deserializes a configuration from an XML file
        /// </summary>
        public static T DeserializeFromXml<T>(string filePath) where T : class
        {
            using (var sr = new StreamReader(Util.ReplaceFilePathTags(filePath)))
            {
                var serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(sr);
            }
        }
        #endregion
    }
}
