/*
 * Carries a pick list's caption, items, selection mode and note; nothing is initialised, so List
 * starts null.
 */
using System.Collections.Generic;

namespace TortaliaSoftware.DatabaseSearcher.Entities
{
    public class PickListParameters
    {
        public string Caption { get; set; }

        public List<string> List { get; set; }

        public bool MultiSelect { get; set; }

        public string Note { get; set; }
    }
}
