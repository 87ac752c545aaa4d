/*
 * The shape shared by load and save items: raw bytes, type, and primary key.
 */
namespace KellermanSoftware.NinjaDatabasePro
{
    using System;

    internal interface IBaseItem
    {
        byte[] Bytes { get; set; }
        Type Type { get; set; }

        long PrimaryKey { get; set; }
    }
}
