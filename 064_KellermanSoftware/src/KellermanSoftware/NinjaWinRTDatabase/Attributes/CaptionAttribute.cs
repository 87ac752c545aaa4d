using System;

namespace KellermanSoftware.NinjaWinRTDatabase.Attributes
{
    /// <summary>
    /// Caption shown in grid, all other methods will use the property name
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed partial class CaptionAttribute : Attribute
    {
        /// <summary>
        /// Caption shown in grid
        /// </summary>
        /// <param name="value">Caption to use</param>
        public CaptionAttribute(string value)
        {
            // The value is stored as given, so null or an empty string passes through unchanged.
            // AllowMultiple is false, so each property has at most one caption.
            Caption = value;
        }

        /// <summary>
        /// Caption shown in grid
        /// </summary>
        public string Caption { get; private set; }
    }
}
