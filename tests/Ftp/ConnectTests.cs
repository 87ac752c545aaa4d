/*
 * Connects to the test FTP server in plain mode, with explicit TLS and with implicit TLS, lists
 * the root and disconnects. It also checks the exceptions raised for a bad password and for a port
 * with nothing listening.
 */
using System;
using KellermanSoftware.NetFtpLibrary;
using Xunit;

namespace Tests.Ftp
{
    public class ConnectTests
    {
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void ConnectLogsInListsAndDisconnects(bool explicitTls, bool implicitTls)
        {
            using (FTP ftp = FtpServer.Create())
            {
                ftp.EnableSSL = explicitTls;
                // Implicit TLS needs both the connection port and the implicit port set to the
                // server's implicit one.
                if (implicitTls)
                {
                    ftp.Port = FtpServer.ImplicitPort;
                    ftp.ImplicitSslPort = FtpServer.ImplicitPort;
                }

                ftp.Connect();
                Assert.True(ftp.IsConnected);
                ftp.CurrentDirectory = "/";
                Assert.NotNull(ftp.GetDirectoryListing());

                ftp.Disconnect();
                Assert.False(ftp.IsConnected);
            }
        }

        [Fact]
        public void WrongPasswordRaisesFtpException()
        {
            using (FTP ftp = FtpServer.Create())
            {
                ftp.Password = "wrong";
                FtpException ex = Assert.Throws<FtpException>(() => ftp.Connect());
                // 530 is the FTP reply for a failed login, and the client is left disconnected.
                Assert.Equal(530, ex.Response.Code);
                Assert.False(ftp.IsConnected);
            }
        }

        [Fact]
        public void UnreachableHostRaisesConnectionException()
        {
            using (FTP ftp = FtpServer.Create())
            {
                ftp.Port = 1; // nothing listens on 127.0.0.1:1
                ConnectionException ex = Assert.Throws<ConnectionException>(() => ftp.Connect());
                // A refused connection surfaces as CannotConnect rather than as an FtpException.
                Assert.Equal(ConnectionStatus.CannotConnect, ex.Status);
            }
        }
    }
}
