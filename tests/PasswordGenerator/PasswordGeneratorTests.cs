/*
 * Checks the password generator against its configuration. Generated passwords in each word style
 * must meet the rule counts and pass ValidPassword. Numbers and special characters must land at
 * the requested positions, and the rule text must read as expected. Bad settings must raise
 * PasswordConfigException. Each test changes Config on its own generator in place and calls
 * ResetConfiguration between cases to return to the defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TortaliaSoftware.NetPasswordGenerator;
using Xunit;

namespace Tests.PasswordGenerator
{
    // One class: PasswordConfig.Words is static, so the custom-word test must not run beside the others.
    public class PasswordGeneratorTests
    {
        private readonly TortaliaSoftware.NetPasswordGenerator.PasswordGenerator _generator = new TortaliaSoftware.NetPasswordGenerator.PasswordGenerator();

        /// <summary>
        /// Checks each rule the config states. Length and digit count must fall within their
        /// ranges, and special characters are counted only from ValidSpecialCharacters. The upper
        /// and lower minimums must be met, and no character may fall outside letters, digits and
        /// the allowed specials.
        /// </summary>
        private static void AssertMeetsRules(PasswordConfig config, string password)
        {
            Assert.InRange(password.Length, config.MinLength, config.MaxLength);
            Assert.InRange(password.Count(char.IsDigit), config.MinNumbers, config.MaxNumbers);
            Assert.InRange(password.Count(c => config.ValidSpecialCharacters.Contains(c)), config.MinSpecialCharacters, config.MaxSpecialCharacters);
            Assert.True(password.Count(char.IsUpper) >= config.MinUpperLetter, password);
            Assert.True(password.Count(char.IsLower) >= config.MinLowerLetter, password);
            Assert.True(password.All(c => char.IsLetterOrDigit(c) || config.ValidSpecialCharacters.Contains(c)), password);
        }

        [Theory]
        [InlineData(WordStyle.PopularWords)]
        [InlineData(WordStyle.ReadableNonsense)]
        [InlineData(WordStyle.Unreadable)]
        public void GeneratesPasswordsThatMeetTheDefaultRules(WordStyle style)
        {
            _generator.Config.WordStyle = style;
            // There are 100 tries per style because each generation is random; a failing assertion
            // shows the password.
            for (int i = 0; i < 100; i++)
            {
                string password = _generator.Generate();
                AssertMeetsRules(_generator.Config, password);
                Assert.True(_generator.ValidPassword(password), password);
            }
        }

        [Theory]
        [InlineData(WordStyle.PopularWords)]
        [InlineData(WordStyle.ReadableNonsense)]
        [InlineData(WordStyle.Unreadable)]
        public void GeneratesValidPasswordsUnderTightRules(WordStyle style)
        {
            // {16,16} forces an exact length and {8,10} a short range. ResetConfiguration runs
            // first so one case's limits do not carry into the next.
            foreach (int[] lengths in new[] { new[] { 16, 16 }, new[] { 8, 10 } })
            {
                _generator.ResetConfiguration();
                _generator.Config.WordStyle = style;
                _generator.Config.MinLength = lengths[0];
                _generator.Config.MaxLength = lengths[1];
                for (int i = 0; i < 300; i++)
                {
                    string password = _generator.Generate();
                    Assert.True(_generator.ValidPassword(password), password);
                }
            }

            // one word of 3 to 8 letters: not the longest words only
            _generator.ResetConfiguration();
            _generator.Config.WordStyle = style;
            _generator.Config.MinWords = _generator.Config.MaxWords = 1;
            _generator.Config.MinLength = 6;
            _generator.Config.MaxLength = 11;
            // With one word in 6 to 11 characters, the letter count must vary over 50 tries. That
            // shows words shorter than the longest that fit are picked as well.
            Assert.True(Enumerable.Range(0, 50).Select(i => _generator.Generate().Count(char.IsLetter)).Distinct().Count() > 1);
        }

        [Fact]
        public void PlacesNumbersAndSpecialCharactersWhereAsked()
        {
            PasswordConfig config = _generator.Config;
            config.NumberPosition = Position.Left;
            config.SpecialCharacterPosition = Position.Right;
            config.ValidSpecialCharacters = PasswordConfig.ActiveDirectorySpecialCharacters;
            config.MinSpecialCharacters = 2;
            config.MaxSpecialCharacters = 2;
            for (int i = 0; i < 50; i++)
            {
                string password = _generator.Generate();
                AssertMeetsRules(config, password);
                // Left puts the default two numbers first.
                Assert.True(char.IsDigit(password[0]) && char.IsDigit(password[1]), password);
                // Right: no special character before the length reaches MinLength less the reserved characters
                int firstSpecial = password.IndexOfAny(PasswordConfig.ActiveDirectorySpecialCharacters.ToCharArray());
                // The default MinLength of 15, less 2 numbers and 2 specials, is 11, so the first
                // special may not appear before index 11.
                Assert.True(firstSpecial >= config.MinLength - 2 - 2, password);
            }

            _generator.ResetConfiguration();
            // Center keeps digits off both ends of the password.
            _generator.Config.NumberPosition = Position.Center;
            for (int i = 0; i < 50; i++)
            {
                string password = _generator.Generate();
                Assert.False(char.IsDigit(password[0]), password);
                Assert.False(char.IsDigit(password[password.Length - 1]), password);
            }
        }

        [Fact]
        public void DescribesTheRulesInWords()
        {
            // The defaults read as 15 to 20 characters, one upper, one lower, two numbers and one
            // special from the default list.
            Assert.Equal("Passwords should be between 15 and 20 characters in length. They should consist of  at least 1 upper case letter, " +
                         "at least 1 lower case letter, at least 2 numbers, and at least 1 special character in this list @!$%+/=~",
                _generator.GetPasswordMessage());

            // Equal minimum and maximum switch the wording to "exactly", and a count above 1 makes
            // "letters" plural. Rules with a minimum of 0 drop out of the sentence.
            PasswordConfig config = _generator.Config;
            config.MinLength = 12;
            config.MaxLength = 12;
            config.MinUpperLetter = 2;
            config.MinNumbers = 0;
            config.MinSpecialCharacters = 0;
            Assert.Equal("Passwords should be exactly 12 characters in length They should consist of  at least 2 upper case letters, and at least 1 lower case letter",
                _generator.GetPasswordMessage());
        }

        [Fact]
        public void ValidatesPasswordsAgainstTheRules()
        {
            // "Apple12!Orangex" has 15 characters, two digits, one allowed special and both cases,
            // so it just meets the defaults. Each string below breaks one rule.
            Assert.True(_generator.ValidPassword("Apple12!Orangex"));
            Assert.False(_generator.ValidPassword(""));
            Assert.False(_generator.ValidPassword("Ap12!e"));                    // too short
            Assert.False(_generator.ValidPassword("Apple12!Orange-and-more-x"));   // too long
            Assert.False(_generator.ValidPassword("Apple1!Orangexy"));           // one number
            Assert.False(_generator.ValidPassword("Apple12#Orangex"));           // # is not a valid special character
            Assert.False(_generator.ValidPassword("apple12!orangex"));           // no upper case
            Assert.False(_generator.ValidPassword("APPLE12!ORANGEX"));           // no lower case
        }

        [Fact]
        public void RejectsBadConfigurationsAndResets()
        {
            PasswordConfig config = _generator.Config;
            config.MinLength = 21;
            // MinLength 21 exceeds the default maximum of 20, and Generate refuses the config.
            Assert.Throws<PasswordConfigException>(() => _generator.Generate());
            _generator.ResetConfiguration();

            Assert.Throws<PasswordConfigException>(() => { _generator.Config.MaxLength = 128; _generator.VerifyConfiguration(); });
            _generator.ResetConfiguration();
            Assert.Throws<PasswordConfigException>(() => { _generator.Config.MinWords = 1; _generator.Config.NumberPosition = Position.Center; _generator.VerifyConfiguration(); });
            _generator.ResetConfiguration();
            // A length of 4 is below the 5 characters the default minimums add up to: 1 upper, 1
            // lower, 2 numbers and 1 special.
            Assert.Throws<PasswordConfigException>(() => { _generator.Config.MinLength = 4; _generator.Config.MaxLength = 4; _generator.VerifyConfiguration(); });
            _generator.ResetConfiguration();
            // GetPasswordMessage also checks the config, so an empty special-character list fails
            // there.
            Assert.Throws<PasswordConfigException>(() => { _generator.Config.ValidSpecialCharacters = ""; _generator.GetPasswordMessage(); });
            _generator.Config = null;
            // With Config null, ValidPassword raises PasswordConfigException rather than
            // validating.
            Assert.Throws<PasswordConfigException>(() => _generator.ValidPassword("Apple12!Orangex"));

            // ResetConfiguration restores a default config even after Config was set to null, and
            // that config passes VerifyConfiguration.
            _generator.ResetConfiguration();
            Assert.Equal(15, _generator.Config.MinLength);
            Assert.Equal(PasswordConfig.DefaultSpecialCharacters, _generator.Config.ValidSpecialCharacters);
            _generator.VerifyConfiguration();
        }

        [Fact]
        public void UsesACustomWordListOfAtLeastTenWords()
        {
            var words = new List<string> { "Lime", "pear", "plum", "kiwi", "mango", "melon", "lemon", "banana", "cherry", "papaya" };
            try
            {
                // A list of nine words is refused with ArgumentException, while the full ten are
                // accepted.
                PasswordConfig.Words = words.Take(9).ToList();
                Assert.Throws<ArgumentException>(() => _generator.Generate());

                PasswordConfig.Words = words;
                for (int i = 0; i < 20; i++)
                {
                    string password = _generator.Generate();
                    AssertMeetsRules(_generator.Config, password);
                    // Letters are joined and lower-cased, so a word still matches after its case
                    // was changed or other characters were placed inside it.
                    string letters = new string(password.Where(char.IsLetter).ToArray()).ToLower();
                    Assert.True(words.Any(w => letters.Contains(w.ToLower())), password);
                }
            }
            finally
            {
                // Words is static, so it is reset in finally even when an assertion fails. That
                // puts the built-in list of more than 100 words back for the other tests.
                _generator.Config.ResetWords();
            }
            Assert.True(PasswordConfig.Words.Count > 100);
        }
    }
}
