using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace TortaliaSoftware.Serialization
{
    /// <summary>
    /// Serializers 1 or more objects and all of their public properties and fields. If you need to ignore a property add the property name to the static 
    /// IgnoreProperties Dictionary.  
    /// For example, Serializer.IgnoreProperties.Add(typeof(MyClass), new List&lt;string&gt; { "MyIgnoredProperty" });
    /// </summary>    
    public class Serializer
    {        
        /// <summary>
        /// A dictionary of Type, PropertyName(s) that the serializer should ignore
        /// </summary>
        public static Dictionary<Type, List<string>> IgnoreProperties;                

        #region Private Members                
        /// <summary>        
        /// The assembly searched for custom types.
        /// A custom type is a type that is unknown at compile time.  Usually a type from another assembly or web reference
        /// </summary>
        private static Assembly LoadingAssembly;
        /// <summary>
        /// Per-type map of member name to public instance field, filled lazily by GetFields under a
        /// lock; writer and reader both read it, so both sides see the same member set for a given
        /// type.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, FieldInfo>> CachedFields;
        /// <summary>
        /// Same as CachedFields but for public instance properties that have a public setter,
        /// filled lazily by GetProperties.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, PropertyInfo>> CachedProperties;
        /// <summary>
        /// Maps a name from the stream to the type GetTypeFromAssembly found for it in
        /// LoadingAssembly; names that match nothing are not stored, so they are searched again on
        /// every lookup.
        /// </summary>
        private static readonly Dictionary<string, Type> CachedTypes;        

        /// <summary>
        /// The queues of objects to serialize and members to deserialize, and the lists of objects already handled
        /// </summary>
        private TypedObject.SerializationState state;

        /// <summary>
        /// Holds every name GetCustomType resolved, keyed by the exact string read from the stream,
        /// so each distinct name goes through Type.GetType and the fallbacks only once.
        /// </summary>
        private static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
        /// <summary>
        /// Matches repeated runs of ", Version=" followed by digits and dots, ", Culture=" followed
        /// by letters, digits or hyphens, and ", PublicKeyToken=" followed by hex digits;
        /// FixTypeName rewrites a type name with it when the name as given does not load.
        /// </summary>
        private static readonly Regex rgx = new Regex("(((, Version=)(?<v>[0-9.]*))|((, Culture=)(?<c>[0-9a-zA-Z-]*))|((, PublicKeyToken=)(?<t>[0-9a-fA-F]*)))*");

        #endregion

        /// <summary>
        /// Runs once before the first use of the type, so every static helper can assume the shared
        /// dictionaries exist.
        /// </summary>
        static Serializer()
        {
            // Public and mutable: an entry for a type must be added before GetFields or
            // GetProperties first runs for that type, because the filtered member list is cached
            // and never rebuilt.
            IgnoreProperties = new Dictionary<Type, List<string>>();
            CachedFields = new Dictionary<Type, Dictionary<string, FieldInfo>>();
            CachedProperties = new Dictionary<Type, Dictionary<string, PropertyInfo>>();
            CachedTypes = new Dictionary<string, Type>();
        }

        #region Constructors
        /// <summary>        
        /// Creates a serializer that looks for custom types in the calling assembly
        /// </summary>
        public Serializer()
        {
            // LoadingAssembly is static, so each construction replaces it for every instance;
            // GetCustomType searches the assembly that called the most recently constructed
            // Serializer.
            LoadingAssembly = Assembly.GetCallingAssembly();
            // The queues and lists created here are reused by every Serialize and Deserialize call
            // on this instance.
            Initialize();
        }

        /// <summary>
        /// PendingObjects is used only when writing, PendingEntries and Entries only when reading,
        /// and VisitedObjects by both; each public call clears the ones it uses rather than
        /// allocating new ones.
        /// </summary>
        private void Initialize()
        {
            state.PendingObjects = new Queue<TypedObject>();
            state.PendingEntries = new Queue<MemberTarget>();
            state.VisitedObjects = new List<object>();
            state.Entries = new List<ObjectNode>();
        }
        #endregion

        #region Public Methods

        #region Serialize
        /// <summary>
        /// Serialize the object to a byte array
        /// </summary>
        /// <param name="objectToSerialize">The object to serialize.  May not be NULL</param>
        /// <returns>A binary representation of the object</returns>
        public byte[] Serialize<T>(T objectToSerialize)
        {
            // The static type T, not the runtime type of the argument, decides the preamble and
            // which members are written; Serialize<object>(x) writes only what System.Object
            // declares.
            return Serialize(objectToSerialize, typeof(T));
        }

        /// <summary>
        /// This is for code that cannot use the generic version of the method
        /// </summary>
        public byte[] Serialize(Object objectToSerialize, Type typeOfTheObject)
        {
            // The BinaryWriter writes into this MemoryStream, whose contents are copied out once
            // the queue is empty.
            using (Stream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // Reference indices written by WriteObject are positions in VisitedObjects, so
                // clearing it makes them start from 0 for each stream.
                state.VisitedObjects.Clear();
                state.PendingObjects.Clear();
                state.PendingObjects.Enqueue(new TypedObject(objectToSerialize, typeOfTheObject));

                // Breadth-first: each dequeued item writes its own bytes and appends its children
                // to the back of the queue, so a child's bytes come after every item queued before
                // it; ConstructObject relies on exactly this order.
                while (state.PendingObjects.Count > 0)
                {
                    SerializeObject(writer, state.PendingObjects.Dequeue());
                }

                // ToArray copies the written bytes out before the using blocks dispose the stream.
                return (stream as MemoryStream).ToArray();
            }

        }
        #endregion

        #region Deserialize
        /// <summary>
        /// Attempts to deserialize an object given the byte array of a serialized object
        /// </summary>
        /// <param name="serializedBytes">The bytes that represent the serialized object.  May not be NULL</param>
        /// <exception cref="BytesCorruptedException">
        /// This exception is thrown when what was passed to the Deserialize method was not a result of using the Serialize method OR the result of the calling the Serialize method was changed
        /// </exception>
        public T Deserialize<T>(byte[] serializedBytes)
        {
            // The cast fails with InvalidCastException if the rebuilt root is not a T.
            return (T)Deserialize(serializedBytes, typeof(T));
        }

        /// <summary>
        /// This is for code that cannot use the generic version of the method
        /// </summary>
        public Object Deserialize(byte[] serializedBytes, Type typeOfTheObject)
        {

            // Reads from a MemoryStream over the caller's array; the array itself is not modified.
            using (Stream stream = new MemoryStream(serializedBytes))
            using (BinaryReader reader = new BinaryReader(stream))
            {

                // Clears all reading state left by an earlier call on this instance, so indices in
                // Entries and VisitedObjects start from 0.
                state.Entries.Clear();
                state.VisitedObjects.Clear();
                state.PendingEntries.Clear();
                // Entry 0 is the root's slot, preset to the default of the expected type (null for
                // reference types), so a stream whose root was written as null returns that
                // default.
                state.Entries.Add(new ObjectNode(GetDefaultValue(typeOfTheObject), -1, null, null, null));
                // The root target has parent index 0 and no field, property or index, which makes
                // Enqueue and the final pass store the root's value into entry 0 itself.
                state.PendingEntries.Enqueue(new MemberTarget(0, typeOfTheObject, null, null, null));

                // Each ConstructObject call consumes exactly one value's bytes and queues targets
                // for that value's children, mirroring the writer's queue item for item.
                while (state.PendingEntries.Count > 0)
                {
                    try
                    {
                        ConstructObject(reader, state.PendingEntries.Dequeue());
                    }
                    catch (EndOfStreamException)
                    {                        
                        // A stream that ends early surfaces as BytesCorruptedException; other
                        // failures, such as SerializerException for an unknown tag, pass through
                        // unchanged.
                        throw new BytesCorruptedException();
                    }

                }

                // Entries are always added after their parent's entry, so walking from the highest
                // index down finishes inner collections and stores them in their owners before the
                // owner's wrapper is itself turned into a collection; entry 0 is skipped because
                // it has no parent.
                for (int r = state.Entries.Count - 1; r > 0; r--)
                {
                    ObjectNode t = state.Entries[r];

                    // A CollectionWrapper holds an array, list or dictionary still being filled;
                    // GetCollection yields the finished collection, which is what gets stored in
                    // the owner instead of the wrapper.
                    if (t.GetValue() is CollectionWrapper)
                    {
                        object val = ((CollectionWrapper)t.GetValue()).GetCollection();

                        if (t.GetField() != null)
                        {
                            t.GetField().SetValue(state.Entries[t.GetParentIndex()].GetValue(), val);
                        }
                        else if (t.GetProperty() != null)
                        {
                            t.GetProperty().SetValue(state.Entries[t.GetParentIndex()].GetValue(), val, null);
                        }
                        else if (t.GetParentIndex() == 0)
                        {
                            // A collection that is the root has no member or index and hangs off
                            // entry 0, so it becomes the value Deserialize returns.
                            state.Entries[0].SetValue(val);
                        }
                        else
                        {
                            // With no field or property the entry sits at a position inside its
                            // parent collection, for example an object element of a list.
                            int? i = t.GetIndex();

                            if (i != null)
                            {
                                ((CollectionWrapper)state.Entries[t.GetParentIndex()].GetValue()).SetItem(t.GetIndex().Value, val);
                            }
                        }
                    }
                    else
                    {
                        // Objects created by ReadObject are not attached to their owner when
                        // created; this is the step that stores them in the owning field, property
                        // or collection slot.
                        if (t.GetField() != null)
                        {
                            t.GetField().SetValue(state.Entries[t.GetParentIndex()].GetValue(), t.GetValue());
                        }
                        else if (t.GetProperty() != null)
                        {
                            t.GetProperty().SetValue(state.Entries[t.GetParentIndex()].GetValue(), t.GetValue(), null);
                        }
                        else
                        {
                            int? i = t.GetIndex();

                            if (i != null)
                            {
                                ((CollectionWrapper)state.Entries[t.GetParentIndex()].GetValue()).SetItem(t.GetIndex().Value, t.GetValue());
                            }
                        }
                    }

                }

                // Entry 0 holds the root: the instance ReadObject created, a primitive stored by
                // Enqueue, or a collection stored by the pass above.
                return state.Entries[0].GetValue();                

            }

        }
        #endregion

        #endregion

        #region Serializer Private Methods

        #region Serialize Object
        /// <summary>
        /// Writes one queued value: the preamble taken from the declared type, then the null flag,
        /// then the value's own bytes. Containers write only their shape and queue their members,
        /// so member contents appear later in the stream.
        /// </summary>
        private void SerializeObject(BinaryWriter writer, TypedObject par)
        {
            #region Write Preamble            
            // For Nullable<T> the preamble marks the value as nullable and the value is written
            // using T's layout.
            bool nullable = TypeIsNullable(par.GetTargetType());
            var uType = nullable ? Nullable.GetUnderlyingType(par.GetTargetType()) : par.GetTargetType();
            WritePreamble(writer, nullable, par.GetTargetType());

            // Default values are treated as null: an int 0 or a false bool is written as the flag
            // alone and read back as the type's default. For int? the default from GetDefaultValue
            // is null, so a stored 0 is not equal to it and is written in full.
            if (IsDefaultValue(par.GetValue(), par.GetTargetType()))
            {
                writer.Write((byte)0); //It is null so no more data
                return;
            }
            else
            {
                writer.Write((byte)1); //Not null so get some data
            }
            #endregion

            #region Write Value                        

            // Primitives, strings, enums, Guid, Uri, DateTime, TimeSpan and decimal are written
            // inline and end the value.
            if (IsPrimitiveType(uType))
            {
                WritePrimitive(writer, par.GetValue(), uType);
                return;
            }

            // WriteableBitmap and BitArray are detected from the runtime value, while the array,
            // list and dictionary checks below use the declared type.
            if (par.GetValue() is WriteableBitmap)
            {
                BitmapSerializer.SerializeBitmap(writer, (WriteableBitmap) par.GetValue());
                return;
            }

            if (par.GetValue() is BitArray)
            {
                WriteBitArray(writer, (BitArray) par.GetValue());
                return;
            }

            // Arrays are tested before IList because every array implements IList.
            if (typeof(Array).IsAssignableFrom(par.GetTargetType()))
            {
                WriteArray(writer, (Array) par.GetValue());
                return;
            }

            if (typeof(IList).IsAssignableFrom(par.GetTargetType()))
            {
                WriteIList(writer, (IList) par.GetValue());
                return;
            }

            if (typeof(IDictionary).IsAssignableFrom(par.GetTargetType()))
            {
                WriteIDictionary(writer, (IDictionary) par.GetValue());
                return;
            }

            // Anything else is written as an object with its own fields and properties, listed for
            // the unwrapped declared type.
            WriteObject(writer, par.GetValue(), uType);

            #endregion

        }
        #endregion

        #region Construct Object
        /// <summary>
        /// Reads one value whose type comes from the stream and stores it into the target par
        /// describes; a null par means the value is read only to keep the stream aligned and is
        /// then dropped.
        /// </summary>
        private void ConstructObject(BinaryReader reader, MemberTarget par)
        {                       

            #region Read Type            
            var type = ReadType(reader);

            // An interface-typed member accepts only a stream type that implements that interface.
            if (par != null && par.GetMemberType().IsInterface && !par.GetMemberType().IsAssignableFrom(type))
            {
                throw new SerializerException(string.Format(CultureInfo.CurrentCulture, "The type {0} in the stream does not implement the expected type {1}", type, par.GetMemberType()));
            }

            // A member declared as object or as an interface takes the stream's type, so
            // ReadObject creates that concrete type rather than the declared one.
            if (par != null && (par.GetMemberType() == typeof(object) || par.GetMemberType().IsInterface))
            {
                par.SetMemberType(type);                
            }

             
            // The null/not-null byte SerializeObject wrote right after the preamble.
            var value = (ValueMode)reader.ReadByte();            
            #endregion

            #region Read Value                        

            // Enums arrive here as int because ReadType maps the enum tag to int; Enqueue converts
            // the number to the member's enum type.
            if (IsPrimitiveType(type))
            {
                ReadPrimitive(reader, par, type, value);
                return;
            }

            if (type == typeof(BitArray))
            {
                ReadBitArray(reader, par, type, value);
                return;
            }
            
            if (type == typeof(WriteableBitmap))
            {
                ReadBitmap(reader, par, type, value);
                return;
            }

            // Checked before IList, matching the write side, because arrays implement IList.
            if (type.IsArray)
            {
                ReadArray(reader, par, type, value);
                return;
            }
                    
            if (typeof(IList).IsAssignableFrom(type))
            {
                ReadIList(reader, par, type, value);
                return;
            }      

            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                ReadIDictionary(reader, par, type, value);
                return;
            }

            try
            {
                ReadObject(reader, par, type, value);
            }
            catch (MissingMethodException err)
            {
                // ReadObject creates instances through Activator.CreateInstance, which needs a
                // public parameterless constructor; the error is rethrown with the type name and
                // the original exception as inner exception.
                string body = string.Format(CultureInfo.CurrentUICulture, "An empty, public constructor is required for member sharing on {0}.  If you are attempting to deserialize a Dictionary, List, Array, BitArray, BitMap or primitive this is probably a bug in the Serializer.", type.FullName);
                throw new MissingMethodException(body, err);
            }
            #endregion
        }
        #endregion             

        #region Serialize Bit Array
        /// <summary>
        /// Writes a BitArray out as a Bool array
        /// </summary>        
        private void WriteBitArray(BinaryWriter writer, BitArray bitArray)
        {
            // Length as an Int32, then one byte per bit through BinaryWriter.Write(bool); a 10-bit
            // array takes 4 + 10 = 14 bytes.
            writer.Write(bitArray.Length);
            var bools = new bool[bitArray.Length];
            bitArray.CopyTo(bools, 0);

            foreach (var aBool in bools)
            {
                writer.Write(aBool);
            }
        }
        #endregion

        #region Serialize Array
        /// <summary>
        /// Writes a generic "Object" array to a stream
        /// </summary>        
        private void WriteArray(BinaryWriter writer, Array array)
        {
            //For example, Array [,,]              
            int rank = array.Rank;
            // The rank and each dimension's length are written first so ReadArray can allocate the
            // array at its final shape before any element is read.
            writer.Write(rank);

            //Save the actual dimensions to create an array with the proper dimensions the first time
            for (int i = 0; i < rank; i++)
            {
                writer.Write(array.GetLength(i));
            }

            // The element type comes from the runtime array and is used as the declared type for
            // every queued element.
            Type typeOfArray = array.GetType().GetElementType();

            // A one-dimensional byte[] is written as raw bytes right after its length, with no
            // per-element preamble or null flag; ReadArray reads it back in one ReadBytes call.
            if (typeOfArray == typeof(byte) && rank == 1)
            {
                writer.Write((byte[])array, 0, array.Length);
                return;
            }

            // Other elements are queued in the array's enumeration order, in which the last index
            // changes fastest for multidimensional arrays; ReadArray gives them flat positions 0
            // to total-1 in the same order.
            foreach (var o in array)
            {
                state.PendingObjects.Enqueue(new TypedObject(o, typeOfArray));
            }
        }
        #endregion

        #region Deserialize Bit Array
        /// <summary>
        /// Writes a BitArray out as a Bool array and reconstructs it back into a BitArray
        /// </summary>        
        private void ReadBitArray(BinaryReader reader, MemberTarget par, Type t, ValueMode value)
        {
            // A null BitArray was written as the preamble and flag only, so nothing more is read.
            if (value == ValueMode.Null)
            {
                Enqueue(par, null, t);
                return;
            }

            // The count written by WriteBitArray, followed by one boolean per bit.
            int length = reader.ReadInt32();
            var bools = new bool[length];

            for (int r = 0; r < length; r++)
            {
                bools[r] = reader.ReadBoolean();
            }

            // The rebuilt BitArray is stored straight into its target; it needs no entry because
            // it has no children.
            Enqueue(par, new BitArray(bools), typeof(BitArray));
        }
        #endregion

        #region Deserialize Array
        /// <summary>
        /// Reconstruct an array back into its original dimensions and values
        /// </summary>        
        private void ReadArray(BinaryReader reader, MemberTarget par, Type t, ValueMode value)
        {
            if (value == ValueMode.Null)
            {
                Enqueue(par, null, t);
                return;
            }

            // Rank and lengths are read in the order WriteArray wrote them.
            int rank = reader.ReadInt32();

            //Dimensions must be saved to create an array with the proper dimensions
            var lengths = new int[rank];
            // total is the product of the lengths: a [2,3] array gives 2, then 2 × 3 = 6 element
            // slots, matching the number of elements WriteArray queued; any zero length makes it
            // 0.
            int total = 0;

            for (int r = 0; r < rank; r++)
            {
                lengths[r] = reader.ReadInt32();

                if (r == 0)
                {
                    total = lengths[r];
                }
                else
                {
                    total *= lengths[r];
                }
            }

            Type typeOfList = t.GetElementType();

            // With no target the raw bytes are still consumed so that the next value starts at the
            // right offset.
            if (par == null && typeOfList == typeof(byte) && rank == 1)
            {
                reader.ReadBytes(total);
                return;
            }

            //Put in array            
            if (par != null)
            {
                // A one-dimensional byte[] is complete after one read and is stored directly, with
                // no wrapper entry.
                if (typeOfList == typeof(byte) && rank == 1)
                {
                    byte[] bytes = reader.ReadBytes(total);
                    Enqueue(par, bytes, typeof(byte[]));
                    return;
                }
                // Other arrays are allocated at full size now and wrapped; elements are put in by
                // flat index, and the final pass in Deserialize stores the finished array in its
                // owner.
                state.Entries.Add(new ObjectNode(new CollectionWrapper(CollectionKind.Array, Array.CreateInstance(typeOfList, lengths)), par.GetParentIndex(), par.GetField(), par.GetProperty(), par.GetIndex()));
            }

            //Place for the next object                       
            for (int r = 0; r < total; r++)
            {
                // Each element target points at the newest entry and carries its flat position as
                // its index.
                state.PendingEntries.Enqueue(new MemberTarget(state.Entries.Count - 1, typeOfList, null, null, r));
            }

        }
        #endregion

        #region Serialize IList
        /// <summary>
        /// Writes the count, then queues every element with the list's declared element type, so
        /// the element preambles record that type rather than each element's runtime type.
        /// </summary>
        private void WriteIList(BinaryWriter writer, IList array)
        {
            int size = array.Count;
            writer.Write(size);            
            Type typeOfObject;            
            var t = array.GetType();

            // A list whose base type name contains "Collection" takes its element type from that
            // base, so a class Names : Collection<string> yields string; non-generic lists fall
            // back to object.
            if (t.BaseType != null && t.BaseType.FullName.Contains("Collection"))
            {
                t = t.BaseType;
            }

            if (t.IsGenericType)
            {
                typeOfObject = t.GetGenericArguments()[0];               
            }
            else
            {
                typeOfObject = typeof(object);
            }

            // Elements are queued in index order 0 to Count-1, the order ReadIList assigns
            // positions.
            for (int r = 0; r < size; r++)
            {
                state.PendingObjects.Enqueue(new TypedObject(array[r], typeOfObject));
            }
        }
        #endregion

        #region Deserialize IList        
        private void ReadIList(BinaryReader reader, MemberTarget par, Type t, ValueMode value)
        {

            // A null list was written as the preamble and flag only.
            if (value == ValueMode.Null)
            {
                Enqueue(par, null, t);
                return;
            }

            int size = reader.ReadInt32();            
            Type listType = t;
            Type obType;

            // Uses the same base-type rule as WriteIList so both sides agree on the element type.
            if (t.BaseType != null && t.BaseType.FullName.Contains("Collection"))
            {
                listType = t.BaseType;
            }

            if (listType.IsGenericType)
            {
                obType = listType.GetGenericArguments()[0];                
            }
            else
            {
                obType = typeof(object);
            }

            if (par != null)
            {
                // GetNewList passes the element count to an int constructor when the list type has
                // one, otherwise uses a parameterless constructor; if neither exists no entry is
                // added here.
                var arrayList = GetNewList(t, size);

                if (arrayList != null)
                {
                    //An array referenced by others                   
                    state.Entries.Add(new ObjectNode(new CollectionWrapper(CollectionKind.List, arrayList), par.GetParentIndex(), par.GetField(), par.GetProperty(), par.GetIndex()));
                }
            }

            //Place for the next object                       
            for (int r = 0; r < size; r++)
            {
                // Element targets carry positions 0 to size-1 and point at the newest entry.
                state.PendingEntries.Enqueue(new MemberTarget(state.Entries.Count - 1, obType, null, null, r));
            }
        }
        #endregion

        #region Serialize Dictionary
        /// <summary>
        /// Writes the count, then queues each entry's key and value with the dictionary's declared
        /// key and value types.
        /// </summary>
        private void WriteIDictionary(BinaryWriter writer, IDictionary dict)
        {
            int size = dict.Count;
            writer.Write(size);            
            Type keyType;
            Type valueType;            
            var t = dict.GetType();

            // A dictionary whose base type name contains "Generic" takes its types from that base,
            // so a class Lookup : Dictionary<string, int> gives string keys and int values;
            // otherwise both fall back to object.
            if (t.BaseType != null && t.BaseType.FullName.Contains("Generic"))
            {
                t = t.BaseType;
            }

            if (t.IsGenericType)
            {
                keyType = t.GetGenericArguments()[0];                
                valueType = t.GetGenericArguments()[1];                
            }
            else
            {
                keyType = typeof(object);
                valueType = typeof(object);                
            }

            // Each entry is queued as key then value, so the stream holds 2 × Count values
            // alternating between key and value.
            foreach (DictionaryEntry dictionaryEntry in dict)
            {
                state.PendingObjects.Enqueue(new TypedObject(dictionaryEntry.Key, keyType));
                state.PendingObjects.Enqueue(new TypedObject(dictionaryEntry.Value, valueType));
            }
        }
        #endregion

        #region Deserialize Dictionary
        private void ReadIDictionary(BinaryReader reader, MemberTarget par, Type t, ValueMode value)
        {
            // A null dictionary was written as the preamble and flag only.
            if (value == ValueMode.Null)
            {
                Enqueue(par, null, t);
                return;
            }
            
            int size = reader.ReadInt32();
            object dict;

            if (par != null)
            {
                // Created from the concrete type read from the stream, before t is replaced by its
                // base type below.
                dict = GetNewList(t, size);

                if (dict != null)
                {
                    //An dictionary referenced by others
                    state.Entries.Add(new ObjectNode(new CollectionWrapper(CollectionKind.Dictionary, dict), par.GetParentIndex(), par.GetField(), par.GetProperty(), par.GetIndex()));
                }
            }
        
            // Same base-type rule as WriteIDictionary, so key and value types match the writer's.
            if (t.BaseType != null && t.BaseType.FullName.Contains("Generic"))
            {
                t = t.BaseType;
            }

            Type keyType;
            Type valueType;

            if (t.IsGenericType)
            {
                keyType = t.GetGenericArguments()[0];
                valueType = t.GetGenericArguments()[1];
            }
            else
            {
                keyType = typeof(object);
                valueType = typeof(object);
            }
            
            // Keys get even positions and values odd ones: for two entries the targets are key 0,
            // value 1, key 2, value 3, matching the key/value order WriteIDictionary queued.
            int order = 0;
            for (int r = 0; r < size; r++)
            {
                state.PendingEntries.Enqueue(new MemberTarget(state.Entries.Count - 1, keyType, null, null, order++));
                state.PendingEntries.Enqueue(new MemberTarget(state.Entries.Count - 1, valueType, null, null, order++));
            }
        }
        #endregion        

        #region Serialize Generic Object
        /// <summary>
        /// Writes an object's header: either a marker for a new object followed by its member
        /// names, or a marker and an index pointing to an object written earlier.
        /// </summary>
        private void WriteObject(BinaryWriter writer, Object objectToSerialize, Type typeOfObject)
        {                        
            // List.IndexOf compares with Equals, so an object equal to one written earlier is
            // written as a reference to that earlier object; the index is its position in
            // VisitedObjects.
            int objRef = state.VisitedObjects.IndexOf(objectToSerialize);

            if (objRef == -1)
            {
                writer.Write((byte)1); //No reference to it yet
                // The reader adds its new instances to VisitedObjects in the same order, so the
                // same index finds the same object on both sides.
                state.VisitedObjects.Add(objectToSerialize);                

                var fields = GetFields(typeOfObject);

                // Only the names are written here; values are queued, and the reader reads the
                // names in this order and queues targets so the later values line up with them.
                writer.Write((UInt16)fields.Count);
                foreach (KeyValuePair<string, FieldInfo> pair in fields )
                {
                    // Each field's current value is queued with the field's declared type.
                    state.PendingObjects.Enqueue(new TypedObject(pair.Value.GetValue(objectToSerialize), pair.Value.FieldType));
                    writer.Write(pair.Key);
                }

                var properties = GetProperties(typeOfObject);

                writer.Write((UInt16)properties.Count);
                foreach (KeyValuePair<string, PropertyInfo> pair in properties)
                {
                    // Property values are read through their getters; GetProperties lists only
                    // properties that also have a public setter.
                    state.PendingObjects.Enqueue(new TypedObject(pair.Value.GetValue(objectToSerialize, null), pair.Value.PropertyType));
                    writer.Write(pair.Key);
                }
            }
            else
            {                
                // A repeated object writes only this marker and its Int32 index, and its members
                // are not written again.
                writer.Write((byte) 0); //This object is already referenced       
                writer.Write(objRef); //What the object is referenced to               
            }
        }
        #endregion

        #region Deserialize Generic Object

        /// <summary>
        /// Turns the null flag and the primitive bytes into a value and stores it into the target.
        /// </summary>
        private void ReadPrimitive(BinaryReader reader, MemberTarget par, Type type, ValueMode value)
        {
            object o;

            switch (value)
            {
                case ValueMode.Null:
                    // A null flag yields the type's default: an int written as the flag alone
                    // comes back as 0, and an int? comes back as null.
                    o = GetDefaultValue(type);
                    break;
                case ValueMode.NotNull:                                                          
                    bool nullable = TypeIsNullable(type);
                    // A Nullable<T> value is stored with T's layout, so T's reader is used.
                    var t = nullable ? Nullable.GetUnderlyingType(type) : type;
                    o = ReadPrimitive(reader, t);
                    break;                
                default:
                    // Only the two flag values are accepted; any other byte means the stream is
                    // out of step.
                    throw new SerializerException(string.Format(CultureInfo.CurrentCulture, "Serializer expected to read the value byte indicating if a new object is being read or object is being referenced", value));
            }

            // The value is converted when needed and stored immediately, since primitives have no
            // children.
            Enqueue(par, o, type);
        }

        /// <summary>
        /// Stores a finished value straight into its target, converting it when the stream type
        /// differs from the member type; a null par drops the value.
        /// </summary>
        private void Enqueue(MemberTarget par, object o, Type type)
        {
            if (par != null)
            {
                // For an enum member the stream type is int, so ChangeType turns 2 into the
                // matching enum value; other type differences go through Convert.ChangeType.
                if (type != par.GetMemberType())
                {
                    o = ChangeType(o, type, par.GetMemberType());
                }

                var r = state.Entries[par.GetParentIndex()];

                if (par.GetField() != null)
                {
                    par.GetField().SetValue(r.GetValue(), o);
                }
                else if (par.GetProperty() != null)
                {
                    par.GetProperty().SetValue(r.GetValue(), o, null);
                }
                else
                {
                    int? i = par.GetIndex();
                    
                    if (i != null)
                    {
                        ((CollectionWrapper) r.GetValue()).SetItem(par.GetIndex().Value, o);
                    }
                    else
                    {
                        // A target with no field, property or index is the root, whose value is
                        // the entry itself.
                        r.SetValue(o);
                    }
                }
            }
        }

        /// <summary>
        /// Reads an object header and creates the instance or resolves the reference, then queues
        /// targets for the object's members; objects created here are attached to their owners
        /// later in Deserialize.
        /// </summary>
        private void ReadObject(BinaryReader reader, MemberTarget par, Type type, ValueMode value)
        {            
            if (par != null)
            {
                var r = state.Entries[par.GetParentIndex()];

                // Root object and hasn't been initialized
                if (par.GetParentIndex() == 0 && Equals(r.GetValue(), GetDefaultValue(par.GetMemberType())))
                {
                    // The check passes when either the types are equal or their simple names are
                    // equal, so a type with the same name from another assembly is accepted.
                    if (type != par.GetMemberType() && type.Name != par.GetMemberType().Name)
                    {
                        throw new SerializerException(string.Format(CultureInfo.CurrentCulture, "The root object type deserialized is not the same type that is expected. Expected type: {0}, Deserialized type: {1}", type, par.GetMemberType()));
                    }

                    // A null root leaves entry 0 at the default of the expected type.
                    if (value == ValueMode.Null)
                    {
                        r.SetValue(GetDefaultValue(par.GetMemberType()));
                        return;
                    }
                    else
                    {
                        // Skips the new/reference marker: the root is the first object WriteObject
                        // sees after VisitedObjects is cleared, so it is written as new.
                        reader.ReadByte();

                        object reference = Activator.CreateInstance(par.GetMemberType());
                        r.SetValue(reference);
                        // The root takes VisitedObjects index 0, as on the writing side.
                        state.VisitedObjects.Add(reference);
                    }
                }

                // Field target: null sets the field's default, a reference assigns the earlier
                // object, and a new object gets an entry of its own.
                if (par.GetField() != null)
                {
                    if (value == ValueMode.Null)
                    {
                        par.GetField().SetValue(r.GetValue(), GetDefaultValue(par.GetMemberType()));
                        return;
                    }
                    else
                    {
                        int i;
                        // Marker 0 means the object was written before; the following Int32 is its
                        // index in VisitedObjects.
                        if (reader.ReadByte() == 0)
                        {
                            i = reader.ReadInt32();
                            par.GetField().SetValue(r.GetValue(), state.VisitedObjects[i]);
                            return;
                        }
                        else
                        {
                            // The new instance becomes an entry whose members are read next; the
                            // field is assigned in Deserialize's final pass.
                            object reference = Activator.CreateInstance(par.GetMemberType());
                            state.Entries.Add(new ObjectNode(reference, par.GetParentIndex(), par.GetField(), par.GetProperty(), null));
                            state.VisitedObjects.Add(reference);
                        }
                    }

                }
                else if (par.GetProperty() != null)
                {
                    if (value == ValueMode.Null)
                    {
                        par.GetProperty().SetValue(r.GetValue(), GetDefaultValue(par.GetMemberType()), null);
                        return;
                    }
                    else
                    {
                        int i;
                        if (reader.ReadByte() == 0)
                        {
                            i = reader.ReadInt32();
                            par.GetProperty().SetValue(r.GetValue(), state.VisitedObjects[i], null);
                            return;
                        }
                        else
                        {
                            // The new instance is set on the property only in the final pass,
                            // after its members have been read.
                            object reference = Activator.CreateInstance(par.GetMemberType());
                            state.Entries.Add(new ObjectNode(reference, par.GetParentIndex(), par.GetField(), par.GetProperty(), null));
                            state.VisitedObjects.Add(reference);
                        }
                    }
                }
                else
                {
                    // A target with only an index is a slot inside a collection wrapper.
                    int? i = par.GetIndex();
                    
                    if (i != null)
                    {
                        if (value == ValueMode.Null)
                        {
                            ((CollectionWrapper)r.GetValue()).SetItem(par.GetIndex().Value, GetDefaultValue(par.GetMemberType()));
                            return;
                        }


                        // Marker 0 means a reference to an earlier object; its Int32 index
                        // follows.
                        if (reader.ReadByte() == 0)
                        {
                            int reference = reader.ReadInt32();
                            ((CollectionWrapper)r.GetValue()).SetItem(par.GetIndex().Value, state.VisitedObjects[reference]);
                            return;
                        }
                        else
                        {
                            object reference = Activator.CreateInstance(par.GetMemberType());
                            // The entry keeps the slot index so the final pass can put the
                            // finished object into the parent collection.
                            state.Entries.Add(new ObjectNode(reference, par.GetParentIndex(), null, null, par.GetIndex().Value));
                            state.VisitedObjects.Add(reference);
                        }
                    }
                }
            }
            else
            {

                //Read for the root object
                if (reader.ReadByte() == 0)
                {
                    // A reference carries only its index, so nothing else belongs to this value.
                    reader.ReadInt32(); //This is required to keep the stream order
                    return; //The root object is null
                }

            }


            // The member targets point at the newest entry, which is the instance just created (or
            // entry 0 for the root); with a null par every member is read and dropped.
            ReadImmutableFields(reader, par);            
        }

        // Queues the fields and properties of the object being read
        private void ReadImmutableFields(BinaryReader reader, MemberTarget par)
        {
            // Read the fields count
            ushort fieldCount = reader.ReadUInt16();

            // Iterate over the items to retreive info
            for (int i = 0; i < fieldCount; i++)
            {
                // The name is read even when it will be dropped, so the stream stays aligned.
                string fieldName = reader.ReadString();

                if (par == null)
                {
                    // A null target still makes ConstructObject read the value, but stores it
                    // nowhere.
                    state.PendingEntries.Enqueue(null);
                }
                else
                {
                    // try to retreive the FieldInfo
                    FieldInfo fieldInfo = GetField(par.GetMemberType(), fieldName);

                    // A name the reading type no longer has as a public field, or one ignored
                    // there, gets a null target so its value is skipped.
                    if (fieldInfo == null)
                    {
                        state.PendingEntries.Enqueue(null);
                    }
                    else
                    {
                        // Targets are queued in the order the names were written, which is the
                        // order the writer queued the values.
                        state.PendingEntries.Enqueue(new MemberTarget(state.Entries.Count - 1, fieldInfo.FieldType, fieldInfo, null, null));
                    }
                }                                
            }

            // read count
            ushort propertiesCount = reader.ReadUInt16();
            // Iterate over the items to retreive info
            for (int i = 0; i < propertiesCount; i++)
            {
                // Read before any check so that a skipped property still leaves the stream
                // aligned.
                string potentialPropertyName = reader.ReadString();

                if (par == null)
                {
                    state.PendingEntries.Enqueue(null);
                    continue;
                }

                // Only properties with a public setter are found; any other name yields null and a
                // null target.
                MemberInfo memberInfo = GetProperty(par.GetMemberType(), potentialPropertyName);

                if (memberInfo is PropertyInfo == false)
                {
                    state.PendingEntries.Enqueue(null);
                    continue;
                }

                PropertyInfo propertyInfo = memberInfo as PropertyInfo;                

                // The property's declared type is the member type, which ConstructObject may
                // replace if it is object or an interface.
                state.PendingEntries.Enqueue(new MemberTarget(state.Entries.Count - 1, propertyInfo.PropertyType, null, propertyInfo, null));
            }
        }

        #endregion

        #region Deserialize Bitmap
        
        /// <summary>
        /// Stores a bitmap or null into the target; BitmapSerializer reads the pixel data that
        /// SerializeBitmap wrote.
        /// </summary>
        private void ReadBitmap(BinaryReader reader, MemberTarget par, Type type, ValueMode value)
        {
            if (value == ValueMode.Null)
            {
                Enqueue(par, null, type);
                return;
            }           

            Enqueue(par, BitmapSerializer.DeserializeBitmap(reader), typeof (WriteableBitmap));
     
        }

        #endregion

        /// <summary>
        /// Null for reference types; for value types a new instance, which is 0, false or an
        /// all-default struct, and null for Nullable&lt;T&gt; because a Nullable with no value
        /// boxes to null.
        /// </summary>
        private static object GetDefaultValue(Type t)
        {
            if (!t.IsValueType)
            {
                return null;
            }
            else
            {
                return Activator.CreateInstance(t);
            }
        }

        /// <summary>
        /// Equals with the default handles boxed values: a boxed int 0 equals the boxed default,
        /// while for a reference type only null matches.
        /// </summary>
        private static bool IsDefaultValue(object o, Type t)
        {
            return Equals(o, GetDefaultValue(t));
        }

        /// <summary>
        /// True for the types WritePrimitive writes inline and for Nullable&lt;T&gt; of any of
        /// them; enums count through their IsEnum check.
        /// </summary>
        private static bool IsPrimitiveType(Type t)
        {
            var underlying = TypeIsNullable(t) ? Nullable.GetUnderlyingType(t) : t;

            return underlying.IsPrimitive
                || underlying == typeof(decimal)
                || underlying == typeof(DateTime)
                || underlying == typeof(TimeSpan)
                || underlying == typeof(string)
                || underlying.IsEnum
                || underlying == typeof(Guid)
                || underlying == typeof(Uri);
        }

        /// <summary>
        /// True only for a constructed Nullable&lt;T&gt;, such as int?, and not for reference
        /// types.
        /// </summary>
        private static bool TypeIsNullable(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        /// <summary>
        /// Writes the preamble in front of each value
        /// The first byte is if the object is NULLABLE
        /// The second byte is the type of primitive the value is
        /// If it is not a primitive the next thing is the AssemblyQualifiedName of the type
        /// The bytes following that are what depend on the type read
        /// </summary>  
        private static void WritePreamble(BinaryWriter writer, bool nullable, Type originalType)
        {
            // 0 marks a Nullable<T>, 1 anything else; ReadType wraps the type it reads in
            // Nullable<> for the former.
            writer.Write(nullable ? (byte)0 : (byte)1); //nullable or not     

            // The tag is chosen from the underlying type, so int and int? share a tag and differ
            // only in the first byte.
            var t = nullable ? Nullable.GetUnderlyingType(originalType) : originalType;

            // Each listed type gets a fixed tag byte that ReadType maps back through TypeTag;
            // enums share one tag, so only the number is carried and the reading member's type
            // decides which enum it becomes.
            if (t == typeof(bool))
            {                
                writer.Write((byte)1);
            }
            else if (t == typeof(byte))
            {                
                writer.Write((byte)2);
            }
            else if (t == typeof(char))
            {                
                writer.Write((byte)3);
            }
            else if (t == typeof(decimal))
            {                
                writer.Write((byte)4);
            }
            else if (t == typeof(double))
            {                
                writer.Write((byte)5);
            }
            else if (t == typeof(float))
            {                
                writer.Write((byte)6);
            }
            else if (t == typeof(int))
            {                
                writer.Write((byte)7);
            }
            else if (t == typeof(long))
            {                
                writer.Write((byte)8);
            }
            else if (t == typeof(sbyte))
            {                
                writer.Write((byte)9);
            }
            else if (t == typeof(short))
            {                
                writer.Write((byte)10);
            }
            else if (t == typeof(string))
            {                
                writer.Write((byte)11);
            }
            else if (t == typeof(uint))
            {                
                writer.Write((byte)12);
            }
            else if (t == typeof(ulong))
            {                
                writer.Write((byte)13);
            }
            else if (t == typeof(ushort))
            {                
                writer.Write((byte)14);
            }
            else if (t == typeof(DateTime))
            {                
                writer.Write((byte)15);
            }
            else if (t == typeof(TimeSpan))
            {                
                writer.Write((byte)16);
            }
            else if (t == typeof(Guid))
            {                
                writer.Write((byte)17);
            }
            else if (t == typeof(Uri))
            {                
                writer.Write((byte)19);
            }
            else if (t == typeof(BitArray))
            {
                writer.Write((byte)20);
            }
            else if (t == typeof(WriteableBitmap))
            {
                writer.Write((byte)21);
            }
            else if (t.IsEnum)
            {                
                writer.Write((byte)18);                
            }            
            else
            {
                //Not primitive
                if (t == typeof(object[]))                
                {
                    writer.Write((byte)22);
                }
                else
                {
                    writer.Write((byte)0);                    
                    writer.Write(t.AssemblyQualifiedName);
                }

            }
        }

        /// <summary>
        /// Resolves a type name from the stream: exact Type.GetType first, then the rewritten name
        /// from FixTypeName, then a search of LoadingAssembly, throwing SerializerException if all
        /// three fail.
        /// </summary>
        public static Type GetCustomType(string typeName, string errorMessage)
        {

            // Names already resolved return from typeCache without further lookup.
            if (typeCache.ContainsKey(typeName))
            {
                return typeCache[typeName];
            }

            Type t;
            Exception exception = null;            

            try
            {                
                // Lookup failures here are swallowed so that the fallbacks below still run.
                t = Type.GetType(typeName, false);
            }
            catch (Exception)
            {                
                t = null;
            }

            if (t == null)
            {
                try
                {
                    // Retries with the name rewritten by FixTypeName; an exception from this
                    // attempt becomes the inner exception if nothing else works.
                    var changedName = FixTypeName(typeName);
                    t = Type.GetType(changedName, false);
                }
                catch (Exception err)
                {
                    exception = err;
                }
            }
             
            if (t == null)
            {
                // Last resort: GetTypeFromAssembly matches by simple name or by full-name prefix
                // in LoadingAssembly.
                t = GetTypeFromAssembly(LoadingAssembly, typeName);                
            }            

            if (t == null)
            {                
                // errorMessage is a format string whose {0} receives the name that failed.
                throw new SerializerException(string.Format(CultureInfo.CurrentUICulture, errorMessage, typeName), exception);
            }

            // Only resolved names are cached, so a failing name is tried again on the next call.
            typeCache.Add(typeName, t);

            return t;
        }

        private static string FixTypeName(string typeName)
        {
            // Names that contain "Serializer", or the string returned by TypedObject.DecodeString
            // with these arguments, are returned unchanged.
            if (typeName.Contains("Serializer") || typeName.Contains(TypedObject.DecodeString(1, 718101545, 4, '9')))
            {
                return typeName;
            }
                       
            // Every match of rgx is replaced with ", ".
            return rgx.Replace(typeName, ", ");
        }

        /// <summary>
        /// Reads the two preamble bytes, plus a type name for tag NotPrimitive, and returns the
        /// type they describe, mirroring WritePreamble.
        /// </summary>
        private static Type ReadType(BinaryReader reader)
        {            
            var nullable = (NullabilityKind)reader.ReadByte(); //Read nullable
            var t = (TypeTag)reader.ReadByte();  //Read Primitive Type                                 

            Type type;

            switch (t)
            {
                case TypeTag.NotPrimitive:
                    // Only this tag carries a name after it; every other tag stands for its type
                    // alone.
                    var aqn = reader.ReadString(); //Read if not primitive
                    type = GetCustomType(aqn, "Serializer could not load custom type {0}");
                    break;
                case TypeTag.Boolean:
                    type = typeof(bool);
                    break;
                case TypeTag.Byte:
                    type = typeof(byte);
                    break;
                case TypeTag.Char:
                    type = typeof(char);
                    break;
                case TypeTag.Decimal:
                    type = typeof(decimal);
                    break;
                case TypeTag.Double:
                    type = typeof(double);
                    break;
                case TypeTag.Single:
                    type = typeof(float);
                    break;
                case TypeTag.Int32:
                    type = typeof(int);
                    break;
                case TypeTag.Int64:
                    type = typeof(long);
                    break;
                case TypeTag.SByte:
                    type = typeof(sbyte);
                    break;
                case TypeTag.Int16:
                    type = typeof(short);
                    break;
                case TypeTag.String:
                    type = typeof(string);
                    break;
                case TypeTag.UInt32:
                    type = typeof(uint);
                    break;
                case TypeTag.UInt64:
                    type = typeof(ulong);
                    break;
                case TypeTag.UInt16:
                    type = typeof(ushort);
                    break;
                case TypeTag.DateTime:
                    type = typeof(DateTime);
                    break;
                case TypeTag.TimeSpan:
                    type = typeof(TimeSpan);
                    break;
                case TypeTag.Guid:
                    type = typeof(Guid);
                    break;
                case TypeTag.Uri:
                    type = typeof(Uri);
                    break;
                case TypeTag.BitArray:
                    type = typeof(BitArray);
                    break;
                case TypeTag.WriteableBitmap:
                    type = typeof(WriteableBitmap);
                    break;
                case TypeTag.Enum:
                    // The enum's own type is not in the stream, so the value is read as int and
                    // converted to the member's enum type by Enqueue.
                    type = typeof(int);
                    break;
                case TypeTag.ObjectArray:
                    type = typeof(object[]);
                    break;
                default:
                    throw new SerializerException(string.Format(CultureInfo.CurrentCulture, "Serializer does not know how to deserialize primitive {0}", t));
            }


            switch (nullable)
            { 
                case NullabilityKind.NotNullable:
                    return type;
                case NullabilityKind.Nullable:                                
                    // For example an int? written as the nullable byte plus the Int32 tag comes
                    // back as Nullable<int>.
                    return typeof(Nullable<>).MakeGenericType(new Type[] {type});               
                default: throw new SerializerException(string.Format(CultureInfo.CurrentCulture, "Serializer does not know how to deserialize based on nullable {0}", t));
            }
        }

        /// <summary>
        /// Writes a value type or string to a stream
        /// </summary>
        private static void WritePrimitive(BinaryWriter writer, object value, Type valueType)
        {

            if (valueType == typeof(bool))
            {
                writer.Write((bool)value);
                return;
            }
            
            if (valueType == typeof(byte))
            {
                writer.Write((byte)value);
                return;
            }
                        
            if (valueType == typeof(char))
            {
                writer.Write((char)value);
                return;
            }            
            
            if (valueType == typeof(decimal))
            {                
                // GetBits returns four ints: the low, middle and high 32 bits of the 96-bit
                // integer, then a flags word holding the scale in bits 16-23 and the sign in bit
                // 31; all four are written as Int32s.
                int[] bits = decimal.GetBits((decimal)value);                                
                foreach (var i in bits)
                {                    
                    writer.Write(i);
                }                    
                return;
            }       
                                    
            if (valueType == typeof(double))
            {
                writer.Write((double)value);
                return;
            }
        
            if (valueType == typeof(float))
            {
                writer.Write((float)value);
                return;
            }
                     
            if (valueType == typeof(int))
            {
                writer.Write((int)value);
                return;
            }             
                        
            if (valueType == typeof(long))
            {
                writer.Write((long)value);
                return;
            }
                        
            if (valueType == typeof(sbyte))
            {
                writer.Write((sbyte)value);
                return;
            }
                        
            if (valueType == typeof(short))
            {
                writer.Write((short)value);
                return;
            }
                        
            if (valueType == typeof(string))
            {
                writer.Write((string)value);
                return;
            }
                        
            if (valueType == typeof(uint))
            {
                writer.Write((uint)value);
                return;
            }
                        
            if (valueType == typeof(ulong))
            {
                writer.Write((ulong)value);
                return;
            }
                        
            if (valueType == typeof(ushort))
            {
                writer.Write((ushort)value);
                return;
            }
                        
            if (valueType == typeof(DateTime))
            {                
                // Only Ticks are stored, so DateTime.Kind is not carried and ReadPrimitive
                // rebuilds a value of Unspecified kind.
                writer.Write(((DateTime) value).Ticks);
                return;
            }
                        
            if (valueType == typeof(TimeSpan))
            {
                writer.Write(((TimeSpan) value).Ticks);
                return;
            }
                        
            if (valueType == typeof(Guid))
            {                
                // ToByteArray gives 16 bytes, which ReadPrimitive reads back with ReadBytes(16).
                writer.Write(((Guid) value).ToByteArray());
                return;
            }
                        
            if (valueType == typeof(Uri))
            {                                
                // OriginalString keeps the text exactly as given, relative URIs included.
                writer.Write(((Uri)value).OriginalString);
                return;
            }
            
            //It is an enum
            if (valueType.IsEnum)
            {                                
                // The enum is written as its Int32 value; ReadType reads it back as int.
                writer.Write(Convert.ToInt32(value));
                return;                              
            }
                      
            // Reached only by a type that IsPrimitiveType accepts but that has no branch above.
            throw new SerializerException(string.Format(CultureInfo.CurrentCulture, "Serializer does not know how to serialize primitive type {0}", value.GetType()));          
        }

        /// <summary>
        /// Reads a primitive binary data from a stream
        /// </summary>                 
        private static object ReadPrimitive(BinaryReader reader, Type valueType)
        {            
            if (valueType == typeof(bool))
            {                
                return reader.ReadBoolean();
            }
                        
            if (valueType == typeof(byte))
            {                
                return reader.ReadByte();
            }
                        
            if (valueType == typeof(char))
            {                
                return reader.ReadChar();
            }
                        
            // Reads the four Int32s WritePrimitive wrote for a decimal.
            if (valueType == typeof(decimal))
            {
                int[] bits = new int[4];

                for (int i = 0; i < 4; i++)
                {
                    bits[i] = reader.ReadInt32();
                }

                // For 1.5m the bits are {15, 0, 0, 0x00010000}: the sign bit is 0 and the scale is
                // 1, so new decimal(15, 0, 0, false, 1) is 1.5 again.
                bool sign = (bits[3] >> 31 & 1) == 1;
                byte scale = (byte)((bits[3] >> 16) & 0xFF);
                return new decimal(bits[0], bits[1], bits[2], sign, scale);
            }
                        
            if (valueType == typeof(double))
            {
                return reader.ReadDouble();
            }
                        
            if (valueType == typeof(float))
            {                
                return reader.ReadSingle();
            }
                        
            if (valueType == typeof(int))
            {                
                return reader.ReadInt32();
            }
                        
            if (valueType == typeof(long))
            {
                return reader.ReadInt64();
            }
                        
            if (valueType == typeof(sbyte))
            {
                return reader.ReadSByte();
            }
                        
            if (valueType == typeof(short))
            {
                return reader.ReadInt16();
            }
                        
            if (valueType == typeof(string))
            {                
                return reader.ReadString();
            }
                        
            if (valueType == typeof(uint))
            {
                return reader.ReadUInt32();
            }
                        
            if (valueType == typeof(ulong))
            {
                return reader.ReadUInt64();
            }
                        
            if (valueType == typeof(ushort))
            {
                return reader.ReadUInt16();
            }
                        
            if (valueType == typeof(DateTime))
            {
                // The stored Ticks become a DateTime with Unspecified kind.
                return new DateTime(reader.ReadInt64());
            }
                        
            if (valueType == typeof(TimeSpan))
            {
                return new TimeSpan(reader.ReadInt64());
            }
                        
            if (valueType == typeof(Guid))
            {
                return new Guid(reader.ReadBytes(16));
            }
                        
            if (valueType == typeof(Uri))
            {
                // RelativeOrAbsolute accepts both relative and absolute text as written by
                // OriginalString.
                return new Uri(reader.ReadString(), UriKind.RelativeOrAbsolute);
            }

            // Tags that reach this point have no reader branch, for example a type ReadType
            // produced that this method does not list.
            throw new SerializerException(string.Format(CultureInfo.CurrentCulture, "The type being deserialized was a primitive.  The deserializer doesn't know how to read primitive type {0}", valueType));
        }

        /// <summary>
        /// Get a dictionary of fields by Name
        /// </summary>        
        private static Dictionary<string, FieldInfo> GetFields(Type typeOfObject)
        {
            // The lock covers both the check and the fill, so threads never see a half-built entry
            // for a type.
            lock (CachedFields)
            {
                if (CachedFields.ContainsKey(typeOfObject))
                {
                    return CachedFields[typeOfObject];
                }

                // Public instance fields, inherited ones included, minus those ShouldIgnore
                // rejects for this exact type.
                var fields = typeOfObject.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.SetField)
                    .Where(o => !ShouldIgnore(typeOfObject, o));

                // ToDictionary throws if two of the returned fields share a name.
                var dict = fields.ToDictionary(o => o.Name);
                CachedFields[typeOfObject] = dict;

                return dict;
            }
        }

        /// <summary>
        /// Ignores a member listed in IgnoreProperties under this exact type (an entry for a base
        /// type does not apply), or one whose attribute type names contain "Never" or "RootHidden".
        /// </summary>
        private static bool ShouldIgnore(Type typeOfObject, MemberInfo member)
        {
            if (IgnoreProperties.ContainsKey(typeOfObject))
            {
                if (IgnoreProperties[typeOfObject].Contains(member.Name))
                {
                    //Not using this property
                    return true;
                }
            }

            var attributes = GetDebuggerBrowsableAttributes(member);

            // With attributes named XAttribute and YAttribute the text is "XAttributeYAttribute";
            // the check is a substring search of that text for the two state names.
            if (attributes.Contains(DebuggerBrowsableState.Never.ToString()) || attributes.Contains(DebuggerBrowsableState.RootHidden.ToString()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Concatenates the type names of all attributes on the member, inherited ones included; a
        /// null member gives an empty string.
        /// </summary>
        private static string GetDebuggerBrowsableAttributes(MemberInfo mi)
        {

            string name = string.Empty;

            if (mi != null)
            {
                var attrs = mi.GetCustomAttributes(true);
                if (attrs != null)
                {
                    for (int i = 0; i < attrs.Length; i++)
                    {
                        var o = ((Attribute)attrs[i]).GetType();
                        name += o.Name;
                    }
                }
            }

            return name;
        }

        /// <summary>
        /// Get a dictionary of properties by Name
        /// </summary>        
        private static Dictionary<string, PropertyInfo> GetProperties(Type typeOfObject)
        {
            // Same locking and caching as GetFields.
            lock (CachedProperties)
            {
                if (CachedProperties.ContainsKey(typeOfObject))
                {
                    return CachedProperties[typeOfObject];
                }

                // GetSetMethod() with no arguments returns only a public setter, so read-only
                // properties and those with non-public setters are excluded.
                var props = typeOfObject.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy)
                    .Where(o => o.GetSetMethod() != null && !ShouldIgnore(typeOfObject, o));

                // ToDictionary throws if two of the returned properties share a name.
                var dict = props.ToDictionary(o => o.Name);
                CachedProperties[typeOfObject] = dict;

                return dict;
            }
        }

        #region Reflection
        /// <summary>
        /// Returns null when the type has no usable field by that name, which makes
        /// ReadImmutableFields queue a null target.
        /// </summary>
        private static FieldInfo GetField(Type t, string name)
        {
            var Fields = GetFields(t);

            if (!Fields.ContainsKey(name))
            {
                return null;
            }
            else
            {
                return Fields[name];
            }
        }

        /// <summary>
        /// Returns null when the type has no property with a public setter by that name.
        /// </summary>
        private static PropertyInfo GetProperty(Type typeOfObject, string name)
        {
            var Properties = GetProperties(typeOfObject);

            if (!Properties.ContainsKey(name))
            {
                return null;
            }
            else
            {
                return Properties[name];
            }
        }
        #endregion

        #endregion

        #region Change Type        
        /// <summary>
        /// Converts a value read from the stream to a member's type; any failure is reported as
        /// InvalidCastException naming both types and the value.
        /// </summary>
        public static object ChangeType(object value, Type valueType, Type conversionType)
        {
            #region Nullable Types
            // A null value stays null for a Nullable target; otherwise the conversion aims at the
            // underlying type.
            if (TypeIsNullable(conversionType))
            {
                if (value == null)
                {
                    return null;
                }

                conversionType = Nullable.GetUnderlyingType(conversionType);
            }

            // A nullable stream value converts only to string or, when it is int?, to an enum; any
            // other nullable source is rejected.
            if (TypeIsNullable(valueType))
            {
                var type = Nullable.GetUnderlyingType(valueType);

                if (conversionType == typeof(string) || type == typeof(int) && conversionType.IsEnum)
                {
                    valueType = type;
                }
                else
                {
                    ThrowInvalidCast(valueType, conversionType, value);
                }
            }
            #endregion            

            // A char becomes its numeric code first, so 'A' converts to a double as 65.
            if (valueType == typeof(char) && conversionType != typeof(string))
            {
                value = Convert.ToUInt16(value);
            }

            // Numbers are never converted to char; only a char source reaches char.
            if (valueType.IsPrimitive && conversionType == typeof(char) && valueType != conversionType)
            {
                ThrowInvalidCast(valueType, conversionType, value);
            }

            object changedType = null;

            try
            {
                // An int to an enum goes through Enum.ToObject, so 2 becomes the enum member whose
                // value is 2, or an unnamed value if none has it.
                if (valueType == typeof(int) && conversionType.IsEnum)
                {
                    changedType = Enum.ToObject(conversionType, value);
                }
                else
                {
                    // Convert.ChangeType uses the current culture when formatting or parsing
                    // strings.
                    changedType = Convert.ChangeType(value, conversionType, CultureInfo.CurrentCulture);                    
                }

                // A double too large for float, such as 1e300, converts to infinity and is
                // rejected instead of stored.
                if (conversionType == typeof(float) && float.IsInfinity((float)changedType))
                {
                    ThrowInvalidCast(valueType, conversionType, value);
                }

            }
            catch
            {
                // Any conversion error, such as OverflowException for a long 300 going to byte, is
                // replaced by the InvalidCastException.
                ThrowInvalidCast(valueType, conversionType, value);
            }            

            return changedType;
        }

        /// <summary>
        /// Builds the message with the value's text, falling back to "Null" or an empty string if
        /// ToString fails, and always throws.
        /// </summary>
        private static void ThrowInvalidCast(Type valueType, Type conversionType, object value)
        {                                   
            string val = string.Empty;

            try
            {
                if (value != null)
                {
                    val = value.ToString();
                }
                else
                {
                    val = "Null";
                }
            }
            catch (Exception)
            {
            }

            throw new InvalidCastException(string.Format(CultureInfo.CurrentCulture, "Cannot convert the type {0} deserialized from the stream to type {1}. The value being converted is: {2}", valueType, conversionType, val));
        }

        /// <summary>
        /// Searches one assembly for a type whose simple name equals the given name or whose full
        /// name plus a comma begins it; results are cached under the given name.
        /// </summary>
        private static Type GetTypeFromAssembly(Assembly assembly, string name)
        {
            lock (CachedTypes)
            {
                if (CachedTypes.ContainsKey(name))
                {
                    return CachedTypes[name];
                }

                var types = assembly.GetTypes();
                // For "A.B.Widget, SomeAssembly" a type with FullName "A.B.Widget" matches through
                // the prefix rule, as would a type whose Name is the whole string.
                var type = types.FirstOrDefault(o => o.Name == name || (o.FullName != null && name.StartsWith(o.FullName + ",", StringComparison.Ordinal)));

                if (type != null)
                {
                    CachedTypes.Add(name, type);
                    return type;
                }

                // A miss is not cached, so the assembly's types are scanned again on the next call
                // with the same name.
                return null;
            }
        }

        /// <summary>
        /// Creates an empty collection instance for ReadIList and ReadIDictionary, or returns null
        /// when the type has neither an int constructor nor a parameterless one.
        /// </summary>
        private static object GetNewList(Type type, int totalSize)
        {
            // Generic Lists are a special case because the new object needs arguments passed into the ctor
            var constructor = type.GetConstructor(new Type[] { typeof(int) });

            if (constructor == null)
            {
                constructor = type.GetConstructor(Type.EmptyTypes);

                if (constructor != null)
                {
                    return constructor.Invoke(null);
                }
            }
            else
            {
                // The element count is passed to the int constructor; for List<T> and
                // Dictionary<TKey, TValue> that is the initial capacity, so the collection still
                // starts empty.
                return constructor.Invoke(new object[] { totalSize });
            }

            return null;
        }

        #endregion
    }

}
