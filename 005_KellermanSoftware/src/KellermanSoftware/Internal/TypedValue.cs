/*
 * Pairs a value with the type to instantiate for it; the constructor picks that type from the
 * value's runtime type and the declared type, and GetValue and GetDeclaredType return both
 * unchanged.
 */
using System;
using System.Reflection;

namespace KellermanSoftware.Internal
{
    /// <summary>
    /// Deserialize object that hasn't been instantiated yet
    /// </summary>
    internal sealed class TypedValue
    {
        /// <summary>
        /// The type to instantiate
        /// </summary>
        private Type _declaredType;

        /// <summary>
        /// Object to deserialize to
        /// </summary>
        private StringResolver.ValueHolder _holder = new StringResolver.ValueHolder();

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="toDeserialize">Object to deserialize</param>
        /// <param name="objectToLoadType">The type that will be instantiated</param>
        public TypedValue(object toDeserialize, Type objectToLoadType)
        {
            // The value is stored before the type is chosen, and the choice reads only the
            // parameters, not the stored value.
            SetValue(toDeserialize);

            // A declared object with a string value gives String, and a null value keeps the
            // declared type, even object. A declared interface or class such as IList with a
            // List<int> value gives List<int>. A declared value type is kept, so a boxed int under
            // a declared int? stays int?.
            if (objectToLoadType == typeof(object) && toDeserialize!=null)
            {
                SetDeclaredType(toDeserialize.GetType());
            }
            else if (toDeserialize == null)
            {
                SetDeclaredType(objectToLoadType);
            }
            else
            {
                if (!objectToLoadType.GetTypeInfo().IsValueType)
                {
                    //An interface or base class: deserialize the one we serialized
                    SetDeclaredType(toDeserialize.GetType());
                }
                else
                {
                    SetDeclaredType(objectToLoadType);
                }
            }
        }

        /// <summary>
        /// Object to deserialize to
        /// </summary>
        public object GetValue()
        {
            return _holder.Value;
        }

        private void SetValue(object value)
        {
            _holder.Value = value;
        }

        /// <summary>
        /// The object type that will be used to instantiate a new object
        /// </summary>
        public Type GetDeclaredType()
        {
            return _declaredType;
        }

        private void SetDeclaredType(Type value)
        {
            _declaredType = value;
        }
    }
}
