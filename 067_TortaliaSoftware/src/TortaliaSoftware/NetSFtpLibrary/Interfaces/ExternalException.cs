/*
 * Exception type carrying a message and optionally an inner exception, adding nothing beyond
 * System.Exception.
 */
namespace TortaliaSoftware.NetSFtpLibrary.Interfaces
{
    public class ExternalException : System.Exception
    {
        public ExternalException(string message)
            : base(message)
        {
        }

        public ExternalException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
