/*
 * Provides a modal editor for a list of strings. The constructor builds the grid and buttons in
 * code from a MaintainListParm, the user edits the rows, and the caller reads List after the
 * dialog closes with OK. OK and Cancel close the form only through their DialogResult; nothing is
 * saved here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace KellermanSoftware.CodeSearcher.MaintainLists
{
    /// <summary>
    /// The maintain list dialog: one editable column, a row per entry; rows are added at the end
    /// of the grid (or by picking a folder) and removed with the Delete key.
    /// </summary>
    public class frmMaintainList : KryptonForm
    {
        private readonly KryptonDataGridView grdList = new KryptonDataGridView();
        private readonly KryptonPanel pnlButtons = new KryptonPanel();
        private readonly KryptonButton btnFolder = new KryptonButton();
        private readonly KryptonButton btnOk = new KryptonButton();
        private readonly KryptonButton btnCancel = new KryptonButton();
        private readonly FolderBrowserDialog folderDialog = new FolderBrowserDialog();

        public frmMaintainList(MaintainListParm parm)
        {
            Text = parm.Caption;
            StartPosition = FormStartPosition.CenterParent;
            Size = new System.Drawing.Size(500, 400);

            grdList.Dock = DockStyle.Fill;
            grdList.AllowUserToAddRows = true;
            grdList.AllowUserToDeleteRows = true;
            grdList.Columns.Add(new KryptonDataGridViewTextBoxColumn { Name = "item", HeaderText = parm.ColumnName, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
            // A null list opens an empty grid instead of failing.
            foreach (var item in parm.ListToMaintain ?? new List<string>())
                grdList.Rows.Add(item);

            btnFolder.Values.Text = "Folder...";
            // Only lists of directories show the Folder button; the chosen path is appended as a
            // new row.
            btnFolder.Visible = parm.ShowFolder;
            btnFolder.Click += btnFolder_Click;
            btnOk.Values.Text = "OK";
            btnOk.DialogResult = DialogResult.OK;
            btnCancel.Values.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            foreach (var button in new[] { btnCancel, btnOk, btnFolder })
            {
                button.Dock = DockStyle.Right;
                pnlButtons.Controls.Add(button);
            }

            pnlButtons.Dock = DockStyle.Bottom;
            pnlButtons.Height = 30;
            // WinForms docks controls from the end of the collection backwards, so the Fill grid,
            // added first, is laid out last and takes only the space left above the bottom panel.
            Controls.Add(grdList);
            Controls.Add(pnlButtons);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// The entries as edited, blank ones left out
        /// </summary>
        public List<string> List
        {
            get
            {
                // The grid's empty new-row has a null cell, which Convert.ToString turns into an
                // empty string that the filter drops; rows "a", " ", "b" give ["a", "b"].
                return grdList.Rows.Cast<DataGridViewRow>()
                    .Select(row => Convert.ToString(row.Cells[0].Value))
                    .Where(text => !string.IsNullOrWhiteSpace(text))
                    .ToList();
            }
        }

        private void btnFolder_Click(object sender, EventArgs e)
        {
            if (folderDialog.ShowDialog(this) == DialogResult.OK)
                grdList.Rows.Add(folderDialog.SelectedPath);
        }
    }
}
