using System;
using TortaliaSoftware.NinjaDatabasePro;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Database class for schema objects
    /// </summary>
    public class SchemaClass
    {
        /// <summary>
        /// Object name with full schema
        /// </summary>
        public string FullName;

        /// <summary>
        /// Name of the object
        /// </summary>
        public string Name;

        /// <summary>
        /// Definition of this object
        /// </summary>
        public string Definition;

        /// <summary>
        /// The date of creation for this object
        /// </summary>
        public DateTime CreateDate;

        /// <summary>
        /// The last update for this object
        /// </summary>
        public DateTime UpdateDate;
    }
}
