using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;
using KellermanSoftware.NinjaWinRTDatabase;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Keeps the schema definitions of the registered types
    /// </summary>
    internal sealed class SchemaExporter
    {
        /// <summary>
        /// Types already seen by this instance; filled before any await, so a repeat or nested call
        /// for the same type returns at once. Never cleared, so each type is checked only once per
        /// instance.
        /// </summary>
        private readonly List<Type> _inProcessTypes;
        private readonly SerializationWinRT.Serializer _serializationHelper;
        /// <summary>
        /// Holds the database and the cached schema list; the list is null until the first
        /// GetSchemaDb call fills it.
        /// </summary>
        private NinjaDbPro.SchemaContext _ninjaDbProException;

        public SchemaExporter(NinjaDbPro ninjaDatabase)
        {
            _ninjaDbProException = new NinjaDbPro.SchemaContext();
            _inProcessTypes = new List<Type>();
            _serializationHelper = new SerializationWinRT.Serializer();

            _ninjaDbProException.Database = ninjaDatabase;
        }

        #region Public Methods
        /// <summary>
        /// Add or update the schema definition of a type and save the schema when it changed
        /// </summary>
        /// <param name="type">The type this SchemaEntry represents in the database</param>
        public async Task RegisterTypeAsync(Type type)
        {
            //A type is only registered once
            if (_inProcessTypes.Contains(type))
                return;

            //Always add first to ensure we have no recursive infinite loop
            _inProcessTypes.Add(type);

            var schema = await GetSchemaDb().ConfigureAwait(false);

            //See if it already exists
            var info = schema.FirstOrDefault(c => c.FullName == type.FullName);

            //Create the new schema
            if (info == null)
            {
                // CreateDate is set only here; later changes touch UpdateDate alone, so the first
                // registration date is kept.
                info = new SchemaClass {FullName = type.FullName, Name = type.Name, CreateDate = DateTime.Now};
                schema.Add(info);
            }

            // The definition is rebuilt from reflection on every first registration per instance,
            // and compared as text with the stored one.
            var definition = CreateDefinition(type);

            //Check for change to the schema if it exists - case sensitive compare
            if (info.Definition != definition)
            {
                info.UpdateDate = DateTime.Now;
                info.Definition = definition;
                // Writes the whole cached list, not just this entry; the list is the one
                // GetSchemaDb returned, so the new entry is included.
                await WriteSchemaAsync(_ninjaDbProException.Schemas).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Serialize the schema list and write it to the schema file
        /// </summary>
        public async Task WriteSchemaAsync(List<SchemaClass> schemaClasses)
        {
            var bytes = await _serializationHelper.SerializeAsync(schemaClasses).ConfigureAwait(false);
            await WriteSchemaFileAsync(bytes, SchemaFilePath).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the schema in memory or from the file system
        /// </summary>
        public Task<List<SchemaClass>> GetSchemaAsync()
        {
            return GetSchemaDb();
        }

        /// <summary>
        /// Gets the size of the schema file in bytes, zero when there is no file
        /// </summary>
        public async Task<long> GetSchemaFileSizeAsync()
        {
            if (!await _ninjaDbProException.Database.Storage.FileExistsAsync(SchemaFilePath).ConfigureAwait(false))
            {
                return 0L;
            }

            // The size is that of the read result, after decryption when a password is set, so it
            // can differ from the byte count on disk.
            var bits = await ReadSchemaAsync(SchemaFilePath).ConfigureAwait(false);
            return bits.Length;
        }

        /// <summary>
        /// The schema file location
        /// </summary>
        public string SchemaFilePath
        {
            get { return System.IO.Path.Combine(_ninjaDbProException.Database.DatabaseDirectory, _ninjaDbProException.Database.DatabaseName + DefaultValueAttribute.DecodeString(7, '\u0095', 2103422157, null)); }
        }
        #endregion

        #region Schema Disk Operations
        /// <summary>
        /// Get the schema from memory, or else from disk
        /// </summary>
        private async Task<List<SchemaClass>> GetSchemaDb()
        {
            // Cached list wins; the file is read at most once per instance unless SchemaClasses is
            // reset elsewhere.
            if (_ninjaDbProException.Schemas != null)
            {
                return _ninjaDbProException.Schemas;
            }

            if (!await _ninjaDbProException.Database.Storage.FileExistsAsync(SchemaFilePath).ConfigureAwait(false))
            {
                // No file yet: start with an empty list, so the first changed definition creates
                // the file.
                _ninjaDbProException.Schemas = new List<SchemaClass>();
            }
            else
            {
                var bits = await ReadSchemaAsync(SchemaFilePath).ConfigureAwait(false);
                // A failed read or decryption throws from ReadSchemaAsync, so nothing is cached.
                _ninjaDbProException.Schemas = await _serializationHelper.DeserializeAsync<List<SchemaClass>>(bits).ConfigureAwait(false);
            }

            return _ninjaDbProException.Schemas;
        }

        /// <summary>
        /// Write the schema file to disk
        /// </summary>
        /// <param name="content">The actual contents of the file</param>
        /// <param name="fileName">Location of where the file should be written</param>
        private async Task WriteSchemaFileAsync(byte[] content, string fileName)
        {
            // An empty or null password means the file is written as plain serialized bytes;
            // ReadSchemaAsync uses the same test, so both sides must see the same password
            // setting.
            if (!string.IsNullOrEmpty(_ninjaDbProException.Database.SchemaEncryptionPassword))
            {
                var encryptor = new SerializationWinRT.Encryptor();
                content = BaseIndex.EncryptWithKey(encryptor, content, _ninjaDbProException.Database.SchemaEncryptionPassword, 'Ɇ', 565);
            }

            // FileMode.Create replaces any earlier file, so a shorter schema leaves no old bytes
            // behind.
            using (var stream = await _ninjaDbProException.Database.Storage.StreamFactoryAsync(fileName, FileMode.Create, FileAccessMode.ReadWrite).ConfigureAwait(false))
            {
                await stream.WriteAsync(content, 0, content.Length).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Read the schema file from disk
        /// </summary>
        /// <param name="schemaFile">The file to read</param>
        /// <returns>Byte Array; a failed read or decryption is passed on to the caller</returns>
        private async Task<byte[]> ReadSchemaAsync(string schemaFile)
        {
            try
            {
                byte[] bits;

                using (var stream = await _ninjaDbProException.Database.Storage.StreamFactoryAsync(schemaFile, FileMode.Open, FileAccessMode.Read).ConfigureAwait(false))
                {
                    bits = await stream.ReadAllBytesAsync().ConfigureAwait(false);
                }

                // No password: return the raw bytes even if the file was written encrypted; the
                // deserializer then gets ciphertext.
                if (string.IsNullOrEmpty(_ninjaDbProException.Database.SchemaEncryptionPassword))
                {
                    return bits;
                }

                //We can decrypt it if we wrote it
                var encryptor = new SerializationWinRT.Encryptor();
                return CaptionAttribute.DecryptBytesWithKey(encryptor, bits, _ninjaDbProException.Database.SchemaEncryptionPassword, 153, 148);
            }
            catch
            {
                // A file written with another password, or none, fails here; the error is passed
                // on rather than handing null to the callers.
                throw;
            }
        }

        #endregion

        #region Definition Section

        /// <summary>
        /// Creates the text definition of a type
        /// </summary>
        /// <param name="type">The object type</param>
        /// <returns>The definition of the specified type</returns>
        private static string CreateDefinition(Type type)
        {
            // Section order sets the text compared in RegisterTypeAsync; changing the order, or
            // any piece, marks every stored type as changed on its next registration.
            StringBuilder bld = new StringBuilder(1024);

            AppendHeader(type, bld);
            AppendTypeSection(type, bld);
            AppendClassSection(type, bld);
            AppendFields(type, bld);
            AppendProperties(type, bld);
            AppendFooter(bld);

            return bld.ToString();
        }

        /// <summary>
        /// The beginning of the definition, with the assembly of the type
        /// </summary>
        /// <param name="type">The object to create the definition from</param>
        /// <param name="bld">The StringBuilder that is creating the definition</param>
        private static void AppendHeader(Type type, StringBuilder bld)
        {
            bld.Append(RecordKey.DecodeText(1752048682, 0, null, 5));
            bld.Append(CacheStore.DecodeString(3, 593056095, null, null));
            bld.AppendFormat(RecordKey.DecodeText(1752048673, 5, null, 5), type.GetTypeInfo().Assembly.FullName);
            bld.AppendLine();
            bld.AppendLine(BaseStorage.ResolveCachedLabel(6, 396249486, 9));
            bld.AppendLine();
        }

        private static void AppendTypeSection(Type type, StringBuilder bld)
        {
            bld.AppendFormat(DefaultValueAttribute.DecodeString(6, ')', 2103422149, null), LocalFileStorage.FlushWriter(type, 721, 765));
            bld.AppendLine();
            bld.AppendLine(MemoryStorage.DecodeString(9, 8, 1902417463));
        }

        private static void AppendClassSection(Type type, StringBuilder bld)
        {
            bld.AppendFormat(BaseStorage.ResolveCachedLabel(8, 396249499, 6), type.Name);
            bld.AppendLine();
            bld.AppendLine(MaxLengthAttribute.DecodeString(null, 3, 1680976294));
        }

        /// <summary>
        /// Add an entry for every field in this object
        /// </summary>
        /// <param name="type">The object to create the definition for</param>
        /// <param name="bld">The StringBuilder that is creating the definition</param>
        private static void AppendFields(Type type, StringBuilder bld)
        {
            // Fields come first, then properties; the order within each comes from MetadataCache.
            foreach (FieldInfo info in MetadataCache.GetMappableFields(type))
            {
                AppendAttributes(info, bld);
                bld.Append(BaseStorage.ResolveCachedLabel(2, 396249581, 5));

                if (info.IsStatic)
                {
                    bld.Append(DefaultValueAttribute.DecodeString(6, '¶', 2103422165, null));
                }

                bld.Append(GetTypeDisplayName(info.FieldType.Name, info.FieldType.FullName));
                bld.AppendFormat(NotNullAttribute.DecodeText(1, 1104381981, null), info.Name);
                bld.AppendLine();
                bld.AppendLine();
            }
        }

        /// <summary>
        /// Add an entry for every property in this object
        /// </summary>
        /// <param name="type">The object to create the definition for</param>
        /// <param name="bld">The StringBuilder that is creating the definition</param>
        private static void AppendProperties(Type type, StringBuilder bld)
        {
            foreach (PropertyInfo info in MetadataCache.GetMappableProperties(type))
            {
                AppendAttributes(info, bld);
                bld.Append(BaseStorage.ResolveCachedLabel(1, 396249582, 8));

                // A property counts as static only when it has a setter and every accessor present
                // is static; a getter-only property is never marked static.
                if (IsStaticProperty(info))
                {
                    bld.Append(DefaultValueAttribute.DecodeString(1, '¬', 2103422162, null));
                }

                bld.Append(GetTypeDisplayName(info.PropertyType.Name, info.PropertyType.FullName));
                bld.AppendFormat(RecordKey.DecodeText(1752048690, 31, null, 6), info.Name);
                bld.Append(BaseStorage.ResolveCachedLabel(6, 396249589, 2));
                bld.AppendLine();
                bld.AppendLine();
            }
        }

        private static void AppendFooter(StringBuilder bld)
        {
            bld.Append(CacheStore.DecodeString(5, 593056117, null, null));
            bld.AppendLine(RecordKey.DecodeText(1752048644, 12, null, 8));
        }

        /// <summary>
        /// Gets the name of a type as written in the definition, with its generic arguments
        /// </summary>
        /// <param name="name">The short name of the type</param>
        /// <param name="fullName">The full name of the type</param>
        private static string GetTypeDisplayName(string name, string fullName)
        {
            if (DefaultValueAttribute.StringMatches(name, MaxLengthAttribute.DecodeString(null, 2, 1680976290), 63, 117))
                return NotNullAttribute.DecodeText(1, 1104381973, null);

            if (DefaultValueAttribute.StringMatches(name, RecordKey.DecodeName(1332216239, '\u0015', 1), 118, 60))
                return BaseStorage.ResolveCachedLabel(7, 396249541, 11);

            // Only a marker found after the first character counts; at index 0 or absent, the
            // short name is returned as is.
            int genericIndex = name.IndexOf(RecordKey.DecodeText(1752048644, 3, null, 4));
            string arguments = string.Empty;

            if (genericIndex <= 0)
                return name;

            bool done = false;
            // fullName is rewritten before the scan so the argument bounds found below match the
            // replaced text.
            fullName = fullName.Replace(RecordKey.DecodeText(1752048644, 29, null, 0), CacheStore.DecodeString(8, 593056119, null, null));
            int start = 0;

            while (!done)
            {
                // Each pass finds the next argument start after the previous one, and adds the
                // text up to the end marker plus a separator; the loop stops when either marker is
                // missing or the end is not past the start.
                start = fullName.IndexOf(CacheStore.DecodeString(3, 593056124, null, null), start);

                if (start > 0)
                {
                    start++;
                    int end = fullName.IndexOf(RecordKey.DecodeName(1332216224, '$', 6), start);

                    if (end > start)
                    {
                        arguments = arguments + fullName.Substring(start, end - start);
                        arguments = arguments + RecordKey.DecodeName(1332216231, '\u008E', 5);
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

            // Removes the trailing separator left by the last argument; with no arguments found,
            // the brackets enclose an empty list.
            arguments = arguments.TrimEnd(' ').TrimEnd(',');

            return name.Substring(0, genericIndex) + RecordKey.DecodeText(1752048667, 5, null, 2) + arguments + NotNullAttribute.DecodeText(2, 1104381968, null);
        }

        /// <summary>
        /// Add the attributes of a member to the definition
        /// </summary>
        private static void AppendAttributes(MemberInfo info, StringBuilder bld)
        {
            string text = GetAttributeText(info);

            if (string.IsNullOrEmpty(text))
                return;

            bld.AppendFormat(MaxLengthAttribute.DecodeString(null, 1, 1680976297), text);
            bld.AppendLine();
        }

        /// <summary>
        /// Gets the attributes of a member, with the values of their properties and fields
        /// </summary>
        /// <param name="info">The member being evaluated</param>
        /// <returns>Empty or the text of the attributes</returns>
        private static string GetAttributeText(MemberInfo info)
        {
            string text = string.Empty;

            if (info == null)
                return text;

            // Inherited attributes are included, as the true argument asks.
            object[] attributes = Table.GetAttributes(info, true, 726, 690);

            if (attributes == null)
                return text;

            // text starts with an opening piece; if no attribute adds anything, the result equals
            // the compared value below and becomes empty.
            text = CacheStore.DecodeString(6, 593056121, null, null);

            for (int i = 0; i < attributes.Length; i++)
            {
                Attribute attribute = (Attribute)attributes[i];
                Type attributeType = attribute.GetType();
                string name = attributeType.Name;

                if (DefaultValueAttribute.StringMatches(name, AttributeSuffix, 152, 211))
                {
                    // Strips the suffix so "FooAttribute" is written as "Foo" when the suffix
                    // matches.
                    name = name.Substring(0, name.Length - AttributeSuffix.Length);
                }

                text = text + name + NotNullAttribute.DecodeText(5, 1104381963, null);

                foreach (PropertyInfo property in attributeType.GetTypeInfo().DeclaredProperties)
                {
                    // One property name is skipped on every attribute so it never appears in the
                    // text.
                    if (DefaultValueAttribute.StringMatches(property.Name, DefaultValueAttribute.DecodeString(8, 'Ô', 2103422177, null), 587, 513))
                        continue;

                    object value = property.GetValue(attribute, null);
                    AppendAttributeValue(property.PropertyType.Name, value, ref text);
                }

                foreach (FieldInfo field in attributeType.GetTypeInfo().DeclaredFields)
                {
                    object value = field.GetValue(attribute);
                    AppendAttributeValue(field.FieldType.Name, value, ref text);
                }

                // Drops the separator after the last value before closing this attribute's entry.
                text = text.TrimEnd().TrimEnd(',');
                text = text + CacheStore.DecodeString(7, 593056124, null, null);

                if (text.EndsWith(MemoryStorage.DecodeString(24, 7, 1902417468)))
                {
                    // Removes the last two characters when the entry ends in the matched text,
                    // which takes out an empty value list.
                    text = text.Substring(0, text.Length - 2);
                }

                text += RecordKey.DecodeName(1332216228, 'F', 6);
            }

            text = text.TrimEnd().TrimEnd(',');
            text += MemoryStorage.DecodeString(19, 6, 1902417446);

            // Only the bare opening and closing pieces remain, so the member gets no attribute
            // line at all.
            if (text == DefaultValueAttribute.DecodeString(1, '2', 2103422177, null))
            {
                text = string.Empty;
            }

            return text;
        }

        /// <summary>
        /// Add the value of an attribute member to the attribute text
        /// </summary>
        /// <param name="typeName">Name of the type of the attribute member</param>
        /// <param name="value">The value of the attribute member</param>
        /// <param name="text">The attribute text being built</param>
        private static void AppendAttributeValue(string typeName, object value, ref string text)
        {
            if (typeName == null)
                return;

            // Null values add nothing, not even a separator, so null members leave no trace in the
            // text.
            if (value == null)
                return;

            Type valueType = value.GetType();

            // Values whose base type matches by name, ignoring case, are written with their type
            // name in front.
            if (valueType != null
                && valueType.GetTypeInfo().BaseType.Name != null
                && string.Compare(valueType.GetTypeInfo().BaseType.Name, NotNullAttribute.DecodeText(6, 1104381964, null), StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                value = string.Concat(valueType.Name, BaseStorage.ResolveCachedName(586852883, 'Í', 1, 4), value);
            }

            // A match on the member's type name puts the value in double quotes; the compare uses
            // the current culture.
            if (string.Compare(typeName, RecordKey.DecodeText(1752048669, 19, value, 0), StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                text = text + '"';
                text = string.Concat(text, value);
                text = text + '"';
            }
            else
            {
                text = string.Concat(text, value);
            }

            text = text + RecordKey.DecodeName(1332216226, 'Ã', 0);
        }

        /// <summary>
        /// True when both accessors of the property exist and are static
        /// </summary>
        private static bool IsStaticProperty(PropertyInfo info)
        {
            // Starts false so a property with no setter stays non-static whatever its getter is.
            bool isStatic = false;

            if (info == null)
                return isStatic;

            MethodInfo method = info.SetMethod;

            if (method != null)
            {
                isStatic = method.IsStatic;
            }

            method = info.GetMethod;

            if (method != null)
            {
                isStatic &= method.IsStatic;
            }

            return isStatic;
        }

        /// <summary>
        /// Decoded once when the class is first used and reused for every attribute name.
        /// </summary>
        private static string AttributeSuffix = RecordKey.DecodeName(1332216248, 'D', 1);

        #endregion
    }
}
