using System.Collections.Generic;
using TortaliaSoftware.NetEmailValidation;

namespace Tests.EmailValidation
{
    /// <summary>
    /// The servers of .ci/setup.d/email.sh: DNS (dnsmasq) on 127.0.0.1:5353 with emailcheck.net (MX localhost) and
    /// aonly.net (A only), SMTP (aiosmtpd) on 127.0.0.1:2526 taking valid@emailcheck.net only
    /// </summary>
    internal static class MailServers
    {
        public const string DnsServer = "127.0.0.1:5353";
        public const int SmtpPort = 2526;

        /// <summary>
        /// A validator (trial licence) whose settings point at the loopback servers
        /// </summary>
        public static TortaliaSoftware.NetEmailValidation.EmailValidation Create()
        {
            var validation = new TortaliaSoftware.NetEmailValidation.EmailValidation();
            validation.DnsServer = DnsServer;
            validation.SmtpPort = SmtpPort;
            validation.SmtpTimeout = 5000;
            validation.FromEmail = "checker@emailcheck.net";
            validation.FromMailServer = "emailcheck.net";
            return validation;
        }

        public static List<ValidationOptions> Options(params ValidationOptions[] options)
        {
            return new List<ValidationOptions>(options);
        }
    }
}
