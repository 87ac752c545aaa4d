/*
 * Property-only attribute holding just an internal static byte array.
 */
using System;

namespace TortaliaSoftware.NinjaDatabasePro.Constraint;
[AttributeUsage(AttributeTargets.Property)]
public sealed class RequiredAttribute : Attribute
{
	internal static byte[] Bytes;
}
