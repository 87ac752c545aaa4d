namespace KellermanSoftware.NetFtpLibrary
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using KellermanSoftware.Common;
    using KellermanSoftware.NetFtpLibrary.Sockets;
    using System.Security.Principal;

    /// <summary>
    /// .NET FTP Library
    /// </summary>
    public partial class FTP : IDisposable
    {
        #region Events

        /// <summary>
        /// Fired whenever a command is sent from the client to the server
        /// </summary>
        /// <param name="command"></param>
        public struct CommandSentEventArgs
        {
            public string command;
            public string param;
        }

        /// <summary>
        /// Fired whenever a command is sent from the client to the server
        /// </summary>
        /// <param name="sender">The object that sent this event</param>
        /// <param name="e">Contains the arguments of the command sent</param>
        public delegate void CommandSentEventHandler(Object sender, CommandSentEventArgs e);

        /// <summary>
        /// Fired whenever any exception occurs
        /// </summary>
        /// <param name="exception"></param>
        public delegate void FailureEventHandler(
            System.Object sender,
            Exception e);

        /// <summary>
        /// Fired whenever any response is received from the server
        /// </summary>
        /// <param name="response"></param>
        public struct ResponseReceivedEventArgs
        {
            public string code;
            public string text;
        }

        /// <summary>
        /// Fired whenever any response is received from the server
        /// </summary>
        /// <param name="sender">The object that sent this event</param>
        /// <param name="e">Contains the arguments of the response received</param>
        public delegate void ResponseReceivedEventHandler(Object sender, ResponseReceivedEventArgs e);

        /// <summary>
        /// Event Handler delegate Signature
        /// </summary>
        /// <param name="sender">The object that sent this event</param>
        /// <param name="e">Contains the total byte count of the transfer</param>
        public delegate void FileTransferCompleteEventHandler(System.Object sender,
            FileCompleteEventArgs e);

        /// <summary>
        /// Event Handler delegate Signature for the TransferFailed event.
        /// </summary>
        /// <param name="sender">The object that sent this event</param>
        /// <param name="e">Contains the collection of transfers that failed</param>
        public delegate void TransferCancelEventHandler(System.Object sender,
            TransferCancelEventArgs e);

        /// <summary>
        /// Event Handler delegate Signature
        /// </summary>
        /// <param name="sender">The object that sent this event</param>
        /// <param name="e">Contains the total byte count of the transfer</param>
        public delegate void TransferCompleteEventHandler(System.Object sender,
            TransferCompletedEventArgs e);

        /// <summary>
        /// Event Handler delegate Signature
        /// </summary>
        /// <param name="sender">The object that sent this event</param>
        /// <param name="e">Contains details of the current transfer progress</param>
        public delegate void TransferProgressChangedEventHandler(System.Object sender,
            TransferProgressChangedEventArgs e);

        /// <summary>
        /// Event Handler delegate Signature
        /// </summary>
        /// <param name="sender">The object that send this event</param>
        /// <param name="e">Contains the filename that begins a directory transfer or file transfer</param>
        public delegate void TransferStartedEventHandler(System.Object sender,
            TransferStartedEventArgs e);

        /// <summary>
        /// Event Handler delegate Signature for Custom Logging events.
        /// The logging string can then be sent to your own libraries or custom log files
        /// </summary>
        /// <param name="sender">The object that sent this event</param>
        /// <param name="message">A logging message</param>
        public delegate void CustomLoggerEventHandler(System.Object sender,
            string message);

        #endregion Events

        #region Internal Methods      

        /// <summary>
        /// Reads a complete response from the server and stores it in LastFtpResponse
        /// </summary>
        void WaitResponse(IList<int> codes, int depth)
        {
            //If we are dead get out of here
            if (_socketControl == null || !_socketControl.Connected)
                return;
            string s = string.Empty;
            if (_socketControl.EndOfStream)
            {
                _noResponse = true;
                Logger.Log(">No Response From FTP Server");
                LastFtpResponse = new FtpResponse(500, "No Response From FTP Server");
                return;
            }
            if (_noResponse)
            {
                _noResponse = false;
                WaitResponse(0);
            }

            string response = _socketControl.ReadLine();
            if (response == null)
            {
                if (LastFtpCommand.Command.StartsWith("PASV"))
                {
                    FtpResponse expectedResponse = new FtpResponse(500, "No Response From FTP Server");
                    throw new FtpException(LastFtpCommand, expectedResponse);
                }

                throw new ConnectionException(ConnectionStatus.ConnectionLost);
            }

            string log = response;
            log = MaskPassword(log);

            if (LastFtpResponse != null && (!LastFtpResponse.Dash && LastFtpResponse.Code == 0))
            {
                s = LastFtpResponse.Text;
            }

            Logger.Log(">" + log);
            LastFtpResponse = new FtpResponse(response);

            if (this.ResponseReceivedEvent != null)
            {
                ResponseReceivedEventArgs e = new ResponseReceivedEventArgs();
                e.code = LastFtpResponse.Code.ToString();
                e.text = LastFtpResponse.Text;

                this.ResponseReceivedEvent(this, e);
            }

            FtpCommand maskedFtpCommand = null;
            if (LastFtpCommand != null)
            {
                //Lets start the masking here and only raise our exception with the masked value
                maskedFtpCommand = new FtpCommand(MaskPassword(LastFtpCommand.ToString()));            
            }
            
            if (depth == 0)
            {
                if (codes[0] > 0 && !codes.Contains(LastFtpResponse.Code))
                {                    
                    throw new FtpException(maskedFtpCommand, LastFtpResponse);
                }
            }
            else
            {
                if (s.Length > 0)
                {
                    if (LastFtpResponse.Code > 0 && LastFtpResponse.Text.ToUpper().StartsWith("END"))
                        LastFtpResponse.Text = string.Format("{0}{1}", s, Environment.NewLine);
                    else
                        LastFtpResponse.Text = string.Format("{0}{1}{2}", s, Environment.NewLine, LastFtpResponse.Text);
                }

                if (LastFtpResponse.Code == 0)
                {
                    WaitResponse(codes, (depth + 1));
                }
                else
                {
                    if (codes[0] > 0 && !codes.Contains(LastFtpResponse.Code))
                    {                        
                        throw new FtpException(maskedFtpCommand, LastFtpResponse);
                    }
                }
            }

            if (LastFtpResponse.Dash) //Special processing for multi line/dash responses
            {
                int code;
                do
                {
                    response = _socketControl.ReadLine();
                    Logger.Log(">" + response);
                    int.TryParse(Util.GetField(response, 1, " "), out code);
                    //Every line is kept, the last one too: it holds the answer of some commands (XCRC)
                    LastFtpResponse.Text += string.Format("{0}{1}", Environment.NewLine, response);
                } while (code != LastFtpResponse.Code);
            }

            LastSuccessfulTime = DateTime.Now;

        }

        /// <summary>
        /// We open new sockets on every call. We need to make sure we close them if the client called close or not
        /// </summary>
        void CloseSockets()
        {
            _inBinaryMode = false;

            try
            {
                if (_socketListen != null)
                    _socketListen.Close();
            }
            catch (Exception)
            {
            }

            try
            {
                if (_socketData != null)
                    _socketData.Close();
            }
            catch (Exception)
            {
            }

            try
            {
                if (_socketControl != null)
                    _socketControl.Close();
            }
            catch (Exception)
            {
            }
        }

        void CreateSocketControls()
        {            
                _socketControl = new ProxySocket(this);
                _socketData = new ProxySocket(this);
                _socketListen = new ProxySocket(this);            
        }
             
        /// <summary>
        /// If we see FILE and DIR entries that are the same replace the one labeled DIR with FILE
        /// </summary>
        /// <param name="list"></param>
        void MarkLinkedDirectoryOrFile(List<FTPFileInfo> list)
        {
            //Loop through all files
            foreach (FTPFileInfo info1 in list)
            {
                //If it is a file link check to see if there are any directories with that name
                if (info1.IsLinked)
                {
                    //Loop through all directories
                    foreach (FTPFileInfo info2 in list)
                    {
                        //Directory with this name found
                        if (info1.LinkedName == info2.FileName)
                        {
                            //Mark it as a file instead of a directory
                            info1.IsDirectory = false;
                            break;
                        }
                    }
                }
            }
            
        }

        DateTime ParseTime(string time)
        {
            Regex r;
            Match m;

            if (_lastDateRegex != null)
            {
                m = _lastDateRegex.Match(time);
                if (m.Success)
                {
                    return GetMatchedDateTime(m);
                }
            }

            foreach (string rDate in DateParseFormats)
            {
                r = RegexCache.Find(rDate);
                m = r.Match(time);
                if (m.Success)
                {
                    _lastDateRegex = r;
                    return GetMatchedDateTime(m);
                }
            }

            return DateTime.Today;
        }

        private DateTime GetMatchedDateTime(Match match)
        {
            DateTime dt = DateTime.Now;

            //Get the year
            int year = dt.Year;
            if (match.Groups["year"].Success)
            {
                year = Int32.Parse(match.Groups["year"].Value);
                if (year < 100)
                {
                    if (year < 70)
                    {
                        year += 2000;
                    }
                    else
                    {
                        year += 1900;
                    }
                }
            }

            //Get the month
            int month = 1;
            if (match.Groups["month"].Value.Length > 2)
            {
                switch (match.Groups["month"].Value.ToLower())
                {
                    case "jan":
                        month = 1;
                        break;
                    case "feb":
                        month = 2;
                        break;
                    case "mar":
                        month = 3;
                        break;
                    case "apr":
                        month = 4;
                        break;
                    case "may":
                        month = 5;
                        break;
                    case "jun":
                        month = 6;
                        break;
                    case "jul":
                        month = 7;
                        break;
                    case "aug":
                        month = 8;
                        break;
                    case "sep":
                        month = 9;
                        break;
                    case "oct":
                        month = 10;
                        break;
                    case "nov":
                        month = 11;
                        break;
                    case "dec":
                        month = 12;
                        break;
                }
            }
            else
            {
                month = Int32.Parse(match.Groups["month"].Value);
                if (month <= 0 || month > 12)
                {
                    //Value is not valid ignore it
                    month = 1;
                }
            }

            //Get the hour and minutes
            int hour = 0;
            if (match.Groups["hour"].Success)
            {
                hour = Int32.Parse(match.Groups["hour"].Value);
                if (hour <= 11 && match.Groups["m"].Value.ToLower().Equals("pm"))
                {
                    hour += 12;
                }
                if (hour == 12 && match.Groups["m"].Value.ToLower().Equals("am"))
                {
                    hour = 0;
                }
            }

            int minute = 0;
            if (match.Groups["minute"].Success)
            {
                minute = Int32.Parse(match.Groups["minute"].Value);
                if (minute > 59)
                {
                    //Value is not valid ignore it
                    minute = 0;
                }
            }

            //Get the seconds
            int second = 0;
            if (match.Groups["second"].Success)
            {
                second = Int32.Parse(match.Groups["second"].Value);
                if (second > 59)
                {
                    //Value is not valid ignore it
                    second = 0;
                }
            }

            int day = Int32.Parse(match.Groups["day"].Value);
            if (day == 0 || day > 31)
            {
                day = 1;
            }


            //Year is missing
            if (!match.Groups["year"].Success)
            {
                //Date but no year is displayed
                //Must be in the past 12 months
                if (month > DateTime.Now.Month || (month == DateTime.Now.Month && day > DateTime.Now.Day))
                {
                    year = DateTime.Now.Year - 1;
                }
            }

            try
            {
                dt = new DateTime(year, month, day, hour, minute, second);
            }
            catch
            {
                dt = DateTime.Today;
            }

            return dt;
        }

        private string ParseVms(string response)
        {
            #region VMS

            Regex r1 = new Regex("Total of \\d+ blocks in \\d+ files.");
            Match m1 = r1.Match(response);

            int lineCount = 0;
            StringBuilder sbBuilder = new StringBuilder(response.Length);
            if (m1.Success)
            {
                string[] lines = response.Split('\n');

                foreach (string s in lines)
                {
                    if (lineCount > 0 && s.Length > 0 && s.IndexOf("Total of ") < 0)
                    {
                        sbBuilder.Append(s);
                        sbBuilder.Append("\n");
                        lineCount++;
                    }

                    if (s.Length > 0 && s.IndexOf("Total of ") < 0)
                        lineCount++;
                }


                response = sbBuilder.ToString();
            }



            #endregion

            return response;
        }

        private Match FindRegex(string fileListing)
        {
            Regex r;
            Match line;

            if (_lastFileRegex != null)
            {
                line = _lastFileRegex.Match(fileListing);
                if (line.Success)
                {
                    return line;
                }
            }

            foreach (string rFile in DirectoryParseFormats)
            {
                r = RegexCache.Find(rFile);
                line = r.Match(fileListing);
                if (line.Success)
                {
                    _lastFileRegex = r;
                    return line;
                }
            }
            return null;
        }

        private long GetFileSizeInTheDirectory(string fileName)
        {
            long size = 0;
            if (_fileSizeList == null ||
                 CurrentDirectory != _lastFileSizeDirectory)
            {
                _lastFileSizeDirectory = CurrentDirectory;
                _fileSizeList = GetDirectoryListing();
            }
            else
            {
                Logger.Log("Using cached file list.");
            }

            foreach (FTPFileInfo fi in _fileSizeList)
            {
                if (!fi.IsDirectory && fi.FileName.ToLower() == fileName)
                {
                    size = fi.SizeInBytes;
                    break;
                }
            }

            //If the file size was not present use the default
            if (size == 0)
            {
                size = FTP.DEFAULT_FILE_SIZE;
            }

            return size;
        }
        #endregion Internal Methods

        #region Helper Classes
       
        private void EndSiteToSiteTransferFile(IAsyncResult result)
        {
            SiteToSiteStream stream = (SiteToSiteStream)result.AsyncState;
            stream?.Dispose();
        }

        #endregion Helper Classes

        private static string AssemblyMajorVersion => typeof(FTP).GetTypeInfo().Assembly.GetName().Version.Major.ToString();       

        #region Site To Site Threaded Operations

        internal delegate void TransferStreamDelegate(Stream localStream, string ftpPath, long restart);

        internal delegate void TransferFileDelegate(string localFilePath, string ftpFileName, long restart);

        internal delegate void SiteToSiteDirectorySynchronizationDelegate(FTP destination, string ftpDirectory);

        internal delegate List<TransferInfo> TransferDirectoryDelegate(string localDirectory, string ftpDirectory, bool subDirectories, DirectoryTransferModes mode, object filter);

        #endregion
    }
}
