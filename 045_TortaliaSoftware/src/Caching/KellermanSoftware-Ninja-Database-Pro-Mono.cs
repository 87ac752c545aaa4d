/*
 * Keeps a stored list of class schema records for a database and offers shared value helpers.
 * Registering a type loads the schema list from a file under the database directory the first time
 * it is needed, decrypting it if a schema password is set. It then finds or creates the record
 * whose full name matches the type and rebuilds a text definition by reflecting over the type's
 * fields, properties and their attributes. The whole list is written back only when that text
 * differs from the stored one. The SchemaContext holds the database and the cached list that every
 * read and write goes through.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Caching;
using KellermanSoftware.NinjaDatabasePro;
using KellermanSoftware.NinjaDatabasePro.Constraint;

namespace Caching {
internal sealed class SchemaManager {
/// <summary>
/// Types already handled by this manager; a repeat registration returns early even if the type's
/// shape would now give a different definition.
/// </summary>
private List<Type> registeredTypes;
private readonly global::KellermanSoftware.Serialization.Serializer serializer;
/// <summary>
/// Holds the database and the lazily loaded SchemaClasses; a null list means nothing has been read
/// from disk yet.
/// </summary>
private RecordConstraintValidator.SchemaContext context;
public SchemaManager(NinjaDbPro database) {
context = new RecordConstraintValidator.SchemaContext();
registeredTypes = new List<Type>();
context.Database = database;
serializer = new global::KellermanSoftware.Serialization.Serializer();
}
public void RegisterType(Type type) {
SchemaClass schemaClass;
string definition;
TypeFilter filter = new TypeFilter();
filter.TargetType = type;
if (registeredTypes.Contains(filter.TargetType)) {
return;
}
registeredTypes.Add(filter.TargetType);
// The first call here may read and deserialize the schema file; records are matched by full name,
// so equal short names in different namespaces stay separate.
schemaClass = GetSchemaClassList().FirstOrDefault<SchemaClass>(new Func<SchemaClass, bool>(filter.MatchesType));
if (schemaClass == null) {
schemaClass = new SchemaClass();
schemaClass.FullName = filter.TargetType.FullName;
schemaClass.Name = filter.TargetType.Name;
schemaClass.CreateDate = DateTime.Now;
// Definition is not assigned yet, so the comparison below assigns it and triggers the save.
GetSchemaClassList().Add(schemaClass);
}
definition = BuildDefinition(filter.TargetType);
if (schemaClass.Definition != definition) {
schemaClass.UpdateDate = DateTime.Now;
schemaClass.Definition = definition;
// Saves the whole cached list, not just this record; both timestamps use local time.
SaveSchemas(context.SchemaClasses);
}
}
/// <summary>
/// Overwrites the schema file with the serialized list, encrypted first when a schema password is
/// set.
/// </summary>
public void SaveSchemas(List<SchemaClass> schemas) {
WriteFile(serializer.Serialize<List<SchemaClass>>(schemas), GetSchemaFilePath());
}
/// <summary>
/// Returns the cached list itself, so changes a caller makes are written by the next save.
/// </summary>
public List<SchemaClass> GetSchemas() {
return GetSchemaClassList();
}
/// <summary>
/// Because ReadFile decrypts, the length returned is that of the decrypted bytes, not the size on
/// disk when encryption is on.
/// </summary>
public long GetSchemaFileSize() {
if (!context.Database.Storage.FileExists(GetSchemaFilePath())) {
return 0L;
}
return ReadFile(GetSchemaFilePath()).Length;
}
public string GetSchemaFilePath() {
return Path.Combine(context.Database.DatabaseDirectory, context.Database.DatabaseName + RecordConstraintValidator.DecodeString('Ù', 6, 6, 2029130766));
}
/// <summary>
/// A missing file yields an empty list that is only persisted once something is saved.
/// </summary>
private List<SchemaClass> GetSchemaClassList() {
if (context.SchemaClasses == null) {
if (!context.Database.Storage.FileExists(GetSchemaFilePath())) {
context.SchemaClasses = new List<SchemaClass>();
}
else {
context.SchemaClasses = serializer.Deserialize<List<SchemaClass>>(ReadFile(GetSchemaFilePath()));
}
}
return context.SchemaClasses;
}
private void WriteFile(byte[] bytes, string path) {
if (!string.IsNullOrEmpty(context.Database.SchemaEncryptionPassword)) {
global::KellermanSoftware.Serialization.Encryption encryption = new global::KellermanSoftware.Serialization.Encryption();
bytes = encryption.EncryptBytes(bytes, context.Database.SchemaEncryptionPassword);
}
// FileMode.Create truncates an existing file before the new bytes are written.
using (IStorageStream stream = context.Database.Storage.StreamFactory(path, FileMode.Create, FileAccess.Write)) {
stream.Write(bytes, 0, bytes.Length);
}
}
/// <summary>
/// Any read or decrypt failure is passed on to the caller, so a wrong password or corrupt file
/// surfaces as an exception rather than an empty schema list.
/// </summary>
private byte[] ReadFile(string path) {
try {
byte[] bytes;
using (IStorageStream stream = context.Database.Storage.StreamFactory(path, FileMode.Open, FileAccess.Read)) {
using (MemoryStream memoryStream = new MemoryStream()) {
byte[] buffer = new byte[4096];
int bytesRead;
// Reads until Read returns 0, so a short read does not end the copy early.
while ((bytesRead = stream.Read(buffer, 0, 4096)) > 0) {
memoryStream.Write(buffer, 0, bytesRead);
}
memoryStream.Seek(0L, SeekOrigin.Begin);
bytes = memoryStream.ToArray();
}
}
// A null or empty password means the file is stored as plain serialized bytes.
if (string.IsNullOrEmpty(context.Database.SchemaEncryptionPassword)) {
return bytes;
}
global::KellermanSoftware.Serialization.Encryption encryption = new global::KellermanSoftware.Serialization.Encryption();
return encryption.DecryptBytes(bytes, context.Database.SchemaEncryptionPassword);
}
catch (Exception) {
throw;
}
return null;
}
/// <summary>
/// Sections are appended in a fixed order, so any change in member order, names, types or
/// attributes changes the text and causes RegisterType to save.
/// </summary>
private string BuildDefinition(Type type) {
StringBuilder builder = new StringBuilder(1024);
AppendHeader(type, builder);
AppendNamespace(type, builder);
AppendClassDeclaration(type, builder);
AppendFields(type, builder);
AppendProperties(type, builder);
AppendFooter(builder);
return builder.ToString();
}
private void AppendHeader(Type type, StringBuilder builder) {
builder.AppendLine(IgnoreColumnAttribute.GetCachedString(93572287, 3, type));
builder.AppendLine(Schema.ReadCachedString(10L, null, 1830341832, 0));
// Assembly.FullName includes the version, so a new assembly version alone changes the definition.
builder.AppendFormat(IgnoreColumnAttribute.GetCachedString(93572263, 6, type), type.Assembly.FullName);
builder.AppendLine();
builder.AppendLine(Schema.ReadCachedString(1L, null, 1830341856, 4));
builder.AppendLine();
}
private void AppendNamespace(Type type, StringBuilder builder) {
builder.AppendFormat(RecordConstraintValidator.DecodeString('Ç', 31, 1, 2029130768), type.Namespace);
builder.AppendLine();
builder.AppendLine(NotNullAttribute.DecodeString(null, 1606787909, 2, null));
}
private void AppendClassDeclaration(Type type, StringBuilder builder) {
builder.AppendFormat(FileDatabase.DecodeString('Ì', 1473339817, 1, 'k'), type.Name);
builder.AppendLine();
builder.AppendLine(IgnoreColumnAttribute.GetCachedString(93572249, 8, type));
}
private void AppendFields(Type type, StringBuilder builder) {
foreach (FieldInfo field in NinjaDbPro.GetCachedFields(type)) {
AppendAttributes(field, builder);
builder.Append(IgnoreColumnAttribute.GetCachedString(93572251, 1, type));
// Static fields get an extra marker before their type name.
if (field.IsStatic) {
builder.Append(NotNullAttribute.DecodeString(null, 1606787919, 4, null));
}
builder.Append(FormatTypeName(field.FieldType.Name, field.FieldType.FullName));
builder.AppendFormat(RecordConstraintValidator.DecodeString('\u00A0', 29, 1, 2029130784), field.Name);
builder.AppendLine();
builder.AppendLine();
}
}
private void AppendProperties(Type type, StringBuilder builder) {
List<PropertyInfo> properties = NinjaDbPro.GetCachedProperties(type);
foreach (PropertyInfo property in properties) {
AppendAttributes(property, builder);
builder.Append(IgnoreColumnAttribute.GetCachedString(93572251, 1, typeof(ExpiringCache)));
if (IsStaticProperty(property)) {
builder.Append(NotNullAttribute.DecodeString(null, 1606787917, 6, null));
}
builder.Append(FormatTypeName(property.PropertyType.Name, property.PropertyType.FullName));
builder.AppendFormat(IgnoreColumnAttribute.GetCachedString(93572239, 1, typeof(NinjaDbPro.ChildLink<>)), property.Name);
builder.Append(IgnoreColumnAttribute.GetCachedString(93572338, 4, typeof(Schema)));
builder.AppendLine();
builder.AppendLine();
}
}
private void AppendFooter(StringBuilder builder) {
builder.AppendLine(NotNullAttribute.DecodeString(null, 1606787992, 5, null));
builder.AppendLine(FileDatabase.DecodeString('Æ', 1473339950, 0, '¥'));
}
/// <summary>
/// Two specific type names map to fixed replacements. Any other name containing the generic marker
/// past index 0 is rebuilt as its prefix plus the arguments scanned out of the full name.
/// </summary>
private string FormatTypeName(string typeName, string fullName) {
string result = typeName;
if (typeName == FileDatabase.DecodeString('\u0086', 1473339951, 5, '\u0019')) {
result = NotNullAttribute.DecodeString(null, 1606787972, 2, null);
}
else if (typeName == NotNullAttribute.DecodeString(null, 1606787976, 0, null)) {
result = FileDatabase.DecodeString('6', 1473339962, 8, 'È');
}
else {
int genericIndex = typeName.IndexOf(FileDatabase.DecodeString('T', 1473339963, 6, '\u008A'));
string arguments = string.Empty;
if (genericIndex > 0) {
bool done = false;
// The full name is rewritten before scanning so the argument delimiters can be found.
fullName = fullName.Replace(NinjaDbProException.GetPooledString(9, 5, 1769833683, 13), Schema.ReadCachedString(6L, fullName, 1830341642, 7));
int start = 0;
while (!done) {
start = fullName.IndexOf(Schema.ReadCachedString(12L, typeName, 1830341645, 0), start);
// A match at index 0 is treated like no match and ends the scan, as does a missing end marker.
if (start > 0) {
start = start + 1;
int end = fullName.IndexOf(RecordConstraintValidator.DecodeString('¶', 14, 8, 2029130785), start);
if (end > start) {
arguments = arguments + fullName.Substring(start, end - start);
arguments = arguments + NotNullAttribute.DecodeString(null, 1606788019, 3, null);
}
else {
done = true;
}
}
else {
done = true;
}
}
// Strips the separator left after the last argument, provided it consists of trailing spaces and
// commas.
string trimmedArguments = arguments.TrimEnd(new char[]{ ' ' });
arguments = trimmedArguments.TrimEnd(new char[]{ ',' });
result = string.Concat(typeName.Substring(0, genericIndex), FileDatabase.DecodeString('p', 1473339963, 2, '5'), arguments, NotNullAttribute.DecodeString(null, 1606788023, 2, null));
}
}
return result;
}
/// <summary>
/// Writes nothing for a member whose attribute text comes back empty.
/// </summary>
private static void AppendAttributes(MemberInfo member, StringBuilder builder) {
string attributeText = BuildAttributeText(member);
if (!string.IsNullOrEmpty(attributeText)) {
builder.AppendFormat(NinjaDbProException.GetPooledString(1, 2, 1769833681, 10), attributeText);
builder.AppendLine();
}
}
/// <summary>
/// Includes inherited attributes. For each one, it writes the name minus AttributeSuffix, then each
/// public property value (except one property skipped by name) and each public field value; null
/// values are skipped.
/// </summary>
private static string BuildAttributeText(MemberInfo member) {
string text = string.Empty;
if (member != null) {
object[] attributes = member.GetCustomAttributes(true);
if (attributes != null) {
text = Schema.ReadCachedString(10L, null, 1830341643, 6);
for (int i = 0; i < attributes.Length; i++) {
Attribute attribute = (Attribute)attributes[i];
Type attributeType = attribute.GetType();
string attributeName = attributeType.Name;
if (attributeName.EndsWith(AttributeSuffix)) {
attributeName = attributeName.Substring(0, attributeName.Length - AttributeSuffix.Length);
}
text = text + attributeName + Schema.ReadCachedString(11L, null, 1830341651, 2);
foreach (PropertyInfo property in attributeType.GetProperties()) {
if (!(property.Name == FileDatabase.DecodeString('.', 1473340096, 5, '8'))) {
object propertyValue = property.GetValue(attribute, null);
AppendAttributeValue(property.PropertyType.Name, propertyValue, ref text);
}
}
foreach (FieldInfo field in attributeType.GetFields()) {
object fieldValue = field.GetValue(attribute);
AppendAttributeValue(field.FieldType.Name, fieldValue, ref text);
}
// TrimEnd with an empty array trims whitespace; the trailing commas are removed next.
string trimmed = text.TrimEnd(new char[0]);
text = trimmed.TrimEnd(new char[]{ ',' });
text += RecordConstraintValidator.DecodeString('¦', 22, 0, 2029130805);
if (text.EndsWith(RecordConstraintValidator.DecodeString('=', 28, 3, 2029130802))) {
text = text.Substring(0, text.Length - 2);
}
text += NotNullAttribute.DecodeString(null, 1606788017, 1, null);
}
string trimmedText = text.TrimEnd(new char[0]);
text = trimmedText.TrimEnd(new char[]{ ',' });
text += NotNullAttribute.DecodeString(null, 1606788029, 4, null);
// A result equal to this fixed string counts as no attributes and becomes empty.
if (text == NotNullAttribute.DecodeString(null, 1606788029, 0, null)) {
text = string.Empty;
}
}
}
return text;
}
/// <summary>
/// A value whose base type name matches a fixed name, ignoring case, is prefixed with its own type
/// name. A member type name matching another fixed name is wrapped in double quotes.
/// </summary>
private static void AppendAttributeValue(string typeName, object value, ref string text) {
if (typeName == null || value == null) {
return;
}
Type valueType = value.GetType();
if (valueType != null && valueType.BaseType.Name != null && string.Compare(valueType.BaseType.Name, RecordConstraintValidator.DecodeString('\u00AD', 8, 0, 2029130812), StringComparison.CurrentCultureIgnoreCase) == 0) {
value = string.Concat(valueType.Name, RecordConstraintValidator.DecodeString('\u0086', 9, 7, 2029131028), value);
}
if (string.Compare(typeName, NinjaDbProException.GetPooledString(10, 5, 1769833694, 14), StringComparison.CurrentCultureIgnoreCase) == 0) {
text = text + '"';
text = string.Concat(text, value);
text = text + '"';
}
else {
text = string.Concat(text, value);
}
text = text + NotNullAttribute.DecodeString(null, 1606788016, 0, null);
}
/// <summary>
/// Returns true only when a public setter exists and is static and any public getter is static too.
/// For example, a static get-only property gives false, because isStatic starts false and the
/// getter check only ANDs.
/// </summary>
private bool IsStaticProperty(PropertyInfo property) {
bool isStatic = false;
if (property != null) {
MethodInfo method = property.GetSetMethod();
if (method != null) {
isStatic = method.IsStatic;
}
method = property.GetGetMethod();
if (method != null) {
isStatic = isStatic && method.IsStatic;
}
}
return isStatic;
}
/// <summary>
/// Suffix removed from attribute type names in BuildAttributeText.
/// </summary>
private static string AttributeSuffix = RecordConstraintValidator.DecodeString('\0', 20, 6, 2029130947);
/// <summary>
/// Carries the target type into the FirstOrDefault predicate; matching compares full names only.
/// </summary>
private sealed class TypeFilter {
public Type TargetType;
public TypeFilter() {
}
public bool MatchesType(SchemaClass schemaClass) {
return schemaClass.FullName == TargetType.FullName;
}
}
}
}

namespace KellermanSoftware.NinjaDatabasePro.Constraint {
/// <summary>
/// Marker attribute limited to properties; it carries no values of its own.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class RequiredAttribute : Attribute {
public RequiredAttribute() {
}
internal sealed class RelationshipHolder {
internal Relationship RelatedLink;
internal RelationshipHolder() {
}
}
}
}

namespace KellermanSoftware.NinjaDatabasePro {
public static class Common {
internal static char[] CharBuffer;
/// <summary>
/// Uses the default equality comparer, so Equals overrides and IEquatable implementations apply and
/// two nulls compare equal.
/// </summary>
public static bool Compare<TCustom>(TCustom x, TCustom y) {
return EqualityComparer<TCustom>.Default.Equals(x, y);
}
/// <summary>
/// Only a value whose runtime type is exactly List&lt;object&gt; takes the list path. Each item,
/// with a placeholder for null, is followed by a separator. Both paths format the same four
/// arguments: value, primary key, class name, index name.
/// </summary>
public static string BuildUniqueIndexViolationMessage(object indexValue, long primaryKey, string className, string indexName) {
if (indexValue != null && indexValue.GetType() == typeof(List<object>)) {
StringBuilder values = new StringBuilder();
List<object> items = (List<object>)indexValue;
foreach (object item in items) {
if (item == null) {
values.Append(IgnoreColumnAttribute.GetCachedString(93572278, 1, typeof(NinjaDbPro.RelationTargetMatcher<>)));
}
else {
values.Append(item.ToString());
}
values.Append(Schema.ReadCachedString(7L, indexName, 1830342591, 8));
}
string listFormat = Schema.ReadCachedString(primaryKey, null, 1830342590, 5);
{
object[] listArguments = new object[4];
// string.Format calls ToString on the StringBuilder, so the joined values appear in the message.
listArguments[0] = values;
listArguments[1] = primaryKey;
listArguments[2] = className;
listArguments[3] = indexName;
return string.Format(listFormat, listArguments);
}
}
else {
string valueFormat = Schema.ReadCachedString(6L, className, 1830342579, 8);
{
object[] valueArguments = new object[4];
valueArguments[0] = indexValue;
valueArguments[1] = primaryKey;
valueArguments[2] = className;
valueArguments[3] = indexName;
return string.Format(valueFormat, valueArguments);
}
}
}
private static bool IsNullableType(Type type) {
return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
}
/// <summary>
/// Example: a null value converted to int? returns null. An int? holding 2 converted to an enum is
/// unwrapped to int and becomes Enum.ToObject(enum, 2). The char 'A' converted to int becomes the
/// UInt16 65 first, then 65. An int converted to char throws even though Convert would allow it.
/// </summary>
public static object ChangeType(object value, Type valueType, Type conversionType) {
if (IsNullableType(conversionType)) {
if (value == null) {
return null;
}
conversionType = Nullable.GetUnderlyingType(conversionType);
}
Type underlyingType;
if (IsNullableType(valueType)) {
underlyingType = Nullable.GetUnderlyingType(valueType);
if (conversionType == typeof(string) || (underlyingType == typeof(int) && conversionType.IsEnum)) {
valueType = underlyingType;
}
}
if (valueType == typeof(char) && conversionType != typeof(string)) {
value = Convert.ToUInt16(value);
}
if (valueType.IsPrimitive && conversionType == typeof(char) && valueType != conversionType) {
ThrowInvalidCast(valueType, conversionType, value);
}
object result = null;
try {
// Enum.ToObject accepts numbers that have no named member, so no range check is made here.
if (valueType == typeof(int) && conversionType.IsEnum) {
result = Enum.ToObject(conversionType, value);
}
else {
result = Convert.ChangeType(value, conversionType, CultureInfo.CurrentCulture);
}
// A double such as 1e39 converts to float Infinity without an exception, so this check turns that
// overflow into an InvalidCastException.
if (conversionType == typeof(float) && float.IsInfinity((float)result)) {
ThrowInvalidCast(valueType, conversionType, value);
}
}
catch {
ThrowInvalidCast(valueType, conversionType, value);
}
return result;
}
/// <summary>
/// A failing ToString is swallowed, leaving empty value text; null uses a fixed placeholder.
/// </summary>
private static void ThrowInvalidCast(Type sourceType, Type targetType, object value) {
string valueText = string.Empty;
try {
if (value == null) {
valueText = IgnoreColumnAttribute.GetCachedString(93572276, 3, typeof(ISingleIndex));
}
else {
valueText = value.ToString();
}
}
catch (Exception) {
}
throw new InvalidCastException(string.Format(RecordConstraintValidator.DecodeString('\u0014', 2, 1, 2029130851), sourceType, targetType, valueText));
}
}
}
