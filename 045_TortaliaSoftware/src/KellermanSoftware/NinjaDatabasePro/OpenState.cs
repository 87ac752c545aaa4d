using System;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Flags if a database is open or closed
    /// </summary>
    internal enum OpenState : byte
    {
        /// <summary>
        /// The values follow declaration order, with Open as 0 and Closed as 1. Keep the order
        /// stable.
        /// </summary>
        Open,
        Closed
    }
}
