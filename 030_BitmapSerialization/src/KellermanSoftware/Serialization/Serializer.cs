/*
 * Converts an object graph to a compact byte array and back, using reflection over public fields
 * and public properties that have a public setter. Serialization walks the graph breadth-first
 * through a queue of typed values. Each value writes a type header, a null-or-default marker and
 * then its payload, while containers and objects enqueue their children to be written later.
 * Deserialization replays that order with a queue of pending members and records each object or
 * container it creates in a list of slots that point back to their parent. An object seen again is
 * written as an index into a reference list, which both directions fill in the same order. Member
 * lookups and resolved type names are kept in static caches shared by every instance.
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
using BitmapSerialization;
namespace KellermanSoftware.Serialization
{
    /// <summary>
    /// Each instance owns one set of queues and lists, and each public Serialize or Deserialize
    /// call clears and refills them. The member caches, the type caches and the assembly used for
    /// the short-name type search are static and shared by all instances.
    /// </summary>
    public class Serializer
    {
        /// <summary>
        /// Maps an exact type to the names of members to leave out, applied to fields and
        /// properties alike. Filtered member lists are cached the first time a type is looked up,
        /// so entries added afterwards have no effect on that type. Entries keyed by a base type
        /// are not consulted for derived types.
        /// </summary>
        public static Dictionary<Type, List<String>> IgnoreProperties = new Dictionary<Type, List<String>>();
        /// <summary>
        /// Every constructor call overwrites this with its calling assembly, so the most recently
        /// constructed instance decides where FindType searches for every instance.
        /// </summary>
        private static Assembly _currentAssembly;
        /// <summary>
        /// Filtered public instance fields per type, keyed by field name; writer and reader use the
        /// same map, so a name written on one side is looked up in the same set on the other.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<String, FieldInfo>> FieldInfoCache = new Dictionary<Type, Dictionary<String, FieldInfo>>();
        /// <summary>
        /// Public instance properties with a public setter per type, minus ignored ones, keyed by
        /// property name.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<String, PropertyInfo>> PropertyInfoCache = new Dictionary<Type, Dictionary<String, PropertyInfo>>();
        /// <summary>
        /// Maps a type name read from the stream to its resolved Type, so each name goes through
        /// the lookup fallbacks only once.
        /// </summary>
        private static readonly Dictionary<String, Type> TypeCache = new Dictionary<String, Type>();
        /// <summary>
        /// Results of the short-name search in the captured assembly, keyed by the name searched
        /// for.
        /// </summary>
        private static readonly Dictionary<String, Type> TypeCacheNames = new Dictionary<string, Type>();
        /// <summary>
        /// Matches a run of non-digits together with the digits that follow it; replacing each
        /// match with the first group drops every digit run that comes after a non-digit, e.g.
        /// "A1.B22" becomes "A.B", while digits at the very start stay.
        /// </summary>
        private static Regex re = new Regex(@"([^\d]+)(\d*)");
        /// <summary>
        /// Shared state for one call: the serialization queue, the pending-member queue, the
        /// reference list and the list of object slots.
        /// </summary>
        private readonly PendingMember.SerializationState _serializerInternal = new PendingMember.SerializationState();
        public Serializer()
        {
            // GetCallingAssembly gives the assembly of the code that created this instance.
            _currentAssembly = Assembly.GetCallingAssembly();
            Init();
        }
        private void Init()
        {
            // Init only allocates the collections; each public call clears them before use.
            _serializerInternal.SerializationQueue = new Queue<TypedValue>();
            _serializerInternal.DeserializationQueue = new Queue<PendingMember>();
            _serializerInternal.ObjectReferences = new List<Object>();
            _serializerInternal.DeserializedObjects = new List<ObjectSlot>();
        }
        /// <summary>
        /// Uses the static type T as the declared type, so a null value still gets a type header;
        /// declared type object is swapped for the runtime type inside the private Serialize.
        /// </summary>
        public byte[] Serialize<T>(T objectToSerialize)
        {
            return Serialize(objectToSerialize, typeof(T));
        }
        /// <summary>
        /// Clears the reference list so back-reference indexes start at zero, seeds the queue with
        /// the root and dequeues until empty. Each dequeued value may enqueue its children, so the
        /// stream is laid out breadth-first: an object's member names come before any of its member
        /// values, and those values come after everything that was already queued.
        /// </summary>
        public byte[] Serialize(object objectToSerialize, Type typeOfTheObject)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var binaryWriter = new BinaryWriter(memoryStream))
                {
                    _serializerInternal.ObjectReferences.Clear();
                    _serializerInternal.SerializationQueue.Clear();
                    _serializerInternal.SerializationQueue.Enqueue(new TypedValue(objectToSerialize, typeOfTheObject));
                    while (_serializerInternal.SerializationQueue.Count > 0)
                        Serialize(binaryWriter, _serializerInternal.SerializationQueue.Dequeue());
                    // The array is taken before the streams are disposed by the using blocks.
                    return memoryStream.ToArray();
                }
            }
        }
        /// <summary>
        /// The result is cast to T; a null root comes back as null.
        /// </summary>
        public T Deserialize<T>(byte[] serializedBytes)
        {
            return (T)Deserialize(serializedBytes, typeof(T));
        }
        /// <summary>
        /// Mirrors the public Serialize: the stream must have been written with a matching type so
        /// that the queue order on both sides lines up.
        /// </summary>
        public object Deserialize(byte[] serializedBytes, Type typeOfTheObject)
        {
            using (var memoryStream = new MemoryStream(serializedBytes))
            {
                using (var binaryReader = new BinaryReader(memoryStream))
                {
                    _serializerInternal.ObjectReferences.Clear();
                    _serializerInternal.DeserializedObjects.Clear();
                    _serializerInternal.DeserializationQueue.Clear();
                    // Slot 0 holds the root and starts as the type's default value; its parent
                    // index of -1 is never read because the final loop stops before slot 0.
                    _serializerInternal.DeserializedObjects.Add(new ObjectSlot(GetDefaultValue(typeOfTheObject), -1, null, null, null));
                    // The first pending member points at slot 0 with no field, property or index,
                    // which the handlers treat as an assignment to the root.
                    _serializerInternal.DeserializationQueue.Enqueue(new PendingMember(0, typeOfTheObject, null, null, null));
                    while (_serializerInternal.DeserializationQueue.Count > 0)
                    {
                        try
                        {
                            // A stream that ends early surfaces as BytesCorruptedException rather
                            // than the reader's end-of-stream error.
                            Deserialize(binaryReader, _serializerInternal.DeserializationQueue.Dequeue());
                        }
                        catch (EndOfStreamException)
                        {
                            throw new BytesCorruptedException();
                        }
                    }
                    // Slots after the root hold objects and containers that were created but not
                    // yet stored in their parents. A child slot is always appended after its
                    // parent slot, so walking backward stores each one only after its own members
                    // have been filled; for structs, which are copied when assigned, storing them
                    // earlier would lose the later member writes.
                    for (int q = _serializerInternal.DeserializedObjects.Count - 1; q > 0; q--)
                    {
                        var deserializedObject = _serializerInternal.DeserializedObjects[q];
                        // Arrays, lists and dictionaries are held in an ObjectWrapper while their
                        // elements arrive; GetValue gives the value to store in the parent.
                        if (deserializedObject.GetCurrentValue() is ObjectWrapper)
                        {
                            var value = ((ObjectWrapper)deserializedObject.GetCurrentValue()).GetValue();
                            if (deserializedObject.GetField() != null)
                                deserializedObject.GetField().SetValue(_serializerInternal.DeserializedObjects[deserializedObject.GetParentObjectIndex()].GetCurrentValue(), value);
                            else if (deserializedObject.GetProperty() != null)
                                deserializedObject.GetProperty().SetValue(_serializerInternal.DeserializedObjects[deserializedObject.GetParentObjectIndex()].GetCurrentValue(), value, null);
                            else if (deserializedObject.GetParentObjectIndex() == 0)
                                _serializerInternal.DeserializedObjects[0].SetValue(value);
                            else
                                if (deserializedObject.GetArrayIndex() != null)
                                    ((ObjectWrapper)_serializerInternal.DeserializedObjects[deserializedObject.GetParentObjectIndex()].GetCurrentValue()).SetValue(deserializedObject.GetArrayIndex().Value, value);
                        }
                        else
                        {
                            // Plain objects go into their parent's field, property or container
                            // index; a plain root object needs nothing here because
                            // DeserializeCustomObject stores it in slot 0 directly.
                            if (deserializedObject.GetField() != null)
                                deserializedObject.GetField().SetValue(_serializerInternal.DeserializedObjects[deserializedObject.GetParentObjectIndex()].GetCurrentValue(), deserializedObject.GetCurrentValue());
                            else if (deserializedObject.GetProperty() != null)
                                deserializedObject.GetProperty().SetValue(_serializerInternal.DeserializedObjects[deserializedObject.GetParentObjectIndex()].GetCurrentValue(), deserializedObject.GetCurrentValue(), null);
                            else
                                if (deserializedObject.GetArrayIndex() != null)
                                    ((ObjectWrapper)_serializerInternal.DeserializedObjects[deserializedObject.GetParentObjectIndex()].GetCurrentValue()).SetValue(deserializedObject.GetArrayIndex().Value, deserializedObject.GetCurrentValue());
                        }
                    }
                    // Slot 0 holds the finished root, or the type's default when the stream
                    // recorded a null or default value.
                    return _serializerInternal.DeserializedObjects[0].GetCurrentValue();
                }
            }
        }
        /// <summary>
        /// Writes one value: the type header, a byte 0 for null or the type's default value and 1
        /// otherwise, and then the payload. A value declared as object takes its runtime type first
        /// so the header records what it actually is; a null object stays typed as object.
        /// </summary>
        private void Serialize(BinaryWriter binaryWriter, TypedValue serializationInfo)
        {
            if (serializationInfo.GetValue() != null && serializationInfo.GetValueType() == typeof(Object))
                serializationInfo = new TypedValue(serializationInfo.GetValue(), serializationInfo.GetValue().GetType());
            // A Nullable<T> writes the nullable flag with T's tag, and its payload is written as
            // T.
            var isNullableType = IsNullableType(serializationInfo.GetValueType());
            var actualType = isNullableType ? Nullable.GetUnderlyingType(serializationInfo.GetValueType()) : serializationInfo
                                                                                                                 .GetValueType();
            WriteTypeInfo(binaryWriter, isNullableType, serializationInfo.GetValueType());
            // Default values carry no payload, e.g. int 0, false, Guid.Empty or a null reference;
            // the reader restores GetDefaultValue for them, so they come back with the same value.
            if (IsNullOrDefaultValue(serializationInfo.GetValue(), serializationInfo.GetValueType()))
            {
                binaryWriter.Write((byte)0);
                return;
            }
            binaryWriter.Write((byte)1);
            // The order of tests matters: BitArray and WriteableBitmap are matched on the runtime
            // value before the collection tests, and Array is tested before IList because arrays
            // implement IList.
            if (IsBuiltInPrimitiveType(actualType))
                SerializeBuiltInPrimitivesType(binaryWriter, serializationInfo.GetValue(), actualType);
            else if (serializationInfo.GetValue() is WriteableBitmap)
                BitmapSerializer.WriteBitmap(binaryWriter, (WriteableBitmap)serializationInfo.GetValue());
            else if (serializationInfo.GetValue() is BitArray)
                SerializeBitArray(binaryWriter, (BitArray)serializationInfo.GetValue());
            else if (typeof(Array).IsAssignableFrom(serializationInfo.GetValueType()))
                SerializeArray(binaryWriter, (Array)serializationInfo.GetValue());
            else if (typeof(IList).IsAssignableFrom(serializationInfo.GetValueType()))
                SerializeList(binaryWriter, (IList)serializationInfo.GetValue());
            else if (typeof(IDictionary).IsAssignableFrom(serializationInfo.GetValueType()))
                SerializeDictionary(binaryWriter, (IDictionary)serializationInfo.GetValue());
            else
                SerializeCustomObject(binaryWriter, serializationInfo.GetValue(), actualType);
        }
        /// <summary>
        /// Reads one value and dispatches on the type recorded in the stream rather than the
        /// declared one. A null pending member means the value's member does not exist on the
        /// target type; the handlers then read and discard its bytes and those of everything nested
        /// in it, so the stream stays in step.
        /// </summary>
        private void Deserialize(BinaryReader binaryReader, PendingMember deserializationInfo)
        {
            var currentDeserializationType = ReadTypeInfo(binaryReader);
            // An interface-typed member only accepts a recorded type that implements that
            // interface.
            if (deserializationInfo != null && deserializationInfo.GetTypeOfObject().IsInterface && !deserializationInfo.GetTypeOfObject().IsAssignableFrom(currentDeserializationType))
                throw new SerializerException(string.Format("Mismatch in types. Variable type is {0} and serialized object is {1}", deserializationInfo.GetTypeOfObject(), currentDeserializationType));
            // For object- or interface-typed members the recorded type replaces the declared one,
            // so later steps create and convert to the concrete type.
            if (deserializationInfo != null && (deserializationInfo.GetTypeOfObject() == typeof(Object) || deserializationInfo.GetTypeOfObject().IsInterface))
                deserializationInfo.SetType(currentDeserializationType);
            // The marker byte Serialize wrote after the header: null/default or a present value.
            var objectTypeByte = (ValueKind)binaryReader.ReadByte();
            // Arrays are checked before IList for the same reason as in Serialize, since array
            // types also implement IList.
            if (IsBuiltInPrimitiveType(currentDeserializationType))
                DeserializeBuiltInPrimitiveType(binaryReader, deserializationInfo, currentDeserializationType, objectTypeByte);
            else if (currentDeserializationType == typeof(BitArray))
                DeserializeBitArray(binaryReader, deserializationInfo, currentDeserializationType, objectTypeByte);
            else if (currentDeserializationType == typeof(WriteableBitmap))
                DeserializeWriteableBitmap(binaryReader, deserializationInfo, currentDeserializationType, objectTypeByte);
            else if (currentDeserializationType.IsArray)
                DeserializeArray(binaryReader, deserializationInfo, currentDeserializationType, objectTypeByte);
            else if (typeof(IList).IsAssignableFrom(currentDeserializationType))
                DeserializeList(binaryReader, deserializationInfo, currentDeserializationType, objectTypeByte);
            else if (typeof(IDictionary).IsAssignableFrom(currentDeserializationType))
                DeserializeDictionary(binaryReader, deserializationInfo, currentDeserializationType, objectTypeByte);
            else
            {
                try
                {
                    // Activator.CreateInstance throws MissingMethodException when a type has no
                    // public parameterless constructor; it is rethrown with the type's name added.
                    DeserializeCustomObject(binaryReader, deserializationInfo, currentDeserializationType, objectTypeByte);
                }
                catch (MissingMethodException missingEx)
                {
                    var message = string.Format("We were unable to create an instance of type {0}. Does default constructor exist? Is this type or constructor public?", currentDeserializationType.FullName);
                    throw new MissingMethodException(message, missingEx);
                }
            }
        }
        private void DeserializeWriteableBitmap(BinaryReader binaryReader, PendingMember deserializationInfo, Type type, ValueKind result)
        {
            // A null marker stores null without reading anything; otherwise the payload layout
            // belongs to BitmapSerializer.
            if (result == ValueKind.Null)
            {
                SetCurrentValue(deserializationInfo, null, type);
                return;
            }
            SetCurrentValue(deserializationInfo, BitmapSerializer.ReadBitmap(binaryReader), typeof(WriteableBitmap));
        }
        /// <summary>
        /// Writes the bit count as Int32 and then one Boolean byte per bit; e.g. 10 bits take 4 +
        /// 10 bytes.
        /// </summary>
        private void SerializeBitArray(BinaryWriter binaryWriter, BitArray array)
        {
            binaryWriter.Write(array.Length);
            var byteArray = new bool[array.Length];
            array.CopyTo(byteArray, 0);
            foreach (var bit in byteArray)
                binaryWriter.Write(bit);
        }
        /// <summary>
        /// Writes the rank and each dimension length, e.g. int[2,3] writes 2, then 2 and 3, and
        /// then enqueues six elements in the order Array enumeration gives them, with the last
        /// index varying fastest.
        /// </summary>
        private void SerializeArray(BinaryWriter binaryWriter, Array array)
        {
            var arrayRank = array.Rank;
            binaryWriter.Write(arrayRank);
            for (var q = 0; q < arrayRank; q++)
                binaryWriter.Write(array.GetLength(q));
            var elementType = array.GetType().GetElementType();
            // One-dimensional byte arrays are written as raw bytes with no per-element headers;
            // DeserializeArray has the matching shortcut.
            if (elementType == typeof(Byte) && arrayRank == 1)
            {
                binaryWriter.Write((Byte[])array, 0, array.Length);
                return;
            }

            // Each element is queued with the array's element type, so elements of an object[]
            // record their own runtime types.
            foreach (var element in array)
                _serializerInternal.SerializationQueue.Enqueue(new TypedValue(element, elementType));
        }
        /// <summary>
        /// Reads the count and then one Boolean per bit, mirroring SerializeBitArray.
        /// </summary>
        private void DeserializeBitArray(BinaryReader binaryReader, PendingMember deserializationInfo, Type type, ValueKind result)
        {
            if (result == ValueKind.Null)
            {
                SetCurrentValue(deserializationInfo, null, type);
                return;
            }
            var length = binaryReader.ReadInt32();
            var bitArray = new bool[length];
            for (int q = 0; q < length; q++)
                bitArray[q] = binaryReader.ReadBoolean();
            SetCurrentValue(deserializationInfo, new BitArray(bitArray), typeof(BitArray));
        }
        /// <summary>
        /// Rebuilds an array from its rank and lengths and queues its elements for later reads.
        /// </summary>
        private void DeserializeArray(BinaryReader binaryReader, PendingMember deserializationInfo, Type type, ValueKind result)
        {
            if (result == ValueKind.Null)
            {
                SetCurrentValue(deserializationInfo, null, type);
                return;
            }
            int q;
            var rank = binaryReader.ReadInt32();
            var lengths = new int[rank];
            // The product of all lengths is the number of element values that follow, e.g. lengths
            // 2 and 3 give 6 pending elements with indexes 0 to 5; a zero length gives none.
            var lengthOfFlattenedArray = 0;
            for (q = 0; q < rank; q++)
            {
                lengths[q] = binaryReader.ReadInt32();
                if (q == 0)
                    lengthOfFlattenedArray = lengths[q];
                else
                    lengthOfFlattenedArray *= lengths[q];
            }
            var elementType = type.GetElementType();
            // Raw byte payload is read in one call and stored directly, with no slot of its own.
            if (elementType == typeof(Byte) && rank == 1)
            {
                var bytes = binaryReader.ReadBytes(lengthOfFlattenedArray);
                SetCurrentValue(deserializationInfo, bytes, typeof(byte[]));
                return;
            }
            // The new array gets its own slot that remembers where it belongs in its parent; the
            // final loop in Deserialize stores it there once its elements are in place.
            if (deserializationInfo != null)
            {
                _serializerInternal.DeserializedObjects.Add(new ObjectSlot(
                    new ObjectWrapper(
                        ContainerKind.Array,
                        Array.CreateInstance(elementType, lengths)),
                    deserializationInfo.GetParentObjectIndex(), deserializationInfo.GetField(), deserializationInfo.GetProperty(),
                    deserializationInfo.GetArrayIndex()));
            }
            // Each element points at the slot just added and carries its flattened index; when
            // skipping, null entries keep the queue in step with the stream.
            for (q = 0; q < lengthOfFlattenedArray; q++)
                _serializerInternal.DeserializationQueue.Enqueue(deserializationInfo == null ? null : new PendingMember(_serializerInternal.DeserializedObjects.Count - 1, elementType, null, null, q));
        }
        /// <summary>
        /// Writes the count and queues each element with the list's generic argument, or with
        /// object for non-generic lists so each element records its runtime type.
        /// </summary>
        private void SerializeList(BinaryWriter binaryWriter, IList list)
        {
            var count = list.Count;
            binaryWriter.Write(count);
            var type = list.GetType();
            // A list whose base type's full name contains "Collection", e.g. a class derived from
            // Collection<Foo>, takes its element type from that base, since the derived class may
            // have no generic arguments of its own.
            if (type.BaseType != null && type.BaseType.FullName.Contains("Collection"))
                type = type.BaseType;
            var listObjectType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(Object);
            for (var q = 0; q < count; q++)
                _serializerInternal.SerializationQueue.Enqueue(new TypedValue(list[q], listObjectType));
        }
        /// <summary>
        /// Mirrors SerializeList: reads the count, wraps a new list in its own slot and queues one
        /// pending element per entry.
        /// </summary>
        private void DeserializeList(BinaryReader binaryReader, PendingMember deserializationInfo, Type type, ValueKind result)
        {
            if (result == ValueKind.Null)
            {
                SetCurrentValue(deserializationInfo, null, type);
                return;
            }
            var count = binaryReader.ReadInt32();
            var creatingType = type;
            if (type.BaseType != null && type.BaseType.FullName.Contains("Collection"))
                creatingType = type.BaseType;
            var listObjectType = creatingType.IsGenericType ? creatingType.GetGenericArguments()[0] : typeof(Object);
            if (deserializationInfo != null)
            {
                // CreateObject passes the count to an Int32 constructor when there is one, which
                // for List<T> sets its capacity; when no usable public constructor exists no slot
                // is added.
                var obj = CreateObject(type, count);
                if (obj != null)
                    _serializerInternal.DeserializedObjects.Add(
                        new ObjectSlot(
                            new ObjectWrapper(ContainerKind.List, obj),
                            deserializationInfo.GetParentObjectIndex(), deserializationInfo.GetField(), deserializationInfo.GetProperty(),
                            deserializationInfo.GetArrayIndex()));
            }
            // Elements take indexes 0 to count - 1 and point at the last slot in the list.
            for (var q = 0; q < count; q++)
                _serializerInternal.DeserializationQueue.Enqueue(deserializationInfo == null ? null :
                    new PendingMember(_serializerInternal.DeserializedObjects.Count - 1, listObjectType, null, null, q));
        }
        /// <summary>
        /// Writes the pair count and queues each key followed by its value, using the generic
        /// arguments, taken from a base type whose full name contains "Dictionary" when there is
        /// one, or object otherwise.
        /// </summary>
        private void SerializeDictionary(BinaryWriter binaryWriter, IDictionary dic)
        {
            var count = dic.Count;
            binaryWriter.Write(count);
            var type = dic.GetType();
            if (type.BaseType != null && type.BaseType.FullName.Contains("Dictionary"))
                type = type.BaseType;
            var dicKeyType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(Object);
            var dicValueType = type.IsGenericType ? type.GetGenericArguments()[1] : typeof(Object);
            foreach (DictionaryEntry keyValuePair in dic)
            {
                _serializerInternal.SerializationQueue.Enqueue(new TypedValue(keyValuePair.Key, dicKeyType));
                _serializerInternal.SerializationQueue.Enqueue(new TypedValue(keyValuePair.Value, dicValueType));
            }
        }
        /// <summary>
        /// Mirrors SerializeDictionary: reads the pair count, wraps a new dictionary in its own
        /// slot and queues two pending entries per pair.
        /// </summary>
        private void DeserializeDictionary(BinaryReader binaryReader, PendingMember deserializationInfo, Type type, ValueKind result)
        {
            if (result == ValueKind.Null)
            {
                SetCurrentValue(deserializationInfo, null, type);
                return;
            }
            var count = binaryReader.ReadInt32();
            object obj;
            if (deserializationInfo != null)
            {
                // The dictionary is created from the recorded type before the base-type step
                // below, which only changes where the key and value types come from.
                obj = CreateObject(type, count);
                if (obj != null)
                    _serializerInternal.DeserializedObjects.Add(
                        new ObjectSlot(new ObjectWrapper(ContainerKind.Dictionary, obj),
                                       deserializationInfo.GetParentObjectIndex(),
                                       deserializationInfo.GetField(), deserializationInfo.GetProperty(),
                                       deserializationInfo.GetArrayIndex()));
            }
            if (type.BaseType != null && type.BaseType.FullName.Contains("Dictionary"))
                type = type.BaseType;
            var dicKeyType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(Object);
            var dicValueType = type.IsGenericType ? type.GetGenericArguments()[1] : typeof(Object);
            // Keys get even indexes and values odd ones: pair k uses 2k and 2k + 1, matching the
            // key-then-value order the writer queued them in.
            var indexCount = 0;
            for (var q = 0; q < count; q++)
            {
                _serializerInternal.DeserializationQueue.Enqueue(deserializationInfo == null ? null : new PendingMember(_serializerInternal.DeserializedObjects.Count - 1, dicKeyType, null, null, indexCount++));
                _serializerInternal.DeserializationQueue.Enqueue(deserializationInfo == null ? null : new PendingMember(_serializerInternal.DeserializedObjects.Count - 1, dicValueType, null, null, indexCount++));
            }
        }
        /// <summary>
        /// Looks the object up in the reference list with IndexOf, which uses Equals, so an object
        /// equal to one already written is sent as byte 0 plus its Int32 index instead of its
        /// members. A new object writes byte 1, joins the list, and then writes a UInt16 field
        /// count with the field names and a UInt16 property count with the property names.
        /// </summary>
        private void SerializeCustomObject(BinaryWriter binaryWriter, object customObject, Type type)
        {
            var index = _serializerInternal.ObjectReferences.IndexOf(customObject);
            if (index == -1)
            {
                binaryWriter.Write((byte)1);
                _serializerInternal.ObjectReferences.Add(customObject);
                var fields = GetCachedFieldInfo(type);
                binaryWriter.Write((UInt16)fields.Count);
                foreach (var fieldInfo in fields)
                {
                    // Queuing writes nothing yet, so all member names of this object reach the
                    // stream before any of its member values, in the same order as the values will
                    // follow.
                    _serializerInternal.SerializationQueue.Enqueue(new TypedValue(fieldInfo.Value.GetValue(customObject), fieldInfo.Value.FieldType));
                    binaryWriter.Write(fieldInfo.Key);
                }
                var properties = GetCachedPropertiesInfo(type);
                binaryWriter.Write((UInt16)properties.Count);
                foreach (var propertyInfo in properties)
                {
                    _serializerInternal.SerializationQueue.Enqueue(new TypedValue(propertyInfo.Value.GetValue(customObject, null), propertyInfo.Value.PropertyType));
                    binaryWriter.Write(propertyInfo.Key);
                }
            }
            else
            {
                binaryWriter.Write((byte)0);
                binaryWriter.Write(index);
            }
        }
        /// <summary>
        /// A null marker yields the type's default value; a present marker reads the payload as T
        /// for Nullable&lt;T&gt;, and any other marker byte is rejected.
        /// </summary>
        private void DeserializeBuiltInPrimitiveType(BinaryReader binaryReader, PendingMember deserializationInfo, Type type, ValueKind result)
        {
            object customObject;
            switch (result)
            {
                case ValueKind.Null:
                    customObject = GetDefaultValue(type);
                    break;
                case ValueKind.Object:
                    var actualType = IsNullableType(type) ? Nullable.GetUnderlyingType(type) : type;
                    customObject = ReadBuiltInPrimitiveType(binaryReader, actualType);
                    break;
                default:
                    throw new SerializerException(string.Format("Unknown value marker {0} used while deserializing", result));
            }
            SetCurrentValue(deserializationInfo, customObject, type);
        }
        /// <summary>
        /// Stores a finished value straight into its destination: a field or property of the parent
        /// slot's object, an index of the parent's container, or the parent slot itself for the
        /// root. When the recorded type differs from the member's type the value is converted
        /// first, e.g. an enum read as Int32 going into an enum field. Values being skipped are
        /// dropped.
        /// </summary>
        private void SetCurrentValue(PendingMember deserializationInfo, object customObject, Type type)
        {
            if (deserializationInfo != null)
            {
                if (type != deserializationInfo.GetTypeOfObject())
                    customObject = ChangeType(customObject, type, deserializationInfo.GetTypeOfObject());
                var parentObject = _serializerInternal.DeserializedObjects[deserializationInfo.GetParentObjectIndex()];
                if (deserializationInfo.GetField() != null)
                    deserializationInfo.GetField().SetValue(parentObject.GetCurrentValue(), customObject);
                else if (deserializationInfo.GetProperty() != null)
                    deserializationInfo.GetProperty().SetValue(parentObject.GetCurrentValue(), customObject, null);
                else if (deserializationInfo.GetArrayIndex() != null)
                    ((ObjectWrapper)parentObject.GetCurrentValue()).SetValue(deserializationInfo.GetArrayIndex().Value, customObject);
                else
                    parentObject.SetValue(customObject);
            }
        }
        /// <summary>
        /// For a present value reads the reference flag: 0 means an earlier object given by its
        /// Int32 index; otherwise a new instance is made with the member type's public
        /// parameterless constructor, given its own slot and appended to the reference list in the
        /// same order the writer added it.
        /// </summary>
        private void DeserializeCustomObject(BinaryReader binaryReader, PendingMember deserializationInfo, Type type, ValueKind result)
        {
            if (deserializationInfo != null)
            {
                var parentObject = _serializerInternal.DeserializedObjects[deserializationInfo.GetParentObjectIndex()];
                // Root case: slot 0 still holds the default of the declared type; differing types
                // are accepted only when their names match.
                if (deserializationInfo.GetParentObjectIndex() == 0 && Equals(parentObject.GetCurrentValue(), GetDefaultValue(deserializationInfo.GetTypeOfObject())))
                {
                    if (type != deserializationInfo.GetTypeOfObject() && type.Name != deserializationInfo.GetTypeOfObject().Name)
                        throw new SerializerException(string.Format("Mismatch in types. Variable type is {0} and serialized object is {1}", type, deserializationInfo.GetTypeOfObject()));
                    if (result == ValueKind.Null)
                    {
                        parentObject.SetValue(GetDefaultValue(deserializationInfo.GetTypeOfObject()));
                        return;
                    }
                    // The root's reference flag; the root is the first object the writer met, so
                    // it is new and takes reference index 0.
                    binaryReader.ReadByte();
                    var referenceObject = Activator.CreateInstance(deserializationInfo.GetTypeOfObject());
                    parentObject.SetValue(referenceObject);
                    _serializerInternal.ObjectReferences.Add(referenceObject);
                }
                // Field case; a new object is not stored in the field here, that happens in the
                // final loop of Deserialize after its members have been read.
                if (deserializationInfo.GetField() != null)
                {
                    if (result == ValueKind.Null)
                    {
                        deserializationInfo.GetField().SetValue(parentObject.GetCurrentValue(),
                                                                GetDefaultValue(deserializationInfo.GetTypeOfObject()));
                        return;
                    }
                    var referenceExists = binaryReader.ReadByte();
                    int referenceIndex;
                    if (referenceExists == 0)
                    {
                        referenceIndex = binaryReader.ReadInt32();
                        deserializationInfo.GetField().SetValue(parentObject.GetCurrentValue(),
                                                                _serializerInternal.ObjectReferences[referenceIndex]);
                        return;
                    }
                    var objectReference = Activator.CreateInstance(deserializationInfo.GetTypeOfObject());
                    _serializerInternal.DeserializedObjects.Add(
                        new ObjectSlot(objectReference, deserializationInfo.GetParentObjectIndex(),
                                       deserializationInfo.GetField(), deserializationInfo.GetProperty(), null));
                    _serializerInternal.ObjectReferences.Add(objectReference);
                }
                else if (deserializationInfo.GetProperty() != null)
                {
                    if (result == ValueKind.Null)
                    {
                        deserializationInfo.GetProperty().SetValue(parentObject.GetCurrentValue(),
                                                                   GetDefaultValue(deserializationInfo.GetTypeOfObject()), null);
                        return;
                    }
                    var referenceExists = binaryReader.ReadByte();
                    int referenceIndex;
                    if (referenceExists == 0)
                    {
                        referenceIndex = binaryReader.ReadInt32();
                        deserializationInfo.GetProperty().SetValue(parentObject.GetCurrentValue(),
                                                                   _serializerInternal.ObjectReferences[referenceIndex], null);
                        return;
                    }
                    var objectReference = Activator.CreateInstance(deserializationInfo.GetTypeOfObject());
                    _serializerInternal.DeserializedObjects.Add(
                        new ObjectSlot(objectReference, deserializationInfo.GetParentObjectIndex(),
                                       deserializationInfo.GetField(), deserializationInfo.GetProperty(), null));
                    _serializerInternal.ObjectReferences.Add(objectReference);
                }
                else if (deserializationInfo.GetArrayIndex() != null)
                {
                    if (result == ValueKind.Null)
                    {
                        ((ObjectWrapper)parentObject.GetCurrentValue()).SetValue(deserializationInfo.GetArrayIndex().Value,
                                                                                 GetDefaultValue(deserializationInfo.GetTypeOfObject()));
                        return;
                    }
                    var referenceExists = binaryReader.ReadByte();
                    int referenceIndex;
                    if (referenceExists == 0)
                    {
                        referenceIndex = binaryReader.ReadInt32();
                        ((ObjectWrapper)parentObject.GetCurrentValue()).SetValue(deserializationInfo.GetArrayIndex().Value,
                                                                                 _serializerInternal.ObjectReferences[referenceIndex]);
                        return;
                    }
                    var objectReference = Activator.CreateInstance(deserializationInfo.GetTypeOfObject());
                    _serializerInternal.DeserializedObjects.Add(
                        new ObjectSlot(objectReference, deserializationInfo.GetParentObjectIndex(),
                                       null, null, deserializationInfo.GetArrayIndex().Value));
                    _serializerInternal.ObjectReferences.Add(objectReference);
                }
            }
            else
            {
                // Skip case: consumes the bytes without storing. A back-reference consumes its
                // Int32 index; a new object adds a null entry so later reference indexes still
                // match the writer's list, and then its member names are read with their values
                // skipped.
                if (result == ValueKind.Null)
                    return;
                var result2 = binaryReader.ReadByte();
                if (result2 == 0)
                {
                    binaryReader.ReadInt32();
                    return;
                }
                _serializerInternal.ObjectReferences.Add(null);
            }
            // Only the root and newly created objects reach this point; nulls and back-references
            // have already returned.
            DeserializeCustomObjectFields(binaryReader, deserializationInfo);
        }
        /// <summary>
        /// Reads the field count and names, then the property count and names, and queues one
        /// pending member per name in the same order, so each meets its value later. Names not
        /// found on the current type, such as removed or ignored members or properties without a
        /// public setter, get a null entry so their value is read and thrown away. Parent index
        /// Count - 1 is the slot just added, or slot 0 for the root.
        /// </summary>
        private void DeserializeCustomObjectFields(BinaryReader binaryReader, PendingMember deserializationInfo)
        {
            var fieldCount = binaryReader.ReadUInt16();
            for (var index = 0; index < fieldCount; index++)
            {
                var fieldName = binaryReader.ReadString();
                if (deserializationInfo == null)
                    _serializerInternal.DeserializationQueue.Enqueue(null);
                else
                {
                    var fieldInfo = GetFieldInfo(deserializationInfo.GetTypeOfObject(), fieldName);
                    if (fieldInfo is FieldInfo)
                        _serializerInternal.DeserializationQueue.Enqueue(new PendingMember(_serializerInternal.DeserializedObjects.Count - 1, fieldInfo.FieldType, fieldInfo, null, null));
                    else
                        _serializerInternal.DeserializationQueue.Enqueue(null);
                }
            }
            var propertyCount = binaryReader.ReadUInt16();
            for (var index = 0; index < propertyCount; index++)
            {
                var propertyName = binaryReader.ReadString();
                if (deserializationInfo == null)
                    _serializerInternal.DeserializationQueue.Enqueue(null);
                else
                {
                    var propertyInfo = GetPropertyInfo(deserializationInfo.GetTypeOfObject(), propertyName);
                    if (propertyInfo is PropertyInfo)
                        _serializerInternal.DeserializationQueue.Enqueue(new PendingMember(_serializerInternal.DeserializedObjects.Count - 1, propertyInfo.PropertyType, null, propertyInfo, null));
                    else
                        _serializerInternal.DeserializationQueue.Enqueue(null);
                }
            }
        }
        /// <summary>
        /// Value types give their zero-filled value, e.g. 0, false or DateTime.MinValue, and an
        /// empty Nullable&lt;T&gt;, which boxes to null; reference types give null.
        /// </summary>
        private static object GetDefaultValue(Type t)
        {
            if (t.IsValueType)
                return Activator.CreateInstance(t);
            return null;
        }
        /// <summary>
        /// Equals compares boxed values by value, so (object)0 counts as the default for Int32.
        /// </summary>
        private static bool IsNullOrDefaultValue(object o, Type t)
        {
            return Equals(o, GetDefaultValue(t));
        }
        /// <summary>
        /// True for the types SerializeBuiltInPrimitivesType writes: CLR primitives, decimal,
        /// DateTime, TimeSpan, string, enums, Guid and Uri, also when wrapped in Nullable.
        /// </summary>
        private static bool IsBuiltInPrimitiveType(Type type)
        {
            var actualType = IsNullableType(type) ? Nullable.GetUnderlyingType(type) : type;
            return actualType.IsPrimitive ||
                   actualType == typeof(decimal) ||
                   actualType == typeof(DateTime) ||
                   actualType == typeof(TimeSpan) ||
                   actualType == typeof(string) ||
                   actualType.IsEnum ||
                   actualType == typeof(Guid) ||
                   actualType == typeof(Uri);
        }
        private static bool IsNullableType(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }
        /// <summary>
        /// Writes byte 0 for nullable and 1 otherwise, then a one-byte tag; only the class tag is
        /// followed by the assembly-qualified name. Arrays other than object[] fall through to the
        /// class tag, so int[] is recorded by its full type name.
        /// </summary>
        private static void WriteTypeInfo(BinaryWriter binaryWriter, bool nullable, Type type)
        {
            binaryWriter.Write(nullable ? (byte)0 : (byte)1);
            var actualType = nullable ? Nullable.GetUnderlyingType(type) : type;
            if (actualType == typeof(Boolean))
                binaryWriter.Write((byte)TypeTag.Boolean);
            else if (actualType == typeof(Byte))
                binaryWriter.Write((byte)TypeTag.Byte);
            else if (actualType == typeof(Char))
                binaryWriter.Write((byte)TypeTag.Char);
            else if (actualType == typeof(Decimal))
                binaryWriter.Write((byte)TypeTag.Decimal);
            else if (actualType == typeof(Double))
                binaryWriter.Write((byte)TypeTag.Double);
            else if (actualType == typeof(Single))
                binaryWriter.Write((byte)TypeTag.Single);
            else if (actualType == typeof(Int32))
                binaryWriter.Write((byte)TypeTag.Int32);
            else if (actualType == typeof(Int64))
                binaryWriter.Write((byte)TypeTag.Int64);
            else if (actualType == typeof(SByte))
                binaryWriter.Write((byte)TypeTag.SByte);
            else if (actualType == typeof(Int16))
                binaryWriter.Write((byte)TypeTag.Int16);
            else if (actualType == typeof(String))
                binaryWriter.Write((byte)TypeTag.String);
            else if (actualType == typeof(UInt32))
                binaryWriter.Write((byte)TypeTag.UInt32);
            else if (actualType == typeof(UInt64))
                binaryWriter.Write((byte)TypeTag.UInt64);
            else if (actualType == typeof(UInt16))
                binaryWriter.Write((byte)TypeTag.UInt16);
            else if (actualType == typeof(DateTime))
                binaryWriter.Write((byte)TypeTag.DateTime);
            else if (actualType == typeof(TimeSpan))
                binaryWriter.Write((byte)TypeTag.TimeSpan);
            else if (actualType == typeof(Guid))
                binaryWriter.Write((byte)TypeTag.Guid);
            else if (actualType == typeof(Uri))
                binaryWriter.Write((byte)TypeTag.Uri);
            else if (actualType == typeof(BitArray))
                binaryWriter.Write((byte)TypeTag.BitArray);
            else if (actualType == typeof(WriteableBitmap))
                binaryWriter.Write((byte)TypeTag.WriteableBitmap);
            else if (actualType.IsEnum)
                binaryWriter.Write((byte)TypeTag.Enum);
            else if (actualType == typeof(object[]))
                binaryWriter.Write((byte)TypeTag.Array);
            else
            {
                binaryWriter.Write((byte)TypeTag.Class);
                binaryWriter.Write(actualType.AssemblyQualifiedName);
            }
        }
        /// <summary>
        /// Resolves a recorded type name in three steps: Type.GetType on the name, then on the name
        /// returned by BackwardCompatabilityRemoveMilliseconds, then a short-name search of the
        /// captured assembly. A success is cached; a failure throws SerializerException with
        /// errorMessage formatted with the name and carrying any exception from the second step.
        /// </summary>
        public static Type GetCustomType(string typeName, string errorMessage)
        {
            if (TypeCache.ContainsKey(typeName))
                return TypeCache[typeName];
            Type theType;
            Exception exception = null;
            try
            {
                theType = Type.GetType(typeName, false);
            }
            catch (Exception)
            {
                theType = null;
            }
            if (theType == null)
            {
                try
                {
                    var millisecondsString = BackwardCompatabilityRemoveMilliseconds(typeName);
                    theType = Type.GetType(millisecondsString, false);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            }
            if (theType == null)
                theType = FindType(_currentAssembly, typeName);
            if (theType == null)
                throw new SerializerException(string.Format(errorMessage, typeName), exception);

            TypeCache.Add(typeName, theType);
            return theType;
        }
        private static string BackwardCompatabilityRemoveMilliseconds(string fileFromVersion1)
        {
            if (fileFromVersion1.Contains("_@@_") || fileFromVersion1.Contains("PublicKeyToken=null"))
                return fileFromVersion1;
            return (re.Replace(fileFromVersion1, @"$1"));
        }
        /// <summary>
        /// Reads the nullable flag and tag written by WriteTypeInfo and rejects unknown values of
        /// either. Enums come back as Int32 and tagged arrays as object[]; SetCurrentValue converts
        /// the Int32 into an enum member, while an enum stored in an object-typed member stays an
        /// Int32.
        /// </summary>
        private static Type ReadTypeInfo(BinaryReader binaryReader)
        {
            var nullableType = (NullableFlag)binaryReader.ReadByte();
            var primitiveTypeExists = (TypeTag)binaryReader.ReadByte();
            Type defaultType;
            switch (primitiveTypeExists)
            {
                case TypeTag.Class:
                    defaultType = GetCustomType(binaryReader.ReadString(), "Unable to create class named <{0}>");
                    break;
                case TypeTag.Boolean:
                    defaultType = typeof(Boolean);
                    break;
                case TypeTag.Byte:
                    defaultType = typeof(Byte);
                    break;
                case TypeTag.Char:
                    defaultType = typeof(Char);
                    break;
                case TypeTag.Decimal:
                    defaultType = typeof(Decimal);
                    break;
                case TypeTag.Double:
                    defaultType = typeof(Double);
                    break;
                case TypeTag.Single:
                    defaultType = typeof(Single);
                    break;
                case TypeTag.Int32:
                    defaultType = typeof(Int32);
                    break;
                case TypeTag.Int64:
                    defaultType = typeof(Int64);
                    break;
                case TypeTag.SByte:
                    defaultType = typeof(SByte);
                    break;
                case TypeTag.Int16:
                    defaultType = typeof(Int16);
                    break;
                case TypeTag.String:
                    defaultType = typeof(String);
                    break;
                case TypeTag.UInt32:
                    defaultType = typeof(UInt32);
                    break;
                case TypeTag.UInt64:
                    defaultType = typeof(UInt64);
                    break;
                case TypeTag.UInt16:
                    defaultType = typeof(UInt16);
                    break;
                case TypeTag.DateTime:
                    defaultType = typeof(DateTime);
                    break;
                case TypeTag.TimeSpan:
                    defaultType = typeof(TimeSpan);
                    break;
                case TypeTag.Guid:
                    defaultType = typeof(Guid);
                    break;
                case TypeTag.Uri:
                    defaultType = typeof(Uri);
                    break;
                case TypeTag.BitArray:
                    defaultType = typeof(BitArray);
                    break;
                case TypeTag.WriteableBitmap:
                    defaultType = typeof(WriteableBitmap);
                    break;
                case TypeTag.Enum:
                    defaultType = typeof(Int32);
                    break;
                case TypeTag.Array:
                    defaultType = typeof(Object[]);
                    break;
                default:
                    throw new SerializerException(string.Format("Unknown type {0} used while serializing", primitiveTypeExists));
            }
            switch (nullableType)
            {
                case NullableFlag.Nullable:
                    return typeof(Nullable<>).MakeGenericType(new[] {defaultType});
                case NullableFlag.NoNull:
                    return defaultType;
                default:
                    throw new SerializerException(string.Format("Unknown type {0} used while serializing", nullableType));
            }
        }
        /// <summary>
        /// Payload per type: numeric types use BinaryWriter's fixed sizes, string and Uri
        /// length-prefixed strings, DateTime and TimeSpan their Int64 ticks, Guid its 16 bytes and
        /// enums an Int32. DateTime.Kind is not written, so dates are read back with unspecified
        /// kind.
        /// </summary>
        private static void SerializeBuiltInPrimitivesType(BinaryWriter binaryWriter, Object objectToSerialize, Type type)
        {
            if (type == typeof(Boolean))
            {
                binaryWriter.Write((Boolean)objectToSerialize);
                return;
            }
            if (type == typeof(Byte))
            {
                binaryWriter.Write((Byte)objectToSerialize);
                return;
            }
            if (type == typeof(Char))
            {
                binaryWriter.Write((Char)objectToSerialize);
                return;
            }
            if (type == typeof(Decimal))
            {
                // Decimal.GetBits gives four Int32 values: the 96-bit integer in three parts and a
                // flags word with sign and scale.
                var bits = Decimal.GetBits((Decimal)objectToSerialize);
                foreach (var bit in bits)
                    binaryWriter.Write(bit);
                return;
            }
            if (type == typeof(Double))
            {
                binaryWriter.Write((Double)objectToSerialize);
                return;
            }
            if (type == typeof(Single))
            {
                binaryWriter.Write((Single)objectToSerialize);
                return;
            }
            if (type == typeof(Int32))
            {
                binaryWriter.Write((Int32)objectToSerialize);
                return;
            }
            if (type == typeof(Int64))
            {
                binaryWriter.Write((Int64)objectToSerialize);
                return;
            }
            if (type == typeof(SByte))
            {
                binaryWriter.Write((SByte)objectToSerialize);
                return;
            }
            if (type == typeof(Int16))
            {
                binaryWriter.Write((Int16)objectToSerialize);
                return;
            }
            if (type == typeof(String))
            {
                binaryWriter.Write((String)objectToSerialize);
                return;
            }
            if (type == typeof(UInt32))
            {
                binaryWriter.Write((UInt32)objectToSerialize);
                return;
            }
            if (type == typeof(UInt64))
            {
                binaryWriter.Write((UInt64)objectToSerialize);
                return;
            }
            if (type == typeof(UInt16))
            {
                binaryWriter.Write((UInt16)objectToSerialize);
                return;
            }
            if (type == typeof(DateTime))
            {
                binaryWriter.Write(((DateTime)objectToSerialize).Ticks);
                return;
            }
            if (type == typeof(TimeSpan))
            {
                binaryWriter.Write(((TimeSpan)objectToSerialize).Ticks);
                return;
            }
            if (type == typeof(Guid))
            {
                binaryWriter.Write(((Guid)objectToSerialize).ToByteArray());
                return;
            }
            if (type == typeof(Uri))
            {
                binaryWriter.Write(((Uri)objectToSerialize).OriginalString);
                return;
            }
            if (type.IsEnum)
            {
                binaryWriter.Write((Convert.ToInt32(objectToSerialize)));
                return;
            }
            throw new SerializerException(string.Format("Error serializing object of type {0}. Contact support@vendor.example", objectToSerialize.GetType()));
        }
        /// <summary>
        /// Reads each payload in exactly the layout and byte count SerializeBuiltInPrimitivesType
        /// wrote for that type.
        /// </summary>
        private static object ReadBuiltInPrimitiveType(BinaryReader binaryReader, Type type)
        {
            if (type == typeof(Boolean))
            {
                return binaryReader.ReadBoolean();
            }
            if (type == typeof(Byte))
            {
                return binaryReader.ReadByte();
            }
            if (type == typeof(Char))
            {
                return binaryReader.ReadChar();
            }
            if (type == typeof(Decimal))
            {
                const int num = 4;
                var bits = new Int32[num];
                for (var q = 0; q < num; q++)
                    bits[q] = binaryReader.ReadInt32();
                // The fourth value holds the sign in bit 31 and the scale in bits 16 to 23; e.g.
                // 1.5m is 15, 0, 0 and 0x00010000, giving scale 1 and 15 / 10.
                bool isNegative = (bits[3] >> 31 & 1) == 1;
                Byte scalefactor = (Byte)(bits[3] >> 16 & 0xFF);
                return new Decimal(bits[0], bits[1], bits[2], isNegative, scalefactor);
            }
            if (type == typeof(Double))
            {
                return binaryReader.ReadDouble();
            }
            if (type == typeof(Single))
            {
                return binaryReader.ReadSingle();
            }
            if (type == typeof(Int32))
            {
                return binaryReader.ReadInt32();
            }
            if (type == typeof(Int64))
            {
                return binaryReader.ReadInt64();
            }
            if (type == typeof(SByte))
            {
                return binaryReader.ReadSByte();
            }
            if (type == typeof(Int16))
            {
                return binaryReader.ReadInt16();
            }
            if (type == typeof(String))
            {
                return binaryReader.ReadString();
            }
            if (type == typeof(UInt32))
            {
                return binaryReader.ReadUInt32();
            }
            if (type == typeof(UInt64))
            {
                return binaryReader.ReadUInt64();
            }
            if (type == typeof(UInt16))
            {
                return binaryReader.ReadUInt16();
            }
            if (type == typeof(DateTime))
            {
                return new DateTime(binaryReader.ReadInt64());
            }
            if (type == typeof(TimeSpan))
            {
                return new TimeSpan(binaryReader.ReadInt64());
            }
            if (type == typeof(Guid))
            {
                return new Guid(binaryReader.ReadBytes(16));
            }
            if (type == typeof(Uri))
            {
                // RelativeOrAbsolute lets relative URIs written from OriginalString parse again.
                return new Uri(binaryReader.ReadString(), UriKind.RelativeOrAbsolute);
            }
            throw new SerializerException(string.Format("Error serializing unknown type {0} Contact support@vendor.example", type));
        }
        /// <summary>
        /// Public instance fields that are not ignored, keyed by name; the lock covers both the
        /// lookup and the fill.
        /// </summary>
        private static Dictionary<String, FieldInfo> GetCachedFieldInfo(Type type)
        {
            lock (FieldInfoCache)
            {
                if (FieldInfoCache.ContainsKey(type))
                    return FieldInfoCache[type];
                var fields = (from field in type.GetFields(BindingFlags.SetField | BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance)
                              where !PropertyNeedsIgnored(type, field)
                              select field).ToDictionary(field => field.Name);
                FieldInfoCache[type] = fields;
                return fields;
            }
        }
        /// <summary>
        /// A member is skipped when IgnoreProperties lists its name for this exact type, or when
        /// any attribute type name on it contains "Ignore", e.g. XmlIgnoreAttribute.
        /// </summary>
        private static bool PropertyNeedsIgnored(Type type, MemberInfo memberInfo)
        {
            if (IgnoreProperties.ContainsKey(type))
            {
                if (IgnoreProperties[type].Contains(memberInfo.Name))
                    return true;
            }
            if (GetAttributes(memberInfo).Contains("Ignore") || GetAttributes(memberInfo).Contains("IgnoreAttribute"))
                return true;
            return false;
        }
        /// <summary>
        /// Joins the type names of all custom attributes, inherited ones included, into one string
        /// for the substring test in PropertyNeedsIgnored.
        /// </summary>
        private static String GetAttributes(MemberInfo memberInfo)
        {
            var attributeList = string.Empty;
            if (memberInfo != null)
            {
                var objectAttributes = memberInfo.GetCustomAttributes(true);
                if (objectAttributes is object[])
                {
                    foreach (var attribute in objectAttributes)
                    {
                        var typeAttribute = ((Attribute)attribute).GetType();
                        attributeList = string.Concat(attributeList, typeAttribute.Name);
                    }
                }
            }
            return attributeList;
        }
        /// <summary>
        /// Only properties with a public setter are kept, so read-only properties are neither
        /// written nor set.
        /// </summary>
        private static Dictionary<String, PropertyInfo> GetCachedPropertiesInfo(Type type)
        {
            lock (PropertyInfoCache)
            {
                if (PropertyInfoCache.ContainsKey(type))
                    return PropertyInfoCache[type];
                var properties = type.GetProperties(BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance)
                    .Where(X => X.GetSetMethod() != null && !PropertyNeedsIgnored(type, X))
                    .ToDictionary(X => X.Name);
                PropertyInfoCache[type] = properties;
                return properties;
            }
        }
        /// <summary>
        /// Returns null for a name the type no longer has, which makes the caller queue a skip.
        /// </summary>
        private static FieldInfo GetFieldInfo(Type type, String fieldName)
        {
            var fields = GetCachedFieldInfo(type);
            if (!fields.ContainsKey(fieldName))
                return null;
            return fields[fieldName];
        }
        private static PropertyInfo GetPropertyInfo(Type type, String propertyName)
        {
            var properties = GetCachedPropertiesInfo(type);
            if (!properties.ContainsKey(propertyName))
                return null;
            return properties[propertyName];
        }

        /// <summary>
        /// Converts a value read as valueType into conversionType. Nullable targets accept null and
        /// otherwise use their underlying type; nullable sources are accepted only toward string or
        /// from int to an enum. A char goes through UInt16, so 'A' into an int member becomes 65,
        /// and other primitives into char are rejected. Int to enum uses Enum.ToObject, the rest
        /// Convert.ChangeType with the current culture.
        /// </summary>
        public static object ChangeType(object value, Type valueType, Type conversionType)
        {
            if (IsNullableType(conversionType))
            {
                if (value == null)
                    return null;
                conversionType = Nullable.GetUnderlyingType(conversionType);
            }
            if (IsNullableType(valueType))
            {
                var actualType = Nullable.GetUnderlyingType(valueType);
                if (conversionType == typeof(string) || (actualType == typeof(int) && conversionType.IsEnum))
                    valueType = actualType;
                else
                    ThrowInvalidCast(valueType, conversionType, value);
            }
            if (valueType == typeof(char) && conversionType != typeof(string))
                value = Convert.ToUInt16(value);
            if (valueType.IsPrimitive && conversionType == typeof(char) && valueType != conversionType)
                ThrowInvalidCast(valueType, conversionType, value);
            object convertedValue = null;
            try
            {
                if (valueType == typeof(int) && conversionType.IsEnum)
                    convertedValue = Enum.ToObject(conversionType, value);
                else
                    convertedValue = Convert.ChangeType(value, conversionType, CultureInfo.CurrentCulture);
                // A float result that overflows to infinity, e.g. the double 1e39, is rejected as
                // an invalid cast like any conversion exception.
                if (conversionType == typeof(float) && float.IsInfinity((float)convertedValue))
                    ThrowInvalidCast(valueType, conversionType, value);
            }
            catch
            {
                ThrowInvalidCast(valueType, conversionType, value);
            }
            return convertedValue;
        }
        /// <summary>
        /// Puts the value's text into the message; if ToString throws, that text is left empty.
        /// </summary>
        private static void ThrowInvalidCast(Type source, Type target, object value)
        {
            string str = string.Empty;

            try
            {
                string msg = value != null ? value.ToString() : "null";
                str = msg;
            }
            catch (Exception)
            {
            }

            throw new InvalidCastException(String.Format("InvalidCastException attempting to cast {0} to {1}. Value is {2}", source, target, str));
        }
        /// <summary>
        /// Finds the Type with the given name by searching
        /// all Types in the given assembly.
        /// </summary>
        /// <param name="assembly">The assembly to search.</param>
        /// <param name="typeName">The short name (without namespace) of the Type we're looking for.</param>
        /// <returns>A Type matching the given name, or null is no matching type could be found.</returns>
        private static Type FindType(Assembly assembly, String typeName)
        {
            // Compares each type's Name with the whole typeName, so only a bare short name can
            // match; a match is cached.
            lock (TypeCacheNames)
            {
                if (TypeCacheNames.ContainsKey(typeName))
                    return TypeCacheNames[typeName];

                Type[] allTypes = assembly.GetTypes();

                var type = allTypes.FirstOrDefault(t => t.Name == typeName);
                if (type != null)
                {
                    TypeCacheNames.Add(typeName, type);
                    return type;
                }
            }

            // the search has failed, so return null to indicate this.
            return null;
        }
        /// <summary>
        /// Prefers a public constructor taking one Int32 and passes the count to it, e.g. a
        /// List&lt;T&gt; capacity, then a public parameterless one, and returns null when neither
        /// exists.
        /// </summary>
        private static object CreateObject(Type type, Int32 length)
        {
            var constructor = type.GetConstructor(new[] { typeof(Int32) });
            if (constructor != null)
                return constructor.Invoke(new object[] { length });
            constructor = type.GetConstructor(Type.EmptyTypes);
            if (constructor != null)
                return constructor.Invoke(null);
            return null;
        }
    }
}
