namespace KellermanSoftware.NameParser
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Finds a military rank at the start or the end of a name and splits the name into its parts
    /// </summary>
    internal sealed class MilitaryRankLogic
    {
        /// <summary>
        /// Parses the rank and splits the name parts. The rank stays one part (CAPT. or LT COL),
        /// first or last, and StartsWithRank tells which; it stays null when there is no rank.
        /// </summary>
        public void ParseRankAndSplit(string name, ParserParameters parms)
        {
            var nameParts = new List<string>();
            RankResult? rankResult = GetRank(name);

            if (rankResult.HasValue)
            {
                string rank = rankResult.Value.Rank;
                parms.ParseResult.Rank = rank;
                parms.StartsWithRank = rankResult.Value.StartsWith;

                if (rankResult.Value.StartsWith)
                {
                    nameParts.Add(rank);
                    nameParts.AddRange(Split(name.TrimStart().Substring(rank.Length)));
                }
                else
                {
                    string trimmed = name.TrimEnd();
                    nameParts.AddRange(Split(trimmed.Substring(0, trimmed.Length - rank.Length)));
                    nameParts.Add(rank);
                }
            }
            else
            {
                nameParts.AddRange(Split(name));
            }

            parms.OriginalParts = nameParts;
        }

        private static string[] Split(string name)
        {
            return name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Try to match the longest ranks first.  Example: CAPT GEN would match CAPT first.
        /// A rank that is also a first name (at the start) or a last name (at the end) is not a rank there.
        /// </summary>
        private RankResult? GetRank(string name)
        {
            string original = name.Trim();
            string testName = original.ToUpper();

            foreach (string rank in NameLists.Ranks.OrderByDescending(o => o.Length))
            {
                //The whole name is a rank (Army)
                if (testName == rank || testName == rank + ".")
                {
                    return new RankResult { StartsWith = true, Rank = original };
                }

                if ((testName.StartsWith(rank + " ") || testName.StartsWith(rank + "."))
                    && !NameLists.FirstNamesOverideMiltaryRanks.Contains(rank))
                {
                    //Return the original that has accentuatations
                    return new RankResult { StartsWith = true, Rank = original.Substring(0, rank.Length + 1).Trim() };
                }

                //Smith, John USMC
                foreach (string ending in new[] { " " + rank, " " + rank + "." })
                {
                    if (testName.EndsWith(ending) && !NameLists.LastNamesOverideMiltaryRanks.Contains(rank))
                    {
                        return new RankResult { StartsWith = false, Rank = original.Substring(original.Length - ending.Length).Trim() };
                    }
                }
            }

            return null;
        }
    }
}
