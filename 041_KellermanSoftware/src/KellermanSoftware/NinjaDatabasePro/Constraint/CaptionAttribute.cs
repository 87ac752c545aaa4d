using System;

namespace KellermanSoftware.NinjaDatabasePro.Constraint
{
    /// <summary>
    /// Decorate a public property to indicate a caption.  Defaults to the property name
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CaptionAttribute : Attribute
    {
        //Constructor
        public CaptionAttribute(string value)
        {
            // Stored as given; no null or empty check is made here.
            Caption = value;
        }

        public string Caption { get; }

    }
}
