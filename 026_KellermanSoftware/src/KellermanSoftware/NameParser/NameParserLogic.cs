namespace KellermanSoftware.NameParser
{
    using Licensing;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Parses a name
    /// </summary>
    public sealed class NameParserLogic
    {
        /// <summary>
        /// Logic for matching last names
        /// </summary>
        private LastNameLogic _lastNameLogic;

        /// <summary>
        /// Logic for matching first names
        /// </summary>
        private FirstNameLogic _firstNameLogic;

        /// <summary>
        /// Last names with multiple words
        /// </summary>
        public List<string> CustomMultiWordLastNames { get; set; }

        /// <summary>
        /// First names with multiple words
        /// </summary>
        public List<string> CustomMultiWordFirstNames { get; set; }

        /// <summary>
        /// Company suffixes
        /// </summary>
        public HashSet<string> CompanyIdentifiers
        {
            // This reads and writes NameLists.CompanyIdentifiers directly. It is the same set that
            // ParseNamePart and ParseCompanyName consult, so assigning it changes what every later
            // parse treats as a company word.
            get => NameLists.CompanyIdentifiers;
            set => NameLists.CompanyIdentifiers = value;
        }

        /// <summary>
        /// Process first names like mary anne johnson?
        /// Defaults to Mary Anne
        /// </summary>
        public bool ProcessMultiWordFirstNames { get; set; }

        /// <summary>
        /// Logic for matching roots
        /// </summary>
        private readonly NameMatchingLogic _nameMatchingLogic = new NameMatchingLogic();

        /// <summary>
        /// What strings represent a nickname?
        /// </summary>
        private readonly string[] _nickNameStart = { "(", "'", "\"", "“" };

        /// <summary>
        /// What strings represent a nickname?
        /// </summary>
        private readonly string[] _nickNameEnd = { ")", "'", "\"", "”" };

        /// <summary>
        /// Preprocessing on the name
        /// </summary>
        private readonly PreProcessLogic _preProcessLogic = new PreProcessLogic();

        /// <summary>
        /// Military rank parsing
        /// </summary>
        private readonly MilitaryRankLogic _militaryRankLogic = new MilitaryRankLogic();

        /// <summary>
        /// Married logic
        /// </summary>
        private MarriedLogic _marriedLogic = new MarriedLogic();

        /// <summary>
        /// Honorific logic
        /// </summary>
        private HonorificLogic _honorificLogic = new HonorificLogic();

        /// <summary>
        /// Extends the product trial
        /// </summary>
        /// <param name="trialExtensionCode">The trial extension code</param>
        public NameParserLogic(string trialExtensionCode)
        {
            // The trial is extended before any licence check. If the extension is refused,
            // construction fails before the check runs.
            var license = new LicensingLibrary(
                "NAMEP-V" + Assembly.GetExecutingAssembly().GetName().Version.Major,
                ".NET Name Parser",
                "https://vendor.example/products/name-parser",
                string.Empty,
                string.Empty);

            if (!license.ExtendTrial(trialExtensionCode))
            {
                throw new Exception(license.AdditionalInfo);
            }

            // A successful extension does not skip the normal check; it must still pass with empty
            // credentials.
            CheckLicense(string.Empty, string.Empty);

            Initialize();
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public NameParserLogic()
        {
            CheckLicense(string.Empty, string.Empty);

            Initialize();
        }

        /// <summary>
        /// Allows you to specify a license key and username
        /// </summary>
        /// <param name="userName">Your name</param>
        /// <param name="licenseKey">The license for the component</param>
        public NameParserLogic(string userName, string licenseKey)
        {
            CheckLicense(userName, licenseKey);

            Initialize();
        }

        /// <summary>
        /// This is reached only after the licence check, because a failed check throws out of the
        /// constructor first. The name logic objects receive this instance, so they are built here
        /// rather than in field initialisers.
        /// </summary>
        private void Initialize()
        {
            ProcessMultiWordFirstNames = true;
            _lastNameLogic = new LastNameLogic(this);
            _firstNameLogic = new FirstNameLogic(this);
        }


        private void CheckLicense(string userName, string licenseKey)
        {
            // The product code carries the executing assembly's major version, e.g. "NAMEP-V3" for
            // any 3.x build.
            var license = new LicensingLibrary(
                "NAMEP-V" + Assembly.GetExecutingAssembly().GetName().Version.Major,
                ".NET Name Parser",
                "https://vendor.example/products/name-parser",
                userName,
                licenseKey);

            if (!license.CheckLicense())
            {
                // Licence failures surface as a plain Exception whose message is the library's
                // AdditionalInfo.
                throw new Exception(license.AdditionalInfo);
            }
        }

        /// <summary>
        /// Parses a person's name
        /// </summary>
        /// <param name="name">The name to parse.  Combined first and last names</param>
        /// <param name="lastNameFirst">True if the last name appears first like: Smith, John and False when like: John Smith</param>
        /// <returns>The NameParts</returns>
        [Obsolete("Use ParseName(\"John Doe\",NameOrder.FirstLast)")]
        public NameParts ParseName(string name, bool lastNameFirst)
        {
            // The obsolete overload maps only to FirstLast or LastFirst and never reaches
            // AutoDetect.
            if (lastNameFirst)
            {
                return ParseName(name, NameOrder.LastFirst);
            }

            return ParseName(name, NameOrder.FirstLast);
        }

        /// <summary>
        /// Parses a person's name
        /// </summary>
        /// <param name="name">The name to parse.  Combined first and last names</param>
        /// <param name="order">The name order either first name first or last name first</param>
        /// <returns>The NameParts</returns>
        public NameParts ParseName(string name, NameOrder order)
        {
            //fail fast
            if (string.IsNullOrEmpty((name ?? string.Empty).Trim()))
            {
                // Whitespace-only input also throws ArgumentNullException, not just null.
                throw new ArgumentNullException("name");
            }

            //use parms to pass info around we keep the state here
            var parms = new ParserParameters(_nameMatchingLogic);
            parms.NameOrder = order;
            // The unpreprocessed text is kept so that company names can be rebuilt from it later.
            parms.OriginalName = name;

            //remove bad except for , since we look for it
            name = _preProcessLogic.Preprocess(name);

            //does the name start with military rank or honorific?
            _militaryRankLogic.ParseRankAndSplit(name, parms);

            //parse multi word nicknames into one part
            var nameParts = ParseMultiWordNicknames(parms);

            //set initial values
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
                //bos, jones       
                if (!parms.StartsWithRank.HasValue || !parms.StartsWithRank.Value)
                {
                    // In AutoDetect, a comma after the first word ("Bos, Jones") sets last-first
                    // only when the name does not start with a rank. Otherwise the default is left
                    // alone. This early value steers ParseNamePart's suffix rules.
                    parms.LastNameFirst = true;
                }
            }

            //determine if words in string are parts of a name
            ParseNameParts(parms, nameParts, order);

            //determine the spouse name and if married
            _marriedLogic.SetMarried(parms);

            //parse a company name
            if (ParseCompanyName(parms))
            {
                // A company result returns before any first, last, middle, suffix or spouse
                // parsing, so only the fields set so far are filled.
                return parms.ParseResult;
            }
 
            //determine order of parsed name parts
            var isLastNameFirstLogic = new IsLastNameFirstLogic();
            // This replaces the value set above. Every step below reads this final value, and the
            // order of those steps matters: ParseMiddleName runs last because it only takes parts
            // that no earlier step has flagged.
            parms.LastNameFirst = isLastNameFirstLogic.IsLastNameFirst(parms);

            //parse first name
            _firstNameLogic.ParseFirstName(parms);

            //determine the nickname
            ParseNickName(parms);

            //parse an honorific
            ParseHonorific(parms);

            //parse a suffix on the name
            ParseSuffix(parms);

            //parse the last name
            _lastNameLogic.ParseLastName(parms);

            //handle spouse names
            _marriedLogic.ParseSpouseName(parms);

            //parse the middle names
            ParseMiddleName(parms);

            return parms.ParseResult;
        }

        /// <summary>
        /// Parse multi word nicknames
        /// </summary>
        private List<string> ParseMultiWordNicknames(ParserParameters parms)
        {
            //clone
            var nameParts = parms.OriginalParts.ToList();
            // Words between an opening and closing nickname mark are joined with spaces into one
            // entry. For example, ["Austen", "\"Ben", "Lee\"", "King"] becomes ["Austen", "\"Ben
            // Lee\"", "King"].
            var strippedParts = new List<string>();
            string currentNickName = null;

            for (int i = 0; i < nameParts.Count; i++)
            {
                bool isLast = i == nameParts.Count - 1;
                string word = nameParts[i];

                // While a nickname is open, every word is appended until one ends with a closing
                // mark.
                if (!string.IsNullOrEmpty(currentNickName) && !_nickNameEnd.Any(o => word.EndsWith(o)))
                {
                    currentNickName += " " + word;
                }
                else if (!string.IsNullOrEmpty(currentNickName) && _nickNameEnd.Any(o => word.EndsWith(o)))
                {
                    currentNickName += " " + word;
                    strippedParts.Add(currentNickName);
                    currentNickName = null;
                }
                else if (!isLast && _nickNameStart.Any(o => word.StartsWith(o)) && !_nickNameEnd.Any(o => word.EndsWith(o)))
                {
                    // A word opens a nickname only if it is not the last word and does not also
                    // close it. A self-contained "(Ben)" stays a single word.
                    currentNickName = word;
                }
                else
                {
                    strippedParts.Add(word);
                }
            }

            // A nickname never closed is no nickname: its words go back as they were.
            if (!string.IsNullOrEmpty(currentNickName))
            {
                strippedParts.AddRange(currentNickName.Split(' '));
            }

            return strippedParts;
        }

        /// <summary>
        /// Checks to see if two NameParts represent the same name
        /// </summary>
        /// <param name="nameParts1">Name1</param>
        /// <param name="nameParts2">Name2</param>
        /// <returns>True if both names could represent the same name</returns>
        public bool NameMatch(NameParts nameParts1, NameParts nameParts2)
        {
            return _nameMatchingLogic.NameMatch(nameParts1, nameParts2);
        }

        /// <summary>
        /// Gets the root names
        /// </summary>
        public List<string> GetRootNames(NameParts nameParts1)
        {
            return _nameMatchingLogic.GetRootNames(nameParts1);
        }

        /// <summary>
        /// Populates the ParsedNameParts in parms
        /// Check that when only the first name appears:
        ///     Hermosillo
        ///     Mary
        /// </summary>
        private void ParseNameParts(ParserParameters parms, List<string> nameParts, NameOrder order)
        {
            // The list is rebuilt on every parse. ParseNamePart reads the entries already added
            // for earlier indexes, so parts must be added strictly in order.
            parms.ParsedNameParts = new List<ParsedNamePart>();

            var max = nameParts.Count;

            for (var i = 0; i < nameParts.Count; i++)
            {
                parms.ParsedNameParts.Add(ParseNamePart(parms, nameParts[i], i, max, order));
            }
        }

        /// <summary>
        /// Checks every word against several name dictionaries
        /// Check for case sensitive things like Mary, Johnson and where the name starts with Von in VonFrank
        /// </summary>
        private ParsedNamePart ParseNamePart(ParserParameters parms, string text, int partIndex, int max, NameOrder order)
        {
            bool isOnLastWord = partIndex == max - 1;
            // This assumes at least one original part. Non-empty input is guaranteed by the check
            // in ParseName.
            bool firstPartHasComma = parms.OriginalParts[0].EndsWith(",");
            // Dictionary lookups use the trimmed, uppercased text: "Dr." becomes "DR" and "jr."
            // becomes "JR".
            var upperText = text.Trim(new[] { '.' }).ToUpper();

            var parsedNamePart = new ParsedNamePart(text, partIndex);

            // A leading rank can only be part 0, and a trailing rank can only be the last part.
            // When StartsWithRank is null, no part is a rank.
            parsedNamePart.IsRank = (parms.StartsWithRank.HasValue && (
                                            (parms.StartsWithRank.Value && partIndex == 0) //John, Dr  || Jr for instance.
                                            || (!parms.StartsWithRank.Value && isOnLastWord) //what if course Dr is on the end
                                    ));

            if (parsedNamePart.IsRank)
            {
                return parsedNamePart;
            }

            // This is an exact comparison with the period-trimmed uppercase text. Identifiers must
            // be stored uppercase and without periods to match.
            parsedNamePart.IsCompanyIdentifier = NameLists.CompanyIdentifiers.Any(x => upperText.Equals(x));

            if (parsedNamePart.IsCompanyIdentifier)
            {
                return parsedNamePart;
            }

            // A word wrapped in start and end marks, including one merged by
            // ParseMultiWordNicknames, is only a nickname.
            if (_nickNameStart.Any(text.StartsWith) && _nickNameEnd.Any(text.EndsWith))
            {
                parsedNamePart.IsNickName = true;
                return parsedNamePart;
            }

            //Austen "Ben" L. King
            //Sometimes the nickname is in quotes as shown above and inhibits parsing
            if (isOnLastWord)
            {
                // The stray closing quote is trimmed only on the last word, and only for the
                // lookups below.
                upperText = upperText.TrimEnd('"');
            }

            //check for honorific and return if found
            if (partIndex == 0 && _honorificLogic.CheckHonorific(parms, parsedNamePart))
            {
                return parsedNamePart;
            }

            //check for jr
            if (HandleJr(upperText, parsedNamePart))
            {
                return parsedNamePart;
            }

            //check for hispanic names (which are different)
            if (!firstPartHasComma && _firstNameLogic.IsHispanicFirstName(parms, parsedNamePart))
            {
                return parsedNamePart;
            }

            //only for last first or auto detect
            bool mightBeFirstName = order == NameOrder.AutoDetect || order == NameOrder.LastFirst;

            bool isNotOnLastWord = partIndex < max - 1;
            // This reads the previous entry, which exists because parts are parsed in index order.
            bool isNameAfterInitial = partIndex > 0 && parms.ParsedNameParts[partIndex - 1].IsUpperLetter;
            // In a two-word name led by an honorific, the second word skips the first-name
            // dictionaries, so "Dr Mary" can leave Mary for the last name.
            bool isSecondPartOfNameAndFirstIsRankOrHonarific = parms.OriginalParts.Count == 2 &&
                                                               partIndex == 1 &&
                                                               parms.ParsedNameParts[0].IsHonorific;
            bool isPreviousPartFirstNameOrPrefix = partIndex > 0 && (parms.ParsedNameParts[partIndex - 1].IsFirstName || parms.ParsedNameParts[partIndex - 1].IsLastNamePrefix);

            //these cases:
            //mary van buren
            //jennifer mcdole
            if (!mightBeFirstName &&
                 isPreviousPartFirstNameOrPrefix &&
                 NameLists.LastNamePrefixes.Contains(upperText))
            {
                // Only in FirstLast order: a prefix right after a first name or another prefix
                // ("mary van buren") starts the last name.
                parsedNamePart.IsLastNamePrefix = true;
                return parsedNamePart;
            }


            //geraldo robardo herminsulo da silva
            if ((!isNameAfterInitial || mightBeFirstName) && (isNotOnLastWord || mightBeFirstName) && !isSecondPartOfNameAndFirstIsRankOrHonarific)
            {
                //mary van norman
                //geraldo robardo herminsulo da silva
                //jordan van norman
                //ruben de la rosa fernandez
                //De Leon, Javier is obviously last first
                //Mary Van Norman
                //Mary Van
                //Van Norman, Mary
                var prefixCheck = partIndex == 0 && max > 2;

                //Van Norman, Mary
                if (mightBeFirstName && prefixCheck && NameLists.LastNamePrefixes.Contains(upperText) && !new ParsedNamePart(parms.OriginalParts[1], 1).IsUpperLetter)
                {
                    // A leading prefix counts only with three or more parts and when the second
                    // word is not flagged IsUpperLetter.
                    parsedNamePart.IsLastNamePrefix = true;
                    return parsedNamePart;
                }

                //Van is a last prefix
                //Van Norman, Mary
                if (mightBeFirstName && partIndex > 0 && !parms.ParsedNameParts[partIndex - 1].IsRank && !parms.ParsedNameParts[partIndex - 1].IsHonorific && !parms.ParsedNameParts[partIndex - 1].EndsWithComma && NameLists.LastNamePrefixes.Contains(upperText))
                {
                    // A later prefix is rejected when the previous part is a rank or honorific, or
                    // ends with a comma.
                    parsedNamePart.IsLastNamePrefix = true;
                    return parsedNamePart;
                }

                //min five cases:
                //Mary
                //Mary Johnson
                //Mary K. Johnson
                //Mary E. K. Johnson
                //zeba de belle
                if (!CurrentOrAfterHasComma(parms, partIndex))
                {
                    // Words at or before the last comma never become first names here. The male
                    // list wins over the female list, and both win over the unisex list, for a
                    // name found in several.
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

            // This is false for part 0 itself, so only later parts see the first word's comma.
            bool firstPartEndsWithComma = partIndex > 0 && parms.ParsedNameParts[0].EndsWithComma;

            // The lookahead uses the raw next original word, uppercased.
            bool isOnConjunction = partIndex + 1 < parms.OriginalParts.Count &&
                        NameLists.Conjunctions.Contains(parms.OriginalParts[partIndex + 1].ToUpper());

            bool isAfterSuffix = partIndex > 0 && parms.ParsedNameParts[partIndex - 1].IsSuffix;

            // Only parts flagged so far are checked, so this considers earlier parts only.
            bool nameHasNoOtherSuffixes = !parms.ParsedNameParts.Any(o => o.IsSuffix);

            //Apt must only be a suffix if the names format is noted with a comma
            parsedNamePart.IsSuffix = (parms.LastNameFirst && isOnLastWord && !parsedNamePart.IsUpperLetter && NameLists.Suffixes.Any(x => upperText.Equals(x)))
                                     || ((!parms.LastNameFirst && (!isNameAfterInitial || firstPartEndsWithComma)) && isOnLastWord && NameLists.Suffixes.Any(x => upperText.Equals(x)))
                                     || (isAfterSuffix && NameLists.Suffixes.Any(x => upperText.Equals(x)))
                                     || (isOnConjunction && NameLists.Suffixes.Any(x => upperText.Equals(x)));

            // A suffix word qualifies in four cases: as the last word in last-first form when it
            // is not flagged IsUpperLetter; as the last word in first-last form unless it follows
            // an initial without a leading comma; after another suffix; or before a conjunction.
            if (parsedNamePart.IsSuffix)
            {
                //senior Could be a last name
                var case1 = isOnLastWord && parms.OriginalParts.Count == 2 && upperText == "SENIOR";
                // "SENIOR" as the last of two words ("John Senior"), or of three after an
                // honorific ("Dr John Senior"), is kept as a possible last name.
                var case2 = isOnLastWord && parms.OriginalParts.Count == 3 && parms.ParsedNameParts[0].IsHonorific && upperText == "SENIOR";

                // An accepted suffix survives only if it follows another suffix or no earlier part
                // is a suffix.
                var checkSenior = case1 || case2;

                //Aunt is keying on first name suffix, remove unless there are not other suffixes
                parsedNamePart.IsSuffix = !checkSenior && (isAfterSuffix || nameHasNoOtherSuffixes);
            }

            return parsedNamePart;
        }

        /// <summary>
        /// Checks to see if the part index has a comma from it or any words after it
        /// </summary>
        private bool CurrentOrAfterHasComma(ParserParameters parms, int partIndex)
        {
            bool hasComma = false;

            // Any comma from this word to the end counts; the scan does not stop at the first hit.
            for (int i = partIndex; i < parms.OriginalParts.Count; i++)
            {
                if (parms.OriginalParts[i].EndsWith(","))
                {
                    hasComma = true;
                }
            }

            return hasComma;
        }

        private bool HandleJr(string upperText, ParsedNamePart parsedNamePart)
        {
            // "Jr", "JR." and "jr" all match here, and skip the positional suffix rules applied to
            // other suffixes.
            if (upperText == "JR")
            {
                parsedNamePart.IsSuffix = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does the name appear to be a company (they have more logic in this area)
        /// </summary>
        private bool ParseCompanyName(ParserParameters parms)
        {
            string[] companyWordsThatCanBeALastName = { "SERVICE" };

            // A company identifier is ignored when the name starts with a rank ending in a period,
            // or with an honorific while some word is one that can also be a last name
            // ("SERVICE").
            bool firstRankAndPeriod = parms.ParsedNameParts.Count > 0 &&
                                        parms.ParsedNameParts[0].IsRank &&
                                        parms.ParsedNameParts[0].EndsWithPeriod;

            bool firstRankIsHonorificWithSingleWord = parms.ParsedNameParts.Count > 0 &&
                                        parms.ParsedNameParts[0].IsHonorific;

            bool containsRankWordWhichCantBeLastName = parms.ParsedNameParts.Any(o => companyWordsThatCanBeALastName.Contains(o.UpperText));

            if (!firstRankAndPeriod && !(firstRankIsHonorificWithSingleWord && containsRankWordWhichCantBeLastName))
            {
                var containsIdentifier = parms.ParsedNameParts.Any(part => part.IsCompanyIdentifier);

                if (containsIdentifier)
                {
                    // The company name is rebuilt from the original text, not the preprocessed
                    // one.
                    parms.ParseResult.CompanyName = _preProcessLogic.PreprocessCompany(parms.OriginalName);
                    return true;
                }
            }

            //Single military rank like Army
            if (parms.ParsedNameParts.Count == 1 && parms.ParsedNameParts[0].IsRank)
            {
                // A single rank part reading "THE" is treated as a company, and Rank is cleared so
                // only CompanyName remains.
                if (parms.ParsedNameParts[0].UpperText == "THE")
                {
                    parms.ParseResult.CompanyName = _preProcessLogic.PreprocessCompany(parms.OriginalName);
                    parms.ParseResult.Rank = null;
                    return true;
                }

                //check for rank within the rank (Central Army Group)
                var containsRankWord = parms.ParsedNameParts[0].UpperText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Any(o => NameLists.CompanyIdentifiers.Contains(o));

                // One part can hold several space-separated words. Any of them being a company
                // identifier makes the whole text a company, e.g. "Central Army Group".
                if (containsRankWord)
                {
                    parms.ParseResult.CompanyName = _preProcessLogic.PreprocessCompany(parms.OriginalName);
                    parms.ParseResult.Rank = null;
                    return true;
                }
            }

            return false;
        }

        private void ParseNickName(ParserParameters parms)
        {
            var nickName = parms.ParsedNameParts.FirstOrDefault(o => o.IsNickName);

            // The length must exceed 2 so that stripping the first and last characters leaves
            // text: "(Ben)" becomes "Ben", and "'Sammy_the_bull'" becomes "Sammy the bull". Only
            // the first nickname part is used.
            if (nickName != null && nickName.ToString().Length > 2)
            {
                //Strip out quotes, "Ben", and any underscores used in a multi part nickname, Sammy_the_bull
                parms.ParseResult.NickName = nickName.ToString().Substring(1, nickName.ToString().Length - 2).Replace("_", " ");
            }
        }

        private void ParseHonorific(ParserParameters parms)
        {
            if (parms.ParsedNameParts[0].IsHonorific)
            {
                parms.ParseResult.Honorific = parms.ParsedNameParts[0].ToString();
            }
        }

        /// <summary>
        /// Mary Jones Jr, Senior
        /// </summary>
        private void ParseSuffix(ParserParameters parms)
        {
            foreach (var parsedNamePart in parms.ParsedNameParts.Where(x => x.IsSuffix))
            {
                // Several suffixes are joined with single spaces in the order they appear.
                if (parms.ParseResult.Suffix == null)
                {
                    parms.ParseResult.Suffix = parsedNamePart.ToString();
                }
                else
                {
                    parms.ParseResult.Suffix += " " + parsedNamePart;
                }
            }
        }

        /// <summary>
        /// No middle name. There may be no middle name, most people only have a first and last name.
        /// If we set a middle name which is really a first name or blank on a person then will incorrectly match on name
        /// EG:
        /// Thomas Adams, Adams Thomas
        /// Thomas Adams, adms Thomas
        /// </summary>
        private void ParseMiddleName(ParserParameters parms)
        {
            //don't parse names with 2 or more hispanic first names
            if (parms.ParsedNameParts.Count(o => o.IsHispanic && o.IsFirstName) >= 2)
            {
                // With two or more Hispanic first names, neither the middle name nor the fallback
                // first name is set.
                return;
            }

            // Candidates are the parts no earlier step has claimed.
            var firstMiddleParts = parms.ParsedNameParts.Where(part =>
                                                                    !part.IsRank
                                                                    && !part.IsNickName
                                                                    && !part.IsHonorific
                                                                    && !part.IsLastNamePrefix
                                                                    && !part.IsLastName
                                                                    && !part.IsSuffix
                                                                    && !part.IsMarried
                                                                    && !part.IsDoubleFirstName
            );

            //If this is a married couple, then only parse the first married name for the middle
            if (parms.ParseResult.IsMarried)
            {
                //U.S. Sen. Mary D. Smith & Marty K. Smith and their daughter Meredith Smith
                //return "Mary" without this code since Meredith is also a first name
                var andPart = parms.ParsedNameParts.FirstOrDefault(part => part.IsMarried);

                //Get all the parts before the and - easy logic
                var partsBeforeAnd = firstMiddleParts.Where(part => part.Index < andPart.Index);

                // For couples, parts before the first IsMarried part are preferred, and those
                // after it are used only if there are none before.
                if (partsBeforeAnd.Count() > 0)
                {
                    firstMiddleParts = partsBeforeAnd;
                }
                else
                {
                    //Get all the parts after the and - hard logic
                    //eg: Bender and Elon Smith
                    //Bender is here a middle name
                    var partsAfterAnd = firstMiddleParts.Where(part => part.Index > andPart.Index);

                    if (partsAfterAnd.Count() > 0)
                    {
                        firstMiddleParts = partsAfterAnd;
                    }
                }
            }

            //In hispanic names like "de la cruz" the middle name appears before the first name
            //Hopefully the first name is already correct?  Yes it is because of ordering
            if (!parms.FirstNameIndex.HasValue)
            {
                var firstPart = firstMiddleParts.FirstOrDefault();

                if (firstPart == null)
                {
                    // When there are no candidates, the first and middle names both stay unset.
                    return;
                }

                parms.ParseResult.FirstName = firstPart.ToString();
                parms.FirstNameIndex = firstPart.Index;
            }

            foreach (var part in firstMiddleParts)
            {
                if (part.IsDoubleFirstName)
                {
                    continue;
                }

                // Candidates before the first name win. For candidates Ana(0), Maria(1, first) and
                // Luz(2), the middle name is "Ana". If the first name comes first, every later
                // candidate is appended.
                if (part.Index == parms.FirstNameIndex.Value) //skip first name
                {
                    if (!string.IsNullOrEmpty(parms.ParseResult.MiddleName))
                    {
                        break; //because we assigned it
                    }
                    continue;
                }

                //no logic for hyphenated names yet
                if (string.IsNullOrEmpty(parms.ParseResult.MiddleName))
                {
                    // Trailing periods are dropped and words are joined with spaces: "E." and "K."
                    // give "E K".
                    parms.ParseResult.MiddleName = part.ToString().TrimEnd('.');
                }
                else
                {
                    parms.ParseResult.MiddleName += " " + part.ToString().TrimEnd('.');
                }
            }
        }
    }
}
