using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.SerializationWinRT;
using Windows.Storage;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Keeps the schema file of one database in step with the stored types it has registered, one
    /// C# class definition per type.
    /// </summary>
    internal sealed class ExportSchemaLogic
    {
        #region Private fields

     private     const string ATTRIBUTE_REAR = "Attribute";

        /// <summary>
        /// Loaded from disk on first use and then reused, so every change goes to this same list
        /// before it is saved.
        /// </summary>
        private List<SchemaClass> _schemaClasses;

        private readonly NinjaDbPro _database;
        /// <summary>
        /// Types already handled during this run, so each type is compared with the file at most
        /// once per instance.
        /// </summary>
        private readonly List<Type> _registeredTypes = new List<Type>();
        private readonly Serializer _serializer = new Serializer();
        #endregion

        /// <summary>
        /// Creates the export schema logic for a database
        /// </summary>
        /// <param name="database"></param>
        public ExportSchemaLogic(NinjaDbPro database)
        {
            _database = database;
        }

        #region Public methods

        /// <summary>
        /// Registers a type for late binding and export schema
        /// </summary>
        public async Task RegisterTypeAsync(Type type)
        {
            // If not in the registered types then we need to update the schema
            if (!_registeredTypes.Contains(type))
            {
                // The type is marked as registered before the awaits below, so a second call for
                // the same type that begins while this one is pending returns at once.
                _registeredTypes.Add(type);

                var schemaClasses = await GetSchemaClassesAsync().ConfigureAwait(false);

                // Types are matched by full name, so a type keeps its entry across runs and its
                // CreateDate is set only once.
                var schemaClass = schemaClasses.FirstOrDefault(o => o.FullName == type.FullName);
                // Does not exist so add it
                if (schemaClass == null)
                {
                    schemaClass = new SchemaClass {FullName = type.FullName, Name = type.Name, CreateDate = DateTime.Now};
                    schemaClasses.Add(schemaClass);
                }

                var newDef = GenerateClassDefinition(type);

                // The file is rewritten only when the generated definition text differs, so
                // registering an unchanged type does no write.
                if (schemaClass.Definition != newDef)
                {
                    schemaClass.UpdateDate = DateTime.Now;
                    schemaClass.Definition = newDef;
                    // The cached field is saved here, and it is the same list returned above, so
                    // it already holds the new or changed entry.
                    await SaveSchemaAsync(_schemaClasses).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Saves the schema to disk
        /// </summary>
        /// <param name="schemaClasses">The schema classes</param>
        public async Task SaveSchemaAsync(List<SchemaClass> schemaClasses)
        {
            var schemaData = await _serializer.SerializeAsync(schemaClasses).ConfigureAwait(false);
            await SaveBytesAsync(schemaData, FilePath).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the schema file
        /// </summary>
        /// <returns></returns>
        public Task<List<SchemaClass>> GetSchemaAsync()
        {
            return GetSchemaClassesAsync();
        }

        /// <summary>
        /// Gets the schema size
        /// </summary>
        /// <returns></returns>
        public async Task<long> GetSchemaSizeAsync()
        {
            var exists = await _database.Storage.FileExistsAsync(FilePath).ConfigureAwait(false);

            // A missing file counts as size zero rather than an error.
            if (!exists) return 0;

            var bytes = await LoadBytesFromFileAsync(FilePath).ConfigureAwait(false);
            // When a password is set, this is the length after decryption, not the length of the
            // file on disk.
            return bytes.Length;
        }

        /// <summary>
        /// The path to the schema file
        /// </summary>
        public string FilePath
        {
            get
            {
                // The file sits next to the database and is named after it with a ".nsc"
                // extension.
                return System.IO.Path.Combine(_database.DatabaseDirectory, _database.DatabaseName + ".nsc");
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns the schema file
        /// </summary>
        /// <returns></returns>
        private async Task<List<SchemaClass>> GetSchemaClassesAsync()
        {
            // Only the first call touches storage; later calls return the cached list even if the
            // file changes underneath.
            if (_schemaClasses == null)
            {
                var exists = await _database.Storage.FileExistsAsync(FilePath).ConfigureAwait(false);
                // With no file yet, the schema starts empty and the file is only created by the
                // first save.
                if (!exists) _schemaClasses = new List<SchemaClass>();
                else
                {
                    var bytes = await LoadBytesFromFileAsync(FilePath).ConfigureAwait(false);
                    _schemaClasses = await _serializer.DeserializeAsync<List<SchemaClass>>(bytes).ConfigureAwait(false);
                }
            }

            return _schemaClasses;
        }

        /// <summary>
        /// Saves the bytes to the specified file
        /// </summary>
        /// <param name="data">The data to save</param>
        /// <param name="filePath">The path to a file</param>
        private async Task SaveBytesAsync(byte[] data, string filePath)
        {
            // Encryption depends on a password being set; a null or empty password writes plain
            // serialized bytes.
            if (!string.IsNullOrEmpty(_database.SchemaEncryptionPassword))
            {
                var encryptor = new Encryptor();
                data = encryptor.EncryptBytes(data, _database.SchemaEncryptionPassword);
            }

            // Create mode replaces any earlier file, so each save writes the full schema rather
            // than appending.
            var stream = await _database.Storage.StreamFactoryAsync(filePath, FileMode.Create, FileAccessMode.ReadWrite).ConfigureAwait(false);

            using (var aStream = stream)
            {
                await aStream.WriteAsync(data, 0, data.Length).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Loads a byte array from the specified path
        /// </summary>
        /// <param name="filePath">The path to the file</param>
        /// <returns>A populated byte array</returns>
        private async Task<byte[]> LoadBytesFromFileAsync(string filePath)
        {
            byte[] data;
            try
            {
                var stream = await this._database.Storage.StreamFactoryAsync(filePath, FileMode.Open, FileAccessMode.Read).ConfigureAwait(false);
     

                using (var aStream = stream)
                {
                    data = await aStream.ReadAllBytesAsync().ConfigureAwait(false);
                }

                // The password must match the one in use when the file was saved, since the same
                // setting chooses whether to decrypt.
                if (string.IsNullOrEmpty(_database.SchemaEncryptionPassword))
                {
                    return data;
                }
                else
                {
                    var encryptor = new Encryptor();
                    return encryptor.DecryptBytes(data, _database.SchemaEncryptionPassword);
                }
            }
            catch
            {
                // Any failure while opening, reading or decrypting is passed on to the caller.
                throw;
            }
        }

        /// <summary>
        /// Creates a class definition for a Type
        /// </summary>
        /// <param name="type">The type to generate a definition for</param>
        /// <returns>Populated class definition</returns>
        private static string GenerateClassDefinition(Type type)
        {
            StringBuilder builder = new StringBuilder(1024);

            // The order of these calls shapes the output text: header comment, namespace, class,
            // fields, then properties, then both closing braces.
            GenerateHeader(type, builder);
            GenerateNamespace(type, builder);
            GenerateClass(type, builder);
            GenerateFields(type, builder);
            GenerateProperties(type, builder);
            GenerateFooter(builder);
            return builder.ToString();
        }

        /// <summary>
        /// Adds information to a string builder about what assembly and type are being exported
        /// </summary>
        /// <param name="type">The type being exported</param>
        /// <param name="builder">The string builder</param>
        private static void GenerateHeader(Type type, StringBuilder builder)
        {
            builder.AppendLine("/*");
            builder.AppendLine("Ninja Database Pro Export");
            builder.AppendFormat("Assembly: {0}", type.GetTypeInfo().Assembly.FullName);
            builder.AppendLine();
            builder.AppendLine("*/");
            builder.AppendLine();
        }

        /// <summary>
        /// Adds the opening of a namespace to the string builder
        /// </summary>
        /// <param name="type">The type to export</param>
        /// <param name="builder">The string builder</param>
        private static void GenerateNamespace(Type type, StringBuilder builder)
        {
            builder.AppendFormat("namespace {0}", type.Namespace);
            builder.AppendLine();
            builder.AppendLine("{");
        }

        /// <summary>
        /// Adds the declaration of the class to the string builder
        /// </summary>
        /// <param name="type">The type to export</param>
        /// <param name="builder">The string builder</param>
        private static void GenerateClass(Type type, StringBuilder builder)
        {
            // Every type is written as a public class, whatever its real kind or visibility.
            builder.AppendFormat("\tpublic class {0}", type.Name);
            builder.AppendLine();
            builder.AppendLine("\t{");
        }

        /// <summary>
        /// Adds the Fields to the string builder
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="builder">The string builder</param>
        private static void GenerateFields(Type type, StringBuilder builder)
        {
            var fields = TypeHelper.GetTypeFields(type);

            foreach (var field in fields)
            {
                AppendAttribute(field, builder);
                builder.Append("\t\tpublic ");

                if (field.IsStatic)
                {
                    builder.Append("static ");
                }

                // The declared type comes from its CLR name, so only the types mapped below get C#
                // keywords.
                builder.Append(DataTypeMapping(field.FieldType.Name, field.FieldType.FullName));
                builder.AppendFormat(" {0};", field.Name);

                builder.AppendLine();
                builder.AppendLine();
            }
        }

        /// <summary>
        /// Adds the properties to the string builder
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="builder">The string builder</param>
        private static void GenerateProperties(Type type, StringBuilder builder)
        {
            var properties = TypeHelper.GetTypeProperties(type);

            foreach (var property in properties)
            {
                AppendAttribute(property, builder);
                builder.Append("\t\tpublic ");

                // The property is written as static only when it has a static setter and, if a
                // getter exists, that getter is static too.
                if (IsPropertyStatic(property))
                {
                    builder.Append("static ");
                }

                builder.Append(DataTypeMapping(property.PropertyType.Name, property.PropertyType.FullName));

                builder.AppendFormat(" {0} ", property.Name);

                builder.Append("{ get; set; };");

                builder.AppendLine();
                builder.AppendLine();
            }
        }

        /// <summary>
        /// Closes the namespace and class
        /// </summary>
        /// <param name="builder">The string builder</param>
        private static void GenerateFooter(StringBuilder builder)
        {
            builder.AppendLine("\t}");
            builder.AppendLine("}");
        }

        /// <summary>
        /// Maps the CLR data type name to the C# data type name
        /// </summary>
        /// <param name="dataType">The CLR data type name like Int32</param>
        /// <param name="fullDataType">The CLR full data type name like System.Nullable[[System.Int32, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]</param>
        /// <returns>The C# data type name like int</returns>
        private static string DataTypeMapping(string dataType, string fullDataType)
        {
            // Names without a backtick pass through unchanged, such as "String" or "Boolean".
            var returnValue = dataType;

            //NOTE: ONLY number types need to be mapped to C# data types
            if (dataType == "Int32")
            {
                returnValue = "int";
            }
            else if (dataType == "Int64")
            {
                returnValue = "long";
            }
            else
            {
                // A backtick marks a generic type name, such as "List`1"; a name without one, or
                // starting with one, is left as it is.
                int index = dataType.IndexOf("`");

                if (index > 0)
                {
                    var arguments = string.Empty;
                    bool done = false;
                    int startIndex = 0;
                    // Collapsing "[[" lets every type argument start after a single "[", so one
                    // search pattern finds each argument.
                    fullDataType = fullDataType.Replace("[[", "[");

                    while (!done)
                    {
                        // Each argument name runs from just after a "[" up to the next comma,
                        // which begins its assembly part.
                        startIndex = fullDataType.IndexOf("[", startIndex);

                        if (startIndex > 0)
                        {
                            startIndex++;
                            var endIndex = fullDataType.IndexOf(",", startIndex);

                            if (endIndex > startIndex)
                            {
                                // For "System.Collections.Generic.List`1[[System.String, mscorlib,
                                // ...]]" this collects "System.String", so the result is
                                // "List<System.String>".
                                arguments += fullDataType.Substring(startIndex, endIndex - startIndex);
                                arguments += ", ";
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

                    // Drops the ", " added after the last argument.
                    arguments = arguments.TrimEnd(' ');
                    arguments = arguments.TrimEnd(',');

                    returnValue = dataType.Substring(0, index) + "<" + arguments + ">";
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Adds a attribute to the string builder
        /// </summary>
        /// <param name="info">The member info</param>
        /// <param name="builder">The string builder</param>
        private static void AppendAttribute(MemberInfo info, StringBuilder builder)
        {
            string attributeString = GetAttributeString(info);

            if (!string.IsNullOrEmpty(attributeString))
            {
                builder.AppendFormat("\t\t{0}", attributeString);
                builder.AppendLine();
            }
        }

        /// <summary>
        /// Gets a string version of attributes
        /// </summary>
        /// <param name="info">The member info for a class</param>
        /// <returns>A populated string</returns>
        private static string GetAttributeString(MemberInfo info)
        {
            var attributeString = string.Empty;

            if (info != null)
            {
                // Inherited attributes are included as well, since true is passed.
                var attributes = info.GetCustomAttributes(true);

                if (attributes != null)
                {
                    // All attributes of a member go into one bracket, separated by commas, such as
                    // "[Required, Length(50)]".
                    attributeString = "[";

                    foreach (Attribute attribute in attributes)
                    {
                        var attributeType = attribute.GetType();
                        var name = attributeType.Name;

                        // The "Attribute" suffix is dropped to match the short form used in C#
                        // source, such as "Required" for RequiredAttribute.
                        if (name.EndsWith(ATTRIBUTE_REAR))
                        {
                            name = name.Substring(0, name.Length - ATTRIBUTE_REAR.Length);
                        }

                        attributeString += name + "(";

                        var properties = attributeType.GetTypeInfo().DeclaredProperties;
                        foreach (PropertyInfo property in properties)
                        {
                            // TypeId is skipped so it does not show up as an argument in the
                            // output.
                            if (property.Name == "TypeId") { continue; }
                            var value = property.GetValue(attribute);
                            AddAttributeParameter(property.PropertyType.Name, value, ref attributeString);
                        }

                        //Caption = "Server Name", DefaultValue = "Local", IsVisible = false
                        var fields = attributeType.GetTypeInfo().DeclaredFields;
                        foreach (FieldInfo field in fields)
                        {
                            // Field values are appended after property values, each as a bare
                            // value without a name.
                            var value = field.GetValue(attribute);
                            AddAttributeParameter(field.FieldType.Name, value, ref attributeString);
                        }

                        // Removes the trailing ", " of the last argument before the closing
                        // parenthesis.
                        attributeString = attributeString.TrimEnd().TrimEnd(',');
                        attributeString += ")";

                        //If there are no properties then remove the ()
                        if (attributeString.EndsWith("()"))
                        {
                            // An attribute with no written arguments shows as "Name", not
                            // "Name()".
                            attributeString = attributeString.Substring(0, attributeString.Length - 2);
                        }

                        attributeString += ", ";
                    }

                    attributeString = attributeString.TrimEnd().TrimEnd(',');
                    attributeString += "]";

                    // A member with no attributes yields an empty string, so AppendAttribute
                    // writes no line for it.
                    if (attributeString == "[]")
                    {
                        attributeString = string.Empty;
                    }
                }
            }

            return attributeString;
        }

        /// <summary>
        /// Adds a attribute parameter to a string builder
        /// </summary>
        /// <param name="typeName">The type name for the value</param>
        /// <param name="value">The value</param>
        /// <param name="attributeString">The string builder</param>
        private static void AddAttributeParameter(string typeName, object value, ref string attributeString)
        {
            // Null values are left out, so that argument is missing from the written list.
            if (typeName == null || value == null) { return; }

            var valueType = value.GetType();

            //If we have an enum then we have to add the enum type to the beginning like DataFormat.HTML
            if (valueType.GetTypeInfo().BaseType.Name != null && string.Compare(valueType.GetTypeInfo().BaseType.Name, "Enum", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                value = valueType.Name + "." + value;
            }

            // Values of type String are quoted; no escaping is done on the text inside the quotes.
            if (string.Compare(typeName, "String", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                attributeString += '"';
                attributeString += value;
                attributeString += '"';
            }
            else
            {
                attributeString += value;
            }

            // Every argument ends with ", "; the caller trims the last one.
            attributeString += ", ";
        }

        /// <summary>
        /// Checks if PropertyInfo is static
        /// </summary>
        /// <param name="property">The property to check</param>
        /// <returns>True if static, False if not static</returns>
        private static bool IsPropertyStatic(PropertyInfo property)
        {
            // A property with neither accessor, or a null property, counts as not static.
            var returnValue = false;

            if (property != null)
            {
                if (property.SetMethod != null)
                {
                    returnValue = property.SetMethod.IsStatic;
                }

                if (property.GetMethod != null)
                {
                    // A non-static getter clears the result, and a getter with no setter leaves it
                    // false.
                    returnValue &= property.GetMethod.IsStatic;
                }
            }

            return returnValue;
        }

        #endregion
    }
}
