using System;

namespace KellermanSoftware.NinjaDatabasePro
{
	/// <summary>
	/// Exception that arises from normal database operations
	/// </summary>
	public sealed class NinjaDbProException : Exception
	{
		public override string Message { get; }

		public NinjaDbProException(string message, params object[] formatArguments) 
		{
			// The message is built with string.Format, so literal braces in it must be doubled
			// when arguments are passed.
			Message = formatArguments != null && formatArguments.Length > 0
				? string.Format(message, formatArguments)
				: message;
		}
	}
}
