namespace KellermanSoftware.NameParser
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Logic for matching first names
    /// </summary>
    internal sealed class FirstNameLogic
    {
        /// <summary>
        /// The parser whose settings (custom multi word first names) apply
        /// </summary>
        private readonly NameParserLogic _parser;

        public FirstNameLogic(NameParserLogic parser)
        {
            _parser = parser;
        }

        /// <summary>
        /// Parses the first name including multiple words and naming conventions
        /// Only captures the First two names if Hispanic. Hispanic has 3 parts. First, Middle, Last
        /// </summary>
        public void ParseFirstName(ParserParameters parms)
        {
            if (ParseCustomMultiWordFirstName(parms))
                return;

            List<ParsedNamePart> firstNameParts = parms.ParsedNameParts.Where(x => !x.IsLastNamePrefix && x.IsFirstName && !x.IsHonorific)
                .ToList();

            if (_parser.ProcessMultiWordFirstNames && ParseMultiWordFirstName(parms, firstNameParts))
                return;

            DefaultFirstNameParsing(parms, firstNameParts);
        }

        /// <summary>
        /// Determines if this name is a Hispanic male or female name.  Sets the flags.
        /// </summary>
        public bool IsHispanicFirstName(ParserParameters parms, ParsedNamePart parsedNamePart)
        {
            bool alreadyHaveTwoNames = parms.ParsedNameParts.Count(o => o.IsHispanic && o.IsFirstName) >= 2;
            if (alreadyHaveTwoNames)
                return false;

            if (parms.ParsedNameParts.Count > 0)
            {
                if (parms.ParsedNameParts[parms.ParsedNameParts.Count - 1].IsFirstName)
                {
                    if (!parms.ParsedNameParts[parms.ParsedNameParts.Count - 1].IsHispanic)
                        return false; //Last name is first and first name is SPANISH
                }
            }

            string upperText = parsedNamePart.ToString().ToUpper();

            //These are returned first since we know we have a Hispanic first name
            if (NameLists.MaleHispanic.Contains(upperText))
            {
                parsedNamePart.IsHispanic = true;
                parsedNamePart.IsFirstName = true;

                //Don't overwrite a male determination
                if (!parms.ParseResult.IsMale.HasValue)
                    parsedNamePart.IsMaleName = true;

                if (NameLists.MaleNames.ContainsKey(upperText))
                    parsedNamePart.CensusUsage = NameLists.MaleNames[upperText];

                return true;
            }
            if (NameLists.FemaleHispanic.Contains(upperText))
            {
                parsedNamePart.IsHispanic = true;
                parsedNamePart.IsFirstName = true;

                //Don't overwrite a female determination
                if (!parms.ParseResult.IsMale.HasValue)
                    parsedNamePart.IsFemaleName = true;

                if (NameLists.FemaleNames.ContainsKey(upperText))
                    parsedNamePart.CensusUsage = NameLists.FemaleNames[upperText];

                return true;
            }

            return false;
        }

        private bool ParseCustomMultiWordFirstName(ParserParameters parms)
        {
            if (_parser.CustomMultiWordFirstNames == null || _parser.CustomMultiWordFirstNames.Count == 0)
                return false;

            //Find multi word first name
            List<ParsedNamePart> parts = parms.ParsedNameParts.Where(o => !o.IsHonorific && !o.IsSuffix).ToList();
            string textWithoutHonorific = "";
            foreach (ParsedNamePart part in parts)
            {
                if (!string.IsNullOrEmpty(textWithoutHonorific))
                    textWithoutHonorific += " ";
                textWithoutHonorific += part;
            }

            //Loop over each multi word first name
            foreach (string foundName in _parser.CustomMultiWordFirstNames)
            {
                //Does the string contain the phrase?
                if (textWithoutHonorific.Contains(foundName))
                {
                    //Split into words and make them first names
                    string[] foundWords = foundName.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (ParsedNamePart foundNamePart in parts)
                    {
                        if (foundWords.Contains(foundNamePart.ToString()))
                        {
                            //Mark it as multi word first name
                            foundNamePart.IsFirstName = true;
                            foundNamePart.IsDoubleFirstName = true;
                            parms.FirstNameIndex = foundNamePart.Index;
                        }
                    }

                    parms.ParseResult.FirstName = foundName;
                    return true;
                }
            }

            return false;
        }

        private static void DefaultFirstNameParsing(ParserParameters parms, List<ParsedNamePart> firstNameParts)
        {
            int firstNameCount = 0;
            bool isHispanic = firstNameParts.Any(o => o.IsHispanic);
            ParsedNamePart lastNameFound = null;
            foreach (ParsedNamePart namePart in firstNameParts)
            {
                bool hasWordBeforeAndIsLastWord = namePart.Index > 0 && namePart.Index == parms.ParsedNameParts.Count - 1; //Fixes issue with Will Miller as a name
                bool isNotLastWordAndNextWordIsSuffix = namePart.Index < parms.ParsedNameParts.Count - 1 && parms.ParsedNameParts[namePart.Index + 1].IsSuffix;
                bool isNotLastWordAndNextWordIsUpperLetter = namePart.Index < parms.ParsedNameParts.Count - 1 && parms.ParsedNameParts[namePart.Index + 1].IsUpperLetter;

                //First names cannot be apart: "Juan Jose Rommel Augustine Hajoca Jr" but can be "John Marc Smith Jr"
                if (lastNameFound != null && lastNameFound.Index != namePart.Index - 1)
                {
                    break;
                }

                //Someone might get named Miranda Hispanic Smith and that might catch it in the first name
                if (isHispanic && hasWordBeforeAndIsLastWord && !parms.LastNameFirst)
                {
                    break;
                }

                //Handle: Juan Jose Rommel Augustine Hajoca Jr
                if (namePart.IsHispanic && isNotLastWordAndNextWordIsSuffix)
                    break;

                if (!parms.ParseResult.IsMale.HasValue)
                    parms.ParseResult.IsMale = namePart.IsMaleName;

                //Last name might be the first like "Santiago Hadley Rodriguez Soto"
                if (parms.ParseResult.FirstName == null)
                {
                    parms.ParseResult.FirstName = namePart.ToString();
                }
                else
                {
                    parms.ParseResult.FirstName = parms.ParseResult.FirstName + " " + namePart;
                }

                parms.FirstNameIndex = namePart.Index;
                firstNameCount++;

                //If we are not hispanic, only the first part is the name
                if (!isHispanic)
                    break;

                if (firstNameCount >= 2) //Hispanic has 2 names only!
                    break;

                //Handle: Juan Jose Rommel Augustine Hajoca Jr
                if (namePart.IsHispanic && isNotLastWordAndNextWordIsUpperLetter)
                    break;

                lastNameFound = namePart;
            }

            //For LastFirst make sure we pick up the right lastname. Ex: "Hadley Hecker Santiago Ali" the last name should be Santiago - not Ali
            if (parms.FirstNameIndex != null && parms.ParsedNameParts.Any(o => o.IsHispanic))
            {
                foreach (ParsedNamePart part in parms.ParsedNameParts.Where(o => o.Index > parms.FirstNameIndex.Value && o.IsFirstName))
                {
                    part.IsFirstName = false;
                }
            }
        }

        /// <summary>
        /// Double first names like Mary Ann from the name lists
        /// </summary>
        private bool ParseMultiWordFirstName(ParserParameters parms, List<ParsedNamePart> firstNameParts)
        {
            if (firstNameParts.Count < 2)
                return false;

            bool allFirstNamesAreTogether = firstNameParts[0].Index == firstNameParts[1].Index - 1;

            if (!allFirstNamesAreTogether)
                return false;

            string firstName = firstNameParts[0] + " " + firstNameParts[1];

            if (NameLists.MaleDoubleFirstNames.Contains(firstName.ToUpper()))
            {
                firstNameParts[0].IsDoubleFirstName = true;
                firstNameParts[1].IsDoubleFirstName = true;

                parms.ParseResult.FirstName = firstName;
                parms.ParseResult.IsMale = true;
                parms.FirstNameIndex = firstNameParts[1].Index;

                return true;
            }

            if (NameLists.FemaleDoubleFirstNames.Contains(firstName.ToUpper()))
            {
                firstNameParts[0].IsDoubleFirstName = true;
                firstNameParts[1].IsDoubleFirstName = true;

                parms.ParseResult.FirstName = firstName;
                parms.ParseResult.IsMale = false;
                parms.FirstNameIndex = firstNameParts[1].Index;

                return true;
            }

            return false;
        }
    }
}
