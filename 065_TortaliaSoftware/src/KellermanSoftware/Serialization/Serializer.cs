using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;

using System.Runtime.InteropServices;

using Tortalia.Serialization.Metadata;

namespace KellermanSoftware.Serialization
{
    /// <summary>
    /// Serialize an in memory object
    /// </summary>
    public class Serializer
    {
        /// <summary>
        /// List of the objects which have already been processed, indexed by their serialized pointer
        /// </summary>
        private List<object> references;

        /// <summary>
        /// Queue of objects waiting to be serialized
        /// </summary>
        private Queue<SerializeItem> serializeQueue;

        /// <summary>
        /// Queue of objects waiting to be deserialized
        /// </summary>
        private Queue<DeserializeItem> deserializeQueue;

        /// <summary>
        /// The original type from the assembly that originally invoked this class
        /// </summary>
        private static Assembly originalAssembly;

        /// <summary>
        /// A list of types and properties that can be ignored during serialization
        /// </summary>
        public static Dictionary<Type, List<string>> IgnoreProperties = new Dictionary<Type, List<string>>();

        /// <summary>
        /// Cache to hold the fields and their FieldInfo data
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, FieldInfo>> AllFields = new Dictionary<Type, Dictionary<string, FieldInfo>>();

        /// <summary>
        /// Cache to hold the fields and their PropertyInfo data
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, PropertyInfo>> AllProperties = new Dictionary<Type, Dictionary<string, PropertyInfo>>();

        /// <summary>
        /// Cache holding all the Reflected Field Types
        /// </summary>
        private static readonly Dictionary<string, Type> CachedReflectedTypes = new Dictionary<string, Type>();

        /// <summary>
        /// Custom serialized types cache
        /// </summary>
        private static readonly Dictionary<string, Type> CachedCustomTypes = new Dictionary<string, Type>();

        /// <summary>
        /// Regex for removing version, public token, etc from a FQN
        /// </summary>
        private static Regex RegAssemblyName = new Regex(@"(.+?), Version.+?(, .+)", RegexOptions.Compiled);

        /// <summary>
        /// The memory locations of the objects being deserialized
        /// </summary>
        private MemoryLocations.MemberList memoryLocations = new MemoryLocations.MemberList();

        /// <summary>
        /// Initializes an instance of the Serializer class
        /// </summary>
        public Serializer()
        {
            Serializer.originalAssembly = Assembly.GetCallingAssembly();
            this.InitializeCaches();
        }

        /// <summary>
        /// Initializes the cache for serializing and deserializing
        /// </summary>
        private void InitializeCaches()
        {
            this.serializeQueue = new Queue<SerializeItem>();
            this.deserializeQueue = new Queue<DeserializeItem>();
            this.references = new List<object>();
            this.memoryLocations.members = new List<MemberDescriptor>();
        }

        /// <summary>
        /// Serializes an object of type T to a byte array
        /// </summary>
        /// <param name="objectToSerialize">The object to serialize</param>
        /// <returns>Byte array containing the serialized object</returns>
        /// <exception cref="System.IO.IOException">Thrown if there was a problem reading or writing the stream</exception>
        /// <exception cref="System.IO.EndOfStreamException">Thrown if there was a problem reading or writing the stream</exception>
        /// <exception cref="System.ArgumentException">Thrown if a Type cannot be determined</exception>
        /// <exception cref="System.TypeLoadException">Thrown if a type could not be loaded</exception>
        /// <exception cref="System.ObjectDisposedException">Thrown if the stream was already disposed</exception>
        public byte[] Serialize<T>(T objectToSerialize)
        {
            return this.Serialize(objectToSerialize, typeof(T));
        }

        /// <summary>
        /// Serialize an object to a Byte Array
        /// </summary>
        /// <param name="objectToSerialize">The object to serialize</param>
        /// <param name="typeOfTheObject">The type of the object to serialize</param>
        /// <returns>Byte array containing the serialized object</returns>
        /// <exception cref="System.IO.IOException">Thrown if there was a problem reading or writing the stream</exception>
        /// <exception cref="System.IO.EndOfStreamException">Thrown if there was a problem reading or writing the stream</exception>
        /// <exception cref="System.ArgumentException">Thrown if a Type cannot be determined</exception>
        /// <exception cref="System.TypeLoadException">Thrown if a type could not be loaded</exception>
        /// <exception cref="System.ObjectDisposedException">Thrown if the stream was already disposed</exception>
        public byte[] Serialize(object objectToSerialize, Type typeOfTheObject)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                this.references.Clear();
                this.serializeQueue.Clear();
                this.serializeQueue.Enqueue(new SerializeItem(objectToSerialize, typeOfTheObject));

                while (this.serializeQueue.Count > 0)
                {
                    this.Serialize(binaryWriter, this.serializeQueue.Dequeue());
                }

                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Deserialize bytes to an object of type T
        /// </summary>
        /// <typeparam name="T">The object returned</typeparam>
        /// <param name="serializedBytes">Byte array containing the serialized data</param>
        /// <returns>Object of the serialized type</returns>
        /// <exception cref="System.IO.IOException">Thrown if there was a problem reading or writing the stream</exception>
        /// <exception cref="System.IO.FileNotFoundException">Thrown if a file not found</exception>
        /// <exception cref="System.IO.EndOfStreamException">Thrown if there was a problem reading or writing the stream</exception>
        /// <exception cref="System.TypeLoadException">Thrown if a type could not be loaded</exception>
        /// <exception cref="System.ObjectDisposedException">Thrown if the stream was already disposed</exception>
        public T Deserialize<T>(byte[] serializedBytes)
        {
            return (T)this.Deserialize(serializedBytes, typeof(T));
        }

