using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.Internal;
using System.Runtime.InteropServices;

namespace KellermanSoftware.SerializationWinRT
{
    ///<summary>
    /// Binary serializer.
    ///</summary>
    ///<remarks>
    /// This binary serializer is version independent(some backward compatibility) and windows platform independent. 
    /// It can serialize anything from byte arrays to complicated types with circular references. 
    /// This means if you have a Customer class with a property of type Order, and the Order class has a Property of type Customer, you can still serialize them. 
    /// This serializer is smart enough to only serialize the Customer once, then it uses a reference(pointer) to the object instead. 
    /// Another great feature of this serializer is that you can change the structure of a class after an object has been serialized.
    ///
    ///Supported types:  
    /// * bool
    /// * byte
    /// * sbyte
    /// * char
    /// * decimal
    /// * double
    /// * float
    /// * int
    /// * uint
    /// * long
    /// * ulong
    /// * ushort
    /// * string
    /// * any objects that can be serialized
    /// * any nullable type
    /// * any enum
    /// All simple types can be added to a List<T>, T[], Dictionary<K,V>, etc.
    /// Fields, Properties, Lists, Arrays, Dictionaries, Hashsets, etc are all serialized.
    ///
    /// WARNING: This serializer can serialize private fields in addtion to public fields. Some people are not comfortable with this level of access to private data. 
    /// Sensitive data may exist such as credit card numbers, SSN #'s, etc. There are static function to ignore properties(at the class level) if needed.
    ///</remarks>
    /// <example>
    /// How to serialize an object:
    /// <code>
    /// Customer customer = new Customer() { Name = "Sample Customer", Gender = Enums.Gender.Male };
    /// 
    /// // Serialize
    /// Serializer serializer = new Serializer();
    /// byte[] serializedBytes = await serializer.SerializeAsync(customer);
    /// </code>
    /// </example>
    /// <example>
    /// How to deserialize an object:
    /// <code>
    /// // Deserialize
    /// Customer loadedCustomer = await serializer.DeserializeAsync<Customer>(serializedBytes);
    /// </code>
    /// </example>
    public sealed partial class Serializer
    {
        /// <summary>
        /// Stores all fields / properties / array items that need to be deserialized
        /// </summary>
        private readonly Queue<StringResolver> _objectQueue;

        /// <summary>
        /// Stores global information for the serialization job
        /// </summary>
        private StringResolver.DeserializationState _serializationContext;

        /// <summary>
        /// Constructor
        /// </summary>
        public Serializer()
        {
            _serializationContext = new StringResolver.DeserializationState();

            //Used in the serialization
            Queue<TypedValue> queue = new Queue<TypedValue>();
            _serializationContext.pending = queue;

            _objectQueue = new Queue<StringResolver>();

            List<object> objectsSerialized = new List<object>();
            _serializationContext.objects = objectsSerialized;


            List<MemberDescriptor> infoObjects = new List<MemberDescriptor>();
            _serializationContext.descriptors = infoObjects;
        }

        #region Public Interface

        /// <summary>
        /// Set the properies to ignore to serialze to ignore instead of the defaults
        /// </summary>
        /// <param name="type">Type of the class</param>
        /// <param name="properties">Collection of property names. These are not case sensitive</param>
        public static void SetIgnoreProperties(Type type, IEnumerable<string> properties)
        {
            TypeHelper.RegisterIgnoredMembers(type, properties);
        }


        #region Serialize


        /// <summary>
        /// Serialize an object
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="objectToSerialize">The object to serialize</param>
        /// <returns>Byte array of serialized object</returns>
        public Task<byte[]> SerializeAsync<T>(T objectToSerialize)
        {
            return SerializeAsync(objectToSerialize, CancellationToken.None);
        }

        /// <summary>
        /// Serialize an object
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="objectToSerialize">The object to serialize</param>
        /// <param name="token">Cancellation Token</param>
        /// <returns>Byte array of serialized object</returns>
        public Task<byte[]> SerializeAsync<T>(T objectToSerialize, CancellationToken token)
        {
            return SerializeAsync(objectToSerialize, typeof(T), token);
        }

        /// <summary>
        /// Serialize an object
        /// </summary>
        /// <param name="objectToSerialize">The object to serialize</param>
        /// <param name="typeOfTheObject">Type</param>
        /// <returns>Byte array of serialized object</returns>
        public Task<byte[]> SerializeAsync(object objectToSerialize, Type typeOfTheObject)
        {
            return SerializeAsync(objectToSerialize, typeOfTheObject, CancellationToken.None);
        }

