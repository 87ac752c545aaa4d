namespace KellermanSoftware.NinjaDatabasePro.Constraint
{
    using System;

    using KellermanSoftware.NinjaDatabasePro;

    /// <summary>
    /// Indicates a default value on a property
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DefaultValueAttribute : Attribute
    {
        /// <summary>
        /// Stored as object, so the value is not checked against the decorated property's type.
        /// </summary>
        private readonly object _defaultValue;

        /// <summary>
        /// Initializes a new instance of the KellermanSoftware.NinjaDatabasePro.Constraint.DefaultValueAttribute class.
        /// </summary>
        /// <param name="value">Default value</param>
        public DefaultValueAttribute(object value)
        {
            _defaultValue = value;
        }

        /// <summary>
        /// Default value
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
