namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// Connection status
    /// </summary>
    public enum ConnectionStatus
    {
        /// <summary>
        /// A communication error, try an operation again.
        /// </summary>
        UnknownError,

        /// <summary>
        /// Broadcast when not connected
        /// </summary>
        NotConnected,

        /// <summary>
        /// Host cannot be resolved.
        /// </summary>
        CannotResolve,

        /// <summary>
        /// Cannot connect to ftp server.
        /// </summary>
        CannotConnect,

        /// <summary>
        /// Connection Closed
        /// </summary>
        ConnectionClosed,

        /// <summary>
        /// Connection Lost
        /// </summary>
        ConnectionLost,

        /// <summary>
        /// Could not send or receive data over the network
        /// </summary>
        SocketError,

        /// <summary>
        /// Proxy failed to respond
        /// </summary>
        ProxyError
    }
}
