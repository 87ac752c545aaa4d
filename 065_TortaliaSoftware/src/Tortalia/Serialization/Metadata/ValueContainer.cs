/*
 * Gathers (position, value) pairs one at a time and later pours them into a dictionary, list or
 * array supplied at construction. SetValue only records each pair, and nothing touches the target
 * until BuildObject runs. BuildObject sorts the pairs by position, then fills the target in the
 * way the constructor's ContainerKind selects. For arrays, each element's sequence number becomes
 * a row-major multidimensional index through GetMdimensionalIndex and RankMultiplier.
 */
using System;
using System.Collections;
using System.Linq;
using TortaliaSoftware.Serialization;

namespace Tortalia.Serialization.Metadata
{
    /// <summary>
    /// Collects values by position and puts them into an array, list or dictionary
    /// </summary>
    internal sealed class ValueContainer
    {

        /// <summary>
        /// Used to store a value at an index
        /// </summary>
        private sealed class IndexedEntry
        {
            /// <summary>
            /// Used only for ordering in BuildObject. For arrays, an element's slot comes from its
            /// rank in the sorted order, not from this number directly.
            /// </summary>
            private int index;

            private object value;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="indexOrKey"></param>
            /// <param name="value"></param>
            public IndexedEntry(int indexOrKey, object value)
            {
                this.index = indexOrKey;
                this.value = value;
            }

            public int GetIndex()
            {
                return index;
            }

            public object GetValue()
            {
                return value;
            }
        }

        /// <summary>
        /// Where we are in the process of populating
        /// </summary>
        private ContainerKind currentState;

        /// <summary>
        /// Holds indexes to add to the array/IList/IDictionary
        /// </summary>
        private readonly System.Collections.Generic.List<IndexedEntry> indexHolders;

        /// <summary>
        /// Holds the object to populate
        /// </summary>
        private readonly object objectToPopulate;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="typeInfo"></param>
        /// <param name="instance"></param>
        public ValueContainer(ContainerKind typeInfo, object instance)
        {
            // The kind chosen here decides which branch of BuildObject runs and how
            // objectToPopulate is cast there.
            SetState(typeInfo);
            objectToPopulate = instance;
            indexHolders = new System.Collections.Generic.List<IndexedEntry>();
        }

        /// <summary>
        /// Get the current state
        /// </summary>
        /// <returns></returns>
        public ContainerKind GetKind()
        {
            return currentState;
        }

        /// <summary>
        /// Set the current state
        /// </summary>
        /// <param name="typeInfo"></param>
        private void SetState(ContainerKind typeInfo)
        {
            currentState = typeInfo;
        }

        /// <summary>
        /// Get the object after it has been populated
        /// </summary>
        /// <returns></returns>
        public object BuildObject()
        {
            // OrderBy is a stable sort, so entries with equal indices keep the order in which
            // SetValue added them.
            var ordered = indexHolders.OrderBy(p => p.GetIndex());

            switch (GetKind())
            {
                case ContainerKind.Dictionary:
                    var dict = (IDictionary)objectToPopulate;
                    // Sorted values alternate key then value, so positions 0 and 1 become one
                    // pair, 2 and 3 the next. With an odd count the last key is never added.
                    bool storeKey = false;
                    object key = null;

                    //clear all items
                    dict.Clear();

                    foreach (IndexedEntry holder in ordered)
                    {
                        if (storeKey)
                        {
                            // A repeated key makes Add throw, as the IDictionary contract
                            // requires.
                            dict.Add(key, holder.GetValue());
                        }
                        else
                        {
                            key = holder.GetValue();
                        }

                        //Alternate storing key and add to array
                        storeKey = !storeKey;
                    }

                    break;
                case ContainerKind.List:

                    var list = (IList)objectToPopulate;
                    // The list is not cleared first, so values are appended after anything it
                    // already holds.
                    foreach (IndexedEntry holder in ordered)
                    {
                        list.Add(holder.GetValue());
                    }

                    break;
                case ContainerKind.Array:
                    var ary = (Array)objectToPopulate;

                    //Stores ranks of array
                    //Ex: for an instance of Int16[3,5,6]...rank = 3

                    int rank = ary.Rank;

                    //Stores the dimensions of the array
                    int[] dimensions = new int[rank];

                    //Populate the dimensions
                    for (int x = 0; x < rank; x++)
                    {
                        // These per-dimension lengths feed RankMultiplier, for example [2,3] for a
                        // 2x3 array.
                        dimensions[x] = ary.GetLength(x);
                    }

                    //Hold the array indices
                    int[] indices = new int[rank];

                    // Counts elements in sorted order, so gaps in stored indices close up: indices
                    // 5 and 9 fill the first and second slots.
                    int i = 0;
                    //for an instance Int16[2,3]
                    //these would go in sequence : [0,0] [0,1], [0,2], [1,0], [1,1], [1,2]
                    foreach (IndexedEntry holder in ordered)
                    {
                        //Get the multi-dimensional index for this element based on index holder index
                        GetMdimensionalIndex(i++, indices, dimensions);

                        //Get value at current index and pass to CLR
                        ary.SetValue(holder.GetValue(), indices);
                    }

                    break;
                default:
                    //This should never happen
                    throw new SerializerException(String.Format("Please report this bug. Invalid type {0} in SerializationCopy.GetObject", GetKind()));
            }

            // This is the same instance that was passed to the constructor, now filled.
            return objectToPopulate;
        }

        /// <summary>
        /// Adds a value at a position in an array
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetValue(int index, object value)
        {
            // Only records the pair; entries stay unsorted until BuildObject.
            indexHolders.Add(new IndexedEntry(index, value));
        }

        /// <summary>
        /// Called to convert a 1 D index to a multidimensional index
        /// </summary>
        /// <param name="oneDimensionalIndex">Index to convert</param>
        /// <param name="indices">int array modeled after AL[0,0,0]</param>
        /// <param name="bounds">Bounds of the array</param>
        private static void GetMdimensionalIndex(int oneDimensionalIndex, int[] indices, int[] bounds)
        {
            int rank = indices.Length;
            // While true, each dimension takes a quotient and a remainder. Once the remainder
            // reaches zero, every later dimension must be zero and is set directly.
            bool zerosMode = true;
            int ndx = oneDimensionalIndex;

            for (int i = 0; i < rank; i++)
            {
                if (zerosMode)
                {
                    // Row-major conversion. For bounds [2,3] and index 4, dimension 0 has
                    // multiplier 3, so indices[0]=1 and ndx=1. Dimension 1 has multiplier 1, so
                    // indices[1]=1, giving [1,1].
                    int dimMult = RankMultiplier(i, bounds);
                    indices[i] = ndx / dimMult;
                    ndx %= dimMult;
                    if (ndx == 0) zerosMode = false;
                }
                else
                {
                    // The reset is needed because indices is reused between calls and still holds
                    // the previous element's values.
                    indices[i] = 0;
                }
            }
        }

        /// <summary>
        /// Rank multipler used by GetMDimensionalIndex
        /// </summary>
        /// <param name="rankIndex">Current index of rank</param>
        /// <param name="bounds">bounds of multi-dimensional array</param>
        /// <returns></returns>
        private static int RankMultiplier(int rankIndex, int[] bounds)
        {
            // Returns the product of the lengths of all dimensions after rankIndex. For bounds
            // [2,3,4] this gives 12, 4 and 1 for rankIndex 0, 1 and 2; the last is 1 because the
            // loop does not run.
            int result = 1;

            for (int i = rankIndex + 1; i < bounds.Length; i++)
            {
                result *= bounds[i];
            }

            return result;
        }
    }
}
