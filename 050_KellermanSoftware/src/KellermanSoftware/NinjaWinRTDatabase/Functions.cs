/*
 * Two data holders: PrimaryKey pairs a table id, key value and offset, set by its constructor
 * behind private setters, while SaveItem carries settable bytes, value, type, relationship
 * details, key, offset and a new-item flag.
 */
using System;
using System.Collections.Concurrent;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Search;
using Windows.Storage.Streams;

namespace KellermanSoftware.NinjaWinRTDatabase
{
	internal sealed class PrimaryKey
	{
		public PrimaryKey(int tableId, long value, long offset)
		{
			TableId = tableId;
			Value = value;
			Offset = offset;
		}

		public int TableId { get; private set; }

		public long Value { get; private set;  }

		public long Offset { get; private set; }
	}

	internal sealed class SaveItem : IBaseItem
	{
		public byte[] Bytes { get; set;  }

		public object Value { get; set;  }

		public Type Type { get; set; }

		/// <summary>
		/// Nullable, so an item may carry no relationship.
		/// </summary>
		public Relationship? Relationship { get; set; }

		public Type RelationshipType { get; set; }

		public object RelationshipValue { get; set; }

		public long PrimaryKey { get; set; }

		public long Offset { get; set; }

		public bool IsNew { get; set; }
	}

}
