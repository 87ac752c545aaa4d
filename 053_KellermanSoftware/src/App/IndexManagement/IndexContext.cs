/*
 * Holds a list of table indexes together with one database instance, as plain fields.
 */
using System.Collections.Generic;
using TortaliaSoftware.NinjaDatabasePro;

namespace App.IndexManagement
{
  internal sealed class IndexContext
  {
    internal sealed class State
    {
      internal List<TableIndex> Indexes;
      internal NinjaDbPro Database;
    }
  }
}
