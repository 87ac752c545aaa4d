namespace KellermanSoftware.NameParser
{
    /// <summary>
    /// Stores a persons name separated into the available parts
    /// </summary>
    public class NameParts
    {
        /// <summary>
        /// Root name
        /// </summary>
        public string RootName { get; set; }

        /// <summary>
        /// Primary person name is male or female
        /// </summary>
        public bool? IsMale { get; set; }

        /// <summary>
        /// Primary persons Rank
        /// </summary>
        public string Rank { get; set; }

        /// <summary>
        /// Primary persons Honorific
        /// </summary>
        public string Honorific { get; set; }

        /// <summary>
        /// Primary persons First Name
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Primary persons Nick Name
        /// </summary>
        public string NickName { get; set; }

        /// <summary>
        /// Primary persons Last Name
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Primary persons Company Name
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// Primary persons Middle Name(s)
        /// </summary>
        public string MiddleName { get; set; }

        /// <summary>
        /// Primary persons Suffix
        /// </summary>
        public string Suffix { get; set; }

        /// <summary>
        /// Spouses First Name
        /// </summary>
        public string SpouseFirstName { get; set; }

        /// <summary>
        /// Spouses Middle Name(s)
        /// </summary>
        public string SpouseMiddleName { get; set; }

        /// <summary>
        /// Spouse is male name
        /// </summary>
        public bool? SpouseIsMale { get; set; }

        /// <summary>
        /// Primary person is married
        /// </summary>
        public bool IsMarried { get; set; }
    }
}
