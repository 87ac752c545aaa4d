namespace TortaliaSoftware.NetSFtpLibrary.Interfaces
{
    /// <summary>
    /// The proxy kinds the SSH connection can go through (see ConnectionInfoBuilder)
    /// </summary>
    public enum ProxyType
    {
        None,
        Http,
        Socks4,
        Socks5
    }
}
