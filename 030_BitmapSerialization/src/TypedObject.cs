/*
 * Pairs a value with the type it should be handled as, preferring the value's runtime type when
 * the declared type is object or an interface and the value is non-null.
 */
using System;
using System.Collections.Generic;

internal sealed class TypedObject
{
	private object value;

	private Type targetType;

	public TypedObject(object obj, Type type)
	{
		SetValue(obj);
        // A null value has no runtime type, so it keeps the declared type; for example, null
        // passed with typeof(object) stays object.
        if (type == typeof(object) && obj != null)
            SetTargetType(obj.GetType());
        else if (obj == null)
            SetTargetType(type);
		else if (type.IsInterface)
            SetTargetType(obj.GetType());
        else
		    SetTargetType(type);
	}

	public object GetValue()
	{
		return value;
	}

	private void SetValue(object obj)
	{
		value = obj;
	}

	public Type GetTargetType()
	{
		return targetType;
	}

	private void SetTargetType(Type type)
	{
		targetType = type;
	}

	internal struct SerializationState
	{
		internal Queue<TypedObject> PendingObjects;
		internal Queue<MemberTarget> PendingEntries;
		internal List<object> VisitedObjects;
		internal List<ObjectNode> Entries;
	}
}
