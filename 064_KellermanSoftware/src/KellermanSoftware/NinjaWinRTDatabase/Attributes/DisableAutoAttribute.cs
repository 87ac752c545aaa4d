using System;
using System.IO;

namespace KellermanSoftware.NinjaWinRTDatabase.Attributes
{
    /// <summary>
    /// Disables auto creation and modification for this property.  This is used for custom keys i.e. GUID's.  You cannot combine this with PrimaryKey.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class DisableAutoAttribute : Attribute
    {
        /// <summary>
        /// Disables auto creation and modification for this property.  This is used for custom keys i.e. GUID's.  You cannot combine this with PrimaryKey.
        /// </summary>
        public DisableAutoAttribute()
        {

        }

        /// <summary>
        /// This nested type sits inside the attribute and is internal, so it is not part of the
        /// attribute's public surface.
        /// </summary>
        internal sealed class BufferCursor
        {
            internal MemoryStream Buffer;
            /// <summary>
            /// Offset is a long to match the Position and Length values of a MemoryStream.
            /// </summary>
            internal long Offset;

            internal BufferCursor()
            {
            }
        }
    }
}
