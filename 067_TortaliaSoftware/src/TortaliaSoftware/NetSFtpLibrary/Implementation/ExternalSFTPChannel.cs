using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using TortaliaSoftware.NetSFtpLibrary.Interfaces;

namespace TortaliaSoftware.NetSFtpLibrary.Implementation
{
    /// <summary>
    /// The SFTP channel over SSH.NET's SftpClient: connection, listing, file and directory operations and
    /// the binary transfers with progress and resume offsets.
    /// </summary>
    class ExternalSFTPChannel : IExternalSFTPChannel
    {
        private const int BufferSize = 32 * 1024;
        private readonly SftpClient _client;

        public ExternalSFTPChannel(ConnectionInfo connectionInfo)
        {
            _client = new SftpClient(connectionInfo);
        }

        public int Timeout
        {
            get { return (int)_client.OperationTimeout.TotalMilliseconds; }
            set { _client.OperationTimeout = value > 0 ? TimeSpan.FromMilliseconds(value) : System.Threading.Timeout.InfiniteTimeSpan; }
        }

        public void Connect()
        {
            _client.Connect();
        }

        public void Disconnect()
        {
            try
            {
                if (_client.IsConnected)
                    _client.Disconnect();
            }
            finally
            {
                _client.Dispose();
            }
        }

        public bool IsConnected
        {
            get { return _client.IsConnected; }
        }

        public string ServerVersion
        {
            get { return _client.ConnectionInfo.ServerVersion; }
        }

        public string GetFullPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return _client.WorkingDirectory;
            return path.StartsWith("/") ? path : _client.WorkingDirectory.TrimEnd('/') + "/" + path;
        }

        public void GetBinary(Stream localStream, string remoteFileName, long offset, IFireProgress fireProgress)
        {
            using (SftpFileStream remote = _client.Open(GetFullPath(remoteFileName), FileMode.Open, FileAccess.Read))
            {
                remote.Seek(offset, SeekOrigin.Begin);
                Copy(remote, localStream, offset, fireProgress);
            }
        }

        public void PutBinary(Stream localStream, string remoteFileName, long offset, IFireProgress fireProgress)
        {
            using (SftpFileStream remote = _client.Open(GetFullPath(remoteFileName), offset > 0 ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write))
            {
                remote.Seek(offset, SeekOrigin.Begin);
                Copy(localStream, remote, offset, fireProgress);
            }
        }

        private static void Copy(Stream source, Stream destination, long position, IFireProgress fireProgress)
        {
            byte[] buffer = new byte[BufferSize];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, read);
                position += read;
                if (fireProgress != null && !fireProgress.FireProgress(position))
                    break;
            }
            destination.Flush();
        }

        public List<FTPFileInfo> GetDirectoryListing(string remoteDirectory)
        {
            var list = new List<FTPFileInfo>();
            foreach (SftpFile file in _client.ListDirectory(GetFullPath(remoteDirectory)).Where(f => f.Name != "." && f.Name != ".."))
            {
                list.Add(new FTPFileInfo
                {
                    FileName = file.Name,
                    IsDirectory = file.IsDirectory,
                    IsLinked = file.IsSymbolicLink,
                    SizeInBytes = file.Length,
                    Modified = file.LastWriteTime,
                    Permissions = Permissions(file)
                });
            }
            return list;
        }

        private static string Permissions(SftpFile f)
        {
            char[] p =
            {
                f.IsDirectory ? 'd' : f.IsSymbolicLink ? 'l' : '-',
                f.OwnerCanRead ? 'r' : '-', f.OwnerCanWrite ? 'w' : '-', f.OwnerCanExecute ? 'x' : '-',
                f.GroupCanRead ? 'r' : '-', f.GroupCanWrite ? 'w' : '-', f.GroupCanExecute ? 'x' : '-',
                f.OthersCanRead ? 'r' : '-', f.OthersCanWrite ? 'w' : '-', f.OthersCanExecute ? 'x' : '-'
            };
            return new string(p);
        }

        public bool CreateDirectory(string directoryName)
        {
            string path = GetFullPath(directoryName).TrimEnd('/');
            if (_client.Exists(path))
                return false;
            _client.CreateDirectory(path);
            return true;
        }

        public void DeleteDirectory(string directoryName)
        {
            string path = GetFullPath(directoryName).TrimEnd('/');
            foreach (SftpFile file in _client.ListDirectory(path).Where(f => f.Name != "." && f.Name != ".."))
            {
                if (file.IsDirectory && !file.IsSymbolicLink)
                    DeleteDirectory(file.FullName);
                else
                    _client.DeleteFile(file.FullName);
            }
            _client.DeleteDirectory(path);
        }

        public void DeleteFile(string fileName)
        {
            _client.DeleteFile(GetFullPath(fileName));
        }

        public void Rename(string oldName, string newName)
        {
            _client.RenameFile(GetFullPath(oldName).TrimEnd('/'), GetFullPath(newName).TrimEnd('/'));
        }

        public bool Exists(string path, out bool isDirectory)
        {
            isDirectory = false;
            try
            {
                SftpFileAttributes attributes = _client.GetAttributes(GetFullPath(path).TrimEnd('/'));
                isDirectory = attributes.IsDirectory;
                return true;
            }
            catch (SftpPathNotFoundException)
            {
                return false;
            }
        }

        public long GetFileSize(string fileName)
        {
            return _client.GetAttributes(GetFullPath(fileName)).Size;
        }

        public DateTime GetFileDate(string fileName)
        {
            return _client.GetAttributes(GetFullPath(fileName)).LastWriteTime;
        }
    }
}
