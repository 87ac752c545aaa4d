/*
 * Marker attribute with no members, allowed only on properties.
 */
using System;

namespace KellermanSoftware.NinjaDatabasePro;

[AttributeUsage(AttributeTargets.Property)]
public sealed class PrimaryKeyAttribute : Attribute
{
}
