/*
 * Holds one index entry: a primary key plus its index values stored as one serialized string. The
 * values as an object array and the loaded object are each cached on first read. Equality and
 * hashing use only the primary key.
 */
using System;

namespace KellermanSoftware.NinjaDatabasePro
{
	/// <summary>
	/// Used to store a composite index of objects in memory
	/// </summary>
	public class CompositeIndexRecord<T> where T: class, new()
	{
		private string _index;
		private T _value;
		private readonly BaseCompositeIndex<T> _compositeIndex;
		private Object[] _indexes;

		public long PrimaryKey;

		internal string GetIndexKey()
		{
			return _index;
		}

		internal void SetIndexKey(string value)
		{
			_index = value;
			// Drops the cached array so Indexes deserializes the new key on next read instead of
			// returning stale values.
			_indexes = null;
		}

		public Object[] Indexes
		{
			get
			{
				Object[] indexes = _indexes;

				if (indexes == null)
				{
					indexes = ObjectArrayStringSerializer.Deserialize(GetIndexKey()).ToArray();
					_indexes = indexes;
				}
				return indexes;
			}
		}

		

		public CompositeIndexRecord(BaseCompositeIndex<T> compositeIndex, long primaryKey, string index)
		{
			_compositeIndex = compositeIndex;
			PrimaryKey = primaryKey;
			SetIndexKey(index);
			
		}

		/// <summary>
		/// Returns the lazy value if the primary key is set
		/// </summary>
		public T LazyValue
		{
			get
			{
				// A null cache, including one cleared by setting LazyValue to null, reloads the
				// object by primary key.
				if (_value == null)
					_value = _compositeIndex.DatabaseReference.Load<T>(PrimaryKey);

				return _value;
			}
			internal set { _value = value; }
		}



		public override bool Equals(object obj)
		{
			// Records with the same primary key are equal even if their index strings differ.
			return obj is CompositeIndexRecord<T> && obj.GetHashCode() == PrimaryKey.GetHashCode() && ((CompositeIndexRecord<T>)obj).PrimaryKey.Equals(PrimaryKey);
		}

		public override int GetHashCode()
		{
			return PrimaryKey.GetHashCode();
		}

	}
}
