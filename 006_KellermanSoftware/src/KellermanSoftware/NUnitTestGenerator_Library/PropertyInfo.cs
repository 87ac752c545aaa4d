using KellermanSoftware.Common;

namespace KellermanSoftware.NUnitTestGenerator_Library
{
    /// <summary>
    /// Holds the generation information for a property or an indexer
    /// </summary>
    sealed class PropertyInfo
    {
        public PropertyInfo(bool isStaticOrShared, string name, string type, string xsdType, string expectedValue,
            string summary, PropertyAccess access, string signature)
        {
            IsStaticOrShared = isStaticOrShared;
            Name = name;
            Type = type;
            XsdType = xsdType;
            ExpectedValue = expectedValue;
            Summary = summary;
            Access = access;
            Signature = signature;
            // A null name is allowed here and leaves EnglishName null instead of passing null to
            // the helpers.
            EnglishName = name == null ? null : AbbreviationExpander.ExpandAbbreviation(StringUtil.InsertSpaces(name));
        }

        public PropertyInfo(IndexerType indexerType, string name, string type, string xsdType, string expectedValue,
            string summary, PropertyAccess access, string signature, string indexerNameFormatString, string testIndexerFormatString)
            : this(false, name, type, xsdType, expectedValue, summary, access, signature)
        {
            IndexerType = indexerType;
            IsIndexer = true;
            IndexerNameFormatString = indexerNameFormatString;
            TestIndexerFormatString = testIndexerFormatString;
        }

        public bool IsStaticOrShared { get; private set; }

        public string Name { get; private set; }

        public string EnglishName { get; private set; }

        public string Type { get; private set; }

        public string XsdType { get; private set; }

        public string ExpectedValue { get; private set; }

        public string Summary { get; private set; }

        public PropertyAccess Access { get; private set; }

        public string Signature { get; private set; }

        public IndexerType IndexerType { get; private set; }

        public bool IsIndexer { get; private set; }

        public string IndexerNameFormatString { get; private set; }

        public string TestIndexerFormatString { get; private set; }

        /// <summary>
        /// Stands for the missing decoder of the hidden strings in CSharpParser:
        /// not a decoding, a stable token made from the call's own arguments.
        /// </summary>
        internal static string GetNotObfuscatedString(int id, int length, char key, int shift)
        {
            // Builds the text from the arguments alone, writing the character as its numeric code:
            // (5, 2, 'A', 1) gives "hidden:5:2:65:1". Equal arguments always give equal texts, and
            // different arguments give different texts.
            return string.Format("hidden:{0}:{1}:{2}:{3}", id, length, (int)key, shift);
        }
    }
}
