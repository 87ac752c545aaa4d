/*
 * Describes a field by its name and type, and nests a holder for one FileStream.
 */
using System;
using System.IO;

namespace KellermanSoftware.NinjaDatabasePro
{
	public class Field
	{	
		public Type FieldType { get; set; }

		public string Name { get; set; }

		internal sealed class FileStreamHolder
		{
			internal FileStream stream;
		}
	}
}
