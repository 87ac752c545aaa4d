/*
 * Property attribute that stores a maximum string length given at construction; this class only
 * keeps the value and exposes it.
 */
using System;

namespace TortaliaSoftware.NinjaDatabasePro.Constraint
{
    /// <summary>
    /// Maximum string length
    /// </summary>   
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class MaxLengthAttribute : Attribute   
    {
        readonly int m_maxLength;

        public MaxLengthAttribute(int maxLength)
        {
            m_maxLength = maxLength;
        }

        public int MaxLength { get { return m_maxLength; } }

    }  
}
