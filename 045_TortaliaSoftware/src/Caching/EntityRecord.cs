/*
 * Describes one cached column entry: its raw bytes, the column's type, and the long key that
 * identifies it.
 */
using System;

namespace Caching
{
    internal interface EntityRecord
    {
        /// <summary>
        /// Internal column raw value
        /// </summary>
        byte[] RawValue { get; set; }

        /// <summary>
        /// Internal type of column
        /// </summary>
        Type ColumnType { get; set; }

        /// <summary>
        /// Internal key of the column
        /// </summary>
        long Key { get; set; }
    }
}
