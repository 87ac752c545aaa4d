using System;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// A database item that contains no data.  We use this interface instead of "object" to improve performance
    /// </summary>
    internal interface IBaseItem
    {

        /// <summary>
        /// The bytes for the object. Null for "free spaces"
        /// </summary>
        byte[] Bytes { get; set; }

        /// <summary>
        /// The type of begin.  Null for "free spaces"
        /// </summary>
        Type Type { get; set; }

        /// <summary>
        /// The primary key of the item
        /// </summary>
        long PrimaryKey { get; set; }
    }
}
