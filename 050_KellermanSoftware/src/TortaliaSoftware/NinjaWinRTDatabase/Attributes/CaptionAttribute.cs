namespace TortaliaSoftware.NinjaWinRTDatabase.Attributes
{
    using System;

    // All of these attributes are optional 

    /// <summary>
    /// Specify the caption name in this attribute  
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CaptionAttribute : Attribute
    {
        #region Private fields
        private readonly string value;
        #endregion

        #region Constructor
        /// <summary>
        /// The caption is stored exactly as given, and null or empty strings are accepted without
        /// any check.
        /// </summary>
        public CaptionAttribute(string value)
        {
            this.value = value;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// The caption attribute
        /// </summary>
        public String Caption
        {
            // Read-only; the value is fixed when the attribute is applied to the property.
            get
            {
                return this.value;
            }
        }
        #endregion
    }
}
