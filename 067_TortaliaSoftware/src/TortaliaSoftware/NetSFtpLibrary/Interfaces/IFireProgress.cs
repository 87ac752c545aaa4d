namespace TortaliaSoftware.NetSFtpLibrary.Interfaces
{
    /// <summary>
    /// Receives the bytes transferred so far; returns false to stop the transfer
    /// </summary>
    public interface IFireProgress
    {
        bool FireProgress(long bytesTransferred);
    }
}
