namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// Represents a range of bytes
    /// </summary>
    internal class ByteRange
    {
        private long _start;
        private long _end;

        /// <summary>
        /// A new byte range
        /// </summary>
        /// <param name="start">Start</param>
        /// <param name="end">End</param>
        public ByteRange(long start, long end)
        {
            _start = start;
            _end = end;
        }

        /// <summary>
        /// Determine if the supplied number falls in this range
        /// </summary>
        /// <param name="bytes">Number of bytes</param>
        /// <returns>True if the bytes are in this range</returns>
        public bool isIn(long bytes)
        {
            // Both ends are inclusive, so a range of 0 to 1024 accepts exactly 1024 bytes. No
            // check is made that start is not after end; such a range matches nothing.
            return (bytes >= _start && bytes <= _end);
        }

        /// <summary>
        /// A friendly representation of this range
        /// </summary>
        /// <returns>String</returns>
        public override string ToString()
        {
            return "From " + _start + " to " + _end + " bytes";
        }
    }
}
