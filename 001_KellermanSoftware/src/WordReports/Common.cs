using System.Text;

namespace KellermanSoftware.WordReports
{
    /// <summary>
    /// Common methods
    /// </summary>
    internal static class Common
    {
        /// <summary>
        /// Adds spaces between words if they are missing
        /// </summary>
        /// <param name="input">The input text</param>
        /// <returns>Text with spaces inbetween words</returns>
        /// <remarks>http://stackoverflow.com/questions/10494591/splitting-on-a-capital-letter-using-regex-vb-net</remarks>
        public static string InsertSpaces(string input)
        {
            bool upperCase = false;
            bool isCurrLower = false;
            bool lastWasCapital = true;
            bool isNextLower = false;

            // A null or empty input returns an empty string rather than null.
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            // The extra capacity of half the length leaves room for the spaces inserted between
            // words without the builder having to grow.
            StringBuilder sb = new StringBuilder(input.Length + (input.Length / 2));

            //Underscores become spaces
            input = input.Replace("_", " ");

            //Dashes become spaces
            input = input.Replace("-", " ");

            //Collapse double spaces
            input = input.Replace("  ", " ");

            //Remove leading and trailing spaces
            input = input.Trim();

            // Input made only of underscores, dashes or spaces is empty after trimming, so return
            // here before temp[0] is read.
            if (input.Length == 0)
            {
                return string.Empty;
            }

            char[] temp = input.ToCharArray();

            //don't add space on first char
            sb.Append(temp[0]);

            for (int i = 1; i < temp.Length; i++)
            {
                // Digits count as capitals, so a digit that follows a lowercase letter also starts
                // a new word, e.g. "Page2" becomes "Page 2".
                upperCase = (temp[i] >= 'A' && temp[i] <= 'Z') || (temp[i] >= '0' && temp[i] <= '9');

                // The next character is looked ahead at so that the last capital of an acronym
                // starts a new word, e.g. "XMLFile" becomes "XML File".
                isNextLower = i < temp.Length - 1 && temp[i + 1] >= 'a' && temp[i + 1] <= 'z';

                bool isCurrSpace = temp[i] == ' ';

                isCurrLower = temp[i] >= 'a' && temp[i] <= 'z';

                // Spaces are copied through but never change lastWasCapital, so the state carries
                // across an existing space.
                if (!isCurrSpace)
                {
                    //if lastWasCapital = false we are dealing with something like: DataSet
                    //if lastWasCapital = true and next is lower we are dealing with the "File" in XMLFile so insert a space
                    //in this scenario lastWasCapital is true so the second condition matters
                    if ((upperCase && lastWasCapital == false) || (upperCase && lastWasCapital && isNextLower))
                    {
                        sb.Append(' ');
                        lastWasCapital = true;
                    }
                    else if (isCurrLower)
                    {
                        // A lowercase letter ends the word, so the next capital after it gets a
                        // space, e.g. "DataSet" becomes "Data Set".
                        lastWasCapital = false;
                    }
                }

                sb.Append(temp[i]);
            }

            //Collapse double spaces
            sb.Replace("  ", " ");

            return sb.ToString();
        }
    }
}
