/*
 * Shows a modal message box with an OK button and an exclamation icon.
 */
using System.Windows.Forms;

namespace KellermanSoftware.Common.Gui
{
	public static partial class GuiUtility
	{
		public static void MessageBoxExclamation(string text, string caption)
		{
			MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}
	}
}
