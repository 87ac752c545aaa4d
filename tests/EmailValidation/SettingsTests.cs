/*
 * Covers validator settings that do not depend on one address: choosing the options the network
 * connection allows, logging to a stream, a file and the console, and replacing the user messages.
 * Each test creates its own validator. UserMessageLogic.UserMessages is static and shared, so the
 * message test restores the defaults in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TortaliaSoftware.NetEmailValidation;
using Xunit;

namespace Tests.EmailValidation
{
    public class SettingsTests
    {
        [Fact]
        public void BestConnectionOptionsKeepWhatThisNetworkCanDo()
        {
            var validation = MailServers.Create();
            // Where SMTP is reachable, the best options keep the SMTP levels and the message stays
            // empty.
            List<ValidationOptions> best = validation.BestConnectionOptions();
            Assert.Contains(ValidationOptions.MailboxExists, best);
            Assert.Contains(ValidationOptions.SmtpConnect, best);
            Assert.Equal(string.Empty, validation.BestConnectionMessage);

            // a closed SMTP port drops the SMTP levels and says why
            validation = MailServers.Create();
            // Port 1 must come out as blocked. The SMTP levels are dropped, MailServerExists
            // stays, and the message names the port.
            validation.SmtpPort = 1;
            best = validation.BestConnectionOptions();
            Assert.DoesNotContain(ValidationOptions.MailboxExists, best);
            Assert.DoesNotContain(ValidationOptions.SmtpConnect, best);
            Assert.Contains(ValidationOptions.MailServerExists, best);
            Assert.StartsWith("Some Options disabled due to bad connection", validation.BestConnectionMessage);
            Assert.Contains("Port 1 Blocked", validation.BestConnectionMessage);
        }

        [Fact]
        public void LoggingGoesToMemoryAndFileUntilClearedOrDisabled()
        {
            var validation = MailServers.Create();
            string file = Path.Combine(Path.GetTempPath(), "emailvalidation-" + Guid.NewGuid() + ".log");
            // EnableLogging takes the stream by ref; the asserts then read the same MemoryStream.
            MemoryStream memory = new MemoryStream();

            try
            {
                Assert.True(validation.EnableLogging(ref memory));
                Assert.True(validation.EnableLogging(file));
                validation.ValidEmail("first@mailhost.com", MailServers.Options(ValidationOptions.BasicSyntax));

                // The stream and the file each receive the log of the first validation.
                Assert.Contains("first@mailhost.com validation.", System.Text.Encoding.ASCII.GetString(memory.ToArray()));
                Assert.Contains("Pass : Basic Syntax Check", File.ReadAllText(file));

                // ClearLog empties the stream and deletes the file, but logging stays on: the
                // second address is logged and the first is gone. The file is written again later,
                // as the read after DisableLogging shows.
                Assert.True(validation.ClearLog(ref memory));
                Assert.True(validation.ClearLog(file));
                Assert.False(File.Exists(file));
                validation.ValidEmail("second@mailhost.com", MailServers.Options(ValidationOptions.BasicSyntax));
                string log = System.Text.Encoding.ASCII.GetString(memory.ToArray());
                Assert.Contains("second@mailhost.com", log);
                Assert.DoesNotContain("first@mailhost.com", log);

                Assert.True(validation.DisableLogging());
                // After DisableLogging the stream's length must not grow, and the file gets no
                // line for the third address.
                long length = memory.Length;
                validation.ValidEmail("third@mailhost.com", MailServers.Options(ValidationOptions.BasicSyntax));
                Assert.Equal(length, memory.Length);
                Assert.DoesNotContain("third@", File.ReadAllText(file));

                // console logging
                TextWriter console = Console.Out;
                // Console.Out is replaced by a StringWriter so the output of the parameterless
                // EnableLogging can be read back. It is restored in finally so later tests write
                // to the real console.
                StringWriter captured = new StringWriter();
                Console.SetOut(captured);
                try
                {
                    Assert.True(validation.EnableLogging());
                    validation.ValidEmail("fourth@mailhost.com", MailServers.Options(ValidationOptions.BasicSyntax));
                }
                finally
                {
                    validation.DisableLogging();
                    Console.SetOut(console);
                }
                Assert.Contains("fourth@mailhost.com validation.", captured.ToString());
            }
            finally
            {
                // DisableLogging runs again in case an assert failed while logging was on;
                // File.Delete does not throw when the file is already gone.
                validation.DisableLogging();
                File.Delete(file);
            }
        }

        [Fact]
        public void CustomUserMessagesReplaceTheDefaults()
        {
            // The defaults are kept for restoring at the end. ToDictionary makes a new dictionary,
            // so editing the copy leaves the defaults unchanged.
            var defaults = UserMessageLogic.UserMessages;
            var custom = defaults.ToDictionary(p => p.Key, p => p.Value);
            // {0} is filled with the domain as typed, so gmial.com appears in the message below.
            custom[UserMessageType.FailedTypo] = "Did you mean another domain than {0}?";
            custom[UserMessageType.ThankYou] = "Thanks!";

            try
            {
                UserMessageLogic.UserMessages = custom;
                var validation = MailServers.Create();
                Assert.Equal("Did you mean another domain than gmial.com?", validation.ValidEmail("john@gmial.com", MailServers.Options(ValidationOptions.TypoChecking)).UserMessage);
                Assert.Equal("Thanks!", validation.ValidEmail("john@gmail.com", MailServers.Options(ValidationOptions.TypoChecking)).UserMessage);

                // a set that lacks a message is refused, naming it
                custom.Remove(UserMessageType.Blocked);
                // A set with a message type missing throws, and the exception message names the
                // missing type, here Blocked.
                Exception refused = Assert.Throws<Exception>(() => UserMessageLogic.UserMessages = custom);
                Assert.Equal("Missing message for Blocked", refused.Message);
            }
            finally
            {
                custom = defaults;
                // Restored even when an assert fails, because every validator uses these shared
                // messages.
                UserMessageLogic.UserMessages = defaults;
            }
        }
    }
}