        /// <summary>
        /// Deserializes a Byte Array to an object
        /// </summary>
        /// <param name="serializedBytes">Byte array containing the serialized object</param>
        /// <param name="typeOfTheObject">The type of the object</param>
        /// <returns>The deserialized object</returns>
        /// <exception cref="System.IO.IOException">Thrown if there was a problem reading or writing the stream</exception>
        /// <exception cref="System.IO.FileNotFoundException">Thrown if a file not found</exception>
        /// <exception cref="System.IO.EndOfStreamException">Thrown if there was a problem reading or writing the stream</exception>
        /// <exception cref="System.TypeLoadException">Thrown if a type could not be loaded</exception>
        /// <exception cref="System.ObjectDisposedException">Thrown if the stream was already disposed</exception>
        public object Deserialize(byte[] serializedBytes, Type typeOfTheObject)
        {
            using (Stream stream = new MemoryStream(serializedBytes))
            using (BinaryReader binaryReader = new BinaryReader(stream))
            {
                this.references.Clear();
                this.memoryLocations.members.Clear();
                this.deserializeQueue.Clear();
                this.memoryLocations.members.Add(new MemberDescriptor(GetDefaultValue(typeOfTheObject), -1, null, null, null));
                this.deserializeQueue.Enqueue(new DeserializeItem(0, typeOfTheObject, null, null, null));

                while (this.deserializeQueue.Count > 0)
                {
                    try
                    {
                        this.Deserialize(binaryReader, this.deserializeQueue.Dequeue());
                    }
                    catch (EndOfStreamException)
                    {
                        throw new BytesCorruptedException();
                    }
                }

                for (int i = this.memoryLocations.members.Count - 1; i > 0; i--)
                {
                    var o = this.memoryLocations.members[i];
                    if (o.Target() is ValueContainer)
                    {
                        var value = ((ValueContainer)o.Target()).BuildObject();

                        // Set the field value
                        if (o.Field() != null)
                        {
                            o.Field().SetValue(this.memoryLocations.members[o.Position()].Target(), value);
                        }
                        // Set the property value
                        else if (o.Property() != null)
                        {
                            o.Property().SetValue(this.memoryLocations.members[o.Position()].Target(), value, null);
                        }
                        // Set the value
                        else if (o.Position() == 0)
                        {
                            this.memoryLocations.members[0].Target(value);
                        }
                        // Set the value in an array
                        else
                        {
                            if (o.Index() != null) ((ValueContainer)(this.memoryLocations.members[o.Position()].Target())).SetValue((int)o.Index(), value);
                        }
                    }
                    else
                    {
                        if (o.Field() != null)
                        {
                            o.Field().SetValue(this.memoryLocations.members[o.Position()].Target(), o.Target());
                        }
                        else if (o.Property() != null)
                        {
                            o.Property().SetValue(this.memoryLocations.members[o.Position()].Target(), o.Target(), null);
                        }
                        else
                        {
                            if (o.Index() != null) ((ValueContainer)(this.memoryLocations.members[o.Position()].Target())).SetValue((int)o.Index(), o.Target());
                        }
                    }
                }


                return this.memoryLocations.members[0].Target();
            }
        }

        /// <summary>
        /// Serialize an object and place it on the stream
        /// </summary>
        /// <param name="stream">The stream to write to</param>
        /// <param name="value">The value to serialize</param>
        /// <exception cref="System.IO.IOException">Thrown if there was a problem reading or writing the stream</exception>
        /// <exception cref="System.IO.EndOfStreamException">Thrown if there was a problem reading or writing the stream</exception>
        private void Serialize(BinaryWriter stream, SerializeItem value)
        {
            // An object, interface or base class member is written under its runtime type, as Deserialize reads it back
            if (value.Value() != null && !value.ItemType().IsValueType)
                value = new SerializeItem(value.Value(), value.Value().GetType());

            bool nullable = IsNullable(value.ItemType());
            var type = nullable ? Nullable.GetUnderlyingType(value.ItemType()) : value.ItemType();

            WriteStreamHeader(stream, nullable, value.ItemType());

            // Null
            if (IsNull(value.Value(), value.ItemType()))
            {
                stream.Write((byte)ValueFlag.Null);
            }
            else
            {
                stream.Write((byte)ValueFlag.Value);
                if (IsInternalType(type))
                {
                    WriteOtherType(stream, value.Value(), type);
                }
                else if (value.Value() is BitArray)
                {
                    this.SerializeBitArray(stream, (BitArray)value.Value());
                }
                else if (typeof(Array).IsAssignableFrom(value.ItemType()))
                {
                    this.SerializeArray(stream, (Array)value.Value());
                }
                else if (typeof(IList).IsAssignableFrom(value.ItemType()))
                {
                    this.SerializeList(stream, (IList)value.Value());
                }
                else if (typeof(IDictionary).IsAssignableFrom(value.ItemType()))
                {
                    this.SerializeDictionary(stream, (IDictionary)value.Value());
                }
                else
                {
                    this.SerializeCustomObject(stream, value.Value(), type);
                }
            }
        }

        /// <summary>
        /// Reads a value from the stream and processes the deserializeQueue
        /// </summary>
        /// <param name="stream">The stream to read from</param>
        /// <param name="value">The deserialize value with pointer to outer value, type, and properties</param>
        /// <exception cref="System.IO.IOException">Thrown if there was a problem reading or writing the stream</exception>
        /// <exception cref="System.IO.EndOfStreamException">Thrown if there was a problem reading or writing the stream</exception>
        /// <exception cref="System.ArgumentException">Thrown if a Type cannot be determined</exception>
        /// <exception cref="System.TypeLoadException">Thrown if a type could not be loaded</exception>
        /// <exception cref="System.ObjectDisposedException">Thrown if the stream was already disposed</exception>
        private void Deserialize(BinaryReader stream, DeserializeItem value)
        {
            Type type = DeserializeTypeHeader(stream);

            if (value != null && value.TargetType().IsInterface && !value.TargetType().IsAssignableFrom(type))
            {
                throw new SerializerException(string.Format("The serialized class of type {0} does not implement {1}", type, value.TargetType()));
            }

            if (value != null && (value.TargetType() == typeof(object) || value.TargetType().IsInterface
                || (value.TargetType().IsClass && value.TargetType().IsAssignableFrom(type))))
            {
                value.SetTargetType(type);
            }

            ValueFlag serializedValueType = (ValueFlag)stream.ReadByte();

            if (IsInternalType(type))
            {
                this.DeserializeValueType(stream, value, type, serializedValueType);
                return;
            }

            if (type == typeof(BitArray))
            {
                this.DeserializeBitArray(stream, value, type, serializedValueType);
                return;
            }

            if (type.IsArray)
            {
                this.DeserializeArray(stream, value, type, serializedValueType);
                return;
            }

            if (typeof(IList).IsAssignableFrom(type)) //Lists
            {
                this.DeserializeList(stream, value, type, serializedValueType);
                return;
            }

            if (typeof(IDictionary).IsAssignableFrom(type)) //Dictionaries
            {
                this.DeserializeDictionary(stream, value, type, serializedValueType);
                return;
            }

            try
            {
                this.DeserializeCustomObject(stream, value, type, serializedValueType);
            }
            catch (MissingMethodException ex)
            {
                throw new MissingMethodException(string.Format("There is no parameterelss constructor for {0}, but one is required by the serializer, unless this is an array, collection, or internal type", type.FullName), ex);
            }
        }


        /// <summary>
        /// Serializes a BitArray Object
        /// </summary>
        /// <param name="w">The stream to write to</param>
        /// <param name="value">The value of the bit array to serialize</param>
        private void SerializeBitArray(BinaryWriter w, BitArray value)
        {
            // Get bit array length
            w.Write(value.Length);

            // copy all bits to result
            bool[] result = new bool[value.Length];
            value.CopyTo(result, 0);

            // upload all booleans
            foreach (bool item in result)
            {
                w.Write(item);
            }
        }

