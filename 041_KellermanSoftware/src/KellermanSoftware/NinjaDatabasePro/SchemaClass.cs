/*
 * Plain data holder: public fields for two names, a definition string and two timestamps.
 */
using System;

namespace KellermanSoftware.NinjaDatabasePro {
	public partial class SchemaClass
	{
		public string FullName;

		public string Name;

		public string Definition;

		public DateTime CreateDate;

		public DateTime UpdateDate;
	}
}
