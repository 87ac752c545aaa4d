/*
 * Turns English nouns between singular and plural using only the regular endings, with no list of
 * irregular words. MakePlural and MakeSingular are built to reverse each other for those endings,
 * and IsPlural is defined as "MakeSingular changes the word".
 */
using System;

namespace TortaliaSoftware.NetDataAccessLayer
{
    /// <summary>
    /// English plural and singular forms of names (regular endings: -ies/-y, -es, -s).
    /// </summary>
    public static class Pluralization
    {
        private static bool EndsWithConsonantY(string word)
        {
            // A y after a consonant counts, but a y after a vowel does not: "city" is true and
            // "day" is false. A lone "y" is false because its length is 1.
            return word.Length > 1 && word.EndsWith("y", StringComparison.OrdinalIgnoreCase)
                   && "aeiouAEIOU".IndexOf(word[word.Length - 2]) < 0;
        }

        public static string MakePlural(string word)
        {
            if (string.IsNullOrEmpty(word))
                return word;
            if (EndsWithConsonantY(word))
                return word.Substring(0, word.Length - 1) + "ies";
            string lower = word.ToLower();
            if (lower.EndsWith("s") || lower.EndsWith("x") || lower.EndsWith("z") || lower.EndsWith("ch") || lower.EndsWith("sh"))
                return word + "es";
            return word + "s";
        }

        /// <summary>True when the word is a plural form, that is when MakeSingular changes it.</summary>
        public static bool IsPlural(string word)
        {
            return !string.IsNullOrEmpty(word) && MakeSingular(word) != word;
        }

        public static string MakeSingular(string word)
        {
            if (string.IsNullOrEmpty(word))
                return word;
            string lower = word.ToLower();
            // The length check keeps the bare word "ies" unchanged. "cities" becomes "city".
            if (lower.EndsWith("ies") && word.Length > 3)
                return word.Substring(0, word.Length - 3) + "y";
            if (lower.EndsWith("sses") || lower.EndsWith("xes") || lower.EndsWith("zes") || lower.EndsWith("ches") || lower.EndsWith("shes"))
                return word.Substring(0, word.Length - 2);
            // Words ending in "ss", "us" or "is", such as "class", "status" and "analysis", are
            // left alone, so IsPlural reports them as singular.
            if (lower.EndsWith("s") && !lower.EndsWith("ss") && !lower.EndsWith("us") && !lower.EndsWith("is") && word.Length > 1)
                return word.Substring(0, word.Length - 1);
            return word;
        }
    }
}
