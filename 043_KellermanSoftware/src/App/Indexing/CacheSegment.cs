/*
 * Two small holders: CacheSegment keeps an owner, offset and size fixed by its constructor and
 * nests SegmentState, a bag of mutable storage, reader, writer and counter fields. CacheRecord
 * wraps a cached byte payload with its length and creation time.
 */
using System;
using System.Collections.Generic;
using KellermanSoftware.NinjaDatabasePro;

namespace App.Indexing
{
	internal sealed class CacheSegment
	{
		private readonly BlockKind owner;
		private readonly long offset;
		private readonly long size;

		public BlockKind Owner() { return owner; }

		public long Offset() { return offset; }

		public long Size() { return size; }

		/// <summary>
		/// The position argument becomes the offset and overallPosition becomes the size; neither
		/// is checked for being non-negative.
		/// </summary>
		public CacheSegment(BlockKind owner, long position, long  overallPosition)
		{
			this.owner = owner;
			this.offset = position;
			this.size = overallPosition;
		}

		/// <summary>
		/// A plain field container: its constructor sets nothing, so every reference field starts
		/// null and must be assigned by its user.
		/// </summary>
		internal sealed class SegmentState
		{
			internal bool isCompressed = false;

			internal IStorage storage;
			
			internal Dictionary<Type, long> typeIds;
			
			internal List<int> positions;

			internal int position = 0;

			internal List<FileHeader> segments;

			internal IndexedRecordList pageReader;

			internal PageWriter pageWriter;

			internal IndexReader indexReader;

			internal SchemaCache indexWriter;

			internal bool isLocked;

			internal int columnCount = 0;
			internal int keyCount = 0;
			internal int rowCount = 0;

			internal int retryCount;

			internal decimal ratio;

			internal EncodingFormat encoding;

			internal IStorageReader context;

			internal string prefix;

			internal string suffix;

			internal bool isDirty;

			internal EntryInfo encoder;

			internal SegmentState()
			{

			}
		}
	}

	internal sealed class CacheRecord
	{
		private IgnoreColumnAttribute.ColumnCache cache;

		public byte[] GetContent() { return cache.Payload; }
		private void SetContent(byte[] value) { cache.Payload = value; }

		public long GetLength() { return cache.Position; }
		private void SetLength(long value) { cache.Position = value; }

		public DateTime GetTimestamp() { return cache.Stamp; }
		public void SetTimestamp(DateTime value) { cache.Stamp = value; }

		/// <summary>
		/// Stamps the record with local time and stores the payload. Length is reset to zero first,
		/// so null input leaves it at zero, while a 10-byte array gives a length of 10.
		/// </summary>
		public CacheRecord(byte[] inputData)
		{
			SetTimestamp(DateTime.Now);
			SetContent(inputData);
			SetLength(0);
			if (GetContent() != null)
				SetLength(GetContent().Length);
		}
	}
}
