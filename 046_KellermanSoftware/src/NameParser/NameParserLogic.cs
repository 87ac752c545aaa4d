using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using KellermanSoftware.Licensing;

namespace KellermanSoftware.NameParser
{
    /// <summary>
    /// Thread-safe parser of a persons name.
    /// </summary>
    public sealed class NameParserLogic
    {
        private readonly NameMatchingLogic _nameMatchingLogic = new NameMatchingLogic();
        private readonly string[] _nickNameStart = new[] { "(", "'", "\"", "“" };
        private readonly string[] _nickNameEnd = new[] { ")", "'", "\"", "”" };

        /// <summary>
        /// Additional Last Names to compare like "Da Silva" that use more than one word for a last name.
        /// Initialize this before you call the parser.
        /// </summary>
        public List<string> CustomMultiWordLastNames { get; set; }
        /// <summary>
        /// Additional First Names to compare ("Ana Rosa", "Ana Paula", etc). that you do not include in your default supplemental names.dat file.
        /// </summary>
        public List<string> CustomMultiWordFirstNames { get; set; }

        public NameParserLogic(string trialExtensionCode)
        {
            var major = GetType().GetTypeInfo().Assembly.GetName().Version.Major;

            var licensing = new LicensingLibrary($"NAMEP-V{major}", ".NET Name Parser",
                   "www.KellermanSoftware.example", string.Empty, string.Empty);

            bool ok = licensing.ExtendTrial(trialExtensionCode);

            if (!ok)
                throw new Exception(licensing.AdditionalInfo);

            CheckLicense(string.Empty, string.Empty);

            Initialize();
        }

        /// <summary>
        /// Creates a new instance in Trial Mode
        /// </summary>
        public NameParserLogic()
        {
            CheckLicense(String.Empty, String.Empty);
            Initialize();
        }

        /// <summary>
        /// Creates a new instance using a retail or Non-Distributable license
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="licenseKey"></param>
        public NameParserLogic(string userName, string licenseKey)
        {
            CheckLicense(userName, licenseKey);
            Initialize();
        }

        /// <summary>
        /// Perform any needed initialization
        /// </summary>
        private void Initialize()
        {
        }

        /// <summary>
        /// Verifies the license key, throws an exception on failure
        /// </summary>
        private void CheckLicense(string userName, string licenseKey)
        {
            var major = GetType().GetTypeInfo().Assembly.GetName().Version.Major;

            var licensing = new LicensingLibrary($"NAMEP-V{major}", ".NET Name Parser",
                "www.KellermanSoftware.example", userName, licenseKey);

            bool ok = licensing.CheckLicense();

            if (!ok)
                throw new Exception(licensing.AdditionalInfo);
        }

        /// <summary>
        /// Parses a name
        /// </summary>
        /// <param name="name"></param>
        /// <param name="lastNameFirst"></param>
        /// <returns></returns>
        [Obsolete("Use ParseName(\"John Doe\",NameOrder.FirstLast)")]
        public NameParts ParseName(string name, bool lastNameFirst)
        {
            if (lastNameFirst)
            {
                return ParseName(name, NameOrder.LastFirst);
            }

            return ParseName(name, NameOrder.FirstLast);
        }

        /// <summary>
        /// Parses a name
        /// </summary>
        /// <param name="name"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public NameParts ParseName(string name, NameOrder order)
        {
            // Input is checked only for null or empty; a string of spaces passes here and yields
            // no parts, so indexing part zero later fails.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            ParserParameters parms = new ParserParameters { NameOrder = order };
            name = TrimAttn(name);

            //Most HR systems send data formatted as "doe, john a. dr."
            List<string> nameParts = new List<string>();

            //Extract rank out of the front so the comma won't confuse parsing
            ParseRankAndSplit(name, parms, nameParts);

            //Handles single words by combining them into multi-word nicknames
            List<string> multiWordNickNames = ParseMultiWordNicknames(parms); 

            if (order == NameOrder.FirstLast)
            {
                parms.LastNameFirst = false;
            }
            else if (order == NameOrder.LastFirst)
            {
                parms.LastNameFirst = true;
            }
            else if (parms.OriginalParts.Count > 0 && parms.OriginalParts[0].EndsWith(","))
            {
                parms.LastNameFirst = true;
            }

            //Parses each individual name part
            ParseNameParts(parms, multiWordNickNames, order);

            SetMarried(parms);

            // A company name returns early with only Rank and CompanyName possibly set; no first,
            // last or other part is filled in.
            if (ParseCompanyName(parms))
                return parms.ParseResult;

            IsLastNameFirstLogic logic = new IsLastNameFirstLogic();
            parms.LastNameFirst = logic.IsLastNameFirst(parms);

            // The order of these steps matters: the first name sets FirstNameIndex, which
            // last-name parsing splits around, and middle-name parsing runs last to pick up every
            // part not yet claimed.
            ParseFirstName(parms);

            ParseNickName(parms);

            ParseHonorific(parms);

            ParseSuffix(parms);

            ParseLastName(parms);

            ParseSpouseName(parms);

            ParseMiddleName(parms);

            parms.ParseResult.RootName = _nameMatchingLogic.GetRootName(parms.ParseResult);

            return parms.ParseResult;
        }

