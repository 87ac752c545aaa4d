using System;
using System.Collections.Generic;

namespace TortaliaSoftware.ManagedConnectionDialog
{
    /// <summary>
    /// Describes an advanced property
    /// </summary>
    public enum AdvancedType { 
        /// <summary>
        /// If the property is a boolean value
        /// </summary>
        Boolean, 

        /// <summary>
        /// If the property should be one of a certain list of values
        /// </summary>
        List, 

        /// <summary>
        /// If the property should be an Int32
        /// </summary>
        Int, 

        /// <summary>
        /// If the property should be some other text
        /// </summary>
        Text };

}
