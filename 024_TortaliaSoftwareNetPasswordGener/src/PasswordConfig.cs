using System;
using System.Collections.Generic;
using System.Linq;
using TortaliaSoftware.NetPasswordGenerator.Properties;

namespace TortaliaSoftware.NetPasswordGenerator
{
    /// <summary>
    /// Configuration of password generation.
    /// </summary>
    public class PasswordConfig
    {
        /// <summary>
        /// Assigned in the static constructor before it is locked on.
        /// </summary>
        private static readonly object _locker;

        /// <summary>
        /// The default special characters symbols @!$%+/=~
        /// </summary>
        public const string DefaultSpecialCharacters = "@!$%+/=~";

        /// <summary>
        /// The default valid special characters for Active Directory @%+\/'!#$^?:,(){}[]~-_.
        /// </summary>
        public const string ActiveDirectorySpecialCharacters = "@%+\\/'!#$^?:,(){}[]~-_.";

        /// <summary>
        /// The valid special characters generated. ie: @!$%+/=~
        /// </summary>
        public string ValidSpecialCharacters { get; set; }

        /// <summary>
        /// Minimum special characters generated - default 1
        /// </summary>
        public int MinSpecialCharacters { get; set; }

        /// <summary>
        /// Maximum special characters generated - default 1
        /// </summary>
        public int MaxSpecialCharacters { get; set; }

        /// <summary>
        /// The position of any Special Characters - default Random
        /// </summary>
        public Position SpecialCharacterPosition { get; set; }

        /// <summary>
        /// Minimum numbers generated - default 2
        /// </summary>
        public int MinNumbers { get; set; }

        /// <summary>
        /// Maximum numbers generated - default 2
        /// </summary>
        public int MaxNumbers { get; set; }
        /// <summary>
        /// The position of any numbers - default Random
        /// </summary>
        public Position NumberPosition { get; set; }

        /// <summary>
        /// Minimum number of upper letters - default 1
        /// </summary>
        public int MinUpperLetter { get; set; }

        /// <summary>
        /// Minimum number of lower letters - default 1
        /// </summary>
        public int MinLowerLetter { get; set; }

        /// <summary>
        /// The minimum length of the password - default 15
        /// </summary>
        public int MinLength { get; set; }

        /// <summary>
        /// The maximum length of the password - default 20
        /// </summary>
        public int MaxLength { get; set; }

        /// <summary>
        /// The minimum words that must be in the password - default 2
        /// </summary>
        public int MinWords { get; set; }

        /// <summary>
        /// The maximum words that must be in the password - default 3
        /// </summary>
        public int MaxWords { get; set; }

        /// <summary>
        /// The style of words to use - default Popular Words
        /// </summary>
        public WordStyle WordStyle { get; set; }

        /// <summary>
        /// Must have at least 10 words to produce a good password
        /// </summary>
        public static List<string> Words { get; set; }

        /// <summary>
        /// Default constructor sets global variables to default values
        /// </summary>
        public PasswordConfig()
        {
            ValidSpecialCharacters = DefaultSpecialCharacters;
            MinNumbers = 2;
            MaxNumbers = 2;
            MinSpecialCharacters = 1;
            MaxSpecialCharacters = 1;
            MinUpperLetter = 1;
            MinLowerLetter = 1;
            MinLength = 15;
            MaxLength = 20;
            MinWords = 2;
            MaxWords = 3;
            WordStyle = WordStyle.PopularWords;
            SpecialCharacterPosition = Position.Random;
            NumberPosition = Position.Random;
        }

        /// <summary>
        /// Only compile list of words once per application restart
        /// </summary>
        static PasswordConfig()
        {
            _locker = new object();
            lock (_locker)
            {
                //only load the words once
                if (Words == null)
                {
                    LoadWords();
                }
            }
        }

        /// <summary>
        /// Verify that the configuration has sane configuration values
        /// </summary>
        public void VerifyConfiguration()
        {
            // Checks run in this order and the first failure throws, so only one problem is
            // reported per call.
            if (MaxLength > 127) throw new PasswordConfigException("MaxLength cannot be greater than 127. Windows cannot handle length greater than that.");
            if (string.IsNullOrEmpty(ValidSpecialCharacters)) throw new PasswordConfigException("ValidSpecialCharacters cannot be null or empty");
            if (MinSpecialCharacters > MaxSpecialCharacters) throw new PasswordConfigException("MinSpecialCharacters cannot be greater than MaxSpecialCharacters");
            if (MinNumbers > MaxNumbers) throw new PasswordConfigException("MinNumbers cannot be greater than MaxNumbers");
            if (MinLength > MaxLength) throw new PasswordConfigException("MinLength cannot be greater than MaxLength");

            // Center placement needs a word on each side, which one word cannot give.
            if (MinWords == 1)
            {
                if (NumberPosition == Position.Center || SpecialCharacterPosition == Position.Center)
                    throw new PasswordConfigException("MinWords must be greater than 1 when NumberPosition is Center or Special Character Position is Center");
            }

            // Equal is allowed: with the defaults, 15 >= 2 + 1 + 1 + 1 = 5 passes.
            if (MinLength < MinNumbers + MinSpecialCharacters + MinLowerLetter + MinUpperLetter)
                throw new PasswordConfigException("MinLength must be greater than MinNumbers + MinSpecialCharacters + MinLowerLetter + MinUpperLetter " +
                    $"{MinLength} > {MinNumbers} + {MinSpecialCharacters} + {MinLowerLetter} + {MinUpperLetter}");

            if (MinWords > MaxWords) throw new PasswordConfigException("MinWords cannot be greater than MaxWords");
            // Words is static and settable, so callers may have replaced it with null or a short
            // list.
            if (Words == null) throw new ArgumentNullException("PasswordConfig.Words cannot be null");
            if (Words.Count < 10) throw new ArgumentException("PasswordConfig.Words must be at least 10 words");
        }

        /// <summary>
        /// Reload default words after a change in WordStyle
        /// </summary>
        public void ResetWords()
        {
            // Always reloads the built-in popular list, whatever WordStyle is set, and replaces
            // any custom Words for every instance.
            LoadWords();
        }

        private static void LoadWords()
        {
            // Splitting on both CR and LF with empty entries removed handles either line ending.
            Words = Resources.popular.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
}
