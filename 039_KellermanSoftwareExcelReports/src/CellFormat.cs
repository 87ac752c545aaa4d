namespace KellermanSoftware.ExcelReports
{
	/// <summary>
	/// How a cell should be displayed in the Worksheet
	/// </summary>
	public enum CellFormat
	{
		/// <summary>
		/// Microsoft Default
		/// </summary>
		General,
		/// <summary>
		/// Text
		/// </summary>
		Text,
		/// <summary>
		/// Currency. Default format is $#,##0.00
		/// </summary>
		Currency,
		/// <summary>
		/// Percent.  Default format is 0.00%.
		/// </summary>
		Percent,
		/// <summary>
		/// Number.  Default format is #,##0.
		/// </summary>
		Integer,
		/// <summary>
		/// Number.  Default format is #,##0.00.
		/// </summary>
		Real,
		/// <summary>
		/// Default format is dddd, mmmm dd, yyyy
		/// </summary>
		LongDate,
		/// <summary>
		/// Culture-Aware: Short date
		/// </summary>
		ShortDate,
		/// <summary>
		/// Culture-Aware: Short time
		/// </summary>
		Time,
		/// <summary>
		/// Culture-Aware: Short date and Short time
		/// </summary>
		DateAndTime,
		/// <summary>
		/// Default format is 0.00E+00
		/// </summary>
		Scientific,
		/// <summary>
		/// Excel culture-specific custom format. This is the correct format string for the .NET Framework Globalization.CultureInfo
		/// </summary>
		CustomExcel,
		/// <summary>
		/// Culture specific custom format. This is the correct format string for the .NET Framework Globalization.CultureInfo
		/// </summary>
		CustomNet
	}
}
