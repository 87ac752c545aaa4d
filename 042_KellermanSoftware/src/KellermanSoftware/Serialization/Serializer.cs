using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using MemberAccess;

namespace KellermanSoftware.Serialization {
    /// <summary>
    /// A custom serializer that will serialize public fields and public properties without the [Serializable] attribute.
    /// It is also cross platform compatible.
    /// It supports nested classes (with no limit), Lists, Arrays, and Dictionary. It also supports all basic primitive types.
    /// </summary>
    public class Serializer {
        #region Public Fields

        /// <summary>
        /// A static dictionary that you can use to specify properties that should not be serialized
        /// </summary>
        public static Dictionary<Type, List<string>> IgnoreProperties = new Dictionary<Type, List<string>>();

        #endregion

        #region Private Fields

        private static Assembly _assemblyOfTheRunningCode;
        private static readonly Dictionary<Type, Dictionary<string, FieldInfo>> _cachedFieldInformation;
        private static readonly Dictionary<Type, Dictionary<string, PropertyInfo>> _cachedPropertyInformation;
        private static readonly Dictionary<string, Type> _customTypeCache;
        private static readonly Dictionary<string, Type> _serializerCache;
        private static Regex _removeAssemblyVersionRegEx;

        #endregion

        #region Private Properties

        /// <summary>
        /// A reference encapsulating the various bits and pieces which are used when serializing or 
        /// deserializing an object. This reference is private so that it is encapsulated from the calling class. 
        /// If we need more bits and pieces in future, it's easy to add them here.
        /// </summary>
        private DeserializeItem.SerializationState _foundation;

        #endregion

        #region Constructor/Shared Constructor

