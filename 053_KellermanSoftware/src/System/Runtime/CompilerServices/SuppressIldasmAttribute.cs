/*
 * An attribute class with no members of its own.
 */
using System;

namespace System.Runtime.CompilerServices
{
  public class SuppressIldasmAttribute : Attribute
  {
  }
}
