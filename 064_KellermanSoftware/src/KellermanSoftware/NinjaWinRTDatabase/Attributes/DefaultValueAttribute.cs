using System;

namespace KellermanSoftware.NinjaWinRTDatabase.Attributes
{
    /// <summary>
    /// Provides support for default values.  This value will be used as the default value in a grid.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed partial class DefaultValueAttribute : Attribute
    {
        /// <summary>
        /// A default value for a property
        /// </summary>
        /// <param name="value">Value to use as the default (again no verification is done)</param>
        public DefaultValueAttribute(object value)
        {
            // No check is made that the value matches the property's type, so a mismatch only
            // shows up where the grid uses it. It must be a constant expression, as attribute
            // arguments require.
            DefaultValue = value;
        }

        /// <summary>
        /// The default value for the property
        /// </summary>
        public object DefaultValue { get; private set; }
    }
}
