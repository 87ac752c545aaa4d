namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// Supported proxy types.
    /// Site is for ftpd "SITE proxy support" http://wiki.filezilla-project.org/Proxy
    /// Open is for ftpd "OPEN proxy support"  http://wiki.filezilla-project.org/Proxy
    /// </summary>
    public enum ProxyType
    {
        /// <summary>
        /// Direct connection without a proxy - default
        /// </summary>
        None,

        /// <summary>
        /// Use Socks4 proxy
        /// </summary>
        Socks4,

        /// <summary>
        /// Use Socks5 proxy
        /// </summary>
        Socks5,

        /// <summary>
        /// Use HTTP proxy (Experimental)
        /// </summary>
        Http,

        /// <summary>
        /// Use username@server:port for the username to connect through the proxy
        /// </summary>
        User,

        /// <summary>
        /// Send the USERNAME command followed by a SITE command
        /// </summary>
        Site,

        /// <summary>
        /// Send the USERNAME command followed by an OPEN command and then login normally
        /// </summary>
        Open
    }
}
