/*
 * Sets up a database instance whose serialization context (core) holds the storage, formatter,
 * type and offset maps, record list and index, so the collaborators created afterwards share that
 * one context. The constructor fills every collection, applies defaults (plain format, empty
 * password, 128 key size, 1MB buffer), then reads a decimal version from the assembly's full name.
 * The path properties join the database directory and name with fixed suffixes. BuildRelationships
 * walks an object's foreign-key fields, either reusing an instance already processed or queuing a
 * child descriptor that records its parent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TortaliaSoftware.Indexing;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;
using TortaliaSoftware.SerializationWinRT;
using Serializer = TortaliaSoftware.SerializationWinRT.Serializer;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the NinjaDbPro class
        /// </summary>
        /// <param name="databaseDirectory"></param>
        /// <param name="databaseName"></param>
        public NinjaDbPro(string databaseDirectory, string databaseName)
        {
            core = new DataBlob.SerializationContext();
            lockProvider = new SyncGate();
            core.Storage = new LocalFileStorage();
            cache = new ExpiringCache();
            triggers = new List<ITrigger>();
            core.Formatter = new Serializer();
            encryptionHandler = new Encryptor();
            compressionHandler = new Compressor();
            core.TypeIds = new Dictionary<Type, int>();
            childrenByParent = new Dictionary<int, List<int>>();
            core.TypeOffsets = new Dictionary<Type, long>();
            indexMaps = new Dictionary<int, Dictionary<long, long>>();
            freeSlots = new List<int>();
            core.OffsetLists = new Dictionary<int, List<long>>();
            core.Items = new List<DataRecord>();
            core.Cache = new RecordIndex();
            core.NestedOffsets = new Dictionary<int, Dictionary<long, long>>();
            core.OffsetIndex = new Dictionary<long, int>();

            bufferSize = 1024 * 1024; //1MB
            core.Name = databaseDirectory;
            this.databaseName = databaseName;
            // Must run before ParseDatabaseVersion, which reads the ActiveFile string set here.
            LoadAssemblySettings();
            ParseDatabaseVersion();
            DataFormat = EncodingFormat.Plain;
            EncryptionPassword = string.Empty;
            EncryptionSalt = "NinjaDb";
            IsDatabaseOpen = false;
            resolver = new MetadataTextFormatter();
            // Both helpers receive this instance only after every field and default above is set.
            recordWriter = new IndexManager(this);
            core.Index = new SchemaManager(this);

            EncryptionKeySize = 128;
        }

        #endregion
        #region Properties

        private string ActiveFile
        {
            get { return activeFile; }
            set { activeFile = value; }
        }

        private string BuildDataPath
        {
            get { return Path.Combine(DatabaseDirectory, DatabaseName + ".Database.dll"); }
        }

        private string BuildIndexPath
        {
            get { return Path.Combine(DatabaseDirectory, DatabaseName + ".Database.ninja"); }
        }

        private string BuildJournalPath
        {
            get { return Path.Combine(DatabaseDirectory, DatabaseName + ".Database.nindex"); }
        }

        private int ComputeHeaderSize
        {
            // Three fixed widths (8 + 4 + 2) plus three variable counts; with schemaVersion 0,
            // core.Count 3 and indexCount 2 this gives 19.
            get { return 8 + 4 + 2 + schemaVersion + core.Count + indexCount; }
        }

        private string BuildTempPath
        {
            get { return Path.Combine(DatabaseDirectory, DatabaseName + ".Database.nmemory"); }
        }

        #endregion
        #region Methods

        private void LoadAssemblySettings()
        {
            var info = typeof(NinjaDbPro).GetTypeInfo().Assembly.FullName;
            // A null full name leaves ActiveFile unset, and the version parse that follows would
            // then fail.
            if (info == null)
            {
                return;
            }

            ActiveFile = info.Split('=')[1].Split(',')[0];
            // The decoded marker must occur in the version text; if it does not, LastIndexOf
            // returns -1 and Substring throws.
            var index = ActiveFile.LastIndexOf(StringDecoder.DecodeString(9, 8, 1794408206));
            ActiveFile = ActiveFile.Substring(0, index);
        }

        private void ParseDatabaseVersion()
        {
            var index = ActiveFile.LastIndexOf(StringDecoder.DecodeString(30, 1, 1794408199));
            // Invariant culture keeps '.' as the decimal separator whatever the machine's locale
            // is.
            DatabaseAssemblyVersion = Convert.ToDecimal(ActiveFile.Substring(0, index), CultureInfo.InvariantCulture);
        }

        private void ReleaseStreams()
        {
            // Each stream is nulled after disposal, so calling this again does nothing.
            if (core.Stream != null)
            {
                core.Stream.Dispose();
                core.Stream = null;
            }

            if (fileStream != null)
            {
                fileStream.Dispose();
                fileStream = null;
            }
        }

        private void BuildRelationships(Queue<MemberDescriptor> queue, MemberDescriptor descriptor, IEnumerable<MemberDescriptor> processed)
        {
            foreach (var mapping in ReflectionCache.GetForeignKeyFields(descriptor.RecordType))
            {
                var filter = new FieldFilter();
                filter.Mapping = mapping;

                // Reuse applies only when the current descriptor has no relationship of its own
                // and the field's relationship is the default value.
                if (!descriptor.Relationship.HasValue && filter.Mapping.Item2 == default(Relationship))
                {
                    // processed is searched lazily at this point, so it reflects whatever the
                    // caller has added to it so far.
                    var existing = processed.Where(filter.Matches).FirstOrDefault();
                    if (existing != null)
                    {
                        // The field now points at the already-processed instance, so the same
                        // object is not queued a second time.
                        filter.Mapping.Item1.SetValue(descriptor.Instance, existing.Instance);
                        continue;
                    }
                }

                // The child keeps its parent's type, instance, id and field, so the code that
                // dequeues it can link the result back to the parent.
                var child = new MemberDescriptor();
                child.RecordType = filter.Mapping.Item1.FieldType;
                child.Relationship = filter.Mapping.Item2;
                child.ParentType = descriptor.RecordType;
                child.ParentInstance = descriptor.Instance;
                child.ParentId = descriptor.RecordId;
                child.ParentField = filter.Mapping.Item1;
                // Queuing rather than recursing gives breadth-first processing of the object
                // graph.
                queue.Enqueue(child);
            }
        }

        #endregion
        #region Fields

        private int schemaVersion;
        private int indexCount;
        private readonly SyncGate lockProvider;
        private bool disposed;
        private readonly string databaseName;
        /// <summary>
        /// Disposed and cleared in ReleaseStreams together with core.Stream.
        /// </summary>
        private IStorageStream fileStream;
        private readonly ExpiringCache cache;
        private readonly List<ITrigger> triggers;
        private readonly Encryptor encryptionHandler;
        private readonly Compressor compressionHandler;
        private readonly Dictionary<int, List<int>> childrenByParent;
        private readonly Dictionary<int, Dictionary<long, long>> indexMaps;
        private readonly List<int> freeSlots;
        private int cacheSize;
        private readonly MetadataTextFormatter resolver;
        private readonly IndexManager recordWriter;
        private StringDecoder currentTable;
        private int bufferSize;
        private bool isDirty;
        private string activeFile;
        private bool transactionOpen;
        private string keyMaterial;
        private string licenseKey;
        private decimal assemblyVersion;
        private EncodingFormat dataFormat;
        private string encryptionSalt;
        /// <summary>
        /// Shared with the index and schema helpers, which are created with this instance.
        /// </summary>
        private DataBlob.SerializationContext core;

        #endregion
    }
}
