/*
 * Tests the registration and error-report models and the mail sender without showing any window.
 * The two form models answer per-field error queries through their string indexers. They return
 * null until validation is switched on, so an untouched form shows no errors. ErrorInformation
 * renders one report as plain text, XML and a mailto link, and SampleError supplies a thrown
 * exception to fill it. The mail test sends to a local SMTP server and polls its mail store for
 * the message.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using CyreVan;
using KellermanSoftware.Common;
using Xunit;

namespace Tests.CyreVan
{
    /// <summary>
    /// The dialogs are WPF windows and can't open here: their models and the report they send are
    /// tested headless.
    /// </summary>
    public class CyreVanTests
    {
        [Fact]
        public void RegistrationInfo_ReportsEmptyFieldsOnlyAfterValidationIsEnabled()
        {
            var info = new RegistrationInfo();
            Assert.Null(info["UserName"]);
            // IsValid is false before validation is enabled, so it is worked out apart from the
            // switch that hides the messages.
            Assert.False(info.IsValid);

            info.EnableValidation();
            Assert.Equal("Registered To cannot be empty", info["UserName"]);
            Assert.Equal("License Key cannot be empty", info["LicenseKey"]);

            info.UserName = "Jane Doe";
            Assert.Null(info["UserName"]);
            // Still invalid because the licence key is empty; both fields must be filled.
            Assert.False(info.IsValid);
            info.LicenseKey = "ABC";
            Assert.True(info.IsValid);
            Assert.Null(info["LicenseKey"]);
        }

        [Fact]
        public void ErrorReproduceInfo_RequiresStepsAndEmailOnceValidationIsOn()
        {
            var info = new ErrorReproduceInfo();
            string changed = null;
            // Records the property named by the most recent PropertyChanged event, so a setter can
            // be checked for raising it.
            info.PropertyChanged += (s, e) => changed = e.PropertyName;

            Assert.Null(info["ReproduceSteps"]);
            // This model is switched on through a settable property, while RegistrationInfo uses a
            // method call.
            info.IsValidationEnabled = true;
            Assert.Equal("Steps to reproduce is required", info["ReproduceSteps"]);
            Assert.Equal("Email is required", info["Email"]);

            // Text of only spaces still counts as missing, yet the setter still raises
            // PropertyChanged.
            info.ReproduceSteps = "   ";
            Assert.Equal("ReproduceSteps", changed);
            Assert.Equal("Steps to reproduce is required", info["ReproduceSteps"]);

            info.ReproduceSteps = "Open a file and press Run";
            info.Email = "user@example.com";
            Assert.Null(info["ReproduceSteps"]);
            Assert.Null(info["Email"]);
        }

        /// <summary>
        /// The exception is thrown and caught so it carries a stack trace. Its message holds &amp;
        /// and &lt;, which the XML report must escape.
        /// </summary>
        private static ErrorInformation SampleError()
        {
            Exception ex;
            try { throw new InvalidOperationException("Orders file & <broken>"); }
            catch (Exception e) { ex = e; }

            return new ErrorInformation
            {
                ProgramName = "Test Program",
                Version = "1.2.3",
                License = "KEY-1",
                SupportEmail = "support@example.com",
                Email = "user@example.com",
                Steps = "Open the file, press Run",
                GUIException = ex
            };
        }

        [Fact]
        public void ErrorInformation_ReportTextsHoldTheStepsAndTheException()
        {
            ErrorInformation info = SampleError();

            string text = info.GetNotepadMessage();
            Assert.Contains("Test Program", text);
            Assert.Contains("Open the file, press Run", text);
            Assert.Contains("InvalidOperationException", text);

            // XElement.Parse would throw on an unescaped & or <, and the element value must decode
            // back to the original message.
            XElement xml = XElement.Parse(info.GetXMLMessage());
            Assert.Equal("Orders file & <broken>", (string)xml.Element("Message"));
            Assert.Equal("1.2.3", (string)xml.Element("Version"));
            Assert.Equal("Open the file, press Run", (string)xml.Element("Steps"));

            // The mailto body is the plain-text report, percent-encoded so that no raw space
            // remains. Unescaping everything after "&body=" (6 characters) must give back the
            // exact text.
            string mailto = info.GetManualEmailMessage();
            Assert.StartsWith("mailto:support@example.com?subject=", mailto);
            Assert.DoesNotContain(" ", mailto);
            Assert.Equal(text, Uri.UnescapeDataString(mailto.Substring(mailto.IndexOf("&body=") + 6)));
        }

        /// <summary>
        /// Needs the SMTP server of .ci/setup.d/logging.sh: 127.0.0.1:2525, mails stored in a Maildir.
        /// </summary>
        [Fact]
        public void EmailEngine_SendsTheReportWithItsAttachmentsToTheSmtpServer()
        {
            ErrorInformation info = SampleError();
            // A fresh token per run lets the poll pick out this test's mail among any earlier ones
            // in the store.
            string token = Guid.NewGuid().ToString("N");
            string log = Path.Combine(Path.GetTempPath(), token + ".txt");
            File.WriteAllText(log, "log " + token);
            try
            {
                var engine = new EmailEngine { SmtpServer = "127.0.0.1:2525" };
                // The attachment argument is a comma-separated list with empty entries at both
                // ends. The log file must still arrive, since its name is checked in the stored
                // mail.
                engine.SendEmail(info.Email, info.SupportEmail, "Problem with " + token, info.GetXMLMessage(), "," + log + ",");

                string mail = null;
                // The server stores mail after the send returns. Up to 50 tries, 100 ms apart,
                // give it about five seconds.
                for (int i = 0; i < 50 && mail == null; i++)
                {
                    const string maildir = "/var/tmp/logging-smtp/new";
                    if (Directory.Exists(maildir))
                        mail = Directory.GetFiles(maildir).Select(File.ReadAllText).FirstOrDefault(t => t.Contains("Problem with " + token));
                    if (mail == null) Thread.Sleep(100);
                }

                Assert.NotNull(mail);
                Assert.Contains("support@example.com", mail);
                Assert.Contains(token + ".txt", mail);
            }
            finally
            {
                // The log file is removed even when sending or the asserts fail.
                File.Delete(log);
            }
        }
    }
}
