using System;
// ReSharper disable once CheckNamespace
namespace KellermanSoftware.NetDataAccessLayer.Attributes
{
    /// <summary>
    /// This attribute is used to specify a defalt value for a property with a 
    /// table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DefaultValueAttribute : Attribute
    {
        private readonly object _defaultValue;

        /// <summary>
        /// Constructor
        /// </summary>
        public DefaultValueAttribute(object value)
        {
            // Attribute arguments must be constants, typeof or arrays, so this holds values such
            // as 0, "N/A" or a boxed enum. Code that also imports System.ComponentModel must
            // qualify this name.
            _defaultValue = value;
        }

        /// <summary>
        /// The property's default value
        /// </summary>
        public object DefaultValue
        {
            get
            {
                return _defaultValue;
            }
        }
    }
}
