/*
 * Checks an address by talking SMTP to its domain's mail server through a ProxySocket. ValidSmtp
 * first consults the parent EmailValidation's per-domain records of blocked, unresponsive and
 * greylisted servers and waits for any other check of the same domain. It then connects to the
 * stored server or to each MX host in turn and, with MailboxExists, sends EHLO, MAIL FROM and RCPT
 * TO. Failing replies are sorted into greylist, quota, block or mailbox failure, written into the
 * Result and recorded on the parent so later checks skip the connection. False means the address
 * fails, and every exit releases the domain and closes any open socket.
 */
#region Using

using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using TortaliaSoftware.Common;
using TortaliaSoftware.NetEmailValidation.Proxy;

#endregion

namespace TortaliaSoftware.NetEmailValidation
{
    /// <summary>
    ///     Determine if an email is valid using SMTP
    /// </summary>
    internal class SmtpValidation
    {
        /// <summary>
        /// Used for every connection this instance opens and for the endpoint built in
        /// ResolveHostName.
        /// </summary>
        private int _port;
        /// <summary>
        /// Together with the per-result Retries counter, this allows one retry per Result; a second
        /// need ends as TimeoutExceeded.
        /// </summary>
        private const int _maxRetries = 1;

        // The custom user messages (UserMessageLogic.UserMessages), the defaults unless replaced
        private static string _restrictedMessage => UserMessageLogic.UserMessages[UserMessageType.Restricted];

        /// <summary>
        /// These expression properties read UserMessageLogic.UserMessages on every access, so
        /// replaced texts apply to the next message written.
        /// </summary>
        private static string _unresponsiveServer => UserMessageLogic.UserMessages[UserMessageType.Unresponsive];

        private static string _greyListedMessage => UserMessageLogic.UserMessages[UserMessageType.Greylisted];
        private static string _quotaMessage => UserMessageLogic.UserMessages[UserMessageType.OverQuota];


        /// <summary>
        ///     Create a new SMTP Validation.  Use Port 25 mail validation, 587 for MSAs.
        /// </summary>
        /// <param name="port">Port to connect on</param>
        public SmtpValidation(int port)
        {
            _port = port;
        }

        /// <summary>
        ///     Send a command to the SMTP server
        /// </summary>
        /// <param name="myResult"></param>
        /// <param name="proxySocket"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private string SendCommand(Result myResult, ProxySocket proxySocket, string data)
        {
            // Encoding.ASCII turns any non-ASCII character, such as one in an address, into '?'
            // before sending. The command is logged with a '>' prefix and its reply is read
            // straight after, so each call is one request and one complete reply.
            var buffer = Encoding.ASCII.GetBytes(data.ToCharArray());
            proxySocket.Send(buffer, 0, buffer.Length);
            myResult.SbLog.Append(">");
            myResult.SbLog.Append(data);
            myResult.SbLog.Append(Environment.NewLine);
            return ReadResponse(myResult, proxySocket);
        }


        /// <summary>
        ///     Read the response from the SMTP Server
        /// </summary>
        /// <param name="myResult"></param>
        /// <param name="proxySocket"></param>
        /// <returns></returns>
        private string ReadResponse(Result myResult, ProxySocket proxySocket)
        {
            string tempStr;
            var rtnResponse = new StringBuilder();
            // A null or empty first line becomes "No Response", which starts with neither 220 nor
            // 250, so callers treat silence as a refused reply.
            tempStr = proxySocket.ReadLine();

            if (string.IsNullOrEmpty(tempStr))
            {
                tempStr = "No Response";
            }

            myResult.SbLog.Append(tempStr);
            myResult.SbLog.Append(Environment.NewLine);
            rtnResponse.Append(tempStr);
            rtnResponse.Append(Environment.NewLine);

            // SMTP multi-line replies put '-' after the three-digit code on every line but the
            // last: "250-PIPELINING" keeps reading, and "250 HELP" stops. Callers only test the
            // start of the joined text, which is the first line's code.
            while (tempStr.Length >= 4 && tempStr.Substring(3, 1) == "-")
            {
                tempStr = proxySocket.ReadLine();
                rtnResponse.Append(tempStr);
                rtnResponse.Append(Environment.NewLine);
                myResult.SbLog.Append(tempStr);
                myResult.SbLog.Append(Environment.NewLine);
            }

            return rtnResponse.ToString();
        }


