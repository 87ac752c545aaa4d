/*
 * Keeps a per-database list of schema records, loaded lazily from a schema file, and rebuilds a
 * type's text definition each time that type is first registered by this instance. RegisterType
 * finds or creates the record for the type in the cached list. It then builds a definition string
 * by reflecting over the type's assembly, namespace, name, fields, properties and their
 * attributes. The whole list is written back only when that string differs from the stored one.
 * All file access goes through the database's storage abstraction, with encryption on write and
 * decryption on read whenever the database has a schema password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TortaliaSoftware.NinjaDatabasePro;
using TortaliaSoftware.Serialization;


namespace App.IndexManagement
{

    /// <summary>
    /// One instance serves one NinjaDbPro and holds, for its lifetime, the list of types it has
    /// registered and the schema list it loaded from disk.
    /// </summary>
    internal sealed class SchemaCache
    {
        /// <summary>
        /// Suffix removed from attribute type names
        /// </summary>
        private static string ATTRIBUTE = StringDecoder.Decode('\u00cf', 2, 711398283, 6);

        /// <summary>
        /// The database this schema manager is associated with
        /// </summary>
        private NinjaDbPro _Db;

        /// <summary>
        /// Types that have already been registered
        /// </summary>
        private List<Type> types;

        /// <summary>
        /// The serialized list of schema classes and the index definitions
        /// </summary>
        private List<SchemaClass> _serializedSchema;

        /// <summary>
        /// Serializer
        /// </summary>
        private Serializer _serializer;

        /// <summary>
        /// Schema manager constructor
        /// </summary>
        /// <param name="db"></param>
        public SchemaCache(NinjaDbPro db)
        {

            // The types list is kept only in memory, so after a new instance is created every type
            // is compared again against its stored definition.
            types = new List<Type>();
            // _Db supplies the storage, directory, database name and schema password used by every
            // file operation below.
            _Db = db;
            _serializer = new Serializer();
        }

        /// <summary>
        /// Register a class and update its schema definition when it has changed
        /// </summary>
        /// <param name="type"></param>
        public void RegisterType(Type type)
        {
            // Contains uses Type equality, so a repeated call for the same type returns before any
            // reflection or file access.
            if (types.Contains(type))
            {
                // Already registered
                return;
            }

            // The type is marked as registered before the schema work below, so if a later step
            // throws, this instance will not try that type again.
            types.Add(type);

            // Add to serialized schema list
            SchemaClass item = GetSerializedSite().FirstOrDefault(schemaClass => schemaClass.FullName == type.FullName);

            // Records are matched by FullName, and the is-check is false for null, so a type with
            // no stored record gets a new one; the GetSerializedSite call above also loads the
            // file on first use.
            if (!(item is SchemaClass))
            {
                // The new record is added to the cached list at once, but it reaches disk only
                // through the SaveSchema call below when its definition differs.
                item = new SchemaClass();
                item.FullName = type.FullName;
                item.Name = type.Name;
                item.CreateDate = DateTime.Now;
                GetSerializedSite().Add(item);
            }

            // The definition is rebuilt from reflection on every first registration; it is never
            // read back from the stored record.
            string definition = GetDefinition(type);

            // This is a plain string comparison, so any change in member order, attribute values
            // or assembly identity counts as a change.
            if (item.Definition != definition)
            {
                item.UpdateDate = DateTime.Now;
                item.Definition = definition;
                // By this point GetSerializedSite has filled the cached field, so the entire list
                // is rewritten, not only this record.
                SaveSchema(this._serializedSchema);
            }
        }

        /// <summary>
        /// Serialize the schema list and save it to the schema file
        /// </summary>
        /// <param name="schemaList"></param>
        public void SaveSchema(List<SchemaClass> schemaList)
        {
            // The whole list is serialized, and Persist then encrypts it when needed and
            // overwrites the file.
            Persist(_serializer.Serialize(schemaList), SchemaFilePath);
        }

        /// <summary>
        /// Get the schema
        /// </summary>
        /// <returns>The schema classes</returns>
        public List<SchemaClass> GetSchemaClasses()
        {
            // Returns the cached list itself, so changes a caller makes to it are written by the
            // next save.
            return GetSerializedSite();
        }

        /// <summary>
        /// Size of the schema file
        /// </summary>
        public long SchemaFileSize()
        {
            // A missing file reports 0 without attempting a read.
            if (!_Db.Storage.FileExists(SchemaFilePath))
            {
                return 0;
            }

            // GetBytes returns the bytes after decryption when a password is set, so this is the
            // decrypted length rather than the size on disk.
            byte[] bytes = GetBytes(this.SchemaFilePath);
            return bytes.Length;
        }

        /// <summary>
        /// Name of the schema file
        /// </summary>
        public string SchemaFilePath
        {
            get
            {
                // Recomputed on each access from the database directory and the database name plus
                // a fixed decoded suffix, so it follows any change to those values.
                return Path.Combine(_Db.DatabaseDirectory, _Db.DatabaseName + StringDecoder.Decode('\u00fc', 26, 711397926, 3));
            }
        }

        #region Schema
        /// <summary>
        /// Deserialize or create the schema list
        /// </summary>
        /// <returns>Serialized schema list</returns>
        private List<SchemaClass> GetSerializedSite()
        {
            // The file is read only once, on the first call; later calls return the same list and
            // do not see external changes to the file.
            if (null == _serializedSchema)
            {
                // With no file, the cache starts as an empty list, and the file is created by the
                // first save.
                if (false == _Db.Storage.FileExists(this.SchemaFilePath))
                {
                    _serializedSchema = new List<SchemaClass>();
                }
                else
                {
                    _serializedSchema = _serializer.Deserialize<List<SchemaClass>>(GetBytes(this.SchemaFilePath));
                }
            }

            return _serializedSchema;
        }

        /// <summary>
        /// Save bytes to disk for the database schema file
        /// </summary>
        /// <param name="schema">Bytes to save</param>
        /// <param name="filePath">Full path of db schema file</param>
        private void Persist(byte[] schema, string filePath)
        {
            // Writes use the same non-empty password test as GetBytes, so a file written with a
            // password can only be read back while that password is set.
            if (!String.IsNullOrEmpty(_Db.SchemaEncryptionPassword))
            {
                Encryption encryption = new Encryption();
                schema = encryption.EncryptBytes(schema, _Db.SchemaEncryptionPassword);
            }

            // FileMode.Create creates or truncates the file, so after a write it holds exactly the
            // latest serialized list.
            using (IStorageStream stream = _Db.Storage.StreamFactory(filePath, FileMode.Create, FileAccess.Write))
                stream.Write(schema, 0, schema.Length);

            return;
        }

        /// <summary>
        /// Read bytes from disk
        /// </summary>
        /// <param name="filename">Full path name</param>
        /// <returns>Bytes read</returns>
        private byte[] GetBytes(string filename)
        {
            // Stays null if opening, reading or decryption throws.
            byte[] bytes = null;
            try
            {
                // Both streams are disposed by the using blocks even when a read throws.
                using (IStorageStream fs = _Db.Storage.StreamFactory(filename, FileMode.Open, FileAccess.Read))
                using (MemoryStream ms = new MemoryStream())
                {
                    // Copies in 4096-byte chunks until Read returns 0, which also handles reads
                    // that return fewer bytes than requested.
                    const int BUFFER_SIZE = 4096;
                    byte[] buffer = new byte[BUFFER_SIZE];
                    int countReadBytes;

                    while ((countReadBytes = fs.Read(buffer, 0, BUFFER_SIZE)) > 0)
                    {
                        ms.Write(buffer, 0, countReadBytes);
                    }

                    ms.Position = 0;
                    bytes = ms.ToArray();
                }

                // Decryption runs on the complete byte array after the copy finishes, inside the
                // same try block.
                if (!String.IsNullOrEmpty(_Db.SchemaEncryptionPassword))
                {
                    Encryption encryption = new Encryption();
                    bytes = encryption.DecryptBytes(bytes, _Db.SchemaEncryptionPassword);
                }
            }
            catch (Exception)
            {
                // Any failure is reported as a null result, not as an exception, so callers
                // receive null.
                return null;
            }

            return bytes;
        }
        #endregion

        #region Schema Definition
        /// <summary>
        /// Get the schema definition for a type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private string GetDefinition(Type type)
        {
            // The capacity of 1024 is only an initial size; the builder grows as needed for types
            // with many members.
            StringBuilder sb = new StringBuilder(1024);

            // The section order is fixed; changing the order or the text of any section changes
            // every definition, so each type would be rewritten on its next registration.
            CreateAssemblySummary(type, sb);
            CreateNamespaceSummary(type, sb);
            CreateClassSummary(type, sb);
            CreateFieldSummary(type, sb);
            CreatePropertySummary(type, sb);
            CreateSummaryFooter(sb);

            return sb.ToString();
        }

        /// <summary>
        /// Add the assembly summary information
        /// </summary>
        /// <param name="type"></param>
        /// <param name="sb"></param>
        private void CreateAssemblySummary(Type type, StringBuilder sb)
        {
            sb.AppendLine(Common.DecodeString(null, 5, null, 1572795314));
            sb.AppendLine(TimedCache.DecodeString(null, 0, 1427030450, 11));
            // Assembly.FullName includes the version, culture and public key token, so rebuilding
            // the assembly with a new version alone changes the definition.
            sb.AppendFormat(Common.DecodeString(null, 1, null, 1572795277), type.Assembly.FullName);
            sb.AppendLine();

            sb.AppendLine(StringDecoder.Decode('\u0008', 13, 711397944, 6));
            sb.AppendLine();
        }

        /// <summary>
        /// Add the namespace summary information
        /// </summary>
        /// <param name="type"></param>
        /// <param name="sb"></param>
        private void CreateNamespaceSummary(Type type, StringBuilder sb)
        {
            // Namespace is null for a type in the global namespace, and AppendFormat formats a
            // null argument as empty text.
            sb.AppendFormat(StringDecoder.Decode('\u0007', 23, 711397941, 6), type.Namespace);
            sb.AppendLine();
            sb.AppendLine(TimedCache.DecodeString(null, 8, 1427030494, 11));
        }

        /// <summary>
        /// Add the class summary information
        /// </summary>
        /// <param name="type"></param>
        /// <param name="sb"></param>
        private void CreateClassSummary(Type type, StringBuilder sb)
        {
            // Only the short name is used here because the namespace is written by the previous
            // section.
            sb.AppendFormat(DisableAutoAttribute.DecodeString(66032043, 7, 11L), type.Name);
            sb.AppendLine();
            sb.AppendLine(ValueCell.DecodeString(4, 1844773558, 14));
        }

        /// <summary>
        /// Add the field summary information
        /// </summary>
        /// <param name="type"></param>
        /// <param name="sb"></param>
        private void CreateFieldSummary(Type type, StringBuilder sb)
        {
            // The field order comes from NinjaDbPro's cached field list, and that order determines
            // the order of the text.
            IEnumerable<FieldInfo> fields = NinjaDbPro.GetCachedFields(type);

            foreach (FieldInfo field in fields)
            {
                // Any attribute line is written before the member's own line.
                CreateAttributeSummary(field, sb);
                sb.Append(Common.DecodeString(null, 2, null, 1572795290));

                // The extra static marker is appended only for static fields.
                if (field.IsStatic)
                {
                    sb.Append(DatabaseCore.DecodeString(typeof(SingleIndex<,>.IndexEntry), 1, 815229079));
                }

                // GetTypeName receives both the short and the full name so it can rebuild generic
                // type names from the full name.
                sb.Append(GetTypeName(field.FieldType.Name, field.FieldType.FullName));
                sb.AppendFormat(StringDecoder.Decode('\u0002', 13, 711397995, 2), field.Name);

                sb.AppendLine();
                sb.AppendLine();
            }
        }

        /// <summary>
        /// Add the property summary information
        /// </summary>
        /// <param name="type"></param>
        /// <param name="sb"></param>
        private void CreatePropertySummary(Type type, StringBuilder sb)
        {
            // Properties follow all fields, in the order given by NinjaDbPro's cached property
            // list.
            List<PropertyInfo> properties = NinjaDbPro.GetCachedProperties(type);

            foreach (PropertyInfo property in properties)
            {
                CreateAttributeSummary(property, sb);
                sb.Append(Common.DecodeString(null, 1, null, 1572795289));

                // IsStatic also requires the getter, when one exists, to be static before the
                // marker is written.
                if (this.IsStatic(property))
                {
                    sb.Append(DatabaseCore.DecodeString(type, 8, 815229086));
                }

                sb.Append(GetTypeName(property.PropertyType.Name, property.PropertyType.FullName));
                sb.AppendFormat(Common.DecodeString(null, 8, null, 1572795263), property.Name);
                sb.Append(ValueCell.DecodeString(7, 1844773552, 6));
                sb.AppendLine();
                sb.AppendLine();
            }
        }

        /// <summary>
        /// Add the footer for the schema definition
        /// </summary>
        /// <param name="sb"></param>
        private void CreateSummaryFooter(StringBuilder sb)
        {
            // The footer closes the text opened by the assembly section, so every definition ends
            // with the same two lines.
            sb.AppendLine(DatabaseCore.DecodeString(typeof(IndexContext.DeletedFlag), 6, 815228969));
            sb.AppendLine(DisableAutoAttribute.DecodeString(66031878, 3, 11L));
        }

        /// <summary>
        /// Get the type name override for readability
        /// </summary>
        /// <param name="name"></param>
        /// <param name="fullName"></param>
        /// <returns></returns>
        private string GetTypeName(string name, string fullName)
        {
            // The result starts as the short name and is returned unchanged unless one of the
            // branches below replaces it.
            object converted = name;

            // Two specific short names are mapped to fixed replacement text before any generic
            // handling is tried.
            if (name == DisableAutoAttribute.DecodeString(66031867, 2, 7L))
            {
                converted = DatabaseCore.DecodeString(typeof(IIndex), 6, 815228949);
            }
            else if (name == DatabaseCore.DecodeString(typeof(TimedCache.KeyMatcher), 8, 815228945))
            {
                converted = DisableAutoAttribute.DecodeString(66031858, 3, 15L);
            }
            else
            {
                // The generic branch runs only when a decoded marker occurs after the first
                // character of the short name; a match at position 0, or no match, leaves the name
                // unchanged.
                int index = name.IndexOf(DisableAutoAttribute.DecodeString(66031854, 6, 13L));
                string genericParam = string.Empty;

                if (index > 0)
                {
                    bool done = false;
                    // The full name is rewritten with one substitution before scanning, so the
                    // scan works on that rewritten text.
                    fullName = fullName.Replace(ValueCell.DecodeString(1, 1844773491, 15), TimedCache.DecodeString(null, 0, 1427030342, 3));

                    int genericStart = 0;

                    while (false == done)
                    {
                        // Each pass finds the next opening marker at or after genericStart; a
                        // match at position 0 or no match (-1) ends the loop.
                        genericStart = fullName.IndexOf(TimedCache.DecodeString(null, 4, 1427030338, 6), genericStart);

                        if (genericStart > 0)
                        {
                            // The search start moves one past the match, so the substring starts
                            // after that character and each pass advances, which lets the loop
                            // terminate.
                            genericStart = genericStart + 1;
                            int genericEnd = fullName.IndexOf(StringDecoder.Decode('S', 28, 711398245, 4), genericStart);

                            // An end marker must come strictly after the start; an empty piece or
                            // a missing end marker stops the scan.
                            if (genericEnd > genericStart)
                            {
                                genericParam += fullName.Substring(genericStart, genericEnd - genericStart);
                                genericParam += DatabaseCore.DecodeString(typeof(NinjaDbPro.TypeHolder), 3, 815228930);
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

                    // Spaces are trimmed first and then commas, so a trailing "a, " becomes "a,"
                    // and then "a".
                    genericParam = genericParam.TrimEnd(' ').TrimEnd(',');

                    // The result is the short name cut before the marker, followed by decoded
                    // opening text, the collected parameters and decoded closing text.
                    converted = name.Substring(0, index) + DisableAutoAttribute.DecodeString(66031849, 5, 10L) + genericParam + DatabaseCore.DecodeString(typeof(NinjaDbPro.ValueHolder), 5, 815228939);
                }
            }

            return (string)converted;
        }

        /// <summary>
        /// Create a string for the attributes on a member
        /// </summary>
        /// <param name="member"></param>
        /// <param name="sb"></param>
        private static void CreateAttributeSummary(MemberInfo member, StringBuilder sb)
        {
            string summary = GetAttributeSummary(member);

            // An empty summary appends nothing, not even a blank line.
            if (!String.IsNullOrEmpty(summary))
            {
                sb.AppendFormat(ValueCell.DecodeString(1, 1844773470, 5), summary);
                sb.AppendLine();
            }
        }

        /// <summary>
        /// Get the attribute summary for a type
        /// </summary>
        /// <param name="member"></param>
        /// <returns>Summary string</returns>
        private static string GetAttributeSummary(MemberInfo member)
        {
            // A null member yields an empty string, which CreateAttributeSummary then skips.
            string attributeString = String.Empty;

            if (null != member)
            {
                // Passing true includes attributes inherited from base members.
                object[] attributes = member.GetCustomAttributes(true);

                if (null != attributes)
                {
                    // The summary starts with a fixed decoded prefix, even when the member has no
                    // attributes.
                    attributeString = TimedCache.DecodeString(null, 0, 1427030342, 8);

                    for (int nAttributePos = 0; nAttributePos < attributes.Length; nAttributePos++)
                    {
                        Attribute attribute = (Attribute)attributes[nAttributePos];

                        Type type = attribute.GetType();

                        string name = type.Name;

                        // When the type name ends with the suffix held in ATTRIBUTE, that many
                        // characters are cut from its end.
                        if (name.EndsWith(ATTRIBUTE))
                        {
                            name = name.Substring(0, name.Length - ATTRIBUTE.Length);
                        }

                        attributeString += name + TimedCache.DecodeString(null, 3, 1427030375, 5);
                        // The values of the attribute's public properties are appended in
                        // reflection order, skipping one property chosen by name.
                        PropertyInfo[] properties = type.GetProperties();

                        foreach (PropertyInfo property in properties)
                        {
                            if (property.Name == DisableAutoAttribute.DecodeString(66031847, 7, 8L))
                            {
                                continue;
                            }

                            object value = property.GetValue(attribute, null);
                            GetPropertyString(property.PropertyType.Name, value, ref attributeString);
                        }

                        // Public field values are appended after the property values, each
                        // followed by the separator that GetPropertyString adds.
                        FieldInfo[] fields = type.GetFields();

                        foreach (FieldInfo field in fields)
                        {
                            object value = field.GetValue(attribute);
                            GetPropertyString(field.FieldType.Name, value, ref attributeString);
                        }

                        // Trailing whitespace and then commas are removed so that the last value
                        // carries no separator.
                        attributeString = attributeString.TrimEnd().TrimEnd(',');
                        attributeString += StringDecoder.Decode('z', 9, 711398261, 8);

                        // When the text ends with one decoded value, its last two characters are
                        // dropped before this attribute's closing text is appended.
                        if (attributeString.EndsWith(StringDecoder.Decode('\u00e3', 12, 711398270, 7)))
                        {
                            attributeString = attributeString.Substring(0, attributeString.Length - 2);
                        }

                        attributeString += DatabaseCore.DecodeString(typeof(NinjaDbPro.StateHolder), 6, 815228935);
                    }

                    // Remove the comma for the list of attributes
                    attributeString = attributeString.TrimEnd().TrimEnd(',');

                    attributeString += DatabaseCore.DecodeString(typeof(IndexStyle), 2, 815228936);

                    // When the whole result equals one fixed decoded value, the summary becomes
                    // empty, so CreateAttributeSummary writes no attribute line for the member.
                    if (attributeString == DatabaseCore.DecodeString(typeof(FullTextIndex<>.WordIndex.WordEntry), 1, 815229431))
                    {
                        attributeString = string.Empty;
                    }
                }
            }

            return attributeString;
        }

        /// <summary>
        /// Create a string for the property name and value
        /// </summary>
        /// <param name="sPropertyTypeName"></param>
        /// <param name="value"></param>
        /// <param name="attributeSummary"></param>
        private static void GetPropertyString(string sPropertyTypeName, object value, ref string attributeSummary)
        {
            // A null value is skipped entirely, separator included, so a null-valued property
            // leaves no trace in the definition.
            if (null == sPropertyTypeName || null == value)
            {
                return;
            }

            IReflect type = value.GetType();

            if (type is Type)
            {
                Type actualType = type as Type;
                // When the runtime type's base type name matches a decoded name, the value is
                // prefixed with the type's own name and a decoded joiner.
                if (null != actualType.BaseType.Name
                    && String.Compare(actualType.BaseType.Name, StringDecoder.Decode('\u00e1', 2, 711398261, 1), StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    value = ((Type)type).Name + Common.DecodeString(sPropertyTypeName, 4, null, 1572795216) + value;
                }
            }

            // When the declared type name matches a decoded name, case-insensitively, the value is
            // wrapped in double quotes.
            if (String.Compare(sPropertyTypeName, ValueCell.DecodeString(3, 1844773444, 0), StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                attributeSummary += '"';
                attributeSummary += value;
                attributeSummary += '"';
            }
            else
            {
                attributeSummary += value;
            }

            // A separator follows every value; callers trim the last one with TrimEnd.
            attributeSummary += DatabaseCore.DecodeString(typeof(BaseCompositeIndex<>), 8, 815228937);
        }

        /// <summary>
        /// Returns True if a property is static AND has a public get/set
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        private bool IsStatic(PropertyInfo property)
        {
            // With no public setter the result stays false whatever the getter is. A static setter
            // with a static getter gives true, a static setter with an instance getter gives
            // false, and a static setter with no public getter gives true.
            bool return_value = false;

            if (null != property)
            {
                MethodInfo methodInfo = property.GetSetMethod();

                if (methodInfo is MethodInfo)
                {
                    return_value = ((MethodInfo)methodInfo).IsStatic;
                }

                methodInfo = property.GetGetMethod();

                if (methodInfo is MethodInfo)
                {
                    return_value &= ((MethodInfo)methodInfo).IsStatic;
                }
            }

            return return_value;
        }
        #endregion


    }
}