        /// <summary>
        /// Serializes an array
        /// </summary>
        /// <param name="w">The stream to write to</param>
        /// <param name="value">The array value to serialize</param>
        private void SerializeArray(BinaryWriter w, Array value)
        {
            // Get array rank
            int rank = value.Rank;
            w.Write(rank);

            // Get all dimensions length
            for (int i = 0; i < rank; i++)
                w.Write(value.GetLength(i));

            Type arrayType = value.GetType().GetElementType();

            // 1 dimensional arrays of byte can be handled seperately to improve performance
            if (arrayType == typeof(byte) && rank == 1)
            {
                w.Write((byte[])value, 0, value.Length);
                return;
            }

            // Add all elements to the queue
            foreach (var item in value)
                this.serializeQueue.Enqueue(new SerializeItem(item, arrayType));
        }
        /// <summary>
        /// Deserialize a bit array from the stream
        /// </summary>
        /// <param name="w">The stream reader</param>
        /// <param name="value">The value containing properties</param>
        /// <param name="valueType">The type</param>
        /// <param name="serializedValueType">The serialize type</param>
        private void DeserializeBitArray(BinaryReader w, DeserializeItem value, Type valueType, ValueFlag serializedValueType)
        {
            if (serializedValueType == ValueFlag.Null)
            {
                this.EnqueueInternalValue(value, null, valueType);
                return;
            }
            int length = w.ReadInt32();
            bool[] result = new bool[length];
            for (int i = 0; i < length; i++)
            {
                result[i] = w.ReadBoolean();
            }

            EnqueueInternalValue(value, new BitArray(result), typeof(BitArray));
        }

        /// <summary>
        /// Deserialize an array to the stream
        /// </summary>
        /// <param name="w">The stream reader</param>
        /// <param name="value">The value to deserialize</param>
        /// <param name="valueType">The type</param>
        /// <param name="serializedValueType">The serialization type</param>
        private void DeserializeArray(BinaryReader w, DeserializeItem value, Type valueType, ValueFlag serializedValueType)
        {
            if (serializedValueType == ValueFlag.Null)
            {
                this.EnqueueInternalValue(value, null, valueType);
                return;
            }

            // Get array rank
            int rank = w.ReadInt32();

            // Get rank dimended
            Array lengthElement = new int[rank];
            int allRank = 0;

            for (int i = 0; i < rank; i++)
            {
                ((int[])lengthElement)[i] = w.ReadInt32();
                if (i == 0)
                {
                    allRank = ((int[])lengthElement)[i];
                }
                else
                {
                    allRank *= ((int[])lengthElement)[i];
                }
            }

            Type objType = valueType.GetElementType();

            // 1 dimensional arrays of bytes can be handled seperately to improve performance
            if (objType == typeof(byte) && rank == 1)
            {
                object resultBytes = w.ReadBytes(allRank);
                EnqueueInternalValue(value, (byte[])resultBytes, typeof(byte[]));
                return;
            }

            if (value != null)
            {
                // Increment the memory locations size to hold the list
                this.memoryLocations.members.Add(new MemberDescriptor(new ValueContainer(ContainerKind.Array, Array.CreateInstance(objType, (int[])lengthElement)), value.Pointer(), value.Field(), value.Property(), value.Index()));
            }

            for (int i = 0; i < allRank; i++)
                this.deserializeQueue.Enqueue(value == null ? null : new DeserializeItem(this.memoryLocations.members.Count - 1, objType, null, null, i));
        }

        /// <summary>
        /// Serialize a list to the stream
        /// </summary>
        /// <param name="w">The stream to serialize to</param>
        /// <param name="value">The object to serialize</param>
        private void SerializeList(BinaryWriter w, IList value)
        {
            // Get list lenght
            int count = value.Count;
            w.Write(count);

            Type type = value.GetType();

            // Get all generic parent types until we get to the T
            if (type.BaseType != null && type.BaseType.FullName.Contains("List"))
            {
                type = type.BaseType;
            }

            // Get type of objects in collections
            Type collectionElementType = type.IsGenericType
                                             ? type.GetGenericArguments()[0]
                                             : typeof(object);

            // Add all elements to the queue
            for (int i = 0; i < count; i++)
                this.serializeQueue.Enqueue(new SerializeItem(value[i], collectionElementType));
        }

        /// <summary>
        /// Deserialize a list from the stream
        /// </summary>
        /// <param name="w">The stream reader</param>
        /// <param name="value">The value to deserialize</param>
        /// <param name="valueType">The type</param>
        /// <param name="serializedValueType">The serialization type</param>
        private void DeserializeList(BinaryReader w, DeserializeItem value, Type valueType, ValueFlag serializedValueType)
        {
            if (serializedValueType == ValueFlag.Null)
            {
                this.EnqueueInternalValue(value, null, valueType);
                return;
            }

            // Get count
            int count = w.ReadInt32();

            // Get all generic parent types until we get to the T 
            Type type = valueType;
            if (valueType.BaseType != null && valueType.BaseType.FullName.Contains("List"))
            {
                type = valueType.BaseType;
            }

            // Largest type is all we can support
            Type collectionElementType = type.IsGenericType
                                             ? type.GetGenericArguments()[0]
                                             : typeof(object);

            if (value != null)
            {
                object collection = GetCollectionType(valueType, count);

                if (collection != null)
                {
                    // Increment the memory locations size to hold the list
                    this.memoryLocations.members.Add(new MemberDescriptor(new ValueContainer(ContainerKind.List, collection), value.Pointer(), value.Field(), value.Property(), value.Index()));
                }
            }

            // Process count number of items
            for (int i = 0; i < count; i++)
                this.deserializeQueue.Enqueue(value == null ? null : new DeserializeItem(this.memoryLocations.members.Count - 1, collectionElementType, null, null, i));
        }

        /// <summary>
        /// Serialize a dictionary to the stream
        /// </summary>
        /// <param name="w">The stream to serialize to</param>
        /// <param name="value">The object to serialize</param>
        private void SerializeDictionary(BinaryWriter w, IDictionary value)
        {
            // Get list lenght
            int count = value.Count;
            w.Write(count);

            Type type = value.GetType();

            // Get all generic parent types until we get to the T
            if (type.BaseType != null && type.BaseType.FullName.Contains("Dictionary"))
            {
                type = type.BaseType;
            }

            // Get type of objects in collections
            Type keyCollectionElementType = type.IsGenericType
                                             ? type.GetGenericArguments()[0]
                                             : typeof(object);

            // Get type of objects in collections
            Type valueCollectionElementType = type.IsGenericType
                                             ? type.GetGenericArguments()[1]
                                             : typeof(object);

            // Add all elements to the queue
            foreach (DictionaryEntry de in value)
            {
                this.serializeQueue.Enqueue(new SerializeItem(de.Key, keyCollectionElementType));
                this.serializeQueue.Enqueue(new SerializeItem(de.Value, valueCollectionElementType));
            }
        }

