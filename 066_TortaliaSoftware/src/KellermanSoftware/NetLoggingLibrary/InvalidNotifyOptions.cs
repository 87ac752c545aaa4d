using System;

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// An enumeration of options when an exception occurs
    /// </summary>
    [Serializable]
    public enum InvalidNotifyOptions
    {
        /// <summary>
        /// Throws a TortaliaSoftware.Licensing.LicenseException exception
        /// </summary>
        ThrowError = 1,

        /// <summary>
        /// Logs to all locations until the exception resolved
        /// </summary>
        LogToAllLocations = 2
    }
}
