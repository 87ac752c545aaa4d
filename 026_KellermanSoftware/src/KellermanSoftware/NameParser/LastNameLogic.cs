namespace KellermanSoftware.NameParser
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Logic for matching last names
    /// </summary>
    internal sealed class LastNameLogic
    {
        /// <summary>
        /// The parser whose settings (custom multi word last names) apply
        /// </summary>
        private readonly NameParserLogic _parser;

        public LastNameLogic(NameParserLogic parser)
        {
            _parser = parser;
        }

        /// <summary>
        /// Highly adaptable logic on determining the last name
        /// </summary>
        public void ParseLastName(ParserParameters parms)
        {
            if (parms.FirstNameIndex != null) //We found the first name
            {
                if (parms.LastNameFirst)
                {
                    ParseLastName(parms, parms.ParsedNameParts.Where(x => x.Index < parms.FirstNameIndex.Value)
                        .ToList());
                }
                else
                {
                    //Robert Michael Smith
                    ParseLastName(parms, parms.ParsedNameParts.Where(x => x.Index > parms.FirstNameIndex.Value)
                        .ToList());
                }
            }
            else
            {
                //Could not find first name, most likely just one name found (ex:  "Steve" was found, could be a last name of "Steve")
                ParseLastName(parms, parms.ParsedNameParts);
            }
        }

        /// <summary>
        /// Parses the last name including multiple words and prefixes
        /// </summary>
        private void ParseLastName(ParserParameters parms, List<ParsedNamePart> nameParts)
        {
            if (ParseCustomMultiWordLastNames(parms, nameParts))
                return;

            if (parms.ParsedNameParts.Any(o => o.IsHispanic) || WordBeforeFirstNameHasComma(parms))
            {
                ParseMultiWordLastName(parms, nameParts);
            }
            else
            {
                ParseNonHispanicLastName(parms, nameParts);
            }
        }

        /// <summary>
        /// Determines if this is a custom multiword last name like Perez De La Rosa. Parses it and sets the fields.
        /// </summary>
        /// <returns>True if one is found</returns>
        private bool ParseCustomMultiWordLastNames(ParserParameters parms, IEnumerable<ParsedNamePart> nameParts)
        {
            if (_parser.CustomMultiWordLastNames == null || _parser.CustomMultiWordLastNames.Count == 0)
                return false;

            nameParts = nameParts.Where(x => !x.IsHonorific && !x.IsSuffix);

            //Find multi word last name
            string textWithoutHonorific = "";
            foreach (ParsedNamePart part in nameParts)
            {
                if (!string.IsNullOrEmpty(textWithoutHonorific))
                    textWithoutHonorific += " ";
                textWithoutHonorific += part;
            }

            //Loop over each multi word last name
            foreach (string foundName in _parser.CustomMultiWordLastNames)
            {
                //Does the string contain the phrase?
                if (textWithoutHonorific.Contains(foundName))
                {
                    //Split into words and make them last names
                    string[] foundWords = foundName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (ParsedNamePart foundNamePart in nameParts)
                    {
                        if (foundWords.Contains(foundNamePart.ToString()))
                        {
                            foundNamePart.IsLastName = true;
                        }
                    }

                    parms.ParseResult.LastName = foundName;
                    return true;
                }
            }

            return false;
        }

        private bool WordBeforeFirstNameHasComma(ParserParameters parms)
        {
            if (parms.FirstNameIndex.HasValue)
            {
                if (parms.FirstNameIndex > 0)
                {
                    return parms.ParsedNameParts[parms.FirstNameIndex.Value - 1].EndsWithComma;
                }
            }
            return false;
        }

        private void ParseMultiWordLastName(ParserParameters parms, IEnumerable<ParsedNamePart> nameParts)
        {
            //A rank may stand at the end: John Smith USMC
            nameParts = nameParts.Where(x => !x.IsHonorific && !x.IsSuffix && !x.IsRank);
            foreach (ParsedNamePart namePart in nameParts)
            {
                bool isUpperLetter = namePart.IsUpperLetter;

                bool isFirstName = namePart.IsFirstName;
                bool previousWordIsFirstName = parms.ParsedNameParts.Any(o => o.IsFirstName && o.Index == namePart.Index - 1);
                if (!isUpperLetter && !(previousWordIsFirstName && isFirstName))
                {
                    namePart.IsLastName = true;
                    namePart.IsFirstName = false;

                    if (parms.ParseResult.LastName == null)
                    {
                        parms.ParseResult.LastName = namePart.ToString();
                    }
                    else
                    {
                        parms.ParseResult.LastName = parms.ParseResult.LastName + " " + namePart;
                    }
                }
            }
        }

        private void ParseNonHispanicLastName(ParserParameters parms, List<ParsedNamePart> nameParts)
        {
            //Doesn't count honorific, suffix or rank
            List<ParsedNamePart> nameWithoutHonorificAndSuffix = nameParts.Where(x => !x.IsHonorific && !x.IsSuffix && !x.IsRank).ToList();

            ParsedNamePart lastNamePrefixPart = nameWithoutHonorificAndSuffix.FirstOrDefault(x => x.IsLastNamePrefix);

            //Assume the last word is the last name - no prefixes or honorifics
            if (lastNamePrefixPart == null)
            {
                bool hasWordInMiddleAndMultipleWords = nameWithoutHonorificAndSuffix.Count() > 2 && nameWithoutHonorificAndSuffix[0].Index > 0 && nameWithoutHonorificAndSuffix[0].IsUpperLetter; //Fixes dealing with: FirstName M Middle LastName, FirstName_Middle LastName
                bool hasMarriedPartInName = nameWithoutHonorificAndSuffix.Any(o => o.IsMarried); //Fixes: Bill and Katie Chan, where Katie should not be a first name because it comes after a married part

                if (hasWordInMiddleAndMultipleWords && !hasMarriedPartInName)
                {
                    ParseMultiWordLastName(parms, nameWithoutHonorificAndSuffix);
                    return;
                }

                ParsedNamePart lastPart = parms.LastNameFirst ? nameWithoutHonorificAndSuffix.FirstOrDefault() : nameWithoutHonorificAndSuffix.LastOrDefault();
                if (lastPart != null)
                {
                    parms.ParseResult.LastName = lastPart.ToString();
                    lastPart.IsLastName = true;
                    return; //Multiple word last names are handled by the last name prefix so we are done!
                }

                if (nameParts.Count == 1)
                {
                    nameParts[0].IsSuffix = false;
                    nameParts[0].IsLastName = true;
                    parms.ParseResult.LastName = nameParts[0].ToString();
                    return;
                }
            }
            else if (lastNamePrefixPart == nameWithoutHonorificAndSuffix.First() ||
              nameParts.Any(part => part.Index == lastNamePrefixPart.Index + 1 && part.IsLastNamePrefix) || !parms.LastNameFirst)
            {
                //The first word is the last name prefix - move forward!
                //Or Multiple last name prefixes exist
                //Or Last name is last
                ParseLastName(parms, nameWithoutHonorificAndSuffix, lastNamePrefixPart, true);
            }
            else
            {
                //The last word could be the last name prefix - move backward!
                //Criteria:  Last name is first
                ParseLastName(parms, nameWithoutHonorificAndSuffix, lastNamePrefixPart, false);
            }
        }

        private void ParseLastName(ParserParameters parms, IEnumerable<ParsedNamePart> nameParts, ParsedNamePart lastNamePrefixPart, bool moveForward)
        {
            parms.ParseResult.LastName = lastNamePrefixPart.ToString();

            IEnumerable<ParsedNamePart> parts = nameParts.Where(part => part.Index > lastNamePrefixPart.Index);
            if (!moveForward)
                parts = nameParts.Where(part => part.Index < lastNamePrefixPart.Index).Reverse();

            foreach (ParsedNamePart nextPart in parts)
            {
                parms.ParseResult.LastName += " " + nextPart;

                if (!nextPart.IsLastNamePrefix)
                {
                    nextPart.IsLastName = true;
                    break;
                }
            }
        }
    }
}