        /// <summary>
        /// Shared constructor for caching
        /// </summary>
        static Serializer() {
            _removeAssemblyVersionRegEx = new Regex(@", Version=\d+.\d+.\d+.\d+", RegexOptions.Compiled);
            _customTypeCache = new Dictionary<string, Type>();
            _serializerCache = new Dictionary<string, Type>();
            _cachedFieldInformation = new Dictionary<Type, Dictionary<string, FieldInfo>>();
            _cachedPropertyInformation = new Dictionary<Type, Dictionary<string, PropertyInfo>>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Serializer() {
            _assemblyOfTheRunningCode = Assembly.GetCallingAssembly();
            InitializeFoundation();
        }

        #endregion

        #region Initialize Foundation

        /// <summary>
        /// Creates the object graph of 'Foundation' and adds the various bits of which it is composed.
        /// </summary>
        private void InitializeFoundation() {
            this._foundation.SerializationQueue = new Queue<SerializeItem>(); // The objects which are about to be serialized
            this._foundation.DeserializationQueue = new Queue<DeserializeItem>(); // The objects which are about to be deserialized
            this._foundation.ObjectsSoFar = new List<object>(); // Used to keep track of the objects which have so far been serialized or deserialized
            this._foundation.ConstructionArgumentsToBeUsed = new List<BoundMember>(); // The objects created during deserialization, which are assigned to their parents once the stream has been read
        }

        #endregion

        #region Serialize Methods

        /// <summary>
        /// This method will serialize all of the properties and fields of a given object
        /// </summary>
        /// <param name="objectToSerialize">The object you would like to serialize</param>
        /// <typeparam name="T">The type of the object to serialize</typeparam>
        /// <returns>An object array containing the serialized bytes</returns>
        /// <exception cref="SerializerException"></exception>
        public byte[] Serialize<T>(T objectToSerialize) {
            // The method call below will determine the various fields and properties contained within the object.
            // These fields and properties are added to a list of serialzationobjects contained within
            // the 'foundation.SerializationQueue' reference.
            // The types of each of these 'serializationobjects' are then examined and converted into an array of bytes,
            // which is a form suitable for saving to disk
            return Serialize(objectToSerialize, typeof(T));
        }

        /// <summary>
        /// This method will serialize all of the properties and fields of a given object
        /// </summary>
        /// <param name="objectToSerialize">The object you would like to serialize</param>
        /// <param name="typeOfTheObject">The type of the object you would like to serialize</param>
        /// <returns>An object array containing the serialized bytes</returns>
        /// <exception cref="SerializerException"></exception>
        public byte[] Serialize(object objectToSerialize, Type typeOfTheObject) {
            // The method call below will determine the various fields and properties contained within the object.
            // These fields and properties are added to a list of serialization objects contained within the 'foundation.SerializationQueue' reference.
            // The types of each of these 'serializationobjects' are then examined and converted into an array of bytes, which is a form suitable for saving to disk
            using (var memStream = new MemoryStream())
            using (var reader = new BinaryWriter(memStream)) {
                this._foundation.ObjectsSoFar.Clear();
                this._foundation.SerializationQueue.Clear();
                this._foundation.SerializationQueue.Enqueue(new SerializeItem(objectToSerialize, typeOfTheObject));
                while (this._foundation.SerializationQueue.Count > 0) {
                    DoSerializations(reader, this._foundation.SerializationQueue.Dequeue());
                }

                return memStream.ToArray();
            }
        }
        #endregion

        #region Deserialize
        /// <summary>
        /// This method will deserialize a series of bytes back into an object
        /// </summary>
        /// <param name="serializedBytes">The bytes which are to be deserialized</param>
        /// <typeparam name="T">The type of the object to serialize</typeparam>
        /// <returns>An object with its public properties populated</returns>
        /// <exception cref="BytesCorruptedException"></exception>
        public T Deserialize<T>(byte[] serializedBytes) {
            // The method call below will encapsulate the objects and values contained within the flags of the array, into a series of 'deserializationobjects',
            // which are attributed to various parts of the foundation object
            return (T)Deserialize(serializedBytes, typeof(T));
        }

        /// <summary>
        /// This method will deserialize a series of bytes back into an object
        /// </summary>
        /// <param name="serializedBytes">The bytes which are to be deserialized</param>
        /// <param name="typeOfTheObject">The type of the object you wish to deserialize</param>
        /// <returns>An object with its public properties populated</returns>
        /// <exception cref="BytesCorruptedException"></exception>
        public object Deserialize(byte[] serializedBytes, Type typeOfTheObject) {
            // The method call below will encapsulate the objects and values contained within the flags of the array, into a series of 'deserializationobjects',
            // which are attributed to various parts of the foundation object
            using (var memStream = new MemoryStream(serializedBytes))
            using (var reader = new BinaryReader(memStream)) {
                this._foundation.ObjectsSoFar.Clear();
                this._foundation.ConstructionArgumentsToBeUsed.Clear();
                this._foundation.DeserializationQueue.Clear();
                this._foundation.ConstructionArgumentsToBeUsed.Add(new BoundMember(GetDefaultValueForType(typeOfTheObject), -1, null, null, null));
                this._foundation.DeserializationQueue.Enqueue(new DeserializeItem(0, typeOfTheObject, null, null, null));
                while (this._foundation.DeserializationQueue.Count > 0) {
                    try {
                        DoDeserializations(reader, this._foundation.DeserializationQueue.Dequeue());
                    } catch (EndOfStreamException) {
                        throw new BytesCorruptedException();
                    }
                }

                for (int i = this._foundation.ConstructionArgumentsToBeUsed.Count - 1; i > 0; i--) {
                    BoundMember step = this._foundation.ConstructionArgumentsToBeUsed[i];
                    if (step.GetTarget() is ValueContainer) {
                        object val = ((ValueContainer)step.GetTarget()).GetValue();
                        if (step.GetField() != null) {
                            step.GetField().SetValue(this._foundation.ConstructionArgumentsToBeUsed[step.GetOrdinal()].GetTarget(), val);
                        } else if (step.GetProperty() != null) {
                            step.GetProperty().SetValue(this._foundation.ConstructionArgumentsToBeUsed[step.GetOrdinal()].GetTarget(), val, null);
                        } else {
                            if (step.GetOrdinal() == 0) {
                                this._foundation.ConstructionArgumentsToBeUsed[0].SetTarget(val);
                            } else {
                                int? indexOfChild = step.GetSlotIndex();
                                if ((indexOfChild != null)) {
                                    ((ValueContainer)this._foundation.ConstructionArgumentsToBeUsed[step.GetOrdinal()].GetTarget()).SetItem(indexOfChild.Value, val);
                                }
                            }
                        }
                    } else {
                        if (step.GetField() != null) {
                            step.GetField().SetValue(this._foundation.ConstructionArgumentsToBeUsed[step.GetOrdinal()].GetTarget(), step.GetTarget());
                        } else if (step.GetProperty() != null) {
                            step.GetProperty().SetValue(this._foundation.ConstructionArgumentsToBeUsed[step.GetOrdinal()].GetTarget(), step.GetTarget(), null);
                        } else {
                            int? indexOfChild = step.GetSlotIndex();
                            if (indexOfChild != null) {
                                ((ValueContainer)this._foundation.ConstructionArgumentsToBeUsed[step.GetOrdinal()].GetTarget()).SetItem(indexOfChild.Value, step.GetTarget());
                            }
                        }
                    }
                }

                return this._foundation.ConstructionArgumentsToBeUsed[0].GetTarget();
            }
        }
        #endregion

        #region High Level Core Methods

        /// <summary>
        /// This method is the workhorse for serialization. It performs a range of tasks which can be conveniently split up into
        /// a series of focused sub-tasks.
        /// </summary>
        private void DoSerializations(BinaryWriter writer, SerializeItem state) {
            bool isNullableType = IsNullableType(state.GetItemType());
            Type typeToSerialize = isNullableType ? Nullable.GetUnderlyingType(state.GetItemType()) : state.GetItemType();
            SerializeTheType(writer, isNullableType, state.GetItemType()); // Serialize the type

            if (EqualsDefaultValueForType(state.GetValue(), state.GetItemType())) // If the type is a nullable type and the parameter is null or if the type of value and the parameter are both value types and it is using the default. For example if DateTime time = new DateTime();
            {
                writer.Write((byte)ObjectKind.NullOrDefault);
            } else // something more substantial that requires further work
            {
                writer.Write((byte)ObjectKind.Value);

                if (IsPrimitiveUnderlyingType(typeToSerialize)) // if it is a primitive type, a few special types, or enum
                {
                    SerializePrimitiveUnderlyingType(writer, state.GetValue(), typeToSerialize); // Serialize 
                } else if ((state.GetValue() is BitArray)) // For some reason, BitArray does not obey the regular rules as outlined below and must have its own methods
                {
                    SerializeBitArray(writer, (BitArray)state.GetValue()); // Serialize
                } else if (typeof(Array).IsAssignableFrom(state.GetItemType())) // If it is an array
                {
                    SerializeArray(writer, (Array)state.GetValue()); // Serialize
                } else if (typeof(IList).IsAssignableFrom(state.GetItemType())) // if it is a generic IList or a IList object
                {
                    SerializeIList(writer, (IList)state.GetValue()); // Serialize
                } else if (typeof(IDictionary).IsAssignableFrom(state.GetItemType())) // if it is a generic IDictionary or just an IDictionary object
                {
                    SerializeIDictionary(writer, (IDictionary)state.GetValue()); // Serialize
                } else
                    SerializeComplexObject(writer, state.GetValue(), typeToSerialize);
            }
        }

        /// <summary>
        /// This method is the workhorse for deserialization. It performs a range of tasks which can be conveniently split up into
        /// a series of focused sub-tasks.
        /// </summary>
        private void DoDeserializations(BinaryReader reader, DeserializeItem state) {
            Type serializedType = DeserializeTheType(reader); // Deserialize the type so that we know what to expect later on
            if (state != null && state.GetTargetType().IsInterface && !state.GetTargetType().IsAssignableFrom(serializedType)) {
                throw new SerializerException($"The type {serializedType} in the stream does not implement {state.GetTargetType()}");
            }
            if (state != null && (state.GetTargetType() == typeof(object) || state.GetTargetType().IsInterface)) {
                state.SetTargetType(serializedType);
            }

            ObjectKind objectState = (ObjectKind)reader.ReadByte();
            if (IsPrimitiveUnderlyingType(serializedType)) {
                DeserializePrimitive(reader, state, serializedType, objectState);
            } else if (serializedType == typeof(BitArray)) {
                DeserializeBitArray(reader, state, serializedType, objectState);
            } else if (serializedType.IsArray) {
                DeserializeArray(reader, state, serializedType, objectState);
            } else if (typeof(IList).IsAssignableFrom(serializedType)) {
                DeserializeIList(reader, state, serializedType, objectState);
            } else if (typeof(IDictionary).IsAssignableFrom(serializedType)) {
                DeserializeIDictionary(reader, state, serializedType, objectState);
            } else {
                try {
                    DeserializeComplexObject(reader, state, serializedType, objectState);
                } catch (MissingMethodException ex) {
                    throw new MissingMethodException(string.Format("Missing constructor on type: {0}. See inner exception for details", serializedType.FullName), ex);
                }
            }
        }

        /// <summary>
        /// Proprietory binary serialization of a BitArray type
        /// </summary>
        /// <param name="writer">The writer used for writing bytes</param>
        /// <param name="bitArray">The BitArray to serialize</param>
        private void SerializeBitArray(BinaryWriter writer, BitArray bitArray) {
            writer.Write(bitArray.Length); // length

            bool[] bits = new bool[bitArray.Length];
            bitArray.CopyTo(bits, 0);
            foreach (var bit in bits) {
                writer.Write(bit); // write the individual bit
            }
        }

        /// <summary>
        /// Binary serialization of array types
        /// </summary>
        /// <param name="writer">The writer used for writing bytes</param>
        /// <param name="array">The array to serialize</param>
        private void SerializeArray(BinaryWriter writer, Array array) {
            // First save the dimension count, then each dimension's length
            int rank = array.Rank;
            writer.Write(rank);
            for (int i = 0; i < rank; i++) {
                writer.Write(array.GetLength(i));
            }

            // Get each item in the array (well, its index) and add it to the list of items to be serialized
            Type elementType = array.GetType().GetElementType();

            // If the data is just a single dimension of bytes we take a faster approach for writing
            if ((elementType == typeof(byte) && rank == 1)) {
                byte[] buffer = (byte[])array;
                writer.Write(buffer, 0, array.Length);
            } else {
                foreach (var item in array) {
                    _foundation.SerializationQueue.Enqueue(new SerializeItem(item, elementType));
                }
            }
        }

        /// <summary>
        /// The flags indicate what should be expected to be seen in the stream (byte) so that it can be managed 
        /// appropriately. This method scours the stream of bytes and calls the appropriate deserialization method.
        /// Observe that the length of the array is determined in this method (If the value if not null) due to the fact that the lengths are serialized in the params section
        /// of the stream.
        /// </summary>
        /// <param name="reader">The stream reader</param>
        /// <param name="state">The deserialization state</param>
        /// <param name="serializedType">The type of the array being deserialized</param>
        /// <param name="myObjectState">myObjectState should either be 0 or 1, indicating whether the array is null or non-null</param>
        private void DeserializeBitArray(BinaryReader reader, DeserializeItem state, Type serializedType, ObjectKind myObjectState) {
            if (myObjectState == ObjectKind.NullOrDefault) {
                SetValue(state, null, typeof(BitArray));
            } else {
                int length = reader.ReadInt32();
                bool[] bits = new bool[length];
                for (int i = 0; i < length; i++) {
                    bits[i] = reader.ReadBoolean();
                }

                SetValue(state, new BitArray(bits), typeof(BitArray));
            }
        }

        /// <summary>
        /// The flags indicate what should be expected to be seen in the stream (byte) so that it can be managed 
        /// appropriately. This method scours the stream of bytes and calls the appropriate deserialization method.
        /// Observe that the length of the array is determined in this method (If the value if not null) due to the fact that the lengths are serialized in the params section
        /// of the stream.
        /// </summary>
        /// <param name="reader">The stream reader</param>
        /// <param name="state">The deserialization state</param>
        /// <param name="serializedType">The type of the array being deserialized</param>
        /// <param name="myObjectState">myObjectState should either be 0 or 1, indicating whether the array is null or non-null</param>
        private void DeserializeArray(BinaryReader reader, DeserializeItem state, Type serializedType, ObjectKind myObjectState) {
            if (myObjectState == ObjectKind.NullOrDefault) {
                SetValue(state, null, serializedType);
                return;
            }

            // First retrieve the dimension count. For each dimension, retrieve its length and add it into a total of the grand length (each dimension's length multiplied)
            int dimensions = reader.ReadInt32();
            int[] dimensionLengths = new int[dimensions];
            int grandTotalLength = 0;
            for (int i = 0; i < dimensions; i++) {
                dimensionLengths[i] = reader.ReadInt32();
                if ((i == 0)) {
                    grandTotalLength = dimensionLengths[i];
                } else {
                    grandTotalLength *= dimensionLengths[i];
                }
            }

            // Get the type of the array and create it
            Type nestedType = serializedType.GetElementType();
            if (state == null && nestedType == typeof(byte) && dimensions == 1) {
                reader.ReadBytes(grandTotalLength);
                return;
            }
            if (state != null) {
                if ((nestedType == typeof(byte) && dimensions == 1)) {
                    Array byteData = reader.ReadBytes(grandTotalLength);
                    SetValue(state, (byte[])byteData, typeof(byte[]));
                    return;
                }

                _foundation.ConstructionArgumentsToBeUsed.Add(new BoundMember(new ValueContainer(ContainerKind.Array, Array.CreateInstance(nestedType, dimensionLengths)), state.GetParentIndex(), state.GetField(), state.GetProperty(), state.GetSlotIndex()));
            }

            // Add each deserialization step that is upcoming & applicable to the queue
            for (int i = 0; i < grandTotalLength; i++) {
                _foundation.DeserializationQueue.Enqueue(new DeserializeItem(_foundation.ConstructionArgumentsToBeUsed.Count - 1, nestedType, null, null, i));
            }
        }

        /// <summary>
        /// Serializes an IList object
        /// </summary>
        /// <param name="writer">The stream writer</param>
        /// <param name="list">The IList object being serialized</param>
        private void SerializeIList(BinaryWriter writer, IList list) {
            int count = list.Count;
            writer.Write(count);

            Type collType = list.GetType();

            // Use the base type when the collection derives from a list type
            if (collType.BaseType != null && collType.BaseType.FullName.Contains("List")) {
                collType = collType.BaseType;
            }

            Type genericType = collType.IsGenericType ? collType.GetGenericArguments()[0] : typeof(object);
            for (int i = 0; i < count; i++) {
                _foundation.SerializationQueue.Enqueue(new SerializeItem(list[i], genericType));
            }
        }

        /// <summary>
        /// Deserializes an IList object
        /// </summary>
        /// <param name="reader">The stream reader</param>
        /// <param name="state">The deserialization state</param>
        /// <param name="serializedType">The value of 'serializedType' identifies the type of IList being deserialized</param>
        /// <param name="myObjectState">'myObjectState' determines whether the serialized object is null or not</param>
        private void DeserializeIList(BinaryReader reader, DeserializeItem state, Type serializedType, ObjectKind myObjectState) {
            if (myObjectState == ObjectKind.NullOrDefault) {
                SetValue(state, null, serializedType);
                return;
            }

            int count = reader.ReadInt32();

            Type actualType = serializedType;
            if (serializedType.BaseType != null && serializedType.BaseType.FullName.Contains("List")) {
                actualType = serializedType.BaseType;
            }

            Type genericType = actualType.IsGenericType ? actualType.GetGenericArguments()[0] : typeof(object);

            if (state != null) {
                object iListObj = ReturnListObjectFromIListType(serializedType, count);

                if (iListObj != null) {
                    _foundation.ConstructionArgumentsToBeUsed.Add(new BoundMember(new ValueContainer(ContainerKind.List, iListObj), state.GetParentIndex(), state.GetField(), state.GetProperty(), state.GetSlotIndex()));
                }
            }

            // Add each deserialization step that is upcoming & applicable to the queue
            for (int i = 0; i < count; i++) {
                _foundation.DeserializationQueue.Enqueue(new DeserializeItem(_foundation.ConstructionArgumentsToBeUsed.Count - 1, genericType, null, null, i));
            }
        }

        /// <summary>
        /// Serializes an IDictionary object (having keys and values)
        /// </summary>
        /// <param name="writer">The stream writer</param>
        /// <param name="dict">The IDictionary object being serialized</param>
        private void SerializeIDictionary(BinaryWriter writer, IDictionary dict) {
            int count = dict.Count;
            writer.Write(count);

            Type dictType = dict.GetType();
            if (dictType.BaseType != null && dictType.BaseType.FullName.Contains("Dictionary")) {
                dictType = dictType.BaseType;
            }

            Type genericTypeKeys = dictType.IsGenericType ? dictType.GetGenericArguments()[0] : typeof(object);
            Type genericTypeVals = dictType.IsGenericType ? dictType.GetGenericArguments()[1] : typeof(object);
            foreach (DictionaryEntry entry in dict) {
                _foundation.SerializationQueue.Enqueue(new SerializeItem(entry.Key, genericTypeKeys));
                _foundation.SerializationQueue.Enqueue(new SerializeItem(entry.Value, genericTypeVals));
            }
        }

        /// <summary>
        /// Deserialize an IDictionary type (containing keys and values)
        /// </summary>
        /// <param name="reader">The stream reader</param>
        /// <param name="state">The deserialization state</param>
        /// <param name="serializedType">The value of 'serializedType' identifies the type of IDictionary being deserialized</param>
        /// <param name="myObjectState">'myObjectState' determines whether the serialized object is null or not</param>
        private void DeserializeIDictionary(BinaryReader reader, DeserializeItem state, Type serializedType, ObjectKind myObjectState) {
            if (myObjectState == ObjectKind.NullOrDefault) {
                SetValue(state, null, serializedType);
                return;
            }

            int count = reader.ReadInt32();
            if (state != null) {
                object iDictionaryObj = ReturnListObjectFromIListType(serializedType, count);
                if (iDictionaryObj != null) {
                    _foundation.ConstructionArgumentsToBeUsed.Add(new BoundMember(new ValueContainer(ContainerKind.Dictionary, iDictionaryObj), state.GetParentIndex(), state.GetField(), state.GetProperty(), state.GetSlotIndex()));
                }
            }

            if (serializedType.BaseType != null && serializedType.BaseType.FullName.Contains("Dictionary")) {
                serializedType = serializedType.BaseType;
            }

            Type genericTypeKeys = serializedType.IsGenericType ? serializedType.GetGenericArguments()[0] : typeof(object);
            Type genericTypeValues = serializedType.IsGenericType ? serializedType.GetGenericArguments()[1] : typeof(object);

            int index = 0;

            for (int i = 0; i < count; i++) {
                _foundation.DeserializationQueue.Enqueue(new DeserializeItem(_foundation.ConstructionArgumentsToBeUsed.Count - 1, genericTypeKeys, null, null, index++));
                _foundation.DeserializationQueue.Enqueue(new DeserializeItem(_foundation.ConstructionArgumentsToBeUsed.Count - 1, genericTypeValues, null, null, index++));
            }
        }

        /// <summary>
        /// Serializes the object passed into this method.
        /// </summary>
        /// <param name="writer">The stream writer through which bytes are written</param>
        /// <param name="value">The object to serialize</param>
        /// <param name="type">The type of the <paramref name="value"/> parameter</param>
        private void SerializeComplexObject(BinaryWriter writer, object value, Type type) {
            int index = _foundation.ObjectsSoFar.IndexOf(value);

            if ((index == -1)) // This has not been serialized before
            {
                writer.Write((byte)1); // A value of 1 means that the object has not been serialized before
                _foundation.ObjectsSoFar.Add(value);

                // Serialize all fields
                Dictionary<string, FieldInfo> fieldInfos = GetBackingFields(type);
                writer.Write((ushort)fieldInfos.Count); // Write the number of fields

                foreach (var field in fieldInfos) {
                    _foundation.SerializationQueue.Enqueue(new SerializeItem(field.Value.GetValue(value), field.Value.FieldType));
                    writer.Write(field.Key); // Write the name of the field
                }

                // Serialize all properties
                Dictionary<string, PropertyInfo> propertyInfos = GetPublicProperties(type);
                writer.Write((ushort)propertyInfos.Count); // Write the number of Properties

                foreach (var property in propertyInfos) {
                    _foundation.SerializationQueue.Enqueue(new SerializeItem(property.Value.GetValue(value, null), property.Value.PropertyType));
                    writer.Write(property.Key); // Write the name of the property
                }
                return;
            }

            writer.Write((byte)0); // A value of 0 means that the object has been serialized before
            writer.Write(index); // Write the index where it has been serialized before
        }

        /// <summary>
        /// Deserialize a primitive (basic) value and set it on its target
        /// </summary>
        /// <param name="reader">The stream reader</param>
        /// <param name="state">The deserialization state</param>
        /// <param name="serializedType">The value of 'type' identifies the primitive type being deserialized</param>
        /// <param name="myObjectState">'myObjectState' determines whether the serialized object is null or not</param>
        private void DeserializePrimitive(BinaryReader reader, DeserializeItem state, Type serializedType, ObjectKind myObjectState) {
            object value;
            switch (myObjectState) {
                case ObjectKind.NullOrDefault:
                    value = GetDefaultValueForType(serializedType);
                    break;
                case ObjectKind.Value:
                    Type typeToDeserialize = IsNullableType(serializedType) ? Nullable.GetUnderlyingType(serializedType) : serializedType;
                    value = DeserializePrimitiveUnderlyingType(reader, typeToDeserialize);
                    break;
                default:
                    throw new SerializerException($"Expected the ObjectState to exist but this is what is seen {myObjectState}");
            }
            SetValue(state, value, serializedType);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Sets the appropriate value on the object represented in the ConstructionArgumentsToBeUsed element within the Foundationstructure
        /// </summary>
        /// <param name="state">The Deserialization state</param>
        /// <param name="value">The value to set to the field or property</param>
        /// <param name="valueType">The type of the field or property</param>
        private void SetValue(DeserializeItem state, object value, Type valueType) {
            if (state != null) {
                if (valueType != state.GetTargetType()) {
                    value = ChangeType(value, valueType, state.GetTargetType());
                }

                BoundMember parent = this._foundation.ConstructionArgumentsToBeUsed[state.GetParentIndex()];
                if (state.GetField() != null) {
                    state.GetField().SetValue(parent.GetTarget(), value);
                } else if (state.GetProperty() != null) {
                    state.GetProperty().SetValue(parent.GetTarget(), value, null);
                } else {
                    int? indexOfValInArray = state.GetSlotIndex();
                    if ((indexOfValInArray != null)) {
                        ((ValueContainer)parent.GetTarget()).SetItem(indexOfValInArray.Value, value);
                    } else {
                        parent.SetTarget(value);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new or pre-exisitng non-primitive type
        /// </summary>
        /// <param name="reader">The stream reader</param>
        /// <param name="state">The Deserialization state</param>
        /// <param name="serializedType">The type of the field or property</param>
        /// <param name="myObjectState">Whether the object is null or not</param>
        private void DeserializeComplexObject(BinaryReader reader, DeserializeItem state, Type serializedType, ObjectKind myObjectState) {
            if (state != null) {
                BoundMember parent = this._foundation.ConstructionArgumentsToBeUsed[state.GetParentIndex()];

                if (state.GetParentIndex() == 0 && Equals(parent.GetTarget(), GetDefaultValueForType(state.GetTargetType()))) // The root object is being deserialized
                {
                    if (serializedType != state.GetTargetType() && serializedType.Name != state.GetTargetType().Name) {
                        throw new SerializerException($"The type {serializedType} in the stream is not equal to the root type of {state.GetTargetType()}");
                    }

                    if (myObjectState == ObjectKind.NullOrDefault) {
                        parent.SetTarget(GetDefaultValueForType(state.GetTargetType()));
                        return;
                    }

                    reader.ReadByte();
                    object value = Activator.CreateInstance(state.GetTargetType());
                    parent.SetTarget(value);
                    this._foundation.ObjectsSoFar.Add(value);
                }

                if (state.GetField() != null) {
                    if (myObjectState == ObjectKind.NullOrDefault) {
                        state.GetField().SetValue(parent.GetTarget(), GetDefaultValueForType(state.GetTargetType()));
                        return;
                    }

                    if (reader.ReadByte() == 0) // A value of 0 indicates that the object is being retrieved rather than constructed
                    {
                        int indexOfSerialized = reader.ReadInt32();
                        state.GetField().SetValue(parent.GetTarget(), this._foundation.ObjectsSoFar[indexOfSerialized]);
                        return;
                    }

                    object value = Activator.CreateInstance(state.GetTargetType());
                    _foundation.ConstructionArgumentsToBeUsed.Add(new BoundMember(value, state.GetParentIndex(), state.GetField(), state.GetProperty(), null));
                    this._foundation.ObjectsSoFar.Add(value);
                } else if (state.GetProperty() != null) {
                    if (myObjectState == ObjectKind.NullOrDefault) {
                        state.GetProperty().SetValue(parent.GetTarget(), GetDefaultValueForType(state.GetTargetType()), null);
                        return;
                    }

                    if (reader.ReadByte() == 0) // A value of 0 indicates that the object is being retrieved rather than constructed
                    {
                        int indexOfSerialized = reader.ReadInt32();
                        state.GetProperty().SetValue(parent.GetTarget(), this._foundation.ObjectsSoFar[indexOfSerialized], null);
                        return;
                    }

                    object value = Activator.CreateInstance(state.GetTargetType());
                    _foundation.ConstructionArgumentsToBeUsed.Add(new BoundMember(value, state.GetParentIndex(), state.GetField(), state.GetProperty(), null));
                    this._foundation.ObjectsSoFar.Add(value);
                } else {
                    int? parserCount = state.GetSlotIndex();
                    if ((parserCount != null)) // not a field or property, instead an element of an array, list or dictionary
                    {
                        if (myObjectState == ObjectKind.NullOrDefault) {
                            ((ValueContainer)parent.GetTarget()).SetItem(parserCount.Value, GetDefaultValueForType(state.GetTargetType()));
                            return;
                        }

                        if (reader.ReadByte() == 0) // A value of 0 indicates that the object is being retrieved rather than constructed
                        {
                            int indexOfSerialized = reader.ReadInt32();
                            ((ValueContainer)parent.GetTarget()).SetItem(parserCount.Value, this._foundation.ObjectsSoFar[indexOfSerialized]);
                            return;
                        }

                        object value = Activator.CreateInstance(state.GetTargetType());
                        _foundation.ConstructionArgumentsToBeUsed.Add(new BoundMember(value, state.GetParentIndex(), null, null, parserCount.Value));
                        this._foundation.ObjectsSoFar.Add(value);
                    }
                }
            } else if (reader.ReadByte() == 0) {
                // Not much needed here other than skipping the index of what has already been deserialized
                reader.ReadInt32();
                return;
            }
            DeserializeFieldsAndProperties(reader, state);
        }

        /// <summary>
        /// Deserialize the fields and properties objects for an instance of a type
        /// </summary>
        private void DeserializeFieldsAndProperties(BinaryReader reader, DeserializeItem state) {
            ushort numFields = reader.ReadUInt16();
            for (int i = 0; i < numFields; i++) {
                string strFieldName = reader.ReadString();
                if (state == null) {
                    this._foundation.DeserializationQueue.Enqueue(null);
                    continue;
                }

                MemberInfo currentField = GetFieldInfo(state.GetTargetType(), strFieldName);

                if (!(currentField is FieldInfo)) {
                    this._foundation.DeserializationQueue.Enqueue(null); // The field no longer exists so you can't use it
                    continue;
                }

                _foundation.DeserializationQueue.Enqueue(new DeserializeItem(_foundation.ConstructionArgumentsToBeUsed.Count - 1, ((FieldInfo)currentField).FieldType, (FieldInfo)currentField, null, null));
            }

            // Make a note of the properties within the stream, process each, and enqueue each action
            ushort numProperties = reader.ReadUInt16();
            for (int i = 0; i < numProperties; i++) {
                string strPropName = reader.ReadString();
                if (state == null) {
                    this._foundation.DeserializationQueue.Enqueue(null);
                    continue;
                }

                MemberInfo currentProperty = GetPropertyInfo(state.GetTargetType(), strPropName);

                if (!(currentProperty is PropertyInfo)) {
                    this._foundation.DeserializationQueue.Enqueue(null); // The property no longer exists so you can't use it
                    continue;
                }

                _foundation.DeserializationQueue.Enqueue(new DeserializeItem(_foundation.ConstructionArgumentsToBeUsed.Count - 1, ((PropertyInfo)currentProperty).PropertyType, null, (PropertyInfo)currentProperty, null));
            }
        }
        #endregion

        #region Primitive Type Methods

        /// <summary>
        /// Reads the serialized type from the stream
        /// </summary>
        /// <param name="reader">The stream reader</param>
        /// <returns>The type that was serialized</returns>
        /// <exception cref="SerializerException"></exception>
        private static Type DeserializeTheType(BinaryReader reader) {
            NullableKind flag = (NullableKind)reader.ReadByte(); // Read the flag to see if the value is within a nullable or just a primitive type
            TypeTag cFlag = (TypeTag)reader.ReadByte();

            Type type;
            switch (cFlag) {
                case TypeTag.NoData:
                    type = GetCustomType(reader.ReadString(), "The class type was {0} and was not found in the serializer");
                    break;
                case TypeTag.BooleanType:
                    type = typeof(bool);
                    break;
                case TypeTag.ByteType:
                    type = typeof(byte);
                    break;
                case TypeTag.CharType:
                    type = typeof(char);
                    break;
                case TypeTag.DecimalType:
                    type = typeof(decimal);
                    break;
                case TypeTag.DoubleType:
                    type = typeof(double);
                    break;
                case TypeTag.SingleType:
                    type = typeof(float);
                    break;
                case TypeTag.Int32Type:
                    type = typeof(int);
                    break;
                case TypeTag.Int64Type:
                    type = typeof(long);
                    break;
                case TypeTag.SByteType:
                    type = typeof(sbyte);
                    break;
                case TypeTag.Int16Type:
                    type = typeof(short);
                    break;
                case TypeTag.StringType:
                    type = typeof(string);
                    break;
                case TypeTag.UInt32Type:
                    type = typeof(uint);
                    break;
                case TypeTag.UInt64Type:
                    type = typeof(ulong);
                    break;
                case TypeTag.UInt16Type:
                    type = typeof(ushort);
                    break;
                case TypeTag.DateTimeType:
                    type = typeof(DateTime);
                    break;
                case TypeTag.TimeSpanType:
                    type = typeof(TimeSpan);
                    break;
                case TypeTag.GuidType:
                    type = typeof(Guid);
                    break;
                case TypeTag.URIType:
                    type = typeof(Uri);
                    break;
                case TypeTag.BitArrayType:
                    type = typeof(BitArray);
                    break;
                case TypeTag.EnumType:
                    type = typeof(int);
                    break;
                case TypeTag.ObjectArrayType:
                    type = typeof(object[]);
                    break;
                default:
                    throw new SerializerException($"The type of '{cFlag}' was seen within the stream and is either not supported or invalid");
            }

            switch (flag) {
                case NullableKind.NotNullable:
                    return type;
                case NullableKind.Nullable:
                    return typeof(Nullable<>).MakeGenericType(type);
                default:
                    throw new SerializerException($"The type of 'PrimitiveBinaryFlag' was { cFlag } and is not defined and is therefore not valid");
            }
        }

        /// <summary>
        /// Serialize a primitive (basic) type
        /// </summary>
        /// <param name="writer">The stream writer</param>
        /// <param name="item">The object to serialize</param>
        private static void SerializePrimitiveUnderlyingType(BinaryWriter writer, object item, Type type) {
            if (type == typeof(bool)) {
                writer.Write((bool)item);
            } else if (type == typeof(byte)) {
                writer.Write((byte)item);
            } else if (type == typeof(char)) {
                writer.Write((char)item);
            } else if (type == typeof(decimal)) {
                int[] decimalBits = decimal.GetBits((decimal)item); // Get the four bits that make up the decimal
                foreach (var bit in decimalBits) {
                    writer.Write(bit);
                }
            } else if (type == typeof(double)) {
                writer.Write((double)item);
            } else if (type == typeof(float)) {
                writer.Write((float)item);
            } else if (type == typeof(int)) {
                writer.Write((int)item);
            } else if (type == typeof(long)) {
                writer.Write((long)item);
            } else if (type == typeof(sbyte)) {
                writer.Write((sbyte)item);
            } else if (type == typeof(short)) {
                writer.Write((short)item);
            } else if (type == typeof(string)) {
                writer.Write((string)item);
            } else if (type == typeof(uint)) {
                writer.Write((uint)item);
            } else if (type == typeof(ulong)) {
                writer.Write((ulong)item);
            } else if (type == typeof(ushort)) {
                writer.Write((ushort)item);
            } else if (type == typeof(DateTime)) {
                writer.Write(((DateTime)item).Ticks);
            } else if (type == typeof(TimeSpan)) {
                writer.Write(((TimeSpan)item).Ticks);
            } else if (type == typeof(Guid)) {
                writer.Write(((Guid)item).ToByteArray());
            } else if (type == typeof(Uri)) {
                writer.Write(((Uri)item).OriginalString);
            } else if (type.IsEnum) {
                writer.Write(Convert.ToInt32(item));
            } else {
                throw new SerializerException($"This type is invalid or not yet supported: {item.GetType()}");
            }
        }

        /// <summary>
        /// Deserializes a primitive (basic) type
        /// </summary>
        /// <param name="reader">The stream reader</param>
        private static object DeserializePrimitiveUnderlyingType(BinaryReader reader, Type type) {
            if (type == typeof(bool)) {
                return reader.ReadBoolean();
            } else if (type == typeof(byte)) {
                return reader.ReadByte();
            } else if (type == typeof(char)) {
                return reader.ReadChar();
            } else if (type == typeof(decimal)) {
                int[] bits = new int[4];
                for (int i = 0; i < 4; i++) {
                    bits[i] = reader.ReadInt32();
                }

                bool sign = ((bits[3] >> 31) & 1) == 1;
                byte scale = (byte)((bits[3] >> 16) & 0xFF);

                return new decimal(bits[0], bits[1], bits[2], sign, scale);
            } else if (type == typeof(double)) {
                return reader.ReadDouble();
            } else if (type == typeof(float)) {
                return reader.ReadSingle();
            } else if (type == typeof(int)) {
                return reader.ReadInt32();
            } else if (type == typeof(long)) {
                return reader.ReadInt64();
            } else if (type == typeof(sbyte)) {
                return reader.ReadSByte();
            } else if (type == typeof(short)) {
                return reader.ReadInt16();
            } else if (type == typeof(string)) {
                return reader.ReadString();
            } else if (type == typeof(uint)) {
                return reader.ReadUInt32();
            } else if (type == typeof(ulong)) {
                return reader.ReadUInt64();
            } else if (type == typeof(ushort)) {
                return reader.ReadUInt16();
            } else if (type == typeof(DateTime)) {
                return new DateTime(reader.ReadInt64());
            } else if (type == typeof(TimeSpan)) {
                return new TimeSpan(reader.ReadInt64());
            } else if (type == typeof(Guid)) {
                return new Guid(reader.ReadBytes(16));
            } else if (type == typeof(Uri)) {
                return new Uri(reader.ReadString(), UriKind.RelativeOrAbsolute);
            }
            throw new SerializerException($"This type is invalid or not yet supported: {type}");
        }
        #endregion

        #region Type Checking Methods

        #region Get Type Information Methods

        /// <summary>
        /// Returns backing fields for all fields that are not decorated as ignore serialization. Results are cached
        /// </summary>
        private static Dictionary<string, FieldInfo> GetBackingFields(Type type) {
            lock (_cachedFieldInformation) {
                if (_cachedFieldInformation.ContainsKey(type)) {
                    return _cachedFieldInformation[type];
                }

                // Filter out all the non-serializable fields within the type
                Dictionary<string, FieldInfo> dict = _cachedFieldInformation[type] = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.SetField).Where(f => !IsSetToIgnore(type, f)).ToDictionary(f => f.Name);
                return dict;
            }
        }

        /// <summary>
        /// Get a list of public properties for this instance that are not decorated as ignore serialization. Results are cached
        /// </summary>
        private static Dictionary<string, PropertyInfo> GetPublicProperties(Type type) {
            lock (_cachedPropertyInformation) {
                if (_cachedPropertyInformation.ContainsKey(type)) {
                    return _cachedPropertyInformation[type];
                }

                // Filter out all the non-serializable properties within the type
                Dictionary<string, PropertyInfo> dict = _cachedPropertyInformation[type] = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy)
                    .Where(p => p.GetSetMethod() != null && !IsSetToIgnore(type, p))
                    .ToDictionary(p => p.Name);
                return dict;
            }
        }

        /// <summary>
        /// Checks to see if a MemberInfo object (PropertyInfo or FieldInfo) should be ignored during 
        /// reflection operations (taking dynamically added attributes into consideration)
        /// </summary>
        /// <param name="type">The type we are inspecting</param>
        /// <param name="member">The field or property to examine</param>
        /// <returns>True if it should not be handled during reflection operations on the specified type</returns>
        private static bool IsSetToIgnore(Type type, MemberInfo member) {
            // Check to see if we added it during runtime
            if (IgnoreProperties.ContainsKey(type) && IgnoreProperties[type].Contains(member.Name)) {
                return true;
            }

            string attributeNames = GetPropertyAttributeNames(member);
            // Check for NonSerialized or Ignore attributes
            if (attributeNames.Contains("NonSerialized") || attributeNames.Contains("Ignore")) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets a string of concatenated attribute names 
        /// </summary>
        private static string GetPropertyAttributeNames(MemberInfo property) {
            object returnValue = string.Empty;

            if ((property != null)) {
                if ((property.GetCustomAttributes(true) != null)) {
                    foreach (Attribute attribute in property.GetCustomAttributes(true)) {
                        Type attributeType = attribute.GetType();
                        returnValue += (attributeType).Name;
                    }
                }
            }

            return (string)returnValue;
        }

        #region Get Field/Property Info
        /// <summary>
        /// Get a field information by name (cached for performance)
        /// </summary>
        private static FieldInfo GetFieldInfo(Type type, string fieldName) {
            Dictionary<string, FieldInfo> fieldData = GetBackingFields(type);

            if (!fieldData.ContainsKey(fieldName)) {
                return null;
            }

            return fieldData[fieldName];
        }

        /// <summary>
        /// Get a property information by name (cached for performance)
        /// </summary>
        private static PropertyInfo GetPropertyInfo(Type type, string propertyName) {
            Dictionary<string, PropertyInfo> propData = GetPublicProperties(type);

            if (!propData.ContainsKey(propertyName)) {
                return null;
            }

            return propData[propertyName];
        }
        #endregion
        #endregion

        /// <summary>
        /// Converts a value from one type to another
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <param name="valueType">The type of the value</param>
        /// <param name="conversionType">The type to convert to</param>
        public static object ChangeType(object value, Type valueType, Type conversionType) {
            if (IsNullableType(conversionType)) {
                if (value == null) {
                    return null;
                }
                conversionType = Nullable.GetUnderlyingType(conversionType);
            }

            if (IsNullableType(valueType)) {
                Type baseTypeOfValueType = Nullable.GetUnderlyingType(valueType);
                if ((conversionType == typeof(string) || (baseTypeOfValueType == typeof(int) && conversionType.IsEnum)) // Change a string or an integer to an enum
                ) {
                    valueType = baseTypeOfValueType;
                } else {
                    InvalidCast(valueType, conversionType, value);
                }
            }

            if ((valueType == typeof(char) && conversionType != typeof(string))) {
                value = Convert.ToUInt16(value);
            }

            // Trying to convert a number like '63' to the char '?'
            if (valueType.IsPrimitive && conversionType == typeof(char) && valueType != conversionType) {
                InvalidCast(valueType, conversionType, value);
            }

            object returnValue = null;
            try {
                if (valueType == typeof(int) && conversionType.IsEnum) // convert from int to enum
                {
                    returnValue = Enum.ToObject(conversionType, value);
                } else {
                    returnValue = Convert.ChangeType(value, conversionType, CultureInfo.CurrentCulture);
                }

                // Catch this or else serializing Single.MaxValue to an int would set it to Single.PositiveInfinity
                if ((conversionType == typeof(float) && float.IsInfinity((float)returnValue))) {
                    InvalidCast(valueType, conversionType, value);
                }
            } catch {
                InvalidCast(valueType, conversionType, value);
            }

            return returnValue;
        }

        /// <summary>
        /// Throws an InvalidCastException with the specific types of the value and the expected type
        /// </summary>
        private static void InvalidCast(Type fromType, Type toType, object value) {
            string valueString = string.Empty;

            try {
                valueString = value == null ? "<null>" : value.ToString();
            } catch (Exception) {
                //Take the default value if it can't be converted
            }
            throw new InvalidCastException($"Cannot convert from {fromType} to {toType}. Value = '{valueString}'");
        }

        /// <summary>
        /// Returns the type for the given type name. Results are cached.
        /// </summary>
        /// <param name="typeName">Name of the type to return.</param>
        /// <param name="errorMessage">Message displayed if type is not found in assemblies</param>
        /// <returns>The type that was found</returns>
        /// <exception cref="SerializerException"></exception> 
        public static Type GetCustomType(string typeName, string errorMessage) {
            lock (_serializerCache) {
                if (_serializerCache.ContainsKey(typeName))
                    return _serializerCache[typeName];
            }

            Type type = null;
            Exception ex = null;
            try {
                type = Type.GetType(typeName, false);
            } catch (Exception) {
                type = null;
            }

            if (type == null) {
                try {
                    var removedVersion = RemoveAssemblyVersion(typeName);
                    type = Type.GetType(removedVersion, false);
                } catch (Exception e) {
                    ex = e;
                }
            }

            if (!(type is Type))
                type = GetTypeForStringName(_assemblyOfTheRunningCode, typeName);

            if (type == null)
                throw new SerializerException(string.Format(errorMessage, typeName), ex);

            lock (_serializerCache) {
                _serializerCache[typeName] = type;
            }
            return type;
        }

        /// <summary>
        /// Removes assembly version from string name
        /// </summary>
        /// <returns></returns>
        private static string RemoveAssemblyVersion(string typeName) {
            if (typeName.Contains("mscorlib") || typeName.Contains("System.Private.CoreLib")) {
                return typeName;
            }

            return _removeAssemblyVersionRegEx.Replace(typeName, ", Version=0.0.0.0");
        }
        #endregion

        #region Attempts to find the corresponding type
        /// <summary>
        /// Finds the type given a string name. This method is successful at finding types that 
        /// have no assembly name and for dynamically created types that contain no namespace.
        /// </summary>
        private static Type GetTypeForStringName(Assembly assembly, string typeName) {
            lock (_customTypeCache) {
                if (_customTypeCache.ContainsKey(typeName)) {
                    return _customTypeCache[typeName];
                }

                // Start by searching the currently running assembly
                Type firstTry = assembly.GetTypes().FirstOrDefault(r => r.Name == typeName);
                if (firstTry != null) {
                    _customTypeCache.Add(typeName, firstTry);
                    return firstTry;
                }

                // Searching by name failed, search the assemblies of the app domain using the assembly qualified name
                foreach (Assembly assemblyInAppDomain in AppDomain.CurrentDomain.GetAssemblies()) {
                    var secondTryType = assemblyInAppDomain.GetTypes().FirstOrDefault(r => r.AssemblyQualifiedName == typeName);
                    if (secondTryType is Type foundType) {
                        _customTypeCache.Add(typeName, foundType);
                        return foundType;
                    }
                }

                // Searching by fullname failed, search the assemblies referenced by the assembly
                var thirdTry = assembly.GetReferencedAssemblies();
                foreach (var name in thirdTry) {
                    Assembly loaded = Assembly.Load(name.ToString());
                    var thirdTryType = loaded.GetTypes().FirstOrDefault(r => r.Name == typeName);
                    if (thirdTryType != null) {
                        _customTypeCache.Add(typeName, thirdTryType);
                        return thirdTryType;
                    }
                }

                return null;
            }
        }
        #endregion

        #region Light Methods
        /// <summary>
        /// Returns the zero form of the type being checked
        /// </summary>
        private static object GetDefaultValueForType(Type type) {
            // First of all, if indeed the type is a value type (and since strings are not value types, they can be ignored) then return its 'zero' value. For example: a bool type would be false, a Guid type would be a blank guid etc.
            // If the type is not actually a value type (like the type string) then its just the object 'null'
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <summary>
        /// Gets whether the current value of the type differs from the default value of that type or not
        /// </summary>
        /// <param name="value">The value of the type</param>
        /// <param name="type">the type being checked</param>
        /// <returns>True if the value parameter equals the zero value of the type being checked. False if the value is something other than its zero form</returns>
        private static bool EqualsDefaultValueForType(object value, Type type) {
            return Equals(value, GetDefaultValueForType(type));
        }

        /// <summary>
        /// Determines whether a type is considered to be a primitive type or not
        /// </summary>
        /// <param name="type">The type of the object to verify</param>
        /// <returns>True if the object is a primitive type, false if it's not</returns>
        private static bool IsPrimitiveUnderlyingType(Type type) {
            Type actualType = IsNullableType(type) ? Nullable.GetUnderlyingType(type) : type; // If the object is nullable, then get the underlying type
            return actualType.IsPrimitive || actualType == typeof(decimal) || actualType == typeof(DateTime) || actualType == typeof(TimeSpan) || actualType == typeof(string) || actualType.IsEnum || actualType == typeof(Guid) || actualType == typeof(Uri);
        }

        /// <summary>
        /// Determines if a type is nullable(like datetime? x = null;) or not
        /// </summary>
        /// <param name="type">The type in question</param>
        /// <returns>true if the type is nullable</returns>
        private static bool IsNullableType(Type type) {
            return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        /// <summary>
        /// Creates the appropriate stream bits based on what is in the stream for later deserialization
        /// Specifically, it writes a 0 or 1 for a nullable. 0 means that the type is nullable. 1 means that the type is not nullable.
        /// Then, it writes the specific serialization type in bit format into the stream
        /// </summary>
        /// <param name="isNullable">Whether the item is nullable</param>
        /// <param name="type">The type to write to the stream</param>
        /// <param name="writer">The stream writer</param>
        private static void SerializeTheType(BinaryWriter writer, bool isNullable, Type type) {
            writer.Write(isNullable ? (byte)NullableKind.Nullable : (byte)NullableKind.NotNullable); // If it is a nullable type, then write a flag for it so that we know how to deserialize it later on

            Type baseTypeOfNullable = isNullable ? Nullable.GetUnderlyingType(type) : type;
            if (baseTypeOfNullable == typeof(bool)) {
                writer.Write((byte)TypeTag.BooleanType);
            } else if (baseTypeOfNullable == typeof(byte)) {
                writer.Write((byte)TypeTag.ByteType);
            } else if (baseTypeOfNullable == typeof(char)) {
                writer.Write((byte)TypeTag.CharType);
            } else if (baseTypeOfNullable == typeof(decimal)) {
                writer.Write((byte)TypeTag.DecimalType);
            } else if (baseTypeOfNullable == typeof(double)) {
                writer.Write((byte)TypeTag.DoubleType);
            } else if (baseTypeOfNullable == typeof(float)) {
                writer.Write((byte)TypeTag.SingleType);
            } else if (baseTypeOfNullable == typeof(int)) {
                writer.Write((byte)TypeTag.Int32Type);
            } else if (baseTypeOfNullable == typeof(long)) {
                writer.Write((byte)TypeTag.Int64Type);
            } else if (baseTypeOfNullable == typeof(sbyte)) {
                writer.Write((byte)TypeTag.SByteType);
            } else if (baseTypeOfNullable == typeof(short)) {
                writer.Write((byte)TypeTag.Int16Type);
            } else if (baseTypeOfNullable == typeof(string)) {
                writer.Write((byte)TypeTag.StringType);
            } else if (baseTypeOfNullable == typeof(uint)) {
                writer.Write((byte)TypeTag.UInt32Type);
            } else if (baseTypeOfNullable == typeof(ulong)) {
                writer.Write((byte)TypeTag.UInt64Type);
            } else if (baseTypeOfNullable == typeof(ushort)) {
                writer.Write((byte)TypeTag.UInt16Type);
            } else if (baseTypeOfNullable == typeof(DateTime)) {
                writer.Write((byte)TypeTag.DateTimeType);
            } else if (baseTypeOfNullable == typeof(TimeSpan)) {
                writer.Write((byte)TypeTag.TimeSpanType);
            } else if (baseTypeOfNullable == typeof(Guid)) {
                writer.Write((byte)TypeTag.GuidType);
            } else if (baseTypeOfNullable == typeof(Uri)) {
                writer.Write((byte)TypeTag.URIType);
            } else if (baseTypeOfNullable == typeof(BitArray)) {
                writer.Write((byte)TypeTag.BitArrayType);
            } else if (baseTypeOfNullable.IsEnum) {
                writer.Write((byte)TypeTag.EnumType);
            } else if (baseTypeOfNullable == typeof(object[])) {
                writer.Write((byte)TypeTag.ObjectArrayType);
            } else {
                writer.Write((byte)TypeTag.NoData);
                writer.Write(baseTypeOfNullable.AssemblyQualifiedName); // If this is a complex object, write the type to the stream since most likely custom
            }
        }
        #endregion

        #region Used For IList
        /// <summary>
        /// Returns a generic IList type depending on it's input
        /// </summary>
        /// <param name="type">The non-generic type to convert into a generic type</param>
        /// <param name="count">The size of the list</param>
        /// <returns>An IList generic instance</returns>
        private static object ReturnListObjectFromIListType(Type type, int count) {
            ConstructorInfo constructor = type.GetConstructor(new Type[] { typeof(int) });
            if (constructor == null) {
                constructor = type.GetConstructor(Type.EmptyTypes);

                if (constructor is ConstructorInfo) {
                    return constructor.Invoke(null);
                }
            } else {
                return constructor.Invoke(new object[] { count });
            }

            return null;
        }
        #endregion
    }
}
