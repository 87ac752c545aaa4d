/*
 * Forwards each progress report to its SFTP instance and returns false once that instance is
 * cancelled, telling the caller to stop.
 */
using TortaliaSoftware.NetSFtpLibrary.Interfaces;

namespace TortaliaSoftware.NetSFtpLibrary
{
    class SFtpProgress : IFireProgress
    {
        SFTP _sftp;

        public SFtpProgress(SFTP sftp)
        {
            _sftp = sftp;            
        }

        public bool FireProgress(long bytesTransferred)
        {
            _sftp.FireProgress(bytesTransferred);
            return !_sftp.IsCancelled;
        }
    }
}
