/*
 * Each test sets up one way of reaching the loopback SSH server and then runs the same RoundTrip.
 * The ways covered are password, key file, key stream, encrypted key with passphrase, restricted
 * algorithms, keyboard-interactive and a SOCKS5 proxy. RoundTrip connects, writes and lists a
 * file, removes its directory and disconnects. The failure tests instead expect Connect to throw,
 * then check the state it leaves: not connected, or the socket error kept in LastException.
 */
using System.IO;
using System.Linq;
using System.Text;
using Renci.SshNet.Common;
using TortaliaSoftware.NetSFtpLibrary;
using TortaliaSoftware.NetSFtpLibrary.Interfaces;
using Xunit;

namespace Tests.Sftp
{
    public class ConnectTests
    {
        /// <summary>
        /// RoundTrip needs an SFTP that is not yet connected. It proves the session with a full
        /// write, list and delete cycle rather than Connect alone, and it ends disconnected so the
        /// caller's using block only has to dispose.
        /// </summary>
        private static void RoundTrip(SFTP sftp)
        {
            string greeting = sftp.Connect();
            // Connect returns the server's SSH identification line, so the test can check the
            // protocol banner directly.
            Assert.StartsWith("SSH-2.0-OpenSSH", greeting);
            Assert.True(sftp.IsConnected);
            string dir = SftpServer.FreshDirectory(sftp, "connect");
            sftp.UploadStream(new MemoryStream(Encoding.ASCII.GetBytes("hello")), "a.txt");
            // The exact one-element sequence holds only if the fresh directory starts empty and
            // the listing leaves out the dot entries.
            Assert.Equal(new[] { "a.txt" }, sftp.GetDirectoryListing().Select(f => f.FileName));
            // Stepping up first means dir is no longer the current directory when it is removed.
            // The true result also shows DeleteDirectory removes a directory that still holds
            // a.txt.
            sftp.CurrentDirectory = sftp.ParentDirectory;
            Assert.True(sftp.DeleteDirectory(dir));
            sftp.Disconnect();
            Assert.False(sftp.IsConnected);
        }

        [Fact]
        public void ConnectsWithPassword()
        {
            using (SFTP sftp = SftpServer.Create())
                RoundTrip(sftp);
        }

        [Fact]
        public void ConnectsWithPrivateKeyFile()
        {
            using (SFTP sftp = SftpServer.Create())
            {
                // Nulling Password leaves the key file as the only credential offered, so a
                // passing RoundTrip proves key authentication.
                sftp.Password = null;
                sftp.SshKeyFile = SftpServer.KeyFile;
                RoundTrip(sftp);
            }
        }

        [Fact]
        public void ConnectsWithPuttyKeyStream()
        {
            using (SFTP sftp = SftpServer.Create())
            {
                sftp.Password = null;
                // The key bytes are copied into a MemoryStream, so this PuTTY-format key reaches
                // the library as a stream rather than a path.
                sftp.SshKeyStream = new MemoryStream(File.ReadAllBytes(SftpServer.PuttyKeyFile));
                RoundTrip(sftp);
            }
        }

        [Fact]
        public void ConnectsWithEncryptedPuttyVersion2KeyFile()
        {
            using (SFTP sftp = SftpServer.Create())
            {
                sftp.Password = null;
                sftp.SshKeyFile = "/etc/sftptest/id_ed25519-v2.ppk";
                // The passphrase is required because this key file is stored encrypted.
                sftp.SshPassphrase = "sftppass";
                RoundTrip(sftp);
            }
        }

        [Fact]
        public void AlgorithmListsRestrictTheConnection()
        {
            using (SFTP sftp = SftpServer.Create())
            {
                // FIPS mode must still agree on an algorithm set with this server, so the round
                // trip is expected to succeed.
                sftp.FipsCompliantMode = true;
                RoundTrip(sftp);
            }

            using (SFTP sftp = SftpServer.Create())
            {
                // a cipher the server does not offer leaves nothing to agree on
                sftp.OverrideCiphers = "3des-cbc";
                Assert.ThrowsAny<SshException>(() => sftp.Connect());
            }
        }

        [Fact]
        public void ConnectsWithKeyboardInteractive()
        {
            // port 2223 takes keyboard-interactive only: the password answers its prompt
            using (SFTP sftp = SftpServer.Create(2223))
                RoundTrip(sftp);
        }

        [Fact]
        public void ConnectsThroughSocks5Proxy()
        {
            using (SFTP sftp = SftpServer.Create())
            {
                sftp.Proxy = new ProxyInfo { Type = ProxyType.Socks5, Host = "127.0.0.1", Port = 1081 };
                RoundTrip(sftp);
            }
        }

        [Fact]
        public void WrongPasswordFails()
        {
            using (SFTP sftp = SftpServer.Create())
            {
                sftp.Password = "wrong";
                // After the rejected login IsConnected must be false, so a failed authentication
                // leaves no half-open session.
                Assert.Throws<SshAuthenticationException>(() => sftp.Connect());
                Assert.False(sftp.IsConnected);
            }
        }

        [Fact]
        public void UnknownHostFails()
        {
            using (SFTP sftp = SftpServer.Create())
            {
                // The .invalid top-level domain never resolves, so Connect fails at name lookup.
                // The exception must be both thrown and kept in LastException.
                sftp.HostAddress = "no-such-host.invalid";
                Assert.ThrowsAny<System.Net.Sockets.SocketException>(() => sftp.Connect());
                Assert.IsAssignableFrom<System.Net.Sockets.SocketException>(sftp.LastException);
            }
        }
    }
}