        /// <summary>
        /// Serialize an object
        /// </summary>
        /// <param name="objectToSerialize">The object to serialize</param>
        /// <param name="typeOfTheObject">Type</param>
        /// <param name="token">Cancellation Token</param>
        /// <returns>Byte array of serialized object</returns>
        public async Task<byte[]> SerializeAsync(object objectToSerialize, Type typeOfTheObject, CancellationToken token)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                _serializationContext.objects.Clear();
                _serializationContext.pending.Clear();
                _serializationContext.pending.Enqueue(new TypedValue(objectToSerialize, typeOfTheObject));
                await Task.Run(() => Serialize(writer, token)).ConfigureAwait(false);

                return stream.ToArray();
            }
        }

        #endregion

        #region Deserialize

        /// <summary>
        /// Deserialize an object from a byte array
        /// </summary>
        /// <typeparam name="T">Type of object you are deserializing</typeparam>
        /// <param name="serializedBytes">Bytes of a serialized object</param>
        /// <returns>Deserialized object</returns>
        public Task<T> DeserializeAsync<T>(byte[] serializedBytes)
        {
            return DeserializeAsync<T>(serializedBytes, CancellationToken.None);
        }

        /// <summary>
        /// Deserialize an object from a byte array
        /// </summary>
        /// <typeparam name="T">Type of object you are deserializing</typeparam>
        /// <param name="serializedBytes">Bytes of a serialized object</param>
        /// <param name="token">Cancellation Token</param>
        /// <returns>Deserialized object</returns>
        public async Task<T> DeserializeAsync<T>(byte[] serializedBytes, CancellationToken token)
        {
            return (T)await DeserializeAsync(serializedBytes, typeof(T), token).ConfigureAwait(false);
        }

        /// <summary>
        /// Deserialize an object
        /// </summary>
        /// <param name="serializedBytes">Bytes to deserialize</param>
        /// <param name="typeOfTheObject">Type</param>
        /// <returns>Deserialized object</returns>
        public Task<object> DeserializeAsync(byte[] serializedBytes, Type typeOfTheObject)
        {
            return DeserializeAsync(serializedBytes, typeOfTheObject, CancellationToken.None);
        }

        /// <summary>
        /// Deserialize an object
        /// </summary>
        /// <param name="serializedBytes">Bytes to deserialize</param>
        /// <param name="typeOfTheObject">Type</param>
        /// <param name="token">Cancellation Token</param>
        /// <returns>Deserialized object</returns>
        public async Task<object> DeserializeAsync(byte[] serializedBytes, Type typeOfTheObject, CancellationToken token)
        {
            using (MemoryStream stream = new MemoryStream(serializedBytes))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                _serializationContext.objects.Clear();
                _serializationContext.descriptors.Clear();
                _objectQueue.Clear();

                object instance = TypeHelper.GetDefaultValue(typeOfTheObject);
                _serializationContext.descriptors.Add(new MemberDescriptor(instance, -1, null, null, null));
                _objectQueue.Enqueue(new StringResolver(0, typeOfTheObject, null, null, null));

                await Task.Run(() => Deserialize(reader, token)).ConfigureAwait(false);

                // All objects are deserialized. Populate the objects
                for (int i = _serializationContext.descriptors.Count - 1; i > 0; i--)
                {
                    MemberDescriptor item = _serializationContext.descriptors[i];

                    if (item.GetTarget() is ObjectAssembler)
                    {
                        object built = ((ObjectAssembler)item.GetTarget()).Build();
                        if (item.GetFieldInfo() != null)
                        {
                            object parent = _serializationContext.descriptors[item.GetOrder()].GetTarget();
                            item.GetFieldInfo().SetValue(parent, built);
                        }
                        else if (item.GetPropertyInfo() != null)
                        {
                            object parent = _serializationContext.descriptors[item.GetOrder()].GetTarget();
                            item.GetPropertyInfo().SetValue(parent, built, null);
                        }
                        else if (item.GetOrder() == 0)
                        {
                            //Special case, the collection is the root object
                            _serializationContext.descriptors[0].SetTarget(built);
                        }
                        else if (item.GetOptionalIndex().HasValue)
                        {
                            ObjectAssembler parent = (ObjectAssembler)_serializationContext.descriptors[item.GetOrder()].GetTarget();
                            parent.Add(item.GetOptionalIndex().Value, built);
                        }
                    }
                    else if (item.GetFieldInfo() != null)
                    {
                        object parent = _serializationContext.descriptors[item.GetOrder()].GetTarget();
                        item.GetFieldInfo().SetValue(parent, item.GetTarget());
                    }
                    else if (item.GetPropertyInfo() != null)
                    {
                        object parent = _serializationContext.descriptors[item.GetOrder()].GetTarget();
                        item.GetPropertyInfo().SetValue(parent, item.GetTarget(), null);
                    }
                    else if (item.GetOptionalIndex().HasValue)
                    {
                        ObjectAssembler parent = (ObjectAssembler)_serializationContext.descriptors[item.GetOrder()].GetTarget();
                        parent.Add(item.GetOptionalIndex().Value, item.GetTarget());
                    }
                }

                return _serializationContext.descriptors[0].GetTarget();
            }

        }
        #endregion

        #region Custom Types
        /// <summary>
        /// Get a type that is embedded in the assembly being deserialized
        /// </summary>
        /// <param name="typeName">Name of the custom type</param>
        /// <param name="errorMessage">Message to send back if the type can't be found</param>
        /// <returns>Custom type</returns>
        public static Type GetCustomType(string typeName, string errorMessage)
        {
            return TypeHelper.ResolveType(typeName, errorMessage);
        }

        #endregion

        #endregion

        #region Private Methods

        #region Serialize

        private void Serialize(BinaryWriter writer, CancellationToken token)
        {
            //Queue holds all values to be serialized. It is filled by serializing objects
            while (_serializationContext.pending.Count > 0)
            {
                token.ThrowIfCancellationRequested();

                TypedValue nextObject = _serializationContext.pending.Dequeue();
                SerializeNextObject(writer, nextObject);
            }
        }

        private void SerializeNextObject(BinaryWriter writer, TypedValue objectToWrite)
        {
            bool isNullable = TypeHelper.IsNullableType(objectToWrite.GetDeclaredType()); //Was the original type a nullable type?

            Type type = isNullable ? Nullable.GetUnderlyingType(objectToWrite.GetDeclaredType()) : objectToWrite.GetDeclaredType();


            ByteData.WriteType(writer, isNullable, objectToWrite.GetDeclaredType());

            if (TypeHelper.IsDefaultValue(objectToWrite.GetValue(), objectToWrite.GetDeclaredType()))
                writer.Write((byte)0);
            else
            {
                writer.Write((byte)1);

                #region Primitive Types
                if (TypeHelper.IsSimpleType(type))
                {
                    ByteData.WritePrimitive(writer, objectToWrite.GetValue(), type);
                    return;
                }
                #endregion

                #region BitArray
                if (objectToWrite.GetValue() is BitArray)
                {
                    ByteData.WriteBitArray(writer, (BitArray)objectToWrite.GetValue());
                    return;
                }
                #endregion

                #region Arrays
                if (TypeHelper.IsArrayType(objectToWrite.GetDeclaredType()))
                {
                    SerializeArray(writer, (Array)objectToWrite.GetValue());
                    return;
                }
                #endregion

                #region IList
                if (TypeHelper.IsListType(objectToWrite.GetDeclaredType()))
                {
                    SerializeList(writer, (IList)objectToWrite.GetValue());
                    return;
                }
                #endregion

                #region IDictionary
                if (TypeHelper.IsDictionaryType(objectToWrite.GetDeclaredType()))
                {
                    SerializeDictionary(writer, (IDictionary)objectToWrite.GetValue());
                    return;
                }
                #endregion

                #region Objects
                SerializeObject(writer, objectToWrite.GetValue(), type);
                #endregion
            }
        }

        private void SerializeArray(BinaryWriter writer, Array array)
        {
            int rank = array.Rank;
            writer.Write(rank);

            for (int i = 0; i < rank; i++)
            {
                writer.Write(array.GetLength(i));
            }

            Type elementType = array.GetType().GetElementType();

            //Use byte array as a unique case
            if (elementType == typeof(byte) && rank == 1)
            {
                //Write it out quick for raw data, no need to process anything else here. Pass it directly to the stream.
                writer.Write((byte[])array, 0, array.Length);
            }
            else if (TypeHelper.IsSimpleType(elementType) && rank == 1)
            {
                bool elementIsNullable = TypeHelper.IsNullableType(elementType);

                Type typeOfElement = elementIsNullable
                                         ? Nullable.GetUnderlyingType(elementType)
                                         : elementType;

                foreach (object item in array)
                {
                    bool isNull = TypeHelper.IsDefaultValue(item, elementType);

                    if (isNull)
                        writer.Write((byte)0);
                    else
                    {
                        writer.Write((byte)1);
                        ByteData.WritePrimitive(writer, item, typeOfElement);
                    }
                }
            }
            else
            {
                foreach (object item in array)
                {
                    _serializationContext.pending.Enqueue(new TypedValue(item, elementType));
                }
            }
        }

        private void SerializeList(BinaryWriter writer, IList objectToWrite)
        {
            int count = objectToWrite.Count;
            writer.Write(count);

            var t = TypeHelper.GetListItemType(objectToWrite);
            //Quicker way to process a generic list

            if (TypeHelper.IsSimpleType(t))
            {
                bool nullable = TypeHelper.IsNullableType(t);
                Type typeOfElement = nullable ? Nullable.GetUnderlyingType(t) : t;

                foreach (object o in objectToWrite)
                {
                    bool isNull = TypeHelper.IsDefaultValue(o, t);

                    if (isNull)
                        writer.Write((byte)0);
                    else
                    {
                        writer.Write((byte)1);
                        ByteData.WritePrimitive(writer, o, typeOfElement);
                    }
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    _serializationContext.pending.Enqueue(new TypedValue(objectToWrite[i], t));
                }
            }
        }

        private void SerializeDictionary(BinaryWriter writer, IDictionary objectToWrite)
        {
            int count = objectToWrite.Count;
            writer.Write(count);

            var t = TypeHelper.GetDictionaryTypes(objectToWrite);

            //Quicker way to process a generic dictionary
            if (TypeHelper.IsSimpleType(t.Item1) && TypeHelper.IsSimpleType(t.Item2))
            {
                bool nullableKey = TypeHelper.IsNullableType(t.Item1);
                Type typeOfKey = nullableKey ? Nullable.GetUnderlyingType(t.Item1) : t.Item1;

                bool nullableValue = TypeHelper.IsNullableType(t.Item2);
                Type typeOfValue = nullableValue ? Nullable.GetUnderlyingType(t.Item2) : t.Item2;

                //Now we can ignore checking the type while deserializing, we know it is correct
                foreach (DictionaryEntry item in objectToWrite)
                {
                    bool isNull = TypeHelper.IsDefaultValue(item.Key, t.Item1);

                    if (isNull)
                        writer.Write((byte)0);
                    else
                    {
                        writer.Write((byte)1);
                        ByteData.WritePrimitive(writer, item.Key, typeOfKey);
                    }

                    isNull = TypeHelper.IsDefaultValue(item.Value, t.Item2);

                    if (isNull)
                        writer.Write((byte)0);
                    else
                    {
                        writer.Write((byte)1);
                        ByteData.WritePrimitive(writer, item.Value, typeOfValue);
                    }

                }
            }
            else
            {
                foreach (DictionaryEntry item in objectToWrite)
                {
                    _serializationContext.pending.Enqueue(new TypedValue(item.Key, t.Item1));
                    _serializationContext.pending.Enqueue(new TypedValue(item.Value, t.Item2));
                }
            }

        }

        private void SerializeObject(BinaryWriter writer, object objectToWrite, Type type)
        {
            int alreadySerializedIndex = _serializationContext.objects.IndexOf(objectToWrite);

            if (alreadySerializedIndex == -1)
            {
                writer.Write((byte)1);

                //This was not serialized yet, add it to the list
                _serializationContext.objects.Add(objectToWrite);

                IDictionary<string, FieldInfo> fields = TypeHelper.GetFieldCache(type);
                writer.Write((UInt16)fields.Count);

                //Serialize all of the internal fields
                foreach (KeyValuePair<string, FieldInfo> fieldInfo in fields)
                {
                    object value = fieldInfo.Value.GetValue(objectToWrite);
                    Type fieldType = fieldInfo.Value.FieldType;

                    _serializationContext.pending.Enqueue(new TypedValue(value, fieldType));
                    writer.Write(fieldInfo.Key);
                }

                IDictionary<string, PropertyInfo> properties = TypeHelper.GetPropertyCache(type);

                writer.Write((UInt16)properties.Count);

                //Serialize all of the properties
                foreach (KeyValuePair<string, PropertyInfo> propertyInfo in properties)
                {
                    object value = propertyInfo.Value.GetValue(objectToWrite, null);
                    Type propertyType = propertyInfo.Value.PropertyType;

                    _serializationContext.pending.Enqueue(new TypedValue(value, propertyType));
                    writer.Write(propertyInfo.Key);
                }
            }
            else
            {
                //This object was serialized, simply store the current index
                writer.Write((byte)0);
                writer.Write(alreadySerializedIndex);
            }
        }

        #endregion

        #region Deserialize
        private void Deserialize(BinaryReader reader, CancellationToken token)
        {
            while (_objectQueue.Count > 0)
            {
                try
                {
                    token.ThrowIfCancellationRequested();
                    DeserializeNextObject(reader, _objectQueue.Dequeue());
                }
                catch (EndOfStreamException)
                {
                    throw new BytesCorruptedException();
                }
            }

        }

        private void DeserializeNextObject(BinaryReader reader, StringResolver info)
        {
            Type originalType = CharData.ReadType(reader);

            //Objects that don't exist are enqueued as null
            if (info != null)
            {
                if (info.GetTargetType().GetTypeInfo().IsInterface && !info.GetTargetType().GetTypeInfo().IsAssignableFrom(originalType.GetTypeInfo()))
                    throw new SerializerException($"The type {originalType} in the stream does not implement {info.GetTargetType()}");
                if (info.GetTargetType() == typeof(object) || info.GetTargetType().GetTypeInfo().IsInterface
                    || (info.GetTargetType().GetTypeInfo().IsClass && info.GetTargetType().GetTypeInfo().IsAssignableFrom(originalType.GetTypeInfo())))
                    info.SetTargetType(originalType);
            }

            ValueKind type = (ValueKind)reader.ReadByte();

            #region Primitive
            if (TypeHelper.IsSimpleType(originalType))
            {
                DeserializePrimitive(reader, info, originalType, type);
                return;
            }
            #endregion

            #region BitArray
            if (originalType == typeof(BitArray))
            {
                DeserializeBitArray(reader, info, originalType, type);
                return;
            }
            #endregion


            #region Array
            if (originalType.IsArray)
            {
                DeserializeArray(reader, info, originalType, type);
                return;
            }
            #endregion

            #region IList
            if (TypeHelper.IsListType(originalType))
            {
                DeserializeList(reader, info, originalType, type);
                return;
            }
            #endregion

            #region IDictionary
            if (TypeHelper.IsDictionaryType(originalType))
            {
                DeserializeDictionary(reader, info, originalType, type);
                return;
            }
            #endregion

            try
            {
                DeserializeObject(reader, info, originalType, type);
            }
            catch (MissingMemberException e)
            {
                throw new MissingMemberException($"Unable to find a member named \"{originalType.FullName}\". Did the structure of this object change since it was serialized?", e);
            }

        }

        private void DeserializeArray(BinaryReader reader, StringResolver info, Type originalType, ValueKind type)
        {
            //Read in the number of dimensions
            if (type == ValueKind.SerializedNull)
            {
                //Null array won't have size information
                AddObjectToDeserialize(info, null, originalType);
                return;
            }

            int rankLength = reader.ReadInt32();
            int[] rank = new int[rankLength];
            int flatSize = 0;
            for (int i = 0; i < rankLength; i++)
            {
                rank[i] = reader.ReadInt32();

                if (i == 0)
                    flatSize = rank[i];
                else
                    flatSize *= rank[i];
            }

            Type elementType = originalType.GetElementType();

            //Raw bytes and simple values are written inline: read them even when the member is gone
            if (info != null || (rankLength == 1 && TypeHelper.IsSimpleType(elementType)))
            {
                //Array types with known types (excluding objects) can be handled with array extensions and not need to be queued for deserializaiton
                if (elementType == typeof(byte) && rankLength == 1)
                {
                    //Use byte array as a unique case, it is how we store raw bytes
                    byte[] bytes = reader.ReadBytes(flatSize);
                    AddObjectToDeserialize(info, bytes, typeof(byte[]));
                    return;
                }
                else if (TypeHelper.IsSimpleType(elementType) && rankLength == 1)
                {

                    Array newArray = Array.CreateInstance(elementType, rank);

                    bool elementIsNullable = TypeHelper.IsNullableType(elementType);

                    Type typeOfElement = elementIsNullable
                                             ? Nullable.GetUnderlyingType(elementType)
                                             : elementType;

                    for (int i = 0; i < flatSize; i++)
                    {
                        object deserializedObject;
                        ValueKind objectType = (ValueKind)reader.ReadByte();

                        switch (objectType)
                        {
                            case ValueKind.SerializedNull:
                                deserializedObject = TypeHelper.GetDefaultValue(elementType);
                                break;
                            case ValueKind.Serialized:
                                deserializedObject = CharData.ReadPrimitive(reader, typeOfElement);
                                break;
                            default:
                                throw new SerializerException($"Unexpected stream type: {type}");
                        }

                        newArray.SetValue(deserializedObject, new[] { i });
                    }

                    AddObjectToDeserialize(info, newArray, originalType);
                    return;
                }
                else
                {
                    //Needs to be deserialized, array gets bumped in index
                    ObjectAssembler newArray = new ObjectAssembler(CollectionKind.Array, Array.CreateInstance(elementType, rank));
                    MemberDescriptor iNewArray = new MemberDescriptor(newArray, info.GetLength(), info.GetFieldInfo(), info.GetPropertyInfo(), info.GetOptionalIndex());
                    _serializationContext.descriptors.Add(iNewArray);
                }

            }

            //Still need to process array, even if it's not added.
            for (int i = 0; i < flatSize; i++)
            {
                _objectQueue.Enqueue(new StringResolver(_serializationContext.descriptors.Count - 1, elementType, null, null, i));
            }

        }

        private void DeserializeList(BinaryReader reader, StringResolver info, Type originalType, ValueKind type)
        {
            if (type == ValueKind.SerializedNull)
            {
                //Null list won't have size information
                AddObjectToDeserialize(info, null, originalType);
                return;
            }

            int count = reader.ReadInt32();
            Type typeOfElement = TypeHelper.GetElementType(originalType);

            if (info != null)
            {
                object listObject = TypeHelper.CreateInstance(originalType, count);

                //If the object can be cast to IList we can process it.
                if (listObject != null)
                {
                    IList list = listObject as IList;
                    if (list != null && TypeHelper.IsSimpleType(typeOfElement))
                    {
                        bool nullable = TypeHelper.IsNullableType(typeOfElement);
                        Type t = nullable ? Nullable.GetUnderlyingType(typeOfElement) : typeOfElement;

                        //Use extra checks for known types
                        for (int i = 0; i < count; i++)
                        {
                            object deserializedObject;
                            ValueKind objectType = (ValueKind)reader.ReadByte();

                            switch (objectType)
                            {
                                case ValueKind.SerializedNull:
                                    deserializedObject = TypeHelper.GetDefaultValue(typeOfElement);
                                    break;
                                case ValueKind.Serialized:
                                    deserializedObject = CharData.ReadPrimitive(reader, t);
                                    break;
                                default:
                                    throw new SerializerException($"Unexpected stream type: {type}");
                            }

                            list.Add(deserializedObject);
                        }

                        AddObjectToDeserialize(info, list, originalType);
                        return;
                    }
                    else
                    {
                        //Bumps the index by one
                        ObjectAssembler assembler = new ObjectAssembler(CollectionKind.List, listObject);
                        MemberDescriptor newInfo = new MemberDescriptor(assembler, info.GetLength(), info.GetFieldInfo(), info.GetPropertyInfo(), info.GetOptionalIndex());
                        _serializationContext.descriptors.Add(newInfo);
                    }
                }
            }

            for (int i = 0; i < count; i++)
            {
                _objectQueue.Enqueue(new StringResolver(_serializationContext.descriptors.Count - 1, typeOfElement, null, null, i));
            }
        }

        private void DeserializeDictionary(BinaryReader reader, StringResolver info, Type originalType, ValueKind type)
        {
            if (type == ValueKind.SerializedNull)
            {
                //Null dictionary won't have size information
                AddObjectToDeserialize(info, null, originalType);
                return;
            }

            int count = reader.ReadInt32();
            var typeOfElement = TypeHelper.GetDictionaryTypes(originalType);

            if (info != null)
            {
                object dictionaryObject = TypeHelper.CreateInstance(originalType, count);

                //If the object can be cast to IDictionary we can process it.
                if (dictionaryObject != null)
                {
                    IDictionary dictionary = dictionaryObject as IDictionary;
                    if (dictionary != null && TypeHelper.IsSimpleType(typeOfElement.Item1) && TypeHelper.IsSimpleType(typeOfElement.Item2))
                    {
                        bool nullableKey = TypeHelper.IsNullableType(typeOfElement.Item1);
                        Type typeOfKey = nullableKey ? Nullable.GetUnderlyingType(typeOfElement.Item1) : typeOfElement.Item1;

                        bool nullableValue = TypeHelper.IsNullableType(typeOfElement.Item2);
                        Type typeOfValue = nullableValue ? Nullable.GetUnderlyingType(typeOfElement.Item2) : typeOfElement.Item2;

                        for (int i = 0; i < count; i++)
                        {
                            object deserializedKey;
                            ValueKind objectType = (ValueKind)reader.ReadByte();

                            switch (objectType)
                            {
                                case ValueKind.SerializedNull:
                                    deserializedKey = TypeHelper.GetDefaultValue(typeOfElement.Item1);
                                    break;
                                case ValueKind.Serialized:
                                    deserializedKey = CharData.ReadPrimitive(reader, typeOfKey);
                                    break;
                                default:
                                    throw new SerializerException($"Unexpected stream type: {type}");
                            }

                            ValueKind objectType2 = (ValueKind)reader.ReadByte();
                            object deserializedValue;

                            switch (objectType2)
                            {
                                case ValueKind.SerializedNull:
                                    deserializedValue = TypeHelper.GetDefaultValue(typeOfElement.Item2);
                                    break;
                                case ValueKind.Serialized:
                                    deserializedValue = CharData.ReadPrimitive(reader, typeOfValue);
                                    break;
                                default:
                                    throw new SerializerException($"Unexpected stream type: {type}");
                            }

                            dictionary.Add(deserializedKey, deserializedValue);
                        }

                        AddObjectToDeserialize(info, dictionary, originalType);
                        return;
                    }
                    else
                    {
                        //Bump the index by one
                        ObjectAssembler assembler = new ObjectAssembler(CollectionKind.Dictionary, dictionaryObject);
                        MemberDescriptor iObject = new MemberDescriptor(assembler, info.GetLength(), info.GetFieldInfo(), info.GetPropertyInfo(), info.GetOptionalIndex());
                        _serializationContext.descriptors.Add(iObject);
                    }
                }
            }

            int x = 0;
            for (int i = 0; i < count; i++)
            {
                _objectQueue.Enqueue(new StringResolver(_serializationContext.descriptors.Count - 1, typeOfElement.Item1, null, null, x++));
                _objectQueue.Enqueue(new StringResolver(_serializationContext.descriptors.Count - 1, typeOfElement.Item2, null, null, x++));
            }

        }

        private void DeserializeObject(BinaryReader reader, StringResolver info, Type originalType, ValueKind type)
        {
            if (info != null)
            {
                MemberDescriptor deserializedObject = _serializationContext.descriptors[info.GetLength()];

                //The root object is created here
                if (info.GetLength() == 0 && object.Equals(deserializedObject.GetTarget(), TypeHelper.GetDefaultValue(info.GetTargetType())))
                {
                    if (originalType != info.GetTargetType() && originalType.Name != info.GetTargetType().Name)
                    {
                        throw new SerializerException($"Expected a serialized value of type: {info.GetTargetType()} but instead found {originalType} in the stream.");
                    }

                    if (type == ValueKind.SerializedNull)
                    {
                        deserializedObject.SetTarget(TypeHelper.GetDefaultValue(info.GetTargetType()));
                        return;
                    }

                    reader.ReadByte();
                    object instance = Activator.CreateInstance(info.GetTargetType());
                    deserializedObject.SetTarget(instance);
                    _serializationContext.objects.Add(instance);
                }

                if (info.GetFieldInfo() != null)
                {
                    if (type == ValueKind.SerializedNull)
                    {
                        object parent = TypeHelper.GetDefaultValue(info.GetTargetType());

                        info.GetFieldInfo().SetValue(deserializedObject.GetTarget(), parent);
                        return;
                    }

                    ReferenceKind objectType = (ReferenceKind)reader.ReadByte();

                    if (objectType == ReferenceKind.Existing)
                    {
                        int index = reader.ReadInt32();

                        object parent = _serializationContext.objects[index];
                        info.GetFieldInfo().SetValue(deserializedObject.GetTarget(), parent);
                        return;
                    }

                    //Deserialization pending, add it to our data queue
                    object instance = Activator.CreateInstance(info.GetTargetType());

                    _serializationContext.descriptors.Add(
                        new MemberDescriptor(instance, info.GetLength(), info.GetFieldInfo(), info.GetPropertyInfo(), null));
                    _serializationContext.objects.Add(instance);
                }
                else if (info.GetPropertyInfo() != null)
                {
                    if (type == ValueKind.SerializedNull)
                    {
                        object parent = TypeHelper.GetDefaultValue(info.GetTargetType());

                        info.GetPropertyInfo().SetValue(deserializedObject.GetTarget(), parent, null);
                        return;
                    }

                    ReferenceKind objectType = (ReferenceKind)reader.ReadByte();

                    if (objectType == ReferenceKind.Existing)
                    {
                        int index = reader.ReadInt32();

                        object parent = _serializationContext.objects[index];
                        info.GetPropertyInfo().SetValue(deserializedObject.GetTarget(), parent, null);
                        return;
                    }

                    //Deserialization pending, add it to our data queue
                    object instance = Activator.CreateInstance(info.GetTargetType());

                    _serializationContext.descriptors.Add(
                        new MemberDescriptor(instance, info.GetLength(), info.GetFieldInfo(), info.GetPropertyInfo(), null));
                    _serializationContext.objects.Add(instance);
                }
                else if (info.GetOptionalIndex().HasValue)
                {
                    if (type == ValueKind.SerializedNull)
                    {
                        object parent = TypeHelper.GetDefaultValue(info.GetTargetType());
                        ObjectAssembler array = (ObjectAssembler)deserializedObject.GetTarget();
                        array.Add(info.GetOptionalIndex().Value, parent);
                        return;
                    }


                    ReferenceKind objectType = (ReferenceKind)reader.ReadByte();

                    if (objectType == ReferenceKind.Existing)
                    {
                        int index = reader.ReadInt32();
                        object parent = _serializationContext.objects[index];

                        ObjectAssembler array = (ObjectAssembler)deserializedObject.GetTarget();
                        array.Add(info.GetOptionalIndex().Value, parent);
                        return;
                    }

                    //Deserialization pending, add it to our data queue
                    object instance = Activator.CreateInstance(info.GetTargetType());

                    _serializationContext.descriptors.Add(
                        new MemberDescriptor(instance, info.GetLength(), null, null, info.GetOptionalIndex().Value));
                    _serializationContext.objects.Add(instance);
                }
            }
            else
            {
                //This object wasn't read, but we still need to skip to the next part of the stream
                if (type == ValueKind.SerializedNull)
                    return;

                var streamType = (ReferenceKind)reader.ReadByte();

                if (streamType == ReferenceKind.Existing)  //An object was already serialized
                {
                    reader.ReadInt32(); //No need to process
                    return;
                }

                //Keeps the reference numbers in step with the writer's
                _serializationContext.objects.Add(null);
            }
            DeserializePrivateFields(reader, info);
        }

        private void DeserializePrimitive(BinaryReader reader, StringResolver info, Type originalType, ValueKind type)
        {
            object deserializedObject;

            switch (type)
            {
                case ValueKind.SerializedNull:
                    deserializedObject = TypeHelper.GetDefaultValue(originalType);
                    break;
                case ValueKind.Serialized:
                    Type typeOfElement = TypeHelper.IsNullableType(originalType) ? Nullable.GetUnderlyingType(originalType) : originalType;
                    deserializedObject = CharData.ReadPrimitive(reader, typeOfElement);
                    break;
                default:
                    throw new SerializerException($"Unexpected stream type: {type}");
            }


            AddObjectToDeserialize(info, deserializedObject, originalType);
        }

        private void DeserializeBitArray(BinaryReader reader, StringResolver info, Type originalType, ValueKind type)
        {
            if (type == ValueKind.SerializedNull)
            {
                //Null bit array won't have size information
                AddObjectToDeserialize(info, null, originalType);
                return;
            }

            int size = reader.ReadInt32();
            bool[] values = new bool[size];

            for (int i = 0; i < size; i++)
            {
                values[i] = reader.ReadBoolean();
            }

            AddObjectToDeserialize(info, new BitArray(values), typeof(BitArray));
        }

        private void AddObjectToDeserialize(StringResolver info, object deserializedObject, Type originalType)
        {
            if (info != null)
            {
                //If the original type was different than the field type, convert the type
                if (originalType != info.GetTargetType())
                {
                    deserializedObject = TypeHelper.ConvertValue(deserializedObject, originalType, info.GetTargetType());
                }

                var deserializedObjectInfo =
                    _serializationContext.descriptors[info.GetLength()];
                if (info.GetFieldInfo() != null)
                {
                    info.GetFieldInfo().SetValue(deserializedObjectInfo.GetTarget(), deserializedObject);
                }
                else if (info.GetPropertyInfo() != null)
                {
                    info.GetPropertyInfo().SetValue(
                        deserializedObjectInfo.GetTarget(),
                        deserializedObject,
                        null);
                }
                else if (info.GetOptionalIndex().HasValue)
                {
                    ObjectAssembler array = (ObjectAssembler)deserializedObjectInfo.GetTarget();
                    array.Add(info.GetOptionalIndex().Value, deserializedObject);
                }
                else
                {
                    deserializedObjectInfo.SetTarget(deserializedObject);
                }

            }
        }



        private void DeserializePrivateFields(BinaryReader reader, StringResolver info)
        {
            ushort count = reader.ReadUInt16();

            for (int i = 0; i < count; i++)
            {
                string fieldName = reader.ReadString();

                if (info == null)
                {
                    //If null skip up this
                    _objectQueue.Enqueue(null);
                    continue;
                }

                FieldInfo fieldInfo = TypeHelper.GetField(info.GetTargetType(), fieldName);

                if (fieldInfo == null)
                    _objectQueue.Enqueue(null);
                else
                    _objectQueue.Enqueue(new StringResolver(_serializationContext.descriptors.Count - 1, fieldInfo.FieldType, fieldInfo, null, null));
            }

            count = reader.ReadUInt16();

            for (int i = 0; i < count; i++)
            {
                string propertyName = reader.ReadString();

                if (info == null)
                {
                    //If null skip up this
                    _objectQueue.Enqueue(null);
                    continue;
                }

                PropertyInfo propertyInfo = TypeHelper.GetProperty(info.GetTargetType(), propertyName);

                if (propertyInfo == null)
                    _objectQueue.Enqueue(null);
                else
                    _objectQueue.Enqueue(new StringResolver(_serializationContext.descriptors.Count - 1, propertyInfo.PropertyType, null, propertyInfo, null));
            }

        }
        #endregion
        #endregion


        #region Internal Structures

        /// <summary>
        /// Member that a deserialized value is written to: a field, a property or an item index
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct MemberTarget
        {
            internal FieldInfo Field;
            internal PropertyInfo Property;
            internal int? Index;
        }

        #endregion
    };
}
