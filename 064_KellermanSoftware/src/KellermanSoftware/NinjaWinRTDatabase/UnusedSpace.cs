/*
 * Holds an immutable description of one region: its space type, starting offset and length, all
 * set once in the constructor and exposed read-only.
 */
namespace KellermanSoftware.NinjaWinRTDatabase
{
    internal sealed class UnusedSpace
    {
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

        private readonly SpaceType _unusedSpaceType;
        private readonly long _offset;
        private readonly long _length;

        /// <summary>
        /// No checks are made, so zero or negative values are kept as given.
        /// </summary>
        public UnusedSpace(SpaceType unusedSpaceType, long offset, long length)
        {
            _unusedSpaceType = unusedSpaceType;
            _offset = offset;
            _length = length;
        }
    }
}
