/*
 * Prints the generator's password message, then for every WordStyle value generates one password
 * in that style and reports whether the generator itself accepts it as valid. The same Config
 * object is reused, so only WordStyle changes from one password to the next.
 */
using System;
using TortaliaSoftware.NetPasswordGenerator;

namespace Examples
{
    internal static class PasswordExample
    {
        public static void Run(string[] args)
        {
            var generator = new PasswordGenerator();
            Console.WriteLine(generator.GetPasswordMessage());
            foreach (WordStyle style in Enum.GetValues(typeof(WordStyle)))
            {
                generator.Config.WordStyle = style;
                string password = generator.Generate();
                Console.WriteLine($"{style}: {password} (valid: {generator.ValidPassword(password)})");
            }
        }
    }
}
