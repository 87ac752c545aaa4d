/*
 * Checks how NameParserLogic splits free-text names into NameParts: honorific, first, middle and
 * last names, suffix, nickname, spouse, military rank and company, plus order detection and name
 * matching. Most tests share the default parser field; tests that change multi-word or company
 * settings build their own parser, and the company list change is undone in a finally block. Blank
 * or null input is expected to throw rather than return empty parts.
 */
using System;
using System.Collections.Generic;
using KellermanSoftware.NameParser;
using Xunit;

namespace Tests.NameParser
{
    // One class: CompanyIdentifiers is a static list, so its tests must not run beside the others.
    public class NameParserLogicTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test method gets a fresh
        /// parser.
        /// </summary>
        private readonly NameParserLogic _parser = new NameParserLogic();

        [Fact]
        public void ParsesHonorificFirstMiddleLastAndSuffix()
        {
            // Periods are stripped from the honorific, the middle initial and the suffix, so
            // "Dr.", "Q." and "Jr." come back as "Dr", "Q" and "Jr".
            NameParts parts = _parser.ParseName("Dr. John Q. Public Jr.", NameOrder.AutoDetect);

            Assert.Equal("Dr", parts.Honorific);
            Assert.Equal("John", parts.FirstName);
            Assert.Equal("Q", parts.MiddleName);
            Assert.Equal("Public", parts.LastName);
            Assert.Equal("Jr", parts.Suffix);
            Assert.True(parts.IsMale);
            Assert.Null(parts.CompanyName);
        }

        [Fact]
        public void ParsesNickNameAndLastFirstWithComma()
        {
            NameParts nick = _parser.ParseName("Robert (Bob) Smith", NameOrder.FirstLast);
            Assert.Equal("Robert", nick.FirstName);
            Assert.Equal("Bob", nick.NickName);
            Assert.Equal("Smith", nick.LastName);
            // a nickname never closed keeps its words
            Assert.Equal("Smith", _parser.ParseName("Robert (Bob Smith", NameOrder.FirstLast).LastName);

#pragma warning disable 618
            // Warning 618 is the obsolete-member warning; this overload takes a bool in place of
            // NameOrder.
            NameParts lastFirst = _parser.ParseName("Public, John Q.", true);
#pragma warning restore 618
            Assert.Equal("John", lastFirst.FirstName);
            Assert.Equal("Q", lastFirst.MiddleName);
            Assert.Equal("Public", lastFirst.LastName);
        }

        [Fact]
        public void ParsesCouplesWithSpouse()
        {
            // An "and" between two first names sets IsMarried, puts the second first name on the
            // spouse and gives the shared last name to the main person, with no middle name left
            // over.
            NameParts couple = _parser.ParseName("John and Mary Smith", NameOrder.FirstLast);
            Assert.True(couple.IsMarried);
            Assert.Equal("John", couple.FirstName);
            Assert.Equal("Smith", couple.LastName);
            Assert.Equal("Mary", couple.SpouseFirstName);
            Assert.False(couple.SpouseIsMale);
            Assert.Null(couple.MiddleName);

            // With two honorifics, the first is kept as Honorific, and each person gets the sex of
            // their own honorific.
            NameParts honorifics = _parser.ParseName("Mr and Mrs John Smith", NameOrder.FirstLast);
            Assert.Equal("Mr", honorifics.Honorific);
            Assert.True(honorifics.IsMale);
            Assert.False(honorifics.SpouseIsMale);
        }

        [Fact]
        public void CompanyWordsMakeACompanyUnlessAPersonIsNamed()
        {
            // The whole input is kept as the company name, and no person fields are filled.
            NameParts company = _parser.ParseName("Acme Widgets Inc", NameOrder.AutoDetect);
            Assert.Equal("Acme Widgets Inc", company.CompanyName);
            Assert.Null(company.FirstName);
            Assert.Null(company.LastName);

            // "and" without any first name stays a company word
            Assert.Equal("Smith and Jones", _parser.ParseName("Smith and Jones", NameOrder.AutoDetect).CompanyName);
            // an honorific with "Service" reads Service as a last name
            NameParts person = _parser.ParseName("Mr Service", NameOrder.AutoDetect);
            Assert.Null(person.CompanyName);
            Assert.Equal("Service", person.LastName);
        }

        [Fact]
        public void MilitaryRankAtStartOrEndUnlessItIsAName()
        {
            NameParts leading = _parser.ParseName("Capt. John Smith", NameOrder.AutoDetect);
            // Unlike an honorific, the rank keeps its trailing period.
            Assert.Equal("Capt.", leading.Rank);
            Assert.Equal("John", leading.FirstName);
            Assert.Equal("Smith", leading.LastName);

            // A rank at the end is taken off before the last name is chosen, so the last name is
            // Smith, not USMC.
            NameParts trailing = _parser.ParseName("John Smith USMC", NameOrder.AutoDetect);
            Assert.Equal("USMC", trailing.Rank);
            Assert.Equal("Smith", trailing.LastName);

            // A word that could be a rank is kept as the last name when it follows a first name.
            NameParts lastName = _parser.ParseName("John Major", NameOrder.AutoDetect);
            Assert.Null(lastName.Rank);
            Assert.Equal("Major", lastName.LastName);

            // A rank word standing alone becomes the company name, and Rank stays null.
            NameParts rankOnly = _parser.ParseName("Army", NameOrder.AutoDetect);
            Assert.Equal("Army", rankOnly.CompanyName);
            Assert.Null(rankOnly.Rank);
        }