        /// <summary>
        /// Deserialize a dictionary from the stream
        /// </summary>
        /// <param name="w">The stream reader</param>
        /// <param name="value">The value to deserialize</param>
        /// <param name="valueType">The type</param>
        /// <param name="serializedValueType">The serialization type</param>
        private void DeserializeDictionary(BinaryReader w, DeserializeItem value, Type valueType, ValueFlag serializedValueType)
        {
            if (serializedValueType == ValueFlag.Null)
            {
                this.EnqueueInternalValue(value, null, valueType);
                return;
            }

            // Get count
            int count = w.ReadInt32();

            if (value != null)
            {
                object collection = GetCollectionType(valueType, count);

                if (collection != null)
                {
                    // Increment the memory locations size to hold the list
                    this.memoryLocations.members.Add(new MemberDescriptor(new ValueContainer(ContainerKind.Dictionary, collection), value.Pointer(), value.Field(), value.Property(), value.Index()));
                }
            }

            // Get all generic parent types until we get to the T 
            if (valueType.BaseType != null && valueType.BaseType.FullName.Contains("Dictionary"))
            {
                valueType = valueType.BaseType;
            }

            // Largest type is all we can support
            Type keyCollectionElementType = valueType.IsGenericType
                                             ? valueType.GetGenericArguments()[0]
                                             : typeof(object);

            Type valueCollectionElementType = valueType.IsGenericType
                                             ? valueType.GetGenericArguments()[1]
                                             : typeof(object);


            int internalPointer = 0;

            // Process count number of items
            for (int i = 0; i < count; i++)
            {
                this.deserializeQueue.Enqueue(value == null ? null : new DeserializeItem(this.memoryLocations.members.Count - 1, keyCollectionElementType, null, null, internalPointer++));
                this.deserializeQueue.Enqueue(value == null ? null : new DeserializeItem(this.memoryLocations.members.Count - 1, valueCollectionElementType, null, null, internalPointer++));
            }
        }

        /// <summary>
        /// Serialize a custom object into the writer stream
        /// </summary>
        /// <param name="w">The stream writer</param>
        /// <param name="value">The value to write</param>
        /// <param name="type">The type of the value to write</param>
        private void SerializeCustomObject(BinaryWriter w, object value, Type type)
        {
            // Use reference handling only for complex types to boost performance
            int pointer = this.references.IndexOf(value);
            if (pointer == -1)
            {
                w.Write((byte)ValueReference.Object);
                this.references.Add(value);

                // Fields first
                Dictionary<string, FieldInfo> fields = GetFields(type);
                w.Write((ushort)fields.Count);
                foreach (var field in fields)
                {
                    this.serializeQueue.Enqueue(new SerializeItem(field.Value.GetValue(value), field.Value.FieldType));
                    w.Write(field.Key);
                }

                // Then properties
                Dictionary<string, PropertyInfo> properties = GetProperties(type);
                w.Write((ushort)properties.Count);
                foreach (var prop in properties)
                {
                    this.serializeQueue.Enqueue(new SerializeItem(prop.Value.GetValue(value, null), prop.Value.PropertyType));
                    w.Write(prop.Key);
                }
            }
            else
            {
                w.Write((byte)ValueReference.Pointer);
                w.Write(pointer);
            }
        }

        /// <summary>
        /// Deserialize a value from the stream and return it, or queue it to set later
        /// </summary>
        /// <param name="w">The binary reader</param>
        /// <param name="value">The value that needs the returned object</param>
        /// <param name="type">The type of the output</param>
        /// <param name="valueType">The type of value to serialize</param>
        private void DeserializeValueType(BinaryReader w, DeserializeItem value, Type type, ValueFlag valueType)
        {
            object output;
            switch (valueType)
            {
                // Null
                case ValueFlag.Null:
                    {
                        output = GetDefaultValue(type);
                    }
                    break;

                // Value Type
                case ValueFlag.Value:
                    {
                        Type nullableType = IsNullable(type)
                               ? Nullable.GetUnderlyingType(type)
                               : type;

                        output = DeserializeOtherType(w, nullableType);
                    }
                    break;

                default:
                    throw new SerializerException(string.Format("Unsupported value type {0} during serialization", valueType));
            }

            this.EnqueueInternalValue(value, output, type);
        }

        /// <summary>
        /// Sets a deserialized value on the field, property, collection slot or memory location that needs it
        /// </summary>
        /// <param name="value">The value that needs the object</param>
        /// <param name="output">The deserialized object</param>
        /// <param name="type">The type of the deserialized object</param>
        private void EnqueueInternalValue(DeserializeItem value, object output, Type type)
        {
            if (value != null)
            {
                // Convert the value if the types differ
                if (type != value.TargetType())
                {
                    output = ChangeType(output, type, value.TargetType());
                }

                var location = this.memoryLocations.members[value.Pointer()];

                if (value.Field() != null)
                {
                    value.Field().SetValue(location.Target(), output);
                    return;
                }

                if (value.Property() != null)
                {
                    value.Property().SetValue(location.Target(), output, null);
                    return;
                }

                if (value.Index().HasValue)
                {
                    ((ValueContainer)location.Target()).SetValue(value.Index().Value, output);
                    return;
                }

                location.Target(output);
            }
        }

