using System.Configuration;

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// Allows you to create a collection of default configuration elements
    /// </summary>
    [ConfigurationCollection(typeof(DefaultConfigurationElement), CollectionType = ConfigurationElementCollectionType.BasicMap, AddItemName = "Default")]
    public class DefaultConfigurationElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Add a new element to the configuration
        /// </summary>
        /// <param name="element"></param>
        public void Add(DefaultConfigurationElement element)
        {
            // Element is stored under its Name, as returned by GetElementKey.
            BaseAdd(element);
        }

        /// <summary>
        /// Get a default configured element by name or null if it does not exist
        /// </summary>
        /// <param name="elementName"></param>
        /// <returns></returns>
        public DefaultConfigurationElement GetElementByName(string elementName)
        {
            // The as cast yields null when no element has this name.
            return BaseGet(elementName) as DefaultConfigurationElement;
        }

        /// <summary>
        /// Remove an element from the collection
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
            return new DefaultConfigurationElement();
        }

        /// <summary>
        /// Get element key
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            // Name is the map key, so lookups and removals go by the name attribute.
            return ((DefaultConfigurationElement)(element)).Name;
        }

        /// <summary>
        /// The name of this node
        /// </summary>
        protected override string ElementName => "Default";

        /// <summary>
        /// Collection type (BasicMap)
        /// </summary>
        public override ConfigurationElementCollectionType CollectionType => ConfigurationElementCollectionType.BasicMap;
    }
}
