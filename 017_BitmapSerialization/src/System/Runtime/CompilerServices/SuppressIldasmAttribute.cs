/*
 * Declares an empty attribute type that has no members or behavior of its own.
 */
using System;

namespace System.Runtime.CompilerServices
{
    public class SuppressIldasmAttribute : Attribute { }
}