        /// <summary>
        /// Deserialize an object from the stream and return it, or queue it to set later
        /// </summary>
        /// <param name="w">The binary reader</param>
        /// <param name="outerValue">The value that needs the object returned</param>
        /// <param name="type">The type of object to deserialize</param>
        /// <param name="valueType">The object type ValueFlag</param>
        private void DeserializeCustomObject(BinaryReader w, DeserializeItem outerValue, Type type, ValueFlag valueType)
        {
            // If pointed referenced we already deserialized it
            if (outerValue != null)
            {
                var value = this.memoryLocations.members[outerValue.Pointer()];
                if (outerValue.Pointer() == 0 && Object.Equals(value.Target(), GetDefaultValue(outerValue.TargetType())))
                {
                    // Confirm the class matches the type
                    if (type != outerValue.TargetType() && type.Name != outerValue.TargetType().Name)
                    {
                        throw new SerializerException(string.Format("The serialized class of type {0} does not match {1}", type, outerValue.TargetType()));
                    }

                    // Set the value of the original only now the values are correct
                    if (valueType == ValueFlag.Null)
                    {
                        value.Target(GetDefaultValue(outerValue.TargetType()));
                        return;
                    }
                    else
                    {
                        w.ReadByte(); // Consume the ValueReference
                        object obj = Activator.CreateInstance(outerValue.TargetType());
                        value.Target(obj);
                        this.references.Add(obj);
                    }
                }

                if (outerValue.Field() != null)
                {
                    if (valueType == ValueFlag.Null)
                    {
                        outerValue.Field().SetValue(value.Target(), GetDefaultValue(outerValue.TargetType()));
                        return;
                    }
                    else
                    {
                        int intValue;

                        if (w.ReadByte() == (byte)ValueReference.Pointer)
                        {
                            intValue = w.ReadInt32();
                            outerValue.Field().SetValue(value.Target(), this.references[intValue]);
                            return;
                        }
                        else
                        {
                            object obj = Activator.CreateInstance(outerValue.TargetType());
                            this.memoryLocations.members.Add(new MemberDescriptor(obj, outerValue.Pointer(), outerValue.Field(), outerValue.Property(), null));
                            this.references.Add(obj);
                        }
                    }
                }
                else if (outerValue.Property() != null)
                {
                    if (valueType == ValueFlag.Null)
                    {
                        outerValue.Property().SetValue(value.Target(), GetDefaultValue(outerValue.TargetType()), null);
                        return;
                    }
                    else
                    {
                        int intValue;

                        if (w.ReadByte() == (byte)ValueReference.Pointer)
                        {
                            intValue = w.ReadInt32();
                            outerValue.Property().SetValue(value.Target(), this.references[intValue], null);
                            return;
                        }
                        else
                        {
                            object obj = Activator.CreateInstance(outerValue.TargetType());
                            this.memoryLocations.members.Add(new MemberDescriptor(obj, outerValue.Pointer(), outerValue.Field(), outerValue.Property(), null));
                            this.references.Add(obj);
                        }
                    }
                }
                else
                {
                    if (outerValue.Index() != null)
                    {
                        if (valueType == ValueFlag.Null)
                        {
                            ((ValueContainer)value.Target()).SetValue((int)outerValue.Index(), GetDefaultValue(outerValue.TargetType()));
                            return;
                        }
                        else
                        {
                            int intValue;

                            if (w.ReadByte() == (byte)ValueReference.Pointer)
                            {
                                intValue = w.ReadInt32();
                                ((ValueContainer)value.Target()).SetValue((int)outerValue.Index(), this.references[intValue]);
                                return;
                            }
                            else
                            {
                                object obj = Activator.CreateInstance(outerValue.TargetType());
                                this.memoryLocations.members.Add(new MemberDescriptor(obj, outerValue.Pointer(), null, null, (int)outerValue.Index()));
                                this.references.Add(obj);
                            }
                        }
                    }
                }
            }
            else
            {
                // A member the target class does not have: read past it
                if (valueType == ValueFlag.Null)
                {
                    return;
                }

                if (w.ReadByte() == (byte)ValueReference.Pointer)
                {
                    w.ReadInt32();
                    return;
                }

                // The writer counted this object too, so later pointers stay in step
                this.references.Add(null);
            }


            this.DeserializeCustomObjectProperties(w, outerValue);
        }

        /// <summary>
        /// Parse the properties and fields
        /// </summary>
        /// <param name="w">The stream reader</param>
        /// <param name="outerValue">The value pointed by</param>
        private void DeserializeCustomObjectProperties(BinaryReader w, DeserializeItem outerValue)
        {
            // Parse the Fields first
            ushort fieldCount = w.ReadUInt16();
            for (int i = 0; i < fieldCount; i++)
            {
                string fieldName = w.ReadString();
                if (outerValue == null)
                {
                    this.deserializeQueue.Enqueue(null);
                    continue;
                }
                var newProp = GetFields(outerValue.TargetType(), fieldName);

                if (newProp is FieldInfo == false)
                {
                    this.deserializeQueue.Enqueue(null);
                    continue;
                }
                this.deserializeQueue.Enqueue(new DeserializeItem(this.memoryLocations.members.Count - 1, ((FieldInfo)newProp).FieldType, ((FieldInfo)newProp), null, null));
            }

            // Parse the properties next
            ushort propertyCount = w.ReadUInt16();
            for (int i = 0; i < propertyCount; i++)
            {
                string propName = w.ReadString();
                if (outerValue == null)
                {
                    this.deserializeQueue.Enqueue(null);
                    continue;
                }
                var newProp = GetProperties(outerValue.TargetType(), propName);

                if (newProp is PropertyInfo == false)
                {
                    this.deserializeQueue.Enqueue(null);
                    continue;
                }

                this.deserializeQueue.Enqueue(new DeserializeItem(this.memoryLocations.members.Count - 1, ((PropertyInfo)newProp).PropertyType, null, ((PropertyInfo)newProp), null));
            }
        }

        private static object GetDefaultValue(Type type)
        {
            if (!type.IsValueType)
                return null;

            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// Determines of the value is the default value for its type
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <param name="type">The type</param>
        /// <returns>True if the value is the default value</returns>
        private static bool IsNull(object value, Type type)
        {
            return Object.Equals(value, GetDefaultValue(type));
        }

        /// <summary>
        /// Determines if a type is an internal C# type
        /// </summary>
        /// <param name="type">The type to check</param>
        /// <returns>True if the type is an internal C# type</returns>
        private static bool IsInternalType(Type type)
        {
            Type t = IsNullable(type)
                ? Nullable.GetUnderlyingType(type)
                : type;
            return ((t).IsPrimitive || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(DateTimeOffset)
                || t == typeof(TimeSpan) || t == typeof(string) || t.IsEnum ||
                        t == typeof(Guid) || t == typeof(Uri));
        }

