using System;

namespace KellermanSoftware.NinjaWinRTDatabase.Attributes
{
    /// <summary>
    /// override length for string
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class MaxLengthAttribute : Attribute
    {
        /// <summary>
        /// The constructor stores the value as given, with no range check, so zero or negative
        /// lengths are kept unchanged.
        /// </summary>
        private readonly int _MaxLength;

        /// <summary>
        /// max length constructor
        /// </summary>
        /// <param name="maxLength"></param>
        public MaxLengthAttribute(int maxLength)
        {
            _MaxLength = maxLength;
        }

        /// <summary>
        /// max length for this column
        /// </summary>
        public int MaxLength
        {
            // Read only, so the limit is fixed once the attribute is applied.
            get
            {
                return _MaxLength;
            }
        }
    }
}
