// Stand-in for the Heijden.DNS resolver (Resolver, QType, QClass, TransportType, RR, Record, RecordA, RecordMX) and
// DnsDig.Dig: the members the e-mail validation library calls, own code handing the queries on to DnsClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DnsClient;
using DnsClient.Protocol;

namespace Heijden.DNS
{
    /// <summary>Query types the callers ask for</summary>
    public enum QType : ushort
    {
        A = 1,
        MX = 15
    }

    /// <summary>Query classes</summary>
    public enum QClass : ushort
    {
        IN = 1
    }

    /// <summary>How queries travel</summary>
    public enum TransportType
    {
        Udp,
        Tcp
    }

    /// <summary>Record data of an answer</summary>
    public abstract class Record
    {
    }

    /// <summary>An IPv4 address record</summary>
    public class RecordA : Record
    {
        public IPAddress Address { get; internal set; }

        public override string ToString() => Address.ToString();
    }

    /// <summary>A mail exchanger record; EXCHANGE ends with the root dot</summary>
    public class RecordMX : Record
    {
        public ushort PREFERENCE { get; internal set; }

        public string EXCHANGE { get; internal set; }

        public override string ToString() => $"{PREFERENCE} {EXCHANGE}";
    }

    /// <summary>A resource record of an answer</summary>
    public class RR
    {
        public string NAME { get; internal set; }

        public Record RECORD { get; internal set; }
    }

    /// <summary>
    /// The server, recursion, timeout, retries and transport of the queries
    /// </summary>
    public class Resolver
    {
        public const int DefaultPort = 53;

        private IPEndPoint[] _dnsServers;

        public Resolver()
        {
            Recursion = true;
            TimeOut = 1;
            Retries = 3;
            TransportType = TransportType.Udp;
        }

        /// <summary>
        /// The servers to ask; the system's own unless set (read from the system only when nothing set them)
        /// </summary>
        public IPEndPoint[] DnsServers
        {
            get => _dnsServers ?? (_dnsServers = new LookupClient().NameServers.Select(n => new IPEndPoint(IPAddress.Parse(n.Address), n.Port)).ToArray());
            set => _dnsServers = value;
        }

        /// <summary>
        /// The server to ask: an IP address or host name, with an optional ":port" after an IPv4 address or name
        /// </summary>
        public string DnsServer
        {
            get => DnsServers.Length > 0 ? DnsServers[0].ToString() : string.Empty;
            set
            {
                int port = DefaultPort;
                string host = value;
                int colon = value.LastIndexOf(':');

                if (colon > 0 && value.IndexOf(':') == colon)
                {
                    host = value.Substring(0, colon);
                    port = int.Parse(value.Substring(colon + 1));
                }

                IPAddress address;

                if (!IPAddress.TryParse(host, out address))
                {
                    address = Dns.GetHostAddresses(host).First();
                }

                DnsServers = new[] { new IPEndPoint(address, port) };
            }
        }

        public bool Recursion { get; set; }

        /// <summary>Seconds to wait for an answer</summary>
        public int TimeOut { get; set; }

        public int Retries { get; set; }

        public TransportType TransportType { get; set; }

        /// <summary>
        /// Asks the servers and returns the answer records of the type asked for
        /// </summary>
        public List<RR> Query(string name, QType qtype, QClass qclass)
        {
            LookupClientOptions options = new LookupClientOptions(DnsServers.Select(e => new NameServer(e)).ToArray())
            {
                Recursion = Recursion,
                Timeout = TimeSpan.FromSeconds(TimeOut),
                Retries = Retries,
                UseTcpOnly = TransportType == TransportType.Tcp,
                UseCache = false
            };

            IDnsQueryResponse response = new LookupClient(options).Query(name, (QueryType)qtype, (QueryClass)qclass);
            List<RR> answers = new List<RR>();

            foreach (DnsResourceRecord answer in response.Answers)
            {
                Record record = null;

                if (answer is ARecord a)
                {
                    record = new RecordA { Address = a.Address };
                }
                else if (answer is MxRecord mx)
                {
                    record = new RecordMX { PREFERENCE = mx.Preference, EXCHANGE = mx.Exchange.Value };
                }

                if (record != null)
                {
                    answers.Add(new RR { NAME = answer.DomainName.Value, RECORD = record });
                }
            }

            return answers;
        }
    }
}

namespace DnsDig
{
    using Heijden.DNS;

    /// <summary>
    /// Front end of the resolver: one query, its answer records
    /// </summary>
    public class Dig
    {
        public Resolver resolver = new Resolver();

        public List<RR> DigIt(string name, QType qtype, QClass qclass)
        {
            return resolver.Query(name, qtype, qclass);
        }
    }
}
