namespace KellermanSoftware.Caching
{
	/// <summary>
	/// Immutable record of a type key, an id and a priority; the cache indexes rely on these values
	/// never changing after insertion.
	/// </summary>
	internal sealed class CacheEntry2
	{
		private readonly FieldType key;

		public FieldType Key
		{
			get { return this.key; }
		}

		private readonly long id;

		public long Id
		{
			get { return this.id; }
		}

		private readonly long priority;

		public long Priority
		{
			get { return this.priority; }
		}

		public CacheEntry2(FieldType key, long id, long priority)
		{
			this.key = key;
			this.id = id;
			this.priority = priority;
		}
	}
}
