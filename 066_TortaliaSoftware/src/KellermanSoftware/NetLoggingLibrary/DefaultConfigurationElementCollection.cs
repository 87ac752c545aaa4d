/*
 * Holds the section's `Default` elements as a BasicMap keyed by each element's Name, so entries
 * appear directly as `Default` tags and are looked up or removed by that name.
 */
using System.Configuration;

namespace KellermanSoftware.NetLoggingLibrary;

/// <summary>
/// Class to override default xml settings in the config section
/// </summary>
[ConfigurationCollection(typeof(DefaultConfigurationElement), CollectionType = ConfigurationElementCollectionType.BasicMap, AddItemName = "Default")]
public class DefaultConfigurationElementCollection : ConfigurationElementCollection
{
    /// <summary>
    /// Add a new default configuration element to the collection
    /// </summary>
    /// <param name="element"></param>
    public void Add(DefaultConfigurationElement element)
    {
        BaseAdd(element);
    }

    /// <summary>
    /// Retrieve a default configuration element by name
    /// </summary>
    /// <param name="elementName"></param>
    /// <returns></returns>
    public DefaultConfigurationElement GetElementByName(string elementName)
    {
        // BaseGet with a key returns null when no element has that name, so callers must check the
        // result.
        return (DefaultConfigurationElement)this.BaseGet(elementName);
    }

    /// <summary>
    /// Remove a configuration element from the collection by name
    /// </summary>
    /// <param name="elementName"></param>
    public void RemoveElement(string elementName)
    {
        BaseRemove(elementName);
    }

    /// <summary>
    /// Create a new element
    /// </summary>
    /// <returns></returns>
    protected override ConfigurationElement CreateNewElement()
    {
        // The configuration system calls this for each `Default` tag it reads and then fills the
        // new element's attributes.
        return new DefaultConfigurationElement();
    }

    /// <summary>
    /// Retrieve the element key
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    protected override object GetElementKey(ConfigurationElement element)
    {
        // Two elements with the same Name produce the same key and therefore collide in the map.
        return ((DefaultConfigurationElement)element).Name;
    }

    /// <summary>
    /// Retrieve the name of this element
    /// </summary>
    protected override string ElementName
    {
        get
        {
            // This must match AddItemName in the ConfigurationCollection attribute, because a
            // BasicMap collection recognizes this tag name as an item.
            return "Default";
        }
    }

    /// <summary>
    /// Retrieve the collection type
    /// </summary>
    public override ConfigurationElementCollectionType CollectionType
    {
        get
        {
            return ConfigurationElementCollectionType.BasicMap;
        }
    }
}
