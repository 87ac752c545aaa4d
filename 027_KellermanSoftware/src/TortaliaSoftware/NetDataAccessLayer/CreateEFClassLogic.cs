/*
 * Generates one C# entity source file per database table, with data-annotation attributes for the
 * table name, indexes, keys, required columns and length limits. Table metadata comes either from
 * a supplied list or from the mapper. Every lookup uses the list whenever it is non-null: the full
 * table set, a single table and the child tables. CreateClassesForDatabase loops over the tables
 * and calls CreateClassFromTable for each one. That method builds the text in a StringBuilder
 * through the start, property and end writers, in that order, then writes it to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace TortaliaSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Creates an Entity Framework entity class
    /// </summary>
    public class CreateEFClassLogic
    {
        private const string USING_SYSTEM = "using System;";
        private const string NAMESPACE = "namespace ";
        private const string STARTING_BRACKET = "{";
        private const string PUBLIC_CLASS = "public class ";
        private const string PROPERTY_GET_SET = " { get; set; }";
        private const string PUBLIC = "public ";
        private const string ENDING_BRACKET = "}";
        private const string REGION_PROPERTIES = "#region Properties";
        private const string END_REGION = "#endregion";

        /// <summary>
        /// Set only by the list constructor; while it is non-null, Mapper is never consulted.
        /// </summary>
        private List<Table> _tables;

        /// <summary>
        /// Maps tables to classes
        /// </summary>
        private IAutoMap Mapper { get; set; }

        /// <summary>
        /// Creates class logic using an existing auto map
        /// </summary>
        /// <param name="mapper">The mapper</param>
        public CreateEFClassLogic(IAutoMap mapper)
        {
            // Leaves _tables null, so every lookup goes through the mapper.
            Mapper = mapper;
        }

        /// <summary>
        /// Creates class logic using a collection of tables without a live connection
        /// </summary>
        /// <param name="tables">The tables</param>
        public CreateEFClassLogic(List<Table> tables)
        {
            // No mapper is stored here, so all lookups read this list.
            _tables = tables;
        }

        /// <summary>
        /// Creates a class for each table in an auto map
        /// </summary>
        /// <param name="namespaceString">The namespace</param>
        /// <param name="directoryPath">The directory to create the files</param>
        public void CreateClassesForDatabase(string namespaceString, string directoryPath)
        {
            // Checked before any table is read, so no file is written when the directory is
            // missing.
            if (!Directory.Exists(directoryPath))
            {
                throw new DirectoryNotFoundException("Directory not found: " + directoryPath);
            }

            List<Table> tables = _tables ?? Mapper.GetTablesMap();

            foreach (Table table in tables)
            {
                // Spaces become underscores, matching the class name built in
                // CreateClassFromTable; for example, singular "Order Line" gives "Order_Line.cs".
                string fileName = table.Singular.Replace(" ", "_") + ".cs";
                string path = Path.Combine(directoryPath, fileName);
                // Only the table name is passed, so CreateClassFromTable looks the table up again
                // by name instead of reusing this object.
                CreateClassFromTable(namespaceString, table.TableName, path);
            }
        }

        /// <summary>
        /// Creates a class from a table
        /// </summary>
        /// <param name="namespaceString">The namespace</param>
        /// <param name="tableName">The table name</param>
        /// <param name="outputFile">The output file</param>
        public void CreateClassFromTable(string namespaceString, string tableName, string outputFile)
        {
            StringBuilder output = new StringBuilder();
            Table table;

            if (_tables == null)
            {
                table = Mapper.GetTableNameMap(tableName);
            }
            else
            {
                // Case-insensitive match; First throws InvalidOperationException when no table
                // matches, and with names differing only by case the earliest in the list wins.
                table = _tables.First(o => o.TableName.ToLower() == tableName.ToLower());
            }

            string className = table.Singular.Replace(" ", "_");
            // The order matters: the start writer opens the namespace and class braces, and the
            // end writer closes both, so properties must be written between them.
            WriteClassStartElements(output, namespaceString, className, table);
            WriteProperties(output, table);
            WriteClassEndElements(output);
            SaveFile(outputFile, output);
        }

        /// <summary>
        /// Appends the beginning elements to the output
        /// </summary>
        /// <param name="output">The string builder</param>
        /// <param name="namespaceName">The namespace</param>
        /// <param name="className">The class name</param>
        /// <param name="table">The table</param>
        private void WriteClassStartElements(StringBuilder output, string namespaceName, string className, Table table)
        {
            // These usings supply the Table, Key, Required, MaxLength and Index attributes that
            // the generated class uses.
            output.Append(USING_SYSTEM + Environment.NewLine);
            output.AppendLine("using System.ComponentModel.DataAnnotations;");
            output.AppendLine("using System.ComponentModel.DataAnnotations.Schema;");
            output.AppendLine("using System.Collections.Generic;");
            output.AppendLine("using Microsoft.EntityFrameworkCore;");

            output.Append(Environment.NewLine);
            output.Append(NAMESPACE + namespaceName + Environment.NewLine);
            output.Append(STARTING_BRACKET + Environment.NewLine);
            // The attribute keeps the original table name, while the class name is the singular
            // name with underscores.
            output.Append("\t[Table(\"" + table.TableName + "\")]" + Environment.NewLine);
            // Index attributes go between the Table attribute and the class declaration so they
            // apply to the class.
            WriteTableIndexes(output, table);
            output.Append("\tpublic class " + className + Environment.NewLine);
            output.Append("\t" + STARTING_BRACKET + Environment.NewLine);
        }

        /// <summary>
        /// Adds indexes for a table
        /// </summary>
        /// <param name="output">The output</param>
        /// <param name="table">The table</param>
        private void WriteTableIndexes(StringBuilder output, Table table)
        {
            foreach (Index index in table.Indexes)
            {
                output.Append("\t[Index(");

                // Column names are separated by ", " except after the last; for example, columns
                // "First Name" and "Id" give nameof(First_Name), nameof(Id).
                for (int i = 0; i < index.IndexColumns.Count; i++)
                {
                    // Spaces are converted exactly as for property names, so nameof refers to a
                    // generated property.
                    output.Append("nameof(" + index.IndexColumns[i].ColumnName.Replace(" ", "_") + ")");
                    if (i < index.IndexColumns.Count - 1)
                    {
                        output.Append(", ");
                    }
                }

                output.Append(@", Name = """ + index.IndexName + @"""");

                if (index.IsUnique)
                {
                    output.Append(", IsUnique = true");
                }

                output.AppendLine(")]");
            }
        }

        /// <summary>
        /// Writes properties for each field
        /// </summary>
        /// <param name="output">The string builder</param>
        /// <param name="table">The table</param>
        private void WriteProperties(StringBuilder output, Table table)
        {
            output.Append("\t\t" + REGION_PROPERTIES + Environment.NewLine);
            foreach (Field field in table.Fields)
            {
                // A key with a positive length gets Key, MaxLength and Required on one line;
                // otherwise only Key. AllowDbNull is not consulted for keys.
                if (field.IsPrimaryKey)
                {
                    if (field.Length.HasValue && field.Length > 0)
                    {
                        output.Append("\t\t[Key, MaxLength(" + field.Length.Value + "), Required]" + Environment.NewLine);
                    }
                    else
                    {
                        output.Append("\t\t[Key]" + Environment.NewLine);
                    }
                }
                else
                {
                    // Non-key fields get Required whenever nulls are disallowed, and MaxLength
                    // only for a positive length; a null or zero length writes no limit.
                    if (field.AllowDbNull == false)
                    {
                        output.Append("\t\t[Required]" + Environment.NewLine);
                    }

                    if (field.Length.HasValue && field.Length > 0)
                    {
                        output.Append("\t\t[MaxLength(" + field.Length.Value + ")]" + Environment.NewLine);
                    }
                }

                // A foreign-key field emits only a navigation property of the parent's class type
                // and no scalar property, and the attributes written above attach to it.
                if (field.ForeignKeyTable != null)
                {
                    var parentClass = field.ForeignKeyTable.Singular.Replace(" ", "_");
                    // The count includes the current field, so a result above one means another
                    // field references the same parent. In that case each property takes its own
                    // column name to avoid duplicates. For example, BuyerId and SellerId both
                    // pointing to Customer give properties BuyerId and SellerId; a lone CustomerId
                    // gives a property named Customer.
                    var parentProperty = table.Fields.Count(o => o.ForeignKeyTable != null && o.ForeignKeyTable.TableName == field.ForeignKeyTable.TableName) > 1 ? field.ColumnName.Replace(" ", "_") : parentClass;
                    output.AppendLine("\t\tpublic " + parentClass + " " + parentProperty + PROPERTY_GET_SET);
                    output.AppendLine();
                }
                else
                {
                    string fieldName = field.ColumnName.Replace(" ", "_");
                    // The type string comes from GetFieldType, which handles nullability and
                    // keyword names.
                    output.Append("\t\t" + PUBLIC + GetFieldType(field) + " " + fieldName + PROPERTY_GET_SET + Environment.NewLine);
                    output.Append(Environment.NewLine);
                }
            }

            // Child collections are written inside the Properties region before it is closed.
            WriteChildLists(output, table);
            output.Append("\t\t" + END_REGION + Environment.NewLine);
        }

        /// <summary>
        /// Writes child lists
        /// </summary>
        /// <param name="output">The output</param>
        /// <param name="table">The table</param>
        private void WriteChildLists(StringBuilder output, Table table)
        {
            // The full table set is fetched again on every call, so with a mapper this runs once
            // per generated class.
            List<Table> tables = _tables ?? Mapper.GetTablesMap();
            // A child is any table with a field referencing this table by name; a self-referencing
            // table is included, giving it a collection of its own type.
            var childTables = tables.Where(o => o.Fields.Any(f => f.ForeignKeyTable != null && f.ForeignKeyTable.TableName == table.TableName)).ToList();

            foreach (Table childTable in childTables)
            {
                string className = childTable.Singular.Replace(" ", "_");
                bool hasForeignKeys = childTable.Fields.FirstOrDefault(o =>
                   ( o.ForeignKeyTable != null && o.ForeignKeyTable.TableName == table.TableName) ) != null;

                if (hasForeignKeys)
                {
                    // One collection per child table, named by pluralizing the child class name,
                    // even when the child has several foreign keys to this table.
                    output.AppendLine(
                        "\t\tpublic ICollection<" + className + "> " + Pluralization.MakePlural(className) + PROPERTY_GET_SET);
                }
            }
        }

        /// <summary>
        /// Writes the end elements to the output
        /// </summary>
        /// <param name="output">The string builder</param>
        private void WriteClassEndElements(StringBuilder output)
        {
            output.Append("\t" + ENDING_BRACKET + Environment.NewLine);
            output.Append(ENDING_BRACKET + Environment.NewLine);
        }

        /// <summary>
        /// Saves the output to a file
        /// </summary>
        /// <param name="filePath">The file path</param>
        /// <param name="output">The string builder</param>
        private void SaveFile(string filePath, StringBuilder output)
        {
            // Creates the file or overwrites an existing one.
            File.WriteAllText(filePath, output.ToString());
        }

        /// <summary>
        /// Returns the type as part of the code string
        /// </summary>
        /// <param name="field">The field</param>
        /// <returns>The type as a string</returns>
        private string GetFieldType(Field field)
        {
            string fieldType;

            // When only the database type is known, the mapped CLR type name is used as is,
            // without GetCommonlyUsedTypes, so Int32 stays "Int32", or "Int32?" when nulls are
            // allowed.
            if (field.FieldType == null && field.DatabaseType != null)
            {
                fieldType = KellermanSoftware.NetDataAccessLayer.Common.GetClrTypeForDbType(field.DatabaseType.Value).UnderlyingSystemType.Name;
                if (field.AllowDbNull) fieldType = fieldType + "?";
            }
            else if (IsNullableType(field))
            {
                // For example, a FieldType of int? has underlying type Int32, which becomes "int"
                // and then "int?".
                Type nonNull = Nullable.GetUnderlyingType(field.FieldType);

                fieldType = GetCommonlyUsedTypes(nonNull.Name);
                fieldType = fieldType + "?";
            }
            else
            {
                // For example, Int64 gives "long", while String stays "String"; no "?" is added
                // here.
                fieldType = GetCommonlyUsedTypes(field.FieldType.UnderlyingSystemType.Name);
            }

            return fieldType;
        }

        /// <summary>
        /// Checks if the field is nullable
        /// </summary>
        /// <param name="field">The field</param>
        /// <returns>True if nullable, false otherwise</returns>
        private bool IsNullableType(Field field)
        {
            //Check to see if DatabaseType is defined, if so use that for AllowDBNull
            if (field.FieldType == null && field.DatabaseType != null)
            {
                return field.AllowDbNull;
            }

            if (field.FieldType == null)
            {
                // Reached when both FieldType and DatabaseType are null, so GetFieldType throws
                // for such a field.
                throw new NullReferenceException("field.FieldType == null");
            }

            // True only for Nullable<T> types.
            return (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)));
        }

        /// <summary>
        /// Converts a type to a more commonly used string
        /// </summary>
        /// <param name="type">The type</param>
        /// <returns>The more commonly used string</returns>
        private string GetCommonlyUsedTypes(string type)
        {
            // Only Int32 and Int64 are mapped to keywords; other names such as "String" or
            // "Boolean" are returned unchanged and resolve through the generated "using System;".
            switch (type)
            {
                case "Int32":
                    return "int";
                case "Int64":
                    return "long";

                default:
                    return type;
            }
        }
    }
}
