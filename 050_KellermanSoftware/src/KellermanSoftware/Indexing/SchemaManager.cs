using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.SerializationWinRT;
using FileAccessMode = Windows.Storage.FileAccessMode;
using FileMode = KellermanSoftware.NinjaWinRTDatabase.Storages.FileMode;

namespace KellermanSoftware.Indexing
{
    /// <summary>
    /// Reads and writes the schema file of the database
    /// </summary>
    internal sealed class SchemaManager
    {
        /// <summary>
        /// Suffix removed from attribute names
        /// </summary>
        private static readonly string AttributeSuffix = "Attribute";

        /// <summary>
        /// Internal core of class
        /// </summary>
        private ForeignKeyAttribute.SchemaContext _core;

        /// <summary>
        /// Constructor, we need the classes wired
        /// </summary>
        public SchemaManager(NinjaDbPro database)
        {
            _core = new ForeignKeyAttribute.SchemaContext();
            _core.Types = new List<Type>();
            _core.ObjectSerializer = new Serializer();
            _core.Database = database;
        }

        /// <summary>
        /// Update the schema for a type when its definition changed
        /// </summary>
        /// <param name="type">The type</param>
        public async Task SyncTypeAsync(Type type)
        {
            // Each type is checked only once per SchemaManager; a type already in the list returns
            // at once, so a later change to it is not seen until a new instance is made.
            if (_core.Types.Contains(type))
                return;

            // The type is recorded before the awaits below, so a second call for the same type
            // while this one is still running returns at once.
            _core.Types.Add(type);

            var schemas = await GetSchemaCoreAsync().ConfigureAwait(false);
            var schema = schemas.FirstOrDefault(s => s.FullName == type.FullName);

            if (schema == null)
            {
                schema = new SchemaClass()
                {
                    FullName = type.FullName,
                    Name = type.Name,
                    CreateDate = DateTime.Now
                };

                schemas.Add(schema);
            }

            var def = LoadClassDefinition(type);

            // The definition text is compared ordinally, so a change in member order, attribute
            // values, formatting or the assembly full name in the header counts as a change and
            // causes a save.
            if (def != schema.Definition)
            {
                schema.UpdateDate = DateTime.Now;
                schema.Definition = def;

                // The whole cached list is written, holding every known type and the entry added
                // above, since GetSchemaCoreAsync has filled _core.Schemas by this point.
                await SaveSchemaAsync(_core.Schemas).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Save the schema
        /// </summary>
        public async Task SaveSchemaAsync(List<SchemaClass> schema)
        {
            byte[] data = await _core.ObjectSerializer.SerializeAsync<List<SchemaClass>>(schema).ConfigureAwait(false);
            await SaveSchemaAsync(data, DatabaseFilePath).ConfigureAwait(false);
        }

        /// <summary>
        /// Read the schema file
        /// </summary>
        public Task<List<SchemaClass>> LoadSchemasAsync()
        {
            return GetSchemaCoreAsync();
        }

        /// <summary>
        /// Return the length of the schema file in bytes
        /// </summary>
        public async Task<long> GetSchemaFileSizeAsync()
        {
            if (!await _core.Database.Storage.FileExistsAsync(DatabaseFilePath).ConfigureAwait(false))
                return 0;

            // The size is the length after decryption when a password is set, not the size of the
            // bytes stored on disk.
            var bytes = await LoadSchemaAsync(DatabaseFilePath).ConfigureAwait(false);

            if (bytes == null)
                throw new IOException("The schema file could not be read.");

            return bytes.Length;
        }

        /// <summary>
        /// Fullpath to the schema file
        /// </summary>
        public string DatabaseFilePath
        {
            get
            {
                return Path.Combine(_core.Database.DatabaseDirectory,
                    _core.Database.DatabaseName + StorageFileFolders.SchemaExtension);
            }
        }

        /// <summary>
        /// Read the schema file once and keep it
        /// </summary>
        private async Task<List<SchemaClass>> GetSchemaCoreAsync()
        {
            // The first load is kept, so later calls return the same list object and changes made
            // to it by SyncTypeAsync show up for every caller.
            if (_core.Schemas != null)
                return _core.Schemas;

            if (await _core.Database.Storage.FileExistsAsync(DatabaseFilePath).ConfigureAwait(false))
            {
                var bytes = await LoadSchemaAsync(DatabaseFilePath).ConfigureAwait(false);

                // If LoadSchemaAsync failed, it returned null, and an exception is thrown here
                // so nothing is cached.
                if (bytes == null)
                    throw new IOException("The schema file could not be read.");

                _core.Schemas = await _core.ObjectSerializer.DeserializeAsync<List<SchemaClass>>(bytes).ConfigureAwait(false);

                return _core.Schemas;
            }
            else
            {
                // With no file yet, an empty list is kept so the first synced type starts a new
                // schema file.
                _core.Schemas = new List<SchemaClass>();
                return _core.Schemas;
            }
        }

        /// <summary>
        /// Write the schema data to a file, encrypted when a password is set
        /// </summary>
        private async Task SaveSchemaAsync(byte[] data, string filePath)
        {
            // Encryption happens only when a password is set; the same password must be set when
            // reading, or LoadSchemaAsync hands back raw or unreadable bytes.
            if (!String.IsNullOrEmpty(_core.Database.SchemaEncryptionPassword))
            {
                var encryptor = new Encryptor();
                data = encryptor.EncryptString(data, _core.Database.SchemaEncryptionPassword);
            }

            // FileMode.Create writes a new file each time, so the whole schema list is saved, not
            // just the changed entry.
            using (var fileStream = await _core.Database.Storage.StreamFactoryAsync(filePath, FileMode.Create, FileAccessMode.ReadWrite).ConfigureAwait(false))
            {
                await fileStream.WriteAsync(data, 0, data.Length).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Read the schema data from a file, decrypted when a password is set
        /// </summary>
        private async Task<byte[]> LoadSchemaAsync(string filePath)
        {
            // Any failure in opening, reading or decrypting ends in null rather than an exception,
            // so callers must be able to handle a null array.
            try
            {
                byte[] bytes;
                using (var fileStream = await _core.Database.Storage.StreamFactoryAsync(filePath, FileMode.Open, FileAccessMode.Read).ConfigureAwait(false))
                {
                    bytes = await fileStream.ReadAllBytesAsync().ConfigureAwait(false);
                }

                if (!String.IsNullOrEmpty(_core.Database.SchemaEncryptionPassword))
                {
                    var encryptor = new Encryptor();
                    return encryptor.DecryptToString(bytes, _core.Database.SchemaEncryptionPassword);
                }

                return bytes;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a definition of this class
        /// </summary>
        private static string LoadClassDefinition(Type type)
        {
            // Parts are added in a fixed order; changing that order or the text of any part
            // changes every stored definition and starts a resave for every type on the next sync.
            var definition = new StringBuilder(1024);

            LoadHeader(type, definition);
            LoadNamespace(type, definition);
            LoadType(type, definition);
            LoadFields(type, definition);
            LoadProperties(type, definition);
            LoadFooter(definition);

            return definition.ToString();
        }

        /// <summary>
        /// Write out the header with the assembly
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="definition">The definition string</param>
        private static void LoadHeader(Type type, StringBuilder definition)
        {
            definition.AppendLine("//------------------------------------------------------------------------------");
            definition.AppendLine("// Class definition");
            // The assembly full name includes its version, so a new assembly version alone counts
            // as a changed definition.
            definition.AppendFormat("// Assembly: {0}", type.GetTypeInfo().Assembly.FullName);
            definition.AppendLine();
            definition.AppendLine("//------------------------------------------------------------------------------");
            definition.AppendLine();
        }

        /// <summary>
        /// Write out the namespace
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="definition">The definition string</param>
        private static void LoadNamespace(Type type, StringBuilder definition)
        {
            definition.AppendFormat("namespace {0}", type.Namespace);
            definition.AppendLine();
            definition.AppendLine("{");
        }

        /// <summary>
        /// Write out the class name
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="definition">The definition string</param>
        private static void LoadType(Type type, StringBuilder definition)
        {
            definition.AppendFormat("   public class {0}", type.Name);
            definition.AppendLine();
            definition.AppendLine("   {");
        }

        /// <summary>
        /// Write out the fields
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="definition">The definition string</param>
        private static void LoadFields(Type type, StringBuilder definition)
        {
            var fieldInfoList = ReflectionCache.GetDataFields(type);

            foreach (var info in fieldInfoList)
            {
                WriteOutMember(info, definition);

                definition.Append("      public ");

                // Static fields are written only if ReflectionCache.GetDataFields returns them.
                if (info.IsStatic)
                    definition.Append("static ");

                definition.Append(GetTypeName(info.FieldType.Name, info.FieldType.FullName));
                definition.AppendFormat(" {0};", info.Name);
                definition.AppendLine();
                definition.AppendLine();
            }
        }

        /// <summary>
        /// Write out the Properties
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="definition">The definition string</param>
        private static void LoadProperties(Type type, StringBuilder definition)
        {
            var propInfoList = ReflectionCache.GetDataProperties(type);

            foreach (var info in propInfoList)
            {
                WriteOutMember(info, definition);

                definition.Append("      public ");

                // A property is written as static only when every accessor it has is static.
                if (IsStaticProperty(info))
                    definition.Append("static ");

                definition.Append(GetTypeName(info.PropertyType.Name, info.PropertyType.FullName));
                definition.AppendFormat(" {0}", info.Name);
                definition.Append(" { get; set; }");
                definition.AppendLine();
                definition.AppendLine();
            }
        }

        /// <summary>
        /// Close the class and the namespace
        /// </summary>
        /// <param name="definition">The definition string</param>
        private static void LoadFooter(StringBuilder definition)
        {
            definition.AppendLine("   }");
            definition.AppendLine("}");
        }

        /// <summary>
        /// Returns a readable type name, generic arguments included
        /// </summary>
        /// <param name="name">The short name of the type</param>
        /// <param name="fullName">The full name of the type</param>
        private static string GetTypeName(string name, string fullName)
        {
            string result = name;

            if (name == "String")
                return "string";

            if (name == "Int32")
                return "int";

            // Generic type names hold a backtick and an arity, as in "List`1"; an index of 0 or
            // less means the name is not treated as generic.
            int genericIndex = name.IndexOf("`");
            string arguments = string.Empty;

            if (genericIndex <= 0)
                return result;

            bool done = false;
            // Generic arguments in a full name appear as "[[Name, Assembly...]]"; folding "[["
            // into "[" makes each argument start right after a "[". For "List`1[[System.String,
            // mscorlib...]]" this gives "List<System.String>".
            fullName = fullName.Replace("[[", "[");
            int start = 0;

            while (!done)
            {
                start = fullName.IndexOf("[", start);

                if (start > 0)
                {
                    start = start + 1;
                    // Each argument ends at the first comma after its "[", which drops the
                    // assembly part; the loop stops when no further "[" followed by a comma is
                    // found.
                    int end = fullName.IndexOf(",", start);

                    if (end > start)
                    {
                        arguments = arguments + fullName.Substring(start, end - start);
                        arguments = arguments + ", ";
                    }
                    else
                    {
                        done = true;
                    }
                }
                else
                {
                    done = true;
                }
            }

            // The trailing ", " is taken off, so two arguments give "A, B" with no comma at the
            // end.
            arguments = arguments.TrimEnd(' ').TrimEnd(',');

            result = name.Substring(0, genericIndex) + "<" + arguments + ">";
            return result;
        }

        /// <summary>
        /// Write out the attributes of a member
        /// </summary>
        /// <param name="info">The member to write</param>
        /// <param name="definition">The definition string</param>
        private static void WriteOutMember(MemberInfo info, StringBuilder definition)
        {
            string attributes = GetAttributes(info);

            if (!String.IsNullOrEmpty(attributes))
            {
                definition.AppendFormat("      {0}", attributes);
                definition.AppendLine();
            }
        }

        /// <summary>
        /// Returns an attribute string for the definition
        /// </summary>
        /// <param name="info">Member info</param>
        private static string GetAttributes(MemberInfo info)
        {
            string displays = string.Empty;

            if (info == null)
                return displays;

            // The true argument also returns attributes inherited from base members.
            var displayIEnumerable = info.GetCustomAttributes(true);

            if (displayIEnumerable == null)
                return displays;

            displays = "[";

            foreach (Attribute attribute in displayIEnumerable)
            {
                var attributeType = attribute.GetType();
                string attributeName = attributeType.Name;

                if (attributeName.EndsWith(AttributeSuffix))
                    attributeName = attributeName.Substring(0, attributeName.Length - AttributeSuffix.Length);

                displays = displays + attributeName + "(";

                foreach (var propertyInfo in attributeType.GetTypeInfo().DeclaredProperties)
                {
                    // TypeId is skipped because every Attribute exposes it and it says nothing
                    // about the attribute's settings.
                    if (propertyInfo.Name == "TypeId")
                        continue;

                    object value = propertyInfo.GetValue(attribute, null);
                    AppendValue(propertyInfo.PropertyType.Name, value, ref displays);
                }

                // Declared fields, including private ones, are written too, so the backing fields
                // behind auto properties also show up in the values.
                foreach (var fieldInfo in attributeType.GetTypeInfo().DeclaredFields)
                {
                    object value = fieldInfo.GetValue(attribute);
                    AppendValue(fieldInfo.FieldType.Name, value, ref displays);
                }

                // The last comma is removed, then empty parentheses are dropped, so an attribute
                // with no values appears as "[Name]" and not "[Name()]".
                displays = displays.TrimEnd().TrimEnd(',');
                displays = displays + ")";

                if (displays.EndsWith("()"))
                    displays = displays.Substring(0, displays.Length - 2);

                displays += ", ";
            }

            displays = displays.TrimEnd().TrimEnd(',');
            displays += "]";

            // A member with no attributes yields "[]", which becomes empty so WriteOutMember
            // writes no line.
            if (displays == "[]")
                displays = string.Empty;

            return displays;
        }

        /// <summary>
        /// Append the value of an attribute member
        /// </summary>
        /// <param name="typeName">The name of the member type</param>
        /// <param name="value">The value</param>
        /// <param name="displays">The attribute string</param>
        private static void AppendValue(string typeName, object value, ref string displays)
        {
            if (typeName == null)
                return;

            if (value != null)
            {
                Type valueType = value.GetType();

                // An enum value is written with its type name in front, as "Color.Red", so it
                // reads like source.
                if (valueType != null
                    && valueType.GetTypeInfo().BaseType != null
                    && String.Compare(valueType.GetTypeInfo().BaseType.Name, "Enum", StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    value = valueType.Name + "." + value;
                }
            }

            // String values are wrapped in quotes without escaping, and a null string is written
            // as "".
            if (String.Compare(typeName, "String", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                displays += '"';
                displays += value;
                displays += '"';
            }
            else
            {
                displays += value;
            }

            // Every value is followed by a comma; GetAttributes trims the last one off.
            displays += ",";
        }

        /// <summary>
        /// Returns true if the accessors of a property are static
        /// </summary>
        /// <param name="info">Property info</param>
        private static bool IsStaticProperty(PropertyInfo info)
        {
            bool isStatic = false;

            if (info == null)
                return isStatic;

            // isStatic starts from the setter, and the getter can only clear it, so a property
            // with a getter only is judged by that getter alone.
            MethodInfo method = info.SetMethod;

            if (method != null)
                isStatic = method.IsStatic;

            method = info.GetMethod;

            if (method != null)
                isStatic &= method.IsStatic;

            return isStatic;
        }
    }
}
