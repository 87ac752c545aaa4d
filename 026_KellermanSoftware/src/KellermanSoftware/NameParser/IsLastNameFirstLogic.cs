/*
 * Decides whether a parsed name is written last name first by running an ordered chain of checks
 * over the shared ParserParameters. The first check that fires settles the answer, and a name that
 * matches none is treated as first-last. IsLastNameFirst stores the parameters in _parms, which
 * the private checks read, so it must be the entry point. Many checks also rewrite IsFirstName,
 * IsLastName or FirstNameIndex on the parts as a side effect, so reordering the chain changes both
 * the result and the flags left on the parts.
 */
using System;
using System.Linq;

namespace KellermanSoftware.NameParser
{
    internal class IsLastNameFirstLogic
    {
        #region Fields

        /// <summary>
        /// Set at the start of each IsLastNameFirst call; the private checks read it instead of
        /// taking it as a parameter.
        /// </summary>
        private ParserParameters _parms;

        #endregion
        #region Methods
        public bool IsLastNameFirst(ParserParameters parms)
        {
            _parms = parms;

            // Explicit signals are tested before the word-list heuristics: a leading rank or
            // honorific, then a comma, then the caller's NameOrder. Because the comma test comes
            // first, a comma wins over NameOrder.FirstLast.
            if (RankOrHonorificIsFirstWord())
            {
                return false;
            }

            if (LastNameFirstNameWithComma())
            {
                return true;
            }

            if (FirstNameLastNameSpecified())
            {
                return false;
            }


            // Taken before any check has changed a flag, so it is the first part originally marked
            // as a first name. It is null when no part is marked, and then every list-based check
            // in the block below is skipped.
            ParsedNamePart firstFirstName = parms.ParsedNameParts.FirstOrDefault(o => o.IsFirstName);
            if (LastNameFirstNameSpecified(firstFirstName))
            {
                return true;
            }
            // From here on NameOrder can only be AutoDetect, because both explicit values have
            // already returned.
            if (IEEECitationFormat())
            {
                return false;
            }
            if (MiddleInitialIsLast())
            {
                return true;
            }


            if (firstFirstName != null)
            {
                // Only the word directly after the first first-name counts, and only if it is also
                // flagged as a first name. Otherwise it is null, and both CensusUsage comparisons
                // and NextWordCannotBeALastName then do nothing.
                ParsedNamePart nextWordAsFirstName = parms.ParsedNameParts.FirstOrDefault(o => o.Index == firstFirstName.Index + 1 && o.IsFirstName);

                if (TwoFirstNameWithFirstWordWithMoreWeight(firstFirstName, nextWordAsFirstName))
                {
                    return false;
                }

                if (FirstWordNotInLastNameList(firstFirstName))
                {
                    return false;
                }

                if (FirstWordHasMoreLastNameWeightThanLastWord(parms))
                {
                    return true;
                }

                if (NextWordCannotBeALastName(parms, nextWordAsFirstName, firstFirstName))
                {
                    return true;
                }

                if (TwoFirstNamesWithSecondWordWithMoreWeight(firstFirstName, nextWordAsFirstName))
                {
                    return true;
                }

                if (FirstWordIsAFirstName(firstFirstName))
                {
                    return false;
                }

                if (UnknownFirstName(firstFirstName))
                {
                    return false;
                }

                if (FirstNameComesLater(firstFirstName))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Needs at least three parts, none of them a single capital letter or a conjunction. After
        /// honorifics, nicknames, ranks and last-name prefixes are dropped, at least three words
        /// must remain. The first and third of those words must each be in LastNames and in some
        /// first-name list. The check then compares word 0 read as a last name plus word 2 read as
        /// a first name against the reverse. For example, 50 + 30 = 80 beats 10 + 20 = 30, so word
        /// 0 loses its first-name flag.
        /// </summary>
        private bool FirstWordHasMoreLastNameWeightThanLastWord(ParserParameters parms)
        {
            if (parms.ParsedNameParts.Count < 3)
            {
                return false;
            }

            if (
                parms.ParsedNameParts.Any(
                    o => o.IsUpperLetter || NameLists.Conjunctions.Contains(o.UpperText)))
            {
                return false;
            }

            var list =
                parms.ParsedNameParts.Where(
                    o => !o.IsHonorific && !o.IsNickName && !o.IsRank && !o.IsLastNamePrefix).ToList();

            if (list.Count < 3)
            {
                return false;
            }

            if (!NameLists.LastNames.ContainsKey(list[0].UpperText))
            {
                return false;
            }

            if (!NameLists.LastNames.ContainsKey(list[2].UpperText))
            {
                return false;
            }

            if (!NameLists.MaleNames.ContainsKey(list[2].UpperText) &&
                !NameLists.FemaleNames.ContainsKey(list[2].UpperText) &&
                !NameLists.UnisexNames.ContainsKey(list[2].UpperText))
            {
                return false;
            }

            if (!NameLists.MaleNames.ContainsKey(list[0].UpperText) &&
                !NameLists.FemaleNames.ContainsKey(list[0].UpperText) &&
                !NameLists.UnisexNames.ContainsKey(list[0].UpperText))
            {
                return false;
            }


            // The first-name weight comes from the first list that holds the word, checked male,
            // then female, then unisex, so a word found in several lists uses its male weight.
            long firstNameTotalWeight;
            if (NameLists.MaleNames.ContainsKey(list[0].UpperText))
            {
                firstNameTotalWeight = NameLists.MaleNames[list[0].UpperText];
            }

            else if (NameLists.FemaleNames.ContainsKey(list[0].UpperText))
            {
                firstNameTotalWeight = NameLists.FemaleNames[list[0].UpperText];
            }

            else
            {
                firstNameTotalWeight = NameLists.UnisexNames[list[0].UpperText];
            }



            long lastNameTotalWeight;
            if (NameLists.MaleNames.ContainsKey(list[2].UpperText))
            {
                lastNameTotalWeight = NameLists.MaleNames[list[2].UpperText];
            }
            else if (NameLists.FemaleNames.ContainsKey(list[2].UpperText))
            {
                lastNameTotalWeight = NameLists.FemaleNames[list[2].UpperText];
            }
            else
            {
                lastNameTotalWeight = NameLists.UnisexNames[list[2].UpperText];
            }

            if ((NameLists.LastNames[list[0].UpperText] + lastNameTotalWeight) > (NameLists.LastNames[list[2].UpperText] + firstNameTotalWeight))
            {
                list[0].IsFirstName = false;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Applies only when the first first-name is word 1. Word 0 and word 2 must both exist and
        /// must not be honorifics, ranks or conjunctions. Word 0 becomes the first name if word 2
        /// is a known last name that is not flagged as a first name. It also does so if word 2's
        /// last-name weight exceeds its male or female weight, in which case word 2 loses its
        /// first-name flag. A true result makes the caller answer first-last.
        /// </summary>
        private bool UnknownFirstName(ParsedNamePart firstFirstName)
        {
            if (firstFirstName.Index != 1) return false;
            
            ParsedNamePart firstWord = _parms.ParsedNameParts.FirstOrDefault(o => !o.IsHonorific && !o.IsRank && !NameLists.Conjunctions.Contains(o.UpperText));

            var firstNone =
                _parms.ParsedNameParts.FirstOrDefault(
                    o => o.Index == firstFirstName.Index - 1 && !o.IsHonorific && !o.IsRank && !NameLists.Conjunctions.Contains(o.UpperText));

            var secondNone =
                _parms.ParsedNameParts.FirstOrDefault(
                    o => o.Index == firstFirstName.Index + 1 && !o.IsHonorific && !o.IsRank && !NameLists.Conjunctions.Contains(o.UpperText));

            if (firstNone != null && firstWord != null && firstWord.Index < firstFirstName.Index && secondNone != null)
            {
                string uCaseFirstAlone = secondNone.UpperText;
            
                if (!secondNone.IsFirstName && NameLists.LastNames.ContainsKey(uCaseFirstAlone))
                {
                    firstNone.IsFirstName = true;
                    return true;   
                }
                if (NameLists.LastNames.ContainsKey(uCaseFirstAlone) &&
                    NameLists.MaleNames.ContainsKey(uCaseFirstAlone) &&
                    NameLists.LastNames[uCaseFirstAlone] > NameLists.MaleNames[uCaseFirstAlone])
                {
                    firstNone.IsFirstName = true;
                    secondNone.IsFirstName = false;
                    return true;
                }
                if (NameLists.LastNames.ContainsKey(uCaseFirstAlone) &&
                    NameLists.FemaleNames.ContainsKey(uCaseFirstAlone) &&
                    NameLists.LastNames[uCaseFirstAlone] > NameLists.FemaleNames[uCaseFirstAlone])
                {
                    firstNone.IsFirstName = true;
                    secondNone.IsFirstName = false;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Three or more parts ending in a single capital letter that is not a suffix are read as
        /// last-first with a trailing middle initial, and word 0 loses its first-name flag. Last()
        /// needs a non-empty list.
        /// </summary>
        private bool MiddleInitialIsLast()
        {
            int countOfParsedWords = _parms.ParsedNameParts.Count;
            ParsedNamePart lastWord = _parms.ParsedNameParts.Last();
            if (countOfParsedWords >= 3 && !lastWord.IsSuffix && lastWord.IsUpperLetter)
            {
                _parms.ParsedNameParts[0].IsFirstName = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when some ordinary word (not an honorific, rank, nickname or conjunction) comes
        /// before the first first-name. It runs last, so it only settles orders that the earlier
        /// checks left open.
        /// </summary>
        private bool FirstNameComesLater(ParsedNamePart firstFirstName)
        {
            ParsedNamePart firstNoneRankHonor =
                _parms.ParsedNameParts.FirstOrDefault(
                    part =>
                    !part.IsHonorific && !part.IsRank && !part.IsNickName &&
                    !NameLists.Conjunctions.Contains(part.UpperText));

            if (firstNoneRankHonor != null && firstNoneRankHonor.Index < firstFirstName.Index)
            {
                //name appears in wrong order or there is an unknown honorific (" no middle initials)
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the first word that is not an honorific, rank or conjunction is itself the
        /// first first-name. Unlike FirstNameComesLater, this check does not skip nicknames.
        /// </summary>
        private bool FirstWordIsAFirstName(ParsedNamePart firstFirstName)
        {
            ParsedNamePart firstNoneRankHonor =
                _parms.ParsedNameParts.FirstOrDefault(
                    part => !part.IsHonorific && !part.IsRank && !NameLists.Conjunctions.Contains(part.UpperText));

            if (firstNoneRankHonor != null && firstNoneRankHonor.Index == firstFirstName.Index)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts only core words, leaving out ranks, honorifics, suffixes and nicknames. The check
        /// applies when two adjacent first-name candidates form the whole core name or are followed
        /// by a trailing initial. If the first word has the higher CensusUsage, the next word
        /// becomes the last name and FirstNameIndex points at the first word. Equal usage satisfies
        /// neither this check nor its mirror.
        /// </summary>
        private bool TwoFirstNameWithFirstWordWithMoreWeight(ParsedNamePart firstFirstName, ParsedNamePart nextWordAsFirstName)
        {
            int countOfParsedWords =
                _parms.ParsedNameParts.Count(
                    o => !o.IsRank && !o.IsHonorific && !o.IsSuffix && !o.IsNickName);

            ParsedNamePart lastWord = _parms.ParsedNameParts.Last();
            bool lastPartIsInitial = (!lastWord.IsSuffix && lastWord.IsUpperLetter);

            if (nextWordAsFirstName != null &&
                (countOfParsedWords == 2 || lastPartIsInitial))
            {
                if (nextWordAsFirstName.CensusUsage < firstFirstName.CensusUsage)
                {
                    nextWordAsFirstName.IsFirstName = false;
                    nextWordAsFirstName.IsLastName = true;
                    _parms.FirstNameIndex = firstFirstName.Index;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Mirror of the check above for the case where the second word has the higher CensusUsage.
        /// The first word loses its first-name flag and FirstNameIndex moves to the second word, so
        /// the name is read as last-first.
        /// </summary>
        private bool TwoFirstNamesWithSecondWordWithMoreWeight(ParsedNamePart firstFirstName, ParsedNamePart nextWordAsFirstName)
        {
            int countOfParsedWords =
                _parms.ParsedNameParts.Count(
                    o => !o.IsRank && !o.IsHonorific && !o.IsSuffix && !o.IsNickName);

            ParsedNamePart lastWord = _parms.ParsedNameParts.Last();
            bool lastPartIsInitial = (!lastWord.IsSuffix && lastWord.IsUpperLetter);

            if (nextWordAsFirstName != null &&
                (countOfParsedWords == 2 || lastPartIsInitial))
            {
                if (nextWordAsFirstName.CensusUsage > firstFirstName.CensusUsage)
                {
                    firstFirstName.IsFirstName = false;
                    _parms.FirstNameIndex = nextWordAsFirstName.Index;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A first-name candidate at word 0 that never appears in LastNames can only be a given
        /// name, so the order is first-last.
        /// </summary>
        private bool FirstWordNotInLastNameList(ParsedNamePart firstFirstName)
        {
            if (firstFirstName.Index == 0 && !NameLists.LastNames.ContainsKey(firstFirstName.UpperText))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies when the word after the first first-name is not a known last name, and the last
        /// core word (skipping honorifics, nicknames, ranks and last-name prefixes) is not one
        /// either. Neither later word can then be the surname, so the first word is taken as the
        /// last name and the next word becomes the first name.
        /// </summary>
        private bool NextWordCannotBeALastName(ParserParameters parms, ParsedNamePart nextWordAsFirstName,
            ParsedNamePart firstFirstName)
        {
            if (nextWordAsFirstName != null && !NameLists.LastNames.ContainsKey(nextWordAsFirstName.UpperText))
            {
                ParsedNamePart lastWordNoneRankNoneHonor =
                    parms.ParsedNameParts.LastOrDefault(
                        o => !o.IsHonorific && !o.IsNickName && !o.IsRank && !o.IsLastNamePrefix);

                if (lastWordNoneRankNoneHonor != null && !NameLists.LastNames.ContainsKey(lastWordNoneRankNoneHonor.UpperText))
                {
                    firstFirstName.IsFirstName = false;
                    _parms.FirstNameIndex = nextWordAsFirstName.Index;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Any comma makes the order last-first unless the word right after the first comma is a
        /// suffix. A comma on the final word has no following word, so it also counts.
        /// </summary>
        private bool LastNameFirstNameWithComma()
        {
            ParsedNamePart firstWordThatEndsWithaComma =
                _parms.ParsedNameParts.FirstOrDefault(part => part.EndsWithComma);

            if (firstWordThatEndsWithaComma != null)
            {
                ParsedNamePart wordFollowingComma =
                 _parms.ParsedNameParts.FirstOrDefault(part => part.Index == firstWordThatEndsWithaComma.Index + 1);

                //Don't assign as last name first if there is a suffix after the comma
                if (wordFollowingComma == null || !wordFollowingComma.IsSuffix)
                {
                    return true;
                }
            }
            return false;
        }

        private bool FirstNameLastNameSpecified()
        {
            if (_parms.NameOrder == NameOrder.FirstLast)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Under LastFirst the leading word is cleared as a first-name candidate so it can be read
        /// as the surname. The result is true even when no first name was found.
        /// </summary>
        private bool LastNameFirstNameSpecified(ParsedNamePart firstFirstName)
        {
            if (_parms.NameOrder == NameOrder.LastFirst)
            {
                if (firstFirstName != null && firstFirstName.Index == 0)
                {
                    firstFirstName.IsFirstName = false;
                }
                return true;
            }
            return false;
        }
       
        /// <summary>
        /// Title or Rank as the first word means FirstName LastName
        /// </summary>
        /// <returns></returns>
        private bool RankOrHonorificIsFirstWord()
        {
            // An empty part list gives false.
            ParsedNamePart firstWord = _parms.ParsedNameParts.FirstOrDefault();
            if (firstWord != null)
            {
                if (firstWord.IsRank || firstWord.IsHonorific)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A first word that ends in a period and is not an honorific marks an initials-first
        /// citation form. The first word is forced to be a first name, and the last word loses its
        /// first-name flag.
        /// </summary>
        private bool IEEECitationFormat()
        {
            if (_parms.ParsedNameParts.Count >= 2 && !_parms.ParsedNameParts[0].IsHonorific &&
                _parms.ParsedNameParts[0].EndsWithPeriod)
            {
                _parms.ParsedNameParts[0].IsFirstName = true;
                _parms.ParsedNameParts.Last().IsFirstName = false;
                return true;
            }
            return false;
        }


        #endregion
    }
}
