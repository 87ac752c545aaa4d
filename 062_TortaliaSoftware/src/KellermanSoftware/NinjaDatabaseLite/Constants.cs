using System;
using System.Linq;

namespace KellermanSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// Names and formats of the on-disk layout NinjaDb uses. Changing LongDate (its length is part of the
    /// file header) makes existing files unreadable.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// User name and key the default constructor checks; left empty, the check runs as a trial
        /// </summary>
        public const string LicenseTypeFreeDatabaseLite = "";
        public const string DatabaseLiteLicenseFreeKey = "";

        /// <summary>
        /// The file in the database folder that maps each saved type to its data file
        /// </summary>
        public const string TypeFileName = "RegisteredTypes.njdb";

        /// <summary>
        /// Extension of the data file of a type saved under its type
        /// </summary>
        public const string DefaultDataFileExtension = ".ninja";

        /// <summary>
        /// The modified date in the header; always yields the same number of characters
        /// </summary>
        public const string LongDate = "yyyy-MM-dd HH:mm:ss.fffffff";

        /// <summary>
        /// Tag of a metadata file: "CarList.xml" keeps its metadata in "CarList_md.xml"
        /// </summary>
        public const string MetaDataFileName = "md";
    }

    /// <summary>
    /// String helpers of NinjaDb
    /// </summary>
    internal static class StringExtensions
    {
        /// <summary>
        /// The type a Type.ToString() name stands for, looked up in the loaded assemblies (generic
        /// arguments too); null when none holds it
        /// </summary>
        public static Type ToType(this string typeName)
        {
            return Type.GetType(typeName, null, (assembly, name, ignoreCase) =>
                assembly != null
                    ? assembly.GetType(name, false, ignoreCase)
                    : Type.GetType(name, false, ignoreCase)
                      ?? AppDomain.CurrentDomain.GetAssemblies()
                          .Select(a => a.GetType(name, false, ignoreCase))
                          .FirstOrDefault(t => t != null));
        }
    }
}
