/*
 * Records an object instance together with a position, an optional field, an optional property and
 * an optional array index, all fixed by the constructor except the instance. Position and property
 * are kept in a BinaryValueReader.PropertyMapping rather than in their own fields, so their
 * getters and setters go through that object.
 */
using System;
using System.Reflection;

namespace ReflectionHelpers
{
    sealed internal class MemberEntry
    {
        object instance;
        FieldInfo field;
        int? arrayIndex;
        /// <summary>
        /// The initializer runs before the constructor body, so SetPosition and SetProperty can
        /// write into it during construction.
        /// </summary>
        BinaryValueReader.PropertyMapping mapping = new BinaryValueReader.PropertyMapping();

        public MemberEntry(object instance, int position, FieldInfo field, PropertyInfo property, int? arrayIndex)
        {
            this.SetInstance(instance);
            SetPosition(position);
            SetField(field);
            SetProperty(property);
            this.SetArrayIndex(arrayIndex);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public object GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// This is the only public setter, so the instance can be swapped later while position,
        /// field, property and array index stay as built.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetInstance(object value)
        {
            instance = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetPosition()
        {
            return mapping.Index;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetPosition(int value)
        {
            this.mapping.Index = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public FieldInfo GetField()
        {
            return field;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetField(FieldInfo value)
        {
            field = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public PropertyInfo GetProperty()
        {
            return mapping.Property;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetProperty(PropertyInfo value)
        {
            this.mapping.Property = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int? GetArrayIndex()
        {
            return arrayIndex;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetArrayIndex(int? value)
        {
            arrayIndex = value;
        }
    }
}
