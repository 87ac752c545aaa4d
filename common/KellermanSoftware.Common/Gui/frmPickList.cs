using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;

namespace KellermanSoftware.Common.Gui
{
    /// <summary>
    /// Lets the user pick one item (or several, with MultiSelect) of a list. The parameters are the
    /// code generator's PickListParameters, which the Database Searcher shares.
    /// </summary>
    public class frmPickList : Form
    {
        private readonly ListBox lstItems;

        public frmPickList(PickListParameters parms)
        {
            Text = parms.Caption;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(360, 400);

            lstItems = new ListBox
            {
                Name = "lstItems",
                Dock = DockStyle.Fill,
                SelectionMode = parms.MultiSelect ? SelectionMode.MultiExtended : SelectionMode.One
            };
            if (parms.List != null)
                lstItems.Items.AddRange(parms.List.Cast<object>().ToArray());
            lstItems.DoubleClick += (s, e) => Accept();

            var note = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 36, Padding = new Padding(6), Text = parms.Note ?? string.Empty, Visible = !string.IsNullOrEmpty(parms.Note) };

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Name = "btnOK", Text = "OK" };
            ok.Click += (s, e) => Accept();
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            AcceptButton = ok;
            CancelButton = cancel;

            Controls.Add(lstItems);
            Controls.Add(note);
            Controls.Add(buttons);
        }

        /// <summary>
        /// The picked item; with MultiSelect the picked items joined by commas
        /// </summary>
        public string SelectedItem { get; private set; }

        /// <summary>
        /// Selects the item with this text, as a click on it would
        /// </summary>
        public void Select(string item)
        {
            lstItems.SelectedItem = item;
        }

        private void Accept()
        {
            if (lstItems.SelectedItems.Count == 0)
                return;

            SelectedItem = string.Join(",", lstItems.SelectedItems.Cast<object>().Select(Convert.ToString));
            DialogResult = DialogResult.OK;
        }
    }
}