        /// <summary>
        /// Checks to see if the object is nullable
        /// </summary>
        /// <param name="type">The type of the object</param>
        /// <returns>True if the generic object was derived from Nullable</returns>
        private static bool IsNullable(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        /// <summary>
        /// Outputs the type information header to the stream
        /// </summary>
        /// <param name="w">The stream to write to</param>
        /// <param name="nullable">True if the type is nullable</param>
        /// <param name="type">The type of the value being serialized</param>
        private static void WriteStreamHeader(BinaryWriter w, bool nullable, Type type)
        {
            //1st Parameter Flag
            w.Write(nullable ? (byte)NullableFlag.Nullable : (byte)NullableFlag.NotNullable);

            // The type may be Nullable
            var nodeType = nullable ? Nullable.GetUnderlyingType(type) : type;

            // 2nd parameter type information
            if (nodeType == typeof(bool))
            {
                w.Write((byte)TypeTag.Bool);
            }
            else if (nodeType == typeof(byte))
            {
                w.Write((byte)TypeTag.Byte);
            }
            else if (nodeType == typeof(char))
            {
                w.Write((byte)TypeTag.Char);
            }
            else if (nodeType == typeof(decimal))
            {
                w.Write((byte)TypeTag.Decimal);
            }
            else if (nodeType == typeof(double))
            {
                w.Write((byte)TypeTag.Double);
            }
            else if (nodeType == typeof(float))
            {
                w.Write((byte)TypeTag.Float);
            }
            else if (nodeType == typeof(int))
            {
                w.Write((byte)TypeTag.Int);
            }
            else if (nodeType == typeof(long))
            {
                w.Write((byte)TypeTag.Long);
            }
            else if (nodeType == typeof(sbyte))
            {
                w.Write((byte)TypeTag.SByte);
            }
            else if (nodeType == typeof(short))
            {
                w.Write((byte)TypeTag.Short);
            }
            else if (nodeType == typeof(string))
            {
                w.Write((byte)TypeTag.String);
            }
            else if (nodeType == typeof(uint))
            {
                w.Write((byte)TypeTag.UInt);
            }
            else if (nodeType == typeof(ulong))
            {
                w.Write((byte)TypeTag.ULong);
            }
            else if (nodeType == typeof(ushort))
            {
                w.Write((byte)TypeTag.UShort);
            }
            else if (nodeType == typeof(DateTime))
            {
                w.Write((byte)TypeTag.DateTime);
            }
            else if (nodeType == typeof(TimeSpan))
            {
                w.Write((byte)TypeTag.TimeSpan);
            }
            else if (nodeType == typeof(Guid))
            {
                w.Write((byte)TypeTag.Guid);
            }
            else if (nodeType == typeof(Uri))
            {
                w.Write((byte)TypeTag.Uri);
            }
            else if (nodeType == typeof(BitArray))
            {
                w.Write((byte)TypeTag.BitArray);
            }
            else if (nodeType.IsEnum)
            {
                w.Write((byte)TypeTag.Enum);
            }
            else if (nodeType == typeof(object[]))
            {
                w.Write((byte)TypeTag.ObjectArray);
            }
            else
            {
                w.Write((byte)TypeTag.Custom);
                w.Write(nodeType.AssemblyQualifiedName);
            }
        }

        /// <summary>
        /// Get a reflected type
        /// </summary>
        /// <param name="typeName">The type name</param>
        /// <param name="errorMessage">The error message if an Exception is thrown</param>
        /// <returns>The type</returns>
        public static Type GetCustomType(string typeName, string errorMessage)
        {
            // Locked as the other caches are: serializers run on several threads at once
            lock (CachedCustomTypes)
            {
                if (CachedCustomTypes.ContainsKey(typeName))
                {
                    return CachedCustomTypes[typeName];
                }
            }

            Type inputType;
            Exception innerEx = null;

            try
            {
                inputType = Type.GetType(typeName, false);
            }
            catch (Exception)
            {
                inputType = null;
            }

            if (inputType == null)
            {
                try
                {
                    string convertedTypeName = ConvertTypeString(typeName);
                    inputType = Type.GetType(convertedTypeName, false);
                }
                catch (Exception ex)
                {
                    innerEx = ex;
                }
            }


            // Look for the exact type name (Use Fully Qualified Names!)
            if (inputType == null)
            {
                inputType = FindInAssembly(originalAssembly, typeName);
            }

            if (inputType == null)
            {
                throw new SerializerException(string.Format(errorMessage, typeName), innerEx);
            }

            lock (CachedCustomTypes)
            {
                CachedCustomTypes[typeName] = inputType;
            }
            return inputType;
        }


        /// <summary>
        /// Fixes a Fully Qualified name with a specific public token
        /// </summary>
        /// <param name="typeString">The type string</param>
        /// <returns>Fixed type string with strong name</returns>
        private static string ConvertTypeString(string typeString)
        {
            // Type does not contain a .Net Framework assembly declaration
            if (!typeString.Contains("mscorlib") && !typeString.Contains("System") && !typeString.Contains("WindowsBase") && !typeString.Contains("PresentationCore") && !typeString.Contains("SMDiagnostics"))
            {
                // Add a public token if need be
                return RegAssemblyName.Replace(typeString, "$1$2");
            }

            return typeString;
        }

        /// <summary>
        /// Read a type from the stream
        /// </summary>
        /// <param name="w">The stream reader</param>
        /// <returns>The type header and value</returns>
        private static Type DeserializeTypeHeader(BinaryReader w)
        {
            var nullable = (NullableFlag)w.ReadByte();
            var typeFlags = (TypeTag)w.ReadByte();
            Type type;
            switch (typeFlags)
            {
                // Is a custom type
                case TypeTag.Custom:
                    string name = w.ReadString();
                    type = GetCustomType(name, "Error: The type {0} was serialized but can not be found.");
                    break;


                // An object of type bool
                case TypeTag.Bool:
                    type = typeof(bool);
                    break;


                // An object of type byte
                case TypeTag.Byte:
                    type = typeof(byte);
                    break;


                // An object of type char
                case TypeTag.Char:
                    type = typeof(char);
                    break;


                // An object of type decimal
                case TypeTag.Decimal:
                    type = typeof(decimal);
                    break;


                // An object of type double
                case TypeTag.Double:
                    type = typeof(double);
                    break;


                // An object of type float
                case TypeTag.Float:
                    type = typeof(float);
                    break;


                // An object of type int
                case TypeTag.Int:
                    type = typeof(int);
                    break;


                // An object of type long
                case TypeTag.Long:
                    type = typeof(long);
                    break;


                // An object of type sbyte
                case TypeTag.SByte:
                    type = typeof(sbyte);
                    break;


                // An object of type short
                case TypeTag.Short:
                    type = typeof(short);
                    break;


                // An object of type string
                case TypeTag.String:
                    type = typeof(string);
                    break;


                // An object of type uint
                case TypeTag.UInt:
                    type = typeof(uint);
                    break;


                // An object of type ulong
                case TypeTag.ULong:
                    type = typeof(ulong);
                    break;


                // An object of type ushort
                case TypeTag.UShort:
                    type = typeof(ushort);
                    break;


                // An object of type DateTime
                case TypeTag.DateTime:
                    type = typeof(DateTime);
                    break;


                // An object of type TimeSpan
                case TypeTag.TimeSpan:
                    type = typeof(TimeSpan);
                    break;


                // An object of type Guid
                case TypeTag.Guid:
                    type = typeof(Guid);
                    break;


                // An object of type Uri
                case TypeTag.Uri:
                    type = typeof(Uri);
                    break;


                // An object of type BitArray;
                case TypeTag.BitArray:
                    type = typeof(BitArray);
                    break;


                // An object of type enum
                case TypeTag.Enum:
                    type = typeof(int);
                    break;


                // An object of type objectarray
                case TypeTag.ObjectArray:
                    type = typeof(object[]);
                    break;


                // An unknown type
                default:
                    {
                        throw new SerializerException(string.Format("An unknown Type Flag {0} was encountered during deserialization", typeFlags));
                    }
            }

            // Convert other nullable types to a valid generic type
            switch (nullable)
            {
                // 1st parameter not nullable type
                case NullableFlag.NotNullable:
                    {
                        return type;
                    }

                // 1st parameter is nullable
                case NullableFlag.Nullable:
                    {
                        return typeof(Nullable<>).MakeGenericType(type);
                    }

                default:
                    throw new SerializerException(string.Format("An unknown Nullable Flag {0} was encountered during deserialization", typeFlags));
            }
        }



        /// <summary>
        /// Write a value type
        /// </summary>
        /// <param name="w">The stream writer</param>
        /// <param name="value">The value to write</param>
        /// <param name="type">The type of the value to write</param>
        private static void WriteOtherType(BinaryWriter w, object value, Type type)
        {
            if (type == typeof(bool))
            {
                w.Write((bool)value);
            }
            else if (type == typeof(byte))
            {
                w.Write((byte)value);
            }
            else if (type == typeof(char))
            {
                w.Write((char)value);
            }
            else if (type == typeof(decimal))
            {
                foreach (int i in decimal.GetBits((decimal)value))
                    w.Write(i);
            }
            else if (type == typeof(double))
            {
                w.Write((double)value);
            }
            else if (type == typeof(float))
            {
                w.Write((float)value);
            }
            else if (type == typeof(int))
            {
                w.Write((int)value);
            }
            else if (type == typeof(long))
            {
                w.Write((long)value);
            }
            else if (type == typeof(sbyte))
            {
                w.Write((sbyte)value);
            }
            else if (type == typeof(short))
            {
                w.Write((short)value);
            }
            else if (type == typeof(string))
            {
                w.Write((string)value);
            }
            else if (type == typeof(uint))
            {
                w.Write((uint)value);
            }
            else if (type == typeof(ulong))
            {
                w.Write((ulong)value);
            }
            else if (type == typeof(ushort))
            {
                w.Write((ushort)value);
            }
            else if (type == typeof(DateTime))
            {
                w.Write(((DateTime)value).Ticks);
            }
            else if (type == typeof(DateTimeOffset))
            {
                w.Write(((DateTimeOffset)value).Ticks);
                w.Write(((DateTimeOffset)value).Offset.Ticks);
            }
            else if (type == typeof(TimeSpan))
            {
                w.Write(((TimeSpan)value).Ticks);
            }
            else if (type == typeof(Guid))
            {
                w.Write(((Guid)value).ToByteArray());
            }
            else if (type == typeof(Uri))
            {
                w.Write(((Uri)value).OriginalString);
            }
            else if (type.IsEnum)
            {
                w.Write(Convert.ToInt32(value));
            }
            else
            {
                throw new SerializerException(string.Format("Unknown type in WriteValueType - {0}", value.GetType()));
            }
        }

        /// <summary>
        /// Read an object from the stream
        /// </summary>
        /// <param name="w">The stream reader</param>
        /// <param name="type">The type to read</param>
        /// <returns>The object read</returns>
        private static object DeserializeOtherType(BinaryReader w, Type type)
        {
            if (type == typeof(bool))
            {
                return w.ReadBoolean();
            }

            if (type == typeof(byte))
            {
                return w.ReadByte();
            }

            if (type == typeof(char))
            {
                return w.ReadChar();
            }

            if (type == typeof(decimal))
            {
                Array bits = new int[4];
                for (int i = 0; i < 4; i++)
                    ((int[])bits)[i] = w.ReadInt32();

                bool sign = ((((int[])bits)[3] >> 31) & 1) == 1;
                byte scaleFactor = (byte)((((int[])bits)[3] >> 16) & 0xFF);
                return new decimal(((int[])(bits))[0], ((int[])bits)[1], ((int[])bits)[2], sign, scaleFactor);
            }

            if (type == typeof(double))
            {
                return w.ReadDouble();
            }

            if (type == typeof(float))
            {
                return w.ReadSingle();
            }

            if (type == typeof(int))
            {
                return w.ReadInt32();
            }

            if (type == typeof(long))
            {
                return w.ReadInt64();
            }

            if (type == typeof(sbyte))
            {
                return w.ReadSByte();
            }

            if (type == typeof(short))
            {
                return w.ReadInt16();
            }

            if (type == typeof(string))
            {
                return w.ReadString();
            }

            if (type == typeof(uint))
            {
                return w.ReadUInt32();
            }

            if (type == typeof(ulong))
            {
                return w.ReadUInt64();
            }

            if (type == typeof(ushort))
            {
                return w.ReadUInt16();
            }

            if (type == typeof(DateTime))
            {
                return new DateTime(w.ReadInt64());
            }

            if (type == typeof(DateTimeOffset))
            {
                return new DateTimeOffset(w.ReadInt64(), new TimeSpan(w.ReadInt64()));
            }

            if (type == typeof(TimeSpan))
            {
                return new TimeSpan(w.ReadInt64());
            }

            if (type == typeof(Guid))
            {
                return new Guid(w.ReadBytes(16));
            }

            if (type == typeof(Uri))
            {
                return new Uri(w.ReadString(), UriKind.RelativeOrAbsolute);
            }

            throw new SerializerException(string.Format("Unknown type in deserialization - {0}", type));
        }

        /// <summary>
        /// Gets all the fields from a type, which are not in the never serialize cache
        /// </summary>
        /// <param name="t">The type</param>
        /// <returns>All fields that are serializable within this type</returns>
        private static Dictionary<string, FieldInfo> GetFields(Type t)
        {
            // Get from the cache
            lock (AllFields)
            {
                // If we have already calculated the set of fields we don't need to do it again
                if (AllFields.ContainsKey(t))
                {
                    return AllFields[t];
                }

                // Get the public instance fields
                IEnumerable<FieldInfo> allFields = t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy | BindingFlags.SetField);


                // Get all fields that are not ignored
                allFields = allFields.Where(m => !IsIgnoreType(t, m));

                var fields = allFields.ToDictionary(FieldKeyName);

                // Cache the results
                AllFields[t] = fields;
                return fields;
            }
        }

