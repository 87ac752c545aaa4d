/*
 * Builds exceptions for connection failures whose message comes from a resource string keyed by
 * the ConnectionStatus name, formatted with any extra arguments. Both constructors run
 * FormatMessage before the base constructor runs, and keep the status so callers can inspect it
 * through Status.
 */
namespace KellermanSoftware.NetFtpLibrary
{
    using System;
    using System.Globalization;
    using KellermanSoftware.NetFtpLibrary.Properties;

    /// <summary>
    /// Indicates an exception when connecting to a server
    /// </summary>
    public class ConnectionException : Exception
    {
        readonly ConnectionStatus status;

        /// <summary>
        /// Creates a new Connection Exception
        /// </summary>
        /// <param name="status"></param>
        /// <param name="args"></param>
        public ConnectionException(ConnectionStatus status, params object[] args)
            : base(FormatMessage(status, args))
        {
            this.status = status;
        }

        /// <summary>
        /// Creates a new Connection Exception with an inner exception
        /// </summary>
        /// <param name="status"></param>
        /// <param name="innerException"></param>
        /// <param name="args"></param>
        public ConnectionException(ConnectionStatus status, Exception innerException, params object[] args)
            : base(FormatMessage(status, args), innerException)
        {
            this.status = status;
        }

        /// <summary>
        /// The status code
        /// </summary>
        public ConnectionStatus Status => status;

        private static string FormatMessage(ConnectionStatus status, params object[] args)
        {
            // The enum value's name is the resource key. Lookup uses the invariant culture, so the
            // message does not change with the thread's UI culture.
            string s = Resources.ResourceManager.GetString(status.ToString(), CultureInfo.InvariantCulture);

            if (s != null)
            {
                // Arguments are applied only when at least one is passed. With no arguments the
                // resource text is returned as it is, braces included.
                if (args != null && args.Length > 0)
                {
                    return string.Format(s, args);
                }

                return s;
            }
            // A status with no matching resource falls back to the UnknownError text, and any
            // arguments are ignored.
            return Resources.ResourceManager.GetString("UnknownError", CultureInfo.InvariantCulture);
        }
    }
}