        [Fact]
        public void AutoDetectFindsLastNameFirst()
        {
            // In AutoDetect, "Smith John" and "John Smith" give the same first and last names, so
            // the order is judged from the words, not from their positions.
            NameParts swapped = _parser.ParseName("Smith John", NameOrder.AutoDetect);
            Assert.Equal("John", swapped.FirstName);
            Assert.Equal("Smith", swapped.LastName);

            NameParts plain = _parser.ParseName("John Smith", NameOrder.AutoDetect);
            Assert.Equal("John", plain.FirstName);
            Assert.Equal("Smith", plain.LastName);

            // a comma wins over the order asked for
            NameParts comma = _parser.ParseName("Smith, John", NameOrder.FirstLast);
            Assert.Equal("John", comma.FirstName);
            Assert.Equal("Smith", comma.LastName);
        }

        [Fact]
        public void DoubleAndHispanicFirstNamesAndPrefixes()
        {
            Assert.Equal("Mary Ann", _parser.ParseName("Mary Ann Jones", NameOrder.FirstLast).FirstName);

            // "Juan Carlos" is taken as one first name, and the "de la" prefix stays with the last
            // name.
            NameParts hispanic = _parser.ParseName("Juan Carlos de la Cruz", NameOrder.FirstLast);
            Assert.Equal("Juan Carlos", hispanic.FirstName);
            Assert.Equal("de la Cruz", hispanic.LastName);

            // With multi-word first names turned off, the second word of "Mary Ann" falls to
            // MiddleName.
            var single = new NameParserLogic { ProcessMultiWordFirstNames = false };
            NameParts notDouble = single.ParseName("Mary Ann Jones", NameOrder.FirstLast);
            Assert.Equal("Mary", notDouble.FirstName);
            Assert.Equal("Ann", notDouble.MiddleName);
        }

        [Fact]
        public void MatchesNamesByRootAndSound()
        {
            NameParts bob = _parser.ParseName("Bob Smith", NameOrder.FirstLast);
            NameParts robert = _parser.ParseName("Robert Smith", NameOrder.FirstLast);
            // Bob and Robert share the root ROBERT and have the same last name, so they match.
            Assert.True(_parser.NameMatch(bob, robert));
            // Root names come back upper-case, and the same list can be read from RootNames on the
            // parts.
            Assert.Equal(new List<string> { "ROBERT" }, _parser.GetRootNames(bob));
            Assert.Equal(new List<string> { "ROBERT" }, bob.RootNames);

            // no shared root, same Soundex
            Assert.True(_parser.NameMatch(_parser.ParseName("Jon Doe", NameOrder.FirstLast), _parser.ParseName("John Doe", NameOrder.FirstLast)));
            // Bob and Mary share neither a root nor a sound, so even the same last name gives no
            // match.
            Assert.False(_parser.NameMatch(bob, _parser.ParseName("Mary Smith", NameOrder.FirstLast)));
            // a shared root or sound is no match when the last names differ
            Assert.False(_parser.NameMatch(bob, _parser.ParseName("Robert Jones", NameOrder.FirstLast)));
            Assert.False(_parser.NameMatch(_parser.ParseName("Jon Doe", NameOrder.FirstLast), _parser.ParseName("John Roe", NameOrder.FirstLast)));
            // a first name on one side only never matches
            Assert.False(_parser.NameMatch(bob, new NameParts { LastName = "Smith" }));
            // no first names, or initials too short for Soundex, are no match
            Assert.False(_parser.NameMatch(new NameParts { LastName = "Smith" }, new NameParts { LastName = "Jones" }));
            Assert.False(_parser.NameMatch(_parser.ParseName("J Smith", NameOrder.FirstLast), _parser.ParseName("K Smith", NameOrder.FirstLast)));
        }

        [Fact]
        public void CustomMultiWordNamesAndCompanyIdentifiers()
        {
            var parser = new NameParserLogic
            {
                CustomMultiWordLastNames = new List<string> { "Da Silva" },
                CustomMultiWordFirstNames = new List<string> { "Ana Paula" }
            };
            // Both custom lists apply together, so the four words split two and two, with no
            // middle name left.
            NameParts parts = parser.ParseName("Ana Paula Da Silva", NameOrder.FirstLast);
            Assert.Equal("Ana Paula", parts.FirstName);
            Assert.Equal("Da Silva", parts.LastName);
            Assert.Null(parts.MiddleName);

            HashSet<string> original = parser.CompanyIdentifiers;
            try
            {
                // The set is copied before WIDGETS is added, so original stays intact for the
                // restore in finally, which runs even if the assertion fails.
                parser.CompanyIdentifiers = new HashSet<string>(original) { "WIDGETS" };
                Assert.Equal("Acme Widgets", parser.ParseName("Acme Widgets", NameOrder.AutoDetect).CompanyName);
            }
            finally
            {
                parser.CompanyIdentifiers = original;
            }
            // After the restore, the same input is no longer read as a company.
            Assert.Null(parser.ParseName("Acme Widgets", NameOrder.AutoDetect).CompanyName);
        }

        [Fact]
        public void EmptyOrBlankNameIsRefused()
        {
            // A blank or whitespace-only string throws ArgumentNullException, just as null does.
            Assert.Throws<ArgumentNullException>(() => _parser.ParseName("", NameOrder.AutoDetect));
            Assert.Throws<ArgumentNullException>(() => _parser.ParseName("   ", NameOrder.FirstLast));
            Assert.Throws<ArgumentNullException>(() => _parser.ParseName(null, NameOrder.LastFirst));
        }
    }
}
