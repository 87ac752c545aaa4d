/*
 * Declares the SFTP channel the SFTP class works through. The class sets Timeout, then calls
 * Connect, then reads ServerVersion and turns its login directory into a full path with
 * GetFullPath; later calls get paths that the class has already joined to its current directory.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TortaliaSoftware.NetSFtpLibrary.Interfaces
{
    /// <summary>
    /// An SFTP channel on an SSH connection: the file and directory operations the SFTP class runs through
    /// </summary>
    public interface IExternalSFTPChannel
    {
        void Connect();
        void Disconnect();
        bool IsConnected { get; }
        string ServerVersion { get; }
        int Timeout { get; set; }

        /// <summary>
        /// The SFTP class passes its restart value as offset. It has already moved the local stream
        /// to that position and hands in an SFtpProgress for the byte counts.
        /// </summary>
        void GetBinary(Stream localStream, string remoteFileName, long offset, IFireProgress fireProgress);
        void PutBinary(Stream localStream, string remoteFileName, long offset, IFireProgress fireProgress);

        List<FTPFileInfo> GetDirectoryListing(string remoteDirectory);
        bool CreateDirectory(string directoryName);
        void DeleteDirectory(string directoryName);
        void DeleteFile(string fileName);
        void Rename(string oldName, string newName);
        bool Exists(string path, out bool isDirectory);
        long GetFileSize(string fileName);
        DateTime GetFileDate(string fileName);
        string GetFullPath(string path);
    }
}
