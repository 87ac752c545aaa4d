/*
 * Normalizes semicolon-delimited lists: each entry is split, emptied of blank parts, deduplicated
 * and sorted, then rejoined, so entries holding the same set compare equal as strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace KellermanSoftware.CodeSearcher.Logic
{
  public static class CommonLogic
  {
    public static List<string> SplitString(string text)
    {
      return text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(o => o).ToList();
    }

    public static string JoinString(List<string> list)
    {
      return string.Join(";", list);
    }

    public static List<string> SortAndRemoveDuplicates(List<string> source)
    {
      List<string> result = new List<string>();
      foreach (string o1 in source)
      {
        // Example: "b;a;b" and "a;b" both become "a;b", so the second is dropped by the Contains
        // check below.
        string o2 = JoinString(SplitString(o1).Distinct().OrderBy(o => o).ToList());
        if (!result.Contains(o2))
          result.Add(o2);
      }
      return result;
    }
  }
}
