/*
 * Shows information and yes/no message boxes, and builds a small modal dialog at runtime that
 * reads one line of text and is disposed once it closes.
 */
using System.Drawing;
using System.Windows.Forms;

namespace KellermanSoftware.Common.Gui
{
	/// <summary>
	/// Information and yes/no boxes, and a one-line text prompt.
	/// </summary>
	public static partial class GuiUtility
	{
		public static void MessageBoxOk(string text, string caption)
		{
			MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static DialogResult MessageBoxYesNo(string text, string caption)
		{
			return MessageBox.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
		}

		/// <summary>
		/// The text entered, or an empty string when the prompt is cancelled.
		/// </summary>
		public static string InputBox(string prompt, string caption, string defaultValue)
		{
			using (Form form = new Form { Text = caption, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ClientSize = new Size(360, 110) })
			{
				Label label = new Label { Text = prompt, Location = new Point(10, 10), Size = new Size(340, 20) };
				TextBox text = new TextBox { Name = "txtInput", Text = defaultValue, Location = new Point(10, 35), Size = new Size(340, 20) };
				// Setting DialogResult on each button makes a click close the modal form with that
				// result, so no click handlers are needed.
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(194, 70) };
				Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(275, 70) };
				form.Controls.AddRange(new Control[] { label, text, ok, cancel });
				// AcceptButton and CancelButton make Enter and Escape act as OK and Cancel.
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				// The text is read before the using block disposes the form; closing by the title
				// bar also gives a non-OK result and so an empty string.
				return form.ShowDialog() == DialogResult.OK ? text.Text : string.Empty;
			}
		}
	}
}
