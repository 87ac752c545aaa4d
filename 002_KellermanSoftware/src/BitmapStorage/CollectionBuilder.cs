/*
 * Gathers deserialized values tagged with an enumeration index and, once all are collected, writes
 * them in index order into a pre-created array, list or dictionary. Callers construct a
 * CollectionBuilder around the target object, call AddEntry for each value in any order, then call
 * Build exactly once to fill and return that same target. For arrays, each item's position in the
 * sorted order, not its stored index, is turned into row-major coordinates. MemberEntry and
 * TypedMemberInfo are holders that pair reflection metadata (field, property) with an instance or
 * element type and an optional nullable index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TortaliaSoftware.Serialization;

namespace BitmapStorage
{
        /// <summary>
        /// Accumulates indexed values for one target collection; only the Array, GenericIList and
        /// GenericIDictionary kinds can be built, and any other kind is accepted here but fails in
        /// Build.
        /// </summary>
        internal sealed class CollectionBuilder
        {
            /// <summary>
            /// Entries in arrival order; they are sorted only when Build runs, so AddEntry calls
            /// need not be ordered.
            /// </summary>
            private readonly List<IndexedItem> _keyValues;
            /// <summary>
            /// The target collection, filled in place and returned by Build; it must already be an
            /// Array, IList or IDictionary matching the kind.
            /// </summary>
            private readonly object _retValue;
            private CollectionKind _dictionaryType;

            /// <summary>
            /// Converts a flat row-major position into per-dimension indices written into
            /// currentArrayDimension. Example with lengths [2,3] and position 4: the stride for
            /// dimension 0 is 3, giving 4/3 = 1 with remainder 1; the stride for dimension 1 is 1,
            /// giving 1. The result is [1,1].
            /// </summary>
            private static void AssignMatrixDimension(int enumerationPosition, int[] currentArrayDimension,
                                                      int[] dimensionLengths)
            {
                var rank = currentArrayDimension.Length;
                var beginCalculations = true;
                var temp = enumerationPosition;

                for (var i = 0; i < rank; i++)
                {
                    if (beginCalculations)
                    {
                        var amount = CalculateTotalDimensionSize(i, dimensionLengths);
                        currentArrayDimension[i] = temp/amount;

                        temp = temp%amount;

                        // A zero remainder means every later coordinate is zero, so the division
                        // loop stops and the rest are set to 0. Every slot is still overwritten,
                        // which lets the caller reuse one index array.
                        if (temp == 0)
                            beginCalculations = false;
                    }
                    else
                    {
                        currentArrayDimension[i] = 0;
                    }
                }
            }

            /// <summary>
            /// Returns the stride of dimension subRank, the product of the lengths of all later
            /// dimensions. For the last dimension the loop never runs, so the result is 1.
            /// </summary>
            private static int CalculateTotalDimensionSize(int subRank, int[] dimensionLengths)
            {
                var amount = 1;

                for (var i = subRank + 1; i < dimensionLengths.Length; i++)
                    amount *= dimensionLengths[i];

                return amount;
            }


            public CollectionKind GetKind()
            {
                return _dictionaryType;
            }

            /// <summary>
            /// Creates a CollectionBuilder passing in the collection type and the collection that will be returned
            /// </summary>
            /// <param name="dictionaryType">The type of collection being used</param>
            /// <param name="retValue">The collection that is filled and returned</param>
            public CollectionBuilder(CollectionKind dictionaryType, object retValue)
            {
                SetDictionaryType(dictionaryType);
                _retValue = retValue;
                _keyValues = new List<IndexedItem>();
            }

            /// <summary>
            /// Sorts the objects by their enumeration index and then inserts them into the target collection
            /// </summary>
            public object Build()
            {
                // OrderBy is a stable sort, so entries with equal indices keep the order in which
                // they were added. The gaps between indices do not matter; only relative order
                // does.
                var sortedEnumeration = _keyValues.OrderBy(GetSortIndex);

                #region Arrays
                if (_dictionaryType == CollectionKind.Array)
                {
                    var ret = (Array) _retValue;

                    var rank = ret.Rank;
                    var dimensionSizes = new int[rank];

                    //Get the length for each rank dimension
                    for (var i = 0; i < rank; i++)
                    {
                        dimensionSizes[i] = (ret).GetLength(i);
                    }

                    var currentArrayDimension = new int[rank];
                    var count = 0;

                    // Elements are placed by their rank in the sorted sequence (0, 1, 2, …)
                    // starting at coordinate zero in each dimension. If there are more entries
                    // than the array has elements, the first coordinate exceeds its length and
                    // SetValue throws.
                    foreach (var KeyValue in sortedEnumeration)
                    {
                        AssignMatrixDimension(count++, currentArrayDimension, dimensionSizes);
                        ret.SetValue(KeyValue.GetValue(), currentArrayDimension);
                    }
                }
                #endregion
                #region Generic IList
                else if (_dictionaryType == CollectionKind.GenericIList)
                {
                    // Values are appended after anything already in the list. Unlike the
                    // dictionary branch, the list is not cleared first.
                    foreach (var KeyValue in sortedEnumeration)
                        ((IList)_retValue).Add(KeyValue.GetValue());
                }
                #endregion
                #region Generic IDictionary
                else if (_dictionaryType == CollectionKind.GenericIDictionary)
                {
                    // Sorted entries alternate key then value: entries 0 and 1 form the first
                    // pair, entries 2 and 3 the next. A final unpaired key is dropped, and an
                    // empty builder leaves the dictionary cleared.
                    var isKey = false;
                    object Key = null;

                    ((IDictionary)_retValue).Clear();

                    foreach (var KeyValue in sortedEnumeration)
                    {
                        if (isKey)
                            ((IDictionary)_retValue).Add(Key, KeyValue.GetValue());
                        else
                            Key = KeyValue.GetValue();

                        isKey = !isKey;
                    }
                }
                #endregion
                else
                    throw new SerializerException(string.Format(Localization.ErrorHasCollectionObjectCode, GetKind()));

                // Returns the same object passed to the constructor, not a copy.
                return _retValue;
            }

            private void SetDictionaryType(CollectionKind dictionaryType)
            {
                _dictionaryType = dictionaryType;
            }
            /// <summary>
            /// Adds an entry with the enumeration index and the object.
            /// </summary>
            /// <param name="enumerationIndex">The enumeration index of the object</param>
            /// <param name="value">The object that was deserialized</param>
            public void AddEntry(int enumerationIndex, object value)
            {
                // No duplicate check is made; a repeated index yields two entries that are ordered
                // by insertion.
                _keyValues.Add(new IndexedItem(enumerationIndex, value));
            }

            private static int GetSortIndex(IndexedItem SerializationKeyObject)
            {
                return SerializationKeyObject.GetIndex();
            }

            /// <summary>
            /// Simple object to retrieve later on to sort and return as an object
            /// </summary>
            private sealed class IndexedItem
        {
            /// <summary>
            /// Index and value are kept in a PendingItem's Index and Item members rather than in
            /// fields of this class.
            /// </summary>
            private readonly ObjectStorage.PendingItem _retValue = new ObjectStorage.PendingItem();
            public IndexedItem(int positionIndex, object value)
            {
                SetPositionIndex(positionIndex);
                SetValue(value);
            }

            public int GetIndex()
            {
                return _retValue.Index;
            }

            private void SetPositionIndex(int positionIndex)
            {
                _retValue.Index = positionIndex;
            }

            public object GetValue()
            {
                return _retValue.Item;
            }

            private void SetValue(object value)
            {
                _retValue.Item = value;
            }
        }

            /// <summary>
            /// Mutable pair of an index and a type; TypedMemberInfo stores its index and element
            /// type in one of these.
            /// </summary>
            internal sealed class ElementTypeInfo
            {
                internal int index;
                internal Type elementType;

                internal ElementTypeInfo()
                {
                }
            }
        }

        /// <summary>
        /// Holds an object together with the field or property it relates to, a member hash code
        /// and an optional array element index. Only the object can be replaced after construction,
        /// because SetValue is the only public setter.
        /// </summary>
        internal sealed class MemberEntry
        {
            private object _instance;
			private int _memberHashCode;
			private FieldInfo _fieldInfo;
            private PropertyInfo _propertyInfo;
            private int? _arrayElementValueIndex;

            public MemberEntry(object instance, int memberHashCode, FieldInfo fieldInfo, PropertyInfo propertyInfo, int? arrayElementValueIndex)
            {

                SetValue(instance);
				SetMemberHashCode(memberHashCode);
                SetFieldInfo(fieldInfo);
                SetPropertyInfo(propertyInfo);
                SetArrayElementValueIndex(arrayElementValueIndex);

            }

            #region Getter and setters for variables

			public object GetValue()
			{
				return _instance;
			}

			public void SetValue(object instance)
			{
				_instance = instance;
			}

			/// <summary>
			/// Returns the member hash code supplied at construction, despite the method's name.
			/// </summary>
			public int GetPosition()
			{
				return _memberHashCode;
			}

			private void SetMemberHashCode(int memberHashCode)
			{
				_memberHashCode = memberHashCode;
			}


			public FieldInfo GetField()
			{
				return _fieldInfo;
			}

			private void SetFieldInfo(FieldInfo fieldInfo)
			{
				_fieldInfo = fieldInfo;
			}

            public PropertyInfo GetProperty()
            {
                return _propertyInfo;
            }

            private void SetPropertyInfo(PropertyInfo propertyInfo)
            {
                _propertyInfo = propertyInfo;
            }

            /// <summary>
            /// Returns the optional array element index; null means no element position was given.
            /// </summary>
            public int? GetSequence()
            {
                return _arrayElementValueIndex;
            }

            private void SetArrayElementValueIndex(int? arrayElementValueIndex)
            {
                _arrayElementValueIndex = arrayElementValueIndex;
            }
            #endregion
        }

		/// <summary>
		/// Describes a member by its field or property, an index, an element type and an optional
		/// dictionary index. The index and type live in a private ElementTypeInfo.
		/// </summary>
		internal sealed class TypedMemberInfo
		{
			private FieldInfo _fieldInfo;
			private PropertyInfo _propertyInfo;
			private int? _dictionaryIndex;
			private CollectionBuilder.ElementTypeInfo _elementTypeInfo = new CollectionBuilder.ElementTypeInfo();

            public TypedMemberInfo(int index, Type type, FieldInfo fieldInfo, PropertyInfo propertyInfo, int? dictionaryIndex)
			{
				SetIndex(index);
			    SetElementType(type);
				SetFieldInfo(fieldInfo);
                SetPropertyInfo(propertyInfo);
                SetDictionaryIndex(dictionaryIndex);
            }

			#region Getter and Setter for variables

			public int GetIndex()
			{
				return _elementTypeInfo.index;
			}

			private void SetIndex(int index)
			{
				_elementTypeInfo.index = index;
			}

			public Type GetElementType()
			{
				return _elementTypeInfo.elementType;
			}

			/// <summary>
			/// Public, unlike the other setters, so the element type can be replaced after
			/// construction while the index stays fixed.
			/// </summary>
			public void SetElementType(Type type)
			{
				_elementTypeInfo.elementType = type;
			}

			public FieldInfo GetField()
			{
				return _fieldInfo;
			}

			private void SetFieldInfo(FieldInfo fieldInfo)
			{
				_fieldInfo = fieldInfo;
			}

			public PropertyInfo GetProperty()
			{
				return _propertyInfo;
			}

			private void SetPropertyInfo(PropertyInfo propertyInfo)
			{
				_propertyInfo = propertyInfo;
			}

			/// <summary>
			/// Returns the optional dictionary index passed to the constructor; it is null when
			/// none was given.
			/// </summary>
			public int? GetSequence()
			{
				return _dictionaryIndex;
			}

            private void SetDictionaryIndex(int? dictionaryIndex)
			{
				_dictionaryIndex = dictionaryIndex;
			}

			#endregion
		}
}
