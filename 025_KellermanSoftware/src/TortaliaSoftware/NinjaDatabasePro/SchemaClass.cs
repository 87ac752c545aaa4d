using System;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Object definition class
    /// </summary>
    public class SchemaClass
    {
        /// <summary>
        /// The class full name
        /// </summary>
        public string FullName;

        /// <summary>
        /// The class name
        /// </summary>
        public string Name;

        /// <summary>
        /// The class definition
        /// </summary>
        public string Definition;

        /// <summary>
        /// When the class was created
        /// </summary>
        public DateTime CreateDate;

        /// <summary>
        /// When the class was updated
        /// </summary>
        public DateTime UpdateDate;
    }
}