        /// <summary>
        ///     Log the status
        /// </summary>
        /// <param name="myResult"></param>
        /// <param name="pass"></param>
        /// <param name="validResult"></param>
        private void LogStatus(Result myResult, bool pass, ValidationStatus validResult)
        {
            // Writes "Pass : " or "Fail : " followed by the enum description, so pass lines reuse
            // the description of the check they passed.
            if (pass)
            {
                myResult.SbLog.Append("Pass : ");
            }
            else
            {
                myResult.SbLog.Append("Fail : ");
            }

            myResult.SbLog.Append(Util.GetEnumDescription(validResult));
            myResult.SbLog.Append(Environment.NewLine);
        }


        /// <summary>
        ///     Add a grey server
        /// </summary>
        /// <param name="parent">parent object</param>
        /// <param name="myResult">result</param>
        /// <param name="response">server response string</param>
        private void AddGrey(EmailValidation parent, Result myResult, string response)
        {
            // Recording the domain on the parent makes later ValidSmtp calls for it stop at the
            // greylist check without connecting. Callers return true, so greylisting never fails
            // an address.
            parent.AddGreyServer(myResult.Domain, response);
            myResult.Status = ValidationStatus.Greylisted;
            LogStatus(myResult, false, ValidationStatus.Greylisted);
            myResult.StatusMessage = _greyListedMessage;
            myResult.SbLog.Append(_greyListedMessage);
            myResult.SbLog.Append(Environment.NewLine);
        }


        /// <summary>
        ///     Process a quota exceeded message
        /// </summary>
        /// <param name="parent">parent object</param>
        /// <param name="myResult">result</param>
        /// <param name="response">server response string</param>
        /// <returns></returns>
        private bool ProcessQuota(EmailValidation parent, Result myResult, string response)
        {
            // The status is always set, but only FailOnQuotaExceeded turns it into a failed
            // address; otherwise the quota text is logged and true is returned. StatusMessage is
            // left as it was.
            myResult.Status = ValidationStatus.MailboxQuotaExceeded;
            LogStatus(myResult, false, ValidationStatus.MailboxQuotaExceeded);

            if (myResult.Options.Contains(ValidationOptions.FailOnQuotaExceeded))
                return false;

            myResult.SbLog.Append(_quotaMessage);
            myResult.SbLog.Append(Environment.NewLine);
            return true;
        }


        /// <summary>
        ///     Add an unresponsive server
        /// </summary>
        /// <param name="parent">parent object</param>
        /// <param name="myResult">result</param>
        /// <param name="response">error message</param>
        /// <returns></returns>
        private bool AddUnresponsiveServer(EmailValidation parent, Result myResult, string response)
        {
            // The error text goes into the log and onto the parent, where later calls for the same
            // domain find it and stop before connecting.
            myResult.SbLog.Append(response);
            myResult.SbLog.Append(Environment.NewLine);
            parent.AddUnresponsiveServer(myResult.Domain, response);
            myResult.Status = ValidationStatus.MailServerDidNotRespond;
            LogStatus(myResult, false, ValidationStatus.MailServerDidNotRespond);
            myResult.StatusMessage = _unresponsiveServer;
            myResult.SbLog.Append(_unresponsiveServer);
            myResult.SbLog.Append(Environment.NewLine);

            if (myResult.Options.Contains(ValidationOptions.FailOnUnresponsive))
                return false;

            return true;
        }


        /// <summary>
        ///     Add a blocked domain
        /// </summary>
        /// <param name="parent">parent object</param>
        /// <param name="myResult">result</param>
        /// <param name="response">server response string</param>
        /// <returns></returns>
        private bool AddBlock(EmailValidation parent, Result myResult, string response)
        {
            // The refusal reply is stored on the parent, so later calls for the same domain log it
            // and skip the connection.
            parent.AddBlockedServer(myResult.Domain, response);
            myResult.Status = ValidationStatus.Blocked;
            LogStatus(myResult, false, ValidationStatus.Blocked);
            myResult.StatusMessage = _restrictedMessage;
            myResult.SbLog.Append(_restrictedMessage);
            myResult.SbLog.Append(Environment.NewLine);

            if (myResult.Options.Contains(ValidationOptions.FailOnBlock))
                return false;

            return true;
        }


