using System;

namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// This event will be raised when a file transfer has changed
    /// </summary>
    public class TransferProgressChangedEventArgs
    {
        private Int64 _bytesTransferred;

        /// <summary>
        /// The unique session Guid
        /// </summary>
        public Guid SessionGuid { get; set; }

        /// <summary>
        /// Custom object that can be passed to the start file transfer method
        /// </summary>
        public Object CustomObject { get; set; }

        /// <summary>
        /// The total bytes to transfer (will be zero if unavailable)
        /// </summary>
        public Int64 TotalBytesToTransfer { get; set; }

        /// <summary>
        /// The bytes transferred. This value will never exceed the total bytes to transfer (corrects for PASV FTP).
        /// </summary>
        public Int64 BytesTransferred
        {
            get
            {
                return _bytesTransferred;
            }
            set
            {
                // Values above the total are ignored, so set TotalBytesToTransfer first; while the
                // total is still zero, every positive value is dropped.
                if (value <= TotalBytesToTransfer)
                {
                    _bytesTransferred = value;
                }
            }
        }

        /// <summary>
        /// The download percentage (if total bytes is available). This value will be reported at 99% if the bytes match but the client hasn't closed yet (PASV FTP).
        /// </summary>
        public Int32 ProgressPercentage
        {
            get
            {
                if (TotalBytesToTransfer != 0)
                {
                    // Integer division truncates, so 999 of 1000 bytes gives 99, not 100.
                    Int32 rc = (Int32)((BytesTransferred * 100) / TotalBytesToTransfer);

                    // If we are at 100 but the total bytes don't match we may need to keep
                    // reading from the network stream for FTP PASV transfers
                    if (rc == 100 && TotalBytesToTransfer != BytesTransferred)
                    {
                        return 99;
                    }

                    return rc;
                }

                // With no known total there is nothing to divide by, so progress stays at zero.
                return 0;
            }
        }
    }
}
