namespace KellermanSoftware.NameParser
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Represents the name parts of the person including general types, rank, and full names.
    /// </summary>
    public class NameParts
    {
        /// <summary>
        /// Logic for matching roots
        /// </summary>
        private readonly NameMatchingLogic _nameMatchingLogic;

        /// <summary>
        /// Default ctor for tests
        /// </summary>
        public NameParts()
        {
            // This instance gets its own matcher. The internal constructor shares the parser's
            // matcher, so RootNames agrees with NameMatch.
            _nameMatchingLogic = new NameMatchingLogic();
        }

        /// <summary>
        /// For dependency injection for port
        /// </summary>
        /// <param name="nameMatchingLogic"></param>
        internal NameParts(NameMatchingLogic nameMatchingLogic)
        {
            _nameMatchingLogic = nameMatchingLogic;
        }

        /// <summary>
        /// Root name
        /// </summary>
        [Obsolete("Use RootNames instead")]
        public string RootName
        {
            // The cached value is retried on every read while it is null or empty.
            get => string.IsNullOrEmpty(_rootName) ? (_rootName = RootNames.FirstOrDefault()) : _rootName;
        }

        /// <summary>
        /// Root names have been traditionally different depending on the gender.  Eg: Angelo,Angel
        /// </summary>
        public List<string> RootNames
        {
            // The list is computed once on first read and never refreshed. Changing name fields
            // afterwards leaves the roots stale.
            get => _rootNames == null ? (_rootNames = _nameMatchingLogic.GetRootNames(this)) : _rootNames;
        }

        /// <summary>
        /// Received from name dictionaries.
        /// </summary>
        public bool? IsMale { get; set; }

        private string _rootName;
        private List<string> _rootNames;

        /// <summary>
        /// Military rank
        /// </summary>
        public string Rank { get; set; }

        /// <summary>
        /// Dr., Prof.
        /// </summary>
        public string Honorific { get; set; }

        /// <summary>
        /// First name
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// "Billy" for John 'Billy' Tompkins
        /// </summary>
        public string NickName { get; set; }

        /// <summary>
        /// Last name
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Company name
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// Middle name
        /// </summary>
        public string MiddleName { get; set; }

        /// <summary>
        /// Jr., Senior
        /// </summary>
        public string Suffix { get; set; }

        /// <summary>
        /// Split married names: Ruben Warner & Mary Jones 
        /// </summary>
        public string SpouseFirstName { get; set; }

        /// <summary>
        /// Split married names: Ruben Warner & Mary Jones 
        /// </summary>
        public string SpouseMiddleName { get; set;}

        /// <summary>
        /// Gender of spouse
        /// </summary>
        public bool? SpouseIsMale { get; set; }

        /// <summary>
        /// People married together are noted with and in a name which gives a certain degree of certainty of matching
        /// Harry and Sally Jones
        /// </summary>
        public bool IsMarried { get; set; }

        /// <summary>
        /// The parts in English
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("CompanyName:" + CompanyName);
            // Reading RootName here triggers and caches the root lookup. Calling ToString before
            // the name fields are set freezes roots built from incomplete data.
            sb.AppendLine("RootName:" + RootName);
            sb.AppendLine($"IsMale:{IsMale}");
            sb.AppendLine("Rank:" + Rank);
            sb.AppendLine("Honorific:" + Honorific);
            sb.AppendLine("FirstName:" + FirstName);
            sb.AppendLine("NickName:" + NickName);
            sb.AppendLine("MiddleName:" + MiddleName);
            sb.AppendLine("LastName:" + LastName);
            sb.AppendLine("Suffix:" + Suffix);
            sb.AppendLine("SpouseFirstName:" + SpouseFirstName);
            sb.AppendLine("SpouseMiddleName:" + SpouseMiddleName);
            sb.AppendLine($"SpouseIsMale:{SpouseIsMale}");
            sb.AppendLine($"IsMarried:{IsMarried}");
            return sb.ToString();
        }
    }
}
