/*
 * Decides whether a password meets a PasswordConfig. It rejects null, empty, too long or too short
 * text, counts each character as a digit, an upper or lower letter, or a listed special character,
 * and then requires every count to reach its configured minimum.
 */
using System;
using System.Linq;

namespace TortaliaSoftware.NetPasswordGenerator
{
    /// <summary>
    /// Logic to determine if a password meets our valid criteria
    /// </summary>
    class PasswordValidationLogic
    {
        public bool IsValidPassword(PasswordConfig config, string password)
        {
            int numberCount = 0;
            int specialCount = 0;
            int upperCount = 0;
            int lowerCount = 0;
            var specialChars = config.ValidSpecialCharacters.ToCharArray();

            if (string.IsNullOrEmpty(password))
            {
                return false;
            }

            // Length bounds are inclusive: with MinLength 15 and MaxLength 20, lengths 15 through
            // 20 pass and 21 fails.
            if (password.Length > config.MaxLength)
            {
                return false;
            }

            if (password.Length < config.MinLength)
            {
                return false;
            }

            foreach (char c in password)
            {
                // The classes are tested in this order and each character is counted once; a
                // character in none of them, such as a space or an unlisted symbol, is skipped
                // rather than rejected.
                if (char.IsNumber(c))
                {
                    numberCount++;
                }
                else if (char.IsLetter(c) && char.IsUpper(c))
                {
                    upperCount++;
                }
                else if (char.IsLetter(c) && char.IsLower(c))
                {
                    lowerCount++;
                }
                else if (specialChars.Contains(c))
                {
                    specialCount++;
                }
            }

            // Counts are compared only against minimums, so with MinNumbers 2 a password holding
            // one digit fails here.
            if (numberCount < config.MinNumbers)
            {
                return false;
            }

            if (specialCount < config.MinSpecialCharacters)
            {
                return false;
            }

            if (upperCount < config.MinUpperLetter)
            {
                return false;
            }

            if (lowerCount < config.MinLowerLetter)
            {
                return false;
            }

            return true;
        }
    }
}
