/*
 * Sends log entries and a log file by mail through a local SMTP server, then reads the delivered
 * messages back from the Maildir that server writes. WaitForMail polls that directory for a mail
 * containing a per-test token. Body decodes a base64 message body so the formatted entry text can
 * be matched. Each test puts a fresh GUID in the subject, so mails left from earlier runs never
 * match.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using KellermanSoftware.NetLoggingLibrary;
using KellermanSoftware.NetLoggingLibrary.Targets;
using Xunit;

namespace Tests.Logging
{
    /// <summary>
    /// Needs the SMTP server of .ci/setup.d/logging.sh: 127.0.0.1:2525, mails stored in a Maildir.
    /// </summary>
    public class EmailTargetTests : LoggingTestBase
    {
        private const string Maildir = "/var/tmp/logging-smtp/new";

        /// <summary>
        /// Polls up to 100 times with 100 ms pauses, about ten seconds in all. Returns the text of
        /// the first stored mail containing the token, or null when none arrives; the directory may
        /// not exist until the first mail is stored.
        /// </summary>
        private static string WaitForMail(string token)
        {
            for (int i = 0; i < 100; i++)
            {
                if (Directory.Exists(Maildir))
                {
                    string mail = Directory.GetFiles(Maildir).Select(File.ReadAllText).FirstOrDefault(t => t.Contains(token));
                    if (mail != null)
                    {
                        return mail;
                    }
                }

                Thread.Sleep(100);
            }

            return null;
        }

        /// <summary>The text of a mail whose body is one base64 part</summary>
        private static string Body(string mail)
        {
            // Line endings are normalised so the header and blank-line checks work on mails stored
            // with either CRLF or LF.
            string[] lines = mail.Replace("\r\n", "\n").Split('\n');
            int start = Array.FindIndex(lines, l => l.Equals("content-transfer-encoding: base64", StringComparison.OrdinalIgnoreCase));
            if (start < 0)
            {
                return mail;
            }

            // After the base64 header, skips the rest of that part's header lines and then the
            // blank separator lines. Joins the following non-blank lines up to the next blank one;
            // with no such header the whole mail is returned unchanged.
            string encoded = string.Concat(lines.Skip(start + 1).SkipWhile(l => l.Trim().Length > 0).SkipWhile(l => l.Trim().Length == 0).TakeWhile(l => l.Trim().Length > 0));
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
        }

        [Fact]
        public void EmailTargetSendsEachEntry()
        {
            // Format "N" gives 32 hex digits without dashes.
            string token = Guid.NewGuid().ToString("N");
            // Two recipients are given in one semicolon-separated string; the assertions below
            // expect both in the stored mail.
            Use(new EmailTarget
            {
                FromEmail = "app@example.com",
                ToEmail = "ops@example.com; dev@example.com",
                SmtpServer = "127.0.0.1",
                SmtpPort = 2525,
                UserName = "app",
                Password = "secret",
                Subject = "alert " + token,
                MessageFormat = "%LogLevel% %Message%"
            });

            Log.Fatal("down " + token);
            // LoggingException stays null when the send raised no error.
            Assert.Null(Log.LoggingException);

            string mail = WaitForMail("alert " + token);
            Assert.NotNull(mail);
            // The body is decoded first, as the entry text may arrive base64-encoded.
            Assert.Contains("FATAL down " + token, Body(mail));
            Assert.Contains("ops@example.com", mail);
            Assert.Contains("dev@example.com", mail);
        }

        [Fact]
        public void EmailLogFileAttachesTheFile()
        {
            string token = Guid.NewGuid().ToString("N");
            var file = Use(new FileTarget(PathOf("mail.txt")) { MessageFormat = "%Message%%NewLine%" });
            Log.Info("line " + token);

            var parameters = new EmailParameters
            {
                FromEmail = "app@example.com",
                ToEmail = "ops@example.com",
                SmtpServer = "127.0.0.1",
                SmtpPort = 2525,
                UserName = "app",
                Subject = "log " + token,
                Body = "attached"
            };
            Log.EmailLogFile(parameters);

            string mail = WaitForMail("log " + token);
            Assert.NotNull(mail);
            Assert.Contains("mail.txt", mail);
            // Base64 of the first 15 bytes depends on those bytes alone. So the first 20
            // characters of the encoded "line " plus token appear in the attachment however its
            // encoded lines were wrapped, once line breaks are removed, whatever follows the entry
            // in the file.
            Assert.Contains(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("line " + token)).Substring(0, 20), mail.Replace("\r\n", "").Replace("\n", ""));

            // Without a user name and without default credentials nothing is sent
            parameters.UserName = null;
            Assert.Throws<ArgumentNullException>(() => Log.EmailLogFile(parameters, file));
        }
    }
}
