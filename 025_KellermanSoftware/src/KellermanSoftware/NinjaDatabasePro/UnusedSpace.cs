/*
 * An immutable region of a given SpaceType with an Offset and a Length, set once in the
 * constructor. UnusedSpacesManager looks these up by offset, by length, and by end position. For
 * example, offset 100 with length 20 has the end key 120, and the readonly fields keep all three
 * keys valid once stored.
 */
namespace KellermanSoftware.NinjaDatabasePro
{
    using KellermanSoftware.NinjaDatabasePro;

    internal sealed class UnusedSpace
    {
        private readonly SpaceType _unusedSpaceType;
        private readonly long _offset;
        private readonly long _length;

        public SpaceType UnusedSpaceType
        {
            get
            {
                return _unusedSpaceType;
            }
        }

        public long Offset
        {
            get
            {
                return _offset;
            }
        }

        public long Length
        {
            get
            {
                return _length;
            }
        }

        public UnusedSpace(SpaceType unusedSpaceType, long offset, long length)
        {
            _unusedSpaceType = unusedSpaceType;
            _offset = offset;
            _length = length;
        }
    }
}
