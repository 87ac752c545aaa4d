/*
 * Plain holder for a schema's names, definition text, and creation and update times.
 */
using System;
using System.Xml.Serialization;

namespace TortaliaSoftware.NinjaDatabasePro
{
	/// <summary>
	/// Schema definition
	/// </summary>
	public class SchemaClass
	{
		public string FullName;
		public string Name;
		public string Definition;
		public DateTime CreateDate;
		public DateTime UpdateDate;
	}
}
