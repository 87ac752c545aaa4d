/*
 * Adapts an IExternalSFTPChannel to the IExternalExecChannel interface by forwarding connect,
 * disconnect, connection status, directory creation and binary transfers to the wrapped channel.
 * The SCP-named methods call GetBinary and PutBinary with 0 as the third argument and the caller's
 * progress callback.
 */
using System.IO;

namespace TortaliaSoftware.NetSFtpLibrary.Implementation
{
    class ExternalExecChannel : TortaliaSoftware.NetSFtpLibrary.Interfaces.IExternalExecChannel
    {
        public Interfaces.IExternalSFTPChannel Channel { get; set; }

        /// <summary>
        /// The channel is stored as given with no check, so a null channel makes every forwarded
        /// call throw.
        /// </summary>
        public ExternalExecChannel(Interfaces.IExternalSFTPChannel sftpChannel)
        {
            Channel = sftpChannel;
        }

        public void Connect()
        {
            Channel.Connect();
        }

        public bool IsConnected
        {
            get { return Channel.IsConnected; }
        }

        public void Disconnect()
        {
            Channel.Disconnect();
        }

        public string Command { get; set; }

        public Stream GetInput()
        {
            return null;
        }

        public Stream GetOutput()
        {
            return null;
        }

        public void SCPGetBinary(Stream localStream, string remoteFileName, TortaliaSoftware.NetSFtpLibrary.Interfaces.IFireProgress fireProgress)
        {
            Channel.GetBinary(localStream, remoteFileName, 0, fireProgress);
        }

        public bool CreateDirectory(string directoryName)
        {
            return Channel.CreateDirectory(directoryName);
        }

        public void SCPPutBinary(Stream localStream, string remoteFileName, System.DateTime modifiedDate, System.DateTime accessDate, string permissions, TortaliaSoftware.NetSFtpLibrary.Interfaces.IFireProgress fireProgress)
        {
            Channel.PutBinary(localStream, remoteFileName, 0, fireProgress);
        }
    }
}
