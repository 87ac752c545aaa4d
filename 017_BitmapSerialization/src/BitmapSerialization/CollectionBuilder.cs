/*
 * Gathers values tagged with an integer position and later writes them, in ascending position
 * order, into a collection instance it was handed up front. Callers create the builder with a
 * CollectionKind and the empty target, call Add for each value in any order, then call Build.
 * Build sorts the buffered entries and dispatches on the kind. Arrays are filled in row-major
 * order across all dimensions via ToMultiIndex and GetStride, lists are appended to, and
 * dictionaries are cleared and then filled from alternating key and value entries. Build returns
 * the same instance it was given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TortaliaSoftware.Serialization;

namespace BitmapSerialization
{
    /// <summary>
    /// Used to reconstruct arrays, dictionaries, and lists. 
    /// </summary>
    internal sealed class CollectionBuilder
    {
        /// <summary>
        /// Values that have been serialized but not assigned
        /// </summary>
        private readonly List<IndexedEntry> entries;

        /// <summary>
        /// The instance we are creating
        /// </summary>
        private readonly object instance;

        /// <summary>
        /// The type of instance we are creating
        /// </summary>
        private FieldDescriptor.KindHolder kindHolder = new FieldDescriptor.KindHolder();
        
        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="type">The type of instance we will be creating</param>
        /// <param name="instance">The instance of the object</param>
        public CollectionBuilder(CollectionKind type, object instance)
        {
            SetKind(type);
            this.instance = instance;
            entries = new List<IndexedEntry>();
        }
        
        /// <summary>
        /// The type of instance we are creating
        /// </summary>
        public CollectionKind GetKind()
        {
            return kindHolder.Kind;
        }

        private void SetKind(CollectionKind kind)
        {
            kindHolder.Kind = kind;
        }

        /// <summary>
        /// Assign all of the values to the instance. Can return an array, list, or dictionary
        /// </summary>
        public object Build()
        {
            // OrderBy is a stable sort, so entries sharing a position keep the order in which Add
            // received them. The stored position only decides this order; it is never used
            // directly as a slot number.
            var orderedEntries = entries.OrderBy(GetEntryPosition).ToList();

            switch (GetKind())
            {
                case CollectionKind.Array:
                {
                    var array = (Array)instance;
                
                    var rank = array.Rank;
                    var lengths = new int[rank];

                    for (int dimension = 0; dimension < rank; dimension++)
                    {
                        lengths[dimension] = array.GetLength(dimension);
                    }

                    var indices = new int[rank];
                    // Slots come from this running counter, not from each entry's stored position,
                    // so gaps collapse: entries added at 0, 5 and 7 land in flat slots 0, 1 and 2.
                    int position = 0;

                    foreach (var entry in orderedEntries)
                    {
                        // For a 2x3 array, flat positions 0 through 5 map to (0,0), (0,1), (0,2),
                        // (1,0), (1,1) and (1,2). More entries than the array holds produce a
                        // first index past its length, which Array.SetValue rejects with an
                        // exception.
                        ToMultiIndex(position++, indices, lengths);
                        array.SetValue(entry.GetValue(), indices);
                    }
                    break;
                }
                case CollectionKind.List:
                {
                    var list = (IList)instance;
                    foreach (var entry in orderedEntries)
                    {
                        // The list is appended to after whatever it already holds; unlike the
                        // dictionary case, it is not cleared first.
                        list.Add(entry.GetValue());                    
                    }
                    break;
                }
                case CollectionKind.Dictionary:
                {
                    bool isValue = false;
                    object key = null;
                    var dictionary = (IDictionary) instance;

                    // Clearing means any earlier contents of the instance are replaced by the
                    // decoded pairs.
                    dictionary.Clear();
                    
                    foreach (var entry in orderedEntries)
                    {
                        // Sorted entries alternate key, value, key, value. With positions 0 to 3
                        // holding "a", 1, "b", 2, the dictionary receives a→1 and b→2. An odd
                        // final entry is only kept as a pending key and is never added, and a
                        // repeated key makes IDictionary.Add throw.
                        if (isValue)
                        {
                            dictionary.Add(key, entry.GetValue());                        
                        }
                        else
                        {
                            key = entry.GetValue();
                        }

                        isValue = !isValue;
                    }
                    break;
                }
                default:
                    // Any kind other than array, list or dictionary raises SerializerException,
                    // with the kind formatted into its message.
                    throw new SerializerException(
                        string.Format(TortaliaSoftware.Serialization.Encryption.Ⴀ(null, 5, 1106353529, typeof(CollectionKind)), GetKind()));
            }

            // The result is the constructor's instance, changed in place rather than replaced.
            return instance;
        }

        /// <summary>
        /// Add a value
        /// </summary>
        /// <param name="index">The index</param>
        /// <param name="value">The value</param>
        public void Add(int index, object value)
        {
            // Values are only buffered here; nothing reaches the instance until Build runs.
            entries.Add(new IndexedEntry(index, value));
        }

        /// <summary>
        /// Converts a 1D index into an n dimensional index
        /// </summary>
        private static void ToMultiIndex(int flatIndex, int[] indices, int[] lengths)
        {
            int rank = indices.Length; 
            // Once the remainder reaches zero, every later index must be zero, so the loop stops
            // dividing and writes zeros.
            bool hasRemainder = true;
            int remainder = flatIndex;
            for (int dimension = 0; dimension < rank; dimension++)
            {
                if (hasRemainder)
                {
                    int stride = GetStride(dimension, lengths);
                    // With lengths [2,3] and flatIndex 4, dimension 0 has stride 3, giving index 1
                    // and remainder 1. Dimension 1 has stride 1, giving index 1 and remainder 0,
                    // so the result is (1,1).
                    indices[dimension] = remainder/stride;
                    remainder = remainder%stride;
                    if (remainder == 0)
                    {
                        hasRemainder = false;
                    }
                }
                else
                {
                    indices[dimension] = 0;
                }
            }
        }
            
        private static int GetStride(int dimension, int[] lengths)
        {
            // The stride is the product of the lengths of all later dimensions. For lengths
            // [2,3,4] it is 12, 4 and 1 for dimensions 0, 1 and 2, and the last dimension always
            // has stride 1.
            int stride = 1;

            for (int next = (dimension + 1); next < lengths.Length; next++)
            {
                stride *= lengths[next];
            }

            return stride;
        }

        /// <summary>
        /// Key selector for the OrderBy in Build.
        /// </summary>
        private static int GetEntryPosition(IndexedEntry entry)
        {
            return entry.GetPosition();
        }
        
        /// <summary>
        /// Pairs a position with a value. Both live in the entry field, the position in Ⴃ and the
        /// value in Ⴗ, and they are written only by the constructor.
        /// </summary>
        private sealed class IndexedEntry
        {
            private TortaliaSoftware.Serialization.BytesCorruptedException.Ⴍ entry;

            public IndexedEntry(int position, object value)
            {
                SetPosition(position);
                SetValue(value);
            }

            /// <summary>
            /// The index
            /// </summary>
            public int GetPosition()
            {
                return entry.Ⴃ;
            }
            
            private void SetPosition(int position)
            {
                IndexedEntry self = this;
                int newPosition = position;
                self.entry.Ⴃ = newPosition;
            }

            /// <summary>
            /// The value
            /// </summary>
            public object GetValue()
            {
                return entry.Ⴗ;
            }
            
            private void SetValue(object value)
            {
                IndexedEntry self = this;
                object newValue = value;
                self.entry.Ⴗ = newValue;
            }
        }
    }
}
