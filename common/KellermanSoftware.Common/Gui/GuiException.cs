using System;
using System.Windows.Forms;

namespace KellermanSoftware.Common.Gui
{
	/// <summary>
	/// Shows an exception to the user of a WinForms program.
	/// </summary>
	public static class GuiException
	{
		/// <summary>
		/// The caption of the error message
		/// </summary>
		public static string ProgramName { get; set; }

		public static void HandleException(Exception ex)
		{
			MessageBox.Show(ex.Message, ProgramName ?? Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// The message with the SQL that failed.
		/// </summary>
		public static void HandleException(Exception ex, string sql)
		{
			MessageBox.Show(ex.Message + Environment.NewLine + Environment.NewLine + sql, ProgramName ?? Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
