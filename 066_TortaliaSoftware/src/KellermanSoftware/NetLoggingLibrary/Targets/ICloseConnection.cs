namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// This interface is for targets that require a CloseConnection method to release a underlying resource
    /// </summary>
    internal interface ICloseConnection
    {
        /// <summary>
        /// Called by the logger when the connection should be closed
        /// </summary>
        void CloseConnection();
    }
}
