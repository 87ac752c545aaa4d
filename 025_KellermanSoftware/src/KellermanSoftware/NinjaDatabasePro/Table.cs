/*
 * Describes a stored type: its Type, its Field list, and its index names.
 */
namespace KellermanSoftware.NinjaDatabasePro
{
    using System;
    using System.Collections.Generic;

    using KellermanSoftware.NinjaDatabasePro;

    public class Table
    {
        public Type TableType { get; set; }
        public List<Field> Fields { get; set; }
        public List<string> Indexes { get; set; }
    }
}
