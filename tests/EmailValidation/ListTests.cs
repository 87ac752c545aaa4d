/*
 * Checks list validation, both blocking and in the background, for a valid address, an unknown
 * mailbox and a malformed address. The validator comes from MailServers.Create and its options
 * from MailServers.Options. Results and progress reach the test through ResponseReceivedEvent and
 * ProgressEvent, and the handlers lock their lists because the events may fire from several
 * threads. The background tests poll IsBusy for a bounded time before they assert.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TortaliaSoftware.NetEmailValidation;
using Xunit;

namespace Tests.EmailValidation
{
    public class ListTests
    {
        /// <summary>
        /// All three levels are requested, so a status shows the level at which an address failed:
        /// syntax for the malformed one and mailbox for the unknown one.
        /// </summary>
        private static readonly ValidationOptions[] Levels = { ValidationOptions.BasicSyntax, ValidationOptions.MailServerExists, ValidationOptions.MailboxExists };

        [Fact]
        public void ValidateListReturnsEveryResultAndReportsProgress()
        {
            var validation = MailServers.Create();
            var progress = new List<int>();
            var received = new List<string>();
            validation.ProgressEvent += (s, e) => { lock (progress) progress.Add(e.ProgressPercentage); };
            validation.ResponseReceivedEvent += (s, r) => { lock (received) received.Add(r.EmailAddress); };

            // The keys are contact ids carried into each Result, so the asserts can find results
            // in any order.
            var ids = new Dictionary<string, string> { { "1", "valid@emailcheck.net" }, { "2", "nobody@emailcheck.net" }, { "3", "not an address" } };
            List<Result> results = validation.ValidateList(ids, MailServers.Options(Levels));

            Assert.Equal(3, results.Count);
            Assert.True(results.Single(r => r.ContactId == "1").IsValid);
            Assert.Equal(ValidationStatus.FailedMailboxCheck, results.Single(r => r.ContactId == "2").Status);
            Assert.Equal(ValidationStatus.FailedBasicSyntax, results.Single(r => r.ContactId == "3").Status);
            // There is one response event per address, EmailsProcessed counts all three, and
            // IsBusy is false again once the blocking call has returned.
            Assert.Equal(3, received.Count);
            Assert.Equal(3, validation.EmailsProcessed);
            Assert.False(validation.IsBusy);
            Assert.Contains(100, progress);

            // a progress handler that throws in the last worker ends the run instead of hanging it
            validation.ProgressEvent += (s, e) => throw new System.InvalidOperationException();
            // Run on a task so that a hang is bounded: Wait returns false after 10 seconds instead
            // of blocking the test run.
            var run = System.Threading.Tasks.Task.Run(() => validation.ValidateList(new List<string> { "a@b.net" }, MailServers.Options(new[] { ValidationOptions.BasicSyntax })));
            Assert.True(run.Wait(10000));
        }

        [Fact]
        public void ValidateListAsyncDeliversResultsThroughEventsAndStopsOnCancel()
        {
            var validation = MailServers.Create();
            var received = new List<Result>();
            validation.ResponseReceivedEvent += (s, r) => { lock (received) received.Add(r); };

            // Returns at once; the results arrive through ResponseReceivedEvent while IsBusy is
            // true.
            validation.ValidateListAsync(new List<string> { "valid@emailcheck.net", "nobody@emailcheck.net" }, MailServers.Options(Levels));

            // Polls at most 100 times at 100 ms, about ten seconds, and the asserts then run
            // whatever the state.
            for (int i = 0; i < 100 && validation.IsBusy; i++)
                Thread.Sleep(100);

            Assert.False(validation.IsBusy);
            // Sorted because the two addresses may finish in either order.
            Assert.Equal(new[] { "nobody@emailcheck.net", "valid@emailcheck.net" }, received.Select(r => r.EmailAddress).OrderBy(a => a));

            // one address on its own, asynchronously
            received.Clear();
            validation.ValidEmailAsync("7", "valid@emailcheck.net", MailServers.Options(Levels));

            for (int i = 0; i < 100 && validation.IsBusy; i++)
                Thread.Sleep(100);

            Assert.Equal("7", Assert.Single(received).ContactId);

            // two addresses asked for one after the other are counted in one run
            received.Clear();
            // The total is checked right after the second call and must be 2, not 1.
            validation.ValidEmailAsync("8", "valid@emailcheck.net", MailServers.Options(Levels));
            validation.ValidEmailAsync("9", "nobody@emailcheck.net", MailServers.Options(Levels));
            Assert.Equal(2, validation.TotalEmailsToProcess);

            for (int i = 0; i < 100 && validation.IsBusy; i++)
                Thread.Sleep(100);

            Assert.Equal(new[] { "8", "9" }, received.Select(r => r.ContactId).OrderBy(c => c));

            // a cancelled run ends without handing out the rest (a silent server keeps the addresses in progress)
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port. The listener accepts connections but never
            // reads or replies, so each SMTP check waits until its timeout.
            silent.Start();

            try
            {
                validation = MailServers.Create();
                // The SMTP checks go to the silent listener and give up after 1000 ms each.
                validation.SmtpPort = ((IPEndPoint)silent.LocalEndpoint).Port;
                validation.SmtpTimeout = 1000;
                received.Clear();
                validation.ResponseReceivedEvent += (s, r) => { lock (received) received.Add(r); };
                // Forty addresses at up to 1000 ms each cannot all finish in the 200 ms before
                // Cancel, so a full count would mean the cancel was ignored.
                var addresses = Enumerable.Range(0, 40).Select(i => "user" + i + "@emailcheck.net").ToList();

                validation.ValidateListAsync(addresses, MailServers.Options(Levels));
                Thread.Sleep(200);
                validation.Cancel = true;

                for (int i = 0; i < 100 && validation.IsBusy; i++)
                    Thread.Sleep(100);

                Assert.False(validation.IsBusy);
                Assert.True(received.Count < addresses.Count);
            }
            finally
            {
                // Stopped in finally, so the port is released even when an assert fails.
                silent.Stop();
            }
        }
    }
}
