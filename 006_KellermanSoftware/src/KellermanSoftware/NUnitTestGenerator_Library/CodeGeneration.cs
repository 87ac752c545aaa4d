using System;

namespace KellermanSoftware.NUnitTestGenerator_Library
{
    /// <summary>
    /// Message Type
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Warning Message
        /// </summary>
        Warning,
		
		/// <summary>
		/// Information Message
		/// </summary>
		Information
    };

    /// <summary>
    /// How to case variables
    /// </summary>
    public enum Casing
    {
        /// <summary>
        /// Lower letter first
        /// </summary>
        Camel,

        /// <summary>
        /// Capitol letter first
        /// </summary>
        Pascal,
    }
}
