namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// Chooses whether OPTS UTF8 is sent, and whether before or after login; None sends nothing.
    /// </summary>
    public enum Utf8Mode
    {
        /// <summary>
        /// No UTF8 detection will be performed
        /// </summary>
        None,
        /// <summary>
        /// Send OPTS UTF8 to server before user name and password
        /// </summary>
        SendBeforeLogin,
        /// <summary>
        /// Send OPTS UTF8 to server after user name and password
        /// </summary>
        SendAfterLogin
    }
}
