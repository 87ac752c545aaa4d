/*
 * Converts an object graph to a compact binary form and back, using reflection over public fields
 * and settable public properties. Serialize walks the graph breadth-first through a queue of
 * QueuedValue items. Each value is written as a nullable flag, a type tag (plus an
 * assembly-qualified name for other types), a marker byte for default or present, and then its
 * payload. Elements and members are queued for later rather than written inline. Deserialize
 * replays the same breadth-first order with a queue of MemberSetting items, recording created
 * objects and collection containers as MemberAccessInfo entries that point back at their parent's
 * index. A final backward pass over those entries attaches each container and object to its
 * parent, and entry 0 becomes the result, while class instances seen again are written once and
 * then referenced by their position in a per-call object list that the reader rebuilds in the same
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using KellermanSoftware.Serialization;
using System.Linq;
using Compression;
using MemberMapping;

namespace KellermanSoftware.Serialization
{
    /// <summary>
    /// This serializer will only save object data.  Not classes or methods.  
    /// </summary>
    public class Serializer
    {
        #region Public members

        /// <summary>
        /// This will allow properties to be ignored on serialization based on the object's type
        /// </summary>
        public static Dictionary<Type, List<string>> IgnoreProperties = new Dictionary<Type, List<string>>();

        #endregion       

        #region Constructors

        /// <summary>
        /// Uses the assembly of the calling application
        /// </summary>
        public Serializer()
        {
            // The assembly is stored in a static field, so every instance uses the caller of the
            // most recently constructed Serializer when GetTypeFromAssembly falls back to
            // searching an assembly by type name.
            _callingAssembly = Assembly.GetCallingAssembly();

            // Initialize must run before Serialize or Deserialize, because both of them only clear
            // the queue and lists created here.
            Initialize();
        }
        #endregion

        #region Private variables
        /// <summary>
        /// Values still to be written during Serialize. The queue is drained until empty, and each
        /// dequeued item may add its elements or members to the back, which fixes the breadth-first
        /// order the reader relies on.
        /// </summary>
        private Queue<QueuedValue> _serQueue;

        private static Assembly _callingAssembly = null;
        /// <summary>
        /// Per-type member maps from GetFields and GetProperties, shared by all instances and
        /// locked while being filled. A type's map is computed once, so entries added to
        /// IgnoreProperties after a type has been cached do not change that type's members.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, FieldInfo>> cache_fields = new Dictionary<Type, Dictionary<string, FieldInfo>>();
        private static readonly Dictionary<Type, Dictionary<string, PropertyInfo>> cache_proeprties = new Dictionary<Type, Dictionary<string, PropertyInfo>>();

        /// <summary>
        /// cache_customtype holds short-name hits from GetTypeFromAssembly, while cache_deserialize
        /// holds every name GetCustomType has resolved, including names found through its fallback
        /// steps.
        /// </summary>
        private static readonly Dictionary<string, Type> cache_customtype = new Dictionary<string, Type>();
        private static readonly Dictionary<string, Type> cache_deserialize = new Dictionary<string, Type>();


        /// <summary>
        /// Matches the version, culture and public key token suffix of an assembly-qualified name;
        /// FixTypeName removes every match it finds.
        /// </summary>
        private static Regex _regexTypeFix = new Regex(@", Version=\d+.\d+.\d+.\d+, Culture=[a-z]+, PublicKeyToken=[a-z0-9]+");

        /// <summary>
        /// Holds the deserialization queue, the MemberAccessInfo list and the object list;
        /// Serialize also uses that object list to spot class instances it has already written.
        /// </summary>
        private SerializationState serializeDataManager = new SerializationState();
        #endregion

        #region Public functions

        /// <summary>
        /// Initialize the lists for re-use
        /// </summary>
        private void Initialize()
        {
            // Each call of Serialize or Deserialize clears and reuses these same collections
            // rather than allocating new ones, so one call's state stays on the instance until the
            // next call.
            _serQueue = new Queue<QueuedValue>();
            serializeDataManager.deserializeQueue = new Queue<MemberSetting>();
            serializeDataManager.DeserializeTypeList = new List<object>();
            serializeDataManager.DeserializationInfoList = new List<MemberAccessInfo>();            
        }

        /// <summary>
        /// Serialize an object to a byte stream
        /// </summary>
        public byte[] Serialize<T>(T objectToSerialize)
        {
            // The declared type matters when T is Nullable<>: a boxed nullable carries only its
            // underlying runtime type, so passing typeof(T) is how the nullable flag gets written,
            // and for a null value it is the only type available.
            return Serialize(objectToSerialize, typeof(T));
        }

        /// <summary>
        /// Serialize an object to a byte stream
        /// </summary>
        public byte[] Serialize(object objectToSerialize, Type typeOfTheObject)
        {
            // Everything is written into memory, and the bytes are returned only after the queue
            // has been fully drained.
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // Clearing the written-object list makes back-reference indexes count from zero in
                // each call, which matches the list the reader rebuilds.
                serializeDataManager.DeserializeTypeList.Clear();
                _serQueue.Clear();
                // The root value is the only item queued up front; everything else is queued by
                // SerializeObject as it reaches arrays, lists, dictionaries and class members.
                _serQueue.Enqueue(new QueuedValue(objectToSerialize, typeOfTheObject));
                
                while (_serQueue.Count > 0)
                {
                    // Items are written strictly in dequeue order, and the reader enqueues its
                    // MemberSetting items in that same order, so any change to when something is
                    // queued here must be mirrored in the Deserialize methods.
                    SerializeObject(writer as BinaryWriter, _serQueue.Dequeue());
                }

                return stream.ToArray();
            }
        }


        /// <summary>
        /// Deserialize from a byte stream
        /// </summary>
        public T Deserialize<T>(byte[] serializedBytes)
        {
            return (T)Deserialize(serializedBytes, typeof(T));
        }

        /// <summary>
        /// Deserialize from a byte stream
        /// </summary>
        public object Deserialize(byte[] serializedBytes, Type typeOfTheObject)
        {
            using (MemoryStream stream = new MemoryStream(serializedBytes))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // The object list is rebuilt from scratch, so a back-reference index read from the
                // stream refers to the n-th class instance created in this call.
                serializeDataManager.DeserializeTypeList.Clear();

                serializeDataManager.DeserializationInfoList.Clear();
                serializeDataManager.deserializeQueue.Clear();

                //Pre-populate the static object. Reference will be object[0]
                serializeDataManager.DeserializationInfoList.Add(new MemberAccessInfo(CreateDefaultValue(typeOfTheObject), -1, null, null, null));
                // Entry 0 starts as the default of the requested type, which is null for reference
                // types, and the root MemberSetting points at it with position 0. DeserializeClass
                // tests for this default to know the root instance still has to be created.
                // Collection readers append their container as entry 1 with parent index 0.
                serializeDataManager.deserializeQueue.Enqueue(new MemberSetting(0, typeOfTheObject, null, null, null));

                // Each dequeued item may enqueue more, so the loop ends only when everything
                // written has been read in its original order. A null item stands for a member the
                // target type lacks; its bytes are read but nothing is stored.
                while (serializeDataManager.deserializeQueue.Count > 0)
                {
                    try
                    {
                        DeserializeObject(reader as BinaryReader, serializeDataManager.deserializeQueue.Dequeue());
                    }
                    catch (EndOfStreamException)
                    {
                        // A truncated byte array surfaces from BinaryReader as
                        // EndOfStreamException and is reported as BytesCorruptedException; other
                        // read failures pass through unchanged.
                        throw new BytesCorruptedException();
                    }
                }

                // Entries are appended in processing order, so a parent always has a lower index
                // than its children. Walking from the last entry down to 1 attaches the deepest
                // objects and containers first, so each one holds its children before it is
                // attached to its own parent. Entry 0 is the root and has no parent.
                for (int i = serializeDataManager.DeserializationInfoList.Count - 1; i > 0; i--)
                {
                    MemberAccessInfo dse = serializeDataManager.DeserializationInfoList[i];

                    #region Array
                    // Arrays, lists and dictionaries are held in ValueContainer wrappers while
                    // they are being filled; the value returned by Object() is what gets stored in
                    // the parent.
                    if (dse.GetValue() is ValueContainer)
                    {
                        //Array.CreateInstance will default integers in the array to zero . Other classes will be null
                        object value = ((ValueContainer)dse.GetValue()).Object();

                        // A container that is a member of a class is set on the parent's instance,
                        // which is found through GetIndex in the same list.
                        if (dse.GetField() != null)
                        {
                            dse.GetField().SetValue(serializeDataManager.DeserializationInfoList[dse.GetIndex()].GetValue(), value);
                        }
                        else if (dse.GetProperty() != null)
                        {
                            dse.GetProperty().SetValue(serializeDataManager.DeserializationInfoList[dse.GetIndex()].GetValue(), value, null);
                        }
                        else if (dse.GetIndex() == 0)
                        {
                            serializeDataManager.DeserializationInfoList[0].SetValue(value);
                        }
                        else
                        {
                            //The index applies to the parent of the array
                            int? index = dse.GetOrder();

                            // A container nested in another container is stored at its slot in the
                            // parent container; GetOrder holds that slot number.
                            if (index != null)
                            {
                                ((ValueContainer)serializeDataManager.DeserializationInfoList[dse.GetIndex()].GetValue()).SetValue(dse.GetOrder().Value, value);
                            }
                        }
                    }
                    #endregion
                    #region Default Values
                    else if (dse.GetField() != null)
                    {
                        // Class instances created by DeserializeClass already had their own
                        // members set during the loop; here the instance itself is attached to the
                        // field of its parent object.
                        dse.GetField().SetValue(serializeDataManager.DeserializationInfoList[dse.GetIndex()].GetValue(), dse.GetValue());
                    }
                    else if (dse.GetProperty() != null)
                    {
                        dse.GetProperty().SetValue(serializeDataManager.DeserializationInfoList[dse.GetIndex()].GetValue(), dse.GetValue(), null);
                    }
                    else
                    {
                        // A class instance that is an element of an array, list or dictionary goes
                        // into the parent container at its order.
                        int? index = dse.GetOrder();

                        if (index != null)
                        {
                            ((ValueContainer)serializeDataManager.DeserializationInfoList[dse.GetIndex()].GetValue()).SetValue(dse.GetOrder().Value, dse.GetValue());
                        }
                    }
                    #endregion
                }

                // Entry 0 now holds the root: a primitive set by DeserializePrimitive, an instance
                // made by DeserializeClass, or a container attached by the pass above.
                return serializeDataManager.DeserializationInfoList[0].GetValue();
            }
        }
        #endregion

        #region Private Functions



        /// <summary>
        /// Writes one queued value: a type header, then a marker byte that is 0 when the value
        /// equals its type's default, and otherwise 1 followed by the payload. For a non-null value
        /// of a non-nullable type the runtime type is used, so a derived object in a base-typed
        /// field is written as its own type. For Nullable&lt;&gt; the declared type is kept and its
        /// underlying type chooses the payload. Example: an int? holding 5 gives the nullable flag,
        /// the Int32 tag, marker 1 and four bytes, while a null int? or an int holding 0 gives only
        /// the header and marker 0.
        /// </summary>
        private void SerializeObject(BinaryWriter writer, QueuedValue s)
        {
            bool isNullable = ValueIsNullableType(s.Type());
            // A null value of a non-nullable type falls back to the declared type, so its header
            // still names a type the reader can check.
            Type valueType = (s.Value() != null && !isNullable) ? s.Value().GetType() : s.Type();
            // The payload is chosen by type, while valueType is what goes into the header.
            Type type = isNullable ? Nullable.GetUnderlyingType(s.Type()) : valueType;

            // The header comes first for every value, even a default one, because the reader
            // always reads a type before it reads the marker.
            SerializeValueType(writer, isNullable, valueType);

            // Default values carry no payload, so the reader must turn marker 0 back into the
            // default of the target type. A struct whose fields are all default is also written
            // this way.
            if (ObjectIsDefault(s.Value(), valueType))
            {
                writer.Write((byte)0);
                return;
            }

            writer.Write((byte)1);

            #region Check Type
            // Primitives, strings, enums, Guid and Uri are written inline. The array, list and
            // dictionary cases below write only their sizes here and queue their contents.
            if (ValueIsPrimitiveType(type))
            {
                SerializePrimitiveType(writer, s.Value(), type);
                return;
            }

            // WriteableBitmap and BitArray are tested before the array and collection checks, and
            // each is written in its own format.
            if (s.Value() is WriteableBitmap)
            {
                BitmapSerializer.WriteBitmap(writer, (WriteableBitmap)s.Value());
                return;
            }

            if (s.Value() is BitArray)
            {
                SerializeBitArray(writer, (BitArray)s.Value());
                return;
            }

            // Only a one-dimensional byte[] is written inline; other arrays queue their elements.
            if (typeof(Array).IsAssignableFrom(type))
            {
                SerializeArray(writer, (Array)s.Value());
                return;
            }

            // IList is tested after Array because arrays also implement IList.
            if (typeof(IList).IsAssignableFrom(type))
            {
                SerializeGenericList(writer, (IList)s.Value());
                return;
            }

            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                SerializeDictionary(writer, (IDictionary)s.Value());
                return;
            }
            #endregion
            #region Class
            #region Object
            // Anything left over is treated as a class or struct and written member by member.
            SerializeClass(writer, s.Value(), type);
            #endregion
            #endregion
        }

        /// <summary>
        /// Reads one value's type header and marker and sends the value to the reader for its kind,
        /// mirroring the checks in SerializeObject. When deserializationInfo is null the bytes are
        /// still read, so the stream stays aligned, but nothing is stored. For an interface, object
        /// or base-class target, the stream's type replaces the target type, so a derived instance
        /// is created as itself. Otherwise the target type stays and DeserializePrimitive converts
        /// the value, which is how an enum field written as an int comes back as the enum.
        /// </summary>
        private void DeserializeObject(BinaryReader reader, MemberSetting deserializationInfo)
        {
            MemberInfo typeInternal = DeserializeValueType(reader);

            // An interface target must be implemented by the stream's type, or the read is
            // rejected before anything is created.
            if (deserializationInfo != null && deserializationInfo.GetTargetType().IsInterface && !deserializationInfo.GetTargetType().IsAssignableFrom((Type)typeInternal))
                throw new SerializerException(string.Format("Serializer ERROR: Type {0} does not match the expected type {1}", typeInternal, deserializationInfo.GetTargetType()));

            if (deserializationInfo != null && (deserializationInfo.GetTargetType() == typeof(object) || deserializationInfo.GetTargetType().IsInterface || deserializationInfo.GetTargetType().IsAssignableFrom((Type)typeInternal)))
                deserializationInfo.SetTargetType((Type)typeInternal);

            // The marker written after the type header; DefaultValue means no payload follows.
            ValueKind code = (ValueKind)reader.ReadByte();

            #region Primitive Type
            if (ValueIsPrimitiveType(typeInternal as Type))
            {
                DeserializePrimitiveType(reader, deserializationInfo, (Type)typeInternal, code);
            }
            #endregion
            #region BitArray
            else if ((typeInternal as Type) == typeof(BitArray))
            {
                DeserializeBitArray(reader, deserializationInfo, (Type)typeInternal, code);
            }
            #endregion
            #region WriteableBitmap
            else if ((Type)typeInternal == typeof(WriteableBitmap))
            {
                DeserializeWriteableBitmap(reader, deserializationInfo, (Type)typeInternal, code);
            }
            #endregion
            #region Array
            else if ((typeInternal as Type).IsArray)
            {
                DeserializeArray(reader, deserializationInfo, (Type)typeInternal, code);
            }
            #endregion
            #region List
            else if (typeof(IList).IsAssignableFrom(typeInternal as Type))
            {
                DeserializeList(reader, deserializationInfo, (Type)typeInternal, code);
            }
            #endregion
            #region Dictionary
            else if (typeof(IDictionary).IsAssignableFrom(typeInternal as Type))
            {
                DeserializeDictionary(reader, deserializationInfo, (Type)typeInternal, code);
            }
            #endregion
            #region Class
            else
            {
                //Create a new instance of the type and put it on the deserialization queue
                try
                {
                    // Activator.CreateInstance inside DeserializeClass throws
                    // MissingMethodException for a type with no public parameterless constructor;
                    // the exception is rethrown here with the type's full name.
                    DeserializeClass(reader, deserializationInfo, (Type)typeInternal, code);
                }
                catch (MissingMethodException myExc)
                {
                    string message = string.Format("Serializer ERROR:  No parameterless constructor defined for type '{0}'.", ((Type)typeInternal).FullName);
                    throw new MissingMethodException(message, myExc);
                }
            }
            #endregion
        }

        #region Deserialize Type processing
        /// <summary>
        /// Reads a WriteableBitmap through BitmapSerializer, or stores null for the default marker;
        /// either way the result is placed as a primitive would be.
        /// </summary>
        private void DeserializeWriteableBitmap(BinaryReader reader, MemberSetting deserializationInfo, Type type, ValueKind code)
        {
            //If the write bitmap is null
            if (code == ValueKind.DefaultValue)
            {
                DeserializePrimitive(deserializationInfo, null, type);
            }
            else
            {
                DeserializePrimitive(deserializationInfo, BitmapSerializer.ReadBitmap(reader), typeof(WriteableBitmap));
            }
        }
        /// <summary>
        /// Writes the bit count as an Int32 and then one Boolean byte per bit, the layout
        /// DeserializeBitArray reads. Example: a BitArray of 10 bits takes 4 + 10 bytes.
        /// </summary>
        private void SerializeBitArray(BinaryWriter writer, BitArray value)
        {
            writer.Write(value.Length);

            bool[] bools = new bool[value.Length];
            value.CopyTo(bools, 0);

            foreach (bool b in bools)
            {
                writer.Write(b);
            }
        }

        /// <summary>
        /// Writes the rank and each dimension's length, then either the raw bytes of a
        /// one-dimensional byte[] or nothing further, since each other element is queued. Example:
        /// an int[2,3] writes 2, 2 and 3 and then queues six int items. foreach walks a
        /// multi-dimensional array with the last index changing fastest, and the reader numbers the
        /// same six slots 0 to 5.
        /// </summary>
        private void SerializeArray(BinaryWriter writer, Array value)
        {

            //This will serialze Char[,]
            int rank = value.Rank;
            writer.Write(rank); //Write the number of dimensions

            for (int i = 0; i < rank; i++)
            {
                writer.Write(value.GetLength(i)); //Write the dimension size
            }

            Type typeOfArrayElement = value.GetType().GetElementType();

            //If we have a byte array, immediatley serialize it
            if (typeOfArrayElement == typeof(byte) && rank == 1)
            {
                // The raw bytes follow the length directly with no per-element headers; the reader
                // depends on rank 1 and element type byte to read them back in one call.
                writer.Write((byte[])value, 0, value.Length);
            }
            else
            {
                //For each item in the array, push it onto the queue
               foreach (var o in value)
               {
                  // Each element is queued with the array's element type as its declared type, so
                  // object[] elements are written under their own runtime types.
                  _serQueue.Enqueue(new QueuedValue(o, typeOfArrayElement as Type));
               }
            }
        }

        /// <summary>
        /// Reads the count-prefixed Boolean sequence written by SerializeBitArray into a new
        /// BitArray, or stores null for the default marker.
        /// </summary>
        private void DeserializeBitArray(BinaryReader reader, MemberSetting deserializationInfo, Type type, ValueKind code)
        {
            if (code == ValueKind.DefaultValue)
            {
                DeserializePrimitive(deserializationInfo, null, type);
            }
            else
            {
                int size = reader.ReadInt32();
                bool[] bools = new bool[size];

                for (int i = 0; i < size; i++)
                {
                    bools[i] = reader.ReadBoolean();
                }

                DeserializePrimitive(deserializationInfo, new BitArray(bools), typeof(BitArray));
            }
        }

        /// <summary>
        /// The code assumes that if we get here, the object is an array.
        /// </summary>
        private void DeserializeArray(BinaryReader reader, MemberSetting deserializationInfo, Type type, ValueKind code)
        {
            //For a null value, there is no reason to create an instance and value in the array object will be null
            if (code == ValueKind.DefaultValue)
            {
                // A null array needs no container, so DeserializePrimitive stores null straight
                // into the target.
                DeserializePrimitive(deserializationInfo, null, type);
                return;
            }

            //Rarely do we have rank > 1
            int rank = reader.ReadInt32();
            // The lengths are kept in an int[] because Array.CreateInstance takes them in that
            // form. Their product is the number of element items that follow; for example, lengths
            // 2 and 3 give 6.
            Array sizeOfDimensensions = new Int32[rank];
            int totalSizeOfArray = 0;

            //Loop through the dimensions
            for (int i = 0; i < rank; i++)
            {
                ((int[])sizeOfDimensensions)[i] = reader.ReadInt32();

                //Total all the dimensions to get the full length of the array
                if (i == 0)
                {
                    totalSizeOfArray = ((int[])sizeOfDimensensions)[i];
                }
                else
                {
                    totalSizeOfArray = totalSizeOfArray * ((int[])sizeOfDimensensions)[i];
                }
            }

            MemberInfo memberInfo = type.GetElementType();

            // When the member is being skipped, a byte[]'s raw bytes still have to be read past so
            // that the next value starts at the right place.
            if (deserializationInfo == null && memberInfo == typeof(byte) && rank == 1)
            {
                reader.ReadBytes(totalSizeOfArray);
                return;
            }

            if (deserializationInfo != null)
            {
                //Put the array object on the list
                if (memberInfo == typeof(byte) && rank == 1)
                {
                    // A byte[] is complete once it has been read, so it is stored directly rather
                    // than through a container and the backward pass.
                    Array bytes = reader.ReadBytes(totalSizeOfArray);
                    DeserializePrimitive(deserializationInfo, (byte[])bytes, typeof(byte[]));
                    return;
                }

                // The new container takes over the parent index, field, property and order of this
                // MemberSetting, so the backward pass in Deserialize can place the finished array
                // where the value belongs.
                serializeDataManager.DeserializationInfoList.Add(new MemberAccessInfo(new ValueContainer(CollectionKind.Array, Array.CreateInstance((memberInfo as Type), (int[])sizeOfDimensensions)), deserializationInfo.GetPosition(), deserializationInfo.GetField(), deserializationInfo.GetProperty(), deserializationInfo.GetOrder()));
            }

            //Queue up items within the array
            for (int i = 0; i < totalSizeOfArray; i++)
            {
                // Each element points at the container just appended, which is the last entry at
                // this moment, and carries its flat slot number as its order.
                serializeDataManager.deserializeQueue.Enqueue(new MemberSetting(serializeDataManager.DeserializationInfoList.Count - 1, (Type)memberInfo, null, null, (int)i));
            }
        }

        /// <summary>
        /// Writes the item count and queues each item with the list's element type as its declared
        /// type. A class deriving from List&lt;T&gt; is looked through to its base to find T, and a
        /// list with no generic argument, such as ArrayList, uses object. Example: class Names :
        /// List&lt;string&gt; gives element type string, so each item is tagged as a string.
        /// </summary>
        private void SerializeGenericList(BinaryWriter writer, IList value)
        {
            int count = value.Count;

            //Write the total size of the collection
            writer.Write(count);

            //Generic lists inherit from the List class.  Need to check base type of object to get the 
            //List type in the dynamic object
            object typeOfCollection = value.GetType();

            //We must have subclassed from generic list.  Try to get the actual list type
            if (((Type)typeOfCollection).BaseType != null && ((Type)typeOfCollection).BaseType.FullName.Contains("System.Collections.Generic.List"))
                typeOfCollection = (typeOfCollection as Type).BaseType;

            //Get list type.  If not specified assume object
            object typeOfObject = (typeOfCollection as Type).IsGenericType ? (typeOfCollection as Type).GetGenericArguments()[0] : typeof(object);

            for (int i = 0; i < count; i++)
            {
                //From the collection (IList) get the next object and push the object onto the queue to serialize
                _serQueue.Enqueue(new QueuedValue(value[i], typeOfObject as Type));
            }
        }

        /// <summary>
        /// Reads the count and creates the list instance, passing the count as capacity where a
        /// constructor takes one. It then registers the instance as a List container and queues one
        /// item per element with slot numbers 0 to count-1. The element type is the list type's
        /// first generic argument, or object when the list type has none.
        /// </summary>
        private void DeserializeList(BinaryReader reader, MemberSetting deserializationInfo, Type type, ValueKind code)
        {
            if (code == ValueKind.DefaultValue)
            {
                DeserializePrimitive(deserializationInfo, null, type);
                return;
            }

            int size = reader.ReadInt32();

            object typeOfCollection = type;


            //We must have subclassed from generic list.  Try to get the actual Dictionary<> type
            if (type.BaseType != null && type.BaseType.FullName.Contains("System.Collections.Generic.Dictionary"))
                typeOfCollection = type.BaseType;

            //Get list type.  If not specified assume object
            System.Reflection.IReflect typeOfObject = (typeOfCollection as Type).IsGenericType ? ((Type)typeOfCollection).GetGenericArguments()[0] : typeof(object);

            //Put the array object on the list - idea is to create a new instance of the object then
            //read it's data into the new instance
            if (deserializationInfo != null)
            {
                // The instance is created before its items are read, so each item's MemberSetting
                // can point at it by index.
                object newInstance = CreateElementInstance(type, size);

                if (newInstance != null)
                    serializeDataManager.DeserializationInfoList.Add(new MemberAccessInfo(new ValueContainer(CollectionKind.List, newInstance), deserializationInfo.GetPosition(), deserializationInfo.GetField(), deserializationInfo.GetProperty(), deserializationInfo.GetOrder()));
            }

            //Generic lists can be deserialized fast
            for (int i = 0; i < size; i++)
            {
                serializeDataManager.deserializeQueue.Enqueue(new MemberSetting(serializeDataManager.DeserializationInfoList.Count - 1, typeOfObject as Type, null, null, (int)i)); 
            }
        }

        /// <summary>
        /// Writes the pair count and queues each key followed by its value. The declared types are
        /// the dictionary's two generic arguments, or object for a non-generic IDictionary such as
        /// Hashtable. A class deriving from Dictionary&lt;K,V&gt; is looked through to its base for
        /// those arguments.
        /// </summary>
        private void SerializeDictionary(BinaryWriter writer, IDictionary value)
        {
            int count = value.Count;

            //Write the total size of the collection
            writer.Write(count);

            //Generic dictionaries inherit from the Dictionary class.  Need to check base type of object to get the 
            //dictionary type in the dynamic object
            object typeOfCollection = value.GetType();

            //We must have subclassed from generic list.  Try to get the actual Dictionary<> type
            if ((typeOfCollection as Type).BaseType != null && (typeOfCollection as Type).BaseType.FullName.Contains("System.Collections.Generic.Dictionary"))
                typeOfCollection = ((Type)typeOfCollection).BaseType;

            //Get list type.  If not specified assume object
            object typeOfKey = (typeOfCollection as Type).IsGenericType ? (typeOfCollection as Type).GetGenericArguments()[0] : typeof(object);

            //Get list type.  If not specified assume object
            System.Reflection.IReflect typeOfValue = (typeOfCollection as Type).IsGenericType ? (typeOfCollection as Type).GetGenericArguments()[1] : typeof(object);

            // Pairs are written in the dictionary's own enumeration order, and the reader pairs
            // keys and values back up by position in the stream.
            foreach (DictionaryEntry de in value)
            {
                //Serialize the key
                _serQueue.Enqueue(new QueuedValue(de.Key, typeOfKey as Type));

                //Serialize the value
                _serQueue.Enqueue(new QueuedValue(de.Value, typeOfValue as Type));
            }
        }

        /// <summary>
        /// Creates the dictionary, registers it as a Dictionary container and queues two items per
        /// pair, the key and then the value, numbered by one running counter. Example: a size of 2
        /// queues orders 0 and 1 for the first key and value and 2 and 3 for the second, so keys
        /// land on even orders and values on odd ones.
        /// </summary>
        private void DeserializeDictionary(BinaryReader reader, MemberSetting deserializationInfo, Type type, ValueKind code)
        {
            if (code == ValueKind.DefaultValue)
            {
                DeserializePrimitive(deserializationInfo, null, type);
                return;
            }

            int size = reader.ReadInt32();

            //Put the array object on the list - idea is to create a new instance of the object then
            //read it's data into the new instance
            if (deserializationInfo != null)
            {
                object newInstance = CreateElementInstance(type, size);

                if (newInstance != null)
                    serializeDataManager.DeserializationInfoList.Add(new MemberAccessInfo(new ValueContainer(CollectionKind.Dictionary, newInstance), deserializationInfo.GetPosition(), deserializationInfo.GetField(), deserializationInfo.GetProperty(), deserializationInfo.GetOrder()));
            }

            object typeOfCollection = type;

            //We must have subclassed from generic list.  Try to get the actual Dictionary<> type
            if ((type as Type).BaseType != null && (type as Type).BaseType.FullName.Contains("System.Collections.Generic.Dictionary"))
                typeOfCollection = type.BaseType;

            //The dictionary  key and value are in the address list
            object typeOfKey = (typeOfCollection as Type).IsGenericType ? (typeOfCollection as Type).GetGenericArguments()[0] : typeof(object);

            //Get list type.  If not specified assume object
            object typeOfValue = (typeOfCollection as Type).IsGenericType ? (typeOfCollection as Type).GetGenericArguments()[1] : typeof(object);

            // index runs across keys and values together, which is why it is kept apart from the
            // loop counter.
            int index = 0;

            for (int i = 0; i < size; i++)
            {
                //Assuming key can never be null
                serializeDataManager.deserializeQueue.Enqueue(new MemberSetting(serializeDataManager.DeserializationInfoList.Count - 1, typeOfKey as Type, null, null, index++));
                serializeDataManager.deserializeQueue.Enqueue(new MemberSetting(serializeDataManager.DeserializationInfoList.Count - 1, typeOfValue as Type, null, null, index++));
            }
        }

        /// <summary>
        /// This method handles object types that inherit from List or are used as object properties or collections
        /// http://msdn.microsoft.com/en-us/library/57ctke0a.aspx
        /// http://msdn.microsoft.com/en-us/library/vstudio/b848yyz6.aspx
        /// </summary>
        private void SerializeClass(BinaryWriter writer, object value, Type type)
        {
            // IndexOf compares with Equals, so an object already written in this call, or one
            // equal to it, is written as a back-reference instead of being written again. This
            // keeps shared references shared and stops a reference cycle from being walked
            // forever. The index is the order in which objects first reached this method.
            int i = serializeDataManager.DeserializeTypeList.IndexOf(value);

            //If the object is already in the list, just serialize it's index
            if (i == -1)
            {
                //Write a 1 for first time serialization (create)
                writer.Write((byte)1);

                //Keep track of the deserialzed object list
                serializeDataManager.DeserializeTypeList.Add(value);

                //Helps performance to cache fields and properties
                object fields = GetFields(type);

                //Get the fields of the class
                writer.Write((ushort)((Dictionary<string, FieldInfo>)fields).Count);

                // Each field's value is queued for later, but its name is written now, so the
                // stream holds all the names here and the values afterwards in the same order. The
                // reader matches the names against its own type and queues one slot per name.
                foreach (var f in (Dictionary<string, FieldInfo>)fields)
                {
                    _serQueue.Enqueue(new QueuedValue(f.Value.GetValue(value), f.Value.FieldType));
                    writer.Write(f.Key);
                }

                //Get the properties of the class
                {
                    // Properties use the same layout as fields: a 16-bit count, then the names,
                    // with the values queued. Only properties with a public setter are included.
                    object properties = GetProperties(type);

                    writer.Write((ushort)((Dictionary<string, PropertyInfo>)properties).Count);

                    foreach (var p in (Dictionary<string, PropertyInfo>)properties)
                    {
                        _serQueue.Enqueue(new QueuedValue(p.Value.GetValue(value, null), p.Value.PropertyType));
                        writer.Write(p.Key);
                    }
                }
            }
            else
            {
                //Write the object index in the serialized list
                writer.Write((byte)0);
                // A back-reference is marker 0 plus the Int32 position in the written-object list,
                // which the reader looks up in the list it builds in the same order. Example: the
                // second distinct object written is referenced as 1.
                writer.Write(i);
            }

        }

        /// <summary>
        /// Handles a class value in one of three places: the root, a field or property of a parent
        /// object, or a slot in a parent container. The default marker stores the type's default,
        /// and a create byte of 0 resolves a back-reference from the object list. Otherwise a new
        /// instance is created with Activator, recorded in both lists, and its member names are
        /// read by DeserializeClassMembers. When deserializationInfo is null the bytes are only
        /// read past.
        /// </summary>
        private void DeserializeClass(BinaryReader reader, MemberSetting deserializationInfo, Type type, ValueKind code)
        {
            if (deserializationInfo != null)
            {
                MemberAccessInfo parent = serializeDataManager.DeserializationInfoList[deserializationInfo.GetPosition()];

                //The root object is created here
                if (deserializationInfo.GetPosition() == 0 && object.Equals(parent.GetValue(), CreateDefaultValue(deserializationInfo.GetTargetType())))
                {
                    // Types with the same short Name are accepted, so the stream may name a type
                    // from a different namespace or assembly than the requested one.
                    if (type != deserializationInfo.GetTargetType() && type.Name != deserializationInfo.GetTargetType().Name)
                    {
                        throw new SerializerException(string.Format("Serializer ERROR: Type {0} does not match the expected type {1}", type, deserializationInfo.GetTargetType()));
                    }

                    if (code == ValueKind.DefaultValue)
                    {
                        parent.SetValue(CreateDefaultValue(deserializationInfo.GetTargetType()));
                        return;
                    }

                    // Consumes the create-or-reference byte that SerializeClass wrote; the root is
                    // always new here because the object list is still empty.
                    reader.ReadByte();
                    object rootInstance = Activator.CreateInstance(deserializationInfo.GetTargetType());
                    parent.SetValue(rootInstance);
                    // Adding the root first keeps this list in step with the serializer's, where
                    // the root was also the first object seen.
                    serializeDataManager.DeserializeTypeList.Add(rootInstance);
                }

                if (deserializationInfo.GetField() != null)
                {
                    if (code == ValueKind.DefaultValue)
                    {
                        deserializationInfo.GetField().SetValue(parent.GetValue(), CreateDefaultValue(deserializationInfo.GetTargetType()));
                        return;
                    }

                    //An existing object is referenced by its index
                    if (reader.ReadByte() == 0)
                    {
                        int objectIndex = reader.ReadInt32();
                        deserializationInfo.GetField().SetValue(parent.GetValue(), serializeDataManager.DeserializeTypeList[objectIndex]);
                        return;
                    }

                    object newInstance = Activator.CreateInstance(deserializationInfo.GetTargetType());
                    // The new entry is appended last, which DeserializeClassMembers relies on when
                    // it points the members at Count - 1.
                    serializeDataManager.DeserializationInfoList.Add(new MemberAccessInfo(newInstance, deserializationInfo.GetPosition(), deserializationInfo.GetField(), deserializationInfo.GetProperty(), null));
                    serializeDataManager.DeserializeTypeList.Add(newInstance);
                }
                else if (deserializationInfo.GetProperty() != null)
                {
                    if (code == ValueKind.DefaultValue)
                    {
                        deserializationInfo.GetProperty().SetValue(parent.GetValue(), CreateDefaultValue(deserializationInfo.GetTargetType()), null);
                        return;
                    }

                    //An existing object is referenced by its index
                    if (reader.ReadByte() == 0)
                    {
                        int objectIndex = reader.ReadInt32();
                        deserializationInfo.GetProperty().SetValue(parent.GetValue(), serializeDataManager.DeserializeTypeList[objectIndex], null);
                        return;
                    }

                    object newInstance = Activator.CreateInstance(deserializationInfo.GetTargetType());
                    serializeDataManager.DeserializationInfoList.Add(new MemberAccessInfo(newInstance, deserializationInfo.GetPosition(), deserializationInfo.GetField(), deserializationInfo.GetProperty(), null));
                    serializeDataManager.DeserializeTypeList.Add(newInstance);
                }
                else
                {
                    int? index = deserializationInfo.GetOrder();

                    // With no field, property or order, the value is the root, which was handled
                    // above.
                    if (index.HasValue)
                    {
                        if (code == ValueKind.DefaultValue)
                        {
                            ((ValueContainer)parent.GetValue()).SetValue(deserializationInfo.GetOrder().Value, CreateDefaultValue(deserializationInfo.GetTargetType()));
                            return;
                        }

                        //An existing object is referenced by its index
                        if (reader.ReadByte() == 0)
                        {
                            int objectIndex = reader.ReadInt32();
                            ((ValueContainer)parent.GetValue()).SetValue(deserializationInfo.GetOrder().Value, serializeDataManager.DeserializeTypeList[objectIndex]);
                            return;
                        }

                        object newInstance = Activator.CreateInstance(deserializationInfo.GetTargetType());
                        // The slot number is stored with the new entry so the backward pass in
                        // Deserialize can put the finished instance into the container.
                        serializeDataManager.DeserializationInfoList.Add(new MemberAccessInfo(newInstance, deserializationInfo.GetPosition(), null, null, deserializationInfo.GetOrder().Value));
                        serializeDataManager.DeserializeTypeList.Add(newInstance);
                    }
                }
            }
            else if (reader.ReadByte() == 0)
            {
                reader.ReadInt32();
                return;
            }

            // Reached for each newly created instance and for skipped ones; back-references and
            // default markers have already returned.
            DeserializeClassMembers(reader, deserializationInfo);
        }

        /// <summary>
        /// Reads the field and property names of a class and queues up their values
        /// </summary>
        private void DeserializeClassMembers(BinaryReader reader, MemberSetting deserializationInfo)
        {
            // Both counts are 16-bit, matching the ushort counts SerializeClass writes. Each name
            // gets exactly one queued item: a MemberSetting when the target type has a matching
            // member, or null when it does not. This way the values that follow are still consumed
            // in order after members are renamed or removed.
            ushort fieldCount = reader.ReadUInt16();

            for (int i = 0; i < fieldCount; i++)
            {
                string fieldName = reader.ReadString();

                if (deserializationInfo == null)
                {
                    serializeDataManager.deserializeQueue.Enqueue(null);
                }
                else
                {
                    FieldInfo field = GetFieldInformation(deserializationInfo.GetTargetType(), fieldName);

                    if (field == null)
                    {
                        serializeDataManager.deserializeQueue.Enqueue(null);
                    }
                    else
                    {
                        // Count - 1 is the instance just appended by DeserializeClass, or the root
                        // at entry 0.
                        serializeDataManager.deserializeQueue.Enqueue(new MemberSetting(serializeDataManager.DeserializationInfoList.Count - 1, field.FieldType, field, null, null));
                    }
                }
            }

            ushort propertyCount = reader.ReadUInt16();

            for (int i = 0; i < propertyCount; i++)
            {
                string propertyName = reader.ReadString();

                if (deserializationInfo == null)
                {
                    serializeDataManager.deserializeQueue.Enqueue(null);
                }
                else
                {
                    PropertyInfo property = GetPropertyInformation(deserializationInfo.GetTargetType(), propertyName);

                    if (property == null)
                    {
                        serializeDataManager.deserializeQueue.Enqueue(null);
                    }
                    else
                    {
                        // Properties are matched only among those with a public setter, the same
                        // set the writing side uses.
                        serializeDataManager.deserializeQueue.Enqueue(new MemberSetting(serializeDataManager.DeserializationInfoList.Count - 1, property.PropertyType, null, property, null));
                    }
                }
            }
        }
        #endregion
        #region Primitive Processing

        /// <summary>
        /// Stores a finished value where deserializationInfo says: on a field or property of the
        /// parent entry's object, in a slot of the parent container, or in the entry itself for the
        /// root. When the stream's type differs from the target type, the value is first converted
        /// through ChangeType. Example: an enum-typed field whose value arrived as int 2 gets
        /// Enum.ToObject applied before it is set. A null deserializationInfo drops the value.
        /// </summary>
        private void DeserializePrimitive(MemberSetting deserializationInfo, object value, Type type)
        {
            if (deserializationInfo != null)
            {
                if (type != deserializationInfo.GetTargetType())
                {
                    //For collections of primitives, the primitive type cannot be determined from the Deserialize.  So convert here when we update the object
                    value = ChangeType(value, type, deserializationInfo.GetTargetType());
                }

                MemberAccessInfo b = serializeDataManager.DeserializationInfoList[deserializationInfo.GetPosition()];

                if (deserializationInfo.GetField() != null)
                {
                    deserializationInfo.GetField().SetValue(((MemberAccessInfo)b).GetValue(), value);
                }
                else if (deserializationInfo.GetProperty() != null)
                {
                    deserializationInfo.GetProperty().SetValue(((MemberAccessInfo)b).GetValue(), value, null);
                }
                else if (deserializationInfo.GetOrder() != null)
                {
                    ((ValueContainer)b.GetValue()).SetValue(deserializationInfo.GetOrder().Value, value);
                }
                else
                {
                    ((MemberAccessInfo)b).SetValue(value);
                }
            }
        }

        /// <summary>
        /// Turns the marker into a value. DefaultValue gives the type's default without reading,
        /// NewObject reads the payload using the underlying type of a Nullable&lt;&gt;, and any
        /// other marker throws. Example: for int? with a payload, four bytes are read as an int.
        /// </summary>
        private void DeserializePrimitiveType(BinaryReader reader, MemberSetting deserializationInfo, Type type, ValueKind code)
        {
            object value;
            MemberInfo typeInternal;

            //For a null value, there is no reason to create an instance and the value will be 0 or null for the type
            switch (code)
            {
                case ValueKind.DefaultValue:
                    {
                        value = CreateDefaultValue(type);
                        break;
                    }
                case ValueKind.NewObject:
                    {
                        typeInternal = ValueIsNullableType(type) ? Nullable.GetUnderlyingType(type) : type;
                        value = DeserializePrimitiveType(reader, (Type)typeInternal);
                        break;
                    }
                default:
                    {
                        throw new SerializerException(String.Format("Deserialization type by tag {0} is not possible", code));
                    }
            }

            DeserializePrimitive(deserializationInfo, value, type);

        }
        #endregion
        #region Object methods
        /// <summary>
        /// Returns a boxed zero-filled instance for a value type and null otherwise. For a
        /// Nullable&lt;&gt; type Activator returns null, so a null nullable counts as the default.
        /// </summary>
        private static object CreateDefaultValue(Type objectType)
        {
                return objectType.IsValueType ? Activator.CreateInstance(objectType) : null;

        }

        /// <summary>
        /// Decides whether a value is written with marker 0 and no payload. Example: 0 for int,
        /// false for bool, and null for any reference type.
        /// </summary>
        private static bool ObjectIsDefault(object value, Type type)
        {
            return object.Equals(value, CreateDefaultValue(type));
        }
        #endregion
        #region Type methods


        /// <summary>
        /// Decides which types are written inline by SerializePrimitiveType: primitives, decimal,
        /// DateTime, TimeSpan, string, enums, Guid and Uri, plus Nullable&lt;&gt; of any of these.
        /// The same test decides in DeserializeObject that a value is read by
        /// DeserializePrimitiveType.
        /// </summary>
        private static bool ValueIsPrimitiveType(Type type)
        {
            Type mytype = ValueIsNullableType(type) ? Nullable.GetUnderlyingType(type) : type;

            return (mytype as Type).IsPrimitive
               || mytype as Type == typeof(decimal)
               || (mytype as Type) == typeof(DateTime)
               || mytype as Type == typeof(TimeSpan)
               || (mytype as Type) == typeof(string)
               || ((Type)mytype).IsEnum
               || (mytype as Type) == typeof(Guid)
               || (mytype as Type) == typeof(Uri);
        }

        /// <summary>
        /// True for Nullable&lt;T&gt; of any T.
        /// </summary>
        private static bool ValueIsNullableType(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }
        /// <summary>
        /// Writes the type header: the nullable flag, then a TypeTag for the underlying type, and
        /// the assembly-qualified name only for the Custom tag. All enums share one Enum tag, which
        /// the reader maps to int, so the enum type is recovered from the declared target. Arrays
        /// other than object[], and all lists, dictionaries and classes, fall to Custom; a
        /// List&lt;int&gt;, for example, writes the flag, the Custom tag and the list type's name.
        /// </summary>
        private static void SerializeValueType(BinaryWriter writer, bool IsNullable, Type type)
        {
            //0 = nullable, 1 = non-nullable
            writer.Write(IsNullable ? (byte)0 : (byte)1);

            Type valueTypeToProcess = IsNullable ? Nullable.GetUnderlyingType(type) : type;

            if (valueTypeToProcess == typeof(bool))
            {
                writer.Write((byte)TypeTag.Boolean);
                return;
            }

            if (valueTypeToProcess as Type == typeof(byte))
            {
                writer.Write((byte)TypeTag.Byte);
                return;
            }

            if (valueTypeToProcess == typeof(char))
            {
                writer.Write((byte)TypeTag.Char);
                return;
            }

            if (valueTypeToProcess == typeof(decimal))
            {
                writer.Write((byte)TypeTag.Decimal);
                return;
            }

            if (valueTypeToProcess == typeof(double))
            {
                writer.Write((byte)TypeTag.Double);
                return;
            }

            if (valueTypeToProcess as Type == typeof(float))
            {
                writer.Write((byte)TypeTag.Single);
                return;
            }

            if (valueTypeToProcess == typeof(int))
            {
                writer.Write((byte)TypeTag.Int32);
                return;
            }

            if (valueTypeToProcess as Type == typeof(long))
            {
                writer.Write((byte)TypeTag.Int64);
                return;
            }

            if (valueTypeToProcess == typeof(sbyte))
            {
                writer.Write((byte)TypeTag.SByte);
                return;
            }

            if (valueTypeToProcess as Type == typeof(short))
            {
                writer.Write((byte)TypeTag.Int16);
                return;
            }

            //Implicilty supports null
            if (valueTypeToProcess as Type == typeof(string))
            {
                writer.Write((byte)TypeTag.String);
                return;
            }

            if (valueTypeToProcess as Type == typeof(uint))
            {
                writer.Write((byte)TypeTag.UInt32);
                return;
            }

            if (valueTypeToProcess == typeof(ulong))
            {
                writer.Write((byte)TypeTag.UInt64);
                return;
            }

            if (valueTypeToProcess == typeof(ushort))
            {
                writer.Write((byte)TypeTag.UInt16);
                return;
            }

            if (valueTypeToProcess == typeof(DateTime))
            {
                writer.Write((byte)TypeTag.DateTime);
                return;
            }

            if (valueTypeToProcess == typeof(TimeSpan))
            {
                writer.Write((byte)TypeTag.TimeSpan);
                return;
            }

            if (valueTypeToProcess as Type == typeof(Guid))
            {
                writer.Write((byte)TypeTag.Guid);
                return;
            }

            if (valueTypeToProcess as Type == typeof(Uri))
            {
                writer.Write((byte)TypeTag.Uri);

                return;
            }


            if (valueTypeToProcess == typeof(BitArray))
            {
                writer.Write((byte)TypeTag.BitArray);
                return;
            }

            if (valueTypeToProcess == typeof(WriteableBitmap))
            {
                writer.Write((byte)TypeTag.WriteableBitmap);
                return;
            }

            //Enum
            if (((Type)valueTypeToProcess).IsEnum)
            {
                writer.Write((byte)TypeTag.Enum);
                return;
            }

            //Implicilty supports null
            if (valueTypeToProcess as Type == typeof(object[]))
            {
                writer.Write((byte)TypeTag.ObjectArray);
                return;
            }

            //Custom type processing
            writer.Write((byte)TypeTag.Custom);
            // BinaryWriter writes the name with a length prefix, which ReadString in
            // DeserializeValueType reads back.
            writer.Write(((Type)valueTypeToProcess).AssemblyQualifiedName);
        }

        /// <summary>
        /// Resolves a type name read from the stream in three steps. It tries Type.GetType on the
        /// full name, then on the name with version, culture and public key token removed, then
        /// searches the calling assembly by short name. Only successful lookups are cached, so an
        /// unknown name is searched again each time before SerializerException is thrown. The
        /// exception is built from errorMessage formatted around the name, with any exception from
        /// the second step as its inner exception.
        /// </summary>
        public static Type GetCustomType(string typeName, string errorMessage)
        {
            if (cache_deserialize.ContainsKey(typeName))
            {
                return cache_deserialize[typeName];
            }

            Exception exSerializerException = null;

            //http://connect.microsoft.com/VisualStudio/feedback/ViewFeedback.aspx?FeedbackID=97145
            Type type;
            try
            {
                // throwOnError false makes a missing type come back as null, and other exceptions
                // are caught as well so that the later steps still get a chance.
                type = Type.GetType(typeName, false);
            }
            catch (Exception)
            {
                type = null;
            }

            if (!(type is Type))
            {
                //Sl3 messes up typename sometimes, try to strip out the public token
                try
                {
                    string fixedTypeName = FixTypeName(typeName);
                    type = Type.GetType(fixedTypeName, false);
                }
                catch (Exception exc)
                {
                    exSerializerException = exc;
                }
            }

            if (!(type is Type))
            {
               type = GetTypeFromAssembly(_callingAssembly, typeName);
            }

            if (!(type is Type))
            {
                throw new SerializerException(string.Format(errorMessage, typeName), exSerializerException);
            }
            else
            {
                cache_deserialize.Add(typeName, type as Type);
                return type as Type;
            }
        }

        /// <summary>
        /// http://stackoverflow.com/questions/8156451/serilization-no-assembly-information
        /// </summary>
        private static string FixTypeName(string typeName)
        {
            // Names with no version or token are returned unchanged. Otherwise the suffix from ',
            // Version=' through the token is cut wherever it occurs, including inside generic
            // arguments, leaving parts such as 'Namespace.Type, Assembly'.
            if (!typeName.Contains(", Version=") && !typeName.Contains(", PublicKeyToken="))
            {
                return typeName;
            }

            return _regexTypeFix.Replace(typeName, string.Empty);
        }

        /// <summary>
        /// Reads the header written by SerializeValueType and returns the type it names. Each tag
        /// maps to a fixed type, except Custom, whose name is resolved, and Enum, which becomes
        /// int. The result is wrapped in Nullable&lt;T&gt; when the flag says nullable, and an
        /// unknown tag or flag throws SerializerException.
        /// </summary>
        private static Type DeserializeValueType(BinaryReader reader)
        {
            // Two bytes are always read, in the order SerializeValueType wrote them.
            NullableFlag nullableFlag = (NullableFlag)reader.ReadByte();
            TypeTag typeBinary = (TypeTag)reader.ReadByte();

            Type typeFromBytes;
            switch (typeBinary)
            {
                case TypeTag.Custom:
                    {
                        string typeName = reader.ReadString();

                        // errorMessage holds a {0} placeholder that GetCustomType fills with the
                        // name.
                        typeFromBytes = GetCustomType(typeName, "Serializer ERROR: Cannot find type {0}");

                        break;
                    }
                case TypeTag.Boolean:
                    {
                        typeFromBytes = typeof(bool);
                        break;
                    }
                case TypeTag.Byte:
                    {
                        typeFromBytes = typeof(byte);
                        break;
                    }
                case TypeTag.Char:
                    {
                        typeFromBytes = typeof(char);
                        break;
                    }
                case TypeTag.Decimal:
                    {
                        typeFromBytes = typeof(decimal);
                        break;
                    }
                case TypeTag.Double:
                    {
                        typeFromBytes = typeof(double);
                        break;
                    }
                case TypeTag.Single:
                    {
                        typeFromBytes = typeof(float);
                        break;
                    }
                case TypeTag.Int32:
                    {
                        typeFromBytes = typeof(int);
                        break;
                    }
                case TypeTag.Int64:
                    {
                        typeFromBytes = typeof(long);
                        break;
                    }
                case TypeTag.SByte:
                    {
                        typeFromBytes = typeof(sbyte);
                        break;
                    }
                case TypeTag.Int16:
                    {
                        typeFromBytes = typeof(short);
                        break;
                    }
                case TypeTag.String:
                    {
                        typeFromBytes = typeof(string);
                        break;
                    }
                case TypeTag.UInt32:
                    {
                        typeFromBytes = typeof(uint);
                        break;
                    }
                case TypeTag.UInt64:
                    {
                        typeFromBytes = typeof(ulong);
                        break;
                    }
                case TypeTag.UInt16:
                    {
                        typeFromBytes = typeof(ushort);
                        break;
                    }
                case TypeTag.DateTime:
                    {
                        typeFromBytes = typeof(DateTime);
                        break;
                    }
                case TypeTag.TimeSpan:
                    {
                        typeFromBytes = typeof(TimeSpan);
                        break;
                    }
                case TypeTag.Guid:
                    {
                        typeFromBytes = typeof(Guid);
                        break;
                    }
                case TypeTag.Uri:
                    {
                        typeFromBytes = typeof(Uri);
                        break;
                    }
                case TypeTag.BitArray:
                {
                    typeFromBytes = typeof(BitArray);
                    break;
                }
                case TypeTag.WriteableBitmap:
                    {
                        typeFromBytes = typeof(WriteableBitmap);
                        break;
                    }
                case TypeTag.Enum:
                    {
                        // An enum is read as int, and DeserializePrimitive converts it to the enum
                        // type declared by the target field or property.
                        typeFromBytes = typeof(int);
                        break;
                    }
                case TypeTag.ObjectArray:
                    {
                        typeFromBytes = typeof(object[]);
                        break;
                    }
                default:
                    throw new SerializerException(string.Format("Deserialization type by code {0} is not supported", typeBinary));
            }

            //Nullable<> type support
            switch (nullableFlag)
            {
                case NullableFlag.NotNullable:
                    {
                        return typeFromBytes as Type;
                    }
                case NullableFlag.Nullable:
                    {
                        // Example: the Int32 tag with the nullable flag gives int?, which
                        // DeserializePrimitiveType unwraps again to read four bytes.
                        Type nullableType = typeof(Nullable<>).MakeGenericType(new Type[] { (Type)typeFromBytes });
                        return nullableType as Type;
                    }
                default:
                    throw new SerializerException(string.Format("Unable to read type information of type {0}", typeBinary));
            }
        }

        #endregion
        #region Object methods

        /// <summary>
        /// Writes the payload of an inline value with BinaryWriter, in a fixed layout per type that
        /// DeserializePrimitiveType reads back in the same order; for Nullable&lt;&gt; the type
        /// passed in is already the underlying type. Strings are length-prefixed, DateTime and
        /// TimeSpan are written as Int64 ticks, Guid as its 16 bytes, Uri as its original string
        /// and an enum as its Int32 value.
        /// </summary>
        private static void SerializePrimitiveType(BinaryWriter writer, object value, Type type)
        {
            if (type == typeof(bool))
            {
                writer.Write((bool)value);
                return;
            }

            if (type as Type == typeof(byte))
            {
                writer.Write((byte)value);
                return;
            }

            if (type as Type == typeof(char))
            {
                // BinaryWriter encodes a char as UTF-8, so one char takes one to three bytes;
                // ReadChar decodes it with the same default encoding.
                writer.Write((char)value);
                return;
            }

            if (type as Type == typeof(decimal))
            {
                // decimal.GetBits returns four ints: the low, middle and high parts of the 96-bit
                // integer, then a flags word holding the scale and sign. Example: 1.5m gives 15,
                // 0, 0 and a flags word with scale 1.
                int[] bits = decimal.GetBits((decimal)value);

                foreach (int i in bits as int[])
                {
                    writer.Write(i);
                }

                return;
            }

            if (type as Type == typeof(double))
            {
                writer.Write((double)value);
                return;
            }

            if (type == typeof(float))
            {
                writer.Write((float)value);
                return;
            }

            if (type as Type == typeof(int))
            {
                writer.Write((int)value);
                return;
            }

            if (type as Type == typeof(long))
            {
                writer.Write((long)value);
                return;
            }

            if (type as Type == typeof(sbyte))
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
                // A null string never reaches here, because null is the default for string and is
                // written with marker 0.
                writer.Write((string)value);
                return;
            }

            if (type as Type == typeof(uint))
            {
                writer.Write((uint)value);
                return;
            }

            if (type == typeof(ulong))
            {
                writer.Write((ulong)value);
                return;
            }

            if (type == typeof(ushort))
            {
                writer.Write((ushort)value);
                return;
            }

            if (type == typeof(DateTime))
            {
                // Only Ticks are written, so DateTimeKind is not kept, and a value read back has
                // Kind Unspecified.
                writer.Write(((DateTime)value).Ticks);
                return;
            }

            if (type == typeof(TimeSpan))
            {
                writer.Write(((TimeSpan)value).Ticks);
                return;
            }

            if (type as Type == typeof(Guid))
            {
                byte[] bytes = ((Guid)value).ToByteArray();
                writer.Write(bytes);

                return;
            }

            if (type == typeof(Uri))
            {
                // OriginalString keeps the text as it was given, including relative forms; the
                // reader rebuilds it with UriKind.RelativeOrAbsolute.
                writer.Write((string)((Uri)value).OriginalString);
                return;
            }


            if (((Type)type).IsEnum)
            {
                // The enum's numeric value is written as an Int32, matching the Enum tag that the
                // reader maps to int.
                writer.Write(Convert.ToInt32(value));
                return;
            }
            else
            {
                throw new SerializerException(String.Format("Serializing value of type {0} is not possible", value.GetType()));
            }
        }

        /// <summary>
        /// Reads a payload of the given non-nullable type in the layout SerializePrimitiveType
        /// wrote. An enum never arrives here under its own type, because its tag is read as int.
        /// </summary>
        private static object DeserializePrimitiveType(BinaryReader reader, Type type)
        {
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
                int[] dest = new int[4];
                for (int i = 0; i < 4; i++)
                {
                    dest[i] = reader.ReadInt32();
                }

                // Bit 31 of the flags word is the sign and bits 16 to 23 hold the scale. Example:
                // flags 0x80020000 with parts 12345, 0 and 0 gives -123.45.
                bool isNegative = ((dest[3] >> 31) & 1) == 1;
                byte exponent = (byte)((dest[3] >> 16) & 0xFF);

                return new decimal(dest[0], dest[1], dest[2], isNegative, exponent);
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
                // The 16 bytes are read in the order Guid.ToByteArray wrote them.
                return new Guid(reader.ReadBytes(16));
            }

            if (type == typeof(Uri))
            {
                return new Uri(reader.ReadString(), UriKind.RelativeOrAbsolute);
            }

            throw new SerializerException(String.Format("Deserialization of type {0} is not possible", type));
        }

        #endregion
        #region Object methods

        /// <summary>
        /// This will return a dictionary of the public instance fields for the object that are not ignored
        /// </summary>
        private static Dictionary<string, FieldInfo> GetFields(Type type)
        {
            // The lock lets concurrent serializers build each type's map only once. The map is
            // keyed by field name, which is how names read from the stream are matched back. It
            // holds public instance fields, inherited public ones included, minus those
            // IsMemberIgnored rejects.
            lock (cache_fields)
            {
                if (cache_fields.ContainsKey(type))
                {
                    return cache_fields[type];
                }

                var list =
                   type.GetFields(BindingFlags.SetField | BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance)
                       .Where(p => !IsMemberIgnored(type, p))
                         .ToDictionary(p => p.Name);
                cache_fields[type] = list;
                return list;
            }
        }
        /// <summary>
        /// A member is skipped when its name is listed in IgnoreProperties under exactly this type,
        /// or when one of its attributes has a type name containing CompilerGeneratedAttribute or
        /// IgnoreAttribute, such as XmlIgnoreAttribute. The list is looked up by the type being
        /// walked, so names registered for a base type do not apply to a derived type.
        /// </summary>
        private static bool IsMemberIgnored(Type type, MemberInfo p)
        {
            if (IgnoreProperties.ContainsKey(type) && IgnoreProperties[type].Contains(p.Name))
            {
                return true;
            }

            string attribute = GetAttributes(p);

            //Backing fields created by the compiler will have this
            if (attribute.Contains("CompilerGeneratedAttribute") || attribute.Contains("IgnoreAttribute"))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Joins the type names of all attributes, inherited ones included, into one string for the
        /// substring tests in IsMemberIgnored. Example: XmlIgnore and Obsolete give
        /// 'XmlIgnoreAttributeObsoleteAttribute', and no attributes give an empty string.
        /// </summary>
        private static string GetAttributes(MemberInfo p)
        {
            string attributes = string.Empty;

            if (p != null)
            {
                var attribs = p.GetCustomAttributes(true);

                if (attribs != null)
                {
                    foreach (Attribute pa in attribs)
                    {
                        attributes = attributes + pa.GetType().Name;
                    }
                }
            }

            return attributes;
        }

        /// <summary>
        /// This will return a dictionary of the public instance properties for the object with a setter that are not ignored
        /// </summary>
        private static Dictionary<string, PropertyInfo> GetProperties(Type type)
        {
            // Uses the same caching and locking as GetFields. Only properties with a public set
            // accessor are kept, so get-only properties are neither written nor restored.
            lock (cache_proeprties)
            {
                if (cache_proeprties.ContainsKey(type))
                {
                    return cache_proeprties[type];
                }

                var list =
                          type.GetProperties(BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance)
                          .Where(p => p.GetSetMethod() != null && !IsMemberIgnored(type, p))
                            .ToDictionary(p => p.Name);

                cache_proeprties[type] = list;
                return list;
            }
        }

        #endregion
        #region Get Values/fields/members

        /// <summary>
        /// Returns null for a name the type no longer has or now ignores, which makes
        /// DeserializeClassMembers queue a null item so that value is skipped.
        /// </summary>
        private static FieldInfo GetFieldInformation(Type type, string fieldName)
        {
            var fields = GetFields(type);

            return !fields.ContainsKey(fieldName) ? null : fields[fieldName];
        }

        /// <summary>
        /// Returns null when the name is missing, ignored or has no public setter.
        /// </summary>
        private static PropertyInfo GetPropertyInformation(Type type, string propertyName)
        {
            var properties = GetProperties(type);

            return !properties.ContainsKey(propertyName) ? null : properties[propertyName];
        }


        #endregion
        #region Private Invoke

        /// <summary>
        /// Sometimes the type and value are different even though the underlying object has the correct type.
        /// Primarily works around two issues :
        /// 1)  http://stackoverflow.com/questions/3531318/convert-changetype-to-nullablet
        /// 2)  https://connect.microsoft.com/VisualStudio/feedback/details/364319/convert-changetype-yields-invalidcastexception-when-source-type-is-primitive-a
        /// </summary>
        public static object ChangeType(object value, Type valueType, Type conversionType)
        {
            // A Nullable<> target is reduced to its underlying type, and a null value converts to
            // null with no further checks.
            if (ValueIsNullableType(conversionType))
            {
                if (value == null)
                {
                    return null;
                }

                conversionType = Nullable.GetUnderlyingType(conversionType);
            }

            // A Nullable<> source is allowed only when converting to string or from int? to an
            // enum; any other nullable source is rejected.
            if (ValueIsNullableType(valueType))
            {
                var targetType = Nullable.GetUnderlyingType(valueType);

                //String is a nullable type in code.  For conversions to string, strip the nullable type off the value because
                //the value is not null
                if (conversionType == typeof(string) || (targetType as Type == typeof(int) && conversionType.IsEnum))
                {
                    valueType = (Type)targetType;
                }
                else
                {
                    //For everything else, it is an error
                    ThrowException(valueType, conversionType, value);
                }
            }

             //In the event we are casting a primitive to a char
            if (valueType ==  typeof(char) && conversionType != typeof(string))
            {
                // Going through UInt16 turns the char into its numeric code, which
                // Convert.ChangeType can then take to a numeric target. Example: 'A' with an int
                // target becomes 65.
                value = Convert.ToUInt16(value);
            }

             //For enum processing
            if (valueType.IsPrimitive && conversionType == typeof(char) && valueType != conversionType)
            {
                // A numeric value of another type is never turned into a char here; only a char
                // source can produce a char.
                ThrowException(valueType, conversionType, value);
            }

            object convertedValue = null;
            try
            {
               //For the case where we have converted an enum to an int and now we need to convert the enum back
               if (valueType == typeof(int) && conversionType.IsEnum)
               {
                   // Enum.ToObject accepts the int even when it matches no named member of the
                   // enum.
                   convertedValue = Enum.ToObject(conversionType, value);
               }
               else
               {
                   // The current culture affects only conversions to or from strings.
                   convertedValue = Convert.ChangeType(value, conversionType, CultureInfo.CurrentCulture);
               }
                

                // A double beyond the float range converts to infinity rather than failing, so
                // that result is rejected here. Example: 1e40 as a double would otherwise become
                // float.PositiveInfinity.
                if (conversionType == typeof(float) && float.IsInfinity((float) convertedValue))
                {
                    ThrowException(valueType, conversionType, value);
                }
            }
            catch
            {
                // Any conversion failure, including FormatException and OverflowException, becomes
                // an InvalidCastException naming both types and the value.
                ThrowException(valueType, conversionType, value);
            }

            return convertedValue;
        }

        /// <summary>
        /// Always throws InvalidCastException. The value's ToString is guarded so that a failing
        /// ToString cannot replace the cast error with a different exception.
        /// </summary>
        private static void ThrowException(Type valueType, Type conversionType, object value)
        {
            string foo = string.Empty;

            try
            {
                foo = value != null ? value.ToString() : "[null]";
            }
            catch (Exception)
            {
                //intentionally empty
            }

            throw new InvalidCastException(String.Format("Deserializer ERROR:  Unable to cast type {0} to conversion type {1} conversionType {2}",
                  valueType, conversionType, foo));
        }

        /// <summary>
        /// Returns the type information from the current assembly or from types defined in a different assembly.
        /// </summary>
        private static Type GetTypeFromAssembly(Assembly assembly, string typeName)
        {
            // Scans the assembly for a type whose short Name equals typeName and caches each hit
            // under that name. A miss returns null and is not cached, so the scan runs again next
            // time, and when several namespaces share the name the first match is used.
            lock (cache_customtype)
            {
                if (cache_customtype.ContainsKey(typeName))
                {
                    return cache_customtype[typeName];
                }

                //Can't find type using Type.GetType
                Type type = assembly.GetTypes().FirstOrDefault(p => p.Name == typeName);

                if (type is Type)
                {
                    cache_customtype.Add(typeName, (Type)type);
                    return type as Type;
                }

                return null;
            }
        }

        /// <summary>
        /// This ugly code is creating an instance of an array, dictionary, or list from the type 
        /// The generic type Dictionary exposes an Add method for Array here:
        /// http://msdn.microsoft.com/en-us/library/bb348051.aspx
        /// </summary>
        private static object CreateElementInstance(Type type, int size)
        {
            // Prefers a constructor taking one int and passes it the element count, which for
            // List<T> and Dictionary<K,V> is the capacity; otherwise it uses a parameterless
            // constructor, and it returns null when the type has neither. Example: List<int> with
            // size 3 is built as new List<int>(3).
            ConstructorInfo constructor = type.GetConstructor(new Type[] { typeof(int) });

            //http://www.codeproject.com/Messages/4367430/List-Construction-Problem.aspx
            if (constructor == null)
            {
                constructor = type.GetConstructor(Type.EmptyTypes);
                if (constructor != null)
                    return constructor.Invoke(null);
            }
            else
            {
                return constructor.Invoke(new object[] { size });
            }
            return null;
        }
        #endregion
        #endregion
    }
}
