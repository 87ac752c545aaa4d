using System;
namespace TortaliaSoftware.NetSFtpLibrary
{
    /// <summary>
    /// Event args for the progress of an upload or download.
    /// </summary>
    public class TransferProgressChangedEventArgs
    {
        private Int64 _bytesTransferred;

        /// <summary>
        /// Contains the session of guid. Matches SFtp.SessionGuid
        /// </summary>
        public Guid SessionGuid { get; set; }

        /// <summary>
        /// Custom Object to assist in correlating the async event to your own objects.
        /// </summary>
        public object CustomObject { get; set; }

        /// <summary>
        /// Contains the number of bytes that will be uploaded or downloaded.
        /// </summary>
        public Int64 TotalBytesToTransfer { get; set; }

        /// <summary>
        /// Number of bytes transferred.
        /// </summary>
        /// <remarks>Bytes will never be reported larger than TotalBytesToTransfer</remarks>
        public Int64 BytesTransferred
        {
            get
            {
                return _bytesTransferred;
            }
            set
            {
                // Values above the total are silently ignored, so TotalBytesToTransfer must be set
                // before BytesTransferred.
                if (value <= this.TotalBytesToTransfer)
                {
                    _bytesTransferred = value;
                }
            }
        }

        /// <summary>
        /// Percentage of bytes transferred.
        /// </summary>
        public int ProgressPercentage
        {
            get
            {
                if (this.TotalBytesToTransfer != 0)
                {
                    // Integer division truncates; for example 999 of 1000 bytes gives 99. The
                    // multiply is done in Int64 and does not overflow for realistic sizes.
                    var percentage = (int)((this.BytesTransferred * 100) / this.TotalBytesToTransfer);

                    // 99% while upload & download in progress (prevents displaying 100% before download has truly finished)
                    if (percentage == 100 && TotalBytesToTransfer != BytesTransferred)
                    {
                        return 99;
                    }

                    return percentage;
                }
     
                // An unknown or zero total reports 0%.
                return 0;
            }
        }
    }
}
