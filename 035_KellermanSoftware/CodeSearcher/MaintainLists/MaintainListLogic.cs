using System.Collections.Generic;
using System.Windows.Forms;

namespace KellermanSoftware.CodeSearcher.MaintainLists
{
    /// <summary>
    /// Lets the user edit a list of settings in the maintain list dialog.
    /// </summary>
    public class MaintainListLogic
    {
        /// <summary>
        /// Returns the edited list when the dialog is closed with OK, else the list as it was.
        /// </summary>
        public List<string> MaintainList(MaintainListParm parm)
        {
            using (var form = new frmMaintainList(parm))
            {
                if (form.ShowDialog(parm.Owner) == DialogResult.OK)
                    return form.List;
            }

            return parm.ListToMaintain;
        }
    }
}
