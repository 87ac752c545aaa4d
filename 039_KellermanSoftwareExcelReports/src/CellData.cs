/*
 * Immutable pair of a cell's declared type and its value, fixed at construction and exposed
 * through read-only properties, so a cell holding null still records what kind of data it has.
 */
using System;

namespace KellermanSoftware.ExcelReports
{
    /// <summary>
    /// Represents information about a cell in Excel
    /// </summary>
    internal sealed class CellData
    {
        private readonly Type _type;
        private readonly object _value;

        /// <summary>
        /// Type of data in the cell
        /// </summary>
        public Type Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Value of the data in the cell
        /// </summary>
        public object Value
        {
            get { return _value; }
        }

        /// <summary>
        /// Creates a cell data item
        /// </summary>
        /// <param name="type">Type of data</param>
        /// <param name="value">Value of data, null if DBNull</param>
        public CellData(Type type, object value)
        {
            _type = type;
            // DBNull from data rows is stored as null, so readers of Value only have to test for
            // null.
            _value = value is DBNull ? null : value;
        }

    }
}
