/*
 * Sends log entries through the library's network targets to listeners and sockets the test opens
 * on the loopback interface, then checks the bytes that arrive. The TCP and HTTP tests start their
 * receivers before logging, while the telnet test finds a free port and polls until the target
 * starts listening. Each test calls Log.CloseAllConnections when it is done, so open target
 * connections do not carry into later tests.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.NetLoggingLibrary;
using KellermanSoftware.NetLoggingLibrary.Targets;
using Xunit;

namespace Tests.Logging
{
    public class NetworkTargetTests : LoggingTestBase
    {
        /// <summary>
        /// Has the operating system choose a port by binding to port 0, reads which port it picked,
        /// then releases it so a target can listen there.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Accepts one connection and returns what a single Read delivers, up to 8192 bytes, so
        /// each assertion expects its whole message to arrive in that one read.
        /// </summary>
        private static string ReadTcp(TcpListener listener)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                client.ReceiveTimeout = 10000;
                var buffer = new byte[8192];
                // With ReceiveTimeout set above, a sender that connects but never writes makes
                // this Read throw after 10 seconds instead of blocking the test.
                int read = client.GetStream().Read(buffer, 0, buffer.Length);
                return Encoding.UTF8.GetString(buffer, 0, read);
            }
        }

        /// <summary>
        /// Returns the next datagram queued on the socket, or throws after the 10-second receive
        /// timeout if none comes.
        /// </summary>
        private static string ReadUdp(UdpClient udp)
        {
            udp.Client.ReceiveTimeout = 10000;
            var from = new IPEndPoint(IPAddress.Any, 0);
            return Encoding.UTF8.GetString(udp.Receive(ref from));
        }

        [Fact]
        public void TcpTargetsSendToLoopbackListeners()
        {
            // Both listeners start on OS-chosen ports before any target is configured, so the
            // targets' connections find a listener already waiting.
            var tcpListener = new TcpListener(IPAddress.Loopback, 0);
            var chainsawListener = new TcpListener(IPAddress.Loopback, 0);
            tcpListener.Start();
            chainsawListener.Start();
            try
            {
                Use(new TcpIpTarget { CurrentIpAddress = "127.0.0.1", Port = ((IPEndPoint)tcpListener.LocalEndpoint).Port, MessageFormat = "tcp %Message%" });
                Use(new ChainSawTarget { Address = "tcp://127.0.0.1:" + ((IPEndPoint)chainsawListener.LocalEndpoint).Port, NetworkType = NetworkType.TCP });

                // One Error call reaches both targets; the plain TCP target fills MessageFormat,
                // giving "tcp over tcp", while ChainSawTarget sends a log4j event element.
                Log.Error("over tcp");

                Assert.Equal("tcp over tcp", ReadTcp(tcpListener));
                string chainsaw = ReadTcp(chainsawListener);
                Assert.StartsWith("<log4j:event logger=\"ChainSawTarget\" level=\"ERROR\"", chainsaw);
                Assert.Contains("over tcp", chainsaw);
            }
            finally
            {
                // Connections are closed before the listeners stop.
                Log.CloseAllConnections();
                tcpListener.Stop();
                chainsawListener.Stop();
            }
        }

        [Fact]
        public void UdpTargetsSendDatagrams()
        {
            // Each receiver is bound before logging starts, so datagrams sent during Log.Warn wait
            // in the socket buffers and can be read after the connections are closed.
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var log4view = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var chainsaw = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var nlog = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                Use(new UdpTarget { CurrentIpAddress = "127.0.0.1", Port = ((IPEndPoint)udp.Client.LocalEndPoint).Port, MessageFormat = "udp %Message%" });
                Use(new Log4ViewUdpTarget { Port = ((IPEndPoint)log4view.Client.LocalEndPoint).Port });
                Use(new ChainSawTarget { Address = "udp://127.0.0.1:" + ((IPEndPoint)chainsaw.Client.LocalEndPoint).Port, NetworkType = NetworkType.UDP });
                Use(new NLogViewerTarget { Url = "udp://127.0.0.1:" + ((IPEndPoint)nlog.Client.LocalEndPoint).Port, MessageFormat = "nlog %Message%" });

                // The message "a<b" contains a character that is special in XML, which separates
                // the targets that escape it from those that send the raw text.
                Log.Warn("a<b");
                Log.CloseAllConnections();

                Assert.Equal("udp a<b", ReadUdp(udp));
                // Log4ViewUdpTarget writes the message into XML, so "<" arrives escaped as "&lt;".
                Assert.Contains("<log4net:message>a&lt;b</log4net:message>", ReadUdp(log4view));
                string chainsawEvent = ReadUdp(chainsaw);
                Assert.Contains("level=\"WARN\"", chainsawEvent);
                // The event uses the log4j prefix without declaring it, so it is wrapped in a root
                // element that declares that namespace before parsing; Value joins all text in the
                // event, and the assertion expects that text, trimmed, to be only the unescaped
                // message.
                Assert.Equal("a<b", System.Xml.Linq.XElement.Parse("<events xmlns:log4j=\"http://jakarta.apache.org/log4j/\">" + chainsawEvent + "</events>").Value.Trim());
                Assert.Equal("nlog a<b", ReadUdp(nlog));
            }
        }

        [Fact]
        public void TelnetTargetServesConnectedClients()
        {
            // The port is picked before the target is created because TelnetTarget listens on it
            // and the client must know where to connect.
            int port = FreePort();
            Use(new TelnetTarget { Port = port, MessageFormat = "telnet %Message%" });
            // The Info call runs on a pool thread so this thread can keep trying to connect while
            // logging proceeds; its LogResponse is only awaited after the client is connected.
            Task<LogResponse> logging = Task.Run(() => Log.Info("hi"));
            TcpClient client = null;
            // Retries the connection up to 100 times, 100 ms apart (about 10 seconds), catching
            // the SocketException raised while nothing listens on the port yet.
            for (int i = 0; i < 100 && client == null; i++)
            {
                try
                {
                    client = new TcpClient("127.0.0.1", port);
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }

            using (client)
            {
                Assert.NotNull(client);
                client.ReceiveTimeout = 10000;
                // Waits up to 20 seconds for the logging task, so the read below comes after the
                // message has been sent.
                Assert.True(logging.Wait(20000));
                var buffer = new byte[256];
                int read = client.GetStream().Read(buffer, 0, buffer.Length);
                Assert.Equal("telnet hi", Encoding.ASCII.GetString(buffer, 0, read));
            }

            Log.CloseAllConnections();
        }

        [Fact]
        public void HttpPostAndWebserviceTargetsPostToListener()
        {
            int port = FreePort();
            string prefix = "http://127.0.0.1:" + port + "/";
            // The form body is built from MessageFormat, with %Message% and %LogLevel% filled per
            // entry.
            var http = Use(new HttpPostTarget { Uri = prefix + "post", MessageFormat = "Message=%Message%&LogLevel=%LogLevel%" });
            // The two Parameters entries become child elements of the SOAP method element, in the
            // order they are added.
            var service = Use(new WebserviceTarget { Url = prefix + "soap", WebMethodName = "Write", Namespace = "http://test/", IsSoap11Request = true });
            service.Parameters.Add("text", "${message}");
            service.Parameters.Add("level", "${level}");

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                var received = new System.Collections.Generic.List<string>();
                // The server task answers exactly three requests: two from the first Info call,
                // one per target, and one from the second call after the webservice target is
                // removed.
                Task server = Task.Run(() =>
                {
                    for (int i = 0; i < 3; i++)
                    {
                        HttpListenerContext context = listener.GetContext();
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        // Each record is the path, the SOAPAction header and the body; the form
                        // post sends no SOAPAction, the header indexer returns null, and
                        // concatenating null adds nothing, which leaves the two spaces seen in the
                        // expected strings.
                        received.Add(context.Request.Url.AbsolutePath + " " + context.Request.Headers["SOAPAction"] + " " + body);
                        byte[] reply = Encoding.UTF8.GetBytes("ok");
                        // Replies "ok" with the default status, which the HTTP target reports as
                        // LastResponse "ok" and LastStatusCode "OK".
                        context.Response.OutputStream.Write(reply, 0, reply.Length);
                        context.Response.Close();
                    }
                });

                Log.Info("posted");
                // Field values are URL-encoded into the form body
                Log.Config.Targets.Remove(service);
                Log.Info("a&b=c+d 100%");
                // A false result here means the three requests did not all arrive within 20
                // seconds.
                Assert.True(server.Wait(20000));

                // Indexes 0 and 1 expect the form post to arrive before the SOAP call for the same
                // entry.
                Assert.Equal("/post  Message=posted&LogLevel=INFO", received[0]);
                Assert.Equal("ok", http.LastResponse);
                Assert.Equal("OK", http.LastStatusCode);
                Assert.StartsWith("/soap http://test/Write ", received[1]);
                Assert.Contains("<Write xmlns=\"http://test/\"><text>posted</text><level>INFO</level></Write>", received[1]);
                // Worked encoding of "a&b=c+d 100%": & becomes %26, = becomes %3D, + becomes %2B,
                // the space becomes +, and % becomes %25.
                Assert.Equal("/post  Message=a%26b%3Dc%2Bd+100%25&LogLevel=INFO", received[2]);
            }
        }
    }
}
