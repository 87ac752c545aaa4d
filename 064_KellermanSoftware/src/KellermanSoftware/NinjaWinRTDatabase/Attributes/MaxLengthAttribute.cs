using System;

namespace KellermanSoftware.NinjaWinRTDatabase.Attributes
{
    /// <summary>
    /// Set the maximum field length for a property.
    /// </summary>
    /// <remarks>
    /// Example
    /// 
    /// public class ContactInfo
    /// {
    ///     [MaxLength(20)]
    ///     public string FirstName { get; set; }
    /// 
    ///     [MaxLength(40)]
    ///     public string LastName { get; set; }
    /// 
    ///     public int Age { get; set; }
    /// }
    /// </remarks>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed partial class MaxLengthAttribute : Attribute
    {
        /// <summary>
        /// Maximum length for string and array fields
        /// </summary>
        public int MaxLength
        {
            get { return m_maxLength; }
        }

        /// <summary>
        /// Readonly so the limit cannot change after the attribute is built.
        /// </summary>
        private readonly int m_maxLength;

        /// <summary>
        /// Attribute for setting the maximum length for string fields
        /// </summary>
        /// <param name="maxLength">Maximum length for string fields</param>
        public MaxLengthAttribute(int maxLength)
        {
            // The value is stored exactly as given; zero or negative lengths are not rejected
            // here, so any range check belongs to the code that reads the attribute.
            m_maxLength = maxLength;
        }
    }
}
