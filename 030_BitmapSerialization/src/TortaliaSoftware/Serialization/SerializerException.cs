using System;
using System.Linq;

namespace TortaliaSoftware.Serialization
{
	/// <summary>
	/// Any exceptions from the Serializer will follow this Exception pattern
	/// </summary>    
	public class SerializerException : Exception
	{

	    #region Constructors
		/// <SUMMARY>
		/// Constructs and throws a new exception
		/// </SUMMARY>		
		public SerializerException() : base()
		{
		}

		/// <SUMMARY>
		/// Constructs and throws a new exception
		/// </SUMMARY>		
		public SerializerException(string message) : base(message)
		{
		}

        /// <SUMMARY>        
		/// Constructs and throws a new exception
		/// </SUMMARY>		
		public SerializerException(string message, Exception innerException) : base(message, innerException)
		{
		}
		#endregion
	 }
}
