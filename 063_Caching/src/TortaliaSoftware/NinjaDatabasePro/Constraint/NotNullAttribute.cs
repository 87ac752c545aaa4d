/*
 * Marker attribute with no data. Its presence on a property makes the constraint validator report
 * that property whenever its value is null, while empty strings and zero values still pass. The
 * nested ConstraintState struct only groups fields and holds no logic.
 */
using System;
using System.Runtime.InteropServices;

namespace TortaliaSoftware.NinjaDatabasePro.Constraint
{
    /// <summary>
    /// Decorates Propeties for fields that do not allow NULL values
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NotNullAttribute : Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public NotNullAttribute()
        {
            
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct ConstraintState
        {
            internal byte[] buffer;
            internal Nullable<Relationship> relation;
            internal Type targetType;
            internal object state;
            internal long offset;
            internal long length;
            internal bool isReady;
        }
    }
}
