using System;

namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// This event will be raised when a file transfer has started
    /// </summary>
    public class TransferStartedEventArgs
    {
        /// <summary>
        /// A unique session guid
        /// </summary>
        public Guid SessionGuid { get; set; }

        /// <summary>
        /// A custom object created in the start event
        /// </summary>
        public Object CustomObject { get; set; }
    }
}
