using System;

namespace KellermanSoftware.NinjaDatabasePro.Constraint
{
    /// <summary>
    /// An attribute that indicates the maximum length of a string stored.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class MaxLengthAttribute : Attribute
    {
        #region Private Fields

        /// <summary>
        /// The maximum length of characters that can be stored for this field
        /// </summary>
        private readonly int _maxLength;

        #endregion

        #region Constructors

        /// <summary>
        /// Create a max length attribute to restrict the length of the string stored.
        /// </summary>
        /// <param name="maxLength"></param>
        public MaxLengthAttribute(int maxLength)
        {
            // The value is stored as given; no check rejects zero or negative lengths.
            _maxLength = maxLength;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the maximum length that can be stored.
        /// </summary>
        public int MaxLength
        {
            // Read through reflection when a property carrying this attribute is validated; only
            // one is allowed per property.
            get { return _maxLength; }
        } 

        #endregion
    }
}
