using System;
using KellermanSoftware.Common;

namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// This represents an FTP command and it's parameters. For example:  STOR .htaccess
    /// The command is STOR, and the Param is .htaccess
    /// </summary>
    public class FtpCommand
    {
        private string _command = string.Empty;
        private string _param = string.Empty;

        /// <summary>
        /// Instantiate the object. Does not throw an exception on error.
        /// If an object is returned you can assume it is valid.
        /// </summary>
        /// <param name="commandString">Command to parse</param>
        public FtpCommand(string commandString)
        {
            // Shorter strings leave both command and param empty rather than throwing; a null
            // string throws here.
            if (commandString.Length >= 3)
            {
                try
                {
                    _command = Util.GetField(commandString, 1, " ");
                    // The param is everything from the second word on, so "STOR my file.txt" gives
                    // the param "my file.txt".
                    _param = Util.GetLastWords(commandString, " ", 2);
                }
                catch (FormatException) { }
            }
        }

        /// <Summary>
        /// Command to run
        /// </Summary>
        public string Command
        {
            get
            {
                return _command;
            }
        }

        /// <Summary>
        /// Parameter to the command
        /// </Summary>
        public string Param
        {
            get
            {
                return _param;
            }
        }

        /// <summary>
        /// The internal FTP representation of the command
        /// </summary>
        /// <returns>String as it would be sent to the server</returns>
        public override string ToString()
        {
            // Trim drops the trailing space when there is no param, so "PWD" is not sent as "PWD
            // ".
            return (Command + " " + Param).Trim();
        }

    }
}
