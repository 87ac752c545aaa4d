using System;
using KellermanSoftware.NinjaDatabasePro.Constraint;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Stores information about fields in the table
    /// </summary>
    public class Field
    {
        #region Public Properties

        /// <summary>
        /// The type of the field
        /// </summary>
        public Type FieldType { get; set; }

        /// <summary>
        /// The name of the field
        /// </summary>
        public string Name { get; set; }

        #endregion
    }
}
