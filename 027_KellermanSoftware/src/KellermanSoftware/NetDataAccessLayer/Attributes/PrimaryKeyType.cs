using System;
using System.Linq;

namespace KellermanSoftware.NetDataAccessLayer.Attributes
{
    /// <summary>
    /// The type of primary key
    /// </summary>
    public enum PrimaryKeyType
    {
        /// <summary>
        /// To be assigned
        /// </summary>
        Assign = 0,

        /// <summary>
        /// Fills in this identity from the database
        /// </summary>
        // ReSharper disable once InconsistentNaming
        Identity = 1,

        /// <summary>
        /// This is an increment field. Filled in MAX +1 on saves. Not thread safe unlike Identity.
        /// </summary>
        Increment = 2,

        /// <summary>
        /// This is a sequence field
        /// </summary>
        Sequence = 3,

        /// <summary>
        /// This is a GUID
        /// </summary>
        Guid = 4
    }
}
