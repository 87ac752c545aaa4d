/*
 * Converts an object graph to a compact binary stream and back, walking it breadth-first by
 * reflection over public instance fields and publicly settable properties. Serialize takes
 * PendingValue items off m_queue. Each value is written as a type header, a presence byte and a
 * payload, and a class, array, list or dictionary queues its members or elements so their bytes
 * follow later. Deserialize replays that same order through m_decodeQueue of MemberMapping items,
 * storing each value into its owner via m_newObject, where CollectionRebuilder entries gather
 * elements. An object written once is referred to afterwards by its index in m_objects on both
 * sides, and a final reverse pass attaches the built objects and collections to their parents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using Serialization.Internal;

namespace TortaliaSoftware.Serialization
{
    /// <summary>
    /// The main class to serialize an object
    /// </summary>
    public class Serializer
    {
        /// <summary>
        /// A static dictionary to allow certain property names to be ignored during the serialization process
        /// The key is a type and the value is a list of property names to ignore
        /// </summary>
        public static Dictionary<Type, List<string>> IgnoreProperties = new Dictionary<Type, List<string>>();

        /// <summary>
        /// During Serialize, this holds the reference-type objects already written; an object's
        /// position here is the back-reference number written instead of a second copy. During
        /// Deserialize, the same numbers are rebuilt by adding objects in the writer's order, with
        /// null placeholders for objects that are read but discarded.
        /// </summary>
        private List<object> m_objects;
        /// <summary>
        /// Holds the objects under construction during Deserialize. Index 0 is the root; each later
        /// entry records the index of its owner plus the field, property or collection slot it goes
        /// into when the reverse pass in Deserialize attaches it.
        /// </summary>
        private List<MemberCache> m_newObject;
        /// <summary>
        /// Static, so each new Serializer replaces it with its own caller's assembly, and
        /// GetCustomType searches whichever assembly was set last once the other lookups fail.
        /// </summary>
        private static Assembly m_assembly;
        /// <summary>
        /// Breadth-first work list for Serialize; values are written in dequeue order, and that
        /// order fixes the order Deserialize must read them in.
        /// </summary>
        private Queue<PendingValue> m_queue;
        /// <summary>
        /// Read-side counterpart of m_queue. A null entry means the next value is still read, so
        /// the stream stays aligned, but is stored nowhere.
        /// </summary>
        private Queue<MemberMapping> m_decodeQueue;
        /// <summary>
        /// Per-type member lists used by both directions, keyed by the declared type; an entry is
        /// built on first use and never refreshed.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, FieldInfo>> m_fieldsForType = new Dictionary<Type, Dictionary<string, FieldInfo>>();
        private static readonly Dictionary<Type, Dictionary<string, PropertyInfo>> m_propertiesForType = new Dictionary<Type, Dictionary<string, PropertyInfo>>();
        /// <summary>
        /// Caches findTypeInCurrentAssembly hits by name; names that were not found are not stored.
        /// </summary>
        private static readonly Dictionary<string, Type> m_cachedTypeLookups = new Dictionary<string, Type>();
        /// <summary>
        /// Caches the final result of GetCustomType by the exact name read from the stream.
        /// </summary>
        private static readonly Dictionary<string, Type> m_cachedCustomTypeLookups = new Dictionary<string, Type>();
        /// <summary>
        /// Matches the version, culture and public key token part of an assembly-qualified name, so
        /// setLookupName can swap in one fixed suffix.
        /// </summary>
        private static Regex m_typeLookup = new Regex(@",\s?Version=\d+.\d+.\d+.\d+,\s?Culture=\w+,\s?PublicKeyToken=\w+");
        /// <summary>
        /// Default constructor
        /// </summary>
        public Serializer()
        {
            m_assembly = Assembly.GetCallingAssembly();
            // Every work list starts empty; Serialize and Deserialize also clear the ones they use
            // at the start of each call.
            initializeObjectsAndQueue();
        }
        private void initializeObjectsAndQueue()
        {
            m_queue = new Queue<PendingValue>();
            m_decodeQueue = new Queue<MemberMapping>();
            m_objects = new List<object>();
            m_newObject = new List<MemberCache>();
        }
        /// <summary>
        /// Serialize a object using a specified type
        /// </summary>
        /// <param name="objectToSerialize">The object to serialize</param>
        /// <returns>Serialized bytes</returns>
        public byte[] Serialize<T>(T objectToSerialize)
        {
            // typeof(T), not the runtime type, is passed on, so with T as a base type only the
            // base type's members are written.
            return Serialize(objectToSerialize, typeof(T));
        }
        /// <summary>
        /// Serialize an object using the type of the object.  For example if you pass in an object you can get the type via object.GetType()
        /// </summary>
        public byte[] Serialize(object objectToSerialize, Type typeOfTheObject)
        {
            using (MemoryStream mem = new MemoryStream())
            {
                using (BinaryWriter binWriter = new BinaryWriter(mem))
                {
                    // Cleared so that back-reference numbers start at zero for every stream.
                    m_objects.Clear();
                    m_queue.Clear();
                    // Example: a class whose only member is a public int field X = 5 becomes 1
                    // (not nullable), 0 (custom type) plus its assembly-qualified name, 1
                    // (present), 1 (new object), field count 1 and the name "X", and property
                    // count 0. The queued X then adds 1, 7 (int), 1 (present) and the four bytes
                    // of 5.
                    m_queue.Enqueue(new PendingValue(objectToSerialize, typeOfTheObject));

                    while (m_queue.Count > 0)
                    {
                        serialize(binWriter, m_queue.Dequeue());
                    }

                    return mem.ToArray();
                }
            }
        }

        /// <summary>
        /// Deserialize an array of bytes back into an object using a generic type
        /// </summary>
        /// <param name="serializedBytes">The serialize bytes to deserialize</param>
        /// <typeparam name="T">The type of the object that we are decoding</typeparam>
        public T Deserialize<T>(byte[] serializedBytes)
        {
            return (T)Deserialize(serializedBytes, typeof(T));
        }
        /// <summary>
        /// Deserialize an array of bytes back into an object using a type that is passed into the method
        /// </summary>
        /// <param name="typeOfTheObject">The type of object that will be created by the method</param>
        public object Deserialize(byte[] serializedBytes, Type typeOfTheObject)
        {
            using (MemoryStream mem = new MemoryStream(serializedBytes))
            {
                using (BinaryReader binReader = new BinaryReader(mem))
                {
                    m_objects.Clear();
                    m_newObject.Clear();
                    m_decodeQueue.Clear();
                    // The root slot starts as the default of the requested type (null for classes)
                    // with owner -1. readObject treats "still default" as the sign that it has
                    // reached the root for the first time.
                    m_newObject.Add(new MemberCache(getEmptyValueOfType(typeOfTheObject), -1, null, null, null));
                    // Ordinal 0 with no field, property or slot is the one mapping that
                    // assignValue stores directly into the root slot.
                    m_decodeQueue.Enqueue(new MemberMapping(0, typeOfTheObject, null, null, null));

                    while (m_decodeQueue.Count > 0)
                    {
                        try
                        {
                            // A truncated buffer makes the reader throw EndOfStreamException,
                            // which is reported as BytesCorruptedException.
                            deserialize(binReader, m_decodeQueue.Dequeue());
                        }
                        catch (EndOfStreamException)
                        {
                            throw new BytesCorruptedException();
                        }
                    }

                    // Every entry is added after its owner, so walking from the end handles each
                    // element or nested object before its owner is itself built or attached. For
                    // example, a nested list is built and placed into its outer rebuilder before
                    // that outer collection is built. Index 0 is skipped because the root has no
                    // owner.
                    for (int currentIndex = m_newObject.Count - 1; currentIndex > 0; currentIndex--)
                    {
                        MemberCache newObject = m_newObject[currentIndex];
                        // Collection entries hold a rebuilder rather than the collection;
                        // BuildTarget produces the finished array, list or dictionary from the
                        // entries gathered in it.
                        if (newObject.GetTarget() is CollectionRebuilder)
                        {
                            object foundObject = ((CollectionRebuilder)newObject.GetTarget()).BuildTarget();

                            if (newObject.GetField() != null)
                            {
                                newObject.GetField().SetValue(m_newObject[newObject.GetPosition()].GetTarget(), foundObject);
                            }
                            else if (newObject.GetProperty() != null)
                            {
                                newObject.GetProperty().SetValue(m_newObject[newObject.GetPosition()].GetTarget(), foundObject, null);
                            }
                            else if (newObject.GetPosition() == 0)
                            {
                                m_newObject[0].SetTarget(foundObject);
                            }
                            else
                            {
                                // Otherwise the built collection is an element of an outer
                                // collection and goes into the outer rebuilder at its recorded
                                // slot.
                                int? arrayIndex = newObject.GetLimit();
                                if (arrayIndex.HasValue)
                                {
                                    ((CollectionRebuilder)m_newObject[newObject.GetPosition()].GetTarget()).AddEntry(arrayIndex.Value, foundObject);
                                }
                            }
                        }
                        else
                        {
                            // Plain objects created by readObject had their members filled during
                            // the queue loop; only now are they stored into the owner's field,
                            // property or collection slot.
                            if (newObject.GetField() != null)
                            {
                                newObject.GetField().SetValue(m_newObject[newObject.GetPosition()].GetTarget(), newObject.GetTarget());
                            }
                            else if (newObject.GetProperty() != null)
                            {
                                newObject.GetProperty().SetValue(m_newObject[newObject.GetPosition()].GetTarget(), newObject.GetTarget(), null);
                            }
                            else
                            {
                                int? arrayIndex = newObject.GetLimit();
                                if (arrayIndex.HasValue)
                                {
                                    ((CollectionRebuilder)m_newObject[newObject.GetPosition()].GetTarget()).AddEntry(arrayIndex.Value, newObject.GetTarget());
                                }
                            }
                        }
                    }

                    // For a primitive root this value was set by assignValue, for a class root by
                    // readObject, and for a collection root by the reverse pass above.
                    object finalObject = m_newObject[0].GetTarget();
                    return finalObject;
                }
            }
        }
        private void serialize(BinaryWriter writer, PendingValue serializedObject)
        {
            bool isNullable = isNullableType(serializedObject.Type());
            Type underlyingType = isNullable ? Nullable.GetUnderlyingType(serializedObject.Type()) : serializedObject.Type();

            // The header is written even for null or default values, because the reader needs the
            // type before it reads the presence byte.
            writeTypeType(writer, isNullable, serializedObject.Type());

            // Default values carry no payload: int 0, false, null and an int? holding null are
            // each written as header plus a 0 byte, and the reader rebuilds them from the type's
            // default. An int? holding 5 is written as 0 (nullable), 7, then 1 and the four bytes
            // of 5.
            if (isDefaultValue(serializedObject.ObjectToSerialize(), serializedObject.Type()))
            {
                writer.Write((byte)0);
                return;
            }

            writer.Write((byte)1);

            if (isPrimitiveOrString(underlyingType))
            {
                writePrimitive(writer, serializedObject.ObjectToSerialize(), underlyingType);
            }
            else if (serializedObject.ObjectToSerialize() is WriteableBitmap)
            {
                BitmapSerializer.writeWriteableBitmap(writer, (WriteableBitmap)serializedObject.ObjectToSerialize());
            }
            else if (serializedObject.ObjectToSerialize() is BitArray)
            {
                writeBitArray(writer, (BitArray)serializedObject.ObjectToSerialize());
            }
            else if (typeof(Array).IsAssignableFrom(serializedObject.Type()))
            {
                writeArray(writer, (Array)serializedObject.ObjectToSerialize());
            }
            else if (typeof(IList).IsAssignableFrom(serializedObject.Type()))
            {
                writeGenericList(writer, (IList)serializedObject.ObjectToSerialize());
            }
            else if (typeof(IDictionary).IsAssignableFrom(serializedObject.Type()))
            {
                writeGenericDictionary(writer, (IDictionary)serializedObject.ObjectToSerialize());
            }
            else
            {
                // Any other type is written as an object whose public fields and settable
                // properties are queued by name.
                writeReferenceType(writer, serializedObject.ObjectToSerialize(), underlyingType);
            }
        }
        private void deserialize(BinaryReader reader, MemberMapping referenceType)
        {
            // The header gives the type that was actually written, which can differ from the
            // declared type of the receiving member.
            Type actualType = readTypeType(reader);

            if (referenceType != null && referenceType.GetMemberType().IsInterface && !referenceType.GetMemberType().IsAssignableFrom(actualType))
            {
                throw new SerializerException(string.Format("The type of object {0} does not implement {1}", actualType, referenceType.GetMemberType()));
            }

            // Members declared as object or as an interface take on the stored type, so
            // assignValue then sees matching types and does no conversion. Concrete member types
            // keep their own type, and any mismatch goes through ChangeType.
            if (referenceType != null && (referenceType.GetMemberType() == typeof(object) || referenceType.GetMemberType().IsInterface))
            {
                referenceType.SetMemberType(actualType);
            }

            // The presence byte written by serialize, interpreted either as the absent/default
            // marker or as a value to read.
            ValueKind encodeType = (ValueKind)reader.ReadByte();

            // Branch order mirrors serialize: primitives first, then BitArray and WriteableBitmap,
            // arrays before IList, and IList before IDictionary.
            if (isPrimitiveOrString(actualType))
            {
                readPrimitive(reader, referenceType, actualType, encodeType);
            }
            else if (actualType == typeof(BitArray))
            {
                readBitArray(reader, referenceType, actualType, encodeType);
            }
            else if (actualType == typeof(WriteableBitmap))
            {
                readWriteableBitmap(reader, referenceType, actualType, encodeType);
            }
            else if (actualType.IsArray)
            {
                readArray(reader, referenceType, actualType, encodeType);
            }
            else if (typeof(IList).IsAssignableFrom(actualType))
            {
                readList(reader, referenceType, actualType, encodeType);
            }
            else if (typeof(IDictionary).IsAssignableFrom(actualType))
            {
                readDictionary(reader, referenceType, actualType, encodeType);
            }
            else
            {
                // Activator.CreateInstance throws MissingMethodException for a type with no public
                // parameterless constructor; the type name is added to the message here.
                try
                {
                    readObject(reader, referenceType, actualType, encodeType);
                }
                catch (MissingMethodException e)
                {
                    string exceptionString = string.Format("there's no boilerplate for type {0} found. please add", actualType.FullName);
                    throw new MissingMethodException(exceptionString, e);
                }
            }
        }
        private void readWriteableBitmap(BinaryReader reader, MemberMapping referenceType, Type type, ValueKind encode)
        {
            // A null marker stores null into the member; otherwise the payload layout belongs to
            // BitmapSerializer.
            if (encode == ValueKind.Null)
            {
                assignValue(referenceType, null, type);
            }
            else
            {
                assignValue(referenceType, BitmapSerializer.readWriteableBitmap(reader), typeof(WriteableBitmap));
            }
        }
        private void writeBitArray(BinaryWriter writer, BitArray array)
        {
            // Layout is Length as Int32, then one bool byte per bit, so a 10-bit array takes 4 +
            // 10 bytes.
            writer.Write(array.Length);
            bool[] values = new bool[array.Length];
            array.CopyTo(values, 0);

            foreach (bool value in values)
            {
                writer.Write(value);
            }
        }
        private void writeArray(BinaryWriter writer, Array array)
        {
            // Layout is the rank, then each dimension's length, then the elements. foreach visits
            // a multi-dimensional array with the last index changing fastest, which is the same
            // flat order readArray uses for slot numbers.
            int dimensions = array.Rank;
            writer.Write(dimensions);

            for (int r = 0; r < dimensions; r++)
            {
                writer.Write(array.GetLength(r));
            }

            Type elementType = array.GetType().GetElementType();

            // One-dimensional byte arrays are written as raw bytes instead of queued values.
            // byte[3] takes rank 1, length 3 and three bytes, whereas queued elements cost at
            // least three header and presence bytes each.
            if (elementType == typeof(byte) && dimensions == 1)
            {
                writer.Write((byte[])array, 0, array.Length);
            }
            else
            {
                foreach (object value in array)
                {
                    // Each element is queued with the array's declared element type, so that type,
                    // not the element's runtime type, chooses its header.
                    m_queue.Enqueue(new PendingValue(value, elementType));
                }
            }
        }
        private void readBitArray(BinaryReader reader, MemberMapping referenceType, Type type, ValueKind encode)
        {
            if (encode == ValueKind.Null)
            {
                assignValue(referenceType, null, type);
            }
            else
            {
                // Mirrors writeBitArray: the count, then one bool per bit, rebuilt through the
                // bool[] constructor.
                int length = reader.ReadInt32();
                bool[] values = new bool[length];
                for (int i = 0; i < length; i++)
                {
                    values[i] = reader.ReadBoolean();
                }

                assignValue(referenceType, new BitArray(values), typeof(BitArray));
            }
        }
        private void readArray(BinaryReader reader, MemberMapping referenceType, Type type, ValueKind encode)
        {
            if (encode == ValueKind.Null)
            {
                assignValue(referenceType, null, type);
            }
            else
            {
                // Dimension lengths are multiplied into the total element count: a 2 by 3 array
                // gives lengths {2, 3} and arrayLength 6, filling flat slots 0 to 5.
                int dimensions = reader.ReadInt32();

                int[] lengths = new int[dimensions];
                int arrayLength = 0;

                for (int i = 0; i < dimensions; i++)
                {
                    lengths[i] = reader.ReadInt32();

                    if (i == 0)
                    {
                        arrayLength = lengths[i];
                    }
                    else
                    {
                        arrayLength *= lengths[i];
                    }
                }
                Type elementType = type.GetElementType();

                // Mirrors the raw byte path of writeArray; BinaryReader.ReadBytes returns fewer
                // bytes, rather than throwing, when the stream ends early.
                if (elementType == typeof(byte) && dimensions == 1)
                {
                    byte[] byteData = reader.ReadBytes(arrayLength);

                    assignValue(referenceType, byteData, typeof(byte[]));
                    return;
                }

                // When the array is being discarded no rebuilder is created, but its elements are
                // still queued as null so their bytes are consumed.
                if (referenceType != null)
                {
                    // The rebuilder carries the array's own owner, member and slot, so the reverse
                    // pass knows where to put the finished array.
                    m_newObject.Add(new MemberCache(new CollectionRebuilder(CollectionKind.Array, Array.CreateInstance(elementType, lengths)), referenceType.GetOrdinal(), referenceType.GetFieldInfo(), referenceType.GetPropertyInfo(), referenceType.GetBound()));
                }

                for (int i = 0; i < arrayLength; i++)
                {
                    // m_newObject.Count - 1 is the rebuilder just added, and i is the element's
                    // flat slot.
                    m_decodeQueue.Enqueue(referenceType == null ? null : new MemberMapping(m_newObject.Count - 1, elementType, null, null, i));
                }
            }
        }
        private void writeGenericList(BinaryWriter writer, IList list)
        {
            // Layout is the count, then each element queued in index order.
            int listLength = list.Count;
            writer.Write(listLength);

            Type genericType = list.GetType();
            // When the list type's base type has the checked text in its full name, the element
            // type is taken from that base type instead.
            if (genericType.BaseType != null)
            {
                if (genericType.BaseType.FullName.Contains("System.ServiceModel.EndpointAddress"))
                {
                    genericType = genericType.BaseType;
                }
            }
            // Non-generic lists queue their elements as object, so the element header is object
            // rather than each element's runtime type.
            Type genericEntryType = genericType.IsGenericType ? genericType.GetGenericArguments()[0] : typeof(object);

            for (int i = 0; i < listLength; i++)
            {
                m_queue.Enqueue(new PendingValue(list[i], genericEntryType));
            }
        }
        private void readList(BinaryReader reader, MemberMapping referenceType, Type type, ValueKind encode)
        {
            if (encode == ValueKind.Null)
            {
                assignValue(referenceType, null, type);
            }
            else
            {
                // The count read here decides how many element values follow in the queue.
                int length = reader.ReadInt32();

                Type listEntryType = type;
                if (type.BaseType != null)
                {
                    if (type.BaseType.FullName.Contains("System.ServiceModel.EndpointAddress"))
                    {
                        listEntryType = type.BaseType;
                    }
                }
                Type genericType = listEntryType.IsGenericType ? listEntryType.GetGenericArguments()[0] : typeof(object);

                if (referenceType != null)
                {
                    // The count is passed as capacity when the list type has an int constructor;
                    // otherwise the parameterless constructor is used.
                    object listType = createObjectFromTypeAndLength(type, length);

                    if (listType != null)
                    {
                        m_newObject.Add(new MemberCache(new CollectionRebuilder(CollectionKind.List, listType), referenceType.GetOrdinal(), referenceType.GetFieldInfo(), referenceType.GetPropertyInfo(), referenceType.GetBound()));
                    }
                }

                for (int i = 0; i < length; i++)
                {
                    // Slot numbers are element indexes, which the rebuilder uses to place entries.
                    m_decodeQueue.Enqueue(referenceType == null ? null : new MemberMapping(m_newObject.Count - 1, genericType, null, null, i));
                }
            }
        }
        private void writeGenericDictionary(BinaryWriter writer, IDictionary dictionary)
        {
            int valueCount = dictionary.Count;
            // Layout is the count, then a key and a value queued alternately in the dictionary's
            // enumeration order.
            writer.Write(valueCount);

            Type dictType = dictionary.GetType();
            if (dictType.BaseType != null)
            {
                if (dictType.BaseType.FullName.Contains("System.ServiceModel.ClientPipeHandler.GCAwareHandle"))
                {
                    dictType = dictType.BaseType;
                }
            }

            // Generic dictionaries supply the key and value types from their first and second type
            // arguments; non-generic ones use object for both.
            Type keyGenericType = dictType.IsGenericType ? dictType.GetGenericArguments()[0] : typeof(object);
            Type valueGenericType = dictType.IsGenericType ? dictType.GetGenericArguments()[1] : typeof(object);

            foreach (DictionaryEntry dictionaryEntry in dictionary)
            {
                m_queue.Enqueue(new PendingValue(dictionaryEntry.Key, keyGenericType));
                m_queue.Enqueue(new PendingValue(dictionaryEntry.Value, valueGenericType));
            }
        }
        private void readDictionary(BinaryReader reader, MemberMapping referenceType, Type type, ValueKind encode)
        {
            if (encode == ValueKind.Null)
            {
                assignValue(referenceType, null, type);
            }
            else
            {
                int entryCount = reader.ReadInt32();

                if (referenceType != null)
                {
                    // The entry count is passed as capacity when an int constructor exists.
                    object dictionary = createObjectFromTypeAndLength(type, entryCount);

                    if (dictionary != null)
                    {
                        m_newObject.Add(new MemberCache(new CollectionRebuilder(CollectionKind.Dictionary, dictionary), referenceType.GetOrdinal(), referenceType.GetFieldInfo(), referenceType.GetPropertyInfo(), referenceType.GetBound()));
                    }
                }

                // When the base type's full name contains the checked text, the key and value
                // types come from that base type.
                if (type.BaseType != null)
                {
                    if (type.BaseType.FullName.Contains("EventDeserializerDictionary"))
                    {
                        type = type.BaseType;
                    }
                }

                Type keyGenericType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
                Type valueGenericType = type.IsGenericType ? type.GetGenericArguments()[1] : typeof(object);

                // Keys take even slots and values take odd ones. With two entries the queue
                // receives key 0, value 1, key 2 and value 3, which matches the key/value order
                // serialize wrote.
                int arrayIndex = 0;

                for (int i = 0; i < entryCount; i++)
                {
                    m_decodeQueue.Enqueue(referenceType == null ? null : new MemberMapping(m_newObject.Count - 1, keyGenericType, null, null, arrayIndex++));
                    m_decodeQueue.Enqueue(referenceType == null ? null : new MemberMapping(m_newObject.Count - 1, valueGenericType, null, null, arrayIndex++));
                }
            }
        }
        private void writeReferenceType(BinaryWriter writer, object item, Type type)
        {
            // Writes 1 followed by the member counts and names for a new object, or 0 followed by
            // an Int32 index for one already written. List.IndexOf compares with Equals, so an
            // object equal to one written earlier is also sent as a back-reference to it.
            int exists = m_objects.IndexOf(item);

            if (exists == -1)
            {
                writer.Write((byte)1);
                // The object is added before its members are queued, so a member that refers back
                // to it, as in a cycle, finds it and writes an index instead of recursing.
                m_objects.Add(item);

                Dictionary<string, FieldInfo> fields = getFields(type);

                // The count is written as a ushort, and the names are written as their values are
                // queued. All member names of an object therefore precede any of its member values
                // in the stream.
                writer.Write((ushort)fields.Count);

                foreach (KeyValuePair<string, FieldInfo> fieldKeyValuePair in fields)
                {
                    m_queue.Enqueue(new PendingValue(fieldKeyValuePair.Value.GetValue(item), fieldKeyValuePair.Value.FieldType));
                    writer.Write(fieldKeyValuePair.Key);
                }

                Dictionary<string, PropertyInfo> properties = getProperties(type);

                writer.Write((ushort)properties.Count);

                foreach (KeyValuePair<string, PropertyInfo> propertyKeyValuePair in properties)
                {
                    m_queue.Enqueue(new PendingValue(propertyKeyValuePair.Value.GetValue(item, null), propertyKeyValuePair.Value.PropertyType));
                    writer.Write(propertyKeyValuePair.Key);
                }
            }
            else
            {
                writer.Write((byte)0);
                writer.Write(exists);
            }
        }
        private void readPrimitive(BinaryReader reader, MemberMapping referenceType, Type type, ValueKind encode)
        {
            object decodedObject;
            switch (encode)
            {
                case ValueKind.Null:
                    {
                        // The Null marker yields the type's default: null for classes and Nullable
                        // types, and zero or false for other value types.
                        decodedObject = getEmptyValueOfType(type);
                        break;
                    }
                case ValueKind.Value:
                    {
                        // A Nullable value is read as its underlying type; the header has already
                        // said it was Nullable.
                        Type actualType = isNullableType(type) ? Nullable.GetUnderlyingType(type) : type;

                        decodedObject = readPrimitive(reader, actualType);
                        break;
                    }
                default:
                    // Any marker other than Null or Value is rejected.
                    throw new SerializerException(string.Format("The Encode type {0} is not recognized", encode));
            }

            assignValue(referenceType, decodedObject, type);
        }
        /// <summary>
        /// A null mapping means the value is being discarded. Otherwise the value is converted to
        /// the member's type when the types differ, then stored by field, by property, into a
        /// collection slot or into the root slot. Example: an enum field arrives as int because the
        /// enum type code reads back as int, and ChangeType turns 2 into the enum value 2.
        /// </summary>
        private void assignValue(MemberMapping encodedValue, object objectToAssign, Type typeOfObject)
        {
            if (encodedValue != null)
            {
                if (typeOfObject != encodedValue.GetMemberType())
                {
                    objectToAssign = ChangeType(objectToAssign, typeOfObject, encodedValue.GetMemberType());
                }

                MemberCache me = m_newObject[encodedValue.GetOrdinal()];

                if (encodedValue.GetFieldInfo() != null)
                {
                    encodedValue.GetFieldInfo().SetValue(me.GetTarget(), objectToAssign);
                }
                else if (encodedValue.GetPropertyInfo() != null)
                {
                    encodedValue.GetPropertyInfo().SetValue(me.GetTarget(), objectToAssign, null);
                }
                else
                {
                    // Of the mappings created in this class, only the root's has no field,
                    // property or slot.
                    int? arrayIndex = encodedValue.GetBound();
                    if (arrayIndex.HasValue)
                    {
                        ((CollectionRebuilder)me.GetTarget()).AddEntry(arrayIndex.Value, objectToAssign);
                    }
                    else
                    {
                        me.SetTarget(objectToAssign);
                    }
                }
            }
        }
        /// <summary>
        /// Reads the new-object or back-reference marker. The object is either reused from
        /// m_objects or created, given its own m_newObject entry, and its member names are then
        /// read by loadfields.
        /// </summary>
        private void readObject(BinaryReader reader, MemberMapping referenceType, Type type, ValueKind encode)
        {
            if (referenceType != null)
            {
                MemberCache me = m_newObject[referenceType.GetOrdinal()];

                // The root is recognised as slot 0 still holding its default. That is true only
                // until the root is created, so later members of the root take the field or
                // property branches below.
                if (referenceType.GetOrdinal() == 0 && object.Equals(me.GetTarget(), getEmptyValueOfType(referenceType.GetMemberType())))
                {
                    // A stored type that differs from the requested type but has the same simple
                    // name is accepted; only a difference in both is rejected.
                    if (type != referenceType.GetMemberType() && type.Name != referenceType.GetMemberType().Name)
                    {
                        throw new SerializerException(string.Format("The type of object {0} does not match type of object encoded {1}.  Please ensure you are using the correct type parameter with the Deserialize method", type, referenceType.GetMemberType()));
                    }
                    if (encode == ValueKind.Null)
                    {
                        me.SetTarget(getEmptyValueOfType(referenceType.GetMemberType()));
                        return;
                    }

                    // Skips the new-object marker. m_objects is empty when the writer reaches the
                    // root, so this marker cannot be a back-reference.
                    reader.ReadByte();

                    object newObject = Activator.CreateInstance(referenceType.GetMemberType());

                    me.SetTarget(newObject);

                    // The root becomes back-reference number 0, matching the writer, which added
                    // it first.
                    m_objects.Add(newObject);
                }

                // A root mapping has no field, property or slot, so none of the branches below
                // apply to it and loadfields reads its members next.
                if (referenceType.GetFieldInfo() != null)
                {
                    if (encode == ValueKind.Null)
                    {
                        referenceType.GetFieldInfo().SetValue(me.GetTarget(), getEmptyValueOfType(referenceType.GetMemberType()));
                        return;
                    }

                    int oldIndex;
                    // A 0 marker means the object was written earlier; its index selects the
                    // instance already rebuilt, which is then shared rather than copied.
                    if (reader.ReadByte() == 0)
                    {
                        oldIndex = reader.ReadInt32();
                        referenceType.GetFieldInfo().SetValue(me.GetTarget(), m_objects[oldIndex]);
                        return;
                    }

                    object newObject = Activator.CreateInstance(referenceType.GetMemberType());

                    // The new object is not stored into its owner yet; the reverse pass in
                    // Deserialize does that after its members are filled.
                    m_newObject.Add(new MemberCache(newObject, referenceType.GetOrdinal(), referenceType.GetFieldInfo(), referenceType.GetPropertyInfo(), null));

                    m_objects.Add(newObject);
                }
                else if (referenceType.GetPropertyInfo() != null)
                {
                    if (encode == ValueKind.Null)
                    {
                        referenceType.GetPropertyInfo().SetValue(me.GetTarget(), getEmptyValueOfType(referenceType.GetMemberType()), null);
                        return;
                    }

                    int oldIndex;
                    if (reader.ReadByte() == 0)
                    {
                        oldIndex = reader.ReadInt32();
                        referenceType.GetPropertyInfo().SetValue(me.GetTarget(), m_objects[oldIndex], null);
                        return;
                    }

                    object newObject = Activator.CreateInstance(referenceType.GetMemberType());

                    m_newObject.Add(new MemberCache(newObject, referenceType.GetOrdinal(), referenceType.GetFieldInfo(), referenceType.GetPropertyInfo(), null));

                    m_objects.Add(newObject);
                }
                else
                {
                    int? arrayIndex = referenceType.GetBound();
                    if (arrayIndex.HasValue)
                    {
                        if (encode == ValueKind.Null)
                        {
                            ((CollectionRebuilder)me.GetTarget()).AddEntry(referenceType.GetBound().Value, getEmptyValueOfType(referenceType.GetMemberType()));
                            return;
                        }

                        int oldIndex;
                        if (reader.ReadByte() == 0)
                        {
                            oldIndex = reader.ReadInt32();
                            ((CollectionRebuilder)me.GetTarget()).AddEntry(referenceType.GetBound().Value, m_objects[oldIndex]);
                            return;
                        }

                        object newObject = Activator.CreateInstance(referenceType.GetMemberType());

                        // The slot is kept as the entry's limit so that the reverse pass can
                        // AddEntry the object into the owner's rebuilder.
                        m_newObject.Add(new MemberCache(newObject, referenceType.GetOrdinal(), null, null, referenceType.GetBound().Value));

                        m_objects.Add(newObject);
                    }
                }
            }
            else
            {
                // Discard path: reads exactly what the writer produced so the stream stays
                // aligned.
                if (encode == ValueKind.Null)
                {
                    return;
                }

                if (reader.ReadByte() == 0)
                {
                    reader.ReadInt32();
                    return;
                }

                // Placeholder that keeps later back-reference numbers in step with the writer's.
                m_objects.Add(null);
            }

            // Reached only for a newly created or discarded object, never for a null value or a
            // back-reference.
            loadfields(reader, referenceType);
        }
        private void loadfields(BinaryReader reader, MemberMapping referenceType)
        {
            // Reads the field names and then the property names in the writer's order and queues
            // one mapping per name, so the values later in the stream line up. The owner is
            // m_newObject.Count - 1: the entry readObject just added, or 0 for the root. Names
            // missing from the current type, or ignored there, get a null mapping so their values
            // are skipped.
            ushort fieldCount = reader.ReadUInt16();

            for (int i = 0; i < fieldCount; i++)
            {
                string fieldName = reader.ReadString();

                if (referenceType == null)
                {
                    m_decodeQueue.Enqueue(null);
                }
                else
                {
                    FieldInfo fieldInfo = getFieldInfo(referenceType.GetMemberType(), fieldName);

                    if (fieldInfo == null)
                    {
                        m_decodeQueue.Enqueue(null);
                    }
                    else
                    {
                        m_decodeQueue.Enqueue(new MemberMapping(m_newObject.Count - 1, fieldInfo.FieldType, fieldInfo, null, null));
                    }
                }
            }

            ushort propertyCount = reader.ReadUInt16();

            for (int i = 0; i < propertyCount; i++)
            {
                string propertyName = reader.ReadString();

                if (referenceType == null)
                {
                    m_decodeQueue.Enqueue(null);
                }
                else
                {
                    PropertyInfo propertyInfo = getPropertyOrNull(referenceType.GetMemberType(), propertyName);

                    if (propertyInfo != null)
                    {
                        m_decodeQueue.Enqueue(new MemberMapping(m_newObject.Count - 1, propertyInfo.PropertyType, null, propertyInfo, null));
                    }
                    else
                    {
                        m_decodeQueue.Enqueue(null);
                    }
                }
            }
        }

        #region "Helpers"

        private static object getEmptyValueOfType(Type type)
        {
            // For Nullable types Activator.CreateInstance returns null, so int? yields null while
            // int yields 0.
            return type.IsValueType == false ? null : Activator.CreateInstance(type);
        }
        private static bool isDefaultValue(object item, Type type)
        {
            // Uses static object.Equals, so two nulls count as default and boxed values compare by
            // value and type: a boxed int 0 is default for int, but a boxed long 0 is not.
            return Equals(item, getEmptyValueOfType(type));
        }
        private static bool isPrimitiveOrString(Type type)
        {
            // Lists the types that writePrimitive and readPrimitive handle, after unwrapping
            // Nullable; enums count as primitive here.
            Type typeToCheck = isNullableType(type) ? Nullable.GetUnderlyingType(type) : type;

            return typeToCheck.IsPrimitive ||
                typeToCheck == typeof(decimal) ||
                typeToCheck == typeof(DateTime) ||
                typeToCheck == typeof(TimeSpan) ||
                typeToCheck == typeof(string) ||
                typeToCheck.IsEnum ||
                typeToCheck == typeof(Guid) ||
                typeToCheck == typeof(Uri);
        }
        private static bool isNullableType(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }
        private static void writeTypeType(BinaryWriter writer, bool isNullable, Type type)
        {
            // Writes the nullable flag (0 for Nullable, 1 otherwise), then a one-byte code for the
            // unwrapped type, which readTypeType maps back. Code 0 means "any other type" and is
            // followed by the assembly-qualified name, so classes, lists, dictionaries and arrays
            // other than object[] all carry their full name.
            writer.Write(isNullable ? (byte)0 : (byte)1);

            Type typeToTest = isNullable ? Nullable.GetUnderlyingType(type) : type;

            if (typeToTest == typeof(bool))
            {
                writer.Write((byte)1);
            }
            else if (typeToTest == typeof(byte))
            {
                writer.Write((byte)2);
            }
            else if (typeToTest == typeof(char))
            {
                writer.Write((byte)3);
            }
            else if (typeToTest == typeof(decimal))
            {
                writer.Write((byte)4);
            }
            else if (typeToTest == typeof(double))
            {
                writer.Write((byte)5);
            }
            else if (typeToTest == typeof(float))
            {
                writer.Write((byte)6);
            }
            else if (typeToTest == typeof(int))
            {
                writer.Write((byte)7);
            }
            else if (typeToTest == typeof(long))
            {
                writer.Write((byte)8);
            }
            else if (typeToTest == typeof(sbyte))
            {
                writer.Write((byte)9);
            }
            else if (typeToTest == typeof(short))
            {
                writer.Write((byte)10);
            }
            else if (typeToTest == typeof(string))
            {
                writer.Write((byte)11);
            }
            else if (typeToTest == typeof(uint))
            {
                writer.Write((byte)12);
            }
            else if (typeToTest == typeof(ulong))
            {
                writer.Write((byte)13);
            }
            else if (typeToTest == typeof(ushort))
            {
                writer.Write((byte)14);
            }
            else if (typeToTest == typeof(DateTime))
            {
                writer.Write((byte)15);
            }
            else if (typeToTest == typeof(TimeSpan))
            {
                writer.Write((byte)16);
            }
            else if (typeToTest == typeof(Guid))
            {
                writer.Write((byte)17);
            }
            //The type is an enum
            else if (typeToTest.IsEnum)
            {
                // readTypeType turns this code back into int; the enum type is restored only when
                // the value is converted to the receiving member's type.
                writer.Write((byte)18);
            }
            else if (typeToTest == typeof(Uri))
            {
                writer.Write((byte)19);
            }
            //BitArray
            else if (typeToTest == typeof(BitArray))
            {
                writer.Write((byte)20);
            }
            else if (typeToTest == typeof(WriteableBitmap))
            {
                writer.Write((byte)21);
            }
            else if (typeToTest == typeof(object[]))
            {
                writer.Write((byte)22);
            }
            else
            {
                writer.Write((byte)0);
                writer.Write(typeToTest.AssemblyQualifiedName);
            }
        }
        /// <summary>
        /// Gets a custom type either from the calling assembly or from a System.Type.GetType call.  Results are cached to a private dictionary for performance
        /// </summary>
        /// <param name="typeName">The name to lookup</param>
        /// <param name="errorMessage">The error message in the Exception if the method fails</param>
        /// <returns>The type that is found.  If the type is not found an exception will be thrown</returns>
        public static Type GetCustomType(string typeName, string errorMessage)
        {
            // A cached name returns its earlier result without any further lookup.
            if (m_cachedCustomTypeLookups.ContainsKey(typeName))
            {
                return m_cachedCustomTypeLookups[typeName];
            }

            Type returnType;
            Exception innerException = null;

            try
            {
                // With throwOnError false, Type.GetType returns null for a name it cannot find;
                // exceptions raised by malformed names are caught as well.
                returnType = Type.GetType(typeName, false);
            }
            catch (Exception)
            {
                returnType = null;
            }

            if (returnType == null)
            {
                try
                {
                    // Second attempt with the version, culture and key replaced. If every lookup
                    // fails, its exception becomes the inner exception.
                    string nameWithReplacement = setLookupName(typeName);

                    returnType = Type.GetType(nameWithReplacement, false);
                }
                catch (Exception e)
                {
                    innerException = e;
                }
            }

            if (returnType == null)
            {
                // Last resort: a type in m_assembly whose simple Name equals the whole name given.
                returnType = findTypeInCurrentAssembly(m_assembly, typeName);
            }

            if (returnType == null)
            {
                // errorMessage is a format string whose {0} receives the type name.
                throw new SerializerException(string.Format(errorMessage, typeName), innerException);
            }

            m_cachedCustomTypeLookups.Add(typeName, returnType);
            return returnType;
        }
        private static string setLookupName(string typeName)
        {
            // Names containing either checked text are returned unchanged. Otherwise every match
            // of m_typeLookup, including the one inside each generic argument, is replaced by the
            // same fixed suffix.
            if (typeName.Contains("System.Private") || typeName.Contains("System.Int32"))
            {
                return typeName;
            }

            return m_typeLookup.Replace(typeName, ", Version=4.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e");
        }
        private static Type readTypeType(BinaryReader reader)
        {
            // Reads the two header bytes written by writeTypeType; a custom code also reads the
            // following name and resolves it through GetCustomType.
            NullableFlag isNull = (NullableFlag)reader.ReadByte();
            SerializedTypeCode typeEncode = (SerializedTypeCode)reader.ReadByte();

            Type type;

            switch (typeEncode)
            {
                case SerializedTypeCode.CustomType:
                    {
                        string typeName = reader.ReadString();

                        type = GetCustomType(typeName, "Could not get type (CustomType) for type {0}");

                        break;
                    }
                case SerializedTypeCode.booltype:
                    {
                        type = typeof(bool);

                        break;
                    }
                case SerializedTypeCode.bytetype:
                    {
                        type = typeof(byte);

                        break;
                    }
                case SerializedTypeCode.chartype:
                    {
                        type = typeof(char);

                        break;
                    }
                case SerializedTypeCode.decimaltype:
                    {
                        type = typeof(decimal);

                        break;
                    }
                case SerializedTypeCode.doubletype:
                    {
                        type = typeof(double);

                        break;
                    }
                case SerializedTypeCode.floattype:
                    {
                        type = typeof(float);

                        break;
                    }
                case SerializedTypeCode.inttype:
                    {
                        type = typeof(int);

                        break;
                    }
                case SerializedTypeCode.longtype:
                    {
                        type = typeof(long);

                        break;
                    }
                case SerializedTypeCode.sbytetype:
                    {
                        type = typeof(sbyte);

                        break;
                    }
                case SerializedTypeCode.shorttype:
                    {
                        type = typeof(short);

                        break;
                    }
                case SerializedTypeCode.stringtype:
                    {
                        type = typeof(string);

                        break;
                    }
                case SerializedTypeCode.uinttype:
                    {
                        type = typeof(uint);

                        break;
                    }
                case SerializedTypeCode.ulongtype:
                    {
                        type = typeof(ulong);

                        break;
                    }
                case SerializedTypeCode.ushorttype:
                    {
                        type = typeof(ushort);

                        break;
                    }
                case SerializedTypeCode.datetimetype:
                    {
                        type = typeof(DateTime);

                        break;
                    }
                case SerializedTypeCode.timespantype:
                    {
                        type = typeof(TimeSpan);

                        break;
                    }
                case SerializedTypeCode.guidtype:
                    {
                        type = typeof(Guid);

                        break;
                    }
                case SerializedTypeCode.uritype:
                    {
                        type = typeof(Uri);

                        break;
                    }
                case SerializedTypeCode.enumtype:
                    {
                        // Enums are restored as int; assignValue converts them to the member's
                        // enum type.
                        type = typeof(int);

                        break;
                    }
                case SerializedTypeCode.BitArray:
                    {
                        type = typeof(BitArray);

                        break;
                    }
                case SerializedTypeCode.WriteableBitmap:
                    {
                        type = typeof(WriteableBitmap);

                        break;
                    }
                case SerializedTypeCode.ObjectArray:
                    {
                        type = typeof(object[]);

                        break;
                    }
                default:
                    throw new SerializerException(string.Format("cannot determine type {0}", typeEncode));
            }

            // A Nullable flag wraps the decoded type, so a Nullable flag with the int code gives
            // int?.
            switch (isNull)
            {
                case NullableFlag.NotNullable:
                    return type;
                case NullableFlag.Nullable:
                    {
                        Type typeType = typeof(Nullable<>);
                        Type[] genericArguments = new Type[1];
                        genericArguments[0] = type;

                        return typeType.MakeGenericType(genericArguments);
                    }
                default:
                    throw new SerializerException(string.Format("cannot determine nullable type {0}", typeEncode));
            }
        }
        private static void writePrimitive(BinaryWriter writer, object item, Type type)
        {
            // Fixed-size values use BinaryWriter's little-endian encodings, and strings and Uri
            // text are length-prefixed. DateTime and TimeSpan are written as Int64 ticks only, so
            // a DateTime reads back with DateTimeKind.Unspecified.
            if (type == typeof(bool))
            {
                writer.Write((bool)item);
            }
            else if (type == typeof(byte))
            {
                writer.Write((byte)item);
            }
            else if (type == typeof(char))
            {
                writer.Write((char)item);
            }
            else if (type == typeof(decimal))
            {
                // GetBits returns four ints: the low, middle and high parts of the 96-bit integer,
                // then a flags word holding the scale in bits 16 to 23 and the sign in bit 31. For
                // example, 1.5m is {15, 0, 0, 0x10000}.
                int[] decimalArray = decimal.GetBits((decimal)item);

                foreach (int part in decimalArray)
                {
                    writer.Write(part);
                }
            }
            else if (type == typeof(double))
            {
                writer.Write((double)item);
            }
            else if (type == typeof(float))
            {
                writer.Write((float)item);
            }
            else if (type == typeof(int))
            {
                writer.Write((int)item);
            }
            else if (type == typeof(long))
            {
                writer.Write((long)item);
            }
            else if (type == typeof(sbyte))
            {
                writer.Write((sbyte)item);
            }
            else if (type == typeof(short))
            {
                writer.Write((short)item);
            }
            else if (type == typeof(string))
            {
                writer.Write((string)item);
            }
            else if (type == typeof(uint))
            {
                writer.Write((uint)item);
            }
            else if (type == typeof(ulong))
            {
                writer.Write((ulong)item);
            }
            else if (type == typeof(ushort))
            {
                writer.Write((ushort)item);
            }
            else if (type == typeof(DateTime))
            {
                writer.Write(((DateTime)item).Ticks);
            }
            else if (type == typeof(TimeSpan))
            {
                writer.Write(((TimeSpan)item).Ticks);
            }
            else if (type == typeof(Guid))
            {
                // Writes the 16 bytes from ToByteArray, which readPrimitive reads back with the
                // Guid(byte[]) constructor.
                writer.Write(((Guid)item).ToByteArray());
            }
            else if (type == typeof(Uri))
            {
                writer.Write(((Uri)item).OriginalString);
            }
            else if (type.IsEnum)
            {
                // Enums are written as Int32 whatever their underlying type.
                writer.Write(Convert.ToInt32(item));
            }
            else
            {
                throw new SerializerException(string.Format("Could not write the binary type of this type {0}", item.GetType()));
            }
        }
        private static object readPrimitive(BinaryReader reader, Type type)
        {
            // Expects the unwrapped type and reads exactly what writePrimitive wrote for it; enum
            // values arrive here as int.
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
                int[] intData = new int[4];

                for (int i = 0; i < 4; i++)
                {
                    intData[i] = reader.ReadInt32();
                }

                // For 1.5m the flags word 0x10000 gives sign bit 0 and scale (0x10000 >> 16) &
                // 0xFF = 1, so new decimal(15, 0, 0, false, 1) is 1.5.
                bool isNegative = (intData[3] >> 31 & 0x1) == 0x1;
                byte decimalPlaces = (byte)((intData[3] >> 16) & 0xFF);

                return new decimal(intData[0], intData[1], intData[2], isNegative, decimalPlaces);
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
            if (type == typeof(long))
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
            if (type == typeof(uint))
            {
                return reader.ReadUInt32();
            }
            if (type == typeof(ulong))
            {
                return reader.ReadUInt64();
            }
            if (type == typeof(ushort))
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
                // RelativeOrAbsolute accepts both relative and absolute text, as written from
                // OriginalString.
                return new Uri(reader.ReadString(), UriKind.RelativeOrAbsolute);
            }
            throw new SerializerException(string.Format("Could not read binary type {0}", type));
        }
        private static Dictionary<string, FieldInfo> getFields(Type type)
        {
            // Builds a name-keyed list of the type's public instance fields, minus those excluded
            // by ignoreAttribute, and caches it under a lock. Names travel with the values, so the
            // reader matches members by name and does not depend on this dictionary's order.
            lock (m_fieldsForType)
            {
                if (m_fieldsForType.ContainsKey(type))
                {
                    return m_fieldsForType[type];
                }

                FieldInfo[] allFields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.SetField);
                IEnumerable<FieldInfo> filteredFields = allFields.Where(info => !ignoreAttribute(type, info));

                Dictionary<string, FieldInfo> fields = filteredFields.ToDictionary<FieldInfo, string>(objFieldInfo);
                m_fieldsForType[type] = fields;

                return fields;
            }
        }
        private static bool ignoreAttribute(Type type, MemberInfo info)
        {
            // Entries are looked up only under this exact type, not its base types. Since
            // getFields and getProperties cache their results, IgnoreProperties entries added
            // after a type's first use do not affect it.
            if (IgnoreProperties.ContainsKey(type))
            {
                if (IgnoreProperties[type].Contains(info.Name))
                {
                    return true;
                }
            }

            string attributeText = getAttributeText(info);

            // Attribute type names are compared case-sensitively against "ignore" and
            // "ScriptIgnore".
            if (attributeText.Contains("ignore") || attributeText.Contains("ScriptIgnore"))
            {
                return true;
            }

            return false;
        }
        private static string getAttributeText(MemberInfo info)
        {
            string text = string.Empty;

            if (info != null)
            {
                // Inherited attributes are included. The result is every attribute's type name run
                // together, or an empty string when there are none.
                object[] attributes = info.GetCustomAttributes(true);

                if (attributes != null)
                {
                    for (int i = 0; i < attributes.Length; i++)
                    {
                        Attribute attribute = (Attribute)attributes[i];

                        Type attributeType = attribute.GetType();
                        text = text + attributeType.Name;
                    }
                }
            }

            return text;
        }
        private static Dictionary<string, PropertyInfo> getProperties(Type type)
        {
            lock (m_propertiesForType)
            {
                if (m_propertiesForType.ContainsKey(type))
                {
                    return m_propertiesForType[type];
                }

                PropertyInfo[] allProperties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                // Only properties with a public setter are kept, so read-only properties are
                // neither written nor read.
                IEnumerable<PropertyInfo> filteredProperties = allProperties.Where(info => info.GetSetMethod() != null && !ignoreAttribute(type, info));

                Dictionary<string, PropertyInfo> properties = filteredProperties.ToDictionary<PropertyInfo, string>(objPropertyInfo);
                m_propertiesForType[type] = properties;

                return properties;
            }
        }
        private static FieldInfo getFieldInfo(Type type, string fieldName)
        {
            Dictionary<string, FieldInfo> fields = getFields(type);

            // Returns null for names outside the filtered set, whether unknown to the type or
            // ignored; loadfields then skips their values.
            if (fields.ContainsKey(fieldName) == false)
            {
                return null;
            }

            return fields[fieldName];
        }
        private static PropertyInfo getPropertyOrNull(Type type, string fieldName)
        {
            Dictionary<string, PropertyInfo> properties = getProperties(type);

            // Same as getFieldInfo: a missing or ignored property returns null.
            if (properties.ContainsKey(fieldName) == false)
            {
                return null;
            }

            return properties[fieldName];
        }
        /// <summary>
        /// Convert between two types
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <param name="valueType">The current type of the value</param>
        /// <param name="conversionType">The type to convert to</param>
        public static object ChangeType(object value, Type valueType, Type conversionType)
        {
            // A null value stays null for a Nullable target; otherwise the target is unwrapped,
            // because Convert.ChangeType cannot produce a Nullable type.
            if (isNullableType(conversionType))
            {
                if (value == null)
                {
                    return null;
                }

                conversionType = Nullable.GetUnderlyingType(conversionType);
            }

            Type nullableValueType;

            // A Nullable source can convert only to string or, from int?, to an enum; anything
            // else is rejected at once. For example, int? holding 3 and aimed at an enum? unwraps
            // both sides and reaches Enum.ToObject.
            if (isNullableType(valueType))
            {
                nullableValueType = Nullable.GetUnderlyingType(valueType);

                if (conversionType == typeof(string) || (nullableValueType == typeof(int) && conversionType.IsEnum))
                {
                    valueType = nullableValueType;
                }
                else
                {
                    throwConversionError(valueType, conversionType, value);
                }
            }

            // A char becomes its numeric code first, so 'A' is 65 before it is converted to, for
            // example, int.
            if (valueType == typeof(char) && conversionType != typeof(string))
            {
                value = Convert.ToUInt16(value);
            }

            // Conversions from a numeric primitive to char are refused.
            if (valueType.IsPrimitive && conversionType == typeof(char) && valueType != conversionType)
            {
                throwConversionError(valueType, conversionType, value);
            }

            object convertedType = null;

            try
            {
                if (valueType == typeof(int) && conversionType.IsEnum)
                {
                    convertedType = Enum.ToObject(conversionType, value);
                }
                else
                {
                    // Uses the current culture when parsing or formatting strings.
                    convertedType = Convert.ChangeType(value, conversionType, CultureInfo.CurrentCulture);
                }

                // Convert.ChangeType maps a double too large for float to infinity instead of
                // failing: 1e39 becomes +Infinity and is rejected here.
                if (conversionType == typeof(float) && float.IsInfinity((float)convertedType))
                {
                    throwConversionError(valueType, conversionType, value);
                }
            }
            catch
            {
                // Any failure, including the error thrown by the infinity check above, ends in the
                // same InvalidCastException.
                throwConversionError(valueType, conversionType, value);
            }

            return convertedType;
        }
        private static void throwConversionError(Type SourceType, Type TargetType, object dataValue)
        {
            // Always throws. The message shows the value's ToString, "<NULL>" for null, or an
            // empty string if ToString itself throws.
            string dataString = string.Empty;
            try
            {
                string anonString;

                if (dataValue != null)
                {
                    anonString = dataValue.ToString();
                }
                else
                {
                    anonString = "<NULL>";
                }

                dataString = anonString;
            }
            catch (Exception)
            {
            }

            throw new InvalidCastException(string.Format("Cannot convert type {0} to type {1} for value {2}", SourceType, TargetType, dataString));
        }
        private static Type findTypeInCurrentAssembly(Assembly currentAssembly, string typeName)
        {
            lock (m_cachedTypeLookups)
            {
                if (m_cachedTypeLookups.ContainsKey(typeName))
                {
                    return m_cachedTypeLookups[typeName];
                }

                // Takes the first type whose simple Name equals typeName; only hits are cached.
                Type type = currentAssembly.GetTypes().FirstOrDefault(candidate => candidate.Name == typeName);

                if (type != null)
                {
                    m_cachedTypeLookups.Add(typeName, type);
                    return type;
                }

                return null;
            }
        }
        private static object createObjectFromTypeAndLength(Type type, int length)
        {
            // Prefers an (int) constructor, passing length as capacity, then a parameterless one.
            // Returns null when the type has neither.
            ConstructorInfo info = type.GetConstructor(new Type[1] { typeof(int) });
            if (info == null)
            {
                info = type.GetConstructor(Type.EmptyTypes);

                if (info != null)
                {
                    return info.Invoke(null);
                }
            }
            else
            {
                return info.Invoke(new object[] { length });
            }

            return null;
        }
        private static string objFieldInfo(FieldInfo info)
        {
            // Key selector for ToDictionary: fields are keyed by their exact, case-sensitive name,
            // which is also the name written to the stream.
            return info.Name;
        }
        private static string objPropertyInfo(PropertyInfo info)
        {
            return info.Name;
        }

        #endregion
    }
}
