/*
 * Collects values tagged with an integer position and, when BuildResult runs, writes them in
 * ascending position order into the collection given to the constructor, which is then returned.
 * The kind decides how: an array is filled in row-major order, a list is appended to, and a
 * dictionary is cleared and refilled from alternating key and value entries. Positions need not
 * arrive in order or be contiguous, because only their relative order is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ReflectionHelpers
{
    sealed internal class CollectionBuilder
    {
        private readonly List<CollectionBuilder.IndexedValue> items;
        /// <summary>
        /// Only the constructor sets this, through the private SetMode, so the kind never changes
        /// afterwards.
        /// </summary>
        CollectionKind mode;
        StringTable.ObjectBox target;

        public CollectionBuilder(CollectionKind kind, object collection)
        {
            this.SetMode(kind);
            target.Value = collection;
            items = new List<CollectionBuilder.IndexedValue>();
        }

        [System.Runtime.CompilerServices.SpecialName]
        public CollectionKind GetMode()
        {
            return mode;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetMode(CollectionKind kind)
        {
            mode = kind;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public object BuildResult()
        {
            // OrderBy is a stable sort, so entries that share an index keep the order Add received
            // them in. Gaps don't matter: indices 5, 2 and 9 fill slots 0, 1 and 2.
            IOrderedEnumerable<CollectionBuilder.IndexedValue> ordered = items.OrderBy(item => item.ReadIndex());
            switch (GetMode())
            {
                case CollectionKind.Array:
                    {
                        // With CollectionKind.Array the target must be an Array, or this cast
                        // throws.
                        Array array = (Array)target.Value;
                        int rank = array.Rank;
                        int[] lengths = new int[rank];
                        for (int dimension = 0; dimension < rank; dimension++)
                        {
                            lengths[dimension] = array.GetLength(dimension);
                        }

                        int[] indices = new int[rank];
                        int position = 0;
                        // Elements past the last entry are left as they were. More entries than
                        // elements makes SetValue throw, because the first index runs past its
                        // dimension.
                        foreach (CollectionBuilder.IndexedValue item in ordered)
                        {
                            ComputeIndices(position++, indices, lengths);
                            array.SetValue(item.ReadValue(), indices);
                        }
                    }
                    break;
                case CollectionKind.List:
                    // Entries are appended after whatever the list already holds, since the list
                    // is not cleared first.
                    foreach (CollectionBuilder.IndexedValue item in ordered)
                    {
                        ((IList)target.Value).Add(item.ReadValue());
                    }
                    break;
                case CollectionKind.Dictionary:
                    {
                        bool isValue = false;
                        object key = null;
                        ((IDictionary)target.Value).Clear();
                        // Sorted entries alternate key, value, key, value. With an odd count the
                        // last key is never added.
                        foreach (CollectionBuilder.IndexedValue item in ordered)
                        {
                            if (isValue)
                            {
                                ((IDictionary)target.Value).Add(key, item.ReadValue());
                            }
                            else
                            {
                                key = item.ReadValue();
                            }

                            isValue = !isValue;
                        }
                    }
                    break;
                default:
                    {
                        // Any other kind is rejected with a SerializerException whose message is a
                        // StringTable format string filled with the mode.
                        string bw = StringTable.DecodeString(9, 1226136483, 5);
                        object[] bt = new object[1];
                        bt[0] = GetMode();
                        throw new TortaliaSoftware.SerializationWinRT.SerializerException(string.Format(bw, bt));
                    }
            }

            return target.Value;
        }

        public void Add(int index, object value)
        {
            items.Add(new CollectionBuilder.IndexedValue(index, value));
        }

        /// <summary>
        /// Turns a flat row-major position into one index per dimension by dividing by each stride.
        /// For lengths [2,3], position 4 gives 4/3=1 remainder 1, then 1/1=1, so [1,1].
        /// </summary>
        private static void ComputeIndices(int position, int[] indices, int[] lengths)
        {
            int rank = indices.Length;
            bool remaining = true;
            int rest = position;
            for (int dimension = 0; dimension < rank; dimension++)
            {
                if (remaining)
                {
                    int stride = GetStride(dimension, lengths);
                    indices[dimension] = rest / stride;
                    rest %= stride;
                    // Once the remainder is zero, every later index is zero. They are written
                    // explicitly because the indices array is reused across calls and would
                    // otherwise keep stale values. For lengths [2,3], position 3 gives [1,0].
                    if (rest == 0)
                    {
                        remaining = false;
                    }
                }
                else
                {
                    indices[dimension] = 0;
                }
            }
        }

        /// <summary>
        /// Multiplies the lengths after the given dimension, so the last dimension's stride is 1.
        /// For lengths [2,3,4], dimension 0 gives 12.
        /// </summary>
        private static int GetStride(int dimension, int[] lengths)
        {
            int stride = 1;
            for (int next = dimension + 1; next < lengths.Length; next++)
            {
                stride *= lengths[next];
            }

            return stride;
        }

        private sealed class IndexedValue
        {
            int index;
            object value;
            public IndexedValue(int index, object value)
            {
                this.SetIndex(index);
                SetValue(value);
            }

            [System.Runtime.CompilerServices.SpecialName]
            public int ReadIndex()
            {
                return index;
            }

            [System.Runtime.CompilerServices.SpecialName]
            private void SetIndex(int newIndex)
            {
                index = newIndex;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public object ReadValue()
            {
                return value;
            }

            [System.Runtime.CompilerServices.SpecialName]
            private void SetValue(object newValue)
            {
                value = newValue;
            }
        }
    }
}
