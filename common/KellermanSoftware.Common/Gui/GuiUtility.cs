using System.Windows.Forms;

namespace KellermanSoftware.Common.Gui
{
	/// <summary>
	/// Message boxes of a WinForms program.
	/// </summary>
	public static partial class GuiUtility
	{
		public static void MessageBoxWarning(string text, string caption)
		{
			MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
	}
}
