/*
 * Validates the e-mail addresses given on the command line. Every argument not starting with "--"
 * is an address, and the "--" options set the DNS server, SMTP port and sender before any check
 * runs. The validator first reports which validation levels the network permits, and these are
 * printed. All addresses are then validated at those levels in one list call, printing the
 * outcome, the user-facing message and the log for each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TortaliaSoftware.NetEmailValidation;

namespace Examples
{
    /// <summary>
    /// email address... [--dns=server[:port]] [--smtp-port=n] [--from=address]: finds the validation levels this network
    /// allows, validates each address with them and prints the result, the user message and the validation log.
    /// </summary>
    internal static class EmailExample
    {
        public static void Run(string[] args)
        {
            // Splitting by prefix means options and addresses may appear in any order.
            List<string> addresses = args.Where(a => !a.StartsWith("--")).ToList();

            if (addresses.Count == 0)
            {
                Console.WriteLine("usage: Examples.exe email <address>... [--dns=server[:port]] [--smtp-port=n] [--from=address]");
                return;
            }

            EmailValidation validation = new EmailValidation();

            foreach (string option in args.Where(a => a.StartsWith("--")))
            {
                // The value is the text after the first "="; for "--smtp-port=25" it is "25". An
                // option with no "=" yields the whole option text, since IndexOf returns -1,
                // options matching none of the three prefixes are ignored, and int.Parse throws on
                // a non-numeric port.
                string value = option.Substring(option.IndexOf('=') + 1);

                if (option.StartsWith("--dns="))
                    validation.DnsServer = value;
                else if (option.StartsWith("--smtp-port="))
                    validation.SmtpPort = int.Parse(value);
                else if (option.StartsWith("--from="))
                {
                    validation.FromEmail = value;
                    // For a sender of the form name@domain the mail server becomes domain; without
                    // "@" the whole value is used.
                    validation.FromMailServer = value.Substring(value.IndexOf('@') + 1);
                }
            }

            // Called after the options are applied, so the level probe uses the chosen DNS server,
            // port and sender.
            List<ValidationOptions> options = validation.BestConnectionOptions();

            if (validation.BestConnectionMessage.Length > 0)
                Console.WriteLine(validation.BestConnectionMessage);

            Console.WriteLine("Levels: " + string.Join(", ", options));

            foreach (Result result in validation.ValidateList(addresses, options))
            {
                Console.WriteLine();
                Console.WriteLine("{0}: {1} ({2})", result.EmailAddress, result.IsValid ? "valid" : "invalid", result.StatusDescription);
                Console.WriteLine(result.UserMessage);
                Console.Write(result.Log);
            }
        }
    }
}
