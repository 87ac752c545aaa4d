/*
 * Keeps a persisted record of the shape of registered types. Each type's public fields and
 * properties are rendered as C#-like class source text and stored, with creation and update times,
 * in a list serialized to one schema file beside the database. The list is loaded lazily once per
 * instance and then changed in memory, and RegisterType writes the whole list back only when a
 * type's rendered text differs from the stored text. Reads and writes go through the database's
 * storage stream factory and are encrypted or decrypted whenever the database has a non-empty
 * schema password.
 */
namespace Caching.Internal {
    using TortaliaSoftware.NinjaDatabasePro;
    using TortaliaSoftware.Serialization;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;

    internal sealed class SchemaDocumenter
    {
        /// <summary>
        /// Null until LoadSchemaClasses first runs; after that, the same list object is returned
        /// and edited, so RegisterType's additions and the list it saves are this cached list.
        /// </summary>
        private List<SchemaClass> schemaClasses;
        /// <summary>
        /// Types already seen by this instance, so repeated RegisterType calls for one type do no
        /// lookup, rendering or write.
        /// </summary>
        private List<Type> registeredTypes;
        /// <summary>
        /// Supplies the storage layer, the directory and name that form the schema path, and the
        /// schema encryption password.
        /// </summary>
        private NinjaDbPro database;
        private Serializer serializer;

        public SchemaDocumenter(NinjaDbPro database)
        {
            this.registeredTypes = new List<Type>();
            this.database = database;
            this.serializer = new Serializer();
        }

        /// <summary>
        /// Records the type, finds its schema entry by full name or creates one stamped with the
        /// current time, and renders the definition. Only if that text differs from the stored one
        /// does it stamp UpdateDate and rewrite the whole file.
        /// </summary>
        public void RegisterType(Type type)
        {
            SchemaClass schemaClass;
            string definition;
            TypeMatcher matcher = new TypeMatcher();
            matcher.targetType = type;
            if (!this.registeredTypes.Contains(matcher.targetType))
            {
                this.registeredTypes.Add(matcher.targetType);
                // This call also fills the cached list that the SaveSchema call below passes in.
                schemaClass = Enumerable.FirstOrDefault<SchemaClass>(this.LoadSchemaClasses(), new Func<SchemaClass, bool>(matcher.MatchesTarget));
                if (schemaClass == null)
                {
                    schemaClass = new SchemaClass();
                    schemaClass.FullName = matcher.targetType.FullName;
                    schemaClass.Name = matcher.targetType.Name;
                    schemaClass.CreateDate = DateTime.Now;
                    // The new entry joins the cached list before its definition is set, and it
                    // reaches disk only if the save below runs.
                    this.LoadSchemaClasses().Add(schemaClass);
                }
                definition = this.BuildDefinition(matcher.targetType);
                if (schemaClass.Definition != definition)
                {
                    schemaClass.UpdateDate = DateTime.Now;
                    schemaClass.Definition = definition;
                    this.SaveSchema(this.schemaClasses);
                }
            }
        }

        /// <summary>
        /// Overwrites the schema file (FileMode.Create) with the serialized list, so callers pass
        /// the whole list, not only changed entries.
        /// </summary>
        public void SaveSchema(List<SchemaClass> classes)
        {
            this.WriteFile(this.serializer.Serialize<List<SchemaClass>>(classes), this.GetSchemaFilePath());
        }

        public List<SchemaClass> GetSchemaClasses()
        {
            return this.LoadSchemaClasses();
        }

        /// <summary>
        /// Returns 0 when no schema file exists; otherwise returns the length of the bytes ReadFile
        /// gives back, which are already decrypted when a password is set, so this is not
        /// necessarily the on-disk size.
        /// </summary>
        public long GetSchemaFileSize()
        {
            if (!this.database.Storage.FileExists(this.GetSchemaFilePath()))
            {
                return (long) 0;
            }
            return this.ReadFile(this.GetSchemaFilePath()).Length;
        }

