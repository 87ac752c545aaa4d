/*
 * Converts an object graph to a compact binary form and back, using reflection over public
 * instance fields and public settable properties. Serialize walks the graph breadth-first: Wrap
 * writes a type header, a default-value flag and then either the value itself or a list of member
 * names, and queues child values to be written later. Deserialize replays the same queue order:
 * Unwrap reads each header and hands it to a reader that either stores the value at once or
 * registers a new object or container in a table of pending entries. Once the stream is consumed,
 * those pending entries are stored into their owners from last to first. Repeated references
 * become an index into a list of objects already seen, which writer and reader must fill in the
 * same order, and reflection lookups and resolved type names live in static caches shared by every
 * instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Linq;
using System.Globalization;

namespace TortaliaSoftware.Serialization {
    /// <summary>
    /// The Tortalia fast serializer for .NET.
    ///</summary>
    public class Serializer
    {
        /// <summary>
        /// Intitialize a new instance of the serializer
        /// </summary>
        public Serializer()
        {
            // GetCallingAssembly gives the assembly whose code called this constructor;
            // currentAssembly is static, so each new instance replaces it for all instances, and
            // GetDomainType searches it first when a name from the stream cannot be resolved
            // directly.
            currentAssembly = Assembly.GetCallingAssembly();
            // Initialize allocates only this instance's queues and lists; the static caches are
            // shared and are never reset here.
            Initialize();
        }

        /// <summary>
        /// List of names to ignore in the serialize calls
        /// </summary>
        public static Dictionary<Type, List<string>> IgnoreProperties = new Dictionary<Type, List<string>>();


        private static Assembly currentAssembly;
        /// <summary>
        /// Per-type maps from member name to FieldInfo, built once by GetFieldInfo and never
        /// invalidated; shared by every instance and guarded by locking the dictionary itself.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, FieldInfo>> fieldLookup = new Dictionary<Type, Dictionary<string, FieldInfo>>();
        /// <summary>
        /// Same scheme as fieldLookup, but holding only properties that have a public setter.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<String, PropertyInfo>> propertyLookup = new Dictionary<Type, Dictionary<string, PropertyInfo>>();
        /// <summary>
        /// Keyed by the type name read from the stream; it holds only successful results of
        /// GetDomainType's assembly scan, so a name that cannot be resolved is searched again on
        /// every call.
        /// </summary>
        private static readonly Dictionary<string, System.Type> runtimeTypeCache = new Dictionary<string, Type>();
        /// <summary>
        /// Final name-to-type results of GetCustomType, whichever of its lookups produced them.
        /// </summary>
        private static readonly Dictionary<string, System.Type> customTypeCache = new Dictionary<string, System.Type>();
        /// <summary>
        /// Matches the version part, a two-letter culture with optional region, and a null public
        /// key token in an assembly-qualified name; each match is replaced by a fixed version when
        /// a type name is rewritten for a second lookup.
        /// </summary>
        private static Regex sReplaceRegex = new Regex(@",\s*Version\s*=\s*\d+.\d+.\d+.\d+|,\s*Culture\s*=\s*\w\w(-\w\w)?|,\s*PublicKeyToken\s*=\s*null", RegexOptions.Compiled);
        /// <summary>
        /// Per-instance work queues and lists; Serialize and Deserialize both clear and reuse them,
        /// so calls on one instance must not overlap.
        /// </summary>
        private InternalSerializerState state = new InternalSerializerState();

        /// <summary>
        /// Create the queues and lists used while serializing and deserializing
        /// </summary>
        private void Initialize()
        {
            // _queue holds values waiting to be written, _readQueue the slots waiting to be read,
            // _objs the objects already seen for back-references, and _refTypes the table of
            // created objects and containers that Deserialize stores into their owners at the end.
            state._queue = new Queue<UnserializeItem>();
            state._readQueue = new Queue<RefTypeItem2>();
            state._objs = new List<object>();
            state._refTypes = new List<RefTypeItem>();
        }
        
        /// <summary>
        /// Serialize an object into a byte array
        /// </summary>        
        public byte[] Serialize<T>(T objectToSerialize)
        {
            // typeof(T) is the static type, not the value's runtime type; the stream header
            // records this declared type, so Serialize<object>(x) writes a header for object
            // rather than for the class of x.
            return Serialize(objectToSerialize, typeof (T));
        }

        /// <summary>
        /// Serialize any object into a byte array.  
        /// </summary>
        /// <param name="objectToSerialize">The object you want to serialize</param>
        /// <param name="typeOfTheObject">The class type of the object</param>
        /// <returns>The serialized bytes</returns>
        public byte[] Serialize(object objectToSerialize, System.Type typeOfTheObject)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // Clearing _objs restarts back-reference numbering, so when the root is written by
                // WriteObject it always takes position 0.
                state._objs.Clear();
                state._queue.Clear();
                // The root is the only item queued up front; every other value reaches the queue
                // through WriteArray, the collection writers or WriteObject, giving a
                // breadth-first order that Deserialize must replay item for item.
                state._queue.Enqueue(new UnserializeItem(objectToSerialize, typeOfTheObject));
                while (state._queue.Count > 0)
                {
                    // Wrap may enqueue more items while it runs, so the loop continues until the
                    // whole graph has been written.
                    Wrap(writer, state._queue.Dequeue());
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Deserialize an object from bytes.  
        /// </summary>
        /// <typeparam name="T">The return type</typeparam>
        public T Deserialize<T>(byte[] serializedBytes)
        {
            // The object result is cast to T; for a reference type T a null result stays null.
            return (T)Deserialize(serializedBytes, typeof(T));
        }

        /// <summary>
        /// Deserialize an object from bytes.  
        /// </summary>
        /// <param name="serializedBytes">The bytes you want to deserialize</param>
        /// <param name="typeOfTheObject">The type of object to return</param>
        /// <returns>The deserialized object</returns>
        public object Deserialize(byte[] serializedBytes, Type typeOfTheObject)
        {
          
            using (Stream stream = new MemoryStream(serializedBytes))
            using (BinaryReader reader = new BinaryReader(stream))
            {

                state._objs.Clear();
                state._refTypes.Clear();
                state._readQueue.Clear();
                // Entry 0 of _refTypes is the root slot, seeded with the type's default (null or a
                // zeroed value) so ReadObject can tell the root has not been filled yet; its owner
                // index of -1 is never followed, because the wiring loop below stops before entry
                // 0.
                state._refTypes.Add(new RefTypeItem(GetEmptyValue(typeOfTheObject), -1, null, null, null));

                //This is the object we will be returning
                state._readQueue.Enqueue(new RefTypeItem2(0, typeOfTheObject, null, null, null));
                // Each dequeued item describes one slot to fill: the index of its owner entry, the
                // expected type, and the field, property or position it goes into; a null item
                // means the value must be read but thrown away.
                while (state._readQueue.Count > 0)
                {
                    try
                    {
                        Unwrap(reader, state._readQueue.Dequeue());
                    }
                    catch (EndOfStreamException)
                    {
                        // A stream that ends early surfaces as BytesCorruptedException instead of
                        // the reader's EndOfStreamException.
                        throw new BytesCorruptedException();
                    }
                }

                //Set now to avoid too many linked lists
                //We exclude the top level object
                for (int i = state._refTypes.Count - 1; i > 0; i--)
                {
                    // An owner always sits at a lower index than the entries it owns, so walking
                    // backwards stores each object before its owner is stored; this matters for
                    // struct owners, because storing a boxed struct copies it and later changes to
                    // the box would be lost.
                    RefTypeItem item = state._refTypes[i];
                    // UnserializeItem2 wraps a container built by ReadArray, ReadIList or
                    // ReadIDictionary; what goes into the owner is the wrapped collection in
                    // Object, not the wrapper itself.
                    if (item.Handler is UnserializeItem2)
                    {
                        object value = ((UnserializeItem2)item.Handler).Object;
                        if (item.Field != null)
                        {
                            // The owner entry's Handler is the object instance whose member is
                            // being set.
                            item.Field.SetValue(state._refTypes[item.ContainingObject].Handler, value);
                        }
                        else if (item.Property != null)
                        {
                             item.Property.SetValue(state._refTypes[item.ContainingObject].Handler, value, null);
                        }
                        else if (item.ContainingObject == 0)
                        {
                            //A top level value
                            state._refTypes[0].Handler = value;
                        }
                        else if (item.ArrayIndex.HasValue)
                        {
                            ((UnserializeItem2)state._refTypes[item.ContainingObject].Handler).SetAtIndex(item.ArrayIndex.Value, value);
                        }
                    }
                    else
                    {
                        // Entries that are not containers hold a plain object created by
                        // ReadObject and are stored straight from Handler; a top-level plain
                        // object never appears here, since ReadObject writes the root directly
                        // into entry 0.
                        if (item.Field != null)
                        {
                            item.Field.SetValue(state._refTypes[item.ContainingObject].Handler, item.Handler);
                        }
                        else if (item.Property != null)
                        {
                            item.Property.SetValue(state._refTypes[item.ContainingObject].Handler, item.Handler, null);
                        }
                        else if (item.ArrayIndex.HasValue)
                        {
                            ((UnserializeItem2)state._refTypes[item.ContainingObject].Handler).SetAtIndex(item.ArrayIndex.Value, item.Handler);
                        }

                    }
                }
                
                // Entry 0 now holds the root object, a top-level value set by ReadObjectData, or
                // the default placed there at the start.
                return state._refTypes[0].Handler;
            }
        }

        /// <summary>
        /// Read and write to appropriate streams
        /// </summary>
        /// <param name="writer">The destination stream</param>
        /// <param name="serializeItem">The object to serialize</param>
        private void Wrap(BinaryWriter writer, UnserializeItem serializeItem)
        {
            // Nullable<T> is unwrapped so that T decides how the payload is written, while
            // WriteType still records that the slot was nullable.
            bool isNullable = IsNullableType(serializeItem.Handler);
            Type mainType = isNullable ? Nullable.GetUnderlyingType(serializeItem.Handler) : serializeItem.Handler;
            WriteType(writer, isNullable, serializeItem.Handler);
            // A value equal to its declared type's default (null, 0, false, a zeroed struct, a
            // null Nullable) is sent as the header plus a 0 flag, e.g. an int field holding 0
            // takes three bytes and is rebuilt on read from GetEmptyValue; an int? holding 0 is
            // not its default (null), so it is written in full.
            if (IsValueEqualToZero(serializeItem.Value, serializeItem.Handler))
            {
                writer.Write((byte)0);
                return;
            }

            // A 1 flag means a payload follows; its layout depends on the branch below and must
            // match the reader Unwrap picks for the same header.
            writer.Write((byte)1);

            if (IsPrimitiveType(mainType))
            {
                WritePrimitiveType(writer, serializeItem.Value, mainType);
                return;
            }

            // This test uses the runtime value, while the branches after it test the declared
            // type.
            if (serializeItem.Value is BitArray)
            {
                Write(writer, (BitArray)serializeItem.Value);
                return;
            }

            // Arrays are tested before IList because every array also implements IList.
            if (typeof(Array).IsAssignableFrom(serializeItem.Handler))
            {
                WriteArray(writer, (Array)serializeItem.Value);
                return;
            }

            if (typeof(IList).IsAssignableFrom(serializeItem.Handler))
            {
                Write(writer, (IList)serializeItem.Value);
                return;
            }

            if (typeof(IDictionary).IsAssignableFrom(serializeItem.Handler))
            {
                Write(writer, (IDictionary)serializeItem.Value);
                return; 
            }

            // Anything else is written member by member, including structs and slots declared as
            // object.
            WriteObject(writer, serializeItem.Value, mainType);
        }

        /// <summary>
        /// Read from the stream and build the object.
        /// </summary>
        /// <param name="reader">The stream where we read bytes</param>
        /// <param name="serializedObject">The serialized object</param>
        private void Unwrap(BinaryReader reader, RefTypeItem2 serializedObject)
        {
            // ReadType consumes the two header bytes and, for types without a built-in code, the
            // type name, mirroring WriteType.
            Type itemType = ReadType(reader);

            // When the slot is declared as an interface, the type named in the stream must
            // implement it; a mismatch throws before any payload is read.
            if (serializedObject != null && serializedObject.Handler.IsInterface && !serializedObject.Handler.IsAssignableFrom(itemType))
                throw new SerializerException("The type " + itemType + " in the stream does not implement " + serializedObject.Handler);

            // Slots declared as object or as an interface take the concrete type from the stream
            // so that ReadObject creates that type; the Handler is changed on the queued item
            // itself.
            if (serializedObject != null && (serializedObject.Handler == typeof(Object) || serializedObject.Handler.IsInterface))
                serializedObject.Handler = (Type)itemType;

            // This is the default-value flag Wrap wrote: 0 for a default value, 1 when a payload
            // follows. ReadPrimativeType rejects any other byte, while the other readers treat
            // anything but Yes as having a payload.
            IsEqualToZero isEqualToZero = (IsEqualToZero) reader.ReadByte();
            // The order of tests mirrors Wrap: primitives, BitArray, arrays, IList, IDictionary,
            // then general objects.
            if (IsPrimitiveType(itemType))
            {
                ReadPrimativeType(reader, serializedObject, itemType, isEqualToZero);
            }
            else if (itemType == typeof(BitArray))
            {
                ReadBitArray(reader, serializedObject, itemType, isEqualToZero);
            }
            else if (((Type)itemType).IsArray)
            {
                ReadArray(reader, serializedObject, itemType, isEqualToZero);
            }
            else if (typeof(IList).IsAssignableFrom(itemType))
            {
                ReadIList(reader, serializedObject, itemType, isEqualToZero);
            }
            else if (typeof(IDictionary).IsAssignableFrom(itemType))
            {
                ReadIDictionary(reader, serializedObject, itemType, isEqualToZero);
            }
            else
            {
                try
                {
                    // Activator.CreateInstance inside ReadObject throws MissingMethodException for
                    // a type without a public parameterless constructor; it is rethrown with the
                    // type's full name and the original as inner exception.
                    ReadObject(reader, serializedObject, itemType, isEqualToZero);
                }
                catch (MissingMethodException mme)
                {
                    string errorMessage = string.Format(
                        "Tortalia Serializer: The type {0} is missing a parameterless constructor",
                        ((Type)itemType).FullName);
                    throw new MissingMethodException(errorMessage, mme);
                }
            }
        }

        /// <summary>
        /// Write a bit array object
        /// </summary>
        /// <param name="writer">The stream where we write bytes</param>
        /// <param name="bitArray">The bits to serialize</param>
        private void Write(BinaryWriter writer, BitArray bitArray)
        {
            // Layout: Int32 bit count, then one Boolean byte per bit, so a 10-bit array takes 4 +
            // 10 bytes.
            writer.Write(bitArray.Length);

            bool[] array = new bool[bitArray.Length];

            // CopyTo into a bool[] gives the bits in index order so they can be written one at a
            // time.
            bitArray.CopyTo(array, 0);

            foreach (bool bit in array)
                writer.Write(bit);
        }

        /// <summary>
        /// Write a single and multidim array object
        /// Enumerate all members and write each member
        /// </summary>
        /// <param name="writer">The destination stream</param>
        /// <param name="array">The array to write</param>
        private void WriteArray(BinaryWriter writer, Array array)
        {
            int rank = array.Rank;
            // Layout: Int32 rank and one Int32 length per dimension, followed either by the raw
            // bytes or by nothing, with the elements coming later as separately queued items.
            writer.Write(rank);

            for (int i = 0; i < rank; i++)
                writer.Write(array.GetLength(i));

            // The element type, not each element's runtime type, becomes the declared type of
            // every queued element.
            Type type = array.GetType().GetElementType();

            //byte arrays are written as a single block
            if (type == typeof(byte) && rank == 1)
            {
                // The bytes follow the lengths directly with no per-element header; ReadArray
                // reads the same block with ReadBytes(totalLength).
                writer.Write((byte[])array, 0, array.Length);
                return;
            }

            // foreach on a multidimensional array changes the last index fastest, so for int[2,3]
            // the queue receives [0,0], [0,1], [0,2], [1,0] and so on, which ReadArray numbers 0
            // to 5.
            foreach (object item in array)
                state._queue.Enqueue(new UnserializeItem(item, (Type)type));
        }

        /// <summary>
        /// Read a bit array object
        /// </summary>
        private void ReadBitArray(BinaryReader reader, RefTypeItem2 refObject, Type itemType, IsEqualToZero hasValue)
        {
            // A null BitArray has no payload; the slot receives null through ReadObjectData.
            if (hasValue == IsEqualToZero.Yes)
            {
                ReadObjectData(refObject, null, itemType);
                return;
            }

            // Reads back the Int32 count and one Boolean per bit written by Write(BitArray).
            int length = reader.ReadInt32();
            bool[] bits = new bool[length];
            for (int i = 0; i < length; i++)
            {
                bits[i] = reader.ReadBoolean();
            }

            ReadObjectData(refObject, new BitArray(bits), typeof(BitArray));
        }

        /// <summary>
        /// Read a single or multidimensional array
        /// </summary>
        private void ReadArray(BinaryReader reader, RefTypeItem2 refObject, Type itemType, IsEqualToZero hasValue)
        {
            if (hasValue == IsEqualToZero.Yes)
            {
                ReadObjectData(refObject, null, itemType);
                return;
            }

            // totalLength is the product of the dimension lengths, e.g. lengths 2 and 3 give 6; a
            // zero length in any dimension gives 0 and no element slots are queued.
            int rank = reader.ReadInt32();
            int[] lengths = new int[rank];
            int totalLength = 0;
            for (int i = 0; i < rank; i++)
            {
                lengths[i] = reader.ReadInt32();

                if (i == 0)
                    totalLength = lengths[i];
                else
                    totalLength = totalLength*lengths[i];
            }
            Type elementType = itemType.GetElementType();

            // With no slot to fill, a byte[] block is still consumed so the stream stays aligned
            // for the next item.
            if (refObject == null && typeof(byte) == elementType && rank == 1)
            {
                reader.ReadBytes(totalLength);
                return;
            }

            if (refObject != null)
            {
                //byte arrays are special
                if (typeof(byte) == elementType && rank == 1)
                {
                    // The block arrives whole, so the byte[] is stored at once instead of through
                    // a container entry.
                    byte[] byteArray = reader.ReadBytes(totalLength);
                    ReadObjectData(refObject, byteArray, typeof(byte[]));
                    return;
                }

                // Other arrays are created empty with the stream's lengths and registered as a
                // container entry that copies the slot's owner and target, so Deserialize's final
                // loop can place the filled array.
                state._refTypes.Add(new RefTypeItem(new UnserializeItem2(ObjectIndex.Array, System.Array.CreateInstance(elementType,lengths))
                                                   , refObject.ContainingObject
                                                   , refObject.Field
                                                   , refObject.Property
                                                   , refObject.ArrayIndex       
                                                ));
                

            }

            for (int i = 0; i < totalLength; i++)
            {
                // Each element becomes a slot whose owner is the container entry just added (the
                // last one in _refTypes) and whose ArrayIndex is its flat position.
                state._readQueue.Enqueue(new RefTypeItem2(state._refTypes.Count - 1, (Type)elementType, null, null, i));
            }
        }

        /// <summary>
        /// Write an IList object.  Any IList object
        /// </summary>
        private void Write(BinaryWriter writer, IList list)
        {
            int count = list.Count;
            // Layout: Int32 count; the items follow later as queued values.
            writer.Write(count);

            Type type = list.GetType();

            // When the base type's FullName contains '+', as nested type names and generic
            // arguments naming nested types do, the item type comes from the base type; e.g. a
            // non-generic class deriving from List<Outer.Item> yields Outer.Item. ReadIList
            // applies the same rule so both sides agree on the declared item type.
            if (type.BaseType != null && type.BaseType.FullName.Contains("+"))
            {
                type = type.BaseType;
            }

            // Only the first generic argument is used as the item type; non-generic lists declare
            // their items as object.
            Type subType = type.IsGenericType ? ((Type)type).GetGenericArguments()[0] : typeof(object);

            for (int i = 0; i < count; i++)
            {
                state._queue.Enqueue(new UnserializeItem(list[i], (Type)subType));
            }
        }

        /// <summary>
        /// Read an IList object.  Any IList object
        /// </summary>
        private void ReadIList(BinaryReader reader, RefTypeItem2 refObject, Type itemType, IsEqualToZero hasValue)
        {
            if (hasValue == IsEqualToZero.Yes)
            {
                ReadObjectData(refObject, null, itemType);
                return;
            }

            // The count is read before the container is created so ReturnList can presize it.
            int count = reader.ReadInt32();
            Type type = itemType;

            if (itemType.BaseType != null && itemType.BaseType.FullName.Contains("+"))
            {
                type = itemType.BaseType;
            }

            Type subType = type.IsGenericType ? ((Type)type).GetGenericArguments()[0] : typeof(object);

            if (refObject != null)
            {
                // ReturnList tries a constructor taking an int, passing the count, then a
                // parameterless one; when neither exists it returns null and no container entry is
                // added.
                object list = ReturnList(itemType, count);

                if (list != null)
                {
                    state._refTypes.Add(new RefTypeItem(new UnserializeItem2(ObjectIndex.IList, list)
                                                       , refObject.ContainingObject
                                                       , refObject.Field
                                                       , refObject.Property
                                                       , refObject.ArrayIndex
                                                    ));
                                        
                }
                
                
            }

            for (int i = 0; i < count; i++)
            {
                    // Items are numbered 0 to count-1 for SetAtIndex, each owned by the last entry
                    // in _refTypes.
                    state._readQueue.Enqueue(new RefTypeItem2(state._refTypes.Count - 1, (Type)subType, null, null, i));
            }
        }

        /// <summary>
        /// Write an IDictionary object.  Any IDictionary object.
        /// </summary>
        private void Write(BinaryWriter writer, IDictionary dictionary)
        {
            int count = dictionary.Count;

            // Layout: Int32 entry count; keys and values follow later as queued items, key then
            // value for each entry.
            writer.Write(count);

            Type type = dictionary.GetType();
            if (type.BaseType != null && ((Type)type).BaseType.FullName.Contains("+"))
            {
                type = ((Type)type).BaseType;
            }

            // Generic dictionaries give the key and value types from their first two generic
            // arguments; others declare both as object.
            Type keyType = ((Type)type).IsGenericType ? ((Type)type).GetGenericArguments()[0] : typeof(object);
            Type valueType = ((Type) type).IsGenericType ? ((Type)type).GetGenericArguments()[1] : typeof(object);

            // Enumerating through IDictionary yields DictionaryEntry items, so this loop serves
            // generic and non-generic dictionaries alike.
            foreach (DictionaryEntry entry in dictionary)
            {
                state._queue.Enqueue(new UnserializeItem(entry.Key, keyType));
                state._queue.Enqueue(new UnserializeItem(entry.Value, valueType));
            }
        }

        /// <summary>
        /// Read an IDictionary object.  Any IDictionary object.
        /// </summary>
        private void ReadIDictionary(BinaryReader reader, RefTypeItem2 refObject, Type itemType, IsEqualToZero hasValue)
        {
            if (hasValue == IsEqualToZero.Yes)
            {
                ReadObjectData(refObject, null, itemType);
                return;
            }
            
            int count = reader.ReadInt32();

            if (refObject != null)
            {
                // As with lists, the count presizes the new dictionary when it has a constructor
                // taking an int.
                object list = ReturnList(itemType, count);

                if (list != null)
                {

                    state._refTypes.Add(new RefTypeItem(new UnserializeItem2(ObjectIndex.IDictionary, list)
                                                   , refObject.ContainingObject
                                                   , refObject.Field
                                                   , refObject.Property
                                                   , refObject.ArrayIndex
                                                ));

          
                    
                }
            }

            Type type = itemType;

            if (type.BaseType != null && type.BaseType.FullName.Contains("+"))
            {
                type = type.BaseType;
            }

            // Uses the same base-type rule as Write(IDictionary) so the declared key and value
            // types match what the writer recorded.
            Type keyType = type.IsGenericType ? ((Type)type).GetGenericArguments()[0] : typeof(object);
            Type valueType = type.IsGenericType ? ((Type)type).GetGenericArguments()[1] : typeof(object);

            // Keys and values share one running index: two entries give key 0, value 1, key 2,
            // value 3.
            int counter = 0;
            for (int i = 0; i < count; i++)
            {
                    state._readQueue.Enqueue(new RefTypeItem2(state._refTypes.Count - 1, (Type)keyType, null, null, counter++));
                    state._readQueue.Enqueue(new RefTypeItem2(state._refTypes.Count - 1, (Type)valueType, null, null, counter++));
            }
        }

        /// <summary>
        /// Handle any object type
        /// </summary>
        private void WriteObject(BinaryWriter writer, object objectValue, Type objectType)
        {
            // IndexOf compares with Equals, so an object already written, or one equal to it under
            // an overridden Equals, becomes a back-reference instead of a second copy.
            int foundIndex = state._objs.IndexOf(objectValue);
            if (foundIndex == -1)
            {
                // Marker 1 introduces a new object; for later indexes to resolve, the reader must
                // add the object it creates to its own _objs at the same point in the sequence.
                writer.Write((byte)1);
                state._objs.Add(objectValue);

                Dictionary<string, FieldInfo> fields = GetFieldInfo(objectType);
                // Layout: UInt16 field count, then each field name; the values are queued, so they
                // follow later in the same order as these names.
                writer.Write((ushort)fields.Count);

                foreach (var field in fields)
                {
                    state._queue.Enqueue(new UnserializeItem(field.Value.GetValue(objectValue), field.Value.FieldType));
                    writer.Write(field.Key);
                }

                // Properties use the same layout after the fields; only those with a public setter
                // are listed, see GetPropertyInfo.
                Dictionary<string, PropertyInfo> properties = GetPropertyInfo(objectType);
                writer.Write((ushort)properties.Count);

                foreach (var property in properties)
                {
                    state._queue.Enqueue(new UnserializeItem(property.Value.GetValue(objectValue, null), property.Value.PropertyType));
                    writer.Write(property.Key);
                }

            }
            else
            {
                // Marker 0 plus the Int32 position of the earlier object in _objs; no members are
                // written again, which also keeps a cycle such as A to B to A from looping.
                writer.Write((byte)0);
                writer.Write(foundIndex);
            }

        }

        /// <summary>
        /// Read a primitive value from the serialized buffer.
        /// </summary>
        private void ReadPrimativeType(BinaryReader reader, RefTypeItem2 serializedObject, Type itemType, IsEqualToZero hasValue)
        {
            object value;
            // Yes means Wrap wrote no payload, so the default for the stream's type is used; with
            // No the payload is read using the non-nullable underlying type.
            switch (hasValue)
            {
                case IsEqualToZero.Yes:
                    value = GetEmptyValue(itemType);
                    break;
                case IsEqualToZero.No:
                    Type t = IsNullableType(itemType) ? Nullable.GetUnderlyingType(itemType) : itemType;
                    value = ReadPrimitiveType(reader, t);
                    break;
                default:
                    throw new SerializerException("Tortalia Serializer: Error reading bytes... found an unexpected value: " + hasValue);
            }

            // Conversion to the slot's declared type, if needed, happens inside ReadObjectData.
            ReadObjectData(serializedObject, value, itemType);
        }

        /// <summary>
        /// Sub method to keep of blocks smaller and easier to read :)
        /// </summary>
        /// <param name="serializedObject"></param>
        /// <param name="value"></param>
        /// <param name="itemType"></param>
        private void ReadObjectData(RefTypeItem2 serializedObject,object value, Type itemType)
        {
            // A null slot stands for a member the target type does not have: the value has been
            // read to keep the stream aligned and is dropped here.
            if (serializedObject != null)
            {
                // Values whose stream type differs from the slot type are converted, e.g. an enum
                // arrives as int and ChangeType turns it into the slot's enum type.
                if (itemType != serializedObject.Handler)
                {
                    value = ChangeType(value, itemType, serializedObject.Handler);
                }
                
                // The entry at ContainingObject is the owner: for a field or property its Handler
                // is the object instance, for an indexed slot it is the container wrapper.
                object o = state._refTypes[serializedObject.ContainingObject];

                // Unlike new objects and containers, these values are stored into the owner at
                // once; the last branch replaces the owner's Handler, which for entry 0 makes the
                // value the result.
                if (serializedObject.Field != null)
                {
                    serializedObject.Field.SetValue(((RefTypeItem)o).Handler, value);
                }
                else if (serializedObject.Property != null)
                {
                    serializedObject.Property.SetValue(((RefTypeItem)o).Handler, value, null);
                }
                else if (serializedObject.ArrayIndex.HasValue)
                {
                    ((UnserializeItem2)((RefTypeItem) o).Handler).SetAtIndex(serializedObject.ArrayIndex.Value, value);
                }
                else
                {
                    ((RefTypeItem)o).Handler = value;
                }
            }
        }

        /// <summary>
        /// Read the referenced objects AND all properties and fields 
        /// </summary>
        private void ReadObject(BinaryReader reader, RefTypeItem2 serializedObject, Type itemType, IsEqualToZero hasValue)
        {
            if (serializedObject != null)
            {
                RefTypeItem refObject = state._refTypes[serializedObject.ContainingObject];
                // The root case: a slot pointing at entry 0 while entry 0 still holds the default
                // placeholder Deserialize put there.
                if (serializedObject.ContainingObject == 0 && object.Equals(refObject.Handler, GetEmptyValue(serializedObject.Handler)))
                {
                    // The stream type and the requested type must be the same type or at least
                    // share a simple Name; otherwise loading stops with an exception.
                    if (itemType != serializedObject.Handler && ((MemberInfo)itemType).Name != ((MemberInfo)serializedObject.Handler).Name)
                    {
                        throw new SerializerException("Tortalia Serializer: Trying to load the wrong type of object.  Expected: " + itemType + " Found: " + serializedObject.Handler);
                    }

                    if (hasValue == IsEqualToZero.Yes)
                    {
                        refObject.Handler = GetEmptyValue(serializedObject.Handler);
                        return;
                    }
                    else
                    {
                        // The reference marker is skipped, as the root is always written as new;
                        // the created root then takes position 0 in _objs, matching the writer.
                        reader.ReadByte();
                        object emptyObject = Activator.CreateInstance(serializedObject.Handler);
                        refObject.Handler = emptyObject;
                        state._objs.Add(emptyObject);
                    }
                    
                    
                }   
             
                // For a field slot: a default flag sets the field to its default, marker 0 assigns
                // the earlier object at the read index, and marker 1 creates a new instance whose
                // members are read next.
                if (serializedObject.Field != null)
                {
                    if (hasValue == IsEqualToZero.Yes)
                    {
                        serializedObject.Field.SetValue(((RefTypeItem)refObject).Handler, GetEmptyValue(serializedObject.Handler));
                        return;
                    }
                    else
                    {
                        if (reader.ReadByte() == 0)
                        {
                            int foundIndex = reader.ReadInt32();
                            // A back-reference is assigned at once; the target may still be
                            // waiting for its own members, which does not matter since it is the
                            // same instance.
                            serializedObject.Field.SetValue((refObject as RefTypeItem).Handler, state._objs[foundIndex]);
                            return;
                        }
                        else
                        {
                            // The new instance is registered with this field as its target but not
                            // assigned yet; Deserialize's final loop stores it into the owner.
                            object emptyObject = Activator.CreateInstance(serializedObject.Handler);

                            state._refTypes.Add(new RefTypeItem(
                                                    emptyObject,
                                                    serializedObject.ContainingObject,
                                                    serializedObject.Field,
                                                    serializedObject.Property,
                                                    null)
                                                    );
                            // Adding to _objs here, in the order objects appear, is what lets
                            // later back-reference indexes from the writer find the right
                            // instance.
                            state._objs.Add(emptyObject);
                        }
                    }
                }
                else if (serializedObject.Property != null)
                {
                    // Property slots follow the same three cases as fields, using
                    // PropertyInfo.SetValue with no index arguments.
                    if (hasValue == IsEqualToZero.Yes)
                    {
                        serializedObject.Property.SetValue(((RefTypeItem)refObject).Handler, GetEmptyValue(serializedObject.Handler), null);
                        return;
                    }
                    else
                    {
                        if (reader.ReadByte() == 0)
                        {
                            int foundIndex = reader.ReadInt32();
                            serializedObject.Property.SetValue((refObject as RefTypeItem).Handler, state._objs[foundIndex],null);
                            return;
                        }
                        else
                        {
                            object emptyObject = Activator.CreateInstance(serializedObject.Handler);
                            state._refTypes.Add(new RefTypeItem(
                                                    emptyObject,
                                                    serializedObject.ContainingObject,
                                                    serializedObject.Field,
                                                    serializedObject.Property,
                                                    null)
                                                    );
                            state._objs.Add(emptyObject);
                        }
                    }
                }
                else
                {
                    /*Nothing it either an array or the first index in the.
                    serializedobjects list.
                    Handle index notation next*/

                    if (serializedObject.ArrayIndex.HasValue)
                    {
                        // Positions in a container follow the same three cases, writing through
                        // SetAtIndex instead of a member.
                        if (hasValue == IsEqualToZero.Yes)
                        {
                            ((UnserializeItem2)((RefTypeItem)refObject).Handler).SetAtIndex(serializedObject.ArrayIndex.Value, GetEmptyValue(serializedObject.Handler));
                            return;
                        }
                        else
                        {
                            if (reader.ReadByte() == 0)
                            {
                                int foundIndex = reader.ReadInt32();
                                ((UnserializeItem2)((RefTypeItem)refObject).Handler).SetAtIndex(serializedObject.ArrayIndex.Value, state._objs[foundIndex]);
                                return;
                            }
                            else
                            {
                                object emptyObject = Activator.CreateInstance(serializedObject.Handler);
                                // The new element's entry keeps its position, and the final loop
                                // places it into the container once the element is complete.
                                state._refTypes.Add(new RefTypeItem(
                                                        emptyObject,
                                                        serializedObject.ContainingObject,
                                                        null,
                                                        null,
                                                        serializedObject.ArrayIndex.Value)
                                                        );
                                state._objs.Add(emptyObject);

                            }
                        }
                    }
                }
            }
            else
            {
                /*Since we have an empty type GUARANTEED to not exist in the _OBS array
                 * discard the value so it does not get added to OBJ index*/
                if (reader.ReadByte() == 0)
                {
                    // A back-reference has no members, so reading its Int32 index finishes this
                    // item.
                    reader.ReadInt32();
                    return;
                }
               
            }

            // Reaching here means a new object's marker has been read; its member names come next,
            // and any new entry was added last, which the member slots use as their owner.
            ReadObject(reader,serializedObject);
        }

        /// <summary>
        /// Read the referenced object only
        /// </summary>
        private void ReadObject(BinaryReader reader, RefTypeItem2 serializedObject)
        {
            // Reads the UInt16 count and names WriteObject wrote; each name becomes one queued
            // slot in stream order, so every member value that follows is consumed even when it
            // cannot be stored.
            ushort fieldCount = reader.ReadUInt16();
            for (int i = 0; i < fieldCount; i++)
            {
                string fieldName = reader.ReadString();

                if (serializedObject != null)
                {
                    // Names are looked up on the slot's type, so members are matched by name, not
                    // position; a field that is missing or ignored there gets a null slot.
                    object fieldValue = GetFieldInfo(serializedObject.Handler, fieldName);
                    if (! (fieldValue is FieldInfo))
                    {
                        state._readQueue.Enqueue(null);
                    }
                    else
                    {
                        // state._refTypes.Count - 1 is this object's entry (or 0 for the root), so
                        // each member slot's owner is the object just created.
                        state._readQueue.Enqueue(
                                new RefTypeItem2 (
                                        state._refTypes.Count - 1
                                      , ((FieldInfo)fieldValue).FieldType
                                      , (FieldInfo)fieldValue, null, null)
                        );
                    }
                }
                else
                {
                    state._readQueue.Enqueue(null);
                }
            }

            // Property names are matched the same way, after all the fields.
            ushort propertyCount = reader.ReadUInt16();
            for (int i = 0; i < propertyCount; i++)
            {
                object propertyName = reader.ReadString();

                if (serializedObject != null)
                {
                    object propertyValue = GetPropertyInfo(serializedObject.Handler, propertyName as string);
                
                    if (!(propertyValue is PropertyInfo))
                    {
                        state._readQueue.Enqueue(null);
                    }
                    else
                    {
                        state._readQueue.Enqueue(new RefTypeItem2(
                            state._refTypes.Count - 1, 
                            ((PropertyInfo) propertyValue).PropertyType, 
                            null, 
                            (PropertyInfo)propertyValue, 
                            null));
                    }
                }
                else
                {
                    state._readQueue.Enqueue(null);
                }
            }
        }

        /// <summary>
        /// Returns the default type of value.  0, null, false, 0.0
        /// </summary>
        private static object GetEmptyValue(Type itemType)
        {
         // Nullable<T> is a value type, but creating one yields null once boxed, so int? gives
         // null while int gives 0.
         return itemType.IsValueType
           ? Activator.CreateInstance(itemType)
           : null;
        }

        /// <summary>
        /// Checks to see if the value is equal to zero
        /// </summary>
        private static bool IsValueEqualToZero(object value, Type itemType)
        {
           // Object.Equals handles nulls and boxed values: a null string equals null and an int 0
           // equals a boxed 0, but an int? holding 0 compared with null is false, so a nullable
           // zero is still written.
           return object.Equals(value, GetEmptyValue(itemType));
        }

        /// <summary>
        /// Answers is the type one of the core systems primitives types that are supported
        /// </summary>
        private static bool IsPrimitiveType(System.Type type)
        {
            // Nullable<T> is judged by its T; WritePrimitiveType throws for a type that passes
            // this test but has no case there.
            Type t = IsNullableType(type) ? Nullable.GetUnderlyingType(type) : type;
            return ((Type)t).IsPrimitive || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(TimeSpan) || t == typeof(string) || ((Type)t).IsEnum || t == typeof(Guid) || t == typeof(Uri);
        }

        /// <summary>
        /// Checks to see if the type is a nullable type
        /// </summary>
        private static bool IsNullableType(System.Type type)
        {
            // Only closed Nullable<T> types match; a non-generic type returns false before
            // GetGenericTypeDefinition is reached.
            return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        /// <summary>
        /// Write the object type to the byte buffer.
        /// </summary>
        private static void WriteType(BinaryWriter writer, bool isNullable, Type itemType)
        {
            // Header layout: one TypeValueType byte, one PrimitiveTypes code, and for types
            // without a code an assembly-qualified name string; ReadType must map each code back
            // to the same type.
            writer.Write((byte)(isNullable ? TypeValueType.Nullable : TypeValueType.Concrete));
            Type getType = isNullable ? Nullable.GetUnderlyingType(itemType) : itemType;

            if (getType == typeof(bool))
            {
                writer.Write((byte)PrimitiveTypes.Bool);
                return;
            }
            if (getType == typeof(byte))
            {
                writer.Write((byte)PrimitiveTypes.Byte);
                return;
            }
            if (getType == typeof(char))
            {
                writer.Write((byte)PrimitiveTypes.Char);
                return;
            }
            if (getType == typeof(decimal))
            {
                writer.Write((byte)PrimitiveTypes.Decimal);
                return;
            }
            if (getType == typeof(double))
            {
                writer.Write((byte)PrimitiveTypes.Double);
                return;
            }
            if (getType == typeof(float))
            {
                writer.Write((byte)PrimitiveTypes.Single);
                return;
            }
            if (getType == typeof(int))
            {
                writer.Write((byte)PrimitiveTypes.Int32);
                return;
            }
            if (getType == typeof(long))
            {
                writer.Write((byte)PrimitiveTypes.Int64);
                return;
            }
            if (getType == typeof(sbyte))
            {
                writer.Write((byte)PrimitiveTypes.SByte);
                return;
            }
            if (getType == typeof(short))
            {
                writer.Write((byte)PrimitiveTypes.Int16);
                return;
            }
            if (getType == typeof(string))
            {
                writer.Write((byte)PrimitiveTypes.String);
                return;
            }
            if (getType == typeof(uint))
            {
                writer.Write((byte)PrimitiveTypes.UInt32);
                return;
            }
            if (getType == typeof(ulong))
            {
                writer.Write((byte)PrimitiveTypes.UInt64);
                return;
            }
            if (getType == typeof(ushort))
            {
                writer.Write((byte)PrimitiveTypes.UInt16);
                return;
            }
            if (getType == typeof(DateTime))
            {
                writer.Write((byte)PrimitiveTypes.DateTime);
                return;
            }
            if (getType == typeof(TimeSpan))
            {
                writer.Write((byte)PrimitiveTypes.TimeSpan);
                return;
            }
            if (getType == typeof(Guid))
            {
                writer.Write((byte)PrimitiveTypes.Guid);
                return;
            }
            if (getType == typeof(Uri))
            {
                writer.Write((byte)PrimitiveTypes.Uri);
                return;
            }
            if (getType == typeof(BitArray))
            {
                writer.Write((byte)PrimitiveTypes.BitArray);
                return;
            }
            // Enums share one code and their type name is not written; ReadType returns int and
            // ChangeType restores the enum from the slot's declared type, so in a slot declared as
            // object the value comes back as int.
            if (getType.IsEnum)
            {
                writer.Write((byte)PrimitiveTypes.Enum);
                return;
            }

            // object[] has its own code and needs no name.
            if (getType == typeof(object[]))
            {
                writer.Write((byte)PrimitiveTypes.EmptyCollection);
                return;
            }

            // Every other type, including generic and user types, is named in full and resolved by
            // GetCustomType on read.
            writer.Write((byte)PrimitiveTypes.Concrete);
            writer.Write(getType.AssemblyQualifiedName);
        }

        /// <summary>
        /// Find the type for a type name read from the byte buffer
        /// </summary>
        public static Type GetCustomType(string typeName, string errorMessage)
        {
            // The cache is checked and filled under separate locks; two threads may resolve the
            // same name at once, and the later indexer assignment simply overwrites the earlier
            // one.
            lock (customTypeCache)
            {
                if (customTypeCache.ContainsKey(typeName))
                {
                    return customTypeCache[typeName];
                }
            }

            Type type;
            Exception firstAttempt = null;
            try
            {
                // First try: the name as written; throwOnError false gives null for an unknown
                // type, and any exception is treated as not found.
                type = Type.GetType(typeName, false);
            }
            catch (Exception)
            {
                type = null;
            }

            if (type == null)
            {
                try
                {
                    // Second try: the name with its version parts rewritten; an exception here is
                    // kept as the inner exception of the final error.
                    string updatedName = FixTypeName(typeName);
                    type = Type.GetType(updatedName as string, false);
                }
                catch (Exception exception)
                {
                    firstAttempt = exception;
                }
            }

            if (!(type is Type))
            {
                // Last try: scan assemblies through GetDomainType.
                type = GetDomainType(currentAssembly, typeName);
            }

            if (!(type is Type))
            {
                // errorMessage is a format string whose {0} receives the type name.
                throw new SerializerException(string.Format(errorMessage, typeName), firstAttempt);
            }

            lock (customTypeCache)
            {
                customTypeCache[typeName] = type as Type;
            }

            return type as Type;
        }

        /// <summary>
        /// Fixes the version number of an assembly qualified name.
        /// </summary>
        private static string FixTypeName(string typeName)
        {
            // Fix the version number
            
            if (typeName.Contains("Version=1.0.0.0") || typeName.Contains("PublicKeyToken=null"))
            {
                return typeName;
            }

            return sReplaceRegex.Replace(typeName, ", Version=1.0.0.0");
        }

        /// <summary>
        /// Get the primitive type
        /// </summary>
        private static Type ReadType(BinaryReader reader)
        {
            // Reads the two header bytes in the order WriteType wrote them; for the Concrete code
            // a type name string follows.
            TypeValueType typeValueType = (TypeValueType)reader.ReadByte();
            PrimitiveTypes itemType = (PrimitiveTypes)reader.ReadByte();
            Type type;

            switch (itemType)
            {
                case PrimitiveTypes.Concrete:
                    string typeName = reader.ReadString();
                    // The second argument is the format string GetCustomType uses for its error if
                    // the name cannot be resolved.
                    type = GetCustomType(typeName, Encryption.Decrypt(1767443825, 7, null));
                    break;
                case PrimitiveTypes.Bool:
                    type = typeof(bool);
                    break;
                case PrimitiveTypes.Byte:
                    type = typeof(byte);
                    break;
                case PrimitiveTypes.Char:
                    type = typeof(char);
                    break;
                case PrimitiveTypes.Decimal:
                    type = typeof(decimal);
                    break;
                case PrimitiveTypes.Double:
                    type = typeof(double);
                    break;
                case PrimitiveTypes.Single:
                    type = typeof(float);
                    break;
                case PrimitiveTypes.Int32:
                    type = typeof(int);
                    break;
                case PrimitiveTypes.Int64:
                    type = typeof(long);
                    break;
                case PrimitiveTypes.SByte:
                    type = typeof(sbyte);
                    break;
                case PrimitiveTypes.Int16:
                    type = typeof(short);
                    break;
                case PrimitiveTypes.String:
                    type = typeof(string);
                    break;
                case PrimitiveTypes.UInt32:
                    type = typeof(uint);
                    break;
                case PrimitiveTypes.UInt64:
                    type = typeof(ulong);
                    break;
                case PrimitiveTypes.UInt16:
                    type = typeof(ushort);
                    break;
                case PrimitiveTypes.DateTime:
                    type = typeof(DateTime);
                    break;
                case PrimitiveTypes.TimeSpan:
                    type = typeof(TimeSpan);
                    break;
                case PrimitiveTypes.Guid:
                    type = typeof(Guid);
                    break;
                case PrimitiveTypes.Uri:
                    type = typeof(Uri);
                    break;
                case PrimitiveTypes.BitArray:
                    type = typeof(BitArray);
                    break;
                case PrimitiveTypes.Enum:
                    // Enums travel as their Int32 value, so the type read is int.
                    type = typeof(int);
                    break;
                case PrimitiveTypes.EmptyCollection:
                    type = typeof(object[]);
                    break;
                default:
                    throw new SerializerException(string.Format(Encryption.Decrypt(1767443807, 6, null), itemType));
            }

            switch (typeValueType)
            {
                case TypeValueType.Nullable:
                    // A Nullable marker wraps whatever type was read, e.g. Int32 becomes int?.
                    return typeof(Nullable<>).MakeGenericType(new Type[] {(Type) type});
                case TypeValueType.Concrete:
                    return type;
                default:
                    throw new SerializerException(string.Format(Encryption.Decrypt(1767443777, 6, null), itemType));
            }
        }

        /// <summary>
        /// Write a known primitive type
        /// </summary>
        private static void WritePrimitiveType(BinaryWriter writer, object objectValue, Type itemType)
        {
            if (itemType == typeof (bool))
            {
                writer.Write((bool) objectValue);
            }
            else if (itemType == typeof (byte))
            {
                writer.Write((byte) objectValue);
            }
            else if (itemType == typeof (char))
            {
                writer.Write((char) objectValue);
            }
            else if (itemType == typeof (decimal))
            {
                // decimal.GetBits returns four ints: the low, middle and high 32 bits of the
                // 96-bit integer, then a flags word with the scale in bits 16 to 23 and the sign
                // in bit 31; all four are written as Int32.
                int[] bits = decimal.GetBits((decimal)objectValue);
  
                foreach (int bit in bits)
                {
                    writer.Write(bit);
                }
            }
            else if (itemType == typeof (double))
            {
                writer.Write((double) objectValue);
            }
            else if (itemType == typeof (float))
            {
                writer.Write((float) objectValue);
            }
            else if (itemType == typeof (int))
            {
                writer.Write((int) objectValue);
            }
            else if (itemType == typeof (long))
            {
                writer.Write((long) objectValue);
            }
            else if (itemType == typeof (sbyte))
            {
                writer.Write((sbyte) objectValue);
            }
            else if (itemType == typeof (short))
            {
                writer.Write((short) objectValue);
            }
            else if (itemType == typeof (string))
            {
                // BinaryWriter prefixes a string with its UTF-8 byte length as a 7-bit encoded
                // integer; null never arrives here because Wrap sends null as a default.
                writer.Write((string) objectValue);
            }
            else if (itemType == typeof (uint))
            {
                writer.Write((uint) objectValue);
            }
            else if (itemType == typeof (ulong))
            {
                writer.Write((ulong) objectValue);
            }
            else if (itemType == typeof (ushort))
            {
                writer.Write((ushort) objectValue);
            }
            else if (itemType == typeof (DateTime))
            {
                // Only the tick count is stored; DateTimeKind is not part of the format, so new
                // DateTime(ticks) on read gives Kind Unspecified.
                writer.Write(((DateTime) objectValue).Ticks);
            }
            else if (itemType == typeof (TimeSpan))
            {
                writer.Write(((TimeSpan) objectValue).Ticks);
            }
            else if (itemType == typeof (Guid))
            {
                // ToByteArray gives 16 bytes, written raw with no length prefix; ReadPrimitiveType
                // reads exactly 16 back.
                writer.Write(((Guid) objectValue).ToByteArray());
            }
            else if (itemType == typeof(Uri))
            {
                // OriginalString keeps the text as given, so relative URIs round-trip; the reader
                // parses it with UriKind.RelativeOrAbsolute.
                writer.Write(((Uri)objectValue).OriginalString);
            }
            else if (itemType.IsEnum)
            {
                // Convert.ToInt32 throws OverflowException for an enum value outside the Int32
                // range, e.g. a ulong-based enum holding a value above Int32.MaxValue.
                writer.Write(System.Convert.ToInt32(objectValue));
            }
            else
            {
                throw new SerializerException(string.Format("Tortalia Serializer: Error writing bytes... unknown primitive type is being wrapped into bytes. Type: {0}", objectValue.GetType()));
            }
        }

        /// <summary>
        /// Read a known primitive type
        /// </summary>
        private static object ReadPrimitiveType(BinaryReader reader, Type itemType)
        {
            if (itemType == typeof (bool))
            {
                return reader.ReadBoolean();
            }
            if (itemType == typeof (byte))
            {
                return reader.ReadByte();
            }
            if (itemType == typeof (char))
            {
                return reader.ReadChar();
            }
            if (itemType == typeof (decimal))
            {
                int[] bits = new int[4];

                for (int i = 0; i < 4; i++)
                {
                    bits[i] = reader.ReadInt32();
                }

                // Example: -1.5m was written with flags 0x80010000, so sign is true, scale is 1,
                // and the integer 15 rebuilds -1.5.
                bool sign = ((bits[3]) >> 31 & 1) == 1;
                byte scale = (byte)((bits[3]) >> 16 & 0xFF);

                return new decimal(bits[0], bits[1], bits[2], sign, scale);
            }
            if (itemType == typeof (double))
            {
                return reader.ReadDouble();
            }
            if (itemType == typeof (float))
            {
                return reader.ReadSingle();
            }
            if (itemType == typeof (int))
            {
                return reader.ReadInt32();
            }
            if (itemType == typeof (long))
            {
                return reader.ReadInt64();
            }
            if (itemType == typeof (sbyte))
            {
                return reader.ReadSByte();
            }
            if (itemType == typeof (short))
            {
                return reader.ReadInt16();
            }
            if (itemType == typeof (string))
            {
                return reader.ReadString();
            }
            if (itemType == typeof (uint))
            {
                return reader.ReadUInt32();
            }
            if (itemType == typeof (ulong))
            {
                return reader.ReadUInt64();
            }
            if (itemType == typeof (ushort))
            {
                return reader.ReadUInt16();
            }
            if (itemType == typeof (DateTime))
            {
                return new DateTime(reader.ReadInt64());
            }
            if (itemType == typeof (TimeSpan))
            {
                return new TimeSpan(reader.ReadInt64());
            }
            if (itemType == typeof (Guid))
            {
                return new Guid(reader.ReadBytes(16));
            }
            if (itemType == typeof(Uri))
            {
                return new Uri(reader.ReadString(), UriKind.RelativeOrAbsolute);
            }

            // Reached for a type the stream named as primitive that has no case above.
            throw new SerializerException(string.Format("Tortalia Serializer: Error reading value type from bytes, value: {0}", itemType));
        }

        #region reflection
        /// <summary>
        /// Reflection, ugh.  Cache everything or the performance will suffer miserably
        /// </summary>
        private static Dictionary<string, FieldInfo> GetFieldInfo(Type type)
        {
            // The whole lookup runs under the lock, so the first call for a type builds the map
            // once and later calls return the same dictionary.
            lock (fieldLookup)
            {

                if (fieldLookup.ContainsKey(type))
                {
                    return fieldLookup[type];
                }
                else
                {

                    // Only public instance fields are taken, minus those IgnoreProperty rejects;
                    // ToDictionary throws ArgumentException if two of them share a name.
                    var list = type.GetFields(BindingFlags.SetField | BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance).Where(f => ! IgnoreProperty(type, f));
                    var dict = list.ToDictionary(field => field.Name);

                    // The map is cached with IgnoreProperties as it is now; names added to
                    // IgnoreProperties for this type later have no effect.
                    fieldLookup[type] = dict;

                    return dict;
                }
            }
        }

        /// <summary>
        /// Reflection, ugh.  Cache everything or the performance will suffer miserably
        /// </summary>
        private static Dictionary<string, PropertyInfo> GetPropertyInfo(Type type)
        {
            lock (propertyLookup)
            {
                if (propertyLookup.ContainsKey(type))
                {
                    return propertyLookup[type];
                }
                else
                {

                    // A property needs a public setter to be listed, so get-only properties are
                    // neither written nor read.
                    var list = type.GetProperties(BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance).Where(p => 
                        p.GetSetMethod() != null && ! IgnoreProperty(type, p));

                    var dict = list.ToDictionary<PropertyInfo, String>(property => property.Name);

                    propertyLookup[type] = dict;
                    return dict;
                }
            }
        }

        /// <summary>
        /// A member is excluded when IgnoreProperties lists its name under the exact type being
        /// reflected, not its declaring base type, or when one of its attributes has a class name
        /// containing NonSerialized or XmlIgnore, e.g. NonSerializedAttribute or
        /// XmlIgnoreAttribute.
        /// </summary>
        private static bool IgnoreProperty(Type type, MemberInfo memberInfo)
        {
            if (IgnoreProperties.ContainsKey(type))
            {
                if (IgnoreProperties[type].Contains(memberInfo.Name))
                {
                    return true;
                }
            }

            string attributeInfo = GetCustomAttributeNames(memberInfo);
            
            // The test is a substring match over the joined names, so any attribute whose class
            // name contains these words also excludes the member.
            if (attributeInfo.Contains("NonSerialized") || attributeInfo.Contains("XmlIgnore"))
                return true;

            return false;
        }

        /// <summary>
        /// Concatenate all attribute names
        /// </summary>
        private static string GetCustomAttributeNames(MemberInfo memberInfo)
        {
            string names = string.Empty;

            if (memberInfo != null)
            {
                object attributes = memberInfo.GetCustomAttributes(true);
                if (attributes is Object[])
                {
                    foreach (Attribute attribute in (Object[])attributes)
                    {
                       // Names are joined with no separator, e.g.
                       // "DataMemberAttributeXmlIgnoreAttribute"; IgnoreProperty only needs
                       // substring tests.
                       names = names + attribute.GetType().Name;
                    }
                }
            }
            return names;
        }

        /// <summary>
        /// A cache of all the fields in a given type.  This is to bypass the slow cast of reflection
        /// </summary>
        private static FieldInfo GetFieldInfo(Type type, string fieldName)
        {
            Dictionary<string, FieldInfo> fields = GetFieldInfo(type);

            // A name the current type does not have returns null, which makes ReadObject queue a
            // slot that discards the value.
            if (!fields.ContainsKey(fieldName))
                return null;

            return fields[fieldName];
        }

        /// <summary>
        /// A cache of all the properties in a given type.  This is to bypass the slow cast of reflection
        /// </summary>
        private static PropertyInfo GetPropertyInfo(Type type, string propertyName)
        {
            Dictionary<string, PropertyInfo> properties = GetPropertyInfo(type);
            if (!properties.ContainsKey(propertyName))
                return null;

            return properties[propertyName];
        }
        #endregion

        /// <summary>
        /// Iterate over all the assemblies in the appdomain and find the type
        /// </summary>
        private static Type GetDomainType(Assembly originalAssembly, string typeName)
        {
            // The cache check and the whole search run inside one lock, so concurrent callers wait
            // for each other.
            lock (runtimeTypeCache)
            {
                if (runtimeTypeCache.ContainsKey(typeName))
                {
                    return runtimeTypeCache[typeName];
                }


                {
               
                    // First the remembered assembly, comparing each type's simple Name with the
                    // whole name string.
                    var type = originalAssembly.GetTypes().FirstOrDefault(t => t.Name == typeName);

                    if (type is Type)
                    {
                        runtimeTypeCache.Add(typeName, type as Type);
                        return type as Type;
                    }
                }

                foreach (var assemblyDomain in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // Then every assembly loaded in the AppDomain, comparing by assembly-qualified
                    // name.
                    var type = ((Assembly)assemblyDomain).GetTypes().FirstOrDefault(t => t.AssemblyQualifiedName == typeName);
                    if (type != null)
                    {
                        runtimeTypeCache.Add(typeName, type as Type);
                        return type as Type;
                    }
                }

                foreach (var assemblyName in originalAssembly.GetReferencedAssemblies())
                {
                    // Finally each assembly the remembered one references is loaded by name and
                    // searched by simple Name.
                    var assembly = Assembly.Load(((AssemblyName) assemblyName).ToString());
                    var type = ((Assembly)assembly).GetTypes().FirstOrDefault(t => t.Name == typeName);

                    if (type != null)
                    {
                        runtimeTypeCache.Add(typeName, type as Type);
                        return type as Type;
                    }
                }

                // A miss is not cached, so the next call searches again.
                return null;
            }
        }

        #region Reflection APIs, all the data is cached to prevent slowness

        /// <summary>
        /// Convert a value from one type into another type
        /// </summary>
        public static object ChangeType(object value, Type valueType, Type conversionType)
        {
            // A null value bound for a Nullable slot stays null; otherwise the target becomes the
            // underlying type, e.g. int? to int.
            if (IsNullableType(conversionType))
            {
                if (value == null)
                    return null;

                conversionType = Nullable.GetUnderlyingType(conversionType);
            }

            // A nullable source is accepted only when the target is string or is an enum fed from
            // int?; e.g. an int? value for a Nullable of an enum passes because the target was
            // already unwrapped above. Any other pair throws InvalidCastException through
            // GetError.
            if (IsNullableType(valueType))
            {
                Type nt = Nullable.GetUnderlyingType(valueType);
                if (typeof(string) == conversionType || (nt == typeof(int) && conversionType.IsEnum))
                {
                    valueType = nt;
                }
                else
                {
                    GetError(valueType, conversionType, value);
                }
            }

            //An empty char is '0'.  However, '0' should be a string.
            if (valueType == typeof(char) && conversionType != typeof(String))
            {
                // A char becomes its UInt16 code for any non-string target, so 'A' stored into an
                // int slot becomes 65.
                value = Convert.ToUInt16(value);
            }

            // A primitive source of another type cannot go into a char slot, e.g. an int value for
            // a char field throws.
            if (valueType.IsPrimitive && conversionType == typeof(char) && valueType != conversionType)
            {
                GetError(valueType, conversionType, value);
            }
     
            object converted = null;

            try
            {
                //Ints into enums do not seem to work
                if (valueType == typeof(int) && conversionType.IsEnum)
                {
                    // Enum.ToObject turns the Int32 into the enum, e.g. 2 into the enum value 2,
                    // even when no named member has that value.
                    converted = Enum.ToObject(conversionType, value);
                }
                else
                {
                    // Everything else uses Convert.ChangeType with the current culture, so a long
                    // that fits narrows to int, and one out of range throws and is reported
                    // through GetError.
                    converted = Convert.ChangeType(value, conversionType, CultureInfo.CurrentCulture);
                }
                
                // Convert.ChangeType does not throw when a double is too large for float; it
                // yields infinity, so that case is rejected here, e.g. 1e300 into a float slot.
                if (conversionType == typeof(Single) && Single.IsInfinity((Single)converted))
                {
                    GetError(valueType, conversionType, value);
                }
            }
            catch
            {
                // Any failure, including the InvalidCastException GetError threw inside the try,
                // is reported again through GetError, so conversion failures surface as
                // InvalidCastException.
                GetError(valueType, conversionType, value);
            }

            return converted;
        }

        /// <summary>
        /// Cannot make value type from valuetype to conversiontype...not sure how to display the error so this works
        /// </summary>
        private static void GetError(Type valueType,Type conversionType, object value)
        {
            // The message uses the value's ToString, falling back to an empty text if ToString
            // itself throws; the method always ends by throwing and never returns normally.
            IComparable values = string.Empty;
            try
            {
                values = value != null ? value.ToString() : "<null>";
            }
            catch (Exception)
            {
               //nothing
            }

            throw (new InvalidCastException(string.Format("Tortalia Serializer: Cannot convert {0} into {1} value was {2}", valueType, conversionType, (string)values)));
        }
        #endregion

        #region faster reflection APIs

        private static object ReturnList(Type type, int count)
        {
                // A constructor taking a single int is tried first and given the count, e.g.
                // List<T>(capacity) or Dictionary<TKey,TValue>(capacity); the count only presizes
                // the collection, and the queued slots fill in the elements later.
                MethodBase m = type.GetConstructor(new Type[] { typeof(int) });
                if (m is ConstructorInfo)
                {
                    return ((ConstructorInfo)m).Invoke(new object[] { count });
                }
                else
                {
                    // Otherwise a parameterless constructor is used; with neither, null is
                    // returned and the caller adds no container.
                    m = type.GetConstructor(Type.EmptyTypes);
                    if (m is ConstructorInfo)
                    {
                        return ((ConstructorInfo)m).Invoke(null);
                    }
                }

                return null;
        }
        #endregion
    }
}
