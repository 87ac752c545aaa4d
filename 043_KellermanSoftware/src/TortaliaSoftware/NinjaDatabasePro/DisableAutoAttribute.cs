/*
 * Property-only marker attribute with no members.
 */
using System;

namespace TortaliaSoftware.NinjaDatabasePro;

[AttributeUsage(AttributeTargets.Property)]
public sealed class DisableAutoAttribute : Attribute
{
}
