/*
 * Pairs an integer table id with a definition string, both freely settable.
 */
using System;

namespace KellermanSoftware.NinjaDatabasePro
{
    public class Schema
    {
        public int TableId { get; set; }
        public String Definition { get; set; }
    }
}
