/*
 * Attribute that sets the maximum length of a string property; the validator reports any value
 * whose text is longer than MaxLength.
 */
using System;

namespace TortaliaSoftware.NinjaDatabasePro.Constraint
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class MaxLengthAttribute : Attribute
    {
        private int maxLength;

        public MaxLengthAttribute(int maxLength)
        {
            this.maxLength = maxLength;
        }

        public int MaxLength
        {
            get
            {
                return this.maxLength;
            }
        }
    }
}
