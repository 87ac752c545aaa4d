using System;
using System.Linq;

namespace TortaliaSoftware.NetPasswordGenerator
{
    /// <summary>
    /// Generate random words that are more user friendly than all random letters
    /// </summary>
    public class PasswordGenerator
    {
        /// <summary>
        /// Generate random words that are more user friendly than all random letters
        /// </summary>
        public PasswordGenerator()
        {
            // Empty user name and key still go through the license check, so this constructor
            // throws when that check fails.
            LicenseChecker.CheckLicense(string.Empty, string.Empty);
            ResetConfiguration();
        }

        /// <summary>
        /// Generate password and check the license of the user.
        /// </summary>
        /// <param name="userName">Username of the license</param>
        /// <param name="licenseKey">License Key</param>
        public PasswordGenerator(string userName, string licenseKey)
        {
            LicenseChecker.CheckLicense(userName, licenseKey);
            ResetConfiguration();
        }

        /// <summary>
        /// Resets the Config Property to default values
        /// </summary>
        public void ResetConfiguration()
        {
            Config = new PasswordConfig();
            // A new RandomGenerator is created on each reset.
            _randomGenerator = new RandomGenerator();
        }

        /// <summary>
        /// The configuration of the generated password. ie: min length, max length, min numbers, min special characters, valid special characters, etc.
        /// </summary>
        public PasswordConfig Config { get; set; }

        private RandomGenerator _randomGenerator;
        private readonly PopularWordLogic _popularWordLogic = new PopularWordLogic();
        private readonly ReadableNonsenseLogic _readableNonsenseLogic = new ReadableNonsenseLogic();
        private readonly UnreadableLogic _unreadableLogic = new UnreadableLogic();
        private readonly PasswordValidationLogic _validationLogic = new PasswordValidationLogic();

        /// <summary>
        /// Generate a password, see Config to change the password's configuration
        /// </summary>
        public string Generate()
        {
            VerifyConfiguration();
            // These overrides write into Config, so they change the caller's configuration for
            // later calls too.
            OverrideMinWords();
            OverrideMaxWords();

            GenVars vars = new GenVars();

            while (vars.NumberCount < Config.MinNumbers || vars.SpecialCount < Config.MinSpecialCharacters ||
                vars.UpperCount < Config.MinUpperLetter || vars.LowerCount < Config.MinLowerLetter || vars.Password.Length < Config.MinLength || vars.WordCount < Config.MinWords)
            {
                // Upper bound is exclusive, so i is 0, 1 or 2, matching the GenVars constants.
                int i = _randomGenerator.Next(0, 3);

                switch (i)
                {
                    case GenVars.GenNumber:
                        GenerateNumber(vars);
                        break;

                    case GenVars.GenSpecial:
                        GenerateSpecialCharacter(vars);
                        break;

                    case GenVars.GenWord:
                        GenerateWord(vars);
                        break;
                }

                vars.Max--;

                // When the budget runs out the partial password is returned without checks; it may
                // not meet the configuration.
                if (vars.Max <= 0)
                    break;
            }

            return vars.Password;
        }

