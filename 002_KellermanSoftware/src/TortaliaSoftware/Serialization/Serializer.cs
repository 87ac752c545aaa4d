namespace TortaliaSoftware.Serialization
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Media.Imaging;
    using System.Text.RegularExpressions;
    using BitmapStorage;

    /// <summary>
    /// Serializes and Deserializes well formed .NET objects with both properties and fields
    /// This class is not thread safe because of the work queues held by each instance
    /// Supports generics and nested generics, circular references, WriteableBitmap and Nullable of enum
    /// </summary>
    public class Serializer
    {
        #region Variables and Properties

        /// <summary>
        /// Serialization methods will ignore the properties, case sensitive
        /// </summary>
        public static Dictionary<Type, List<string>> IgnoreProperties = new Dictionary<Type, List<string>>();

        /// <summary>
        /// The calling assembly, searched when a custom type can not be resolved
        /// </summary>
        private static Assembly _additionalAssembly;

        /// <summary>
        /// Caching reflection results
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, FieldInfo>> _field
            = new Dictionary<Type, Dictionary<string, FieldInfo>>();

        /// <summary>
        /// Caching reflection results
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, PropertyInfo>> _property
            = new Dictionary<Type, Dictionary<string, PropertyInfo>>();

        /// <summary>
        /// Caching reflection results
        /// </summary>
        private static readonly Dictionary<string, Type> _type = new Dictionary<string, Type>();

        /// <summary>
        /// Caching reflection results
        /// </summary>
        private static readonly Dictionary<string, Type> _customType = new Dictionary<string, Type>();

        /// <summary>
        /// Cached regular expression used to strip version information
        /// </summary>
        private static Regex _regularExpression = new Regex(CollectionBuilder.ResolveString(typeof(Serializer), 1378653035, 8, 3));

        /// <summary>
        /// Work queues and references for the current operation
        /// </summary>
        private SerializerException.SerializerState _state;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public Serializer()
        {
            _additionalAssembly = Assembly.GetCallingAssembly();
            ResetWorkItems();
        }

        /// <summary>
        /// Sets the work items to the beginning state
        /// </summary>
        private void ResetWorkItems()
        {
            _state.ReadQueue = new Queue<PendingValue>();
            _state.WriteQueue = new Queue<TypedMemberInfo>();
            _state.References = new List<object>();
            _state.Entries = new List<MemberEntry>();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Serializes the given object into a byte array
        /// </summary>
        /// <typeparam name="T">Type of the object to serialize</typeparam>
        /// <param name="objectToSerialize">Object to serialize</param>
        /// <returns>Serialized bytes in a compact format</returns>
        /// <exception cref="SerializerException">An error in Serializer</exception>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "The typeof(T) ensures it is not Null")]
        public byte[] Serialize<T>(T objectToSerialize)
        {
            return Serialize(objectToSerialize, typeof(T));
        }

        /// <summary>
        /// Serializes the given object into a byte array
        /// Use this method for classes that are not known at compile time (lesser performance)
        /// </summary>
        /// <param name="objectToSerialize">Object to serialize</param>
        /// <param name="typeOfTheObject">Type of the object to serialize</param>
        /// <returns>Serialized bytes in a compact format</returns>
        /// <exception cref="SerializerException">An error in Serializer</exception>
        public byte[] Serialize(object objectToSerialize, Type typeOfTheObject)
        {
            byte[] result;

            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                _state.References.Clear();
                _state.ReadQueue.Clear();
                _state.ReadQueue.Enqueue(new PendingValue(objectToSerialize, typeOfTheObject));

                while (_state.ReadQueue.Count > 0)
                {
                    SerializeObject(writer, _state.ReadQueue.Dequeue());
                }

                result = stream.ToArray();
            }

            return result;
        }

        /// <summary>
        /// Deserializes the given bytes into an object
        /// </summary>
        /// <typeparam name="T">Type of the object to serialize</typeparam>
        /// <param name="serializedBytes">Serialized bytes</param>
        /// <returns>The deserialized object</returns>
        /// <exception cref="SerializerException">An error in Serializer</exception>
        public T Deserialize<T>(byte[] serializedBytes)
        {
            return (T)Deserialize(serializedBytes, typeof(T));
        }

        /// <summary>
        /// Deserializes the given bytes into an object
        /// Use this method for classes that are not known at compile time (lesser performance)
        /// </summary>
        /// <param name="serializedBytes">Serialized bytes</param>
        /// <param name="typeOfTheObject">Type of the object to serialize</param>
        /// <returns>The deserialized object</returns>
        /// <exception cref="SerializerException">An error in Serializer</exception>
        public object Deserialize(Byte[] serializedBytes, Type typeOfTheObject)
        {
            object result;

            using (Stream stream = new MemoryStream(serializedBytes))

            using (BinaryReader reader = new BinaryReader(stream))
            {
                _state.References.Clear();
                _state.Entries.Clear();
                _state.WriteQueue.Clear();
                _state.Entries.Add(new MemberEntry(GetDefaultValue(typeOfTheObject), -1, null, null, null));
                _state.WriteQueue.Enqueue(new TypedMemberInfo(0, typeOfTheObject, null, null, null));

                while (_state.WriteQueue.Count > 0)
                {
                    try
                    {
                        DeserializeObject(reader, _state.WriteQueue.Dequeue());
                    }
                    catch (EndOfStreamException)
                    {
                        throw new BytesCorruptedException();
                    }
                }

                for (int i = _state.Entries.Count - 1; i > 0; i--)
                {
                    MemberEntry workItem = _state.Entries[i];

                    if (workItem.GetValue() is CollectionBuilder)
                    {
                        object propertyValue = ((CollectionBuilder)workItem.GetValue()).Build();

                        if (workItem.GetField() != null)
                        {
                            (workItem.GetField()).SetValue(
                                _state.Entries[workItem.GetPosition()].GetValue(), propertyValue);
                        }
                        else if (workItem.GetProperty() != null)
                        {
                            (workItem.GetProperty()).SetValue(
                                _state.Entries[workItem.GetPosition()].GetValue(), propertyValue, null);
                        }
                        else if (workItem.GetPosition() == 0)
                        {
                            _state.Entries[0].SetValue(propertyValue);
                        }
                        else
                        {
                            int? listIndex = workItem.GetSequence();
                            if (listIndex != null)
                            {
                                ((CollectionBuilder)_state.Entries[workItem.GetPosition()].GetValue()).AddEntry(
                                        workItem.GetSequence().Value, propertyValue);
                            }
                        }
                    }
                    else
                    {
                        if (workItem.GetField() != null)
                        {
                            (workItem.GetField()).SetValue(_state.Entries[workItem.GetPosition()].GetValue(),
                                                           workItem.GetValue());
                        }
                        else if (workItem.GetProperty() != null)
                        {
                            (workItem.GetProperty()).SetValue(
                                _state.Entries[workItem.GetPosition()].GetValue(), workItem.GetValue(), null);
                        }
                        else
                        {
                            int? listIndex = workItem.GetSequence();
                            if (listIndex != null)
                            {
                                ((CollectionBuilder)_state.Entries[workItem.GetPosition()].GetValue()).AddEntry(
                                        workItem.GetSequence().Value, workItem.GetValue());
                            }
                        }
                    }
                }

                result = _state.Entries[0].GetValue();
            }

            return result;
        }
        #endregion
		
        #region Serialization Methods

        /// <summary>
        /// Serializes an object
        /// </summary>
        /// <param name="writer">Binary writer</param>
        /// <param name="currentItem">Work item</param>
        private void SerializeObject(BinaryWriter writer, PendingValue currentItem)
        {
            bool isNullable = IsNullable(currentItem.GetObjectType());
            Type runtimeType = (!isNullable && currentItem.GetObject() != null) ? currentItem.GetObject().GetType() : currentItem.GetObjectType();
            Type objectType = (isNullable) ? Nullable.GetUnderlyingType(currentItem.GetObjectType()) : runtimeType;

            //The object is null or object is of a different type
            WriteObjectHeader(writer, isNullable, runtimeType);

            if (IsDefaultValue(currentItem.GetObject(), currentItem.GetObjectType()))
            {
                writer.Write((byte)0);
                return;
            }

            writer.Write((byte)1);

            if (IsSimpleType(objectType))
            {
                WriteSimpleType(writer, currentItem.GetObject(), (Type)objectType);
            }
            else if (currentItem.GetObject() is WriteableBitmap)
            {
                BitmapCodec.WriteBitmap(writer, (WriteableBitmap)currentItem.GetObject());
            }
            else if (currentItem.GetObject() is BitArray)
            {
                SerializeBitArray(writer, (BitArray)currentItem.GetObject());
            }
            else if (typeof(Array).IsAssignableFrom(runtimeType))
            {
                SerializeArray(writer, (Array)currentItem.GetObject());
            }
            else if (typeof(IList).IsAssignableFrom(runtimeType))
            {
                SerializeList(writer, (IList)currentItem.GetObject());
            }
            else if (typeof(IDictionary).IsAssignableFrom(runtimeType))
            {
                SerializeDictionary(writer, (IDictionary)currentItem.GetObject());
            }
            else
            {
                SerializeComplex(writer, currentItem.GetObject(), (Type)objectType);
            }
        }

        /// <summary>
        /// Serializes a bit array
        /// </summary>
        /// <param name="writer">Binary writer</param>
        /// <param name="theBitArray">Bit Array</param>
        private void SerializeBitArray(BinaryWriter writer, BitArray theBitArray)
        {
            writer.Write(theBitArray.Length);

            //Write all the booleans
            bool[] boolArray = new bool[theBitArray.Length];

            theBitArray.CopyTo(boolArray, 0);
            foreach (bool value in boolArray)
            {
                writer.Write(value);
            }
        }

        /// <summary>
        /// Serializes an array
        /// </summary>
        /// <param name="writer">Binary writer</param>
        /// <param name="theArray">Array</param>
        private void SerializeArray(BinaryWriter writer, Array theArray)
        {
            int rank = theArray.Rank;

            writer.Write(rank);

            //Write the lengths
            int theRank;
            for (theRank = 0; theRank < rank; theRank++)
            {
                writer.Write(theArray.GetLength(theRank));
            }

            Type type = theArray.GetType().GetElementType();
            if (type == typeof(byte) && rank == 1)
            {
                writer.Write((byte[])theArray);
                return; //We did not queue any additional work items it is self contained
            }

            foreach (object arrayInstance in theArray)
            {
                _state.ReadQueue.Enqueue(new PendingValue(arrayInstance, type));
            }
        }

        /// <summary>
        /// Serializes a list
        /// </summary>
        /// <param name="writer">Binary writer</param>
        /// <param name="theList">List</param>
        private void SerializeList(BinaryWriter writer, IList theList)
        {
            int objectCount = theList.Count;
            writer.Write(objectCount);

            //Determine if this object type derives from List<T>, if so find T
            Type listType = theList.GetType();
            if (listType.BaseType != null && listType.BaseType.FullName.Contains(CollectionBuilder.ResolveString(typeof(CollectionBaseType), 1378653175, 0, 2)))
            {
                listType = listType.BaseType;
            }

            Type type = (listType.IsGenericType) ? listType.GetGenericArguments()[0] : typeof(object);

            for (int i = 0; i < objectCount; i++)
            {
                _state.ReadQueue.Enqueue(new PendingValue(theList[i], type));
            }
        }

        /// <summary>
        /// Serializes a dictionary
        /// </summary>
        /// <param name="writer">Binary writer</param>
        /// <param name="theDictionary">Dictionary</param>
        private void SerializeDictionary(BinaryWriter writer, IDictionary theDictionary)
        {
            int objectCount = theDictionary.Count;
            writer.Write(objectCount);

            //Determine if this object type derives from Dictionary<T, K>, if so find T and K
            Type dictionaryType = theDictionary.GetType();
            if (dictionaryType.BaseType != null && dictionaryType.BaseType.FullName.Contains(CollectionBuilder.ResolveString(typeof(MemberEntry), 1378653064, 14, 3)))
            {
                dictionaryType = dictionaryType.BaseType;
            }

            Type keyType = (dictionaryType.IsGenericType) ? dictionaryType.GetGenericArguments()[0] : typeof(object);
            Type valueType = (dictionaryType.IsGenericType) ? dictionaryType.GetGenericArguments()[1] : typeof(object);

            foreach (DictionaryEntry entry in theDictionary)
            {
                _state.ReadQueue.Enqueue(new PendingValue(entry.Key, keyType));
                _state.ReadQueue.Enqueue(new PendingValue(entry.Value, valueType));
            }
        }

        /// <summary>
        /// Serializes a complex type
        /// </summary>
        /// <param name="writer">Binary writer</param>
        /// <param name="currentValue">Current object being serialized</param>
        /// <param name="type">Type of the object to serialize</param>
        private void SerializeComplex(BinaryWriter writer, object currentValue, Type type)
        {
            int referenceIndex = _state.References.IndexOf(currentValue);

            if (referenceIndex == -1)
            {
                writer.Write((byte)1);
                _state.References.Add(currentValue);

                object fieldDictionary = GetFields(type);

                writer.Write((UInt16)(fieldDictionary as Dictionary<string, FieldInfo>).Count);
                foreach (KeyValuePair<string, FieldInfo> kvp in fieldDictionary as Dictionary<string, FieldInfo>)
                {
                    _state.ReadQueue.Enqueue(new PendingValue(kvp.Value.GetValue(currentValue), kvp.Value.FieldType));
                    writer.Write(kvp.Key);
                }

                //Get all of the properties of the object
                object properties = GetProperties(type);

                writer.Write((UInt16)(properties as Dictionary<string, PropertyInfo>).Count);
                foreach (KeyValuePair<string, PropertyInfo> kvp in properties as Dictionary<string, PropertyInfo>)
                {
                    _state.ReadQueue.Enqueue(new PendingValue(kvp.Value.GetValue(currentValue, null), kvp.Value.PropertyType));
                    writer.Write(kvp.Key);
                }
            }
            else
            {
                writer.Write((byte)0);
                writer.Write(referenceIndex);
            }
        }
        #endregion
		
        #region Deserialization

        /// <summary>
        /// Deserializes the next object
        /// </summary>
        /// <param name="reader">Binary reader</param>
        /// <param name="currentItem">Work item</param>
        private void DeserializeObject(BinaryReader reader, TypedMemberInfo currentItem)
        {
            Type type = ReadObjectHeader(reader);

            if (currentItem != null && currentItem.GetElementType().IsInterface && !currentItem.GetElementType().IsAssignableFrom(type))
            {
                throw new SerializerException(string.Format(CultureInfo.InvariantCulture, "The type {0} in the stream does not implement {1}", type, currentItem.GetElementType()));
            }

            if (currentItem != null && (currentItem.GetElementType() == typeof(object) || currentItem.GetElementType().IsInterface || currentItem.GetElementType().IsAssignableFrom(type)))
            {
                currentItem.SetElementType(type);
            }

            ItemKind hasData = (ItemKind)reader.ReadByte();

            if (IsSimpleType(type))
            {
                ReadSimpleType(reader, currentItem, type, hasData);
            }
            else if (type == typeof(BitArray))
            {
                ReadBitArray(reader, currentItem, type, hasData);
            }
            else if (type == typeof(WriteableBitmap))
            {
                ReadWriteableBitmap(reader, currentItem, type, hasData);
            }
            else if (type.IsArray)
            {
                ReadArray(reader, currentItem, type, hasData);
            }
            else if (typeof(IList).IsAssignableFrom(type))
            {
                ReadList(reader, currentItem, type, hasData);
            }
            else if (typeof(IDictionary).IsAssignableFrom(type))
            {
                ReadDictionary(reader, currentItem, type, hasData);
            }
            else
            {
                try
                {
                    ReadComplex(reader, currentItem, type, hasData);
                }
                catch (MissingMethodException ex)
                {
                    throw new MissingMethodException(string.Format(CultureInfo.InvariantCulture, CollectionBuilder.ResolveString(typeof(CollectionBuilder), 1378652969, 15, 8), type.FullName), ex);
                }
            }
        }

        /// <summary>
        /// Deserializes a Writeable Bitmap
        /// </summary>
        /// <param name="reader">Binary reader</param>
        /// <param name="currentItem">Work item</param>
        /// <param name="type">Type being deserialized</param>
        /// <param name="hasData">Does the object have data?</param>
        private void ReadWriteableBitmap(BinaryReader reader, TypedMemberInfo currentItem, Type type, ItemKind hasData)
        {
            if (hasData == ItemKind.NoData)
            {
                PushCurrentValue(currentItem, null, type);
            }
            else
            {
                PushCurrentValue(currentItem, BitmapCodec.ReadBitmap(reader), typeof(WriteableBitmap));
            }
        }

        /// <summary>
        /// Deserializes a BitArray
        /// </summary>
        /// <param name="reader">Binary reader</param>
        /// <param name="currentItem">Work item</param>
        /// <param name="type">Type being deserialized</param>
        /// <param name="hasData">Does the object have data?</param>
        private void ReadBitArray(BinaryReader reader, TypedMemberInfo currentItem, Type type, ItemKind hasData)
        {
            if (hasData == ItemKind.NoData)
            {
                PushCurrentValue(currentItem, null, type);
            }
            else
            {
                int length = reader.ReadInt32();

                //Read all the booleans
                bool[] boolArray = new bool[length];
                for (int i = 0; i < length; i++)
                {
                    boolArray[i] = reader.ReadBoolean();
                }

                PushCurrentValue(currentItem, new BitArray(boolArray), typeof(BitArray));
            }
        }

        /// <summary>
        /// Deserialize an array
        /// </summary>
        /// <param name="reader">Binary reader</param>
        /// <param name="currentItem">Work item</param>
        /// <param name="type">Type being deserialized</param>
        /// <param name="hasData">Does the object have data?</param>
        private void ReadArray(BinaryReader reader, TypedMemberInfo currentItem, Type type, ItemKind hasData)
        {
            if (hasData == ItemKind.NoData)
            {
                PushCurrentValue(currentItem, null, type);
            }
            else
            {
                int rank = reader.ReadInt32();

                //Read the lengths
                int[] lengths = new int[rank];
                int arraySize = 0;

                int theRank;
                for (theRank = 0; theRank < rank; theRank++)
                {
                    lengths[theRank] = reader.ReadInt32();
                    if (theRank == 0)
                    {
                        arraySize = lengths[theRank];
                    }
                    else
                    {
                        arraySize = arraySize * lengths[theRank];
                    }
                }

                Type elementType = type.GetElementType();

                if (currentItem == null && elementType == typeof(byte) && rank == 1)
                {
                    reader.ReadBytes(arraySize);
                    return;
                }

                if (currentItem != null)
                {
                    if (elementType == typeof(byte) && rank == 1)
                    {
                        byte[] c = reader.ReadBytes(arraySize);
                        PushCurrentValue(currentItem, c, typeof(byte[]));
                        return;
                    }
                    else
                    {
                        //Add a collection placeholder for the array to be filled later on
                        _state.Entries.Add(new MemberEntry(
                            new CollectionBuilder(ValueKind.Array, Array.CreateInstance(elementType, lengths)), currentItem.GetIndex(),
                            currentItem.GetField(), currentItem.GetProperty(), currentItem.GetSequence()));
                    }
                }

                for (int i = 0; i < arraySize; i++)
                {
                    _state.WriteQueue.Enqueue(new TypedMemberInfo(_state.Entries.Count - 1, elementType, null, null, i));
                }
            }
        }

        /// <summary>
        /// Deserializes a list
        /// </summary>
        /// <param name="reader">Binary reader</param>
        /// <param name="currentItem">Work item</param>
        /// <param name="type">Type being deserialized</param>
        /// <param name="hasData">Does the object have data?</param>
        private void ReadList(BinaryReader reader, TypedMemberInfo currentItem, Type type, ItemKind hasData)
        {
            if (hasData == ItemKind.NoData)
            {
                PushCurrentValue(currentItem, null, type);
            }
            else
            {
                int itemCount = reader.ReadInt32();

                //Determine if this object type derives from List<T>, if so find T
                Type baseType = type;
                if (type.BaseType != null && type.BaseType.FullName.Contains(CollectionBuilder.ResolveString(type, 1378653170, 11, 7)))
                {
                    baseType = type.BaseType;
                }

                Type elementType = (baseType.IsGenericType) ? baseType.GetGenericArguments()[0] : typeof(object);

                if (currentItem != null)
                {
                    object listObject = CreateCollectionInstance(type, itemCount);
                    if (listObject != null)
                    {
                        _state.Entries.Add(new MemberEntry(
                              new CollectionBuilder(ValueKind.List, listObject), currentItem.GetIndex(),
                              currentItem.GetField(), currentItem.GetProperty(), currentItem.GetSequence()));
                    }
                }

                for (int i = 0; i < itemCount; i++)
                {
                    _state.WriteQueue.Enqueue(new TypedMemberInfo(_state.Entries.Count - 1, elementType, null, null, i));
                }
            }
        }

        /// <summary>
        /// Deserializes a dictionary
        /// </summary>
        /// <param name="reader">Binary reader</param>
        /// <param name="currentItem">Work item</param>
        /// <param name="type">Type being deserialized</param>
        /// <param name="hasData">Does the object have data?</param>
        private void ReadDictionary(BinaryReader reader, TypedMemberInfo currentItem, Type type, ItemKind hasData)
        {
            if (hasData == ItemKind.NoData)
            {
                PushCurrentValue(currentItem, null, type);
            }
            else
            {
                int itemCount = reader.ReadInt32();
                Type baseType = type;

                //Determine if this object type derives from Dictionary<K, T>, if so find K and T
                if (type.BaseType != null && type.BaseType.FullName.Contains(CollectionBuilder.ResolveString(typeof(MemberEntry), 1378653059, 14, 8)))
                {
                    baseType = type.BaseType;
                }

                Type keyType = (baseType.IsGenericType) ? baseType.GetGenericArguments()[0] : typeof(object);
                Type valueType = (baseType.IsGenericType) ? baseType.GetGenericArguments()[1] : typeof(object);

                if (currentItem != null)
                {
                    object dictionaryObject = CreateCollectionInstance(type, itemCount);
                    if (dictionaryObject != null)
                    {
                        _state.Entries.Add(new MemberEntry(
                                 new CollectionBuilder(ValueKind.Dictionary, dictionaryObject), currentItem.GetIndex(),
                                 currentItem.GetField(), currentItem.GetProperty(), currentItem.GetSequence()));
                    }
                }

                int listIndex = 0;
                for (int i = 0; i < itemCount; i++)
                {
                    _state.WriteQueue.Enqueue(new TypedMemberInfo(_state.Entries.Count - 1, keyType, null, null, listIndex++));
                    _state.WriteQueue.Enqueue(new TypedMemberInfo(_state.Entries.Count - 1, valueType, null, null, listIndex++));
                }
            }
        }

        /// <summary>
        /// Deserializes a simple type and stores it on its parent
        /// </summary>
        /// <param name="reader">Binary reader</param>
        /// <param name="currentItem">Work item</param>
        /// <param name="type">Type being deserialized</param>
        /// <param name="hasData">Does the object have data?</param>
        private void ReadSimpleType(BinaryReader reader, TypedMemberInfo currentItem, Type type, ItemKind hasData)
        {
            object value;

            switch (hasData)
            {
                case ItemKind.NoData:
                    value = GetDefaultValue(type);
                    break;
                case ItemKind.HasData:
                    Type workType = (IsNullable(type)) ? Nullable.GetUnderlyingType(type) : type;
                    value = ReadSimpleType(reader, workType);
                    break;
                default:
                    throw new SerializerException(string.Format(CultureInfo.InvariantCulture, CollectionBuilder.ResolveString(type, 1378653088, 1, 3), hasData));
            }

            PushCurrentValue(currentItem, value, type);
        }

        /// <summary>
        /// Stores a deserialized value on the field, property or collection of its parent, or as the parent itself
        /// </summary>
        /// <param name="currentItem">Work item</param>
        /// <param name="value">The deserialized value</param>
        /// <param name="type">Type of the deserialized value</param>
        private void PushCurrentValue(TypedMemberInfo currentItem, object value, Type type)
        {
            if (currentItem != null)
            {
                if (type != currentItem.GetElementType())
                {
                    value = ChangeType(value, type, currentItem.GetElementType());
                }

                MemberEntry parent = _state.Entries[currentItem.GetIndex()];

                if (currentItem.GetField() != null)
                {
                    (currentItem.GetField()).SetValue(parent.GetValue(), value);
                    return;
                }

                if (currentItem.GetProperty() != null)
                {
                    (currentItem.GetProperty()).SetValue(parent.GetValue(), value, null);
                    return;
                }

                int? listIndex = currentItem.GetSequence();
                if (listIndex.HasValue)
                {
                    ((CollectionBuilder)parent.GetValue()).AddEntry(currentItem.GetSequence().Value, value);
                    return;
                }

                parent.SetValue(value);
            }
        }

        /// <summary>
        /// Deserializes a complex type
        /// </summary>
        /// <param name="reader">Binary reader</param>
        /// <param name="currentItem">Work item</param>
        /// <param name="type">Type being deserialized</param>
        /// <param name="hasData">Does the object have data?</param>
        private void ReadComplex(BinaryReader reader, TypedMemberInfo currentItem,
                                    Type type, ItemKind hasData)
        {
            if (currentItem != null)
            {
                MemberEntry currentValue = _state.Entries[currentItem.GetIndex()];

                //This is the root object, the default can never be changed - handles structs as the root object
                if (currentItem.GetIndex() == 0 && object.Equals(currentValue.GetValue(), GetDefaultValue(currentItem.GetElementType())))
                {
                    if (type != currentItem.GetElementType() && currentItem.GetElementType().Name != type.Name)
                    {
                        throw new SerializerException(string.Format(CultureInfo.InvariantCulture, CollectionBuilder.ResolveString(typeof(CollectionBuilder), 1378652894, 6, 6), type, currentItem.GetElementType()));
                    }

                    if (hasData == ItemKind.NoData)
                    {
                        currentValue.SetValue(GetDefaultValue(currentItem.GetElementType()));
                        return;
                    }
                    else
                    {
                        reader.ReadByte();//Type or index number
                        object workObject = Activator.CreateInstance(currentItem.GetElementType());
                        currentValue.SetValue(workObject);

                        //Store the referenced object
                        _state.References.Add(workObject);
                    }
                }

                if (currentItem.GetField() != null)
                {
                    //Read the field value
                    if (hasData == ItemKind.NoData)
                    {
                        (currentItem.GetField()).SetValue(currentValue.GetValue(), GetDefaultValue(currentItem.GetElementType()));
                        return;
                    }
                    else
                    {
                        byte hasReference = reader.ReadByte();
                        if (hasReference == 0)
                        {
                            int referenceLocation = reader.ReadInt32();
                            //Reference to another object
                            (currentItem.GetField()).SetValue(currentValue.GetValue(), _state.References[referenceLocation]);
                            return;
                        }
                        else
                        {
                            //A new object
                            object workObject = Activator.CreateInstance(currentItem.GetElementType());
                            _state.Entries.Add(new MemberEntry(workObject, currentItem.GetIndex(),
                                                                            currentItem.GetField(), null, null));
                            _state.References.Add(workObject);
                        }
                    }
                }
                else if (currentItem.GetProperty() != null)
                {
                    //Read the property value
                    if (hasData == ItemKind.NoData)
                    {
                        (currentItem.GetProperty()).SetValue(
                             currentValue.GetValue(),
                             GetDefaultValue(currentItem.GetElementType()), null);
                        return;
                    }
                    else
                    {
                        byte hasReference = reader.ReadByte();
                        if (hasReference == 0)
                        {
                            int referenceLocation = reader.ReadInt32();
                            //Reference to another object
                            (currentItem.GetProperty()).SetValue(
                             currentValue.GetValue(),
                                _state.References[referenceLocation], null);
                            return;
                        }
                        else
                        {
                            //A new object
                            object workObject = Activator.CreateInstance(currentItem.GetElementType());
                            _state.Entries.Add(new MemberEntry(workObject, currentItem.GetIndex(),
                                                                            null, currentItem.GetProperty(), null));
                            _state.References.Add(workObject);
                        }
                    }
                }
                else
                {
                    int? listIndex = currentItem.GetSequence();
                    if (listIndex != null)
                    {
                        //Read the element value
                        if (hasData == ItemKind.NoData)
                        {
                            ((CollectionBuilder)currentValue.GetValue())
                                .AddEntry(currentItem.GetSequence().Value, GetDefaultValue(currentItem.GetElementType()));
                            return;
                        }
                        else
                        {
                            byte hasReference = reader.ReadByte();
                            if (hasReference == 0)
                            {
                                int referenceLocation = reader.ReadInt32();
                                //Reference to another object
                                ((CollectionBuilder)currentValue.GetValue())
                                    .AddEntry(currentItem.GetSequence().Value, _state.References[referenceLocation]);
                                return;
                            }
                            else
                            {
                                //A new object
                                object workObject = Activator.CreateInstance(currentItem.GetElementType());
                                _state.Entries.Add(new MemberEntry(workObject, currentItem.GetIndex(), null, null, currentItem.GetSequence()));
                                _state.References.Add(workObject);
                            }
                        }
                    }
                }
            }
            else
            {
                //We don't know the parent, skip a reference so we don't loose our spot
                if (reader.ReadByte() == 0)
                {
                    reader.ReadInt32();
                    return;
                }
            }

            PushFieldsAndProperties(reader, currentItem);
        }

        /// <summary>
        /// Pushes child objects onto the queue
        /// </summary>
        /// <param name="reader">Binary reader</param>
        /// <param name="currentItem">Work item</param>
        private void PushFieldsAndProperties(BinaryReader reader, TypedMemberInfo currentItem)
        {
            //Read the fields
            UInt16 fieldCount = reader.ReadUInt16();
            for (int i = 0; i < fieldCount; i++)
            {
                var fieldName = reader.ReadString();
                if (currentItem == null)
                {
                    _state.WriteQueue.Enqueue(null);
                    continue;
                }

                MemberInfo field = GetField(currentItem.GetElementType(), fieldName);
                if (!(field is FieldInfo))
                {
                    _state.WriteQueue.Enqueue(null);
                    continue;
                }

                _state.WriteQueue.Enqueue(new TypedMemberInfo(_state.Entries.Count - 1, ((FieldInfo)field).FieldType, (FieldInfo)field, null, null));
            }

            //Read the properties
            UInt16 propertyCount = reader.ReadUInt16();
            for (int i = 0; i < propertyCount; i++)
            {
                var propertyName = reader.ReadString();
                if (currentItem == null)
                {
                    _state.WriteQueue.Enqueue(null);
                    continue;
                }

                MemberInfo property = GetProperty(currentItem.GetElementType(), propertyName);
                if (!(property is PropertyInfo))
                {
                    _state.WriteQueue.Enqueue(null);
                    continue;
                }

                _state.WriteQueue.Enqueue(new TypedMemberInfo(_state.Entries.Count - 1, ((PropertyInfo)property).PropertyType, null, (PropertyInfo)property, null));
            }
        }

        #endregion
		
        #region Helper functions

        /// <summary>
        /// Returns the default value of a type
        /// </summary>
        /// <param name="type">Type to return the default value of</param>
        /// <returns>Typed default value</returns>
        private static object GetDefaultValue(Type type)
        {
            if (type.IsValueType == false)
            {
                return null;
            }

            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// Is the object the same as the default value type?
        /// </summary>
        /// <param name="value">Value to compare</param>
        /// <param name="type">The type tp compare with</param>
        /// <returns>True if the same</returns>
        private static bool IsDefaultValue(Object value, Type type)
        {
            return Object.Equals(value, GetDefaultValue(type));
        }

        /// <summary>
        /// Determines if this type is a simple type suitable for basic serialization
        /// </summary>
        /// <param name="type">Type metadata</param>
        /// <returns>Is this a simple type suitable for basic serialization</returns>
        private static bool IsSimpleType(System.Type type)
        {
            Type workType = (IsNullable(type)) ? Nullable.GetUnderlyingType(type) : type;

            return
                workType.IsPrimitive ||
                workType == typeof(decimal) ||
                workType == typeof(DateTime) ||
                workType == typeof(TimeSpan) ||
                workType == typeof(String) ||
                workType.IsEnum ||
                workType == typeof(Guid) ||
                workType == typeof(Uri);
        }

        /// <summary>
        /// Determines whether the specified type is nullable
        /// </summary>
        /// <param name="type">The type</param>
        /// <returns>
        /// 	<c>true</c> if the specified type is nullable; otherwise, <c>false</c>
        /// </returns>
        private static bool IsNullable(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        /// <summary>
        /// Writes the header for this object, is it null, what type, etc
        /// </summary>
        /// <param name="writer">Binary writer</param>
        /// <param name="nullable">Is the item nullable</param>
        /// <param name="type">Type of the object</param>
        private static void WriteObjectHeader(BinaryWriter writer, bool nullable, Type type)
        {
            //Is it nullable?
            writer.Write((nullable) ? (byte)0 : (byte)1);

            //What is the object type we are serializing?
            Type work = (nullable) ? Nullable.GetUnderlyingType(type) : type;

            //Common types are coded with an index, otherwise store the Assembly qualified name as a string
            if (work == typeof(bool))
            {
                writer.Write((byte)SerialTypeCode.Boolean);
            }
            else if (work == typeof(Byte))
            {
                writer.Write((byte)SerialTypeCode.Byte);
            }
            else if (work == typeof(char))
            {
                writer.Write((byte)SerialTypeCode.Char);
            }
            else if (work == typeof(Decimal))
            {
                writer.Write((byte)SerialTypeCode.Decimal);
            }
            else if (work == typeof(Double))
            {
                writer.Write((byte)SerialTypeCode.Double);
            }
            else if (work == typeof(Single))
            {
                writer.Write((byte)SerialTypeCode.Single);
            }
            else if (work == typeof(int))
            {
                writer.Write((byte)SerialTypeCode.Int32);
            }
            else if (work == typeof(Int64))
            {
                writer.Write((byte)SerialTypeCode.Int64);
            }
            else if (work == typeof(sbyte))
            {
                writer.Write((byte)SerialTypeCode.SByte);
            }
            else if (work == typeof(short))
            {
                writer.Write((byte)SerialTypeCode.Int16);
            }
            else if (work == typeof(String))
            {
                writer.Write((byte)SerialTypeCode.String);
            }
            else if (work == typeof(UInt32))
            {
                writer.Write((byte)SerialTypeCode.UInt32);
            }
            else if (work == typeof(UInt64))
            {
                writer.Write((byte)SerialTypeCode.UInt64);
            }
            else if (work == typeof(UInt16))
            {
                writer.Write((byte)SerialTypeCode.UInt16);
            }
            else if (work == typeof(DateTime))
            {
                writer.Write((byte)SerialTypeCode.DateTime);
            }
            else if (work == typeof(TimeSpan))
            {
                writer.Write((byte)SerialTypeCode.TimeSpan);
            }
            else if (work == typeof(Guid))
            {
                writer.Write((byte)SerialTypeCode.Guid);
            }
            else if (work == typeof(Uri))
            {
                writer.Write((byte)SerialTypeCode.Uri);
            }
            else if (work == typeof(BitArray))
            {
                writer.Write((byte)SerialTypeCode.BitArray);
            }
            else if (work == typeof(WriteableBitmap))
            {
                writer.Write((byte)SerialTypeCode.WriteableBitmap);
            }
            else if (work.IsEnum)
            {
                writer.Write((byte)SerialTypeCode.Enum);
            }
            else if (work == typeof(object[]))
            {
                //This handler handles the nested lists that occur with a multi-dimensional array - e.g. foo[2,3,4]
                writer.Write((byte)SerialTypeCode.ArrayHandler);
            }
            else
            {
                //Write out the entire name if we don't have a lookup value for this type
                writer.Write((byte)SerialTypeCode.Assembly);

                string theName = work.AssemblyQualifiedName;
                writer.Write(theName);
            }
        }

        /// <summary>
        /// Gets a custom type for deserialization - cleans off all version & culture info except the main Assembly to find type - caches metadata for performance
        /// </summary>
        /// <param name="typeName">AssemblyQualifedName</param>
        /// <param name="errorMessage">Error if this does not resolve</param>
        /// <returns>The type</returns>
        public static System.Type GetCustomType(string typeName, string errorMessage)
        {
            if (_customType.ContainsKey(typeName))
            {
                return _customType[typeName];
            }

            Type returnType;
            Exception exception = null;

            try
            {
                returnType = System.Type.GetType(typeName, false);
            }
            catch (Exception)
            {
                returnType = null;
            }

            if (!(returnType is Type))
            {
                //Try to load just with the Assembly
                try
                {
                    var cleaned = StripVersionInformation(typeName);
                    returnType = System.Type.GetType(cleaned, false);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            }

            if (!(returnType is Type))
            {
                //Try to find it in the calling assembly
                returnType = FindTypeInAnyAssembly(_additionalAssembly, typeName);
            }

            if (!(returnType is Type))
            {
                throw new SerializerException(string.Format(CultureInfo.InvariantCulture, errorMessage, typeName), exception);
            }

            _customType.Add(typeName, returnType as Type);
            return returnType as Type;
        }

        /// <summary>
        /// Gets the Assembly Qualified Name without Version information
        /// </summary>
        /// <param name="input">Input string</param>
        /// <returns>String without version information</returns>
        private static string StripVersionInformation(string input)
        {
            if (input.Contains(CollectionBuilder.ResolveString(typeof(CollectionBuilder.IndexedItem), 1378652911, 10, 4)) ||
                input.Contains(CollectionBuilder.ResolveString(typeof(System.Runtime.CompilerServices.SuppressIldasmAttribute), 1378652845, 5, 0)))
            {
                return input;
            }

            var check = _regularExpression;
            return check.Replace(input, CollectionBuilder.ResolveString(typeof(IEncryption), 1378652500, 3, 6));
        }

        /// <summary>
        /// Reads the header for this object, is it null, what type, etc
        /// </summary>
        /// <param name="reader">Binary reader</param>
        /// <returns>The type of the object</returns>
        private static Type ReadObjectHeader(BinaryReader reader)
        {
            //Is it nullable?
            NullableKind isNull = (NullableKind)reader.ReadByte();
            SerialTypeCode typeNum = (SerialTypeCode)reader.ReadByte();

            object type;
            switch (typeNum)
            {
                //Types in lookup table
                case SerialTypeCode.Boolean:
                    type = typeof(bool);
                    break;
                case SerialTypeCode.Byte:
                    type = typeof(Byte);
                    break;
                case SerialTypeCode.Char:
                    type = typeof(char);
                    break;
                case SerialTypeCode.Decimal:
                    type = typeof(Decimal);
                    break;
                case SerialTypeCode.Double:
                    type = typeof(Double);
                    break;
                case SerialTypeCode.Single:
                    type = typeof(Single);
                    break;
                case SerialTypeCode.Int32:
                    type = typeof(int);
                    break;
                case SerialTypeCode.Int64:
                    type = typeof(Int64);
                    break;
                case SerialTypeCode.SByte:
                    type = typeof(sbyte);
                    break;
                case SerialTypeCode.Int16:
                    type = typeof(short);
                    break;
                case SerialTypeCode.String:
                    type = typeof(String);
                    break;
                case SerialTypeCode.UInt32:
                    type = typeof(UInt32);
                    break;
                case SerialTypeCode.UInt64:
                    type = typeof(UInt64);
                    break;
                case SerialTypeCode.UInt16:
                    type = typeof(UInt16);
                    break;
                case SerialTypeCode.DateTime:
                    type = typeof(DateTime);
                    break;
                case SerialTypeCode.TimeSpan:
                    type = typeof(TimeSpan);
                    break;
                case SerialTypeCode.Guid:
                    type = typeof(Guid);
                    break;
                case SerialTypeCode.Uri:
                    type = typeof(Uri);
                    break;
                case SerialTypeCode.BitArray:
                    type = typeof(BitArray);
                    break;
                case SerialTypeCode.WriteableBitmap:
                    type = typeof(WriteableBitmap);
                    break;
                case SerialTypeCode.Enum:
                    type = typeof(int);
                    break;
                case SerialTypeCode.ArrayHandler:
                    type = typeof(object[]);
                    break;

                case SerialTypeCode.Assembly:
                    {
                        string typeName = reader.ReadString();
                        type = GetCustomType(typeName, CollectionBuilder.ResolveString(typeof(SerialTypeCode), 1378652496, 10, 1));
                        break;
                    }
                default:
                    throw new SerializerException(string.Format(CultureInfo.InvariantCulture, CollectionBuilder.ResolveString(typeof(PendingValue), 1378652540, 9, 4), typeNum));
            }

            //Nullable?
            switch (isNull)
            {
                case NullableKind.NotNullable:
                    return type as Type;
                case NullableKind.Nullable:
                    //Make it nullable
                    Type genericType = typeof(Nullable<>);
                    return genericType.MakeGenericType(new Type[] { type as Type });
                default:
                    throw new SerializerException(string.Format(CultureInfo.InvariantCulture, CollectionBuilder.ResolveString(typeof(ItemKind), 1378652518, 10, 0), typeNum));
            }
        }

        /// <summary>
        /// Writes a simple type supported by this serializer
        /// </summary>
        /// <param name="type">Type of the item to serialize</param>
        /// <param name="value">Value to be serialized</param>
        /// <param name="writer">Binary Writer</param>
        private static void WriteSimpleType(BinaryWriter writer, Object value, Type type)
        {
            //Nullable or not all of these are primitives - they are just boxed AND ARE VALUE TYPES NOT REFERENCE TYPES
            if (type == typeof(bool))
            {
                writer.Write((bool)value);
                return;
            }
            if (type == typeof(Byte))
            {
                writer.Write((byte)value);
                return;
            }
            if (type == typeof(char))
            {
                writer.Write((char)value);
                return;
            }
            if (type == typeof(decimal))
            {
                object decimalAsObject = Decimal.GetBits((decimal)value);
                foreach (int piece in ((int[])decimalAsObject))
                {
                    writer.Write(piece);
                }

                return;
            }
            if (type == typeof(Double))
            {
                writer.Write((double)value);
                return;
            }
            if (type == typeof(float))
            {
                writer.Write((float)value);
                return;
            }
            if (type == typeof(int))
            {
                writer.Write((int)value);
                return;
            }
            if (type == typeof(Int64))
            {
                writer.Write((Int64)value);
                return;
            }
            if (type == typeof(sbyte))
            {
                writer.Write((sbyte)value);
                return;
            }
            if (type == typeof(short))
            {
                writer.Write((short)value);
                return;
            }
            if (type == typeof(string))
            {
                writer.Write((string)value);
                return;
            }
            if (type == typeof(UInt32))
            {
                writer.Write((UInt32)value);
                return;
            }
            if (type == typeof(UInt64))
            {
                writer.Write((UInt64)value);
                return;
            }
            if (type == typeof(UInt16))
            {
                writer.Write((UInt16)value);
                return;
            }
            if (type == typeof(DateTime))
            {
                writer.Write(((DateTime)value).Ticks);
                return;
            }
            if (type == typeof(TimeSpan))
            {
                writer.Write(((TimeSpan)value).Ticks);
                return;
            }
            if (type == typeof(Guid))
            {
                writer.Write(((Guid)value).ToByteArray());
                return;
            }
            if (type == typeof(Uri))
            {
                writer.Write(((Uri)value).OriginalString);
                return;
            }

            if (type.IsEnum)
            {
                writer.Write(Convert.ToInt32(value));
                return;
            }

            throw new SerializerException(string.Format(CultureInfo.InvariantCulture, CollectionBuilder.ResolveString(type, 1378652469, 13, 0), value.GetType()));
        }

        /// <summary>
        /// Return a simple type from the binary reader
        /// </summary>
        /// <param name="reader">Binary reader</param>
        /// <param name="type">Type desired</param>
        /// <returns>The simple type</returns>
        private static object ReadSimpleType(BinaryReader reader, Type type)
        {
            //Nullable or not all of these are primitives - they are just boxed AND ARE VALUE TYPES NOT REFERENCE TYPES
            if (type == typeof(bool))
            {
                return reader.ReadBoolean();
            }

            if (type == typeof(byte))
            {
                return reader.ReadByte();
            }

            if (type == typeof(char))
            {
                return reader.ReadChar();
            }

            if (type == typeof(decimal))
            {
                int[] bits = new int[4];

                for (int i = 0; i < 4; i++)
                {
                    bits[i] = reader.ReadInt32();
                }

                bool sign = ((bits[3] >> 31) & 1) == 1;
                byte scale = (byte)(bits[3] >> 16);
                return new decimal(bits[0], bits[1], bits[2], sign, scale);
            }

            if (type == typeof(double))
            {
                return reader.ReadDouble();
            }

            if (type == typeof(float))
            {
                return reader.ReadSingle();
            }

            if (type == typeof(int))
            {
                return reader.ReadInt32();
            }

            if (type == typeof(Int64))
            {
                return reader.ReadInt64();
            }

            if (type == typeof(sbyte))
            {
                return reader.ReadSByte();
            }

            if (type == typeof(short))
            {
                return reader.ReadInt16();
            }

            if (type == typeof(string))
            {
                return reader.ReadString();
            }

            if (type == typeof(UInt32))
            {
                return reader.ReadUInt32();
            }

            if (type == typeof(UInt64))
            {
                return reader.ReadUInt64();
            }

            if (type == typeof(UInt16))
            {
                return reader.ReadUInt16();
            }

            if (type == typeof(DateTime))
            {
                return new DateTime(reader.ReadInt64());
            }

            if (type == typeof(TimeSpan))
            {
                return new TimeSpan(reader.ReadInt64());
            }

            if (type == typeof(Guid))
            {
                return new Guid(reader.ReadBytes(16));
            }

            if (type == typeof(Uri))
            {
                return new Uri(reader.ReadString(), UriKind.RelativeOrAbsolute);
            }

            throw new SerializerException(string.Format(CultureInfo.InvariantCulture, CollectionBuilder.ResolveString(typeof(SerializerException), 1378652464, 11, 5), type));
        }

        /// <summary>
        /// Typed version of GetFields
        /// </summary>
        /// <param name="type">Type to check fields</param>
        /// <returns>Fields for the type</returns>
        private static Dictionary<string, FieldInfo> GetFields(Type type)
        {
            object result;

            lock (_field)
            {
                if (_field.ContainsKey(type))
                {
                    return _field[type];
                }

                var fieldMembers = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.SetField);
                var validFields = fieldMembers.Where(
                     delegate(FieldInfo fieldInfo)
                     {
                         return !ReadOnlyCheckProperty(type, fieldInfo);
                     });

                result = validFields.ToDictionary(GetNameAndAttributes);
                _field[type] = (Dictionary<string, FieldInfo>)result;
            }

            return (Dictionary<string, FieldInfo>)result;
        }

        /// <summary>
        /// Checks whether a member is ignored for the type or carries an attribute that excludes it
        /// </summary>
        /// <param name="type">Type to compare against</param>
        /// <param name="memberInfo">Member info to check</param>
        /// <returns>True if this member is excluded</returns>
        private static bool ReadOnlyCheckProperty(Type type, MemberInfo memberInfo)
        {
            if (IgnoreProperties.ContainsKey(type))
            {
                List<string> parent = IgnoreProperties[type];
                if (parent.Contains(memberInfo.Name))
                {
                    return true;
                }
            }

            var output = GetNameAndAttributes(memberInfo);

            if (output.Contains(CollectionBuilder.ResolveString(type, 1378652626, 8, 2)) || output.Contains(CollectionBuilder.ResolveString(type, 1378652664, 14, 2)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the names of the custom attributes applied to a member
        /// </summary>
        /// <param name="input">Member information</param>
        /// <returns>A string of all the custom attribute type names concatenated</returns>
        private static string GetNameAndAttributes(MemberInfo input)
        {
            IComparable output = string.Empty;

            if (input != null)
            {
                var attributes = input.GetCustomAttributes(true);

                if (attributes is object[])
                {
                    foreach (Attribute theAttribute in attributes)
                    {
                        output += theAttribute.GetType().Name;
                    }
                }
            }

            return (string)output;
        }

        /// <summary>
        /// Typed version of GetProperties
        /// </summary>
        /// <param name="type">Type to check properties</param>
        /// <returns>Properties for the type</returns>
        private static Dictionary<string, PropertyInfo> GetProperties(Type type)
        {
            object result;

            lock (_property)
            {
                if (_property.ContainsKey(type))
                {
                    return _property[type];
                }

                var fieldMembers = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                var validProperties = fieldMembers.Where(
                     delegate(PropertyInfo propertyInfo)
                     {
                         return propertyInfo.GetSetMethod() != null && !ReadOnlyCheckProperty(type, propertyInfo);
                     });

                result = validProperties.ToDictionary(GetNameAndAttributes);
                _property[type] = (Dictionary<string, PropertyInfo>)result;
            }

            return (Dictionary<string, PropertyInfo>)result;
        }

        /// <summary>
        /// Finds the FieldInfo for the type given the Name - caches metadata
        /// </summary>
        /// <param name="type">Type to retrieve FieldInfo of</param>
        /// <param name="fieldName">The field to retrieve data for</param>
        /// <returns>Field info</returns>
        private static FieldInfo GetField(Type type, string fieldName)
        {
            var allFields = GetFields(type);

            if (!allFields.ContainsKey(fieldName))
            {
                return null;
            }

            return allFields[fieldName];
        }

        /// <summary>
        /// Finds the PropertyInfo for the type given the Name - caches metadata
        /// </summary>
        /// <param name="type">Type to retrieve PropertyInfo of</param>
        /// <param name="propertyName">The property to retrieve data for</param>
        /// <returns>Property info</returns>
        private static PropertyInfo GetProperty(Type type, string propertyName)
        {
            var allProperties = GetProperties(type);

            if (!allProperties.ContainsKey(propertyName))
            {
                return null;
            }

            return allProperties[propertyName];
        }

        /// <summary>
        /// Returns an IList or IDictionary based on the type and itemCount (capacity)
        /// </summary>
        /// <param name="type">Type passed in</param>
        /// <param name="itemCount">Count of the items in the collection</param>
        /// <returns>The new collection, or null when the type has no suitable constructor</returns>
        private static object CreateCollectionInstance(Type type, int itemCount)
        {
            ConstructorInfo constructor = type.GetConstructor(new Type[] { typeof(int) });

            if (constructor is ConstructorInfo)
            {
                return (constructor as ConstructorInfo).Invoke(new object[] { itemCount });
            }

            constructor = type.GetConstructor(Type.EmptyTypes);

            if (constructor is ConstructorInfo)
            {
                return (constructor as ConstructorInfo).Invoke(null);
            }

            return null;
        }

        /// <summary>
        /// Returns the name of the field
        /// </summary>
        /// <param name="info">Field information</param>
        /// <returns>Name of the field</returns>
        private static string GetNameAndAttributes(FieldInfo info)
        {
            return info.Name;
        }

        /// <summary>
        /// Returns the name of the property
        /// </summary>
        /// <param name="info">Property information</param>
        /// <returns>Name of the property</returns>
        private static string GetNameAndAttributes(PropertyInfo info)
        {
            return info.Name;
        }
        #endregion

        #region Dynamic Type Load

        /// <summary>
        /// Loads the type information from the assembly
        /// </summary>
        /// <param name="assembly">Where to look for the type</param>
        /// <param name="typeName">Type to return</param>
        /// <returns>Type from the assembly founded on the typeName</returns>
        private static Type FindTypeInAnyAssembly(Assembly assembly, string typeName)
        {
            lock (_type)
            {
                if (_type.ContainsKey(typeName))
                {
                    return _type[typeName];
                }

                var types = assembly.GetTypes();
                var foundType = types.FirstOrDefault(t => t.Name == typeName);

                if (foundType is Type)
                {
                    _type.Add(typeName, foundType as Type);
                    return foundType as Type;
                }

                return null;
            }
        }
        #endregion

        #region Type Conversion Methods

        /// <summary>
        /// Converts the value type to conversion type, throwing an InvalidCastException if the cast is invalid
        /// </summary>
        /// <param name="value">Value of the object</param>
        /// <param name="valueType">Type of the object we have</param>
        /// <param name="conversionType">Desired type</param>
        /// <returns>The converted object</returns>
        public static object ChangeType(object value, Type valueType, Type conversionType)
        {
            if (IsNullable(conversionType))
            {
                if (value == null)
                {
                    //NULL TYPE 
                    return null;
                }

                conversionType = Nullable.GetUnderlyingType(conversionType);
            }

            if (IsNullable(valueType))
            {
                Type underLyingType = Nullable.GetUnderlyingType(valueType);
                if (conversionType == typeof(string) || ((underLyingType as Type) == typeof(int) && conversionType.IsEnum))
                {
                    valueType = (Type)underLyingType;
                }
                else
                {
                    //This is an error - can't convert so throw exception
                    ThrowConversionCastException(valueType, conversionType, value);
                }
            }

            if (valueType == typeof(char) && conversionType != typeof(string))
            {
                value = Convert.ToUInt16(value);
            }

            if (valueType.IsPrimitive && conversionType == typeof(char) && valueType != conversionType)
            {
                ThrowConversionCastException(valueType, conversionType, value);
            }

            object returnValue = null;

            try
            {
                if (valueType == typeof(int) && conversionType.IsEnum)
                {
                    returnValue = Enum.ToObject(conversionType, value);
                }
                else
                {
                    returnValue = Convert.ChangeType(value, conversionType, CultureInfo.CurrentCulture);
                }

                if (conversionType == typeof(float) && float.IsInfinity((float)returnValue))
                {
                    ThrowConversionCastException(valueType, conversionType, value);
                }
            }
            catch
            {
                ThrowConversionCastException(valueType, conversionType, value);
            }

            return returnValue;
        }

        /// <summary>
        /// Helper method to ChangeType
        /// </summary>
        /// <param name="type">Type passed in</param>
        /// <param name="conversionType">Conversion type</param>
        /// <param name="value">Value passed in</param>
        private static void ThrowConversionCastException(Type type, Type conversionType, Object value)
        {
            IEnumerable<char> temporaryString = string.Empty;
            try
            {
                temporaryString = (value != null) ? value.ToString() : CollectionBuilder.ResolveString(typeof(BitmapCodec), 1378652645, 7, 7);
            }
            catch (Exception)
            {
            }

            throw new InvalidCastException(string.Format(CultureInfo.InvariantCulture, CollectionBuilder.ResolveString(type, 1378652571, 15, 0), 
                type, conversionType, temporaryString as string));
        }
        #endregion
    }
}
