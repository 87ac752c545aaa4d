namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// This type is returned from the Last Error property.
    /// </summary>
    public enum FtpStatus
    {
        /// <summary>
        /// Unable to communicate with server (Error 530,221,425); a reconnect is needed.
        /// Use CommandSent and CommandReceived to evaluate the issue.
        /// </summary>
        UnknownError,

        /// <summary>
        /// Command was sent but received an invalid response.
        /// See ServerResponse for more information
        /// </summary>
        CommandResponseError
    }
}