        /// <summary>
        /// For a database named Orders, the path is Orders_Schema.bin inside DatabaseDirectory.
        /// </summary>
        public string GetSchemaFilePath()
        {
            return Path.Combine(this.database.DatabaseDirectory, this.database.DatabaseName + "_Schema.bin");
        }

        private List<SchemaClass> LoadSchemaClasses()
        {
            if (this.schemaClasses == null)
            {
                if (!this.database.Storage.FileExists(this.GetSchemaFilePath()))
                {
                    this.schemaClasses = new List<SchemaClass>();
                }
                else
                {
                    // The file is read once; later calls reuse this deserialized list, so changes
                    // made to the file afterwards are not seen.
                    this.schemaClasses = this.serializer.Deserialize<List<SchemaClass>>(this.ReadFile(this.GetSchemaFilePath()));
                }
            }
            return this.schemaClasses;
        }

        /// <summary>
        /// Encrypts before writing when SchemaEncryptionPassword is non-empty, mirroring ReadFile's
        /// decryption, and disposes the stream in finally even if Write throws.
        /// </summary>
        private void WriteFile(byte[] data, string path)
        {
            if (!string.IsNullOrEmpty(this.database.SchemaEncryptionPassword))
            {
                Encryption encryption = new Encryption();
                data = encryption.EncryptBytes(data, this.database.SchemaEncryptionPassword);
            }
            IStorageStream storageStream = (IStorageStream) this.database.Storage.StreamFactory(path, FileMode.Create, FileAccess.Write);
            try
            {
                storageStream.Write(data, 0, data.Length);
            }
            finally
            {
                if (storageStream != null)
                {
                    storageStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Copies the whole stream into memory in 4096-byte chunks until Read returns 0, then
        /// decrypts if a password is set. Any exception, including a failed open or decryption, is
        /// caught and gives a null result.
        /// </summary>
        private byte[] ReadFile(string path)
        {
            byte[] data;
            byte[] result;
            try
            {
                IStorageStream storageStream = (IStorageStream) this.database.Storage.StreamFactory(path, FileMode.Open, FileAccess.Read);
                try
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        byte[] buffer = new byte[4096];
                        int count;
                        while ((count = storageStream.Read(buffer, 0, 4096)) > 0)
                        {
                            memoryStream.Write(buffer, 0, count);
                        }
                        memoryStream.Seek((long) 0, SeekOrigin.Begin);
                        data = memoryStream.ToArray();
                    }
                }
                finally
                {
                    if (storageStream != null)
                    {
                        storageStream.Dispose();
                    }
                }
                if (string.IsNullOrEmpty(this.database.SchemaEncryptionPassword))
                {
                    result = data;
                }
                else
                {
                    Encryption encryption = new Encryption();
                    result = encryption.DecryptBytes(data, this.database.SchemaEncryptionPassword);
                }
            }
            catch (Exception)
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Sections are appended in source order: usings, namespace and opening brace, class
        /// header, fields, properties, then closing braces. The builder starts with a capacity of
        /// 1024 characters.
        /// </summary>
        private string BuildDefinition(Type type)
        {
            StringBuilder builder = new StringBuilder(0x400);
            this.AppendUsings(type, builder);
            this.AppendNamespace(type, builder);
            this.AppendClassHeader(type, builder);
            this.AppendFields(type, builder);
            this.AppendProperties(type, builder);
            this.AppendClassFooter(builder);
            return builder.ToString();
        }

        private void AppendUsings(Type type, StringBuilder builder)
        {
            builder.AppendLine("using System;");
            builder.AppendLine("using System.Collections.Generic;");
            // The assembly's full name goes into a comment line of the rendered text, so identical
            // members in a differently versioned assembly produce a different definition and
            // trigger a save.
            builder.AppendFormat("//Auto-generated schema class from assembly {0}", type.Assembly.FullName);
            builder.AppendLine();
            builder.AppendLine("using TortaliaSoftware.NinjaDatabasePro;");
            builder.AppendLine();
        }

        private void AppendNamespace(Type type, StringBuilder builder)
        {
            builder.AppendFormat("namespace {0}", type.Namespace);
            builder.AppendLine();
            builder.AppendLine("{");
        }

        private void AppendClassHeader(Type type, StringBuilder builder)
        {
            builder.AppendFormat("    public class {0}", type.Name);
            builder.AppendLine();
            builder.AppendLine("    {");
        }

        private void AppendFields(Type type, StringBuilder builder)
        {
            // Fields come from NinjaDbPro's cached list for the type. Each is rendered as an
            // optional attribute line, a public declaration and a blank line.
            object fields = NinjaDbPro.GetCachedFields(type);
            foreach (FieldInfo field in (IEnumerable<FieldInfo>) fields)
            {
                AppendAttributes(field, builder);
                builder.Append("        public ");
                if (field.IsStatic)
                {
                    builder.Append("static ");
                }
                builder.Append(this.GetTypeName(field.FieldType.Name, field.FieldType.FullName));
                builder.AppendFormat(" {0};", field.Name);
                builder.AppendLine();
                builder.AppendLine();
            }
        }

        private void AppendProperties(Type type, StringBuilder builder)
        {
            object properties = NinjaDbPro.GetCachedProperties(type);
            // Each property is written as an auto-property with get and set, whatever accessors it
            // really has.
            foreach (PropertyInfo property in (List<PropertyInfo>) properties)
            {
                AppendAttributes(property, builder);
                builder.Append("        public ");
                if (this.IsStaticProperty(property))
                {
                    builder.Append("static ");
                }
                builder.Append(this.GetTypeName(property.PropertyType.Name, property.PropertyType.FullName));
                builder.AppendFormat(" {0} ", property.Name);
                builder.Append("{ get; set; }");
                builder.AppendLine();
                builder.AppendLine();
            }
        }

        private void AppendClassFooter(StringBuilder builder)
        {
            builder.AppendLine("    }");
            builder.AppendLine("}");
        }

        /// <summary>
        /// Maps the simple type name to rendered text: "String" becomes "string", a name equal to
        /// "System.Int32" becomes "int", and any other name is returned unchanged unless the
        /// nullable marker appears in it.
        /// </summary>
        private string GetTypeName(string typeName, string fullName)
        {
            string result = typeName;
            if (typeName == "String")
            {
                result = "string";
            }
            else if (typeName == "System.Int32")
            {
                result = "int";
            }
            else
            {
                int nullableIndex = typeName.IndexOf("System.Nullable`1[[");
                string arguments = string.Empty;
                // The marker must appear after position 0. It is stripped from fullName, then each
                // piece from one character past a ", Version=" match up to the next ", Culture" is
                // appended followed by "?, ". The loop stops when either search fails, and the
                // trailing ", " is trimmed before the pieces are wrapped in System.Nullable<>
                // after the part of typeName that precedes the marker.
                if (nullableIndex > 0)
                {
                    bool done = false;
                    fullName = fullName.Replace("System.Nullable`1[[", string.Empty);
                    int start = 0;
                    while (!done)
                    {
                        start = fullName.IndexOf(", Version=", start);
                        if (start > 0)
                        {
                            start++;
                            int end = fullName.IndexOf(", Culture", start);
                            if (end > start)
                            {
                                arguments = arguments + fullName.Substring(start, end - start);
                                arguments = arguments + "?, ";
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
                    string trimmed = arguments.TrimEnd(new char[] { ' ' });
                    arguments = trimmed.TrimEnd(new char[] { ',' });
                    result = typeName.Substring(0, nullableIndex) + "System.Nullable<" + arguments + ">";
                }
            }
            return result;
        }

        /// <summary>
        /// Writes one indented bracketed line before the member's declaration, or nothing when
        /// GetAttributeText returns an empty string.
        /// </summary>
        private static void AppendAttributes(MemberInfo member, StringBuilder builder)
        {
            string attributeText = GetAttributeText(member);
            if (!string.IsNullOrEmpty(attributeText))
            {
                builder.AppendFormat("        [{0}]", attributeText);
                builder.AppendLine();
            }
        }

        /// <summary>
        /// Builds text for every custom attribute, inherited ones included: the type name without
        /// its Attribute suffix, then in parentheses the values of its public properties other than
        /// TypeId and of its public fields, each rendered by AppendValue. For an attribute class
        /// SampleAttribute whose only public property holds the string abc, the piece is
        /// Sample("abc"); an attribute with no non-null values loses its empty parentheses. Pieces
        /// are joined by ", " and the result is closed with "]".
        /// </summary>
        private static string GetAttributeText(MemberInfo member)
        {
            string text = string.Empty;
            if (member != null)
            {
                object[] attributes = member.GetCustomAttributes(true);
                if (attributes != null)
                {
                    text = "";
                    for (int i = 0; i < attributes.Length; i++)
                    {
                        Attribute attribute = (Attribute) attributes[i];
                        Type attributeType = attribute.GetType();
                        string name = attributeType.Name;
                        if (name.EndsWith(AttributeSuffix))
                        {
                            name = name.Substring(0, name.Length - AttributeSuffix.Length);
                        }
                        text = text + name + "(";
                        PropertyInfo[] properties = attributeType.GetProperties();
                        for (int j = 0; j < properties.Length; j++)
                        {
                            PropertyInfo property = properties[j];
                            if (property.Name != "TypeId")
                            {
                                object value = property.GetValue(attribute, null);
                                AppendValue(property.PropertyType.Name, value, ref text);
                            }
                        }
                        FieldInfo[] fields = attributeType.GetFields();
                        for (int k = 0; k < fields.Length; k++)
                        {
                            FieldInfo field = fields[k];
                            object value = field.GetValue(attribute);
                            AppendValue(field.FieldType.Name, value, ref text);
                        }
                        // TrimEnd with an empty array strips trailing whitespace, which lets the
                        // next trim remove the comma AppendValue left.
                        text = text.TrimEnd(new char[0]);
                        text = text.TrimEnd(new char[] { ',' });
                        text = text + ")";
                        if (text.EndsWith("()"))
                        {
                            text = text.Substring(0, text.Length - 2);
                        }
                        text = text + ", ";
                    }
                    text = text.TrimEnd(new char[0]);
                    text = text.TrimEnd(new char[] { ',' });
                    text = text + "]";
                    if (text == "[]")
                    {
                        text = string.Empty;
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Appends one value and a trailing ", " to text, and appends nothing if the value or type
        /// name is null. Enum values become EnumTypeName.Value, and values whose declared type is
        /// named String (compared ignoring case) are wrapped in double quotes.
        /// </summary>
        private static void AppendValue(string typeName, object value, ref string text)
        {
            if ((typeName != null) && (value != null))
            {
                Type valueType = value.GetType();
                if ((valueType.BaseType.Name != null) && (string.Compare(valueType.BaseType.Name, "Enum", StringComparison.CurrentCultureIgnoreCase) == 0))
                {
                    value = valueType.Name + "." + value;
                }
                if (string.Compare(typeName, "String", StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    text = text + '"';
                    text = text + value;
                    text = text + '"';
                }
                else
                {
                    text = text + value;
                }
                text = text + ", ";
            }
        }

        /// <summary>
        /// True only when the property has a setter, that setter is static, and the getter, if
        /// present, is static too; a property without a setter is reported as non-static.
        /// </summary>
        private bool IsStaticProperty(PropertyInfo property)
        {
            bool isStatic = false;
            if (property != null)
            {
                MethodInfo method = property.GetSetMethod();
                if (method != null)
                {
                    isStatic = method.IsStatic;
                }
                method = property.GetGetMethod();
                if (method != null)
                {
                    isStatic = isStatic & method.IsStatic;
                }
            }
            return isStatic;
        }

        private static string AttributeSuffix = "Attribute";

        /// <summary>
        /// Carries the type being registered so MatchesTarget can serve as the FirstOrDefault
        /// predicate, with matching by FullName string equality rather than Type identity.
        /// </summary>
        private sealed class TypeMatcher
        {
            public Type targetType;

            public bool MatchesTarget(SchemaClass schemaClass)
            {
                return (schemaClass.FullName == this.targetType.FullName);
            }
        }
    }
}
