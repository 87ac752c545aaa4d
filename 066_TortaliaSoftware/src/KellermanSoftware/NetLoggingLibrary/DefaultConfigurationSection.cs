/*
 * Represents the configuration section that carries the Default elements, with a single unnamed
 * default collection as its only property.
 */
using System.Configuration;

namespace KellermanSoftware.NetLoggingLibrary;

/// <summary>
/// As an alternative to setting values in the code, specify defaults for the Log class in the application configuration file
/// </summary>
public class DefaultConfigurationSection : ConfigurationSection
{
    /// <summary>
    /// Static constructor that sets up the properties for the section
    /// </summary>
    static DefaultConfigurationSection()
    {
        // The null name together with IsDefaultCollection lets `Default` tags sit directly inside
        // the section element, with no wrapping collection tag.
        _defaultElements = new ConfigurationProperty(null, typeof(DefaultConfigurationElementCollection), null, ConfigurationPropertyOptions.IsDefaultCollection);
        _properties = new ConfigurationPropertyCollection { _defaultElements };
    }

    /// <summary>
    /// Retrieve the collection of properties for this section
    /// </summary>
    protected override ConfigurationPropertyCollection Properties
    {
        get { return _properties; }
    }

    /// <summary>
    /// Retrieve the default elements for this section
    /// </summary>
    public DefaultConfigurationElementCollection Defaults
    {
        // Looks up the collection through the same static property object that the static
        // constructor registered.
        get { return (DefaultConfigurationElementCollection)base[_defaultElements]; }
    }

    private static readonly ConfigurationProperty _defaultElements;
    private static readonly ConfigurationPropertyCollection _properties;
}
