/*
 * Finds the hosts to contact for a domain's mail through DnsDig queries over UDP. GetMXRecords
 * first fixes the static DNS server that every instance uses, then asks for MX records with the
 * lowest preference placed first. The MX list is kept only if at least one of its hosts resolves
 * through the system resolver. Otherwise, or when there are no MX records, the domain's first A
 * record address is returned instead, and an empty list when that also finds nothing.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

#endregion

namespace TortaliaSoftware.NetEmailValidation
{
    /// <summary>
    ///     Does the actual lookup of DNS records using DNS Dig
    /// </summary>
    internal class MxLookupNew
    {
        /// <summary>
        /// Shared by all instances and filled only by the first SetDnsServer call; later calls keep
        /// it whatever server they pass.
        /// </summary>
        private static string _dnsServer;

        /// <summary>
        ///     Set the DNS server and reolsve it if needed
        /// </summary>
        /// <param name="dnsServer"></param>
        private static void SetDnsServer(string dnsServer)
        {
            // Runs only while the field is empty, so the first caller decides the server for the
            // life of the process.
            if (_dnsServer == null)
            {
                if (string.IsNullOrEmpty(dnsServer))
                {
                    // With no server given, takes the first DNS server in a fresh resolver's list.
                    _dnsServer = new DnsDig.Dig().resolver.DnsServers[0].Address.ToString();
                }
                else
                {
                    // A port may follow the server ("127.0.0.1:5353"); it goes to the resolver with the address
                    int colon = dnsServer.LastIndexOf(':');
                    string port = colon > 0 && dnsServer.IndexOf(':') == colon ? dnsServer.Substring(colon) : string.Empty;
                    // The host part is resolved to an address, and the port text, colon included,
                    // is put back after it.
                    _dnsServer = Util.ResolveHostName(dnsServer.Substring(0, dnsServer.Length - port.Length)).ToString() + port;
                }
            }

        }

        /// <summary>
        ///     Return a sorted by preference list of the Mail Exchanger also know as MX Records.
        ///     If no MX Record is found, return the domain.  If the domain does not exist
        ///     return an empty list
        /// </summary>
        /// <param name="domain">internet domain</param>
        /// <param name="dnsServer">dns server to query</param>
        /// <returns>( list mail exchanger servers)</returns>
        public List<string> GetMXRecords(string domain, string dnsServer)
        {
            SetDnsServer(dnsServer);

            var mxRecords = GetMxRecordsFromDig(domain);

            if (mxRecords.Count > 0)
            {
                var foundValidMxRecord = false;

                foreach (var mxRecord in mxRecords)
                {
                    IPAddress[] ips;

                    try
                    {
                        // Any exception from the system lookup, including an unknown name, counts
                        // as an unresolved host. The first host that resolves is enough to accept
                        // the whole list.
                        ips = Dns.GetHostAddressesAsync(mxRecord).Result;
                    }
                    catch (Exception)
                    {
                        ips = null;
                    }


                    if (ips != null)
                    {
                        foundValidMxRecord = true;
                        break;
                    }
                }

                if (foundValidMxRecord)
                {
                    return mxRecords;
                }
            }
            // Reached both when no MX record exists and when none of the MX hosts resolved.
            return GetARecordsFromDig(domain);
        }

        /// <summary>
        ///     Get the domains from the A record
        /// </summary>
        /// <param name="domain">internet domain</param>
        /// <returns>(list of mail servers)</returns>
        private List<string> GetARecordsFromDig(string domain)
        {
            var results = new List<string>();

            // Uses the same resolver settings as the MX query, with the shared server chosen in
            // SetDnsServer.
            var newDomain = new DnsDig.Dig
            {
                resolver =
                {
                    Recursion = true,
                    DnsServer = _dnsServer,
                    TimeOut = 1,
                    Retries = 3
                }
            };

            var querySets = new List<QuerySet> { new QuerySet(domain, Heijden.DNS.QType.A, Heijden.DNS.QClass.IN) };
            newDomain.resolver.TransportType = Heijden.DNS.TransportType.Udp;

            var aRecords = newDomain.DigIt(domain, Heijden.DNS.QType.A, Heijden.DNS.QClass.IN);

            // Only the first A record in the answer is taken, so the list holds at most one entry,
            // and that entry is an IP string rather than a host name.
            for (var i = 0; i < aRecords.Count; i++)
            {
                if (aRecords[i].RECORD is Heijden.DNS.RecordA)
                {
                    var record = (Heijden.DNS.RecordA)aRecords[i].RECORD;
                    results.Add(record.Address.ToString());
                    break;
                }
            }

            return results;
        }

        /// <summary>
        ///     Get the domains from the MX record
        /// </summary>
        /// <param name="domain">internet domain</param>
        /// <returns>(list of mail servers Mail Exchanger servers sorted by preference</returns>
        private List<string> GetMxRecordsFromDig(string domain)
        {
            var results = new List<string>();

            var newDomain = new DnsDig.Dig
            {
                resolver =
                {
                    Recursion = true,
                    DnsServer = _dnsServer,
                    TimeOut = 1,
                    Retries = 3
                }
            };

            var querySets = new List<QuerySet> { new QuerySet(domain, Heijden.DNS.QType.MX, Heijden.DNS.QClass.IN) };
            newDomain.resolver.TransportType = Heijden.DNS.TransportType.Udp;

            var mxRecords = newDomain.DigIt(domain, Heijden.DNS.QType.MX, Heijden.DNS.QClass.IN);

            //// Get the preferred record
            Heijden.DNS.RecordMX recordMX = null;

            // Picks the record with the lowest PREFERENCE. On a tie the strict comparison keeps
            // the one seen first.
            for (var i = 0; i < mxRecords.Count; i++)
            {
                if (mxRecords[i].RECORD is Heijden.DNS.RecordMX)
                {
                    var record = (Heijden.DNS.RecordMX)mxRecords[i].RECORD;

                    if (recordMX == null)
                    {
                        recordMX = record;
                    }
                    else
                    {
                        if (record.PREFERENCE < recordMX.PREFERENCE)
                        {
                            recordMX = record;
                        }
                    }
                }
            }
            // Add the preferred record first
            if (recordMX != null)
            {
                // Trailing dots of fully qualified names are trimmed so the names compare equal in
                // the second pass.
                results.Add(recordMX.EXCHANGE.TrimEnd('.'));
            }

            //// Then add the rest of the records that we missed
            for (var i = 0; i < mxRecords.Count; i++)
            {
                // Adds the other exchanges in answer order and skips names already listed, so only
                // the preferred one is moved forward and the rest are not sorted. Answers (20,
                // "b.example.") and (10, "a.example.") give ["a.example", "b.example"].
                if (mxRecords[i].RECORD is Heijden.DNS.RecordMX)
                {
                    var record = ((Heijden.DNS.RecordMX)mxRecords[i].RECORD).EXCHANGE.TrimEnd('.');

                    if (!results.Contains(record))
                    {
                        results.Add(record);
                    }
                }
            }

            return results;
        }

        /// <summary>
        ///     Used in the DNS Lookup calls
        /// </summary>
        private struct QuerySet
        {
            public QuerySet(string name, Heijden.DNS.QType type, Heijden.DNS.QClass myClass)
            {
                _name = name;
                _type = type;
                _myClass = myClass;
            }

            #region Private Variables

            private string _name;
            private Heijden.DNS.QType _type;
            private Heijden.DNS.QClass _myClass;

            #endregion
        }
    }
}
