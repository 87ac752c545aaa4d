/*
 * Attribute that gives a property a display caption, which constraint error messages show in place
 * of the property name.
 */
using System;

namespace TortaliaSoftware.NinjaDatabasePro.Constraint
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CaptionAttribute : Attribute
    {
        private readonly string C;

        public CaptionAttribute(string value)
        {
            C = value;
        }

        public string Caption
        {
            get
            {
                return C;
            }
        }
    }
}
