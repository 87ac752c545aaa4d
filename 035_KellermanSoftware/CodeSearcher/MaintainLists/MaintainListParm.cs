using System.Collections.Generic;
using System.Windows.Forms;

namespace KellermanSoftware.CodeSearcher.MaintainLists
{
    /// <summary>
    /// What the maintain list dialog shows: its caption, the heading of its one column, the list
    /// to edit, the window that owns it and whether a folder may be picked for a new entry.
    /// </summary>
    public class MaintainListParm
    {
        public string Caption { get; set; }

        public string ColumnName { get; set; }

        public List<string> ListToMaintain { get; set; }

        public IWin32Window Owner { get; set; }

        public bool ShowFolder { get; set; }
    }
}
