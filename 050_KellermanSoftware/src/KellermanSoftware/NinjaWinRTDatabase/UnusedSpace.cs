namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// A block of free space in the file database that is all available at the given offset
    /// </summary>
    internal sealed class UnusedSpace
    {
        /// <summary>
        /// Offset and Length are bytes in the data file. A block covers Offset up to Offset +
        /// Length - 1.
        /// </summary>
        private readonly SpaceType _unusedSpaceType;
        private readonly long _offset;
        private readonly long _length;

        public SpaceType UnusedSpaceType
        {
            get { return _unusedSpaceType; }            
        }

        public long Offset
        {
            get { return _offset; }            
        }

        public long Length
        {
            get { return _length; }            
        }

        /// <summary>
        /// Initialize a new block of free space
        /// </summary>
        /// <param name="unusedSpaceType">The type of free space</param>
        /// <param name="offset">The offset into the data file</param>
        /// <param name="length">The number of bytes in the free space</param>
        public UnusedSpace(SpaceType unusedSpaceType, long offset, long length)
        {                        
            // Values are fixed at construction. A changed block needs a new instance.
            _unusedSpaceType = unusedSpaceType;                        
            _offset = offset;
            _length = length;                      
        }
    }
}
