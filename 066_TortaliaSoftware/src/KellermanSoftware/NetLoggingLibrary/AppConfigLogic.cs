/*
 * Saves logging settings to .NET configuration files and loads them back. The global defaults go
 * in a "Default" section and each logging target goes in a "LoggingTargets" section. Every read
 * and save goes through one cached Configuration object from CurrentConfiguration, so setting that
 * property or ExternalConfigurationFilePath before first use decides which file is read and
 * written. Saving copies defaults field by field and copies targets by reflection over matching
 * property names. Loading reverses this, creating each target from its element name. A full save
 * removes all existing target elements first, so the file matches the current target list.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using KellermanSoftware.NetLoggingLibrary.Targets;

namespace KellermanSoftware.NetLoggingLibrary;

public class AppConfigLogic
{
    /// <summary>
    /// Cached configuration that every member reads through CurrentConfiguration; it stays null
    /// until the getter loads a file or the setter assigns one.
    /// </summary>
    private static System.Configuration.Configuration _config;

    /// <summary>
    /// An empty value means the executable's own config file. A value ending in ".config" is opened
    /// as that file directly. Any other value is treated as an executable path whose config file is
    /// opened.
    /// </summary>
    public static string ExternalConfigurationFilePath { get; set; }

    public static System.Configuration.Configuration CurrentConfiguration
    {
        get
        {
            // A file is loaded only when nothing is cached and InWinFormApplication returns true.
            // Otherwise the cached value is returned as is, even if it is null, so in other hosts
            // the setter must supply a configuration before any save or load method below is
            // called.
            if (_config == null && KellermanSoftware.Common.Util.InWinFormApplication())
            {
                if (string.IsNullOrEmpty(ExternalConfigurationFilePath))
                {
                    _config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                }
                else if (File.Exists(ExternalConfigurationFilePath))
                {
                    // For example, "logging.config" is mapped and opened directly, while
                    // "Tool.exe" goes to OpenExeConfiguration, which opens "Tool.exe.config".
                    if (ExternalConfigurationFilePath.EndsWith(".config"))
                    {
                        var fileMap = new ExeConfigurationFileMap
                        {
                            ExeConfigFilename = ExternalConfigurationFilePath
                        };
                        _config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                    }
                    else
                    {
                        _config = ConfigurationManager.OpenExeConfiguration(ExternalConfigurationFilePath);
                    }
                }
                else
                {
                    // This is reached only when a non-empty path names no existing file; since
                    // nothing is cached, the next access tries again.
                    throw new Exception("External configuration file not found.");
                }
            }

            return _config;
        }
        set
        {
            // Assigning null clears the cache, so the next get reloads from
            // ExternalConfigurationFilePath.
            _config = value;
        }
    }

    /// <summary>
    /// Saves the current configuration to app.config for logging
    /// </summary>
    public static void SaveConfiguration()
    {
        // The global defaults from Log.Config are written first, in their own "Default" section
        // and with a separate save, before the targets.
        var defaultSection = CreateDefaultConfigurationSection("Default");
        CreateDefaultConfigurationElement(defaultSection, Log.Config);
        SaveConfiguration(defaultSection, "Default");

        var section = CreateConfigurationSection("LoggingTargets");

        // Names are copied into a list first, so elements are not removed while the collection
        // itself is being enumerated.
        var targets = section.Targets.Cast<TargetConfigurationElement>()
            .Select(target => target.Name)
            .ToList();
            
        foreach (var target in targets)
        {
            section.Targets.RemoveElement(target);
        }

        // After the clear above, the section ends up holding exactly the targets now in
        // Log.Config, keyed by name.
        foreach (BaseTarget item in Log.Config.Targets)
        {
            CreateConfigurationElement(section, item);
        }

        SaveConfiguration(section, "LoggingTargets");
    }

    public static LoggingTargetConfigurationSection CreateConfigurationSection(string sectionName)
    {
        // This returns the section already registered in the loaded file, or a new detached one
        // that SaveConfiguration adds later. The cast fails if a section of another type is
        // registered under this name.
        var outputSection =
            (LoggingTargetConfigurationSection)CurrentConfiguration.Sections["LoggingTargets"];
        if (CurrentConfiguration.Sections["LoggingTargets"] == null)
        {
            outputSection = new LoggingTargetConfigurationSection();
        }

        return outputSection;
    }

    public static DefaultConfigurationSection CreateDefaultConfigurationSection(string sectionName)
    {
        // Same pattern as the targets section: reuse the registered "Default" section, or make a
        // detached one for SaveConfiguration to add.
        var outputSection =
            (DefaultConfigurationSection)CurrentConfiguration.Sections["Default"];
        if (CurrentConfiguration.Sections["Default"] == null)
        {
            outputSection = new DefaultConfigurationSection();
        }

        return outputSection;
    }

    /// <summary>
    /// Create a configuration element that can be persisted for logging
    /// </summary>
    /// <param name="section"></param>
    /// <param name="target"></param>
    public static void CreateConfigurationElement(LoggingTargetConfigurationSection section, BaseTarget target)
    {
        // Elements are keyed by target Name, so two targets with the same Name leave only the
        // later one in the section.
        if (section.Targets.GetElementByName(target.Name) != null)
        {
            section.Targets.RemoveElement(target.Name);
        }

        var element = BuildTargetConfigurationElement(target);
        section.Targets.Add(element);
    }

    /// <summary>
    /// Create a configuration element that can be persisted for logging
    /// </summary>
    /// <param name="section"></param>
    /// <param name="configuration"></param>
    public static void CreateDefaultConfigurationElement(DefaultConfigurationSection section,
        Configuration configuration)
    {
        // Only one defaults element exists, always named "Default", so each save replaces it.
        if (section.Defaults.GetElementByName("Default") != null)
        {
            section.Defaults.RemoveElement("Default");
        }

        var element = BuildDefaultConfigurationElement(configuration);
        section.Defaults.Add(element);
    }

    /// <summary>
    /// Saves the configuration section to the app.config
    /// </summary>
    /// <param name="section"></param>
    /// <param name="sectionName"></param>
    public static void SaveConfiguration(LoggingTargetConfigurationSection section, string sectionName)
    {
        // The section is added only when it is not registered yet; a section taken from the loaded
        // file already belongs to the configuration.
        if (CurrentConfiguration.Sections["LoggingTargets"] == null)
        {
            CurrentConfiguration.Sections.Add("LoggingTargets", section);
        }

        // Modified mode writes only changed content. RefreshSection makes the next
        // ConfigurationManager.GetSection call for this name re-read the file instead of using its
        // cached copy.
        CurrentConfiguration.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection(sectionName);
    }

    /// <summary>
    /// Saves the configuration section to the app.config
    /// </summary>
    /// <param name="section"></param>
    /// <param name="sectionName"></param>
    public static void SaveConfiguration(DefaultConfigurationSection section, string sectionName)
    {
        if (CurrentConfiguration.Sections["Default"] == null)
        {
            CurrentConfiguration.Sections.Add("Default", section);
        }

        CurrentConfiguration.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection(sectionName);
    }

    /// <summary>
    /// Creates a LoggingTargetConfigurationSection and saves it to the current configuration
    /// that can be persisted for logging
    /// </summary>
    /// <param name="configuration"></param>
    public static void SaveConfiguration(Configuration configuration)
    {
        // Works like the parameterless save, but writes the targets of the given configuration and
        // leaves the "Default" section untouched.
        LoggingTargetConfigurationSection section;
        if (CurrentConfiguration.Sections["LoggingTargets"] == null)
        {
            section = new LoggingTargetConfigurationSection();
            CurrentConfiguration.Sections.Add("LoggingTargets", section);
        }
        else
        {
            section = (LoggingTargetConfigurationSection)CurrentConfiguration.Sections["LoggingTargets"];
        }

        var targets = section.Targets.Cast<TargetConfigurationElement>()
            .Select(target => target.Name)
            .ToList();
            
        foreach (var target in targets)
        {
            section.Targets.RemoveElement(target);
        }

        foreach (BaseTarget item in configuration.Targets)
        {
            CreateConfigurationElement(section, item);
        }

        SaveConfiguration(section, "LoggingTargets");
    }

    /// <summary>
    /// Initializes the configuration settings from app.config
    /// </summary>
    /// <param name="section"></param>
    public static void InitializeConfigurationFromAppConfig(LoggingTargetConfigurationSection section)
    {
        // Loads the targets into the global Log.Config.
        InitializeConfigurationFromAppConfig(Log.Config, section);
    }

    /// <summary>
    /// Initializes the configuration settings from app.config
    /// </summary>
    /// <param name="configuration"></param>
    /// <param name="section"></param>
    public static void InitializeConfigurationFromAppConfig(Configuration configuration,
        DefaultConfigurationSection section)
    {
        // Each element overwrites every field, so if there are several elements the last one wins;
        // an empty section leaves the configuration unchanged.
        foreach (DefaultConfigurationElement item in section.Defaults)
        {
            configuration.AutoIncreaseLevel = item.AutoIncreaseLevel;
            configuration.GetCallingMethodDetails = item.CallingMethodDetails;
            configuration.DefaultBufferSize = item.DefaultBufferSize;
            configuration.DefaultDateFormat = item.DefaultDateFormat;
            configuration.DefaultFileRollingMaxArchiveFiles = item.DefaultFileRollingMaxArchiveFiles;
            configuration.DefaultFileRollingStyle = item.DefaultFileRollingStyle;
            configuration.DefaultLoggingMode = item.DefaultLoggingMode;
            configuration.DefaultMaxLogEntries = item.DefaultMaxLogEntries;
            configuration.DefaultMessageFormat = item.DefaultMessageFormat;
            configuration.DefaultRollingTimePeriod = item.DefaultRollingTimePeriod;
            configuration.GetEnvironmentInfo = item.EnvironmentInfo;
            configuration.IgnoreDuplicates = item.IgnoreDuplicates;
            configuration.IsFatalEnabled = item.IsFatalEnabled;
            configuration.IsDebugEnabled = item.IsDebugEnabled;
            configuration.IsErrorEnabled = item.IsErrorEnabled;
            configuration.IsFailSafeLoggingEnabled =
                item.IsFailSafeLoggingEnabled;
            configuration.IsInfoEnabled = item.IsInfoEnabled;
            configuration.IsWarnEnabled = item.IsWarnEnabled;
            configuration.MaxDuplicates = item.MaxDuplicates;
            configuration.SkipFrames = item.SkipFrames;
            configuration.StackInactivityTimeout =
                item.StackInactivityTimeout;
        }
    }

    /// <summary>
    /// Initializes the configuration settings from app.config
    /// </summary>
    /// <param name="configuration"></param>
    /// <param name="section"></param>
    public static void InitializeConfigurationFromAppConfig(Configuration configuration,
        LoggingTargetConfigurationSection section)
    {
        var targets = section.Targets;

        foreach (TargetConfigurationElement item in targets)
        {
            // The element name holds the target class name, optionally followed by a hyphen
            // suffix. For example, "FileTarget-Errors" becomes "FileTarget", which is then
            // resolved in the Targets namespace.
            var targetType = item.Name;

            if (targetType.Contains("-"))
            {
                targetType = targetType.Split('-')[0];
            }

            // Type.GetType without an assembly name searches only the calling assembly and the
            // core library. An unknown name gives null, and Activator.CreateInstance then throws.
            var baseTarget =
                (BaseTarget)Activator.CreateInstance(Type.GetType(
                    "KellermanSoftware.NetLoggingLibrary.Targets." + targetType));

            // Each element property is copied to the target property of the same name. Null values
            // are skipped so the target keeps its own default, and any property that throws on set
            // is passed over.
            foreach (var propSource in item.GetType().GetProperties())
            {
                PropertyInfo propDest = baseTarget.GetType().GetProperty(propSource.Name);
                try
                {
                    if (propDest != null && propSource.GetValue(item, null) != null)
                    {
                        propDest.SetValue(baseTarget, propSource.GetValue(item, null), null);
                    }
                }
                catch
                {
                    //Ignore this error as we can't set ReadOnly properties
                }
            }


            // New targets are appended to whatever the configuration already holds; existing
            // entries are not cleared.
            configuration.Targets.Add(baseTarget);
        }
    }

    /// <summary>
    /// Mirror of the load step: each target property is copied onto the element property of the
    /// same name, which is how target settings reach the file.
    /// </summary>
    private static TargetConfigurationElement BuildTargetConfigurationElement(BaseTarget target)
    {
        var configElement = new TargetConfigurationElement();

        foreach (var propSource in target.GetType().GetProperties())
        {
            PropertyInfo propDest = configElement.GetType().GetProperty(propSource.Name);
            // A value that is null or renders as an empty string is skipped, so the element keeps
            // its own default and nothing empty is written.
            if (propDest != null && propSource.GetValue(target, null) != null &&
                propSource.GetValue(target, null).ToString() != string.Empty)
            {
                propDest.SetValue(configElement, propSource.GetValue(target, null), null);
            }
        }

        return configElement;
    }

    private static DefaultConfigurationElement BuildDefaultConfigurationElement(Configuration configuration)
    {
        // Explicit field-by-field mapping that matches the load method, so a save followed by a
        // load gives back the same defaults. Name is fixed to "Default" so the next save can find
        // and replace this element.
        return new DefaultConfigurationElement
        {
            AutoIncreaseLevel = configuration.AutoIncreaseLevel,
            CallingMethodDetails = configuration.GetCallingMethodDetails,
            DefaultBufferSize = configuration.DefaultBufferSize,
            DefaultDateFormat = configuration.DefaultDateFormat,
            DefaultFileRollingMaxArchiveFiles = configuration.DefaultFileRollingMaxArchiveFiles,
            DefaultFileRollingStyle = configuration.DefaultFileRollingStyle,
            DefaultLoggingMode = configuration.DefaultLoggingMode,
            DefaultMaxLogEntries = configuration.DefaultMaxLogEntries,
            DefaultMessageFormat = configuration.DefaultMessageFormat,
            DefaultRollingTimePeriod = configuration.DefaultRollingTimePeriod,
            EnvironmentInfo = configuration.GetEnvironmentInfo,
            IgnoreDuplicates = configuration.IgnoreDuplicates,
            IsFatalEnabled = configuration.IsFatalEnabled,
            IsDebugEnabled = configuration.IsDebugEnabled,
            IsErrorEnabled = configuration.IsErrorEnabled,
            IsFailSafeLoggingEnabled = configuration.IsFailSafeLoggingEnabled,
            IsInfoEnabled = configuration.IsInfoEnabled,
            IsWarnEnabled = configuration.IsWarnEnabled,
            MaxDuplicates = configuration.MaxDuplicates,
            Name = "Default",
            SkipFrames = configuration.SkipFrames,
            StackInactivityTimeout = configuration.StackInactivityTimeout
        };
    }
}