        /// <summary>
        /// Parses Multi  Word Nicknames
        /// </summary>
        /// <param name="parms"></param>
        private List<string> ParseMultiWordNicknames(ParserParameters parms)
        {
            //Combines nick names that start and end with a _nickNameStart and _nickNameEnd character into a single word
            //before _nickNameStart is (michael) jr
            List<string> originalNameParts = parms.OriginalParts.ToList();
            List<string> multiWordNickNames = new List<string>();
            string multiWordNickName = null;

            foreach (string word in originalNameParts)
            {
                // While a nickname is open, every word is appended until one ends with a closing
                // mark; if none ever closes, the gathered words are dropped and never reach the
                // output list.
                if (!string.IsNullOrEmpty(multiWordNickName) && !_nickNameEnd.Any(o => word.EndsWith(o)))
                {
                    //We need to add another word that is part of a nickname
                    multiWordNickName = multiWordNickName + " " + word;
                }
                else if (!string.IsNullOrEmpty(multiWordNickName) && _nickNameEnd.Any(o => word.EndsWith(o)))
                {
                    //We found the end of our multi word nickname
                    multiWordNickName = multiWordNickName + " " + word;
                    // The joined words form one part from here on, so "(Big Mike)" is a single
                    // nickname part with a space inside it.
                    multiWordNickNames.Add(multiWordNickName);
                    multiWordNickName = null;
                }
                else if (_nickNameStart.Any(o => word.StartsWith(o)) && !_nickNameEnd.Any(o => word.EndsWith(o)))
                {
                    //We found the start of a nickname
                    multiWordNickName = word;
                }
                else
                {
                    multiWordNickNames.Add(word);
                }
            }

            return multiWordNickNames;
        }