        /// <summary>
        /// Generates a user friendly message about what the password consists of. ie
        /// "Passwords should be exactly 15 characters in length. They should consist of  at least 
        /// 1 upper case letter, at least 1 lower case letter, at least 2 numbers and at least 1 special 
        /// character in this list @!$%+/=~"
        /// </summary>
        public string GetPasswordMessage()
        {
            VerifyConfiguration();

            var message = string.Empty;

            if (Config.MinLength == Config.MaxLength)
            {
                message = message + $"Passwords should be exactly {Config.MaxLength} characters in length";
            }
            else
            {
                message = message + $"Passwords should be between {Config.MinLength} and {Config.MaxLength} characters in length.";
            }

            message += " They should consist of ";
            if (Config.MinUpperLetter > 1)
            {
                message += $" at least {Config.MinUpperLetter} upper case letters";
            }
            else if (Config.MinUpperLetter > 0)
            {
                message += $" at least {Config.MinUpperLetter} upper case letter";
            }

            if (Config.MinLowerLetter > 0)
            {
                // A comma goes in only after an earlier clause, so the first clause has none.
                if (message.Contains("at least"))
                {
                    message += ",";
                }
                if (Config.MinLowerLetter > 1)
                {
                    message += $" at least {Config.MinLowerLetter} lower case letters";
                }
                else
                {
                    message += $" at least {Config.MinLowerLetter} lower case letter";
                }
            }

            if (Config.MinNumbers > 0)
            {
                if (message.Contains("at least"))
                {
                    message += ",";
                }
                if (Config.MinNumbers > 1)
                {
                    message += $" at least {Config.MinNumbers} numbers";
                }
                else
                {
                    message += $" at least {Config.MinNumbers} number";
                }
            }

            if (Config.MinSpecialCharacters > 0)
            {
                if (message.Contains("at least"))
                {
                    message += ",";
                }
                if (Config.MinSpecialCharacters > 1)
                {
                    message += $" at least {Config.MinSpecialCharacters} special characters in this list {Config.ValidSpecialCharacters}";
                }
                else
                {
                    message += $" at least {Config.MinSpecialCharacters} special character in this list {Config.ValidSpecialCharacters}";
                }
            }

            // Puts "and" before the last clause, for example "1 upper case letter, and at least 2
            // numbers". A result of 0 or -1 means no clause, so nothing is inserted.
            int lastIndex = message.LastIndexOf("at least");

            if (lastIndex > 0)
            {
                message = message.Substring(0, lastIndex) + "and " + message.Substring(lastIndex);
            }

            return message;
        }

        /// <summary>
        /// Verify that this password meets the requirements of the configuration
        /// </summary>
        /// <param name="password">The password to verify</param>
        public bool ValidPassword(string password)
        {
            VerifyConfiguration();
            return _validationLogic.IsValidPassword(Config, password);
        }

        /// <summary>
        /// Ensure that password generation configuration has acceptable parameters.
        /// </summary>
        public void VerifyConfiguration()
        {
            if (Config == null)
                throw new PasswordConfigException("Config cannot be null");

            Config.VerifyConfiguration();


        }

        /// <summary>
        /// If MaxLength minus the required digits and symbols is smaller than MinWords, each word
        /// would get under one character, so MinWords drops to 1. Example: 4 - 2 - 1 = 1, and 1 / 2
        /// = 0.
        /// </summary>
        private void OverrideMinWords()
        {
            int available = Config.MaxLength;
            available -= Config.MinNumbers;
            available -= Config.MinSpecialCharacters;

            int minWords = Config.MinWords;

            if (minWords > 1)
            {
                available /= minWords;

                if (available == 0)
                {
                    Config.MinWords = 1;
                }
            }
        }

        private void OverrideMaxWords()
        {
            int available = Config.MaxLength;
            available -= Config.MinNumbers;
            available -= Config.MinSpecialCharacters;

            int maxWordLength = GetMaxWordLength();

            // Raises MaxWords only when MaxWords longest words cannot fill the space left.
            // Example: 20 - 3 = 17 and longest word 5 with MaxWords 3: 15 < 17, so MaxWords
            // becomes (17 / 5) * 2 = 6.
            if (maxWordLength * Config.MaxWords >= available)
                return;

            Config.MaxWords = (available / maxWordLength) * 2;
        }

        private void GenerateWord(GenVars vars)
        {

            //If on numbers or special characters must be on left make sure we aren't adding a word asap
            if (Config.NumberPosition == Position.Left)
            {
                // With Left placement, words wait until every required digit has been written
                // first.
                if (Config.MinNumbers > 0 && vars.NumberCount < Config.MinNumbers)
                {
                    return;
                }
            }

            if (Config.SpecialCharacterPosition == Position.Left)
            {
                if (Config.MinSpecialCharacters > 0 && vars.SpecialCount < Config.MinSpecialCharacters)
                {
                    return;
                }
            }

            //Cannot add word if already at min length
            if (vars.Password.Length >= Config.MinLength)
            {
                return;
            }

            //If number is center then only add words in pairs
            if (Config.NumberPosition == Position.Center)
            {
                // After the first word, the next word waits for the digits, so the digits fall
                // between words.
                if ((vars.NumberCount < Config.MinNumbers) && (vars.WordCount > 0))
                {
                    return;
                }
            }

            //If special character is center then only add words in pairs
            if (Config.SpecialCharacterPosition == Position.Center)
            {
                if ((vars.SpecialCount < Config.MinSpecialCharacters) && (vars.WordCount > 0))
                {
                    return;
                }
            }

            //We will be performing the last word. The final loop.
            if (vars.WordCount == Config.MaxWords - 1)
            {
                GenerateLastWord(vars);
                return;
            }

            GenerateRandomLengthWord(vars);
        }

