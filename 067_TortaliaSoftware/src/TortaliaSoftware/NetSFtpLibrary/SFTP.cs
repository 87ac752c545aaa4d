using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using KellermanSoftware.Common;
using KellermanSoftware.EncryptionLibrary;
using TortaliaSoftware.NetSFtpLibrary.Interfaces;

namespace TortaliaSoftware.NetSFtpLibrary
{
    /// <summary>
    /// FTP: File Transfer Protocol
    /// http://www.ietf.org/rfc/rfc959.txt
    /// https://tools.ietf.org/html/draft-ietf-secsh-filexfer-02
    /// 
    /// This class is the main class for sending files to and from an FTP server
    /// </summary>
    public partial class SFTP : IDisposable
    {
        /// <summary>
        /// FXP is not supported
        /// http://www.ftpplanet.com/ftpresources/FXP.htm
        /// Uploads the file to the FTP server
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <returns>The files successfully transfered</returns>
        public List<TransferInfo> UploadDirectory(String localDirectory, String ftpDirectory)
        {
            try
            {
                // A new transfer is refused while an async one is running, but calls made from
                // inside the library are let through so the background worker can reuse these
                // public methods.
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                List<TransferInfo> retValue = UploadDirectory(localDirectory, ftpDirectory, true,
                    DirectoryTransferModes.Normal, null);

                // IsBusy is cleared only on success; if UploadDirectory throws, it stays true
                // after the exception is rethrown.
                IsBusy = false;
                return retValue;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously uploads the file to the FTP server
        /// You can monitor the progress by setting up event handlers in the PublicSFTP
        /// The OnTransferCompleted event is raised when the download is complete
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="customObject">A custom object you wish to work with in the OnTransferCompleted event</param>
        public void UploadDirectoryAsync(String localDirectory, String ftpDirectory, Object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                // AsyncInProgress is set before validation, so a failing check throws with the
                // flag still set; later calls are then refused by CheckAsyncTransfer.
                AsyncInProgress = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                // Progress counters are reset before the background start so event handlers do not
                // see totals from an earlier transfer.
                ClearProgress();

                CustomObject = customObject;

                // BeginInvoke runs the private UploadDirectory on a thread-pool thread; with no
                // callback, completion is reported only through the OnTransferCompleted event.
                TransferDirectoryDelegate transferDelegate = UploadDirectory;
                // Recursion into subfolders is always on for this overload.
                transferDelegate.BeginInvoke(localDirectory, ftpDirectory, true, DirectoryTransferModes.Normal, null,
                                                null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously uploads the file to the FTP server
        /// You can monitor the progress by setting up event handlers in the PublicSFTP
        /// The OnTransferCompleted event is raised when the download is complete
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        public void UploadDirectoryAsync(String localDirectory, String ftpDirectory)
        {
            try
            {                
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                // The inner overload repeats the async check; the outer one is kept so the
                // exception is raised before any state changes.
                UploadDirectoryAsync(localDirectory, ftpDirectory, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// FXP is not supported
        /// http://www.ftpplanet.com/ftpresources/FXP.htm
        /// Uploads the file to the FTP server
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="subDirectories">Send including subdirectories</param>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <returns>The files successfully transfered</returns>
        public List<TransferInfo> UploadDirectory(String localDirectory, String ftpDirectory, Boolean subDirectories,
                                             DateTime startDate, DateTime endDate)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                // The DateRange is built here and given to the core upload as its filter object,
                // so both dates reach it unchanged.
                List<TransferInfo> retValue = UploadDirectory(localDirectory, ftpDirectory, subDirectories,
                                                              DirectoryTransferModes.DateRange,
                                                              new DateRange(startDate, endDate));

                IsBusy = false;
                return retValue;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously uploads the file to the FTP server
        /// You can monitor the progress by setting up event handlers in the PublicSFTP
        /// The OnTransferCompleted event is raised when the download is complete
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="subDirectories">Send including subdirectories</param>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <param name="customObject">A custom object you wish to work with in the OnTransferCompleted event</param>
        public void UploadDirectoryAsync(String localDirectory, String ftpDirectory, Boolean subDirectories,
                                             DateTime startDate, DateTime endDate, Object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                ClearProgress();

                CustomObject = customObject;

                TransferDirectoryDelegate transferDelegate = UploadDirectory;
                transferDelegate.BeginInvoke(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.DateRange, new DateRange(startDate, endDate),
                                             null, null);

            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously uploads the file to the FTP server
        /// You can monitor the progress by setting up event handlers in the PublicSFTP
        /// The OnTransferCompleted event is raised when the download is complete
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="subDirectories">Send including subdirectories</param>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        public void UploadDirectoryAsync(String localDirectory, String ftpDirectory, Boolean subDirectories,
                                             DateTime startDate, DateTime endDate)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                UploadDirectoryAsync(localDirectory, ftpDirectory, subDirectories, startDate, endDate, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// FXP is not supported
        /// http://www.ftpplanet.com/ftpresources/FXP.htm
        /// Uploads the file to the FTP server
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="subDirectories">Send including subdirectories</param>
        /// <param name="minSizeInBytes">Minimum size in bytes</param>
        /// <param name="maxSizeInBytes">Maximum size in bytes</param>
        /// <returns>The files successfully transfered</returns>
        public List<TransferInfo> UploadDirectory(String localDirectory, String ftpDirectory, Boolean subDirectories,
                                             int minSizeInBytes, int maxSizeInBytes)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                // Sizes are int, so the byte range here is limited to about 2 GB.
                List<TransferInfo> retValue = UploadDirectory(localDirectory, ftpDirectory, subDirectories,
                                                              DirectoryTransferModes.ByteSize,
                                                              new ByteRange(minSizeInBytes, maxSizeInBytes));

                IsBusy = false;
                return retValue;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously uploads the file to the FTP server
        /// You can monitor the progress by setting up event handlers in the PublicSFTP
        /// The OnTransferCompleted event is raised when the download is complete
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="subDirectories">Send including subdirectories</param>
        /// <param name="minSizeInBytes">Minimum size in bytes</param>
        /// <param name="maxSizeInBytes">Maximum size in bytes</param>
        /// <param name="customObject">A custom object you wish to work with in the OnTransferCompleted event</param>
        public void UploadDirectoryAsync(String localDirectory, String ftpDirectory, Boolean subDirectories,
                                             int minSizeInBytes, int maxSizeInBytes, Object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                ClearProgress();

                CustomObject = customObject;

                TransferDirectoryDelegate transferDelegate = UploadDirectory;
                transferDelegate.BeginInvoke(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.ByteSize, new ByteRange(minSizeInBytes, maxSizeInBytes),
                                             null, null);

            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously uploads the file to the FTP server
        /// You can monitor the progress by setting up event handlers in the PublicSFTP
        /// The OnTransferCompleted event is raised when the download is complete
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="subDirectories">Send including subdirectories</param>
        /// <param name="minSizeInBytes">Minimum size in bytes</param>
        /// <param name="maxSizeInBytes">Maximum size in bytes</param>
        public void UploadDirectoryAsync(String localDirectory, String ftpDirectory, Boolean subDirectories,
                                         int minSizeInBytes, int maxSizeInBytes)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                UploadDirectoryAsync(localDirectory, ftpDirectory, subDirectories, minSizeInBytes, maxSizeInBytes, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// FXP is not supported
        /// http://www.ftpplanet.com/ftpresources/FXP.htm
        /// Uploads the file to the FTP server
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="subDirectories">Send including subdirectories</param>
        /// <param name="wildCardPattern">A WildCard. See the WildcardToRegex method for a description</param>
        /// <returns>The files successfully transfered</returns>
        public List<TransferInfo> UploadDirectory(String localDirectory, String ftpDirectory, Boolean subDirectories,
                                             String wildCardPattern)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                // The wildcard string is passed unconverted; the core upload handles it for
                // Pattern mode.
                List<TransferInfo> retValue = UploadDirectory(localDirectory, ftpDirectory, subDirectories,
                                                              DirectoryTransferModes.Pattern, wildCardPattern);

                IsBusy = false;
                return retValue;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously uploads the file to the FTP server
        /// You can monitor the progress by setting up event handlers in the PublicSFTP
        /// The OnTransferCompleted event is raised when the download is complete
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="subDirectories">Send including subdirectories</param>
        /// <param name="wildCardPattern">A WildCard. See the WildcardToRegex method for a description</param>
        /// <param name="customObject">A custom object you wish to work with in the OnTransferCompleted event</param>
        public void UploadDirectoryAsync(String localDirectory, String ftpDirectory, Boolean subDirectories,
                                         String wildCardPattern, Object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                ClearProgress();

                CustomObject = customObject;

                TransferDirectoryDelegate transferDelegate = UploadDirectory;
                transferDelegate.BeginInvoke(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.Pattern, wildCardPattern,
                                                null, null);

            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously uploads the file to the FTP server
        /// You can monitor the progress by setting up event handlers in the PublicSFTP
        /// The OnTransferCompleted event is raised when the download is complete
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="subDirectories">Send including subdirectories</param>
        /// <param name="wildCardPattern">A WildCard. See the WildcardToRegex method for a description</param>
        public void UploadDirectoryAsync(String localDirectory, String ftpDirectory, Boolean subDirectories,
                                         String wildCardPattern)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                UploadDirectoryAsync(localDirectory, ftpDirectory, subDirectories, wildCardPattern, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// FXP is not supported
        /// http://www.ftpplanet.com/ftpresources/FXP.htm
        /// Uploads the file to the FTP server
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="subDirectories">Send including subdirectories</param>
        /// <param name="regularExpression">A Regular Expression pattern to filter the files being uploaded</param>
        /// <returns>The files successfully transfered</returns>
        public List<TransferInfo> UploadDirectory(String localDirectory, String ftpDirectory, Boolean subDirectories,
                                             Regex regularExpression)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                List<TransferInfo> retValue = UploadDirectory(localDirectory, ftpDirectory, subDirectories,
                                                              DirectoryTransferModes.Regex, regularExpression);

                IsBusy = false;
                return retValue;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously uploads the file to the FTP server
        /// You can monitor the progress by setting up event handlers in the PublicSFTP
        /// The OnTransferCompleted event is raised when the download is complete
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="subDirectories">Send including subdirectories</param>
        /// <param name="regularExpression">A Regular Expression pattern to filter the files being uploaded</param>
        /// <param name="customObject">A custom object you wish to work with in the OnTransferCompleted event</param>
        public void UploadDirectoryAsync(String localDirectory, String ftpDirectory, Boolean subDirectories,
                                         Regex regularExpression, Object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                ClearProgress();

                CustomObject = customObject;

                TransferDirectoryDelegate transferDelegate = UploadDirectory;
                transferDelegate.BeginInvoke(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.Regex, regularExpression,
                                                null, null);

            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously uploads the file to the FTP server
        /// You can monitor the progress by setting up event handlers in the PublicSFTP
        /// The OnTransferCompleted event is raised when the download is complete
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="subDirectories">Send including subdirectories</param>
        /// <param name="regularExpression">A Regular Expression pattern to filter the files being uploaded</param>
        public void UploadDirectoryAsync(String localDirectory, String ftpDirectory, Boolean subDirectories,
                                         Regex regularExpression)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                UploadDirectoryAsync(localDirectory, ftpDirectory, subDirectories, regularExpression, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// FXP is not supported
        /// http://www.ftpplanet.com/ftpresources/FXP.htm
        /// Uploads the file to the FTP server
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <returns>The files successfully transfered</returns>
        public List<TransferInfo> SynchronizeUpload(String localDirectory, String ftpDirectory)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);
                
                // Sync mode always includes subfolders in this overload.
                var retValue =  UploadDirectory(localDirectory, ftpDirectory, true, DirectoryTransferModes.Sync, null);

                IsBusy = false;
                return retValue;                
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// FXP is not supported
        /// http://www.ftpplanet.com/ftpresources/FXP.htm
        /// Uploads the file to the FTP server
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <returns>The files successfully transfered</returns>
        public List<TransferInfo> SynchronizeUploadWithDelete(String localDirectory, String ftpDirectory)
        {
            try 
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);
                // The extra local check applies only to the delete variant, because that mode can
                // remove remote files that are not present locally.
                VerifyLocalDirectoryForUploadWithDelete(localDirectory);

                // This returns without clearing IsBusy, unlike the plain Sync overload.
                return UploadDirectory(localDirectory, ftpDirectory, true, DirectoryTransferModes.SyncWithDelete, null);                
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously uploads the file to the FTP server
        /// You can monitor the progress by setting up event handlers in the PublicSFTP
        /// The OnTransferCompleted event is raised when the download is complete
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="customObject">A custom object you wish to work with in the OnTransferCompleted event</param>
        public void SynchronizeUploadAsync(String localDirectory, String ftpDirectory, Object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                // Unlike the plain async upload, progress is not cleared before a sync starts.
                CustomObject = customObject;

                TransferDirectoryDelegate transferDelegate = UploadDirectory;
                transferDelegate.BeginInvoke(localDirectory, ftpDirectory, true, DirectoryTransferModes.Sync, null, null,
                                             null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously uploads the file to the FTP server
        /// You can monitor the progress by setting up event handlers in the PublicSFTP
        /// The OnTransferCompleted event is raised when the download is complete
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="customObject">A custom object you wish to work with in the OnTransferCompleted event</param>
        public void SynchronizeUploadWithDeleteAsync(String localDirectory, String ftpDirectory, Object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyLocalDirectoryForUploadWithDelete(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                CustomObject = customObject;

                TransferDirectoryDelegate transferDelegate = UploadDirectory;
                transferDelegate.BeginInvoke(localDirectory, ftpDirectory, true, DirectoryTransferModes.SyncWithDelete, null, null,
                                             null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// FXP is not supported
        /// http://www.ftpplanet.com/ftpresources/FXP.htm
        /// Uploads the file to the FTP server
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="filesAndDirectoriesToExclude">A list of filenames to exclude</param>
        /// <returns>The files successfully transfered</returns>
        public List<TransferInfo> SynchronizeUpload(String localDirectory, String ftpDirectory, List<String> filesAndDirectoriesToExclude)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                List<TransferInfo> retValue = UploadDirectory(localDirectory, ftpDirectory, true, DirectoryTransferModes.Sync, filesAndDirectoriesToExclude);

                IsBusy = false;
                return retValue;   
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously uploads the file to the FTP server
        /// You can monitor the progress by setting up event handlers in the PublicSFTP
        /// The OnTransferCompleted event is raised when the download is complete
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="filesAndDirectoriesToExclude">A list of filenames to exclude</param>
        public void SynchronizeUploadAsync(String localDirectory, String ftpDirectory, List<String> filesAndDirectoriesToExclude)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                // CustomObject is reset to null so a value from an earlier async call is not
                // passed to this transfer's completion event.
                CustomObject = null;

                TransferDirectoryDelegate transferDelegate = UploadDirectory;
                transferDelegate.BeginInvoke(localDirectory, ftpDirectory, true, DirectoryTransferModes.Sync, filesAndDirectoriesToExclude, null,
                                             null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// FXP is not supported
        /// http://www.ftpplanet.com/ftpresources/FXP.htm
        /// Uploads the file to the FTP server
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="filesAndDirectoriesToExclude">A list of filenames to exclude</param>
        /// <returns>The files successfully transfered</returns>
        public List<TransferInfo> SynchronizeUploadWithDelete(String localDirectory, String ftpDirectory, List<String> filesAndDirectoriesToExclude)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);
                VerifyLocalDirectoryForUploadWithDelete(localDirectory);

                List<TransferInfo> retValue = UploadDirectory(localDirectory, ftpDirectory, true, DirectoryTransferModes.SyncWithDelete, filesAndDirectoriesToExclude);

                IsBusy = false;
                return retValue;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously uploads the file to the FTP server
        /// You can monitor the progress by setting up event handlers in the PublicSFTP
        /// The OnTransferCompleted event is raised when the download is complete
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="filesAndDirectoriesToExclude">A list of filenames to exclude</param>
        public void SynchronizeUploadWithDeleteAsync(String localDirectory, String ftpDirectory, List<String> filesAndDirectoriesToExclude)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyLocalDirectoryForUploadWithDelete(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                CustomObject = null;

                TransferDirectoryDelegate transferDelegate = UploadDirectory;
                transferDelegate.BeginInvoke(localDirectory, ftpDirectory, true, DirectoryTransferModes.SyncWithDelete, filesAndDirectoriesToExclude, null,
                                             null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }


        /// <summary>
        /// FXP is not supported
        /// http://www.ftpplanet.com/ftpresources/FXP.htm
        /// Uploads the file to the FTP server
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        public void SynchronizeUploadAsync(String localDirectory, String ftpDirectory)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                // The cast picks the exclusion-list overload; a bare null would be ambiguous with
                // the customObject overload.
                SynchronizeUploadAsync(localDirectory, ftpDirectory, (List<String>)null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// FXP is not supported
        /// http://www.ftpplanet.com/ftpresources/FXP.htm
        /// Uploads the file to the FTP server
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        public void SynchronizeUploadWithDeleteAsync(String localDirectory, String ftpDirectory)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                // The cast picks the exclusion-list overload over the customObject overload, which
                // a bare null would make ambiguous.
                SynchronizeUploadWithDeleteAsync(localDirectory, ftpDirectory, (List<String>)null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Uploads the file to the FTP server
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="subDirectories">Send including subdirectories</param>
        /// <returns>The files successfully transfered</returns>
        public List<TransferInfo> SynchronizeUpload(String localDirectory, String ftpDirectory, Boolean subDirectories)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);
                
                var retValue = UploadDirectory(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.Sync, null);

                IsBusy = false;
                return retValue;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// FXP is not supported
        /// http://www.ftpplanet.com/ftpresources/FXP.htm
        /// Uploads the file to the FTP server
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="subDirectories">Send including subdirectories</param>
        /// <param name="wildcardPattern">A wildcard pattern. See the Help documention on the WildcardToRegex method</param>
        /// <returns>The files successfully transfered</returns>
        public List<TransferInfo> SynchronizeUpload(String localDirectory, String ftpDirectory, Boolean subDirectories,
                                                    String wildcardPattern)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                // The wildcard goes into the filter argument, so Sync mode receives a string here
                // where other Sync overloads pass an exclusion list or null.
                List<TransferInfo> retValue = UploadDirectory(localDirectory, ftpDirectory, subDirectories, 
                                                             DirectoryTransferModes.Sync, wildcardPattern);

                IsBusy = false;
                return retValue;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// FXP is not supported
        /// http://www.ftpplanet.com/ftpresources/FXP.htm
        /// Uploads the file to the FTP server
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="subDirectories">Send including subdirectories</param>
        /// <returns>The files successfully transfered</returns>
        public List<TransferInfo> SynchronizeUploadWithDelete(String localDirectory, String ftpDirectory, Boolean subDirectories)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyLocalDirectoryForUploadWithDelete(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                // Like the other delete overload, this returns without resetting IsBusy.
                return UploadDirectory(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.SyncWithDelete, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously uploads the file to the FTP server
        /// You can monitor the progress by setting up event handlers in the PublicSFTP
        /// The OnTransferCompleted event is raised when the download is complete
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="subDirectories">Send including subdirectories</param>
        /// <param name="customObject">A custom object you wish to work with in the OnTransferCompleted event</param>
        public void SynchronizeUploadAsync(String localDirectory, String ftpDirectory, Boolean subDirectories,
                                 Object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                CustomObject = customObject;

                TransferDirectoryDelegate transferDelegate = UploadDirectory;
                transferDelegate.BeginInvoke(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.Sync, null, null,
                                             null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Asynchronously uploads the file to the FTP server
        /// You can monitor the progress by setting up event handlers in the PublicSFTP
        /// The OnTransferCompleted event is raised when the download is complete
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="subDirectories">Send including subdirectories</param>
        /// <param name="customObject">A custom object you wish to work with in the OnTransferCompleted event</param>
        public void SynchronizeUploadWithDeleteAsync(String localDirectory, String ftpDirectory, Boolean subDirectories,
                                                     Object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                AsyncInProgress = true;

                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyLocalDirectoryForUploadWithDelete(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                CustomObject = customObject;

                TransferDirectoryDelegate transferDelegate = UploadDirectory;
                transferDelegate.BeginInvoke(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.SyncWithDelete, null, null,
                                             null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// FXP is not supported
        /// http://www.ftpplanet.com/ftpresources/FXP.htm
        /// Uploads the file to the FTP server
        /// </summary>
        /// <param name="localDirectory">Path on the local file system</param>
        /// <param name="ftpDirectory">Path on the ftp server</param>
        /// <param name="subDirectories">Send including subdirectories</param>
        public void SynchronizeUploadAsync(String localDirectory, String ftpDirectory, Boolean subDirectories)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                SynchronizeUploadAsync(localDirectory, ftpDirectory, subDirectories, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Compresses a byte array
        /// </summary>
        /// <param name="compressionType">The type of compression</param>
        /// <param name="input">The bytes to compress</param>
        /// <returns>The compressed bytes</returns>
        public byte[] CompressBytes(CompressionType compressionType, byte[] input)
        {
            // A new Compression is created per call, so no state is shared between calls or
            // threads.
            Compression compression = new Compression();
            return compression.CompressBytes(compressionType, input);
        }

        /// <summary>
        /// Decompresses a byte array
        /// </summary>
        /// <param name="compressionType">The type of compression</param>
        /// <param name="input">The bytes to decompress</param>
        /// <returns>The decompressed bytes</returns>
        public byte[] DecompressBytes(CompressionType compressionType, byte[] input)
        {
            Compression compression = new Compression();
            return compression.DecompressBytes(compressionType, input);
        }

        /// <summary>
        /// Compresses a stream into another stream
        /// </summary>
        /// <param name="compressionType">The type of compression</param>
        /// <param name="input">The stream to compress</param>
        /// <param name="output">The stream receiving the compressed data</param>
        public void CompressStream(CompressionType compressionType, Stream input, Stream output)
        {
            Compression compression = new Compression();
            compression.CompressStream(compressionType, input, output);
        }

        /// <summary>
        /// Decompresses a stream into another stream
        /// </summary>
        /// <param name="compressionType">The type of compression</param>
        /// <param name="input">The stream to decompress</param>
        /// <param name="output">The stream receiving the decompressed data</param>
        public void DecompressStream(CompressionType compressionType, Stream input, Stream output)
        {
            Compression compression = new Compression();
            compression.DecompressStream(compressionType, input, output);
        }

        /// <summary>
        /// Compresses a local file
        /// </summary>
        /// <param name="compressionType">The type of compression</param>
        /// <param name="inputFilePath">The file to compress</param>
        /// <param name="outputFilePath">The compressed file to write</param>
        public void CompressFile(CompressionType compressionType, string inputFilePath, string outputFilePath)
        {
            Compression compression = new Compression();
            compression.CompressFile(compressionType, inputFilePath, outputFilePath);
        }

        /// <summary>
        /// Decompresses a local file
        /// </summary>
        /// <param name="compressionType">The type of compression</param>
        /// <param name="inputFilePath">The file to decompress</param>
        /// <param name="outputFilePath">The decompressed file to write</param>
        public void DecompressFile(CompressionType compressionType, string inputFilePath, string outputFilePath)
        {
            Compression compression = new Compression();
            compression.DecompressFile(compressionType, inputFilePath, outputFilePath);
        }

        /// <summary>
        /// Transforms a Windows wildcard to a regular expression
        /// </summary>
        /// <param name="wildcard">Such as *.gif</param>
        /// <returns>The equal regular expression</returns>
        public string WildcardToRegex(string wildcard)
        {
           // Capacity is the pattern length plus room for the anchors and the two-character ".*"
           // expansions; e.g. "*.gif" (5 chars) reserves 13 and becomes "^.*\.gif$" (9 chars), so
           // typical patterns never regrow the builder.
           StringBuilder retValue = new StringBuilder(wildcard.Length + 8);
           // Anchoring both ends makes the pattern match the whole file name, so "*.gif" does not
           // match "a.gif.bak".
           retValue.Append("^");
           for (int i = 0; i < wildcard.Length; ++i)
           {
              switch (wildcard[i])
              {
                 case '*':
                    retValue.Append(".*");
                    break;
                 case '?':
                    retValue.Append(".");
                    break;
                 // A backslash escapes the next wildcard character, so "\*" matches a literal
                 // asterisk instead of any run of characters.
                 case '\\':
                    // A trailing lone backslash has nothing to escape and is dropped rather than
                    // emitted, which would leave an invalid regex ending in "\".
                    if (i < (wildcard.Length - 1))
                              retValue.Append(Regex.Escape(wildcard[++i].ToString()));
                    break;
                 default:
                    // Every other character is escaped so regex metacharacters such as '.', '+',
                    // '(' in a file name are matched literally; "a+b.txt" becomes "^a\+b\.txt$".
                    retValue.Append(Regex.Escape(wildcard[i].ToString()));
                    break;
              }
           }
           retValue.Append("$");
           return retValue.ToString();
        }

        /// <summary>
        /// Count the total bytes in a remote directory
        /// </summary>
        /// <param name="folderName">A directory</param>
        /// <returns>The number of bytes</returns>
        public Int64 GetDirectorySize(string folderName)
        {
            // State is saved so GetDirectorySize can be used from inside another operation without
            // ending that operation's busy state or connection.
            Boolean oldIsBusy = IsBusy;
            IsBusy = true;

            Boolean oldImplicit = ImplicitConnection;
            ImplicitConnection = false;

            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                _logger.Log("GetDirectorySize " + folderName);
                Connect(true);

                // A path with a slash is split into parent and leaf: "/data/logs" sets
                // CurrentDirectory to "/data" and sizes "logs". A path without a slash is taken
                // relative to the current directory.
                int pos = folderName.LastIndexOf("/");
                if (pos > -1)
                {
                    // For a top-level path such as "/logs" the parent is the empty string, not
                    // "/".
                    CurrentDirectory = folderName.Substring(0, pos);
                    folderName = folderName.Substring(pos + 1);
                }

                // The change is made even when no slash was found, so the server session matches
                // CurrentDirectory before sizing.
                ChangeDirectory(CurrentDirectory);

                return GetRemoteDirectorySize(folderName);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                ImplicitConnection = oldImplicit;
                DisconnectImplicit();
                IsBusy = oldIsBusy;
            }
       }

        /// <summary>
        /// Gets the CRC of a local file
        /// </summary>
        /// <param name="filePath">Path on the local file system</param>
        /// <returns>the CRC of the local file</returns>
        public String GetCrcLocal(String filePath)
        {
            uint retValue = CRC32.GetFileCRC32(filePath);
            // The CRC is written as lowercase hex without leading zeros, so 0x00ABCDEF becomes
            // "abcdef"; compare against strings in the same form.
            return retValue.ToString("x").ToLower();
        }

        /// <summary>
        /// Tells if any remote file matches the regular expression
        /// </summary>
        /// <param name="regularExpression">Such as [A-Z].* to get all filenames starting with Capital letters</param>
        /// <returns>The file exists</returns>
        public bool FileExistsByRegex(Regex regularExpression)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                // The second argument is false; the result only says whether at least one entry
                // matched.
                return GetDirectoryListing(regularExpression,false).Count > 0;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }    
        }

        /// <summary>
        /// Deletes remote files based on a wildcard pattern
        /// </summary>
        /// <param name="pattern">A wildcard (*.* for example)</param>
        /// <param name="subDirectories">Include subdirectories</param>
        public void DeleteByWildcard(String pattern, Boolean subDirectories)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                if (!Util.InternalCall())
                    _logger.Log($"DeleteByWildcard {pattern}, Subdirectories: {subDirectories}");

                // Wildcards are compared case-insensitively, so "*.GIF" also deletes "photo.gif".
                String regex = WildcardToRegex(pattern);
                DeleteByWildcard(new Regex(regex, RegexOptions.IgnoreCase), subDirectories);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Checks two directories for equality
        /// </summary>
        /// <param name="localPath1">Such as c:\test</param>
        /// <param name="localPath2">Such as c:\test2</param>
        /// <returns>True if they are equal</returns>
        public bool DirectoriesEqual(String localPath1, String localPath2)
        {
            try
            {
                // A missing folder on either side yields false rather than an exception.
                if (!Directory.Exists(localPath1))
                    return false;

                if (!Directory.Exists(localPath2))
                    return false;

                // Subfolders are compared pairwise by index, so both listings are sorted (Linux
                // lists in no particular order).
                var directories1 = Directory.GetDirectories(localPath1, "*.*", SearchOption.TopDirectoryOnly);
                var directories2 = Directory.GetDirectories(localPath2, "*.*", SearchOption.TopDirectoryOnly);
                Array.Sort(directories1, StringComparer.Ordinal);
                Array.Sort(directories2, StringComparer.Ordinal);

                if (directories1.Length != directories2.Length)
                    return false;

                for (int i = 0; i < directories1.Length; i++)
                {
                    // Only the last path segment is compared, so folders with the same name at
                    // different roots are treated as equal when their contents match.
                    if (Path.GetFileName(directories1[i]) != Path.GetFileName(directories2[i]))
                    {
                        return false;
                    }

                    // Recursion compares the whole tree; any differing subfolder makes the whole
                    // result false.
                    if (!DirectoriesEqual(directories1[i], directories2[i]))
                        return false;
                }

                var files1 = Directory.GetFiles(localPath1, "*.*", SearchOption.TopDirectoryOnly);
                var files2 = Directory.GetFiles(localPath2, "*.*", SearchOption.TopDirectoryOnly);
                Array.Sort(files1, StringComparer.Ordinal);
                Array.Sort(files2, StringComparer.Ordinal);

                if (files1.Length != files2.Length)
                    return false;

                // Files are also compared pairwise by index: same count, same names in the same
                // order, and identical CRCs.
                for (int i1 = 0; i1 < files1.Length; i1++)
                {
                    if (Path.GetFileName(files1[i1]) != Path.GetFileName(files2[i1]))
                    {
                        return false;
                    }

                    // Equality is decided by CRC, not byte-by-byte, so each file pair is read in
                    // full.
                    if (!CrcEqualLocal(files1[i1], files2[i1]))
                        return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes remote files based on a regular expression
        /// </summary>
        /// <param name="pattern">A regular expression to match the file names</param>
        /// <param name="subDirectories">Include subdirectories</param>
        public void DeleteByWildcard(Regex pattern, Boolean subDirectories)
        {
            // IsBusy and ImplicitConnection are saved and restored rather than reset, because this
            // method calls itself for subfolders and the outer call must keep the connection open
            // until it finishes.
            Boolean oldIsBusy = IsBusy;
            IsBusy = true;

            Boolean oldImplicit = ImplicitConnection;
            // Turning off implicit connection for the duration keeps the inner operations from
            // connecting and disconnecting per call; the saved value is put back before
            // DisconnectImplicit runs in finally.
            ImplicitConnection = false;

            var origPath = CurrentDirectory;

            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                if (!Util.InternalCall())
                    _logger.Log($"DeleteByWildcard {pattern}, Subdirectories: {subDirectories}");

                Connect(true);

                List<FTPFileInfo> directoryListing = GetDirectoryListing();
                foreach (FTPFileInfo info in directoryListing)
                {
                    // Linked entries are neither deleted nor followed, which keeps recursion from
                    // looping through links back into an ancestor folder.
                    if (!info.IsLinked)
                    {
                        if (info.IsDirectory)
                        {
                            // The "." and ".." entries are skipped; recursing into them would
                            // revisit the same folder or climb upward and never terminate.
                            if (subDirectories && info.FileName != ".." && info.FileName != ".")
                            {
                                // Descending is done by mutating CurrentDirectory and recursing;
                                // the recursive call sees the child folder as its working
                                // directory for GetDirectoryListing and DeleteFile.
                                CurrentDirectory += info.FileName;
                                DeleteByWildcard(pattern, true);
                                // CurrentDirectory is restored after each child so the next
                                // sibling is appended to the parent path rather than to the
                                // previous child's path.
                                CurrentDirectory = origPath;
                            }
                        }
                        else
                        {
                            if (pattern.Match(info.FileName).Success)
                                DeleteFile(info.FileName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                // The finally block restores the starting directory even when a delete throws
                // midway through a subfolder, so later calls do not run in the wrong place.
                CurrentDirectory = origPath;
                ImplicitConnection = oldImplicit;
                DisconnectImplicit();
                IsBusy = oldIsBusy;
            }
        }

        /// <summary>
        /// Deletes remote files based on a date range
        /// </summary>
        /// <param name="minDate">The minimum date to delete</param>
        /// <param name="maxDate">The maximum date to delete</param>
        /// <param name="subDirectories">Delete in subdirectories</param>
        public void DeleteByDateRange(DateTime minDate, DateTime maxDate, Boolean subDirectories)
        {
            Boolean oldIsBusy = IsBusy;
            IsBusy = true;

            Boolean oldImplicit = ImplicitConnection;
            ImplicitConnection = false;

            var origPath = CurrentDirectory;

            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                if (!Util.InternalCall())
                    _logger.Log(string.Format("DeleteByDateRange {0} to {1}, Subdirectories: {2}", minDate, maxDate, subDirectories));
                    

                Connect(true);

                List<FTPFileInfo> directoryListing = GetDirectoryListing();
                foreach (FTPFileInfo info in directoryListing)
                {
                    if (!info.IsLinked)
                    {
                        if (info.IsDirectory)
                        {
                            if (subDirectories && info.FileName != ".." && info.FileName != ".")
                            {
                                // Same recursion scheme as DeleteByWildcard: CurrentDirectory is
                                // extended for the child and restored for the next sibling.
                                CurrentDirectory += info.FileName;
                                DeleteByDateRange(minDate, maxDate, true);
                                CurrentDirectory = origPath;
                            }
                        }
                        else
                        {
                            // Both bounds are inclusive: a file modified exactly at minDate or
                            // maxDate is deleted.
                            if (info.Modified >= minDate && info.Modified <= maxDate)
                                DeleteFile(info.FileName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                CurrentDirectory = origPath;
                ImplicitConnection = oldImplicit;
                DisconnectImplicit();
                IsBusy = oldIsBusy;
            }
        }

        /// <summary>
        /// Compares remote and local times to calculate difference
        /// </summary>
        public void CalcHourDifference()
        {
            Boolean oldIsBusy = IsBusy;
            IsBusy = true;

            Boolean oldImplicit = ImplicitConnection;
            ImplicitConnection = false;

            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                _logger.Log("CalcHourDifference");

                DateTime remoteDate = DateTime.Now;

                // The offset is measured once per host; reconnecting to the same host reuses the
                // stored HourDifference without another upload.
                if (HostAddress != LastConnectedHost)
                {
                    // LastConnectedHost is recorded before the upload, so if the measurement below
                    // throws, a later call for the same host will not retry.
                    LastConnectedHost = HostAddress;
                    var tempName = Path.Combine(LocalApplicationDataPath, "kftphourdiff.txt");
                    File.WriteAllText(tempName, "This file is used to calculate the difference in hours");

                    Connect(true);
                    // The local time is taken right after connecting and before the upload, so the
                    // difference includes the upload time as well as the clock offset.
                    DateTime localDate = DateTime.Now;
                    UploadFile(tempName, "kftphourdiff.txt");

                    // HourDifference is zeroed before the listing, presumably so the listed
                    // Modified time is not shifted by an earlier host's offset.
                    HourDifference = 0;

                    var information = GetDirectoryListing();
                    foreach (FTPFileInfo t in information)
                    {
                        if (t.FileName == "kftphourdiff.txt")
                        {
                            // If the probe file is not found in the listing, remoteDate stays at
                            // the time taken at the start of the method, yielding a near-zero
                            // difference.
                            remoteDate = t.Modified;
                            break;
                        }
                    }

                    // The probe file is removed so the measurement leaves nothing on the server.
                    DeleteFile("kftphourdiff.txt");
                    // Positive means the server clock is ahead; e.g. remote 14:30 and local 12:30
                    // gives HourDifference 2.0, and fractions such as 5.5 are kept.
                    TimeSpan difference = remoteDate - localDate;
                    HourDifference = difference.TotalHours;
                    _logger.Log("Hour Difference is: " + HourDifference);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                ImplicitConnection = oldImplicit;
                DisconnectImplicit();
                IsBusy = oldIsBusy;
            }
        }

        /// <summary>
        /// Tells if a CRC is equal
        /// </summary>
        /// <param name="file1">Path on the local file system</param>
        /// <param name="file2">Path on the local file system</param>
        /// <returns>True if the CRCs of both files are equal</returns>
        public Boolean CrcEqualLocal(String file1, String file2)
        {
            try
            {
                _logger.Log($"CrcEqual {file1}, {file2}");

                CRC32 crc = new CRC32();
                return crc.CrcEqual(file1, file2);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the size in bytes of a remote file.  Returns -1 on error
        ///  </summary>
        /// <param name="fileName">File to search for</param>
        /// <returns>The size of the file or a -1 on error</returns>
        public Int64 GetFileSize(String fileName)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                // Wrapper for the overload with false as its second argument, which reports -1 on
                // error rather than throwing.
                return GetFileSize(fileName, false);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }        
        }

        /// <summary>
        /// Connect to the server
        /// </summary>
        /// <returns>A greeting if given by the server</returns>
        public String Connect()
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                // Public connect passes false, unlike internal operations, which call
                // Connect(true).
                return Connect(false);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }                        
        }

        /// <summary>
        /// Cancels sending or receiving
        /// If you are sending asynchronously you should call this method to abort the background threads rather than the
        /// DownloadOperationCancelled and UploadOperationCancelled events
        /// </summary>
        public void Cancel()
        {
            // Only the first call logs and signals the parallel logic; repeated calls do nothing
            // until IsCancelled is cleared elsewhere.
            if (!IsCancelled)
            {
                _logger.Log("Cancel");

                IsCancelled = true;
                // Parallel workers are told to stop as well, which is why async callers should use
                // this method rather than the cancel events.
                _parallelFtpLogic.ParallelCancel();
            }
        }
    }
}
