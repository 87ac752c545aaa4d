using System;

#region Namespace
namespace TortaliaSoftware.NinjaDatabasePro
{
    #region Field

    /// <summary>
    /// This class provides the information necessary to store a field value in an IO operation
    /// </summary>
    public class Field
    {
        /// <summary>
        /// Shared by every Field instance rather than held per field.
        /// </summary>
        internal static byte[] Payload;

        #region Properties
        /// <summary>
        /// Name of the field
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Type of the field
        /// </summary>
        public Type FieldType { get; set; }
        #endregion
    }
    #endregion
}
#endregion
