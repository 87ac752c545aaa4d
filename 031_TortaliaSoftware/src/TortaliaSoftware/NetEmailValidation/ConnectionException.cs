/*
 * Carries a ConnectionStatus together with a message built from it, for failures while connecting
 * through a SOCKS4, SOCKS4a or SOCKS5 proxy. Both constructors pass the status and arguments to
 * the static FormatMessage before the base constructor runs, so the message is fixed at creation
 * and Status returns the code that produced it.
 */
#region Using

using System;
using System.Globalization;
using System.Resources;
using TortaliaSoftware.NetEmailValidation.Properties;

#endregion

namespace TortaliaSoftware.NetEmailValidation
{
    /// <summary>
    ///     Exception that occurs when dealing with SOCKS4, SOCKS4a, or SOCKS5 issues
    /// </summary>
    public class ConnectionException : Exception
    {
        /// <summary>
        /// Set once by either constructor and read back through Status.
        /// </summary>
        private ConnectionStatus status;

        /// <summary>
        ///     Create a new ConnectionException
        /// </summary>
        /// <param name="status">The error that occurred</param>
        /// <param name="args">Arguments for the error message if any</param>
        public ConnectionException(ConnectionStatus status, params object[] args)
            // ReSharper disable once LocalizableElement
            : base(FormatMessage(status, args))
        {
            this.status = status;
        }

        /// <summary>
        ///     Create a new ConnectionException
        /// </summary>
        /// <param name="status">The error that occured</param>
        /// <param name="innerException"></param>
        /// <param name="args">Arguments for the error message if any</param>
        public ConnectionException(ConnectionStatus status, Exception innerException, params object[] args)
            : base(FormatMessage(status, args), innerException)
        {
            this.status = status;
        }

        /// <summary>
        ///     The error that occurred
        /// </summary>
        public ConnectionStatus Status => status;

        /// <summary>
        ///     Format the error based on the Status
        /// </summary>
        /// <param name="status">ConnectionStatus</param>
        /// <param name="args">Arguments for the error message if any</param>
        /// <returns></returns>
        private static string FormatMessage(ConnectionStatus status, params object[] args)
        {
            // ReSharper disable once LocalizableElement
            var key = Resources.ResourceManager.GetString(status.ToString(), CultureInfo.InvariantCulture);

            // The resource entry is looked up by the status's enum name through status.ToString()
            // with the invariant culture; a missing entry gives null.
            if (key != null)
            {
                // Arguments fill the text's {0}, {1} placeholders. With no arguments the text is
                // returned as is, so braces in it need no escaping.
                if (args != null && args.Length > 0)
                {
                    return string.Format(key, args);
                }
                return key;
            }

            // A status without an entry falls back to the generic UnknownError text, and any
            // arguments are dropped.
            return Resources.ResourceManager.GetString("UnknownError", CultureInfo.InvariantCulture);
        }
    }
}
