namespace TortaliaSoftware.NinjaWinRTDatabase.Attributes
{
    using System;

    /// <summary>
    /// This attribute defines a default value for a property
    /// Example [DefaultValue("Hello")]
    /// Example [DefaultValue(7)]
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DefaultValueAttribute : Attribute
    {
        #region Private fields
        private readonly object defaultValue;
        #endregion

        #region Constructor
        /// <summary>
        /// Attribute arguments must be compile-time constants, typeof expressions or arrays of
        /// these, so the default is limited to such values.
        /// </summary>
        public DefaultValueAttribute(Object value)
        {
            // Null is kept as given, so a null default cannot be told apart from an explicit null.
            this.defaultValue = value;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// The default value.
        /// </summary>
        public Object DefaultValue
        {
            get
            {
                return this.defaultValue;
            }
        }
        #endregion
    }
}