        /// <summary>
        /// Parses the rank and splits the name parts
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parms"></param>
        /// <param name="nameParts"></param>
        private void ParseRankAndSplit(string name, ParserParameters parms, List<string> nameParts)
        {
            string rank = GetRank(name);
            if (!string.IsNullOrEmpty(rank))
            {
                parms.ParseResult.Rank = rank;
                nameParts.Add(rank);
                // The rank is stored as its own first part and the remainder is split after
                // skipping the rank plus one delimiter character, so "CAPT. John Doe" yields
                // "CAPT.", "John", "Doe".
                nameParts.AddRange(name.Substring(rank.Length + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }
            else
            {
                nameParts.AddRange(name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }

            parms.OriginalParts = nameParts;
        }

        /// <summary>
        /// HR systems sometimes prefix with ATTN: or ATTN.
        /// </summary>
        /// <param name="name">John Doe or ATTN. John Doe</param>
        /// <returns>John Doe</returns>
        private string TrimAttn(string name)
        {
            if (name.StartsWith("ATTN:") || name.StartsWith("ATTN."))
            {
                // Five characters cover "ATTN" plus the ':' or '.' delimiter; the trim also drops
                // the space that follows, so "ATTN: John Doe" becomes "John Doe".
                name = name.Substring(5).Trim();
            }
            return name;
        }

        private string GetRank(string name)
        {
            string testName = name.ToUpper();

            //try to match the longest strings first.  Example: CAPT GEN would match CAPT first
            foreach (string rank in NameLists.Ranks)
            {
                if (testName.StartsWith(rank + " ") || testName.StartsWith(rank + "."))
                {
                    //Return the original that has accentuatations
                    return name.Substring(0, (rank.Length + 1)).Trim();
                }
            }

            return null;
        }

        /// <summary>
        /// Compares if two name part results are the same person based on first,last, middle initial and rootname
        /// </summary>
        /// <param name="nameParts1"></param>
        /// <param name="nameParts2"></param>
        /// <returns></returns>
        public bool NameMatch(NameParts nameParts1, NameParts nameParts2)
        {
            return _nameMatchingLogic.NameMatch(nameParts1, nameParts2);
        }

        /// <summary>
        /// Parses the name parts, sets the names and order
        /// </summary>
        /// <param name="parms"></param>
        /// <param name="nameParts"></param>
        /// <param name="order"></param>
        private void ParseNameParts(ParserParameters parms, List<string> nameParts, NameOrder order)
        {
            parms.ParsedNameParts = new List<ParsedNamePart>();
            // max is the count of grouped parts, while code reading OriginalParts by index uses
            // the ungrouped list; the two can diverge once a multi-word nickname was merged.
            int max = nameParts.Count;

            for (int partIndex = 0; partIndex < nameParts.Count; partIndex++)
            {
                parms.ParsedNameParts.Add(ParseNamePart(parms, nameParts[partIndex], partIndex, max, order));
            }
        }

        /// <summary>
        /// Set the IsMarried flag if this is a joint name
        /// </summary>
        /// <param name="parms"></param>
        private void SetMarried(ParserParameters parms)
        {
            // A conjunction counts as a marriage marker only when some first name or honorific
            // exists; otherwise "Smith and Jones" stays a company identifier and is parsed as a
            // company.
            if (parms.ParsedNameParts.Any(x => x.IsFirstName || x.IsHonorific))
            {
                for (int x = 0; x < parms.ParsedNameParts.Count; x++)
                {
                    if (parms.ParsedNameParts[x].IsCompanyIdentifier && NameLists.Conjunctions.Contains(parms.ParsedNameParts[x].ToString().ToUpper()))
                    {
                        parms.ParsedNameParts[x].IsCompanyIdentifier = false;
                        parms.ParsedNameParts[x].IsMarried = true;
                        // A conjunction as the last word is flagged as married, but there is no
                        // following part to test as an honorific.
                        if (x >= parms.ParsedNameParts.Count - 1) break;
                        // Only the word right after the first conjunction is tested as the
                        // spouse's honorific, as in "Mr and Mrs Smith".
                        CheckHonorific(parms, parms.ParsedNameParts[x + 1]);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Determines if someone has an honorific like Mr or Ms and sets the gender if possible
        /// </summary>
        /// <param name="parms">Parse result</param>
        /// <param name="parsedNamePart">Name part</param>
        /// <returns></returns>
        private bool CheckHonorific(ParserParameters parms, ParsedNamePart parsedNamePart)
        {
            string name = parsedNamePart.ToString();

            //Check for honorific names like Dr for neutral gender
            parsedNamePart.IsHonorific =
                NameLists.NeutralHonorifics.Any(x => name.Trim('.').ToUpper().Equals(x));

            //If this is an honorific we are done
            if (parsedNamePart.IsHonorific)
                return true;

            //Check for female honorific names
            parsedNamePart.IsHonorific =
                NameLists.FemaleHonorifics.Any(x => name.Trim('.').ToUpper().Equals(x));

            //If this is an honorific we are done
            if (parsedNamePart.IsHonorific)
            {
                parsedNamePart.IsMaleName = false;

                // The first gendered honorific fixes IsMale; in "Mr and Mrs" the later "Mrs" marks
                // only its own part, not the overall result.
                if (!parms.ParseResult.IsMale.HasValue) //No "dude honorifics"
                    parms.ParseResult.IsMale = false;

                return true;
            }

            //Check for male honorific names
            parsedNamePart.IsHonorific =
                NameLists.MaleHonorifics.Any(x => name.Trim('.').ToUpper().Equals(x));

            //If this is an honorific we are done
            if (parsedNamePart.IsHonorific)
            {
                parsedNamePart.IsMaleName = true;

                if (!parms.ParseResult.IsMale.HasValue)
                    parms.ParseResult.IsMale = true;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Parses a single name part. Sets the flags like honorific, suffix, etc
        /// </summary>
        /// <param name="parms"></param>
        /// <param name="text"></param>
        /// <param name="partIndex"></param>
        /// <param name="max"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        private ParsedNamePart ParseNamePart(ParserParameters parms, string text, int partIndex, int max, NameOrder order)
        {
            // A leading part ending in a comma marks "Last, First" input even when the order was
            // given explicitly; it only decides whether the Hispanic first-name check may run on
            // part zero.
            bool nameWasLastNameFirst = parms.OriginalParts[0].EndsWith(",");

            string upperText = text.Trim('.').ToUpper();
            ParsedNamePart parsedNamePart = new ParsedNamePart(text, partIndex);

            // A rank can only be part zero, since ParseRankAndSplit places it there.
            if (partIndex == 0 && NameLists.Ranks.Any(x => upperText.Equals(x)))
            {
                //Rank would never be a suffix
                parsedNamePart.IsRank = true;
                return parsedNamePart;
            }

            //Check company names
            parsedNamePart.IsCompanyIdentifier =
                NameLists.CompanyIdentifiers.Any(x => upperText.Equals(x));

            // Company identifiers are checked before nicknames, honorifics and first names, so a
            // company word is never read as part of a person's name.
            if (parsedNamePart.IsCompanyIdentifier)
                return parsedNamePart;

            //Check for names clued by ()
            if (_nickNameStart.Any(o => text.StartsWith(o)) && _nickNameEnd.Any(o => text.EndsWith(o)))
            {
                parsedNamePart.IsNickName = true;
                return parsedNamePart;
            }

            //Check for honorific names like Mr
            //Honorifics should only be the first name
            if (partIndex == 0 && CheckHonorific(parms, parsedNamePart))
                return parsedNamePart;

            //Exception for Jr
            if (HandleJr(upperText, parsedNamePart)) return parsedNamePart;

            // In "Last, First" input part zero is the surname, so it is not offered to the
            // Hispanic first-name check.
            if (partIndex > 0 || !nameWasLastNameFirst)
            {
                //Hispanic first names can have 3 words & // need to come before suffix so suffix doesn't take the second name
                if (IsHispanicFirstName(parms, parsedNamePart))
                    return parsedNamePart;
            }

            //Only look for first names at the beginning for now, unless order is specified as LastFirst
            //Robert Michael Smith
            bool isNotLastName = partIndex < max - 1;
            // AutoDetect is treated like LastFirst here, so in auto mode any word may be taken as
            // a first name, not only the leading ones.
            bool orderIsLastFirst = order == NameOrder.AutoDetect || order == NameOrder.LastFirst;

            //Accounts for middle intial like "John G McDonald"
            bool previousPartIsUpperLetter = partIndex > 0 && parms.ParsedNameParts[partIndex - 1].IsUpperLetter;

            //Handles an honorific followed by a single name
            bool isNameAndHonorificOnly = parms.OriginalParts.Count == 2 && partIndex == 1 && parms.ParsedNameParts[0].IsHonorific;

            // With FirstLast order the final word is never a first name, and a word after an
            // initial is not either, so "John G McDonald" keeps McDonald as the surname.
            if ((!previousPartIsUpperLetter || orderIsLastFirst) && (isNotLastName || orderIsLastFirst) && !isNameAndHonorificOnly)
            {
                if ((orderIsLastFirst || partIndex > 0) && NameLists.LastNamePrefixes.Contains(upperText))
                {
                    parsedNamePart.IsLastNamePrefix = true;
                    return parsedNamePart;
                }

                //Messed up the name number.  Last name is first but no comma present
                bool lastNameIsFirst = CurrentOrAfterHasComma(parms, partIndex);

                if (!lastNameIsFirst)
                {
                    // Male is checked before female and then unisex, so a name found in more than
                    // one list is classed by the first list it appears in.
                    if (NameLists.MaleNames.ContainsKey(upperText))
                    {
                        parsedNamePart.IsMaleName = true;
                        parsedNamePart.IsFirstName = true;
                        parsedNamePart.CensusUsage = NameLists.MaleNames[upperText];
                        return parsedNamePart;
                    }

                    if (NameLists.FemaleNames.ContainsKey(upperText))
                    {
                        parsedNamePart.IsFemaleName = true;
                        parsedNamePart.IsFirstName = true;
                        parsedNamePart.CensusUsage = NameLists.FemaleNames[upperText];
                        return parsedNamePart;
                    }

                    if (NameLists.UnisexNames.ContainsKey(upperText))
                    {
                        parsedNamePart.IsFirstName = true;
                        parsedNamePart.CensusUsage = NameLists.UnisexNames[upperText];
                        return parsedNamePart;
                    }
                }
            }

            // This tests part zero, not the previous part, for a trailing comma, as in "Lewis, Ray
            // Jr".
            bool hasPriorWordAndEndsWithComma = partIndex > 0 && parms.ParsedNameParts[0].EndsWithComma;
            bool isLastWord = partIndex == max - 1;
            // A suffix followed by "&" or "AND" is kept, as in "Martin Luther King, Jr & Coretta
            // King".
            bool hasConjunctionNext = partIndex + 1 < parms.OriginalParts.Count && (parms.OriginalParts[partIndex + 1] == "&" || parms.OriginalParts[partIndex + 1].ToUpper() == "AND");
            bool hasPriorPartSuffix = isNotLastName && partIndex > 0 && parms.ParsedNameParts[partIndex - 1].IsSuffix;

            //Check the suffix before the last name, Example:.  Ray Lewis, Jr."
            parsedNamePart.IsSuffix =
                (parms.LastNameFirst && isLastWord && NameLists.Suffixes.Any(x => upperText.Equals(x)))
                || ((!parms.LastNameFirst && (!previousPartIsUpperLetter || hasPriorWordAndEndsWithComma)) && isLastWord
                && NameLists.Suffixes.Any(x => upperText.Equals(x)))

                //Only support 1 level of suffixes.
                || (hasPriorPartSuffix && NameLists.Suffixes.Any(x => upperText.Equals(x)))

                //Support Martin Luther King, Jr & William Harrison "Will" Gates, Jr
                || (hasConjunctionNext && NameLists.Suffixes.Any(x => upperText.Equals(x)));

            return parsedNamePart;
        }

        private bool CurrentOrAfterHasComma(ParserParameters parms, int partIndex)
        {
            bool result = false;
            // The loop scans to the end of the list instead of stopping at the first comma; the
            // result is the same, only the work differs.
            for (int x = partIndex; x < parms.OriginalParts.Count; x++)
            {
                if (parms.OriginalParts[x].EndsWith(","))
                    result = true;
            }
            return result;
        }

        /// <summary>
        /// Parses Jr so it's not thought to be a name
        /// </summary>
        private bool HandleJr(string upperText, ParsedNamePart parsedNamePart)
        {
            if (upperText == "JR")
            {
                parsedNamePart.IsSuffix = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if this name is a Hispanic male or female name.  Sets the flags.
        /// </summary>
        /// <param name="parms"></param>
        /// <param name="parsedNamePart"></param>
        /// <returns></returns>
        private bool IsHispanicFirstName(ParserParameters parms, ParsedNamePart parsedNamePart)
        {
            // At most two Hispanic first names are accepted; a third matching word falls through
            // to the normal checks.
            bool alreadyHaveTwoNames = parms.ParsedNameParts.Count(o => o.IsHispanic && o.IsFirstName) >= 2;
            if (alreadyHaveTwoNames)
                return false;

            if (parms.ParsedNameParts.Count > 0)
            {
                // A non-Hispanic first name just before this word blocks the Hispanic check, so
                // Hispanic first names are only taken as a run.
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

        /// <summary>
        /// Checks and parses a company name
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        private bool ParseCompanyName(ParserParameters parms)
        {
            string[] companyWordsThatCanBeALastName = new string[] { "service" };
            // An honorific together with a word such as "service" is read as a surname, so "Mr
            // Service" is parsed as a person.
            bool containsHonorfic = parms.ParsedNameParts.Count > 0 && parms.ParsedNameParts[0].IsHonorific;
            bool containsWordThatSoundsLikeNonIntuitiveLastName = parms.OriginalParts.Any(o => companyWordsThatCanBeALastName.Contains(o.ToLower()));

            if (!(containsHonorfic && containsWordThatSoundsLikeNonIntuitiveLastName))
            {
                //Must be a company if it has a company name
                if (parms.ParsedNameParts.Any(part => part.IsCompanyIdentifier))
                {
                    parms.ParseResult.CompanyName = string.Join(" ",
                        parms.OriginalParts.Select(part => part).ToArray());

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Parses the nickname
        /// </summary>
        /// <param name="parms"></param>
        private void ParseNickName(ParserParameters parms)
        {
            ParsedNamePart nickNamePart = parms.ParsedNameParts.FirstOrDefault(o => o.IsNickName);
            if (nickNamePart != null)
            {
                // Cuts the first and last characters, the opening and closing marks, and turns
                // underscores into spaces; "(Bill)" gives "Bill".
                parms.ParseResult.NickName = nickNamePart.ToString().Substring(1, nickNamePart.ToString().Length - 2).Replace("_", " ");
            }
        }

        /// <summary>
        /// Parses the first name including multiple words and naming conventions
        /// Only captures the First two names if Hispanic. Hispanic has 3 parts. First, Middle, Last
        /// </summary>
        /// <param name="parms"></param>
        private void ParseFirstName(ParserParameters parms)
        {
            // Custom multi-word first names win over the built-in double-name lists, which win
            // over single-word parsing.
            if (ParseCustomMultiWordFirstName(parms))
                return;

            List<ParsedNamePart> firstNameParts = parms.ParsedNameParts.Where(x => !x.IsLastNamePrefix && x.IsFirstName && !x.IsHonorific)
                .ToList();

            if (ParseMultiWordFirstName(parms, firstNameParts))
                return;

            DefaultFirstNameParsing(parms, firstNameParts);
        }

        private bool ParseCustomMultiWordFirstName(ParserParameters parms)
        {
            if (CustomMultiWordFirstNames == null || CustomMultiWordFirstNames.Count == 0)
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
            foreach (string foundName in CustomMultiWordFirstNames)
            {
                //Does the string contain the phrase?
                if (textWithoutHonorific.Contains(foundName))
                {
                    //Split into words and make them first names
                    string[] foundWords = foundName.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (ParsedNamePart foundNamePart in parts)
                    {
                        // Every part that equals any word of the phrase is marked, wherever it
                        // appears; FirstNameIndex ends on the last part marked.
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

                //Handle case where first names are not together
                //For example > First names cannot be not together"Juan Jose Rommel Augustine Hajoca Jr" but can be "John Marc Smith Jr"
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

                // Gender comes from the first accepted first name unless an honorific set it
                // earlier.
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
                // Hispanic words after the chosen first name lose their first-name flag, so
                // last-name parsing can claim them.
                foreach (ParsedNamePart part in parms.ParsedNameParts.Where(o => o.Index > parms.FirstNameIndex.Value && o.IsFirstName))
                {
                    part.IsFirstName = false;
                }
            }
        }

        private bool ParseMultiWordFirstName(ParserParameters parms, List<ParsedNamePart> firstNameParts)
        {
            if (firstNameParts.Count < 2)
                return false;

            // Only the first two candidate parts are tried, and only when they are next to each
            // other, as in "Mary Ann".
            bool allFirstNamesAreTogether = firstNameParts[0].Index == firstNameParts[1].Index - 1;

            if (!allFirstNamesAreTogether)
                return false;

            string firstName = firstNameParts[0] + " " + firstNameParts[1];

            if (NameLists.MaleDoubleFirstNames.ContainsKey(firstName.ToUpper()))
            {
                firstNameParts[0].IsDoubleFirstName = true;
                firstNameParts[1].IsDoubleFirstName = true;

                parms.ParseResult.FirstName = firstName;
                // A double first name sets the gender outright, replacing any earlier value,
                // including one set by an honorific.
                parms.ParseResult.IsMale = true;
                parms.FirstNameIndex = firstNameParts[1].Index;

                return true;
            }

            if (NameLists.FemaleDoubleFirstNames.ContainsKey(firstName.ToUpper()))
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

        /// <summary>
        /// Parses the honorific
        /// </summary>
        /// <param name="parms"></param>
        private void ParseHonorific(ParserParameters parms)
        {
            // Index zero is safe here because an empty parse already failed at the input check; a
            // rank in part zero means no honorific is recorded.
            if (parms.ParsedNameParts[0].IsHonorific)
                parms.ParseResult.Honorific = parms.ParsedNameParts[0].ToString();
        }

        /// <summary>
        /// Parses the spouse name if it exists
        /// </summary>
        /// <param name="parms"></param>
        private void ParseSpouseName(ParserParameters parms)
        {
            ParsedNamePart andPart = parms.ParsedNameParts.FirstOrDefault(part => part.IsMarried);
            if (andPart != null)
            {
                parms.ParseResult.IsMarried = true;

                // An honorific after the conjunction gives the spouse's gender; the spouse's first
                // name is then not looked for.
                ParsedNamePart honourificAfterNamePart = parms.ParsedNameParts.Where(x => !x.IsLastNamePrefix).Where(x => x.IsHonorific).Where(x => x.Index > andPart.Index)
                    .FirstOrDefault();

                if (honourificAfterNamePart != null)
                {
                    parms.ParseResult.SpouseIsMale = honourificAfterNamePart.IsMaleName;
                }
                else
                {
                    ParsedNamePart spouseFirstNamePart = parms.ParsedNameParts.Where(x => !x.IsLastNamePrefix).Where(x => x.IsFirstName).Where(x => !x.IsHonorific).Where(x => x.Index > andPart.Index)
                        .FirstOrDefault();

                    if (spouseFirstNamePart != null)
                    {
                        parms.ParseResult.SpouseIsMale = spouseFirstNamePart.IsMaleName;
                        parms.ParseResult.SpouseFirstName = spouseFirstNamePart.ToString();

                        // The spouse's middle name is the next later first name or single-letter
                        // part; it can be the shared surname's initial when nothing else matches.
                        ParsedNamePart spouseMiddleNamePart = parms.ParsedNameParts.Where(x => x.Index > spouseFirstNamePart.Index).Where(x => x.IsFirstName || x.ToString().Length == 1).FirstOrDefault();
                        if (spouseMiddleNamePart != null)
                        {
                            parms.ParseResult.SpouseMiddleName = spouseMiddleNamePart.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses the suffix
        /// </summary>
        /// <param name="parms"></param>
        private void ParseSuffix(ParserParameters parms)
        {
            foreach (ParsedNamePart part in parms.ParsedNameParts.Where(x => x.IsSuffix))
            {
                if (parms.ParseResult.Suffix == null)
                {
                    parms.ParseResult.Suffix = part.ToString();
                }
                else
                {
                    // Several suffixes are joined in order with spaces, as in "Jr PhD".
                    parms.ParseResult.Suffix += " " + part;
                }
            }
        }

        /// <summary>
        /// Highly adaptable logic on determining the last name
        /// </summary>
        /// <param name="parms"></param>
        private void ParseLastName(ParserParameters parms)
        {
            // The last name is looked for before the first name in LastFirst order and after it
            // otherwise; with no first name found, every part is a candidate.
            if (parms.FirstNameIndex != null) //We found the first name
            {
                //Default parsing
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
        /// <param name="parms"></param>
        /// <param name="nameParts"></param>
        private void ParseLastName(ParserParameters parms, List<ParsedNamePart> nameParts)
        {
            if (ParseCustomMultiWordLastNames(parms, nameParts))
                return;

            // Hispanic names and "Last, First" input with the comma just before the first name
            // take every remaining word as the surname, as in "Rodriguez Soto".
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
            if (CustomMultiWordLastNames == null || CustomMultiWordLastNames.Count == 0)
                return false;

            // The filter runs lazily; the part flags being tested are not changed within this
            // method, so running it twice gives the same parts.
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
            foreach (string foundName in CustomMultiWordLastNames)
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
            nameParts = nameParts.Where(x => !x.IsHonorific && !x.IsSuffix);
            foreach (ParsedNamePart namePart in nameParts)
            {
                bool isUpperLetter = namePart.IsUpperLetter;

                bool isFirstName = namePart.IsFirstName;
                bool previousWordIsFirstName = parms.ParsedNameParts.Any(o => o.IsFirstName && o.Index == namePart.Index - 1);
                // Initials are skipped, and a first name right after another first name is left
                // alone.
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
            //Doesn't count honorific or suffix
            List<ParsedNamePart> nameWithoutHonorificAndSuffix = nameParts.Where(x => !x.IsHonorific && !x.IsSuffix).ToList();

            ParsedNamePart lastNamePrefixPart = nameWithoutHonorificAndSuffix.FirstOrDefault(x => x.IsLastNamePrefix);

            //Assume the last word is the last name - no prefixes or honorifics
            if (lastNamePrefixPart == null)
            {
                // Covers "First M Middle Last": when the candidates start with an initial after
                // the first name and number more than two, all of them except the initial join the
                // surname.
                bool hasWordInMiddleAndMultipleWords = nameWithoutHonorificAndSuffix.Count() > 2 && nameWithoutHonorificAndSuffix[0].Index > 0 && nameWithoutHonorificAndSuffix[0].IsUpperLetter; //Fixes dealing with: FirstName M Middle LastName, FirstName_Middle LastName
                bool hasMarriedPartInName = nameWithoutHonorificAndSuffix.Any(o => o.IsMarried); //Fixes: Bill and Katie Chan, where Katie should not be a first name because it comes after a married part

                if (hasWordInMiddleAndMultipleWords && !hasMarriedPartInName)
                {
                    ParseMultiWordLastName(parms, nameWithoutHonorificAndSuffix);
                    return;
                }

                // With no prefix the surname is a single word: the first candidate for LastFirst,
                // else the last.
                ParsedNamePart lastPart = parms.LastNameFirst ? nameWithoutHonorificAndSuffix.FirstOrDefault() : nameWithoutHonorificAndSuffix.LastOrDefault();
                if (lastPart != null)
                {
                    parms.ParseResult.LastName = lastPart.ToString();
                    lastPart.IsLastName = true;
                    return; //Multiple word last names are handled by the last name prefix so we are done!
                }

                // Reached only when every candidate was an honorific or suffix; a lone part such
                // as "Jr" is then taken back as the surname.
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

            // ReSharper disable ReplaceWithSingleAssignment.False
            IEnumerable<ParsedNamePart> parts = nameParts.Where(part => part.Index > lastNamePrefixPart.Index);
            if (!moveForward)
                parts = nameParts.Where(part => part.Index < lastNamePrefixPart.Index).Reverse();
            // ReSharper restore ReplaceWithSingleAssignment.False

            foreach (ParsedNamePart nextPart in parts)
            {
                // Prefixes keep getting added until the first word that is not a prefix, which
                // ends the surname: "Van Der Berg".
                parms.ParseResult.LastName += " " + nextPart;

                if (!nextPart.IsLastNamePrefix)
                {
                    nextPart.IsLastName = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Parses the middle name including multiple words
        /// </summary>
        /// <param name="parms"></param>
        private void ParseMiddleName(ParserParameters parms)
        {
            //Middle name must always be 2 or less words for Hispanic
            //Fixes: Juan Rommel Augustine Hajoca
            if (parms.ParsedNameParts.Count(o => o.IsHispanic && o.IsFirstName) >= 2)
                return;

            IEnumerable<ParsedNamePart> middleParts = parms.ParsedNameParts.Where(part => !part.IsRank && !part.IsHonorific
                && !part.IsLastNamePrefix && !part.IsLastName && !part.IsSuffix && !part.IsMarried);

            //Joint names: use the parts before the conjunction, else the parts after it
            if (parms.ParseResult.IsMarried)
            {
                var andPart = parms.ParsedNameParts.FirstOrDefault(part => part.IsMarried);
                IEnumerable<ParsedNamePart> before = middleParts.Where(part => part.Index < andPart.Index);
                // Joint names take the middle-name candidates before the conjunction, and
                // otherwise the ones after it.
                if (before.Count() > 0)
                {
                    middleParts = before;
                }
                else
                {
                    IEnumerable<ParsedNamePart> after = middleParts.Where(part => part.Index > andPart.Index);
                    if (after.Count() > 0)
                    {
                        middleParts = after;
                    }
                }
            }

            //If the first name was not computed above then the first name is a middle name
            if (parms.FirstNameIndex == null)
            {
                ParsedNamePart firstFirstNamePart = middleParts.FirstOrDefault();

                if (firstFirstNamePart == null)
                    return;

                parms.ParseResult.FirstName = firstFirstNamePart.ToString();
                parms.FirstNameIndex = firstFirstNamePart.Index;
            }

            foreach (ParsedNamePart namePart in middleParts)
            {
                if (!namePart.IsDoubleFirstName)
                {
                    if (namePart.Index == parms.FirstNameIndex.Value)
                    {
                        // Stops at the first-name part once a middle name has been collected, so
                        // words after a later repeat are not added.
                        if (!string.IsNullOrEmpty(parms.ParseResult.MiddleName))
                            break; //Early nickname exit
                    }
                    else if (string.IsNullOrEmpty(parms.ParseResult.MiddleName))
                    {
                        // Trailing periods are dropped, so "A." is stored as "A".
                        parms.ParseResult.MiddleName = namePart.ToString().TrimEnd(new char[] { '.' });
                    }
                    else
                    {
                        parms.ParseResult.MiddleName = parms.ParseResult.MiddleName + " " + namePart.ToString().TrimEnd(new char[] { '.' });
                    }
                }
            }
        }
    }
}
