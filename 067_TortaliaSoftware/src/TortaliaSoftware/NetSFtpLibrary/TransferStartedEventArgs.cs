using System;

namespace TortaliaSoftware.NetSFtpLibrary
{
    /// <summary>
    /// Event args for an upload or download that has started
    /// </summary>
    public class TransferStartedEventArgs
    {
        /// <summary>
        /// Contains the session of guid. Matches SFtp.SessionGuid
        /// </summary>
        public Guid SessionGuid { get; set; }

        /// <summary>
        /// Custom Object to assist in correlating the async event to your own objects.
        /// </summary>
        public object CustomObject { get; set; }
    }
}
