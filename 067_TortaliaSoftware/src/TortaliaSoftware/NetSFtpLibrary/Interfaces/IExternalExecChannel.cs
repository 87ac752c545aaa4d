/*
 * Declares a command channel that runs a settable command with raw input and output streams, plus
 * SCP-style binary download, upload and directory creation.
 */
using System;
using System.IO;

namespace TortaliaSoftware.NetSFtpLibrary.Interfaces
{
    /// <summary>
    /// A command channel that sends SCP-style calls (see Implementation.ExternalExecChannel)
    /// </summary>
    public interface IExternalExecChannel
    {
        void Connect();
        void Disconnect();
        bool IsConnected { get; }
        string Command { get; set; }
        Stream GetInput();
        Stream GetOutput();
        void SCPGetBinary(Stream localStream, string remoteFileName, IFireProgress fireProgress);
        bool CreateDirectory(string directoryName);
        /// <summary>
        /// The dates and the permissions string go to the server along with the uploaded bytes.
        /// </summary>
        void SCPPutBinary(Stream localStream, string remoteFileName, DateTime modifiedDate, DateTime accessDate, string permissions, IFireProgress fireProgress);
    }
}
