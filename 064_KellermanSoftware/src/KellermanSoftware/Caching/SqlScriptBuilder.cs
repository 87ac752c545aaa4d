/*
 * Checks an object against attribute rules on its mappable properties and returns the problems as
 * newline-ended messages, or an empty string when nothing is wrong. BuildScript first reads each
 * rule attribute once per Type into dictionaries kept for the builder's lifetime. It then fills in
 * declared defaults on new objects, and finally joins the not-null, max-length and required
 * messages in that order. Defaults go in before the checks, so a property filled from its
 * DefaultValue is not reported as empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;

namespace KellermanSoftware.Caching
{
   internal sealed partial class SqlScriptBuilder {

      /// <summary>
      /// Every per-type table starts empty; the Build methods call ContainsKey on them and the Get
      /// methods index them, so none may be null. The PropertyCache holder carries two of them:
      /// default values in valueCache and not-null lists in propertyCache.
      /// </summary>
      public SqlScriptBuilder() {
         cache =new StreamWriter.PropertyCache();
         captions =new System.Collections.Generic.Dictionary<Type,System.Collections.Generic.Dictionary<PropertyInfo,string>>();
         cache.valueCache =new System.Collections.Generic.Dictionary<Type,System.Collections.Generic.Dictionary<PropertyInfo,object>>();
         cache.propertyCache =new System.Collections.Generic.Dictionary<Type,System.Collections.Generic.List<PropertyInfo>>();
         maxLengths =new System.Collections.Generic.Dictionary<Type,System.Collections.Generic.Dictionary<PropertyInfo,int>>();
         requiredProperties =new System.Collections.Generic.Dictionary<Type,System.Collections.Generic.List<PropertyInfo>>();
      }

      /// <summary>
      /// Example: a required Name of "" and a MaxLength(5) Code of "abcdefg" give one line from the
      /// max-length check and one from the required check. A null property marked both NotNull and
      /// Required is reported twice with the same wording.
      /// </summary>
      public string BuildScript(Type t,object o) {
         BuildMetadata(t);
         ApplyDefaultValues(t,o);
         StringBuilder sb1=new StringBuilder();
         sb1.Append(GetNotNullErrors(t,o));
         sb1.Append(GetMaxLengthErrors(t,o));
         sb1.Append(GetRequiredErrors(t,o));
         return sb1.ToString();
      }

      /// <summary>
      /// A value equal to its type's default, such as 0 or false, counts as unset and is
      /// overwritten. For example, an int at 0 with DefaultValue(5) becomes 5, while an int at 3
      /// stays 3.
      /// </summary>
      private void ApplyDefaultValues(Type t,object o) {
         if (!IsNew(t,o)) {
            return;
         }

         System.Collections.Generic.Dictionary<PropertyInfo,object> d1=cache.valueCache[t];
         using (System.Collections.Generic.Dictionary<PropertyInfo,object>.Enumerator e=d1.GetEnumerator()) {
            while (e.MoveNext()) {
               KeyValuePair<PropertyInfo,object> i2=e.Current;
               // A value the caller already set is kept; only an unset (null or zero) value gets
               // the default.
               object v2=i2.Key.GetValue(o,null);
               if (v2!=null && !object.Equals(v2,GetDefaultValue(i2.Key.PropertyType))) continue;

               // When the attribute value's runtime type differs from the property type, for
               // instance an int default on a long property, it goes through
               // MetadataCache.ConvertValue before being set.
               if (i2.Value.GetType()==i2.Key.PropertyType) {
                  i2.Key.SetValue(o,i2.Value,null);
               }
               else {
                  object c2=MetadataCache.ConvertValue(i2.Value,i2.Value.GetType(),i2.Key.PropertyType);
                  i2.Key.SetValue(o,c2,null);
               }
            }
         }
      }

      /// <summary>
      /// The key value is widened to long, so a key of 0 or -1 marks the object as new and 7 marks
      /// it as stored. Convert.ToInt64 turns a null key into 0, which also counts as new.
      /// </summary>
      private bool IsNew(Type t,object o) {
         PropertyInfo p=MetadataCache.GetPrimaryKeyProperty(t);
         long i=Convert.ToInt64(p.GetValue(o,null));

         // copmare pk value with int
         return i<=0;
      }

      /// <summary>
      /// Each builder returns at once if its table already holds the type. The metadata is
      /// therefore read on the first call for a Type and never refreshed afterwards.
      /// </summary>
      private void BuildMetadata(Type t) {
         BuildCaptions(t);
         BuildDefaultValueAttribute(t);
         BuildNotNull(t);
         BuildMaxLength(t);
         BuildRequired(t);
      }

      // used to evaluates if the property is required and thus builds a list of properties
      private void BuildRequired(Type t) {
         if (requiredProperties.ContainsKey(t)) {
            return;
         }

         // The entry is added before the scan, so a type with no required properties still gets an
         // empty list. GetRequiredErrors indexes that list without checking for it first.
         requiredProperties.Add(t,new System.Collections.Generic.List<PropertyInfo>());
         System.Collections.Generic.List<System.Reflection.PropertyInfo> l1=MetadataCache.GetMappableProperties(t);
         using (System.Collections.Generic.List<PropertyInfo>.Enumerator e=l1.GetEnumerator()) {
            while (e.MoveNext()) {
               PropertyInfo p2=e.Current;
               if (p2.IsDefined(typeof (RequiredAttribute),true)) {
                  requiredProperties[t].Add(p2);
               }
            }
         }
      }

      private void BuildNotNull(Type t) {
         if (cache.propertyCache.ContainsKey(t)) {
            return;
         }

         // The not-null list is stored in the shared holder using the same add-then-scan pattern
         // as the other builders.
         cache.propertyCache.Add(t,new System.Collections.Generic.List<PropertyInfo>());
         System.Collections.Generic.List<System.Reflection.PropertyInfo> l1=MetadataCache.GetMappableProperties(t);
         using (System.Collections.Generic.List<PropertyInfo>.Enumerator e=l1.GetEnumerator()) {
            while (e.MoveNext()) {
               PropertyInfo p2=e.Current;
               if (p2.IsDefined(typeof (NotNullAttribute),true)) {
                  cache.propertyCache[t].Add(p2);
               }
            }
         }
      }

      private void BuildMaxLength(Type t) {
         if (maxLengths.ContainsKey(t)) {
            return;
         }

         maxLengths.Add(t,new System.Collections.Generic.Dictionary<PropertyInfo,int>());

         System.Collections.Generic.List<PropertyInfo> l1=MetadataCache.GetMappableProperties(t);
         using (System.Collections.Generic.List<PropertyInfo>.Enumerator e=l1.GetEnumerator()) {
            while (e.MoveNext()) {
               PropertyInfo p2=e.Current;
               // Only string properties are considered, so a MaxLength on any other property type
               // is ignored.
               if (p2.PropertyType!=typeof (string)) continue;

               if (p2.IsDefined(typeof (MaxLengthAttribute),true)) {
                  // If several MaxLength attributes are found, only the first one returned is
                  // used.
                  int t2=((MaxLengthAttribute)(p2.GetCustomAttributes(typeof (MaxLengthAttribute),true).First())).MaxLength;
                  maxLengths[t].Add(p2,t2);
               }
            }
         }
      }

      private void BuildDefaultValueAttribute(Type t) {
         if (cache.valueCache.ContainsKey(t)) {
            return;
         }

         cache.valueCache.Add(t,new System.Collections.Generic.Dictionary<PropertyInfo,object>());
         System.Collections.Generic.List<PropertyInfo> l1=MetadataCache.GetMappableProperties(t);
         using (System.Collections.Generic.List<PropertyInfo>.Enumerator e=l1.GetEnumerator()) {
            while (e.MoveNext()) {
               PropertyInfo p2=e.Current;
               if (p2.IsDefined(typeof (DefaultValueAttribute),true)) {
                  // The raw attribute value is stored as given; converting it to the property type
                  // happens later, in ApplyDefaultValues.
                  object t2=((DefaultValueAttribute)p2.GetCustomAttributes(typeof (DefaultValueAttribute),true).First()).DefaultValue;
                  cache.valueCache[t].Add(p2,t2);
               }
            }
         }
      }

      /// <summary>
      /// This check is stricter than not-null. An int Quantity of 0, a false bool, or a string of
      /// "" all count as empty here.
      /// </summary>
      private string GetRequiredErrors(Type t,object o) {
         StringBuilder sb1=new StringBuilder();

         System.Collections.Generic.List<PropertyInfo> l1=requiredProperties[t];
         using (System.Collections.Generic.List<PropertyInfo>.Enumerator e=l1.GetEnumerator()) {
            while (e.MoveNext()) {
               PropertyInfo v2=e.Current;
               object i3=v2.GetValue(o,null);
               object r3=GetDefaultValue(v2.PropertyType);
               if (i3==null
                   || object.Equals(i3,r3)
                   || (v2.PropertyType==typeof (string) && string.IsNullOrEmpty(Convert.ToString(i3)))) {
                  sb1.AppendFormat("The {0} cannot be empty for type {1}\n",GetCaption(t,v2),GetTypeName(t));
               }
            }
         }
         return sb1.ToString();
      }

      /// <summary>
      /// Value types give a boxed zero instance, so int gives 0 and bool gives false. Reference
      /// types give null. Callers compare against this with object.Equals so that boxed values
      /// compare by value.
      /// </summary>
      private static object GetDefaultValue(Type t) {
         if (t.GetTypeInfo().IsValueType) {
            return Activator.CreateInstance(t);
         }
         return null;
      }

      /// <summary>
      /// Only null is reported here, so an empty string passes this check and is left to the
      /// required check.
      /// </summary>
      private string GetNotNullErrors(Type t,object o) {
         StringBuilder sb1=new StringBuilder();

         System.Collections.Generic.List<PropertyInfo> l1=cache.propertyCache[t];
         using (System.Collections.Generic.List<PropertyInfo>.Enumerator e=l1.GetEnumerator()) {
            while (e.MoveNext()) {
               PropertyInfo v2=e.Current;
               object i3=v2.GetValue(o,null);
               if (i3==null) {
                  sb1.AppendFormat("The {0} cannot be empty for type {1}\n",GetCaption(t,v2),GetTypeName(t));
               }
            }
         }
         return sb1.ToString();
      }

      // build a list of custom messages for the type being passed 
      private string GetMaxLengthErrors(Type t,object o) {
         StringBuilder s=new StringBuilder();

         System.Collections.Generic.Dictionary<PropertyInfo,int> t1=maxLengths[t];
         using (System.Collections.Generic.Dictionary<System.Reflection.PropertyInfo,int>.Enumerator e=t1.GetEnumerator()) {
            while (e.MoveNext()) {
               KeyValuePair<PropertyInfo,int> i2=e.Current;
               object r2=i2.Key.GetValue(o,null);
               // Null values are skipped because emptiness belongs to the not-null and required
               // checks. A null string under MaxLength(5) therefore produces no message here.
               if (r2==null) continue;

               // Example: with a limit of 5, "abcde" passes and "abcdef", whose length is 6, is
               // reported together with its value.
               int l2=Convert.ToString(r2).Length;
               if (l2>i2.Value) {
                  // {2} is the type name and {3} the value.
                  s.AppendFormat("The {0} property for type {2} must be <= {1} chars and it is set to '{3}'\n",GetCaption(t,i2.Key),i2.Value,GetTypeName(t),r2);
               }
            }
         }
         return s.ToString();
      }

      private void BuildCaptions(Type t) {
         if (captions.ContainsKey(t)) {
            return;
         }

         captions.Add(t,new System.Collections.Generic.Dictionary<PropertyInfo,string>());
         System.Collections.Generic.List<System.Reflection.PropertyInfo> l1=MetadataCache.GetMappableProperties(t);
         using (System.Collections.Generic.List<PropertyInfo>.Enumerator e=l1.GetEnumerator()) {
            while (e.MoveNext()) {
               PropertyInfo p2=e.Current;
               if (p2.IsDefined(typeof (CaptionAttribute),true)) {
                  string c2=((CaptionAttribute)p2.GetCustomAttributes(typeof (CaptionAttribute),true).First()).Caption;
                  captions[t].Add(p2,c2);
               }
            }
         }
      }

      /// <summary>
      /// Falls back to the property's own name when the property has no Caption attribute, so every
      /// message has a label.
      /// </summary>
      private string GetCaption(Type t, PropertyInfo p)
      {
         if (captions.ContainsKey(t))
         {
            if (captions[t].ContainsKey(p))
            {
               return captions[t][p];
            }
         }

         return p.Name;
      }

      /// <summary>
      /// Returns the short type name without its namespace.
      /// </summary>
      private string GetTypeName(Type t)
      {
         return t.Name;
      }

      // friendly name of a property
      private readonly Dictionary<Type,System.Collections.Generic.Dictionary<PropertyInfo,string>> captions;
      /// <summary>
      /// Maximum string lengths, keyed by type and then by property; only string properties with
      /// MaxLength appear.
      /// </summary>
      private readonly Dictionary<Type,System.Collections.Generic.Dictionary<PropertyInfo,int>> maxLengths;
      /// <summary>
      /// Properties carrying RequiredAttribute, one list per type.
      /// </summary>
      private readonly Dictionary<Type,System.Collections.Generic.List<PropertyInfo>> requiredProperties;
      private StreamWriter.PropertyCache cache;

      /// <summary>
      /// LayoutKind.Auto lets the runtime choose the field layout of these holder structs.
      /// </summary>
      [StructLayout(LayoutKind.Auto)]
      internal struct CaptionHolder {
         internal string Caption;
      }

      [StructLayout(LayoutKind.Auto)]
      internal struct NameListHolder {
         internal System.Collections.Generic.List<string> Names;
      }

      [StructLayout(LayoutKind.Auto)]
      internal struct ColumnHolder {
         internal LockedSession Columns;
      }
   }
}
