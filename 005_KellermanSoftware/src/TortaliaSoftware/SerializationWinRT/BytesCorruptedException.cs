/*
 * Raised by Compressor when compressed input fails validation; carries no message, inner exception
 * or extra data.
 */
using System;

namespace TortaliaSoftware.SerializationWinRT
{
    /// <summary>
    /// An exception thrown when the input bytes are not in the correct format
    /// </summary>
    public sealed class BytesCorruptedException : Exception
    {
        public BytesCorruptedException()
        {
            
        }
    }
}
