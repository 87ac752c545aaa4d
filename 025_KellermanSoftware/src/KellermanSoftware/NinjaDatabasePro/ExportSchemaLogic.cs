/*
 * Keeps a per-database list of SchemaClass records, each holding C#-style source text built by
 * reflection over a registered type, and saves it to a serialized file named after the database
 * with a .nsc extension. When a schema password is set, that file is encrypted. The list is loaded
 * lazily by the SchemaClasses property the first time it is needed, from the file if one exists.
 * RegisterType rebuilds a type's definition text and rewrites the whole file only when the text
 * has changed, and RemoveType drops the entry and rewrites the file. The definition text comes
 * from a fixed sequence of Generate helpers that all append to one StringBuilder.
 */
namespace KellermanSoftware.NinjaDatabasePro
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;

    using KellermanSoftware.NinjaDatabasePro;
    using KellermanSoftware.Serialization;

    internal class ExportSchemaLogic
    {
        /// <summary>
        /// Store only the attribute name without the attribute part
        /// </summary>
        private static string ATTRIBUTE_REAR = "Attribute";

        /// <summary>
        /// Null until the SchemaClasses getter first runs. RegisterType and RemoveType pass this
        /// field straight to SaveSchema only after SchemaClasses has filled it.
        /// </summary>
        private List<SchemaClass> _schemaClasses;
        private NinjaDbPro _db;
        /// <summary>
        /// Held in memory only, so it starts empty even when the schema file already lists classes.
        /// RemoveType ignores any type that is not in it.
        /// </summary>
        private List<Type> _registeredTypes = new List<Type>();
        /// <summary>
        /// One Serializer is reused for writing and reading the schema list.
        /// </summary>
        private readonly Serializer _serializer;

        /// <summary>
        /// Create an Emit Schema Class
        /// </summary>
        /// <param name="db">reference to the database</param>
        public ExportSchemaLogic(NinjaDbPro db)
        {
            _db = db;
            _serializer = new Serializer();
        }

        /// <summary>
        /// Register a type
        /// </summary>
        public void RegisterType(Type type)
        {
            // A repeat call returns at once, so each type is compared with its stored definition
            // only once per instance.
            if (_registeredTypes.Contains(type))
            {
                //Type already registered
                return;
            }

            _registeredTypes.Add(type);

            // Matching on FullName reuses an entry loaded from the file instead of adding a
            // duplicate, so CreateDate is set only for a type seen for the first time.
            SchemaClass schema = SchemaClasses.FirstOrDefault(o => o.FullName == type.FullName);

            if (schema == null)
            {
                schema = new SchemaClass();
                schema.FullName = type.FullName;
                schema.Name = type.Name;
                schema.CreateDate = DateTime.Now;
                SchemaClasses.Add(schema);
            }

            string definition = GenerateClassDefinition(type);

            // Unchanged text skips the write. Changed text sets a new UpdateDate and rewrites the
            // entire list, not only this entry.
            if (schema.Definition != definition)
            {
                schema.UpdateDate = DateTime.Now;
                schema.Definition = definition;
                SaveSchema(_schemaClasses);
            }
        }

        /// <summary>
        /// Save the schema
        /// </summary>
        public void SaveSchema(List<SchemaClass> schemaClasses)
        {
            // The whole list is written over the previous file. SaveBytes encrypts the bytes first
            // when a schema password is set.
            byte[] data = _serializer.Serialize(schemaClasses);
            SaveBytes(data, FilePath);
        }

        /// <summary>
        /// Remove a type
        /// </summary>
        public void RemoveType(Type type)
        {
            if (!_registeredTypes.Contains(type))
                return;

            // LINQ First throws InvalidOperationException if no entry has this FullName, for
            // example when a caller removed it through the list returned by GetSchema.
            SchemaClasses.Remove(SchemaClasses.First(o => o.FullName == type.FullName));
            _registeredTypes.Remove(type);
            SaveSchema(_schemaClasses);
        }

        /// <summary>
        /// Export Schema
        /// </summary>
        public List<SchemaClass> GetSchema()
        {
            // Returns the cached list itself, so a caller's changes to it are written by the next
            // SaveSchema.
            return SchemaClasses;
        }

        /// <summary>
        /// How large is the schema
        /// </summary>
        public long GetSchemaSize()
        {
            // Reports the byte count after decryption when a password is set. It returns 0 when
            // the file is missing or when LoadBytesFromAFile returns null.
            if (!_db.Storage.FileExists(FilePath))
                return 0;

            byte[] data = LoadBytesFromAFile(FilePath);
            return data == null ? 0 : data.Length;
        }

        /// <summary>
        /// The path to the schema
        /// </summary>
        public string FilePath
        {
            get
            {
                // Example: directory Data and database name Orders give the file Orders.nsc inside
                // Data.
                string path = Path.Combine(_db.DatabaseDirectory, _db.DatabaseName + ".nsc");
                return path;
            }
        }

        /// <summary>
        /// The schema object that can be emitted or saved as a byte array
        /// </summary>
        private List<SchemaClass> SchemaClasses
        {
            get
            {
                // Loaded only once. A missing file starts an empty list, and later saves create
                // the file.
                if (_schemaClasses == null)
                {
                    if (!_db.Storage.FileExists(FilePath))
                        _schemaClasses = new List<SchemaClass>();
                    else
                    {
                        // If the read or the decryption fails, LoadBytesFromAFile returns null,
                        // and that null is what reaches Deserialize.
                        byte[] data = LoadBytesFromAFile(FilePath);
                        _schemaClasses = _serializer.Deserialize<List<SchemaClass>>(data);
                    }
                }

                return _schemaClasses;
            }
        }

        private void SaveBytes(byte[] data, string filePath)
        {
            // The same password test in LoadBytesFromAFile decides whether to decrypt, so the
            // password setting must match between writing and reading.
            if (!string.IsNullOrEmpty(_db.SchemaEncryptionPassword))
            {
                data = _db.Encryptor.EncryptBytes(data, _db.SchemaEncryptionPassword);
            }

            // FileMode.Create truncates an existing file, so the new bytes fully replace the old
            // schema.
            using (var stream = _db.Storage.StreamFactory(filePath, FileMode.Create, FileAccess.Write))
            {
                //Write the data portion to the file
                stream.Write(data, 0, data.Length);
            }
        }

        private byte[] LoadBytesFromAFile(string filePath)
        {
            // Any exception from opening, reading or decrypting turns into a null result instead
            // of propagating.
            try
            {
                byte[] data;

                using (var stream = _db.Storage.StreamFactory(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (var ms = new MemoryStream())
                    {
                        byte[] buffer = new byte[4096];
                        int bytesRead;

                        // Copies in 4096-byte chunks until Read returns 0, so the result does not
                        // depend on one Read filling the buffer.
                        while ((bytesRead = stream.Read(buffer, 0, 4096)) > 0)
                        {
                            ms.Write(buffer, 0, bytesRead);
                        }

                        ms.Seek(0, SeekOrigin.Begin);
                        data = ms.ToArray();
                    }
                }

                if (string.IsNullOrEmpty(_db.SchemaEncryptionPassword))
                    return data;

                byte[] decryptedData = _db.Encryptor.DecryptBytes(data, _db.SchemaEncryptionPassword);
                return decryptedData;
            }
            catch (Exception)
            {
               return null;
            }
        }

        /// <summary>
        /// The order matters: every helper appends to the same builder, and the braces opened by
        /// GenerateNamespace and GenerateClass are closed only by GenerateFooter.
        /// </summary>
        private string GenerateClassDefinition(Type type)
        {
            StringBuilder sb = new StringBuilder(1024);

            GenerateHeader(type, sb);
            GenerateNamespace(type, sb);
            GenerateClass(type, sb);
            GenerateFields(type, sb);
            GenerateProperties(type, sb);
            GenerateFooter(sb);

            return sb.ToString();
        }

        private void GenerateHeader(Type type, StringBuilder sb)
        {
            sb.AppendLine("/*");
            sb.AppendLine("Ninja Database Pro Export");
            // Records the type's assembly full name inside the leading block comment.
            sb.AppendFormat("Assembly: {0}", type.Assembly.FullName);
            sb.AppendLine();
            sb.AppendLine("*/");
            sb.AppendLine();
        }

        private void GenerateNamespace(Type type, StringBuilder sb)
        {
            sb.AppendFormat("namespace {0}", type.Namespace);
            sb.AppendLine();
            sb.AppendLine("{");
        }

        private void GenerateClass(Type type, StringBuilder sb)
        {
            // Always writes public class with the simple Name, whatever the real type's
            // accessibility or kind.
            sb.AppendFormat("\tpublic class {0}", type.Name);
            sb.AppendLine();
            sb.AppendLine("\t{");
        }

        private void GenerateFields(Type type, StringBuilder sb)
        {
            // Each member returned by NinjaDbPro.GetTypeFields becomes one public line, preceded
            // by its attribute line if it has one and followed by a blank line. The static keyword
            // comes from FieldInfo.IsStatic.
            foreach (var item in NinjaDbPro.GetTypeFields(type))
            {
                AppendAttribute(item, sb);

                sb.Append("\t\tpublic ");

                if (item.IsStatic)
                    sb.Append("static ");

                sb.Append(DataTypeMapping(item.FieldType.Name, item.FieldType.FullName));
                sb.AppendFormat(" {0};", item.Name);
                sb.AppendLine();
                sb.AppendLine();
            }
        }

        private void GenerateProperties(Type type, StringBuilder sb)
        {
            // Each property is written in auto-property form with both accessors, whatever
            // accessors the real property has.
            foreach (PropertyInfo item in NinjaDbPro.GetTypeProperties(type))
            {
                AppendAttribute(item, sb);

                sb.Append("\t\tpublic ");

                if (IsPropertyStatic(item))
                    sb.Append("static ");

                sb.Append(DataTypeMapping(item.PropertyType.Name, item.PropertyType.FullName));
                sb.AppendFormat(" {0} ", item.Name);
                sb.Append("{ get; set; };");
                sb.AppendLine();
                sb.AppendLine();
            }
        }

        private void GenerateFooter(StringBuilder sb)
        {
            sb.AppendLine("\t}");
            sb.AppendLine("}");
        }

        /// <summary>
        /// Maps Int32 to int and Int64 to long. Any other non-generic name, such as String, is
        /// returned unchanged. For generic names, the argument names are cut out of the
        /// assembly-qualified FullName, and each argument keeps its full name, so List`1 of Int32
        /// becomes List&lt;System.Int32&gt;, not List&lt;int&gt;.
        /// </summary>
        private string DataTypeMapping(string dataType, string fullDataType)
        {
            string temp = dataType;

            if (dataType == "Int32")
                temp = "int";
            else if (dataType == "Int64")
                temp = "long";
            else
            {
                int start = dataType.IndexOf("`");
                string returnValue = string.Empty;

                // start is greater than 0 only for generic names, which carry a backtick followed
                // by the argument count.
                if (start > 0)
                {
                    bool break1 = false;
                    // Example: Dictionary`2[[System.String, mscorlib, ...],[System.Int32,
                    // mscorlib, ...]] becomes ...[System.String, ...],[System.Int32, ...]], so
                    // every argument now follows a single '['.
                    fullDataType = fullDataType.Replace("[[", "[");
                    int index = 0;

                    while (!break1)
                    {
                        // Each '[' found starts one argument. The text from just after it up to
                        // the next comma is that argument's full type name, so the example yields
                        // System.String and then System.Int32.
                        index = fullDataType.IndexOf("[", index);

                        if (index > 0)
                        {
                            index++;
                            int startIndex = fullDataType.IndexOf(",", index);

                            // A '[' with no comma after it ends the scan.
                            if (startIndex > index)
                            {
                                returnValue += fullDataType.Substring(index, startIndex - index);
                                returnValue += ", ";
                            }
                            else
                                break1 = true;
                        }
                        else
                            break1 = true;
                    }

                    // Removes the trailing ', ' left after the last argument.
                    returnValue = returnValue.TrimEnd(' ').TrimEnd(',');

                    // The backtick and argument count are replaced by the angle-bracket list, for
                    // example Dictionary<System.String, System.Int32>.
                    temp = dataType.Substring(0, start) + "<" +returnValue + ">";
                }
            }

            return temp;
        }

        private static void AppendAttribute(MemberInfo info, StringBuilder sb)
        {
            string attributeString = GetAttributeString(info);

            if(!string.IsNullOrEmpty( attributeString))
            {
                sb.AppendFormat("\t\t{0}", attributeString);
                sb.AppendLine();
            }

        }

        /// <summary>
        /// Builds one bracketed list of every custom attribute, inherited ones included, such as
        /// [MaxLength(50), Required]. Each attribute's arguments are the current values of its
        /// public properties and then its public fields, not its constructor arguments.
        /// </summary>
        private static string GetAttributeString(MemberInfo info)
        {
            string attributeString = string.Empty;

            if (info != null)
            {
                var customAttributes = info.GetCustomAttributes(true);

                if (customAttributes != null)
                {
                    attributeString = "[";

                    foreach (var attribute in customAttributes)
                    {
                        var attributeType = attribute.GetType();
                        string typeName = attributeType.Name;

                        //Remove the attribute tag from the rear of the type name
                        if (typeName.EndsWith(ATTRIBUTE_REAR))
                        {
                            // Example: MaxLengthAttribute is written as MaxLength.
                            typeName = typeName.Substring(0, typeName.Length - ATTRIBUTE_REAR.Length);
                        }

                        attributeString += typeName + "(";

                        // TypeId comes from the Attribute base class, so skipping it keeps it out
                        // of every argument list.
                        foreach (var property in attributeType.GetProperties())
                        {
                            //Ignore property id
                            if (property.Name == "TypeId")
                                continue;

                            var value = property.GetValue(attribute, null);
                            AddAttributeParameter(property.PropertyType.Name, value, ref attributeString);
                        }

                        foreach (var field in attributeType.GetFields())
                        {
                            object value = field.GetValue(attribute);
                            AddAttributeParameter(field.FieldType.Name, value, ref attributeString);
                        }

                        // Removes the ', ' left after the last argument before the parenthesis is
                        // closed.
                        attributeString = attributeString.TrimEnd().TrimEnd(',');
                        attributeString = attributeString + ")";

                        // An attribute with no arguments written, such as Required, would end as
                        // Required(), so it is cut back to the bare name.
                        if (attributeString.EndsWith("()"))
                            attributeString = attributeString.Substring(0, attributeString.Length - 2);

                        attributeString = attributeString + ", ";
                    }

                    attributeString = attributeString.TrimEnd().TrimEnd(',');
                    attributeString = attributeString + "]";

                    // A member with no attributes produces exactly [], which becomes empty so that
                    // AppendAttribute writes no line.
                    if (attributeString == "[]")
                        attributeString = string.Empty;
                }
            }

            return attributeString;
        }

        /// <summary>
        /// Appends one argument followed by ', ', and skips null values entirely. Quoting depends
        /// on the declared member type name, so a string held in the object-typed DefaultValue
        /// property is written without quotes.
        /// </summary>
        private static void AddAttributeParameter(string typeName, object value, ref string attributeString)
        {
            if (typeName == null || value == null)
                return;

            Type type = value.GetType();

            // An enum value is prefixed with its enum type name. For example, ForeignKey with
            // Child is written as Relationship.Child.
            if ( type != null && type.BaseType.Name != null && string.Compare(type.BaseType.Name, "Enum", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                value = type.Name + "." + value;
            }

            if (string.Compare(typeName, "String", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                attributeString = attributeString + "\"";
                attributeString = attributeString + value;
                attributeString = attributeString + "\"";
            }
            else
            {
                attributeString = attributeString + value;
            }

            attributeString = attributeString + ", ";
        }

        /// <summary>
        /// Reports static only when every accessor present is static. A property with only a getter
        /// yields false, because isStatic is still false when the getter's flag is ANDed in.
        /// </summary>
        private bool IsPropertyStatic(PropertyInfo property)
        {
            bool isStatic = false;

            if (property != null)
            {
                var accessor = property.GetSetMethod();

                if (accessor != null)
                    isStatic = accessor.IsStatic;

                accessor = property.GetGetMethod();

                if (accessor != null)
                    isStatic = isStatic && accessor.IsStatic;
            }

            return isStatic;
        }
    }
}
