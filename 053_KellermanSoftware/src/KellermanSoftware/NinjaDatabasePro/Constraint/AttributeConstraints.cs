using System;
using KellermanSoftware.NinjaDatabasePro;

namespace KellermanSoftware.NinjaDatabasePro.Constraint
{
    /// <summary>
    /// When used with NinjaDbPro, makes the attributed object property required (Cannot be null or the default value)
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class RequiredAttribute : System.Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RequiredAttribute()
        {

        }
    }

    /// <summary>
    /// When used with NinjaDbPro, makes the attributed object property not nullable
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class NotNullAttribute : System.Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public NotNullAttribute()
        {

        }
    }

    /// <summary>
    /// When used with NinjaDbPro, sets the maximum length for a string type
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class MaxLengthAttribute : System.Attribute
    {
        /// <summary>
        /// Only read for string properties; on other types the attribute is ignored.
        /// </summary>
        private int _MaxLength;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="maxLength">The maximum allowed length</param>
        public MaxLengthAttribute(int maxLength)
        {
            // The value is stored as given; zero or a negative limit is not rejected, so with zero
            // any non-empty string fails the length check.
            _MaxLength = maxLength;
        }

        /// <summary>
        /// Maximum allowed length for a string type
        /// </summary>
        public int MaxLength
        {
            get
            {
                return _MaxLength;
            }
        }
    }

    /// <summary>
    /// When used with NinjaDbPro, sets a default value for the attributed object property
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class DefaultValueAttribute : System.Attribute
    {
        /// <summary>
        /// May be null when declared that way.
        /// </summary>
        private readonly object _DefaultValue;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">The default value to set</param>
        public DefaultValueAttribute(object value)
        {
            // The value keeps its declared type; when it differs from the property type it is
            // converted at the time defaults are applied, not here.
            _DefaultValue = value;
        }

        /// <summary>
        /// The default value of the attributed object property
        /// </summary>
        public object DefaultValue
        {
            get
            {
                return _DefaultValue;
            }
        }
    }

    /// <summary>
    /// Sets a friendly caption to use with a form
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class CaptionAttribute : System.Attribute
    {
        private readonly string _Caption;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">Friendly caption to use with a form</param>
        public CaptionAttribute(string value)
        {
            // A null or empty caption is kept as given and would appear as such in messages, since
            // a caption entry always wins over the property name.
            _Caption = value;
        }

        /// <summary>
        /// Caption to use with a form
        /// </summary>
        public string Caption
        {
            get
            {
                return _Caption;
            }
        }
    }
}
