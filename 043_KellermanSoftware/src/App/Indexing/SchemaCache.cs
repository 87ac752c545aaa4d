/*
 * Keeps one schema entry per registered CLR type and persists the list to a
 * "<DatabaseName>.schema" file in the database directory. The list is read from storage once, on
 * first use, and cached in the shared context; every later call works on that same list.
 * RegisterType finds or creates an entry and builds a text definition of a surrogate class from
 * the type's fields, properties and attributes by reflection. If that text differs from the stored
 * one, the whole list is serialized, optionally encrypted with the schema password, and written
 * back through the storage stream factory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TortaliaSoftware.NinjaDatabasePro;
using TortaliaSoftware.NinjaDatabasePro.Constraint;
using TortaliaSoftware.NinjaDatabasePro.MemoryDatabase;
using TortaliaSoftware.Serialization;

namespace App.Indexing;
internal sealed class SchemaCache
{
	/// <summary>
	/// Types this instance has already handled; a repeat RegisterType call for the same type
	/// returns at once without rebuilding or comparing its definition.
	/// </summary>
	private List<Type> registeredTypes;

    private DatabaseContext context;

	/// <summary>
	/// Only sets up the context; the schema file is not read until LoadSchemaClasses is first
	/// called.
	/// </summary>
	public SchemaCache(NinjaDbPro database)
	{
        context = new DatabaseContext();
		registeredTypes = new List<Type>();
		context.database = database;
		context.serializer = new Serializer();
	}

	public void RegisterType(Type type)
	{
		if (!registeredTypes.Contains(type))
		{
			registeredTypes.Add(type);

			// Entries are matched by full type name, so a type moved to another namespace gets a
			// new entry rather than updating the old one.
			SchemaClass schemaClass = LoadSchemaClasses().FirstOrDefault(a => a.FullName == type.FullName);
			if (schemaClass == null)
			{
				schemaClass = new SchemaClass();
				schemaClass.FullName = type.FullName;
				schemaClass.Name = type.Name;
				schemaClass.CreateDate = DateTime.Now;

				// LoadSchemaClasses returns the cached context.schemas list, so this Add changes
				// the list that SaveSchema later writes.
				LoadSchemaClasses().Add(schemaClass);
			}

			string definition = BuildDefinition(type);

			// Exact string comparison: any change in member order, attribute values or type names
			// counts as a change, sets UpdateDate and triggers a save.
			if (schemaClass.Definition != definition)
			{
				schemaClass.UpdateDate = DateTime.Now;
				schemaClass.Definition = definition;

				// The whole list is rewritten, not just this entry.
				SaveSchema(context.schemas);
			}
		}
	}

	public void SaveSchema(List<SchemaClass> schemaClasses)
	{
		WriteFile(context.serializer.Serialize(schemaClasses), GetSchemaFilePath());
	}

	public List<SchemaClass> GetSchemaClasses()
	{
		return LoadSchemaClasses();
	}

	/// <summary>
	/// When a schema password is set, the reported size is that of the decrypted bytes, because
	/// ReadFile decrypts before returning.
	/// </summary>
	public long GetSchemaFileSize()
	{
		if (!context.database.Storage.FileExists(GetSchemaFilePath()))
		{
			return 0L;
		}

		return ReadFile(GetSchemaFilePath()).Length;
	}

	public string GetSchemaFilePath()
	{
		return Path.Combine(context.database.DatabaseDirectory, context.database.DatabaseName + ".schema");
	}

	/// <summary>
	/// Lazy load: once context.schemas is set, the file is not read again by this instance, and a
	/// missing file yields an empty list.
	/// </summary>
	private List<SchemaClass> LoadSchemaClasses()
	{
		if (context.schemas == null)
		{
			if (!context.database.Storage.FileExists(GetSchemaFilePath()))
			{
				context.schemas = new List<SchemaClass>();
			}
			else
			{
				// If the read fails, the exception reaches the caller and the list stays unloaded.
				context.schemas = context.serializer.Deserialize<List<SchemaClass>>(ReadFile(GetSchemaFilePath()));
			}
		}

		return context.schemas;
	}

	private void WriteFile(byte[] bytes, string path)
	{
		// Encryption is applied only for a non-empty password; ReadFile must see the same password
		// or decryption of the stored bytes will not match.
		if (!string.IsNullOrEmpty(context.database.SchemaEncryptionPassword))
		{
			IEncryption encryption = new Encryption();
			bytes = ((Encryption)encryption).EncryptBytes(bytes, context.database.SchemaEncryptionPassword);
		}

        // FileMode.Create replaces any existing schema file; the stream is disposed in the finally
        // block even if Write throws.
        object obj = context.database.Storage.StreamFactory(path, FileMode.Create, FileAccess.Write);
            try
            {
                ((IStorageStream)obj).Write(bytes, 0, bytes.Length);
            }
            finally
            {
                if (obj is IStorageStream)
                {
                    ((IStorageStream)obj).Dispose();
                }
            }

	}

	/// <summary>
	/// Copies the stream into memory in 4096-byte chunks until Read returns 0; a 10,000-byte file
	/// is read as 4096, 4096 and 1808 bytes.
	/// </summary>
	private byte[] ReadFile(string path)
	{
		try
		{
            // Any failure while opening, reading or decrypting is passed on to the caller.
            IDisposable disposable = context.database.Storage.StreamFactory(path, FileMode.Open, FileAccess.Read);
		    byte[] result;
				try
				{
					using (MemoryStream memoryStream = new MemoryStream())
					{
						byte[] array = new byte[4096];
						int num;
						while ((num = ((IStorageStream)disposable).Read(array, 0, 4096)) > 0)
						{
                            memoryStream.Write(array, 0, num);
						}

						memoryStream.Seek(0L, SeekOrigin.Begin);
						result = memoryStream.ToArray();
				}
			}
			finally
			{
				if (disposable is IStorageStream)
				{
                    ((IStorageStream)disposable).Dispose();
				}
			}

			// With no password the raw bytes are returned; otherwise the whole buffer is decrypted
			// before it reaches the serializer.
			if (string.IsNullOrEmpty(context.database.SchemaEncryptionPassword))
			{
				return result;
			}

            Encryption encryption = new Encryption();
		    return encryption.DecryptBytes(result, context.database.SchemaEncryptionPassword);
		}
		catch (Exception)
		{
			throw;
		}

		return null;
	}

	/// <summary>
	/// Section order matters: this text is what RegisterType compares, so reordering or changing
	/// any Append method alters every definition and causes a rewrite on the next registration.
	/// </summary>
	private string BuildDefinition(Type type)
	{
		StringBuilder stringBuilder = new StringBuilder(1024);
		AppendUsings(type, stringBuilder);
		AppendNamespace(type, stringBuilder);
		AppendClassHeader(type, stringBuilder);
		AppendFields(type, stringBuilder);
		AppendProperties(type, stringBuilder);
		AppendClosing(stringBuilder);

		return stringBuilder.ToString();
	}

	private void AppendUsings(Type type, StringBuilder builder)
	{
		builder.AppendLine("using System;");
		builder.AppendLine("using System.Collections.Generic;");
		builder.AppendLine("using TortaliaSoftware.NinjaDatabasePro;");
		builder.AppendFormat("using {0};", type.Assembly.FullName);
		builder.AppendLine();
		builder.AppendLine(Table.DecodeString(type, 26171759, 4));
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
		// The surrogate name is the type name plus "_Surrogate", e.g. Customer gives "public class
		// Customer_Surrogate : BaseSurrogateClass".
		builder.AppendFormat("public class {0}_Surrogate : BaseSurrogateClass", type.Name);
		builder.AppendLine();
		builder.AppendLine("{");
	}

	private void AppendFields(Type type, StringBuilder builder)
	{
		// Output follows the order returned by the cached field list, which therefore also affects
		// the comparison in RegisterType.
		IEnumerable<FieldInfo> enumerable = NinjaDbPro.GetCachedFields(type);
		foreach (FieldInfo item in enumerable)
		{
			AppendAttributes(item, builder);
			builder.Append("\tpublic ");
			if (item.IsStatic)
			{
				builder.Append("static ");
			}

			builder.Append(GetTypeName(item.FieldType.Name, item.FieldType.FullName));
			builder.AppendFormat(CaptionAttribute.DecodeCaption(9L, null, 1, 923122225), item.Name);
			builder.AppendLine();
			builder.AppendLine();
		}
	}

	private void AppendProperties(Type type, StringBuilder builder)
	{
		List<PropertyInfo> list = NinjaDbPro.GetCachedProperties(type);
		foreach (PropertyInfo item in list)
		{
			AppendAttributes(item, builder);
			builder.Append("\tpublic ");
			if (IsStaticProperty(item))
			{
				builder.Append("static ");
			}

			builder.Append(GetTypeName(item.PropertyType.Name, item.PropertyType.FullName));
			builder.AppendFormat(Field.DecodeFieldValue(989636308, 4, 1L), item.Name);
			builder.Append(Field.DecodeFieldValue(989636314, 2, 1L));
			builder.AppendLine();
			builder.AppendLine();
		}
	}

	private void AppendClosing(StringBuilder builder)
	{
		builder.AppendLine("\t}");
		builder.AppendLine("}");
	}

	/// <summary>
	/// Only Object and String map to keywords; other simple names such as Int32 pass through
	/// unchanged. For a generic name like "List`1", the text before the backtick is kept and each
	/// argument is taken from fullName between "[[" and the next ", Version=".
	/// </summary>
	private string GetTypeName(string name, string fullName)
	{
		string result = name;
		if (name == "Object")
		{
			result = "object";
		}
		else if (name == "String")
		{
			result = "string";
		}
		else
		{
			int num = name.IndexOf("`");
			string text = string.Empty;
			if (num > 0)
			{
				bool flag = false;
				fullName = fullName.Replace(IndexManager.DecodeString(3, 9, 1792405139), Table.DecodeString(typeof(NinjaDbPro), 26171744, 0));
				int startIndex = 0;
				while (!flag)
				{
					// Scans forward for each "[[" and stops when none is left or no ", Version="
					// follows it, so an argument without version information ends the list.
					startIndex = fullName.IndexOf("[[", startIndex);
					if (startIndex > 0)
					{
						startIndex += 2;
						int num2 = fullName.IndexOf(", Version=", startIndex);
						if (num2 > startIndex)
						{
							text += fullName.Substring(startIndex, num2 - startIndex);
							text += EntryInfo.DecodeName(14, null, 2, 325549885);
						}
						else
						{
							flag = true;
						}
					}
					else
					{
						flag = true;
					}
				}

				// Removes the separator left after the last argument before the angle brackets are
				// added.
				text = text.TrimEnd(' ');
                text = text.TrimEnd(',');
				result = name.Substring(0, num) + "<" + text + ">";
			}
		}

		return result;
	}

	/// <summary>
	/// Writes nothing for a member whose attribute text comes back empty.
	/// </summary>
	private static void AppendAttributes(MemberInfo member, StringBuilder builder)
	{
		string text = GetAttributeText(member);
		if (!string.IsNullOrEmpty(text))
		{
			builder.AppendFormat(IndexManager.DecodeString(0, 20, 1792405141), text);
			builder.AppendLine();
		}
	}

	/// <summary>
	/// For each attribute, emits its type name without the "Attribute" suffix, then in parentheses
	/// the values of its public properties (except IndexOrder) and public fields. Empty parentheses
	/// are dropped, and a member with no attributes produces "[]", which is turned into an empty
	/// string.
	/// </summary>
	private static string GetAttributeText(MemberInfo member)
	{
		string text = string.Empty;
		if (member != null)
		{
			object[] customAttributes = member.GetCustomAttributes(true);
			if (customAttributes != null)
			{
				text = "[";
				foreach (Attribute attribute in customAttributes)
				{
					Type type = attribute.GetType();
					string text2 = type.Name;
					// E.g. "IndexAttribute" becomes "Index"; a name without the suffix is kept as
					// is.
					if (text2.EndsWith(AttributeSuffix))
					{
						text2 = text2.Substring(0, text2.Length - AttributeSuffix.Length);
					}

					text = text + text2 + "(";
					PropertyInfo[] properties = type.GetProperties();
					foreach (PropertyInfo item in properties)
					{
						if (!(item.Name == "IndexOrder"))
						{
							object value = item.GetValue(attribute, null);
							AppendAttributeValue(item.PropertyType.Name, value, ref text);
						}
					}

					FieldInfo[] fields = type.GetFields();
					foreach (FieldInfo item2 in fields)
					{
						object value2 = item2.GetValue(attribute);
						AppendAttributeValue(item2.FieldType.Name, value2, ref text);
					}

					// AppendAttributeValue always leaves a trailing comma, which is trimmed here
					// so "Name(a,b," becomes "Name(a,b)".
					string text3 = text.TrimEnd();
					char[] trimChars = new char[1];
					trimChars[0] = ',';
					text = text3.TrimEnd(trimChars);
					text += ")";
					if (text.EndsWith("()"))
					{
						text = text.Substring(0, text.Length - 2);
					}

					text += EntryInfo.DecodeName(11, null, 6, 325549881);
				}

                string text5 = text.TrimEnd();
                char[] trimChars2 = new char[1];
                trimChars2[0] = ',';
                text = text5.TrimEnd(trimChars2);
                text += "]";
                if (text == "[]")
                {
                    text = string.Empty;
                }
            }
        }

		return text;
	}

	/// <summary>
	/// Null values are skipped with no placeholder, so the position of later values shifts. Enum
	/// values get their type name as a prefix, e.g. DayOfWeek.Monday, and string-typed values are
	/// wrapped in double quotes. Every written value ends with a comma for the caller to trim.
	/// </summary>
	private static void AppendAttributeValue(string typeName, object value, ref string text)
	{
		if (typeName == null || value == null)
		{
			return;
		}

		Type type = value.GetType();
		if (type != null && type.BaseType.Name != null && string.Compare(type.BaseType.Name, "Enum", StringComparison.CurrentCultureIgnoreCase) == 0)
		{
			value = type.Name + "." + value;
		}

		if (string.Compare(typeName, "string", StringComparison.CurrentCultureIgnoreCase) == 0)
		{
			text = text + '"';
			text = text + value;
			text = text + '"';
		}
		else
		{
			text = text + value;
		}

		text = text + ",";
	}

	/// <summary>
	/// Returns true only when a public setter exists and is static and the public getter, if
	/// present, is also static; a property with no public setter reports false.
	/// </summary>
	private bool IsStaticProperty(PropertyInfo property)
	{
		bool result = false;
		if (property != null)
		{
			MethodInfo methodInfo = property.GetSetMethod();
			if (methodInfo != null)
			{
				result = methodInfo.IsStatic;
			}

            methodInfo = property.GetGetMethod();
			if (methodInfo != null)
			{
				result &= methodInfo.IsStatic;
			}
		}

		return result;
	}

	private static string AttributeSuffix = "Attribute";
}
