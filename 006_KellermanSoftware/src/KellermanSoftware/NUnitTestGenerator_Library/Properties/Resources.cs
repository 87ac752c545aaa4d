/*
 * Loads the embedded abbreviation table on first access and keeps the whole text in a static
 * field, so later reads return the same string without going back to the assembly.
 */
using System.IO;

namespace KellermanSoftware.NUnitTestGenerator_Library.Properties
{
    /// <summary>
    /// The library's resources: the abbreviation table (Resources/Abbreviations.txt, one "abbreviation TAB expansion" a line)
    /// </summary>
    internal static class Resources
    {
        private static string _abbreviations;

        internal static string Abbreviations
        {
            get
            {
                // Null means the text has not been loaded yet. If no resource of that name is
                // embedded, GetManifestResourceStream returns null, the StreamReader constructor
                // throws, and the field stays null.
                if (_abbreviations == null)
                {
                    using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("KellermanSoftware.NUnitTestGenerator_Library.Abbreviations.txt"))
                    using (var reader = new StreamReader(stream))
                    {
                        _abbreviations = reader.ReadToEnd();
                    }
                }

                return _abbreviations;
            }
        }
    }
}
