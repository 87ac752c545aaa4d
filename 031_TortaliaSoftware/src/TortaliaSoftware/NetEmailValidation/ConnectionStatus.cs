namespace TortaliaSoftware.NetEmailValidation
{
    /// <summary>
    /// The status of a <see cref="Connection"/> to the server
    /// </summary>
    public enum ConnectionStatus
    {
        /// <summary>
        /// An unknown error occurred
        /// </summary>
        UnknownError,

        /// <summary>
        /// Not connected to the server
        /// </summary>
        NotConnected,

        /// <summary>
        /// Cannot resolve the DNS of the server
        /// </summary>
        CannotResolve,

        /// <summary>
        /// Connection tot eh service is cannot be made
        /// </summary>
        CannotConnect,

        /// <summary>
        /// Connection closed normally
        /// </summary>
        ConnectionClosed,
        
        /// <summary>
        /// Abnormal close of the conectio
        /// </summary>
        ConnectionLost,

        /// <summary>
        /// Socket error
        /// </summary>
        SocketError,

        /// <summary>
        /// The proxy server threw an error
        /// </summary>
        ProxyError
    }
}
