using System.Collections.Generic;
using KellermanSoftware.NinjaDatabasePro;

namespace Indexing
{
    /// <summary>
    /// The schema file of a database (the class definitions saved with SaveSchema), under the
    /// names the engine calls; the work is ExportSchemaLogic's.
    /// </summary>
    internal sealed class SchemaManager : ExportSchemaLogic
    {
        public SchemaManager(NinjaDbPro db) : base(db)
        {
        }

        public List<SchemaClass> ExportSchema()
        {
            return GetSchema();
        }

        public long GetSchemaFileSize()
        {
            return GetSchemaSize();
        }

        public string GetFilePath()
        {
            return FilePath;
        }
    }
}
