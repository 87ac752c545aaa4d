/*
 * Checks a record object against constraints declared by attributes on its properties and returns
 * the combined error text. BuildValidationMessage first caches, per record type, which properties
 * carry captions, defaults, not-null, max-length and required attributes, so the reflection scan
 * runs once per type. It then fills defaults into new records and appends the results of the
 * not-null, max-length and required checks in that order. An empty result means no check failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TortaliaSoftware.NinjaDatabasePro;
using TortaliaSoftware.NinjaDatabasePro.Constraint;
namespace Caching {
		internal sealed class RecordConstraintValidator {
				/// <summary>
				/// Caption text per type and property, filled only for properties with
				/// CaptionAttribute; GetCaption falls back to the property name for the rest.
				/// </summary>
				private readonly Dictionary<Type, Dictionary<System.Reflection.PropertyInfo, string>> captions;
				private readonly Dictionary<Type, System.Collections.Generic.List<System.Reflection.PropertyInfo>> notNullProperties;
				/// <summary>
				/// Holds only string properties that have MaxLengthAttribute, each mapped to the
				/// MaxLength of the first such attribute returned.
				/// </summary>
				private readonly Dictionary<Type, Dictionary<System.Reflection.PropertyInfo, int>> maxLengths;
				private readonly Dictionary<Type, System.Collections.Generic.List<System.Reflection.PropertyInfo>> requiredProperties;
				/// <summary>
				/// Per-type default values are kept in this object's Values map, which the
				/// constructor must assign before CacheDefaultValues first indexes it.
				/// </summary>
				private DefaultValueAttribute.DefaultValueCache defaultValues;
				/// <summary>
				/// CacheAttributes has to run first because the Validate methods index the caches
				/// by type without checking for the key. Defaults are applied before validation, so
				/// a default value can satisfy a NotNull or Required check. Each failing property
				/// adds one formatted entry to the result.
				/// </summary>
				public string BuildValidationMessage(Type type, object record) {
						CacheAttributes(type);
						ApplyDefaultValues(type, record);
						var message = new StringBuilder();
						message.Append(ValidateNotNull(type, record));
						message.Append(ValidateMaxLength(type, record));
						message.Append(ValidateRequired(type, record));
						return message.ToString();
				}
				private void ApplyDefaultValues(Type type, object record) {
						if (IsNewRecord(type, record)) {
								var values = defaultValues.Values[type];
								foreach (var pair in (Dictionary<System.Reflection.PropertyInfo, object>) values) {
										object current = pair.Key.GetValue(record, null);
										// The current value is kept when it is non-null, differs
										// from its type's default and, for strings, is non-empty.
										// For example, an int holding 0 or a string holding ""
										// receives the attribute's default, while "abc" is left
										// alone.
										if (current != null && current.Equals(GetDefault(pair.Key.PropertyType)) == false && (pair.Key.PropertyType != typeof (string) || string.IsNullOrEmpty(current.ToString()) == false)) continue;
										// An exact type match is assigned directly; otherwise
										// Common.ChangeType converts from the default's runtime
										// type, as with an int default on a long property.
										if (pair.Value.GetType() == pair.Key.PropertyType) {
												pair.Key.SetValue(record, pair.Value, null);
										}
										else {
												pair.Key.SetValue(record, Common.ChangeType(pair.Value, pair.Value.GetType(), pair.Key.PropertyType), null);
										}
								}
						}
				}
				/// <summary>
				/// A record counts as new when its primary key, converted to Int64, is 0 or
				/// negative. Defaults are applied only in that case.
				/// </summary>
				private bool IsNewRecord(Type type, object record) {
						var primaryKey = NinjaDbPro.GetPrimaryKey(type);
						var key = Convert.ToInt64(primaryKey.GetValue(record, null));
						return key <= 0;
				}
				private void CacheAttributes(Type type) {
						CacheCaptions(type);
						CacheDefaultValues(type);
						CacheNotNullProperties(type);
						CacheMaxLengths(type);
						CacheRequiredProperties(type);
				}
				private void CacheRequiredProperties(Type type) {
						// The type is added before scanning, so a type with no required properties
						// still gets an empty list that ValidateRequired can index.
						if (requiredProperties.ContainsKey(type) == true) return;
						requiredProperties.Add(type, new System.Collections.Generic.List<System.Reflection.PropertyInfo>());
						var properties = NinjaDbPro.GetCachedProperties(type);
						foreach (var property in properties) {
								if (property.IsDefined(typeof( RequiredAttribute), true) == true) requiredProperties[type].Add(property);
						}
				}
				private void CacheNotNullProperties(Type type) {
						if (notNullProperties.ContainsKey(type) == true) return;
						notNullProperties.Add(type, new System.Collections.Generic.List<System.Reflection.PropertyInfo>());
						var properties = NinjaDbPro.GetCachedProperties(type);
						foreach (var property in properties) {
								if (property.IsDefined(typeof( NotNullAttribute), true) == true) notNullProperties[type].Add(property);
						}
				}
				private void CacheMaxLengths(Type type) {
						if (maxLengths.ContainsKey(type) == true) return;
						maxLengths.Add(type, new Dictionary<System.Reflection.PropertyInfo, int>());
						var properties = NinjaDbPro.GetCachedProperties(type);
						foreach (var property in properties) {
								if (property.PropertyType == typeof (string) && property.IsDefined(typeof( MaxLengthAttribute), true) == true) {
										// When several MaxLengthAttribute instances apply, only
										// the first element of the returned array is used.
										int maxLength = ((MaxLengthAttribute[])property.GetCustomAttributes(typeof( MaxLengthAttribute), true))[0].MaxLength;
										maxLengths[type].Add(property, maxLength);
								}
						}
				}
				private void CacheDefaultValues(Type type) {
						if (defaultValues.Values.ContainsKey(type) == true) return;
						defaultValues.Values.Add(type, new Dictionary<System.Reflection.PropertyInfo, object>());
						var properties = NinjaDbPro.GetCachedProperties(type);
						foreach (var property in properties) {
								if (property.IsDefined(typeof( DefaultValueAttribute), true) == true) {
										var defaultValue = ((DefaultValueAttribute[])property.GetCustomAttributes(typeof( DefaultValueAttribute), true))[0].DefaultValue;
										defaultValues.Values[type].Add(property, defaultValue);
								}
						}
				}
				private string ValidateRequired(Type type, object record) {
						var message = new StringBuilder();
						var properties = requiredProperties[type];
						foreach (var property in (System.Collections.Generic.List<System.Reflection.PropertyInfo>) properties) {
								object value = property.GetValue(record, null);
								object emptyValue = GetDefault(property.PropertyType);
								// A value counts as missing when it is null, equals its type's
								// default (0 for int, false for bool), or is an empty string. A
								// required int holding 0 therefore fails here, whereas the NotNull
								// check only tests for null.
								if (value == null || value.Equals(emptyValue) == true || property.PropertyType == typeof (string) && string.IsNullOrEmpty(value.ToString()) == true) {
										message.AppendFormat(NinjaDbProException.GetPooledString(10, 2, 1769833929, 6), GetCaption(type, property), GetTableName(type));
								}
						}
						return message.ToString();
				}
				private static object GetDefault(Type type) {
						// Reference types default to null; value types get a zero-initialised
						// instance from Activator.
						if (type.IsValueType == false) return null;
						return Activator.CreateInstance(type);
				}
				private string ValidateNotNull(Type type, object record) {
						var message = new StringBuilder();
						var properties = notNullProperties[type];
						foreach (var property in (System.Collections.Generic.List<System.Reflection.PropertyInfo>)properties) {
								// Only null fails here, so an empty string or a zero value passes.
								if (property.GetValue(record, null) == null) {
										message.AppendFormat(Schema.ReadCachedString(9L, null, 1830342415, 7), GetCaption(type, property), GetTableName(type));
								}
						}
						return message.ToString();
				}
				private string ValidateMaxLength(Type type, object record) {
						var message = new StringBuilder();
						var lengths = maxLengths[type];
						foreach (var pair in (Dictionary<System.Reflection.PropertyInfo, int>)lengths) {
								object value = pair.Key.GetValue(record, null);
								// Length is measured on ToString. With MaxLength 10, an
								// 11-character value fails, and the entry is formatted with the
								// caption, the limit, the table name and the offending value.
								if (value != null && value.ToString().Length > pair.Value) {
										message.AppendFormat(Schema.ReadCachedString(1L, null, 1830342469, 8), GetCaption(type, pair.Key), pair.Value, GetTableName(type), value);
								}
						}
						return message.ToString();
				}
				private void CacheCaptions(Type type) {
						if (captions.ContainsKey(type) == true) return;
						captions.Add(type, new Dictionary<System.Reflection.PropertyInfo, string>());
						var properties = NinjaDbPro.GetCachedProperties(type);
						foreach (var property in properties) {
								if (property.IsDefined(typeof( CaptionAttribute), true) == true) {
										var caption = ((CaptionAttribute[])property.GetCustomAttributes(typeof( CaptionAttribute), true))[0].Caption;
										captions[type].Add(property, caption);
								}
						}
				}
				private string GetCaption(Type type, System.Reflection.PropertyInfo property) {
						// The type check comes first so that indexing captions[type] cannot throw
						// for an uncached type.
						if (captions.ContainsKey(type) == true && captions[type].ContainsKey(property) == true) {
								return captions[type][property];
						}
						return property.Name;
				}
				/// <summary>
				/// The table name reported in messages is the CLR type's simple name, without its
				/// namespace.
				/// </summary>
				private string GetTableName(Type type) {
						return type.Name;
				}
				public RecordConstraintValidator() {
						defaultValues = new DefaultValueAttribute.DefaultValueCache();
						captions = new Dictionary<Type, Dictionary<System.Reflection.PropertyInfo, string>>();
						defaultValues.Values = new Dictionary<Type, Dictionary<System.Reflection.PropertyInfo, object>>();
						notNullProperties = new Dictionary<Type, System.Collections.Generic.List<System.Reflection.PropertyInfo>>();
						maxLengths = new Dictionary<Type, Dictionary<System.Reflection.PropertyInfo, int>>();
						requiredProperties = new Dictionary<Type, System.Collections.Generic.List<System.Reflection.PropertyInfo>>();
				}
				/// <summary>
				/// Pairs a list of schema classes with a database reference; its constructor leaves
				/// both fields null.
				/// </summary>
				internal sealed class SchemaContext {
						internal System.Collections.Generic.List<SchemaClass> SchemaClasses;
						internal NinjaDbPro Database;
						internal SchemaContext() {
						}
				}
		}
}
