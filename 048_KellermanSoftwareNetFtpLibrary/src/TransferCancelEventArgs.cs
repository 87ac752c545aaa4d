using System;

namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// Occurrs when a cancel operation has been requested
    /// </summary>
    public class TransferCancelEventArgs
    {
        /// <summary>
        /// Identifies which transfer session the cancel request belongs to.
        /// </summary>
        public Guid SessionGuid { get; set; }

        public object CustomObject { get; set; }
    }
}