        private void GenerateLastWord(GenVars vars)
        {
            int minLength = GetMinLengthForLastWord(vars);
            int maxLength = GetMaxLengthForLastWord(vars);

            // A zero or negative bound means no room is left, so no word is added in this step.
            if (minLength <= 0 || maxLength <= 0)
                return;

            string word = null;

            switch (Config.WordStyle)
            {
                case WordStyle.PopularWords:
                    word = _popularWordLogic.Generate(minLength, maxLength);
                    break;

                case WordStyle.ReadableNonsense:
                    word = _readableNonsenseLogic.Generate(minLength, maxLength);
                    break;

                case WordStyle.Unreadable:
                    word = _unreadableLogic.Generate(minLength, maxLength);
                    break;
            }

            // Counts assume each word is all letters: the first letter is counted as upper case
            // and the rest as lower case.
            if (!string.IsNullOrEmpty(word))
            {
                //Add first character upper
                vars.Password = vars.Password + word.Substring(0, 1).ToUpper() + word.Substring(1);

                //Track word count
                vars.UpperCount++;
                vars.LowerCount += word.Length - 1;
                vars.WordCount++;
            }

        }

        private int GetMaxLengthForLastWord(GenVars vars)
        {
            // Space left under MaxLength after holding back the digits and symbols still required,
            // capped at the longest word. Example: 20 - 10 - 1 - 1 = 8.
            int max = Config.MaxLength - vars.Password.Length;

            if (vars.NumberCount < Config.MinNumbers)
            {
                max -= Config.MinNumbers - vars.NumberCount;
            }

            if (vars.SpecialCount < Config.MinSpecialCharacters)
            {
                max -= Config.MinSpecialCharacters - vars.SpecialCount;
            }

            int maxWordLength = GetMaxWordLength();

            if (max > maxWordLength)
                return maxWordLength;

            return max;
        }

        private int GetMaxWordLength()
        {
            int maxWordLength;
            if (Config.WordStyle == WordStyle.Unreadable)
            {
                maxWordLength = _unreadableLogic.GetMaxWordLength();
            }
            else if (Config.WordStyle == WordStyle.ReadableNonsense)
            {
                maxWordLength = _readableNonsenseLogic.GetMaxWordLength();
            }
            else
            {
                maxWordLength = _popularWordLogic.GetMaxWordLength();
            }

            return maxWordLength;
        }

        private int GetMinLengthForLastWord(GenVars vars)
        {
            // Length still needed to reach MinLength, clamped to the range of word lengths.
            // Example: 15 - 9 - 2 = 4, raised to the shortest word length if that is longer.
            int min = Config.MinLength - vars.Password.Length;

            if (vars.NumberCount < Config.MinNumbers)
            {
                min -= Config.MinNumbers - vars.NumberCount;
            }

            if (vars.SpecialCount < Config.MinSpecialCharacters)
            {
                min -= Config.MinSpecialCharacters - vars.SpecialCount;
            }

            var minWordLength = GetMinWordLength();
            if (min < minWordLength)
                return minWordLength;

            var maxWordLength = GetMaxWordLength();
            if (min > maxWordLength)
                return maxWordLength;

            return min;
        }

        private void GenerateRandomLengthWord(GenVars vars)
        {
            int length = GetRandomWordLength(vars);

            if (length <= 0)
                return;

            string word = null;

            switch (Config.WordStyle)
            {
                case WordStyle.PopularWords:
                    word = _popularWordLogic.Generate(length);
                    break;

                case WordStyle.ReadableNonsense:
                    word = _readableNonsenseLogic.Generate(length);
                    break;

                case WordStyle.Unreadable:
                    word = _unreadableLogic.Generate(length);
                    break;
            }

            if (!string.IsNullOrEmpty(word))
            {
                //Add first character upper
                vars.Password = vars.Password + word.Substring(0, 1).ToUpper() + word.Substring(1);

                //Track word count
                vars.UpperCount++;
                vars.LowerCount += word.Length - 1;
                vars.WordCount++;
            }
        }

