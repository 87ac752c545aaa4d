/*
 * Plain record of public, writable fields: two names, a definition, and creation and update times.
 */
using System;

namespace KellermanSoftware.NinjaDatabasePro;

public class SchemaClass
{
	public string FullName;

	public string Name;

	public string Definition;

	public DateTime CreateDate;

	public DateTime UpdateDate;
}
