/*
 * Holds one name with an ordered list of nicknames that callers append one at a time and read back
 * as a sequence.
 */
namespace KellermanSoftware.NameParser
{
    using System.Collections.Generic;

    internal sealed class RootName
    {
        public string Name { get; set; }

        public IEnumerable<string> Nicknames
        {
            get
            {
                // Returns the list itself, not a copy, so later AddNickname calls show up in
                // sequences already handed out.
                return _nicknames;
            }
        }

        private readonly List<string> _nicknames = new List<string>();

        /// <summary>
        /// Appends as given, with no check for duplicates or null.
        /// </summary>
        public void AddNickname(string nickname)
        {
            _nicknames.Add(nickname);
        }
    }
}
