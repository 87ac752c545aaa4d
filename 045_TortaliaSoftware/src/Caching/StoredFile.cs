/*
 * Wraps a byte array together with a timestamp taken at construction and its length, which stays 0
 * when the content is null; SharedBuffer is static and shared across instances.
 */
using System;

namespace Caching
{
    internal sealed class StoredFile
    {
        internal static byte[] SharedBuffer;

        public DateTime Timestamp { get; set; }
        public byte[] Content { get; private set; }
        public long Length { get; private set; }
        
        public StoredFile(byte[] content)
        {
            Timestamp = DateTime.Now;
            Content = content;
            Length = 0;

            if ((Content != null)) 
            {
                Length = Content.Length;
            }   
            
        }
    }
}
