namespace KellermanSoftware.NinjaDatabasePro.Constraint
{
    using System;

    using KellermanSoftware.NinjaDatabasePro;

    /// <summary>
    /// Indicates the maximum length a property should be
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class MaxLengthAttribute : Attribute
    {
        /// <summary>
        /// Stored as given; zero and negative values are not rejected.
        /// </summary>
        private readonly int _maxLength;

        /// <summary>
        /// Initializes a new instance of the KellermanSoftware.NinjaDatabasePro.Constraint.MaxLengthAttribute class.
        /// </summary>
        /// <param name="maxLength">Maximum length a property should be</param>
        public MaxLengthAttribute(int maxLength)
        {
            _maxLength = maxLength;
        }

        /// <summary>
        /// Maximum length a property should be
        /// </summary>
        public int MaxLength
        {
            get
            {
                return _maxLength;
            }
        }
    }
}
