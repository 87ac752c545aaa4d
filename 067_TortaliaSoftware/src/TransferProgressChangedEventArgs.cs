using System;

/// <summary>
/// Eventargs for FileTransferProgress events
/// </summary>
public class TransferProgressChangedEventArgs
{

    /// <summary>
    /// Get / Set the session key
    /// </summary>
    public Guid SessionGuid { get; set; }

    /// <summary>
    /// Custom object pass in from a method to the callback
    /// </summary>
    public object CustomObject { get; set; }

    /// <summary>
    /// Total number of bytes to transfer
    /// </summary>
    public long TotalBytesToTransfer { get; set; }

    /// <summary>
    /// Number of bytes transferred so far
    /// </summary>
    public long BytesTransferred { get; set; }

    /// <summary>
    /// Computed percentage complete
    /// </summary>
    public int ProgressPercentage
    {
        // Integer division truncates, so the value only reaches 100 once BytesTransferred is at
        // least the total; 999 of 1000 gives 99.
        get
        {
            // A zero total returns 0 rather than dividing by zero, which also covers an unknown
            // size.
            if (TotalBytesToTransfer != 0)
            {
                int iproc = (int)((BytesTransferred * 100) / TotalBytesToTransfer);

                // Returns 100 only when the counts match exactly; a small overshoot such as 1005
                // of 1000 also computes 100 but reports 99.
                if (iproc == 100 && TotalBytesToTransfer != BytesTransferred)
                    return 99;
                else
                    return iproc;
            }
            else
                return 0;
        }
    }
}
