/*
 * An immutable pair of values that compares by value. Equals and GetHashCode both run each
 * component through its type's default equality comparer, so two pairs with equal components also
 * hash the same and can act as dictionary keys. ToString wraps the two components in decoded text
 * pieces.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace App.IndexManagement
{
  internal sealed class Pair<TFirst, TSecond>
  {
    private readonly TFirst first;
    private readonly TSecond second;

    public TFirst First
    {
      get
      {
        return this.first;
      }
    }

    public TSecond Second
    {
      get
      {
        return this.second;
      }
    }

    public Pair(TFirst first, TSecond second)
    {
      this.first = first;
      this.second = second;
    }

    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append(TortaliaSoftware.NinjaDatabasePro.DisableAutoAttribute.DecodeString(66032126, 6, 6L));
      // StringBuilder.Append(object) uses the component's own ToString, and a null component adds
      // nothing.
      stringBuilder.Append((object) this.first);
      stringBuilder.Append(TortaliaSoftware.NinjaDatabasePro.DisableAutoAttribute.DecodeString(66032118, 2, 12L));
      stringBuilder.Append((object) this.second);
      stringBuilder.Append(TortaliaSoftware.NinjaDatabasePro.DisableAutoAttribute.DecodeString(66032099, 7, 5L));
      return stringBuilder.ToString();
    }

    public override bool Equals(object obj)
    {
      // A null argument, or a Pair with different type arguments, fails the cast and yields false.
      // Null components compare equal to null through the default comparer.
      Pair<TFirst, TSecond> other = obj as Pair<TFirst, TSecond>;
      if (other != null && EqualityComparer<TFirst>.Default.Equals(this.first, other.first))
        return EqualityComparer<TSecond>.Default.Equals(this.second, other.second);
      else
        return false;
    }

    public override int GetHashCode()
    {
      // A multiply-and-add hash. Each step multiplies the running value by the constant and adds
      // one component's hash, so swapping First and Second usually changes the result. Overflow
      // wraps under C#'s default unchecked context, and a null component contributes 0.
      int num1 = 777757106;
      int num2 = -1521134295 * num1 + EqualityComparer<TFirst>.Default.GetHashCode(this.first);
      return -1521134295 * num2 + EqualityComparer<TSecond>.Default.GetHashCode(this.second);
    }
  }
}
