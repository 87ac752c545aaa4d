using System.Linq;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    using    System.Collections.Generic;

    /// <summary>
    /// Class that manages unused spaces
    /// </summary>
    internal sealed class UnusedSpacesManager
    {
        /// <summary>
        /// Contains all the unused spaces
        /// </summary>
        private readonly List<UnusedSpace> _unusedSpaces = new List<UnusedSpace>();
        
        /// <summary>
        /// Contains all the unused spaces by space type and offset
        /// </summary>
        private readonly Dictionary<SpaceType, Dictionary<long, UnusedSpace>> _unusedSpacesOffsets = new Dictionary<SpaceType, Dictionary<long, UnusedSpace>>();

        /// <summary>
        /// Contains all the unused spaces by space type and length
        /// </summary>
        private readonly Dictionary<SpaceType, SortedDictionary<long, List<UnusedSpace>>> _unusedSpacesLengths = new Dictionary<SpaceType, SortedDictionary<long, List<UnusedSpace>>>();

        /// <summary>
        /// Contains all the unused spaces by space type and offset + length
        /// </summary>
        private readonly Dictionary<SpaceType, Dictionary<long, UnusedSpace>> _unusedSpacesOffsetsAndLengths = new Dictionary<SpaceType, Dictionary<long, UnusedSpace>>();

        /// <summary>
        /// Gets an enumerable field that represents all unused spaces
        /// </summary>
        public IEnumerable<UnusedSpace> UnusedSpaces => _unusedSpaces;

        /// <summary>
        /// Gets the Unused spaces count
        /// </summary>
        public int UnusedSpacesCount => _unusedSpaces.Count;

        /// <summary>
        /// Clears all unused spaces
        /// </summary>
        public void ClearUnusedSpaces()
        {
            // All four collections must be cleared together, because lookups go through the
            // dictionaries while the count and enumeration come from the list.
            _unusedSpaces.Clear();
            _unusedSpacesOffsets.Clear();
            _unusedSpacesLengths.Clear();
            _unusedSpacesOffsetsAndLengths.Clear();
        }

        /// <summary>
        /// Adds an unused space to the collection
        /// </summary>
        /// <param name="unusedSpace"></param>
        public void Add(UnusedSpace unusedSpace)
        {

            // Each space is recorded in the list and in three per-type indexes, and Remove must
            // undo all four so that they stay consistent.
            _unusedSpaces.Add(unusedSpace);

            Dictionary<long, UnusedSpace> offsets;
            if (_unusedSpacesOffsets.ContainsKey(unusedSpace.UnusedSpaceType))
            {
                offsets = _unusedSpacesOffsets[unusedSpace.UnusedSpaceType];
                // The indexer overwrites any space already recorded at this offset, so a second
                // space with the same type and offset replaces the first in this index while both
                // stay in the list.
                offsets[unusedSpace.Offset] = unusedSpace;
            }
            else
            {
                _unusedSpacesOffsets.Add(unusedSpace.UnusedSpaceType, new Dictionary<long, UnusedSpace> { { unusedSpace.Offset, unusedSpace } });
            }

            SortedDictionary<long, List<UnusedSpace>> lengths;
            if (_unusedSpacesLengths.ContainsKey(unusedSpace.UnusedSpaceType))
            {
                lengths = _unusedSpacesLengths[unusedSpace.UnusedSpaceType];
                if (lengths.ContainsKey(unusedSpace.Length))
                {
                    // Several spaces can share a length, so each length key holds a list instead
                    // of a single space.
                    lengths[unusedSpace.Length].Add(unusedSpace);
                }
                else
                {
                    lengths.Add(unusedSpace.Length, new List<UnusedSpace> { unusedSpace });
                }
            }
            else
            {
                _unusedSpacesLengths.Add(unusedSpace.UnusedSpaceType, new SortedDictionary<long, List<UnusedSpace>> { { unusedSpace.Length, new List<UnusedSpace> { unusedSpace } } });
            }

            Dictionary<long, UnusedSpace> offsetsAndLengths;
            if (_unusedSpacesOffsetsAndLengths.ContainsKey(unusedSpace.UnusedSpaceType))
            {
                offsetsAndLengths = _unusedSpacesOffsetsAndLengths[unusedSpace.UnusedSpaceType];
                // Keyed by the end position, so a space at offset 100 with length 50 is stored
                // under 150; a freed region starting at 150 can find its left neighbour here.
                offsetsAndLengths[unusedSpace.Offset + unusedSpace.Length] = unusedSpace;
            }
            else
            {
                _unusedSpacesOffsetsAndLengths.Add(unusedSpace.UnusedSpaceType, new Dictionary<long, UnusedSpace> { { unusedSpace.Offset + unusedSpace.Length, unusedSpace } });
            }
        }

        /// <summary>
        /// Removes an unused space to the collection
        /// </summary>
        /// <param name="unusedSpace"></param>
        public void Remove(UnusedSpace unusedSpace)
        {
            // The removal relies on matching type, offset and length, so these fields must not
            // change while the space is in the collection.
            _unusedSpaces.Remove(unusedSpace);

            if (_unusedSpacesOffsets.ContainsKey(unusedSpace.UnusedSpaceType))
            {
                Dictionary<long, UnusedSpace> offsets = _unusedSpacesOffsets[unusedSpace.UnusedSpaceType];
                offsets.Remove(unusedSpace.Offset);
            }

            if (_unusedSpacesLengths.ContainsKey(unusedSpace.UnusedSpaceType))
            {
                SortedDictionary<long, List<UnusedSpace>> lengths = _unusedSpacesLengths[unusedSpace.UnusedSpaceType];
                if (lengths.ContainsKey(unusedSpace.Length))
                {
                    List<UnusedSpace> list = lengths[unusedSpace.Length];
                    // When this is the last space of its length, the whole key is dropped so the
                    // length search never finds an empty list.
                    if (list.Count == 1)
                    {
                        lengths.Remove(unusedSpace.Length);
                    }
                    else
                    {
                        // With several spaces of the same length, only this instance is taken out
                        // and the key stays.
                        list.Remove(unusedSpace);
                    }
                }
            }

            if (_unusedSpacesOffsetsAndLengths.ContainsKey(unusedSpace.UnusedSpaceType))
            {
                Dictionary<long, UnusedSpace> offsets = _unusedSpacesOffsetsAndLengths[unusedSpace.UnusedSpaceType];
                offsets.Remove(unusedSpace.Offset + unusedSpace.Length);
            }
        }

        /// <summary>
        /// Gets a list of unused spaces 
        /// </summary>
        /// <param name="spaceType"></param>
        /// <returns></returns>
        public List<UnusedSpace> GetUnusedSpaces(SpaceType spaceType)
        {
            var list = new List<UnusedSpace>();
            // A type with no recorded spaces gives an empty list, not null.
            if (_unusedSpacesOffsets.ContainsKey(spaceType))
            {
                // The result is a new list, so callers can add or remove spaces while iterating
                // it.
                list.AddRange(_unusedSpacesOffsets[spaceType].Values);             
            }

            return list;
        }

        /// <summary>
        /// Gets a single unused space 
        /// </summary>
        /// <param name="spaceType"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public UnusedSpace GetUnusedSpaceByOffset(SpaceType spaceType, long offset)
        {

            if (_unusedSpacesOffsets.ContainsKey(spaceType))
            {
                Dictionary<long, UnusedSpace> offsets = _unusedSpacesOffsets[spaceType];
                if (offsets.ContainsKey(offset))
                {
                    return offsets[offset];
                }
            }

            // Null means no space of this type starts exactly at this offset.
            return null;
        }

        /// <summary>
        /// Gets a single unused space. Useful for combining unused spaces
        /// </summary>
        /// <param name="spaceType"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public UnusedSpace GetUnusedSpaceByOffsetAndLength(SpaceType spaceType, long offset)
        {

            if (_unusedSpacesOffsetsAndLengths.ContainsKey(spaceType))
            {
                Dictionary<long, UnusedSpace> offsetsAndLengths = _unusedSpacesOffsetsAndLengths[spaceType];
                // The offset passed in is matched against end positions (offset plus length), so
                // this finds the space that ends where the given offset begins.
                if (offsetsAndLengths.ContainsKey(offset))
                {
                    return offsetsAndLengths[offset];
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a space that is equal in length or larger than the length parameter but smaller than any other space
        /// </summary>
        /// <param name="spaceType"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public UnusedSpace GetMinUnusedSpaceWithGreaterOrEqualLength(SpaceType spaceType, long length)
        {
            if (_unusedSpacesLengths.ContainsKey(spaceType))
            {
                SortedDictionary<long, List<UnusedSpace>> lengths = _unusedSpacesLengths[spaceType];
                // The keys are copied in ascending order so they can be indexed from the largest
                // downward.
                List<long> keyList = new List<long>(lengths.Keys);

                UnusedSpace unusedSpace = null;
                // The loop walks from the largest length down and stops at the first one that is
                // too short, so the last match kept is the smallest fitting length. With lengths
                // 10, 40 and 90, a request for 30 checks 90, then 40, stops at 10 and returns a
                // space of length 40.
                for (int i = keyList.Count - 1; i > -1; i--)
                {
                    if (keyList[i] >= length)
                    {
                        // Among spaces of the chosen length, the first one added is returned.
                        unusedSpace = lengths[keyList[i]].First();
                    }
                    else
                    {
                        break;
                    }
                }


                // Null when every length of this type is shorter than the request.
                return unusedSpace;
            }


            return null;

        }

    }
}
