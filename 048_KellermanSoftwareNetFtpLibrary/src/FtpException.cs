/*
 * Carries an FTP failure as an exception, keeping the status, the command sent and the server
 * response. The command-and-response constructor always uses CommandResponseError and passes both
 * objects to FormatMessage as format arguments. The status constructor formats its own data and
 * keeps the empty-string command and response created when the fields are initialised.
 */
namespace KellermanSoftware.NetFtpLibrary
{
    using System;
    using System.Globalization;
    using KellermanSoftware.NetFtpLibrary.Properties;

    /// <summary>
    /// Contains details about an FTP communication exception
    /// </summary>
    public class FtpException : Exception
    {
        FtpStatus _status;
        /// <summary>
        /// These initial values mean Command and Response are not null after the status
        /// constructor, even though that constructor is given no command or response.
        /// </summary>
        FtpResponse _response = new FtpResponse(string.Empty);
        FtpCommand _command = new FtpCommand(string.Empty);



        /// <summary>
        /// Thrown when the command returns an unexpected response from the server.
        /// The status can help you determine the issue but if the response is needed the Response property is available to help debug.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="response"></param>
        public FtpException(FtpCommand command, FtpResponse response)
            : base(FormatMessage(FtpStatus.CommandResponseError, command, response))
        {
            _status = FtpStatus.CommandResponseError;
            _command = command;
            _response = response;
        }

        /// <summary>
        /// Thrown when the specific status is known
        /// </summary>
        /// <param name="status"></param>
        /// <param name="innerException"></param>
        /// <param name="data"></param>
        public FtpException(FtpStatus status, Exception innerException, params Object[] data)
            : base(FormatMessage(status, data), innerException)
        {
            _status = status;
        }

        /// <summary>
        /// The ftp COMMAND attempted
        /// </summary>
        public FtpCommand Command => _command;

        /// <summary>
        /// The STATUS of the exception
        /// </summary>
        public FtpStatus Status => _status;

        /// <summary>
        /// The ftp RESPONSE returned
        /// </summary>
        public FtpResponse Response => _response;

        static string FormatMessage(FtpStatus status, params Object[] data)
        {
            // This is the same lookup as in the connection exception: the status name is the
            // resource key, read with the invariant culture. For CommandResponseError the data
            // array holds the command and the response, so any format items in that resource text
            // receive each object's ToString.
            string s = Resources.ResourceManager.GetString(status.ToString(), CultureInfo.InvariantCulture);

            if (s != null)
            {
                if (data != null && data.Length > 0)
                {
                    return string.Format(s, data);
                }

                return s;
            }
            // An unknown status gives the UnknownError text whatever data was passed.
            return Resources.ResourceManager.GetString("UnknownError", CultureInfo.InvariantCulture);


        }
    }
}
