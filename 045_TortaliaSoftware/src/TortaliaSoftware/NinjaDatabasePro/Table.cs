/*
 * Holds a table's field list, its index names and the .NET type it maps to, all settable; the
 * constructor leaves both lists null until they are assigned.
 */
using System;
using System.Collections.Generic;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Contains table info (fields, indexes)
    /// </summary>
    public class Table
    {
        
        private List<Field> fields;
        public List<Field> Fields
        {
            get { return fields; }
            set { fields = value; }
        }

        private List<string> indexes;
        public List<string> Indexes
        {
            get { return indexes; }
            set { indexes = value; }
        }

        public Type TableType { get; set; }

        public Table()
        {

        }
    }
}
