#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using KellermanSoftware.Common;
using KellermanSoftware.EncryptionLibrary;

#endregion

namespace KellermanSoftware.NetFtpLibrary
{
    public partial class FTP : IDisposable
    {

        /// <summary>
        /// Recursively downloads all files after the start date and before the end date. Response is provided as a generic list of transfer info objects
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="subDirectories">If true then all subdirectories are included</param>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <returns>Transfer Info generic list</returns>
        /// <seealso cref="DownloadDirectoryAsync(string, string)">DownloadDirectoryAsync</seealso>
        public List<TransferInfo> DownloadDirectory(string localDirectory, string ftpDirectory, bool subDirectories, DateTime startDate, DateTime endDate)
        {
            try
            {
                // The guard is skipped for calls made from inside the library. The background
                // worker and the forwarding overloads can then run while AsyncInProgress is set.
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                IsBusy = true;
                // Both directories are checked before any transfer starts, so a bad path fails
                // before the connection is used.
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                return DownloadDirectory(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.DateRange, new DateRange(startDate, endDate));

            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                // Cleared in finally so a failed download does not leave the component marked
                // busy.
                IsBusy = false;
            }

        }

        /// <summary>
        /// Downloads the specified remote FTP directory to the specified local directory. Does not block.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        public void DownloadDirectoryAsync(string localDirectory, string ftpDirectory)
        {
            try
            {
                // Repeats the guard so a direct call is refused before forwarding. The forwarding
                // call then passes it as an internal call.
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                // Forwards with no custom object.
                DownloadDirectoryAsync(localDirectory, ftpDirectory, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads the specified remote FTP directory to the specified local directory. All sub directories are included. Response is provided as a generic list of transfer info objects.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <returns>Transfer Info generic list</returns>
        public List<TransferInfo> DownloadDirectory(string localDirectory, string ftpDirectory)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForDownload(localDirectory);
                VerifyFtpDirectoryForDownload(ftpDirectory);
                // The normal mode passes no filter, so every file is downloaded.
                return DownloadDirectory(localDirectory, ftpDirectory, true, DirectoryTransferModes.Normal, null);

            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
            finally
            {
                IsBusy = false;
            }

        }

        /// <summary>
        /// Uploads the local directory to the remote FTP directory. Transfer information is returned in a generic list
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <returns>Transfer Info generic list</returns>
        /// <seealso cref="UploadDirectoryAsync(string, string)">UploadDirectoryAsync</seealso>
        public List<TransferInfo> UploadDirectory(string localDirectory, string ftpDirectory)
        {
            try
            {
                // Refuses to start while a background transfer is running, unless called from
                // within the library.
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());

                IsBusy = true;
                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);
                List<TransferInfo> results = UploadDirectory(localDirectory, ftpDirectory, true,
                     DirectoryTransferModes.Normal, null);
                // Cleared only on the success path.
                IsBusy = false;
                return results;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Uploads a directory asynchronously. You must monitor AsyncInProgress until the background thread is done. 
        /// The progress of any 
        /// transfers can be polled using AsyncTransferProgress.
        /// Example: Upload directory asychronously with a ClientData object available.
        /// <code>
        /// ftp.UploadDirectoryAsync("/home/userid/mynotes/data","data", new ClientData("Start Time",DateTime.Now));
        /// while (ftp.AsyncInProgress)
        /// {
        ///     TransferProgress progress = ftp.AsyncTransferProgress;
        ///     Console.WriteLine(string.Format("{0} {1:F2}",
        ///     progress.BytesTransferredTotal, progress.PercentDone));
        ///     Thread.Sleep(100);
        /// }
        /// Console.WriteLine(ftp.AsyncTransferResults);
        /// </code>
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="customObject">Object available for your own use in the client data object in the TransferCompeletedEventArgs object</param>
        public void UploadDirectoryAsync(string localDirectory, string ftpDirectory, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);
                IsBusy = true;
                // Set before the background work starts, so a caller polling AsyncInProgress sees
                // true as soon as this method returns.
                AsyncInProgress = true;
                // Resets progress so AsyncTransferProgress does not show totals from an earlier
                // transfer.
                ClearProgress();
                // Stored on the instance so the completion event can hand it back through the
                // client data object.
                CustomObject = customObject;
                TransferDirectoryDelegate t = new TransferDirectoryDelegate(UploadDirectory);
                // The last two nulls are the callback and the state object. Completion is reported
                // through AsyncInProgress and the component's own results, not the IAsyncResult.
                t.BeginInvoke(localDirectory, ftpDirectory, true, DirectoryTransferModes.Normal, null, null, null);

            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Uploads a directory asynchronously. You must monitor AsyncInProgress until the background thread is done. 
        /// The progress of any 
        /// transfers can be polled using AsyncTransferProgress.
        /// Example: Upload directory asychronously. 
        /// <code>
        /// ftp.UploadDirectoryAsync("/home/userid/mynotes/data","data");
        /// while (ftp.AsyncInProgress)
        /// {
        ///     TransferProgress progress = ftp.AsyncTransferProgress;
        ///     Console.WriteLine(string.Format("{0} {1:F2}",
        ///     progress.BytesTransferredTotal, progress.PercentDone));
        ///     Thread.Sleep(100);
        /// }
        /// Console.WriteLine(ftp.AsyncTransferResults);
        /// </code>
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        public void UploadDirectoryAsync(string localDirectory, string ftpDirectory)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                UploadDirectoryAsync(localDirectory, ftpDirectory, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }


        /// <summary>
        /// Recursively uploads all files within the start date and end date. Returns a generic list of transfer information objects.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="subDirectories">If true, all subdirectories are included</param>
        /// <param name="startDate">Minimum date</param>
        /// <param name="endDate">Maximum date</param>
        /// <returns>Transfer Info generic list</returns>
        public List<TransferInfo> UploadDirectory(string localDirectory, string ftpDirectory, bool subDirectories, DateTime startDate, DateTime endDate)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);
                var results = UploadDirectory(localDirectory, ftpDirectory, subDirectories,
                   DirectoryTransferModes.DateRange, new DateRange(startDate, endDate));
                IsBusy = false;
                return results;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Recursively uploads all files within the start date and end date. Does not block.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="subDirectories">If true, subdirectories are included</param>
        /// <param name="startDate">Minimum date</param>
        /// <param name="endDate">Maximum date</param>
        /// <param name="customObject">Object you can place in the client data object for your custom information. List it in the TransferCompletedEventArgs object</param>
        public void UploadDirectoryAsync(string localDirectory, string ftpDirectory, bool subDirectories,
            DateTime startDate, DateTime endDate, object customObject)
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
                TransferDirectoryDelegate t = new TransferDirectoryDelegate(UploadDirectory);
                t.BeginInvoke(localDirectory, ftpDirectory, subDirectories,
                  DirectoryTransferModes.DateRange, new DateRange(startDate, endDate),
                    null, null);

            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Recursively uploads all files within the start date and end date. Does not block.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="subDirectories">If true, subdirectories are included</param>
        /// <param name="startDate">Minimum date</param>
        /// <param name="endDate">Maximum date</param>
        public void UploadDirectoryAsync(string localDirectory, string ftpDirectory, bool subDirectories,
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
        /// Recursively uploads all files within the min and max size. Returns a generic list of transfer information objects.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="subDirectories">If true, all subdirectories are included</param>
        /// <param name="minSizeInBytes">Minimum number of bytes for a file</param>
        /// <param name="maxSizeInBytes">Maximum number of bytes for a file</param>
        /// <returns>Transfer Info generic list</returns>
        public List<TransferInfo> UploadDirectory(string localDirectory, string ftpDirectory, bool subDirectories, Int32 minSizeInBytes, Int32 maxSizeInBytes)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);
                var results = UploadDirectory(localDirectory, ftpDirectory, subDirectories,
                    DirectoryTransferModes.ByteSize, new ByteRange(minSizeInBytes, maxSizeInBytes));
                IsBusy = false;
                return results;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Recursively uploads all files within the min and max size. Does not block.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="subDirectories">If true, all subdirectories are included</param>
        /// <param name="minSizeInBytes">Minimum number of bytes for a file</param>
        /// <param name="maxSizeInBytes">Maximum number of bytes for a file</param>
        /// <param name="customObject">Object you can place in the client data object for your custom information. List it in the TransferCompletedEventArgs object</param>
        public void UploadDirectoryAsync(string localDirectory, string ftpDirectory, bool subDirectories, Int32 minSizeInBytes, Int32 maxSizeInBytes, object customObject)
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
                TransferDirectoryDelegate t = new TransferDirectoryDelegate(UploadDirectory);
                t.BeginInvoke(localDirectory, ftpDirectory, subDirectories,
                        DirectoryTransferModes.ByteSize, new ByteRange(minSizeInBytes, maxSizeInBytes),
                        null, null);

            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Recursively uploads all files within the min and max size. Does not block.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="subDirectories">If true, all subdirectories are included</param>
        /// <param name="minSizeInBytes">Minimum number of bytes for a file</param>
        /// <param name="maxSizeInBytes">Maximum number of bytes for a file</param>
        public void UploadDirectoryAsync(string localDirectory, string ftpDirectory, bool subDirectories, Int32 minSizeInBytes, Int32 maxSizeInBytes)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                UploadDirectoryAsync(localDirectory, ftpDirectory, subDirectories, minSizeInBytes,
                    maxSizeInBytes, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Recursively uploads all files based on a wildcard pattern (like *.txt). Returns a generic list of transfer information objects.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="subDirectories">If true, all subdirectories are included</param>
        /// <param name="wildCardPattern">Wildcard pattern</param>
        /// <returns>Transfer Info generic list</returns>
        public List<TransferInfo> UploadDirectory(string localDirectory, string ftpDirectory, bool subDirectories, string wildCardPattern)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);
                var results = UploadDirectory(localDirectory, ftpDirectory, subDirectories,
                    DirectoryTransferModes.Pattern, wildCardPattern);
                IsBusy = false;
                return results;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Recursively uploads all files based on a wildcard pattern (like *.txt). The transfers are asynchronous.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="subDirectories">If true, all subdirectories are included</param>
        /// <param name="wildCardPattern">Wildcard pattern</param>
        /// <param name="customObject">Object you can place in the client data object for your custom information. List it in the TransferCompletedEventArgs object</param>
        public void UploadDirectoryAsync(string localDirectory, string ftpDirectory, bool subDirectories, string wildCardPattern, object customObject)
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
                TransferDirectoryDelegate t = new TransferDirectoryDelegate(UploadDirectory);
                t.BeginInvoke(localDirectory, ftpDirectory, subDirectories,
                        DirectoryTransferModes.Pattern, wildCardPattern,
                        null, null);

            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Recursively uploads all files based on a wildcard pattern (like *.txt). The transfers are asynchronous.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="subDirectories">If true, all subdirectories are included</param>
        /// <param name="wildCardPattern">Wildcard pattern</param>
        public void UploadDirectoryAsync(string localDirectory, string ftpDirectory, bool subDirectories, string wildCardPattern)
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
        /// Recursively uploads all files based on a regular expression. Returns a generic list of transfer information objects.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="subDirectories">If true, all subdirectories are included</param>
        /// <param name="regularExpression">A regular expression, validated by .NET Reqular Expression classes</param>
        /// <returns>Transfer Info generic list</returns>
        public List<TransferInfo> UploadDirectory(string localDirectory, string ftpDirectory, bool subDirectories, Regex regularExpression)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);
                var results = UploadDirectory(localDirectory, ftpDirectory, subDirectories,
                DirectoryTransferModes.Regex, regularExpression);
                IsBusy = false;
                return results;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Recursively uploads all files based on a regular expression. The transfers are asynchronous.  To upload all files type ".*"
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="subDirectories">If true, all subdirectories are included</param>
        /// <param name="regularExpression">A regular expression, validated by .NET Reqular Expression classes</param>
        /// <param name="customObject">Object you can place in the client data object for your custom information. List it in the TransferCompletedEventArgs object</param>
        public void UploadDirectoryAsync(string localDirectory, string ftpDirectory, bool subDirectories, Regex regularExpression, object customObject)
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
                TransferDirectoryDelegate t = new TransferDirectoryDelegate(UploadDirectory);
                t.BeginInvoke(localDirectory, ftpDirectory, subDirectories,
                      DirectoryTransferModes.Regex, regularExpression,
                      null, null);

            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Recursively uploads all files based on a regular expression. The transfers are asynchronous. To upload all files type ".*"
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="subDirectories">If true, all subdirectories are included</param>
        /// <param name="regularExpression">A regular expression, validated by .NET Reqular Expression classes</param>
        public void UploadDirectoryAsync(string localDirectory, string ftpDirectory, bool subDirectories, Regex regularExpression)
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
        /// Synchronizes the local directory to the remote FTP directory. All subdirectories are included.
        /// Returns a generic list of transfer information objects.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <returns>Transfer Info generic list</returns>
        public List<TransferInfo> SynchronizeUpload(string localDirectory, string ftpDirectory)
        {
            try
            {
                // Runs before the transfer so the sync pass has the hour difference available when
                // timestamps are compared.
                CalcHourDifference();
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);
                var results = UploadDirectory(localDirectory, ftpDirectory, true,
                    DirectoryTransferModes.Sync, null);
                IsBusy = false;
                return results;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes the local directory to the remote FTP directory. Files are deleted on the server if they don't exist locally. All subdirectories are included.
        /// Returns a generic list of transfer information objects.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <returns>Transfer Info generic list</returns>
        public List<TransferInfo> SynchronizeUploadWithDelete(string localDirectory, string ftpDirectory)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);
                // An additional check used only by the with-delete modes, run before any server
                // file can be removed.
                VerifyLocalDirectoryForUploadWithDelete(localDirectory);
                var results = UploadDirectory(localDirectory, ftpDirectory, true,
                    DirectoryTransferModes.SyncWithDelete, null);
                IsBusy = false;
                return results;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes the local directory to the remote FTP directory. Returns a generic list of transfer information objects.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="filesAndDirectoriesToExclude">List of files or directories that are expressly excluded. Ex: /asterisk/keys (not case sensitive)</param>
        /// <returns>Transfer Info generic list</returns>
        public List<TransferInfo> SynchronizeUpload(string localDirectory, string ftpDirectory, List<string> filesAndDirectoriesToExclude)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);
                var results = UploadDirectory(localDirectory, ftpDirectory, true,
                    DirectoryTransferModes.Sync, filesAndDirectoriesToExclude);
                IsBusy = false;
                return results;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }


        /// <summary>
        /// Synchronizes the local directory to the remote FTP directory. Does not block.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="filesAndDirectoriesToExclude">List of files or directories that are expressly excluded. Ex: /asterisk/keys (not case sensitive)</param>
        public void SynchronizeUploadAsync(string localDirectory, string ftpDirectory, List<string> filesAndDirectoriesToExclude)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                IsBusy = true;
                AsyncInProgress = true;
                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                // Cleared so the completion event does not report a custom object left from an
                // earlier transfer.
                CustomObject = null;
                TransferDirectoryDelegate t = new TransferDirectoryDelegate(UploadDirectory);
                // Starts the sync on a background thread. Results come through the component's
                // async properties.
                t.BeginInvoke(localDirectory, ftpDirectory, true, DirectoryTransferModes.Sync,
                    filesAndDirectoriesToExclude,
                    null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes the local directory to the remote FTP directory. Files not on the client file system are deleted on the server. Returns a generic list of transfer information objects.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="filesAndDirectoriesToExclude">List of files or directories that are expressly excluded. Ex: /asterisk/keys (not case sensitive)</param>
        /// <returns>Transfer Info generic list</returns>
        public List<TransferInfo> SynchronizeUploadWithDelete(string localDirectory, string ftpDirectory, List<string> filesAndDirectoriesToExclude)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);
                VerifyLocalDirectoryForUploadWithDelete(localDirectory);
                var results = UploadDirectory(localDirectory, ftpDirectory, true,
                    DirectoryTransferModes.SyncWithDelete, filesAndDirectoriesToExclude);
                IsBusy = false;
                return results;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }


        /// <summary>
        /// Synchronizes the local directory to the remote FTP directory. Does not block. Files not on the client file system are deleted on the server.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="filesAndDirectoriesToExclude">List of files or directories that are expressly excluded. Ex: /asterisk/keys (not case sensitive)</param>
        public void SynchronizeUploadWithDeleteAsync(string localDirectory, string ftpDirectory, List<string> filesAndDirectoriesToExclude)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                IsBusy = true;
                AsyncInProgress = true;
                VerifyLocalDirectoryForUpload(localDirectory);
                // The delete-specific local check runs before the background thread starts, so a
                // rejected directory fails on the caller's thread.
                VerifyLocalDirectoryForUploadWithDelete(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);

                CustomObject = null;
                TransferDirectoryDelegate t = new TransferDirectoryDelegate(UploadDirectory);
                t.BeginInvoke(localDirectory, ftpDirectory, true, DirectoryTransferModes.SyncWithDelete,
                    filesAndDirectoriesToExclude, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes the local directory to the remote FTP directory. Does not block.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="customObject">Object you can place in the client data object for your custom information. List it in the TransferCompletedEventArgs object</param>
        public void SynchronizeUploadAsync(string localDirectory, string ftpDirectory, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                IsBusy = true;
                AsyncInProgress = true;
                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);
                CustomObject = customObject;
                TransferDirectoryDelegate t = new TransferDirectoryDelegate(UploadDirectory);
                t.BeginInvoke(localDirectory, ftpDirectory, true, DirectoryTransferModes.Sync,
                    null, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes the local directory to the remote FTP directory. Files not on the client file system are deleted on the server. Does not block.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="customObject">Object you can place in the client data object for your custom information. List it in the TransferCompletedEventArgs object</param>
        public void SynchronizeUploadWithDeleteAsync(string localDirectory, string ftpDirectory, object customObject)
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
                TransferDirectoryDelegate t = new TransferDirectoryDelegate(UploadDirectory);
                t.BeginInvoke(localDirectory, ftpDirectory, true, DirectoryTransferModes.SyncWithDelete,
                    null, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes the local directory to the remote FTP directory. Does not block.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        public void SynchronizeUploadAsync(string localDirectory, string ftpDirectory)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                // The cast selects the List<string> overload. A bare null would be ambiguous
                // against the object overload.
                SynchronizeUploadAsync(localDirectory, ftpDirectory, (List<string>)null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes the local directory to the remote FTP directory. Files not on the client file system are deleted on the server. Does not block.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        public void SynchronizeUploadWithDeleteAsync(string localDirectory, string ftpDirectory)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                // The cast selects the exclusion-list overload rather than the custom-object one.
                SynchronizeUploadWithDeleteAsync(localDirectory, ftpDirectory, (List<string>)null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes the local directory to the remote FTP directory. Returns a generic list of transfer information objects.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="subDirectories">If true, all subdirectories are included</param>
        /// <returns>Transfer Info generic list</returns>
        public List<TransferInfo> SynchronizeUpload(string localDirectory, string ftpDirectory, bool subDirectories)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);
                var results = UploadDirectory(localDirectory, ftpDirectory, subDirectories,
                      DirectoryTransferModes.Sync, null);
                IsBusy = false;
                return results;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes the local directory to the remote FTP directory. Returns a generic list of transfer information objects.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="subDirectories">If true, all subdirectories are included</param>
        /// <param name="wildCardPattern">Wildcard pattern (like "*.txt")</param>
        /// <returns>Transfer Info generic list</returns>
        public List<TransferInfo> SynchronizeUpload(string localDirectory, string ftpDirectory, bool subDirectories, string wildCardPattern)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);
                var results = UploadDirectory(localDirectory, ftpDirectory, subDirectories,
                     DirectoryTransferModes.Sync, wildCardPattern);
                IsBusy = false;
                return results;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }


        /// <summary>
        /// Synchronizes the local directory to the remote FTP directory. Files are deleted on the server if they don't exist locally. Returns a generic list of transfer information objects.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="subDirectories">If true, all subdirectories are included</param>
        /// <returns>Transfer Info generic list</returns>
        public List<TransferInfo> SynchronizeUploadWithDelete(string localDirectory, string ftpDirectory, bool subDirectories)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                IsBusy = true;
                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyLocalDirectoryForUploadWithDelete(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);
                var results = UploadDirectory(localDirectory, ftpDirectory, subDirectories,
                     DirectoryTransferModes.SyncWithDelete, null);
                IsBusy = false;
                return results;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes the local directory to the remote FTP directory. Does not block.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="subDirectories">If true, all subdirectories are included</param>
        /// <param name="customObject">Object you can place in the client data object for your custom information. List it in the TransferCompletedEventArgs object</param>
        public void SynchronizeUploadAsync(string localDirectory, string ftpDirectory, bool subDirectories, object customObject)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                IsBusy = true;
                AsyncInProgress = true;
                VerifyLocalDirectoryForUpload(localDirectory);
                VerifyFtpDirectoryForUpload(ftpDirectory);
                CustomObject = customObject;
                TransferDirectoryDelegate t = new TransferDirectoryDelegate(UploadDirectory);
                t.BeginInvoke(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.Sync,
                    null, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes the local directory to the remote FTP directory. Files are deleted on the server if they don't exist locally. Does not block.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="subDirectories">If true, all subdirectories are included</param>
        /// <param name="customObject">Object you can place in the client data object for your custom information. List it in the TransferCompletedEventArgs object</param>
        public void SynchronizeUploadWithDeleteAsync(string localDirectory, string ftpDirectory, bool subDirectories, object customObject)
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
                TransferDirectoryDelegate t = new TransferDirectoryDelegate(UploadDirectory);
                t.BeginInvoke(localDirectory, ftpDirectory, subDirectories, DirectoryTransferModes.SyncWithDelete,
                    null, null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronizes the local directory to the remote FTP directory. Does not block.
        /// </summary>
        /// <param name="localDirectory">Local directory</param>
        /// <param name="ftpDirectory">Remote FTP directory</param>
        /// <param name="subDirectories">If true, all subdirectories are included</param>
        public void SynchronizeUploadAsync(string localDirectory, string ftpDirectory, bool subDirectories)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                // Only one four-argument overload takes an object, so a plain null resolves to it.
                SynchronizeUploadAsync(localDirectory, ftpDirectory, subDirectories, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Compress using GZip or Deflate.
        /// </summary>
        /// <param name="compressionType">GZip or Deflate</param>
        /// <param name="input">Input byte array</param>
        /// <returns>Output byte array</returns>
        public byte[] CompressBytes(CompressionType compressionType, byte[] input)
        {
            // A new Compression instance per call keeps no state between calls on this component.
            Compression c = new Compression();
            return c.CompressBytes(compressionType, input);
        }

        /// <summary>
        /// Decompress bytes using GZip or Deflate.
        /// </summary>
        /// <param name="compressionType">GZip or Deflate</param>
        /// <param name="input">Input byte array</param>
        /// <returns>Out byte array</returns>
        public byte[] DecompressBytes(CompressionType compressionType, byte[] input)
        {
            Compression c = new Compression();
            return c.DecompressBytes(compressionType, input);
        }

        /// <summary>
        /// Compress a input stream to a output stream.
        /// </summary>
        /// <param name="compressionType">GZip or Deflate</param>
        /// <param name="input">Input stream</param>
        /// <param name="output">Output stream</param>
        public void CompressStream(CompressionType compressionType, Stream input, Stream output)
        {
            // Reads from input and writes to output. Both streams stay owned by the caller.
            Compression c = new Compression();
            c.CompressStream(compressionType, input, output);
        }

        /// <summary>
        /// Decompress an input stream to an output stream.
        /// </summary>
        /// <param name="compressionType">GZip or Deflate</param>
        /// <param name="input">Input stream</param>
        /// <param name="output">Output stream</param>
        public void DecompressStream(CompressionType compressionType, Stream input, Stream output)
        {
            Compression c = new Compression();
            c.DecompressStream(compressionType, input, output);
        }

        /// <summary>
        ///  Compress a file to another file using the specified compression format.
        /// </summary>
        /// <param name="compressionType">GZip or Deflate</param>
        /// <param name="inputFilePath">File to read from</param>
        /// <param name="outputFilePath">File to compress to</param>
        public void CompressFile(CompressionType compressionType, string inputFilePath, string outputFilePath)
        {
            // Paths are passed straight through; the output file is written by Compression.
            Compression c = new Compression();
            c.CompressFile(compressionType, inputFilePath, outputFilePath);
        }

        /// <summary>
        /// Decompress a file to another file using the specified compression format.
        /// </summary>
        /// <param name="compressionType">GZip or Deflate</param>
        /// <param name="inputFilePath">File to read from</param>
        /// <param name="outputFilePath">File to deompress to</param>
        public void DecompressFile(CompressionType compressionType, string inputFilePath, string outputFilePath)
        {
            Compression c = new Compression();
            c.DecompressFile(compressionType, inputFilePath, outputFilePath);
        }

        /// <summary>
        /// Converts a simple wildcard pattern to a regular expression. Example: *.txt becomes ^.*\.txt$
        /// </summary>
        /// <param name="wildcard">Standard wildcard pattern (like *.txt)</param>
        /// <returns>Regular expression pattern</returns>
        public string WildcardToRegex(string wildcard)
        {
            // Extra room for the two anchors and the ".*" expansions. The builder still grows if a
            // pattern has many stars.
            StringBuilder sb = new StringBuilder(wildcard.Length + 8);

            // Anchors force the whole file name to match. Without them "*.txt" would also accept
            // "a.txt.bak", because Regex finds matches anywhere in the input.
            sb.Append("^");
            for (int i = 0; i < wildcard.Length; i++)
            {
                switch (wildcard[i])
                {
                    case '*':
                        // A '*' matches any run of characters, including none.
                        sb.Append(".*");
                        break;
                    case '?':
                        // A '?' matches exactly one character.
                        sb.Append(".");
                        break;
                    case '\\':
                        // A backslash makes the next character literal, so "\*" matches only an
                        // asterisk. A trailing lone backslash has nothing after it and is dropped.
                        if (i < wildcard.Length - 1) sb.Append(Regex.Escape(wildcard[++i].ToString()));
                        break;
                    default:
                        // Every other character is escaped, so regex metacharacters in file names
                        // such as '.', '+' or '(' are taken literally.
                        sb.Append(Regex.Escape(wildcard[i].ToString()));
                        break;
                }
            }

            // Closes the anchor started above. "*.txt" becomes ^.*\.txt$.
            sb.Append("$");
            return sb.ToString();
        }

        /// <summary>
        /// Recursively get the directory size on the FTP server by calculating the size of each file. Probably the best you can do.
        /// </summary>
        /// <param name="folderName">Directory on FTP server</param>
        /// <returns>Number of bytes for all files in a directory</returns>
        public long GetDirectorySize(string folderName)
        {
            // The caller's busy flag is saved and restored rather than cleared. A nested or
            // recursive call then leaves an outer operation still marked busy.
            bool oldBusy = IsBusy;
            IsBusy = true;
            // The implicit-connection mode is switched off for the duration so the inner calls
            // reuse one connection. It is restored, and any implicit connection is dropped, in the
            // finally block.
            bool oldImplicit = ImplicitConnection;
            ImplicitConnection = false;
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                Logger.Log("GetDirectorySize " + folderName);
                Connect(true);

                // A path like "a/b/c" is split. "a/b" becomes the current directory and "c" is
                // sized relative to it. A name with no separator is sized inside the existing
                // current directory.
                int pos = folderName.LastIndexOf(FtpDirectorySeparator.ToString());
                if (pos > -1)
                {
                    CurrentDirectory = folderName.Substring(0, pos);
                    folderName = folderName.Substring(pos + 1);
                }

                // Changes to the parent first so GetRemoteDirectorySize resolves the bare folder
                // name against it.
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
                // Restores the mode before DisconnectImplicit so that call sees the caller's
                // setting, not the temporary false.
                ImplicitConnection = oldImplicit;
                DisconnectImplicit();
                // Runs last so the busy flag covers the disconnect as well.
                IsBusy = oldBusy;
            }
        }

        /// <summary>
        /// Get the CRC of a local file as a string converted to hex.
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <returns>CRC as a lowercase hex string</returns>
        public string GetCrcLocal(string filePath)
        {
            // The CRC32 is written as lowercase hex with no leading zeros, so a value below
            // 0x10000000 has fewer than eight digits.
            string hexInString = CRC32.GetFileCRC32(filePath).ToString("x").ToLower();

            // With PadCrc on, odd-length strings gain one leading zero. For example "abc12"
            // becomes "0abc12", matching the even-length form other CRC strings are compared
            // against.
            if (PadCrc)
            {
                //CRC's must have an even number of digits or they aren't equal
                if (hexInString.Length % 2 != 0)
                {
                    // Only a single zero is added. A five-digit string becomes six digits, not
                    // eight.
                    hexInString = hexInString.PadLeft(hexInString.Length + 1, '0');
                }
            }

            return hexInString;
        }

        /// <summary>
        /// Returns true if the file pattern as a wildcard exists
        /// </summary>
        /// <param name="wildcardPattern">Ex: *.txt</param>
        /// <returns>True if exists</returns>
        public bool FileExistsByWildcard(string wildcardPattern)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                string regex = WildcardToRegex(wildcardPattern);
                // This match is case-sensitive, unlike the Regex built by DeleteByWildcard, which
                // ignores case.
                Regex r = new Regex(regex);
                return FileExistsByRegex(r);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns true when the file matches the regular expression in the specified directory
        /// </summary>
        /// <param name="regularExpression">Regular expression (a valid one for .NET).</param>
        /// <returns>True when file exists on the FTP server that matches the regular expression</returns>
        public bool FileExistsByRegex(Regex regularExpression)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                // Only the current remote directory is listed; subdirectories are not searched.
                var list = GetDirectoryListing(regularExpression, false);
                // An empty listing means no match, so the result is false.
                return list.Count > 0;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes all files based on a wildcard pattern. Set subdirectories true to recursively delete subdirectories or false to just delete the files in the current FTP directory.
        /// </summary>
        /// <param name="pattern">Wildcard pattern</param>
        /// <param name="subDirectories">If true, delete all files in the currentdirectory and all subdirectories</param>
        public void DeleteByWildcard(string pattern, bool subDirectories)
        {
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                // Logged only for calls from outside the library, so the recursive Regex overload
                // does not log once per directory.
                if (!Util.InternalCall()) Logger.Log(string.Format("DeleteByWildcard {0}, Subdirectories: {1}", pattern, subDirectories));
                string regex = WildcardToRegex(pattern);
                // Case is ignored here, so "*.TXT" also deletes "a.txt".
                this.DeleteByWildcard(new Regex(regex, RegexOptions.IgnoreCase), subDirectories);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Performs a recursive directory compare checking the names of directories and files and the Crc of each file.
        /// </summary>
        /// <param name="localPath1">First directory path</param>
        /// <param name="localPath2">Second directory path</param>
        /// <returns>True if the directories are the same</returns>
        public bool DirectoriesEqual(string localPath1, string localPath2)
        {
            try
            {
                // A missing directory on either side counts as unequal rather than throwing.
                if (!Directory.Exists(localPath1))
                    return false;

                if (!Directory.Exists(localPath2))
                    return false;

                // Entries are paired by position, so both listings are sorted (Linux lists in no
                // particular order).
                string[] directories1 = Directory.GetDirectories(localPath1);
                string[] directories2 = Directory.GetDirectories(localPath2);
                Array.Sort(directories1, StringComparer.Ordinal);
                Array.Sort(directories2, StringComparer.Ordinal);

                // Different counts cannot be equal, so this exits before any names or CRCs are
                // read.
                if (directories1.Length != directories2.Length)
                    return false;

                for (int count = 0; count < directories1.Length; count++)
                {
                    // Compares only the final segment of the path. The two parents differ by design,
                    // so full paths would never match (and "\" is no separator on Linux).
                    if (Path.GetFileName(directories1[count]) != Path.GetFileName(directories2[count]))
                        return false;

                    // Recurses depth-first. The first differing subtree stops the whole
                    // comparison.
                    if (!DirectoriesEqual(directories1[count], directories2[count]))
                        return false;
                }

                string[] files1 = Directory.GetFiles(localPath1);
                string[] files2 = Directory.GetFiles(localPath2);
                Array.Sort(files1, StringComparer.Ordinal);
                Array.Sort(files2, StringComparer.Ordinal);

                if (files1.Length != files2.Length)
                    return false;

                // Files are paired by position like the directories above, comparing the name
                // first and then the CRC. A content change with the same name is caught by the CRC
                // check.
                for (int count = 0; count < files1.Length; count++)
                {
                    if (Path.GetFileName(files1[count]) != Path.GetFileName(files2[count]))
                        return false;

                    // The CRC is read only after the names match, so mismatched names never cost a
                    // file read.
                    if (!CrcEqualLocal(files1[count], files2[count]))
                        return false;
                }

                // Reached only when every subdirectory and file matched by count, name and CRC.
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                throw;
            }
        }


        /// <summary>
        /// Delete files based on a regular expression. Subdirectories can also be deleted.
        /// </summary>
        /// <param name="pattern">Regular expression using .NET Regex format</param>
        /// <param name="subDirectories">If true, recursively deletes subdirectories</param>
        public void DeleteByWildcard(Regex pattern, bool subDirectories)
        {
            // The busy flag is saved so recursion into subdirectories does not clear the outer
            // call's flag when an inner call finishes.
            bool oldBusy = IsBusy;
            IsBusy = true;
            bool oldImplicit = ImplicitConnection;
            // Implicit connect is disabled so recursive calls share this connection. Each level
            // restores its own saved value in the finally block.
            ImplicitConnection = false;
            // The starting directory is kept so each subdirectory visit can return to it, and so
            // the finally block leaves the caller where it started.
            string oldDir = CurrentDirectory;
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                if (!Util.InternalCall()) Logger.Log(string.Format("DeleteByWildcard {0}, Subdirectories: {1}", pattern, subDirectories));
                Connect(true);
                // Lists the current remote directory only. Deeper levels are reached by the
                // recursion below.
                var list = GetDirectoryListing();
                foreach (FTPFileInfo file in list)
                {
                    // Linked entries are skipped entirely. They are neither deleted nor followed,
                    // so a link pointing back up the tree cannot cause endless recursion.
                    if (!file.IsLinked)
                    {
                        if (!file.IsDirectory)
                        {
                            // The pattern is tested against the bare file name, not the path.
                            if (pattern.Match(file.FileName).Success)
                                DeleteFile(file.FileName);
                        }
                        else if (file.FileName != ".." && file.FileName != "." && subDirectories)
                        {
                            // The subdirectory name is appended to the current directory for the
                            // recursive call.
                            CurrentDirectory += file.FileName;
                            DeleteByWildcard(pattern, true);
                            // Resets to this level's directory before the next entry, so sibling
                            // names are appended to the right parent.
                            CurrentDirectory = oldDir;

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
                // Also runs after a failure deep in the recursion, so the current directory is
                // never left pointing into a subdirectory.
                CurrentDirectory = oldDir;
                ImplicitConnection = oldImplicit;
                DisconnectImplicit();
                IsBusy = oldBusy;
            }
        }

        /// <summary>
        /// Delete files based on a date range. Subdirectories can also be deleted.
        /// </summary>
        /// <param name="minDate">Minimum date to delete (inclusive)</param>
        /// <param name="maxDate">Maximum date to delete (inclusive)</param>
        /// <param name="subDirectories">If true, recursively deletes subdirectories</param>
        public void DeleteByDateRange(DateTime minDate, DateTime maxDate, bool subDirectories)
        {
            // Same save-and-restore pattern as DeleteByWildcard, so recursive calls leave the
            // outer busy state intact.
            bool oldBusy = IsBusy;
            IsBusy = true;
            bool oldImplicit = ImplicitConnection;
            ImplicitConnection = false;
            // Each recursion level restores the directory it started in.
            string oldDir = CurrentDirectory;
            try
            {
                CheckAsyncTransfer(AsyncInProgress && !Util.InternalCall());
                if (!Util.InternalCall()) Logger.Log(string.Format("DeleteByDateRange {0} to {1}, Subdirectories: {2}", minDate, maxDate, subDirectories));
                Connect(true);
                var list = GetDirectoryListing();
                foreach (FTPFileInfo file in list)
                {
                    if (!file.IsLinked)
                    {
                        if (!file.IsDirectory)
                        {
                            // Both bounds are inclusive. A file stamped exactly at minDate or
                            // maxDate is deleted.
                            if (file.Modified >= minDate && file.Modified <= maxDate)
                                DeleteFile(file.FileName);
                        }
                        else if (file.FileName != ".." && file.FileName != "." && subDirectories)
                        {
                            // The subdirectory name is appended before recursing, as in
                            // DeleteByWildcard.
                            CurrentDirectory += file.FileName;
                            DeleteByDateRange(minDate, maxDate, true);
                            // Returns to this level's directory before the next sibling entry.
                            CurrentDirectory = oldDir;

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
                // Restores the caller's directory even when a delete fails partway.
                CurrentDirectory = oldDir;
                ImplicitConnection = oldImplicit;
                DisconnectImplicit();
                IsBusy = oldBusy;
            }
        }
    }
}
