/*
 * Sets up and supports one database instance: the constructor creates the shared
 * Field.DatabaseState and the helper objects without opening any file. It then reads this
 * assembly's version into the state. Private helpers build file paths from DatabaseDirectory and
 * DatabaseName, release the open streams, and queue related objects by walking the foreign-key
 * fields and properties of a mapped type. EnsureDatabaseOpen is the guard for work that needs an
 * open database.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.SerializationWinRT;

namespace KellermanSoftware.NinjaWinRTDatabase
{
	public sealed partial class NinjaDbPro : IDisposable
	{
		private int recordCount;
		private int backupCounter;
		private readonly LockedSession accessLock;
		private bool isDisposed;
		private readonly string databaseName;
		private CacheStore databaseHeader;
		private readonly Serializer serializer;
		private readonly Compressor compressor;
		private readonly Dictionary<Type, long> typeIds;
		private readonly Dictionary<int, Dictionary<long, long>> indexEntries;
		private readonly List<int> pendingPages;
		private int pendingOperations;
		private readonly List<RecordKey> messageCatalogs;
		private ColumnCache dataWriter;
		private readonly SchemaExporter schemaManager;
		private readonly Dictionary<int, Dictionary<long, long>> nestedOffsets;
		private bool isEncrypted;
		private bool isCompressed;
		private bool isDatabaseOpen;
		private string passwordCache;
		private string licenseKey;
		private decimal assemblyVersion;
		private decimal fileVersion;
		private string encryptionSalt;
		private uint encryptionKeyBits;
		private Field.DatabaseState databaseContext;

		#region Constructors and Destructors

		/// <summary>
		/// Creates a database instance for the given directory and name. Does not open the database.
		/// </summary>
		public NinjaDbPro(string databaseDirectory, string databaseName)
		{
			databaseContext = new Field.DatabaseState();
			accessLock = new LockedSession();
			databaseContext.Storage = new LocalFileStorage();
			databaseContext.Schema = new CacheManager();
			databaseContext.Triggers = new List<ITrigger>();
			serializer = new Serializer();
			databaseContext.EncryptionProvider = new Encryptor();
			compressor = new Compressor();
			databaseContext.ColumnOffsets = new Dictionary<Type, int>();
			databaseContext.IndexMap = new Dictionary<int, List<int>>();
			typeIds = new Dictionary<Type, long>();
			indexEntries = new Dictionary<int, Dictionary<long, long>>();
			pendingPages = new List<int>();
			databaseContext.RowOffsets = new Dictionary<int, List<long>>();
			messageCatalogs = new List<RecordKey>();
			databaseContext.Writer = new EntryCache();
			nestedOffsets = new Dictionary<int, Dictionary<long, long>>();
			databaseContext.FreeSpace = new Dictionary<long, int>();
			// Initial position in the shared state, set before any storage is opened.
			databaseContext.Position = 1048576;
			databaseContext.FilePath = databaseDirectory;
			this.databaseName = databaseName;

			// ExtractDatabaseName must run before ReadAssemblyVersion, because the second call
			// parses the string that the first one stores through SetDatabaseFilePath.
			ExtractDatabaseName();
			ReadAssemblyVersion();

			DataFormat = EncodingFormat.Plain;
			EncryptionPassword = string.Empty;
			EncryptionSalt = "NinjaDb";
			IsDatabaseOpen = false;

			databaseContext.Definition = new SqlScriptBuilder();
			databaseContext.Mapper = new IndexManager(this);
			schemaManager = new SchemaExporter(this);
			EncryptionKeySize = 128u;
		}

		#endregion

		#region Paths

		/// <summary>
		/// Returns databaseContext.DatabaseName, which ExtractDatabaseName fills with a version
		/// string in "major.minor.build" form.
		/// </summary>
		private string GetDatabaseFilePath()
		{
			return databaseContext.DatabaseName;
		}

		private void SetDatabaseFilePath(string value)
		{
			databaseContext.DatabaseName = value;
		}

		/// <summary>
		/// Each path helper joins DatabaseDirectory with DatabaseName plus its own fixed suffix, so
		/// all of them change when either property changes.
		/// </summary>
		private string GetDataFilePath()
		{
			return Path.Combine(DatabaseDirectory, string.Concat(DatabaseName, ".Database.dll"));
		}

		private string GetIndexFilePath()
		{
			return Path.Combine(DatabaseDirectory, string.Concat(DatabaseName, ".Database.ninja"));
		}

		private string GetLogFilePath()
		{
			return Path.Combine(DatabaseDirectory, string.Concat(DatabaseName, ".Database.nindex"));
		}

		private int ComputeFileLength()
		{
			// Adds a constant 14 to the state's Version and both counters, for example 14 + 1 + 5
			// + 0 = 20.
			return 14 + databaseContext.Version + recordCount + backupCounter;
		}

		private string GetTempFilePath()
		{
			return Path.Combine(DatabaseDirectory, string.Concat(DatabaseName, ".Database.nmemory"));
		}

		#endregion

		#region Functions

		private void ExtractDatabaseName()
		{
			string assemblyName = typeof(NinjaDbPro).GetTypeInfo().Assembly.FullName;

			if (assemblyName == null)
			{
				return;
			}

			string afterEquals = assemblyName.Split(new char[] { '=' })[1];
			SetDatabaseFilePath(afterEquals.Split(new char[] { ',' })[0]);

			// The version is cut after its third part (major.minor.build).
			SetDatabaseFilePath(new Version(GetDatabaseFilePath()).ToString(3));
		}

		private void ReadAssemblyVersion()
		{
			// Major.minor of the stored version is parsed as a decimal with the invariant culture,
			// so a comma decimal separator on the device cannot change the result.
			DatabaseAssemblyVersion = Convert.ToDecimal(new Version(GetDatabaseFilePath()).ToString(2), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Each stream is disposed and then set to null, so a second call skips streams that are
		/// already released.
		/// </summary>
		private void DisposeStreams()
		{
			if (databaseContext.IndexStream != null)
			{
				databaseContext.IndexStream.Dispose();
				databaseContext.IndexStream = null;
			}

			if (databaseContext.DataStream != null)
			{
				databaseContext.DataStream.Dispose();
				databaseContext.DataStream = null;
			}
		}

		/// <summary>
		/// Each foreign-key field of the parent's type is either filled at once from an already
		/// loaded item, or queued as a new mapping to be loaded later.
		/// </summary>
		private void AddFieldRelations(Queue<PropertyMapping> queue, PropertyMapping parent, IEnumerable<PropertyMapping> loadedItems)
		{
			foreach (Tuple<FieldInfo, Relationship> relation in MetadataCache.GetForeignKeyFields(parent.DataType))
			{
				FieldRelationContext context = new FieldRelationContext();
				context.Relation = relation;

				Relationship? relationship = parent.Relationship;

				// Only a top-level parent (no Relationship of its own) reuses a loaded object, and
				// only for fields marked Parent; every other field is queued.
				if (!relationship.HasValue && context.Relation.Item2 == Relationship.Parent)
				{
					PropertyMapping existing = loadedItems.Where(context.Matches).FirstOrDefault();

					if (existing != null)
					{
						// Assigning the existing value and skipping the enqueue stops an object
						// that is already loaded from being loaded again.
						context.Relation.Item1.SetValue(parent.Value, existing.Value);
						continue;
					}
				}

				// The queued mapping keeps the parent's value as DefaultValue and the parent's
				// Expiry as Offset, so the later load can link back to its owner.
				queue.Enqueue(new PropertyMapping
				{
					DataType = context.Relation.Item1.FieldType,
					Relationship = context.Relation.Item2,
					DeclaringType = parent.DataType,
					DefaultValue = parent.Value,
					Offset = parent.Expiry,
					Field = context.Relation.Item1
				});
			}
		}

		/// <summary>
		/// Works like AddFieldRelations but on properties, with wider rules for when an already
		/// loaded object is reused.
		/// </summary>
		private void AddPropertyRelations(Queue<PropertyMapping> queue, PropertyMapping parent, IEnumerable<PropertyMapping> loadedItems)
		{
			foreach (Tuple<PropertyInfo, Relationship> relation in MetadataCache.GetForeignKeyProperties(parent.DataType))
			{
				PropertyRelationContext context = new PropertyRelationContext();
				context.Relation = relation;

				Relationship? relationship = parent.Relationship;
				bool parentIsChild = relationship == Relationship.Child;

				// A Parent property is looked up when the parent is top-level or is itself a
				// Child; a parent with Relationship Parent never reuses an object here.
				bool lookUpExisting = (!relationship.HasValue || parentIsChild) && context.Relation.Item2 == Relationship.Parent;

				// A Child property on a Child parent is also looked up when the property's type
				// equals the type that declared the parent, i.e. a reference back to the owner.
				if (!lookUpExisting
					&& parentIsChild
					&& context.Relation.Item2 == Relationship.Child
					&& parent.DeclaringType == context.Relation.Item1.PropertyType)
				{
					lookUpExisting = true;
				}

				if (lookUpExisting)
				{
					PropertyMapping existing = loadedItems.Where(context.Matches).FirstOrDefault();

					if (existing != null)
					{
						// The null index argument means an ordinary, non-indexed property set.
						context.Relation.Item1.SetValue(parent.Value, existing.Value, null);
						continue;
					}
				}

				queue.Enqueue(new PropertyMapping
				{
					DataType = context.Relation.Item1.PropertyType,
					Relationship = context.Relation.Item2,
					DeclaringType = parent.DataType,
					DefaultValue = parent.Value,
					Offset = parent.Expiry,
					Property = context.Relation.Item1
				});
			}
		}

		/// <summary>
		/// Called before operations that need an open database; it throws NinjaDbProException when
		/// IsDatabaseOpen is false.
		/// </summary>
		private void EnsureDatabaseOpen()
		{
			if (!IsDatabaseOpen)
			{
				throw new NinjaDbProException(MemoryStorage.DecodeString(1, 4, 1902417727), new object[0]);
			}
		}

		#endregion
	}
}