        /// <summary>
        /// Check to see if a member has attributes that should prevent it from being serialized
        /// </summary>
        /// <param name="info">The member to check</param>
        /// <param name="type">The type of the member</param>
        /// <returns>True if the user wants to ignore this property</returns>
        private static bool IsIgnoreType(Type type, MemberInfo info)
        {
            // Ignore properties by type
            if (IgnoreProperties.ContainsKey(type) && IgnoreProperties[type].Contains(info.Name))
            {
                return true;
            }

            string attributeNames = GetAttributeNames(info);

            // Ignore Xml Serialization attributes
            if (attributeNames.Contains("NonSerialize") || attributeNames.Contains("XmlIgnore"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get a string of the attribute names
        /// </summary>
        /// <param name="info">The member</param>
        /// <returns>All attribute names concatenated in a string</returns>
        private static string GetAttributeNames(MemberInfo info)
        {
            string attributeNames = string.Empty;

            if (info != null)
            {
                var attributes = info.GetCustomAttributes(true);

                if (attributes is object[])
                {
                    foreach (Attribute attribute in ((object[])attributes))
                    {
                        attributeNames = attributeNames + attribute.GetType().Name;
                    }
                }
            }
            return attributeNames;
        }

        /// <summary>
        /// Gets all the properties from a type, which are not in the never serialize cache
        /// </summary>
        /// <param name="t">The type</param>
        /// <returns>All properties that are serializable within this type</returns>
        private static Dictionary<string, PropertyInfo> GetProperties(Type t)
        {
            // Get from the cache
            lock (AllProperties)
            {
                // If we have already calculated the set of fields we don't need to do it again
                if (AllProperties.ContainsKey(t))
                {
                    return AllProperties[t];
                }

                var properties = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);

                var allProperties = properties.Where(m => (m.GetSetMethod() != null && !IsIgnoreType(t, m)));
                var props = allProperties.ToDictionary(PropertyKeyName);
                AllProperties[t] = props;
                return props;
            }
        }

        /// <summary>
        /// Gets a field
        /// </summary>
        /// <param name="t">The type</param>
        /// <param name="name">The field name to retrieve</param>
        /// <returns>The field</returns>
        private static FieldInfo GetFields(Type t, string name)
        {
            var fields = GetFields(t);

            if (!fields.ContainsKey(name))
                return null;

            return fields[name];
        }

        /// <summary>
        /// Gets a property
        /// </summary>
        /// <param name="t">The type</param>
        /// <param name="name">The property name to retrieve</param>
        /// <returns>The property</returns>
        private static PropertyInfo GetProperties(Type t, string name)
        {
            var properties = GetProperties(t);

            if (!properties.ContainsKey(name))
                return null;

            return properties[name];
        }

        /// <summary>
        /// Converts a primitive to another type
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <param name="valueType">The input type</param>
        /// <param name="conversionType">The output type</param>
        /// <returns>The converted type, or an exception that cant be converted</returns>
        public static object ChangeType(object value, Type valueType, Type conversionType)
        {
            if (IsNullable(conversionType))
            {
                if (value == null)
                    return null;

                conversionType = Nullable.GetUnderlyingType(conversionType);
            }

            if (IsNullable(valueType))
            {
                var type = Nullable.GetUnderlyingType(valueType);

                // Serializes enums as strings but can be converted
                if (conversionType == typeof(string) || (type == typeof(int) && conversionType.IsEnum))
                    valueType = type;
                else
                    ThrowCastException(valueType, conversionType, value);
            }

            if (valueType == typeof(char) && conversionType != typeof(string))
                value = Convert.ToUInt16(value);

            if (valueType.IsPrimitive && conversionType == typeof(char) && valueType != conversionType)
            {
                ThrowCastException(valueType, conversionType, value);
            }

            object v = null;

            try
            {
                if (valueType == typeof(int) && conversionType.IsEnum)
                    v = Enum.ToObject(conversionType, value);
                else
                    v = Convert.ChangeType(value, conversionType, CultureInfo.CurrentCulture);

                if (conversionType == typeof(float) && float.IsInfinity((float)v))
                {
                    ThrowCastException(valueType, conversionType, value);
                }
            }
            catch
            {
                ThrowCastException(valueType, conversionType, value);
            }

            return v;
        }

        /// <summary>
        /// Throws an invalid cast Exception from a type to a type
        /// </summary>
        /// <param name="type1">The current type</param>
        /// <param name="type2">The type that can't be converted</param>
        /// <param name="value">The value trying to be converted</param>
        private static void ThrowCastException(Type type1, Type type2, object value)
        {
            string s = string.Empty;
            try
            {
                if (value != null)
                    s = value.ToString();
                else
                    s = "null";
            }
            catch (Exception)
            {
            }
            throw new InvalidCastException(string.Format("Invalid cast from {0} to {1} - {2}", type1, type2, s));
        }

        /// <summary>
        /// Get a reflected type from a Member Name, FQN, or in the assembly
        /// </summary>
        /// <param name="assembly">The assembly</param>
        /// <param name="typeName">The type name to find</param>
        /// <returns>The type</returns>
        private static Type FindInAssembly(Assembly assembly, string typeName)
        {
            lock (CachedReflectedTypes)
            {
                if (CachedReflectedTypes.ContainsKey(typeName))
                {
                    return CachedReflectedTypes[typeName];
                }

                // Look for type in specified assembly first
                Type type = LoadableTypes(assembly).FirstOrDefault(m => m.Name == typeName);
                if (type != null)
                {
                    CachedReflectedTypes.Add(typeName, type);
                    return type;
                }

                // Search the whole app domain 
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                foreach (Assembly current in assemblies)
                {
                    type = LoadableTypes(current).FirstOrDefault(m => m.AssemblyQualifiedName == typeName);
                    if (type != null)
                    {
                        CachedReflectedTypes.Add(typeName, type);
                        return type;
                    }
                }

                // Look in the types Assembly and its referenced assemblies
                AssemblyName[] assemblyNames = assembly.GetReferencedAssemblies();

                foreach (AssemblyName name in assemblyNames)
                {
                    // If it isn't loaded AppDomain will automatically load it for us
                    Assembly newAssembly = Assembly.Load(name.ToString());
                    type = LoadableTypes(newAssembly).FirstOrDefault(m => m.Name == typeName);
                    if (type is Type)
                    {
                        CachedReflectedTypes.Add(typeName, type);
                        return type;
                    }
                }
            }

            // Nothing found
            return null;
        }

        /// <summary>
        /// The types of an assembly that load; an assembly of the app domain whose references are missing
        /// (a WPF program under Mono) must not stop the search
        /// </summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// Gets the internal collection type so we can deserialize each field without boxing
        /// </summary>
        /// <param name="type">The class type</param>
        /// <param name="count">The count of objects</param>
        /// <returns>The new collection with set size, name value collection, or null if a constructor could not be found</returns>
        private static object GetCollectionType(Type type, int count)
        {
            // Use the size constructor if exists
            var ctor = type.GetConstructor(new Type[] { typeof(int) });

            // Return the new size if we can
            if (ctor is ConstructorInfo)
                return Activator.CreateInstance(type, new object[] { count });

            // Return a default value
            ctor = type.GetConstructor(Type.EmptyTypes);

            if (ctor is ConstructorInfo)
                return Activator.CreateInstance(type);

            return null;
        }

        /// <summary>
        /// Get a dictionary key from a field
        /// </summary>
        /// <param name="field">The field</param>
        /// <returns>The key name</returns>
        private static string FieldKeyName(FieldInfo field)
        {
            return field.Name;
        }

        /// <summary>
        /// Get a dictionary key from a property
        /// </summary>
        /// <param name="prop">The property</param>
        /// <returns>The key name</returns>
        private static string PropertyKeyName(PropertyInfo prop)
        {
            return prop.Name;
        }
    }
}
