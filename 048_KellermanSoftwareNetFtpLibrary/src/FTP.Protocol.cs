/*
 * Runs the data side of an FTP session: binary downloads, ASCII and binary uploads, the PASV, EPSV
 * or PORT setup of each data connection, and reconnects after a dropped link. Each transfer keeps
 * the same order on the control connection: TYPE, an optional MODE Z, PrepareSockets, an optional
 * REST, then RETR, STOR or APPE. It then accepts or authenticates the data socket, moves the data
 * in a loop, closes the data socket, reads the final reply and switches back with MODE S when
 * compression was used. Commands go out through WriteCommand and replies are read by WaitResponse,
 * which leaves them in LastFtpResponse; many decisions here depend on that field. The methods also
 * share the sockets _socketData and _socketListen, the progress and throttle counters, and the
 * _chunkMode and _maxRequestedLength settings.
 */
namespace KellermanSoftware.NetFtpLibrary
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading;
    using KellermanSoftware.NetFtpLibrary.Sockets;
    using System.Collections.Generic;
    using Zlib;

    /// <summary>
    /// FTP library using socket programming in C sharp. This library currently supports the FTP specification (RFC 959) 
    /// command set. This library has limited support for connections through firewalls. You can download a sample FTP connection, 
    /// (RFC 2228) command set
    /// </summary>
    public partial class FTP : IDisposable
    {
        #region Internal Methods
        /// <summary>
        /// Stream from ftp to localStream
        /// Downloads data from FTP site
        /// </summary>
        /// <param name="localStream">Stream to write to</param>
        /// <param name="remote">Remote file relative path</param>
        /// <param name="fileSize">Size of file to determine progress</param>
        /// <param name="restart">File position to start in the stream that is being received localStream</param>
        private void GetBinary(Stream localStream, string remote, long fileSize, long restart)
        {
            // Counts only payload written to localStream in this call, so it can be compared with
            // _maxRequestedLength to cut the transfer off at the requested length.
            long totalBytesDownloaded = 0;
            bool maximumLimitReached = false;

            // A negative offset, or a stream that cannot seek, makes the download start from byte
            // zero, because a resumed download has to position the local stream.
            if (restart < 0 || !localStream.CanSeek)
                restart = 0;

            TransferProgressChangedEventArgs fileArgs = new TransferProgressChangedEventArgs();
            // Example: fileSize 1000 with restart 400 reports 600 bytes still to transfer.
            fileArgs.TotalBytesToTransfer = fileSize - restart;
            bool useCompression = false;

            // Nothing is left to fetch, for example fileSize 500 with restart 500, so the method
            // returns before any command is sent.
            if (fileArgs.TotalBytesToTransfer <= 0)
                return;

            // Image type is required so the server sends the bytes unchanged; WaitResponse is
            // given 200 as the expected code.
            WriteCommand("TYPE {0}", "I");
            WaitResponse(200);

            // MODE Z is tried only when UseModeZ is set and fileSize is below long.MaxValue;
            // compression is used only if the server answers 200, otherwise the plain stream path
            // below runs.
            if (this.UseModeZ && fileSize < long.MaxValue)
            {
                this.WriteCommand("MODE Z");
                this.WaitResponse();
                if (this.LastFtpResponse.Code == 200)
                {
                    useCompression = true;
                }
            }

            try
            {
                PrepareSockets();

                // REST must be sent after the data connection is prepared and before RETR; the
                // local stream is positioned first so the received bytes land at the same offset.
                if (RestartSupported && restart > 0)
                {
                    //Seek only in non chunk mode, in chunk mode the data being written is already seeked
                    if (!_chunkMode)
                        localStream.Seek(restart, SeekOrigin.Begin);

                    WriteCommand("REST {0}", restart);
                    WaitResponse(350, 502);

                    // 502 means the server refused to resume, so the whole file will arrive and
                    // the local stream is rewound to zero in both chunk and normal mode so those
                    // bytes overwrite from the start.
                    if (LastFtpResponse.Code == 502)
                    {
                        Logger.Log("* This FTP Server does not support resume transfer. Starting at the beginning.");
                        //Seek only in non chunk mode, in chunk mode the data being written is already seeked
                        //If server did not seek and is chunk mode we overwrite the new bytes, we need to be at the start
                        localStream.Seek(0, SeekOrigin.Begin);
                    }
                }
                else
                {
                    //No restart, we start at the beginning
                    //In chunk mode we write to a temporary file, but we don't need to seek, becuase we are at the start
                    if (localStream.Position > 0 && !_chunkMode)
                    {
                        localStream.Seek(0, SeekOrigin.Begin);
                    }
                }

                // RETR accepts 125 or 150, the two preliminary replies that the server is opening
                // or has opened the data connection.
                WriteCommand("RETR {0}", remote);
                WaitResponse(125, 150);

                // In active mode the server connects to the listening socket, so the single
                // pending connection is accepted and the listener closed; in passive mode the
                // socket already made by PrepareSockets is authenticated instead.
                if (!UsePassive)
                {
                    _socketData = _socketListen.Accept();
                    _socketListen.Close();
                }
                else
                {
                    _socketData.AuthenticateStream();
                }

                byte[] buffer;

                // The read buffer is never larger than _maxRequestedLength, so one read cannot
                // pull in far more than was asked for.
                if (_maxRequestedLength > this.BufferSize)
                    buffer = new byte[this.BufferSize];
                else
                    buffer = new byte[_maxRequestedLength];


                int bytes = 0;
                // The throttle counters are reset so that Throttle measures only this transfer,
                // from the moment the data starts to flow.
                ThrottleBytesRead = 0;
                ThrottlePoll = 0;
                ThrottleStart = DateTime.Now;

                //TransferStart filled for download as well, needed for actual transfer byte count
                //when a download is canceled
                if (TransferStart == DateTime.MinValue)
                    TransferStart = DateTime.Now;

                // With MODE Z the data socket's ProxyStream is wrapped in a ZInputStream so that
                // decompressed bytes are read; this branch returns on its own and never reaches
                // the plain loop below.
                if (useCompression)
                {
                    ZInputStream zIn = new ZInputStream(this._socketData.ProxyStream);
                    while ((bytes = zIn.read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Once the running total would reach or pass _maxRequestedLength, only the
                        // remainder is written. Example: limit 1000, 900 already written, a read
                        // of 200 writes 100 and sets the flag, so the loop exits after reporting
                        // progress.
                        if (totalBytesDownloaded + bytes < _maxRequestedLength)
                        {
                            //Write to the provided stream
                            localStream.Write(buffer, 0, bytes);
                        }
                        else
                        {
                            //We don't allow more that the requested length, this is because of a bug in ProFTPD
                            bytes = (int)(_maxRequestedLength - totalBytesDownloaded);
                            localStream.Write(buffer, 0, bytes);
                            maximumLimitReached = true;
                        }

                        totalBytesDownloaded += bytes;

                        // Cancellation is checked after each write; returning from inside the try
                        // still runs the finally block, which closes the data socket and reads the
                        // server's final reply.
                        if (IsCancelled)
                        {
                            if (TransferCancelEvent != null)
                            {
                                TransferCancelEventArgs args = new TransferCancelEventArgs();
                                args.SessionGuid = this.SessionGuid;
                                args.CustomObject = CustomObject;
                                TransferCancelEvent(this, args);
                            }

                            return;
                        }

                        // ProgressArgs accumulates across files for overall progress while
                        // fileArgs covers only this file; both are raised after every buffer.
                        this.ProgressArgs.BytesTransferred += bytes;
                        ThrottleBytesRead += bytes;
                        Throttle();
                        //Defensive programming
                        fileArgs.BytesTransferred += bytes;

                        // callback to caller for progress monitoring
                        if (this.FileProgressEvent != null)
                        {
                            fileArgs.SessionGuid = this.SessionGuid;
                            fileArgs.CustomObject = this.CustomObject;

                            this.FileProgressEvent(this, fileArgs);
                        }

                        if (this.OverallProgressEvent != null)
                        {
                            ProgressArgs.SessionGuid = this.SessionGuid;
                            ProgressArgs.CustomObject = CustomObject;
                            OverallProgressEvent(this, this.ProgressArgs);
                        }

                        // Stopping here, before the server has finished sending, is why the
                        // finally block also accepts 426 as a closing reply.
                        if (maximumLimitReached)
                            return;
                    }

                    return;
                }

                // Same loop as the compressed branch, but reading raw bytes straight from the data
                // socket.
                while ((bytes = _socketData.Receive(buffer, 0, buffer.Length)) > 0)
                {
                    if (totalBytesDownloaded + bytes < _maxRequestedLength)
                    {
                        //Write to the provided stream
                        localStream.Write(buffer, 0, bytes);
                    }
                    else
                    {
                        //We don't allow more that the requested length, this is because of a bug in ProFTPD
                        bytes = (int)(_maxRequestedLength - totalBytesDownloaded);
                        localStream.Write(buffer, 0, bytes);
                        maximumLimitReached = true;
                    }

                    totalBytesDownloaded += bytes;

                    if (IsCancelled)
                    {
                        if (TransferCancelEvent != null)
                        {
                            TransferCancelEventArgs args = new TransferCancelEventArgs();
                            args.SessionGuid = this.SessionGuid;
                            args.CustomObject = CustomObject;
                            TransferCancelEvent(this, args);
                        }

                        return;
                    }

                    this.ProgressArgs.BytesTransferred += bytes;
                    ThrottleBytesRead += bytes;
                    Throttle();
                    //Defensive programming
                    fileArgs.BytesTransferred += bytes;

                    // callback to caller for progress monitoring
                    if (this.FileProgressEvent != null)
                    {
                        fileArgs.SessionGuid = this.SessionGuid;
                        fileArgs.CustomObject = this.CustomObject;

                        this.FileProgressEvent(this, fileArgs);
                    }

                    if (this.OverallProgressEvent != null)
                    {
                        ProgressArgs.SessionGuid = this.SessionGuid;
                        ProgressArgs.CustomObject = CustomObject;
                        OverallProgressEvent(this, this.ProgressArgs);
                    }

                    if (maximumLimitReached)
                        return;

                }
            }
            finally
            {
                //Only abort if not an error
                if (!LastFtpResponse.Code.ToString().StartsWith("5"))
                {
                    // When the last reply was a 5xx error no transfer-complete reply is expected,
                    // so this cleanup and the wait are skipped; otherwise closing the data socket
                    // first lets the server send its final 226, 250 or 426.
                    _socketData.Close();
                    // 426 is included because an early stop at the length limit or a cancellation
                    // closes the data connection before the server has finished.
                    WaitResponse(new int[] { 426, 226, 250 });

                    _socketListen.Close();
                    // The connection is switched back to stream mode so later transfers on the
                    // same session are not compressed.
                    if (useCompression)
                    {
                        this.WriteCommand("MODE S");
                        this.WaitResponse();
                    }
                }
            }

            return;
        }

        internal bool IsConnectionLostException(Exception ex)
        {
            // The types are compared exactly, so subclasses of ConnectionException or FtpException
            // never count as a lost connection here.
            bool connectionLost = ex.GetType() == typeof(ConnectionException) &&
                (((ConnectionException)ex).Status == ConnectionStatus.ConnectionLost ||
                ((ConnectionException)ex).Status == ConnectionStatus.ConnectionClosed);

            //Some FTP servers return 426 or 421 for dropped connections
            bool connectionDropped = (ex.GetType() == typeof(FtpException) && ((FtpException)ex).Command.Command == "RETR") &&
                ((((FtpException)ex).Response.Code == 426) || (((FtpException)ex).Response.Code == 421));

            //Some FTP servers return 426 or 421 for dropped connections
            bool connectionDroppedStor = (ex.GetType() == typeof(FtpException) && ((FtpException)ex).Command.Command == "STOR") &&
                                            ((((FtpException)ex).Response.Code == 426) || (((FtpException)ex).Response.Code == 421));

            // True for a lost or closed connection status, or for a 426 or 421 reply to RETR or
            // STOR; the upload wrappers and the PutBinary send loop use this to decide whether a
            // reconnect is worth trying.
            return connectionLost || connectionDropped || connectionDroppedStor;
        }

        internal bool ReconnectRetryLoop()
        {
            // Retrying is off when RetryTimeout is zero or negative, or once the transfer has been
            // cancelled.
            if (RetryTimeout <= 0 || IsCancelled)
                return false;

            // RetryTimeout is in milliseconds; with 5000 the loop below runs for about five
            // one-second rounds plus the time its network calls take.
            DateTime stopTime = DateTime.Now.AddMilliseconds(RetryTimeout);

            bool disconnected = false;
            bool connected = false;

            Logger.Log("ReconnectRetry: Connection lost, retrying to connect");

            // Errors while closing the old data and listen sockets are ignored, since these
            // sockets are usually already broken.
            try
            {
                this._socketData.Close();
            }
            catch { }

            try
            {
                this._socketListen.Close();
            }
            catch { }

            // Each round moves through at most one stage: force a disconnect, then connect, then
            // send ReconnectRetryTestCommand. Any exception is swallowed and the same stage is
            // tried again after the one-second sleep.
            while (stopTime > DateTime.Now)
            {
                try
                {
                    // CreateSocketControls is called after Disconnect so that Connect works on new
                    // socket objects rather than the broken ones.
                    if (!disconnected)
                    {
                        Disconnect();
                        CreateSocketControls();
                        GC.Collect();
                        disconnected = true;
                        Logger.Log("ReconnectRetry: Force disconnect successful");
                    }
                    else if (!connected)
                    {
                        Connect();
                        connected = true;
                        Logger.Log("ReconnectRetry: Force connect successful");
                    }
                    else
                    {
                        // Only a 2xx reply to the test command breaks out with success; any other
                        // code ends the method with false at once, without calling Cancel.
                        WriteCommand(ReconnectRetryTestCommand);
                        WaitResponse();

                        //API will throw an exception
                        if (!LastFtpResponse.Code.ToString().StartsWith("2"))
                        {
                            Logger.Log("ReconnectRetry: Cannot reconnect, failed " + ReconnectRetryTestCommand);
                            return false;
                        }

                        Logger.Log("ReconnectRetry: " + ReconnectRetryTestCommand + " successfull");
                        break;
                    }
                }
                catch
                {

                }

                //Server is not accepting connections yet
                Thread.Sleep(1000);
            }

            // Success depends only on the disconnect and connect stages. The session is then torn
            // down and connected once more so the caller continues on a fresh connection;
            // otherwise the transfer is cancelled.
            if (disconnected & connected)
            {
                Disconnect();
                CreateSocketControls();
                GC.Collect();
                Connect();

                Logger.Log("ReconnectRetry: Reconnect successful");
            }
            else
            {
                Logger.Log("ReconnectRetry: Could not reconnect");
                this.Cancel();
            }

            return (disconnected & connected);
        }

        private bool UploadRetryLoop()
        {
            // Same staged loop as ReconnectRetryLoop, used from inside the PutBinary send loop,
            // with the addition of ABOR right after connecting.
            if (RetryTimeout <= 0 || IsCancelled)
                return false;

            DateTime stopTime = DateTime.Now.AddMilliseconds(RetryTimeout);

            bool disconnected = false;
            bool connected = false;

            Logger.Log("UploadRetry: Connection lost during upload, retrying to connect");

            try
            {
                this._socketData.Close();
            }
            catch { }

            try
            {
                this._socketListen.Close();
            }
            catch { }

            while (stopTime > DateTime.Now)
            {
                try
                {
                    if (!disconnected)
                    {
                        Disconnect();
                        CreateSocketControls();
                        GC.Collect();
                        disconnected = true;
                        Logger.Log("UploadRetry: Force disconnect successful");
                    }
                    else if (!connected)
                    {
                        // ABOR is sent after logging back in; if it or Connect throws, connected
                        // stays false and the connect stage repeats in the next round.
                        Connect();
                        WriteCommand("ABOR");
                        this.WaitResponse();
                        connected = true;
                        Logger.Log("UploadRetry: Force connect successful");
                    }
                    else
                    {
                        WriteCommand(ReconnectRetryTestCommand);
                        WaitResponse();

                        //API will throw an exception
                        if (!LastFtpResponse.Code.ToString().StartsWith("2"))
                        {
                            Logger.Log("UploadRetry: Cannot reconnect, failed " + ReconnectRetryTestCommand);
                            return false;
                        }

                        Logger.Log("UploadRetry: " + ReconnectRetryTestCommand + " successful");
                        break;
                    }
                }
                catch
                {

                }

                //Server is not accepting connections yet
                Thread.Sleep(1000);
            }

            // As in ReconnectRetryLoop, a second full reconnect gives the caller a new session;
            // failure cancels the transfer and returns false.
            if (disconnected & connected)
            {
                Disconnect();
                CreateSocketControls();
                GC.Collect();
                Connect();

                Logger.Log("UploadRetry: Reconnect successful");
            }
            else
            {
                Logger.Log("UploadRetry: Could not reconnect");
                this.Cancel();
            }

            return (disconnected & connected);
        }

        #endregion

        #region Put

        /// <summary>
        /// Upload with ASCII translation without resume support
        /// </summary>
        /// <param name="localPath">Local file to upload</param>
        /// <param name="remoteFile">Remote file relative path</param>
        /// <param name="append">Resume the transfer, upload support only</param>
        public void PutAscii(string localPath, string remoteFile, bool append)
        {
            try
            {
                // The file is opened for reading only and closed by the using block before any
                // retry opens it again.
                Logger.Log("PutAscii(localPath=" + localPath + ", remoteFile=" + remoteFile + ", append=" + append.ToString() + ")");

                using (Stream stream = new FileStream(localPath, FileMode.Open, FileAccess.Read))
                {
                    this.PutAscii(stream, remoteFile, append);
                }
            }
            catch (Exception ex)
            {
                // Only a non-append upload whose connection was lost, and after a successful
                // reconnect, is retried. The retry calls this method again from the start with
                // append false, so it repeats for as long as the reconnects keep succeeding.
                if (!append && IsConnectionLostException(ex) && ReconnectRetryLoop())
                {
                    Logger.Log(string.Format(CultureInfo.InvariantCulture, "! Retry upload file {0}", localPath));
                    this.PutAscii(localPath, remoteFile, false);
                }
                else
                    throw;
            }
        }

        /// <summary>
        /// Upload with ASCII without resume support
        /// </summary>
        /// <param name="stream">Stream to read from</param>
        /// <param name="remote">Remote file relative path</param>
        /// <param name="append">ASCII transfers do not support resume</param>
        public void PutAscii(Stream stream, string remote, bool append)
        {
            //Set to null to force a GetFileSize refresh
            _fileSizeList = null;

            // The total is the stream's byte length, while the loop below adds line lengths in
            // characters, so the two can differ when lines change length on re-encoding or
            // re-termination.
            TransferProgressChangedEventArgs fileArgs = new TransferProgressChangedEventArgs();
            fileArgs.TotalBytesToTransfer = stream.Length;

            // A seekable stream left at its end, such as one just written, is rewound so its
            // contents are sent rather than nothing.
            if (stream.CanSeek && stream.Position == stream.Length)
                stream.Seek(0, SeekOrigin.Begin);

            // Code page 0 selects the system default encoding; the reader below may still switch
            // to another encoding if the stream begins with a byte order mark.
            Encoding encoding = Encoding.GetEncoding(0);

            using (StreamReader reader = new StreamReader(stream, encoding, true))
            {
                try
                {
                    // ASCII type lets the server convert line endings for its own platform.
                    WriteCommand("TYPE {0}", "A");
                    WaitResponse(200);

                    PrepareSockets();

                    if (append)
                    {
                        WriteCommand("APPE {0}", remote);
                    }
                    else
                    {
                        WriteCommand("STOR {0}", remote);
                    }

                    WaitResponse(125, 150);

                    if (!UsePassive)
                    {
                        _socketData = _socketListen.Accept();
                        _socketListen.Close();
                    }
                    else
                    {
                        _socketData.AuthenticateStream();
                    }

                    ThrottleBytesRead = 0;
                    ThrottlePoll = 0;
                    ThrottleStart = DateTime.Now;

                    if (TransferStart == DateTime.MinValue)
                        TransferStart = DateTime.Now;

                    string line;
                    // The text is sent one line at a time, so the line breaks in the source are
                    // replaced by Environment.NewLine, and a last line without a terminator gains
                    // one.
                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line + Environment.NewLine;
                        // Each line is encoded with the reader's detected encoding, so a file
                        // starting with a byte order mark is sent in that encoding.
                        _socketData.Send(reader.CurrentEncoding.GetBytes(line), 0, reader.CurrentEncoding.GetByteCount(line));

                        if (IsCancelled)
                        {
                            if (TransferCancelEvent != null)
                            {
                                TransferCancelEventArgs args = new TransferCancelEventArgs();
                                args.SessionGuid = this.SessionGuid;
                                args.CustomObject = CustomObject;
                                TransferCancelEvent(this, args);
                            }
                            return;
                        }

                        // Progress and throttling count characters of the line, including the
                        // added newline, rather than encoded bytes.
                        this.ProgressArgs.BytesTransferred += line.Length;
                        ThrottleBytesRead += line.Length;
                        Throttle();
                        //Defensive programming
                        fileArgs.BytesTransferred += line.Length;

                        // callback to caller for progress monitoring
                        if (this.FileProgressEvent != null)
                        {
                            fileArgs.SessionGuid = this.SessionGuid;
                            fileArgs.CustomObject = this.CustomObject;

                            this.FileProgressEvent(this, fileArgs);
                        }

                        if (this.OverallProgressEvent != null)
                        {
                            ProgressArgs.SessionGuid = this.SessionGuid;
                            ProgressArgs.CustomObject = CustomObject;
                            OverallProgressEvent(this, this.ProgressArgs);
                        }
                    }
                }
                finally
                {
                    // The data socket is always closed first, since end of data on an upload is
                    // signalled by closing it; the final reply is read only when the last code was
                    // not a 5xx error.
                    _socketData.Close();
                    //Only wait for completion if not an error
                    if (!LastFtpResponse.Code.ToString().StartsWith("5"))
                        WaitResponse(new int[] { 200, 226, 250 });

                    _socketListen.Close();
                }
            }
        }

        /// <summary>
        /// Upload with Binary mode with resume support
        /// </summary>
        /// <param name="localPath">Local file to upload</param>
        /// <param name="remoteFile">Remote file relative path</param>
        /// <param name="restart">Resume the transfer at this byte offset</param>
        /// <param name="append">Resume the transfer, upload support only</param>
        private void PutBinary(string localPath, string remoteFile, long restart, bool append)
        {
            try
            {
                // Wrapper that opens the local file for reading and hands it to the stream
                // overload; a lost connection here is resumed at the size of the remote file
                // instead of restarting from zero.
                Logger.Log("PutBinary(localPath=" + localPath + ", remoteFile=" + remoteFile + ", restart=" + restart + ", append=" + append.ToString() + ")");

                using (Stream stream = new FileStream(localPath, FileMode.Open, FileAccess.Read))
                {
                    this.PutBinary(stream, remoteFile, restart, append);
                }
            }
            catch (Exception ex)
            {
                // GetFileSize is asked afresh for the remote size, and that size becomes the
                // restart offset, so only the bytes the server did not yet store are sent again.
                if (!append && IsConnectionLostException(ex) && ReconnectRetryLoop())
                {
                    //Restart doesn't have to be supported on the server side -1 if no size
                    long start = GetFileSize(remoteFile, true);

                    //No file was created remotely
                    if (start == DEFAULT_FILE_SIZE)
                        start = 0;

                    Logger.Log(string.Format(CultureInfo.InvariantCulture, "! Retry upload file {0}", localPath));
                    this.PutBinary(localPath, remoteFile, start, false);
                }
                else
                {
                    // Any other failure goes through ExceptionHandler and is then rethrown
                    // unchanged to the caller.
                    ExceptionHandler(ex);
                    //Send exceptions to caller
                    throw;
                }
            }
        }

        /// <summary>
        /// Uploads localStream in binary, resuming at restart with REST or APPE when the server
        /// allows it. It can optionally compress with MODE Z and can reconnect and resume on its
        /// own when the connection drops mid-send.
        /// </summary>
        private void PutBinary(Stream localStream, string remote, long restart, bool append)
        {
            //Set to null to force a GetFileSize refresh
            _fileSizeList = null;

            // The cached remote file sizes are dropped first so a later GetFileSize reads the new
            // size; a negative offset is treated as zero.
            if (restart < 0)
                restart = 0;

            //File has already been transferred
            if (localStream.Length > 0 && restart == localStream.Length && !_chunkMode)
            {
                // Example: a 500-byte stream with restart 500 means the server already holds the
                // whole file, so no command is sent; chunk mode skips this check.
                this.Logger.Log("File already transferrred completely, exiting.");
                return;
            }

            TransferProgressChangedEventArgs fileArgs = new TransferProgressChangedEventArgs();
            // Example: a 1000-byte stream with restart 300 reports 700 bytes to transfer.
            fileArgs.TotalBytesToTransfer = localStream.Length - restart;

            //MODE Z
            bool useCompression = false;
            ZOutputStream zOut = null;


            WriteCommand("TYPE {0}", "I");
            WaitResponse(200);

            // As in GetBinary, compression is used only if the server answers MODE Z with 200.
            if (this.UseModeZ && localStream.Length < long.MaxValue)
            {
                this.WriteCommand("MODE Z");
                this.WaitResponse();
                if (this.LastFtpResponse.Code == 200)
                {
                    useCompression = true;
                }
            }

            try
            {
                PrepareSockets();

                // REST is preferred when the server supports it; the reply code is checked here
                // directly rather than through WaitResponse.
                if (restart > 0 && RestartSupported)
                {
                    //Seek only in non chunk mode, in chunk mode the data being written is already seeked
                    if (!_chunkMode)
                        localStream.Seek(restart, SeekOrigin.Begin);

                    WriteCommand("REST {0}", restart);
                    WaitResponse(0);

                    // A 5xx reply means REST failed, so APPE is used if the server supports it,
                    // keeping the stream at the restart offset.
                    if (LastFtpResponse.Code.ToString().StartsWith("5"))
                    {
                        Logger.Log("* This FTP Server does not support resume transfer. Attempting to Append.");

                        //We cannot append if it is not supported
                        if (AppendSupported)
                        {
                            append = true;
                        }
                        else
                        {
                            // Without APPE the only option is a full STOR from byte zero, so the
                            // stream is rewound outside chunk mode.
                            if (!_chunkMode)
                                localStream.Seek(0, SeekOrigin.Begin);
                        }
                    }

                }
                else if (restart > 0 && AppendSupported)
                {
                    //Seek only in non chunk mode, in chunk mode the data being written is already seeked
                    if (!_chunkMode)
                        localStream.Seek(restart, SeekOrigin.Begin);

                    // Without REST support, APPE with the stream positioned at restart adds the
                    // missing tail to the remote file; with restart zero the stream is rewound and
                    // the whole file is sent.
                    append = true;
                }
                else
                {
                    //If we are looking for a restart, but restart is O, we are at the beginning
                    if (localStream.Position > 0)
                        localStream.Seek(0, SeekOrigin.Begin);
                }


                // APPE adds to the end of the remote file while STOR creates or overwrites it;
                // both are answered by 125 or 150 before data flows.
                if (append)
                {
                    WriteCommand("APPE {0}", remote);
                }
                else
                {
                    WriteCommand("STOR {0}", remote);
                }


                WaitResponse(125, 150);

                if (!UsePassive)
                {
                    _socketData = _socketListen.Accept();
                    _socketListen.Close();
                }
                else
                {
                    _socketData.AuthenticateStream();
                }

                // BufferSize sets the size of each read and send.
                byte[] buffer = new byte[this.BufferSize];
                int bytes;

                ThrottleBytesRead = 0;
                ThrottlePoll = 0;
                ThrottleStart = DateTime.Now;

                if (TransferStart == DateTime.MinValue)
                    TransferStart = DateTime.Now;

                if (useCompression)
                {
                    // Compression level 6 is used; the ZOutputStream wraps the socket's
                    // ProxyStream, so every write below goes through the compressor.
                    zOut = new ZOutputStream(_socketData.ProxyStream, 6);
                }

                // Reading stops when the local stream returns zero bytes, which marks the end of
                // the data to upload.
                while ((bytes = localStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    try
                    {
                        if (useCompression)
                        {
                            zOut.Write(buffer, 0, bytes);
                        }
                        else
                        {
                            _socketData.Send(buffer, 0, bytes);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A dropped link during a send triggers UploadRetryLoop; on success the
                        // rest of the upload is handed to ResumeUploadStream and this call
                        // returns, while its finally block still runs.
                        if (IsConnectionLostException(ex) && UploadRetryLoop())
                        {
                            if (_chunkMode)
                            {
                                // In chunk mode the local stream holds only the new bytes, so the
                                // resume offset is how far the remote file has grown. Example:
                                // original length 1000, current remote size 1600, seek to 600.
                                long remoteRestart = GetFileSize(remote, false) - _chunkModeOriginalRemoteFileLength;
                                localStream.Seek(remoteRestart, SeekOrigin.Begin);
                            }

                            ResumeUploadStream(localStream, remote);
                            return;
                        }

                        throw;
                    }

                    // Cancel leaves with break rather than return so that zOut.finish below still
                    // runs for a compressed upload.
                    if (IsCancelled)
                    {
                        if (TransferCancelEvent != null)
                        {
                            TransferCancelEventArgs args = new TransferCancelEventArgs();
                            args.SessionGuid = this.SessionGuid;
                            args.CustomObject = CustomObject;
                            TransferCancelEvent(this, args);
                        }
                        break;
                    }

                    this.ProgressArgs.BytesTransferred += bytes;
                    ThrottleBytesRead += bytes;
                    Throttle();
                    //Defensive programming
                    fileArgs.BytesTransferred += bytes;

                    // callback to caller for progress monitoring
                    if (this.FileProgressEvent != null)
                    {
                        fileArgs.SessionGuid = this.SessionGuid;
                        fileArgs.CustomObject = this.CustomObject;

                        this.FileProgressEvent(this, fileArgs);
                    }

                    if (this.OverallProgressEvent != null)
                    {
                        ProgressArgs.SessionGuid = this.SessionGuid;
                        ProgressArgs.CustomObject = CustomObject;
                        OverallProgressEvent(this, this.ProgressArgs);
                    }
                }

                // finish writes the end of the compressed stream before the data socket is closed.
                if (useCompression)
                {
                    //This is a requirement, otherwise an IOException is thrown
                    zOut.finish();
                }

            }
            finally
            {
                // _chunkMode is reset on every exit, so chunk mode applies to a single call and
                // must be set again before the next one.
                _chunkMode = false;

                //Only abort if not an error
                if (!LastFtpResponse.Code.ToString().StartsWith("5"))
                {
                    // The compressor is disposed before the data socket is closed, and the
                    // server's final reply is read only afterwards.
                    if (useCompression && zOut != null)
                    {
                        zOut.Dispose();
                    }

                    _socketData.Close();
                    WaitResponse();

                    _socketListen.Close();
                    if (useCompression)
                    {
                        // The connection is switched back to stream mode for later transfers.
                        this.WriteCommand("MODE S");
                        this.WaitResponse();
                    }                    
                }
            }

            return;
        }

        #endregion

        #region Commands

        private string FormatPortCommand(IPEndPoint point)
        {
            // The address is taken as four bytes, so only IPv4 endpoints fit the six-number PORT
            // format.
            byte[] pieces = point.Address.GetAddressBytes();
            byte[] segments = BitConverter.GetBytes(point.Port);

            return string.Format("{0},{1},{2},{3},{4},{5}", pieces[0], pieces[1], pieces[2], pieces[3], segments[1], segments[0]);
        }

        private IPEndPoint ParsePasvResponse(string reply)
        {
            // When no reply was received there is nothing to parse, so the last command and reply
            // are raised as an FtpException.
            if (_noResponse)
                throw new FtpException(LastFtpCommand, this.LastFtpResponse);

            IPEndPoint returnValue;

            int openingBracket = reply.IndexOf('(');
            int closingBracket = reply.IndexOf(')');

            // With no parentheses, parsing starts just after the last "MODE" and runs to the end
            // of the text, so "227 Entering Passive Mode 10,0,0,5,4,1" yields "10,0,0,5,4,1".
            if (openingBracket < 0 && closingBracket < 0)
            {
                //227 Entering Passive Mode h1,h2,h3,h4,p1,p2
                //If the parentheses are missing, try to parse anyway
                openingBracket = reply.ToUpper().LastIndexOf("MODE") + 4;
                closingBracket = reply.Length;
            }

            // The text strictly between the brackets is parsed, such as "10,0,0,5,4,1" from
            // "(10,0,0,5,4,1)".
            string substring = reply.Substring(openingBracket + 1, closingBracket - openingBracket - 1);

            int[] segments = new int[6];
            int len = substring.Length;
            int finalOffset = 0;
            StringBuilder current = new StringBuilder();

            // Digits build up the current number, and a comma or the last character ends it; any
            // other character, an empty number, or a seventh number (which overruns the array and
            // is caught) raises "Malformed PASV reply".
            for (int i = 0; i < len && finalOffset <= 6; i++)
            {
                char currentChar = substring[i];

                if (Char.IsDigit(currentChar))
                {
                    current.Append(currentChar);
                }
                else if (currentChar != ',')
                {
                    throw new Exception("Malformed PASV reply: " + reply);
                }

                if (currentChar == ',' || i + 1 == len)
                {
                    try
                    {
                        segments[finalOffset++] = int.Parse(current.ToString());
                        current.Length = 0;
                    }
                    catch
                    {
                        throw new Exception("Malformed PASV reply: " + reply);
                    }
                }
            }
            string ipAddress = segments[0] + "." + segments[1] + "." + segments[2] + "." + segments[3];
            // The two port numbers form a big-endian port: 4,1 gives 4*256+1 = 1025.
            int port = (segments[4] << 8) + segments[5];

            IPAddress pasvAddress = IPAddress.Parse(ipAddress);
            // The control host is resolved so that a private address in the PASV reply can be
            // compared with the address actually connected to.
            IPAddress hostAddress = ProxySocket.ResolveHostName(this.HostAddress);

            if (ipAddress == null)
            {
                throw new Exception("ipAddress is null");
            }

            if (pasvAddress == null)
            {
                throw new Exception(string.Format("Could not parse ipAddress {0}", ipAddress));
            }

            //Check the PASV address for NAT like 10.x100.x.x 172.16-31.x.x 192.168.x.x
            if (UseHostForPasv ||
                (pasvAddress.ToString().StartsWith("10") ^ hostAddress.ToString().StartsWith("10")) ||
                (pasvAddress.ToString().StartsWith("172") ^ hostAddress.ToString().StartsWith("172")) ||
                (pasvAddress.ToString().StartsWith("192") ^ hostAddress.ToString().StartsWith("192")))
            {
                if (IPAddress.Parse(ipAddress).ToString() != ProxySocket.ResolveHostName(this.HostAddress).ToString())
                {
                    if (UseHostForPasv)
                        Logger.Log(string.Format("Using Host for PASV {0},{1}", ProxySocket.ResolveHostName(this.HostAddress), port));
                    else
                        Logger.Log(string.Format("NAT Detected using {0},{1}", ProxySocket.ResolveHostName(this.HostAddress), port));

                    returnValue = new IPEndPoint(ProxySocket.ResolveHostName(this.HostAddress), port);
                    return returnValue;
                }
            }

            returnValue = new IPEndPoint(IPAddress.Parse(ipAddress), port);

            return returnValue;

        }

        private void PrepareSockets()
        {
            // Must run before REST and RETR, STOR or APPE, because the server needs the data
            // endpoint before the transfer command.
            if (this.UsePassive)
            {
                //Passive mode, encrypt the control and data
                if ((Port == ImplicitSslPort && UsePort990ForImplicitSsl) || EnableSSL)
                {
                    this.WriteCommand("PROT P");
                    this.WaitResponse(200);
                }

                IPEndPoint point;

                // An IPv6 control endpoint uses EPSV, whose reply carries only a port; other
                // endpoints use PASV.
                if (this.IpEndPoint != null && this.IpEndPoint.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    this.WriteCommand("EPSV");
                    this.WaitResponse(new int[] { 200, 227, 229 });
                    point = this.ParseEpsvResponse(LastFtpResponse.Text);
                }
                else
                {
                    this.WriteCommand("PASV");
                    this.WaitResponse(200, 227);

                    // A PASV reply ending in port 0,0 is unusable, so the session is reconnected,
                    // the current directory restored and PASV asked again once.
                    if (LastFtpResponse.Text.EndsWith(",0,0)") || LastFtpResponse.Text.EndsWith(",0,0"))
                    {
                        this.Disconnect();
                        this.Connect(true);
                        this.ChangeDirectory(this.CurrentDirectory);
                        this.WriteCommand("PASV");
                        this.WaitResponse(200, 227);
                    }
                    point = this.ParsePasvResponse(LastFtpResponse.Text);
                }
                // The passive data socket is a new ProxySocket, encrypted under the same
                // conditions that sent PROT P above.
                this._socketData = new ProxySocket(this);

                if ((Port == ImplicitSslPort && UsePort990ForImplicitSsl) || EnableSSL)
                {
                    this._socketData.EnableSsl = true;
                }

                // SOCKS4, SOCKS5 and HTTP proxies also carry the data connection; for any other
                // proxy type the data socket connects directly.
                if ((Proxy.Type == ProxyType.Socks4 | Proxy.Type == ProxyType.Socks5) || Proxy.Type == ProxyType.Http)
                    this._socketData.Connect(point.Address.ToString(), point.Port, this.Proxy, true);
                else
                    this._socketData.Connect(point.Address.ToString(), point.Port, null, true);
            }
            else
            {
                //Active mode encrypt the control connection only, use plain text passive port, not supported with FTP proxies
                if ((Port == ImplicitSslPort && UsePort990ForImplicitSsl) || EnableSSL)
                {
                    // In active mode the listening socket inherits the SSL setting, so the
                    // accepted data connection uses it too.
                    this._socketListen.EnableSsl = true;
                }

                // The listener binds to the control socket's local endpoint so that the PORT
                // command advertises the address the server already reaches; a backlog of one fits
                // the single data connection.
                this._socketListen.Bind(this._socketControl.LocalEndPoint);
                this._socketListen.Listen(1);
                // PORT must succeed with 200 before the transfer command, after which the transfer
                // code calls Accept.
                this.WriteCommand("PORT {0}", FormatPortCommand(this._socketListen.LocalEndPoint));
                this.WaitResponse(200);
            }
        }

        private IPEndPoint ParseEpsvResponse(string text)
        {
            // Both parentheses must be present or the reply is rejected before any parsing.
            if (!text.Contains("("))
            {
                throw new Exception("Malformed EPSV reply, missing left parenthesis: " + text);
            }

            if (!text.Contains(")"))
            {
                throw new Exception("Malformed EPSV reply, missing right parenthesis: " + text);
            }

            // Text will be 229 Entering Extended Passive Mode (|||55410|) where 55410 is port
            text = text.Substring(text.IndexOf("(") + 1);
            // Everything after the opening parenthesis is passed through
            // Common.Util.ExtractNumbers and then converted to the port, so "(|||55410|)" gives
            // 55410.
            text = Common.Util.ExtractNumbers(text);

            // EPSV gives no address, so the data connection goes to the resolved control host.
            IPEndPoint point = new IPEndPoint(ProxySocket.ResolveHostName(this.HostAddress), Convert.ToInt32(text));

            return point;
        }

        internal void ChangeDirectory(string directory)
        {
            // Nothing is sent when the requested directory equals LastDirectory, which saves round
            // trips on repeated transfers in one folder.
            if (LastDirectory != directory)
            {
                InitDirectoryMode();

                // Outside exact mode the client first climbs back up with "CWD ..", once per
                // segment of LastDirectory, stopping at the first non-2xx reply. The requested
                // path is then sent as is; from the root no climbing happens.
                if (!ExactDirectoryMode)
                {
                    //We have a previous directory, go to the original root
                    if (!String.IsNullOrEmpty(LastDirectory))
                    {
                        //We will have the minimum changes, by comparing the two directories and seeing how they are different
                        if (LastDirectory != FtpDirectorySeparator.ToString())
                        {
                            //Get number of folders we need to go up by
                            int lastDirectorySegments = Common.Util.TakeOffEnd(LastDirectory, FtpDirectorySeparator.ToString()).Split(FtpDirectorySeparator).Length;

                            //Go up through the directories
                            for (int i = 0; i < lastDirectorySegments; i++)
                            {
                                WriteCommand("CWD {0}", "..");
                                this.WaitResponse();
                                //We keep going up while the server answers OK and stop once it refuses, for example at the root.
                                //We have to read to [250 CWD successful.] or 250- to get to the OK messages
                                if (!ValidResponse())
                                    break;
                            }
                        }
                    }
                }

                //Root directory
                if (directory.Length != 0)
                {
                    // Trailing separators and surrounding spaces are removed from paths longer
                    // than one character, so "/pub/" becomes "/pub" while "/" is kept.
                    if (directory.Length > 1)
                    {
                        //The last slash requires a / or blank
                        directory = directory.TrimEnd(this.FtpDirectorySeparator).Trim();
                    }

                    //As of version 8.7.3 we do not need to parse the command and can leave as is
                    if (ExactDirectoryMode && directory.Length > 1)
                    {
                        //Bug Fix for 8.7.6 SFTP exact directory mode not working if last character is a "/"
                        if (!directory.StartsWith(this.FtpDirectorySeparator.ToString()))
                            directory = this.FtpDirectorySeparator.ToString() + directory;
                    }

                    WriteCommand("CWD {0}", directory);
                    WaitResponse();

                    // Any non-2xx reply gets a readable message and is raised as an FtpException;
                    // LastDirectory is updated only after success.
                    if (!ValidResponse())
                    {
                        LastFtpResponse.Text = "FTP directory does not exist or the logged in user does not have access to the directory";
                        throw new FtpException(LastFtpCommand, LastFtpResponse);
                    }

                    LastDirectory = directory;
                }
            }
        }

        private bool ValidResponse()
        {
            // Any 2xx reply counts as success.
            return (LastFtpResponse.Code >= 200 && LastFtpResponse.Code < 300);
        }

        private void WriteCommand(string command, params object[] args)
        {
            // The command is formatted before the connection check so the exception text shows the
            // full command.
            string cmd = String.Format(command, args);

            // A missing or disconnected control socket raises an exception instead of writing.
            if (_socketControl != null && _socketControl.Connected)
            {
                string maskedCommand = cmd;

                // The user name is masked only in a command beginning with "user" in any letter
                // case, replacing both the name as given and its lower-case form.
                if (MaskUserNamePassword)
                {
                    if (command.ToLower().StartsWith("user"))
                    {
                        maskedCommand = maskedCommand.Replace(this.UserName, "****");
                        maskedCommand = maskedCommand.Replace(this.UserName.ToLower(), "****");
                    }
                }

                // The password is masked in every logged command whenever one is set, even when
                // MaskUserNamePassword is off.
                if (!string.IsNullOrEmpty(Password))
                    maskedCommand = maskedCommand.Replace(Password, "****");

                Logger.Log(">" + maskedCommand);

                // LastFtpCommand holds the unmasked text, which later errors and events report.
                LastFtpCommand = new FtpCommand(cmd);
                _socketControl.WriteLine(cmd);

                if (command == "TYPE I")
                    this._inBinaryMode = true;
                else if (command == "TYPE A")
                    this._inBinaryMode = false;

                // Listeners receive the command and parameter as parsed into LastFtpCommand.
                if (CommandSentEvent != null)
                {
                    CommandSentEventArgs args2 = default(CommandSentEventArgs);
                    args2.command = LastFtpCommand.Command;
                    args2.param = LastFtpCommand.Param;

                    this.CommandSentEvent(this, args2);
                }
            }
            else
            {
                throw new Exception("Not connected for command: " + cmd);
            }
        }

        private void WaitResponse(int code = 0)
        {
            // Each overload packs its expected codes into a list and passes them, with a second
            // argument of 0, to the main WaitResponse overload; calling with no argument passes
            // code 0.
            List<int> codeList = new List<int>();
            codeList.Add(code);
            WaitResponse(codeList, 0);
        }

        private void WaitResponse(int code1, int code2)
        {
            // Used where either of two replies is normal, such as 125 or 150 before a transfer.
            List<int> codeList = new List<int>();
            codeList.Add(code1);
            codeList.Add(code2);

            WaitResponse(codeList, 0);
        }

        private void WaitResponse(IEnumerable<int> codes)
        {
            // Used for the closing replies of a transfer, where several codes are acceptable.
            List<int> codeList = new List<int>();
            codeList.AddRange(codes);

            WaitResponse(codeList, 0);
        }
        #endregion

        #region Misc Methods
        private string MaskPassword(string message)
        {
            // A null message is returned as null, and nothing is replaced when
            // MaskUserNamePassword is off.
            if (message == null)
                return null;

            // Each non-empty proxy credential, account name, account password and login password
            // is replaced by "****" in turn.
            if (MaskUserNamePassword)
            {
                if (!String.IsNullOrEmpty(Proxy.UserName))
                    message = message.Replace(Proxy.UserName, "****");

                if (!String.IsNullOrEmpty(Proxy.Password))
                    message = message.Replace(Proxy.Password, "****");

                if (!String.IsNullOrEmpty(this.AccountName))
                    message = message.Replace(AccountName, "****");

                if (!String.IsNullOrEmpty(this.AccountPassword))
                    message = message.Replace(AccountPassword, "****");

                if (!String.IsNullOrEmpty(Password))
                    message = message.Replace(Password, "****");

                // The user name is masked only when the last command was USER, in its given and
                // lower-case forms.
                if (this.LastFtpCommand != null && this.LastFtpCommand.Command.ToLower().StartsWith("user"))
                {
                    message = message.Replace(this.UserName, "****");
                    message = message.Replace(this.UserName.ToLower(), "****");
                }
            }

            return message;
        }


        #endregion

    }
}