        private void GenerateSpecialCharacter(GenVars vars)
        {
            //Don't allow more then user defined maximum
            if (vars.SpecialCount >= Config.MaxSpecialCharacters)
                return;

            //Default is allow special character in middle of word but not left or right
            if (vars.WordCount > 0)
            {
                //Not allowed to be Left, do not allow on word boundary
                if (Config.SpecialCharacterPosition == Position.Left)
                    return;
            }

            //Don't add special characters to the left or right when they are the first characters in the password
            if (vars.WordCount == 0)
            {
                //Don't allow before just started the password
                if (Config.SpecialCharacterPosition == Position.Center ||
                    Config.SpecialCharacterPosition == Position.Right)
                    return;
            }

            //Don't add right until we reached the end
            if (Config.SpecialCharacterPosition == Position.Right)
            {
                // Right placement waits until the length is within the reserved digits and symbols
                // of MinLength. Example: 15 - 1 - 2 = 12, so nothing is added before length 12.
                if (vars.Password.Length < Config.MinLength - Math.Max(Config.MinSpecialCharacters, vars.SpecialCount) - Math.Max(Config.MinNumbers, vars.NumberCount))
                    return;
            }

            //Get a random character
            int index = _randomGenerator.Next(0, Config.ValidSpecialCharacters.Length);

            // Next's upper bound is exclusive, so this check always passes.
            if (index < Config.ValidSpecialCharacters.Length)
            {
                vars.Password += Config.ValidSpecialCharacters[index];
                vars.SpecialCount++;
            }
        }

        private void GenerateNumber(GenVars vars)
        {
            //Don't allow more then user defined maximum
            if (vars.NumberCount >= Config.MaxNumbers)
                return;

            //Default is allow numbers in middle of word but not left or right
            if (vars.WordCount > 0)
            {
                //Not allowed to be Left, do not allow on word boundary
                if (Config.NumberPosition == Position.Left)
                    return;
            }

            //Don't add numbers to the left or right when they are the first characters in the password
            if (vars.WordCount == 0)
            {
                if (Config.NumberPosition == Position.Center || Config.NumberPosition == Position.Right)
                    return;
            }

            //Don't add right until we reached the end
            if (Config.NumberPosition == Position.Right)
            {
                // Same reservation as for special characters: numbers start only near the end of
                // the password.
                if (vars.Password.Length < Config.MinLength - Math.Max(Config.MinSpecialCharacters, vars.SpecialCount) - Math.Max(Config.MinNumbers, vars.NumberCount))
                    return;
            }

            int number = _randomGenerator.Next(0, 10);

            // Next(0, 10) gives 0 to 9, so this check always passes.
            if (number < 10)
            {
                vars.Password += number;
                vars.NumberCount++;
            }
        }

        /// <summary>
        /// Returns -1 when no word fits. Space is split among the words still needed. Example: 12
        /// available with 2 words needed gives 6 each, then a length from the shortest word up to
        /// 6.
        /// </summary>
        private int GetRandomWordLength(GenVars vars)
        {
            int minWordLength = GetMinWordLength();
            int maxWordLength = GetMaxWordLength();

            int available = Config.MaxLength - vars.Password.Length;

            if (vars.NumberCount < Config.MinNumbers)
            {
                available -= Config.MinNumbers - vars.NumberCount;
            }

            if (vars.SpecialCount < Config.MinSpecialCharacters)
            {
                available -= Config.MinSpecialCharacters - vars.SpecialCount;
            }

            if (available < minWordLength)
                return -1;

            int needed = Config.MinWords - vars.WordCount;

            if (needed > 1)
            {
                available = available / needed;
            }

            if (available < minWordLength)
                return -1;

            if (available > maxWordLength)
                return _randomGenerator.Next(minWordLength, maxWordLength + 1);

            return _randomGenerator.Next(minWordLength, available + 1);
        }

        private int GetMinWordLength()
        {
            int minLength;
            if (Config.WordStyle == WordStyle.Unreadable)
            {
                minLength = _unreadableLogic.GetMinWordLength();
            }
            else if (Config.WordStyle == WordStyle.ReadableNonsense)
            {
                minLength = _readableNonsenseLogic.GetMinWordLength();
            }
            else
            {
                minLength = _popularWordLogic.GetMinWordLength();
            }

            return minLength;
        }
    }
}
