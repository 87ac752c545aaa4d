using System;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Represents a base item that can be inserted into the IItemStorage
    /// </summary>
    internal interface IBaseItem
    {
        /// <summary>
        /// Raw bytes of the item together with its runtime type and primary key.
        /// </summary>
        byte[] Bytes { get; set; }
        Type Type { get; set; }
        long PrimaryKey { get; set; }
    }

}
