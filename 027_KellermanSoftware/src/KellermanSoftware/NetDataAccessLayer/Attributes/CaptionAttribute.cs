using System;

// ReSharper disable once CheckNamespace
namespace KellermanSoftware.NetDataAccessLayer.Attributes
{
    //We could theoretically use any standard attribute (DisplayName, Description, etc) but 
    //they come with specific baggage so a specific one is generally better.

    /// <summary>
    /// Used to give the Column a Caption/Alias when returned in a DAL SELECT *.  This can aid 
    /// in writing superior code as a SELECT * with a Caption attribute will represent clearly
    /// what columns were provided.  A SELECT * without captions would be more confusing to
    /// automatically map.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CaptionAttribute : Attribute
    {
        private readonly string _caption;

        /// <summary>
        /// Constructor
        /// </summary>
        public CaptionAttribute(string caption)
        {
            // Stored as given; null or empty is not checked here, and the value cannot change
            // after construction.
            _caption = caption;
        }

        /// <summary>
        /// The text to be used for a column caption when returning SELECT *
        /// </summary>
        public string Caption
        {
            get
            {
                return _caption;
            }
        }
    }
}
