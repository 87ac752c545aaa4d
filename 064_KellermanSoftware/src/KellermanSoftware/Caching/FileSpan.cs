namespace KellermanSoftware.Caching
{
	/// <summary>
	/// Immutable span of the data file: its kind (key), its start (id) and its length (priority);
	/// the span lists rely on these values never changing after insertion.
	/// </summary>
	internal sealed class FileSpan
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

		public FileSpan(FieldType key, long id, long priority)
		{
			this.key = key;
			this.id = id;
			this.priority = priority;
		}
	}
}
