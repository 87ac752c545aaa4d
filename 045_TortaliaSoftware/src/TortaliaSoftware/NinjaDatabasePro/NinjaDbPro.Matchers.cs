/*
 * Holds small private predicate classes that NinjaDbPro uses to test keys and list elements
 * against stored expected values, plus a generic immutable pair with value equality. ChildLink and
 * ParentLink each compare the key a CharKeys returns against a stored object. RelationPair checks
 * a ListElement within one fixed table and column, forward by the second item's id or in reverse
 * by the first item's id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Caching;

#pragma warning disable 1591

namespace TortaliaSoftware.NinjaDatabasePro
{
public sealed partial class NinjaDbPro : IDisposable
{
    private sealed class ChildLink<T> where T : class, new()
    {
        /// <summary>
        /// Matches compares the key from GetKey against this value, and it stays null until a
        /// caller sets it.
        /// </summary>
        public object Key;
        public bool Matches(CharKeys t)
        {
            return t.GetKey() == Key;
        }
    }

    private sealed class ParentLink<T> where T : class, new()
    {
        public RelationTargetMatcher<T> Index;
        /// <summary>
        /// This is the value Matches compares against, so it must be set before Matches is used.
        /// </summary>
        public object ExpectedKey;
        public bool Matches(CharKeys t)
        {
            return t.GetKey() == ExpectedKey;
        }
    }

    /// <summary>
    /// Forward matching finds the element whose child is Second, and reverse matching finds the one
    /// whose parent is First.
    /// </summary>
    private sealed class RelationPair<T> where T : class, new()
    {
        public NinjaDbPro.RelationTargetMatcher<T> Index;
        public CharKeys First;
        public CharKeys Second;
        public int TableId;
        public int ColumnId;
        public bool MatchesForward(ListElement t)
        {
            // All three tests must hold. With TableId 3, ColumnId 1 and a Second id of 9, only an
            // element with table 3, column 1 and child 9 matches.
            return t.GetTableId() == TableId && t.GetColumnId() == ColumnId && t.GetChildId() == Second.GetId();
        }
        public bool MatchesReverse(ListElement t)
        {
            return t.GetTableId() == TableId && t.GetColumnId() == ColumnId && t.GetParentId() == First.GetId();
        }
    }
}
}

#region Copied Classes

namespace Caching
{
	/// <summary>
	/// Both fields are readonly and set once in the constructor, so a pair never changes which
	/// items it holds.
	/// </summary>
	internal sealed class PairMap<TFirst, TSecond>
	{
		readonly TFirst first;
		readonly TSecond second;

		/// <summary>
		///     Create a tuple with the specified items
		/// </summary>
		/// <param name="first"></param>
		/// <param name="second"></param>
		public PairMap(TFirst first, TSecond second)
		{
			this.first = first;
			this.second = second;
		}

		/// <summary>
		///     First item of the tuple
		/// </summary>
		public TFirst First
		{ get { return first; } }

		/// <summary>
		///     Second item of the tuple
		/// </summary>
		public TSecond Second
		{ get { return second; } }

		/// <summary>
		///     Returns a string that represents this tuple.
		/// </summary>
		/// <returns>A string holding both items.</returns>
		public override string ToString()
		{
            // Places each item between three decoded literal pieces, and a null item appends
            // nothing.
            var retval = new StringBuilder();
            retval.Append(TortaliaSoftware.NinjaDatabasePro.FileDatabase.DecodeString('É', 1473339459, 5, '-'));
            retval.Append((object)first);
            retval.Append(TortaliaSoftware.NinjaDatabasePro.FileDatabase.DecodeString('æ', 1473339465, 3, 'L'));
            retval.Append((object)second);
            retval.Append(TortaliaSoftware.NinjaDatabasePro.FileDatabase.DecodeString('\\', 1473339487, 5, 'á'));
			return retval.ToString();
		}
		
        /// <summary>
        /// Determines if the specified object is equal to this Tuple.
        /// </summary>
        /// <param name="obj">The object to compare with this instance.</param>
        /// <returns>True if the specified object is equal to the current object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // The as cast yields null for any other type, including a PairMap with different type
            // arguments, so Equals then returns false.
            var other = obj as PairMap<TFirst, TSecond>;

            return other != null &&
                   EqualityComparer<TFirst>.Default.Equals(first, other.first) &&
                   EqualityComparer<TSecond>.Default.Equals(second, other.second);
        }

		/// <summary>
		///     Get hash code of this tuple.
		/// </summary>
		/// <returns>Hashcode.</returns>
		public override int GetHashCode()
		{
            // For each item in turn, the running hash is multiplied by the same constant before
            // that item's hash is added, so swapping the items usually changes the result. A null
            // item adds 0 through the default comparer, and overflow wraps in the default
            // unchecked context.
            int hash = 777757106;

            hash = -1521134295 * hash + EqualityComparer<TFirst>.Default.GetHashCode(first);
            hash = -1521134295 * hash + EqualityComparer<TSecond>.Default.GetHashCode(second);

            return hash;
		}
	}
}

namespace System.Runtime.CompilerServices
{
    public class SuppressIldasmAttribute : Attribute { }
}
#endregion

#pragma warning restore 1591
