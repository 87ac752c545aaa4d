namespace TortaliaSoftware.NetEmailValidation
{
    /// <summary>
    /// Valid proxy types
    /// </summary>
    public enum ProxyType
    {
        /// <summary>
        /// No Proxy Server
        /// </summary>
        None = 0, // Default

        /// <summary>
        /// Proxy Server 4
        /// </summary>
        Socks4 = 1,

        /// <summary>
        /// Proxy Server 5
        /// </summary>
        Socks5 = 2,

        /// <summary>
        /// Hyper Text Transfer Protocol
        /// </summary>
        Http = 3,

        /// <summary>
        /// User Defined Proxy Server
        /// </summary>
        User = 4,

        /// <summary>
        /// A proxy server selected from a webpage
        /// </summary>
        Site = 5,

        /// <summary>
        /// Matches with anything
        /// </summary>
        Open = 6,
    } // enum ProxyType
}
