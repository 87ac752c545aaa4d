/*
 * Collects deserialized element values tagged with an integer index, then pours them in index
 * order into a collection object supplied up front. AddEntry only buffers; nothing reaches the
 * target until BuildTarget, which chooses how to fill it from the collection kind. Arrays of any
 * rank are filled in row-major order, lists by Add, and dictionaries from alternating key and
 * value entries. The object returned is the same one passed to the constructor.
 */
namespace Serialization.Internal
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using KellermanSoftware.Serialization;

    internal sealed class CollectionRebuilder
    {
        #region Fields Protected

        /// <summary>
        /// Entries in arrival order; sorting happens only inside BuildTarget, on a view, and the
        /// list itself stays unchanged.
        /// </summary>
        private readonly List<IndexedEntry> items;
        /// <summary>
        /// The collection instance being filled; its runtime type must match the kind, or the casts
        /// in BuildTarget throw InvalidCastException.
        /// </summary>
        private readonly object result;
        private TypeContext context;
        #endregion

        #region Kind

        public CollectionKind GetKind()
        {
            return this.context.Ⴃ;
        }

        private void SetKind(CollectionKind value)
        {
            this.context.Ⴃ = value;
        }
        #endregion

        #region Constructors

        #region  Initializes a new instance of the class using the specified result

        /// <summary>
        /// result must already exist, and arrays must already have their final size: arrays are
        /// filled in place, lists are appended to, and dictionaries are cleared and refilled.
        /// </summary>
        public CollectionRebuilder(CollectionKind collectionKind, object result)
        {
            this.SetKind(collectionKind);
            this.result = result;
            this.items = new List<IndexedEntry>();
        }
        #endregion

        #endregion
        #region Public Methods

        #region Build Target

        public object BuildTarget()
        {
            // OrderBy is stable, so entries with equal indices keep their arrival order; indices
            // only rank the entries, so gaps such as 0, 5, 9 still fill consecutive positions.
            var sorted = this.items.OrderBy(item => item.GetIndex());

            switch (this.GetKind())
            {
                case CollectionKind.Array:
                    {
                        Array array = (Array)this.result;
                        var rank = array.Rank;
                        // Lengths come from the existing array, so the entry count must not exceed
                        // its total size, or SetValue throws.
                        int[] Lengths = new int[rank];
                        for (int i = 0; i < rank; i++)
                        {
                            Lengths[i] = array.GetLength(i);
                        }

                        int[] Indices = new int[rank];

                        var index = 0;
                        foreach
                                (var item in sorted)
                        {
                            // An entry's rank among the sorted entries, not its stored index,
                            // decides its cell; Indices is reused and fully rewritten on every
                            // call.
                            CalculateIndices(index++, Indices, Lengths);
                            array.SetValue(item.GetValue(), Indices);
                        }

                        break;
                    }

                case CollectionKind.List:
                    {
                        var list = (IList)this.result;

                        foreach
                                (var item in sorted)
                        {
                            list.Add(item.GetValue());
                        }

                        break;
                    }

                case CollectionKind.Dictionary:
                    {
                        // Entries alternate key and value in index order: even positions are keys
                        // and odd positions are values, so an odd total leaves the last key
                        // unused.
                        bool isKey = false;
                        object key = null;

                        var dict = (IDictionary)this.result;
                        // Clearing first drops anything the instance already held, so the result
                        // contains only the rebuilt pairs.
                        dict.Clear();
                        foreach
                                (var item in sorted)
                        {
                            if (isKey)
                            {
                                // A repeated key makes Add throw for the standard dictionary types
                                // instead of overwriting the earlier value.
                                dict.Add(key, item.GetValue());
                            }
                            else
                            {
                                key = item.GetValue();
                            }

                            isKey = isKey ? false : true;
                        }

                        break;
                    }

                // Any other kind is rejected with a SerializerException whose message includes the
                // kind.
                default: throw new SerializerException(string.Format(MemberCache.DecodeString(15L, 1327808590, 4), this.GetKind()));
            }

            return this.result;
        }
        #endregion

        #region Add Entry
        /// <summary>
        /// Only buffers the pair; key is the ordering index, not a dictionary key.
        /// </summary>
        public void AddEntry(int key, object value)
        {
            this.items.Add(new IndexedEntry(key, value));
        }
        #endregion

        #endregion
        #region Static Methods Protected

        #region Calculate Indices

        /// <summary>
        /// Helper method for getting all the indices for a multidimension array
        /// </summary>
        /// <param name="currentItem">Current item we are examining</param>
        /// <param name="indexes">The array of indicies</param>
        /// <param name="lengths">The array of lengths</param>
        private static void CalculateIndices(int currentItem, int[] indexes, int[] lengths)
        {
            // Row-major split: each dimension takes the remaining item count divided by the
            // product of the later lengths, and the remainder carries on. Example: lengths [2, 3]
            // and item 4 give stride 3, so index 1 with remainder 1, then stride 1, so index 1,
            // giving [1, 1].
            int max = indexes.Length;
            bool canOperate = true;
            int item = currentItem;
            for (int x = 0; x < max; x++)
            {
                if (canOperate)
                {
                    int size = GetStride(x, lengths);
                    indexes[x] = item / size;
                    item %= size;
                    // Once nothing remains, the later dimensions are set to zero without dividing.
                    // Example: item 3 with lengths [2, 3] stops at [1, 0].
                    if (item == 0)
                    {
                        canOperate = false;
                    }
                }
                else
                {
                    indexes[x] = 0;
                }
            }
        }
        #endregion

        #region Get Stride

        /// <summary>
        /// Helper method for getting the number of items covered by one step of a dimension
        /// </summary>
        /// <param name="step">The dimension we are at in the loop</param>
        /// <param name="lengths">The array of lengths</param>
        /// <returns>The product of the lengths of all later dimensions</returns>
        private static int GetStride
            (int step, int[] lengths)
        {
            // Product of the lengths after dimension step, and 1 for the last dimension. Example:
            // lengths [2, 3, 4] give 12, 4 and 1.
            int result = 1;
            for (int i = step + 1; i < lengths.Length; i++)
            {
                result *= lengths[i];
            }
            
            return result;
        }
        #endregion

        #endregion

        #region Nested Classes Protected

        /// <summary>
        /// Small helper class for holding items we need to recreate a collection
        /// </summary>
        private sealed class IndexedEntry
        {
            #region Fields Protected

            /// <summary>
            /// The entry's index and value are kept in the holder's count and payload fields; the
            /// holder is created with the entry and never replaced.
            /// </summary>
            private MemberMapping.ValueHolder holder = new MemberMapping.ValueHolder();
            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the IndexedEntry class
            /// </summary>
            /// <param name="key">The item key</param>
            /// <param name="value">The item value</param>
            public IndexedEntry(int key, object value)
            {
                this.SetIndex(key);
                this.SetValue(value);
            }
            #endregion

            #region Properties

            public int GetIndex()
            {
                return this.holder.count;
            }

            private void SetIndex(int value)
            {
                this.holder.count = value;
            }

            public object GetValue()
            {
                return this.holder.payload;
            }

            private void SetValue(object value)
            {
                this.holder.payload = value;
            }
            #endregion
        }
        #endregion
    }
}
