/*
 * Checks only the syntax of an email address. It first checks the overall length and rejects
 * double dots, then requires a single at sign, which splits the address into a local part and a
 * domain. Each part is checked against its own character set.
 */
using System;
using System.Collections.Generic;

namespace TortaliaSoftware.UserAgentParser
{
    internal class EmailValidationLogic
    {
        public bool IsEmailSyntaxValid(string email)
        {
            if (string.IsNullOrEmpty(email)) return false;

            if (email.Length > 254) return false;

            if (email.Contains("..")) return false;

            string[] emailParts = email.Split('@');
            if (emailParts.Length != 2) return false;

            return IsUserNameValid(emailParts[0]) && IsDomainValid(emailParts[1]);
        }

        private bool IsUserNameValid(string userName)
        {
            // These are allowed besides letters and digits; Char.IsLetterOrDigit also accepts
            // non-ASCII letters and digits.
            List<char> validCharacters = new List<char>()
            {
                '!',
                '#',
                '$',
                '%',
                '&',
                '*',
                '+',
                '-',
                '/',
                '=',
                '?',
                '^',
                '_',
                '`',
                '{',
                '|',
                '}',
                '~',
                ';',
                '.',
                '\''
            };

            if (string.IsNullOrEmpty(userName)) return false;

            if (userName.Length > 64) return false;

            // A dot may appear inside the local part but not at either end; doubled dots were
            // already rejected by the caller.
            if (userName.StartsWith(".") || userName.EndsWith(".")) return false;

            foreach (var c in userName)
            {
                if (!Char.IsLetterOrDigit(c) && !validCharacters.Contains(c))
                    return false;
            }

            return true;
        }

        private bool IsDomainValid(string domain)
        {
            List<char> validCharacters = new List<char>()
            {
                '.',
                '-'
            };

            if (string.IsNullOrEmpty(domain)) return false;

            // The domain may not begin or end with a dot or hyphen; inside it only letters,
            // digits, dots and hyphens pass.
            if (domain.StartsWith(".") || domain.EndsWith(".") || domain.StartsWith("-") ||
                domain.EndsWith("-")) return false;

            validCharacters.Add('-');
            validCharacters.Add('.');

            foreach (var c in domain)
            {
                if (!Char.IsLetterOrDigit(c) && !validCharacters.Contains(c))
                    return false;
            }

            return true;
        }
    }
}
