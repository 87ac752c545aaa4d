/*
 * Collects position and value pairs through Add in any order; Build then sorts them by position
 * and writes them into the collection handed to the constructor. The collection's kind decides
 * how: array elements are filled in row-major order, list items are appended, and dictionary items
 * are taken alternately as key and value. Build must run after the last Add, and it returns the
 * same collection object it was given rather than a new one. GetIndices and GetReverseCoefficient
 * turn a running count into per-dimension indices for multi-dimensional arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using KellermanSoftware.SerializationWinRT;
using static TortaliaSoftware.SerializationWinRT.Compressor;

namespace KellermanSoftware.Internal
{
    /// <summary>
    /// Used for array and collection types to eliminate duplication
    /// </summary>
    internal sealed class ObjectAssembler
    {
        /// <summary>
        /// List of assignments to make to the object
        /// </summary>
        private readonly List<IndexedItem> _assignments;

        /// <summary>
        /// Collection that is deserializing and its kind
        /// </summary>
        private CollectionState _state = new CollectionState();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="kind">Kind of collection</param>
        /// <param name="collection">Collection that is deserializing</param>
        public ObjectAssembler(CollectionKind kind, object collection)
        {
            SetKind(kind);
            _state.Value = collection;

            _assignments = new List<IndexedItem>();
        }

        /// <summary>
        /// Kind of collection
        /// </summary>
        public CollectionKind GetKind()
        {
            return _state.Kind;
        }

        private void SetKind(CollectionKind value)
        {
            _state.Kind = value;
        }

        /// <summary>
        /// Assign all the targets
        /// </summary>
        public object Build()
        {
            // OrderBy is stable and lazy: equal positions keep the order they were added in, and
            // sorting happens only when a case below enumerates it. Positions only rank items and
            // are not used as indices, so positions 9, 2 and 5 fill slots 0, 1 and 2 with the
            // values at 2, 5 and 9.
            var sortedAssignments = _assignments.OrderBy(m => m.GetPosition());
            Array targetArray;
            int dimensionCount;
            int[] dimensionLengths;
            int linearIndex;
            int[] indices;

            switch (GetKind())
            {
                case CollectionKind.Array:
                    targetArray = (Array)_state.Value;

                    dimensionCount = targetArray.Rank;
                    dimensionLengths = new int[dimensionCount];

                    for (int i = 0; i < dimensionCount; i++)
                    {
                        dimensionLengths[i] = targetArray.GetLength(i);
                    }

                    indices = new int[dimensionCount];

                    linearIndex = 0;
                    // linearIndex counts sorted items, not positions. Fewer items than elements
                    // leave the trailing elements untouched, while more items than elements
                    // produce an index past the first dimension, and SetValue then throws
                    // IndexOutOfRangeException.
                    foreach (IndexedItem fieldValue in sortedAssignments)
                    {
                        GetIndices(linearIndex++, indices, dimensionLengths);
                        targetArray.SetValue(fieldValue.GetValue(), indices);
                    }

                    break;

                case CollectionKind.List:
                    // Items are appended after whatever the list already holds; unlike the
                    // dictionary case, the list is not cleared first.
                    foreach (IndexedItem fieldValue in sortedAssignments)
                    {
                        ((IList)_state.Value).Add(fieldValue.GetValue());
                    }
                    break;

                case CollectionKind.Dictionary:
                    bool dictInner = false;
                    object dictionaryKey = null;

                    ((IDictionary)_state.Value).Clear();

                    // dictInner flips on every item, so sorted items pair up as key, then value.
                    // With an odd count, the last key is read but never added. Dictionary and
                    // Hashtable throw ArgumentException when a key repeats.
                    foreach (IndexedItem fieldValue in sortedAssignments)
                    {
                        if (dictInner)
                        {
                            ((IDictionary)_state.Value).Add(dictionaryKey, (fieldValue as IndexedItem).GetValue());
                        }
                        else
                        {
                            dictionaryKey = (fieldValue as IndexedItem).GetValue();
                        }

                        dictInner = !dictInner;
                    }

                    break;

                default:
                    // Any kind other than Array, List or Dictionary fails here, before anything is
                    // written to the collection.
                    throw new SerializerException(string.Format("Unsupported collection type"));
            }

            return _state.Value;
        }

        /// <summary>
        /// Add an assignment after deserializing
        /// </summary>
        /// <param name="index">Linear value assignment element</param>
        /// <param name="value">The value</param>
        public void Add(int index, object value)
        {
            // Positions need not be unique or contiguous; they are only compared when Build sorts.
            _assignments.Add(new IndexedItem(index,value));
        }

        /// <summary>
        /// Get the indices for the index of the assignment
        /// </summary>
        /// <param name="linearIndex"></param>
        /// <param name="indices"></param>
        /// <param name="lengths"></param>
        private static void GetIndices(int linearIndex, int[] indices, int[] lengths)
        {
            // Decomposes linearIndex in row-major order. For lengths [2,3,4] and 17, dimension 0
            // gets 17/12 = 1 remainder 5, dimension 1 gets 5/4 = 1 remainder 1, and dimension 2
            // gets 1/1 = 1, giving [1,1,1]. Once the remainder reaches zero the remaining slots
            // are set to 0, the same result division would give. Every slot is written because
            // Build reuses one indices array across calls.
            var numDims = indices.Length;
            var hasRemainder = true;
            var curr = linearIndex;

            for (var i = 0; i < numDims; i++)
            {
                if (hasRemainder)
                {
                    var reverseCoefficient = GetReverseCoefficient(i, lengths);
                    indices[i] = curr/reverseCoefficient;

                    curr = curr%reverseCoefficient;

                    if (curr == 0)
                    {
                        hasRemainder = false;
                    }
                }
                else
                {
                    indices[i] = 0;
                }
            }
        }

        /// <summary>
        /// Get the reverse coefficient of the index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="lengths"></param>
        /// <returns></returns>
        private static int GetReverseCoefficient(int index, int[] lengths)
        {
            // This is the product of the lengths after index, which is 1 for the last dimension.
            // If a later dimension has length zero the result is 0, and the division in GetIndices
            // throws DivideByZeroException.
            var result = 1;

            for (var i = index + 1; i < lengths.Length; i++)
            {
                result *= lengths[i];
            }

            return result;
        }

        /// <summary>
        /// Represents a value assignment by linear value position
        /// </summary>
        private sealed class IndexedItem
        {
            /// <summary>
            /// The value to assign
            /// </summary>
            private object _value;

            /// <summary>
            /// Linear value position
            /// </summary>
            private ItemIndex _position;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="index">Linear index</param>
            /// <param name="value">The value</param>
            public IndexedItem(int index, object value)
            {
                SetPosition(index);
                SetValue(value);
            }

            /// <summary>
            /// Linear index of value
            /// </summary>
            public int GetPosition()
            {
                return _position.Index;
            }

            private void SetPosition(int value)
            {
                // _position is a mutable struct held in a non-readonly field, so this write lands
                // in the field itself; copying it to a local first would lose the write.
                _position.Index = value;
            }

            /// <summary>
            /// The value
            /// </summary>
            public object GetValue()
            {
                return _value;
            }

            private void SetValue(object value)
            {
                _value = value;
            }
        }

        /// <summary>
        /// Holds a linear index
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct ItemIndex
        {
            internal int Index;
        }
    }
}