        /// <summary>
        ///     Retry after a temporary failure.  Use delay for each successive
        ///     retry.
        /// </summary>
        /// <param name="parent">parent object</param>
        /// <param name="myResult">The result</param>
        /// <returns></returns>
        private bool Retry(EmailValidation parent, Result myResult)
        {
            // Retries lives on the Result, so the recursion through ValidSmtp ends. The first
            // retry sleeps 1 × 5000 = 5000 ms and runs the whole check again. Once the limit is
            // reached, or the parent reports Complete, the result is TimeoutExceeded and true.
            if (myResult.Retries < _maxRetries && !parent.Complete)
            {
                myResult.Retries++;
                Thread.Sleep(myResult.Retries * 5000);
                myResult.SbLog.Append("Retrying.");
                myResult.SbLog.Append(Environment.NewLine);
                return ValidSmtp(parent, myResult);
            }

            myResult.Status = ValidationStatus.TimeoutExceeded;
            LogStatus(myResult, false, ValidationStatus.TimeoutExceeded);
            return true;
        }

        /// <summary>
        ///     Convert a host name to an IP address if needed
        /// </summary>
        /// <param name="host">client computer, IP, or local host</param>
        /// <returns></returns>
        private IPEndPoint ResolveHostName(string host)
        {
            // "localhost" and this machine's name, compared case-insensitively through ToLower,
            // map to 127.0.0.1.
            if (host.ToLower() == "localhost" || host.ToLower() == Environment.MachineName.ToLower())
            {
                host = "127.0.0.1";
            }

            IPAddress ipAddress;
            // A host that isn't an IP literal leaves ipAddress null and is looked up by DNS,
            // taking the first address. Blocking on Result wraps a lookup failure in an
            // AggregateException.
            IPAddress.TryParse(host, out ipAddress);

            var endpoint = new IPEndPoint(ipAddress ?? Dns.GetHostEntryAsync(host).Result.AddressList[0], _port);

            return endpoint;
        }

        private ProxySocket ConnectWithSocket(EmailValidation parent, string server)
        {
            // Any exception from Connect reaches the caller, and ValidSmtp treats it as a server
            // that could not be reached.
            var proxySocket = new ProxySocket(true, parent.SmtpTimeout, parent.SmtpTimeout);

            proxySocket.Connect(server, _port, parent.Proxy, true, parent.LocalEndPoint);
            return proxySocket;
        }

