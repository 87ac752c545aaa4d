/*
 * Holds an int and two longs fixed at construction; the setters are private and only the
 * constructor calls them, so callers can read the values through the public getters but never
 * change them.
 */
using System.Runtime.CompilerServices;

namespace App.IndexManagement
{
	internal sealed class StringDecoder
	{
		private int index;

		private long timestamp;

		private long position;

		/// <summary>
		/// Parameter names differ from the fields: count becomes the index, useTime the timestamp,
		/// and nextUseTime the position.
		/// </summary>
		public StringDecoder(int count, long useTime, long nextUseTime)
		{
			SetIndex(count);
			SetTimestamp(useTime);
			SetPosition(nextUseTime);
		}

		[SpecialName]
		public int GetIndex()
		{
			return index;
		}

		[SpecialName]
		private void SetIndex(int value)
		{
			index = value;
		}

		[SpecialName]
		public long GetTimestamp()
		{
			return timestamp;
		}

		[SpecialName]
		private void SetTimestamp(long value)
		{
			timestamp = value;
		}

		[SpecialName]
		public long GetPosition()
		{
			return position;
		}

		[SpecialName]
		private void SetPosition(long value)
		{
			position = value;
		}

		internal sealed class RelationInfo
		{
			internal object Target;

			internal KellermanSoftware.NinjaDatabasePro.Relationship? Kind;

			internal object Owner;

			internal long Length;

			internal bool IsCascade;
		}
	}
}
