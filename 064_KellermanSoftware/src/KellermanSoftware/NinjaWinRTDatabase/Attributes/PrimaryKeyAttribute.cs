/*
 * Argument-free marker attribute for properties, allowed once per property by the default
 * AttributeUsage settings. It also nests an internal holder for a count, a timestamp and a seed.
 */
using System;
namespace KellermanSoftware.NinjaWinRTDatabase.Attributes
{
    [System.AttributeUsageAttribute(System.AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : System.Attribute
    {
        public PrimaryKeyAttribute()
        {
        }
        /// <summary>
        /// The plain internal fields start at zero and have no locking or validation around them.
        /// </summary>
        internal sealed class PrimaryKeyState
        {
            internal int Count;
            internal long Timestamp;
            internal long Seed;
            internal PrimaryKeyState()
            {
            }
        }
    }
}