        /// <summary>
        ///     Determine if an email is valid using SMTP
        /// </summary>
        /// <param name="parent">The EmailValidation object in use</param>
        /// <param name="myResult">the result object we are validating</param>
        /// <returns></returns>
        public bool ValidSmtp(EmailValidation parent, Result myResult)
        {
            // The budget, in milliseconds, for waiting on another check of the same domain; it
            // starts at SmtpTimeout.
            var msecDelay = parent.SmtpTimeout;
            var blockMessage = string.Empty;
            var unresponsiveMessage = string.Empty;
            var isGrey = false;
            var greyMessage = string.Empty;
            var newLine = "\r\n";
            ProxySocket proxySocket = null;
            string hostCommand;
            string response = string.Empty;

            // The finally block runs on every return below, including the early ones for cached
            // domains; it closes the socket and clears the domain's in-progress mark.
            try
            {
                //// Is this a blocked server?
                if (parent.ContainsBlockedServer(myResult.Domain))
                {
                    // A domain refused earlier skips the connection: its stored reply is logged,
                    // and the address fails only with FailOnBlock. Status is not changed here.
                    blockMessage = parent.GetBlockedMessage(myResult.Domain);
                    myResult.SbLog.Append(blockMessage);
                    LogStatus(myResult, false, ValidationStatus.Blocked);
                    myResult.SbLog.Append(_restrictedMessage);
                    myResult.SbLog.Append(Environment.NewLine);
                    myResult.StatusMessage = _restrictedMessage;

                    if (myResult.Options.Contains(ValidationOptions.FailOnBlock))
                        return false;

                    return true;
                }

                //// Is this a unresponsive server?
                if (parent.ContainsUnresponsiveServer(myResult.Domain))
                {
                    // A domain that failed to respond earlier is handled like a blocked one, with
                    // the stored text as StatusMessage and FailOnUnresponsive deciding the result.
                    unresponsiveMessage = parent.GetUnresponsiveMessage(myResult.Domain);
                    myResult.SbLog.Append(unresponsiveMessage);
                    LogStatus(myResult, false, ValidationStatus.Blocked);
                    myResult.SbLog.Append(_unresponsiveServer);
                    myResult.SbLog.Append(Environment.NewLine);
                    myResult.StatusMessage = unresponsiveMessage;

                    if (myResult.Options.Contains(ValidationOptions.FailOnUnresponsive))
                        return false;

                    return true;
                }

                //// Is this a greylisted server?
                if (parent.ContainsGreyServer(myResult.Domain))
                {
                    isGrey = true;
                    greyMessage = parent.GetGreyMessage(myResult.Domain);
                }

                // A greylisted domain always passes without a connection; no option turns it into
                // a failure.
                if (isGrey)
                {
                    myResult.SbLog.Append(greyMessage);
                    LogStatus(myResult, false, ValidationStatus.Greylisted);
                    myResult.SbLog.Append(_greyListedMessage);
                    myResult.SbLog.Append(Environment.NewLine);
                    myResult.StatusMessage = _greyListedMessage;
                    return true;
                }

                //// Is there a request in progress to this domain
                //// already? If so wait for it to complete
                var queryInProgress = parent.DomainInProgress(myResult.Domain);

                //// No request in progress, start one
                if (!queryInProgress)
                {
                    // Marks the domain as busy so that concurrent checks of it wait in the loop
                    // below.
                    parent.AddDomainInProgress(myResult.Domain);
                }

                //// Here is where the action happens
                while (true && queryInProgress && msecDelay > 0)
                {
                    if (parent.Cancel)
                        return true;

                    var sleepAmount = Util.RandomInt(100, 500);
                    Thread.Sleep(sleepAmount);

                    //// Query in progress? Check again and loop
                    queryInProgress = parent.DomainInProgress(myResult.Domain);

                    if (!queryInProgress)
                    {
                        parent.AddDomainInProgress(myResult.Domain);
                    }

                    msecDelay -= sleepAmount;
                }

                // Timing starts here so that only the connection attempts, not the earlier waits,
                // count toward the two-second test below.
                var startConnect = DateTime.Now;
                //// If no preferred server, look for one
                //// but don't change the client connection time
                //// to account for the MX record lookup time
                if (string.IsNullOrEmpty(myResult.MailServer))
                {
                    //// We use the TCP connection if possible
                    foreach (var server in myResult.MxRecords)
                    {
                        try
                        {
                            // Hosts are tried in list order. The first to connect becomes
                            // MailServer and the parent's preferred server for the domain, and a
                            // failure falls through to the next host.
                            proxySocket = ConnectWithSocket(parent, server);

                            ////Store this valid result so we can skip MX Record lookup
                            if (proxySocket != null)
                            {
                                myResult.MailServer = server;

                                parent.SetPreferredServer(myResult.Domain, server);
                                break;
                            }
                        }
                        catch
                        {
                            //try next server

                        }
                    }
                }
                else
                {
                    ////Use the assigned mail server
                    try
                    {
                        proxySocket = ConnectWithSocket(parent, myResult.MailServer);
                    }
                    catch (Exception exception)
                    {
                        // The failure is only logged; proxySocket stays null and is judged below
                        // the same way as a failed MX walk.
                        myResult.SbLog.AppendLine(exception.ToString());
                    }
                }

                TimeSpan timeToConnect = DateTime.Now - startConnect;

                // No socket after 2 s or more counts as a slow server: the domain is released and
                // Retry runs. A quick failure, for example after 0.3 s, falls through to
                // FailedSmtpConnect instead.
                if (proxySocket == null && timeToConnect.TotalSeconds >= 2)
                {
                    parent.RemoveDomainInProgress(myResult.Domain);
                    return Retry(parent, myResult);
                }

                // A failed connection sets FailedSmtpConnect but still returns true, so it never
                // fails the address.
                if (proxySocket == null || !proxySocket.Connected)
                {
                    myResult.Status = ValidationStatus.FailedSmtpConnect;
                    LogStatus(myResult, false, ValidationStatus.FailedSmtpConnect);
                    myResult.SbLog.Append(
                        "Could not connect to the SMTP Server. Possible reasons: it is down, too busy, or is blocking our IP Address.");
                    myResult.SbLog.Append(Environment.NewLine);

                    return true;
                }

                // Logs a pass under the connect check's description.
                LogStatus(myResult, true, ValidationStatus.FailedSmtpConnect);

                // Without MailboxExists, a successful connection is the whole check.
                if (!myResult.Options.Contains(ValidationOptions.MailboxExists))
                {
                    return true;
                }

                //// Read the initial response of the connection
                try
                {
                    // The greeting must start with 220. Any other reply is treated as greylisting
                    // or a refusal, and an exception while reading it marks the server
                    // unresponsive.
                    response = ReadResponse(myResult, proxySocket);

                    if (!response.StartsWith("220"))
                    {
                        if (parent.CheckGreyListing(response))
                        {
                            AddGrey(parent, myResult, response);
                            return true;
                        }

                        return AddBlock(parent, myResult, response);
                    }
                }
                catch (Exception exception)
                {
                    return AddUnresponsiveServer(parent, myResult, exception.Message);
                }

                // EHLO names parent.FromMailServer, and a reply not starting with 250 is handled
                // like a bad greeting.
                hostCommand = $"EHLO {parent.FromMailServer}{newLine}";
                response = SendCommand(myResult, proxySocket, hostCommand);

                if (!response.StartsWith("250"))
                {
                    if (parent.CheckGreyListing(response))
                    {
                        AddGrey(parent, myResult, response);
                        return true;
                    }

                    return AddBlock(parent, myResult, response);
                }

                // MAIL FROM uses parent.FromEmail, with the same 250 test and outcomes.
                hostCommand = $"MAIL FROM: <{parent.FromEmail}>{newLine}";
                response = SendCommand(myResult, proxySocket, hostCommand);

                if (!response.StartsWith("250"))
                {
                    if (parent.CheckGreyListing(response))
                    {
                        AddGrey(parent, myResult, response);
                        return true;
                    }

                    return AddBlock(parent, myResult, response);
                }

                // The RCPT TO reply decides the mailbox. A non-250 answer is tested for quota,
                // then greylisting, then blocking, in that order, and anything else fails the
                // address as FailedMailboxCheck.
                hostCommand = $"RCPT TO: <{myResult.EmailAddress}>{newLine}";
                response = SendCommand(myResult, proxySocket, hostCommand);

                if (!response.StartsWith("250"))
                {
                    if (parent.CheckQuotaListing(response))
                    {
                        return ProcessQuota(parent, myResult, response);
                    }

                    if (parent.CheckGreyListing(response))
                    {
                        AddGrey(parent, myResult, response);
                        return true;
                    }

                    if (parent.CheckBlock(response))
                    {
                        return AddBlock(parent, myResult, response);
                    }

                    myResult.Status = ValidationStatus.FailedMailboxCheck;
                    LogStatus(myResult, false, ValidationStatus.FailedMailboxCheck);
                    return false;
                }

                // A 250 reply accepts the mailbox, and the pass is logged under the mailbox
                // check's description.
                LogStatus(myResult, true, ValidationStatus.FailedMailboxCheck);
                return true;
            }
            catch (IOException exception)
            {
                // Only IOException is caught here, and it is classified by its message text. A
                // "forcibly" closed connection passes as ForcibleDisconnection, a finished parent
                // gives TimeoutExceeded, a failed connection attempt gives
                // MailServerDidNotRespond, and anything else is retried. Other exception types
                // leave the method after the finally block.
                if (exception.Message.Contains("forcibly"))
                {
                    myResult.Status = ValidationStatus.ForcibleDisconnection;
                    LogStatus(myResult, false, ValidationStatus.ForcibleDisconnection);
                    return true;
                }

                if (parent.Complete)
                {
                    myResult.Status = ValidationStatus.TimeoutExceeded;
                    LogStatus(myResult, false, ValidationStatus.TimeoutExceeded);
                    return true;
                }

                if (exception.Message.Contains("connection attempt failed"))
                {
                    myResult.Status = ValidationStatus.MailServerDidNotRespond;
                    LogStatus(myResult, false, ValidationStatus.MailServerDidNotRespond);
                    return true;
                }

                return Retry(parent, myResult);
            }
            finally
            {
                if (proxySocket != null)
                {
                    proxySocket.Close();
                }

                // Clears the in-progress mark on every exit, so waiting checks of the same domain
                // stop looping.
                parent.RemoveDomainInProgress(myResult.Domain);
            }
        }
    }
}
