using System;
using System.Runtime.InteropServices;

namespace KellermanSoftware.NinjaDatabasePro
{
  /// <summary>
  /// Custom exception that are raised by NinjaDb Pro.
  /// </summary>
  public sealed class NinjaDbProException : Exception
  {
    /// <summary>
    /// The exception message
    /// </summary>
    private readonly string _message;

    /// <summary>
    /// The exception message
    /// </summary>
    public override string Message
    {
      get { return _message; }
    }

    /// <summary>
    /// Constructor for the exception
    /// </summary>
    /// <param name="message">The message specifying the reason for the problem</param>
    /// <param name="formatArguments">Optional formatting arguments</param>
    public NinjaDbProException(string message, params object[] formatArguments)
    {
      // Message is formatted once at construction, so braces in a message without arguments must
      // still be valid format syntax or String.Format throws.
      _message = String.Format(message, formatArguments);
    }

    [StructLayout(LayoutKind.Auto)]
    internal struct Timing
    {
      internal DateTime Timestamp;
      internal long Elapsed;
      internal long Duration;
    }
  }
}
