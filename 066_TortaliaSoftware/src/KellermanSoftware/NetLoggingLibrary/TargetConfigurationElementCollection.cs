/*
 * Maps each Target configuration element by its Name in a BasicMap collection. Adding, looking up
 * and removing by name go to the base collection. The attribute and overrides all use "Target", so
 * child elements with that tag are read instead of add/remove/clear tags.
 */
using System.Configuration;

namespace KellermanSoftware.NetLoggingLibrary
{
    [ConfigurationCollection(typeof(TargetConfigurationElement),
        CollectionType = ConfigurationElementCollectionType.BasicMap, AddItemName = "Target")]
    public class TargetConfigurationElementCollection : ConfigurationElementCollection
    {
        public void Add(TargetConfigurationElement element)
        {
            BaseAdd(element);
        }

        public TargetConfigurationElement GetElementByName(string elementName)
        {
            // BaseGet returns null when no element has this name.
            return (TargetConfigurationElement)BaseGet(elementName);
        }

        public void RemoveElement(string elementName)
        {
            BaseRemove(elementName);
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new TargetConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // This key is what GetElementByName and RemoveElement match against.
            return ((TargetConfigurationElement)element).Name;
        }

        protected override string ElementName
        {
            get { return "Target"; }
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }
    }
}
