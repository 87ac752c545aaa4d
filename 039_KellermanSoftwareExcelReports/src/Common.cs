/*
 * Turns identifiers such as property or enum names into readable words by inserting spaces at case
 * changes. Underscores and hyphens become spaces first. A single pass over the characters then
 * decides where each break goes, using a flag that remembers whether the previous letter counted
 * as a capital.
 */
using System.Text;

namespace KellermanSoftware.ExcelReports
{
    /// <summary>
    /// Common helper methods
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Inserts spaces into a camel cased string
        /// <para/> AccountID =           Account ID
        /// <para/> AccountIDValue =      Account ID Value
        /// <para/> CustomerName =        Customer Name
        /// <para/> cON =                 c ON
        /// <para/> Cat1 =                Cat 1
        /// <para/> Cat1Batt_1 =          Cat 1 Batt 1
        /// <para/> 1Cat_Batt_1_FL =      1 Cat Batt 1 FL
        /// <para/> FL =                  FL
        /// </summary>
        /// <param name="input">Input camel cased string</param>
        public static string InsertSpaces(this string input)
        {
            var foundUpperCase = false;
            var foundNumber = false;
            var lastCharWasCap = true;
            var foundLowerCase = false;

            if (string.IsNullOrEmpty(input))
                return string.Empty;

            //Trim in case string was camel cased with spaces
            var n = new StringBuilder(input.Length + (input.Length / 2));
            // Separators become spaces before splitting. One round of double-space collapsing here
            // and another at the end keeps gaps single.
            input = input.Replace("_", " ");
            input = input.Replace("-", " ");
            input = input.Replace("  ", " ");
            input = input.Trim();

            // An input made only of separators, for example "__", is empty after trimming, and
            // c[0] below would not exist.
            if (input.Length == 0)
                return string.Empty;

            var c = input.ToCharArray();
            n.Append(c[0]);
            // Any first character that is not lowercase counts as a capital. For "1Cat", the C
            // still gets a space before it through the second branch, because the next letter is
            // lowercase.
            lastCharWasCap = !(c[0] >= 'a' && c[0] <= 'z');

            for (int i = 1; i < c.Length; i++)
            {
                // Digits are grouped with capitals, so "Cat1" breaks before the 1.
                foundUpperCase = c[i] >= 'A' && c[i] <= 'Z' || c[i] >= '0' && c[i] <= '9';
                var isNextLower = (i < (c.Length - 1)) && (c[i + 1] >= 'a' && c[i + 1] <= 'z');
                // Spaces skip the break logic and leave the flag unchanged, but are still appended
                // below.
                var isCurrentSpace = (c[i] == ' ');
                foundLowerCase = c[i] >= 'a' && c[i] <= 'z';

                if (!isCurrentSpace)
                {
                    // A capital after a lowercase letter starts a new word: in "AccountID" a space
                    // goes before the I.
                    if (foundUpperCase && (!lastCharWasCap))
                    {
                        n.Append(' ');
                        lastCharWasCap = true;
                    }
                    else if (foundUpperCase && (isNextLower && lastCharWasCap != false))
                    {
                        n.Append(' ');
                        lastCharWasCap = true;
                    }
                    else if (foundLowerCase)
                    {
                        lastCharWasCap = false;
                    }
                }

                n.Append(c[i]);
            }

            n.Replace("  ", " ");

            return n.ToString();
        }
    }
}
