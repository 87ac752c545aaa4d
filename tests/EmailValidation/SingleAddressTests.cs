/*
 * Drive single-address validation end to end through instances from MailServers.Create, whose
 * fixtures, as the asserted results show, answer emailcheck.net from localhost, give aonly.net
 * only an address record and leave nosuchdomain.net without mail servers. Each test picks levels
 * with MailServers.Options, calls ValidEmail and checks the Result: IsValid, Status, the server
 * used, and the Log that holds a Pass or Fail line per level. Offline levels, DNS lookup, SMTP
 * replies (quota, greylist, block, silence), the validation cap and proxied connections are
 * covered in turn, with a fresh instance wherever remembered state would leak between steps.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TortaliaSoftware.NetEmailValidation;
using Xunit;

namespace Tests.EmailValidation
{
    public class SingleAddressTests
    {
        [Fact]
        public void DefaultLevelsPassAnExistingMailboxAndFailAnUnknownOne()
        {
            var validation = MailServers.Create();

            Result good = validation.ValidEmail("Valid@EmailCheck.net");
            Assert.True(good.IsValid, good.Log);
            Assert.Equal(ValidationStatus.PassedAllRequestedValidation, good.Status);
            Assert.Equal("localhost", good.MailServer);
            Assert.Contains("Pass : Mailbox Check", good.Log);

            Result unknown = validation.ValidEmail("someone@emailcheck.net");
            Assert.False(unknown.IsValid, unknown.Log);
            Assert.Equal(ValidationStatus.FailedMailboxCheck, unknown.Status);
            // UserMessage quotes the part before '@' as the user and the part after it as the
            // domain.
            Assert.Equal("The user \"someone\" does not have a valid mailbox on \"emailcheck.net\". Please enter a valid email address.", unknown.UserMessage);
        }

        /// <summary>
        /// Each row pairs an address with the one level meant to reject it and the status that
        /// level reports; only that level is requested, so the failure can't come from another
        /// check.
        /// </summary>
        [Theory]
        [InlineData("  ", ValidationOptions.NotBlank, ValidationStatus.EmailAddressBlank)]
        [InlineData("john.smith@@example.org", ValidationOptions.BasicSyntax, ValidationStatus.FailedBasicSyntax)]
        [InlineData("john..smith@mailhost.com", ValidationOptions.BasicSyntax, ValidationStatus.FailedBasicSyntax)]
        [InlineData("\"john\"smith@mailhost.com", ValidationOptions.BasicSyntax, ValidationStatus.FailedBasicSyntax)]
        [InlineData("john@mailhost.nosuchtld", ValidationOptions.KnownDomainEnding, ValidationStatus.FailedKnownDomainEnding)]
        [InlineData("damn.you@mailhost.com", ValidationOptions.DisallowCurseWords, ValidationStatus.FailedCurseWords)]
        [InlineData("asdf@mailhost.com", ValidationOptions.FakeEmailPatternMatcher, ValidationStatus.FailedFakeEmailPatternMatcher)]
        [InlineData("john@bcdfghjklm.com", ValidationOptions.FakeEmailPatternMatcher, ValidationStatus.FailedFakeEmailPatternMatcher)]
        [InlineData("a.b.c.d.smith@mailhost.com", ValidationOptions.FakeEmailPatternMatcher, ValidationStatus.FailedFakeEmailPatternMatcher)]
        [InlineData("john@gmial.com", ValidationOptions.TypoChecking, ValidationStatus.FailedTypo)]
        [InlineData("john@mailinator.com", ValidationOptions.DisallowDisposableEmail, ValidationStatus.FailedDisposableEmail)]
        [InlineData("john@gmail.com", ValidationOptions.DisallowFreeEmail, ValidationStatus.FailedFreeEmail)]
        [InlineData("spammer@junk.com", ValidationOptions.BlackList, ValidationStatus.BlackListed)]
        public void EachOfflineLevelFailsItsOwnCase(string address, ValidationOptions option, ValidationStatus status)
        {
            var validation = MailServers.Create();
            validation.BlackList.Add("@junk.com", CompareMethod.DomainName);

            Result failed = validation.ValidEmail(address, MailServers.Options(option));
            Assert.False(failed.IsValid, failed.Log);
            Assert.Equal(status, failed.Status);

            // the same level passes a plain address
            Result passed = validation.ValidEmail("john.smith@mailhost.com", MailServers.Options(option));
            Assert.True(passed.IsValid, passed.Log);
            Assert.Equal(ValidationStatus.PassedAllRequestedValidation, passed.Status);
        }

        [Fact]
        public void FirstFailingLevelWinsAndWhiteListSkipsTheRest()
        {
            var validation = MailServers.Create();
            // WhiteList comes with four levels this address would also fail, since asdf matches
            // the fake pattern and gmail the free-mail list.
            var options = MailServers.Options(ValidationOptions.WhiteList, ValidationOptions.BasicSyntax, ValidationOptions.KnownDomainEnding,
                ValidationOptions.FakeEmailPatternMatcher, ValidationOptions.DisallowFreeEmail);

            // The bad ending ends validation, so the later fake-pattern level never writes its
            // line and the status names only that first failure.
            Result result = validation.ValidEmail("asdf@gmail.nosuchtld", options);
            Assert.Equal(ValidationStatus.FailedKnownDomainEnding, result.Status);
            Assert.DoesNotContain("Fake Email Pattern Match", result.Log);

            // a not-fake entry passes what the pattern checker fails (no vowels in user or domain)
            Assert.False(validation.ValidEmail("xz@hq.com", MailServers.Options(ValidationOptions.FakeEmailPatternMatcher)).IsValid);
            Assert.True(validation.ValidEmail("xz@hp.com", MailServers.Options(ValidationOptions.FakeEmailPatternMatcher)).IsValid);

            // Matching by user name whitelists asdf at any domain, so the same address now passes
            // as WhiteListed although its ending is still unknown.
            validation.WhiteList.Add("asdf@", CompareMethod.UserName);
            Result white = validation.ValidEmail("asdf@gmail.nosuchtld", options);
            Assert.True(white.IsValid, white.Log);
            Assert.Equal(ValidationStatus.WhiteListed, white.Status);

            // a blank address is valid unless NotBlank is asked for
            Assert.True(validation.ValidEmail("", MailServers.Options(ValidationOptions.BasicSyntax)).IsValid);
        }

        [Fact]
        public void MailServerComesFromMxOrARecordsAndAMissingDomainFails()
        {
            var validation = MailServers.Create();

            Result aOnly = validation.ValidEmail("valid@aonly.net", MailServers.Options(ValidationOptions.MailServerExists, ValidationOptions.SmtpConnect));
            Assert.True(aOnly.IsValid, aOnly.Log);
            Assert.Equal("127.0.0.1", aOnly.MailServer);
            Assert.Contains("Pass : SMTP Connect", aOnly.Log);

            Result missing = validation.ValidEmail("john@nosuchdomain.net", MailServers.Options(ValidationOptions.MailServerExists));
            Assert.False(missing.IsValid, missing.Log);
            Assert.Equal(ValidationStatus.FailedMailServerExists, missing.Status);
            Assert.Equal("No Mx Records Found", missing.StatusDescription);
        }

        [Fact]
        public void QuotaBlockAndGreyRepliesPassUnlessFailOnIsAsked()
        {
            // Each call uses a fresh instance because a Blocked reply is remembered per instance,
            // as the end of this test shows; a quota reply alone leaves the address valid and only
            // sets the status.
            var full = MailServers.Create().ValidEmail("full@emailcheck.net", MailServers.Options(ValidationOptions.MailboxExists));
            Assert.True(full.IsValid, full.Log);
            Assert.Equal(ValidationStatus.MailboxQuotaExceeded, full.Status);

            // FailOnQuotaExceeded turns the same reply into a failure.
            full = MailServers.Create().ValidEmail("full@emailcheck.net", MailServers.Options(ValidationOptions.MailboxExists, ValidationOptions.FailOnQuotaExceeded));
            Assert.False(full.IsValid, full.Log);

            // A greylisting reply is handled like quota: valid, with status Greylisted.
            var grey = MailServers.Create().ValidEmail("grey@emailcheck.net", MailServers.Options(ValidationOptions.MailboxExists));
            Assert.True(grey.IsValid, grey.Log);
            Assert.Equal(ValidationStatus.Greylisted, grey.Status);

            var validation = MailServers.Create();
            // FailOnBlock makes the block reply a failure, and the block is also stored on this
            // instance.
            var blocked = validation.ValidEmail("blocked@emailcheck.net", MailServers.Options(ValidationOptions.MailboxExists, ValidationOptions.FailOnBlock));
            Assert.False(blocked.IsValid, blocked.Log);
            Assert.Equal(ValidationStatus.Blocked, blocked.Status);

            // the domain stays blocked for this instance, without asking the server
            var after = validation.ValidEmail("valid@emailcheck.net", MailServers.Options(ValidationOptions.MailboxExists));
            // IsValid is true because FailOnBlock was not asked this time; the stored block skips
            // the RCPT TO exchange and logs a Blocked failure instead.
            Assert.True(after.IsValid, after.Log);
            Assert.DoesNotContain("RCPT TO", after.Log);
            Assert.Contains("Fail : Blocked", after.Log);
        }

        [Fact]
        public void SilentServerIsUnresponsiveAndFailsOnlyWithFailOnUnresponsive()
        {
            // Port 0 lets the operating system choose a free port; the listener never accepts or
            // writes, so a client connects but no SMTP greeting ever arrives.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();

            try
            {
                int port = ((IPEndPoint)silent.LocalEndpoint).Port;

                foreach (bool failOn in new[] { false, true })
                {
                    var validation = MailServers.Create();
                    // SmtpPort sends the check to the silent listener, and SmtpTimeout bounds how
                    // long it waits.
                    validation.SmtpPort = port;
                    validation.SmtpTimeout = 1000;
                    var options = MailServers.Options(ValidationOptions.MailboxExists);

                    if (failOn)
                        options.Add(ValidationOptions.FailOnUnresponsive);

                    Result result = validation.ValidEmail("valid@emailcheck.net", options);
                    Assert.Equal(ValidationStatus.MailServerDidNotRespond, result.Status);
                    // The status is MailServerDidNotRespond either way; only FailOnUnresponsive
                    // makes the result invalid.
                    Assert.Equal(!failOn, result.IsValid);
                }
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion fails.
                silent.Stop();
            }
        }

        [Fact]
        public void ConnectionErrorsThrowUnlessIgnored()
        {
            var validation = MailServers.Create();
            // Without FromEmail the mailbox check can't proceed, and ValidEmail throws a plain
            // Exception naming the property.
            validation.FromEmail = null;

            Exception error = Assert.Throws<Exception>(() => validation.ValidEmail("valid@emailcheck.net", MailServers.Options(ValidationOptions.MailboxExists)));
            Assert.Contains("FromEmail", error.Message);

            validation = MailServers.Create();
            validation.FromEmail = null;
            // IgnoreConnectivityErrors turns the same problem into a valid result with status
            // ExceptionOccurred; that status wins over FailedBasicSyntax on this malformed
            // address, so the missing FromEmail is reported before the syntax level gives its
            // result.
            Result ignored = validation.ValidEmail("not an address", MailServers.Options(ValidationOptions.BasicSyntax, ValidationOptions.MailboxExists, ValidationOptions.IgnoreConnectivityErrors));
            Assert.True(ignored.IsValid);
            Assert.Equal(ValidationStatus.ExceptionOccurred, ignored.Status);
        }

        [Fact]
        public void PublicWebsiteNeedsTheDomainToAnswer()
        {
            var validation = MailServers.Create();

            // localhost answers, so the public website level passes.
            Assert.True(validation.ValidEmail("john@localhost", MailServers.Options(ValidationOptions.PublicWebsite)).IsValid);

            // Names under .invalid never resolve, so the domain can't answer.
            Result missing = validation.ValidEmail("john@nosuchdomain.invalid", MailServers.Options(ValidationOptions.PublicWebsite));
            Assert.False(missing.IsValid, missing.Log);
            Assert.Equal(ValidationStatus.FailedPublicWebsite, missing.Status);
        }

        [Fact]
        public void TrialStopsValidatingAfterOneHundredEmails()
        {
            var validation = MailServers.Create();
            var options = MailServers.Options(ValidationOptions.BasicSyntax);

            // Each of the first 100 calls is validated and counted even though it fails.
            for (int i = 0; i < 100; i++)
            {
                Assert.Equal(ValidationStatus.FailedBasicSyntax, validation.ValidEmail("bad address " + i, options).Status);
            }

            // The 101st call no longer validates: it reports MaximumEmailsValidated, counts as
            // valid, and puts a message in EmailAddress in place of the address.
            Result capped = validation.ValidEmail("bad address", options);
            Assert.Equal(ValidationStatus.MaximumEmailsValidated, capped.Status);
            Assert.True(capped.IsValid);
            Assert.Equal("please purchase the full version.", capped.EmailAddress);
        }

        [Theory]
        [InlineData(ProxyType.Socks5, 1080)]
        [InlineData(ProxyType.Socks4, 1080)]
        [InlineData(ProxyType.Http, 8888)]
        public void MailboxCheckGoesThroughAProxy(ProxyType type, int port)
        {
            // the FTP library's proxies (.ci/setup.d/ftp.sh): dante (SOCKS4/5) on 1080, tinyproxy (HTTP CONNECT) on 8888
            var validation = MailServers.Create();
            validation.Proxy = new ProxyInfo { Type = type, Host = "127.0.0.1", Port = port, UserName = "", Password = "" };

            // The SMTP session runs through the proxy; the 250 OK reply in the Log shows the
            // mailbox check reached the server that way.
            Result good = validation.ValidEmail("valid@emailcheck.net", MailServers.Options(ValidationOptions.MailboxExists));
            Assert.Equal(ValidationStatus.PassedAllRequestedValidation, good.Status);
            Assert.Contains("250 OK", good.Log);
            // Unknown mailboxes still fail through the proxy.
            Assert.Equal(ValidationStatus.FailedMailboxCheck, validation.ValidEmail("nobody@emailcheck.net", MailServers.Options(ValidationOptions.MailboxExists)).Status);

            // no proxy there: no connection
            validation = MailServers.Create();
            validation.Proxy = new ProxyInfo { Type = type, Host = "127.0.0.1", Port = 1, UserName = "", Password = "" };
            // Nothing listens on port 1, so the proxy can't be reached; this gives
            // FailedSmtpConnect rather than an exception, though only MailboxExists was requested.
            Assert.Equal(ValidationStatus.FailedSmtpConnect, validation.ValidEmail("valid@emailcheck.net", MailServers.Options(ValidationOptions.MailboxExists)).Status);
        }
    }
}
