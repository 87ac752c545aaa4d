using System;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace TortaliaSoftware.NetCodeGenerator
{
    /// <summary>
    /// Lays out the small settings dialogs: a label beside each field, then OK and Cancel
    /// </summary>
    internal static class DialogLayout
    {
        public static void Build(Form form, Size size, string[] labels, Control[] fields, Action ok)
        {
            form.StartPosition = FormStartPosition.CenterParent;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.ClientSize = size;

            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 170));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            for (int i = 0; i < labels.Length; i++)
            {
                table.Controls.Add(new KryptonLabel { Text = labels[i], AutoSize = true, Anchor = AnchorStyles.Left });
                table.Controls.Add(fields[i]);
            }

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8) };
            var btnCancel = new KryptonButton { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var btnOK = new KryptonButton { Text = "OK" };
            btnOK.Values.Image = Resources.button_ok;
            btnCancel.Values.Image = Resources.Exit16x16;
            btnOK.Click += (s, e) =>
            {
                try
                {
                    ok();
                }
                catch (Exception ex)
                {
                    GuiException.HandleException(ex);
                }
            };
            buttons.Controls.AddRange(new Control[] { btnCancel, btnOK });
            form.AcceptButton = btnOK;
            form.CancelButton = btnCancel;

            form.Controls.Add(table);
            form.Controls.Add(buttons);
        }
    }
}
