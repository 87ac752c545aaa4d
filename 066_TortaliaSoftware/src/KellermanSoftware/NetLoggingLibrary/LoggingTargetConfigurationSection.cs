using System.Configuration;

namespace KellermanSoftware.NetLoggingLibrary;

/// <summary>
/// The LoggingTargets section of the application configuration file: one element per target
/// </summary>
public class LoggingTargetConfigurationSection : ConfigurationSection
{
    /// <summary>
    /// Static constructor that sets up the properties for the section
    /// </summary>
    static LoggingTargetConfigurationSection()
    {
        _targetElements = new ConfigurationProperty(null, typeof(TargetConfigurationElementCollection), null, ConfigurationPropertyOptions.IsDefaultCollection);
        _properties = new ConfigurationPropertyCollection { _targetElements };
    }

    /// <summary>
    /// Retrieve the collection of properties for this section
    /// </summary>
    protected override ConfigurationPropertyCollection Properties
    {
        get { return _properties; }
    }

    /// <summary>
    /// Retrieve the target elements for this section
    /// </summary>
    public TargetConfigurationElementCollection Targets
    {
        get { return (TargetConfigurationElementCollection)base[_targetElements]; }
    }

    private static readonly ConfigurationProperty _targetElements;
    private static readonly ConfigurationPropertyCollection _properties;
}
