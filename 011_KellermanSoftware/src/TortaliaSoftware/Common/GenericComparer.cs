/*
 * Sorts instances of T by the value of one named public property or method, found through
 * reflection. The three-argument constructor resolves that member once with GetReflected and
 * stores either a PropertyInfo or a MethodInfo. Compare then reads the member from both objects
 * through GetComparable and passes the two values to the default non-generic comparer. Compare
 * needs that constructor, since the parameterless one resolves no member.
 */
using System;
using System.Collections.Generic;
using TortaliaSoftware.NUnitTestGenerator;

namespace TortaliaSoftware.Common
{
    internal sealed class GenericComparer<T> : IComparer<T>
    {
        private string memberName = string.Empty;
        private string sortOrder = string.Empty;
        private List<object> methodParameters = new List<object>();
        private System.Reflection.PropertyInfo propertyInfo = null;
        private System.Reflection.MethodInfo methodInfo = null;

        public GenericComparer()
        {
        }


        /// <summary>
        /// The fields are assigned before GetReflected runs because it reads memberName and
        /// methodParameters.
        /// </summary>
        public GenericComparer(string memberName, string sortOrder, List<object> methodParameters)
        {
            this.memberName = memberName;
            this.sortOrder = sortOrder;
            this.methodParameters = methodParameters;
            GetReflected();
        }

        private void GetReflected()
        {
            Type[] types = new Type[] { typeof(T) };
            object resultType = null;

            // GetMember can return several overloads; only the first entry's member kind decides
            // between property and method handling.
            System.Reflection.MemberInfo[] memberInfo = types[0].GetMember(memberName);
            if (memberInfo.Length <= 0)
                throw new Exception(ParseVbDotNet.Ⴐ(4, 648709485, null) + memberName + ParseVbDotNet.Ⴐ(0, 648709589, null));

            if (memberInfo[0].MemberType == System.Reflection.MemberTypes.Property)
                propertyInfo = types[0].GetProperty(memberName);
            else if (memberInfo[0].MemberType == System.Reflection.MemberTypes.Method)
            {
                // With no parameters, an empty Type array selects the parameterless overload.
                resultType = new Type[0];
                if (methodParameters != null && methodParameters.Count > 0)
                {
                    // The overload is matched by the runtime types of the argument values; for
                    // example, arguments 5 and "a" select the overload taking (Int32, String).
                    resultType = new Type[methodParameters.Count];
                    for (int pos = 0; pos < methodParameters.Count; pos++)
                        ((Type[])resultType)[pos] = methodParameters[pos].GetType();

                    methodInfo = types[0].GetMethod(memberName, (Type[])resultType);
                }
                else
                    methodInfo = types[0].GetMethod(memberName, (Type[])resultType);
            }
            else
                throw new Exception(ParseVbDotNet.Ⴐ(6, 648709487, null) + memberName + ParseVbDotNet.Ⴐ(6, 648709561, null) + PropertyInfo.ႷႣ<System.Reflection.MemberInfo>(types[0], 'Ʌ', 577) + ParseVbDotNet.Ⴐ(3, 648712609, null));
        }

        private IComparable GetComparable(T obj)
        {
            object value;

            // A resolved method takes precedence, and the same stored arguments are passed on
            // every call.
            if (methodInfo != null)
                value = (IComparable)methodInfo.Invoke(obj, methodParameters == null ? null : methodParameters.ToArray());
            else
                value = (IComparable)propertyInfo.GetValue(obj, null);

            return (IComparable)value;
        }

        public int Compare(T objOne, T objTwo)
        {
            int result = 0;
            IComparable valueOne = GetComparable(objOne);
            IComparable valueTwo = GetComparable(objTwo);

            // When the transformed sortOrder matches the expected string, values compare first to
            // second; any other value, including null, swaps them and reverses the order.
            if (sortOrder != null && PropertyInfo.Ⴃ<string>(sortOrder, 695, 736) == ParseVbDotNet.Ⴐ(7, 648709580, null))
                result = System.Collections.Comparer.Default.Compare(valueOne, valueTwo);
            else
                result = System.Collections.Comparer.Default.Compare(valueTwo, valueOne);

            return result;
        }
    }
}
