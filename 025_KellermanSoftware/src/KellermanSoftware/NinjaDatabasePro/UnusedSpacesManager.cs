namespace KellermanSoftware.NinjaDatabasePro
{
    using System.Collections.Generic;
    using System.Linq;

    using KellermanSoftware.NinjaDatabasePro;

    /// <summary>
    /// Tracks free space per SpaceType with lookups by start offset, by end offset (Offset +
    /// Length), and by length.
    /// </summary>
    internal sealed class UnusedSpacesManager
    {
        #region Declarations

        /// <summary>
        /// This list holds all the unused spaces - contains the same objects as the dictionaries
        /// </summary>
        private readonly List<UnusedSpace> _unusedSpaces = new List<UnusedSpace>();

        /// <summary>
        /// For easy sorting and searches based on an offset
        /// </summary>
        private readonly Dictionary<SpaceType, Dictionary<long, UnusedSpace>> _unusedSpacesOffsets = new Dictionary<SpaceType, Dictionary<long, UnusedSpace>>();

        /// <summary>
        /// For easy sorting and searches based on a length
        /// </summary>
        private readonly Dictionary<SpaceType, SortedDictionary<long, List<UnusedSpace>>> _unusedSpacesLengths = new Dictionary<SpaceType, SortedDictionary<long, List<UnusedSpace>>>();

        /// <summary>
        /// For easy sorting and searches based on an offset + a length
        /// </summary>
        private readonly Dictionary<SpaceType, Dictionary<long, UnusedSpace>> _unusedSpacesOffsetsAndLengths = new Dictionary<SpaceType, Dictionary<long, UnusedSpace>>();
        #endregion

        #region Public Properties

        public IEnumerable<UnusedSpace> UnusedSpaces
        {
            get
            {
                return _unusedSpaces;
            }
        }

        public int UnusedSpacesCount
        {
            get
            {
                return _unusedSpaces.Count;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// All four collections are cleared together so they stay consistent.
        /// </summary>
        public void ClearUnusedSpaces()
        {
            _unusedSpaces.Clear();
            _unusedSpacesOffsets.Clear();
            _unusedSpacesLengths.Clear();
            _unusedSpacesOffsetsAndLengths.Clear();
        }

        /// <summary>
        /// The same object goes into all four collections, and Remove depends on that to find it
        /// again by its own Offset and Length.
        /// </summary>
        public void Add(UnusedSpace unusedSpace)
        {
            //Add to the general collection
            _unusedSpaces.Add(unusedSpace);

            //Add to the offset collection
            if (_unusedSpacesOffsets.ContainsKey(unusedSpace.UnusedSpaceType))
            {
                // A second space with the same type and Offset replaces the earlier one in this
                // map, but both remain in the general list.
                _unusedSpacesOffsets[unusedSpace.UnusedSpaceType][unusedSpace.Offset] = unusedSpace;
            }
            else
            {
                _unusedSpacesOffsets.Add(
                    unusedSpace.UnusedSpaceType,
                    new Dictionary<long, UnusedSpace> { { unusedSpace.Offset, unusedSpace } });
            }

            //Add to the lengths collection
            if (_unusedSpacesLengths.ContainsKey(unusedSpace.UnusedSpaceType))
            {
                SortedDictionary<long, List<UnusedSpace>> sortedList = _unusedSpacesLengths[unusedSpace.UnusedSpaceType];

                if (sortedList.ContainsKey(unusedSpace.Length))
                {
                    // Spaces of equal length share one bucket, kept in the order they were added.
                    sortedList[unusedSpace.Length].Add(unusedSpace);
                }
                else
                {
                    sortedList.Add(
                        unusedSpace.Length,
                        new List<UnusedSpace> { unusedSpace });
                }
            }
            else
            {
                _unusedSpacesLengths.Add(
                    unusedSpace.UnusedSpaceType,
                    new SortedDictionary<long, List<UnusedSpace>> { { unusedSpace.Length, new List<UnusedSpace> { unusedSpace } } });
            }

            //Add to the offsets and lengths collection
            if (_unusedSpacesOffsetsAndLengths.ContainsKey(unusedSpace.UnusedSpaceType))
            {
                // Keyed by end position. Example: offset 100 with length 50 is stored under 150,
                // so a block that starts at 150 can find this neighbour.
                _unusedSpacesOffsetsAndLengths[unusedSpace.UnusedSpaceType][unusedSpace.Offset + unusedSpace.Length] = unusedSpace;
            }
            else
            {
                _unusedSpacesOffsetsAndLengths.Add(
                    unusedSpace.UnusedSpaceType,
                    new Dictionary<long, UnusedSpace> { { unusedSpace.Offset + unusedSpace.Length, unusedSpace } });
            }
        }

        /// <summary>
        /// The space passed in must match the one added, since each map is looked up by its Offset,
        /// Length and Offset + Length.
        /// </summary>
        public void Remove(UnusedSpace unusedSpace)
        {
            //Remove from general collection
            _unusedSpaces.Remove(unusedSpace);

            //Remove from offset collection
            if (_unusedSpacesOffsets.ContainsKey(unusedSpace.UnusedSpaceType))
            {
                _unusedSpacesOffsets[unusedSpace.UnusedSpaceType].Remove(unusedSpace.Offset);
            }

            //Remove from lengths collection
            if (_unusedSpacesLengths.ContainsKey(unusedSpace.UnusedSpaceType))
            {
                var sortedList = _unusedSpacesLengths[unusedSpace.UnusedSpaceType];

                if (sortedList.ContainsKey(unusedSpace.Length))
                {
                    var genericList = sortedList[unusedSpace.Length];

                    // When this is the only entry, the whole length key is dropped so no empty
                    // bucket is left.
                    if (genericList.Count == 1)
                    {
                        sortedList.Remove(unusedSpace.Length);
                    }
                    else
                    {
                        // Equal-length spaces are told apart by reference, so only this exact
                        // object is removed.
                        genericList.Remove(unusedSpace);
                    }
                }
            }

            //Remove from offsets and lengths collection
            if (_unusedSpacesOffsetsAndLengths.ContainsKey(unusedSpace.UnusedSpaceType))
            {
                _unusedSpacesOffsetsAndLengths[unusedSpace.UnusedSpaceType].Remove(unusedSpace.Offset + unusedSpace.Length);
            }
        }

        /// <summary>
        /// Get a list of all the unused spaces of a type
        /// </summary>
        public List<UnusedSpace> GetUnusedSpaces(SpaceType spaceType)
        {
            // Built from the offset map, so a space displaced by a duplicate offset does not
            // appear here.
            var returnVal = new List<UnusedSpace>();

            if (_unusedSpacesOffsets.ContainsKey(spaceType))
            {
                // A new list is returned each call, so callers can change it without affecting the
                // manager.
                returnVal.AddRange(_unusedSpacesOffsets[spaceType].Values);
            }

            return returnVal;
        }

        /// <summary>
        /// Get an unused space by offset and type. Returns NULL if not found
        /// </summary>
        public UnusedSpace GetUnusedSpaceByOffset(SpaceType spaceType, long offset)
        {
            if (_unusedSpacesOffsets.ContainsKey(spaceType))
            {
                Dictionary<long, UnusedSpace> dicOffsets = _unusedSpacesOffsets[spaceType];

                if (dicOffsets.ContainsKey(offset))
                {
                    return dicOffsets[offset];
                }
            }

            return null;
        }

        /// <summary>
        /// Get an unused space by exact offset + length or NULL
        /// </summary>
        public UnusedSpace GetUnusedSpaceByOffsetAndLength(SpaceType spaceType, long offset)
        {
            if (_unusedSpacesOffsetsAndLengths.ContainsKey(spaceType))
            {
                Dictionary<long, UnusedSpace> dic = _unusedSpacesOffsetsAndLengths[spaceType];

                if (dic.ContainsKey(offset))
                {
                    return dic[offset];
                }
            }

            return null;
        }

        /// <summary>
        /// Get the lowest unused space that is larger than the specified length or null
        /// </summary>
        public UnusedSpace GetMinUnusedSpaceWithGreaterOrEqualLength(SpaceType spaceType, long length)
        {
            if (_unusedSpacesLengths.ContainsKey(spaceType))
            {
                var sortedList = _unusedSpacesLengths[spaceType];
                // The keys are copied into a list so they can be walked by index from the largest
                // down.
                var dictionaryKeys = new List<long>(sortedList.Keys);

                UnusedSpace returnValue = null;

                //Start with the highest length and move down the list
                //As soon as we find an item that is too small, we can stop looking
                for (int index = dictionaryKeys.Count - 1; index > -1; index--)
                {
                    if (dictionaryKeys[index] < length)
                    {
                        break; //We have enough, we should find the smallest one we can
                    }

                    // Within a length bucket, the space added first is returned.
                    returnValue = sortedList[dictionaryKeys[index]].First();
                }

                return returnValue;
            }

            // Also null when no space of this type is large enough.
            return null;
        }
        #endregion
    }
}
