/*
 * Pairs a root name with the nicknames added for it. AddNickname appends in call order with no
 * duplicate check, and Nicknames exposes that list as an enumerable.
 */
using System.Collections.Generic;

namespace KellermanSoftware.NameParser
{
    internal sealed class RootName
    {
        private readonly List<string> _nicknames = new List<string>();

        public string Name { get; set; }

        public IEnumerable<string> Nicknames => _nicknames;

        /// <summary>
        /// Add a new nickname
        /// </summary>
        /// <param name="nickname"></param>
        public void AddNickname(string nickname)
        {
            _nicknames.Add(nickname);
        }
    }
}
