/*
 * Holds a value of type T with its encoding format, version, modified time, plain and stored
 * sizes, and string metadata.
 */
using System;
using System.Collections.Generic;
using TortaliaSoftware.Serialization;

namespace TortaliaSoftware.NinjaDatabaseLite
{
	public class DataResult<T>
	{
		public DataResult()
		{
			// Starts MetaData as an empty map, so a new result can take entries without a null
			// check.
			MetaData = new Dictionary<string, string>();
		}
		public T Data;
		public EncodingFormat Format;
		public decimal Version;
		public DateTime ModifiedDate;
		public long PlainSize;
		public long StorageSize;
		public Dictionary<string, string> MetaData;
	}
}
